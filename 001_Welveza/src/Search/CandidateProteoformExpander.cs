/*
 * Expands each candidate isoform sequence into concrete candidate proteoforms and streams them to
 * the search. GetCandidates pulls sequences from the isoform provider. Depending on the
 * subsequence switch, it either hands every expansion to the base class's target filter, or it
 * first checks that the sequence's possible mass window reaches some target precursor. That window
 * is widened by terminal-modification shifts and by the precursor tolerance. Expansion runs in a
 * fixed order: disulfide-bond combinations, then every mandatory applied modification, then
 * optional PTMs up to a per-proteoform limit, then N- and C-terminal modification combinations,
 * plus a first-residue-removed variant for sequences starting with M. Each variant wraps the form
 * it came from, carries its own residues, mass and modification list, and answers
 * CanApplyModification by chaining down to the base, so earlier features can veto new ones.
 */
using System.Runtime.CompilerServices;
using Welveza.Biochemistry;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using Welveza.Messaging;
using Welveza.Partitioners;
using Welveza.Proteomics;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using TopDownProteomics.Proteomics;

namespace Welveza.Search;

public class CandidateProteoformExpander : SlidingCandidateProteoformProvider, ICandidateProteoformProvider
{
    /// <summary>
    /// Treats two candidates as the same proteoform when the sequence, both terminal modification
    /// identifiers and the hash built from the modification list all match. A null on either side
    /// is never equal, even when both are null. GetHashCode combines the same four values, so
    /// candidates that compare equal also hash alike.
    /// </summary>
    private class ProteoformCandidateEqualityComparer : IEqualityComparer<ICandidateProteoform>
    {
        public bool Equals(ICandidateProteoform x, ICandidateProteoform y)
        {
            if (x == null || y == null)
            {
                return false;
            }
            return x.Proteoform.Sequence == y.Proteoform.Sequence
                   && x.Proteoform.NTerminalModification == y.Proteoform.NTerminalModification
                   && x.Proteoform.CTerminalModification == y.Proteoform.CTerminalModification
                   && ProteomicsUtility.CreateHashFromModifications(x.Proteoform.Modifications) == ProteomicsUtility.CreateHashFromModifications(y.Proteoform.Modifications);
        }
        public int GetHashCode(ICandidateProteoform obj)
        {
            return HashCode.Combine(obj.Proteoform.Sequence, obj.Proteoform.NTerminalModification, obj.Proteoform.CTerminalModification, ProteomicsUtility.CreateHashFromModifications(obj.Proteoform.Modifications));
        }
    }
    private readonly ICoreInformationProvider _coreInformationProvider;
    private readonly ICandidateIsoformSequenceProvider _candidateIsoformSequenceProvider;
    private readonly Parameters _parameters;
    /// <summary>
    /// These four values are copied from the parameters once, in the constructor, so later changes
    /// to the Parameters object do not reach them. The terminal modification lists and the
    /// residue-symbol switch are different: they are read from _parameters on each use.
    /// </summary>
    private readonly ITolerance _precursorTolerance;
    private readonly bool _onlyConsiderSubsequences;
    private readonly int _maxPtmsPerProteoform;
    private readonly int _minimumSequenceLength;

