/*
 * Sampled noise points as m/z-intensity data, plus a baseline array.
 */
using TopDownProteomics.MassSpectrometry;

namespace Welveza.MassSpectrometry
{
    public interface ISampledNoise : IMzIntensityData
    {
        double[] GetBaseline();
    }
}
