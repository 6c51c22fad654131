namespace Welveza.I2MS.ChargeFinder;

using MathNet.Numerics.Distributions;
using Welveza.Tools;

/// <summary>
/// Determines the charge based on the average value of multiple measurement that all resulted in slopes.
/// </summary>
public class MultiSampleChargeFinder
{
    private IChargeData _chargeData;
    
    public MultiSampleChargeFinder(IChargeData chargeData)
    {
        _chargeData = chargeData;
    }

    public IChargeFinderResultSet FindCharge(ICollection<double> slopeSamples)
    {
        // Average throws if slopeSamples is empty.
        var mean = slopeSamples.Average();
        var n = Math.Sqrt(slopeSamples.Count);

        var scoreSum = 0.0;
        IDictionary<int, double> unnormedScores = new Dictionary<int, double>();
        foreach (var single in _chargeData.SingleChargeDatas) 
        {
            var csMean = single.Mean;
            // The z-score below uses the standard error of the mean of n measurements.
            var csErrorOfMean = single.StandardDeviation / n;

            var zScore = -Math.Abs(mean - csMean) / csErrorOfMean;
            // Two-sided tail probability of the distance from the reference mean. It is 1 at an
            // exact match.
            var prob = 2 * Normal.CDF(0, 1, zScore);

            unnormedScores.Add(single.Charge, prob);
            scoreSum += prob;
        }

        IList<IChargeFinderResult> results = new List<IChargeFinderResult>();
        foreach (var score in unnormedScores) 
            results.Add(new ChargeFinderResult(score.Key, score.Value));

        // Unlike the overload below, these scores are not normalized to their sum.
        return new ChargeFinderResultSet(results);

    }

    public IChargeFinderResultSet FindCharge(double average, int count)
    {
        var n = Math.Sqrt(count);

        var scoreSum = 0.0;
        IList<IChargeFinderResult> results = new List<IChargeFinderResult>();
        foreach (var single in _chargeData.SingleChargeDatas)
        {
            var csMean = single.Mean;
            var csErrorOfMean = single.StandardDeviation / n;

            var zScore = -Math.Abs(average - csMean) / csErrorOfMean;
            var prob = 2 * Normal.CDF(0, 1, zScore);

            results.Add(new ChargeFinderResult(single.Charge, prob));
            scoreSum += prob;
        }

        // Normalizing makes the scores sum to 1. If all probabilities underflow to 0, they become
        // NaN.
        foreach (var result in results)
        {
            if (result is ChargeFinderResult r)
                r.NormalizeScoreToSum(scoreSum);
        }

        return new ChargeFinderResultSet(results);
    }

    /// <summary>
    /// Tries to get the number of samples between slopes that are required to differentiate neighbouring charges.
    /// </summary>
    /// <returns>Number of needed samples</returns>
    /// <remarks>
    /// This is calculated by: sampleNumber (n) = (os / delta_mean)^2
    /// where os = standard deviation of the charge state distribution to analyze,
    ///     delta_mean = distance to the closest neighbouring mean
    /// </remarks>
    public int FindRequiredNumberSamples()
    {
        var numberOfSamples = 0;
        // Neighbours are found by list position, so the entries must be sorted by mean for the
        // distances to be meaningful.
        for (int i = 0; i < _chargeData.SingleChargeDatas.Count; i++)
        {
            var currentCS = _chargeData.SingleChargeDatas[i].Mean;
            var currentSigma = _chargeData.SingleChargeDatas[i].StandardDeviation;

            // take care of the edges of the chargedata.
            var preDistance = Double.PositiveInfinity;
            var nextDistance = Double.PositiveInfinity;

            if (i > 0)
                preDistance = currentCS - _chargeData.SingleChargeDatas[i - 1].Mean;
            if (i < _chargeData.SingleChargeDatas.Count - 1)
                nextDistance = _chargeData.SingleChargeDatas[i + 1].Mean - currentCS;

            // we want to split the closest charge distance to make it safe that we don't have a wrong charge assigned.
            var minDistance = Math.Min(preDistance, nextDistance);
            // For example, a sigma of 20000 with a nearest neighbour 40000 away gives (0.5)^2 =
            // 0.25, which needs 1 sample. A single entry has an infinite distance, giving 0.
            var mySigma = Math.Pow(currentSigma / minDistance, 2);
            if (mySigma > numberOfSamples)
                numberOfSamples = (int)Math.Ceiling(mySigma);

        }
        return numberOfSamples;
    }
}
