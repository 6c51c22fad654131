/*
 * Reads a ProForma-annotated FASTA file and turns its entries into candidate proteoforms for a
 * search, in one of two ways. When only subsequences are to be considered, each whole entry is
 * handed to the sliding base class together with the targets. Otherwise each whole entry is kept
 * if its mass falls inside a tolerance window around any target precursor mass. GetCandidates is
 * an iterator, so parsing, filtering and the final search-space message all happen only as the
 * caller enumerates. The lightweight nested CandidateProteoform serves as the candidate and as its
 * chemical, biological, isoform and entry views at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welveza;
using Welveza.Biochemistry;
using Welveza.IO;
using Welveza.IO.Fasta;
using Welveza.Proteomics;
using Welveza.Reporting;
using Welveza.Scoring.Lambda;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.ProForma.Validation;


namespace Welveza.Search.Fastp
{
    public class FastpCandidateProvider : 
        SlidingCandidateProteoformProvider, 
        ICandidateProteoformProvider
    {
        /// <summary>
        /// Path of the file parsed again on every enumeration of GetCandidates.
        /// </summary>
        private readonly string _fastpPath;

        private readonly ICoreInformationProvider _infoProvider;

        /// <summary>
        /// Kept in addition to the copy passed to the base so that OnlyConsiderSubsequences and
        /// PrecursorTolerance can be read here.
        /// </summary>
        private Parameters _parameters;

        public FastpCandidateProvider(
            string fastpPath,
            ICoreInformationProvider infoProvider,
            Parameters parameters) 
            : base(parameters)
        {
            _parameters = parameters;
            _infoProvider = infoProvider;
            _fastpPath = fastpPath;
        }

        /// <summary>
        /// Because of yield return, nothing runs until the result is enumerated, and a caller that
        /// stops early never causes the count message to be sent.
        /// </summary>
        public override IEnumerable<ICandidateProteoform> GetCandidates(
            IEnumerable<ITarget> targets, 
            Messaging.IMessenger messenger, 
            CancellationToken cancellationToken = default, 
            IProgress<double>? progress = default)
        {
            var entries = new ProFormaFastaParser().ParseNew(_fastpPath);

            bool onlyConsiderSubsequences = _parameters.OnlyConsiderSubsequences;

            int entriesCount = 0;
            // In this branch no mass windows are built here; the whole-entry candidate and the
            // targets go to the base class overload.
            if (onlyConsiderSubsequences)
            {
                foreach (ProFormaSequenceEntry entry in entries)
                {
                    IChemicalProteoform chemicalProteoform = entry.ProFormaTerm.GetChemicalProteoform(_infoProvider, null);

                    ICandidateProteoform candidateProteoform = CreateCandidateProteoform(entry, chemicalProteoform, _infoProvider);

                    foreach (ICandidateProteoform candidate in GetCandidates(candidateProteoform, targets, _infoProvider))
                    {
                        yield return candidate;
                    }

                    entriesCount++;
                }
            }
            else
            {
                // Built once before the loop, so the precursor mass-type check and its exception
                // surface on the first MoveNext.
                var (ranges, precursorMassType) = GetMassRangeFilters(targets);

                foreach (ProFormaSequenceEntry entry in entries)
                {
                    IChemicalProteoform chemicalProteoform = entry.ProFormaTerm.GetChemicalProteoform(_infoProvider, null);

                    // The mass type comes from the precursors, so despite the variable name this
                    // holds the average mass when the precursors are average masses.
                    double monoisotopicMass = chemicalProteoform.GetProteoformMass(_infoProvider).GetMass(precursorMassType);

                    // There is no break after a match, so an entry is yielded once for every range
                    // that contains its mass.
                    foreach (Range range in ranges)
                    {
                        if (range.IsInRange(monoisotopicMass))
                        {
                            yield return CreateCandidateProteoform(entry, chemicalProteoform, _infoProvider);
                        }
                    }

                    // Counts every parsed entry, whether or not it matched a range.
                    entriesCount++;
                }
            }

            // A null messenger, or one with no recipients for this message, skips the
            // notification.
            if (messenger?.HasRecipientsForMessage<Messaging.TotalSearchSpaceIncreasedMessage>() == true)
            {
                messenger.Send(new Messaging.TotalSearchSpaceIncreasedMessage(entriesCount));
            }
        }

        /// <summary>
        /// Returns merged mass windows and the precursor mass type. When targets are null or no
        /// precursor tolerance is set, it returns the single default range and the default mass
        /// type. Example: if GetTolerance returns 0.1 for a precursor of mass 10000, that precursor
        /// contributes the window from 9999.9 to 10000.1 before merging.
        /// </summary>
        private Tuple<IEnumerable<Range>, MassType> GetMassRangeFilters(IEnumerable<ITarget>? targets)
        {
            MassType precursorMassType = default;
            if (targets != null && _parameters.PrecursorTolerance != null)
            {
                // Stays the default when there are no precursors at all; otherwise the mass type
                // of the first precursor becomes the one every other precursor must match.
                precursorMassType = targets.SelectMany((t) => t.Precursors).Select((p) => p.MassType).FirstOrDefault();

                // Mixing monoisotopic and average precursors is rejected, because every entry mass
                // is compared in one mass type.
                if (
                    targets.SelectMany((t) => t.Precursors)
                    .Any((p) => p.MassType != precursorMassType))
                {
                    throw new ArgumentException("Precursors do not all have the same mass type.", nameof(targets));
                }

                // Targets are enumerated several times here, once per SelectMany chain.
                var precursors = targets.SelectMany((x) => x.Precursors);
                if (precursors.Any())
                {
                    return Tuple.Create<IEnumerable<Range>, MassType>(
                        Range.Merge(
                            precursors
                                .Select((p) =>
                                {
                                    double mass = p.Mass;
                                    double tolerance = _parameters.PrecursorTolerance.GetTolerance(mass);

                                    return new Range(mass - tolerance, mass + tolerance);
                                })
                                .ToList())
                            .ToList(),
                        precursorMassType);
                }
            }

            // Also reached when targets exist but contain no precursors.
            return Tuple.Create<IEnumerable<Range>, MassType>(new Range[] { Range.DefaultRange }, precursorMassType);
        }

        /// <summary>
        /// Public entry point so callers outside the class can build the same candidate for a
        /// parsed entry.
        /// </summary>
        public static ICandidateProteoform CreateCandidateProteoform(
            ProFormaSequenceEntry entry,
            IChemicalProteoform chemicalProteoform,
            ICoreInformationProvider infoProvider)
        {
            return GetCandidateProteoform(
                entry, 
                chemicalProteoform, 
                infoProvider);
        }

        private static ICandidateProteoform GetCandidateProteoform(
            ProFormaSequenceEntry entry, 
            IChemicalProteoform chemicalProteoform, 
            ICoreInformationProvider infoProvider)
        {
            // Residues are resolved through the information provider.
            IResidue[] residues = chemicalProteoform.GetResidues(infoProvider);

            // Filtered and full sequence are the same string here, so the candidate spans the
            // whole entry.
            string filteredSequence = chemicalProteoform.Sequence;
            string fullSequence = chemicalProteoform.Sequence;
            IModificationIdentifier? nTerminalModification = chemicalProteoform.NTerminalModification;
            // A null modification collection becomes an empty list.
            ICollection<IIndexedModificationIdentifier> modifications = chemicalProteoform.Modifications ?? new List<IIndexedModificationIdentifier>();

            // The accession fills both the entry and isoform slots, with a null accession becoming
            // an empty string. Gene id and start index are fixed at 0, and the proteoform mass is
            // computed once per mass type.
            ICandidateProteoform candidateProteoform = new CandidateProteoform(
                residues,
                filteredSequence,
                fullSequence,
                nTerminalModification,
                modifications,
                chemicalProteoform.GetProteoformMass(infoProvider).GetMass(MassType.Monoisotopic),
                chemicalProteoform.GetProteoformMass(infoProvider).GetMass(MassType.Average),
                entry.AccessionNumber != null ? entry.AccessionNumber : string.Empty,
                entry.Description,
                entry.AccessionNumber != null ? entry.AccessionNumber : string.Empty,
                entry.Description,
                0, 
                0);

            return candidateProteoform;
        }

        /// <summary>
        /// Each view property returns this, so one object answers for the candidate, chemical
        /// proteoform, biological proteoform, isoform and protein entry. Explicit interface members
        /// map the shared AccessionNumber and Description names onto the isoform or entry values.
        /// </summary>
        private class CandidateProteoform : ICandidateProteoform, IResultChemicalProteoform, IBiologicalProteoform, IProteinIsoformSummary, IProteinEntrySummary
        {
            public CandidateProteoform(
                IResidue[] residues,
                string sequence,
                string fullSequence,
                IModificationIdentifier? nTerminalModification,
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
                // The null-forgiving operator lets a null N-terminal modification be stored in a
                // property declared non-nullable.
                NTerminalModification = nTerminalModification!;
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

            public int GeneId { get; }

            /// <summary>
            /// The array passed in is exposed as Memory through the implicit array conversion.
            /// </summary>
            public Memory<IResidue> Residues { get; }

            public IDictionary<string, IUnitArea>? UnitAreasByFragmentationMethod { get; set; }

            public IBiologicalProteoform BiologicalProteoform => this;

            public string Sequence { get; }

            public IModificationIdentifier NTerminalModification { get; }

            /// <summary>
            /// Always null here, like the biological Description, AppliedSequenceFeatures and
            /// TaxonId below.
            /// </summary>
            public IModificationIdentifier CTerminalModification => null!;

            public ICollection<IIndexedModificationIdentifier> Modifications { get; }

            public IResultChemicalProteoform Proteoform => this;

            public double MonoisotopicMass { get; }

            public double AverageMass { get; }

            /// <summary>
            /// Any mass type other than Monoisotopic yields the average mass.
            /// </summary>
            public double GetMass(MassType massType)
            {
                return massType switch
                {
                    MassType.Monoisotopic => MonoisotopicMass,
                    _ => AverageMass,
                };
            }

            public IProteinIsoformSummary Isoform => this;

            public IChemicalProteoform ChemicalProteoform => this;

            public int StartIndex { get; }

            /// <summary>
            /// Derived from the full sequence length, e.g. 120 residues with StartIndex 0 gives
            /// EndIndex 119.
            /// </summary>
            public int EndIndex => FullSequence.Length - 1;

            string IBiologicalProteoform.Description => null!;

            public ICollection<IProteinFeature> AppliedSequenceFeatures => null!;

            public string IsoformAccession { get; }

            string IProteinIsoformSummary.AccessionNumber => IsoformAccession;

            public IProteinEntrySummary ProteinEntry => this;

            public string IsoformDescription { get; }

            string IProteinIsoformSummary.Description => IsoformDescription;

            /// <summary>
            /// Private, and reachable from outside only through IProteinIsoformSummary.Sequence.
            /// </summary>
            private string FullSequence { get; }

            string IProteinIsoformSummary.Sequence => FullSequence;

            public string EntryAccession { get; }

            string IProteinEntrySummary.AccessionNumber => EntryAccession;

            public string EntryDescription { get; }

            string IProteinEntrySummary.Description => EntryDescription;

            public int? TaxonId => null!;
        }

        /// <summary>
        /// Adds provider-specific keys on top of the sliding parameters that carry the precursor
        /// tolerance and the subsequence flag.
        /// </summary>
        public class Parameters : SlidingParameters
        {
            public const string UnmodifiedCandidatesOnlyKey = "only_basic";
            public const string IncludeCrossReferencesKey = "includeCrossReferences";
            public const string ProtienEntryAccessionFilterKey = "protien_entry_accession_filter";
            public const string FilterIsoformsWithProteoforms = "filter_isoforms_with_proteoforms";

            /// <summary>
            /// Only two keys are set here; IncludeCrossReferences and the accession filter get
            /// values only through EnsureDefaultValues.
            /// </summary>
            public Parameters(
                ITolerance precursorTolerance,
                bool onlyConsiderSubsequences = false,
                bool unmodifiedCandidatesOnly = false,
                bool filterIsoformsWithProteoforms = true)
                : base(precursorTolerance, onlyConsiderSubsequences)
            {
                SetParameter(UnmodifiedCandidatesOnlyKey, unmodifiedCandidatesOnly, true);
                SetParameter(FilterIsoformsWithProteoforms, filterIsoformsWithProteoforms, true);
            }

            public override void EnsureDefaultValues()
            {
                // Base defaults are applied first, before this class's four keys.
                base.EnsureDefaultValues();
                SetParameter(UnmodifiedCandidatesOnlyKey, false, false);
                SetParameter(IncludeCrossReferencesKey, false, false);
                SetParameter(ProtienEntryAccessionFilterKey, string.Empty, false);
                SetParameter(FilterIsoformsWithProteoforms, true, false);
            }
        }
    }
}
