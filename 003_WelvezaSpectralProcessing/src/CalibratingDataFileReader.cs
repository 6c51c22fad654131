using Welveza.MassSpectrometry;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welveza.SpectralProcessing;

/// <summary>
/// Tools to help clean data from mass spec instruments.
/// </summary>
public class CalibratingDataFileReader : IInstrumentDataFileReader, IDisposable
{
  /// <summary>
  /// Every call is forwarded here; only returned spectra are altered, and this instance owns the
  /// inner reader and disposes it.
  /// </summary>
  private readonly IInstrumentDataFileReader _reader;

  /// <summary>
  /// Initializes a new instance of the <see cref="CalibratingDataFileReader"/> class. 
  /// </summary>
  /// <param name="reader">
  /// The reader of non-calibrated instrument data to use.
  /// </param>
  /// <param name="shiftPpm">
  /// The shift in PPMs to shift by.  Will shift all values by shiftPpm parts per million.  E.g., a value
  /// of <code>80.5</code> would then shift by 80.5 PPM, or 0.0000805 m/z units.
  /// </param>
  public CalibratingDataFileReader(IInstrumentDataFileReader reader, double shiftPpm)
  {
    _reader = reader;
    // A positive value moves m/z up; e.g. 10 ppm on m/z 1000 adds 0.01.
    ShiftPpm = shiftPpm;
  }

  /// <summary>
  /// Gets the shift in PPMs that will be applied.
  /// </summary>
  public double ShiftPpm { get; }

  /// <summary>
  /// Changes the spectrum in place, so callers get the same object the inner reader returned, now
  /// shifted.
  /// </summary>
  private void ShiftMzValues(IMzSpectrum spectrum)
  {
    SpectrumUtility.ShiftPpm(spectrum, ShiftPpm);
  }



  #region IInstrumentDataFileReader members

  /// <inheritdoc/>
  public int FirstScanNumber => _reader.FirstScanNumber;

  /// <inheritdoc/>
  public int LastScanNumber => _reader.LastScanNumber;

  /// <inheritdoc/>
  public string FilePath => _reader.FilePath;

  /// <inheritdoc/>
  public async Task<double> GetIsolationWindowWidth(int scanNumber) => await _reader.GetIsolationWindowWidth(scanNumber);

  /// <inheritdoc/>
  public async Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber, CancellationToken cancellationToken = default)
  {
    var data = await _reader.GetCentroidScanData(scanNumber, cancellationToken);
    // The shift runs on the thread pool; it must finish before the spectrum is returned so callers
    // never see unshifted values.
    await Task.Run(() => this.ShiftMzValues(data), cancellationToken);
    return data;
  }

  /// <inheritdoc/>
  public async Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber, CancellationToken cancellationToken = default)
  {
    var info = await _reader.GetCentroidScanInfo(scanNumber, cancellationToken);
    // Only the embedded spectrum is shifted; other fields of the scan info pass through unchanged.
    await Task.Run(() => this.ShiftMzValues(info.Spectrum), cancellationToken);
    return info;
  }

  /// <inheritdoc/>
  public async Task<IProfileSpectrum> GetProfileScanData(int scanNumber, CancellationToken cancellationToken = default)
  {
    var data = await _reader.GetProfileScanData(scanNumber, cancellationToken);
    await Task.Run(() => this.ShiftMzValues(data), cancellationToken);
    return data;
  }

  /// <inheritdoc/>
  public async Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber, CancellationToken cancellationToken = default)
  {
    var info = await _reader.GetProfileScanInfo(scanNumber, cancellationToken);
    await Task.Run(() => ShiftMzValues(info.Spectrum), cancellationToken);
    return info;
  }

  /// <inheritdoc/>
  public async Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default) => await _reader.GetScanInfo(scanNumber, cancellationToken);

  #endregion
  #region IDisposable members

  /// <inheritdoc/>
  public void Dispose()
  {
    // Disposing this wrapper also disposes the reader passed to the constructor.
    _reader.Dispose();
    GC.SuppressFinalize(this);
  }

  #endregion
}
