/*
 * Reads mzML mass-spectrometry data through an ISubStreamFactory, which hands out byte ranges of
 * the underlying data. Creation first builds an index that maps each scan number to a byte chunk.
 * It prefers the indexList whose offset is written near the end of the data, and otherwise scans
 * the whole content for spectrum and chromatogram opening tags. Each later query opens only the
 * chunk or range it needs and walks it with an async XmlReader, filling a nested MzmlSpectrum or
 * precursor record from cvParam accessions and decoding binary arrays only when they are asked
 * for. Chromatograms, centroiding and averaging are built on these parsed spectra, using the
 * centroider and averager passed in at creation.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using TopDownProteomics.MassSpectrometry;
using System.Text.RegularExpressions;
using System.Xml;
using Welveza;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.Tools;

namespace Welveza.IO.Mzml
{
    /// <summary>
    /// The index and the scan range are fixed at construction. The only later change to an instance
    /// is the stream factory swap made on a clone in CloneWithNewStreamFactory.
    /// </summary>
    public class MzmlFileReader : IInstrumentDataFileReaderExtended
    {
        /// <summary>
        /// Async must be on, because every read in this class goes through ReadAsync and the other
        /// async XmlReader methods, and those throw on a reader created without it.
        /// </summary>
        private static readonly XmlReaderSettings _xmlReaderSettings = new()
        {
            Async = true
        };

        /// <summary>
        /// Alternatives for the scan number inside an index idRef. Match returns the earliest
        /// position where any alternative matches, and only the group of that alternative gets a
        /// value; the groups of the other alternatives stay empty.
        /// </summary>
        private static Regex _scanRegex = new Regex(@"scan=([0-9]+)|scanId=([0-9]+)|spectrum=([0-9]+)|cycle=([0-9]+)");
        /// <summary>
        /// Captures the byte offset of the indexList element, which indexed mzML writes near the
        /// end of the data.
        /// </summary>
        private static Regex _indexRegex = new Regex(@"<indexListOffset>(\d+)</indexListOffset>");
        /// <summary>
        /// Read length used when only the start of a region is known: the header for the timestamp,
        /// processing and instrument lists, a single chromatogram, and the whole content when its
        /// total length is unknown. Content beyond this many bytes is not seen by those reads.
        /// </summary>
        private static int _substreamSizeBytes = 1000000;
        /// <summary>
        /// Controlled-vocabulary accessions compared with cvParam accession attributes. Matching is
        /// by exact string equality.
        /// </summary>
        private static string _scanWindowLowerLimitAccession = "MS:1000501";
        private static string _scanWindowUpperLimitAccession = "MS:1000500";
        private static string _msLevelAccession = "MS:1000511";
        private static string _centroidSpectrumAccession = "MS:1000127";
        private static string _profileSpectrumAccession = "MS:1000128";

        /// <summary>
        /// Source of every byte range read after creation. It is replaced only in clones and is
        /// disposed together with this reader.
        /// </summary>
        private ISubStreamFactory _streamFactory;

        /// <summary>
        /// Used only by the averaging methods. Most of them cast it to ICentroidAverager or
        /// IProfileAverager, so they fail with InvalidCastException if it does not implement the
        /// interface they need.
        /// </summary>
        internal readonly IAverager _averager;
        /// <summary>
        /// Converts profile spectra whenever centroid data is requested; centroid spectra pass
        /// through unchanged.
        /// </summary>
        internal readonly ICentroider _centroider;

        /// <summary>
        /// Builds the index before constructing the reader, so all index work and its failures
        /// happen here rather than on the first query. calculateIndices allows the slow
        /// full-content scan as a fallback. forceSequentialIndicesFromOne numbers the stored index
        /// entries 1..n instead of parsing their idRef.
        /// </summary>
        public static async Task<MzmlFileReader> Create(ISubStreamFactory subStreamFactory, ICentroider centroider, IAverager averager, bool calculateIndices = true, bool forceSequentialIndicesFromOne = false, CancellationToken token = default)
        {
            return new MzmlFileReader(
                await GetIndices(subStreamFactory, calculateIndices, forceSequentialIndicesFromOne, token),
                subStreamFactory, centroider, averager);
        }

        public static async Task<MzmlFileReader> Create(string filePath, ICentroider centroider, IAverager averager, bool calculateIndices = true, bool forceSequentialIndicesFromOne = false, CancellationToken token = default)
        {
            // The opened file stream belongs to the factory and is released when the reader is
            // disposed.
            var reader = await Create(
                new StreamSubStreamFactory(File.OpenRead(filePath)),
                centroider, averager, calculateIndices, forceSequentialIndicesFromOne, token);
            // Only this overload records a path; readers created from a stream or a factory leave
            // FilePath null.
            reader.FilePath = filePath;
            return reader;
        }

        public static async Task<MzmlFileReader> Create(Stream stream, ICentroider centroider, IAverager averager, bool calculateIndices = true, bool forceSequentialIndicesFromOne = false, CancellationToken token = default)
        {
            return await Create(
                new StreamSubStreamFactory(stream),
                centroider, averager, calculateIndices, forceSequentialIndicesFromOne, token);
        }

        /// <summary>
        /// SpectrumIndex maps a scan number to the byte start and length of its spectrum element.
        /// ChromatogramIndex maps a chromatogram id only to its start offset, because chromatograms
        /// are read with a fixed-size window.
        /// </summary>
        internal record MzmlIndices(Dictionary<int, Chunk> SpectrumIndex, Dictionary<string, long> ChromatogramIndex);

        /// <summary>
        /// The spectrum index must hold at least one entry, because Min and Max throw on an empty
        /// sequence. First and last scan numbers are the smallest and largest keys, so numbers
        /// between them may be missing, and callers check for a key before reading it.
        /// </summary>
        private MzmlFileReader(MzmlIndices indices, ISubStreamFactory streamFactory, ICentroider centroider,
            IAverager averager, int? missingLevelOverride = null)
        {
            _indices = indices;
            _streamFactory = streamFactory;
            _centroider = centroider;
            _averager = averager;
            FirstScanNumber =_indices.SpectrumIndex.Min(x => x.Key);
            LastScanNumber =_indices.SpectrumIndex.Max(x => x.Key);
        }

        /// <summary>
        /// Copy constructor that shares the same index object and helper instances rather than
        /// copying them.
        /// </summary>
        private MzmlFileReader(MzmlFileReader reader) 
        {
            _indices = reader._indices;
            _streamFactory = reader._streamFactory;
            _centroider = reader._centroider;
            _averager = reader._averager;
            FirstScanNumber = reader.FirstScanNumber;
            LastScanNumber = reader.LastScanNumber;
        }

        /// <summary>
        /// The clone shares the index and the helpers; only the byte source differs. The new
        /// factory must therefore serve the same bytes at the same offsets as the original, or
        /// every indexed chunk will point at the wrong content.
        /// </summary>
        internal MzmlFileReader CloneWithNewStreamFactory(ISubStreamFactory subStreamFactory)
        {
            var reader = new MzmlFileReader(this);
            reader._streamFactory = subStreamFactory;
            return reader;
        }

        private static XmlReader GetXmlReader(Stream stream)
        {
            return XmlReader.Create(stream, _xmlReaderSettings);
        }

        /// <summary>
        /// Chooses how the index is obtained: the stored indexList when its offset can be found and
        /// parsed, otherwise a full scan if calculateIndices allows it. A failure while reading the
        /// stored index also falls back to the scan when allowed, and otherwise the original
        /// exception is rethrown. With no offset and no fallback, NoMzmlIndicesException is thrown.
        /// </summary>
        private static async Task<MzmlIndices> GetIndices(ISubStreamFactory subStream, bool calculateIndices,
            bool forceSequentialIndicesFromOne, CancellationToken token)
        {
            var indexOffset = await FindIndexOffset(subStream, token);
            if (indexOffset != null)
            {
                try
                {
                    return await GetIndices(subStream, indexOffset.Value, forceSequentialIndicesFromOne, token);
                }
                catch (Exception e)
                {
                    if (calculateIndices)
                    {
                        return await CalculateIndices(subStream, token);
                    }
                    else
                    {
                        throw;
                    }
                }
            } else if (calculateIndices)
            {
                return await CalculateIndices(subStream, token);
            }
            else
            {
                throw new NoMzmlIndicesException();
            }
        }

        /// <summary>
        /// Reads the tail of the data, of the size 200 given to GetStreamFromEnd, as text and takes
        /// the first indexListOffset number in it. Returns null when that tail lacks the element or
        /// when its number does not fit a long.
        /// </summary>
        private static async Task<long?> FindIndexOffset(ISubStreamFactory streamFactory, CancellationToken token)
        {
            using (var stream = await SubStreamFactoryUtility.GetStreamFromEnd(streamFactory, 200, token))
            using (var reader = new StreamReader(stream))
            {
                var s = await reader.ReadToEndAsync();
                var match = _indexRegex.Match(s);
                if (match.Success && long.TryParse(match.Groups[1].Value, out var value))
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// Fallback index built by reading the entire content one character at a time. Each '&lt;'
        /// whose rest of line starts with "spectrum " records a spectrum start, numbered 1, 2, 3 in
        /// order of appearance, whatever scan number its id holds. Each "chromatogram " tag records
        /// its start under its id. Cancellation stops the scan early and returns whatever was found
        /// so far.
        /// </summary>
        private static async Task<MzmlIndices> CalculateIndices(ISubStreamFactory streamFactory, CancellationToken token)
        {
            // Kept as an ordered list because order of appearance decides the chunk boundaries in
            // ConvertToChunks.
            var spectrumOffsets = new List<Tuple<int, long>>();
            var chromatogramOffsets = new Dictionary<string, long>();
            var currentSpectrumIndex = 0;

            // When the total length is unknown, only the first _substreamSizeBytes are requested,
            // so spectra beyond that point are not indexed.
            using (var stream = await streamFactory.GetStream(0, await streamFactory.GetTotalLength(token) ?? _substreamSizeBytes, token))
            using (StreamReader streamReader = new StreamReader(stream))
            using (var tracker = new TrackingTextReader(streamReader))
            {
                // Reading a single character at a time lets the tracker's position, taken right
                // after a '<', identify where that tag starts.
                char[] buffer = new char[1];

                while (true)
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    var nread = await tracker.ReadAsync(buffer);
                    if (nread == 0)
                    {
                        break;
                    }

                    var c = buffer[0];
                    if (c == '<')
                    {
                        // The '<' has already been consumed, so one is subtracted to point at the
                        // tag's first character. ReadLineAsync then consumes the rest of the line,
                        // and the next iteration starts on the following line.
                        var positionBeforeTag = tracker.Position - 1;
                        var line = await tracker.ReadLineAsync();
                        // The trailing space excludes spectrumList and other names that share the
                        // prefix.
                        if (line != null && line.StartsWith("spectrum ", StringComparison.Ordinal))
                        {
                            spectrumOffsets.Add(new Tuple<int, long>(++currentSpectrumIndex, positionBeforeTag));
                        }
                        else if (line != null && line.StartsWith("chromatogram ", StringComparison.Ordinal))
                        {
                            // Only ids made solely of letters are captured: id="TIC" gives the key
                            // TIC, while an id with digits or punctuation fails the match and that
                            // chromatogram is left out. A repeated id makes Dictionary.Add throw.
                            var match = Regex.Match(line, @"id=""([a-zA-Z]+)""");
                            if (match.Success)
                            {
                                if (match.Groups.Count == 2)
                                {
                                    chromatogramOffsets.Add(match.Groups[1].Value, positionBeforeTag);
                                }
                            }
                        }
                    }
                }

                // The final spectrum's chunk runs to the stream's position once reading has
                // finished, so it also covers any trailing content after that spectrum.
                return new MzmlIndices(ConvertToChunks(spectrumOffsets, stream.Position), chromatogramOffsets);
            }
        }

        /// <summary>
        /// Reads the stored indexList from its offset to the end of the data and parses the
        /// spectrum and chromatogram index elements found before &lt;/indexList&gt;. Index elements
        /// with any other name are ignored. A missing kind leaves its dictionary empty, and an
        /// empty spectrum index later fails in the constructor.
        /// </summary>
        private static async Task<MzmlIndices> GetIndices(ISubStreamFactory streamFactory, long offset,
            bool forceSequentialIndicesFromOne, CancellationToken token)
        {
            var spectrumIndex = new Dictionary<int, Chunk>();
            var chromatogramIndex = new Dictionary<string, long>();
            // Uses the default token, so this length query cannot be cancelled.
            var length = await streamFactory.GetTotalLength(default);
            if (length == null) throw new TopDownException("Failed to get total length of the file.");
            // The stream starts exactly at the indexList element, so the XmlReader sees that
            // element as its root.
            var stream = await streamFactory.GetStream(offset, length.Value - offset, token);
            try
            {
                using (var reader = GetXmlReader(stream))
                {
                    while (await reader.ReadAsync())
                    {
                        // Cancellation ends the loop without an exception and returns whatever
                        // index parts were already parsed.
                        if (token.IsCancellationRequested || reader.NodeType == XmlNodeType.EndElement &&
                            reader.Name == "indexList")
                            break;
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "index")
                        {
                            var indexName = reader.GetAttribute("name");
                            if (indexName == "spectrum")
                            {
                                // The indexList offset also serves as the end of the last
                                // spectrum's chunk, because the spectra come before the index.
                                spectrumIndex = await ParseSpectrumIndex(reader, offset, forceSequentialIndicesFromOne, token);
                            }
                            else if (indexName == "chromatogram")
                            {
                                chromatogramIndex = await ParseChromatogramIndex(reader, token);
                            }
                        }
                    }
                }

                return new MzmlIndices(spectrumIndex, chromatogramIndex);
            }
            finally
            {
                if (stream != null)
                {
                    await stream.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Collects one (scan number, byte offset) pair per offset element, in document order,
        /// until the closing index tag, then turns the pairs into chunks. By default the scan
        /// number comes from idRef: for "controllerType=0 controllerNumber=1 scan=42" the regex
        /// matches scan=42, group 1 holds 42, and 42 becomes the key. A missing idRef, no match, or
        /// no parsable group throws FormatException.
        /// </summary>
        private static async Task<Dictionary<int, Chunk>> ParseSpectrumIndex(XmlReader reader, long offset,
            bool forceSequentialIndicesFromOne, CancellationToken token)
        {
            var index = new List<Tuple<int, long>>();
            while (await reader.ReadAsync())
            {
                if (token.IsCancellationRequested || reader.NodeType == XmlNodeType.EndElement &&
                    reader.Name == "index")
                    break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "offset")
                {
                    if (forceSequentialIndicesFromOne)
                    {
                        // Sequential mode ignores idRef, and the n-th offset element gets scan
                        // number n.
                        await AddToIndex(index, index.Count + 1, reader);
                    }
                    else
                    {
                        var idRef = reader.GetAttribute("idRef");

                        if (idRef == null) throw new FormatException("Could not find 'idRef' attribute.");
                        var idMatch = _scanRegex.Match(idRef);
                        if (!idMatch.Success)
                            throw new FormatException($"idRef '{idRef}' was not recognized as a valid Scan number.");

                        var scanFound = false;
                        // Groups of alternatives that did not match are empty and fail TryParse,
                        // so the loop settles on the single group that matched.
                        for (var i = 1; i < idMatch.Groups.Count; i++)
                        {
                            var idValue = idMatch.Groups[i];
                            int? idNormalized = null;
                            if (int.TryParse(idValue.Value, out var nValue))
                            {
                                idNormalized = nValue;
                            }

                            if (idNormalized.HasValue)
                            {
                                await AddToIndex(index, idNormalized.Value, reader);
                                scanFound = true;
                                break;
                            }
                        }

                        if (!scanFound) throw new FormatException("Scan number could not be parsed.");
                    }
                }
            }

            return ConvertToChunks(index, offset);
        }

        /// <summary>
        /// Reads the element's text as a long, which also moves the reader past the offset element.
        /// </summary>
        private static async Task AddToIndex(List<Tuple<int, long>> index, int scanNumber, XmlReader reader)
        {
            index.Add(new Tuple<int, long>(scanNumber, await XmlReaderUtility.ReadElementContentAsLongAsync(reader)));
        }

        /// <summary>
        /// Turns the (scan, offset) pairs, in order of appearance, into chunks. Each chunk's length
        /// is the distance to the next pair's offset, and the last one runs to the given end
        /// offset. For offsets 100, 250 and 400 with end 900, the chunks are (100,150), (250,150)
        /// and (400,500). The list must hold at least one pair, a repeated scan number keeps the
        /// later chunk, and each length is cast to int.
        /// </summary>
        private static Dictionary<int, Chunk> ConvertToChunks(List<Tuple<int, long>> indexs, long offset)
        {
            var result = new Dictionary<int, Chunk>();
            for (int i = 0; i < indexs.Count - 1; i++)
            {
                result[indexs[i].Item1] = new Chunk(indexs[i].Item2, (int)(indexs[i + 1].Item2 - indexs[i].Item2));
            }

            result[indexs[indexs.Count - 1].Item1] = new Chunk(indexs[indexs.Count - 1].Item2,
                (int)(offset - indexs[indexs.Count - 1].Item2));

            return result;
        }

        /// <summary>
        /// Maps each offset element's idRef to its byte offset. Elements without idRef are skipped,
        /// and a repeated idRef keeps the last offset.
        /// </summary>
        private static async Task<Dictionary<string, long>> ParseChromatogramIndex(XmlReader reader, CancellationToken token)
        {
            var index = new Dictionary<string, long>();
            while (await reader.ReadAsync())
            {
                if (token.IsCancellationRequested || reader.NodeType == XmlNodeType.EndElement &&
                    reader.Name == "index")
                    break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "offset")
                {
                    var idValue = reader.GetAttribute("idRef");
                    if (idValue != null)
                    {
                        index[idValue] = await XmlReaderUtility.ReadElementContentAsLongAsync(reader);
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Shared with any clone made by CloneWithNewStreamFactory.
        /// </summary>
        internal readonly MzmlIndices _indices;

        public string FilePath { get; private set; }


        /// <summary>
        /// Parses the spectrum without its binary arrays and adds the first precursor's lower and
        /// upper isolation offsets, so offsets of 1.5 and 1.5 give a width of 3. A spectrum without
        /// precursors throws.
        /// </summary>
        public async Task<double> GetIsolationWindowWidth(int scanNumber)
        {
            var mzmlSpectrum = await GetSpectrum(scanNumber, includeData: false, CancellationToken.None);
            if (!mzmlSpectrum.Precursors.Any())
            {
                throw new TopDownException("Cannot find isolation window because there are no precursor ions.");
            }
            var firstPrecursor = mzmlSpectrum.Precursors.First();
            return firstPrecursor.IsolationWindowLowerOffset + firstPrecursor.IsolationWindowUpperOffset;
        }

        public Task<ITimeScanIntensityData> GetBasePeakChromatogram(IScanFilterRules? filterRules = null, CancellationToken token = default)
        {
            return CalculateChromatogram(ChromatogramTraceType.BasePeak, filterRules: filterRules, token: token);
        }

        /// <summary>
        /// For each spectrum, sums the intensities whose m/z lies inside mzRange.
        /// </summary>
        public Task<ITimeScanIntensityData> GetSelectedIonChromatogram(
            Range<double> mzRange, IScanFilterRules? filterRules = null, CancellationToken token = default)
        {
            return CalculateChromatogram(ChromatogramTraceType.SelectedMzRange, filterRules, mzRange, token);
        }

        /// <summary>
        /// Prefers the stored chromatogram whose index id is exactly TIC, and recomputes the trace
        /// from every spectrum when there is none. With filter rules, the stored intensities are
        /// kept only for spectra that pass the filter, matched by scan number.
        /// </summary>
        public async Task<ITimeScanIntensityData> GetTotalIonChromatogram(IScanFilterRules? filterRules = null, CancellationToken token = default)
        {
            long? offset = null;
            if (_indices.ChromatogramIndex != null)
            {
                foreach (var (key, value) in _indices.ChromatogramIndex)
                {
                    if (key == "TIC")
                    {
                        offset = value;
                    }
                }
            }

            if (offset == null)
            {
                return await CalculateChromatogram(ChromatogramTraceType.TotalIon, filterRules: filterRules, token: token);
            }

            var chromatogram = await GetChromatogram(offset.Value, ChromatogramTraceType.TotalIon, token);
            var scans = chromatogram.GetScanNumbers();

            if ((scans == null || !scans.Any()) && chromatogram.Length == _indices.SpectrumIndex.Count)
            {
                // can't rely on ScanNumber being set, assume sequential 1...n
                scans = GetScanNumbers();

                // need to create a new, corrected time scan intensity data object
                chromatogram = new TimeScanIntensityData(chromatogram.GetTimes(), scans, chromatogram.GetIntensities(),
                    chromatogram.TraceType);
            }

            if (filterRules != null)
            {
                // verify all required scans are present.  if not, need to calculate TIC
                if (scans != null)
                {
                    // The empty data-type list makes each parse stop at binaryDataArrayList, so
                    // only metadata is read, and the filter is applied during that parse.
                    var spectrum = await GetFilteredMzmlSpectrumElements(
                        new Range<int>(FirstScanNumber, LastScanNumber), Array.Empty<DataArrayType>(), filterRules,
                        token).ToListAsync();


                    double[] times = new double[spectrum.Count];
                    double[] intensity = new double[spectrum.Count];
                    int[] scanNumbers = new int[spectrum.Count];

                    var initialIntensities = chromatogram.GetIntensities();
                    // create a dictionary of scan number to intensity
                    var intDict = new Dictionary<int, double>();
                    // If a scan number appears twice, the later intensity overwrites the earlier
                    // one.
                    for (int i = 0; i < scans.Length; i++)
                    {
                        intDict[scans[i]] = initialIntensities[i];
                    }
                    
                    // The output follows the filtered spectra, not the stored trace. Every passing
                    // scan must appear in the stored chromatogram or a TopDownException is thrown,
                    // and retention times come from the spectra rather than from the stored times.
                    for (int i = 0; i < spectrum.Count; i++)
                    {
                        times[i] = spectrum[i].RetentionTime ?? throw new InvalidCastException("Retention time cannot be null.");
                        scanNumbers[i] = spectrum[i].ScanNumber;
                        if (!intDict.TryGetValue(scanNumbers[i], out var intensityValue))
                        {
                            throw new TopDownException("Scan number missing from total ion chromatogram.");
                        }
                        intensity[i] = intensityValue;
                    }
                    return new TimeScanIntensityData(times, scanNumbers, intensity, ChromatogramTraceType.TotalIon);
                }

                // Reached only when scan numbers are null. Without them the stored points cannot
                // be matched to filtered spectra, so the trace is recomputed.
                return await CalculateChromatogram(ChromatogramTraceType.TotalIon,
                    filterRules: filterRules, token: token);
            }

            return chromatogram;
        }

        /// <summary>
        /// Returns the index keys in the dictionary's enumeration order, and the caller pairs that
        /// order with the stored chromatogram points.
        /// </summary>
        private int[] GetScanNumbers()
        {
            var i = 0;
            var scans = new int[_indices.SpectrumIndex.Count];
            foreach (var (key, _) in _indices.SpectrumIndex)
            {
                scans[i++] = key;
            }

            return scans;
        }

        /// <summary>
        /// Streams every spectrum from the first to the last scan number through the filter and
        /// reduces each one to a single intensity: the sum of intensities, the largest intensity,
        /// or the sum inside mzRange. Only the arrays the trace needs are decoded, with m/z added
        /// just for the selected range. A spectrum without a retention time, or SelectedMzRange
        /// without a range, throws.
        /// </summary>
        private async Task<ITimeScanIntensityData> CalculateChromatogram(ChromatogramTraceType traceType,
            IScanFilterRules? filterRules = null, Range<double>? mzRange = null, CancellationToken token = default)
        {
            var scanLimits = new Range<int>(FirstScanNumber, LastScanNumber);
            // LastScanNumber serves only as the initial capacity of these lists.
            var scans = new List<int>(LastScanNumber);
            var times = new List<double>(LastScanNumber);
            var intensities = new List<double>(LastScanNumber);
            var dataTypes = traceType == ChromatogramTraceType.SelectedMzRange
                ? new DataArrayType[] { DataArrayType.MzArray, DataArrayType.IntensityArray }
                : new DataArrayType[] { DataArrayType.IntensityArray };
            await foreach (var spectrum in GetFilteredMzmlSpectrumElements(scanLimits, dataTypes, filterRules, token))
            {
                scans.Add(spectrum.ScanNumber);
                times.Add(spectrum.RetentionTime ?? throw new TopDownException("Retention time is required for chromatograms."));
                double intensity;
                switch (traceType)
                {
                    case ChromatogramTraceType.TotalIon:
                        intensity = spectrum.GetTotalIonCurrent();
                        break;

                    case ChromatogramTraceType.BasePeak:
                        intensity = spectrum.GetBasePeak();
                        break;

                    case ChromatogramTraceType.SelectedMzRange:
                        if (!mzRange.HasValue)
                            throw new InvalidCastException("Mz Range not provided.");
                        intensity = spectrum.GetMzRangeIntensity(mzRange.Value);
                        break;

                    default:
                        throw new NotImplementedException();
                }

                intensities.Add(intensity);
            }

            return new TimeScanIntensityData(times.ToArray(), scans.ToArray(), intensities.ToArray(), traceType);
        }

        /// <summary>
        /// Reads a fixed window of _substreamSizeBytes from the chromatogram's start, so the
        /// element must fit inside that window. If no binaryDataArrayList is found,
        /// NoMzmlChromatogramException is thrown.
        /// </summary>
        private async Task<ITimeScanIntensityData> GetChromatogram(long offset, ChromatogramTraceType traceType, CancellationToken token)
        {
            using (var stream = await _streamFactory.GetStream(offset, _substreamSizeBytes, token))
            using (var reader = GetXmlReader(stream))
            {
                return await ParseChromatogram(reader, traceType, token)
                       ?? throw new NoMzmlChromatogramException(traceType);
            }
        }

        public int FirstScanNumber { get; }

        public int LastScanNumber { get; }

        public async Task<DateTime?> GetDateAcquired(CancellationToken token = default)
        {
            return await GetTimeStamp(token);
        }

        public async Task<IProfileSpectrum> GetProfileScanData(int scanNumber,
            CancellationToken cancellationToken = default)
        {
            return (await GetProfileScanInfo(scanNumber, cancellationToken)).Spectrum;
        }

        public async Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber,
            CancellationToken cancellationToken = default)
        {
            return (await GetCentroidScanInfo(scanNumber, cancellationToken)).Spectrum;
        }

        /// <summary>
        /// Decodes all arrays of the spectrum and returns it only when it is stored as profile
        /// data. Centroid spectra throw NoProfileSpectrumException rather than being converted.
        /// </summary>
        public async Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber,
            CancellationToken cancellationToken = default)
        {
            var record = await GetSpectrum(scanNumber, includeData: true, cancellationToken);
            if (record.GetSpectrum() is IProfileSpectrum profileSpectrum)
            {
                return new ProfileScanInfo(profileSpectrum, record);
            }

            throw new NoProfileSpectrumException(scanNumber);
        }

        /// <summary>
        /// Profile spectra are centroided with the injected centroider; centroid spectra are
        /// returned as stored.
        /// </summary>
        public async Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber,
            CancellationToken cancellationToken = default)
        {
            var record = await GetSpectrum(scanNumber, includeData: true, cancellationToken);
            var spectrum = record.GetSpectrum();
            if (spectrum is IProfileSpectrum profileSpectrum)
            {
                return new CentroidScanInfo(_centroider.CalculateCentroidData(profileSpectrum), record);
            }

            return new CentroidScanInfo((ICentroidSpectrum)spectrum, record);
        }

        /// <summary>
        /// Looks up the scan's chunk, opens exactly that byte range and parses it. With includeData
        /// false only metadata is parsed. An unknown scan number becomes a TopDownException that
        /// wraps the KeyNotFoundException.
        /// </summary>
        private async Task<MzmlSpectrum> GetSpectrum(int scanNumber, bool includeData, CancellationToken cancellationToken)
        {
            long offset;
            try
            {
                offset = _indices.SpectrumIndex[scanNumber].Start;
            }
            catch (KeyNotFoundException e)
            {
                throw new TopDownException($"Couldn't find scan number '{scanNumber}' in spectrum index.", e);
            }

            using (var stream = await _streamFactory.GetStream(
                       offset, _indices.SpectrumIndex[scanNumber].Length,
                       cancellationToken))
            using (var reader = GetXmlReader(stream))
            {
                return await ParseSpectrum(reader, includeData, scanNumber, cancellationToken);
            }
        }

        /// <summary>
        /// Yields each filtered spectrum in the requested peak form: as stored when it already
        /// matches, centroided when centroid data is requested from a profile spectrum, and
        /// otherwise throws. Every array type is decoded, because the spectrum object is rebuilt
        /// from its arrays.
        /// </summary>
        private async IAsyncEnumerable<(IMzSpectrum spectrum, IScanInfo info)> GetFilteredSpectralData(
            Range<int> scanRange, IScanFilterRules? filter, PeakDataType dataType,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var dataTypes = GetAllDataTypes();

            await foreach (var spectrum in GetFilteredMzmlSpectrumElements(scanRange, dataTypes, filter, cancellationToken))
            {
                var mzSpectrum = spectrum.GetSpectrum();
                if (spectrum.PeakDataType == dataType)
                {
                    yield return (mzSpectrum, spectrum);
                } else if (dataType == PeakDataType.Centroid && mzSpectrum is IProfileSpectrum profileSpectrum)
                {
                    yield return (_centroider.CalculateCentroidData(profileSpectrum), spectrum);
                }
                else if (dataType == PeakDataType.Profile)
                {
                    throw new NoProfileSpectrumException(spectrum.ScanNumber);
                }
                else
                {
                    throw new TopDownException($"Error retrieving data for spectrum {spectrum.ScanNumber}");
                }
            }
        }

        /// <summary>
        /// Yields parsed spectra in scan-number order across the range. It reads one contiguous
        /// byte range, from the start of the first scan's chunk to the end of the last scan's
        /// chunk, and cuts it into one stream per scan. When either endpoint is missing from the
        /// index, nothing is yielded.
        /// </summary>
        private async IAsyncEnumerable<MzmlSpectrum> GetFilteredMzmlSpectrumElements(Range<int> scanRange,
            ICollection<DataArrayType> dataTypesToFilter, IScanFilterRules? filter = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            if (_indices.SpectrumIndex.ContainsKey(scanRange.Minimum) &&
                _indices.SpectrumIndex.ContainsKey(scanRange.Maximum))
            {
                var startIndex = _indices.SpectrumIndex[scanRange.Minimum].Start;
                // For example, scans 2 and 3 at offsets 250 and 400, with the last length 500,
                // give a length of 400 - 250 + 500 = 650.
                var length = _indices.SpectrumIndex[scanRange.Maximum].Start
                             - startIndex + _indices.SpectrumIndex[scanRange.Maximum].Length;

                var bulkStream = await _streamFactory.GetStream(startIndex, length, cancellationToken);

                // SeparateStreamsAsync consumes bulkStream in sequence, so the chunks of indexed
                // scans between the endpoints must lie back to back in scan order. Chunks made by
                // ConvertToChunks meet this when offsets rise with scan number.
                await foreach (var tuple in SeparateStreamsAsync(scanRange, bulkStream).WithCancellation(cancellationToken))
                {
                    (var index, var stream) = tuple;
                    
                    using (var reader = GetXmlReader(stream))
                    {
                        if (dataTypesToFilter == null)
                        {
                            dataTypesToFilter = GetAllDataTypes();
                        }
                        var passesFilter = false;
                        // The selector runs when parsing reaches binaryDataArrayList. The filter
                        // therefore sees all metadata that comes before the arrays but no peak
                        // data, and its result is captured in passesFilter.
                        Func<MzmlSpectrum, ICollection<DataArrayType>> dataTypesSelector = (spectrum) =>
                        {
                            passesFilter = filter == null || filter.PassesFilter(spectrum);
                            return dataTypesToFilter;
                        };
                        var spectrum = await ParseSpectrum(reader, index, dataTypesSelector, cancellationToken);
                        // Spectra that fail the filter are still parsed but are not yielded.
                        if (!passesFilter) continue; // skip
                        yield return spectrum;
                    }
                }
            }
        }

        /// <summary>
        /// Every DataArrayType value, used when all arrays must be decoded.
        /// </summary>
        private ICollection<DataArrayType> GetAllDataTypes()
        {
            return Enum.GetValues(typeof(DataArrayType)).Cast<DataArrayType>().ToList();
        }

        /// <summary>
        /// Metadata-only iteration: the empty type list stops each parse at the binary data.
        /// </summary>
        public async IAsyncEnumerable<IScanInfo> GetScanInfos(IScanFilterRules? scanFilter = null,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            await foreach (var element in
                         GetFilteredMzmlSpectrumElements(new Range<int>(FirstScanNumber, LastScanNumber), Array.Empty<DataArrayType>(), filter: scanFilter,
                             cancellationToken: cancellationToken))
            {
                yield return element;
            }
        }

        public async IAsyncEnumerable< CentroidScanInfo> GetCentroidScans(
            IScanFilterRules? scanFilter = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            await foreach (var (spectrum, info) in GetFilteredSpectralData(
                               new Range<int>(FirstScanNumber, LastScanNumber), scanFilter, PeakDataType.Centroid, cancellationToken))
            {
                // The cast holds because GetFilteredSpectralData yields only centroid spectra for
                // this request, or throws.
                yield return new CentroidScanInfo((ICentroidSpectrum)spectrum, info);
            }
        }

        public async IAsyncEnumerable< ProfileScanInfo> GetProfileScans(
            IScanFilterRules? scanFilter = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            await foreach (var (spectrum, info) in GetFilteredSpectralData(
                               new Range<int>(FirstScanNumber, LastScanNumber), scanFilter, PeakDataType.Profile, cancellationToken))
            {
                yield return new ProfileScanInfo((IProfileSpectrum)spectrum, info);
            }
        }


        /// <summary>
        /// For each scan number from the range minimum to maximum that is in the index, reads
        /// exactly that chunk's length from the shared bulk stream into its own memory stream.
        /// Numbers not in the index are skipped without consuming any bytes. ReadExactlyAsync
        /// throws if the bulk stream ends early.
        /// </summary>
        private async IAsyncEnumerable<Tuple<int, Stream>> SeparateStreamsAsync(Range<int> scanRange, Stream bulkStream)
        {
            for (var index = scanRange.Minimum; index <= scanRange.Maximum; index++)
            {
                if (_indices.SpectrumIndex.ContainsKey(index))
                {
                    var chunk = _indices.SpectrumIndex[index];
                    byte[] arr = new byte[chunk.Length];
                    await bulkStream.ReadExactlyAsync(arr, default);
                    yield return new Tuple<int, Stream>(index, new MemoryStream(arr));
                }
            }
        }

        private Task<MzmlSpectrum> ParseSpectrum(XmlReader reader, bool includeAllData, int scanNumber,
            CancellationToken cancellationToken)
        {
            // When includeAllData is true every array type is decoded; false supplies an empty
            // list, which stops parsing at the binary data.
            var dataTypes = includeAllData ? GetAllDataTypes() : Array.Empty<DataArrayType>();
            return ParseSpectrum(reader, scanNumber,  spectrum => dataTypes, cancellationToken);
        }

        // note: dataTypesSelector can return an empty ICollection to abort reading of remaining spectrum.
        private async Task<MzmlSpectrum> ParseSpectrum(XmlReader reader, int scanNumber, 
            Func<MzmlSpectrum, ICollection<DataArrayType>> dataTypesSelector, CancellationToken cancellationToken)
        {
            // Walks the spectrum element up to its end tag. Precursor lists and scan windows go to
            // their own parsers, the scan element sets the detection type, and any cvParam this
            // loop reaches sets level, retention time, peak data type or polarity. At
            // binaryDataArrayList the selector decides which arrays to decode. A spectrum that
            // ends without an MS level or a peak data type throws MissingMzmlElementException.
            var spectrum = new MzmlSpectrum(scanNumber);
            while (await reader.ReadAsync())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "spectrum")
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "precursorList")
                    {
                        spectrum.Precursors.AddRange(await ParsePrecursorList(reader, cancellationToken));
                    }
                    else if (reader.Name == "binaryDataArrayList")
                    {
                        var dataTypes = dataTypesSelector(spectrum);
                        if (!dataTypes.Any())
                        {
                            // abort parsing of remaining spectrum data if all required data has been read
                            break;
                        }

                        // The peak data type cvParam must have appeared before the binary arrays,
                        // or the spectrum is rejected at this point.
                        if (spectrum.PeakDataType == null)
                        {
                            throw new MissingMzmlElementException("Spectrum data type.");
                        }

                        var binaryDataArrayList =
                            await ParseBinaryDataArrayList(reader, dataTypes, cancellationToken).ToListAsync(cancellationToken);
                        
                        if (binaryDataArrayList.Any())
                        {
                            spectrum.DataArrays.AddRange(binaryDataArrayList);
                        }
                    }
                    else if (reader.Name == "scanWindowList")
                    {
                        spectrum.MzRanges = await ParseScanWindows(reader, cancellationToken);
                        // Start and end m/z span all windows, so windows 100–500 and 400–2000 give
                        // 100 and 2000. An empty scanWindowList makes Min throw.
                        spectrum.StartMz = spectrum.MzRanges.Min(x => x.Min);
                        spectrum.EndMz = spectrum.MzRanges.Max(x => x.Max);
                    }
                    else if (reader.Name == "scan")
                    {
                        spectrum.DetectionType = ParseDetectionType(reader);
                    }
                    else if (reader.Name == "cvParam")
                    {
                        var accession = reader.GetAttribute("accession");
                        var value = reader.GetAttribute("value");

                        if (accession == "MS:1000579")
                        {
                            //"MS1 spectrum"
                            spectrum.Level = 1;
                        }

                        if (accession == _msLevelAccession)
                        {
                            // A missing value converts to 0 and text that is not a number throws.
                            // A level of 0 leaves any level set earlier in place.
                            var msLevel = Convert.ToInt32(value);
                            if (msLevel != 0)
                            {
                                spectrum.Level = msLevel;
                            }
                        }
                        else if (accession == "MS:1000016" && value != null)
                        {
                            // The retention time is stored in minutes.
                            spectrum.RetentionTime = ParseRetentionTime(reader, value);
                        }
                        else if (accession == _centroidSpectrumAccession)
                        {
                            spectrum.PeakDataType = PeakDataType.Centroid;
                        }
                        else if (accession == _profileSpectrumAccession)
                        {
                            spectrum.PeakDataType = PeakDataType.Profile;
                        }
                        else if (accession == "MS:1000129" && value != null)
                        {
                            // The presence of this accession with any value marks negative mode.
                            spectrum.IsNegativeMode = true;
                        }
                    }
                }
            }

            // Level 0 means that no level cvParam was found.
            if (spectrum.Level == 0)
            {
                throw new MissingMzmlElementException("MS:1000579", "MS:1000580");
            }

            if (spectrum.PeakDataType == null)
            {
                throw new MissingMzmlElementException(_profileSpectrumAccession, _centroidSpectrumAccession);
            }

            return spectrum;
        }

        private const string _minutesAccession = "UO:0000031";
        private const string _secondsAccession = "UO:0000010";

        /// <summary>
        /// Parses the value with the invariant culture and converts it to minutes. No unit, or the
        /// minutes accession, keeps the value as is; the seconds accession divides by 60, so 90
        /// becomes 1.5. Any other unit throws NotSupportedException.
        /// </summary>
        private double ParseRetentionTime(XmlReader reader, string timeText)
        {
            if (!double.TryParse(timeText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var value))
            {
                throw new FormatException("Retention time is in incorrect format.");
            }

            var unit = reader.GetAttribute("unitAccession");

            if (unit == null)
            {
                return value;
            }

            switch (unit)
            {
                case _minutesAccession:
                    return value;

                case _secondsAccession:
                    return value / 60;

                default:
                    throw new NotSupportedException("Time unit is not supported.");
            }
        }

        /// <summary>
        /// Returns the decoded data of the first binaryDataArrayList inside the chromatogram.
        /// Returns null when the chromatogram ends, or cancellation is seen, before one appears.
        /// </summary>
        private async Task<ITimeScanIntensityData?> ParseChromatogram(XmlReader reader,
            ChromatogramTraceType traceType, CancellationToken token)
        {
            while (await reader.ReadAsync())
            {
                if (token.IsCancellationRequested || reader.NodeType == XmlNodeType.EndElement &&
                    reader.Name == "chromatogram")
                    break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "binaryDataArrayList" && reader.Name == "binaryDataArrayList")
                {
                    return await ParseBinaryChromatogram(reader, traceType, token);
                }
            }

            return null;
        }

        /// <summary>
        /// Drops the first two characters of instrumentConfigurationRef and casts the remaining
        /// integer to DetectionType, so a ref of IC3 gives 3. A ref shorter than two characters, or
        /// one whose remainder is not an integer, throws.
        /// </summary>
        private DetectionType ParseDetectionType(XmlReader reader)
        {
            var idValue = reader.GetAttribute("instrumentConfigurationRef");
            if (idValue != null)
            {
                return (DetectionType)Convert.ToInt32(idValue.Substring(2));
            }

            return DetectionType.Unspecified;
        }

        /// <summary>
        /// Collects one range per scanWindow until the list closes.
        /// </summary>
        private async Task<List<Range>> ParseScanWindows(XmlReader reader, CancellationToken token)
        {
            var windows = new List<Range>();
            while (await reader.ReadAsync())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "scanWindowList")
                    break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "scanWindow")
                {
                    windows.Add(await ParseScanWindow(reader, token));
                }
            }

            return windows;
        }

        /// <summary>
        /// Reads the lower and upper limit cvParams; a limit that is missing stays 0.
        /// </summary>
        private async Task<Range> ParseScanWindow(XmlReader reader, CancellationToken token)
        {
            double rangeLow = 0;
            double rangeHigh = 0;
            while (await reader.ReadAsync())
            {
                if (token.IsCancellationRequested || reader.NodeType == XmlNodeType.EndElement &&
                    reader.Name == "scanWindow")
                    break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "cvParam")
                {
                    var accession = reader.GetAttribute("accession");
                    var value = reader.GetAttribute("value");

                    if (accession == _scanWindowLowerLimitAccession)
                    {
                        rangeLow = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    else if (accession == _scanWindowUpperLimitAccession)
                    {
                        rangeHigh = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                }
            }

            return new Range(rangeLow, rangeHigh);
        }

        private async Task<List<MzmlPrecursor>> ParsePrecursorList(XmlReader reader, CancellationToken token)
        {
            var precursors = new List<MzmlPrecursor>();
            while (await reader.ReadAsync())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "precursorList")
                    break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "precursor")
                {
                    precursors.Add(await ParsePrecursor(reader, token));
                }
            }

            return precursors;
        }

        /// <summary>
        /// The parent scan number is the text after the last '=' in spectrumRef, so
        /// "controllerType=0 controllerNumber=1 scan=17" gives 17. Without any '=' the whole string
        /// is parsed, and text that is not a number throws. Each cvParam inside the precursor sets
        /// one field, and a later cvParam for the same field overwrites an earlier one.
        /// </summary>
        private async Task<MzmlPrecursor> ParsePrecursor(XmlReader reader, CancellationToken token)
        {
            var refId = reader.GetAttribute("spectrumRef");
            var precursor = new MzmlPrecursor();
            if (refId != null)
            {
                var lastEq = refId.LastIndexOf('=');
                var substr = refId.Substring(lastEq + 1);
                var parentScanNumber = Convert.ToInt32(substr);
                precursor.ScanNumber = parentScanNumber;
            }

            while (await reader.ReadAsync())
            {
                if (token.IsCancellationRequested || reader.NodeType == XmlNodeType.EndElement &&
                    reader.Name == "precursor")
                    break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "cvParam")
                {
                    var accession = reader.GetAttribute("accession");
                    var value = reader.GetAttribute("value");

                    // Two accessions both fill TargetMz; whichever appears later in the element
                    // wins.
                    if (accession == "MS:1000827")
                    {
                        precursor.TargetMz = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    else if (accession == "MS:1000828")
                    {
                        precursor.IsolationWindowLowerOffset = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    else if (accession == "MS:1000829")
                    {
                        precursor.IsolationWindowUpperOffset = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    else if (accession == "MS:1000744")
                    {
                        precursor.TargetMz = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    else if (accession == "MS:1000041")
                    {
                        precursor.Charge = Convert.ToInt32(value);
                    }
                    else if (accession == "MS:1000042")
                    {
                        precursor.PeakIntensity = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    else if (accession == "MS:1000133")
                    {
                        // Only the accession's presence matters; the stored label is fixed text.
                        precursor.FragmentationMethodId = "CID";
                    }
                    else if (accession == "MS:1000598")
                    {
                        precursor.FragmentationMethodId = "ETD";
                    }
                    else if (accession == "MS:1000250")
                    {
                        precursor.FragmentationMethodId = "ECD";
                    }
                    else if (accession == "MS:1000422")
                    {
                        precursor.FragmentationMethodId = "HCD";
                    }
                    else if (accession == "MS:1000045")
                    {
                        precursor.CollisionEnergy = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                }
            }

            return precursor;
        }

        /// <summary>
        /// Yields each binaryDataArray that ParseBinaryDataArray returns and skips nulls, which are
        /// arrays that were not requested or that lack a type or data. Unlike the other loops here,
        /// cancellation throws OperationCanceledException.
        /// </summary>
        private async IAsyncEnumerable<MzmlDataArray> ParseBinaryDataArrayList(XmlReader reader,
            ICollection<DataArrayType> dataArrayTypes, [EnumeratorCancellation]CancellationToken token)
        {
            while (await reader.ReadAsync())
            {
                token.ThrowIfCancellationRequested();
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "binaryDataArrayList")
                    break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "binaryDataArray")
                {
                    MzmlDataArray mzmlDataArray;
                    if ((mzmlDataArray = await ParseBinaryDataArray(reader, dataArrayTypes, token)) != null)
                    {
                        yield return mzmlDataArray;
                    }
                }
            }
        }

        /// <summary>
        /// Reads one binaryDataArray. Its cvParams and custom userParam set the array kind, number
        /// type and compression, and the binary element is base64-decoded only when the kind is
        /// already known and requested. Returns null when the kind, number type or data is missing,
        /// so an array whose binary comes before its kind cvParam is never decoded.
        /// </summary>
        private async Task<MzmlDataArray> ParseBinaryDataArray(XmlReader reader, ICollection<DataArrayType> dataArrayTypes, CancellationToken token)
        {
            DataArrayType? dataArrayType = null;
            BinaryDataType? binaryDataType = null;
            BinaryDataCompressionType compressionType = BinaryDataCompressionType.Unspecified;
            string? unitAccession = null;
            byte[] data = null;

            while (await reader.ReadAsync())
            {
                if (token.IsCancellationRequested || reader.NodeType == XmlNodeType.EndElement &&
                    reader.Name == "binaryDataArray")
                    break;

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "binary")
                    {
                        // Skipping unrequested arrays avoids decoding base64 text that would only
                        // be thrown away.
                        if (dataArrayType != null && dataArrayTypes.Contains((DataArrayType)dataArrayType))
                            data = Convert.FromBase64String(await reader.ReadElementContentAsStringAsync());
                    }
                    else if (reader.Name == "cvParam")
                    {
                        var accession = reader.GetAttribute("accession");
                        unitAccession = reader.GetAttribute("unitAccession");

                        if (accession == "MS:1000514")
                        {
                            // "m/z array"
                            dataArrayType = DataArrayType.MzArray;
                        }
                        else if (accession == "MS:1000515")
                        {
                            // "intensity array"
                            dataArrayType = DataArrayType.IntensityArray;
                        }
                        else if (accession == "MS:1002529")
                        {
                            dataArrayType = DataArrayType.ResolutionArray;
                        }
                        else if (accession == "MS:1002743")
                        {
                            // "m/z array, noise"
                            dataArrayType = DataArrayType.NoiseMzArray;
                        }
                        else if (accession == "MS:1002744")
                        {
                            // "intensity array, noise"
                            dataArrayType = DataArrayType.NoiseIntensityArray;
                        }
                        else if (accession == "MS:1002745")
                        {
                            // "baseline array, noise"
                            dataArrayType = DataArrayType.NoiseBaselineArray;
                        }
                        else if (accession == "MS:1000595")
                        {
                            // "time array"
                            dataArrayType = DataArrayType.TimeArray;
                        }
                        else if (accession == "MS:1000521") // 32-bit float
                        {
                            binaryDataType = BinaryDataType.Float;
                        }
                        else if (accession == "MS:1000523") // 64-bit float
                        {
                            binaryDataType = BinaryDataType.Double;
                        }
                        else if (accession == "MS:1000574") // zlib compression
                        {
                            compressionType = BinaryDataCompressionType.Zlib;
                        }
                        else if (accession == "MS:1002312")
                        {
                            // ms-numpress linear prediction compression
                            compressionType = BinaryDataCompressionType.NumpressLinear;
                        }
                        else if (accession == "MS:1002313")
                        {
                            // ms-numpress positive integer compression
                            compressionType = BinaryDataCompressionType.NumpressPic;
                        }
                        else if (accession == "MS:1002314")
                        {
                            // ms-numpress short logged float compression
                            compressionType = BinaryDataCompressionType.NumpressSlof;
                        }
                        else if (accession == "MS:1002746") // numpress linear prediction, then zlib
                        {
                            compressionType = BinaryDataCompressionType.NumpressLinearZlib;
                        }
                        else if (accession == "MS:1002747") // numpress positive integer, then zlib
                        {
                            compressionType = BinaryDataCompressionType.NumpressPicZlib;
                        }
                        else if (accession == "MS:1002748") // numpress short logged float, then zlib
                        {
                            compressionType = BinaryDataCompressionType.NumpressSlofZlib;
                        }
                    }
                    else if (reader.Name == "userParam" && reader.GetAttribute("name") == "cyralixCustomType")
                    {
                        var value = reader.GetAttribute("value");
                        if (value == "noise")
                            dataArrayType = DataArrayType.NoiseArray;
                        else if (value == "baseline")
                            dataArrayType = DataArrayType.BaselineArray;
                        else if (value == "resolution")
                            dataArrayType = DataArrayType.ResolutionArray;
                        else if (value == "noise m/z")
                            dataArrayType = DataArrayType.NoiseMzArray;
                        else if (value == "noise baseline")
                            dataArrayType = DataArrayType.NoiseBaselineArray;
                        else if (value == "noise intensity")
                            dataArrayType = DataArrayType.NoiseIntensityArray;
                    }
                }
            }

            // The compression stays Unspecified when no compression cvParam is present.
            if (dataArrayType != null && binaryDataType != null && data != null)
            {
                return new MzmlDataArray((DataArrayType) dataArrayType, (BinaryDataType) binaryDataType, compressionType, data,
                    unitAccession);
            }

            return null;
        }

        /// <summary>
        /// Decodes the chromatogram's time and intensity arrays, plus m/z for selected-range
        /// traces, into a BinaryChromatogram and converts the times to minutes. An array in seconds
        /// sets a flag that later divides every time by 60, so 30 becomes 0.5. A time array with
        /// any unit other than minutes or seconds throws NotSupportedException.
        /// </summary>
        private async Task<ITimeScanIntensityData> ParseBinaryChromatogram(XmlReader reader,
            ChromatogramTraceType traceType, CancellationToken token)
        {
            var binaryChromatogram = new BinaryChromatogram(traceType);
            var dataTypes = traceType == ChromatogramTraceType.SelectedMzRange 
                ? new DataArrayType[] { DataArrayType.MzArray, DataArrayType.TimeArray, DataArrayType.IntensityArray } 
                : new DataArrayType[] { DataArrayType.IntensityArray, DataArrayType.TimeArray };
            var isInSeconds = false;
            while (await reader.ReadAsync())
            {
                if (token.IsCancellationRequested || reader.NodeType == XmlNodeType.EndElement &&
                    reader.Name == "binaryDataArrayList")
                    break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "binaryDataArray")
                {
                    MzmlDataArray mzmlDataArray;
                    if ((mzmlDataArray = await ParseBinaryDataArray(reader, dataTypes, token)) != null)
                    {
                        if (mzmlDataArray.UnitAccession == _secondsAccession)
                        {
                            isInSeconds = true;
                        }
                        else if (mzmlDataArray.DataArrayType == DataArrayType.TimeArray
                                 && mzmlDataArray.UnitAccession != _minutesAccession)
                        {
                            throw new NotSupportedException("Time unit not supported.");
                        }

                        // Offset 0 is passed for every array.
                        binaryChromatogram.AddDataArray(mzmlDataArray.DataArrayType, mzmlDataArray.BinaryDataType,
                            mzmlDataArray.Data, 0, mzmlDataArray.Compression);
                    }
                }
            }

            // The rebuilt trace keeps the scan numbers, intensities and trace type and replaces
            // only the times.
            var chromatogram = binaryChromatogram.GetChromatogram();
            if (isInSeconds)
            {
                var times = chromatogram.GetTimes();
                var updatedTimes = new double[times.Length];
                for (int i = 0; i < times.Length; i++)
                {
                    updatedTimes[i] = times[i] / 60;
                }

                return new TimeScanIntensityData(updatedTimes, chromatogram.GetScanNumbers(),
                    chromatogram.GetIntensities(), chromatogram.TraceType);
            }
            else
            {
                return binaryChromatogram.GetChromatogram();
            }
        }

        /// <summary>
        /// Always reports Unknown.
        /// </summary>
        public InstrumentDataType DetectInstrumentDataMethod()
        {
            return InstrumentDataType.Unknown;
        }

        public async Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default)
        {
            // Metadata only; no binary arrays are decoded.
            return await GetSpectrum(scanNumber, false, cancellationToken);
        }

        /// <summary>
        /// Scans the first _substreamSizeBytes for the run element's startTimeStamp and stops at
        /// the spectrum list. Returns null when none is found before that point. DateTime.Parse
        /// uses the current culture and throws on text it cannot read.
        /// </summary>
        private async Task<DateTime?> GetTimeStamp(CancellationToken token)
        {
            using (var stream = await _streamFactory.GetStream(0, _substreamSizeBytes, token))
            using (var reader = GetXmlReader(stream))
            {
                while (await reader.ReadAsync())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "spectrumList")
                        break;
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "run")
                    {
                        string timestamp = reader.GetAttribute("startTimeStamp");
                        if (!String.IsNullOrEmpty(timestamp))
                        {
                            return DateTime.Parse(timestamp);
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Collects each dataProcessing element with a non-empty id, from the start of the data to
        /// the end of dataProcessingList. Inside one, userParams with a name and cvParams with both
        /// an accession and a name become parameters in document order. A method is added only when
        /// its end tag is reached.
        /// </summary>
        public async Task<IList<MzmlProcessingMethod>> GetProcessingParameters(
            CancellationToken cancellationToken = default)
        {
            var processingMethods = new List<MzmlProcessingMethod>();

            using (var stream = await _streamFactory.GetStream(0, _substreamSizeBytes, cancellationToken))
            using (var reader = GetXmlReader(stream))
            {
                while (await reader.ReadAsync())
                {
                    if (cancellationToken.IsCancellationRequested ||
                        reader.NodeType == XmlNodeType.EndElement && reader.Name == "dataProcessingList")
                    {
                        break;
                    }

                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "dataProcessing")
                    {
                        var id = reader.GetAttribute("id");
                        if (!String.IsNullOrEmpty(id))
                        {
                            var method = new MzmlProcessingMethod(id);
                            while (await reader.ReadAsync())
                            {
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "dataProcessing")
                                {
                                    processingMethods.Add(method);
                                    break;
                                }

                                // Tested by name only, but end tags carry no attributes, so their
                                // null name makes them skip the add.
                                if (reader.Name == "userParam")
                                {
                                    var name = reader.GetAttribute("name");
                                    var value = reader.GetAttribute("value");
                                    if (!String.IsNullOrEmpty(name))
                                    {
                                        method.Parameters.Add(new MzmlUserParameter(name, value));
                                    }
                                }
                                else if (reader.Name == "cvParam")
                                {
                                    var cvRef = reader.GetAttribute("cvRef");
                                    var accession = reader.GetAttribute("accession");
                                    var cvName = reader.GetAttribute("name");
                                    var value = reader.GetAttribute("value");
                                    if (!(String.IsNullOrEmpty(accession) || String.IsNullOrEmpty(cvName)))
                                    {
                                        method.Parameters.Add(new MzmlCvParameter(accession, cvName, value, cvRef));
                                    }
                                }
                            }
                        }
                    }
                }

                return processingMethods;
            }
        }

        /// <summary>
        /// Collects each instrumentConfiguration within the first _substreamSizeBytes until
        /// instrumentConfigurationList ends. cvParams directly inside the configuration go to the
        /// base list, and those inside source, analyzer and detector components go to their own
        /// lists. Parameters without an accession or a name are dropped.
        /// </summary>
        public async Task<IList<MzmlInstrumentConfiguration>> GetInstrumentConfigurations(
            CancellationToken cancellationToken = default)
        {
            var instrumentConfigurations = new List<MzmlInstrumentConfiguration>();

            using (var stream = await _streamFactory.GetStream(0, _substreamSizeBytes, cancellationToken))
            using (var reader = GetXmlReader(stream))
            {
                while (await reader.ReadAsync())
                {
                    if (cancellationToken.IsCancellationRequested || reader.NodeType == XmlNodeType.EndElement &&
                        reader.Name == "instrumentConfigurationList")
                    {
                        break;
                    }

                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "instrumentConfiguration")
                    {
                        var baseParameters = new List<MzmlCvParameter>();
                        var sourceParameters = new List<MzmlCvParameter>();
                        var analyzerParameters = new List<MzmlCvParameter>();
                        var detectorParameters = new List<MzmlCvParameter>();

                        var id = reader.GetAttribute("id");

                        while (await reader.ReadAsync())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "instrumentConfiguration")
                            {
                                break;
                            }

                            // cvParams inside componentList never reach this test, because the
                            // inner loop consumes them.
                            if (reader.Name == "cvParam")
                                AddCvParam(reader, baseParameters);

                            if (reader.NodeType == XmlNodeType.Element && reader.Name == "componentList")
                            {
                                while (await reader.ReadAsync())
                                {
                                    // Each component parser reads up to its own end tag and leaves
                                    // the reader on that end element.
                                    if (reader.Name == "source")
                                        await AddComponentListCvParamAsync(reader, reader.Name, sourceParameters);
                                    else if (reader.Name == "analyzer")
                                        await AddComponentListCvParamAsync(reader, reader.Name, analyzerParameters);
                                    else if (reader.Name == "detector")
                                        await AddComponentListCvParamAsync(reader, reader.Name, detectorParameters);

                                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "componentList")
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        instrumentConfigurations.Add(
                            new MzmlInstrumentConfiguration(baseParameters, sourceParameters, analyzerParameters, detectorParameters));
                    }
                }

                return instrumentConfigurations;
            }
        }

        /// <summary>
        /// Adds every cvParam up to the end tag of the named component to the given list. Despite
        /// the parameter's name, it serves source, analyzer and detector alike.
        /// </summary>
        private async Task AddComponentListCvParamAsync(XmlReader reader, string name,
            IList<MzmlCvParameter> detectorParameters)
        {
            while (await reader.ReadAsync())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }

                if (reader.Name == "cvParam")
                    AddCvParam(reader, detectorParameters);
            }
        }

        /// <summary>
        /// A parameter needs a non-empty accession and name; value and cvRef may be null.
        /// </summary>
        private void AddCvParam(XmlReader reader, IList<MzmlCvParameter> parameters)
        {
            var cvRef = reader.GetAttribute("cvRef");
            var accession = reader.GetAttribute("accession");
            var name = reader.GetAttribute("name");
            var value = reader.GetAttribute("value");
            if (!String.IsNullOrEmpty(accession) && !String.IsNullOrEmpty(name))
            {
                parameters.Add(new MzmlCvParameter(accession, name, value, cvRef));
            }
        }

        public void Dispose()
        {
            // Disposes the byte source, which for a reader created from a path closes the opened
            // file.
            _streamFactory.Dispose();
        }

        /// <summary>
        /// Decodes every filtered spectrum in the range as centroid data, converting profile
        /// spectra, and averages the whole list in memory. Progress is never reported.
        /// </summary>
        public async Task<ICentroidSpectrum> AverageCentroid(Range<int> scanRange, IScanFilterRules filter, CancellationToken cancellationToken = default, IProgress<double>? progress = default)
        {
            var listOfSpecs = await GetFilteredSpectralData(scanRange, filter, PeakDataType.Centroid, cancellationToken).ToListAsync();
            return ((ICentroidAverager)_averager).Average(listOfSpecs.Select(x => (ICentroidSpectrum)x.spectrum).ToList());
        }

        /// <summary>
        /// Fails with NoProfileSpectrumException as soon as a filtered spectrum turns out to be
        /// stored as centroid data.
        /// </summary>
        public async Task<IProfileSpectrum> AverageProfile(Range<int> scanRange, IScanFilterRules filter, CancellationToken cancellationToken = default, IProgress<double>? progress = default)
        {
            var listOfSpecs = await GetFilteredSpectralData(scanRange, filter, PeakDataType.Profile, cancellationToken).ToListAsync();
            return ((IProfileAverager)_averager).Average(listOfSpecs.Select(x => (IProfileSpectrum)x.spectrum).ToList());
        }

        public async Task<IProfileSpectrum> AverageProfile(IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default)
        {
            return await InstrumentDataFileReaderUtility.AverageProfile(this, (IProfileAverager)_averager, scanIndexes, cancellationToken);
        }

        public async Task<ICentroidSpectrum> AverageCentroid(IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default)
        {
            return await InstrumentDataFileReaderUtility.AverageCentroid(this, (ICentroidAverager)_averager, scanIndexes, cancellationToken);
        }

        public async Task<IProfileSpectrum> AverageProfile(IScanFilterRules scanFilter, CancellationToken cancellationToken = default)
        {
            // Passes the averager without a cast, unlike the scan-list and retention-time
            // overloads.
            return await InstrumentDataFileReaderUtility.AverageProfile(this, _averager, scanFilter,
                cancellationToken);
        }

        public async Task<ICentroidSpectrum> AverageCentroid(IScanFilterRules scanFilter, CancellationToken cancellationToken = default)
        {
            return await InstrumentDataFileReaderUtility.AverageCentroid(this, _averager, scanFilter,
                cancellationToken);
        }

        public async Task<IProfileSpectrum> AverageProfile(double rtStart, double rtEnd, CancellationToken cancellationToken = default)
        {
            return await InstrumentDataFileReaderUtility.AverageProfile(this, (IProfileAverager)_averager, rtStart, rtEnd,
                cancellationToken);
        }

        public async Task<ICentroidSpectrum> AverageCentroid(double rtStart, double rtEnd, CancellationToken cancellationToken = default)
        {
            return await InstrumentDataFileReaderUtility.AverageCentroid(this, (ICentroidAverager)_averager, rtStart, rtEnd,
                cancellationToken);
        }

        public Task<ICollection<IScanFilterRules>> GetScanFilters(ITolerance precursorTolerance = null, ITolerance otherTolerances = null,
            CancellationToken cancellationToken = default)
        {
            return InstrumentDataFileReaderUtility.GetScanFilters(this, precursorTolerance, otherTolerances, cancellationToken);
        }

        /// <summary>
        /// Parsed spectrum element that also serves as the public IScanInfo. Binary arrays are kept
        /// as decoded base64 but still in their stored encoding until a method needs numbers, and
        /// each such call decodes them again.
        /// </summary>
        private class MzmlSpectrum : IScanInfo
        {
            public MzmlSpectrum(int scanNumber)
            {
                ScanNumber = scanNumber;
                Precursors = new List<IScanPrecursor>();
                DataArrays = new List<MzmlDataArray>();
            }

            /// <summary>
            /// Fixed values: no compensation voltage or source energy is read. ScanMode and
            /// Resolution are never assigned, so they keep their defaults.
            /// </summary>
            public double CompensationVoltage => 0;

            public double? SourceFragmentationEnergy => null;

            public ScanMode ScanMode { get; }

            public double Resolution { get; }

            public int ScanNumber { get; }

            public int Level { get; set; }

            public double? RetentionTime { get; set; }

            public PeakDataType? PeakDataType { get; set; }

            /// <summary>
            /// The interface view throws when the peak type was never set; ParseSpectrum rejects
            /// such spectra before returning them.
            /// </summary>
            PeakDataType IScanInfo.PeakDataType => PeakDataType ?? throw new InvalidCastException("Peak data type is null.");

            public double? StartMz { get; set; }

            public double? EndMz { get; set; }

            public DetectionType DetectionType { get; set; }

            public ICollection<IScanPrecursor> Precursors { get; }

            public ICollection<MzmlDataArray> DataArrays { get; }

            public ICollection<Range> MzRanges { get; set; }

            public bool IsNegativeMode { get; set; }

            public string? IonizationMode { get; set; }

            /// <summary>
            /// Feeds every stored array into a new BinarySpectrum of the stored peak type and lets
            /// it build the spectrum.
            /// </summary>
            public IMzSpectrum GetSpectrum()
            {
                if (PeakDataType == null)
                {
                    throw new TopDownException("Peak data type not found.");
                }

                var spectrum = new BinarySpectrum
                {
                    PeakDataType = (PeakDataType)PeakDataType
                };

                foreach (var dataArray in DataArrays)
                {
                    spectrum.AddDataArray(dataArray.DataArrayType, dataArray.BinaryDataType, dataArray.Data, 0,
                        dataArray.Compression);
                }

                return spectrum.GetSpectrum();
            }

            /// <summary>
            /// Sum of all intensities, or 0 for an empty array.
            /// </summary>
            public double GetTotalIonCurrent()
            {
                var intensities = GetIntensities();
                if (intensities.Length == 0)
                {
                    return 0;
                }
                return intensities.Sum();
            }

            public double GetBasePeak()
            {
                var intensities = GetIntensities();
                if (intensities.Length == 0)
                {
                    return 0;
                }

                return intensities.Max();
            }

            /// <summary>
            /// Sums the intensities whose m/z lies in the range and stops at the first m/z above
            /// the maximum, which relies on m/z values rising through the array. For m/z 100, 200
            /// and 300 with a range of 150–250, only the 200 point counts and the loop ends at 300.
            /// </summary>
            public double GetMzRangeIntensity(Range<double> mzRange)
            {
                var spectrum = GetSpectrum();
                var mz = spectrum.GetMz();
                var intensities = spectrum.GetIntensity();

                var intensity = 0.0;
                for (int i = 0; i < spectrum.Length; i++)
                {
                    var mzValue = mz[i];
                    if (mzRange.ContainsValue(mzValue))
                    {
                        intensity += intensities[i];
                    } else if (mzRange.Maximum < mzValue)
                    {
                        break;
                    }
                }

                return intensity;
            }

            /// <summary>
            /// Decodes only the intensity array. SingleOrDefault throws if more than one is stored,
            /// and having none throws TopDownException.
            /// </summary>
            private double[] GetIntensities()
            {
                var dataArray = DataArrays.SingleOrDefault(x => x.DataArrayType == DataArrayType.IntensityArray);
                if (dataArray == null)
                {
                    throw new TopDownException($"Intensities not found for scan {ScanNumber}");
                }

                var binarySpectrum = new BinarySpectrum();
                binarySpectrum.AddDataArray(dataArray.DataArrayType, dataArray.BinaryDataType, dataArray.Data, 0,
                    dataArray.Compression);
                return Welveza.MassSpectrometry.BinarySpectrumUtility.ProcessArray(binarySpectrum.DataArrays.Single());
            }
        }

        /// <summary>
        /// Precursor fields as read from cvParams. MonoisotopicMz and ReactionTime are fixed
        /// values, and the filter view of FragmentationMethodId throws when no fragmentation
        /// accession was seen.
        /// </summary>
        private class MzmlPrecursor : IScanPrecursor, IScanFilterPrecursor
        {
            public int ScanNumber { get; set; }

            public double TargetMz { get; set; }

            public double MonoisotopicMz => 0.0;

            public double? ReactionTime => null;

            public int Charge { get; set; }

            public double PeakIntensity { get; set; }

            public double IsolationWindowLowerOffset { get; set; }

            public double IsolationWindowUpperOffset { get; set; }

            public string? FragmentationMethodId { get; set; }

            string IScanFilterPrecursor.FragmentationMethodId => FragmentationMethodId
                                                                 ?? throw new InvalidCastException(
                                                                     "Fragmentation method ID is null.");

            public double? CollisionEnergy { get; set; }

            public double? LaserPower { get; set; }
        }

        /// <summary>
        /// A raw array as read: still in its stored encoding, with its number type and the unit
        /// accession captured during parsing.
        /// </summary>
        private class MzmlDataArray 
        {
            public MzmlDataArray(DataArrayType dataArrayType, BinaryDataType binaryDataType,
                BinaryDataCompressionType compression, byte[] data, string? unitAccession)
            {
                DataArrayType = dataArrayType;
                BinaryDataType = binaryDataType;
                Compression = compression;
                Data = data;
                UnitAccession = unitAccession;
            }

            public DataArrayType DataArrayType { get; }

            public BinaryDataType BinaryDataType { get; }

            public BinaryDataCompressionType Compression { get; }

            public byte[] Data { get; private set; }

            public string? UnitAccession { get; }
        }

        /// <summary>
        /// A named dataProcessing entry with its parameters in document order.
        /// </summary>
        public class MzmlProcessingMethod
        {
            public MzmlProcessingMethod(string name)
            {
                Name = name;
                Parameters = new List<MzmlParameter>();
            }

            public List<MzmlParameter> Parameters { get; set; }

            public string Name { get; }
        }
    }
}
