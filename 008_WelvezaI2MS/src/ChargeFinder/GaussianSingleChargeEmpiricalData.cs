/*
 * Scores a slope by how far it lies from a fixed mean, measured in units of a fixed standard
 * deviation, using the standard normal tail.
 */
namespace Welveza.I2MS.ChargeFinder;

using MathNet.Numerics.Distributions;

public class GaussianSingleChargeEmpiricalData : ISingleChargeData
{
    private double _mean;

    private double _standardDeviation;

    public GaussianSingleChargeEmpiricalData(int charge, double mean, double standardDeviation) 
    {
        this._mean = mean;
        this._standardDeviation = standardDeviation;

        this.Charge = charge;
    }
    public int Charge { get; }
    public double Mean 
    {
        get { return this._mean; }
    }

    public double StandardDeviation 
    {
        get { return this._standardDeviation; }
    }

    /// <summary>
    /// Performs a onesided GaussTest
    /// </summary>
    /// <remarks>
    /// See <seealso cref="ISingleChargeData.GetScoreForSlope(double)"/> for more information
    /// </remarks>
    public double GetScoreForSlope(double slope)
    {
        return OneSidedTest(slope);
    }

    public double TwoSidedTest(double slope)
    {
        // Doubling the one-sided tail gives 1 at the mean.
        return 2 * OneSidedTest(slope);
    }

    public double OneSidedTest(double slope)
    {
        // The z-score is forced non-positive, so the lower-tail CDF gives the tail beyond the
        // slope on either side. The score is 0.5 at the mean. For example, mean 10, spread 2 and
        // slope 14 or 6 give z of -2 and about 0.023.
        var zscore = (slope - this._mean) / this._standardDeviation;
        if (zscore > 0)
            zscore = -zscore;

        return Normal.CDF(0, 1, zscore);
    } 
}
