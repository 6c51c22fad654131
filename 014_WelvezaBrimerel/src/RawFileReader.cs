/*
 * Wraps one raw-file handle from the raw-file library and exposes its mass-spectral scans,
 * spectra, averages, chromatograms and instrument-method data through
 * IInstrumentDataFileReaderExtended. Both constructors call HandleRawFileOpened, which rejects
 * files without MS data, selects the MS device and caches the first and last scan numbers that the
 * scan loops and chromatogram ranges use. Scan metadata comes from each scan's filter plus its
 * trailer-extra log, where FindInLog and FindInText match labels by prefix, and GetScanPrecursors
 * merges reactions that share a target m/z. Several enumeration and averaging calls are passed to
 * InstrumentDataFileReaderUtility with this reader, so that utility reads scans back through the
 * methods here. The selected device on the handle is state shared by every call, which is why
 * GetUvChromatograms selects the MS data again when it finishes.
 */
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BrimerelFisher.CommonCore.BackgroundSubtraction;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.FilterEnums;
using BrimerelFisher.CommonCore.Data.Interfaces;
using BrimerelFisher.CommonCore.RawFileReader;

namespace Welveza.Brimerel
{
    using Range = BrimerelFisher.CommonCore.Data.Business.Range;

    /// <summary>
    /// Each instance holds one raw-file handle for its whole lifetime and releases it in Dispose,
    /// including a handle passed in by the internal constructor.
    /// </summary>
    public class RawFileReader : IInstrumentDataFileReaderExtended
    {
        /// <summary>
        /// Shared by every member; reads go to whichever device is currently selected on it, which
        /// is MS data except while GetUvChromatograms is being enumerated.
        /// </summary>
        private IRawDataExtended _rawFile;
        private string _filePath;
        /// <summary>
        /// Set from the run header in HandleRawFileOpened; used as the default bounds for
        /// DetectInstrumentDataMethod, IsPostXtractRaw and the chromatogram overloads without
        /// explicit scan numbers.
        /// </summary>
        private int _firstScanNumber;
        /// <summary>
        /// Also re-read by RefreshViewOfFile, so it can grow while a file is still being acquired.
        /// </summary>
        private int _lastScanNumber;

        /// <summary>
        /// DetectInstrumentDataMethod compares the first source-fragmentation value of each MS1
        /// scan against this; a value strictly above 50 classifies the file as top-down.
        /// </summary>
        private const double NozzleSkimmerFragmentationEnergyThreshhold = 50;

        /// <summary>
        /// Opens the file through the library factory and throws TopDownException when it has no MS
        /// data. Leaving averager null makes the averaging methods use the library's own scan
        /// averager through RawAverager.
        /// </summary>
        public RawFileReader(string filePath, IAverager averager = null)
        {
            _filePath = filePath;
            _rawFile = RawFileReaderAdapter.FileFactory(filePath);
            HandleRawFileOpened(filePath);
            Averager = averager;
        }

        /// <summary>
        /// Accepts an already opened handle; this reader then disposes it in Dispose, so the caller
        /// should not dispose it as well.
        /// </summary>
        internal RawFileReader(IRawDataExtended rawDataPlus, IAverager averagerOverride = null)
        {
            _filePath = rawDataPlus.FileName;
            _rawFile = rawDataPlus;
            HandleRawFileOpened(rawDataPlus.FileName);
            Averager = averagerOverride;
        }

        /// <summary>
        /// Virtual so a derived reader can report other bounds; the base value is the MS device's
        /// first spectrum number from the run header.
        /// </summary>
        public virtual int FirstScanNumber => _firstScanNumber;

        public virtual int LastScanNumber => _lastScanNumber;

        public string FilePath => _filePath;

        public DateTime? DateAcquired => _rawFile.CreationDate;

        /// <summary>
        /// Passed straight through from the handle; stays true while the instrument is still
        /// writing the file, which is when RefreshViewOfFile matters.
        /// </summary>
        public virtual bool InAcquisition => _rawFile.InAcquisition;

        /// <summary>
        /// When set, AverageProfile and AverageCentroid go through InstrumentDataFileReaderUtility
        /// with this averager instead of creating a RawAverager.
        /// </summary>
        private IAverager Averager { get; set; }

        public Task<DateTime?> GetDateAcquired(CancellationToken token = default) => Task.FromResult(DateAcquired);

        /// <summary>
        /// Close disposes the handle only while it reports itself open; the null-conditional
        /// Dispose that follows covers a handle that is no longer open.
        /// </summary>
        public virtual void Dispose()
        {
            Close();
            _rawFile?.Dispose();
        }

        /// <summary>
        /// Runs after opening and again after UV reads. The missing-data message uses _filePath,
        /// which both constructors set before calling this.
        /// </summary>
        private void HandleRawFileOpened(string filePath)
        {
            if (!_rawFile.HasMsData)
            {
                throw new TopDownException(_filePath + " does not contain mass spectral data");
            }

            // The MS device must be selected before the run header is read, otherwise the cached
            // bounds would belong to whichever device was selected last.
            _rawFile.SelectMsData();
            _filePath = filePath;

            _firstScanNumber = _rawFile.RunHeaderEx.FirstSpectrum;
            _lastScanNumber = _rawFile.RunHeaderEx.LastSpectrum;
        }

        /// <summary>
        /// Does nothing when there is no handle or when it is already closed.
        /// </summary>
        public void Close()
        {
            if (_rawFile != null && _rawFile.IsOpen)
            {
                _rawFile.Dispose();
            }
        }

        /// <summary>
        /// Only the last scan number is re-read; the first one cached at open is kept.
        /// </summary>
        public virtual void RefreshViewOfFile()
        {
            _rawFile.RefreshViewOfFile();
            _lastScanNumber = _rawFile.RunHeaderEx.LastSpectrum;
        }

