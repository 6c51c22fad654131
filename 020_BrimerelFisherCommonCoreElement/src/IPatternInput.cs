/*
 * Holds settable baseline, noise, intensity, mass and integer resolution values for a pattern.
 */
namespace BrimerelFisher.CommonCore.Element;

public interface IPatternInput
{
    double Baseline { get; set; }
    double Noise { get; set; }
    double Intensity { get; set; }
    double Mass { get; set; }
    int Resolution { get; set; }
}
