/*
 * Reads protein entries and precomputed proteoforms from a read-only SQLite database and turns
 * them into search candidates. Candidate retrieval builds a SQL WHERE clause from the parameters
 * and precursor masses, then streams joined Proteoform, Isoform and Entry rows. Depending on the
 * filter it either yields every row or walks rows sorted by mass against sorted precursor masses
 * and keeps only the rows in tolerance. Each row's ProForma sequence is parsed into residues and
 * modifications and wrapped in a private type that acts as proteoform, isoform summary and entry
 * summary at once. Every database access goes through a short-lived connection scope that reuses
 * the injected connection when there is one and otherwise opens its own read-only connection to
 * the path.
 */
using System.Globalization;
using System.Runtime;
using Welveza.Biochemistry;
using Welveza.Dto;
using Welveza.Messaging;
using Welveza.Proteomics;
using Welveza.Scoring.Lambda;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using SQLite;
using TopDownProteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.ProForma;

namespace Welveza.Search.Apc;

/// <summary>
/// The constructor chosen decides whether _databasePath or _injectedConnection is set, and that
/// choice decides whether each method opens its own connection or shares the caller's.
/// </summary>
public class SQLiteApcCandidateProvider : SlidingCandidateProteoformProvider, IProteinEntryProvider, IDisposable
{
    /// <summary>
    /// With a path, every query method opens a read-only connection to this file through its own
    /// scope and releases it when that scope ends.
    /// </summary>
    public SQLiteApcCandidateProvider(string databasePath, ICoreInformationProvider infoProvider,
        Parameters parameters, ICollection<ITargetedDualMass>? fixedModifications = null)
        : base(parameters)
    {
        _parameters = parameters;
        _infoProvider = infoProvider;
        _databasePath = databasePath;
        _fixedModifications = fixedModifications;
    }

    /// <summary>
    /// The injected connection is shared by every call and is never closed or disposed here, so it
    /// stays owned by the caller.
    /// </summary>
    public SQLiteApcCandidateProvider(SQLiteConnection connection, ICoreInformationProvider infoProvider,
        Parameters parameters, ICollection<ITargetedDualMass>? fixedModifications = null)
        : base(parameters)
    {
        _parameters = parameters;
        _infoProvider = infoProvider;
        _injectedConnection = connection;
        _fixedModifications = fixedModifications;
    }

    private readonly SQLiteConnection? _injectedConnection;
    private readonly string? _databasePath;
    private readonly ICoreInformationProvider _infoProvider;
    /// <summary>
    /// These are only stored here; when set, GetFilterString throws as soon as precursors are given
    /// to a candidate search.
    /// </summary>
    private readonly ICollection<ITargetedDualMass>? _fixedModifications;
    private Parameters _parameters;

    /// <summary>
    /// Matches the accession exactly and takes the first matching row. When there is no match,
    /// InvalidEntry is raised with null arguments before the exception is thrown.
    /// </summary>
    public IProteinEntry GetProteinEntry(string accessionNumber)
    {
        using ConnectionScope connWrapper = GetConnectionScope();
        SQLiteConnection conn = connWrapper.GetConnection();

        ProteinEntryCandidateDto? entry = conn.Table<ProteinEntryCandidateDto>()
            .FirstOrDefault(x => x.AccessionNumber == accessionNumber);
        if (entry != null)
        {
            return PopulateProteinEntry(conn, entry);
        }

        InvalidEntry?.Invoke(this, new InvalidProteinEntryArgs(null));
        throw new TopDownException("Could not find protein entry with accession " + accessionNumber + ".");
    }

