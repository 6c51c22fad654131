/*
 * Reads search results from SQLite result files matching *.pufdb under the input directory and
 * turns them into named result sets of forward and decoy hits, along with the data file paths
 * those files reference. Generate walks the files one at a time inside a single transaction on the
 * report database. For each file, GetResultSets loads each kept hit's proteoform through the
 * shared loader and merges result sets that share a search name across files. GetMinimalHits
 * streams hits in an order that lets GetHitsFromQuery keep only the lowest-ProbabilityScore row
 * per target, search and decoy flag, after the fragment-count filters. ConvertWrappersToHits later
 * reopens one result file and attaches scores, scan numbers and matched ions to hits chosen by hit
 * id, with the scores in the same order as the score types from GetScoreInfo.
 */
using System.Collections.Concurrent;
using System.Text.Json;

using SQLite;

using Welveza.Search;
using Welveza.Proteomics;
using TopDownProteomics.Chemistry;
using Welveza.Biochemistry;
using Welveza.Tools;
using System.Linq.Expressions;

namespace Welveza.Reporting;

public class PufDbResultSetGenerator : IResultSetGenerator
{
    #region Constructors
    /// <summary>
    /// Root that is searched recursively for result files; ConvertWrappersToHits also resolves a
    /// bare result file name against it.
    /// </summary>
    protected readonly DirectoryInfo _inputDirectoryInfo;
    /// <summary>
    /// Used only as a fallback location when a data file's stored path does not exist; see
    /// GetDataFilePaths.
    /// </summary>
    protected readonly DirectoryInfo _outputDirectoryInfo;
    /// <summary>
    /// Passed to the parallel-or-serial helper in GetAllEntryAccessions, while Generate loops over
    /// files serially regardless of these options.
    /// </summary>
    protected readonly ParallelOptions _po;

    /// <summary>
    /// A hit is skipped in GetHitsFromQuery when its target has fewer fragments than this, summed
    /// over all of the target's fragment sets.
    /// </summary>
    protected readonly int _minimumFragmentsPerTarget;
    /// <summary>
    /// Interpolated into the hit query's where clause, so hits with fewer matched theoretical
    /// fragments are never read from the database.
    /// </summary>
    protected readonly int _minimumMatchingFragments;
    /// <summary>
    /// A hit counts as characterized when its CScore is at or above this value; with the default of
    /// 40, a CScore of 40 is characterized and 39.9 is not.
    /// </summary>
    protected readonly double _cScoreCharacterizationCutoff;

    /// <summary>
    /// Only stores its arguments; nothing is opened or validated until a method runs.
    /// </summary>
    public PufDbResultSetGenerator(DirectoryInfo inputDirectoryInfo, DirectoryInfo outputDirectoryInfo, ParallelOptions po, int minimumFragmentsPerTarget, int minimumMatchingFragments = 1, double cScoreCharacterizationCutoff = 40)
    {
        _inputDirectoryInfo = inputDirectoryInfo;
        _outputDirectoryInfo = outputDirectoryInfo;
        _po = po;
        _minimumFragmentsPerTarget = minimumFragmentsPerTarget;
        _minimumMatchingFragments = minimumMatchingFragments;
        _cScoreCharacterizationCutoff = cScoreCharacterizationCutoff;
    }
    #endregion Constructors

    #region Methods
    /// <summary>
    /// CanHandleResultFile also uses this pattern, dropping the leading asterisk to get the
    /// extension text.
    /// </summary>
    public string FileSearchPattern => "*.pufdb";
    public async Task<IEnumerable<string>> GetAllEntryAccessions()
    {
        // Convenience overload with no cancellation and no progress reporting.
        return await GetAllEntryAccessions(CancellationToken.None, null);
    }
    /// <summary>
    /// Collects the distinct entry accession numbers across every result file under the input
    /// directory.
    /// </summary>
    public async Task<IEnumerable<string>> GetAllEntryAccessions(CancellationToken cancellationToken, IProgress<double> progress)
    {
        string sql = "select e.AccessionNumber as AccessionNumber from Entry e;";
        FileInfo[] fileInfos = _inputDirectoryInfo.GetFiles(FileSearchPattern, SearchOption.AllDirectories);

        // Acts as a concurrent set: only the keys matter, so an accession found in several files
        // appears once.
        ConcurrentDictionary<string, object> accessions = new ConcurrentDictionary<string, object>();

        // Depending on _po, files may be read in parallel; the progress callback gets the count c
        // of finished files and reports it as a fraction, e.g. 3 of 12 files gives 0.25.
        await TaskUtility.RunParallelOrSerialForEachAsync(fileInfos, _po, async (fileInfo, state) =>
        {
            // On cancellation the remaining files are skipped rather than throwing, so the
            // accessions gathered so far are still returned.
            if (cancellationToken.IsCancellationRequested) { return; }

            Console.WriteLine("Process file: {0}", fileInfo.Name);
            SQLiteAsyncConnection conn = new SQLiteAsyncConnection(fileInfo.FullName, true);

            foreach (EntryDto dto in await conn.QueryAsync<EntryDto>(sql))
            {
                // Entries without an accession are skipped, because a ConcurrentDictionary cannot
                // take a null key.
                if (dto.AccessionNumber == null) { continue; }
                accessions.TryAdd(dto.AccessionNumber, null);
            }
        }, c =>
        {
            progress?.Report((double)c / fileInfos.Length);
        }, cancellationToken);

        return accessions.Keys;
    }
    public async Task<IResultSetGeneratorOutput> Generate(IAccessionMapper mapper)
    {
        // Passes no fragment filter, an empty report path, no cancellation and no progress.
        return await Generate(mapper, null, string.Empty, CancellationToken.None, null);
    }

