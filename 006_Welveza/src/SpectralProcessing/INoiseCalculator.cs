/*
 * Computes sampled noise for a spectrum given as IMzIntensityData or as separate m/z and intensity
 * arrays, optionally limited to a start and end m/z.
 */
using TopDownProteomics.MassSpectrometry;

namespace Welveza.SpectralProcessing;

public interface INoiseCalculator
{
    MassSpectrometry.ISampledNoise CalculateNoise(IMzIntensityData spectrum);
    MassSpectrometry.ISampledNoise CalculateNoise(double[] mz, double[] intensity);
    public MassSpectrometry.ISampledNoise CalculateNoise(double[] mz, double[] intensity, double startMz, double endMz);
}
