/*
 * Holds a chromatogram trace of intensities over time with optional scan numbers; GetFullData
 * exposes the same values as the Times, Scans and Intensities properties.
 */
namespace Welveza.SpectralProcessing;

public interface ITimeScanIntensityData
{
    double FirstTime { get; }
    double LastTime { get; }
    int? FirstScanNumber { get; }
    int? LastScanNumber { get; }
    /// <summary>
    /// Times and scan numbers may be null; intensities are declared non-nullable.
    /// </summary>
    double[]? GetTimes();
    double[] GetIntensities();
    int[]? GetScanNumbers();

    int Length { get; }
    ChromatogramTraceType TraceType { get; }

    ITimeScanIntensityFullData GetFullData();
}

public interface ITimeScanIntensityFullData : ITimeScanIntensityData
{
    double[] Times { get; }
    int[]? Scans { get; }
    double[] Intensities { get; }
}