    public async Task<IResultSetGeneratorOutput> Generate(IAccessionMapper mapper, Func<string, int> matchingFragmentFilter, string tdReportPath, CancellationToken cancellationToken, IProgress<double> progress, bool useEmpiricalPScoreForFDR = false)
    {
        // Used as a concurrent set of data file paths; only the keys are returned.
        ConcurrentDictionary<string, bool> filePaths = new ConcurrentDictionary<string, bool>();
        ConcurrentDictionary<string, IResultSet> resultSets = new ConcurrentDictionary<string, IResultSet>();

        // A one-element array gives Interlocked.Increment a storage location to update, and that
        // count drives progress.
        int[] progressArray = new int[1];

        FileInfo[] fileInfos = _inputDirectoryInfo.GetFiles(FileSearchPattern, SearchOption.AllDirectories);

        // The report database receives the loaded proteoforms. Because every file is handled
        // inside one transaction, an exception from any file rolls back all of the loader's
        // writes.
        SQLiteAsyncConnection topDownConn = new SQLiteAsyncConnection(tdReportPath, true);
        await topDownConn.RunInTransactionAsync(conn =>
        {
            SQLiteProteoformLoader proteoformLoader = new SQLiteProteoformLoader(conn);

            // Files are processed one after another, since the loader shares the transaction's
            // single connection.
            foreach (FileInfo fileInfo in fileInfos)
            {
                // Cancellation stops before the next file, and the result sets built so far are
                // still returned.
                if (cancellationToken.IsCancellationRequested) { break; }

                Console.WriteLine("Process file: {0}", fileInfo.Name);

                using SQLiteConnection sqliteConn = new SQLiteConnection(fileInfo.FullName, true);
                // Paths found by GetDataFilePaths are deduplicated across all result files.
                foreach (string dataFilePath in GetDataFilePaths(sqliteConn))
                {
                    filePaths.TryAdd(dataFilePath, false);
                }

                // GetResultSets can return several sets per file, one for each search name in that
                // file.
                foreach (IResultSet resultSet in GetResultSets(sqliteConn, matchingFragmentFilter, useEmpiricalPScoreForFDR, proteoformLoader))
                {
                    // Sets are merged by search name: the first file that produces a name supplies
                    // the object, and later files append their forward and decoy hits to it.
                    if (!resultSets.ContainsKey(resultSet.Name))
                    {
                        resultSets.TryAdd(resultSet.Name, resultSet);
                    }
                    else
                    {
                        IResultSet oldResultSet = resultSets[resultSet.Name];
                        oldResultSet.ForwardHits.AddRange(resultSet.ForwardHits);
                        oldResultSet.DecoyHits.AddRange(resultSet.DecoyHits);

                        // A later set's parameters are appended only when the first set already
                        // has a parameter list; otherwise they are dropped.
                        if (resultSet.Parameters != null)
                        {
                            oldResultSet.Parameters?.AddRange(resultSet.Parameters);
                        }
                    }
                }

                Interlocked.Increment(ref progressArray[0]);
                progress?.Report((double)progressArray[0] / fileInfos.Length);
            }
        });

        return new ResultSetGeneratorOutput(resultSets.Values, filePaths.Keys);
    }

    /// <summary>
    /// Groups one file's hits by search name into a forward list (Item1) and a decoy list (Item2).
    /// Each hit's proteoform is loaded into the report database so that its hit hash carries the
    /// loader's ids.
    /// </summary>
    private IEnumerable<IResultSet> GetResultSets(SQLiteConnection conn, Func<string, int> matchingFragmentFilter, bool useEmpiricalPScoreForFDR, SQLiteProteoformLoader proteoformLoader)
    {
        Dictionary<string, Tuple<List<IHitHash>, List<IHitHash>>> hits = new Dictionary<string, Tuple<List<IHitHash>, List<IHitHash>>>();

        foreach (SearchNameHitHashPair pair in GetMinimalHits(conn, matchingFragmentFilter, useEmpiricalPScoreForFDR))
        {
            // Every streamed hit is loaded, decoy or not, because its hash needs the chemical,
            // biological, isoform and entry ids from the load state.
            ProteoformLoadState proteoformLoadState = proteoformLoader.LoadChemicalProteoform(pair.Proteoform, false);

            // The pair of lists for a search name is created when its first hit arrives, so only
            // search names that have hits produce a result set.
            if (!hits.ContainsKey(pair.SearchName)) { hits.Add(pair.SearchName, Tuple.Create(new List<IHitHash>(), new List<IHitHash>())); }
            Tuple<List<IHitHash>, List<IHitHash>> resultHits = hits[pair.SearchName];

            IHitHash hitHash = HitHash.CreateFromProteoformLoadState(proteoformLoadState, pair.ScoreForDecoy, pair.IsCharacterized, pair.DataFileName, pair.ResultFileName, pair.HitId);
            if (!pair.IsDecoy)
            {
                resultHits.Item1.Add(hitHash);
            }
            else
            {
                resultHits.Item2.Add(hitHash);
            }
        }

        List<IResultSet> resultSets = new List<IResultSet>();
        foreach (string searchName in hits.Keys)
        {
            // The visibility flags come from queries over the whole file, so every search name in
            // one file gets the same flags; for example, a file with no positive EmpiricalPScore
            // hides the Empirical P-score column in all of its result sets.
            ScoreInfo scoreInfo = GetScoreInfo(HasEmpiricalPScore(conn), HasProteoformLevel(conn));
            Tuple<List<IHitHash>, List<IHitHash>> indexedHitHashList = hits[searchName];
            // The argument after the decoy list is false only for the search name that
            // IsDeltaMSearch matches.
            resultSets.Add(new ResultSet(searchName, true, indexedHitHashList.Item1, indexedHitHashList.Item2, !IsDeltaMSearch(searchName),
                scoreInfo.ScoreTypes, scoreInfo.DefaultScoreIndex, scoreInfo.DecoyScoreIndex, scoreInfo.ScoreVisibilityFlags));
        }

        return resultSets;
    }

