/*
 * Reads msalign text, from a file or a string, into MsalignTarget objects. Both public entry
 * points hand a TextReader to ParseAux, which walks the lines in order and holds the current
 * block's fields in local variables. BEGIN IONS clears those fields, KEY=value lines set them and
 * other lines become fragment peaks. END IONS checks the required fields and emits one target.
 * Missing fields or a bad SCANS= value raise TopDownException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Welveza.IO.Msalign;
using Welveza.Search;

namespace Welveza.IO;

public class MsalignReader
{
    #region Public Methods

    /// <summary>
    /// The await keeps the stream and reader open until ParseAux finishes; both are disposed when
    /// the method returns.
    /// </summary>
    public async Task<IEnumerable<ITarget>> Parse(string path)
    {
        using FileStream fs = File.OpenRead(path);
        using StreamReader reader = new(fs);
        return await ParseAux(reader);
    }

    public async Task<IEnumerable<ITarget>> ParseText(string text)
    {
        using StringReader reader = new(text);
        return await ParseAux(reader);
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Returns the targets in file order. A block whose END IONS line is missing produces no
    /// target. Lines that start with '#' and empty lines are skipped.
    /// </summary>
    private async Task<IEnumerable<ITarget>> ParseAux(TextReader reader)
    {
        List<MsalignTarget> targets = [];

        // These hold the fields of the block being read. BEGIN IONS resets them, so values from
        // one block do not leak into the next.
        string fragmentationMethodId = string.Empty;
        string filename = string.Empty;
        int? targetId = null;
        int? precursorId = null;
        int? fractionId = null;
        int? level = null;
        int? precursorCharge = null;
        double? fragmentSetRetentionTime = null;
        double? precursorMz = null;
        double? precursorMass = null;
        double? precursorIntensity = null;
        ICollection<int>? precursorScans = null;
        ICollection<int>? fragmentScans = null;
        List<Tuple<double, double, int>>? fragments = null;

        string? line;

        while ((line = await reader.ReadLineAsync()) != null)
        {
            if (!line.StartsWith('#') && !string.IsNullOrEmpty(line))
            {
                // Used by the KEY=value branches. items[1] is the text between the first and
                // second '='. Peak lines are split again on tabs below.
                string[] items = line.Split('=');

                if (line.StartsWith("END IONS"))
                {
                    // Every field except filename and fragments must have been seen by now.
                    // filename may stay empty, and a block with no peak lines gets an empty
                    // fragment list.
                    if (!precursorMass.HasValue ||
                        !precursorIntensity.HasValue ||
                        !precursorCharge.HasValue ||
                        !precursorMz.HasValue ||
                        !precursorId.HasValue ||
                        string.IsNullOrEmpty(fragmentationMethodId) ||
                        fragmentScans == null ||
                        !fragmentSetRetentionTime.HasValue ||
                        !targetId.HasValue ||
                        !fractionId.HasValue ||
                        precursorScans == null ||
                        !level.HasValue)
                    {
                        // Collects one message per missing field so a single exception reports
                        // them all, joined by commas, for example "Precursor Mass is null, Level
                        // is null".
                        List<string> error = [];

                        if (!targetId.HasValue)
                            error.Add("Target Id is null");

                        if (!fractionId.HasValue)
                            error.Add("Fraction Id is null");

                        if (!precursorId.HasValue)
                            error.Add("Precursor Id is null");

                        if (precursorScans == null)
                            error.Add("Precursor Scans is null");

                        if (!precursorMass.HasValue)
                            error.Add("Precursor Mass is null");

                        if (!precursorIntensity.HasValue)
                            error.Add("Precursor Intensity is null");

                        if (!precursorCharge.HasValue)
                            error.Add("Precursor Charge is null");

                        if (!precursorMz.HasValue)
                            error.Add("Precursor Mz is null");

                        if (string.IsNullOrEmpty(fragmentationMethodId))
                            error.Add("Fragmentation Method Id is missing");

                        if (fragmentScans == null)
                            error.Add("Fragment Scans is null");

                        if (!fragmentSetRetentionTime.HasValue)
                            error.Add("Fragment Set Retention Time is null");

                        if (!level.HasValue)
                            error.Add("Level is null");
                        
                        throw new TopDownException(string.Join(", ", error));
                    }

                    // fragmentSetRetentionTime, level and precursorId are passed as nullable
                    // values while the others are unwrapped; the check above guarantees that all
                    // of them are set.
                    targets.Add(
                        new MsalignTarget(
                            targetId.Value,
                            fractionId.Value,
                            filename,
                            fragmentScans,
                            fragmentSetRetentionTime,
                            level,
                            fragmentationMethodId,
                            precursorId,
                            precursorScans,
                            precursorMz.Value,
                            precursorCharge.Value,
                            precursorMass.Value,
                            precursorIntensity.Value,
                            fragments ?? []));
                }
                else if (line.StartsWith("BEGIN IONS"))
                {
                    filename = string.Empty;
                    targetId = null;
                    precursorId = null;
                    precursorScans = null;
                    precursorMz = null;
                    precursorCharge = null;
                    precursorMass = null;
                    precursorIntensity = null;
                    fractionId = null;
                    fragmentSetRetentionTime = null;
                    fragments = null;
                    fragmentScans = null;
                    fragmentationMethodId = string.Empty;
                    level = null;
                }
                else if (line.StartsWith("SCANS="))
                {
                    // SCANS= only takes effect when the block has no fragment scan list yet. A
                    // FRAGMENT_SCANS= line seen earlier therefore wins, and a later one replaces
                    // this value.
                    try
                    {
                        fragmentScans ??=
                        [
                            Convert.ToInt32(items[1]),
                        ];
                    }
                    catch(FormatException e) 
                    {
                        // A non-numeric value lands here. An overflowing value, which raises
                        // OverflowException, falls through to the general handler below.
                        throw new TopDownException("FormatException parsing MS2 Scans" + items[1] + "." + e.Message, e);
                    }
                    catch(Exception e)
                    {
                        throw new TopDownException("Exception parsing MS2 Scans" + items[1] + "." + e.Message, e);
                    }
                }
                else if (line.StartsWith("FRAGMENT_SCANS="))
                {
                    // Takes a tab-separated list and replaces any scans already stored for this
                    // block.
                    fragmentScans = ParseScanNumbers(fragmentScans, items[1]);
                }
                else if (line.StartsWith("RETENTION_TIME="))
                {
                    fragmentSetRetentionTime = Convert.ToDouble(items[1], CultureInfo.InvariantCulture);
                }
                else if (line.StartsWith("ACTIVATION="))
                {
                    fragmentationMethodId = items[1];
                }
                else if (line.StartsWith("MS_ONE_ID="))
                {
                    // Unlike the SCANS= branch, conversion errors in this and the other numeric
                    // branches propagate as the raw FormatException or OverflowException.
                    precursorId = Convert.ToInt32(items[1]);
                }
                else if (line.StartsWith("ID="))
                {
                    // "MS_ONE_ID=" does not start with "ID=", so the two keys cannot be mistaken
                    // for each other.
                    targetId = Convert.ToInt32(items[1]);
                }
                else if (line.StartsWith("MS_ONE_SCAN="))
                {
                    // Follows the same rule as SCANS=: it is ignored when PRECURSOR_SCANS= has
                    // already filled the list.
                    precursorScans ??=
                    [
                        Convert.ToInt32(items[1]),
                    ];
                }
                else if (line.StartsWith("PRECURSOR_SCANS="))
                {
                    precursorScans = ParseScanNumbers(precursorScans, items[1]);
                }
                else if (line.StartsWith("PRECURSOR_MZ="))
                {
                    precursorMz = Convert.ToDouble(items[1], CultureInfo.InvariantCulture);
                }
                else if (line.StartsWith("PRECURSOR_CHARGE="))
                {
                    precursorCharge = Convert.ToInt32(items[1]);
                }
                else if (line.StartsWith("PRECURSOR_MASS="))
                {
                    precursorMass = Convert.ToDouble(items[1], CultureInfo.InvariantCulture);
                }
                else if (line.StartsWith("PRECURSOR_INTENSITY="))
                {
                    precursorIntensity = Convert.ToDouble(items[1], CultureInfo.InvariantCulture);
                }
                else if (line.StartsWith("FRACTION_ID="))
                {
                    fractionId = Convert.ToInt32(items[1]);
                }
                else if (line.StartsWith("FILE_NAME="))
                {
                    filename = items[1];
                }
                else if (line.StartsWith("LEVEL="))
                {
                    level = Convert.ToInt32(items[1]);
                }
                else
                {
                    // Any other line is read as a peak with tab-separated m/z, abundance and
                    // charge; "1234.5\t100.0\t2" gives (1234.5, 100.0, 2). A line with fewer than
                    // three columns throws IndexOutOfRangeException.
                    fragments ??= [];

                    string[] items2 = line.Split('\t');

                    // Convert uses the invariant culture, so the decimal separator is always a dot.
                    double mz = Convert.ToDouble(items2[0], CultureInfo.InvariantCulture);
                    double abundance = Convert.ToDouble(items2[1], CultureInfo.InvariantCulture);
                    int charge = Convert.ToInt32(items2[2]);
                    fragments.Add(new Tuple<double, double, int>(mz, abundance, charge));
                }
            }
        }

        return targets;
    }

    /// <summary>
    /// Clears and refills an existing collection, so a repeated key replaces the earlier scan
    /// numbers instead of appending to them. "101\t102" yields [101, 102]. An empty value reaches
    /// Convert.ToInt32("") and throws FormatException.
    /// </summary>
    private static ICollection<int> ParseScanNumbers(ICollection<int>? scans, string scanNumbers)
    {
        if (scans == null)
        {
            scans = [];
        }
        else
        {
            scans.Clear();
        }

        string[] scanNRaw = scanNumbers.Split('\t');

        foreach (string scanN in scanNRaw)
        {
            scans.Add(Convert.ToInt32(scanN));
        }

        return scans;
    }

    #endregion Private Methods
}
