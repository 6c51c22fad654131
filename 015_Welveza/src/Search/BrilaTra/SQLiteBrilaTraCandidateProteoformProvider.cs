using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Welveza;
using System.Threading;
using System.Text;
using Welveza.Messaging;
using Welveza.Biochemistry;
using System.Globalization;
using Welveza.Proteomics;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Search.BrilaTra
{
    /// <summary>
    /// A protein database that uses SQLite to store the information
    /// </summary>
    public class SQLiteBrilaTraCandidateProteoformProvider : SlidingCandidateProteoformProvider, ICandidateProteoformProvider, ITargetSearchContextProvider
    {
        #region Parameters

        /// <summary>
        /// Parameters for the <see cref="SQLiteBrilaTraCandidateProteoformProvider"/>
        /// </summary>
        public class Parameters : SlidingCandidateProteoformProvider.SlidingParameters
        {
            /// <summary>
            /// Constructs parameters for a <see cref="SQLiteBrilaTraCandidateProteoformProvider"/>
            /// </summary>
            /// <param name="onlyBasic">Parameters whether only the basic sequence is used</param>
            /// <param name="precursorTolerance">The tolerance for considering a proteoform a candidate with a select precursor</param>
            /// <param name="onlyConsiderSubsequences">Whether or not to search all subsequences of sequences in the queried database for a match</param>
            /// <param name="translateNTerminalModifications">Whether or not to translate N-terminal modifications between PSI-MOD and RESID</param>
            public Parameters(ITolerance precursorTolerance, bool onlyConsiderSubsequences = false, bool onlyBasic = false, bool translateNTerminalModifications = false) : base(precursorTolerance, onlyConsiderSubsequences)
            {
                OnlyBasic = onlyBasic;
                TranslateNTerminalModifications = translateNTerminalModifications;
            }

            /// <summary>
            /// The key for whether to only consider proteoforms with the basic protein sequence
            /// </summary>
            public const string OnlyBasicKey = "only_basic";

            /// <summary>
            /// The key for whether to translate N-terminal modifications
            /// </summary>
            public const string TranslateNTerminalModificationKey = "translate_n_term_modification";

            /// <summary>
            /// Whether or not to search only the basic sequences of proteins in the database
            /// </summary>
            public bool OnlyBasic
            {
                get { return GetParameter<bool>(OnlyBasicKey); }
                set { SetParameter(OnlyBasicKey, value, true); }
            }

            /// <summary>
            /// Whether or not to translate N-terminal modifications
            /// </summary>
            public bool TranslateNTerminalModifications
            {
                get { return GetParameter<bool>(TranslateNTerminalModificationKey); }
                set { SetParameter(TranslateNTerminalModificationKey, value, true); }
            }

            /// <inheritdoc/>
            public override void EnsureDefaultValues()
            {
                base.EnsureDefaultValues();
                SetParameter(OnlyBasicKey, false, false);
                SetParameter(TranslateNTerminalModificationKey, false, false);
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Path to the database
        /// </summary>
        private string _databaseFile;

        /// <summary>
        /// The core information provider
        /// </summary>
        private readonly ICoreInformationProvider _infoProvider;

        /// <summary>
        /// Whether to only search the basic sequence
        /// </summary>
        private bool _onlyBasic;

        /// <summary>
        /// Whether or not to translate N-terminal modifications
        /// </summary>
        private bool _translateNTerminalModification;

        /// <summary>
        /// The set of gene identifiers being used
        /// </summary>
        private ICollection<int> _geneIds;

        /// <summary>
        /// The set of fixed modifications
        /// </summary>
        private readonly ICollection<ITargetedDualMass> _fixedModifications;

        /// <summary>
        /// The decoy candidate proteoform factory
        /// </summary>
        private readonly IDecoyCandidateProteoformFactory _decoyCandidateProteoformFactory;

        /// <summary>
        /// The parameters to search with
        /// </summary>
        private Parameters _parameters;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new provider
        /// </summary>
        /// <param name="databaseFile">The path to the database file</param>
        /// <param name="infoProvider">The core information provider for the analysis</param>
        /// <param name="parameters">The <see cref="Parameters"/> to search with</param>
        /// <param name="geneIds">The set of gene identifiers being used</param>
        /// <param name="fixedModifications">The set of fixed modifications</param>
        /// <param name="decoyCandidateProteoformFactory">A widget for generating decoy proteoforms</param>
        public SQLiteBrilaTraCandidateProteoformProvider(string databaseFile,
                                                      ICoreInformationProvider infoProvider,
                                                      Parameters parameters,
                                                      ICollection<int> geneIds,
                                                      ICollection<ITargetedDualMass> fixedModifications,
                                                      IDecoyCandidateProteoformFactory decoyCandidateProteoformFactory) : base(parameters)
        {
            _databaseFile = databaseFile;
            _infoProvider = infoProvider;

            // Copied once at construction, so later changes to parameters do not alter these two
            // flags. _parameters is still read live for tolerance and subsequence mode.
            _onlyBasic = parameters.OnlyBasic;
            _translateNTerminalModification = parameters.TranslateNTerminalModifications;
            _geneIds = geneIds;
            _fixedModifications = fixedModifications;
            _decoyCandidateProteoformFactory = decoyCandidateProteoformFactory;
            _parameters = parameters;
        }

        #endregion

        #region Gene Sequence Information

        /// <summary>
        /// Gets information about the genes and their protein sequences in the database.
        /// </summary>
        /// <returns><see cref="GeneSequenceInformation"/> of all genes in the database</returns>
        public ICollection<GeneSequenceInformation> GetGeneSequenceInformation()
        {
            string query =
            @"
select g.id as GeneId, g.Description, s.Sequence
from protein_sequence s
inner join gene g on g.ProteinSequenceid = s.id;";

            using (var conn = GetConnection())
            {
                // The full result list is materialised before the connection closes, so it stays
                // usable afterwards.
                var results = conn.Query<GeneSequenceInformation>(query);
                conn.Close();
                return results;
            }
        }
        #endregion

        #region Searching
        /// <summary>
        /// Gets the <see cref="CandidateProteoform"/> that matches the specified <paramref name="targets"/> within the protein database within the given tolerance
        /// </summary>
        /// <param name="targets">A set of <see cref="ITarget"/> to find matches for.</param>
        /// <param name="messenger">The messenger being used run the process; can be null if unused</param>
        /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
        /// <param name="progress">A progress tracker for the run</param>
        /// <returns>All <see cref="CandidateProteoform"/> that match the query criteria.</returns>
        public override IEnumerable<ICandidateProteoform> GetCandidates(IEnumerable<ITarget> targets,
                                                                       IMessenger messenger = null,
                                                                       CancellationToken cancellationToken = default,
                                                                       IProgress<double> progress = null)
        {
            if (messenger?.HasRecipientsForMessage<TotalSearchSpaceIncreasedMessage>() ?? false)
            {
                // this will be expensive, so only execute it if we need the message, otherwise
                // it can appear to take an excessive amount of time to load even when the search has not started yet
                messenger.Send(new TotalSearchSpaceIncreasedMessage(GetNumProteoformsInDatabase()));
            }

            var precursorMassType = MassType.Monoisotopic;
            // Stays null when targets is null or has no precursor. The filter then has no mass
            // windows, and every row passes to GetFormsInternal.
            IEnumerable<IInferredNeutralMass> allPrecursors = null;
            if (targets != null && targets.SelectMany(t => t.Precursors).Any())
            {
                // Get precursor mass type from the targets
                precursorMassType = targets.SelectMany(t => t.Precursors).First().MassType;

                // Check to make sure all the masses have the same mass type
                if (targets.SelectMany(t => t.Precursors).Any(p => p.MassType != precursorMassType))
                {
                    // A single mass type is required because one mass column is chosen for the
                    // whole SQL filter.
                    throw new ArgumentException("Precursors do not all have the same mass type.", nameof(targets));
                }

                // Left lazy, so the precursors are enumerated again by each consumer below.
                allPrecursors = targets.SelectMany(x => x.Precursors);
            }
            string filterString = GetFilterString(allPrecursors, precursorMassType, out bool usedMergedRanges);

            int rowCount = 0;
            int progressIncrement = 1;
            if (progress != null)
            {
                // Counting runs a second query over the same filter, so it is paid only when
                // progress is wanted.
                rowCount = GetNumProteoformsFromQuery(filterString);
                // The +1 keeps the modulus non-zero when there are fewer than 100 rows. For
                // example, 250 rows give an increment of 3, so progress is reported on every third
                // row, about 100 reports in all.
                progressIncrement = rowCount / 100 + 1;
            }

            string query =
            $@"
SELECT PF.fid, PF.id, PF.seq, PF.monoMass, PF.avMass, PF.numBases, G.description, s.Sequence as proteinSequence
FROM protein_form AS PF
INNER JOIN gene AS G ON G.id = PF.id
INNER JOIN protein_sequence s on s.id = G.ProteinSequenceid
{filterString}";

            bool onlyConsiderSubsequences = _parameters.OnlyConsiderSubsequences;

            IEnumerable<ICandidateProteoform> proteoforms = null;

            // If we only looked at the merged range, then the subsequent parts of the query do not match, so skip
            if (usedMergedRanges || onlyConsiderSubsequences || allPrecursors == null)
            {
                // Rows from this path are not re-checked against precursors. Either the SQL
                // windows were exact, the subsequence search matches later, or there were no
                // precursors at all.
                proteoforms = GetFormsInternal(query,
                                               progress,
                                               rowCount,
                                               progressIncrement);
            }
            else
            {
                // Ordering by mass is required by the single forward walk in
                // GetFormsInternalWithFiltering.
                query += precursorMassType == MassType.Monoisotopic ? " order by PF.monoMass" : " order by PF.avMass";
                // Sorted ascending to pair with the mass-ordered rows.
                double[] orderedMasses = allPrecursors.Select(x => x.Mass)
                                                      .OrderBy(x => x)
                                                      .ToArray();

                proteoforms = GetFormsInternalWithFiltering(query,
                                                            orderedMasses,
                                                            precursorMassType,
                                                            progress,
                                                            rowCount,
                                                            progressIncrement);
            }

            foreach (var form in proteoforms)
            {
                // Check to see if there is a cancel request
                if (cancellationToken.IsCancellationRequested)
                {
                    // Breaking here disposes the inner enumerator, which closes its connection.
                    break;
                }

                // With subsequences on, one database form can expand into several candidates, one
                // for each fitting subsequence.
                if (onlyConsiderSubsequences)
                {
                    foreach (var proteoform in GetCandidates(form,
                                                             targets,
                                                             _infoProvider))
                    {
                        yield return proteoform;
                    }
                }
                else
                {
                    yield return form;
                }
            }
        }

        /// <summary>
        /// Gets candidate proteoforms for ALL decoys in addition to all targets but does not load all proteoforms into memory first
        /// </summary>
        /// <param name="contexts">The contexts for which to get candidates</param>
        /// <param name="numDecoys">The number of decoys being used for each target</param>
        /// <param name="messenger">The messenger being used run the process; can be null if unused</param>
        /// <param name="cancellationToken">A token to monitor for cancellation requests</param>
        /// <param name="progress">A progress tracker for the run</param>
        /// <returns>All the <see cref="ICandidateTargetSearchContext"/>s for ALL decoys and ALL targets</returns>
        public IEnumerable<ICandidateTargetSearchContext> GetCandidateTargetSearchContexts(IEnumerable<ITargetSearchContextNew> contexts,
                                                                                        int numDecoys,
                                                                                        IMessenger messenger = null,
                                                                                        CancellationToken cancellationToken = default,
                                                                                        IProgress<double> progress = null)
        {
            if (messenger?.HasRecipientsForMessage<TotalSearchSpaceIncreasedMessage>() ?? false)
            {
                // this will be expensive, so only execute it if we need the message,
                // otherwise it can appear to take an excessive amount of time to
                // load even when the search has not started yet
                messenger.Send(new TotalSearchSpaceIncreasedMessage(GetNumProteoformsInDatabase()));
            }

            ITargetSearchContextNew[] contextsArray = null;
            ITargetMatchInfo[] precursorMatchers = null;
            var precursorMassType = MassType.Monoisotopic;
            IEnumerable<IInferredNeutralMass> allPrecursors = null;
            double minimumPrecursorMass = 0;
            if (contexts is ITargetSearchContextNew[] targetsArray)
            {
                contextsArray = targetsArray;
            }
            else
            {
                contextsArray = contexts.ToArray();
            }

            precursorMatchers = contexts.Select(x => x.TargetMatchInfo).ToArray();
            allPrecursors = precursorMatchers.SelectMany(t => t.Precursors);
            // Min throws on an empty contexts sequence, so at least one precursor is required.
            // This value later drives the skip in GetCandidatePairsBioMarker.
            minimumPrecursorMass = allPrecursors.Min(x => x.Mass);

            // Get precursor mass type from the targets
            precursorMassType = precursorMatchers.First().Precursors.First().MassType;

            // Check to make sure all the masses have the same mass type
            if (precursorMatchers.SelectMany(t => t.Precursors).Any(p => p.MassType != precursorMassType))
            {
                // One mass type is required so that a single column serves both the filter and the
                // matching.
                throw new ArgumentException("Precursors do not all have the same mass type.", "targets");
            }

            string filterString = GetFilterString(allPrecursors, precursorMassType, out bool usedMergedRanges);

            int rowCount = 0;
            if (progress != null)
            {
                rowCount = GetNumProteoformsFromQuery(filterString);
            }

            string query =
@"
SELECT PF.fid, PF.id, PF.seq, PF.monoMass, PF.avMass, PF.numBases, G.description, s.Sequence as proteinSequence
FROM protein_form AS PF
INNER JOIN gene AS G ON G.id = PF.id
INNER JOIN protein_sequence s on s.id = G.ProteinSequenceid
" + filterString;

            if (_parameters.OnlyConsiderSubsequences)
            {
                // No ordering is added here, because each row is slid against all precursors
                // independently.
                return GetCandidatePairsBioMarker(query,
                                                  contextsArray,
                                                  numDecoys,
                                                  _parameters.PrecursorTolerance,
                                                  precursorMassType,
                                                  rowCount,
                                                  minimumPrecursorMass,
                                                  cancellationToken,
                                                  progress);
            }
            else
            {
                // OrderedMatching walks rows and precursors together, so rows must arrive
                // ascending by mass.
                query += precursorMassType == MassType.Monoisotopic ? " order by PF.monoMass" : " order by PF.avMass";
                return GetCandidatePairsAbsoluteMass(query,
                                                     contextsArray,
                                                     numDecoys,
                                                     _parameters.PrecursorTolerance,
                                                     rowCount,
                                                     cancellationToken,
                                                     progress);
            }
        }

        private IEnumerable<ICandidateTargetSearchContext> GetCandidatePairsAbsoluteMass(string query,
                                                                                         ITargetSearchContextNew[] contextsArray,
                                                                                         int numDecoys,
                                                                                         ITolerance tolerance,
                                                                                         int resultCount,
                                                                                         CancellationToken cancellationToken = default,
                                                                                         IProgress<double> progress = null)
        {
            Dictionary<IInferredNeutralMass, ITargetSearchContextNew> precursorMap = new Dictionary<IInferredNeutralMass, ITargetSearchContextNew>();
            List<IInferredNeutralMass> allPrecursors = new List<IInferredNeutralMass>();
            for (int i = 0; i < contextsArray.Length; i++)
            {
                var precursors = contextsArray[i].TargetMatchInfo.Precursors;
                for (int j = 0; j < precursors.Length; j++)
                {
                    // Add throws when the same precursor instance appears in two contexts, because
                    // each observation must map back to exactly one context.
                    precursorMap.Add(precursors[j], contextsArray[i]);
                    allPrecursors.Add(precursors[j]);
                }
            }

            // Check to make sure all the masses have the same mass type
            MassType precursorMassType = allPrecursors[0].MassType;
            if (allPrecursors.Any(p => p.MassType != precursorMassType))
            {
                throw new ArgumentException("Precursors do not all have the same mass type.", "precursors");
            }
            // The precursors must be ascending by mass for OrderedMatching, because the query rows
            // are also ordered by mass.
            allPrecursors.Sort(CompareMasses);

            IInferredNeutralMass[] precursorsArray = allPrecursors.ToArray();
            // Same increment rule as in GetCandidates. resultCount is 0 when progress is null,
            // which gives an increment of 1, but then no report is ever made.
            int progressIncrement = resultCount / 100 + 1;
            int count = 0;
            using (var conn = GetConnection())
            {
                var results = conn.DeferredQuery<ProteoformRow>(query);
                ProteoformRow currentRow = null;
                ICandidateProteoform[] decoys = null;
                // The matched row mass follows the precursor mass type, so average precursors are
                // compared with avMass, not monoMass.
                Func<ProteoformRow, double> massFunc = precursorMassType == MassType.Monoisotopic ? row => row.monoMass : row => row.avMass;
                foreach (var match in OrderedMatchingUtility.OrderedMatching(results,
                                                                             precursorsArray,
                                                                             tolerance,
                                                                             massFunc,
                                                                             precursor => precursor.Mass))
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // Leaving the iterator early still disposes the connection through the
                        // using block.
                        yield break;
                    }

                    var theoreticalCandidate = GetCandidateProteoform(match.Theoretical);
                    // A new decoy set is generated only when the database row changes. Consecutive
                    // matches of the same row against several precursors share one decoy array.
                    // When numDecoys is 0, decoys stays null.
                    if (numDecoys > 0 && currentRow != match.Theoretical)
                    {
                        decoys = new ICandidateProteoform[numDecoys];
                        for (int i = 0; i < numDecoys; i++)
                        {
                            decoys[i] = _decoyCandidateProteoformFactory.GenerateDecoy(theoreticalCandidate, _infoProvider, null);
                        }
                        currentRow = match.Theoretical;
                    }

                    // Each match is traced back through its precursor to the owning context.
                    var context = precursorMap[match.Observation];

                    yield return new CandidateTargetSearchContext(theoreticalCandidate, decoys, context);

                    if (progress != null && count % progressIncrement == 0)
                    {
                        // resultCount comes from a separate COUNT query with the same filter, so
                        // the reported fraction stays below 1 while rows are read.
                        progress?.Report((double)count / resultCount);
                    }
                    count++;
                }
                conn.Close();
            }
        }

        private IEnumerable<ICandidateTargetSearchContext> GetCandidatePairsBioMarker(string query,
                                                                                      ITargetSearchContextNew[] contextsArray,
                                                                                      int numDecoys,
                                                                                      ITolerance tolerance,
                                                                                      MassType precursorMassType,
                                                                                      int resultCount,
                                                                                      double minimumPrecursorMass,
                                                                                      CancellationToken cancellationToken = default,
                                                                                      IProgress<double> progress = null)
        {
            Dictionary<IInferredNeutralMass, ITargetSearchContextNew> precursorMap = new Dictionary<IInferredNeutralMass, ITargetSearchContextNew>();
            List<IInferredNeutralMass> allPrecursors = new List<IInferredNeutralMass>();
            for (int i = 0; i < contextsArray.Length; i++)
            {
                var precursors = contextsArray[i].TargetMatchInfo.Precursors;
                for (int j = 0; j < precursors.Length; j++)
                {
                    precursorMap.Add(precursors[j], contextsArray[i]);
                    allPrecursors.Add(precursors[j]);
                }
            }
            IInferredNeutralMass[] precursorsArray = allPrecursors.ToArray();

            int progressIncrement = resultCount / 100 + 1;
            int count = 0;
            using (var conn = GetConnection())
            {
                var results = conn.DeferredQuery<ProteoformRow>(query);

                var slider = new ProteoformSlider();
                foreach (var proteoform in results)
                {
                    // Check to see if there is a cancel request
                    if (cancellationToken.IsCancellationRequested)
                    {
                        yield break;
                    }

                    // A row lighter than the lightest precursor is skipped. Its subsequences are
                    // shorter, so they cannot reach any precursor mass either.
                    if ((precursorMassType == MassType.Monoisotopic ? proteoform.monoMass : proteoform.avMass) < minimumPrecursorMass)
                    {
                        continue;
                    }

                    var theoreticalCandidate = GetCandidateProteoform(proteoform);

                    // Decoys below are built from the slid theoretical form, not the whole
                    // database row.
                    foreach (var match in slider.Slide(theoreticalCandidate, precursorsArray, tolerance, precursorMassType, _infoProvider))
                    {
                        var context = precursorMap[match.Observation];

                        // The subsequence path builds fresh decoys for every slid match. When
                        // numDecoys is 0, this is an empty array rather than null.
                        var decoys = new ICandidateProteoform[numDecoys];
                        for (int i = 0; i < numDecoys; i++)
                        {
                            decoys[i] = _decoyCandidateProteoformFactory.GenerateDecoy(match.Theoretical, _infoProvider, null);
                        }

                        yield return new CandidateTargetSearchContext(match.Theoretical, decoys, context);
                    }

                    if (progress != null && count % progressIncrement == 0)
                    {
                        progress?.Report((double)count / resultCount);
                    }
                    count++;
                }
                conn.Close();
            }
        }
        #endregion

        #region Query Helpers

        /// <summary>
        /// Gets the total number of proteoforms present within the database
        /// </summary>
        /// <returns>The total number of proteoforms in the database</returns>
        public int GetNumProteoformsInDatabase()
        {
            string query = "SELECT COUNT(*) FROM protein_form";
            using (var conn = GetConnection())
            {
                // Counts every row regardless of gene, basic or mass filters, so it can exceed the
                // number searched.
                int count = conn.ExecuteScalar<int>(query);
                conn.Close();
                return count;
            }
        }

        private int GetNumProteoformsFromQuery(string filterString)
        {
            // The same WHERE clause as the main query, so the count matches the rows that will be
            // read.
            string query = "SELECT count(*) FROM protein_form AS PF " + filterString;
            using (var conn = GetConnection())
            {
                int count = conn.ExecuteScalar<int>(query);
                conn.Close();
                return count;
            }
        }

        /// <summary>
        /// Gets a connection to the database
        /// </summary>
        /// <returns>A database connection</returns>
        private SQLiteConnection GetConnection()
        {
            // Every query opens its own read-only connection, so several enumerations can run side
            // by side without sharing state. Each one is released when its using block ends.
            return new SQLiteConnection(_databaseFile, SQLiteOpenFlags.ReadOnly, true);
        }

        private string GetFilterString(IEnumerable<IInferredNeutralMass> precursors,
                                       MassType precursorMassType,
                                       out bool usedMergedRanges)
        {
            // List of filters applied to the sequence
            List<string> seqFilters = new List<string>(3);
            usedMergedRanges = false;

            // Optionally add filter string to select out only the basic sequences
            if (_onlyBasic)
            {
                // Every filter in seqFilters is combined with AND, while the precursor windows are
                // combined with OR inside one parenthesised group.
                seqFilters.Add($"basicSeq = 1");
            }

            // Optionally add gene ids to the filter string
            if (_geneIds != null && _geneIds.Count > 0)
            {
                // Gene ids are integers, so joining them straight into the IN list cannot inject
                // text.
                seqFilters.Add($"PF.id IN ({string.Join(",", _geneIds)})");
            }

            List<string> precursorFilters = new List<string>(3);

            // Add filter strings for set of precursors if there are any
            if (precursors != null && precursors.Any())
            {
                // Get all fixed mod masses
                string fixedModMasses = null;
                if (_fixedModifications != null && _fixedModifications.Count > 0)
                {
                    var mass = new StringBuilder();
                    foreach (var mod in _fixedModifications)
                    {
                        // Each fixed modification subtracts count times mass from both bounds,
                        // where PF.<symbol> is the per-residue column for that target. For a
                        // window of 10114.04 to 10116.04 with two such residues of mass 57.02, the
                        // stored mass must lie between 10000.00 and 10002.00. InvariantCulture
                        // keeps the decimal point valid in SQL on any locale.
                        mass.Append(string.Format(CultureInfo.InvariantCulture, " - (PF.{0} * {1})", mod.Target.Symbol, mod.GetMass(precursorMassType)));
                    }
                    fixedModMasses = mass.ToString();
                }

                string massField = precursorMassType == MassType.Monoisotopic ? "monoMass" : "avMass";

                // Add ranges around all the precursors if the tolerance isn't absolute
                if (!_parameters.OnlyConsiderSubsequences && _parameters.PrecursorTolerance != null)
                {
                    var individualRanges = precursors.Select(p =>
                    {
                        double mid = p.Mass;
                        // The tolerance may depend on the mass itself, so each precursor gets its
                        // own half-width.
                        double tolerance = _parameters.PrecursorTolerance.GetTolerance(mid);
                        return new Range(mid - tolerance, mid + tolerance);
                    }).ToList();

                    ICollection<Range> ranges = Range.Merge(individualRanges).ToList();
                    // More than 20 merged windows are collapsed into one span from the lowest
                    // window minimum to the highest window maximum, so the query stays short. That
                    // span can also admit rows lying between precursors, and usedMergedRanges
                    // stays false so the caller re-checks each row in
                    // GetFormsInternalWithFiltering.
                    if(ranges.Count > 20)
                    {
                        ranges = new[] { new Range(individualRanges.Min(x => x.Min), individualRanges.Max(x => x.Max)) };
                    }
                    else
                    {
                        // With 20 or fewer windows the SQL already holds each exact window, so the
                        // caller can take every returned row without re-checking it against the
                        // precursors.
                        usedMergedRanges = true;
                    }
                    foreach (var range in ranges)
                    {
                        precursorFilters.Add(string.Format(CultureInfo.InvariantCulture,
                                             @"({0} >= {1}{3} AND {0} <= {2}{3})",
                                             massField,
                                             range.Min,
                                             range.Max,
                                             fixedModMasses));
                    }
                }
            }
            if (precursorFilters.Count > 0)
            {
                seqFilters.Add($"({string.Join(" OR ", precursorFilters)})");
            }


            if (seqFilters.Count > 0)
            {
                return $"WHERE {string.Join(" AND ", seqFilters)}";
            }
            // there are no filters being applied, everywhere is a hit
            return null;
        }

        #endregion

        #region Query

        /// <summary>
        /// Queries the database to get candidate proteoforms and filters based on the precursors.
        /// Will yield results as they're queried rather than all at once.
        /// </summary>
        /// <param name="query">The query to execute</param>
        /// <param name="orderedMasses">The set of precursors to use</param>
        /// <param name="progress">The progress tracker for the run</param>
        /// <param name="resultCount">The number of results</param>
        /// <param name="progressIncrement">The increment for the progress report</param>
        /// <returns>All candidate proteoforms that match the given filtering and query</returns>
        private IEnumerable<ICandidateProteoform> GetFormsInternalWithFiltering(string query,
                                                                                double[] orderedMasses,
                                                                                MassType massType,
                                                                                IProgress<double> progress,
                                                                                int resultCount,
                                                                                int progressIncrement)
        {
            using (var conn = GetConnection())
            {
                int precursorIndex = 0;
                ITolerance tolerance = _parameters.PrecursorTolerance;
                int count = 0;
                foreach (var proteoform in conn.DeferredQuery<ProteoformRow>(query))
                {
                    // This walk moves forward only. It is correct only while the rows come back
                    // ordered by the compared mass column and orderedMasses is ascending. A positive compare
                    // advances to the next precursor, and the index never goes back, so later rows
                    // are never tested against lighter precursors.
                    double rowMass = massType == MassType.Monoisotopic ? proteoform.monoMass : proteoform.avMass;
                    int compare = tolerance.IsWithinTolerance(rowMass, orderedMasses[precursorIndex]);
                    // The index stops at the last precursor. Rows heavier than every precursor
                    // then keep comparing against that last one and are not yielded.
                    while (compare > 0 && precursorIndex < orderedMasses.Length - 1)
                    {
                        compare = tolerance.IsWithinTolerance(rowMass, orderedMasses[++precursorIndex]);
                    }
                    if (compare == 0)
                    {
                        yield return GetCandidateProteoform(proteoform);
                    }

                    if (progress != null && count % progressIncrement == 0)
                    {
                        progress.Report((double)count / resultCount);
                    }
                    count++;
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Queries the database using the given query.
        /// Yields results as they're found rather than reporting them all at once.
        /// </summary>
        /// <param name="query">The query to run</param>
        /// <param name="progress">The progressor to report progress to</param>
        /// <param name="resultCount">The total number of results</param>
        /// <param name="progressIncrement">The number to increment progress with</param>
        /// <returns>All candidate proteoforms from the given query</returns>
        private IEnumerable<ICandidateProteoform> GetFormsInternal(string query,
                                                                   IProgress<double> progress,
                                                                   int resultCount,
                                                                   int progressIncrement)
        {
            using (var conn = GetConnection())
            {
                int count = 0;
                foreach (var proteoform in conn.DeferredQuery<ProteoformRow>(query))
                {
                    yield return GetCandidateProteoform(proteoform);
                    if (progress != null && count % progressIncrement == 0)
                    {
                        progress.Report((double)count / resultCount);
                    }
                    count++;
                }
                conn.Close();
            }
        }
        #endregion

        #region Candidate Proteoforms

        /// <summary>
        /// Converts the given proteoform row into a candidate proteoform
        /// </summary>
        /// <param name="row">The row to convert</param>
        /// <returns>The row as a candidate proteoform</returns>
        private ICandidateProteoform GetCandidateProteoform(ProteoformRow row)
        {
            return GetCandidateProteoform(row.numBases,
                                          row.seq,
                                          row.proteinSequence,
                                          row.description,
                                          _infoProvider,
                                          0,
                                          0,
                                          _translateNTerminalModification,
                                          row.id); // gene id
        }

        /// <summary>
        /// Parses the RESID string into a <see cref="CandidateProteoform"/>
        /// </summary>
        /// <param name="length">The length of the sequence.</param>
        /// <param name="resid">The RESID sequence to parse</param>
        /// <param name="fullSequence">The sequence of the Protein sequence</param>
        /// <param name="description">The description of the sequence</param>
        /// <param name="infoProvider">The <see cref="ICoreInformationProvider"/> to get the masses from.</param>
        /// <param name="monoIsotopicMass">The monoisotopic mass of the proteoform. Leave as 0 to calculate it from the <paramref name="resid"/></param>
        /// <param name="averageMass">The average mass of the proteoform. Leave as 0 to calculate it from the <paramref name="resid"/></param>
        /// <param name="translateNTerminalModification">Whether or not to translate the N-Terminal modification for this sequence</param>
        /// <param name="geneId">The identifier of the <see cref="Gene"/> that this proteoform comes from</param>
        /// <returns>The <see cref="CandidateProteoform"/> from the specified <see cref="string"/>.</returns>
        private static ICandidateProteoform GetCandidateProteoform(int length,
                                                                   string resid,
                                                                   string fullSequence,
                                                                   string description,
                                                                   ICoreInformationProvider infoProvider,
                                                                   double monoIsotopicMass,
                                                                   double averageMass,
                                                                   bool translateNTerminalModification,
                                                                   int geneId)
        {
            if (resid == null || fullSequence == null || description == null)
            {
                throw new TopDownException("Must have RESID string, full sequence, and description.");
            }

            char[] sequence = new char[length];
            IResidue[] residues = new IResidue[length];
            IList<IIndexedModificationIdentifier> indexedMods = new List<IIndexedModificationIdentifier>();
            IModification nTerminalModification = null;
            int numSequences = 0;
            IModification mod = null;
            // Parses RESID text where "(n)" names a RESID modification by number, "[x]" gives a
            // custom mass, and any other character is a residue. A parsed modification waits in
            // mod and is applied to the next residue. A modification with no residue after it is
            // dropped. length must be at least the number of residue characters, or the arrays
            // overflow.
            for (int i = 0; i < resid.Length; i++)
            {
                if (resid[i] == '(')
                {
                    string id = "";
                    i += 1;
                    // An unclosed bracket runs past the end of the string and throws
                    // IndexOutOfRangeException.
                    while (resid[i] != ')')
                    {
                        id += resid[i];
                        i += 1;
                    }
                    mod = infoProvider.GetModification(new ModificationIdentifier("RESID", Convert.ToInt32(id)));
                }
                else if (resid[i] == '[')
                {
                    string inner = "";
                    i += 1;
                    while (resid[i] != ']')
                    {
                        inner += resid[i];
                        i += 1;
                    }
                    mod = new CustomMassModification(Convert.ToDouble(inner, CultureInfo.InvariantCulture));
                }
                else
                {
                    IResidue residue = infoProvider.GetResidue(resid[i]);
                    if (mod != null)
                    {
                        // Translation applies only to a modification on the first residue whose
                        // RESID id is in the listed set. That modification becomes PSI-MOD 1458
                        // and is kept as the N-terminal modification rather than an indexed one.
                        if (translateNTerminalModification && numSequences == 0 &&
                            ((mod.ModificationId >= 41 && mod.ModificationId <= 56) ||
                             (mod.ModificationId == 354 || mod.ModificationId == 364)))
                        {
                            mod = infoProvider.GetModification(new ModificationIdentifier("PSI-MOD", 1458));
                            nTerminalModification = mod;
                        }
                        else
                        {
                            indexedMods.Add(new IndexedModification(mod, numSequences));
                        }

                        // The modification stays on the residue even when it is recorded as
                        // N-terminal, so the mass sum below still includes it.
                        residue = new ModifiedResidue(residue, mod);
                        mod = null;
                    }
                    sequence[numSequences] = resid[i];
                    residues[numSequences] = residue;

                    numSequences += 1;
                }
            }

            string entryAccessionNumber = string.Empty;
            string entryDescription = null;
            string isoformDescription;

            // When the description does not match, every group is an empty string, so the
            // accession and descriptions come out empty instead of throwing.
            Match matchDesc = Regex.Match(description, @">(.*?),\s*([\w\d\-]+);\s*(.*)");
            var dbAcc = matchDesc.Groups[2].Value;
            var dbDesc = matchDesc.Groups[3].Value;

            entryAccessionNumber = ProteomicsUtility.GetUniProtEntryAccession(dbAcc);
            isoformDescription = dbDesc;
            int intStartTax;

            // The text is split at the first " in ". For a group 3 of "Kinase in Mouse",
            // entryDescription is "Kinase" and isoformDescription is "Mouse". Without " in ",
            // entryDescription stays null and isoformDescription keeps the whole text.
            intStartTax = dbDesc.IndexOf(" in ");
            if (intStartTax >= 0)
            {
                isoformDescription = dbDesc.Substring(intStartTax + 4);
                entryDescription = dbDesc.Substring(0, intStartTax);
            }

            // Both masses must be 0 to trigger the calculation. Callers here always pass 0, so the
            // stored monoMass and avMass columns are never used for the candidate. The mass is one
            // water plus every residue, including any modification on it.
            if (monoIsotopicMass == 0 && averageMass == 0)
            {
                monoIsotopicMass = infoProvider.GetWaterMass(MassType.Monoisotopic);
                averageMass = infoProvider.GetWaterMass(MassType.Average);
                foreach (var res in residues)
                {
                    monoIsotopicMass += res.GetMass(MassType.Monoisotopic);
                    averageMass += res.GetMass(MassType.Average);
                }
            }

            // Trailing slots stay as '\0' when length is larger than the number of residue
            // characters.
            string sequenceString = new string(sequence);

            return new CandidateProteoform(residues,
                                          sequenceString,
                                          fullSequence,
                                          nTerminalModification,
                                          indexedMods,
                                          monoIsotopicMass,
                                          averageMass,
                                          entryAccessionNumber,
                                          entryDescription,
                                          dbAcc,
                                          isoformDescription,
                                          geneId,
                                          fullSequence.IndexOf(sequenceString));
        }

        /// <summary>
        /// Creates a Candidate Proteoform directly from a sequence rather than pulling from a database.
        /// Mostly used for special cases when dealing with a singular proteoform only.
        /// </summary>
        /// <param name="resid">The RESID representation of the proteoform</param>
        /// <param name="fullSequence">The expanded sequence associated with the proteoform</param>
        /// <param name="description">The FASTA description associated with the proteoform</param>
        /// <param name="infoProvider">The core information provider to use</param>
        /// <param name="translateNTerminalModification">Whether or not to translate N-terminal modifications</param>
        /// <returns>A new candidate proteoform from the provided information</returns>
        public static ICandidateProteoform CreateCandidateProteoform(string resid,
                                                                     string fullSequence,
                                                                     string description,
                                                                     ICoreInformationProvider infoProvider,
                                                                     bool translateNTerminalModification)
        {
            // Only letters count as residues. The digits inside "(n)" and "[x]" are not letters,
            // so the array length matches the residues parsed.
            int length = resid.Count(char.IsLetter);
            return GetCandidateProteoform(length,
                                         resid,
                                         fullSequence,
                                         description,
                                         infoProvider,
                                         0,
                                         0,
                                         translateNTerminalModification,
                                         1); // the gene ID is unknown here, so a fixed internal one is used
        }

        /// <summary>
        /// Compares two precursors by their mass
        /// </summary>
        /// <param name="a">The first precursor</param>
        /// <param name="b">The second precursor</param>
        /// <returns>The comparison of the masses of the precursors</returns>
        internal static int CompareMasses(IInferredNeutralMass a, IInferredNeutralMass b)
        {
            // Used as the sort key that OrderedMatching relies on.
            return a.Mass.CompareTo(b.Mass);
        }

        #endregion

        #region Helper Classes

        /// <summary>
        /// Helps with getting the proteoforms from the database
        /// </summary>
        private class ProteoformRow
        {
            /// <value>
            /// A description of the proteoform
            /// </value>
            public string description { get; set; }

            /// <value>
            /// The sequence of the proteoform in RESID format
            /// </value>
            public string seq { get; set; }

            /// <value>
            /// The identifier of the proteoform from its gene's protein_form list
            /// </value>
            public int id { get; set; }
            /// <value>
            /// The gene identifier for the proteoform
            /// </value>
            public int fid { get; set; }

            /// <value>
            /// The monoisotopic mass of the proteoform
            /// </value>
            public double monoMass { get; set; }

            /// <value>
            /// The average mass of the proteoform
            /// </value>
            public double avMass { get; set; }

            /// <value>
            /// The number of amino acids in the proteoform
            /// </value>
            public int numBases { get; set; }

            /// <value>
            /// The un-truncated complete amino acid sequence of the protein
            /// </value>
            public string proteinSequence { get; set; }
        }

        /// <summary>
        /// The <see cref="ICandidateProteoform"/> implementation for this provider
        /// </summary>
        private class CandidateProteoform : ICandidateProteoform, IResultChemicalProteoform, IBiologicalProteoform, IProteinIsoformSummary, IProteinEntrySummary
        {
            /// <summary>
            /// Constructs a new Candidate Proteoform
            /// </summary>
            /// <param name="residues">The set of amino acid residues making up the proteoform</param>
            /// <param name="sequence">The sequence of the proteoform as a string</param>
            /// <param name="fullSequence">The complete sequence of the protein</param>
            /// <param name="nTerminalModification">The N-terminal modification</param>
            /// <param name="modifications">The set of modifications</param>
            /// <param name="monoIsotopicMass">The monoisotopic mass</param>
            /// <param name="averageMass">The average mass</param>
            /// <param name="entryAccession">The entry accession</param>
            /// <param name="entryDescription">The description of the entry</param>
            /// <param name="isoformAccession">The isoform accession</param>
            /// <param name="isoformDescription">The description of the isoform</param>
            /// <param name="geneId">The gene identifier of the protein this came from</param>
            /// <param name="startIndex">The starting index in the sequence where the form begins</param>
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
                                       int geneId,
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
                GeneId = geneId;
                StartIndex = startIndex;
            }

            /// <inheritdoc/>
            public int GeneId { get; }
            /// <inheritdoc/>
            public Memory<IResidue> Residues { get; }

            /// <inheritdoc/>
            public IDictionary<string, Scoring.Lambda.IUnitArea> UnitAreasByFragmentationMethod { get; set; }

            /// <inheritdoc/>
            public IBiologicalProteoform BiologicalProteoform => this;
            /// <inheritdoc/>
            public string Sequence { get; }

            /// <inheritdoc/>
            public IModificationIdentifier NTerminalModification { get; }

            /// <inheritdoc/>
            public IModificationIdentifier CTerminalModification => null;

            /// <inheritdoc/>
            public ICollection<IIndexedModificationIdentifier> Modifications { get; }

            /// <inheritdoc/>
            public IResultChemicalProteoform Proteoform => this;

            /// <inheritdoc/>
            public double MonoisotopicMass { get; }

            /// <inheritdoc/>
            public double AverageMass { get; }

            /// <inheritdoc/>
            public double GetMass(MassType massType)
            {
                // Any mass type other than Monoisotopic returns the average mass.
                if (massType == MassType.Monoisotopic)
                {
                    return MonoisotopicMass;
                }
                return AverageMass;
            }

            /// <inheritdoc/>
            public IProteinIsoformSummary Isoform => this;

            /// <inheritdoc/>
            public IChemicalProteoform ChemicalProteoform => this;

            /// <inheritdoc/>
            public int StartIndex { get; }

            /// <inheritdoc/>
            public int EndIndex => FullSequence.Length - 1;

            /// <inheritdoc/>
            string IBiologicalProteoform.Description => null;

            /// <inheritdoc/>
            public ICollection<IProteinFeature> AppliedSequenceFeatures => null;

            /// <inheritdoc/>
            public string IsoformAccession { get; }

            /// <inheritdoc/>
            string IProteinIsoformSummary.AccessionNumber => IsoformAccession;

            /// <inheritdoc/>
            public IProteinEntrySummary ProteinEntry => this;

            /// <inheritdoc/>
            public string IsoformDescription { get; }

            /// <inheritdoc/>
            string IProteinIsoformSummary.Description => IsoformDescription;

            /// <summary>
            /// The full un-truncated sequence of the proteoform protein entry the proteoform came from
            /// </summary>
            private string FullSequence { get; }

            /// <inheritdoc/>
            string IProteinIsoformSummary.Sequence => FullSequence;

            /// <inheritdoc/>
            public string EntryAccession { get; }

            /// <inheritdoc/>
            string IProteinEntrySummary.AccessionNumber => EntryAccession;

            /// <inheritdoc/>
            public string EntryDescription { get; }

            /// <inheritdoc/>
            string IProteinEntrySummary.Description => EntryDescription;

            /// <inheritdoc/>
            public int? TaxonId => null;
        }

        #endregion
    }
}