    /// <summary>
    /// Fills the DTO in place and returns it. Cross-references load only when
    /// IncludeCrossReferencesKey is true, then every isoform of the entry loads with its feature
    /// rows, and each child gets a back-reference to its parent. Unlike GetProteinEntries, no
    /// isoform is skipped and features are not rebuilt, and one features query runs per isoform.
    /// </summary>
    private IProteinEntry PopulateProteinEntry(SQLiteConnection conn, ProteinEntryCandidateDto entry)
    {
        if (_parameters.GetParameter<bool>(Parameters.IncludeCrossReferencesKey))
        {
            entry.CrossReferences = new List<IProteinDatabaseCrossReference>();
            foreach (ProteinDatabaseCrossReferenceDto crossRef in conn.Table<ProteinDatabaseCrossReferenceDto>()
                         .Where(x => x.EntryId == entry.Id))
            {
                entry.CrossReferences.Add(crossRef);
                crossRef.ProteinEntry = entry;
            }
        }

        entry.Isoforms = new List<IProteinIsoform>();
        foreach (ProteinIsoformCandidateDto isoform in conn.Table<ProteinIsoformCandidateDto>()
                     .Where(x => x.EntryId == entry.Id))
        {
            entry.Isoforms.Add(isoform);
            isoform.ProteinEntry = entry;

            isoform.Features = [.. conn.Table<ProteinIsoformFeatureDto>()
                .Where(x => x.IsoformId == isoform.Id)];

        }

        return entry;
    }

    public event System.EventHandler<InvalidProteinEntryArgs>? InvalidEntry;

    /// <summary>
    /// All isoforms, features and, if asked for, cross-references are loaded into dictionaries
    /// keyed by parent id before the first entry is read, and the entries are then attached to
    /// them. As an iterator it runs only when enumerated, and its connection stays open until
    /// enumeration ends or the enumerator is disposed.
    /// </summary>
    public IEnumerable<IProteinEntry> GetProteinEntries(CancellationToken cancellationToken = new(),
        IProgress<double>? progress = null)
    {
        bool includeCrossRefs = _parameters.GetParameter<bool>(Parameters.IncludeCrossReferencesKey);
        bool filterEntries = _parameters.GetParameter<bool>(Parameters.FilterIsoformsWithProteoforms);

        // Counted through a separate scope before the main one opens; this count is the
        // denominator for progress reports.
        int resultCount = GetEntryCount();

        using ConnectionScope connWrapper = GetConnectionScope();
        SQLiteConnection conn = connWrapper.GetConnection();

        Dictionary<int, List<ProteinIsoformCandidateDto>> isoformsByEntryId = conn.Table<ProteinIsoformCandidateDto>().GroupBy(x => x.EntryId).ToDictionary(x => x.Key, x => x.ToList());
        // Each list is cast to IProteinFeature so the same element type can later hold rebuilt
        // features next to the stored DTOs.
        Dictionary<int, List<IProteinFeature>> featuresByIsoformId = conn.Table<ProteinIsoformFeatureDto>().GroupBy(x => x.IsoformId).ToDictionary(x => x.Key, x => x.ToList().Cast<IProteinFeature>().ToList());

        Dictionary<int, List<ProteinDatabaseCrossReferenceDto>>? crsByEntryId = null;
        if (includeCrossRefs)
        {
            crsByEntryId = conn.Table<ProteinDatabaseCrossReferenceDto>().GroupBy(x => x.EntryId).ToDictionary(x => x.Key, x => x.ToList());
        }

        int progressRecordCount = 0;

        // Deferred reads entry rows one by one instead of loading the whole table.
        foreach (ProteinEntryCandidateDto entryCandidateDto in conn.Table<ProteinEntryCandidateDto>().Deferred())
        {
            if (entryCandidateDto == null)
            {
                InvalidEntry?.Invoke(this, new InvalidProteinEntryArgs(null));
                continue;
            }

            if (crsByEntryId != null && crsByEntryId.ContainsKey(entryCandidateDto.Id))
            {
                List<ProteinDatabaseCrossReferenceDto> crss = crsByEntryId[entryCandidateDto.Id];
                entryCandidateDto.CrossReferences = new List<IProteinDatabaseCrossReference>();

                for (int i = 0; i < crss.Count; i++)
                {
                    ProteinDatabaseCrossReferenceDto cr = crss[i];
                    entryCandidateDto.CrossReferences.Add(cr);
                    cr.ProteinEntry = entryCandidateDto;
                }
            }


            var isos = isoformsByEntryId[entryCandidateDto.Id];

            entryCandidateDto.Isoforms = new List<IProteinIsoform>();

            for (var j = 0; j < isos.Count; j++)
            {
                var isoform = isos[j];
                // With FilterIsoformsWithProteoforms set, isoforms that have curated proteoforms
                // are left out of the entry entirely, so their features are never attached.
                if (filterEntries && isoform.HasCuratedProteoforms)
                {
                    continue;
                }

                entryCandidateDto.Isoforms.Add(isoform);
                isoform.ProteinEntry = entryCandidateDto;

                // An isoform with no feature rows is still kept, but its Features is not assigned
                // here.
                if (!featuresByIsoformId.ContainsKey(isoform.Id))
                {
                    continue;
                }
                var feats = featuresByIsoformId[isoform.Id];
                var isoformFeatures = new List<IProteinFeature>(feats.Count);

                foreach (var feature in feats)
                {
                    // Substitution features are rebuilt through ProteinFeature factories. The
                    // elemental-formula kind is given the info provider, and the mass kind is not.
                    // Every other feature type is passed through as the stored DTO.
                    if (feature.Type == ProteinFeatureType.SubstitutionWithElementalFormula)
                    {
                        isoformFeatures.Add(ProteinFeature.CreateCustomModificationChemicalFormula(
                            feature.StartIndex, feature.EndIndex, feature.ReplacementSequence,
                            _infoProvider,
                            isAlwaysPresent: feature.IsAlwaysPresent, name: feature.Description));
                    }

                    else if (feature.Type == ProteinFeatureType.SubstitutionWithMonoisotopicMass)
                    {
                        isoformFeatures.Add(ProteinFeature.CreateCustomModificationMass(feature.StartIndex,
                            feature.EndIndex, feature.ReplacementSequence, isAlwaysPresent: feature.IsAlwaysPresent,
                            name: feature.Description));
                    }
                    else
                    {
                        isoformFeatures.Add(feature);
                    }
                }

                isoform.Features = isoformFeatures;
            }

            // An entry left with no isoforms, after filtering or from the start, is not yielded,
            // but the progress count below still advances for it.
            if (entryCandidateDto.Isoforms.Count > 0)
            {
                yield return entryCandidateDto;
            }

            Tools.Utility.IncrementAndReportProgress(progress, resultCount, ref progressRecordCount);
        }
    }

