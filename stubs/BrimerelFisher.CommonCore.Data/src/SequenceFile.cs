// Stands in for the vendor data library: sequence files (a plain text format of this build) and their reader and writer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.Data.Interfaces
{
    /// <summary>A sequence file opened for reading.</summary>
    public interface ISequenceFileAccess
    {
        bool IsError { get; }
        List<SampleInformation> Samples { get; }
    }
}

namespace BrimerelFisher.CommonCore.RawFileReader
{
    /// <summary>
    /// Sequence file format of this build: UTF-8 text, first line "WSEQ\t1", second line the TAB
    /// separated column names (SampleInformation field names; user texts as UserText1..UserTextN),
    /// then one TAB separated line per sample in that column order. Text is escaped as in the raw
    /// file format (\\, \t, \n, \r); numbers use the invariant culture; unknown columns are skipped.
    /// </summary>
    internal static class SequenceFileFormat
    {
        public const string Magic = "WSEQ";

        private static readonly PropertyInfo[] Fields = typeof(SampleInformation).GetProperties()
            .Where(p => p.CanRead && p.CanWrite && p.PropertyType != typeof(string[])).ToArray();

        public static List<SampleInformation> Read(string path)
        {
            var lines = File.ReadAllLines(path, Encoding.UTF8);
            if (lines.Length < 2 || !lines[0].StartsWith(Magic + "\t", StringComparison.Ordinal))
            {
                throw new InvalidDataException("Not a sequence file of this format (first line must be \"WSEQ<TAB>1\").");
            }
            var columns = lines[1].Split('\t');
            var samples = new List<SampleInformation>();
            for (int l = 2; l < lines.Length; l++)
            {
                if (lines[l].Length == 0) continue;
                var values = lines[l].Split('\t');
                var sample = new SampleInformation();
                for (int c = 0; c < columns.Length && c < values.Length; c++)
                {
                    string value = RawFileFormat.Unescape(values[c]);
                    string name = columns[c];
                    if (name.StartsWith("UserText", StringComparison.Ordinal) && int.TryParse(name.Substring(8), NumberStyles.Integer, CultureInfo.InvariantCulture, out int index) && index >= 1)
                    {
                        var userText = sample.UserText ?? new string[0];
                        if (userText.Length < index) Array.Resize(ref userText, index);
                        userText[index - 1] = value;
                        sample.UserText = userText;
                        continue;
                    }
                    var field = Fields.FirstOrDefault(f => f.Name == name);
                    if (field == null) continue;
                    try
                    {
                        field.SetValue(sample, field.PropertyType.IsEnum ? Enum.Parse(field.PropertyType, value)
                            : Convert.ChangeType(value, field.PropertyType, CultureInfo.InvariantCulture));
                    }
                    catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
                    {
                        throw new InvalidDataException("Sequence line " + (l + 1) + ", column " + name + ": " + e.Message, e);
                    }
                }
                samples.Add(sample);
            }
            return samples;
        }

        public static void Write(string path, IList<SampleInformation> samples)
        {
            int userTexts = samples.Count == 0 ? 0 : samples.Max(s => s.UserText?.Length ?? 0);
            var columns = Fields.Select(f => f.Name).Concat(Enumerable.Range(1, userTexts).Select(i => "UserText" + i.ToString(CultureInfo.InvariantCulture))).ToList();
            var sb = new StringBuilder();
            sb.Append(Magic).Append("\t1\n");
            sb.Append(string.Join("\t", columns)).Append('\n');
            foreach (var sample in samples)
            {
                var values = Fields.Select(f => RawFileFormat.Escape(Convert.ToString(f.GetValue(sample), CultureInfo.InvariantCulture)))
                    .Concat(Enumerable.Range(0, userTexts).Select(i => RawFileFormat.Escape(sample.UserText != null && i < sample.UserText.Length ? sample.UserText[i] : string.Empty)));
                sb.Append(string.Join("\t", values)).Append('\n');
            }
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }
    }

    internal sealed class SequenceFileAccess : ISequenceFileAccess
    {
        public bool IsError { get; set; }
        public List<SampleInformation> Samples { get; set; }
    }

    /// <summary>Reads sequence files.</summary>
    public static class SequenceFileReader
    {
        /// <summary>The samples of a sequence file; IsError (and no samples) when it cannot be read.</summary>
        public static ISequenceFileAccess OpenSequence(string fileName)
        {
            try
            {
                // This stub reads only its own text format, the one Write produces. The library's
                // reader opens the binary sequence files made by the acquisition software, so such
                // a file fails the first-line check here and comes back with IsError set and no
                // samples.
                return new SequenceFileAccess { Samples = SequenceFileFormat.Read(fileName) };
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return new SequenceFileAccess { IsError = true };
            }
        }
    }

    /// <summary>Makes sequence file writers.</summary>
    public static class SequenceFileWriterFactory
    {
        /// <summary>A writer for a sequence file; with openExisting the samples already in the file are loaded first.</summary>
        public static ISequenceFileWriter CreateSequenceFileWriter(string fileName, bool openExisting)
        {
            var writer = new SequenceFileWriter(fileName);
            if (openExisting && File.Exists(fileName))
            {
                writer.Samples.AddRange(SequenceFileFormat.Read(fileName));
            }
            return writer;
        }

        private sealed class SequenceFileWriter : ISequenceFileWriter
        {
            public SequenceFileWriter(string fileName)
            {
                FileName = fileName;
            }

            public string FileName { get; }

            public List<SampleInformation> Samples { get; } = new List<SampleInformation>();

            public bool Save()
            {
                try
                {
                    SequenceFileFormat.Write(FileName, Samples);
                    return true;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    return false;
                }
            }

            public void Dispose()
            {
            }
        }
    }
}
