using Welveza.MassSpectrometry;

namespace Welveza.SpectralProcessing
{
    /// <summary>
    /// Combines several centroided scans into one.
    /// </summary>
    public interface ICentroidAverager
    {
        /// <summary>
        /// Averages and smooths centroided scan spectra, and outputs a centroided spectrum.
        /// This only works for calibrated TOF scan measurements, and may be slow for large ranges
        /// because it must use technique called Savitzky Golay smoothing.
        /// </summary>
        /// <param name="scanData"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        ICentroidSpectrum Average(IEnumerable<ICentroidSpectrum> scanData, CancellationToken cancellationToken = default);

        /// <summary>
        /// Averages and smooths centroided scan spectra, and outputs a centroided spectrum.
        /// This only works for calibrated TOF scan measurements, and may be slow for large ranges
        /// because it must use technique called Savitzky Golay smoothing.
        /// </summary>
        Task<ICentroidSpectrum> Average(IAsyncEnumerable<ICentroidSpectrum> scanData, CancellationToken cancellationToken = default);
    }

}
