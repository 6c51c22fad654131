/*
 * Holds weights for intensity, m/z and signal-to-noise plus an intercept for a fitter score,
 * settable only during initialization.
 */
namespace Welveza.SpectralProcessing;

public class FitterScoreWeights : IFitterScoreWeights
{
    public double IntensityWeight { get; init; }
    public double MzWeight { get; init; }
    public double SnrWeight { get; init; }
    public double Intercept { get; init; }
}
