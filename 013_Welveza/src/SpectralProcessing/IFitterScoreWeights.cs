/*
 * Exposes read-only weights for intensity, Mz and Snr, plus an intercept.
 */
namespace Welveza.SpectralProcessing;

public interface IFitterScoreWeights
{
    public double IntensityWeight { get; }
    public double MzWeight { get; }
    public double SnrWeight { get; }
    public double Intercept { get; }
}