    /// <summary>
    /// Carries what GetResultSets needs for one hit: the grouping keys, the score and flags stored
    /// in the hit hash, and the proteoform to load.
    /// </summary>
    protected record SearchNameHitHashPair(string SearchName, bool IsDecoy, double ScoreForDecoy, bool IsCharacterized, string DataFileName, string ResultFileName, int HitId, IResultChemicalProteoform Proteoform);
    /// <summary>
    /// Streams hits lazily: the fragment totals and the feature map are read once up front, then
    /// each hit from the deferred query becomes a pair.
    /// </summary>
    protected IEnumerable<SearchNameHitHashPair> GetMinimalHits(SQLiteConnection conn, Func<string, int> matchingFragmentFilter, bool useEmpiricalPScoreForFDR)
    {
        bool proteoformLevelExists = conn.GetTableInfo("Hit").Any(x => x.Name == "ProteoformLevel");

        // Rows are ordered by target, search, decoy flag and then ascending ProbabilityScore, so
        // the first row of each group has the lowest P-score. GetHitsFromQuery depends on this
        // order to pick one hit per group.
        string sql = $@"
select t.Id as TargetId, 
       p.Sequence as ProteoformSequence,
       p.ModificationHash,
       p.NTerminalModificationSetId, 
       p.NTerminalModificationId,
       p.CTerminalModificationSetId, 
       p.CTerminalModificationId,
       i.AccessionNumber AS IsoformAccession, 
       e.AccessionNumber AS EntryAccession,
       h.IsDecoy,
       h.ProbabilityScore,
       h.EmpiricalPScore,
       s.Id as ProcessingRunId,
       s.Name as ProcessingRunDescription,
       e.Description as EntryDesc,
       bio.StartIndex,
       bio.EndIndex,
       h.CScore,
       p.MonoisotopicMass,
       p.AverageMass,
       bio.Id as BiologicalProteoformId,
       h.Id as FragmentCoverageId,
       f.Name as FileName,
       i.Description as IsoformDescription,
       i.Sequence as IsoformSequence,
       e.TaxonId,
       h.MatchedTheoreticalFragmentsCount,
       h.Id as HitId
from Hit h
inner join ChemicalProteoform p on p.Id = h.ChemicalProteoformId
inner join BiologicalProteoform bio on bio.ChemicalProteoformId = p.Id
inner join Isoform i on i.Id = bio.IsoformId
inner join Entry e on e.Id = i.EntryId
inner join SearchInstance si on si.Id = h.SearchInstanceId
inner join Search s on s.Id = si.SearchId
inner join Target t on t.Id = si.TargetId
inner join DataFile f on f.Id = t.DataFileId
where h.MatchedTheoreticalFragmentsCount >= {_minimumMatchingFragments}
order by t.Id, s.Id, h.IsDecoy, h.ProbabilityScore;";
        // Both lookups are built before the deferred query is enumerated, so GetHitsFromQuery can
        // read them by key for each row.
        Dictionary<int, int> totalFragments = GetTotalIonsByTarget(conn);
        Dictionary<int, ICollection<IProteinFeature>> appliedSequenceFeatures = GetAppliedSequenceFeatures(conn);
        foreach (MinimalHit hit in GetHitsFromQuery(conn.DeferredQuery<MinimalHitBean>(sql), matchingFragmentFilter, totalFragments, appliedSequenceFeatures, useEmpiricalPScoreForFDR))
        {
            // Many hits share one data file and one result database, so interning keeps a single
            // string instance per name across all hit hashes.
            string interedFileName = string.Intern(hit.DataFileName);
            // The result file name stored in each hit hash is this connection's database path.
            string internedResultFileName = string.Intern(conn.DatabasePath);
            yield return new SearchNameHitHashPair(hit.SearchName, hit.IsDecoy, hit.ScoreForDecoy, hit.IsCharacterized, interedFileName, internedResultFileName, hit.HitId, hit);
        }
    }

    /// <summary>
    /// Counts fragments per target across all of its fragment sets; because of the inner joins, a
    /// target with no fragment set gets no entry.
    /// </summary>
    private Dictionary<int, int> GetTotalIonsByTarget(SQLiteConnection conn)
    {
        Dictionary<int, int> totalFragmentMap = new Dictionary<int, int>();

        string sql = @"
select t.Id as TargetId,
       count(*) as TotalFragments
from Target t
inner join FragmentSet s on s.TargetId = t.Id
inner join Fragment f on f.FragmentSetId = s.Id
group by t.Id;";
        // Group by t.Id yields one row per target, so Add never sees a repeated key.
        foreach (FragmentCoverageIdDto dto in conn.Query<FragmentCoverageIdDto>(sql))
        {
            totalFragmentMap.Add(dto.TargetId, dto.TotalFragments);
        }

        return totalFragmentMap;
    }

    private class FragmentCoverageIdDto
    {
        public int TargetId { get; set; }
        public int TotalFragments { get; set; }
    }

    /// <summary>
    /// Builds the applied sequence features for each biological proteoform id, keeping only
    /// endogenous cleavages, SNPs and indels.
    /// </summary>
    private Dictionary<int, ICollection<IProteinFeature>> GetAppliedSequenceFeatures(SQLiteConnection conn)
    {
        Dictionary<int, ICollection<IProteinFeature>> map = new Dictionary<int, ICollection<IProteinFeature>>();

        string sql = @"
select f.BiologicalProteoformId as BiologicalProteoformId,
       f.StartIndex as StartIndex,
       f.EndIndex as EndIndex,
       f.Type as TypeId,
       f.OriginalType as OriginalType,
       f.Description as Description,
       f.ReplacementSequence as ReplacementSequence
from AppliedSequenceFeature f;";
        // Several rows may share one biological proteoform id, and each adds to the same list.
        foreach (ProteinFeatureDto dto in conn.Query<ProteinFeatureDto>(sql))
        {
            int biologicalProteoformId = dto.BiologicalProteoformId;
            // The list is created before the type check, so an id whose only features are of other
            // types maps to an empty list.
            if (!map.ContainsKey(biologicalProteoformId))
            {
                map.Add(biologicalProteoformId, new List<IProteinFeature>());
            }

            int startIndex = dto.StartIndex;
            int endIndex = dto.EndIndex;
            // The stored integer is cast directly to the enum, so stored values are read as
            // ProteinFeatureType members.
            ProteinFeatureType featureType = (ProteinFeatureType)dto.TypeId;

            string? originalType = dto.OriginalType?.ToString();
            string? description = dto.Description?.ToString();
            string? replacementSequence = dto.ReplacementSequence?.ToString();

            // Cleavage-type features keep their range, type, original type and description. SNPs
            // keep only the start index and replacement sequence. Indels keep the range and
            // replacement sequence.
            if (ProteinFeature.IsEndogenousCleavage(featureType))
            {
                map[biologicalProteoformId].Add(ProteinFeature.CreateRangeProteinFeature(startIndex, endIndex, featureType, originalType, description, null));
            }
            else if (featureType == ProteinFeatureType.Snp)
            {
                map[biologicalProteoformId].Add(ProteinFeature.CreateSnp(startIndex, replacementSequence));
            }
            else if (featureType == ProteinFeatureType.InDel)
            {
                map[biologicalProteoformId].Add(ProteinFeature.CreateInDel(startIndex, endIndex, replacementSequence));
            }
        }

        return map;
    }

