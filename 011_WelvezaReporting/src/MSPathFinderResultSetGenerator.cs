/*
 * Reads tab-separated search-result files ending in _IcTda.tsv, plus their companion
 * _matching_ions.tsv files. GetAllEntryAccessions scans every result file under the input
 * directory and keeps rows that pass the matched-fragment and q-value filter. From those rows it
 * collects the distinct protein accessions found in the ProteinName column. Each file's header row
 * becomes a column-name-to-index map, and the row helpers (filter, scores, proteoform) find cells
 * through it, so the map must come from the same file as the row. Other helpers group matching
 * ions by search-hit id, map ion series letters, read a dynamic-mods block, and walk back through
 * scans to a given level.
 */
#nullable enable

using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Welveza.Biochemistry;
using Welveza.Proteomics;
using Welveza.SpectralProcessing;
using Welveza.Tools;

namespace Welveza.Reporting;

public class MSPathFinderResultSetGenerator : IResultSetGenerator
{
    /// <summary>
    /// Built once per generator and shared by every file task in GetAllEntryAccessions; the Regex
    /// match methods can be called from several threads at once.
    /// </summary>
    private readonly Regex _uniprotRegex = new(GetUniprotAccessionRegex());
    private readonly DirectoryInfo _inputDirectoryInfo;
    private readonly DirectoryInfo _outputDirectoryInfo;
    private readonly ParallelOptions _po;
    private readonly ICoreInformationProvider _provider;
    private readonly Func<string, IInstrumentDataFileReader> _createFileReader;
    /// <summary>
    /// HitPassesFilter drops rows with fewer matched fragments than this, or with a QValue above
    /// _fdrCutoff; the constructor defaults are 1 and 0.10.
    /// </summary>
    private readonly int _minimumMatchingFragments;
    private readonly double _fdrCutoff;
    private readonly bool _includeParameters;

    public MSPathFinderResultSetGenerator(DirectoryInfo inputDirectoryInfo, DirectoryInfo outputDirectoryInfo, ParallelOptions po, ICoreInformationProvider provider, Func<string, IInstrumentDataFileReader> createFileReader, int minimumMatchingFragments = 1, double fdrCutoff = 0.10, bool includeParameters = true)
    {
        _provider = provider;
        _includeParameters = includeParameters;

        _inputDirectoryInfo = inputDirectoryInfo;
        _outputDirectoryInfo = outputDirectoryInfo;
        _po = po;
        _createFileReader = createFileReader;
        _minimumMatchingFragments = minimumMatchingFragments;
        _fdrCutoff = fdrCutoff;
    }

    private const string ModificationSetId = "MSPathFinder";
    private const string ResultFileSuffix = "_IcTda.tsv";
    /// <summary>
    /// GetMatchingIonsDictionary builds the ion file name as the result file name without extension
    /// plus "_matching_ions.tsv", which yields exactly this suffix.
    /// </summary>
    private const string ResultFileMatchingIonsSuffix = "_IcTda_matching_ions.tsv";

    public async Task<IEnumerable<string>> GetAllEntryAccessions(CancellationToken cancellationToken, IProgress<double>? progress)
    {
        // The search is recursive, so result files in subfolders of the input directory are
        // included.
        var fileInfos = _inputDirectoryInfo.GetFiles("*" + ResultFileSuffix, SearchOption.AllDirectories);
        // Used only as a set: the keys are the accessions and the values stay null.
        var accessions = new System.Collections.Concurrent.ConcurrentDictionary<string, object?>();
        // After each file, progress is reported as the completed-file count divided by the total,
        // so 3 of 4 files reports 0.75.
        await TaskUtility.RunParallelOrSerialForEachAsync(fileInfos, _po, async (fileInfo, state) =>
        {
            // Once cancellation is requested, each remaining file returns at once without being
            // read.
            if (cancellationToken.IsCancellationRequested) return;
            Console.WriteLine("Process file: {0}", fileInfo.Name);
            var lines = await File.ReadAllLinesAsync(fileInfo.FullName);
            // The first line must be the header; data rows start at index 1.
            var headerMap = GetHeaderMap(lines[0]);

            for (var i = 1; i < lines.Length; ++i)
            {
                var cells = lines[i].Split('\t');

                if (!HitPassesFilter(cells, headerMap)) continue;

                // The pattern is not anchored, so the first accession-shaped substring anywhere in
                // the cell is taken; for "sp|P12345|NAME" group 1 is "P12345".
                var result = _uniprotRegex.Match(cells[headerMap["ProteinName"]]);

                if (!result.Success) continue;

                // TryAdd ignores an accession already added from another row or file.
                accessions.TryAdd(result.Groups[1].Value, null);
            }
        }, count => { progress?.Report((double)count / fileInfos.Length); }, cancellationToken);

        return accessions.Keys;
    }

