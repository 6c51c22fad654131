using Welveza.MassSpectrometry;

namespace Welveza.SpectralProcessing
{
    /// <summary>
    /// Converts profile data to centroids with noise and baseline.
    /// </summary>
    public interface ICentroider
    {
        /// <summary>
        /// Calculate intensity baseline and noise at each peak.
        /// </summary>
        /// <param name="mzIntensityData">Mz intensity data.</param>
        /// <param name="mzTolerance">Tolerance to average region around peaks.</param>
        ICentroidSpectrum CalculateCentroidData(
            IProfileSpectrum mzIntensityData,
            ITolerance? mzTolerance = null);
    }
}
