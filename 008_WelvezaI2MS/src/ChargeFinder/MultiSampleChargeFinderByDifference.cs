/*
 * Picks the charge whose mean lies closest to the average of the slope samples. Each score is the
 * negative distance, so 0 is best and the set's best result is the nearest mean.
 */
namespace Welveza.I2MS.ChargeFinder;

using MathNet.Numerics.Distributions;
using Welveza.Tools;

/// <summary>
/// Determines the charge based on the average value of multiple measurement that all resulted in slopes.
/// </summary>
public class MultiSampleChargeFinderByDifference(IChargeData chargeData)
{
    private IChargeData _chargeData = chargeData;

    public IChargeFinderResultSet FindCharge(ICollection<double> slopeSamples)
    {
        var mean = slopeSamples.Average();

        IDictionary<int, double> unnormedScores = new Dictionary<int, double>();
        foreach (var single in _chargeData.SingleChargeDatas)
        {
            // For example, an average of 105 against means of 100 and 112 gives -5 and -7.
            var value = -Math.Abs(single.Mean - mean);
            unnormedScores.Add(single.Charge, value);
        }

        IList<IChargeFinderResult> results = new List<IChargeFinderResult>();
        foreach (var score in unnormedScores)
            results.Add(new ChargeFinderResult(score.Key, score.Value));

        return new ChargeFinderResultSet(results);
    }
}