    /// <summary>
    /// Counts every row of the entry table through its own connection scope, with no filters
    /// applied.
    /// </summary>
    public int GetEntryCount(CancellationToken token = new CancellationToken())
    {
        using ConnectionScope connScope = GetConnectionScope();
        SQLiteConnection conn = connScope.GetConnection();
        return conn.Table<ProteinEntryCandidateDto>().Count();
    }

    /// <summary>
    /// Announces the search space, checks that the precursors share one mass type, builds the SQL
    /// filter, picks plain or in-memory filtered enumeration, and expands each result into
    /// subsequences when asked. Nothing runs until the result is enumerated.
    /// </summary>
    public override IEnumerable<ICandidateProteoform> GetCandidates(
        IEnumerable<ITarget>? targets,
        IMessenger? messenger = null,
        CancellationToken cancellationToken = new CancellationToken(),
        IProgress<double>? progress = null)
    {
        // The full-table count only runs when something is listening for the message.
        if (messenger?.HasRecipientsForMessage<TotalSearchSpaceIncreasedMessage>() ?? false)
        {
            messenger.Send(new TotalSearchSpaceIncreasedMessage(GetNumProteoformsInDatabase()));
        }

        // Used only when no precursors are given, and in that case no mass condition is built, so
        // this value is just a placeholder for the filter call.
        MassType precursorMassType = MassType.Monoisotopic;
        IEnumerable<IInferredNeutralMass>? precursors = null;
        // Targets without any precursor are taken as no targets, so every row passes.
        if (targets != null && targets.SelectMany(t => t.Precursors).Any())
        {
            // The first precursor's mass type is taken as the reference.
            precursorMassType = targets.SelectMany(t => t.Precursors).First().MassType;
            if (targets.SelectMany(t => t.Precursors).Any(p => p.MassType != precursorMassType))
            {
                throw new ArgumentException("Precursors do not all have the same mass type.", nameof(targets));
            }

            precursors = targets.SelectMany(x => x.Precursors);
        }

        // When usedMergedRanges is true, the WHERE clause already holds every precursor's own
        // tolerance window, so the rows it returns need no further mass check.
        string filterString = GetFilterString(precursors, precursorMassType, out bool usedMergedRanges);

        // The count query only runs when progress is reported. For example, 250 matching rows give
        // an increment of 250 / 100 + 1 = 3, so a report goes out every third row. Zero rows still
        // give an increment of 1, so the modulo below never divides by zero.
        int resultCount = 0;
        int progressIncrement = 1;
        if (progress != null)
        {
            resultCount = GetNumProteoformsFromQuery(filterString);
            progressIncrement = resultCount / 100 + 1;
        }

        // When GetFilterString returns null, the interpolation adds nothing, and the query selects
        // every proteoform.
        string selectQuery = $"""

                              select e.AccessionNumber as EntryAccessionNumber, 
                                     e.Description as EntryDescription, 
                                     e.TaxonId, 
                                     i.AccessionNumber as IsoformAccessionNumber, 
                                     i.Description as IsoformDescription, 
                                     i.Sequence as IsoformSequence,
                                     p.Sequence, 
                                     p.MonoisotopicMass,
                                     p.AverageMass
                              from Proteoform AS p
                              inner join Isoform i on i.Id = p.IsoformId
                              inner join Entry e on e.Id = i.EntryId
                              {filterString}
                              """;

        bool onlyConsiderSubsequences = _parameters.OnlyConsiderSubsequences;
        IEnumerable<ICandidateProteoform> resultCollection;
        // Rows go through unchanged when SQL already filtered exactly, when subsequences are
        // wanted (their masses differ from the parent row), or when there are no precursors.
        // Otherwise the SQL filter was either collapsed into one broad window or absent, so the
        // rows still need to be checked in memory.
        if (usedMergedRanges || onlyConsiderSubsequences || precursors == null)
        {
            resultCollection = GetFormsInternal(selectQuery, progress, resultCount, progressIncrement);
        }
        else
        {
            // GetFormsInternalWithFiltering depends on this ordering and on orderedMasses being
            // sorted ascending. It compares the mass of precursorMassType.
            selectQuery += precursorMassType == MassType.Monoisotopic ? " order by p.MonoisotopicMass" : " order by p.AverageMass";
            // The mass type is ignored here because every precursor was checked above to share
            // precursorMassType.
            double[] orderedMasses = precursors.Select(x => x.Mass).OrderBy(x => x).ToArray();
            resultCollection = GetFormsInternalWithFiltering(selectQuery, orderedMasses, precursorMassType, progress, resultCount,
                progressIncrement);
        }

        // Cancellation is checked between rows. Breaking out disposes the inner iterator, which
        // ends its connection scope.
        foreach (ICandidateProteoform proteoform in resultCollection)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }

            if (onlyConsiderSubsequences)
            {
                // Each parent row is handed to the base class overload together with the targets
                // and the info provider, and whatever it returns is yielded in place of the
                // parent.
                foreach (var subProteoform in GetCandidates(proteoform, targets, _infoProvider))
                {
                    yield return subProteoform;
                }
            }
            else
            {
                yield return proteoform;
            }
        }
    }


    /// <summary>
    /// Counts every proteoform row with no filter, giving the total search space reported in
    /// TotalSearchSpaceIncreasedMessage.
    /// </summary>
    public int GetNumProteoformsInDatabase()
    {
        var countQuery = $"SELECT COUNT(*) FROM Proteoform";

        using var connScope = GetConnectionScope();
        var conn = connScope.GetConnection();

        var result = conn.ExecuteScalar<int>(countQuery);
        // Only a connection opened by this scope is closed; an injected connection stays open.
        if (_injectedConnection == null)
        {
            conn.Close();
        }
        return result;
    }

    /// <summary>
    /// Joins up to three conditions with AND: unmodified proteoforms only, an accession list, and
    /// an OR group of mass windows. Returns null when none apply, and the callers then splice that
    /// in as an empty clause.
    /// </summary>
    private string GetFilterString(IEnumerable<IInferredNeutralMass>? precursors, MassType precursorMassType,
        out bool usedMergedRanges)
    {
        var filters = new List<string>(3);
        usedMergedRanges = false;
        if (_parameters.GetParameter<bool>(Parameters.UnmodifiedCandidatesOnlyKey))
        {
            filters.Add("p.IsModified = 0");
        }

        // An empty or missing value adds no accession condition, which is also what
        // EnsureDefaultValues stores by default.
        string accessionFilter = _parameters.GetParameter(Parameters.ProtienEntryAccessionFilterKey);
        if (!string.IsNullOrEmpty(accessionFilter))
        {
            filters.Add("e.AccessionNumber IN (" + QuoteAccessionList(accessionFilter) + ")");
        }

        List<string> precursorFilters = new List<string>(3);
        if (precursors != null && precursors.Any())
        {
            string? modFilter = null;
            if (_fixedModifications != null)
            {
                throw new TopDownException("Can't handle fixed modifications using APC v2.");
            }

            string mass = precursorMassType == MassType.Monoisotopic ? "p.MonoisotopicMass" : "p.AverageMass";
            // Mass windows are only built outside subsequence mode and when a tolerance exists.
            // Otherwise precursorFilters stays empty, so no mass condition is added.
            if (!_parameters.OnlyConsiderSubsequences && _parameters.PrecursorTolerance != null)
            {
                var ranges = precursors.Select(p =>
                {
                    var precursorMass = p.Mass;
                    var tol = _parameters.PrecursorTolerance.GetTolerance(precursorMass);

                    // For example, a mass of 10000 with a tolerance of 0.1 gives the range 9999.9
                    // to 10000.1.
                    return new Range(precursorMass - tol, precursorMass + tol);
                }).ToList();

                // When Range.Merge leaves more than 20 windows, they are replaced by one window
                // from the smallest Min to the largest Max, and usedMergedRanges stays false so
                // the caller filters the rows in memory. Example: windows 999.9 to 1000.1 and
                // 4999.9 to 5000.1 among 21 become a single window covering at least 999.9 to
                // 5000.1.
                ICollection<Range> mergedRanges = Range.Merge(ranges).ToList();
                if (mergedRanges.Count > 20)
                {
                    mergedRanges = new[] { new Range(ranges.Min(x => x.Min), ranges.Max(x => x.Max)) };
                }
                else
                {
                    usedMergedRanges = true;
                }

                foreach (Range range in mergedRanges)
                {
                    // The invariant culture keeps the decimal point a period so SQLite can parse
                    // the numbers. A 10000 precursor with tolerance 0.1 yields
                    // "(p.MonoisotopicMass >= 9999.9 AND p.MonoisotopicMass <= 10000.1)", and the
                    // null modFilter formats as empty.
                    precursorFilters.Add(string.Format(CultureInfo.InvariantCulture,
                        "({0} >= {1}{3} AND {0} <= {2}{3})", mass, range.Min, range.Max, modFilter));
                }
            }

            if (precursorFilters.Count > 0)
            {
                filters.Add("(" + string.Join(" OR ", precursorFilters) + ")");
            }
        }

        if (filters.Count <= 0)
        {
            return null;
        }

        return "WHERE " + string.Join(" AND ", filters);
    }

    /// <summary>
    /// Splits on commas, trims whitespace and then surrounding quote characters, doubles any
    /// embedded single quote and wraps each accession in single quotes. Example: "P1, 'Q2', O'X"
    /// becomes 'P1','Q2','O''X'.
    /// </summary>
    private static string QuoteAccessionList(string accessionFilter)
    {
        IEnumerable<string> accessions = accessionFilter.Split(',')
            .Select(x => x.Trim().Trim('\'', '"'))
            .Select(x => "'" + x.Replace("'", "''") + "'");
        return string.Join(",", accessions);
    }

    /// <summary>
    /// Uses the same joins and filter as the select query, so the count matches the rows enumerated
    /// when no in-memory filtering follows. A null filterString concatenates as empty.
    /// </summary>
    private int GetNumProteoformsFromQuery(string filterString)
    {
        string countQuery = $"SELECT count(*) FROM Proteoform AS p " +
                            "inner join Isoform i on i.Id = p.IsoformId " +
                            "inner join Entry e on e.Id = i.EntryId " + filterString;
        using var connScope = GetConnectionScope();
        var conn = connScope.GetConnection();

        var result = conn.ExecuteScalar<int>(countQuery);
        if (_injectedConnection == null)
        {
            conn.Close();
        }
        return result;
    }

    /// <summary>
    /// A two-pointer merge over mass-sorted rows and ascending precursor masses, so each row costs
    /// only the steps the precursor index moves forward.
    /// </summary>
    private IEnumerable<ICandidateProteoform> GetFormsInternalWithFiltering(string query, double[] orderedMasses,
        MassType massType, IProgress<double>? progress, int resultCount, int progressIncrement)
    {
        using var connScope = GetConnectionScope();
        var conn = connScope.GetConnection();

        int precursorIndex = 0;
        var tolerance = _parameters.PrecursorTolerance!;

        int count = 0;
        foreach (ProteoformRow proteoformRow in conn.DeferredQuery<ProteoformRow>(query))
        {
            // IsWithinTolerance returns 0 when the row mass is in tolerance of the precursor and a
            // positive value when the row is heavier. Rows arrive ordered by that mass, so
            // the precursor index only ever moves forward; a row lighter than the current
            // precursor is skipped without rewinding.
            double rowMass = massType == MassType.Monoisotopic ? proteoformRow.MonoisotopicMass : proteoformRow.AverageMass;
            // Example with precursors [1000, 2000] and tolerance 0.1: a row at 1500 is heavier
            // than 1000, so the index moves to 2000, the row is lighter than 2000 and is skipped,
            // and a later row at 2000.05 then compares to 0 and is yielded.
            int comp = tolerance.IsWithinTolerance(rowMass, orderedMasses[precursorIndex]);
            // The index stops at the last precursor so it stays in range. Rows heavier than the
            // last window keep a positive comparison and are skipped.
            while (comp > 0 && precursorIndex < orderedMasses.Length - 1)
            {
                precursorIndex++;
                comp = tolerance.IsWithinTolerance(rowMass, orderedMasses[precursorIndex]);
            }

            if (comp == 0)
            {
                yield return GetCandidateProteoform(proteoformRow);
            }

            // Every row read counts toward progress, not only the rows yielded. The first report
            // is 0 because count increases after reporting.
            if (progress != null && count % progressIncrement == 0)
            {
                progress.Report((double)count / resultCount);
            }

            count++;
        }

        // Reached only when enumeration runs to the end. An abandoned enumeration still releases a
        // connection it opened through the scope's disposal.
        if (_injectedConnection == null)
        {
            conn.Close();
        }
    }

    private IEnumerable<ICandidateProteoform> GetFormsInternal(string query, IProgress<double>? progress, int resultCount,
        int progressIncrement)
    {
        using var connScope = GetConnectionScope();
        var conn = connScope.GetConnection();

        int count = 0;
        foreach (var proteoformRow in conn.DeferredQuery<ProteoformRow>(query))
        {
            // The row is yielded before its progress report, so that report is sent when the
            // consumer asks for the next row.
            yield return GetCandidateProteoform(proteoformRow);
            if (progress != null && count % progressIncrement == 0)
            {
                progress.Report((double)count / resultCount);
            }

            count++;
        }

        if (_injectedConnection == null)
        {
            conn.Close();
        }
    }

    /// <summary>
    /// Residues, sequence and modifications come from parsing the stored ProForma string, while
    /// both masses are taken from the row as stored, not recomputed. StartIndex is the first
    /// occurrence of the bare proteoform sequence in the isoform sequence, or -1 when it does not
    /// occur.
    /// </summary>
    private ICandidateProteoform GetCandidateProteoform(ProteoformRow row)
    {
        IChemicalProteoform parentProteoform =
            new ProFormaParser().ParseString(row.Sequence.AsSpan())
                .GetChemicalProteoform(_infoProvider);

        IResidue[] residues = parentProteoform.GetResidues(_infoProvider);

        string isoformAccession = row.IsoformAccessionNumber;
        string entryAccession = row.EntryAccessionNumber;
        string entryDescription = row.EntryDescription;
        string isoformDescription = row.IsoformDescription;
        string proteoformSequence = parentProteoform.Sequence;
        string isoformSequence = row.IsoformSequence;
        int startIndex = isoformSequence.IndexOf(proteoformSequence);
        return new CandidateProteoform(residues,
            proteoformSequence,
            isoformSequence,
            parentProteoform.NTerminalModification,
            parentProteoform.Modifications,
            row.MonoisotopicMass,
            row.AverageMass,
            entryAccession,
            entryDescription,
            isoformAccession,
            isoformDescription,
            row.TaxonId,
            startIndex);
    }

    /// <summary>
    /// sqlite-net maps query columns to these properties by name, so they must match the aliases in
    /// the select query.
    /// </summary>
    private class ProteoformRow
    {
        public string Sequence { get; init; }

        public double MonoisotopicMass { get; set; }

        public double AverageMass { get; set; }

        public string EntryAccessionNumber { get; set; }

        public string EntryDescription { get; set; }

        public int TaxonId { get; set; }

        public string IsoformAccessionNumber { get; set; }

        public string IsoformDescription { get; set; }

        public string IsoformSequence { get; set; }
    }

    /// <summary>
    /// One object serves every view: the navigation properties such as Proteoform, Isoform,
    /// ProteinEntry and ChemicalProteoform all return this instance.
    /// </summary>
    private class CandidateProteoform : ICandidateProteoform, IResultChemicalProteoform, IBiologicalProteoform, IProteinIsoformSummary, IProteinEntrySummary
    {
        public CandidateProteoform(IResidue[] residues,
            string sequence,
            string fullSequence,
            IModificationIdentifier nTerminalModification,
            ICollection<IIndexedModificationIdentifier> modifications,
            double monoIsotopicMass,
            double averageMass,
            string entryAccession,
            string entryDescription,
            string isoformAccession,
            string isoformDescription,
            int taxonId,
            int startIndex)
        {
            Residues = residues;
            Sequence = sequence;
            FullSequence = fullSequence;
            NTerminalModification = nTerminalModification;
            Modifications = modifications;
            MonoisotopicMass = monoIsotopicMass;
            AverageMass = averageMass;
            EntryAccession = entryAccession;
            EntryDescription = entryDescription;
            IsoformAccession = isoformAccession;
            IsoformDescription = isoformDescription;
            TaxonId = taxonId;
            StartIndex = startIndex;
        }

        public Memory<IResidue> Residues { get; }

        public IDictionary<string, IUnitArea>? UnitAreasByFragmentationMethod { get; set; }

        public IBiologicalProteoform BiologicalProteoform => this;

        public string Sequence { get; }

        public IModificationIdentifier NTerminalModification { get; }

        public IModificationIdentifier? CTerminalModification => null;

        public ICollection<IIndexedModificationIdentifier> Modifications { get; }

        public IResultChemicalProteoform Proteoform => this;
        public double MonoisotopicMass { get; }
        public double AverageMass { get; }

        public double GetMass(MassType massType)
        {
            return massType == MassType.Monoisotopic ? MonoisotopicMass : AverageMass;
        }

        public IProteinIsoformSummary Isoform => this;
        public IChemicalProteoform ChemicalProteoform => this;
        public int StartIndex { get; }

        /// <summary>
        /// Inclusive end position: a start of 10 with a five-residue sequence gives 14. It is -1
        /// whenever the proteoform was not found in its isoform.
        /// </summary>
        public int EndIndex
        {
            get
            {
                if (StartIndex < 0)
                {
                    return -1;
                }

                return StartIndex + Sequence.Length - 1;
            }
        }


        string? IBiologicalProteoform.Description => null;

        public ICollection<IProteinFeature> AppliedSequenceFeatures => null;

        public string IsoformAccession { get; }

        string IProteinIsoformSummary.AccessionNumber => IsoformAccession;

        public IProteinEntrySummary ProteinEntry => this;

        public string IsoformDescription { get; }

        string? IProteinIsoformSummary.Description => IsoformDescription;

        private string FullSequence { get; }

        string IProteinIsoformSummary.Sequence => FullSequence;

        public string EntryAccession { get; }

        string IProteinEntrySummary.AccessionNumber => EntryAccession;

        public string EntryDescription { get; }

        string? IProteinEntrySummary.Description => EntryDescription;
        public int? TaxonId { get; }
    }

    /// <summary>
    /// Only records that disposal happened. Connections are released by their scopes, or stay with
    /// the caller when injected.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            disposedValue = true;
        }
    }

    private bool disposedValue;

    public class Parameters : SlidingParameters
    {
        public const string UnmodifiedCandidatesOnlyKey = "only_basic";
        public const string IncludeCrossReferencesKey = "includeCrossReferences";
        public const string ProtienEntryAccessionFilterKey = "protien_entry_accession_filter";
        public const string FilterIsoformsWithProteoforms = "filter_isoforms_with_proteoforms";


        /// <summary>
        /// Include-cross-references and the accession filter are not set here, and
        /// EnsureDefaultValues fills them in when missing.
        /// </summary>
        public Parameters(
            ITolerance precursorTolerance,
            bool onlyConsiderSubsequences = false,
            bool unmodifiedCandidatesOnly = false,
            bool filterIsoformsWithProteoforms = true)
            : base(precursorTolerance, onlyConsiderSubsequences)
        {
            SetParameter(UnmodifiedCandidatesOnlyKey, unmodifiedCandidatesOnly);
            SetParameter(FilterIsoformsWithProteoforms, filterIsoformsWithProteoforms);
        }

        public override void EnsureDefaultValues()
        {
            base.EnsureDefaultValues();
            // overwriteValue: false keeps values set by the constructor or by the caller and fills only
            // the missing keys.
            SetParameter(UnmodifiedCandidatesOnlyKey, false, overwriteValue: false);
            SetParameter(IncludeCrossReferencesKey, false, overwriteValue: false);
            SetParameter(ProtienEntryAccessionFilterKey, string.Empty, overwriteValue: false);
            SetParameter(FilterIsoformsWithProteoforms, true, overwriteValue: false);
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
    }

    /// <summary>
    /// A new scope is created on every call. Without an injected connection, overlapping uses such
    /// as the entry count inside GetProteinEntries each open a separate connection.
    /// </summary>
    private ConnectionScope GetConnectionScope()
            {
                return new ConnectionScope(_injectedConnection, _databasePath);
            }

            /// <summary>
            /// A wrapper around the connection object that returns the injected connection when there is one and otherwise opens a new connection and disposes it
            /// </summary>
            private class ConnectionScope : IDisposable
            {
                public ConnectionScope(SQLiteConnection? injectedConnection, string? databasePath)
                {
                    _injectedConnection = injectedConnection;
                    _databasePath = databasePath;
                }
    
                private SQLiteConnection? _injectedConnection;
                private string? _databasePath;
                private SQLiteConnection? _currentConnection;
    
                /// <summary>
                /// Without an injected connection, each call opens a new read-only connection and
                /// stores it for Dispose. Every caller in this class asks only once per scope.
                /// </summary>
                public SQLiteConnection GetConnection()
                {
                    if (_injectedConnection != null)
                    {
                        return _injectedConnection;
                    }
    
                    _currentConnection =
                        new SQLiteConnection(_databasePath, SQLiteOpenFlags.ReadOnly, storeDateTimeAsTicks: true);
                    return _currentConnection;
                }
    
                public void Dispose()
                {
                    // Only a connection this scope opened is disposed, and the injected one is
                    // left untouched.
                    _currentConnection?.Dispose();
                }
            }
}
