// Stands in for the vendor data library: opening raw files of this build's format and reading them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.FilterEnums;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.RawFileReader
{
    /// <summary>Opens raw files.</summary>
    public static class RawFileReaderAdapter
    {
        /// <summary>Opens a raw file of this build's format (see <see cref="RawFileFormat"/>).</summary>
        public static IRawDataExtended FileFactory(string fileName)
        {
            return new RawFileAccessor(fileName, RawFileFormat.Read(fileName));
        }
    }

    internal class RunHeader : IRunHeader
    {
        public int FirstSpectrum { get; set; }
        public int LastSpectrum { get; set; }
    }

    internal class LogEntry : ILogEntryAccess
    {
        public LogEntry(IEnumerable<LogValue> values)
        {
            var list = values?.ToList() ?? new List<LogValue>();
            Labels = list.Select(v => v.Label).ToArray();
            Values = list.Select(v => v.Value).ToArray();
        }

        public int Length => Labels.Length;
        public string[] Labels { get; }
        public string[] Values { get; }
    }

    internal class ExtendedScanData : IExtendedScanData
    {
        public IList<IDataSegment> DataSegments { get; set; } = new List<IDataSegment>();
    }

    internal class AdvancedPacketData : IAdvancedPacketData
    {
        public CentroidStream CentroidData { get; set; }
        public NoiseAndBaseline[] NoiseData { get; set; }
    }

    internal class ChromatogramData : IChromatogramData
    {
        public double[][] PositionsArray { get; set; }
        public int[][] ScanNumbersArray { get; set; }
        public double[][] IntensitiesArray { get; set; }
    }

    /// <summary>
    /// A raw file opened for reading: the mass spectrometer scans (selected at first) and any UV
    /// detectors of a <see cref="RawFileContent"/>.
    /// </summary>
    public class RawFileAccessor : IRawDataExtended
    {
        private RawFileContent _content;
        private Dictionary<int, RawScan> _scansByNumber;
        private DateTime _lastWrite;
        private Device _device = Device.MS;
        private int _uvIndex;
        private bool _disposed;

        public RawFileAccessor(string fileName, RawFileContent content)
        {
            FileName = fileName;
            SetContent(content);
            _lastWrite = File.Exists(fileName) ? File.GetLastWriteTimeUtc(fileName) : DateTime.MinValue;
        }

        private void SetContent(RawFileContent content)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
            _scansByNumber = content.Scans.GroupBy(s => s.ScanNumber).ToDictionary(g => g.Key, g => g.First());
        }

        public string FileName { get; }
        public bool IsOpen => !_disposed;
        public bool HasMsData => _content.Scans.Count > 0;
        public bool InAcquisition => _content.InAcquisition;
        public DateTime CreationDate => _content.CreationDate;
        public SampleInformation SampleInformation => _content.Sample;
        public int InstrumentCount => (HasMsData ? 1 : 0) + _content.UvDevices.Count;
        public bool HasInstrumentMethod => _content.InstrumentMethods.Count > 0;

        public IRunHeader RunHeaderEx
        {
            get
            {
                CheckOpen();
                if (_device == Device.UV)
                {
                    var uv = _content.UvDevices[_uvIndex].Scans;
                    return new RunHeader
                    {
                        FirstSpectrum = uv.Count > 0 ? uv.Min(s => s.ScanNumber) : 0,
                        LastSpectrum = uv.Count > 0 ? uv.Max(s => s.ScanNumber) : -1,
                    };
                }
                var scans = _content.Scans;
                return new RunHeader
                {
                    FirstSpectrum = scans.Count > 0 ? scans[0].ScanNumber : 0,
                    LastSpectrum = scans.Count > 0 ? scans[scans.Count - 1].ScanNumber : -1,
                };
            }
        }

        public void SelectMsData()
        {
            _device = Device.MS;
        }

        /// <summary>Selects a device; UV detectors are numbered from 1.</summary>
        public void SelectInstrument(Device device, int instrumentIndex)
        {
            if (device == Device.MS)
            {
                SelectMsData();
                return;
            }
            if (device != Device.UV || instrumentIndex < 1 || instrumentIndex > _content.UvDevices.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(instrumentIndex), "The file has no such device.");
            }
            _device = Device.UV;
            _uvIndex = instrumentIndex - 1;
        }

        public int GetInstrumentCountOfType(Device device)
        {
            switch (device)
            {
                case Device.MS: return HasMsData ? 1 : 0;
                case Device.UV: return _content.UvDevices.Count;
                default: return 0;
            }
        }

        public InstrumentData GetInstrumentData()
        {
            if (_device == Device.UV)
            {
                return new InstrumentData { Name = "UV", ChannelLabels = (string[])_content.UvDevices[_uvIndex].ChannelLabels.Clone() };
            }
            return new InstrumentData { Name = "MS" };
        }

        /// <summary>Reads the file again when it changed on disk (a file still being written).</summary>
        public bool RefreshViewOfFile()
        {
            CheckOpen();
            if (!File.Exists(FileName)) return false;
            var lastWrite = File.GetLastWriteTimeUtc(FileName);
            if (lastWrite != _lastWrite)
            {
                SetContent(RawFileFormat.Read(FileName));
                _lastWrite = lastWrite;
            }
            return true;
        }

        private RawScan GetScan(int scanNumber)
        {
            CheckOpen();
            if (!_scansByNumber.TryGetValue(scanNumber, out var scan))
            {
                throw new ArgumentOutOfRangeException(nameof(scanNumber), scanNumber, "No such scan in " + FileName + ".");
            }
            return scan;
        }

        public double RetentionTimeFromScanNumber(int scanNumber)
        {
            if (_device == Device.UV)
            {
                var uv = _content.UvDevices[_uvIndex].Scans.FirstOrDefault(s => s.ScanNumber == scanNumber);
                if (uv == null) throw new ArgumentOutOfRangeException(nameof(scanNumber));
                return uv.RetentionTime;
            }
            return GetScan(scanNumber).RetentionTime;
        }

        /// <summary>The scan whose retention time is closest (the earlier one on a tie).</summary>
        public int ScanNumberFromRetentionTime(double retentionTime)
        {
            CheckOpen();
            IEnumerable<(int Number, double Time)> scans = _device == Device.UV
                ? _content.UvDevices[_uvIndex].Scans.Select(s => (s.ScanNumber, s.RetentionTime))
                : _content.Scans.Select(s => (s.ScanNumber, s.RetentionTime));
            int best = -1;
            double bestDistance = double.MaxValue;
            foreach (var s in scans)
            {
                double distance = Math.Abs(s.Time - retentionTime);
                if (distance < bestDistance)
                {
                    best = s.Number;
                    bestDistance = distance;
                }
            }
            if (best < 0) throw new InvalidOperationException("The selected device has no scans.");
            return best;
        }

        /// <summary>
        /// The parsed filter of a scan; the isolation width of each reaction comes from the
        /// trailer entry "MS{n} Isolation Width:" when the scan has one.
        /// </summary>
        public IScanFilter GetFilterForScanNumber(int scanNumber) => ParseFilter(GetScan(scanNumber));

        public IScanEvent GetScanEventForScanNumber(int scanNumber) => ParseFilter(GetScan(scanNumber));

        private static ScanFilter ParseFilter(RawScan scan)
        {
            var filter = FilterParser.Parse(scan.Filter) ?? new ScanFilter();
            var width = scan.Trailer.FirstOrDefault(t => t.Label.StartsWith("MS" + (int)filter.MSOrder + " Isolation Width", StringComparison.Ordinal));
            if (width != null && double.TryParse(width.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double isolation))
            {
                foreach (var reaction in filter.Reactions) reaction.IsolationWidth = isolation;
            }
            filter.MassCalibrators.AddRange(scan.MassCalibrators);
            return filter;
        }

        public ScanStatistics GetScanStatsForScanNumber(int scanNumber)
        {
            var scan = GetScan(scanNumber);
            var filter = FilterParser.Parse(scan.Filter) ?? new ScanFilter();
            var profile = scan.Segments.SelectMany(s => s.Masses.Zip(s.Intensities, (m, i) => (m, i))).ToList();
            var centroids = scan.Centroids;
            bool hasCentroids = centroids != null && centroids.Length > 0;
            var points = profile.Count > 0 || !hasCentroids ? profile : centroids.Masses.Zip(centroids.Intensities, (m, i) => (m, i)).ToList();

            var stats = scan.Statistics?.Clone() ?? new ScanStatistics();
            stats.ScanNumber = scan.ScanNumber;
            stats.StartTime = scan.RetentionTime;
            stats.ScanType = scan.Filter;
            stats.PacketCount = points.Count;
            stats.SegmentNumber = Math.Max(1, scan.Segments.Count);
            stats.IsCentroidScan = filter.ScanData == ScanDataType.Centroid || (filter.ScanData == ScanDataType.Any && profile.Count == 0 && hasCentroids);
            if (scan.Statistics == null)
            {
                if (filter.MassRangeCount > 0)
                {
                    stats.LowMass = filter.MassRanges.Min(r => r.Low);
                    stats.HighMass = filter.MassRanges.Max(r => r.High);
                }
                else if (scan.Segments.Count > 0)
                {
                    stats.LowMass = scan.Segments.Min(s => s.Low);
                    stats.HighMass = scan.Segments.Max(s => s.High);
                }
                else if (points.Count > 0)
                {
                    stats.LowMass = points.Min(p => p.m);
                    stats.HighMass = points.Max(p => p.m);
                }
                stats.TIC = points.Sum(p => p.i);
                if (points.Count > 0)
                {
                    var top = points.OrderByDescending(p => p.i).First();
                    stats.BasePeakMass = top.m;
                    stats.BasePeakIntensity = top.i;
                }
            }
            return stats;
        }

        /// <summary>Profile data of a scan; a scan with centroids only gives them as one segment.</summary>
        public SegmentedScan GetSegmentedScanFromScanNumber(int scanNumber, ScanStatistics stats)
        {
            var scan = GetScan(scanNumber);
            if (scan.Segments.Count == 0 && scan.Centroids != null)
            {
                var low = stats?.LowMass ?? (scan.Centroids.Length > 0 ? scan.Centroids.Masses.Min() : 0);
                var high = stats?.HighMass ?? (scan.Centroids.Length > 0 ? scan.Centroids.Masses.Max() : 0);
                var result = SegmentedScan.FromPoints((double[])scan.Centroids.Masses.Clone(), (double[])scan.Centroids.Intensities.Clone(), low, high);
                result.ScanNumber = scanNumber;
                return result;
            }
            return new SegmentedScan
            {
                ScanNumber = scanNumber,
                Positions = scan.Segments.SelectMany(s => s.Masses).ToArray(),
                Intensities = scan.Segments.SelectMany(s => s.Intensities).ToArray(),
                Flags = new BrimerelFisher.CommonCore.Data.PeakOptions[scan.Segments.Sum(s => s.Masses.Count)],
                SegmentLengths = scan.Segments.Select(s => s.Masses.Count).ToArray(),
                MassRanges = scan.Segments.Select(s => new Range(s.Low, s.High)).ToArray(),
            };
        }

        /// <summary>A copy of the centroid stream of a scan (empty when it has none).</summary>
        public CentroidStream GetCentroidStream(int scanNumber, bool includeReferenceAndExceptionPeaks)
        {
            var c = GetScan(scanNumber).Centroids;
            if (c == null) return new CentroidStream { ScanNumber = scanNumber };
            return new CentroidStream
            {
                ScanNumber = scanNumber,
                Masses = (double[])c.Masses.Clone(),
                Intensities = (double[])c.Intensities.Clone(),
                Noises = (double[])c.Noises.Clone(),
                Baselines = (double[])c.Baselines.Clone(),
                Resolutions = (double[])c.Resolutions.Clone(),
                Charges = (double[])c.Charges.Clone(),
                Flags = (BrimerelFisher.CommonCore.Data.PeakOptions[])c.Flags.Clone(),
            };
        }

        public IAdvancedPacketData GetAdvancedPacketData(int scanNumber)
        {
            var scan = GetScan(scanNumber);
            return new AdvancedPacketData
            {
                CentroidData = scan.Centroids != null ? GetCentroidStream(scanNumber, true) : null,
                NoiseData = scan.NoiseTable.ToArray(),
            };
        }

        public ILogEntryAccess GetTrailerExtraInformation(int scanNumber) => new LogEntry(GetScan(scanNumber).Trailer);

        /// <summary>The last status log record at or before the time (the first record when all are later); null without a status log.</summary>
        public ILogEntryAccess GetStatusLogForRetentionTime(double retentionTime)
        {
            CheckOpen();
            if (_content.StatusLog.Count == 0) return null;
            var record = _content.StatusLog.Where(r => r.RetentionTime <= retentionTime).OrderBy(r => r.RetentionTime).LastOrDefault()
                         ?? _content.StatusLog.OrderBy(r => r.RetentionTime).First();
            return new LogEntry(record.Values);
        }

        /// <summary>Tune data; a file holds one tune record (index 0). Null when there is none.</summary>
        public ILogEntryAccess GetTuneData(int tuneDataIndex)
        {
            CheckOpen();
            if (tuneDataIndex != 0 || _content.TuneData.Count == 0) return null;
            return new LogEntry(_content.TuneData);
        }

        public IExtendedScanData GetExtendedScanData(int scanNumber)
        {
            return new ExtendedScanData { DataSegments = GetScan(scanNumber).ExtendedData.Cast<IDataSegment>().ToList() };
        }

        public byte[] GetAdditionalScanData(int scanNumber) => GetScan(scanNumber).AdditionalData;

        /// <summary>Method text of an instrument (empty when it has none).</summary>
        public string GetInstrumentMethod(int index)
        {
            CheckOpen();
            return index >= 0 && index < _content.InstrumentMethods.Count ? _content.InstrumentMethods[index] : string.Empty;
        }

        /// <summary>Writes the instrument method texts to a file, separated by blank lines.</summary>
        public bool ExportInstrumentMethod(string methodFilePath, bool forceOverwrite)
        {
            CheckOpen();
            if (!HasInstrumentMethod) return false;
            if (File.Exists(methodFilePath) && !forceOverwrite) return false;
            try
            {
                File.WriteAllText(methodFilePath, string.Join(Environment.NewLine + Environment.NewLine, _content.InstrumentMethods));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>The filter token of an ionization mode (ESI, NSI ...).</summary>
        public string FormatIonizationMode(IonizationModeType ionizationMode)
        {
            foreach (var pair in FilterParser.Ionizations)
            {
                if (pair.Value == ionizationMode) return pair.Key;
            }
            return string.Empty;
        }

        public IChromatogramData GetChromatogramData(IChromatogramSettings[] settings, int startScan, int endScan)
        {
            return GetChromatogramData(settings, startScan, endScan, null);
        }

        /// <summary>
        /// One trace per setting over the scans from startScan to endScan (a negative bound means
        /// the file's first or last scan). MS traces use the scans that match the setting's
        /// filter and read the centroids when a scan has them, else its profile points:
        /// TIC sums all intensities (within the setting's mass ranges when it has any), BasePeak
        /// takes the largest, MassRange sums the intensities inside the mass ranges, each widened
        /// on both sides by the tolerance when one is given. UV traces read the channel values.
        /// Times are shifted by the setting's delay.
        /// </summary>
        public IChromatogramData GetChromatogramData(IChromatogramSettings[] settings, int startScan, int endScan, MassOptions toleranceOptions)
        {
            CheckOpen();
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            var header = RunHeaderEx;
            if (startScan < 0) startScan = header.FirstSpectrum;
            if (endScan < 0) endScan = header.LastSpectrum;
            var data = new ChromatogramData
            {
                PositionsArray = new double[settings.Length][],
                ScanNumbersArray = new int[settings.Length][],
                IntensitiesArray = new double[settings.Length][],
            };

            for (int i = 0; i < settings.Length; i++)
            {
                var times = new List<double>();
                var scans = new List<int>();
                var values = new List<double>();
                var setting = settings[i];
                if (_device == Device.UV)
                {
                    foreach (var uv in _content.UvDevices[_uvIndex].Scans.Where(s => s.ScanNumber >= startScan && s.ScanNumber <= endScan).OrderBy(s => s.ScanNumber))
                    {
                        double value;
                        int channel = setting.Trace - TraceType.ChannelA;
                        if (channel >= 0) value = channel < uv.Values.Length ? uv.Values[channel] : 0;
                        else if (setting.Trace == TraceType.BasePeak) value = uv.Values.Length > 0 ? uv.Values.Max() : 0;
                        else value = uv.Values.Sum();
                        times.Add(uv.RetentionTime + setting.DelayInMin);
                        scans.Add(uv.ScanNumber);
                        values.Add(value);
                    }
                }
                else
                {
                    var pattern = string.IsNullOrWhiteSpace(setting.Filter) ? null : FilterParser.Parse(setting.Filter);
                    if (!string.IsNullOrWhiteSpace(setting.Filter) && pattern == null)
                    {
                        throw new ArgumentException("Invalid filter \"" + setting.Filter + "\".", nameof(settings));
                    }
                    var ranges = (setting.MassRanges ?? new Range[0])
                        .Select(r => toleranceOptions == null ? (r.Low, r.High)
                            : (r.Low - toleranceOptions.GetToleranceAtMass(r.Low), r.High + toleranceOptions.GetToleranceAtMass(r.High)))
                        .ToArray();
                    foreach (var scan in _content.Scans)
                    {
                        if (scan.ScanNumber < startScan || scan.ScanNumber > endScan) continue;
                        if (pattern != null && !pattern.Matches(FilterParser.Parse(scan.Filter) ?? new ScanFilter())) continue;
                        IEnumerable<(double m, double i)> points = scan.Centroids != null && scan.Centroids.Length > 0
                            ? scan.Centroids.Masses.Zip(scan.Centroids.Intensities, (m, v) => (m, v))
                            : scan.Segments.SelectMany(s => s.Masses.Zip(s.Intensities, (m, v) => (m, v)));
                        if (ranges.Length > 0 || setting.Trace == TraceType.MassRange)
                        {
                            points = points.Where(p => ranges.Any(r => p.m >= r.Item1 && p.m <= r.Item2));
                        }
                        double value = 0;
                        foreach (var p in points)
                        {
                            value = setting.Trace == TraceType.BasePeak ? Math.Max(value, p.i) : value + p.i;
                        }
                        times.Add(scan.RetentionTime + setting.DelayInMin);
                        scans.Add(scan.ScanNumber);
                        values.Add(value);
                    }
                }
                data.PositionsArray[i] = times.ToArray();
                data.ScanNumbersArray[i] = scans.ToArray();
                data.IntensitiesArray[i] = values.ToArray();
            }
            return data;
        }

        private void CheckOpen()
        {
            if (_disposed) throw new ObjectDisposedException(FileName);
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}

namespace BrimerelFisher.CommonCore.Data.Business
{
    using BrimerelFisher.CommonCore.RawFileReader;

    /// <summary>Opens a raw file once and hands out an accessor per thread.</summary>
    public static class RawFileReaderFactory
    {
        public static IRawFileThreadManager CreateThreadManager(string fileName)
        {
            return new RawFileThreadManager(fileName, RawFileFormat.Read(fileName));
        }

        private sealed class RawFileThreadManager : IRawFileThreadManager
        {
            private readonly string _fileName;
            private readonly RawFileContent _content;
            private bool _disposed;

            public RawFileThreadManager(string fileName, RawFileContent content)
            {
                _fileName = fileName;
                _content = content;
            }

            /// <summary>A new accessor on the shared file content, with its own device selection.</summary>
            public IRawDataExtended CreateThreadAccessor()
            {
                if (_disposed) throw new ObjectDisposedException(_fileName);
                return new RawFileAccessor(_fileName, _content);
            }

            public void Dispose()
            {
                _disposed = true;
            }
        }
    }
}
