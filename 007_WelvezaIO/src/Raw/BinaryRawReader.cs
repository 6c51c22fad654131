using OpenMcdf;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Welveza.IO.Raw
{
    /// <summary>
    /// Provides access to scan data in Brimerel .raw files.
    /// </summary>
    public class BinaryRawReader : IInstrumentDataFileReader, IDisposable, IInstrumentSpectralAverager
    {
        #region Initialization

        private readonly int _version;

        /// <summary>
        /// An object to keep track of open files and to retrieve smaller portions of the original file.
        /// </summary>
        private ISubStreamFactory _subStreamFactory;

        private RunHeader _runHeader;

        /// <summary>
        /// The scan index events contains all the offsets and metadata for individual raw spectra.
        /// </summary>
        private ScanIndexEvent[] _scanIndices;

        private GenericDataLog _instrumentLog;
        private IList<ErrorLogEntry> _errorLog;
        private GenericDataLog _scanHeader;
        private GenericDataLog _tuneLog;

        private RawMethodInfo? _methodInfo;

        private BinaryRawReader(RawFileInfo fileInfo, ISubStreamFactory subStreamFactory, RunHeader runHeader, ScanIndexEvent[] scanIndices, int firstScanNumber, int lastScanNumber, GenericDataLog instrumentLog, IList<ErrorLogEntry> errorLog, GenericDataLog scanHeader, GenericDataLog tuneLog)
        {
            _version = fileInfo.Version;
            _subStreamFactory = subStreamFactory;
            _runHeader = runHeader;
            _scanIndices = scanIndices;
            _instrumentLog = instrumentLog;
            _errorLog = errorLog;
            _scanHeader = scanHeader;
            _tuneLog = tuneLog;
            _methodInfo = fileInfo.MethodInfo;

            FirstScanNumber = firstScanNumber;
            LastScanNumber = lastScanNumber;
            FilePath = fileInfo.FileName;
            DateAcquired = fileInfo.DateTime;
        }

        /// <summary>
        /// Creates a BinaryRawReader and loads in all the file metadata. All scans are not immediately loaded, but it does create a spectral index for each scan.
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="TopDownException"></exception>
        public static async Task<BinaryRawReader> Create(ISubStreamFactory factory, CancellationToken cancellationToken = default)
        {
            var fileInfo = await ReadFileStart(factory);

            // The run-header substream runs from RunHeaderAddress to the end of the file, so it
            // needs the total length.
            long length = (await factory.GetTotalLength(cancellationToken)) ?? throw new TopDownException("Failed to get total length of the file.");
            // For example, a 10,000,000-byte file with RunHeaderAddress 9,000,000 gives a
            // 1,000,000-byte substream.
            long knownDataLength = length - (long)fileInfo.RunHeaderAddress;

            // Every position read from this stream is relative to RunHeaderAddress.
            // ReadIndexesAndEvents adds OwnAddress back to compare against absolute addresses.
            using var runHeaderStream = await factory.GetStream((long)fileInfo.RunHeaderAddress, knownDataLength, cancellationToken); // Create a substream
            using var reader = new BinaryReader(runHeaderStream);

            // Read the run header.
            var runHeader = ReadRunHeader(reader, fileInfo);

            // Read the instrument setup information.
            var (_, instrumentLog) = ReadInstrumentDetails(reader, runHeader);

            // Read the disposable headers for 3 data sections.
            var (errorLog, scanHeader, tuneLog, scanEventTemplates) = ReadScanAndTuneLogHeaders(reader, runHeader, fileInfo.Version);

            // Move into the scan index area and read all the scan indexes. If the data is in the template area, read that too and populate the scan index with it.
            var scanIndices = ReadIndexesAndEvents(reader, runHeader, fileInfo.Version, scanEventTemplates, cancellationToken);

            // The scan header's records were skipped when its columns were read. They are read
            // here, from where the scan events end, so this call must stay after
            // ReadIndexesAndEvents.
            scanHeader.PopulateData(reader);

            // Scans are numbered 1 to ScanCount here, and the FirstScan value from the run header
            // is not used.
            return new BinaryRawReader(fileInfo, factory, runHeader, scanIndices, 1, (int)runHeader.ScanCount, instrumentLog, errorLog, scanHeader, tuneLog);
        }

        private static async Task ReportSizePercentages(ISubStreamFactory factory, RawFileInfo rawFileInfo, RunHeader runHeader)
        {
            // There are 1048576 bytes per MB, and a null size prints 0.00 MB. For example,
            // 5,242,880 bytes prints 5.00 MB.
            static string FormatMegabytes(long? bytes) => $"{((bytes / 1048576.0) ?? 0):n2} MB";
            static string FormatUnsignedMegabytes(ulong bytes) => $"{(long)bytes / 1048576.0:n2} MB";

            long length = (await factory.GetTotalLength(default)) ?? throw new TopDownException("Failed to get total length of the file.");
            Console.WriteLine("Total Size:\t" + FormatMegabytes(length));
            Console.WriteLine($"File Start:\t{FormatMegabytes(rawFileInfo.MethodInfo?.StartLocation)}\t\t{rawFileInfo.MethodInfo?.StartLocation / (double)length:p2}");
            Console.WriteLine($"Method File:\t{FormatMegabytes(rawFileInfo.MethodInfo?.Size)}\t\t{rawFileInfo.MethodInfo?.Size / (double)length:p2}");
            // Section sizes are differences of consecutive addresses, taken in the order data, run
            // header, instrument log header, error log and scan index.
            Console.WriteLine($"Data Payload:\t{FormatUnsignedMegabytes(runHeader.OwnAddress - runHeader.DataAddress)}\t{(double)(long)(runHeader.OwnAddress - runHeader.DataAddress) / length:p2}");
            Console.WriteLine($"Run Header:\t{FormatUnsignedMegabytes(runHeader.InstrumentLogHeaderAddress - runHeader.OwnAddress)}\t\t{(double)(runHeader.InstrumentLogHeaderAddress - runHeader.OwnAddress) / length:p2}");
            Console.WriteLine($"Status Log:\t{FormatUnsignedMegabytes(runHeader.ErrorLogAddress - runHeader.InstrumentLogHeaderAddress)}\t\t{(double)(runHeader.ErrorLogAddress - runHeader.InstrumentLogHeaderAddress) / length:p2}");
            Console.WriteLine($"Err+Tune:\t{FormatUnsignedMegabytes(runHeader.ScanIndexAddress - runHeader.ErrorLogAddress)}\t\t{(double)(runHeader.ScanIndexAddress - runHeader.ErrorLogAddress) / length:p2}");
            Console.WriteLine($"Scan Index:\t{FormatMegabytes(length - (long)runHeader.ScanIndexAddress)}\t\t{(double)(length - (long)runHeader.ScanIndexAddress) / length:p2}");
        }

        private static async Task<RawFileInfo> ReadFileStart(ISubStreamFactory chunkProvider)
        {
            // The whole file preamble, including the method storage table, has to fit in these
            // first 8192 bytes. Positions in this stream equal absolute file offsets because it
            // starts at 0.
            var reader = new BinaryReader(await chunkProvider.GetStream(0, 8192));

            // Read the header bits to determine the version.
            int version = ReadFileHeader(reader);
            // The order is fixed: sequence row, acquisition info, raw file info and method info
            // each start where the previous one ended.
            var instrumentType = SkipSeqRow(reader, version);

            SkipASInfo(reader);

            (var threadTime, ulong dataAddress, ulong runHeaderAddress, bool hasMethodData) = ReadRawFileInfo(reader, version);

            RawMethodInfo? rawMethodInfo = hasMethodData ? ReadMethodInfo(reader) : null;

            // ReadRawFileInfo returns (time, fileStart, msDataOffset, hasMethod). The MS data
            // section offset therefore becomes RunHeaderAddress and fileStart becomes DataAddress.
            return new RawFileInfo(version, instrumentType, threadTime, runHeaderAddress, dataAddress, rawMethodInfo);
        }

        private static RawMethodInfo ReadMethodInfo(BinaryReader reader)
        {
            // These 1356 bytes are counted from where the raw file info ends.
            reader.Skip<byte>(1356);
            int methodSize = reader.ReadInt32();
            string methodPath = reader.ReadUnicodeString();
            int storageCount = reader.ReadInt32();

            // There are pairs of NULL terminated Unicode (16-bit) strings
            // The first of the pair is an OLE2 storage name; the second is the Description
            var storageDictionary = new Dictionary<string, string>();
            for (int i = 0; i < storageCount; i++)
            {
                string key = reader.ReadUnicodeString();
                string value = reader.ReadUnicodeString();
                // A repeated storage name keeps the last description.
                storageDictionary[key] = value;
            }

            // StartLocation is the position just after the storage table, and Size bytes from
            // there are taken as the method file.
            return new RawMethodInfo(reader.BaseStream.Position, methodSize, methodPath, storageDictionary);
        }

        /// <summary>
        /// Determine the format version which is stored in the first two bytes of the file.
        /// </summary>
        private static int ReadFileHeader(BinaryReader reader)
        {
            // oleMagic
            reader.ReadUInt16();

            // Skip a bunch of stuff.
            reader.BaseStream.Seek(34, SeekOrigin.Current);

            // fileVersionNum
            int num = reader.ReadInt32();

            // Reset the reader
            reader.BaseStream.Seek(1356, SeekOrigin.Begin);
            // The version is the int at byte 36 (2 + 34). Reading then resumes at absolute offset
            // 1356, not just after the version.
            return num;
        }

        /// <summary>
        /// Read the sequence row, which contains mostly non important stuff.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        private static string SkipSeqRow(BinaryReader reader, int version)
        {
            BinaryRawUtility.SkipBytes(reader, 64);
            BinaryRawUtility.SkipStrings(reader, 11);
            // The instrument type is the twelfth string, after 64 fixed bytes and 11 skipped
            // strings.
            string instrumentType = reader.ReadUnicodeString();
            BinaryRawUtility.SkipStrings(reader, 4);
            reader.Skip<ulong>();

            // From version 60 on, the row has 14 more strings and an int.
            if (version >= 60)
            {
                BinaryRawUtility.SkipStrings(reader, 14);
                reader.Skip<int>();
            }

            return instrumentType;
        }

        /// <summary>
        /// Keeps track of where we are in the file. This doesn't need to be tracked. Though, it skips key data as well.
        /// </summary>
        /// <param name="reader"></param>
        private static void SkipASInfo(BinaryReader reader)
        {
            // Five uints and one string are consumed only so the next block starts in the right
            // place.
            reader.Skip<uint>(5);
            BinaryRawUtility.SkipStrings(reader, 1);
        }

        /// <summary>
        /// Skips some data the reader doesn't care about and returns the DateTime, and the start address of the Data and RunHeader.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        private static Tuple<DateTime?, ulong, ulong, bool> ReadRawFileInfo(BinaryReader reader, int version)
        {
            // A method file follows the header only when this int is exactly 1.
            bool hasMethod = reader.ReadInt32() == 1;

            ushort year = reader.ReadUInt16();
            ushort month = reader.ReadUInt16();
            reader.ReadUInt16(); // m_oleTime?.wDayOfWeek. whatever that is for a DateTime.
            ushort day = reader.ReadUInt16();
            ushort hour = reader.ReadUInt16();
            ushort minute = reader.ReadUInt16();
            ushort second = reader.ReadUInt16();
            ushort millisecond = reader.ReadUInt16();

            DateTime? testTime = null;

            // Some files don't have a time. They look like they have normal data otherwise.
            if (year != 0)
            {
                // DateTime validates the fields, so an impossible month, day or time throws
                // ArgumentOutOfRangeException rather than giving null.
                testTime = new DateTime(year, month, day, hour, minute, second, millisecond);
            }

            if (version >= 64)
            {
                reader.Skip<uint>(7); // NOP debug
                BinaryRawUtility.SeekFromCurrent(reader, 760); // From BrimerelFisher.CommonCore.RawFileReader I don't know what these are.

                ulong fileStart = reader.ReadUInt64(); // m_fileStart

                // Find the MSDataSection offset from the Offsets;
                ulong? msDataOffset = null;
                // All 64 entries are always read so the reader ends after the table. The first
                // entry whose section id is 0 wins. Each entry is 16 bytes here (int, int, ulong).
                for (int i = 0; i < 0x40; i++)
                {
                    int msDataSection = reader.ReadInt32();
                    reader.ReadInt32(); // positionNumber
                    ulong offset = reader.ReadUInt64();
                    if (msDataSection == 0 && msDataOffset == null)
                    {
                        msDataOffset = offset;
                    }
                }

                // Without a section 0 entry there is no run header address, so the file cannot be
                // read.
                if (msDataOffset == null)
                {
                    throw new TopDownException("Couldn't find MS data.");
                }

                // Version 65 and later carry 16 more bytes before the six trailing strings.
                if (version >= 65)
                {
                    BinaryRawUtility.SkipBytes(reader, 16);
                }

                BinaryRawUtility.SkipStrings(reader, 6);

                return new Tuple<DateTime?, ulong,ulong, bool>(testTime, fileStart, msDataOffset.Value, hasMethod);
            }
            else if (version >= 57)
            {
                reader.Skip<uint>();
                // Before version 64 the addresses are 32-bit and are widened to ulong.
                uint fileStart = reader.ReadUInt32();
                reader.Skip<uint>(2);
                ulong? msDataOffset = null;

                // This is the same 64-entry table, at 12 bytes per entry because the offset is a
                // uint.
                for (int i = 0; i < 0x40; i++)
                {
                    int msDataSection = reader.ReadInt32();
                    reader.ReadInt32(); // Discard the "position" number.
                    uint offset = reader.ReadUInt32();
                    if (msDataSection == 0 && msDataOffset == null)
                    {
                        msDataOffset = offset;
                    }
                }

                if (msDataOffset == null)
                {
                    throw new TopDownException("Couldn't find MS data.");
                }

                return new Tuple<DateTime?, ulong,ulong, bool>(testTime, fileStart, (ulong)msDataOffset, hasMethod);
            }

            // Versions below 57 stop here, before ReadRunHeader's own version check is reached.
            throw new TopDownException("Unsupported version.");
        }

        /// <summary>
        /// Reads all the RunHeader details that BrimerelFishers CommonCore.RawFileReader does.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="fileInfo"></param>
        /// <returns></returns>
        private static RunHeader ReadRunHeader(BinaryReader reader, RawFileInfo fileInfo)
        {
            // infoStart is the distance from the run header start to the instrument log header.
            // For example, RunHeaderAddress 9,000,000 with version 64 gives 9,007,576.
            uint infoStart = fileInfo.Version switch
            {
                >= 64 => 7576,
                >= 49 => 7408,
                _ => throw new Exception("Version Not Supported")
            };

            reader.Skip<int>(2);

            uint firstScan = reader.ReadUInt32();
            uint scanCount = reader.ReadUInt32();
            uint numberInstrumentLogEntries = reader.ReadUInt32();
            uint numberOfErrors = reader.ReadUInt32();

            reader.Skip<int>();

            // These 32-bit addresses are used before version 64. From 64 on they are overwritten
            // by the ulong copies below.
            ulong scanIndexAddress = reader.ReadUInt32();
            ulong dataAddress = reader.ReadUInt32();
            ulong instrumentLogAddress = reader.ReadUInt32();
            ulong errorLogAddress = reader.ReadUInt32();

            reader.Skip<int>();

            double nl = reader.ReadDouble();
            double lowMass = reader.ReadDouble();
            double highMass = reader.ReadDouble();
            double startTime = reader.ReadDouble();
            double endTime = reader.ReadDouble();

            reader.Skip<int>(5);
            reader.Skip<double>(3);
            reader.Skip<byte>(456);
            reader.Skip<int>();
            reader.Skip<byte>(3120);

            double resolution = reader.ReadDouble();
            reader.ReadDouble(); // mStartMass

            reader.Skip<byte>(3640);


            ulong scanTrailerAddress = reader.ReadUInt32();
            ulong scanParamsAddress = reader.ReadUInt32();

            // originalRunHeader offset for provenence
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();

            reader.Skip<int>(5);

            // From version 64 the addresses appear again as ulongs later in the record, and these
            // take precedence.
            if (fileInfo.Version >= 64)
            {
                scanIndexAddress = reader.ReadUInt64();
                dataAddress = reader.ReadUInt64();
                instrumentLogAddress = reader.ReadUInt64();
                errorLogAddress = reader.ReadUInt64();

                reader.ReadUInt64();

                scanTrailerAddress = reader.ReadUInt64();
                scanParamsAddress = reader.ReadUInt64();

                reader.ReadUInt64();

                reader.ReadUInt64();

                reader.Skip<int>(8);
                reader.Skip<long>(7);

                // Only versions above 66 have this extra int.
                if (fileInfo.Version > 66)
                {
                    reader.Skip<int>();
                }

                reader.Skip<int>(2);
            }

            ulong instrumentLogHeaderAddress = fileInfo.RunHeaderAddress + (ulong)infoStart;

            return new RunHeader(firstScan, scanCount, numberInstrumentLogEntries, nl, lowMass, highMass, startTime, endTime, resolution, numberOfErrors, scanIndexAddress, dataAddress, scanTrailerAddress, instrumentLogAddress, errorLogAddress, scanParamsAddress, fileInfo.RunHeaderAddress, instrumentLogHeaderAddress);
        }

        private static Tuple<InstrumentInfo, GenericDataLog> ReadInstrumentDetails(BinaryReader reader, RunHeader runHeader)
        {
            // Move to the start of the InstrumentHeader.
            // Don't know the meaning of this first chunk of data

            reader.Skip<uint>(3);

            string name = reader.ReadUnicodeString();
            string model = reader.ReadUnicodeString();
            string serialNumber = reader.ReadUnicodeString();
            string softwareVersion = reader.ReadUnicodeString();
            string hardwareVersion = reader.ReadUnicodeString();
            string unknownNodp = reader.ReadUnicodeString();
            string mz = reader.ReadUnicodeString();
            string relativeAbundance = reader.ReadUnicodeString();

            InstrumentInfo instrumentInfo = new InstrumentInfo(name, model, serialNumber, softwareVersion, hardwareVersion, unknownNodp, mz, relativeAbundance);

            // Read the information in the InstrumentLog
            GenericDataLog instrumentLog = GenericDataLog.ReadHeadersAndData(reader, "InstrumentLog", (int)runHeader.NumberInstrumentLogEntries, (long)runHeader.InstrumentLogAddress, skipData: false, containsRetentionTime: true);
            // The instrument log is read in full here, with a float retention time before each
            // record, so the reader ends after its data.
            return new Tuple<InstrumentInfo, GenericDataLog>(instrumentInfo, instrumentLog);
        }

        /// <summary>
        /// Reads the headers of 2 data blocks and the ScanParams chunk.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="runHeader"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        private static Tuple<IList<ErrorLogEntry>, GenericDataLog, GenericDataLog, List<ScanEvent>> ReadScanAndTuneLogHeaders(BinaryReader reader, RunHeader runHeader, int version)
        {
            // Four bytes come before the error log entries.
            BinaryRawUtility.SkipBytes(reader, 4);

            // Read the index containing the Erorrs in a neat table
            List<ErrorLogEntry> errorLog = new List<ErrorLogEntry>();
            // Each error entry is a float retention time followed by a Unicode string, and
            // NumberOfErrors from the run header sets how many there are.
            for (int i = 0; i < runHeader.NumberOfErrors; i++)
            {
                float entry = reader.ReadSingle();
                string message = reader.ReadUnicodeString();
                errorLog.Add(new ErrorLogEntry(entry, message));
            }

            // The section order is fixed: error log, scan event templates, scan header columns,
            // then the tune log.
            var scanEvents = ReadScanEventTemplateSection(reader, version);

            // skipData leaves the scan header records unread until Create reads them after the
            // scan events.
            var scanHeader = GenericDataLog.ReadHeadersAndData(reader, "scanHeader", (int)runHeader.ScanCount, (long)runHeader.ScanParamsAddress, skipData: true);

            // The tune log is read with exactly one record.
            var tuneLog = GenericDataLog.ReadHeadersAndData(reader, "TuneLog", 1, reader.BaseStream.Position + (long)runHeader.ErrorLogAddress);

            return new Tuple<IList<ErrorLogEntry>, GenericDataLog, GenericDataLog, List<ScanEvent>>(errorLog, scanHeader, tuneLog, scanEvents);
        }

        /// <summary>
        /// Either would have to skip the packets at the start this function, or just skip them in the end. I choose to skip them in the end.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        private static List<ScanEvent> ReadScanEventTemplateSection(BinaryReader reader, int version)
        {
            var result = new List<ScanEvent>();
            int preAmbleCount = GetScanEventPreambleCount(version);

            // Templates are grouped by segment, but the result is one flat list, and
            // ScanEventTemplateIndex indexes into that flat order.
            var segments = reader.ReadInt32();
            for (var segmentIndex = 0; segmentIndex < segments; segmentIndex++)
            {
                var scanEvents = reader.ReadInt32(); // this is the number of Scan Event Templates

                for (var i = 0; i < scanEvents; i++)
                {
                    result.Add(ReadScanEvent(reader, version, isTemplate: true));
                }
            }

            return result;
        }

        /// <summary>
        /// Read's all the scan indexes and the associated scan events.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="runHeader"></param>
        /// <param name="version"></param>
        /// <param name="scanEventTemplates"></param>
        /// <returns></returns>
        private static ScanIndexEvent[] ReadIndexesAndEvents(BinaryReader reader, RunHeader runHeader, int version, List<ScanEvent> scanEventTemplates, CancellationToken cancellationToken = default)
        {
            // Skip to ScanIndexAddress if necessary.
            long difference = (long)runHeader.ScanIndexAddress - (reader.BaseStream.Position + (long)runHeader.OwnAddress);
            // position + OwnAddress is absolute because the stream starts at the run header. For
            // example, ScanIndexAddress 9,500,000, OwnAddress 9,000,000 and position 300,000 give
            // a forward seek of 200,000. A negative gap is never sought backwards.
            if (difference > 0)
            {
                reader.BaseStream.Seek(difference, SeekOrigin.Current);
            }

            var scanIndexes = ReadScanIndexes(reader, runHeader.ScanCount, version, cancellationToken);

            // A gap of more than 4 bytes between the trailer and params addresses means per-scan
            // events are stored; otherwise each scan takes its template. The subtraction is
            // unsigned.
            if (runHeader.ScanParamsAddress - runHeader.ScanTrailerAddress > 4)
            {
                reader.Skip<int>(); // Has a packet header.
                PopulateScanEvents(reader, version, scanIndexes, cancellationToken);
            }
            else
            {
                PopulateScanEventsFromTemplate(ref scanIndexes, scanEventTemplates);
            }

            return scanIndexes;
        }

        /// <summary>
        /// This function reads every scan index in the file.
        /// 
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="numberOfScans"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        private static ScanIndexEvent[] ReadScanIndexes(BinaryReader reader, uint numberOfScans, int version, CancellationToken cancellationToken = default)
        {
            // 72 bytes is the record size before version 64. Later versions add an 8-byte offset,
            // and version 66 another 8 bytes, so this is a lower bound.
            EnsureReadable(reader, numberOfScans, 72);
            var result = new ScanIndexEvent[(int)numberOfScans];
            for (int packetIndex = 0; packetIndex < numberOfScans; packetIndex++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                result[packetIndex] = ReadScanIndex(reader, version);
            }

            return result;
        }

        // In theory, for fragmentation data, there'd typically be 3 scan indexes per scan. One set for MS1, MS2, and MS3.
        private static ScanIndexEvent ReadScanIndex(BinaryReader reader, int version)
        {
            var result = new ScanIndexEvent();

            uint dataSize = reader.ReadUInt32(); // This is an older offset.
            reader.ReadUInt32(); // This is for precision. Only used for older versions. Move on.
            result.ScanEventTemplateIndex = reader.ReadInt32();
            result.ScanNumber = reader.ReadUInt32();

            // Skip the nextScanIndex and unknownLong
            reader.ReadUInt32();
            reader.ReadUInt32();

            // startTime becomes the retention time and chromatogram time. totalCurrent and
            // baseIntensity feed the total ion and base peak traces.
            result.startTime = reader.ReadDouble();
            result.totalCurrent = reader.ReadDouble();
            result.baseIntensity = reader.ReadDouble();
            result.baseMz = reader.ReadDouble();

            // Skip low and high mass.
            reader.ReadDouble();
            reader.ReadDouble();

            // Before version 64 the first uint doubles as the data offset. From 64 on, a ulong
            // offset follows the doubles.
            result.offset = version < 64 ? dataSize : reader.ReadUInt64();
            // Only version 66 has these 8 trailing bytes.
            if (version == 66)
            {
                reader.Skip<double>();
            }

            return result;
        }

        /// <summary>
        /// Uses the older packets and versions where the ScanEventTemplates is couched elsewhere.
        /// </summary>
        /// <param name="scanIndexes"></param>
        /// <param name="scanEventTemplates"></param>
        private static void PopulateScanEventsFromTemplate(ref ScanIndexEvent[] scanIndexes, IList<ScanEvent> scanEventTemplates)
        {
            foreach (var scanIndex in scanIndexes)
            {
                // An out-of-range template index throws from the list indexer. The template's
                // Precursors and MassRanges lists are assigned rather than copied, so all scans
                // using one template share them.
                var scanEvent = scanEventTemplates[scanIndex.ScanEventTemplateIndex];
                // Preamble bytes 40, 5, 6 and 7 give detection type, peak data type, level and
                // scan mode. The smallest preamble is 41 bytes, so index 40 always exists.
                scanIndex.DetectionType = GetDetectionType(scanEvent.Preamble[40]);
                scanIndex.PeakDataType = GetPeakDataType(scanEvent.Preamble[5]);
                scanIndex.Level = scanEvent.Preamble[6];
                scanIndex.ScanMode = GetScanMode(scanEvent.Preamble[7]);
                scanIndex.Precursors = scanEvent.Precursors;
                scanIndex.MassRanges = scanEvent.MassRanges;

                // Parameter counts other than 0, 4, 5 or 7 throw here, which makes Create fail for
                // the whole file.
                var k = scanEvent.GetCalibrationCoeffients();
                scanIndex.ParametersCount = scanEvent.Parameters.Count;
                scanIndex.CalibrationB = k.Item1;
                scanIndex.CalibrationC = k.Item2;
            }
        }

        private static void PopulateScanEvents(BinaryReader reader, int version, ScanIndexEvent[] scanIndexes, CancellationToken cancellationToken = default)
        {
            for (int i = 0; i < scanIndexes.Length; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Events carry no key: the i-th event belongs to the i-th index, so reading one
                // event too many or too few shifts every later scan.
                var scanEvent = ReadScanEvent(reader, version, isTemplate: false);

                var scanIndex = scanIndexes[i];
                scanIndex.DetectionType = GetDetectionType(scanEvent.Preamble[40]);
                scanIndex.PeakDataType = GetPeakDataType(scanEvent.Preamble[5]);
                scanIndex.Level = scanEvent.Preamble[6];
                scanIndex.ScanMode = GetScanMode(scanEvent.Preamble[7]);
                scanIndex.Precursors = scanEvent.Precursors;
                scanIndex.MassRanges = scanEvent.MassRanges;

                var k = scanEvent.GetCalibrationCoeffients();
                scanIndex.ParametersCount = scanEvent.Parameters.Count;
                scanIndex.CalibrationB = k.Item1;
                scanIndex.CalibrationC = k.Item2;
            }
        }

        /// <summary>
        /// The size of the ScanEvent Preamble across different versions.
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        private static int GetScanEventPreambleCount(int version)
        {
            // These are preamble sizes in bytes, and versions 65 and above share 136.
            return version switch
            {
                < 57 => 41,
                >= 57 and <= 61 => 80,
                62 => 120,
                >= 63 and <= 64 => 128,
                _ => 136
            };
        }

        /// <summary>
        /// Not sure about these MzRanges.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="segmentCount"></param>
        /// <returns></returns>
        private Range<float>[] ParseMzRanges(BinaryReader reader, uint segmentCount)
        {
            // Each range is two floats, 8 bytes.
            EnsureReadable(reader, segmentCount, 8);
            var ranges = new Range<float>[(int)segmentCount];

            for (int i = 0; i < segmentCount; i++)
            {
                var si_first_value = reader.ReadSingle();
                var si_last_value = reader.ReadSingle();
                ranges[i] = new Range<float>(si_first_value, si_last_value);
            }

            return ranges;
        }

        /// <summary>
        /// THis packet header is maybe useless.
        /// </summary>
        /// <remarks>
        ///     Structure of the data array:
        ///
        ///     Data starts with one of the following header blocks:
        ///     32 bytes: normal header block or 56 bytes: FT header block or 40 bytes: IT header block
        ///
        ///     Normal header block (32 bytes):
        ///     unsigned long segmentCount;    // usually 0 or 1
        ///     unsigned long profileSize;
        ///     unsigned long peakListSize;
        ///     unsigned long layout;          // usually 0 or 1
        ///     unsigned long descriptorListSize;
        ///     unsigned long unknownLong1;    // when non-zero, corresponds to error message like "*** FT reduced profile packet array ***"
        ///     unsigned long reductionParams; // 3 lowest valency bits are the polarity (bits value = 4)
        ///     unsigned long unknownLong2;
        ///     if (segmentCount != 0)
        ///        {
        ///        double firstSegmentStartMass;
        ///        double firstSegmentEndMass;
        ///        if (segmentCount>1)
        ///           double lastSegmentStartMass;
        ///           double lastSegmentEndMass;
        ///           where, if "segmentCount" is 3 or more, "lastSegmentStartMass" contains the m/z location of the boundary between the first and second segments of the scan
        ///           and "lastSegmentEndMass"   contains the m/z location of the end of the first segment
        ///        }
        ///
        ///     Additional header block for FT data (24 bytes):
        ///     unsigned long resolutionStreamSize; // usually 0 or 24
        ///     unsigned long tripletStreamSize;    // usually 0
        ///     unsigned long unknownLong;          // possibly = 1 if tripletStreamSize is zero?
        ///     float unknownFloats [4];            // maybe 2 doubles, m/z positions of the first and last peaks?
        ///     float unknownFloat; // always 1.0??
        ///
        ///     Additional header block for IT data (8 bytes):
        ///     unsigned long unknownLong1; // always 0
        ///     unsigned long unknownLong2; // always 1
        /// </remarks>
        /// <param name="reader"></param>
        /// <returns></returns>
        private PacketHeader ReadPacketHeader(BinaryReader reader)
        {
            uint segmentCount = reader.ReadUInt32();

            // Object initializer assignments run in written order, which is the file order, so
            // reordering these lines reorders the reads. The reader ends just after the m/z
            // ranges.
            return new PacketHeader
            {
                SegmentCount = segmentCount,
                profileSize = reader.ReadUInt32(),
                peakListSize = reader.ReadUInt32(),
                layout = reader.ReadUInt32(),
                descriptorListSize = reader.ReadUInt32(),
                resolutionStreamSize = reader.ReadUInt32(),
                tripletStreamSize = reader.ReadUInt32(),
                unknownLong2 = reader.ReadUInt32(), // Not sure if this is correct, but the value is 0 when an issue with the stream size arises.
                MzRanges = this.ParseMzRanges(reader, segmentCount)
            };
        }

        #endregion Initialization

        #region Properties

        /// <summary>
        /// The number of the first scan in this file.
        /// </summary>
        public int FirstScanNumber { get; private set; }

        /// <summary>
        /// The number of the last scan in this file.
        /// </summary>
        public int LastScanNumber { get; private set; }

        /// <summary>
        /// This file's. raw file extension.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// The time the File was created from it's metadata.
        /// </summary>
        public DateTime? DateAcquired { get; private set; }

        /// <summary>
        /// Gets all the scan info from offsets and times.
        /// </summary>
        /// <param name="scanNumber"></param>
        /// <returns></returns>
        public async Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default)
        {
            return await Task.Run(() =>
            {
                // scanNumber is 1-based, so 0 or a number above LastScanNumber throws
                // IndexOutOfRangeException.
                return this._scanIndices[scanNumber - 1].CreateScanInfo(scanNumber, cancellationToken);
            });
        }

        private static DetectionType GetDetectionType(short value)
        {
            // A value that is not listed throws, so an unmapped code stops loading instead of
            // mislabelling the scan.
            return value switch
            {
                0 => DetectionType.ECD,
                3 => DetectionType.ETD,
                4 => DetectionType.CID,
                6 => DetectionType.HighEnergyDissociation,
                7 => DetectionType.PQD,
                _ => throw new TopDownException($"Unknown detection type: {value}")
            };
        }

        private static PeakDataType GetPeakDataType(short value)
        {
            return value switch
            {
                0 => PeakDataType.Centroid,
                1 => PeakDataType.Profile,
                2 => PeakDataType.Overlapping,
                _ => throw new TopDownException($"Unknown peak data type: {value}")
            };
        }

        private static ScanMode GetScanMode(short value)
        {
            return value switch
            {
                5 => ScanMode.Targeted,
                0 => ScanMode.Full,
                2 => ScanMode.SIM,
                3 => ScanMode.SRM,
                _ => throw new TopDownException($"Unknown scan mode: {value}")
            };
        }

        #endregion Properties

        #region Implementation

        /// <summary>
        /// Reads profile scan information into a detailed object to process for further information from a stream.
        /// </summary>
        /// <param name="scanNumber">The scan number to process through.</param>
        /// <param name="cancellationToken">An object to cancel ongoing reads.</param>
        /// <returns></returns>
        /// <remarks>
        ///     Copied from BrimerelFisher.CommonCore.RawfileReader ProfileScanContainer Header and GetSegmentedScan to see what was actually produced.
        ///
        ///     Header for Profile container:
        ///     -----------------------------
        ///     scan->header2 = pFileInterface->ReadInt32(); // segment count. (?)
        ///     scan->profileSize = pFileInterface->ReadInt32(); // *4 to get bytes
        ///     scan->peakListSize = pFileInterface->ReadInt32();// *4 to get bytes
        ///     scan->header5 = pFileInterface->ReadInt32(); // usually 0 or 1 (layout)
        ///     scan->descriptorListSize = pFileInterface->ReadInt32();
        ///     scan->header7 = pFileInterface->ReadInt32();
        ///     scan->header8 = pFileInterface->ReadInt32(); // reductionParams (3 lowest valency bits are the polarity (bits value = 4))
        ///     scan->header9 = pFileInterface->ReadInt32(); // unknownLong
        ///     // The "unknownness" is used in the 4 MZ Range Doubles
        /// </remarks>
        public async Task<IProfileSpectrum> GetProfileScanData(int scanNumber, CancellationToken cancellationToken = default)
        {
            var (reader, rawScanIndex) = await GetReaderAndScanEventForScanPacket(scanNumber, cancellationToken);

            // The packet is in the FTProfile consruct, which contains a packet with its properties.
            // But the stream length is given in the index prior.
            var packet = this.ReadPacketHeader(reader);

            // A zero profile size leaves nothing to decode, so callers get
            // NoProfileSpectrumException with the scan number.
            if (packet.profileSize == 0)
            {
                throw new NoProfileSpectrumException(scanNumber);
            }

            double B = rawScanIndex.CalibrationB;
            double C = rawScanIndex.CalibrationC;

            // This is mucky. Don't know exactly how the conversion works.
            // The next two doubles are firstPeak, and step
            // Some early versions get the FourierFrequency from the ScanEvent header. unknown now.
            double firstValue = reader.ReadDouble();
            double step = reader.ReadDouble();

            // These next two ints are arrayLength and equalSpaced.
            // The value of arrayLength does not include from 1. to 4. and 6. to 13. it relates to
            // the actual physical length of point data, which is 4 * profile_size.

            uint arrayLength = reader.ReadUInt32();
            reader.ReadUInt32();

            // valueStart marks the first profile chunk. The descriptors that decide which chunks
            // to keep lie after the profile and peak lists, so they are read first and the reader
            // then comes back here.
            long valueStart = reader.BaseStream.Position;
            // profileSize counts 4-byte words and includes the 24 bytes just read (two doubles and
            // two uints), so this skip lands at the end of the profile area. A profileSize of 1000
            // gives 4000 − 24 = 3976 bytes.
            BinaryRawUtility.SkipBytes(reader, ((packet.profileSize * 4) - 16) - 8); // Skiptotal
            // The peak list is skipped whole (peakListSize words) to reach the descriptor list,
            // which has one 4-byte entry per chunk.
            BinaryRawUtility.SkipBytes(reader, packet.peakListSize * 4);

            // Handle Masking.

            int peakIndex = 0;

            // Each descriptor is 4 bytes: an unused ushort, a flag byte and a baseline byte.
            EnsureReadable(reader, arrayLength, 4);
            var peakOptions = new PeakOptions[arrayLength];
            var peakBaselines = new short[arrayLength];
            for (int i = 0; i < arrayLength; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                reader.ReadUInt16(); // startValue
                peakOptions[i] = (PeakOptions)reader.ReadByte();
                peakBaselines[i] = reader.ReadByte();

                if (ShouldIncludePeak(peakOptions[i]))
                {
                    peakIndex++;
                }
            }

            // valueRead is the end of the descriptor list. The resolution and noise streams are
            // read from there once the chunks are done.
            long valueRead = reader.BaseStream.Position;
            BinaryRawUtility.SeekFromBegin(reader, valueStart);

            // The capacity is only a hint, because one chunk can add several points and a dropped
            // chunk adds none.
            var mz = new List<double>((int)arrayLength);
            var intensity = new List<double>((int)arrayLength);

            // prevIndex is the bin one past the last kept chunk, or −1 before the first kept
            // chunk, and it decides how many zero points go in front of the next chunk. For
            // example, a kept chunk covering bins 10 to 14 leaves prevIndex at 15. If the next
            // kept chunk's first nonzero bin is 20, zeros go at bins 15 and 19. If it is 16, one
            // zero goes at 15. If it is 15 or lower, no zero is added.
            int prevIndex = -1;
            for (int i = 0; i < arrayLength; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Start and count of each profile index. The start value is in 16ths for observation frequency.
                int start = reader.ReadInt32();
                int count = reader.ReadInt32();

                // When layout is nonzero the fudge float is stored in every chunk, kept or
                // dropped. It must be read before the keep/skip decision or every later chunk is
                // misaligned.
                float fudge = packet.layout > 0 ? reader.ReadSingle() : 0;

                // Only chunks whose descriptor lacks the Exception flag become points. A dropped
                // chunk still consumes its count floats and leaves prevIndex unchanged, so its
                // bins are padded like an empty gap.
                if (ShouldIncludePeak(peakOptions[i]))
                {
                    float val = reader.ReadSingle();

                    // valPos moves past leading zeros so that it ends on the bin of the first
                    // nonzero value. The zeros read here and the floats read in the loop below add
                    // up to exactly count floats, which keeps the reader on the next chunk header.
                    int valPos = start;
                    int end = start + count;

                    // Ignore 0.0 points at the start
                    while (val == 0.0)
                    {
                        val = reader.ReadSingle();
                        valPos++;
                    }

                    // Mask test Logic
                    if (prevIndex == -1)
                    {
                        // This section of padding left in for clarity.
                        // Includes the real first value in this stream.
                        // Just adding leading value.
                        mz.Add(GetMzFromKhz(valPos - 1, firstValue, step, fudge, B, C, rawScanIndex.ParametersCount));
                        // The zero point sits one bin before the first nonzero value, so the first
                        // peak rises from baseline.
                        intensity.Add(0.0);
                    }
                    else if (valPos == prevIndex + 1)
                    {
                        // This section of padding left in for clarity.
                        // Just adding leading values. Avoids a "Null Check" with items
                        // that check a zero array in the loop below.
                        mz.Add(GetMzFromKhz(valPos - 1, firstValue, step, fudge, B, C, rawScanIndex.ParametersCount));
                        intensity.Add(0.0);
                    }
                    else if (valPos > prevIndex + 1)
                    {
                        // More speciality padding for unique situations.
                        mz.Add(GetMzFromKhz(prevIndex, firstValue, step, fudge, B, C, rawScanIndex.ParametersCount));
                        // In a gap of two or more bins both sides get a zero: one at the end of
                        // the previous chunk and one just before this value.
                        intensity.Add(0.0);

                        mz.Add(GetMzFromKhz(valPos - 1, firstValue, step, fudge, B, C, rawScanIndex.ParametersCount));
                        intensity.Add(0.0);
                    }

                    // This inclues the first read intensity. This is adding the midpoint and first point of this segment.
                    // So we will get a start/end at this mz.
                    mz.Add(GetMzFromKhz(valPos, firstValue, step, fudge, B, C, rawScanIndex.ParametersCount));
                    intensity.Add(val);

                    // Again fills with 0 or other untested values.
                    for (int j = valPos + 1; j < end; j++)
                    {
                        float valueHold = reader.ReadSingle();
                        // Zero and negative values inside a chunk are dropped, so after the first
                        // point only positive intensities are added.
                        if (valueHold > 0.0)
                        {
                            // These are all the other peaks. where name for peak pixel 2d is the 2D o peak per bin
                            mz.Add(GetMzFromKhz(j, firstValue, step, fudge, B, C, rawScanIndex.ParametersCount));
                            intensity.Add(valueHold);
                        }
                    }

                    // Now that count is exhausted, go back to start of loop which will handle cases where profile vals were 0.0.
                    prevIndex = end; // Set up prev pointer to end of the current peak, for padding at start of the next peak.
                }
                else
                {
                    // We want to skip this peak.
                    BinaryRawUtility.Skip<float>(reader, count);
                }
            }

            // There is a profile list and peak list and descriptor list
            // profile list peak array added together, goes to peak list array,
            // then descriptors array, then the resolution array.
            BinaryRawUtility.SeekFromBegin(reader, valueRead);

            // These values are not used so let us skip ahead:
            BinaryRawUtility.SkipBytes(reader, packet.resolutionStreamSize * 4);

            // tripletStreamSize counts 4-byte words and each noise entry is three floats. For
            // example, 300 words give 100 entries, and a remainder of 1 or 2 words is ignored.
            uint tripletDataSize = packet.tripletStreamSize / 3;
            // 12 bytes is one entry of three floats.
            EnsureReadable(reader, tripletDataSize, 12);
            var frequencyNoise = new double[(int)tripletDataSize];
            var intensityNoise = new double[(int)tripletDataSize];
            var baselineNoise = new double[(int)tripletDataSize];
            for (int i = 0; i < tripletDataSize; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Weird enough, according to thermos in dumps the noise entries have
                // frequency, baseline, intensity.
                frequencyNoise[i] = reader.ReadSingle();
                intensityNoise[i] = reader.ReadSingle();
                baselineNoise[i] = reader.ReadSingle();
            }

        
            FixNoiseArrays(ref frequencyNoise, ref intensityNoise, ref baselineNoise);

            // The bounds come from the minimum of the first segment and the maximum of the last.
            // Without segments they fall back to the decoded points, and to 0 for an empty
            // spectrum.
            float lowestMz = packet.MzRanges.Length > 0 ? packet.MzRanges.First().Minimum : (float)(mz.Count > 0 ? mz.Min() : 0);
            float highestMz = packet.MzRanges.Length > 0 ? packet.MzRanges.Last().Maximum : (float)(mz.Count > 0 ? mz.Max() : 0);

            var sampledNoise = new SampledNoise(frequencyNoise, intensityNoise, baselineNoise);

            return new ProfileSpectrum(mz.ToArray(), intensity.ToArray(), lowestMz, highestMz, sampledNoise);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double GetMzFromKhz(int bin, double firstValue, double step, double fudge, double B, double C, int paramCount)
        {
            // The bin is first turned into a linear value. With firstValue 100, step 0.5 and bin
            // 4, x is 100 + 0.5 × 4 = 102.
            double x = firstValue + (step * bin);

            // With no calibration parameters the linear value is the m/z itself, and B, C and
            // fudge are ignored.
            if (paramCount == 0)
            {
                return x;
            }

            double x2 = x * x;
            // Four parameters use B / x + C / x². For example, B 2040 and C 0 with x = 102 give
            // 20.
            if (paramCount == 4)
            {
                return B / x + C / x2;
            }

            // Every other count uses (B + C / x²) / x² plus the per-chunk fudge. Since
            // GetCalibrationCoeffients throws for other counts, only 5 or 7 reach this line, and
            // fudge is applied on this branch only.
            return (B + C / x2) / x2 + fudge;
        }

        /// <summary>
        /// Only entries 0 and 1 are ever swapped, and only when the second frequency is lower than
        /// the first. The three arrays are swapped together, so each entry keeps its own intensity
        /// and baseline. A null frequency array or one shorter than two is left as it is.
        /// </summary>
        private static void FixNoiseArrays(ref double[] mz, ref double[] intensity, ref double[] baseline)
        {
            if (mz == null || mz.Length < 2)
            {
                return;
            }

            // If M/z at position 1 is less than position 0 swap em.
            if (mz[1] < mz[0])
            {
                mz.Swap(0, 1);
                intensity.Swap(0, 1);
                baseline.Swap(0, 1);
            }
        }

        /// <summary>
        /// Takes in raw mass spec data and decodes it into a Mass Spectrum object.
        /// </summary>
        /// <param name="scanNumber"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <remarks>
        ///     Copied from BrimerelFisher.CommonCore.RawfileReader CentroidScanContainer Header and GetSegmentedScan to see what was actually produced.
        ///     the CentroidScanContainer Constructor ignores values like StartTime, bool Valid, info, pFileInterface. All of those are gratitous. *  Except it uses scan->baseIntensity which was eventually written to the scan index table.
        ///     
        ///     Header for Profile container:
        ///     -----------------------------
        ///     // Read the data header.
        ///     packet->header1 = pReader->ReadInt32(); // size of profile element
        ///     packet->header2 = pReader->ReadInt32(); // size of centroid element
        ///     packet->header3 = pReader->ReadInt32(); // size of descriptor
        ///     packet->header4 = pReader->ReadInt32(); // UnknownLong 1
        ///     packet->header5 = pReader->ReadInt32(); // layout/centroidFlags
        ///     packet->header6 = pReader->ReadInt32(); // for getting technique in older versions. This one is hard to explain because different version vary up to 3 times in this spot.
        ///     packet->header7 = pReader->ReadInt32();
        ///
        ///     packet->massRangeOne = pReader->ReadDouble(); // Unknown Value 1
        ///     packet->massRangeOne = pReader->ReadDouble(); // Unknown Value 2
        ///
        /// </remarks>
        public async Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber, CancellationToken cancellationToken = default)
        {
            var reader = await this.GetReaderForScanPacket(scanNumber);

            var packet = this.ReadPacketHeader(reader);

            // Old code read the 4th value in the first header for back compat reason. I don't see it.

            // The profile size is a count of 4 byte units, so profile bytes / 4 is the number of writes.
            BinaryRawUtility.SkipBytes(reader, packet.profileSize * 4);

            // Centroid Packet VS Profile packet has a bit more information.
            // peakStart               = (float *)(data + 32 + qBuff[1]*4);
            // peakEnd                 = peakStart;
            // peakCount               = reader->ReadInt32();
            // peakLabels              = (::MsPeak *)(peakStart+peakCount+1); (unknownNodp)

            int centroidCount = reader.ReadInt32();
            // At least 8 bytes per centroid must remain, which is the size of the smaller peak
            // record (two floats).
            EnsureReadable(reader, centroidCount, 8);
            int peakLabelCount = 0;

            var peakLabels = new PeakOptions[centroidCount];
            var peakBaselines = new short[centroidCount];

            // Read the descriptors. Moves forward size*4 + the peakCount + 1. I don't know if I need this to be honest.
            if (packet.descriptorListSize > 0)
            {
                // We want to jump to the descriptor List specifically.
                BinaryRawUtility.SkipBytes(reader, (packet.peakListSize - 1) * 4);

                // After the rest of the peak list is skipped, one 4-byte descriptor per centroid
                // is read: an unused ushort, a flag byte and a baseline byte. The backward skip
                // after this loop returns to just after centroidCount only when descriptorListSize
                // equals centroidCount.
                for (int i = 0; i < centroidCount; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    reader.ReadUInt16();
                    peakLabels[i] = (PeakOptions)reader.ReadByte();
                    peakBaselines[i] = reader.ReadByte();

                    if (ShouldIncludePeak(peakLabels[i]))
                    {
                        peakLabelCount++;
                    }
                }

                // Go back to the start of the descriptorArray.
                BinaryRawUtility.SkipBytes(reader, (-((long)packet.descriptorListSize) * 4) - ((packet.peakListSize - 1) * 4));
            }
            else
            {
                // Without descriptors every centroid is kept. peakLabels stays all None, so
                // ShouldIncludePeak passes each one.
                peakLabelCount = centroidCount;
            }

            // That covers the peak information.
            // Next and onwards is the digitial data
            // Finnigan is either Low Res which is floats (2) or High Res which is doubles(3).

            // Get data from the stream.
            int readCount = 0;
            // Both arrays are sized to the kept peaks only, and readCount advances only for kept
            // ones, so the output has no gaps.
            var lowResPeaks = new double[peakLabelCount];
            var intensity = new double[peakLabelCount];
            // Layout bit 0x10000 selects the record shape. When clear, a record is a float m/z
            // plus a float intensity (8 bytes). When set, it is a double m/z plus a float
            // intensity (12 bytes). Dropped peaks are skipped by 2 or 3 floats to match.
            if ((packet.layout & 65536) == 0)
            {
                for (int i = 0; i < centroidCount; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (!ShouldIncludePeak(peakLabels[i]))
                    {
                        BinaryRawUtility.Skip<float>(reader, 2);
                        continue;
                    }

                    lowResPeaks[readCount] = reader.ReadSingle();
                    intensity[readCount++] = reader.ReadSingle();
                }
            }
            else
            {
                for (int i = 0; i < centroidCount; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (!ShouldIncludePeak(peakLabels[i]))
                    {
                        BinaryRawUtility.Skip<float>(reader, 3);

                        continue;
                    }

                    lowResPeaks[readCount] = reader.ReadDouble();
                    intensity[readCount++] = reader.ReadSingle();
                }
            }

            // Move onto the resolution List. (descriptorListSize * 4)
            BinaryRawUtility.SkipBytes(reader, packet.descriptorListSize * 4);

            // readCount is reset so resolution values line up with the kept peaks in the same
            // order.
            readCount = 0;
            var highResPeaks = new double[peakLabelCount];
            // Without a resolution stream, highResPeaks stays all zeros, one per kept peak.
            if (packet.resolutionStreamSize > 0)
            {
                // This is what nl is supposed to convert.
                reader.ReadInt32(); // This is just the number of mz values in the resolution Stream.

                for (int i = 0; i < centroidCount; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Centroid count does NOT include fifth element which is the number of keys in the resolution stream.
                    if (!ShouldIncludePeak(peakLabels[i]))
                    {
                        BinaryRawUtility.Skip<float>(reader, 1);

                        continue;
                    }

                    highResPeaks[readCount++] = reader.ReadSingle();
                }
            }

            // Not gonna check the "sizeInBytes" as a sanity check.
            // This is the noise and baseline stream. Noise consists of mass/frequency, intensity, and baseline.
            SampledNoise? sampledNoise = null;
            // Here noise is built only when the triplet stream is non-empty. Otherwise the
            // spectrum carries null noise.
            if (packet.tripletStreamSize > 0)
            {
                uint tripletDataSize = packet.tripletStreamSize / 3;
                EnsureReadable(reader, tripletDataSize, 12);
                var frequencyNoise = new double[tripletDataSize];
                var intensityNoise = new double[tripletDataSize];
                var baselineNoise = new double[tripletDataSize];
                for (int i = 0; i < tripletDataSize; i++)
                {
                    // Weird enough, according to thermos in dumps the noise entries have
                    // frequency, baseline, intensity.
                    frequencyNoise[i] = reader.ReadSingle();
                    intensityNoise[i] = reader.ReadSingle();
                    baselineNoise[i] = reader.ReadSingle();
                }

                FixNoiseArrays(ref frequencyNoise, ref intensityNoise, ref baselineNoise);

                sampledNoise = new SampledNoise(frequencyNoise, intensityNoise, baselineNoise);
            }

            // The fallback is the same as for profiles: first or last segment, then the low-res
            // peak positions, then 0.
            float lowMz = packet.MzRanges.Length > 0 ? packet.MzRanges.First().Minimum : (float)(lowResPeaks.Length > 0 ? lowResPeaks.Min() : 0);
            float highMz = packet.MzRanges.Length > 0 ? packet.MzRanges.Last().Maximum : (float)(lowResPeaks.Length > 0 ? lowResPeaks.Max() : 0);

            return new CentroidSpectrum(lowResPeaks, intensity, highResPeaks, lowMz, highMz, sampledNoise);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool ShouldIncludePeak(PeakOptions peakOption)
        {
            // Only the Exception bit (16) drops a peak. Fragmented and any other bits are ignored
            // here.
            return !peakOption.HasFlag(PeakOptions.Exception);
        }

        private static void EnsureReadable(BinaryReader reader, long count, int elementSize)
        {
            long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
            // Integer division rounds down, so a partly present last element counts as missing.
            // For example, with 100 bytes left and 72-byte elements only a count of 1 passes.
            // Negative counts, possible for the int centroid count, are rejected.
            if (count < 0 || count > remaining / elementSize)
            {
                throw new TopDownException($"Count {count} exceeds the remaining data.");
            }
        }

        public void Dispose()
        {
            // The factory owns the open file, so disposing it ends all later reads.
            _subStreamFactory?.Dispose();
        }

        public bool HasMethodFile
        {
            get { return _methodInfo != null; }
        }

        public async Task ExportMethodFile(string exportPath)
        {
            if (_methodInfo == null)
            {
                throw new TopDownException("No method file found.");
            }
            // The method data is a compound file stored inside the raw file at StartLocation.
            var data = await _methodInfo.GetData(_subStreamFactory);
            var fi = new FileInfo(exportPath);

            // FileInfo.Create replaces any existing file at exportPath.
            using var writer = new BinaryWriter(fi.Create());
            writer.Write(data);
        }

        public async Task<Dictionary<string, string>> GetTextFromMethodFile()
        {
            if (_methodInfo == null) 
            {
                throw new TopDownException("No method file found.");
            }
            byte[] binaryData = await _methodInfo.GetData(_subStreamFactory);
            var data = new Dictionary<string, string>();
            using Stream stream = new MemoryStream(binaryData);

            using RootStorage rootStorage = RootStorage.Open(stream, StorageModeFlags.LeaveOpen);

            // Each pair is looked up by storage name first and then by description. The text is
            // keyed by whichever of the two did not match, and a later pair with the same key
            // overwrites the earlier one.
            foreach (var kvPair in _methodInfo.StorageNames)
            {
                if (IsStorageExist(rootStorage, kvPair.Key, out var storage))
                {
                    if (storage != null)
                    {
                        data[kvPair.Value] = GetTextFromStorage(storage);
                    }
                }
                else if (IsStorageExist(rootStorage, kvPair.Value, out var storage2))
                {
                    if (storage2 != null)
                    {
                        data[kvPair.Key] = GetTextFromStorage(storage2);
                    }
                }
            }
            return data;
        }

        internal static bool IsStorageExist(Storage parentStorage, string storageName, out Storage? storage)
        {
            // This is a depth-first search with ordinal, case-sensitive names, and the first match
            // wins. Every child storage is opened while searching.
            foreach (var item in parentStorage.EnumerateEntries())
            {
                if (item.Type == EntryType.Storage)
                {
                    Storage childStorage = parentStorage.OpenStorage(item.Name);

                    if (string.Equals(item.Name, storageName, StringComparison.Ordinal))
                    {
                        storage = childStorage;
                        return true;
                    }
                    else
                    {
                        if (IsStorageExist(childStorage, storageName, out storage))
                        {
                            return true;
                        }
                    }
                }
            }

            storage = null;
            return false;
        }

        internal static string GetTextFromStorage(Storage storage)
        {
            // Only the stream named Text is read, and it is decoded as UTF-16 little-endian.
            using var stream = storage.OpenStream("Text");

            using MemoryStream memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            return Encoding.Unicode.GetString(memoryStream.ToArray());
        }

        public IList<ErrorLogEntry> GetErrorLog()
        {
            return _errorLog;
        }

        public GenericDataLog GetInstrumentLog()
        {
            return _instrumentLog;
        }

        public GenericDataLog GetTuneLog()
        {
            return _tuneLog;
        }

        public GenericDataLog GetScanHeader()
        {
            return _scanHeader;
        }

        /// <summary>
        /// Step 1: Decode only the scans within the given range.
        /// Step 2: Take in a scan filtering rule set to exclude targeted message scans from being used as an average.
        /// </summary>
        /// <remarks>
        ///     The average bins of the profile data stream appears to be every 25th bin. Like bin[0] and bin[25] and bin[50]
        ///     It might be easier to set the number of bins and determine the bin size off that.
        ///     Additionally, the B/C ratio and Fudge/FudgeN are all averaged.
        ///     I've also noticed the B and C ratio(s) shoot out of proportion
        /// </remarks>
        /// <param name="scanRange"></param>
        /// <returns></returns>
        public async Task<IProfileSpectrum> AverageProfile(Range<int> scanRange, IScanFilterRules filter, CancellationToken cancellationToken = default, IProgress<double>? progress = null)
        {
            // Single scan does not require the intensities to be averaged.
            // So we can just give it what it asks for.
            if (scanRange.Minimum == scanRange.Maximum)
            {
                // For a one-scan range the filter is not consulted, and the scan is returned even
                // if it would fail.
                return await GetProfileScanData(scanRange.Minimum, cancellationToken);
            }

            // We only have to process scanEvent (700 bytes) for
            // GetProfileScanData(). The rest is just peak information.
            // Get the ScanEvent chunk and the actual stream.
            // Since scanEvents are a bit more lightweight, lets just get them until a scan matches our indicator.
            return await GetAverageProfileScanData(scanRange, filter, cancellationToken);
        }

        /// <summary>
        /// A single scan is returned as it is; otherwise the centroid spectra of the scans in the
        /// range that pass the filter are averaged.
        /// </summary>
        public async Task<ICentroidSpectrum> AverageCentroid(Range<int> scanRange, IScanFilterRules filter, CancellationToken cancellationToken = default, IProgress<double>? progress = null)
        {
            // As with profiles, a single scan bypasses the filter.
            if (scanRange.Minimum == scanRange.Maximum)
            {
                return await GetCentroidScanData(scanRange.Minimum, cancellationToken);
            }

            var spectra = new List<ICentroidSpectrum>();
            for (int scanNumber = scanRange.Minimum; scanNumber <= scanRange.Maximum; scanNumber++)
            {
                // Scan info comes from the in-memory index, so filtering reads no packets and only
                // passing scans are decoded.
                if (filter.PassesFilter(this._scanIndices[scanNumber - 1].CreateScanInfo(scanNumber, cancellationToken)))
                {
                    spectra.Add(await GetCentroidScanData(scanNumber, cancellationToken));
                }
            }

            if (spectra.Count == 0)
            {
                throw new TopDownException("Average Spectrum could not be created");
            }

            return new NonLinedUpDataAverager().Average(spectra, cancellationToken);
        }

        /// <summary>
        /// The isolation width of the scan's first precursor.
        /// </summary>
        public Task<double> GetIsolationWindowWidth(int scanNumber)
        {
            var precursors = this._scanIndices[scanNumber - 1].Precursors;
            if (precursors == null || precursors.Count == 0)
            {
                throw new TopDownException("Cannot find isolation window because there are no precursor ions.");
            }

            // Only the first precursor's width is used, even when a scan has several.
            return Task.FromResult(precursors[0].IsolationWidth);
        }

        // This function is supposed to ready from the ScanEvent. But I need
        // the scan info. The scan info contains the time. Also the stream
        // doesn't contain the scaninfo, so I'll have to do that before processing.
        // It will be a bit longer to get the scan information.
        // Best case, only 1 ScanEvent is read.

        /// <summary>
        /// Gets the average profile data. This should get refactored out overtime.
        /// </summary>
        /// <param name="scanRange"></param>
        /// <param name="filter"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="TopDownException"></exception>
        private async Task<IProfileSpectrum> GetAverageProfileScanData(Range<int> scanRange, IScanFilterRules filter, CancellationToken cancellationToken = default)
        {
            // Find out how many bins
            double[] intensity = null;
            double[] fudges= null;

            double hzstep = 0;
            double firstValue = 0;

            int paramCount = 0;
            double B=0;
            double C=0;

            // count is the number of scans that passed the filter, and every bin sum is divided by
            // it, including scans that had nothing in that bin. For example, bin values 30, 0 and
            // 60 over three scans average to 30.
            int count = 0;
            // scanNumber follows the enumerator, which yields every scan of the range in order. It
            // is incremented before the filter test, so filtered-out scans still advance it.
            int scanNumber = scanRange.Minimum;

            await foreach ((BinaryReader reader, ScanIndexEvent rawScanIndex) in this.GetReaderAndScanEventForMultipleScanPacket(scanRange, cancellationToken))
            {
                var scanInfo = rawScanIndex.CreateScanInfo(scanNumber++, cancellationToken);
                if (!filter.PassesFilter(scanInfo))
                {
                    continue;
                }

                // The packet header is read only after the filter passes, so for a rejected scan
                // the reader is simply left unread.
                var packet = this.ReadPacketHeader(reader);
                // We don't care about PacketHeader (yet)
                count ++;

                // The next two doubles are firstPeak, and step
                double hzStart = reader.ReadDouble();
                double hzStep = reader.ReadDouble();

                // These next two ints are arrayLength and the number of bins.
                // The value of arrayLength does not include from 1. to 4.
                // and 6. to 13. it relates to the actual physical length of
                // point data, which is 4 * profile_size.
                // Additionally, The packet size cannot  computed by the
                // scan event or event index.
                uint arrayLength = reader.ReadUInt32();
                uint binCount = reader.ReadUInt32();

                long valueStart = reader.BaseStream.Position;

                // This is the same skip as in GetProfileScanData: profileSize words less the 24
                // bytes just read, then the whole peak list.
                BinaryRawUtility.SkipBytes(reader, (packet.profileSize * 4) - 16 - 8); // Makes a Skiptotal
                BinaryRawUtility.SkipBytes(reader, packet.peakListSize * 4);

                int peakIndex = 0;

                EnsureReadable(reader, arrayLength, 4);
                var masks = new PeakOptions[arrayLength];
                var peaksFlagged = new short[arrayLength];
                for (int i = 0; i < arrayLength; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    reader.ReadUInt16(); // startValue
                    masks[i] = (PeakOptions)reader.ReadByte();
                    peaksFlagged[i] = reader.ReadByte();
                    if (ShouldIncludePeak(masks[i]))
                    {
                        peakIndex++;
                    }
                }

                long valueRead = reader.BaseStream.Position;
                BinaryRawUtility.SeekFromBegin(reader, valueStart);

                // The first passing scan fixes B, C, step, start value and parameter count for the
                // whole average. Later scans are summed onto the same bins without their own
                // calibration.
                if (intensity == null || fudges == null)
                {
                    intensity = new double[(int)binCount];
                    fudges = new double[(int)binCount];

                    B = rawScanIndex.CalibrationB;
                    C = rawScanIndex.CalibrationC;

                    hzstep = hzStep;
                    firstValue = hzStart;

                    paramCount = rawScanIndex.ParametersCount;
                }
                else if (binCount > intensity.Length)
                {
                    Array.Resize(ref intensity, (int)binCount);
                    Array.Resize(ref fudges, (int)binCount);
                }

                for (int i = 0; i < arrayLength; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    int start = reader.ReadInt32();
                    int times = reader.ReadInt32();

                    // As in the single-scan path, the fudge must be read for dropped chunks too.
                    float fudge = packet.layout > 0 ? reader.ReadSingle() : 0;

                    if (ShouldIncludePeak(masks[i]))
                    {
                        for (int j = 0; j < times; j++)
                        {
                            float val = reader.ReadSingle();
                            intensity[start + j] += val;
                            // Each bin keeps the first nonzero fudge it receives, and later scans
                            // do not change it.
                            if (fudges[start + j] == 0.0)
                            {
                                fudges[start + j] = fudge;
                            }
                        }
                    }
                    else
                    {
                        BinaryRawUtility.Skip<float>(reader, times);
                    }
                }
            }

            if (intensity != null && fudges != null)
            {
                var mz = new List<double>();
                var intens = new List<double>();

                // The output holds every nonzero bin, plus a zero point for each empty bin that
                // borders a nonzero one. That zero uses the neighbour's fudge so it lands next to
                // the peak.
                for (int index = 0; index < intensity?.Length; index++)
                {
                    if (intensity[index] != 0)
                    {
                        mz.Add(GetMzFromKhz(index, firstValue, hzstep, fudges[index], B, C, paramCount));
                        intens.Add(intensity[index] / count);
                        continue;
                    }

                    // For better resolution we can also add fake points for 0.0 data.
                    if (index < intensity.Length - 1 && intensity[index + 1] != 0)
                    {
                        mz.Add(GetMzFromKhz(index, firstValue, hzstep, fudges[index + 1], B, C, paramCount));
                        intens.Add(0);
                    }
                    else if (index > 0 && intensity[index - 1] != 0)
                    {
                        mz.Add(GetMzFromKhz(index, firstValue, hzstep, fudges[index - 1], B, C, paramCount));
                        intens.Add(0);
                    }
                }

                // The averaged spectrum carries no noise data.
                return new ProfileSpectrum(mz.ToArray(), intens.ToArray(), (ISampledNoise?)null);
            }

            // This is reached when no scan in the range passes the filter.
            throw new TopDownException("Average Spectrum could not be created");
        }

        public async Task<ITimeScanIntensityData> GetBasePeakChromatogram(IScanFilterRules? filterRules = null, CancellationToken cancellationToken = default)
        {
            return await GetChromatogram(ChromatogramTraceType.BasePeak, filterRules, cancellationToken);
        }

        public async Task<ITimeScanIntensityData> GetTotalIonChromatogram(IScanFilterRules? filterRules = null, CancellationToken cancellationToken = default)
        {
            return await GetChromatogram(ChromatogramTraceType.TotalIon, filterRules, cancellationToken);
        }

        private async Task<ITimeScanIntensityData> GetChromatogram(ChromatogramTraceType traceType, IScanFilterRules? filterRules = null, CancellationToken cancellationToken = default)
        {
            var times = new List<double>();
            var scans = new List<int>();
            var intensities = new List<double>();

            // Every scan is visited, and with no filter rules every scan is included. Scan numbers
            // are index + 1.
            for (int index = 0; index < this._scanIndices.Length; index++)
            {
                var scanInfo = await this.GetScanInfo(index + 1, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                // Make sure whether this scan is passed the filter
                if (filterRules == null || filterRules.PassesFilter(scanInfo))
                {
                    times.Add(this._scanIndices[index].startTime);
                    scans.Add(index + 1);
                    intensities.Add(
                        traceType switch
                        {
                            ChromatogramTraceType.TotalIon => this._scanIndices[index].totalCurrent,
                            ChromatogramTraceType.BasePeak => this._scanIndices[index].baseIntensity,
                            _ => throw new NotImplementedException()
                        }
                    );
                }
            }

            return new TimeScanIntensityFullData(times.ToArray(), scans.ToArray(), intensities.ToArray(), traceType);
        }

        #endregion Methods

        #region Read Packet

        /// <summary>
        /// Gets the reader for the corresponding scan offset.
        /// </summary>
        /// <param name="scanNumber"></param>
        /// <returns></returns>
        private async Task<BinaryReader> GetReaderForScanPacket(int scanNumber)
        {
            var currentIndex = this._scanIndices[scanNumber - 1];
            // Scan index offsets are relative to DataAddress. scanNumber is 1-based, so index
            // scanNumber − 1 is this scan.
            long start = (long)(this._runHeader.DataAddress + currentIndex.offset);

            // A packet ends where the next scan starts (_scanIndices[scanNumber] is the next one),
            // and the last scan ends at the run header. For example, DataAddress 24000 with
            // offsets 0 and 5000 gives scan 1 the bytes 24000 to 29000.
            long end = (long)(scanNumber == this.LastScanNumber
                ? this._runHeader.OwnAddress
                : this._runHeader.DataAddress + this._scanIndices[scanNumber].offset);

            // The length is cast to int, so a single packet must stay under 2 GB.
            return new BinaryReader(
                await this._subStreamFactory.GetStream(
                    start,
                    (int)(end - start)
                )
            );
        }

        /// <summary>
        /// Gets the reader and the scan event for a specific scan offsets.
        /// </summary>
        /// <param name="scanNumber"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task<Tuple<BinaryReader, ScanIndexEvent>> GetReaderAndScanEventForScanPacket(int scanNumber, CancellationToken cancellationToken = default)
        {
            var currentIndex = this._scanIndices[scanNumber - 1];
            long start = (long)(this._runHeader.DataAddress + currentIndex.offset);

            long end = (long)(scanNumber == this.LastScanNumber
                ? this._runHeader.OwnAddress
                : this._runHeader.DataAddress + this._scanIndices[scanNumber].offset);

            // The span rule is the same as in GetReaderForScanPacket, and here the token reaches
            // the stream request.
            Stream stream = await this._subStreamFactory.GetStream(start, (int)(end - start), cancellationToken);
            var rawScanIndex = this._scanIndices[scanNumber - 1];
            return Tuple.Create(new BinaryReader(stream), rawScanIndex);
        }

        /// <summary>
        /// Gets all the readers for the given scans and retains the scan index for each.
        /// </summary>
        /// <param name="scanRange"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async IAsyncEnumerable<Tuple<BinaryReader, ScanIndexEvent>> GetReaderAndScanEventForMultipleScanPacket(Range<int> scanRange, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var currentIndex = this._scanIndices[scanRange.Minimum - 1];
            long start = (long)(this._runHeader.DataAddress + currentIndex.offset);

            // This gets us everything till the last scan.
            long end = (long)(scanRange.Maximum == this.LastScanNumber
                ? this._runHeader.OwnAddress
                : this._runHeader.DataAddress + this._scanIndices[scanRange.Maximum].offset);

            // The whole range is fetched in one request and then cut into per-scan buffers. This
            // relies on consecutive scans being stored back to back in offset order.
            Stream expeditedRead = await this._subStreamFactory.GetStream(start, (int)(end - start), cancellationToken);
            for (int scanNumber = scanRange.Minimum; scanNumber <= scanRange.Maximum; scanNumber++)
            {
                var scanIndex = this._scanIndices[scanNumber - 1];
                start = (long)(this._runHeader.DataAddress + scanIndex.offset);

                end = (long)(scanNumber == LastScanNumber
                    ? this._runHeader.OwnAddress
                    : this._runHeader.DataAddress + this._scanIndices[scanNumber].offset);

                int length = (int)(end - start);
                // Each slice is checked against what is left of the shared stream, so an offset
                // that runs past the fetched block throws instead of reading short.
                if (length < 0 || length > expeditedRead.Length - expeditedRead.Position)
                {
                    throw new TopDownException($"Scan {scanNumber} exceeds the remaining data.");
                }

                var subBuffer = new byte[length];
                var rawScanIndex = _scanIndices[scanNumber - 1];

                // The scan's bytes are copied into their own buffer, so each yielded reader starts
                // at position 0 of its packet whatever the caller does with the previous one.
                await expeditedRead.ReadExactlyAsync(subBuffer, cancellationToken);
                
                // Scans are yielded in ascending order with no gaps, and GetAverageProfileScanData
                // counts scan numbers on that basis.
                yield return Tuple.Create(new BinaryReader(new MemoryStream(subBuffer)), rawScanIndex);
            }
        }

        /// <summary>
        /// Reads a scan event, or a scan event template.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        private static ScanEvent ReadScanEvent(BinaryReader reader, int version, bool isTemplate = false)
        {
            var result = new ScanEvent();

            int preambleCount = GetScanEventPreambleCount(version);

            // Preamble bytes are widened to short one at a time. The list starts with capacity 128
            // and grows for 136.
            for (int i = 0; i < preambleCount; i++)
            {
                result.Preamble.Add(reader.ReadByte());
            }

            uint precursorCount = reader.ReadUInt32();
            // With no precursors, Precursors stays null rather than empty, and the readers of it
            // check for null.
            if (precursorCount > 0)
            {
                result.Precursors = new List<ScanEventPrecursor>();
                for (int i = 0; i < (int)precursorCount; i++)
                {
                    // Each precursor is 32 bytes (three doubles and two uints), and version 66
                    // adds 24 more.
                    double mz = reader.ReadDouble();
                    double isolationWindow = reader.ReadDouble();
                    double energy = reader.ReadDouble();
                    uint activation = reader.ReadUInt32();
                    reader.ReadUInt32(); // Is this EnergyValid?
                    if (version == 66)
                    {
                        BinaryRawUtility.Skip<int>(reader, 6);
                    }

                    // Only activation codes 1, 9 and 11 are named; any other code becomes
                    // "Unknown" rather than failing.
                    string activationMethod = activation switch
                    {
                        1 => "CID",
                        9 => "ETD",
                        11 => "HCD",
                        _ => "Unknown"
                    };

                    result.Precursors.Add(new ScanEventPrecursor(activationMethod) { Mz = mz, Energy = energy, IsolationWidth = isolationWindow });
                }
            }

            // They lineup with the low and high mass. And the m/z I've encountered is 200 to 1200/1600, or 1000 to 4000.
            // Read the mass ranges
            uint massRangeCount = reader.ReadUInt32();
            // Each mass range is two doubles, 16 bytes.
            EnsureReadable(reader, massRangeCount, 16);
            result.MassRanges = new List<Range>((int)massRangeCount);
            for (int massRangeIndex = 0; massRangeIndex < massRangeCount; massRangeIndex++)
            {
                result.MassRanges.Add(new Range(reader.ReadDouble(), reader.ReadDouble()));
            }

            // Templates carry an extra uint here and a caption string at the end. Per-scan events
            // instead end with a reaction count and 8 bytes per reaction. The isTemplate flag must
            // match the section being read, or every following event is misread.
            if (isTemplate)
            {
                reader.ReadUInt32(); // subsegment[segmentindex]?
            }

            // The parameter count selects the m/z formula through GetCalibrationCoeffients and
            // GetMzFromKhz.
            uint numberOfParameters = reader.ReadUInt32();
            for (int i = 0; i < (int)numberOfParameters; i++)
            {
                result.Parameters.Add(reader.ReadDouble());
            }

            if (!isTemplate)
            {
                uint reactionCount = reader.ReadUInt32();
                reader.ReadUInt32(); //UnknownLong
                if (version == 66)
                {
                    reader.Skip<uint>();
                }

                for (int i = 0; i < reactionCount; i++)
                {
                    BinaryRawUtility.SkipBytes(reader, 4 + 4);
                }
            }
            else
            {
                if (version == 66)
                {
                    reader.Skip<uint>();
                }

                // The caption is read only to move the reader past it.
                var caption = reader.ReadUnicodeString();
            }

            return result;
        }

        public Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber, CancellationToken cancellationToken = default)
        {
            return InstrumentDataFileReaderUtility.GetCentroidScanInfo(this, scanNumber, cancellationToken);
        }

        public Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber, CancellationToken cancellationToken = default)
        {
            return InstrumentDataFileReaderUtility.GetProfileScanInfo(this, scanNumber, cancellationToken);
        }

        #endregion Read Packet

        #region Structs

        private struct PacketHeader
        {
            public uint SegmentCount;
            public uint profileSize;            // This is the resulting size / 4 to get bytes.
            public uint peakListSize;           // This is the resulting size / 4 to get bytes. That also means this is forward bytes for the peak descriptor.
            public uint layout;                 //It's a bit of a CentroidFlags but not really and the layout.
            public uint descriptorListSize;     // This is the resulting size / 4 to get bytes.
            public uint resolutionStreamSize;   // This is the resulting size / 4 to get bytes.
            public uint tripletStreamSize;      // This is the resulting size / 4 to get bytes.
            public uint unknownLong2;           // When this is not equal to 0, it possibly signals an error.
            public Range<float>[] MzRanges;     // This may be rather useless.
        }

        #endregion

        #region Records

        private record RawFileInfo
        (
            int Version,        // The File Version, This determines which Index, ScanEvent, and RunHeader Baselines are used.
            string FileName,    // The instrument type ???
            DateTime? DateTime, // When the file was created.
            ulong RunHeaderAddress, // The offset of the Run Header and StartTime
            ulong DataAddress,
            RawMethodInfo? MethodInfo
        );

        /// <summary>
        /// Addresses are absolute file offsets. OwnAddress is where the run header starts, which is
        /// also where the last scan's packet ends.
        /// </summary>
        private record RunHeader
        (
            uint FirstScan,
            uint ScanCount,
            uint NumberInstrumentLogEntries,
            double NL,  // The value used as an exact monoisotopic mass reference.
            double LowMass,
            double HighMass,
            double StartTime,
            double EndTime,
            double Resolution,
            uint NumberOfErrors,
            ulong ScanIndexAddress,
            ulong DataAddress,
            ulong ScanTrailerAddress,
            ulong InstrumentLogAddress,
            ulong ErrorLogAddress,
            ulong ScanParamsAddress,
            ulong OwnAddress,
            ulong InstrumentLogHeaderAddress
        );

        #endregion
        #region Internal Structures

        [Flags]
        private enum PeakOptions
        {
            None = 0,
            /// <summary>
            /// Exception is bit 4 (16) and is the only flag that drops a peak. Fragmented is bit 7
            /// (128).
            /// </summary>
            Exception = 1 << 4,
            Fragmented = 1 << 7,
        }

        #endregion

        private class ScanIndexEvent
        {
            public double startTime { get; set; }

            public double totalCurrent { get; set; }
            public double baseIntensity { get; set; }
            public double baseMz { get; set; }

            public ulong offset { get; set; }

            public DetectionType DetectionType { get; set; }
            public PeakDataType PeakDataType { get; set; }
            public short Level { get; set; }
            public ScanMode ScanMode { get; set; }

            public List<ScanEventPrecursor> Precursors { get; set; }
            public List<Range> MassRanges { get; set; }

            public int ParametersCount { get; set; }
            public double CalibrationB { get; set; }
            public double CalibrationC { get; set; }

            public int ScanEventTemplateIndex { get; set; }

            public uint ScanNumber { get; set; }

            public IScanInfo CreateScanInfo(int scanNumber, CancellationToken cancellationToken)
            {
                // Resolution, compensation voltage and source fragmentation energy are always 0
                // here, and startTime serves as the retention time.
                var result = new BinaryRawScanInfo(scanNumber, startTime, CalibrationB, CalibrationC)
                {
                    DetectionType = DetectionType,
                    PeakDataType = PeakDataType,
                    Level = Level,
                    Resolution = 0,
                    ScanMode = ScanMode,
                    CompensationVoltage = 0,
                    SourceFragmentationEnergy = 0
                };

                // StartMz and EndMz span all mass ranges. For example, ranges 200–1200 and
                // 1000–4000 give 200 to 4000.
                if (MassRanges?.Count > 0)
                {
                    result.StartMz = MassRanges.Min(x => x.Min);
                    result.EndMz = MassRanges.Max(x => x.Max);
                    result.MzRanges = MassRanges;
                }

                if (Precursors?.Count > 0)
                {
                    var precursors = new List<IScanPrecursor>(Precursors.Count);

                    for (int i = 0; i < Precursors.Count; i++)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var precursor = Precursors[i];
                        string method = precursor.FragmentationMethodId;
                        // The isolation width is split evenly around the target, so a width of 2.0
                        // gives offsets of 1.0 below and above.
                        var scanPrecursor = new ScanPrecursor(method)
                        {
                            TargetMz = precursor.Mz,
                            IsolationWindowLowerOffset = precursor.IsolationWidth / 2.0,
                            IsolationWindowUpperOffset = precursor.IsolationWidth / 2.0,
                        };

                        // The same Energy goes to reaction time, collision energy or laser power
                        // by method. The three checks are independent, so more than one can be
                        // set.
                        if (FragmentationMethod.IsReactionBasedFragmentation(method))
                        {
                            scanPrecursor.ReactionTime = precursor.Energy;
                        }

                        if (FragmentationMethod.IsCollisionBasedFragmentation(method))
                        {
                            scanPrecursor.CollisionEnergy = precursor.Energy;
                        }

                        if (FragmentationMethod.IsLaserPowerBasedFragmentation(method))
                        {
                            scanPrecursor.LaserPower = precursor.Energy;
                        }

                        precursors.Add(scanPrecursor);
                    }

                    result.Precursors = precursors;
                }

                return result;
            }
        }

        /// <summary>
        /// Is just a class to setup to calibration constants upon making scan info.
        /// </summary>
        public class BinaryRawScanInfo : ScanInfo
        {
            public BinaryRawScanInfo(int number, double? retentionTime, double calibrationB, double calibrationC) : base(number, retentionTime)
            {
                CalibrationB = calibrationB;
                CalibrationC = calibrationC;
            }

            public double CalibrationB { get; set; }
            public double CalibrationC { get; set; }
        }

        private class ScanIndex
        {
            public long EventAddress { get; set; }

            public uint index { get; init; }
            public ushort scanEvent { get; init; }
            public ushort scanSegment { get; init; }
            public uint next { get; init; }
            public uint unknownLong { get; init; }
            public uint dataSize { get; init; }
            public double startTime { get; init; }

            public double totalCurrent { get; init; }
            public double baseIntensity { get; init; }
            public double baseMz { get; init; }
            public double lowMz { get; init; }
            public double highMz { get; init; }
            public ulong offset { get; init; }
        }
        private class ScanEvent
        {
            public List<short> Preamble { get; set; }
            public List<ScanEventPrecursor> Precursors { get; set; }
            public List<Range> MassRanges { get; set; }

            public List<double> Parameters { get; set; }

            public ScanEvent()
            {
                this.Preamble = new List<short>(128);
                this.Parameters = new List<double>();
            }

            public (double, double) GetCalibrationCoeffients()
            {
                if (this.Parameters == null)
                {
                    throw new TopDownException("Could not access coeffients for m/z conversion.");
                }

                // Coefficient positions depend on the count: none gives (0, 0), four give
                // parameters 2 and 3, five or seven give 3 and 4, and any other count throws.
                if (this.Parameters.Count == 0)
                {
                    return (0.0, 0.0);
                }
                else if (this.Parameters.Count == 4)
                {
                    return (this.Parameters[2], this.Parameters[3]);
                }
                else if (this.Parameters.Count == 5 || this.Parameters.Count == 7)
                {
                    return (this.Parameters[3], this.Parameters[4]);
                }

                throw new TopDownException("Unknown number of coeffients for m/z conversion.");
            }
        }

        private class ScanEventPrecursor
        {
            public ScanEventPrecursor(string fragmentationMethodId)
            {
                FragmentationMethodId = fragmentationMethodId;
            }

            public double Mz { get; set; }
            public double Energy { get; set; }
            public double IsolationWidth { get; set; }
            public string FragmentationMethodId { get; set; }
        }

        private class RawMethodInfo
        {
            public RawMethodInfo(long start, int size, string filePath, Dictionary<string, string> storageNames)
            {
                StartLocation = start;
                Size = size;
                FilePath = filePath;
                StorageNames = storageNames;
            }

            public long StartLocation { get; } // Start offset of the method file
            public int Size { get; }           // Lenth of the method file
            public string FilePath { get; }    // Name and path of the method file as recorded at the time the method was compiled
            public Dictionary<string, string> StorageNames { get; set; }
            public async Task<byte[]> GetData(ISubStreamFactory subStreamFactory)
            {
                // Exactly Size bytes must be available, otherwise ReadExactly throws
                // EndOfStreamException.
                using var stream = await subStreamFactory.GetStream(StartLocation, Size);
                var buffer = new byte[Size];
                stream.ReadExactly(buffer);
                return buffer;
            }
        }

        /// <summary>
        /// An entry of the instrument error log.
        /// </summary>
        public record ErrorLogEntry(float RetentionTime, string Message);

        /// <summary>
        /// This contains system information like Name, model, serial number...
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Model"></param>
        /// <param name="SerialNumber"></param>
        /// <param name="SoftwareVersion"></param>
        /// <param name="HardwareVersion"></param>
        /// <param name="UnknownNODP">This is probably node powered ints, and some firware.</param>
        /// <param name="Mz"></param>
        /// <param name="RelativeAbundance"></param>
        public record InstrumentInfo
        (
            string Name,
            string Model,
            string SerialNumber,
            string SoftwareVersion,
            string HardwareVersion,
            string UnknownNODP,
            string Mz,
            string RelativeAbundance
        );

        public class GenericDataLog
        {
            public GenericDataLog(string logName, long dataOffset, int logCount, IList<GenericHeaderEntry> headers, bool containsRetentionTime = false)
            {
                LogName = logName;
                DataOffset = dataOffset;
                LogCount = logCount;
                Headers = headers;
                ContainsRetentionTime = containsRetentionTime;
            }

            public string LogName { get; init; }
            public long DataOffset { get; set; }
            public int LogCount { get; set; }
            public IList<GenericHeaderEntry> Headers { get; set; }
            public int DataLength
            {
                get
                {
                    // This sums the declared Length of every column. For UniCodeString columns
                    // Length counts characters, which are read as two bytes each.
                    return this.Headers.Sum(header => (int)header.Length);
                }
            }

            public bool ContainsRetentionTime { get; set; }
            public Dictionary<float, List<IGenericHeaderPair>> Data { get; set; }

            public static GenericDataLog ReadHeadersAndData(BinaryReader reader, string name, int logCount, long dataOffset, bool skipData = false, bool containsRetentionTime = false)
            {
                // Generic Reader class is used by the InstrumentLog and the scanHeader which share this packet setup.
                List<GenericHeaderEntry> headerEntries = new List<GenericHeaderEntry>();

                // The column definitions come first: a count, then type, length and label for each
                // column.
                uint count = reader.ReadUInt32();
                for (int i = 0; i < count; i++)
                {
                    var primType = (GenericDataType)(int)reader.ReadUInt32();
                    uint length = reader.ReadUInt32();
                    var label = reader.ReadUnicodeString();
                    var headerItem = new GenericHeaderEntry(primType, length, label);
                    headerEntries.Add(headerItem);
                }

                var result = new GenericDataLog(name, dataOffset, logCount, headerEntries, containsRetentionTime);
                if (!skipData)
                {
                    result.PopulateData(reader);
                }

                return result;
            }

            // Basically calls the element reader for each element, parses it into the generic type, and stores it as generic type T.
            public void PopulateData(BinaryReader reader)
            {
                // Data is filled once, and a second call throws.
                if (this.Data != null)
                {
                    throw new TopDownException("Data may only be set once per log.");
                }

                Data = new Dictionary<float, List<IGenericHeaderPair>>();

                for (var i = 1; i <= this.LogCount; i++)
                {
                    var data = new List<IGenericHeaderPair>();
                    // This is the scan order, unless the log contains retention times.
                    float scanOrder = this.ContainsRetentionTime ? reader.ReadSingle() : i;

                    // A zero retention time falls back to the 1-based record number.
                    if (scanOrder == 0.0)
                    {
                        scanOrder = i;
                    }
                    foreach (var header in this.Headers)
                    {
                        data.Add(header.ReadGenericData(reader));
                    }

                    // Dictionary.Add throws ArgumentException on a repeated key, so two records
                    // with the same key stop the read.
                    Data.Add(scanOrder, data);
                }
            }
        }

        public class GenericHeaderEntry
        {
            public GenericHeaderEntry(GenericDataType type, uint length, string label)
            {
                Type = type;
                Length = length;
                Label = label;
            }

            public GenericDataType Type { get; set; }
            public uint Length { get; set; }
            public string Label { get; set; }
            public IGenericHeaderPair ReadGenericData(BinaryReader reader)
            {
                // Reads the generic type for 1 column/header and returns it's parsed value as a IGenericHeader<T>.
                switch (this.Type)
                {
                    case GenericDataType.Empty:
                        // Empty consumes no bytes, whatever Length says.
                        return new GenericHeaderPair<string>(this, "");

                    case GenericDataType.i8:
                        return new GenericHeaderPair<sbyte>(this, reader.ReadSByte());

                    case GenericDataType.u8:
                        return new GenericHeaderPair<byte>(this, reader.ReadByte());

                    case GenericDataType.u16:
                        return new GenericHeaderPair<ushort>(this, reader.ReadUInt16());

                    case GenericDataType.i16:
                        return new GenericHeaderPair<short>(this, reader.ReadInt16());

                    case GenericDataType.u32:
                        return new GenericHeaderPair<uint>(this, reader.ReadUInt32());

                    case GenericDataType.i32:
                        return new GenericHeaderPair<int>(this, reader.ReadInt32());

                    case GenericDataType.f32:
                        return new GenericHeaderPair<float>(this, reader.ReadSingle());

                    case GenericDataType.f64:
                        return new GenericHeaderPair<double>(this, reader.ReadDouble());

                    case GenericDataType.String:
                        // Brimerel strings are ascii strings picked where the null terminated end byte is chopped off, and removed.
                        // The ascii string that follows a string header is string length.
                        EnsureReadable(reader, this.Length, 1);
                        return new GenericHeaderPair<string>(this, Encoding.ASCII.GetString(reader.ReadBytes((int)this.Length)).Replace("\0", ""));

                    case GenericDataType.UniCodeString:
                        // Unicode strings have their null characters removed.
                        // The unicode string that follows a string header is string length * 2.
                        EnsureReadable(reader, this.Length, 2);
                        return new GenericHeaderPair<string>(this, Encoding.Unicode.GetString(reader.ReadBytes((int)this.Length * 2)).Replace("\0", ""));

                    case GenericDataType.On_Off:
                        // The boolean types take one byte each, and any nonzero byte reads as
                        // true.
                        return new GenericHeaderPair<string>(this, reader.ReadBoolean() == true ? "On" : "Off");

                    case GenericDataType.Yes_NO:
                        return new GenericHeaderPair<string>(this, reader.ReadBoolean() == true ? "Yes" : "No");

                    case GenericDataType.True_False:
                        return new GenericHeaderPair<bool>(this, reader.ReadBoolean());

                    default:
                        // An unknown type code throws, because its width is unknown and every
                        // later column would be misaligned.
                        throw new NotImplementedException();
                }
            }
        }

        public interface IGenericHeaderPair
        {
            GenericHeaderEntry HeaderEntry { get; }
            Object Value { get; }
        }

        public class GenericHeaderPair<T> : IGenericHeaderPair where T : IComparable<T>
        {
            public GenericHeaderPair(GenericHeaderEntry headerEntry, T value)
            {
                HeaderEntry = headerEntry;
                Value = value;
            }

            public T Value { get; private set; }
            public GenericHeaderEntry HeaderEntry { get; }
            Object IGenericHeaderPair.Value => this.Value;
        }

        // This is essentially a union of 13 distinct data types (2 of which are not used as far as I can tell)
        // in which the preliminary data headers labeled Unknown1, Unknown2, Unknown3, and Unknown4 dictate the flow and catergorizing
        // of this log information. Similarly, at the end of the GenericDataHeader it dictates how many data sets wil follow it.
        public enum GenericDataType
        {
            Empty = 0, // Probably also named 'Undefined' which isn't a valid data type, but sometimes it will have a length of 88, 33, or 64, which is plugged in here an returns nothing.
            i8 = 1,
            True_False = 2, // Probably also named 'Boolean'
            Yes_NO = 3,
            On_Off = 4, // Maybe named 'Enabled/Disabled'
            u8 = 5,  // Probably also named 'unsigned char'
            i16 = 6, // Probably also named 'short'
            u16 = 7, // Probably also named 'unsigned short'
            i32 = 8, // Probably also named 'int'
            u32 = 9, // Probably also named 'unsigned int'
            f32 = 10, // Probably also named 'float' and is used to store Scans, AGC Accumulated Injection Time, some masses.
            f64 = 11, // Probably also named 'double'
            String = 12,
            UniCodeString = 13,
        }
    }
}