    private class ProteinFeatureDto
    {
        public int BiologicalProteoformId { get; set; }
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public int TypeId { get; set; }
        public string OriginalType { get; set; }
        public string Description { get; set; }
        public string ReplacementSequence { get; set; }
    }

    /// <summary>
    /// Reduces the ordered rows to one hit per run of consecutive rows sharing target, search and
    /// decoy flag, taking the first row of each run. For example, rows (T1,S1,forward,1e-9),
    /// (T1,S1,forward,1e-6) and (T1,S1,decoy,1e-3) yield the 1e-9 forward hit and the decoy hit.
    /// </summary>
    internal IEnumerable<MinimalHit> GetHitsFromQuery(IEnumerable<MinimalHitBean> rows, Func<string, int> matchingFragmentFilter, Dictionary<int, int> totalFragmentMap, Dictionary<int, ICollection<IProteinFeature>> appliedSequenceFeatureMap, bool useEmpiricalPScoreForFDR)
    {
        // Sentinel values; a first row whose target or run id is anything other than -1 begins a
        // new group.
        int currentTargetId = -1;
        int currentRunId = -1;
        bool currentIsDecoy = false;
        foreach (MinimalHitBean bean in rows)
        {
            int targetId = bean.TargetId;
            bool beanIsDecoy = bean.IsDecoy;

            // The group keys are updated before the filters run. So when a group's first row is
            // rejected, the rest of that group is skipped too, instead of falling back to the next
            // row.
            if (bean.TargetId != currentTargetId || bean.ProcessingRunId != currentRunId || bean.IsDecoy != currentIsDecoy)
            {
                currentTargetId = bean.TargetId;
                currentRunId = bean.ProcessingRunId;
                currentIsDecoy = bean.IsDecoy;

                // The per-search filter applies only to forward hits, and decoys pass regardless.
                // For example, if the filter returns 5 for a search, a forward first row with 4
                // matched fragments drops its whole group.
                if (matchingFragmentFilter != null && !bean.IsDecoy)
                {
                    if (bean.MatchedTheoreticalFragmentsCount < matchingFragmentFilter(bean.ProcessingRunDescription))
                    {
                        continue;
                    }
                }

                // Applies to forward and decoy hits alike, using the counts from
                // GetTotalIonsByTarget.
                if (totalFragmentMap[targetId] < _minimumFragmentsPerTarget)
                {
                    continue;
                }

                int fragmentCoverageId = bean.FragmentCoverageId;
                string? proteoformSequence = bean.ProteoformSequence;
                // The sequence is checked before anything else is built, since the chemical
                // proteoform needs it.
                if (proteoformSequence == null) { throw new TopDownException("Can't create minimal hit without a sequence."); }

                IModificationIdentifier? nTerminalModification = null;
                // A terminal modification is created only when its set id is present; the numeric
                // id alone never creates one.
                if (!string.IsNullOrEmpty(bean.NTerminalModificationSetId))
                {
                    nTerminalModification = new ModificationIdentifier(bean.NTerminalModificationSetId, bean.NTerminalModificationId);
                }

                IModificationIdentifier? cTerminalModification = null;
                if (!string.IsNullOrEmpty(bean.CTerminalModificationSetId))
                {
                    cTerminalModification = new ModificationIdentifier(bean.CTerminalModificationSetId, bean.CTerminalModificationId);
                }

                // Both values become required constructor arguments of MinimalHit, so a row
                // missing either stops the enumeration with an exception.
                if (bean.ProcessingRunDescription == null || bean.FileName == null) { throw new TopDownException("Can't create minimal hit without a search name and file name."); }

                // ScoreForDecoy is -log10 of the chosen P-score, so lower P-scores become larger
                // values: 1e-5 gives 5 and 1e-12 gives 12, and a P-score of 0 gives positive
                // infinity.
                MinimalHit hit = new MinimalHit(bean.ProcessingRunDescription, bean.FileName)
                {
                    ProteoformSequence = proteoformSequence,
                    Modifications = ProteomicsUtility.CreateModificationsFromHash(bean.ModificationHash).ToList(),
                    NTerminalModification = nTerminalModification,
                    CTerminalModification = cTerminalModification,
                    EntryAccession = bean.EntryAccession,
                    IsoformAccession = bean.IsoformAccession,
                    IsDecoy = beanIsDecoy,
                    ScoreForDecoy = -Math.Log10(useEmpiricalPScoreForFDR ? bean.EmpiricalPScore : bean.ProbabilityScore),
                    IsCharacterized = bean.CScore >= _cScoreCharacterizationCutoff,
                    EntryDescription = bean.EntryDesc,
                    StartIndex = bean.StartIndex,
                    EndIndex = bean.EndIndex,
                    TheoreticalMassMonoisotopic = bean.MonoisotopicMass,
                    TheoreticalMassAverage = bean.AverageMass,
                    IsoformDescription = bean.IsoformDescription,
                    IsoformSequence = bean.IsoformSequence,
                    TaxonId = bean.TaxonId,
                    HitId = bean.HitId,
                };

                // Features come from GetAppliedSequenceFeatures. An endogenous cleavage changes
                // the hit's range and description instead of being added to the list.
                int biologicalProteoformId = bean.BiologicalProteoformId;
                if (appliedSequenceFeatureMap.ContainsKey(biologicalProteoformId))
                {
                    foreach (IProteinFeature feature in appliedSequenceFeatureMap[biologicalProteoformId])
                    {
                        if (feature.Type == ProteinFeatureType.EndogenousCleavage)
                        {
                            // The start takes the larger of the two values, so it can only move
                            // later, while the end is replaced outright. A hit spanning 1–100 with
                            // a cleavage at 20–80 becomes 20–80; a cleavage at 0–80 gives 1–80.
                            hit.StartIndex = Math.Max(feature.StartIndex, hit.StartIndex);
                            hit.EndIndex = feature.EndIndex;
                            hit.IsEndogenousCleavage = true;
                            hit.ProteoformDescription = feature.Description;
                            continue;
                        }

                        // The list is created lazily, so a hit with no non-cleavage features keeps
                        // a null list.
                        if (hit.AppliedSequenceFeatures == null)
                        {
                            hit.AppliedSequenceFeatures = new List<IProteinFeature>();
                        }
                        hit.AppliedSequenceFeatures.Add(feature);
                    }
                }

                yield return hit;
            }
        }
    }

