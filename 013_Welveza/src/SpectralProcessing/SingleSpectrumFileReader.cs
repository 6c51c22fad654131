/*
 * Presents one in-memory spectrum (profile, centroid or both) through the instrument data file
 * reader interface, so code written for files can run on a single scan. Every getter ignores the
 * scan number it is given and returns the same spectrum and ScanInfo. FirstScanNumber and
 * LastScanNumber are both 1. A getter for a spectrum kind that was not supplied throws, and the
 * exception carries the requested number.
 */
using Welveza.MassSpectrometry;

namespace Welveza.SpectralProcessing;

public class SingleSpectrumFileReader : IInstrumentDataFileReader
{
    private readonly IProfileSpectrum? _profileSpectrum;
    private ICentroidSpectrum? _centroidSpectrum;

    public SingleSpectrumFileReader(IProfileSpectrum spectrum, string filePath)
        : this(spectrum, null, filePath) { }

    public SingleSpectrumFileReader(ICentroidSpectrum spectrum, string filePath)
        : this(null, spectrum, filePath)  { }

    /// <summary>
    /// The shorter constructors chain down to the four-argument one, passing null for the spectrum
    /// kind not given and for scan info.
    /// </summary>
    public SingleSpectrumFileReader(IProfileSpectrum? profileSpectrum, ICentroidSpectrum? centroidSpectrum, string filePath)
        : this(profileSpectrum, centroidSpectrum, filePath, null)
    { }

    public SingleSpectrumFileReader(IProfileSpectrum? profileSpectrum, ICentroidSpectrum? centroidSpectrum,
        string filePath, IScanInfo? scanInfo)
    {
        _profileSpectrum = profileSpectrum;
        _centroidSpectrum = centroidSpectrum;
        FilePath = filePath;
        // Without scan info, a level-1 scan numbered 1 is assumed, centroided when only a centroid spectrum is given.
        ScanInfo = scanInfo ?? new ScanInfo(1, 1) { Level = 1, PeakDataType = profileSpectrum == null ? PeakDataType.Centroid : PeakDataType.Profile };
    }


    public int FirstScanNumber => 1;
    public int LastScanNumber => 1;

    public string FilePath { get; }
    public IScanInfo ScanInfo { get; }

    public void Dispose()
    {
    }

    /// <summary>
    /// These async methods never await, so they complete synchronously. A missing-spectrum
    /// exception is stored in the returned task and surfaces only when the task is awaited.
    /// </summary>
    public async Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber,
        CancellationToken cancellationToken = default)
    {
        if (_centroidSpectrum == null)
        {
            throw new NoCentroidSpectrumException(scanNumber);
        }

        return _centroidSpectrum;
    }

    public async Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber,
        CancellationToken cancellationToken = default)
    {
        if (_centroidSpectrum == null)
        {
            throw new NoCentroidSpectrumException(scanNumber);
        }

        // The result pairs the centroid spectrum with the shared ScanInfo, which is the same
        // object on every call.
        return new CentroidScanInfo(_centroidSpectrum, ScanInfo);
    }

    public async Task<IProfileSpectrum> GetProfileScanData(int scanNumber,
        CancellationToken cancellationToken = default)
    {
        if (_profileSpectrum == null)
        {
            throw new NoProfileSpectrumException(scanNumber);
        }

        return _profileSpectrum;
    }

    public async Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber, CancellationToken cancellationToken = default)
    {
        if (_profileSpectrum == null)
        {
            throw new NoProfileSpectrumException(scanNumber);
        }

        return new ProfileScanInfo(_profileSpectrum, ScanInfo);
    }

    public async Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default)
    {
        return ScanInfo;
    }

    /// <summary>
    /// This explicit interface implementation can be called only through IInstrumentDataFileReader,
    /// and it always reports a width of 0.
    /// </summary>
    async Task<double> IInstrumentDataFileReader.GetIsolationWindowWidth(int scanNumber)
    {
        return 0;
    }
}