    private Dictionary<int, Collection<IMatchingIon>> GetMatchingIonsDictionary(FileInfo fileInfo)
    {
        var baseFileName = Path.GetFileNameWithoutExtension(fileInfo.Name);

        if (fileInfo.DirectoryName == null)
        {
            throw new TopDownException("File " + fileInfo.Name + " must have a directory.");
        }

        // For "Sample_IcTda.tsv" the base name is "Sample_IcTda", giving
        // "Sample_IcTda_matching_ions.tsv" in the same folder.
        var ionsFileName = baseFileName + "_matching_ions.tsv";
        var ionsFileInfoPath = Path.Combine(fileInfo.DirectoryName, ionsFileName);

        Dictionary<int, Collection<IMatchingIon>> matchingIonDictionary = new();

        // A missing ion file is not an error; the method then returns an empty dictionary.
        if (File.Exists(ionsFileInfoPath))
        {
            using var ionReader = new StreamReader(ionsFileInfoPath);

            string? line = null;

            // skip the header
            _ = ionReader.ReadLine();
            // Columns 0, 1, 2, 3, 5, 6 and 7 are read by position; the Convert calls throw on
            // malformed cells and parse numbers with the current culture.
            while ((line = ionReader.ReadLine()) != null)
            {
                var cells = line.Split('\t');
                var searchHitId = Convert.ToInt32(cells[0]);
                var charge = Convert.ToInt32(cells[1]);
                var theoreticalMz = Convert.ToDouble(cells[2]);
                var observedMz = Convert.ToDouble(cells[3]);
                var series = cells[5];
                var ionNumber = Convert.ToInt32(cells[6]);
                var cleavageSiteIndex = Convert.ToInt32(cells[7]);

                var ionTypeId = GetIonTypeIdBySeriesName(series);
                MatchingIon ion = new(ionTypeId, observedMz, theoreticalMz, charge, ionNumber, cleavageSiteIndex, false, null);

                // Ions are grouped by search-hit id, and the first ion seen for an id creates its
                // collection.
                if (matchingIonDictionary.ContainsKey(searchHitId))
                {
                    matchingIonDictionary[searchHitId].Add(ion);
                }
                else
                {
                    matchingIonDictionary.Add(searchHitId, new Collection<IMatchingIon>());
                    matchingIonDictionary[searchHitId].Add(ion);
                }
            }
        }

        return matchingIonDictionary;
    }

    private Dictionary<string, int> GetHeaderMap(string headerLine)
    {
        Dictionary<string, int> columnNameToIndexMap = new();
        var cells = headerLine.Split('\t');
        for (var i = 0; i < cells.Length; i++)
        {
            // A repeated column name makes Dictionary.Add throw, so header names must be unique.
            columnNameToIndexMap.Add(cells[i], i);
        }

        return columnNameToIndexMap;
    }

    private string GetInstrumentDataFileName(FileInfo fileInfo)
    {
        // "Sample_IcTda.tsv" becomes "Sample.raw" (a bare name, no folder); any other file returns
        // its full path unchanged.
        if (fileInfo.Name.EndsWith(ResultFileSuffix))
        {
            return fileInfo.Name.Replace(ResultFileSuffix, ".raw");
        }

        return fileInfo.FullName;
    }

    private IScoreType[] GetScoreTypes()
    {
        // The order here must match the order of values in GetScores, index by index.
        return new IScoreType[]
        {
            new ScoreType("MatchedFragments", "Number of Matched Fragments", "mspathfinder_MatchedFragments", "n0", 1, 100, false, ScoreDirection.MoreIsBetter),
            new ScoreType("Probability", "Probability", "mspathfinder_Probability", "g4", 0, 1, true, ScoreDirection.MoreIsBetter),
            new ScoreType("SpecEValue", "SpecEValue", "mspathfinder_SpecEValue", "g2", 1E-8, 1E-100, true, ScoreDirection.LowerIsBetter),
            new ScoreType("Evalue", "Evalue", "mspathfinder_eValue", "g2", 1E-8, 1E-100, true, ScoreDirection.LowerIsBetter),
            new ScoreType("PepQValue", "PepQValue", "mspathfinder_PepQValue", "g2", 1E-1, 1E-100, true, ScoreDirection.LowerIsBetter),
        };
    }

    private double[] GetScores(string[] line, Dictionary<string, int> headerMap)
    {
        // Each column is looked up by header name, so a missing column throws
        // KeyNotFoundException.
        return new[]
        {
            line[headerMap["#MatchedFragments"]].GetSafe(0.0),
            line[headerMap["Probability"]].GetSafe(0.0),
            line[headerMap["SpecEValue"]].GetSafe(0.0),
            line[headerMap["EValue"]].GetSafe(0.0),
            line[headerMap["PepQValue"]].GetSafe(0.0),
        };
    }