    /// <summary>
    /// Row shape for the hit query in GetMinimalHits; the SQLite mapper fills each property from
    /// the column alias with the same name.
    /// </summary>
    internal class MinimalHitBean
    {
        public int TargetId { get; set; }
        public string? ProteoformSequence { get; set; }
        public string? ModificationHash { get; set; }
        public string? NTerminalModificationSetId { get; set; }
        public int NTerminalModificationId { get; set; }
        public string? CTerminalModificationSetId { get; set; }
        public int CTerminalModificationId { get; set; }
        public string? IsoformAccession { get; set; }
        public string? EntryAccession { get; set; }
        public bool IsDecoy { get; set; }
        public double ProbabilityScore { get; set; }
        public double EmpiricalPScore { get; set; }
        public int ProcessingRunId { get; set; }
        public string? ProcessingRunDescription { get; set; }
        public string? EntryDesc { get; set; }
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public double CScore { get; set; }
        public double MonoisotopicMass { get; set; }
        public double AverageMass { get; set; }
        public int BiologicalProteoformId { get; set; }
        public int FragmentCoverageId { get; set; }
        public string? FileName { get; set; }
        public string? IsoformDescription { get; set; }
        public string? IsoformSequence { get; set; }
        public int TaxonId { get; set; }
        public int MatchedTheoreticalFragmentsCount { get; set; }
        public int HitId { get; set; }
    }

    /// <summary>
    /// A single object serves as the chemical proteoform, biological proteoform, isoform and entry
    /// at once. Each navigation property returns the object itself, and explicit interface members
    /// map its nullable fields.
    /// </summary>
    internal class MinimalHit : IResultChemicalProteoform, IBiologicalProteoform, IProteinIsoformSummary, IProteinEntrySummary
    {
        public MinimalHit(string searchName, string dataFileName)
        {
            SearchName = searchName;
            DataFileName = dataFileName;
        }

        #region Properties
        public string SearchName { get; set; }
        public int HitId { get; set; }
        public bool IsDecoy { get; set; }
        public string DataFileName { get; }

        public string? EntryAccession { get; set; }
        public string? EntryDescription { get; set; }

        public string? IsoformAccession { get; set; }
        public string? IsoformDescription { get; set; }
        public string? IsoformSequence { get; set; }

        public string? ProteoformSequence { get; set; }
        /// <summary>
        /// A null sequence is exposed through the interface as an empty string.
        /// </summary>
        string IChemicalProteoform.Sequence => ProteoformSequence ?? string.Empty;

        #region Mass
        public double TheoreticalMassMonoisotopic { get; set; }
        public double TheoreticalMassAverage { get; set; }
        /// <summary>
        /// Any mass type other than Monoisotopic returns the average mass.
        /// </summary>
        public double GetMass(MassType massType)
        {
            return massType switch
            {
                MassType.Monoisotopic => TheoreticalMassMonoisotopic,
                _ => TheoreticalMassAverage,
            };
        }
        #endregion Mass

        #region Biological Proteoform
        /// <summary>
        /// Returns the object itself, so the start, end and features set in GetHitsFromQuery are
        /// what the biological-proteoform view reports.
        /// </summary>
        public IBiologicalProteoform BiologicalProteoform => this;
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public bool IsEndogenousCleavage { get; set; }
        public string? ProteoformDescription { get; set; }
        string IBiologicalProteoform.Description => ProteoformDescription ?? string.Empty;
        public ICollection<IProteinFeature>? AppliedSequenceFeatures { get; set; }
        #endregion Biological Proteoform

        #region Chemical Proteoform
        public IChemicalProteoform ChemicalProteoform => this;
        public IModificationIdentifier? NTerminalModification { get; set; }
        public IModificationIdentifier? CTerminalModification { get; set; }
        public ICollection<IIndexedModificationIdentifier> Modifications { get; set; }
        #endregion Chemical Proteoform

        #region Isoform
        public IProteinIsoformSummary Isoform => this;
        string IProteinIsoformSummary.Description => IsoformDescription ?? string.Empty;
        /// <summary>
        /// The isoform and entry accessions, the isoform sequence and the entry description throw
        /// when missing. The isoform and proteoform descriptions fall back to an empty string
        /// instead.
        /// </summary>
        string IProteinIsoformSummary.AccessionNumber => IsoformAccession ?? throw new TopDownException("Minimal Hit missing isoform accession.");
        string IProteinIsoformSummary.Sequence => IsoformSequence ?? throw new TopDownException("Minimal Hit missing isoform sequence.");
        #endregion Isoform

        #region Entry
        public IProteinEntrySummary ProteinEntry => this;
        string IProteinEntrySummary.Description => EntryDescription ?? throw new TopDownException("Minimal Hit missing entry description.");
        string IProteinEntrySummary.AccessionNumber => EntryAccession ?? throw new TopDownException("Minimal Hit missing entry accession.");
        public int? TaxonId { get; set; }
        #endregion Entry

