/*
 * Exposes a stored ion database as an instrument reader that holds exactly one scan. Every
 * per-scan call first checks the scan number. It then lazily builds and caches either a
 * mass-domain or an m/z-domain profile spectrum from the ions loaded from the file, using kernel
 * density estimation. Centroid data are recomputed from the cached profile on each call. Scan info
 * comes from the first stored scan filter range if there is one; otherwise it is built from the
 * profile's m/z span and a fragmentation method found in the file name. Enumeration, chromatogram
 * and averaging members hand this reader to InstrumentDataFileReaderUtility, which drives them
 * through the per-scan methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.Database.I2MS;
using Welveza.I2MS.Kernel;
using Welveza.I2MS.SpectrumCreation;
using Welveza.KernelDensityEstimation.Binner;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.I2MS.Transients;
using Welveza.Tests;
using Welveza.Brimerel;
using NoiseCalculators = Welveza.I2MS.SpectralProcessing;

namespace Welveza.I2MS.IO;

/// <summary>
/// Reads spectrum data from a DMT output SQLite database.
/// Reconstructs a single profile spectrum from the stored ions.
/// </summary>
public class DmtDataFileReader : IInstrumentDataFileReaderExtended
{
    /// <summary>
    /// The only scan number accepted; FirstScanNumber and LastScanNumber both return it, so any
    /// scan range over this reader has one entry.
    /// </summary>
    private const int SingleScanNumber = 1;

    private string _filePath;

    /// <summary>
    /// The constructor only stores the path and defaults; the file is first read when scan info or
    /// a spectrum is requested.
    /// </summary>
    public DmtDataFileReader(string filePath, ParallelOptions po = null, ICentroider centroider = null)
    {
        _filePath = filePath;
        _parallelOptions = po ?? new ParallelOptions();
        _centroider = centroider ?? new Centroider();
    }

    private readonly ParallelOptions _parallelOptions;
    private readonly ICentroider _centroider;
    /// <summary>
    /// Lazily filled caches: the mass-domain profile, the m/z-domain profile and the scan info each
    /// stay set for the reader's lifetime once built.
    /// </summary>
    private IProfileSpectrum _profileSpectrum;
    private IProfileSpectrum _mzProfileSpectrum;
    private IScanInfo _scanInfo;

    public int FirstScanNumber => SingleScanNumber;

    public int LastScanNumber => SingleScanNumber;

    public string FilePath => _filePath;

    /// <summary>
    /// After validation the width is always reported as 0.
    /// </summary>
    public Task<double> GetIsolationWindowWidth(int scanNumber)
    {
        ValidateScanNumber(scanNumber);
        return Task.FromResult(0.0);
    }

    public async Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default)
    {
        ValidateScanNumber(scanNumber);

        // Both branches below assign _scanInfo, so whichever path ran first decides the result of
        // all later calls.
        if (_scanInfo != null)
        {
            return _scanInfo;
        }

        // Only the first range is used, converted with the requested scan number, which validation
        // has already forced to 1.
        var ranges = SQLiteI2msDatabaseAdmin.GetScanInfoRanges(_filePath);
        if (ranges != null && ranges.Count > 0)
        {
            return _scanInfo = ranges[0].ScanFilter.ToScanInfo(scanNumber, 0);
        }

        // No scan info ranges: build a default ScanInfo from the profile.
        var fragmentationMethod = GetFragmentationMethodFromFileName(_filePath);
        // Fetching the profile here builds and caches the mass-domain spectrum just to read its
        // first and last m/z.
        var profile = await GetProfileScanData(scanNumber, cancellationToken);
        // Level is 2 when the file name names a fragmentation method and 1 otherwise, and a
        // precursor carrying that method is attached in the same case.
        var result = new ScanInfo(SingleScanNumber, 0)
        {
            StartMz = profile.FirstMz,
            EndMz = profile.LastMz,
            Level = fragmentationMethod == null ? 1 : 2,
        };

        if (fragmentationMethod != null)
        {
            result.Precursors = new System.Collections.Generic.List<IScanPrecursor>
            {
                new ScanPrecursor(fragmentationMethod)
            };
        }

        return _scanInfo = result;
    }

    public async Task<IProfileSpectrum> GetProfileScanData(int scanNumber, CancellationToken cancellationToken = default)
    {
        ValidateScanNumber(scanNumber);

        if (_profileSpectrum == null)
        {
            // The token only stops the task if it is cancelled before it starts. If cancellation
            // or an exception ends the await, the cache stays null and the next call tries again.
            _profileSpectrum = await Task.Run(() => CreateSpectrum(isMzSpectrum: false), cancellationToken);
        }

        return _profileSpectrum;
    }

    /// <summary>
    /// Same caching as GetProfileScanData, but it builds the m/z-domain spectrum in its own cache,
    /// so both spectra can be held at once.
    /// </summary>
    public async Task<IProfileSpectrum> GetCompositeMzProfileScanData(int scanNumber, CancellationToken cancellationToken = default)
    {
        ValidateScanNumber(scanNumber);

        if (_mzProfileSpectrum == null)
        {
            _mzProfileSpectrum = await Task.Run(() => CreateSpectrum(isMzSpectrum: true), cancellationToken);
        }

        return _mzProfileSpectrum;
    }

    private IProfileSpectrum CreateSpectrum(bool isMzSpectrum)
    {
        // Each build reloads every ion from the file. This happens once per cache because the
        // callers store the result.
        var plotIons = SQLiteI2msDatabaseAdmin.CreateIonsForPlots(_filePath).ToArray();
        return SpectrumUtility.CreateSpectrum(_parallelOptions, plotIons, isMzSpectrum: isMzSpectrum);
    }

    public async Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber, CancellationToken cancellationToken = default)
    {
        var scanData = await GetProfileScanData(scanNumber, cancellationToken);
        var scanInfo = await GetScanInfo(scanNumber, cancellationToken);
        return new ProfileScanInfo(scanData, scanInfo);
    }

    public async Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber, CancellationToken cancellationToken = default)
    {
        var profileSpectrum = await GetProfileScanData(scanNumber, cancellationToken);
        // Centroiding is not cached; each call runs the centroider again on the cached profile.
        return _centroider.CalculateCentroidData(profileSpectrum);
    }

    public async Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber, CancellationToken cancellationToken = default)
    {
        var scanData = await GetCentroidScanData(scanNumber, cancellationToken);
        var scanInfo = await GetScanInfo(scanNumber, cancellationToken);
        return new CentroidScanInfo(scanData, scanInfo);
    }

    public void Dispose()
    {
        // No managed resources to dispose.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Rejects any scan number other than 1, for example 0 or 2, before any file access.
    /// </summary>
    private static void ValidateScanNumber(int scanNumber)
    {
        if (scanNumber != SingleScanNumber)
        {
            throw new ArgumentOutOfRangeException(nameof(scanNumber), scanNumber,
                $"Only scan number {SingleScanNumber} is supported.");
        }
    }

    private static string GetFragmentationMethodFromFileName(string path)
    {
        // The first case-insensitive substring match wins, so order matters. "EThcD" contains
        // "hcD" and would match HCD, and "ETciD" contains "ciD" and would match CID, so the longer
        // names come first. The whole path, directory names included, is searched.
        var methods = new[] { "IR-ETD", "IR-EThcD", "IR-ETciD", "IRMPD", "EThcD", "ETciD", "HCD", "ETD", "CID", "ECD", "PTR", "UVPD" };
        foreach (var method in methods)
        {
            if (path.Contains(method, StringComparison.OrdinalIgnoreCase))
            {
                return method;
            }
        }
        return null;
    }

    /// <summary>
    /// No acquisition date is available, so the result is always null.
    /// </summary>
    public Task<DateTime?> GetDateAcquired(CancellationToken token = default) => Task.FromResult<DateTime?>(null);

    /// <summary>
    /// Scan filters are derived by the shared utility from this reader's own scan methods.
    /// </summary>
    public Task<ICollection<IScanFilterRules>> GetScanFilters(ITolerance precursorTolerance = null,
        ITolerance otherTolerances = null, CancellationToken cancellationToken = default)
        => InstrumentDataFileReaderUtility.GetScanFilters(this, precursorTolerance, otherTolerances, cancellationToken);

    public IAsyncEnumerable<IScanInfo> GetScanInfos(IScanFilterRules scanFilter = null,
        CancellationToken cancellationToken = default)
        => InstrumentDataFileReaderUtility.GetScanInfos(this, scanFilter, cancellationToken);

    public IAsyncEnumerable<CentroidScanInfo> GetCentroidScans(IScanFilterRules scanFilter = null,
        CancellationToken cancellationToken = default)
        => InstrumentDataFileReaderUtility.GetCentroidScans(this, scanFilter, cancellationToken);

    public IAsyncEnumerable<ProfileScanInfo> GetProfileScans(IScanFilterRules scanFilter = null,
        CancellationToken cancellationToken = default)
        => InstrumentDataFileReaderUtility.GetProfileScans(this, scanFilter, cancellationToken);

    public Task<ITimeScanIntensityData> GetBasePeakChromatogram(IScanFilterRules scanFilter = null,
        CancellationToken cancellationToken = default)
        => InstrumentDataFileReaderUtility.GetBasePeakChromatogram(this, scanFilter, cancellationToken);

    public Task<ITimeScanIntensityData> GetTotalIonChromatogram(IScanFilterRules scanFilter = null,
        CancellationToken cancellationToken = default)
        => InstrumentDataFileReaderUtility.GetTotalIonChromatogram(this, scanFilter, cancellationToken);

    public Task<ITimeScanIntensityData> GetSelectedIonChromatogram(Range<double> mzRange,
        IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default)
        => InstrumentDataFileReaderUtility.GetSelectedIonChromatogram(this, mzRange, scanFilter, cancellationToken);

    /// <summary>
    /// Each averaging overload creates a fresh Averager for the single scan. The cast picks the
    /// utility overload matching the averager interface the call needs.
    /// </summary>
    public Task<IProfileSpectrum> AverageProfile(System.Collections.Generic.IEnumerable<int> scanIndexes,
        CancellationToken cancellationToken = default)
        => InstrumentDataFileReaderUtility.AverageProfile(this, (IProfileAverager)new Averager(SingleScanNumber), scanIndexes, cancellationToken);

    public Task<ICentroidSpectrum> AverageCentroid(System.Collections.Generic.IEnumerable<int> scanIndexes,
        CancellationToken cancellationToken = default)
        => InstrumentDataFileReaderUtility.AverageCentroid(this, (ICentroidAverager)new Averager(SingleScanNumber), scanIndexes, cancellationToken);

    public Task<IProfileSpectrum> AverageProfile(IScanFilterRules scanFilter, CancellationToken cancellationToken = default)
        => InstrumentDataFileReaderUtility.AverageProfile(this, (IAverager)new Averager(SingleScanNumber), scanFilter, cancellationToken);

    public Task<ICentroidSpectrum> AverageCentroid(IScanFilterRules scanFilter, CancellationToken cancellationToken = default)
        => InstrumentDataFileReaderUtility.AverageCentroid(this, (IAverager)new Averager(SingleScanNumber), scanFilter, cancellationToken);

    public Task<IProfileSpectrum> AverageProfile(double rtStart, double rtEnd, CancellationToken cancellationToken = default)
        => InstrumentDataFileReaderUtility.AverageProfile(this, (IProfileAverager)new Averager(SingleScanNumber), rtStart, rtEnd, cancellationToken);

    public Task<ICentroidSpectrum> AverageCentroid(double rtStart, double rtEnd, CancellationToken cancellationToken = default)
        => InstrumentDataFileReaderUtility.AverageCentroid(this, (ICentroidAverager)new Averager(SingleScanNumber), rtStart, rtEnd, cancellationToken);

    /// <summary>
    /// Turns an array of ions into a profile spectrum by kernel density estimation, with ppm-spaced
    /// bins and resolution-based peak widths.
    /// </summary>
    private static class SpectrumUtility
    {
        public static IBandwidthCalculator GetBandwidthCalculator(double resolutionWeight = 1)
        {
            // Peak bandwidth follows a resolution model with a reference resolution of 140000,
            // passed with 200 as its next argument and scaled by resolutionWeight.
            return new ResolutionBandwidthCalculator(referenceRes: 140000, 200, resolutionWeight);
        }

        public static IProfileSpectrum CreateSpectrum(ParallelOptions po,
            ISpectralIon[] ions, bool isMzSpectrum = false, double resolutionWeight = 1, bool displayKilodaltons = false,
            double? shiftPpm = null)
        {
            // An empty ion array returns an empty spectrum at once; the Min and Max calls below
            // would throw on an empty sequence.
            if (ions.Length == 0)
            {
                return new ProfileSpectrum(Array.Empty<double>(), Array.Empty<double>());
            }

            var parameters = new KdeMassSpectrumCreator.Parameters();
            var ip = new MockCoreInformationProvider();
            var bandwidthCalculator = GetBandwidthCalculator(resolutionWeight);

            // The ions' lowest and highest m/z set the range handed to the constant ion count
            // noise calculator.
            var minMass = ions.Min(m => m.Mz);
            var maxMass = ions.Max(m => m.Mz);
            var noiseCalculator = new NoiseCalculators.ConstIonCountNoiseCalculator(1d, minMass, maxMass, numSamples: 100,
                bandwidthCalculator, ip);

            // The lambda's minMass and maxMass are its own parameters, supplied when the factory
            // is invoked, not the ion range computed above.
            var binFunc = new BinnerFactory((minMass, maxMass, cutOffSigma) =>
            {
                // A zero lower bound is raised to 0.000001 before the ppm binner is built.
                if (minMass == 0)
                {
                    minMass = .000001;
                }

                // Bin width in ppm depends on the range midpoint. For 1000 to 50000 the midpoint
                // is 25500, below 500000, so d is 0.45; at resolutionWeight 2 it becomes 0.9.
                // Midpoints of 500000 or more use 2.5.
                var d = minMass + (maxMass - minMass) / 2 < 500000 ? .45 : 2.5;

                // A zero or negative resolutionWeight leaves d unscaled rather than zeroing or
                // flipping it.
                if (resolutionWeight > 0)
                {
                    d *= resolutionWeight;
                }

                return new PPMBinner(ppm: d, minMass, maxMass, cutOffSigma);
            });

            var spectrumCreator = new KdeMassSpectrumCreator(parameters, new NormalDistributionFactory(bandwidthCalculator),
                binFunc, po, noiseCalculator);

            // The m/z path casts every ion to IHasMz, and an ion not implementing it throws
            // InvalidCastException when the array is built.
            var spectrum = (isMzSpectrum ? spectrumCreator.CreateMz(ions.Cast<IHasMz>().ToArray()) : spectrumCreator.Create(ions));

            // Zero trimming runs only when the spectrum has more than one point.
            if (spectrum.Length > 1)
            {
                spectrum = spectrum.TrimZeros(1);
            }

            // Only mass-domain spectra are rescaled: each x value is divided by 1000, so 25000
            // becomes 25.
            if (!isMzSpectrum && displayKilodaltons)
            {
                var xAxis = spectrum.GetMz();
                for (var i = 0; i < xAxis.Length; i++)
                {
                    xAxis[i] = xAxis[i] / 1000;
                }
            }

            // The ppm shift applies only when a value is supplied.
            if (shiftPpm != null)
            {
                spectrum.ShiftPpm(shiftPpm.Value);
            }

            // The final spectrum is wrapped together with the source ions.
            return PlusProtonProfileSpectrum.Create(spectrum, ions);
        }
    }
}
