/*
 * Builds IStoriBytesProvider sources of per-scan STORI data from a directory of .stori files, a
 * zip archive or a RAW file, each yielding IStoriBytesInfo items whose GetBytes supplies the
 * payload. Directory and archive items carry flat-buffer bytes from files or entries, while RAW
 * items either return the scan's embedded CDMS subsection as is or convert its transient into
 * flat-buffer bytes. RAW items can also gather per-scan extras through the GetRawAdditionalData
 * extension. ConfirmValidData reports an empty or unusable source as StoriBytesProviderException.
 * The archive and RAW providers keep one open handle shared by their enumeration or items, so
 * reading must finish before the provider is disposed.
 */
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Welveza.I2MS.IO;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.Brimerel;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.I2MS.Transients;

public static class FlatBufferProvider
{
    public static IStoriBytesProvider CreateFromDirectory(DirectoryInfo inputDirectory)
    {
        return new FlatBufferDirectory(inputDirectory);
    }

    public static IStoriBytesProvider CreateFromArchive(FileInfo archive)
    {
        // The archive and RAW factories check existence up front; a missing directory instead
        // surfaces from GetFiles when the directory provider is built.
        if (!archive.Exists) throw new FileNotFoundException("Can't find archive file.", archive.FullName);

        return new FlatBufferZip(archive);
    }

    /// <summary>
    /// startScan and endScan are optional bounds that the RAW provider clamps to the file's own
    /// scan range.
    /// </summary>
    public static IStoriBytesProvider CreateFromRawFile(FileInfo rawFile, int? startScan = null, int? endScan = null)
    {
        if (!rawFile.Exists) throw new FileNotFoundException("Can't find RAW file.", rawFile.FullName);

        return new FlatBufferRaw(rawFile, startScan, endScan);
    }

    /// <summary>
    /// Gathers the per-scan extras for a RAW scan: centroid peaks with intensities rescaled against
    /// baseline and noise, injection time in seconds, calibration coefficients B and C, retention
    /// time and tune injection mode.
    /// </summary>
    public static async Task<IStoriRawAdditionalData> GetRawAdditionalData(this RawFileReader reader, int scanNumber)
    {
        var centroid = await reader.GetCentroidScanData(scanNumber);
        var fullCentroid = centroid.GetFullCentroidData();

        var peaks = new List<(double, float)>(fullCentroid.Length);

        for (int i = 0; i < fullCentroid.Length; i++)
        {
            // Expresses intensity in noise units above baseline; e.g. intensity 500, baseline 100
            // and noise 300 give (500-100)/(300-100) = 2.0.
            var normalizedIntensity = (fullCentroid.Intensity[i] - fullCentroid.Baseline[i]) /
                                      (fullCentroid.Noise[i] - fullCentroid.Baseline[i]);

            peaks.Add((fullCentroid.Mz[i], (float)normalizedIntensity));
        }

        var injectionTime = await reader.FindInLog<double>(scanNumber, "Ion Injection Time (ms)");
        // A zero value is replaced by 1000 ms, which becomes 1.0 s below; e.g. a logged 250 ms is
        // passed on as 0.25 s.
        if (injectionTime == 0) injectionTime = 1000;


        var (B, C) = await reader.GetCalibrationCoeffients(scanNumber);

        var info = await reader.GetScanInfo(scanNumber);

        var tuneMode = await reader.GetTuneInjectionMode(scanNumber);

        return new StoriRawAdditionalData(scanNumber, info.RetentionTime, injectionTime / 1000.0, B, C, peaks,
            injectionMode: tuneMode);
    }

    /// <summary>
    /// Picks the item type for one scan: an embedded CDMS subsection takes precedence and is served
    /// raw, otherwise a non-empty transient is converted on demand, and a scan with neither yields
    /// null.
    /// </summary>
    public static async Task<IStoriBytesInfo?> Create(this RawFileReader reader, int scanNumber)
    {
        var cdmsData = reader.GetCdmsSubsection(scanNumber);
        if (cdmsData is { Length: > 0 })
        {
            return new AdditionalRawInfo(scanNumber, reader);
        }

        var transientData = reader.GetTransientSubsection(scanNumber);

        if (transientData is { Data.Length: > 0 })
        {
            return await AdditionalRawTransientInfo.Create(scanNumber, reader);
        }

        return null;
    }

