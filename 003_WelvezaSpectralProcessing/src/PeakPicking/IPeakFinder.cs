using System.Collections.Generic;

namespace Welveza.SpectralProcessing.PeakPicking;

/// <summary>
/// Finds the peaks of a chromatogram.
/// </summary>
public interface IPeakFinder
{
    IList<IInferredChromatogamPeak> GetPeaks(ITimeScanIntensityData chromatogram);
}
