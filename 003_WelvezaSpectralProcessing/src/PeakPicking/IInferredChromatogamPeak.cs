namespace Welveza.SpectralProcessing.PeakPicking;

/// <summary>
/// One peak found in a chromatogram: its slice of the trace, its time range, area, height and
/// signal-to-noise.
/// </summary>
public interface IInferredChromatogamPeak
{
    ITimeScanIntensityData PeakChromatogram { get; }
    double RetentionTimeStart { get; }
    double RetentionTimeEnd { get; }
    double Area { get; }
    double Height { get; }
    double SignalToNoise { get; }
}
