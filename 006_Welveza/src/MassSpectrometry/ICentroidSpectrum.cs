/*
 * A centroided m/z spectrum that also returns per-peak resolution and a bundle of all its peak
 * arrays.
 */
using TopDownProteomics.MassSpectrometry;

namespace Welveza.MassSpectrometry
{
    public interface ICentroidSpectrum : IMzSpectrum, IMzIntensityData
    {
        double[] GetResolution();
        ICentroidSpectrumFullData GetFullCentroidData();
    }
}
