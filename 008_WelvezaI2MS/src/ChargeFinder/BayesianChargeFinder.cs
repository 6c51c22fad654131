/*
 * Scores one slope against every charge and rescales the scores into shares of their total, so
 * that the shares sum to one. ChargeFinderResult holds a charge, a score and an optional mass.
 * ChargeFinderResultSet pairs the result list with its best entry.
 */
namespace Welveza.I2MS.ChargeFinder;

using Welveza.Tools;

public class BayesianChargeFinder : IChargeFinder
{
    private IChargeData _chargeEmpiricalData;

    public BayesianChargeFinder(IChargeData chargeEmpiricalData)
    {
        _chargeEmpiricalData = chargeEmpiricalData;
    }
    public IChargeFinderResultSet FindCharge(double slope)
    {
        // Every raw score goes into this sum so the second loop can divide by it, which is why
        // normalizing waits until all charges are scored. If every score is zero, each division
        // gives NaN.
        var score = 0.0;
        IList<IChargeFinderResult> results = new List<IChargeFinderResult>();
        foreach(var single in _chargeEmpiricalData.SingleChargeDatas)
        {
            var localScore = single.GetScoreForSlope(slope);
            results.Add(new ChargeFinderResult(single.Charge, localScore));
            score += localScore;
        }

        // Example: raw scores 0.2 and 0.6 sum to 0.8 and become 0.25 and 0.75.
        foreach(var res in results)
            if (res is ChargeFinderResult r)
                r.NormalizeScoreToSum(score);
       
        return new ChargeFinderResultSet(results);
    }

    public IChargeFinderResultSet FindCharge(ICollection<double> slopes)
    {
        throw new NotImplementedException();
    }
}

public class ChargeFinderResult : IChargeFinderResult
{
    public ChargeFinderResult(int charge, double score) {
        this.Charge = charge;
        this.Score = score;
    }
    public ChargeFinderResult(int charge, double score, double mass) {
        this.Charge = charge;
        this.Score = score;
        this.Mass = mass;
    }

    public int Charge { get; }

    public double Score { get; private set; }

    public double Mass { get; set; }

    public void NormalizeScoreToSum(double sum)
    {
        this.Score /= sum;
    }
}

public class ChargeFinderResultSet : IChargeFinderResultSet
{
    public ChargeFinderResultSet(IList<IChargeFinderResult> results)
    {
        this.Results = results;
        // The best entry is chosen from the scores as they stand when the set is built. Later
        // changes to a score keep the same object as best.
        this.BestResult = results.FirstWithMax(r => r.Score);
    }
    public ChargeFinderResultSet(IChargeFinderResult bestResult, IList<IChargeFinderResult> results) 
    {
        this.BestResult = bestResult;
        this.Results = results;
    }

    /// <summary>
    /// The charge with the highest score
    /// </summary>
    public IChargeFinderResult BestResult { get; }

    /// <summary>
    /// A list of charge states along with a normalized score relative to the best score as well as the other charge scores.
    /// </summary>
    public IList<IChargeFinderResult> Results { get; }
}
