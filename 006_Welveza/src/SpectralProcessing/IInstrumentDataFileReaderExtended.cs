/*
 * Declares an asynchronous reader contract that extends IInstrumentDataFileReader with queries
 * over one instrument data file: the acquisition date, scan filter discovery, streamed scan
 * headers, centroid and profile scans, chromatogram traces and averaged spectra. Most queries take
 * an optional IScanFilterRules, so a filter returned by GetScanFilters can be passed back to
 * narrow scans, chromatograms or averages. Every method accepts a cancellation token.
 */
namespace Welveza.SpectralProcessing;

public interface IInstrumentDataFileReaderExtended : IInstrumentDataFileReader
{
    /// <summary>
    /// The nullable result lets a file report no acquisition date.
    /// </summary>
    Task<DateTime?> GetDateAcquired(CancellationToken token = default);
    /// <summary>
    /// Precursor values and other filter fields take separate tolerances, and both may be left
    /// null.
    /// </summary>
    Task<ICollection<IScanFilterRules>> GetScanFilters(ITolerance? precursorTolerance = null, ITolerance? otherTolerances = null, CancellationToken cancellationToken = default);
    
    IAsyncEnumerable<IScanInfo> GetScanInfos(IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default);
    IAsyncEnumerable<CentroidScanInfo> GetCentroidScans(IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default);
    IAsyncEnumerable<ProfileScanInfo> GetProfileScans(IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default);
  
    Task<ITimeScanIntensityData> GetBasePeakChromatogram(IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default);
    Task<ITimeScanIntensityData> GetTotalIonChromatogram(IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default);
    Task<ITimeScanIntensityData> GetSelectedIonChromatogram(Range<double> mzRange, IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default);

    Task<MassSpectrometry.IProfileSpectrum> AverageProfile(IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default);
    Task<MassSpectrometry.ICentroidSpectrum> AverageCentroid(IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default);

    Task<MassSpectrometry.IProfileSpectrum> AverageProfile(IScanFilterRules scanFilter, CancellationToken cancellationToken = default);
    Task<MassSpectrometry.ICentroidSpectrum> AverageCentroid(IScanFilterRules scanFilter, CancellationToken cancellationToken = default);

    /// <summary>
    /// Averages select scans by an explicit index list, by a filter, or by a retention-time window
    /// with a start and an end.
    /// </summary>
    Task<MassSpectrometry.IProfileSpectrum> AverageProfile(double rtStart, double rtEnd, CancellationToken cancellationToken = default);
    Task<MassSpectrometry.ICentroidSpectrum> AverageCentroid(double rtStart, double rtEnd, CancellationToken cancellationToken = default);
}
