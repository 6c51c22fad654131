/*
 * Read-only pairing of a mass value with its intensity.
 */
namespace Welveza.SpectralProcessing;

public interface IMassIntensityPair
{
    double Mass { get; }
    double Intensity { get; }
}