    private IChemicalProteoform GetProteoform(string[] cells, Dictionary<string, int> headerMap)
    {
        // Quotes and backslashes are stripped before the comma split; an empty cell yields one
        // empty entry, which matches no rule below and is skipped.
        var modifications = cells[headerMap["Modifications"]].Replace("\"", string.Empty).Replace("\\", string.Empty).Split(',').ToList();
        IModificationIdentifier? ntmod = null;

        // "Acetyl 0" is taken as the N-terminal modification and removed, so the loop below never
        // treats it as a residue modification.
        if (modifications.Any(x => x == "Acetyl 0"))
        {
            ntmod = new ModificationIdentifier("PSI-MOD", 1458);
            modifications.RemoveAll(x => x == "Acetyl 0");
        }

        ChemicalProteoform newProteoform = new(cells[headerMap["Sequence"]])
        {
            NTerminalModification = ntmod
        };

        foreach (var mod in modifications)
        {
            var parse = mod.Split(' ');
            if (parse[0] == "Dehydro")
            {
                // The position in the file is 1-based: "Dehydro 5" puts the modification at
                // residue index 4; names other than Dehydro and Oxidation are ignored.
                newProteoform.AddModification(Convert.ToInt32(parse[1]) - 1, new ModificationIdentifier("PSI-MOD", 798));
            }
            else if (parse[0] == "Oxidation")
            {
                newProteoform.AddModification(Convert.ToInt32(parse[1]) - 1, new ModificationIdentifier("PSI-MOD", 719));
            }
        }

        return newProteoform;
    }

    private bool HitPassesFilter(string[] line, Dictionary<string, int> headerMap)
    {
        // With the defaults, a row with 3 fragments and QValue 0.10 passes (0.10 is not above
        // 0.10), while QValue 0.11 fails.
        if (line[headerMap["#MatchedFragments"]].GetSafe(0.0) < _minimumMatchingFragments) return false;
        if (line[headerMap["QValue"]].GetSafe(0.0) > _fdrCutoff) return false;

        return true;
    }

    private ICollection<DynamicModification> ParseModifications(string filePath)
    {
        List<DynamicModification> knownModifications = new List<DynamicModification>();
        bool foundDynamicModificationsBlock = false;
        foreach (var text in File.ReadAllLines(filePath))
        {
            if (string.IsNullOrEmpty(text))
            {
                continue;
            }

            // Only the lines after this marker are parsed; everything before it is skipped.
            if (text.Contains("# Dynamic mods"))
            {
                foundDynamicModificationsBlock = true;
            }
            else if (foundDynamicModificationsBlock)
            {
                var textToUse = text;
                if (text.Contains("#"))
                {
                    // Text from the first '#' onward is an inline comment and is removed before
                    // splitting.
                    textToUse = text.Substring(0, text.IndexOf("#"));
                }
                var parts = textToUse.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Each non-empty line after the marker must keep at least five comma-separated
                // fields before any '#', or the indexing throws.
                knownModifications.Add(new DynamicModification() { Formula = parts[0].Trim(), TargetAminoAcid = parts[1].Trim(), Type = parts[2].Trim(), Location = parts[3].Trim(), Name = parts[4].Trim() });
            }
        }

        return knownModifications;
    }

    private string GetIonTypeIdBySeriesName(string series)
    {
        switch (series)
        {
            case "b": return "B";
            case "y": return "Y";
            case "c": return "C";
            // Series "z" maps to "Zdot", not "Z"; an unknown letter throws
            // ArgumentOutOfRangeException.
            case "z": return "Zdot";
            case "a": return "A";
            case "x": return "X";
            default: throw new ArgumentOutOfRangeException("Ion Series Not Found");
        }
    }

    private class DynamicModification
    {
        public string Formula { get; set; }
        public string TargetAminoAcid { get; set; }
        public string Type { get; set; }
        public string Location { get; set; }
        public string Name { get; set; }
    }

    private static string GetUniprotAccessionRegex()
    {
        // The first alternative matches six characters starting with O, P or Q; the second starts
        // with A–N or R–Z and repeats its block once or twice, giving 6 or 10 characters.
        return "([OPQ][0-9][A-Z0-9]{3}[0-9]|[A-NR-Z][0-9](?:[A-Z][A-Z0-9]{2}[0-9]){1,2})";
    }

    private async Task<IScanInfo> FindPreviousScanInfoWithLevel(IInstrumentDataFileReader reader, int startIndex, int level)
    {
        var minScanNumber = reader.FirstScanNumber;

        // The loop examines scans down to FirstScanNumber, and throws when none has the level.
        for (var scanNumber = startIndex - 1; scanNumber >= minScanNumber; scanNumber--)
        {
            // Scans are examined one at a time from just below startIndex, so the nearest earlier
            // scan with the level wins: from 105, a level-1 scan at 103 is returned even if 104 is
            // level 2.
            var precursorScanInfo = await reader.GetScanInfo(scanNumber);
            if (precursorScanInfo.Level == level)
            {
                return precursorScanInfo;
            }
        }

        throw new TopDownException("Couldn't find previous scan.");
    }

    /// <summary>
    /// This is a substring test, not a suffix test; "_IcTda_matching_ions.tsv" does not contain
    /// "_IcTda.tsv", so ion files are not accepted.
    /// </summary>
    public bool CanHandleResultFile(string resultFileName) { return resultFileName.Contains(ResultFileSuffix); }
}