        #region IRawScans

        /// <summary>
        /// Reads the scan filter on the thread pool, builds a ScanInfo from it, then adds
        /// resolution and FAIMS CV from the trailer-extra log and, for scans above MS1, the
        /// precursor list from GetScanPrecursors.
        /// </summary>
        public async Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default)
        {
            IScanFilter scanEvent = await Task.Run(() => _rawFile.GetFilterForScanNumber(scanNumber), cancellationToken);
            // StartMz and EndMz are derived from these ranges, so a filter without any range is
            // rejected rather than reported with the sentinel values.
            if (scanEvent.MassRangeCount < 1)
            {
                throw new InvalidOperationException("Can't find m/z range for scan.");
            }

            double retentionTime = _rawFile.RetentionTimeFromScanNumber(scanNumber);
            List<Welveza.Range> mzRanges = new List<Welveza.Range>();
            // Sentinels so the first range sets both ends. With ranges 200–800 and 400–1500,
            // StartMz becomes 200 and EndMz becomes 1500, while MzRanges keeps both ranges.
            double startMz = double.MaxValue;
            double endMz = double.MinValue;
            for (int i = 0; i < scanEvent.MassRangeCount; i++)
            {
                IRangeAccess mzRange = scanEvent.GetMassRange(i);
                mzRanges.Add(new Welveza.Range(mzRange.Low, mzRange.High));
                if (mzRange.Low < startMz) startMz = mzRange.Low;
                if (mzRange.High > endMz) endMz = mzRange.High;
            }

            // Only the first source-fragmentation value is used; the energy stays null when the
            // filter lists none.
            double? nozzleSkimmerVoltage = null;
            if (scanEvent.SourceFragmentationInfoCount > 0)
            {
                nozzleSkimmerVoltage = scanEvent.GetSourceFragmentationInfo(0);
            }

            ScanInfo info = new ScanInfo(scanNumber, retentionTime)
                            {
                                Level = (int)scanEvent.MSOrder,
                                DetectionType = GetDetectionTypeEnum(scanEvent.MassAnalyzer),
                                StartMz = startMz,
                                EndMz = endMz,
                                ScanMode = GetScanMode(scanEvent.ScanMode),
                                PeakDataType = scanEvent.ScanData == ScanDataType.Centroid
                                                   ? PeakDataType.Centroid
                                                   : PeakDataType.Profile,
                                SourceFragmentationEnergy = nozzleSkimmerVoltage,
                                MzRanges = mzRanges,
                                IsNegativeMode = scanEvent.Polarity == PolarityType.Negative,
                                IonizationMode = _rawFile.FormatIonizationMode(scanEvent.IonizationMode)
                            };

            // find details that may not exist for different rawfiles
            ILogEntryAccess logData = null;
            // Some scans have no trailer entry and the library throws ArgumentOutOfRangeException
            // for them; logData then stays null and resolution, CV, charge and monoisotopic m/z
            // are left unset.
            try
            {
                logData = _rawFile.GetTrailerExtraInformation(scanNumber);
            }
            catch (ArgumentOutOfRangeException)
            {
            }

            if (logData != null)
            {
                // FindInLog returns 0 when no label matches, so Resolution is only assigned a
                // positive value. Whichever of the two labels appears first in the log wins, not
                // the first in the array.
                double resolution = FindInLog<double>(logData, _resolutionLogLabels);
                if (resolution > 0)
                {
                    info.Resolution = resolution;
                }

                // Assigned even when absent, in which case the voltage is 0.
                info.CompensationVoltage = FindInLog<double>(logData, "FAIMS CV:");
            }

            // Level comes from the MSOrder cast above, so only scans whose order is not 1 get
            // precursors, and logData, possibly null, is passed so charge and monoisotopic m/z are
            // read when available.
            if (info.Level != 1)
            {
                info.Precursors = await Task.Run(() => GetScanPrecursors(scanEvent, logData), cancellationToken);
            }

            return info;
        }

        /// <summary>
        /// Alternative labels for the same resolution value; they are matched as prefixes of the
        /// log labels.
        /// </summary>
        private static string[] _resolutionLogLabels = { "Orbitrap Resolution:", "FT Resolution:" };

        /// <summary>
        /// Uses the tune data at index 0. A non-empty "Detector m/z Optimization" entry decides
        /// alone: "High m/z" gives FTICR and any other text gives OrbitrapDetector. Otherwise the
        /// scan's status-log inject voltage is compared with the tune setting. Without a usable
        /// answer the result is Unknown. The method awaits nothing, so it completes synchronously.
        /// </summary>
        public async Task<InjectionModeType> GetTuneInjectionMode(int scanNumber, CancellationToken cancellationToken = default)
        {
            var tuneLog = _rawFile.GetTuneData(0);
            if (tuneLog != null)
            {
                string optimization = FindInText(tuneLog, "Detector m/z Optimization");
                if (!string.IsNullOrEmpty(optimization))
                {
                    return optimization == "High m/z" ? InjectionModeType.FTICR : InjectionModeType.OrbitrapDetector;
                }

                // The status log is looked up at the scan's retention time, so scanNumber only
                // matters on this fallback path.
                var statusLogEntry = _rawFile.GetStatusLogForRetentionTime(_rawFile.RetentionTimeFromScanNumber(scanNumber));
                if (statusLogEntry != null)
                {
                    double dccSetting = FindInLog<double>(statusLogEntry, "CE Inject (Cation) {V}");
                    double tuneSetting = FindInLog<double>(tuneLog, "FT_CE_INJ_S[0][pos]");
                    // 0 stands for a missing label here, since FindInLog returns 0 when nothing
                    // matches. Example: 5.0 V against 3.5 V differ by 1.5, which exceeds 1 and
                    // gives FTICR; 5.0 V against 4.5 V gives OrbitrapDetector.
                    if (dccSetting != 0 && tuneSetting != 0)
                    {
                        if (Math.Abs(dccSetting - tuneSetting) > 1) return InjectionModeType.FTICR;
                        return InjectionModeType.OrbitrapDetector;
                    }
                }
            }

            return InjectionModeType.Unknown;
        }

