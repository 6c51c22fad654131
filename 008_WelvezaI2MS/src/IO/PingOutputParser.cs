/*
 * Reads tab- or comma-separated ion tables from each file in a directory matching
 * Extracted_Stori*.csv and lazily yields one PingOutputIon per data row that passes R², lifetime
 * and slope thresholds. The header's column count picks a name-to-index layout from columnMap.
 * Columns 0, 1, 3 and 4 are read at fixed positions in both layouts. Filtering uses double.Parse,
 * while stored values go through Utility.GetSafe.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Welveza.Tools;

namespace Welveza.I2MS.IO;

public class PingOutputParser
{
    /// <summary>
    /// Keys are header column counts and values map field names to zero-based column indices; only
    /// the 26-column layout carries frequency-correction columns.
    /// </summary>
    private Dictionary<int, Dictionary<string, int>> columnMap = new()
    {

        //attempt to support racehorse output files
        //this list must be updated if things in the headers change
        {
            26,
            new Dictionary<string, int>()
            {
                { "SegNum", 10 },
                { "Slope", 11 },
                { "SlopeR2", 12 },
                { "TOB", 13 },
                { "TOD", 14 },
                { "FC Low Mz", 17 },
                { "FC High Mz", 18 }
            }
        },

        //this is the ping output format
        {
            9,
            new Dictionary<string, int>()
            {
                { "SegNum", 2 },
                { "Slope", 5 },
                { "SlopeR2", 6 },
                { "TOB", 7 },
                { "TOD", 8 }
            }
        }
    };

    /// <summary>
    /// Iterator: no file is opened until enumeration starts, and rows with SlopeR2, lifetime or
    /// Slope below the given minimums are skipped.
    /// </summary>
    public IEnumerable<ISingleIon> ParseDirectory(DirectoryInfo directoryInfo, double rSquared, double minTimeOfDeath, double minSlope)
    {
        char separator = '\t';

        foreach (var file in directoryInfo.GetFiles("Extracted_Stori*.csv"))
        {
            using var reader = new StreamReader(File.OpenRead(file.FullName));
            var headerLine = reader.ReadLine();
            if (headerLine == null) continue;

            // The separator is chosen per file, so one directory may mix tab and comma files.
            if (headerLine.Contains('\t'))
            {
                separator = '\t';
            }
            else
            {
                separator = ',';
            }

            var headerColumns = headerLine.Split(separator).Length;
            // A header count other than 26 or 9 makes the indexer throw KeyNotFoundException.
            var map = columnMap[headerColumns];

            while (!reader.EndOfStream)
            {
                var curLine = reader.ReadLine();
                if (curLine == null) continue;
                var columns = curLine.Split(separator);
                if (double.Parse(columns[map["SlopeR2"]], CultureInfo.InvariantCulture) < rSquared) continue;
                // Lifetime is TOD minus TOB, e.g. TOB 0.2 and TOD 1.5 give 1.3, kept when
                // minTimeOfDeath is at most 1.3.
                if (double.Parse(columns[map["TOD"]], CultureInfo.InvariantCulture) - double.Parse(columns[map["TOB"]], CultureInfo.InvariantCulture) < minTimeOfDeath) continue;
                if (double.Parse(columns[map["Slope"]], CultureInfo.InvariantCulture) < minSlope) continue;

                // Without FC columns the distance is 0, and a zero distance is stored as null
                // below.
                var freqCorrectDist = map.ContainsKey("FC High Mz") ? Utility.GetSafe<double>(columns[map["FC High Mz"]]) - Utility.GetSafe<double>(columns[map["FC Low Mz"]]) : 0;

                var parsedIon = new PingOutputIon
                {
                    ScanNumber = Utility.GetSafe<int>(columns[0]),
                    IonNumber = Utility.GetSafe<int>(columns[1]),
                    SegmentNumber = Utility.GetSafe<int>(columns[map["SegNum"]]),
                    Mz = Utility.GetSafe<double>(columns[3]),
                    Frequency = Utility.GetSafe<double>(columns[4]),
                    Slope = Utility.GetSafe<double>(columns[map["Slope"]]),
                    RSquared = Utility.GetSafe<double>(columns[map["SlopeR2"]]),
                    TimeOfBirth = Utility.GetSafe<double>(columns[map["TOB"]]),
                    TimeOfDeath = Utility.GetSafe<double>(columns[map["TOD"]]),
                    FrequencyCorrectionMzDistance = freqCorrectDist == 0 ? null : freqCorrectDist
                };

                yield return parsedIon;
            }
        }
    }
}
