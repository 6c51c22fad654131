/*
 * An m/z-intensity spectrum with its scan range bounds and, when available, sampled noise.
 */
using TopDownProteomics.MassSpectrometry;

namespace Welveza.MassSpectrometry
{
    public interface IMzSpectrum : IMzIntensityData
    {
        double ScanRangeLow { get; }
        double ScanRangeHigh { get; }
        ISampledNoise? SampledNoise { get; }
    }
}