        #region IResultChemicalProteoform
        public double ScoreForDecoy { get; set; }
        public bool IsCharacterized { get; set; }
        #endregion IResultChemicalProteoform
        #endregion Properties
    }

    /// <summary>
    /// Compact per-hit record combining the ids assigned by the proteoform loader with the score,
    /// characterization flag, file names and hit id; ConvertWrappersToHits later finds hits again
    /// by HitId.
    /// </summary>
    private record HitHash(double ScoreForDecoy, int ChemicalProteoformId, int BiologicalProteoformId, int IsoformId,
        int EntryId, bool IsCharacterized, string DataFileName, string ResultFileName, int HitId) : IHitHash
    {
        public static IHitHash CreateFromProteoformLoadState(ProteoformLoadState state, double scoreForDecoy,
            bool isCharacterized, string dataFileName, string resultFileName, int hitId)
        {
            return new HitHash(scoreForDecoy, state.ChemicalProteoformId, state.BiologicalProteoformId, state.IsoformId,
                state.EntryId, isCharacterized, dataFileName, resultFileName, hitId);
        }
    }

    /// <summary>
    /// Row shape for the extended-info query in ConvertWrappersToHits, filled by matching column
    /// aliases.
    /// </summary>
    internal class HitExtendedInfoBean
    {
        public int TargetId { get; set; }
        public int ProteoformSequenceLength { get; set; }
        public double ProbabilityScore { get; set; }
        public double EmpiricalPScore { get; set; }
        public double ExpectedValueScore { get; set; }
        public double ProteoformLevel { get; set; }
        public double CScore { get; set; }

        public double ObservedPrecursorMass { get; set; }
        public MassType ObservedPrecursorMassType { get; set; }

        public int HitId { get; set; }
    }

    /// <summary>
    /// Defines seven score types whose order matches the scores array built in
    /// ConvertWrappersToHits, index for index. The default score is index 0 (P-score) and the decoy
    /// score is index 1 (-LOG P-score). The -LOG P-score column is hidden, and the last two columns
    /// show only when the file has those values.
    /// </summary>
    private ScoreInfo GetScoreInfo(bool hasEmpPScore, bool hasProteoformLevel)
    {
        return new ScoreInfo(
            scoreTypes: new List<IScoreType>
            {
                new ScoreType("P-score", "Cyralix P-score", "cyralix_pScore", "g2", 0.0001d, 1.0E-100d, true, ScoreDirection.Normal),
                new ScoreType("-LOG P-score", "Cyralix -LOG P-score", "cyralix_negLog_pScore", "g4", 4d, 100d, false, ScoreDirection.Inverted),
                new ScoreType("E-value", "Cyralix E-value", "cyralix_eValue", "g2", 0.00000001d, 1.0E-100d, true, ScoreDirection.Normal),
                new ScoreType("C-score", "Cyralix C-score", "cyralix_cScore", "g4", 0d, 40d, false, ScoreDirection.Inverted),
                new ScoreType("% Cleavages", "Percentage of Inter-Residue Cleavages Observed", "cyralix_interResidueCleavages", "p0", 0.05d, 0.5d, false, ScoreDirection.Inverted),
                new ScoreType("Empirical P-score", "Empirical P-score", "empirical_pScore", "g2", 0.0001d, 1.0E-100d, true, ScoreDirection.Normal),
                new ScoreType("Proteoform Level", "Proteoform Level", "proteoform_level", "g0", 5d, 1d, false, ScoreDirection.Normal),
            },
            defaultScoreIndex: 0,
            decoyScoreIndex: 1,
            scoreVisibilityFlags: new List<bool> { true, false, true, true, true, hasEmpPScore, hasProteoformLevel });
    }

    /// <summary>
    /// GetScoreInfo builds ScoreTypes and ScoreVisibilityFlags with seven entries each, paired by
    /// index.
    /// </summary>
    private class ScoreInfo
    {
        public ScoreInfo(IList<IScoreType> scoreTypes, int defaultScoreIndex, int decoyScoreIndex, IList<bool> scoreVisibilityFlags)
        {
            ScoreTypes = scoreTypes;
            DefaultScoreIndex = defaultScoreIndex;
            DecoyScoreIndex = decoyScoreIndex;
            ScoreVisibilityFlags = scoreVisibilityFlags;
        }

        /// <summary>
        /// Ordered list of score types. The index in the score type corresponds to one of the value indexes in the hit.
        /// </summary>
        public IList<IScoreType> ScoreTypes { get; }

        /// <summary>
        /// The index on how to decide which score type to display.
        /// </summary>
        public int DefaultScoreIndex { get; }

        /// <summary>
        /// The index for which attribute on the decoy hits should be displayed.
        /// </summary>
        public int DecoyScoreIndex { get; }

        /// <summary>
        /// The index of if the same index of score types is visible.
        /// </summary>
        public IList<bool> ScoreVisibilityFlags { get; }
    }

    /// <summary>
    /// An exact, case-sensitive match on a single search name.
    /// </summary>
    private bool IsDeltaMSearch(string searchName)
    {
        return searchName == "Find Unexpected Modifications";
    }

    /// <summary>
    /// Resolves each data file row in up to three steps: the stored path if it exists, then the
    /// name directly under the output directory, then the name inside a folder named after it
    /// without its extension. For example, run1.raw is tried as output/run1.raw and then
    /// output/run1/run1.raw.
    /// </summary>
    private IEnumerable<string> GetDataFilePaths(SQLiteConnection conn)
    {
        List<string> dataFilePaths = new List<string>();

        string sql = "select f.FilePath as Path, f.Name as Name from DataFile f;";
        foreach (DataFileDto row in conn.Query<DataFileDto>(sql))
        {
            string? path = row.Path;
            string? name = row.Name;

            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                dataFilePaths.Add(path);
                continue;
            }

            if (!string.IsNullOrEmpty(name))
            {
                path = Path.Combine(_outputDirectoryInfo.FullName, name);

                if (File.Exists(path))
                {
                    dataFilePaths.Add(path);
                    continue;
                }

                string extension = Path.GetExtension(name);
                // The extension is cut from the end, so run1.raw gives run1; a name with no
                // extension stays unchanged.
                string nameWithoutExtension = name.Substring(0, name.Length - extension.Length);
                path = Path.Combine(_outputDirectoryInfo.FullName, nameWithoutExtension, name);
                if (File.Exists(path))
                {
                    dataFilePaths.Add(path);
                }
                // A named file that none of the three attempts finds is skipped without an error.
                continue;
            }

            // Reached only when the row has neither an existing path nor a name, so the message
            // carries an empty or null name.
            throw new TopDownException("Could not find file: " + name + ".");
        }

