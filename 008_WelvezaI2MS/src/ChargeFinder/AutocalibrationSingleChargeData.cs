/*
 * Scores a slope by the normal probability density at that slope for this charge's mean and
 * standard deviation.
 */
namespace Welveza.I2MS.ChargeFinder;

using MathNet.Numerics.Distributions;

public record AutocalibrationSingleChargeData(int Charge, double Mean, double StandardDeviation) : ISingleChargeData
{
    public double GetScoreForSlope(double slope)
    {
        var dist = new Normal(this.Mean, this.StandardDeviation);
        return dist.Density(slope);
    }
}
