// Stands in for the vendor data library: the raw file content and its plain text file format (reader and writer).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.FilterEnums;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.RawFileReader
{
    /// <summary>A label and its text value (trailer extra, tune or status log line).</summary>
    public class LogValue
    {
        public LogValue(string label, string value)
        {
            Label = label;
            Value = value;
        }

        public string Label { get; }
        public string Value { get; }
    }

    /// <summary>Status log lines recorded at one retention time.</summary>
    public class StatusLogRecord
    {
        public double RetentionTime { get; set; }
        public List<LogValue> Values { get; } = new List<LogValue>();
    }

    /// <summary>A profile segment: its mass range and points.</summary>
    public class ProfileSegment
    {
        public double Low { get; set; }
        public double High { get; set; }
        public List<double> Masses { get; } = new List<double>();
        public List<double> Intensities { get; } = new List<double>();
    }

    /// <summary>A block of extended scan data: a header word and its bytes.</summary>
    public class DataSegment : IDataSegment
    {
        public DataSegment(int header, byte[] bytes)
        {
            Header = header;
            Bytes = bytes ?? new byte[0];
        }

        public int Header { get; }
        public byte[] Bytes { get; }
    }

    /// <summary>One mass spectrometer scan of a raw file.</summary>
    public class RawScan
    {
        public int ScanNumber { get; set; }

        /// <summary>Retention time in minutes.</summary>
        public double RetentionTime { get; set; }

        /// <summary>Filter text; it gives analyzer, polarity, data type, MS order, precursors and mass ranges.</summary>
        public string Filter { get; set; } = string.Empty;

        /// <summary>Stored statistics; when null they are computed from the data.</summary>
        public ScanStatistics Statistics { get; set; }

        public List<ProfileSegment> Segments { get; } = new List<ProfileSegment>();

        /// <summary>Centroid stream; null when the scan has none.</summary>
        public CentroidStream Centroids { get; set; }

        public List<NoiseAndBaseline> NoiseTable { get; } = new List<NoiseAndBaseline>();
        public List<LogValue> Trailer { get; } = new List<LogValue>();
        public List<double> MassCalibrators { get; } = new List<double>();
        public List<DataSegment> ExtendedData { get; } = new List<DataSegment>();

        /// <summary>Additional (debug) data of the scan; null when none.</summary>
        public byte[] AdditionalData { get; set; }
    }

    /// <summary>One scan of a UV detector: a value per channel.</summary>
    public class UvScan
    {
        public int ScanNumber { get; set; }
        public double RetentionTime { get; set; }
        public double[] Values { get; set; } = new double[0];
    }

    /// <summary>A UV detector with its channels and scans.</summary>
    public class UvDevice
    {
        public string[] ChannelLabels { get; set; } = new string[0];
        public List<UvScan> Scans { get; } = new List<UvScan>();
    }

    /// <summary>Everything a raw file holds.</summary>
    public class RawFileContent
    {
        public DateTime CreationDate { get; set; } = DateTime.UtcNow;
        /// <summary>True while the instrument is still writing the file (the "acquiring" record).</summary>
        public bool InAcquisition { get; set; }
        public SampleInformation Sample { get; set; } = new SampleInformation();
        public List<string> InstrumentMethods { get; } = new List<string>();
        public List<LogValue> TuneData { get; } = new List<LogValue>();
        public List<StatusLogRecord> StatusLog { get; } = new List<StatusLogRecord>();
        public List<RawScan> Scans { get; } = new List<RawScan>();
        public List<UvDevice> UvDevices { get; } = new List<UvDevice>();
    }

    /// <summary>
    /// The raw file text format of this build (UTF-8, one record a line, fields separated by TAB;
    /// in text fields a backslash escapes \\, \t, \n and \r; numbers use the invariant culture;
    /// empty lines and lines starting with '#' are skipped). The first line is "WRAW\t1".
    /// File records: created (ISO 8601 date), acquiring (no fields: the file is still being
    /// acquired), sample (field name, value), method (instrument method
    /// text, one record per instrument), tune (label, value), status (retention time, label, value),
    /// scan (number, retention time in minutes, filter text), uv (channel labels).
    /// Records after "scan" belong to that scan: stats (low mass, high mass, TIC, base peak mass,
    /// base peak intensity), segment (low, high), p (mass, intensity: a profile point of the last
    /// segment), c (mass, intensity[, noise, baseline, resolution, charge]: a centroid), noise (mass,
    /// noise, baseline), trailer (label, value), calibrator (coefficients), ext (header, base64
    /// bytes), extra (base64 bytes). Records after "uv" belong to that detector: uvscan (number,
    /// retention time, one value per channel).
    /// </summary>
    public static class RawFileFormat
    {
        public const string Magic = "WRAW";
        public const int Version = 1;

        private static readonly PropertyInfo[] SampleFields = typeof(SampleInformation).GetProperties()
            .Where(p => p.CanRead && p.CanWrite && p.PropertyType != typeof(string[])).ToArray();

        public static RawFileContent Read(string path)
        {
            using (var reader = new StreamReader(path, Encoding.UTF8))
            {
                return Read(reader);
            }
        }

        public static RawFileContent Read(TextReader reader)
        {
            var content = new RawFileContent();
            string line = reader.ReadLine();
            if (line == null || !line.StartsWith(Magic + "\t", StringComparison.Ordinal))
            {
                throw new InvalidDataException("Not a raw file of this format (first line must be \"WRAW<TAB>1\").");
            }

            RawScan scan = null;
            UvDevice uv = null;
            int lineNumber = 1;
            while ((line = reader.ReadLine()) != null)
            {
                lineNumber++;
                if (line.Length == 0 || line[0] == '#') continue;
                var f = line.Split('\t');
                try
                {
                    switch (f[0])
                    {
                        case "created":
                            content.CreationDate = DateTime.Parse(f[1], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                            break;
                        case "acquiring":
                            content.InAcquisition = true;
                            break;
                        case "sample":
                            SetSampleField(content.Sample, f[1], Unescape(f[2]));
                            break;
                        case "method":
                            content.InstrumentMethods.Add(Unescape(f[1]));
                            break;
                        case "tune":
                            content.TuneData.Add(new LogValue(Unescape(f[1]), Unescape(f[2])));
                            break;
                        case "status":
                            double rt = Number(f[1]);
                            var record = content.StatusLog.LastOrDefault();
                            if (record == null || record.RetentionTime != rt)
                            {
                                record = new StatusLogRecord { RetentionTime = rt };
                                content.StatusLog.Add(record);
                            }
                            record.Values.Add(new LogValue(Unescape(f[2]), Unescape(f[3])));
                            break;
                        case "scan":
                            scan = new RawScan { ScanNumber = Integer(f[1]), RetentionTime = Number(f[2]), Filter = f.Length > 3 ? Unescape(f[3]) : string.Empty };
                            content.Scans.Add(scan);
                            uv = null;
                            break;
                        case "uv":
                            uv = new UvDevice { ChannelLabels = f.Skip(1).Select(Unescape).ToArray() };
                            content.UvDevices.Add(uv);
                            scan = null;
                            break;
                        case "uvscan":
                            Need(uv, f[0]).Scans.Add(new UvScan { ScanNumber = Integer(f[1]), RetentionTime = Number(f[2]), Values = f.Skip(3).Select(Number).ToArray() });
                            break;
                        case "stats":
                            Need(scan, f[0]).Statistics = new ScanStatistics
                            {
                                LowMass = Number(f[1]),
                                HighMass = Number(f[2]),
                                TIC = Number(f[3]),
                                BasePeakMass = Number(f[4]),
                                BasePeakIntensity = Number(f[5]),
                            };
                            break;
                        case "segment":
                            Need(scan, f[0]).Segments.Add(new ProfileSegment { Low = Number(f[1]), High = Number(f[2]) });
                            break;
                        case "p":
                            Need(scan, f[0]);
                            if (scan.Segments.Count == 0) scan.Segments.Add(new ProfileSegment { Low = double.NaN, High = double.NaN });
                            scan.Segments[scan.Segments.Count - 1].Masses.Add(Number(f[1]));
                            scan.Segments[scan.Segments.Count - 1].Intensities.Add(Number(f[2]));
                            break;
                        case "c":
                            AddCentroid(Need(scan, f[0]), f);
                            break;
                        case "noise":
                            Need(scan, f[0]).NoiseTable.Add(new NoiseAndBaseline(Number(f[1]), Number(f[2]), Number(f[3])));
                            break;
                        case "trailer":
                            Need(scan, f[0]).Trailer.Add(new LogValue(Unescape(f[1]), Unescape(f[2])));
                            break;
                        case "calibrator":
                            Need(scan, f[0]).MassCalibrators.AddRange(f.Skip(1).Select(Number));
                            break;
                        case "ext":
                            Need(scan, f[0]).ExtendedData.Add(new DataSegment(Integer(f[1]), Convert.FromBase64String(f[2])));
                            break;
                        case "extra":
                            Need(scan, f[0]).AdditionalData = Convert.FromBase64String(f[1]);
                            break;
                        default:
                            throw new InvalidDataException("Unknown record \"" + f[0] + "\".");
                    }
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is InvalidDataException || e is OverflowException)
                {
                    throw new InvalidDataException("Raw file line " + lineNumber + ": " + e.Message, e);
                }
            }

            foreach (var s in content.Scans)
            {
                foreach (var segment in s.Segments.Where(g => double.IsNaN(g.Low)))
                {
                    var filter = FilterParser.Parse(s.Filter);
                    if (filter != null && filter.MassRangeCount > 0)
                    {
                        segment.Low = filter.MassRanges.Min(r => r.Low);
                        segment.High = filter.MassRanges.Max(r => r.High);
                    }
                    else
                    {
                        segment.Low = segment.Masses.Count > 0 ? segment.Masses.Min() : 0;
                        segment.High = segment.Masses.Count > 0 ? segment.Masses.Max() : 0;
                    }
                }
            }

            content.Scans.Sort((a, b) => a.ScanNumber.CompareTo(b.ScanNumber));
            return content;
        }

        public static void Write(string path, RawFileContent content)
        {
            using (var writer = new StreamWriter(path, false, new UTF8Encoding(false)))
            {
                Write(writer, content);
            }
        }

        public static void Write(TextWriter writer, RawFileContent content)
        {
            writer.NewLine = "\n";
            writer.WriteLine(Magic + "\t" + Version.ToString(CultureInfo.InvariantCulture));
            writer.WriteLine("created\t" + content.CreationDate.ToString("o", CultureInfo.InvariantCulture));
            if (content.InAcquisition) writer.WriteLine("acquiring");
            if (content.Sample != null)
            {
                foreach (var field in SampleFields)
                {
                    var value = field.GetValue(content.Sample);
                    writer.WriteLine("sample\t" + field.Name + "\t" + Escape(Convert.ToString(value, CultureInfo.InvariantCulture)));
                }
                var userText = content.Sample.UserText ?? new string[0];
                for (int i = 0; i < userText.Length; i++)
                {
                    writer.WriteLine("sample\tUserText" + (i + 1).ToString(CultureInfo.InvariantCulture) + "\t" + Escape(userText[i]));
                }
            }
            foreach (var method in content.InstrumentMethods) writer.WriteLine("method\t" + Escape(method));
            foreach (var tune in content.TuneData) writer.WriteLine("tune\t" + Escape(tune.Label) + "\t" + Escape(tune.Value));
            foreach (var record in content.StatusLog)
            {
                foreach (var value in record.Values)
                {
                    writer.WriteLine("status\t" + Text(record.RetentionTime) + "\t" + Escape(value.Label) + "\t" + Escape(value.Value));
                }
            }
            foreach (var scan in content.Scans)
            {
                writer.WriteLine("scan\t" + scan.ScanNumber.ToString(CultureInfo.InvariantCulture) + "\t" + Text(scan.RetentionTime) + "\t" + Escape(scan.Filter));
                if (scan.Statistics != null)
                {
                    var s = scan.Statistics;
                    writer.WriteLine(Join("stats", s.LowMass, s.HighMass, s.TIC, s.BasePeakMass, s.BasePeakIntensity));
                }
                foreach (var segment in scan.Segments)
                {
                    writer.WriteLine(Join("segment", segment.Low, segment.High));
                    for (int i = 0; i < segment.Masses.Count; i++) writer.WriteLine(Join("p", segment.Masses[i], segment.Intensities[i]));
                }
                if (scan.Centroids != null)
                {
                    var c = scan.Centroids;
                    for (int i = 0; i < c.Length; i++)
                    {
                        writer.WriteLine(Join("c", c.Masses[i], c.Intensities[i], At(c.Noises, i), At(c.Baselines, i), At(c.Resolutions, i), At(c.Charges, i)));
                    }
                }
                foreach (var n in scan.NoiseTable) writer.WriteLine(Join("noise", n.Mass, n.Noise, n.Baseline));
                foreach (var t in scan.Trailer) writer.WriteLine("trailer\t" + Escape(t.Label) + "\t" + Escape(t.Value));
                if (scan.MassCalibrators.Count > 0) writer.WriteLine(Join("calibrator", scan.MassCalibrators.ToArray()));
                foreach (var e in scan.ExtendedData) writer.WriteLine("ext\t" + e.Header.ToString(CultureInfo.InvariantCulture) + "\t" + Convert.ToBase64String(e.Bytes));
                if (scan.AdditionalData != null) writer.WriteLine("extra\t" + Convert.ToBase64String(scan.AdditionalData));
            }
            foreach (var uv in content.UvDevices)
            {
                writer.WriteLine("uv\t" + string.Join("\t", uv.ChannelLabels.Select(Escape)));
                foreach (var u in uv.Scans)
                {
                    writer.WriteLine("uvscan\t" + u.ScanNumber.ToString(CultureInfo.InvariantCulture) + "\t" + Text(u.RetentionTime) +
                                     string.Concat(u.Values.Select(v => "\t" + Text(v))));
                }
            }
        }

        private static void AddCentroid(RawScan scan, string[] f)
        {
            var c = scan.Centroids ?? (scan.Centroids = new CentroidStream { ScanNumber = scan.ScanNumber });
            c.Masses = Append(c.Masses, Number(f[1]));
            c.Intensities = Append(c.Intensities, Number(f[2]));
            c.Noises = Append(c.Noises, f.Length > 3 ? Number(f[3]) : 0);
            c.Baselines = Append(c.Baselines, f.Length > 4 ? Number(f[4]) : 0);
            c.Resolutions = Append(c.Resolutions, f.Length > 5 ? Number(f[5]) : 0);
            c.Charges = Append(c.Charges, f.Length > 6 ? Number(f[6]) : 0);
            c.Flags = Append(c.Flags, PeakOptions.None);
        }

        private static T[] Append<T>(T[] array, T value)
        {
            var result = new T[(array?.Length ?? 0) + 1];
            if (array != null) Array.Copy(array, result, array.Length);
            result[result.Length - 1] = value;
            return result;
        }

        private static double At(double[] values, int index) => values != null && index < values.Length ? values[index] : 0;

        private static T Need<T>(T owner, string record) where T : class
        {
            if (owner == null) throw new InvalidDataException("Record \"" + record + "\" outside its scan or detector.");
            return owner;
        }

        private static void SetSampleField(SampleInformation sample, string name, string value)
        {
            if (name.StartsWith("UserText", StringComparison.Ordinal) && int.TryParse(name.Substring(8), NumberStyles.Integer, CultureInfo.InvariantCulture, out int index) && index >= 1)
            {
                var userText = sample.UserText ?? new string[0];
                if (userText.Length < index) Array.Resize(ref userText, index);
                userText[index - 1] = value;
                sample.UserText = userText;
                return;
            }
            var field = SampleFields.FirstOrDefault(p => p.Name == name);
            if (field == null) throw new InvalidDataException("Unknown sample field \"" + name + "\".");
            object converted = field.PropertyType.IsEnum ? Enum.Parse(field.PropertyType, value)
                : Convert.ChangeType(value, field.PropertyType, CultureInfo.InvariantCulture);
            field.SetValue(sample, converted);
        }

        private static string Join(string record, params double[] values) => record + string.Concat(values.Select(v => "\t" + Text(v)));

        private static string Text(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        private static double Number(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        private static int Integer(string text) => int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);

        internal static string Escape(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        internal static string Unescape(string text)
        {
            if (text.IndexOf('\\') < 0) return text;
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (ch == '\\' && i + 1 < text.Length)
                {
                    char next = text[++i];
                    sb.Append(next == 't' ? '\t' : next == 'n' ? '\n' : next == 'r' ? '\r' : next);
                }
                else
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }
    }
}