        /// <summary>
        /// This and the enumeration methods below pass this reader to
        /// InstrumentDataFileReaderUtility, which reads scans back through GetScanInfo and the
        /// scan-data methods here.
        /// </summary>
        public Task<ICollection<IScanFilterRules>> GetScanFilters(ITolerance precursorTolerance = null, ITolerance otherTolerances = null, CancellationToken cancellationToken = default)
        {
            return InstrumentDataFileReaderUtility.GetScanFilters(this, precursorTolerance, otherTolerances, cancellationToken);
        }

        public IAsyncEnumerable<IScanInfo> GetScanInfos(IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default)
        {
            return InstrumentDataFileReaderUtility.GetScanInfos(this, scanFilter, cancellationToken);
        }

        public IAsyncEnumerable<CentroidScanInfo> GetCentroidScans(IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default)
        {
            return InstrumentDataFileReaderUtility.GetCentroidScans(this, scanFilter, cancellationToken);
        }

        public IAsyncEnumerable<ProfileScanInfo> GetProfileScans(IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default)
        {
            return InstrumentDataFileReaderUtility.GetProfileScans(this, scanFilter, cancellationToken);
        }

        /// <summary>
        /// Loads the scan and its advanced packet data in two thread-pool steps, then returns
        /// profile data with the packet's noise data only for a non-centroid scan.
        /// </summary>
        public async Task<IProfileSpectrum> GetProfileScanData(int scanNumber, CancellationToken cancellationToken = default)
        {
            Scan scan = await Task.Run(() => Scan.FromFile(_rawFile, scanNumber), cancellationToken);
            var advancedData = await Task.Run(() => _rawFile.GetAdvancedPacketData(scanNumber), cancellationToken);
            // Comparing with false also rejects a null scan, because a null-conditional result of
            // null is not equal to false; both cases end in NoProfileSpectrumException.
            if (scan?.ScanStatistics.IsCentroidScan == false)
            {
                return new RawProfileData(scan.SegmentedScan, scan.ScanStatistics, advancedData.NoiseData);
            }

            throw new NoProfileSpectrumException(scanNumber);
        }

