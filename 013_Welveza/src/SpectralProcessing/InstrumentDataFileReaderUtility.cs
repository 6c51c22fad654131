/*
 * Reads scans from an instrument data file reader and turns them into scan streams, distinct
 * scan-filter rules, chromatograms and averaged spectra. It also wraps a plain reader so that it
 * offers the extended interface. Every scan walk goes through GetScanInfos, which visits scan
 * numbers in order and applies an optional filter; the centroid and profile streams and the
 * chromatogram builder are layered on top of it. Averaging first turns a filter or a
 * retention-time window into scan numbers, then lazily streams those spectra into an averager. The
 * wrapper forwards data reads to its inner reader and sends averaging and filter discovery back
 * through these helpers with itself as the reader. The class has no fields, so each call reads
 * from the reader again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welveza.MassSpectrometry;
using Welveza.Tools;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.SpectralProcessing;

public static class InstrumentDataFileReaderUtility
{
    // ── Factory helpers ──────────────────────────────────────────────────────

    public static IInstrumentDataFileReaderExtended GetReaderExtended(
        this IInstrumentDataFileReader reader,
        IAverager averager)
    {
        // If the native reader already implements the interface, return it as-is
        if (reader is IInstrumentDataFileReaderExtended readerEx)
            return readerEx;

        // Otherwise wrap the basic reader and inject the averager
        return new ExtendedReaderWrapper(reader, averager);
    }

    /// <summary>
    /// Makes two reader calls for one scan, the header first and then the profile data, and pairs
    /// the results; the wrapper's GetProfileScanInfo relies on it.
    /// </summary>
    public static async Task<ProfileScanInfo> GetProfileScanInfo(IInstrumentDataFileReader reader, int scanNumber, CancellationToken cancellationToken = default)
    {
        var scanInfo = await reader.GetScanInfo(scanNumber, cancellationToken);
        return new ProfileScanInfo(await reader.GetProfileScanData(scanNumber, cancellationToken), scanInfo);
    }

    /// <summary>
    /// Centroid counterpart of GetProfileScanInfo: the same two sequential reads, pairing the
    /// header with centroid data.
    /// </summary>
    public static async Task<CentroidScanInfo> GetCentroidScanInfo(IInstrumentDataFileReader reader, int scanNumber, CancellationToken cancellationToken = default)
    {
        var scanInfo = await reader.GetScanInfo(scanNumber, cancellationToken);
        return new CentroidScanInfo(await reader.GetCentroidScanData(scanNumber, cancellationToken), scanInfo);
    }

    // ── Scan filter discovery ─────────────────────────────────────────────────

    public static async Task<ICollection<IScanFilterRules>> GetScanFilters(
        IInstrumentDataFileReader reader,
        ITolerance? precursorTolerance = null,
        ITolerance? otherTolerances = null,
        CancellationToken cancellationToken = default)
    {
        // The set uses ScanFilterEqualityComparer, so scans whose rules that comparer treats as
        // equal collapse into one entry; a file with a thousand scans but only two such rule
        // groups yields two rules.
        var scanFilters = new HashSet<IScanFilterRules>(new ScanFilterEqualityComparer());

        // A plain reader is walked with GetScanInfos below. ExtendedReaderWrapper passes itself
        // here, and its own GetScanInfos forwards to that same helper on the inner reader.
        var scanEnumerable = reader is IInstrumentDataFileReaderExtended ext
            ? ext.GetScanInfos(cancellationToken: cancellationToken)
            : GetScanInfos(reader, cancellationToken: cancellationToken);

        // Every scan is visited with no filter, so the cost grows with the number of scans in the
        // file.
        await foreach (var scanInfo in scanEnumerable)
        {
            // Each rule is built from that scan's header and the given tolerances; null tolerances
            // are passed on as they are.
            var filterRule = new ScanFilterRules(scanInfo, true, precursorTolerance, otherTolerances);
            scanFilters.Add(filterRule);
        }

        // The distinct rules are sorted with the default comparer of their type instead of being
        // returned in the set's enumeration order.
        return scanFilters.OrderBy(x => x).ToList();
    }

    // ── Streaming async enumerables ───────────────────────────────────────────

    public static async IAsyncEnumerable<IScanInfo> GetScanInfos(
        IInstrumentDataFileReader reader,
        IScanFilterRules? scanFilter = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Walks scan numbers inclusively from FirstScanNumber to LastScanNumber and requests every
        // number in between; if the first exceeds the last, nothing is yielded.
        for (var scanNumber = reader.FirstScanNumber; scanNumber <= reader.LastScanNumber; scanNumber++)
        {
            // Cancellation is checked once per scan, before the header read, so a cancelled token
            // stops the walk at the next scan with OperationCanceledException.
            cancellationToken.ThrowIfCancellationRequested();

            var scanInfo = await reader.GetScanInfo(scanNumber);
            // With no filter, every scan is yielded. With a filter, rejected scans are still read,
            // because their header is needed to test them.
            if (scanFilter is not null && !scanFilter.PassesFilter(scanInfo))
                continue;

            yield return scanInfo;
        }
    }

    public static async IAsyncEnumerable<CentroidScanInfo> GetCentroidScans(
        IInstrumentDataFileReader reader,
        IScanFilterRules? scanFilter = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The token goes into GetScanInfos and also into WithCancellation. Data is read only for
        // headers that pass the filter, so a rejected scan costs only a header read.
        await foreach (var scanInfo in GetScanInfos(reader, scanFilter, cancellationToken)
                          .WithCancellation(cancellationToken))
        {
            var scanData = await reader.GetCentroidScanData(scanInfo.ScanNumber, cancellationToken);
            yield return new CentroidScanInfo(scanData, scanInfo);
        }
    }

    public static async IAsyncEnumerable<ProfileScanInfo> GetProfileScans(
        IInstrumentDataFileReader reader,
        IScanFilterRules? scanFilter = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var scanInfo in GetScanInfos(reader, scanFilter, cancellationToken)
                          .WithCancellation(cancellationToken))
        {
            // Each scan's profile data is fetched only when the consumer advances to it, one scan
            // at a time.
            var scanData = await reader.GetProfileScanData(scanInfo.ScanNumber, cancellationToken);
            yield return new ProfileScanInfo(scanData, scanInfo);
        }
    }

    // ── Chromatogram builders ────────────────────────────────────────────────

    public static Task<ITimeScanIntensityData> GetTotalIonChromatogram(
        IInstrumentDataFileReader reader,
        IScanFilterRules? scanFilter = null,
        CancellationToken cancellationToken = default)
        => GetChromatogram(reader,
            x => x.Intensity.Length > 0 ? x.Intensity.Sum() : 0.0,
            ChromatogramTraceType.TotalIonChromatogram,
            scanFilter, cancellationToken);

    /// <summary>
    /// Base peak takes the largest centroid intensity in each scan. Max throws on an empty array,
    /// so the length check lets a scan with no peaks contribute 0, just as the total-ion sum does.
    /// </summary>
    public static Task<ITimeScanIntensityData> GetBasePeakChromatogram(
        IInstrumentDataFileReader reader,
        IScanFilterRules? scanFilter = null,
        CancellationToken cancellationToken = default)
        => GetChromatogram(reader,
            x => x.Intensity.Length > 0 ? x.Intensity.Max() : 0.0,
            ChromatogramTraceType.BasePeakChromatogram,
            scanFilter, cancellationToken);

    /// <summary>
    /// Selected ion sums the intensities of centroids whose m/z lies in the range, with both ends
    /// inclusive.
    /// </summary>
    public static Task<ITimeScanIntensityData> GetSelectedIonChromatogram(
        IInstrumentDataFileReader reader,
        Range<double> mzRange,
        IScanFilterRules? scanFilter = null,
        CancellationToken cancellationToken = default)
        => GetChromatogram(reader,
            data =>
            {
                var intensity = 0.0;
                // For example, Mz {100, 200, 300} with Intensity {5, 7, 9} and a range of 150 to
                // 300 gives 7 + 9 = 16; a scan with no peak in range gives 0.
                for (var i = 0; i < data.Length; i++)
                    if (data.Mz[i] >= mzRange.Minimum && data.Mz[i] <= mzRange.Maximum)
                        intensity += data.Intensity[i];
                return intensity;
            },
            ChromatogramTraceType.SelectedIonChromatogram,
            scanFilter, cancellationToken);

    // ── AverageProfile / AverageCentroid ─────────────────────────────────────

    /// <summary>
    /// Streams the profile spectra of the given scans into the averager.
    /// Works on any reader; no native reader support required.
    /// </summary>
    public static async Task<IProfileSpectrum> AverageProfile(
        IInstrumentDataFileReader reader,
        IProfileAverager averager,
        IEnumerable<int> scanIndexes,
        CancellationToken cancellationToken = default)
    {
        // The stream is lazy: no spectrum is read until the averager enumerates it, so the reads
        // happen inside Average, in the order of scanIndexes. A duplicate index is read and
        // streamed again.
        var stream = GetProfileSpectra(reader, scanIndexes);
        return await averager.Average(stream, cancellationToken);
    }

    /// <summary>
    /// Streams the centroid spectra of the given scans into the averager.
    /// </summary>
    public static async Task<ICentroidSpectrum> AverageCentroid(
        IInstrumentDataFileReader reader,
        ICentroidAverager averager,
        IEnumerable<int> scanIndexes,
        CancellationToken cancellationToken = default)
    {
        // Same lazy streaming as the profile overload, using centroid data.
        var stream = GetCentroidSpectra(reader, scanIndexes);
        return await averager.Average(stream, cancellationToken);
    }
    
    /// <summary>
    /// The filter is first resolved to a complete list of matching headers, which walks the whole
    /// file, before any spectrum is read. The IAverager is then passed to the scan-list overload as
    /// its profile averager.
    /// </summary>
    public static async Task<IProfileSpectrum> AverageProfile(
        IInstrumentDataFileReader reader,
        IAverager averager,
        IScanFilterRules scanFilter,
        CancellationToken cancellationToken = default)
    {
        var scanInfos = await GetScanInfos(reader, scanFilter).ToListAsync();
        return await AverageProfile(reader, averager, scanInfos.Select(s => s.ScanNumber), cancellationToken);
    }
    
    /// <summary>
    /// The filter pass finishes before averaging starts; the matching scan numbers then feed the
    /// scan-list AverageCentroid.
    /// </summary>
    public static async Task<ICentroidSpectrum> AverageCentroid(
        IInstrumentDataFileReader reader,
        IAverager averager,
        IScanFilterRules scanFilter,
        CancellationToken cancellationToken = default)
    {
        var scanInfos = await GetScanInfos(reader, scanFilter).ToListAsync();
        return await AverageCentroid(reader, averager, scanInfos.Select(s => s.ScanNumber), cancellationToken);
    }

    /// <summary>Average profile spectra over a retention-time range.</summary>
    public static async Task<IProfileSpectrum> AverageProfile(
        IInstrumentDataFileReader reader,
        IProfileAverager averager,
        double rtStart,
        double rtEnd,
        CancellationToken cancellationToken = default)
    {
        // Each endpoint is mapped to a scan by its own retention-time lookup, so one call walks
        // the whole file twice.
        var start = await GetScanNumberFromRetentionTime(reader, rtStart);
        var end   = await GetScanNumberFromRetentionTime(reader, rtEnd);
        // Every scan number from start to end inclusive is averaged, whether or not it has a
        // retention time; start 120 and end 150 give Range(120, 31), that is scans 120 to 150. If
        // end is start - 1 the range is empty, and if end is lower still Enumerable.Range throws
        // ArgumentOutOfRangeException for the negative count.
        return await AverageProfile(reader, averager, Enumerable.Range(start, end - start + 1), cancellationToken);
    }

    public static async Task<ICentroidSpectrum> AverageCentroid(
        IInstrumentDataFileReader reader,
        ICentroidAverager averager,
        double rtStart,
        double rtEnd,
        CancellationToken cancellationToken = default)
    {
        var start = await GetScanNumberFromRetentionTime(reader, rtStart);
        var end   = await GetScanNumberFromRetentionTime(reader, rtEnd);
        // Same endpoint mapping and inclusive span as the profile version.
        return await AverageCentroid(reader, averager, Enumerable.Range(start, end - start + 1), cancellationToken);
    }
    
    /// <summary>
    /// Yields spectra in the given order and starts each read only when the consumer asks for the
    /// next item.
    /// </summary>
    private static async IAsyncEnumerable<IProfileSpectrum> GetProfileSpectra(
        IInstrumentDataFileReader reader,
        IEnumerable<int> scanIndexes)
    {
        foreach (var scanIndex in scanIndexes)
        {
            yield return await reader.GetProfileScanData(scanIndex); 
        }
    }
    
    private static async IAsyncEnumerable<ICentroidSpectrum> GetCentroidSpectra(
        IInstrumentDataFileReader reader,
        IEnumerable<int> scanIndexes)
    {
        foreach (var scanIndex in scanIndexes)
        {
            yield return await reader.GetCentroidScanData(scanIndex); 
        }
    }
    
    
    /// <summary>
    /// Maps a retention time to a scan number by searching the sorted times of all scans that have
    /// one.
    /// </summary>
    public static async Task<int> GetScanNumberFromRetentionTime(
        IInstrumentDataFileReader reader,
        double retentionTime)
    {
        // Every header is read on each call, with no filter, so each lookup is a full pass over
        // the file.
        var scanInfos = await GetScanInfos(reader)
            .ToListAsync();
        // Scans without a retention time are dropped. The rest are sorted by time so the binary
        // search gets ascending input, and OrderBy is stable, so scans with equal times keep their
        // file order.
        var sortedInfos = scanInfos.Where(s => s.RetentionTime != null)
            .OrderBy(s => s.RetentionTime)
            .ToList();
        // The time array is built from sortedInfos in the same order, so the returned index points
        // back to the matching header.
        var ind = sortedInfos.Select(s => s.RetentionTime!.Value)
            .ToArray()
            .BinarySearchClosestOrEqualValue(retentionTime);
        return sortedInfos[ind].ScanNumber;
    }

    // ── Private: shared chromatogram builder ─────────────────────────────────

    private static async Task<ITimeScanIntensityData> GetChromatogram(
        IInstrumentDataFileReader reader,
        Func<ICentroidSpectrumFullData, double> getIntensityValue,
        ChromatogramTraceType traceType,
        IScanFilterRules? scanFilter = null,
        CancellationToken cancellationToken = default)
    {
        // LastScanNumber is only the initial capacity; it is an upper bound on the scan count when
        // numbering starts at 1 or higher, and it does not limit how many entries are added.
        var scans = new List<int>(reader.LastScanNumber);
        var intensities = new List<double>(reader.LastScanNumber);
        var times = new List<double>(reader.LastScanNumber);

        // Scans arrive in ascending scan order after filtering, so the three lists stay parallel:
        // index i holds one scan's number, value and time.
        await foreach (var scanInfo in GetCentroidScans(reader, scanFilter, cancellationToken))
        {
            // The centroid data is expanded to full arrays so the intensity delegate can read Mz,
            // Intensity and Length directly.
            var fullData = scanInfo.Spectrum.GetFullCentroidData();
            var intensity = getIntensityValue(fullData);

            scans.Add(scanInfo.ScanInfo.ScanNumber);
            intensities.Add(intensity);

            // A scan without a retention time aborts the whole chromatogram with TopDownException.
            // The entries already added for that scan are discarded along with the lists, so no
            // partial trace is returned.
            if (!scanInfo.ScanInfo.RetentionTime.HasValue)
                throw new TopDownException("Scan is missing retention time.");

            times.Add(scanInfo.ScanInfo.RetentionTime.Value);
        }

        // The arrays are handed over without copying, and the data object exposes these same
        // arrays.
        return new TimeScanIntensityFullData(
            times.ToArray(),
            scans.ToArray(),
            intensities.ToArray(),
            traceType);
    }

    // ── Concrete chromatogram data ───────────────────────────────────────────

    private class TimeScanIntensityFullData : ITimeScanIntensityFullData
    {
        /// <summary>
        /// Length comes from Times alone, so the other two arrays are expected to have the same
        /// length, which GetChromatogram keeps.
        /// </summary>
        public TimeScanIntensityFullData(double[] times, int[] scans, double[] intensities, ChromatogramTraceType traceType)
        {
            Times = times;
            Scans = scans;
            Intensities = intensities;
            TraceType = traceType;
        }

        public double[] Times { get; }
        public int[] Scans { get; }
        public double[] Intensities { get; }
        /// <summary>
        /// On an empty chromatogram, such as one from a filter that matched no scan, the first and
        /// last accessors throw IndexOutOfRangeException.
        /// </summary>
        public double FirstTime => Times[0];
        public double LastTime => Times[Length - 1];
        public int? FirstScanNumber => Scans[0];
        public int? LastScanNumber => Scans[Length - 1];
        public int Length => Times.Length;
        public ChromatogramTraceType TraceType { get; }
        /// <summary>
        /// Returns itself because it already holds full data. The getters below return the stored
        /// arrays directly, so a caller's changes to them show up in this object.
        /// </summary>
        public ITimeScanIntensityFullData GetFullData() => this;
        public double[] GetIntensities() => Intensities;
        public int[] GetScanNumbers() => Scans;
        public double[] GetTimes() => Times;
    }

    // ── Extended-reader wrapper ───────────────────────────────────────────────
    //
    // Wraps any IInstrumentDataFileReader that does NOT implement
    // IInstrumentDataFileReaderExtended, adding averager-backed methods.

    private class ExtendedReaderWrapper : IInstrumentDataFileReaderExtended
    {
        /// <summary>
        /// The wrapped reader: data reads go straight to it, and Dispose disposes it, so the
        /// wrapper owns its lifetime.
        /// </summary>
        private readonly IInstrumentDataFileReader _reader;
        /// <summary>
        /// Averager injected at construction and used by every Average call on this wrapper, for
        /// profile and centroid work alike.
        /// </summary>
        private readonly IAverager _averager;

        public ExtendedReaderWrapper(IInstrumentDataFileReader reader, IAverager averager)
        { _reader = reader; _averager = averager; }

        // ── IInstrumentDataFileReader pass-through ────────────────────────
        public int FirstScanNumber => _reader.FirstScanNumber;
        public int LastScanNumber  => _reader.LastScanNumber;
        public string FilePath     => _reader.FilePath;

        // ── Averager methods ──────────────────────────────────────────────
        public async Task<IProfileSpectrum> AverageProfile(
            IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default)
            => await InstrumentDataFileReaderUtility.AverageProfile(this, _averager, scanIndexes, cancellationToken);

        /// <summary>
        /// The averaging methods pass the wrapper itself, not _reader, as the reader, so spectra
        /// are fetched through the pass-through methods below.
        /// </summary>
        public async Task<ICentroidSpectrum> AverageCentroid(
            IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default)
            => await InstrumentDataFileReaderUtility.AverageCentroid(this, _averager, scanIndexes, cancellationToken);

        public async Task<IProfileSpectrum> AverageProfile(
            IScanFilterRules scanFilter,  CancellationToken cancellationToken = default)
            => await InstrumentDataFileReaderUtility.AverageProfile(this, _averager, scanFilter, cancellationToken);

        public async Task<ICentroidSpectrum> AverageCentroid(
            IScanFilterRules scanFilter,  CancellationToken cancellationToken = default)
            => await InstrumentDataFileReaderUtility.AverageCentroid(this, _averager, scanFilter, cancellationToken);

        /// <summary>
        /// Retention-time endpoints are resolved by walking the headers through this wrapper, two
        /// full passes per call.
        /// </summary>
        public async Task<IProfileSpectrum> AverageProfile(double rtStart, double rtEnd, CancellationToken cancellationToken = default)
            => await InstrumentDataFileReaderUtility.AverageProfile(this, _averager, rtStart, rtEnd, cancellationToken);

        public async Task<ICentroidSpectrum> AverageCentroid(double rtStart, double rtEnd, CancellationToken cancellationToken = default)
            => await InstrumentDataFileReaderUtility.AverageCentroid(this, _averager, rtStart, rtEnd, cancellationToken);

        // ── IInstrumentDataFileReader methods, mostly served by the inner reader ──
        public void Dispose() => _reader?.Dispose();

        /// <summary>
        /// Chromatograms are built from _reader directly, bypassing the wrapper. The result is the
        /// same because the wrapper forwards reads unchanged.
        /// </summary>
        public async Task<ITimeScanIntensityData> GetBasePeakChromatogram(
            IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
            => await InstrumentDataFileReaderUtility.GetBasePeakChromatogram(_reader, scanFilter, cancellationToken);

        public async Task<ICentroidSpectrum> GetCentroidScanData(
            int scanNumber, CancellationToken cancellationToken = default)
            => await _reader.GetCentroidScanData(scanNumber, cancellationToken);

        public async Task<CentroidScanInfo> GetCentroidScanInfo(
            int scanNumber, CancellationToken cancellationToken = default)
            => await InstrumentDataFileReaderUtility.GetCentroidScanInfo(_reader, scanNumber, cancellationToken);

        public async IAsyncEnumerable<CentroidScanInfo> GetCentroidScans(
            IScanFilterRules? scanFilter = null,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            await foreach (var item in InstrumentDataFileReaderUtility.GetCentroidScans(
                               _reader, scanFilter, cancellationToken).WithCancellation(cancellationToken))
                yield return item;
        }

        public Task<DateTime?> GetDateAcquired(CancellationToken token = new CancellationToken())
        {
            // The only wrapper created in this file comes from GetReaderExtended, which wraps only
            // readers that are not extended. For such wrappers this check fails, so the result is
            // a completed task holding null.
            return _reader is IInstrumentDataFileReaderExtended extended ? extended.GetDateAcquired(token) : Task.FromResult<DateTime?>(null);
        }

        /// <summary>
        /// Forwarded without a cancellation token because this member takes none.
        /// </summary>
        public async Task<double> GetIsolationWindowWidth(int scanNumber)
            => await _reader.GetIsolationWindowWidth(scanNumber);

        public async Task<IProfileSpectrum> GetProfileScanData(
            int scanNumber, CancellationToken cancellationToken = default)
            => await _reader.GetProfileScanData(scanNumber, cancellationToken);

        public async Task<ProfileScanInfo> GetProfileScanInfo(
            int scanNumber, CancellationToken cancellationToken = default)
            => await InstrumentDataFileReaderUtility.GetProfileScanInfo(_reader, scanNumber, cancellationToken);

        public async IAsyncEnumerable<ProfileScanInfo> GetProfileScans(
            IScanFilterRules? scanFilter = null,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            await foreach (var item in InstrumentDataFileReaderUtility.GetProfileScans(
                               _reader, scanFilter, cancellationToken).WithCancellation(cancellationToken))
                yield return item;
        }

        public async Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default)
            => await _reader.GetScanInfo(scanNumber, cancellationToken);

        /// <summary>
        /// Re-yields the helper's headers from the inner reader. GetScanFilters takes its extended
        /// branch for this wrapper and relies on this enumeration.
        /// </summary>
        public async IAsyncEnumerable<IScanInfo> GetScanInfos(
            IScanFilterRules? scanFilter = null,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            await foreach (var item in InstrumentDataFileReaderUtility.GetScanInfos(
                               _reader, scanFilter, cancellationToken).WithCancellation(cancellationToken))
                yield return item;
        }

        public async Task<ITimeScanIntensityData> GetSelectedIonChromatogram(
            Range<double> mzRange, IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
            => await InstrumentDataFileReaderUtility.GetSelectedIonChromatogram(_reader, mzRange, scanFilter, cancellationToken);

        public async Task<ITimeScanIntensityData> GetTotalIonChromatogram(
            IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
            => await InstrumentDataFileReaderUtility.GetTotalIonChromatogram(_reader, scanFilter, cancellationToken);
        
        public Task<ICollection<IScanFilterRules>> GetScanFilters(
            ITolerance? precursorTolerance = null, 
            ITolerance? otherTolerances = null,
            CancellationToken cancellationToken = default)
        {
            // Passes this wrapper instead of _reader, so GetScanFilters enumerates scans through
            // GetScanInfos above.
            return InstrumentDataFileReaderUtility.GetScanFilters(this, precursorTolerance, otherTolerances, cancellationToken);
        }
    }
}