    /// <summary>
    /// Serves each *.stori file at the top level of the directory as one item whose bytes are read
    /// from disk only when GetBytes is called.
    /// </summary>
    private class FlatBufferDirectory(DirectoryInfo directory) : IStoriBytesProvider
    {
        private readonly FileInfo[] _files = directory.GetFiles("*.stori");

        /// <summary>
        /// Uses the creation time of the first file in the order GetFiles returned them.
        /// </summary>
        public DateTime? DateAcquired => _files?.First().CreationTime;

        public void ConfirmValidData()
        {
            if (_files?.Length == 0) throw new StoriBytesProviderException("Directory doesn't contain any STORI files.");
        }

        public int GetFileCount()
        {
            return _files.Length;
        }

        public IEnumerable<IStoriBytesInfo> GetStoriBytes(Func<string, bool>? shouldInclude = null)
        {
            // The filter sees the bare file name, and each GetBytes call re-reads the file from
            // disk.
            if (shouldInclude != null)
                return _files.Where(x => shouldInclude(x.Name))
                    .Select(x => new FlatBufferInfo(x.Name, () => File.ReadAllBytes(x.FullName)));

            return _files.Select(x => new FlatBufferInfo(x.Name, () => File.ReadAllBytes(x.FullName)));
        }

        public ICollection<IScanInfoRange>? GetScanInfoRanges()
        {
            return null;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Opens the archive once and keeps both the stream and the archive open for the provider's
    /// lifetime; entries whose name ends in .stori are the items, in archive order.
    /// </summary>
    private class FlatBufferZip : IStoriBytesProvider
    {
        private readonly ZipArchive? _archive;
        private readonly FileStream? _fileStream;
        private readonly List<ZipArchiveEntry>? _storiEntries;

        public FlatBufferZip(FileInfo archive)
        {
            _fileStream = new FileStream(archive.FullName, FileMode.Open, FileAccess.Read);
            _archive = new ZipArchive(_fileStream, ZipArchiveMode.Read);

            _storiEntries = _archive.Entries.Where(x => x.Name.EndsWith(".stori")).ToList();
        }

        public DateTime? DateAcquired => _storiEntries?.First().LastWriteTime.DateTime;

        public void ConfirmValidData()
        {
            if (_storiEntries?.Count == 0) throw new StoriBytesProviderException("Archive doesn't contain any STORI files.");
        }

        public int GetFileCount()
        {
            return _storiEntries.Count;
        }

        /// <summary>
        /// Entry bytes are copied into memory while iterating, so the returned items no longer need
        /// the archive, but the enumeration itself must finish before Dispose. The filter receives
        /// the entry's full path inside the archive, while the item's FileName is the bare entry
        /// name.
        /// </summary>
        public IEnumerable<IStoriBytesInfo> GetStoriBytes(Func<string, bool>? shouldInclude = null)
        {
            foreach (var x in _storiEntries)
            {
                if (shouldInclude != null && !shouldInclude(x.FullName)) continue;

                byte[] bytes;
                using (var stream = x.Open())
                {
                    bytes = GetAllBytes(stream);
                }

                yield return new FlatBufferInfo(x.Name, () => bytes);
            }
        }

        private static byte[] GetAllBytes(Stream sourceStream)
        {
            using var memoryStream = new MemoryStream();
            sourceStream.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Infers one fragmentation type from the archive's path text and reports a single range
        /// covering scans 1 through the entry count; a path naming none of the listed types yields
        /// null. The checks run in order, so a path containing both HCD and ETD is treated as HCD.
        /// </summary>
        public ICollection<IScanInfoRange>? GetScanInfoRanges()
        {
            string fragType = _fileStream.Name switch
            {
                { } s when s.Contains("HCD") => "HCD",
                { } s when s.Contains("ETD") => "ETD",
                { } s when s.Contains("ETciD") => "ETciD",
                { } s when s.Contains("EThcD") => "EThcD",
                _ => null
            };

            if (fragType == null) return null;

            // Types the method library classifies as both collision- and electron-based are
            // written as an etd activation plus a supplemental cid or hcd one; e.g. a path
            // containing EThcD gives "FTMS Full ms2 0.0@etd0 0.0@hcd0 [0.0-0.0]".
            if (FragmentationMethod.IsCollisionBasedFragmentation(fragType) &&
                FragmentationMethod.IsElectronBasedFragmentation(fragType))
            {
                string eThCid = fragType switch
                {
                    "ETciD" => "cid",
                    "EThcD" => "hcd",
                    _ => throw new NotSupportedException(fragType)
                };

                return new List<IScanInfoRange>
                {
                    new ScanInfoRange($"FTMS Full ms2 0.0@etd0 0.0@{eThCid}0 [0.0-0.0]", 1, _storiEntries.Count)
                };
            }


            // A single activation, e.g. HCD, gives "FTMS Full ms2 0.0@HCD0 [0.0-0.0]".
            return new List<IScanInfoRange>
                { new ScanInfoRange($"FTMS Full ms2 0.0@{fragType}0 [0.0-0.0]", 1, _storiEntries.Count) };
        }

        public void Dispose()
        {
            _fileStream?.Dispose();
            _archive?.Dispose();
        }
    }

    /// <summary>
    /// Serves the scans of a RAW file between the clamped start and end scans, with one reader
    /// shared by every item it yields.
    /// </summary>
    private class FlatBufferRaw : IStoriBytesProvider
    {
        private readonly RawFileReader? _rawFileReader;
        /// <summary>
        /// Decided once from scan 1 and applied to every scan in the range.
        /// </summary>
        private bool _isTransients;
        private int _startScan;
        private int _endScan;

        public FlatBufferRaw(FileInfo rawFile, int? startScan, int? endScan)
        {
            try
            {
                _rawFileReader = new RawFileReader(rawFile.FullName);
                // Requested bounds are clamped to the file; e.g. a file with scans 1-500 and a
                // request for 10-900 uses 10-500.
                _startScan = startScan.HasValue
                    ? Math.Max(_rawFileReader.FirstScanNumber, startScan.Value)
                    : _rawFileReader.FirstScanNumber;
                _endScan = endScan.HasValue
                    ? Math.Min(_rawFileReader.LastScanNumber, endScan.Value)
                    : _rawFileReader.LastScanNumber;

                // This exception, like any other failure in this block, is caught below and leaves
                // the reader null, which ConfirmValidData then reports and which makes the other
                // members return empty results.
                if (_startScan > _endScan)
                    throw new TopDownException("Start scan number is greater than end scan number.");

                // Transient mode needs scan 1 to lack CDMS data and to carry a non-empty
                // transient; when both are present CDMS wins, as in Create.
                _isTransients = _rawFileReader.GetCdmsSubsection(1) is null or { Length: 0 } &&
                                _rawFileReader.GetTransientSubsection(1) is { Data.Length: > 0 };
            }
            catch
            {
                _rawFileReader?.Dispose();
                _rawFileReader = null;
            }
        }

        public DateTime? DateAcquired => _rawFileReader?.DateAcquired;

        /// <summary>
        /// Beyond a missing reader, only scan 1 is probed: the file is rejected when that scan has
        /// neither CDMS nor transient data.
        /// </summary>
        public void ConfirmValidData()
        {
            if (_rawFileReader is null)
                throw new StoriBytesProviderException("RAW file does not contain MS data.");

            {
                var cdms0 = _rawFileReader.GetCdmsSubsection(1);
                var transient0 = _rawFileReader.GetTransientSubsection(1);

                // A missing subsection (null) counts as an empty one.
                if (cdms0 is null or { Length: 0 } && transient0 is null or { Data.Length: 0 })
                    throw new StoriBytesProviderException("RAW file does not contain CDMS data.");
            }
        }

        public int GetFileCount()
        {
            if (_rawFileReader == null) return 0;

            // Inclusive count; e.g. scans 10-500 give 491.
            return _endScan - _startScan + 1;
        }

        /// <summary>
        /// Items are yielded lazily; in transient mode CreateSync reads scan info and calibration
        /// for each scan as it is reached, whereas CDMS items defer all reading to GetBytes.
        /// </summary>
        public IEnumerable<IStoriBytesInfo> GetStoriBytes(Func<string, bool>? shouldInclude = null)
        {
            if (_rawFileReader is null) yield break;
            for (var i = _startScan; i <= _endScan; i++)
            {
                if (_isTransients)
                {
                    yield return AdditionalRawTransientInfo.CreateSync(i, _rawFileReader);
                }
                else
                {
                    yield return new AdditionalRawInfo(i, _rawFileReader);
                }
            }
        }

        /// <summary>
        /// Groups consecutive scans that share the same filter string into runs; e.g. scans 1-3
        /// with filter A and 4-5 with filter B give (A,1,3) and (B,4,5).
        /// </summary>
        public ICollection<IScanInfoRange>? GetScanInfoRanges()
        {
            if (_rawFileReader == null) return null;

            var scanInfoRanges = new List<IScanInfoRange>();

            string? bookend = null;
            var startScanNumber = _startScan;

            for (var i = _startScan; i <= _endScan; i++)
            {
                // The async scan-info read runs on the thread pool through Task.Run before the
                // loop blocks on its result.
                var x = ScanFilterUtility.WriteString(new ScanFilterRules(
                    Task.Run(async () => await _rawFileReader.GetScanInfo(i)).GetAwaiter().GetResult()));


                if (bookend == null)
                {
                    bookend = x;
                }
                else if (bookend != x)
                {
                    scanInfoRanges.Add(new ScanInfoRange(bookend, startScanNumber, i - 1));
                    startScanNumber = i;
                    bookend = x;
                }
            }

            // The final run never meets a change inside the loop, so it is added here, ending at
            // _endScan.
            if (startScanNumber <= _endScan)
                scanInfoRanges.Add(new ScanInfoRange(bookend ?? string.Empty, startScanNumber, _endScan));

            return scanInfoRanges;
        }

        public void Dispose()
        {
            _rawFileReader?.Dispose();
        }
    }

    /// <summary>
    /// Item for directory and archive sources; the delegate supplies the bytes, so each GetBytes
    /// call repeats whatever the delegate does.
    /// </summary>
    private class FlatBufferInfo : IStoriBytesInfo
    {
        private readonly Func<byte[]> _func;

        public FlatBufferInfo(string fileName, Func<byte[]> func)
        {
            _func = func;
            FileName = fileName;
        }

        public string FileName { get; set; }
        public StoriBytesFormat Format => StoriBytesFormat.FlatBuffer;

        public byte[] GetBytes()
        {
            return _func();
        }

        public IStoriRawAdditionalData GetRawAdditionalData()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Serves a scan's embedded CDMS subsection unchanged; nothing is read until GetBytes or
    /// GetRawAdditionalData is called, and both go through the shared reader.
    /// </summary>
    private class
        AdditionalRawInfo(int scanNumber, RawFileReader rawFile)
        : IStoriBytesInfo
    {
        public string FileName => $"Raw Scan {scanNumber}";
        public StoriBytesFormat Format => StoriBytesFormat.EmbeddedRaw;

        public byte[] GetBytes()
        {
            // A null subsection becomes an exception naming the scan; an empty array is returned
            // as is.
            return rawFile.GetCdmsSubsection(scanNumber) ??
                   throw new StoriBytesProviderException($"Scan {scanNumber} does not contain valid CDMS data.");
        }

        public IStoriRawAdditionalData GetRawAdditionalData()
        {
            return Task.Run(async () => await rawFile.GetRawAdditionalData(scanNumber)).GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// Item for a scan whose transient is converted to flat-buffer bytes on each GetBytes call;
    /// scan info and calibration are read when the item is created, by either factory.
    /// </summary>
    private class AdditionalRawTransientInfo(
        int scanNumber,
        RawFileReader rawFile,
        IScanInfo scanInfo,
        double b,
        double c)
        : IStoriBytesInfo
    {
        /// <summary>
        /// Passed as numberPointsToIgnore when opening the embedded transient, together with
        /// padding.
        /// </summary>
        private const int pointsToSkip = 1024;

        public static async Task<AdditionalRawTransientInfo> Create(int scanNumber, RawFileReader reader)
        {
            var info = await reader.GetScanInfo(scanNumber);
            var (b, c) = await reader.GetCalibrationCoeffients(scanNumber);

            return new AdditionalRawTransientInfo(scanNumber, reader, info, b, c);
        }

        /// <summary>
        /// Blocking counterpart of Create, used while enumerating RAW scans in transient mode.
        /// </summary>
        public static AdditionalRawTransientInfo CreateSync(int scanNumber, RawFileReader reader)
        {
            var info = reader.GetScanInfo(scanNumber).GetAwaiter().GetResult();
            // Calibration comes from this scan, as in the async Create.
            var (b, c) = reader.GetCalibrationCoeffients(scanNumber).GetAwaiter().GetResult();

            return new AdditionalRawTransientInfo(scanNumber, reader, info, b, c);
        }

        public string FileName => $"Raw Scan {scanNumber}";
        public StoriBytesFormat Format => StoriBytesFormat.FlatBuffer;

        public byte[] GetBytes()
        {
            // A null conversion result becomes an exception naming the scan.
            return ConvertTransientToStoriBytes(rawFile, scanNumber) ??
                   throw new StoriBytesProviderException($"Scan {scanNumber} does not contain valid transient data.");
        }

        private static byte[]? ConvertTransientToStoriBytes(RawFileReader rawFileReader, int scanNumber)
        {
            return Task.Run(async () => await ConvertDataToStoriBytesAux(rawFileReader, scanNumber))
                .GetAwaiter().GetResult();
        }

        private static async Task<byte[]?> ConvertDataToStoriBytesAux(RawFileReader rawFileReader, int scanNumber)
        {
            var transientFile = await RawTransientConverter.OpenEmbeddedTransient(rawFileReader, scanNumber,
                pad: true, numberPointsToIgnore: pointsToSkip);

            return RawTransientConverter.ConvertDataToStoriBytes(transientFile, 14);
        }

        public IStoriRawAdditionalData GetRawAdditionalData()
        {
            return Task.Run(async () => await rawFile.GetRawAdditionalData(scanNumber)).GetAwaiter().GetResult();
        }
    }


    /// <summary>
    /// Holds the extras built by GetRawAdditionalData; InjectionTimeSeconds is already in seconds
    /// and centroid intensities are the baseline- and noise-normalized values.
    /// </summary>
    private class StoriRawAdditionalData(
        int scanNumber,
        double? retentionTime,
        double injectionTimeSeconds,
        double b,
        double c,
        IList<(double mz, float relativeIntensity)> centroidPeaks,
        InjectionModeType injectionMode) : IStoriRawAdditionalData
    {
        public int ScanNumber { get; init; } = scanNumber;

        public double? RetentionTime { get; init; } = retentionTime;

        public double InjectionTimeSeconds { get; init; } = injectionTimeSeconds;

        public double B { get; init; } = b;

        public double C { get; init; } = c;

        public IList<(double Mz, float Intensity)>? CentroidPeaks { get; init; } = centroidPeaks;

        public InjectionModeType InjectionMode { get; init; } = injectionMode;
    }
}