        /// <summary>
        /// All four centroid arrays must be present or NoCentroidSpectrumException is thrown;
        /// missing scan statistics then give a TopDownException instead.
        /// </summary>
        public async Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber, CancellationToken cancellationToken = default)
        {
            var stats = await Task.Run(() => _rawFile.GetScanStatsForScanNumber(scanNumber), cancellationToken);
            var advancedData = await Task.Run(() => _rawFile.GetAdvancedPacketData(scanNumber), cancellationToken);

            if (advancedData?.CentroidData?.Masses == null || advancedData.CentroidData.Intensities == null ||
                advancedData.CentroidData.Baselines == null || advancedData.CentroidData.Resolutions == null)
            {
                throw new NoCentroidSpectrumException(scanNumber);
            }

            if (stats != null)
            {
                return new RawCentroidData(advancedData.CentroidData, stats, advancedData.NoiseData);
            }

            throw new TopDownException("Could not access Label Data");
        }

        public Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber, CancellationToken cancellationToken = default) =>
            InstrumentDataFileReaderUtility.GetProfileScanInfo(this, scanNumber, cancellationToken);

        public Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber, CancellationToken cancellationToken = default) =>
            InstrumentDataFileReaderUtility.GetCentroidScanInfo(this, scanNumber, cancellationToken);

        /// <summary>
        /// Unlike GetScanInfo, nothing here catches an exception from the trailer lookup, so it
        /// reaches the caller; the task is already complete when returned.
        /// </summary>
        public async Task<T> FindInLog<T>(int scanNumber, string label) where T : struct
        {
            return FindInLog<T>(await Task.FromResult(_rawFile.GetTrailerExtraInformation(scanNumber)), label);
        }

        private static T FindInLog<T>(ILogEntryAccess logData, string label) where T : struct
        {
            return FindInLog<T>(logData, new[] { label });
        }

        /// <summary>
        /// A log entry matches when its label starts with any candidate, so labels with trailing
        /// text still match, and the first matching entry in log order wins. Null log data or no
        /// match gives default(T), for example 0 for int and double; GetSafe receives default as
        /// its fallback.
        /// </summary>
        private static T FindInLog<T>(ILogEntryAccess logData, IEnumerable<string> possibleLabels) where T : struct
        {
            if (logData == null) return default;

            for (int i = 0; i < logData.Length; i++)
            {
                if (possibleLabels.Any(x => logData.Labels[i].StartsWith(x)))
                {
                    return logData.Values[i].GetSafe<T>(default);
                }
            }

            return default;
        }

        private static string FindInText(ILogEntryAccess logData, string label)
        {
            return FindInText(logData, new[] { label });
        }

        /// <summary>
        /// Same prefix match as FindInLog, but returns the raw value string, or null when the log
        /// is null or no label matches.
        /// </summary>
        private static string FindInText(ILogEntryAccess logData, IEnumerable<string> possibleLabels)
        {
            if (logData == null) return null;

            for (int i = 0; i < logData.Length; i++)
            {
                if (possibleLabels.Any(x => logData.Labels[i].StartsWith(x)))
                {
                    return logData.Values[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Walks every reaction of the filter and merges reactions with the same target m/z into
        /// one precursor that collects each fragmentation method and its energy. Example: reactions
        /// at 600.0 with ETD and at 600.0 with HCD give one precursor finalized as "EThcD";
        /// reactions at 500.0 and 300.0 give two precursors in that order.
        /// </summary>
        internal static List<IScanPrecursor> GetScanPrecursors(IScanFilter scanFilter, ILogEntryAccess logData = null)
        {
            // MSOrder of >= MS3DDA require multiple precursors
            var precursors = new List<IScanPrecursor>();
            // Keyed by the exact double target; the separate list keeps the order in which targets
            // first appear.
            var precursorMap = new Dictionary<double, AggregatingScanPrecursor>();

            // Carries the last non-zero target forward. A zero target before any non-zero one
            // stays 0 and becomes its own precursor keyed by 0.
            double? previousTarget = null;

            for (int i = 0; i < scanFilter.MassCount; i++)
            {
                var reactionData = scanFilter.GetReaction(i);
                double target = reactionData.PrecursorMass;

                // Bruker Daltonics HCD MSMS seems to leave Precursor Mass as 0 but fills in isolation range with the precursor
                if (target == 0 && previousTarget.HasValue)
                {
                    target = previousTarget.Value;
                }

                if (target != 0)
                    previousTarget = target;

                // The name chosen here becomes the precursor's method id when it is created and
                // the key under which this reaction's energy is stored.
                string fragmentationMethod = GetFragmentationMethod(reactionData);

                if (!precursorMap.TryGetValue(target, out var precursor))
                {
                    // The isolation width is split evenly around the target; a width of 1.6 gives
                    // offsets of 0.8 below and above.
                    precursor = new AggregatingScanPrecursor(fragmentationMethod)
                                {
                                    TargetMz = target,
                                    IsolationWindowLowerOffset = reactionData.IsolationWidth / 2,
                                    IsolationWindowUpperOffset = reactionData.IsolationWidth / 2
                                };

                    if (logData != null)
                    {
                        // Charge and monoisotopic m/z come from the scan-wide log, so every
                        // precursor of one scan receives the same values.
                        precursor.Charge = FindInLog<int>(logData, "Charge State:");
                        precursor.MonoisotopicMz = FindInLog<double>(logData, "Monoisotopic M/Z:");
                    }

                    precursorMap.Add(target, precursor);
                    precursors.Add(precursor);
                }
                // The methods are stored in a dictionary with Add, so a second reaction with the
                // same target and the same method name throws ArgumentException.
                precursor.AddFragmentationMethodId(fragmentationMethod, reactionData.CollisionEnergy);
            }

            // Finalizing only after all reactions lets the combined naming see every method
            // collected for each target.
            foreach (var precursor in precursorMap.Values)
            {
                precursor.FinalizeFragmentationMethod();
            }

            return precursors;
        }

        /// <summary>
        /// Reads the filter and trailer log on the thread pool; the label is built from the scan's
        /// MS order, for example "MS2 Isolation Width", and the result is 0 when that label is
        /// absent.
        /// </summary>
        public async Task<double> GetIsolationWindowWidth(int scanNumber)
        {
            return await Task.Run(() => GetIsolationWindowWidthAux(scanNumber));
        }

        private double GetIsolationWindowWidthAux(int scanNumber)
        {
            var filter = _rawFile.GetFilterForScanNumber(scanNumber);
            var logData = _rawFile.GetTrailerExtraInformation(scanNumber);
            return GetIsolationWindowWidth(logData, (int)filter.MSOrder);
        }

        private double GetIsolationWindowWidth(ILogEntryAccess logData, int level)
        {
            return FindInLog<double>(logData, $"MS{level} Isolation Width");
        }

        /// <summary>
        /// ModeC is reported as "IRMPD", and any activation type not listed falls back to "CID", so
        /// it cannot be told apart from real CID afterwards.
        /// </summary>
        private static string GetFragmentationMethod(IReaction reaction)
        {
            switch (reaction.ActivationType)
            {
                case ActivationType.CollisionInducedDissociation:
                    return "CID";

                case ActivationType.ElectronTransferDissociation:
                    return "ETD";

                case ActivationType.ElectronCaptureDissociation:
                    return "ECD";

                case ActivationType.HigherEnergyCollisionalDissociation:
                    return "HCD";

                case ActivationType.UltraVioletPhotoDissociation:
                    return "UVPD";

                case ActivationType.ProtonTransferReaction:
                    return "PTR";

                case ActivationType.ModeC:
                    return "IRMPD";

                default:
                    return "CID";
            }
        }

        /// <summary>
        /// Analyzers without a mapping give Unknown rather than an exception.
        /// </summary>
        internal static DetectionType GetDetectionTypeEnum(MassAnalyzerType massAnalyzerType)
        {
            switch (massAnalyzerType)
            {
                case MassAnalyzerType.MassAnalyzerFTMS:
                    return DetectionType.FTMS;

                case MassAnalyzerType.MassAnalyzerTOFMS:
                    return DetectionType.TOFMS;

                case MassAnalyzerType.MassAnalyzerITMS:
                    return DetectionType.ITMS;

                case MassAnalyzerType.MassAnalyzerASTMS:
                    return DetectionType.ASTMS;

                default:
                    return DetectionType.Unknown;
            }
        }

        /// <summary>
        /// Scan modes without a mapping give Unknown rather than an exception.
        /// </summary>
        internal static ScanMode GetScanMode(ScanModeType scanModeType)
        {
            switch (scanModeType)
            {
                case ScanModeType.Full:
                    return ScanMode.Full;

                case ScanModeType.SIM:
                    return ScanMode.SIM;

                case ScanModeType.SRM:
                    return ScanMode.SRM;

                default:
                    return ScanMode.Unknown;
            }
        }

        #endregion IRawScans

        #region InstrumentDataFileReader

        /// <summary>
        /// The retention-time averaging overloads use this to turn both ends of a time window into
        /// scan bounds.
        /// </summary>
        public int GetScanNumber(double retentionTime)
        {
            return _rawFile.ScanNumberFromRetentionTime(retentionTime);
        }

        /// <summary>
        /// Returns the bytes of the first extended-data segment whose header is 524288 and whose
        /// leading 32-bit integer is 2, with those 4 leading bytes removed; a 20-byte segment gives
        /// 16 bytes. Returns null when no segment matches. The integer is read in the machine's
        /// byte order by BitConverter.
        /// </summary>
        public byte[] GetCdmsSubsection(int scanNumber)
        {
            IExtendedScanData scanData = _rawFile.GetExtendedScanData(scanNumber);

            if (scanData.DataSegments.Count > 0)
            {
                foreach (IDataSegment dataSegment in scanData.DataSegments)
                {
                    if (dataSegment.Header == 524288 && dataSegment.Bytes.Length >= 4 && BitConverter.ToInt32(dataSegment.Bytes, 0) == 2)
                    {
                        byte[] values = new byte[dataSegment.Bytes.Length - 4];
                        Array.Copy(dataSegment.Bytes, 4, values, 0, values.Length);
                        return values;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the first segment with header 1024 whose leading integer is 0, reads the transient
        /// time as a float at byte offset 20 and returns every byte from offset 32 on; a 1056-byte
        /// segment gives 1024 data bytes. Null when no segment matches.
        /// </summary>
        public TransientData GetTransientSubsection(int scanNumber)
        {
            IExtendedScanData scanData = _rawFile.GetExtendedScanData(scanNumber);

            if (scanData.DataSegments.Count > 0)
            {
                foreach (IDataSegment dataSegment in scanData.DataSegments)
                {
                    if (dataSegment.Header == 1024 && dataSegment.Bytes.Length >= 4 && BitConverter.ToInt32(dataSegment.Bytes, 0) == 0)
                    {
                        float transientTimeMs = BitConverter.ToSingle(dataSegment.Bytes, 20);
                        byte[] values = new byte[dataSegment.Bytes.Length - 32];
                        Array.Copy(dataSegment.Bytes, 32, values, 0, values.Length);

                        return new TransientData(transientTimeMs, values);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Holds the transient time read from the segment together with the copied payload bytes.
        /// </summary>
        public class TransientData
        {
            public TransientData(float transientTimeMs, byte[] data)
            {
                TransientTimeMs = transientTimeMs;
                Data = data;
            }

            public float TransientTimeMs { get; set; }

            public byte[] Data { get; set; }
        }

        /// <summary>
        /// Checks scans in order from first to last and returns at the first decisive one: any scan
        /// that is not MS1 gives Unknown, and an MS1 scan whose first source-fragmentation value
        /// exceeds the threshold gives TopDown. So scan 1 at 60 gives TopDown even if scan 2 is
        /// MS2. If every scan is MS1 below the threshold, or the range is empty, the result is
        /// BottomUp.
        /// </summary>
        public InstrumentDataType DetectInstrumentDataMethod()
        {
            for (int scanNumber = _firstScanNumber; scanNumber <= _lastScanNumber; scanNumber++)
            {
                IScanFilter scanFilter = _rawFile.GetFilterForScanNumber(scanNumber);
                if (scanFilter.MSOrder != MSOrderType.Ms)
                    return InstrumentDataType.Unknown;
                if (scanFilter.SourceFragmentationInfoCount > 0 && scanFilter.GetSourceFragmentationInfo(0) > NozzleSkimmerFragmentationEnergyThreshhold)
                    return InstrumentDataType.TopDown;

            }

            return InstrumentDataType.BottomUp;
        }

        public SampleInformation GetSampleInformation()
        {
            return new SampleInformation(_rawFile.SampleInformation);
        }

        /// <summary>
        /// True only for a file with exactly scans 1 to 4 whose scan 2 sits at retention time 2
        /// within 0.001. For example, 2.0004 passes and 2.002 fails.
        /// </summary>
        public bool IsPostXtractRaw()
        {
            if (_firstScanNumber != 1 || _lastScanNumber != 4)
            {
                return false;
            }

            // 0.001 tolerance needed for x64 Debug vs. Release in VS
            return Math.Abs(_rawFile.RetentionTimeFromScanNumber(2) - 2) < 0.001;
        }

        /// <summary>
        /// Returns the scan's additional data bytes as the library gives them, read on the thread
        /// pool.
        /// </summary>
        public async Task<byte[]> GetDebugSection(int scanNumber)
        {
            return await Task.Run(() => _rawFile.GetAdditionalScanData(scanNumber));
        }

        /// <summary>
        /// The calibrator count selects which pair is returned: 0 gives (0, 0), 4 gives calibrators
        /// 2 and 3, and 5 or 7 give calibrators 3 and 4. Any other count throws TopDownException.
        /// </summary>
        public async Task<(double CoeffA, double CoeffB)> GetCalibrationCoeffients(int scanNumber)
        {
            var scanEvent = await Task.Run(() => _rawFile.GetScanEventForScanNumber(scanNumber));

            if (scanEvent.MassCalibratorCount == 0)
            {
                return (0, 0);
            }

            if (scanEvent.MassCalibratorCount == 4)
            {
                return (scanEvent.GetMassCalibrator(2), scanEvent.GetMassCalibrator(3));
            }

            if (scanEvent.MassCalibratorCount == 5 || scanEvent.MassCalibratorCount == 7)
            {
                // The 5-coeff apply to the ToF from Q Exactive HF
                // The 7-coeff apply to Orbitrap-based instruments
                return (scanEvent.GetMassCalibrator(3), scanEvent.GetMassCalibrator(4));
            }

            throw new TopDownException("Unknown number of coeffients for m/z conversion.");
        }

        #endregion InstrumentDataFileReader

        #region IScanAveragePlus

        /// <summary>
        /// A fresh instance is created for every averaging call when no Averager was supplied,
        /// wrapping the library averager created from the handle.
        /// </summary>
        private class RawAverager
        {
            private readonly IScanAveragePlus _averager;

            internal RawAverager(IRawDataPlus rawFile)
            {
                _averager = ScanAveragerPlus.FromFile(rawFile);
            }

            public async Task<ICentroidSpectrum> AverageCentroid(IEnumerable<int> scanIndexes)
            {
                // The indexes are copied once on the calling thread so the deferred enumerable is
                // not enumerated inside the thread-pool task.
                List<int> scanIndexesCache = scanIndexes.ToList();
                Scan scan = await Task.Run(() => _averager.AverageScans(scanIndexesCache, null, false));
                // Centroid averaging needs the averaged scan to carry a centroid stream; otherwise
                // TopDownException is thrown.
                if (scan != null && scan.HasCentroidStream)
                {
                    return new RawCentroidData(scan.CentroidScan, scan.ScanStatistics, scan.GenerateNoiseTable());
                }

                throw new TopDownException("Could not access centroid stream.");
            }

            public async Task<IProfileSpectrum> AverageProfile(IEnumerable<int> scanIndexes)
            {
                List<int> scanIndexesCache = scanIndexes.ToList();
                Scan scan = await Task.Run(() => _averager.AverageScans(scanIndexesCache, null, false));
                // Profile averaging accepts any averaged scan the averager returns, and it builds
                // the noise table from that averaged scan.
                if (scan != null)
                {
                    return new RawProfileData(scan.SegmentedScan, scan.ScanStatistics, scan.GenerateNoiseTable());
                }

                throw new TopDownException("Could not access Raw Scan");
            }
        }

        /// <summary>
        /// Without an Averager the library averager is used through a new RawAverager; with one,
        /// the work goes to InstrumentDataFileReaderUtility with that averager.
        /// </summary>
        public async Task<IProfileSpectrum> AverageProfile(IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default)
        {
            if (Averager == null) return await new RawAverager(_rawFile).AverageProfile(scanIndexes);
            return await InstrumentDataFileReaderUtility.AverageProfile(this, Averager, scanIndexes);
        }

        public async Task<ICentroidSpectrum> AverageCentroid(IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default)
        {
            if (Averager == null) return await new RawAverager(_rawFile).AverageCentroid(scanIndexes);
            return await InstrumentDataFileReaderUtility.AverageCentroid(this, Averager, scanIndexes);
        }

        /// <summary>
        /// Collects every scan matching the filter through GetScanInfos, then averages their scan
        /// numbers.
        /// </summary>
        public async Task<IProfileSpectrum> AverageProfile(IScanFilterRules scanFilter, CancellationToken cancellationToken = default)
        {
            var scanInfos = await GetScanInfos(scanFilter).ToListAsync();
            return await AverageProfile(scanInfos.Select(s => s.ScanNumber));
        }

        public async Task<ICentroidSpectrum> AverageCentroid(IScanFilterRules scanFilter, CancellationToken cancellationToken = default)
        {
            var scanInfos = await GetScanInfos(scanFilter).ToListAsync();
            return await AverageCentroid(scanInfos.Select(s => s.ScanNumber));
        }

        /// <summary>
        /// Averages the inclusive scan range between the two times; scans 120 and 125 give the 6
        /// scans 120 to 125. If rtEnd maps to a scan more than one before rtStart's, the count is
        /// negative and Enumerable.Range throws.
        /// </summary>
        public async Task<IProfileSpectrum> AverageProfile(double rtStart, double rtEnd, CancellationToken cancellationToken = default)
        {
            int first = GetScanNumber(rtStart);
            int last = GetScanNumber(rtEnd);

            return await AverageProfile(Enumerable.Range(first, last - first + 1));
        }

        public async Task<ICentroidSpectrum> AverageCentroid(double rtStart, double rtEnd, CancellationToken cancellationToken = default)
        {
            int first = GetScanNumber(rtStart);
            int last = GetScanNumber(rtEnd);

            return await AverageCentroid(Enumerable.Range(first, last - first + 1));
        }

        #endregion IScanAveragePlus

        #region IChromatogramSource

        /// <summary>
        /// Collects one value per fragmentation method for a single target, then on finalizing
        /// stores each value as collision energy, reaction time or laser power and names the
        /// combined method.
        /// </summary>
        private sealed class AggregatingScanPrecursor : ScanPrecursor
        {
            public AggregatingScanPrecursor(string fragmentationMethod)
                : base(fragmentationMethod)
            {
            }

            /// <summary>
            /// Keyed by method name, so each method holds exactly one value.
            /// </summary>
            private Dictionary<string, double> FragmentationMethods { get; } = new Dictionary<string, double>();

            public void AddFragmentationMethodId(string fragmentationMethod, double value)
            {
                FragmentationMethods.Add(fragmentationMethod, value);
            }

            public void FinalizeFragmentationMethod()
            {
                // For each method, the first of the three FragmentationMethod checks that accepts
                // its name decides which property receives the value; a method accepted by none
                // leaves all three unchanged.
                foreach ((string fragmentationMethod, double value) in FragmentationMethods)
                {

                    if (Welveza.MassSpectrometry.FragmentationMethod.SetCollisionEnergy(fragmentationMethod))
                    {
                        CollisionEnergy = value;
                    }
                    else if (Welveza.MassSpectrometry.FragmentationMethod.SetReactionTime(fragmentationMethod))
                    {
                        ReactionTime = value;
                    }
                    else if (Welveza.MassSpectrometry.FragmentationMethod.SetLaserPower(fragmentationMethod))
                    {
                        LaserPower = value;
                    }

                }

                // With a single method the id given to the constructor stays as it is.
                if (FragmentationMethods.Count <= 1)
                    return;

                // Checked from most to least specific, so IRMPD with ETD and HCD becomes
                // "IR-EThcD" rather than "EThcD". Combinations not listed, such as CID with HCD,
                // keep the id of the first reaction.
                if (FragmentationMethods.ContainsKey("IRMPD") && FragmentationMethods.ContainsKey("ETD") && FragmentationMethods.ContainsKey("HCD"))
                {
                    FragmentationMethodId = "IR-EThcD";
                }
                else if (FragmentationMethods.ContainsKey("IRMPD") && FragmentationMethods.ContainsKey("ETD") && FragmentationMethods.ContainsKey("CID"))
                {
                    FragmentationMethodId = "IR-ETciD";
                }
                else if (FragmentationMethods.ContainsKey("ETD") && FragmentationMethods.ContainsKey("HCD"))
                {
                    FragmentationMethodId = "EThcD";
                }
                else if (FragmentationMethods.ContainsKey("ETD") && FragmentationMethods.ContainsKey("CID"))
                {
                    FragmentationMethodId = "ETciD";
                }
                else if (FragmentationMethods.ContainsKey("IRMPD") && FragmentationMethods.ContainsKey("ETD"))
                {
                    FragmentationMethodId = "IR-ETD";
                }
            }
        }

        /// <summary>
        /// These three wrappers build parameters for one trace and run GetChromatogram on the
        /// thread pool over the cached scan range.
        /// </summary>
        public async Task<ITimeScanIntensityData> GetBasePeakChromatogram(IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default)
        {
            var parameters = new ChromatogramParameters(ChromatogramTraceType.BasePeak, scanFilter);
            return await Task.Run(() => GetChromatogram(parameters));
        }

        public async Task<ITimeScanIntensityData> GetTotalIonChromatogram(IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default)
        {
            var parameters = new ChromatogramParameters(ChromatogramTraceType.TotalIon, scanFilter);
            return await Task.Run(() => GetChromatogram(parameters));
        }

        public async Task<ITimeScanIntensityData> GetSelectedIonChromatogram(Range<double> mzRange, IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default)
        {
            var parameters = new ChromatogramParameters(new[] { mzRange }, ChromatogramTraceType.Targeted, scanFilter);
            return await Task.Run(() => GetChromatogram(parameters));
        }

        /// <summary>
        /// This is an iterator, so the device switching only happens while the result is
        /// enumerated, and the finally block runs when enumeration ends or the enumerator is
        /// disposed. Each UV device yields one chromatogram per non-empty channel, with channels
        /// mapped by index to ChannelA onward and scan numbers left null.
        /// </summary>
        public IEnumerable<ITimeScanIntensityData> GetUvChromatograms(double timeDelayMinutes = 0)
        {
            var uvChannels = new[]
            {
                TraceType.ChannelA,
                TraceType.ChannelB,
                TraceType.ChannelC,
                TraceType.ChannelD,
                TraceType.ChannelE,
                TraceType.ChannelF,
                TraceType.ChannelG,
                TraceType.ChannelH
            };

            try
            {
                var instrumentCount = _rawFile.GetInstrumentCountOfType(Device.UV);
                for (int pda = 0; pda < instrumentCount; ++pda)
                {
                    // Switch to each UV instrument and read the UV trace
                    int deviceNumber = pda + 1;
                    // UV devices are numbered from 1, hence the offset from the loop index.
                    _rawFile.SelectInstrument(Device.UV, deviceNumber);

                    int channelCount = _rawFile.GetInstrumentData().ChannelLabels.Length;

                    var settings = Enumerable.Range(0, channelCount).Select(x =>
                                                          new ChromatogramTraceSettings
                                                          {
                                                              DelayInMin = timeDelayMinutes,
                                                              Trace = uvChannels[x]
                                                          }).ToArray();

                    // Read the full scan range
                    int first = _rawFile.RunHeaderEx.FirstSpectrum;
                    int last = _rawFile.RunHeaderEx.LastSpectrum;

                    // Get the chromatogram from the RAW file. 
                    var data = _rawFile.GetChromatogramData(settings, first, last);
                    for (int i = 0; i < data.PositionsArray.Length; i++)
                    {
                        // Empty channels are skipped, so fewer chromatograms than channels may be
                        // yielded.
                        if (data.PositionsArray[i].Length == 0) continue;

                        // Array.Sort with two arrays reorders the intensities together with their
                        // positions, so each pair stays matched.
                        Array.Sort(data.PositionsArray[i], data.IntensitiesArray[i]); // I think it's a bug that these can be out of order

                        yield return new TimeScanIntensityData(data.PositionsArray[i], null, data.IntensitiesArray[i], ChromatogramTraceType.UltraViolet);
                    }
                }
            }
            finally
            {
                // Selects the MS device again and, through HandleRawFileOpened, re-caches the MS
                // scan bounds, which the UV run header reads would otherwise leave unused.
                _rawFile.SelectMsData();
                HandleRawFileOpened(FilePath);
            }
        }

        /// <summary>
        /// Uses the cached scan range and takes the single chromatogram produced for the one
        /// parameter set.
        /// </summary>
        public ITimeScanIntensityData GetChromatogram(IChromatogramParameters parameters, Tolerance massTolerance = null)
        {
            return GetChromatograms(new List<IChromatogramParameters>() { parameters }, _firstScanNumber, _lastScanNumber, massTolerance).First();
        }

        public IEnumerable<ITimeScanIntensityData> GetChromatograms(IList<IChromatogramParameters> parameters, Tolerance massTolerance = null)
        {
            return GetChromatograms(parameters, _firstScanNumber, _lastScanNumber, massTolerance);
        }

        /// <summary>
        /// Converts each parameter set to library trace settings and reads all of them in one call,
        /// with mass tolerance only when one is given. Being an iterator, nothing is read until
        /// enumeration starts, which is why GetChromatogram calls First.
        /// </summary>
        public IEnumerable<ITimeScanIntensityData> GetChromatograms(IList<IChromatogramParameters> parameters, int firstScanNumber, int lastScanNumber, Tolerance massTolerance = null)
        {
            var rawChromatogramSettings = parameters.Select(x => GetBrimerelChromatogramSettings(x)).ToArray();

            IChromatogramData chromatograms;
            if (massTolerance != null)
            {
                MassOptions brimerelTolerance = GetBrimerelMassOptions(massTolerance);
                chromatograms = _rawFile.GetChromatogramData(rawChromatogramSettings, firstScanNumber, lastScanNumber, brimerelTolerance);
            }
            else
            {
                chromatograms = _rawFile.GetChromatogramData(rawChromatogramSettings, firstScanNumber, lastScanNumber);
            }

            // The positions, scan numbers and intensities must each hold one entry per requested
            // parameter set, because results are paired with parameters by index below.
            if (chromatograms.PositionsArray.Length != chromatograms.ScanNumbersArray.Length ||
                chromatograms.PositionsArray.Length != chromatograms.IntensitiesArray.Length||
                chromatograms.PositionsArray.Length != parameters.Count)
            {
                throw new TopDownException("Error encountered when parsing chromatogram data.");
            }

            for (var i = 0; i < chromatograms.PositionsArray.Length; i++)
            {
                yield return (new TimeScanIntensityData(chromatograms.PositionsArray[i], chromatograms.ScanNumbersArray[i],
                                                       chromatograms.IntensitiesArray[i], parameters[i].TraceType));
            }
        }

        /// <summary>
        /// The scan filter is written back to a filter string for the library; no filter leaves
        /// Filter null.
        /// </summary>
        private IChromatogramSettings GetBrimerelChromatogramSettings(IChromatogramParameters parameters)
        {
            return new ChromatogramTraceSettings
            {
                Filter = parameters.ScanFilter != null ? ScanFilterUtility.WriteString(parameters.ScanFilter) : null,
                Trace = GetBrimerelTraceType(parameters.TraceType),
                MassRanges = GetBrimerelMzRanges(parameters.MzRanges)
            };
        }

        /// <summary>
        /// The tolerance value is passed unchanged, with its unit converted by
        /// GetBrimerelToleranceUnits.
        /// </summary>
        private MassOptions GetBrimerelMassOptions(Tolerance massTolerance)
        {
            return new MassOptions(massTolerance.Value, GetBrimerelToleranceUnits(massTolerance.Unit), 1);
        }

        /// <summary>
        /// Ppm maps to ppm and Mz maps to amu; any other unit throws NotImplementedException.
        /// </summary>
        private ToleranceUnits GetBrimerelToleranceUnits(MassUnit massUnit)
        {
            if (massUnit == MassUnit.Ppm)
            {
                return ToleranceUnits.ppm;
            }
            if (massUnit == MassUnit.Mz)
            {
                return ToleranceUnits.amu;
            }
            throw new NotImplementedException($"Unsupported mass unit provided, {massUnit}");

        }

        /// <summary>
        /// A null range list passes through as null; otherwise each range keeps its minimum and
        /// maximum.
        /// </summary>
        private Range[] GetBrimerelMzRanges(Range<double>[] ranges)
        {
            if (ranges == null)
                return null;
            return ranges.Select(x => new Range(x.Minimum, x.Maximum)).ToArray();
        }

        /// <summary>
        /// Only targeted, base-peak and total-ion traces map; UltraViolet and any other type throw
        /// TopDownException, so UV traces come only from GetUvChromatograms.
        /// </summary>
        private TraceType GetBrimerelTraceType(ChromatogramTraceType traceType)
        {
            switch (traceType)
            {
                case ChromatogramTraceType.Targeted:
                    return TraceType.MassRange;

                case ChromatogramTraceType.BasePeak:
                    return TraceType.BasePeak;

                case ChromatogramTraceType.TotalIon:
                    return TraceType.TIC;

                default:
                    throw new TopDownException("Unknown chromatogram trace type");
            }
        }

        #endregion IChromatogramSource

        /// <summary>
        /// Throws TopDownException both when the file has no instrument method and when the library
        /// reports that the export failed.
        /// </summary>
        public void ExportMethodFile(string methodFilePath)
        {
            if (!_rawFile.HasInstrumentMethod)
            {
                throw new TopDownException("No valid method file to export.");
            }

            if (!_rawFile.ExportInstrumentMethod(methodFilePath, true))
            {
                throw new TopDownException("Failed to export a method file.");
            }
        }

        /// <summary>
        /// Returns one text per instrument index from 0 to InstrumentCount - 1, skipping null or
        /// empty texts, and throws before reading anything when the file has no instrument method.
        /// </summary>
        public ICollection<string> GetMethodText()
        {
            var methodText = new List<string>();

            if (!_rawFile.HasInstrumentMethod)
            {
                throw new TopDownException("No valid method file.");
            }

            for (int i = 0; i < _rawFile.InstrumentCount; i++)
            {
                string text = _rawFile.GetInstrumentMethod(i);
                if (!string.IsNullOrEmpty(text))
                {
                    methodText.Add(text);
                }
            }

            return methodText;
        }
    }
}
