/*
 * Holds a centroid spectrum's per-peak arrays: m/z, intensity, baseline, noise and resolution.
 */
using TopDownProteomics.MassSpectrometry;

namespace Welveza.MassSpectrometry
{
    public interface ICentroidSpectrumFullData : IMzIntensityData
    {
        double[] Mz { get; }
        double[] Intensity { get; }
        double[] Baseline { get; }
        double[] Noise { get; }
        double[] Resolution { get; }
    }
}
