/*
 * Precursor criteria for scan filters: a required target m/z plus optional activation settings.
 */
namespace Welveza.SpectralProcessing;

public interface IScanFilterPrecursor
{
    double? CollisionEnergy { get; }
    string? FragmentationMethodId { get; }
    double TargetMz { get; }
    double? ReactionTime { get; }
    double? LaserPower { get; }
}
