namespace Welveza.SpectralProcessing.PeakPicking;

/// <summary>
/// Smooths the intensities of a chromatogram, keeping its times and scans.
/// </summary>
public interface IChromatogramSmoother
{
    ITimeScanIntensityFullData Smooth(ITimeScanIntensityFullData chromatogram);
}
