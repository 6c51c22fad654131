/*
 * Wraps parallel time, scan number and intensity arrays for one chromatogram trace without copying
 * them. FirstTime and LastTime fall back to 0 on empty arrays. Scan numbers may be null, which
 * makes the first and last scan null. GetFullData passes the same arrays to a
 * TimeScanIntensityFullData.
 */
namespace Welveza.SpectralProcessing;

public class TimeScanIntensityData(double[] times, int[] scanNumbers, double[] intensities, ChromatogramTraceType traceType) : ITimeScanIntensityData
{
    private readonly double[] _times = times;
    private readonly int[] _scanNumbers = scanNumbers;
    private readonly double[] _intensities = intensities;

    public double FirstTime => _times.FirstOrDefault();
    public double LastTime => _times.LastOrDefault();
    public int? FirstScanNumber => _scanNumbers?.FirstOrDefault();
    public int? LastScanNumber => _scanNumbers?.LastOrDefault();
    public int Length => _times.Length;

    public ChromatogramTraceType TraceType { get; } = traceType;
    public double[] GetTimes() => _times;
    public double[] GetIntensities() => _intensities;
    public int[] GetScanNumbers() => _scanNumbers;

    public ITimeScanIntensityFullData GetFullData() =>
        new TimeScanIntensityFullData(_times, _scanNumbers, _intensities, TraceType);
}
