namespace Welveza.SpectralProcessing.PeakPicking;

/// <summary>
/// Smooths the intensities of a chromatogram, keeping its times and scans.
/// </summary>
public interface IChromatogramSmoother
{
    ITimeScanIntensityData Smooth(ITimeScanIntensityData chromatogram);
    ITimeScanIntensityFullData Smooth(ITimeScanIntensityFullData chromatogram);
}