        return dataFilePaths;
    }

    private class DataFileDto
    {
        public string? Path { get; set; }
        public string? Name { get; set; }
    }


    private class EntryDto
    {
        public string? AccessionNumber { get; set; }
    }

    /// <summary>
    /// The result file name is resolved against the input directory, and the async stream is
    /// drained into a list before returning.
    /// </summary>
    public async Task<IEnumerable<IHitExtendedInfo>> ConvertWrappersToHits(string resultFileName, IEnumerable<IMinimalHitWrapper> wrappers)
    {
        List<IHitExtendedInfo> hits = new List<IHitExtendedInfo>();

        SQLiteAsyncConnection conn = new SQLiteAsyncConnection(Path.Combine(_inputDirectoryInfo.FullName, resultFileName), true);

        await foreach (IHitExtendedInfo extendedInfo in ConvertWrappersToHits(conn, wrappers))
        {
            hits.Add(extendedInfo);
        }

        return hits;
    }

    /// <summary>
    /// Reads the count of hits with a positive EmpiricalPScore as the flag; GetResultSets uses it
    /// for column visibility.
    /// </summary>
    protected bool HasEmpiricalPScore(SQLiteConnection conn)
    {
        return conn.ExecuteScalar<bool>("select count(*) from Hit h where h.EmpiricalPScore > 0.0");
    }

    /// <summary>
    /// The same check for ProteoformLevel, which drives the last visibility flag.
    /// </summary>
    protected bool HasProteoformLevel(SQLiteConnection conn)
    {
        return conn.ExecuteScalar<bool>("select count(*) from Hit h where h.ProteoformLevel > 0.0");
    }

    /// <summary>
    /// Both lookup maps are built first. Then only the wrappers' hit ids are queried, spliced into
    /// an IN list as integers.
    /// </summary>
    protected async IAsyncEnumerable<IHitExtendedInfo> ConvertWrappersToHits(SQLiteAsyncConnection conn, IEnumerable<IMinimalHitWrapper> wrappers)
    {
        // ToDictionary throws if two wrappers share the same HitId.
        Dictionary<int, IMinimalHitWrapper> hitHashMap = wrappers.ToDictionary(x => x.HitHash.HitId);

        // Both lookups cover the whole file, not only the requested hits.
        Dictionary<int, ICollection<IMatchingIon>> ionsByFragmentSet = await GetIonMatchesByFragmentCoverage(conn);

        Dictionary<int, Tuple<ICollection<int>, ICollection<int>>> scanNumbersByTarget = await GetScanNumbersByTarget(conn);

        string sql = @"
select t.Id as TargetId, 
       h.IsDecoy,
       h.ProbabilityScore,
       h.EmpiricalPScore,
       s.Id as ProcessingRunId,
       s.Name as ProcessingRunDescription,
       h.ExpectedValueScore,
       h.CScore,
       h.Id as FragmentCoverageId,
       f.Name as FileName,
       n.Mass as ObservedPrecursorMass,
       n.MassType as ObservedPrecursorMassType,
       h.MatchedTheoreticalFragmentsCount,
       h.ProteoformLevel,
       h.Id as HitId,
       length(p.Sequence) as ProteoformSequenceLength
from Hit h
inner join ChemicalProteoform p on p.Id = h.ChemicalProteoformId
inner join SearchInstance si on si.Id = h.SearchInstanceId
inner join Search s on s.Id = si.SearchId
inner join Target t on t.Id = si.TargetId
inner join DataFile f on f.Id = t.DataFileId
inner join Precursor n on n.Id = h.MatchingPrecursorId
where h.Id in (" + string.Join(",", hitHashMap.Keys) + @")
order by t.Id, s.Id, h.IsDecoy, h.ProbabilityScore;";
        // The ordering mirrors the hit query, so extended infos come out grouped by target, search
        // and decoy flag.
        foreach (HitExtendedInfoBean bean in await conn.DeferredQueryAsync<HitExtendedInfoBean>(sql))
        {
            int hitId = bean.HitId;

            // The query is restricted to this map's keys, so every returned hit id has a wrapper.
            IMinimalHitWrapper wrapper = hitHashMap[hitId];

            // Scan numbers are shared by all hits on the same target.
            Tuple<ICollection<int>, ICollection<int>> scans = scanNumbersByTarget[bean.TargetId];
            ICollection<IMatchingIon> ions = ionsByFragmentSet[hitId];

            // The fraction of inter-residue sites with at least one matched ion: distinct cleavage
            // site indexes divided by sequence length minus one. A 101-residue proteoform has 100
            // sites, so ions at 25 distinct sites give 0.25, which the p0 format shows as 25%.
            double percentInterResidueCleavages = (double)ions.Select(x => x.CleavageSiteIndex).Distinct().Count() / (bean.ProteoformSequenceLength - 1);

            // The order matches the score types from GetScoreInfo. The second entry always uses
            // the probability score, unlike ScoreForDecoy, which may use the empirical one.
            double[] scores = new[]

            {
                bean.ProbabilityScore,
                -Math.Log10(bean.ProbabilityScore),
                bean.ExpectedValueScore,
                bean.CScore,
                percentInterResidueCleavages,
                bean.EmpiricalPScore,
                bean.ProteoformLevel
            };

            yield return new HitExtendedInfo(wrapper.HitHash, wrapper.QualitativeConfidences, scores)
            {
                PrecursorScanNumbers = scans.Item1,
                FragmentScanNumbers = scans.Item2,
                MatchingFragmentIons = ions,
                ObservedPrecursorMass = bean.ObservedPrecursorMass,
                ObservedPrecursorMassType = bean.ObservedPrecursorMassType
            };
        }
    }

    /// <summary>
    /// Gathers matched ions keyed by hit id for every hit in the file. Each m/z is mass over charge
    /// plus the proton mass, so a 1000.0 Da fragment at charge 2 gives 501.007276466.
    /// </summary>
    private async Task<Dictionary<int, ICollection<IMatchingIon>>> GetIonMatchesByFragmentCoverage(SQLiteAsyncConnection conn)
    {
        Dictionary<int, ICollection<IMatchingIon>> result = new Dictionary<int, ICollection<IMatchingIon>>();

        string sql = @"
select h.Id as Id,
  f.IonTypeId as IonTypeId, 
  n.Mass / cs.Charge + 1.007276466 as ObservedMz, 
  f.TheoreticalMass / cs.Charge + 1.007276466 as TheoreticalMz, 
  cs.Charge as Charge,
  f.IonNumber as IonNumber,
  f.CleavageSiteIndex as CleavageSiteIndex,
  o.IsDeltaM as IsDeltaM,
  cs.AppliedPpmShift as AppliedPpmShift
from Hit h
inner join MatchedTheoreticalFragment f on f.HitId = h.Id
inner join MatchedObservedFragment o on o.MatchedTheoreticalFragmentId = f.Id
inner join Fragment n on n.Id = o.MatchingFragmentId
inner join FragmentChargeState cs on cs.FragmentId = n.Id;";

        // One row per matched charge state, so a fragment matched at two charges adds two ions.
        foreach (HitMatchingIonDto dto in await conn.QueryAsync<HitMatchingIonDto>(sql))
        {
            int id = dto.Id;
            // The list is created before the null check, so a hit whose rows all have a null ion
            // type still gets an empty entry.
            if (!result.ContainsKey(id))
            {
                result.Add(id, new List<IMatchingIon>());
            }

            if (dto.IonTypeId != null)
            {
                result[id].Add(new MatchingIon(dto.IonTypeId, dto.ObservedMz, dto.TheoreticalMz, dto.Charge,
                    dto.IonNumber, dto.CleavageSiteIndex, dto.IsDeltaM, dto.AppliedPpmShift));
            }
        }

        return result;
    }

    private class HitMatchingIonDto
    {
        public int Id { get; set; }

        public string? IonTypeId { get; set; }
        public double ObservedMz { get; set; }
        public double TheoreticalMz { get; set; }
        public int Charge { get; set; }
        public int IonNumber { get; set; }
        public int CleavageSiteIndex { get; set; }
        public bool IsDeltaM { get; set; }
        public double? AppliedPpmShift { get; set; }
    }

    /// <summary>
    /// Collects, for each target, the distinct precursor scan numbers from the target row and the
    /// distinct fragment scan numbers across its fragment sets; both are stored as comma-separated
    /// text.
    /// </summary>
    private async Task<Dictionary<int, Tuple<ICollection<int>, ICollection<int>>>> GetScanNumbersByTarget(SQLiteAsyncConnection conn)
    {
        Dictionary<int, Tuple<ICollection<int>, ICollection<int>>> result = new Dictionary<int, Tuple<ICollection<int>, ICollection<int>>>();

        string sql = @"
select t.Id as TargetId, 
    t.PrecursorScanNumbers as PrecursorScanNumbers, 
    s.ScanNumbers as ScanNumbers
from Target t
inner join FragmentSet s on s.TargetId = t.Id;";

        HashSet<int> precursorScans = new HashSet<int>();
        HashSet<int> fragmentScans = new HashSet<int>();

        int currentTarget = -1;
        foreach (TargetFragmentSetDto dto in await conn.QueryAsync<TargetFragmentSetDto>(sql))
        {
            int targetId = dto.TargetId;

            // A target's sets are stored when the target id changes, so they are complete only if
            // all of that target's rows come consecutively.
            if (currentTarget != targetId)
            {
                // Skips storing for the initial -1 sentinel, since nothing has been gathered yet.
                if (currentTarget > 0)
                {
                    // The sets are copied into new lists because they are cleared and reused for
                    // the next target.
                    result.Add(currentTarget, new Tuple<ICollection<int>, ICollection<int>>(new List<int>(precursorScans), new List<int>(fragmentScans)));
                }
                precursorScans.Clear();
                fragmentScans.Clear();

                currentTarget = targetId;
            }

            if (dto.PrecursorScanNumbers != null)
            {
                string? preString = dto.PrecursorScanNumbers.GetSafeString();
                if (!string.IsNullOrEmpty(preString))
                {
                    // Each comma-separated item goes through Convert.ToInt32, so "12,15,15" adds
                    // 12 and 15, and the duplicate collapses in the set.
                    precursorScans.AddRange(preString.Split(',').Select(x => Convert.ToInt32(x)));
                }
            }

            if (dto.ScanNumbers != null)
            {
                string? fragmentString = dto.ScanNumbers.GetSafeString();
                if (!string.IsNullOrEmpty(fragmentString))
                {
                    fragmentScans.AddRange(fragmentString.Split(',').Select(x => Convert.ToInt32(x)));
                }
            }
        }
        // Stores the last target, since no later id change triggers it inside the loop.
        result.Add(currentTarget, new Tuple<ICollection<int>, ICollection<int>>(new List<int>(precursorScans), new List<int>(fragmentScans)));

        return result;
    }

    private class TargetFragmentSetDto
    {
        public int TargetId { get; set; }
        public string? PrecursorScanNumbers { get; set; }
        public string? ScanNumbers { get; set; }
    }

    #endregion Methods

    #region IResultSetGenerator
    /// <summary>
    /// Matches any name containing ".pufdb", e.g. both run.pufdb and run.pufdb.bak.
    /// </summary>
    public bool CanHandleResultFile(string resultFileName)
    {
        return resultFileName.Contains(FileSearchPattern.Substring(1));
    }
    #endregion IResultSetGenerator
}
