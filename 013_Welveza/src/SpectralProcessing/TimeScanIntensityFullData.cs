/*
 * Exposes parallel time, scan and intensity arrays directly as properties and returns itself as
 * its own full data. Unlike TimeScanIntensityData, FirstTime and LastTime index into the array, so
 * they throw on an empty chromatogram instead of returning 0.
 */
namespace Welveza.SpectralProcessing;

public class TimeScanIntensityFullData(double[] times, int[] scans, double[] intensities, ChromatogramTraceType traceType)
    : ITimeScanIntensityFullData
{
    public double[] Times { get; } = times;
    public int[] Scans { get; } = scans;
    public double[] Intensities { get; } = intensities;
    public double FirstTime { get => Times[0]; }
    public double LastTime { get => Times[^1]; }
    public int? FirstScanNumber => Scans?.FirstOrDefault();
    public int? LastScanNumber => Scans?.LastOrDefault();
    public int Length => Times.Length;
    public ChromatogramTraceType TraceType { get; } = traceType;
    public ITimeScanIntensityFullData GetFullData() => this;
    public double[] GetIntensities() => Intensities;
    public int[] GetScanNumbers() => Scans;
    public double[] GetTimes() => Times;
}