    /// <summary>
    /// Keeps every value in the base class's keyed parameter store. The terminal modification lists
    /// are parsed back with ModificationList.CreateFromString on every get, so each read builds a
    /// fresh collection.
    /// </summary>
    public class Parameters : SlidingParameters
    {
        public const string NTerminalModificationsKey = "n_terminal_modifications";
        public const string CTerminalModificationsKey = "c_terminal_modifications";
        public const string ConsiderAllowedResidueSymbolsForTerminalModsKey = "consider_allowed_residue_symbols_for_terminal_mods";
        public const string MaximumPTMsPerProteoformKey = "maximum_ptms_per_proteoform";
        public const string MinimumSequenceLengthKey = "minimumm_sequence_length";
        /// <summary>
        /// maximumPtmsPerProteoform bounds only the optional PTMs added during expansion.
        /// minimumSequenceLength drops shorter isoform sequences before any expansion happens.
        /// </summary>
        public Parameters(ITolerance precursorTolerance,
            ICollection<IModificationIdentifier> nTermMods = null,
            ICollection<IModificationIdentifier> cTermMods = null,
            bool onlyConsiderSubsequences = false,
            int maximumPtmsPerProteoform = 4,
            int minimumSequenceLength = 4,
            bool considerAllowedResidueSymbolsForTerminalMods = false) : base(precursorTolerance, onlyConsiderSubsequences)
        {
            NTerminalModifications = nTermMods;
            CTerminalModifications = cTermMods;
            MaximumPTMsPerProteoform = maximumPtmsPerProteoform;
            ConsiderAllowedResidueSymbolsForTerminalMods = considerAllowedResidueSymbolsForTerminalMods;
            MinimumSequenceLength = minimumSequenceLength;
        }
        public ICollection<IModificationIdentifier> NTerminalModifications
        {
            get => ModificationList.CreateFromString(GetParameter(NTerminalModificationsKey));
            set => SetParameter(NTerminalModificationsKey, new ModificationList(value));
        }
        public ICollection<IModificationIdentifier> CTerminalModifications
        {
            get => ModificationList.CreateFromString(GetParameter(CTerminalModificationsKey));
            set => SetParameter(CTerminalModificationsKey, new ModificationList(value));
        }
        public bool ConsiderAllowedResidueSymbolsForTerminalMods
        {
            get => GetParameter<bool>(ConsiderAllowedResidueSymbolsForTerminalModsKey);
            set => SetParameter(ConsiderAllowedResidueSymbolsForTerminalModsKey, value);
        }
        public int MaximumPTMsPerProteoform
        {
            get => GetParameter<int>(MaximumPTMsPerProteoformKey);
            set => SetParameter(MaximumPTMsPerProteoformKey, value);
        }
        public int MinimumSequenceLength
        {
            get => GetParameter<int>(MinimumSequenceLengthKey);
            set => SetParameter(MinimumSequenceLengthKey, value);
        }
        /// <summary>
        /// Adds defaults for the two terminal modification lists (empty) and for the PTM limit and
        /// minimum length (4 each), on top of the base defaults. The residue-symbol switch gets no
        /// default here.
        /// </summary>
        public override void EnsureDefaultValues()
        {
            base.EnsureDefaultValues();
            SetParameter(NTerminalModificationsKey, new ModificationList(), false);
            SetParameter(CTerminalModificationsKey, new ModificationList(), false);
            SetParameter(MaximumPTMsPerProteoformKey, 4, false);
            SetParameter(MinimumSequenceLengthKey, 4, false);
        }
    }
    /// <summary>
    /// Both providers are stored for later use: the isoform provider supplies the sequences, and
    /// the core information provider resolves residues and modifications throughout expansion and
    /// mass filtering.
    /// </summary>
    public CandidateProteoformExpander(ICandidateIsoformSequenceProvider candidateIsoformSequenceProvider, ICoreInformationProvider coreInformationProvider, Parameters parameters) : base(parameters)
    {
        _candidateIsoformSequenceProvider = candidateIsoformSequenceProvider;
        _coreInformationProvider = coreInformationProvider;
        _parameters = parameters;
        _precursorTolerance = parameters.PrecursorTolerance;
        _onlyConsiderSubsequences = parameters.OnlyConsiderSubsequences;
        _maxPtmsPerProteoform = parameters.MaximumPTMsPerProteoform;
        _minimumSequenceLength = parameters.MinimumSequenceLength;
    }
    public int GetProteoformsSearchedCount()
    {
        return 0;
    }
    public int GetNumProteoformsInDatabase()
    {
        return GetProteoformsSearchedCount();
    }
    /// <summary>
    /// Expands one isoform into every candidate. For each base candidate it yields the
    /// terminal-modification combinations, and for sequences starting with M it also yields the
    /// same combinations on the variant with the first residue removed. It is an iterator, so the
    /// terminal lists and the switch are read only when enumeration begins.
    /// </summary>
    private IEnumerable<ICandidateProteoform> GetCandidateProteoformsAux(ICandidateIsoformSequence proteinIsoform)
    {
        // Read into locals once per isoform, because each property get on Parameters re-parses the
        // stored list.
        var nTerminalModifications = _parameters.NTerminalModifications;
        var cTerminalModifications = _parameters.CTerminalModifications;
        bool considerAllowedResidueSymbols = _parameters.ConsiderAllowedResidueSymbolsForTerminalMods;
        var sequence = proteinIsoform.Sequence;
        // With the default minimum of 4, a 3-residue sequence yields no candidates at all, not
        // even the unmodified form.
        if (sequence.Length < _minimumSequenceLength)
        {
            yield break;
        }
        foreach (var baseCandidate in GetCandidateProteoforms(proteinIsoform))
        {
            foreach (var proteoform in ApplyTerminalMods(baseCandidate, nTerminalModifications, cTerminalModifications, considerAllowedResidueSymbols))
            {
                yield return proteoform;
            }
            // The clipped variant is tried for every base candidate, including those carrying PTMs
            // or disulfide bonds. Create returns null when any modification sits on the first
            // residue, and that candidate then gets no clipped form.
            if (sequence.StartsWith("M"))
            {
                var firstAARemovalCandidateProteoform = FirstAARemovalCandidateProteoform.Create(baseCandidate, _coreInformationProvider);

                // Apply the terminal mods to the aa-removal proteoforms as well
                if (firstAARemovalCandidateProteoform != null)
                {
                    foreach (var proteoform in ApplyTerminalMods(firstAARemovalCandidateProteoform,
                                                                        nTerminalModifications,
                                                                        cTerminalModifications,
                                                                        considerAllowedResidueSymbols))
                    {
                        yield return proteoform;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Forms the cross product of N- and C-terminal options, each side including the unmodified
    /// form. For example, two usable N-terminal mods and one C-terminal mod give (1+2) × (1+1) = 6
    /// proteoforms per candidate, the first being the untouched candidate.
    /// </summary>
    private IEnumerable<IModifyableResultCandidateProteoform> ApplyTerminalMods(IModifyableResultCandidateProteoform baseCandidate,
        IEnumerable<IModificationIdentifier> nTerminalModifications,
        IEnumerable<IModificationIdentifier> cTerminalModifications, bool considerAllowedResidueSymbols)
    {
        foreach (var proteoform in ApplyTerminalMods(baseCandidate, nTerminalModifications, Terminus.N, considerAllowedResidueSymbols))
        {
            foreach (var withC in ApplyTerminalMods(proteoform, cTerminalModifications, Terminus.C, considerAllowedResidueSymbols))
            {
                yield return withC;
            }
        }
    }
    /// <summary>
    /// Yields the candidate itself and then one variant per usable modification on the given
    /// terminus. Modifications are applied one at a time, never stacked together on the same
    /// terminus.
    /// </summary>
    private IEnumerable<IModifyableResultCandidateProteoform> ApplyTerminalMods(IModifyableResultCandidateProteoform baseCandidate,
        IEnumerable<IModificationIdentifier> terminalModifications,
        Terminus terminus,
        bool considerAllowedResidueSymbols)
    {
        // The unmodified form always comes first. FindMinMaxTermModShifts relies on this when it
        // keeps a zero shift inside the mass window.
        yield return baseCandidate;
        if (terminalModifications.IsNotNullAndAny())
        {
            foreach (var mod in terminalModifications)
            {
                var modObj = _coreInformationProvider.GetModification(mod);
                // When the switch is on, a modification is skipped if it names allowed residues
                // and the residue at that terminus is not among them. A modification whose
                // AllowedResidueSymbols is null is accepted on any residue. An empty sequence
                // bypasses the check.
                if (considerAllowedResidueSymbols && baseCandidate.Sequence.Length > 0)
                {
                    char residueSymbol = terminus == Terminus.N ? baseCandidate.Sequence[0] : baseCandidate.Sequence[^1];
                    if (modObj.AllowedResidueSymbols != null && !modObj.AllowedResidueSymbols.Contains(residueSymbol))
                    {
                        continue;
                    }
                }
                // If the modification lookup returns null, Create hands back the original
                // candidate, so the unmodified form is yielded again.
                var temp = TerminallyModifiedCandidateProteoform.Create(baseCandidate, terminus, modObj);
                if (temp != null)
                {
                    yield return temp;
                }
            }
        }
    }
    /// <summary>
    /// Builds every combination of the isoform's disulfide-bond features that can coexist. Each
    /// bond places the given half-bond modification on both of its residues.
    /// </summary>
    private IEnumerable<IModifyableResultCandidateProteoform> ApplyDisulfideBonds(ICandidateIsoformSequence baseCandidate, IModification halfDisulfideBond)
    {
        // Starts from the bare sequence, so the form with no bonds is always in the result.
        IList<IModifyableResultCandidateProteoform> currentForms = [BaseCandidateProteoform.Create(baseCandidate, _coreInformationProvider)];
        List<IModifyableResultCandidateProteoform> temp = [];
        // A null PossibleModifications leaves only the bare form.
        var disulfidebonds = baseCandidate.PossibleModifications?.Where(m => m.Type == ProteinFeatureType.DisulfideBond);
        if (disulfidebonds != null)
        {
            foreach (var modification in disulfidebonds)
            {
                // Each bond is tried on every form present before this bond, and the new forms are
                // added only after the inner loop. This avoids changing the list while it is being
                // enumerated and lets combinations grow as a power set. For example, two
                // non-colliding bonds give 1 → 2 → 4 forms, while a bond that collides with an
                // earlier one is rejected on the forms already carrying it.
                foreach (var candidateProteoform in currentForms)
                {
                    var temporary = DisulfideBondCandidateProteoform.Create(candidateProteoform, modification, halfDisulfideBond);
                    if (temporary != null)
                    {
                        temp.Add(temporary);
                    }
                }
                currentForms.AddRange(temp);
                temp.Clear();
            }
        }
        return currentForms;
    }
    /// <summary>
    /// Produces the modified forms for one isoform in three stages: disulfide combinations, then
    /// every mandatory applied modification, then optional PTMs. The stages run in this order so
    /// that later features are checked for collisions against those already placed.
    /// </summary>
    private IEnumerable<IModifyableResultCandidateProteoform> GetCandidateProteoforms(ICandidateIsoformSequence proteinIsoform)
    {
        IList<IModifyableResultCandidateProteoform> currentLookingForms = [];
        IList<IModifyableResultCandidateProteoform> temp = [];

        // Copied before the disulfide step, then filtered so that only non-disulfide features
        // remain for the optional-PTM stage. A null feature list stays null and later becomes an
        // empty sequence.
        IList<IProteinFeature> nonDisulfidebonds = proteinIsoform.PossibleModifications?.ToList();
        // The half-bond modification is resolved by a fixed PSI-MOD identifier, and
        // ApplyDisulfideBonds applies it at both bonded residues.
        currentLookingForms = ApplyDisulfideBonds(proteinIsoform, _coreInformationProvider.GetModification(new ModificationIdentifier("PSI-MOD", 798))).ToList();
        nonDisulfidebonds = nonDisulfidebonds?.Where(f => f.Type != ProteinFeatureType.DisulfideBond).ToList();
        // Applied modifications are mandatory and do not count toward the PTM limit
        // (modCountsTowardsLimit is false).
        if (proteinIsoform.AppliedModifications.IsNotNullAndAny())
        {
            foreach (var feature in proteinIsoform.AppliedModifications)
            {
                IModification modification;
                // Custom mass and custom formula features build their modification directly from
                // the feature; every other type is looked up through the core information
                // provider.
                if (feature.Type == ProteinFeatureType.CustomMassModification)
                {
                    modification = CustomMassModification.CreateFromFeature(feature);
                }
                else if (feature.Type == ProteinFeatureType.CustomFormulaModification)
                {
                    modification = CustomFormulaModification.CreateFromFeature(feature, _coreInformationProvider);
                }
                else
                {
                    modification = _coreInformationProvider.GetModification(feature);
                }
                foreach (var currentProteoform in currentLookingForms)
                {
                    var temporary = ModifiedCandidateProteoform.Create(currentProteoform, feature, modification, false);
                    if (temporary != null)
                    {
                        temp.Add(temporary);
                    }
                }
                // Replacing the list, rather than appending to it, drops every form that could not
                // take this modification. If none could, no candidates remain for this isoform.
                currentLookingForms = temp;
                temp = [];
            }
        }

        // Apply PTMs, only for a limited number per proteoform
        var partitioner = new GreedyPartitioner<IProteinFeature>((l, i) => l[0].Index == i.Index);
        // The features are sorted by Index first, so that all features sharing a position are
        // adjacent when handed to the ordered partitioner.
        foreach (var group in partitioner.PartitionOrderedEnumerable(nonDisulfidebonds?.OrderBy(m => m.Index) ?? Enumerable.Empty<IProteinFeature>(), 0))
        {
            // Every PTM in a group branches only from the forms that existed before the group,
            // because temp is merged after the group finishes. Alternatives at one position
            // therefore never stack. Starting from [A], a group at position 5 with PTMs p and q
            // gives [A, A+p, A+q]. A following group with one PTM r then adds A+r, A+p+r and
            // A+q+r, giving six forms.
            foreach (var PTM in group)
            {
                IModification modification;
                if (PTM.Type == ProteinFeatureType.CustomMassModification)
                {
                    modification = CustomMassModification.CreateFromFeature(PTM);
                }
                else if (PTM.Type == ProteinFeatureType.CustomFormulaModification)
                {
                    modification = CustomFormulaModification.CreateFromFeature(PTM, _coreInformationProvider);
                }
                else
                {
                    modification = _coreInformationProvider.GetModification(PTM);
                }
                foreach (var currentProteoform in currentLookingForms)
                {
                    // NumPTMs counts only optional PTMs. With the default limit of 4, a form
                    // already carrying four of them is left unextended, while disulfide bonds,
                    // applied modifications and terminal mods never count.
                    if (currentProteoform.NumPTMs < _maxPtmsPerProteoform)
                    {
                        var temporary = ModifiedCandidateProteoform.Create(currentProteoform, PTM, modification, true);
                        if (temporary != null)
                        {
                            temp.Add(temporary);
                        }
                    }
                }
            }
            currentLookingForms.AddRange(temp);
            temp.Clear();
        }

        return currentLookingForms;
    }

    /// <summary>
    /// Iterator: nothing runs until the result is enumerated, and each isoform is fetched, counted
    /// and expanded only as enumeration reaches it. The terminal modification lists are resolved to
    /// IModification objects once, up front, for the mass-window check.
    /// </summary>
    public override IEnumerable<ICandidateProteoform> GetCandidates( IEnumerable<ITarget> targets, IMessenger? messenger = null, CancellationToken cancellationToken = default, IProgress<double>? progress = null)
    {
        var nTermMods = _parameters.NTerminalModifications?.Select(_coreInformationProvider.GetModification).ToList();
        var cTermMods = _parameters.CTerminalModifications?.Select(_coreInformationProvider.GetModification).ToList();
        foreach (var candidateIsoformSequence in _candidateIsoformSequenceProvider.GetCandidateIsoformSequences(messenger, cancellationToken, progress))
        {
            // The search-space count is computed only when some recipient listens for that
            // message, avoiding the cost otherwise. It is sized from the numbers of N- and
            // C-terminal mods, each treated as 0 when its list is null.
            if (messenger?.HasRecipientsForMessage<TotalSearchSpaceIncreasedMessage>() ?? false)
            {
                var count = candidateIsoformSequence.GetProteoformCount(nTermMods?.Count ?? 0, cTermMods?.Count ?? 0);
                messenger.Send(new TotalSearchSpaceIncreasedMessage(count));
            }
            if (_onlyConsiderSubsequences)
            {
                // In this mode every expansion is passed, together with the targets and a
                // duplicate comparer, to the base class's GetCandidates, which decides what to
                // yield.
                var proteoforms = GetCandidateProteoformsAux(candidateIsoformSequence);

                // Filter based on target masses and tolerance
                foreach (var candidate in GetCandidates(proteoforms, targets, _coreInformationProvider, new ProteoformCandidateEqualityComparer()))
                {
                    yield return candidate;
                }
            }
            else
            {
                // Otherwise a single sequence-level mass check gates the whole isoform: either all
                // of its expansions are yielded unfiltered, or none are.
                if (IsCandidateIsoformSequenceValidForAnyTarget(candidateIsoformSequence, targets, nTermMods, cTermMods))
                {
                    foreach (var proteoform in GetCandidateProteoformsAux(candidateIsoformSequence))
                    {
                        yield return proteoform;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Decides whether any proteoform of this isoform could land near a target precursor. It builds
    /// a lowest-to-highest possible mass range for both monoisotopic and average mass, widens it
    /// for methionine loss and terminal mods, applies the precursor tolerance, and tests every
    /// target. With null targets, every isoform passes.
    /// </summary>
    private bool IsCandidateIsoformSequenceValidForAnyTarget(ICandidateIsoformSequence candidateIsoformSequence, IEnumerable<ITarget> targets, IEnumerable<IModification> nTermMods, IEnumerable<IModification> cTermMods)
    {
        if (targets == null)
        {
            return true;
        }

        // Compute the range of masses possible 
        IDualMass minMass = new MassPair(candidateIsoformSequence.GetMinimumMass(), candidateIsoformSequence.GetMinimumMass(MassType.Average));
        IDualMass maxMass = new MassPair(candidateIsoformSequence.GetMaximumMass(), candidateIsoformSequence.GetMaximumMass(MassType.Average));

        // Subtract off the mass of Methionine if appropriate
        if (candidateIsoformSequence.Sequence[0] == 'M')
        {
            // Only the lower bound drops, since the clipped variant is lighter than the
            // full-length forms, and the full-length forms still set the upper bound.
            minMass = minMass.Subtract(_coreInformationProvider.GetResidue('M').GetChemicalFormula());
        }

        // Figure out the min and max N-term and C-term modification shifts
        var termModShifts = FindMinMaxTermModShifts(nTermMods, cTermMods);
        var minTermShift = termModShifts.Item1;
        var maxTermShift = termModShifts.Item2;

        // The minimum shift is never positive and the maximum never negative, so these additions
        // can only widen the window.
        minMass = minMass.Add(minTermShift);
        maxMass = maxMass.Add(maxTermShift);

        // Generate the mass ranges and gather the tolerances
        var monoMassRange = new Range(minMass.GetMass(), maxMass.GetMass());
        // Each theoretical range, monoisotopic and average, is turned into an observed-mass range
        // through the precursor tolerance, separately for each mass type.
        var monoRange = _precursorTolerance.MassRangeFromTheoreticalRange(monoMassRange);
        var avMassRange = new Range(minMass.GetMass(MassType.Average), maxMass.GetMass(MassType.Average));
        var avRange = _precursorTolerance.MassRangeFromTheoreticalRange(avMassRange);
        // Any() stops at the first target that passes, so the remaining targets are not examined.
        return targets.Any(t => IsCandidateIsoformSequenceValidForTarget(t, monoRange, avRange));
    }
    /// <summary>
    /// A target passes when it has no precursors, or when at least one precursor mass falls in the
    /// range matching that precursor's mass type.
    /// </summary>
    private bool IsCandidateIsoformSequenceValidForTarget(ITarget target, Range monoRange, Range avRange)
    {

        // If there are no precursors, then we can't really filter much
        if (!target.Precursors.IsNotNullAndAny())
        {
            return true;
        }

        // Loop through the precursors to try to find any masses within the tolerance ranges
        foreach (var p in target.Precursors)
        {
            // Monoisotopic precursors are tested against the monoisotopic range; every other mass
            // type uses the average range.
            var range = p.MassType == MassType.Monoisotopic ? monoRange : avRange;
            if (range.IsInRange(p.Mass))
            {
                // If we find a good target, we can just exit early with positive results
                return true;
            }
        }

        // If we didn't find any good precursors, then this sequence is out
        return false;
    }
    /// <summary>
    /// Returns the lowest and highest total terminal shift as mass pairs, taking the monoisotopic
    /// and average minima or maxima independently across mods. The minimum is clamped to at most
    /// zero and the maximum to at least zero, keeping the unmodified case inside the window.
    /// </summary>
    private Tuple<IDualMass, IDualMass> FindMinMaxTermModShifts(IEnumerable<IModification> nTermMods, IEnumerable<IModification> cTermMods)
    {
        // Create a mass pair that has no difference relative to an unmodified precursor
        // If we end up reporting a negative difference, this is incorrect and precursors will be missed later
        IDualMass minShift = new MassPair(0, 0);
        IDualMass maxShift = new MassPair(0, 0);

        if (nTermMods.IsNotNullAndAny())
        {
            // These two modifications may come from completely different modifications (one from each list) and are NOT paired
            //      The idea here is we are going to increase or decrease the size of the precursor mass window to ensure that
            //      the terminal modifications are accounted for, so a protein that COULD match based on the precursor window
            //      and available mods doesn't incorrectly get skipped. In reality, an event that follows this path would never
            //      be able to physically take place, but because of mass degeneracy and the wide tolerances available, these
            //      might be crystallized in a single warped mass pair. This is merely warping the precursor search window to
            //      ensure maximal inclusion and will be corrected in further processing for the individual precursors.
            IDualMass thisMinShift = new MassPair(nTermMods.Min(m => m.GetDeltaMass(MassType.Monoisotopic)), nTermMods.Min(m => m.GetDeltaMass(MassType.Average)));
            // NON-negative num masses can result in the current minimum being too high to pass validity
            if (thisMinShift.GetMass() <= 0) minShift = thisMinShift;
            // For example, with N-terminal deltas of +42 and -17, the minimum is -17 and the
            // maximum +42, judged by the value GetMass() returns with no argument.
            IDualMass thisMaxShift = new MassPair(nTermMods.Max(m => m.GetDeltaMass(MassType.Monoisotopic)), nTermMods.Max(m => m.GetDeltaMass(MassType.Average)));
            // NON-negative num masses can result in the current maximum being too high to pass validity
            if (thisMaxShift.GetMass() >= 0) maxShift = thisMaxShift;
        }

        if (cTermMods.IsNotNullAndAny())
        {
            // See above about pairing of modifications
            IDualMass thisMinShift = new MassPair(cTermMods.Min(m => m.GetDeltaMass(MassType.Monoisotopic)), cTermMods.Min(m => m.GetDeltaMass(MassType.Average)));
            // The C-terminal extremes are added onto the N-terminal ones because a candidate can
            // carry one mod at each end. Continuing the example, with a single C-terminal delta of
            // +1, the minimum stays -17 (a positive minimum is not added) and the maximum becomes
            // 43.
            if (thisMinShift.GetMass() <= 0) minShift = minShift.Add(thisMinShift);
            IDualMass thisMaxShift = new MassPair(cTermMods.Max(m => m.GetDeltaMass(MassType.Monoisotopic)), cTermMods.Max(m => m.GetDeltaMass(MassType.Average)));
            if (thisMaxShift.GetMass() >= 0) maxShift = maxShift.Add(thisMaxShift);
        }

        // Returns an unshifted precursor in the event of no modification lists
        return Tuple.Create(minShift, maxShift);
    }
    /// <summary>
    /// The root of every wrapper chain: the bare isoform sequence, with no modifications, no
    /// terminal mods and a PTM count of zero. Its Modifications is null, which the derived forms
    /// treat as an empty list.
    /// </summary>
    private class BaseCandidateProteoform : IModifyableResultCandidateProteoform
    {
        public IResultChemicalProteoform Proteoform => this;
        public Memory<IResidue> Residues { get; }
        public IBiologicalProteoform BiologicalProteoform { get; private set; }
        public IModificationIdentifier NTerminalModification => null;
        public IModificationIdentifier CTerminalModification => null;
        public ICollection<IIndexedModificationIdentifier> Modifications => null;
        public int NumPTMs { get => 0; }
        private BaseCandidateProteoform(IResidue[] residues, string sequence, IDualMass mass)
        {
            Residues = residues;
            Sequence = sequence;
            Mass = mass;
        }
        private IDualMass Mass { get; }
        public string Sequence { get; }
        public double GetMass(MassType massType)
        {
            return Mass.GetMass(massType);
        }
        /// <summary>
        /// Accepts a feature only when its start and end indices both lie within the sequence.
        /// Every wrapper's CanApplyModification eventually ends here.
        /// </summary>
        public bool CanApplyModification(IProteinFeature modification)
        {
            return modification.StartIndex >= 0 && modification.EndIndex < Sequence.Length;
        }
        /// <summary>
        /// Resolves each character of the sequence to a residue and computes the mass from those
        /// residues.
        /// </summary>
        public static BaseCandidateProteoform Create(ICandidateIsoformSequence candidateIsoformSequence, ICoreInformationProvider coreInformationProvider)
        {
            var residues = new IResidue[candidateIsoformSequence.Sequence.Length];
            for (int i = 0; i < candidateIsoformSequence.Sequence.Length; i++)
            {
                residues[i] = coreInformationProvider.GetResidue(candidateIsoformSequence.Sequence[i]);
            }
            var mass = ((Memory<IResidue>)residues).GetProteoformMassFromAminoAcids(coreInformationProvider);
            var monoMass = mass.GetMass();
            var avMass = mass.GetMass(MassType.Average);
            // The candidate must exist before its BiologicalProteoform, which refers back to it,
            // so the property is assigned after construction. The same two-step pattern is used in
            // every Create below.
            var baseCandidate = new BaseCandidateProteoform(residues, candidateIsoformSequence.Sequence, mass);
            var proteoform = new BiologicalProteoform(candidateIsoformSequence.Isoform, baseCandidate, candidateIsoformSequence.AppliedSequenceFeatures, candidateIsoformSequence.StartIndex,
                candidateIsoformSequence.EndIndex, null);
            baseCandidate.BiologicalProteoform = proteoform;
            return baseCandidate;
        }
    }
    /// <summary>
    /// Adds to the candidate interfaces the two hooks that expansion needs: a collision-aware
    /// CanApplyModification and the count of optional PTMs used against the per-proteoform limit.
    /// </summary>
    private interface IModifyableResultCandidateProteoform : ICandidateProteoform, IResultChemicalProteoform
    {
        bool CanApplyModification(IProteinFeature modification);

        int NumPTMs { get; }
    }
    /// <summary>
    /// One residue-level modification placed on top of an earlier form. It keeps the feature it
    /// applied so that later features colliding with it are refused.
    /// </summary>
    private class ModifiedCandidateProteoform : IModifyableResultCandidateProteoform
    {
        private IModifyableResultCandidateProteoform _original;
        private IDualMass? _mass;
        private IProteinFeature? _appliedFeature;
        /// <summary>
        /// True only for optional PTMs; NumPTMs adds one for this layer only in that case.
        /// </summary>
        private bool _modCountsTowardsLimit;
        public IResultChemicalProteoform Proteoform => this;
        public Memory<IResidue> Residues { get; }
        public IBiologicalProteoform BiologicalProteoform { get; private set; }
        public string Sequence => _original.Sequence;
        public IModificationIdentifier NTerminalModification => _original.NTerminalModification;
        public IModificationIdentifier CTerminalModification => _original.CTerminalModification;
        public ICollection<IIndexedModificationIdentifier> Modifications { get; }
        public int NumPTMs { get => _original.NumPTMs + (_modCountsTowardsLimit ? 1 : 0); }
        private ModifiedCandidateProteoform(IModifyableResultCandidateProteoform original, IResidue[] residues,  ICollection<IIndexedModificationIdentifier> allMods, IDualMass mass, IProteinFeature appliedFeature, bool modCountsTowardsLimit)
        {
            _original = original;
            Residues = residues;
            Modifications = allMods;
            _mass = mass;
            _appliedFeature = appliedFeature;
            _modCountsTowardsLimit = modCountsTowardsLimit;
        }
        /// <summary>
        /// Delegates down the chain first, so a new feature must pass the bounds check and must not
        /// collide with any feature or bond applied at any earlier layer.
        /// </summary>
        public bool CanApplyModification(IProteinFeature modification)
        {
            return _original.CanApplyModification(modification) && !_appliedFeature.CollidesWith(modification);
        }
        public double GetMass(MassType massType)
        {
            return _mass.GetMass(massType);
        }
        /// <summary>
        /// Returns null when the feature cannot be applied; callers drop those results. Otherwise
        /// it writes the modified residue into a fresh copy of the residue array, so the original
        /// form's residues are left unchanged.
        /// </summary>
        public static ModifiedCandidateProteoform? Create(IModifyableResultCandidateProteoform original, IProteinFeature proteinFeature, IModification modification, bool modCountsTowardsLimit)
        {
            if (original.CanApplyModification(proteinFeature))
            {
                var modAppliedResidues = new IResidue[original.Residues.Length];
                original.Residues.CopyTo(modAppliedResidues);
                var baseResidue = modAppliedResidues[proteinFeature.Index];
                modAppliedResidues[proteinFeature.Index] = new ModifiedResidue(baseResidue, modification);
                // The mass is the original's mass plus the modification's delta, computed
                // separately for monoisotopic and average.
                var noMinShift = new MassPair(
                    original.GetMass(MassType.Monoisotopic) + modification.GetDeltaMass(MassType.Monoisotopic),
                    original.GetMass(MassType.Average) + modification.GetDeltaMass(MassType.Average));
                // The modification list is copied, never shared, and the new entry is appended, so
                // sibling branches built from one original do not see each other's modifications.
                var allMods = original.Proteoform.Modifications?.ToList();
                allMods ??= [];
                allMods.Add(new IndexedModification(modification, proteinFeature.Index));
                var modified = new ModifiedCandidateProteoform(original, modAppliedResidues, allMods, noMinShift, proteinFeature, modCountsTowardsLimit);
                var proteoform = new BiologicalProteoform(original.BiologicalProteoform.Isoform, modified, original.BiologicalProteoform.AppliedSequenceFeatures,
                    original.BiologicalProteoform.StartIndex, original.BiologicalProteoform.EndIndex, null);
                modified.BiologicalProteoform = proteoform;
                return modified;
            }
            return null;
        }
    }
    /// <summary>
    /// The same form with one terminal modification set. The residue at that end is wrapped with
    /// the modification and the mass is shifted, while PTMs, the PTM count and the collision checks
    /// all come from the original.
    /// </summary>
    private class TerminallyModifiedCandidateProteoform : IModifyableResultCandidateProteoform
    {
        private IModifyableResultCandidateProteoform _original;
        private IDualMass _mass;
        public IResultChemicalProteoform Proteoform => this;
        public Memory<IResidue> Residues { get; }
        public IBiologicalProteoform BiologicalProteoform { get; private set; }
        public string Sequence => _original.Sequence;
        public IModificationIdentifier NTerminalModification { get; }
        public IModificationIdentifier CTerminalModification { get; }
        /// <summary>
        /// The terminal mod is not added to the Modifications list; it is exposed only through the
        /// terminal properties.
        /// </summary>
        public ICollection<IIndexedModificationIdentifier> Modifications => _original.Modifications;
        public int NumPTMs { get => _original.NumPTMs; }
        /// <summary>
        /// Only the chosen terminus takes the new modification, and the other terminus keeps the
        /// original's, so an N-modified form passed through the C-terminal step ends up carrying
        /// both.
        /// </summary>
        private TerminallyModifiedCandidateProteoform(IModifyableResultCandidateProteoform original, IResidue[] residues, IModification terminalMod, Terminus terminus, IDualMass mass)
        {
            _original = original;
            Residues = residues;
            if (terminus == Terminus.N)
            {
                NTerminalModification = terminalMod;
                CTerminalModification = original.Proteoform.CTerminalModification;
            }
            else
            {
                NTerminalModification = original.Proteoform.NTerminalModification;
                CTerminalModification = terminalMod;
            }
            _mass = mass;
        }
        public bool CanApplyModification(IProteinFeature modification)
        {
            return _original.CanApplyModification(modification);
        }
        public double GetMass(MassType massType)
        {
            return _mass.GetMass(massType);
        }
        /// <summary>
        /// A null modification returns the original unchanged instead of creating a wrapper.
        /// </summary>
        public static IModifyableResultCandidateProteoform Create(IModifyableResultCandidateProteoform original, Terminus terminus, IModification modification)
        {
            if (modification == null)
            {
                return original;
            }

            // The residue array is copied before either end is wrapped, keeping the original's
            // residues as they were.
            var modAppliedResidues = new IResidue[original.Residues.Length];
            original.Residues.CopyTo(modAppliedResidues);
            var monoMass = original.GetMass(MassType.Monoisotopic);
            var avMass = original.GetMass(MassType.Average);
            if (terminus == Terminus.N)
            {
                modAppliedResidues[0] = new ModifiedResidue(modAppliedResidues[0], modification);
            }
            else
            {
                modAppliedResidues[^1] = new ModifiedResidue(modAppliedResidues[^1], modification);
            }
            avMass += modification.GetDeltaMass(MassType.Average);
            var shiftedMass = new MassPair(monoMass + modification.GetDeltaMass(MassType.Monoisotopic), avMass);
            var modified = new TerminallyModifiedCandidateProteoform(original, modAppliedResidues, modification, terminus, shiftedMass);
            IBiologicalProteoform proteoform = new BiologicalProteoform(original.BiologicalProteoform.Isoform, modified, original.BiologicalProteoform.AppliedSequenceFeatures,
                original.BiologicalProteoform.StartIndex, original.BiologicalProteoform.EndIndex, null);
            modified.BiologicalProteoform = proteoform;
            return modified;
        }
    }
    /// <summary>
    /// The form with its first residue removed, whose sequence, residues, modification indices and
    /// start index all shift by one. Its N-terminal modification is always null.
    /// </summary>
    private class FirstAARemovalCandidateProteoform : IModifyableResultCandidateProteoform
    {
        private IModifyableResultCandidateProteoform _original;
        private IDualMass _mass;
        public IResultChemicalProteoform Proteoform => this;
        public Memory<IResidue> Residues { get; }
        public IBiologicalProteoform BiologicalProteoform { get; private set; }
        public string Sequence { get; }
        public IModificationIdentifier NTerminalModification => null;
        public IModificationIdentifier CTerminalModification => _original.CTerminalModification;
        public ICollection<IIndexedModificationIdentifier> Modifications { get; }
        public int NumPTMs { get => _original.NumPTMs; }
        private FirstAARemovalCandidateProteoform(IModifyableResultCandidateProteoform original, Memory<IResidue> residues, string sequence, ICollection<IIndexedModificationIdentifier> modifications, IDualMass mass)
        {
            _original = original;
            Residues = residues;
            Sequence = sequence;
            Modifications = modifications;
            _mass = mass;
        }
        public bool CanApplyModification(IProteinFeature modification)
        {
            // Also refuses any feature starting at index 0, on top of the original's checks.
            return _original.CanApplyModification(modification) && modification.StartIndex > 0; 
        }
        public double GetMass(MassType massType)
        {
            return _mass.GetMass(massType);
        }
        /// <summary>
        /// The caller applies this only when the isoform sequence begins with M; Create itself does
        /// not check which residue it removes. It returns null when a modification sits on the
        /// removed residue.
        /// </summary>
        public static FirstAARemovalCandidateProteoform Create(IModifyableResultCandidateProteoform original, ICoreInformationProvider coreInformationProvider)
        {
            // Methionines within the source proteins may be cleaved post-translationally
            // https://dx.doi.org/10.1146/annurev-arplant-042811-105440
            var firstAminoAcidResidue = original.Residues.Span[0];
            // The mass drops by the mass of the removed residue object, computed separately for
            // monoisotopic and average.
            var updMonoMass = original.GetMass(MassType.Monoisotopic) - firstAminoAcidResidue.GetMass();
            var updAvMass = original.GetMass(MassType.Average) - firstAminoAcidResidue.GetMass(MassType.Average);
            var updSequence = original.Proteoform.Sequence[1..];
            // Memory.Slice shares the original's residue storage rather than copying it.
            var updResidues = original.Residues.Slice(1);
            // Drops modifications at index 0 and wraps the rest so that their indices move down by
            // one. For example, modifications at 0 and 5 filter down to one entry (now at 4);
            // since 1 is less than 2, Create returns null.
            var allMods = original.Proteoform.Modifications?.Where(m => m.Index != 0).Select(m => new ShiftedModificationIdentifier(m)).ToArray();
            if (allMods != null)
            {
                // The clipped amino acid might have contained a modification.
                // This must be accounted for in the clipped candidate proteoform.
                if (allMods.Count() < original.Proteoform.Modifications?.Count)
                {
                    return null;
                }
            }
            var newMass = new MassPair(updMonoMass, updAvMass);
            var clippedCandidateProteoform = new FirstAARemovalCandidateProteoform(original, updResidues, updSequence, allMods, newMass);
            // The biological start index moves forward by one to match the shorter sequence, while
            // the end index stays the same.
            var proteoform = new BiologicalProteoform(original.BiologicalProteoform.Isoform, clippedCandidateProteoform, original.BiologicalProteoform.AppliedSequenceFeatures,
                original.BiologicalProteoform.StartIndex + 1, original.BiologicalProteoform.EndIndex, null);
            clippedCandidateProteoform.BiologicalProteoform = proteoform;
            return clippedCandidateProteoform;
        }
        /// <summary>
        /// Wraps an indexed modification and reports its Index one lower. Every other member,
        /// including both comparisons, is forwarded to the wrapped identifier.
        /// </summary>
        private class ShiftedModificationIdentifier : IIndexedModificationIdentifier
        {
            IIndexedModificationIdentifier _original;
            public ShiftedModificationIdentifier(IIndexedModificationIdentifier original)
            {
                _original = original;
            }
            public int Index => _original.Index - 1;
            public string ModificationSetId => _original.ModificationSetId;
            public int ModificationId => _original.ModificationId;
            public int CompareTo(object? obj)
            {
                return _original.CompareTo(obj);
            }
            public int CompareTo(IIndexedModificationIdentifier other)
            {
                return _original.CompareTo(other);
            }
            public bool TryGetModification(out IModification modification)
            {
                return _original.TryGetModification(out modification);
            }
        }
    }
    /// <summary>
    /// One disulfide bond placed on top of an earlier form, adding the half-bond modification at
    /// both bonded residues. It does not count toward the PTM limit.
    /// </summary>
    private class DisulfideBondCandidateProteoform : IModifyableResultCandidateProteoform
    {
        private IModifyableResultCandidateProteoform _original;
        private IDualMass _mass;
        private IProteinFeature _disulfideBond;
        public IResultChemicalProteoform Proteoform => this;
        public Memory<IResidue> Residues { get; }
        public IBiologicalProteoform BiologicalProteoform { get; private set; }
        public string Sequence => _original.Sequence;
        public IModificationIdentifier NTerminalModification => _original.NTerminalModification;
        public IModificationIdentifier CTerminalModification => _original.CTerminalModification;
        public ICollection<IIndexedModificationIdentifier> Modifications { get; }
        public int NumPTMs { get => _original.NumPTMs; }
        public DisulfideBondCandidateProteoform(IModifyableResultCandidateProteoform original, Memory<IResidue> residues, ICollection<IIndexedModificationIdentifier> modifications, IDualMass mass, IProteinFeature disulfideBond)
        {
            _original = original;
            Residues = residues;
            Modifications = modifications;
            _mass = mass;
            _disulfideBond = disulfideBond;
        }
        /// <summary>
        /// Beyond the original's checks, refuses any feature that CollidesWith reports as
        /// overlapping this bond. This applies to later bonds, applied modifications and optional
        /// PTMs alike.
        /// </summary>
        public bool CanApplyModification(IProteinFeature modification)
        {
            return _original.CanApplyModification(modification) && !_disulfideBond.CollidesWith(modification);
        }
        public static DisulfideBondCandidateProteoform? Create(IModifyableResultCandidateProteoform original, IProteinFeature disulfideBond, IModification halfSulfideBond)
        {
            if (original.CanApplyModification(disulfideBond))
            {
                // The two ends of the bond are its StartIndex and EndIndex, and each gets its own
                // indexed entry in the modification list.
                var firstResidueMod = new IndexedModification(halfSulfideBond, disulfideBond.StartIndex);
                var secondResidueMod = new IndexedModification(halfSulfideBond, disulfideBond.EndIndex);
                var modAppliedResidues = new IResidue[original.Residues.Length];
                original.Residues.CopyTo(modAppliedResidues);
                modAppliedResidues[firstResidueMod.Index] = new ModifiedResidue(modAppliedResidues[firstResidueMod.Index], halfSulfideBond);
                modAppliedResidues[secondResidueMod.Index] = new ModifiedResidue(modAppliedResidues[secondResidueMod.Index], halfSulfideBond);
                // The mass rises by twice the half-bond delta, one for each bonded residue.
                var newMass = new MassPair(
                    original.GetMass(MassType.Monoisotopic) + 2 * halfSulfideBond.GetDeltaMass(MassType.Monoisotopic),
                    original.GetMass(MassType.Average) + 2 * halfSulfideBond.GetDeltaMass(MassType.Average));
                // The original's modification list is copied before the two bond entries are
                // appended, so the original keeps its own list.
                var allMods = original.Proteoform.Modifications?.ToList();
                allMods ??= [];
                allMods.Add(firstResidueMod);
                allMods.Add(secondResidueMod);
                var newProteoform = new DisulfideBondCandidateProteoform(original, modAppliedResidues, allMods, newMass, disulfideBond);
                var proteoform = new BiologicalProteoform(original.BiologicalProteoform.Isoform, newProteoform, original.BiologicalProteoform.AppliedSequenceFeatures,
                    original.BiologicalProteoform.StartIndex, original.BiologicalProteoform.EndIndex, null);
                newProteoform.BiologicalProteoform = proteoform;

                return newProteoform;
            }
            return null;
        }
        public double GetMass(MassType massType)
        {
            return _mass.GetMass(massType);
        }
    }
}
