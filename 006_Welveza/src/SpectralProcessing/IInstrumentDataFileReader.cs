using Welveza.MassSpectrometry;

namespace Welveza.SpectralProcessing
{
    /// <summary>
    /// Reads scans by number, and disposing releases the file.
    /// </summary>
    public interface IInstrumentDataFileReader : IDisposable
    {
        /// <summary>
        /// Gets the minimum scan number with an valid scan in the file, inclusive.
        /// </summary>
        int FirstScanNumber { get; }

        /// <summary>
        /// Gets the maximum scan number with an valid scan in the file, inclusive.
        /// </summary>
        int LastScanNumber { get; }

        /// <summary>
        /// Gets the raw data file path.
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// Gets width of the isolation window specified in m/z.
        /// This is used by downstream processing to figure out
        /// what peaks are isotopic neighbours.
        /// </summary>
        /// <param name="scanNumber">The scan number to extract scan info from.</param>
        Task<double> GetIsolationWindowWidth(int scanNumber);

        /// <summary>
        /// Gets the ScanInfo object of a scan.
        /// </summary>
        /// <param name="scanNumber">The scan number to extract scan info from.</param>
        /// <returns>An object which contains the header information for a spectrum.</returns>
        Task<IScanInfo> GetScanInfo(
            int scanNumber,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the scan data as a ProfileSpectrum for a scan.
        /// </summary>
        /// <param name="scanNumber">The scan number to extract data from.</param>
        /// <returns>Scan data in a <see cref="IProfileSpectrum"/> object.</returns>
        Task<IProfileSpectrum> GetProfileScanData(
            int scanNumber,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the profile scan data and ScanInfo object of a scan.
        /// </summary>
        /// <param name="scanNumber">The scan number to extract data from.</param>
        /// <returns>An object with the header information + scan data.</returns>
        Task<ProfileScanInfo> GetProfileScanInfo(
            int scanNumber,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the scan data as a CentroidSpectrum for a given scan.
        /// </summary>
        /// <param name="scanNumber">The scan number to extract data from.</param>
        /// <returns>Object containing scan headers.</returns>
        Task<ICentroidSpectrum> GetCentroidScanData(
            int scanNumber,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the centroided scan data and ScanInfo object of a scan.
        /// </summary>
        /// <returns>An object with the header information + scan data.</returns>
        Task<CentroidScanInfo> GetCentroidScanInfo(
            int scanNumber,
            CancellationToken cancellationToken = default);
    }
}
