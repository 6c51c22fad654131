using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using Welveza.Messaging;
using Welveza.Proteomics;
using Welveza.SpectralProcessing;

namespace Welveza.Search
{
    /// <summary>
    /// A proteoform found by a search, with the biological proteoform it comes from and its masses.
    /// </summary>
    public interface IResultChemicalProteoform : IChemicalProteoform, IDualMass
    {
        IBiologicalProteoform BiologicalProteoform { get; }
    }

    /// <summary>
    /// A candidate proteoform with its residues, modified positions holding modified residues.
    /// </summary>
    public interface ICandidateProteoform : IDualMass
    {
        IResultChemicalProteoform Proteoform { get; }
        Memory<IResidue> Residues { get; }
    }

    /// <summary>
    /// The fragments of one fragmentation method.
    /// </summary>
    public interface IFragmentSet
    {
        string FragmentationMethodId { get; }
        ICollection<IInferredNeutralMass> Fragments { get; }
    }

    /// <summary>
    /// A fragment set with the scans it came from.
    /// </summary>
    public interface IFragmentSetWithSource : IFragmentSet
    {
        ICollection<int> ScanNumbers { get; }
    }

    /// <summary>
    /// The precursor masses a candidate is matched against.
    /// </summary>
    public interface ITargetMatchInfo
    {
        IInferredNeutralMass[] Precursors { get; }
    }

    /// <summary>
    /// A search target: precursor masses and fragment sets.
    /// </summary>
    public interface ITarget
    {
        IList<IInferredNeutralMass> Precursors { get; }
        ICollection<IFragmentSet> FragmentSets { get; }
    }

    /// <summary>
    /// A target with its precursor m/z, its precursor scans and fragment sets with their scans.
    /// </summary>
    public interface ITargetWithSource : ITarget
    {
        double Mz { get; }
        ICollection<int> PrecursorScanNumbers { get; }
        new ICollection<IFragmentSetWithSource> FragmentSets { get; }
    }

    /// <summary>
    /// Gives the candidates for targets; a null target list asks for all of them.
    /// </summary>
    public interface ICandidateProteoformProvider
    {
        IEnumerable<ICandidateProteoform> GetCandidates(IEnumerable<ITarget> targets, IMessenger messenger,
            CancellationToken cancellationToken = default, IProgress<double> progress = null);
    }

    /// <summary>
    /// Gives the candidate isoform sequences (with their possible modifications) to expand.
    /// </summary>
    public interface ICandidateIsoformSequenceProvider
    {
        IEnumerable<ICandidateIsoformSequence> GetCandidateIsoformSequences(IMessenger messenger,
            CancellationToken cancellationToken = default, IProgress<double> progress = null);
    }

    /// <summary>
    /// Makes a decoy of a candidate.
    /// </summary>
    public interface IDecoyCandidateProteoformFactory
    {
        ICandidateProteoform GenerateDecoy(ICandidateProteoform candidateProteoform,
            ICoreInformationProvider coreInformationProvider, Random random = null);
    }

    /// <summary>
    /// One target being searched, with the precursors candidates are matched against.
    /// </summary>
    public interface ITargetSearchContextNew
    {
        ITarget Target { get; }
        ITargetMatchInfo TargetMatchInfo { get; }
    }

    /// <summary>
    /// A candidate and its decoys for one target search context.
    /// </summary>
    public interface ICandidateTargetSearchContext
    {
        ICandidateProteoform CandidateProteoform { get; }
        ICandidateProteoform[] DecoyCandidateProteoforms { get; }
        ITargetSearchContextNew TargetSearchContext { get; }
    }

    /// <summary>
    /// Pairs the candidates with the target search contexts they match.
    /// </summary>
    public interface ITargetSearchContextProvider
    {
        IEnumerable<ICandidateTargetSearchContext> GetCandidateTargetSearchContexts(IEnumerable<ITargetSearchContextNew> contexts,
            int numDecoys, IMessenger messenger = null, CancellationToken cancellationToken = default,
            IProgress<double> progress = null);
    }

    /// <summary>
    /// A target search context provider that can also push its pairs as they are found.
    /// </summary>
    public interface IObservableTargetSearchContextProvider : ITargetSearchContextProvider
    {
        IObservable<ICandidateTargetSearchContext> GetCandidateTargetSearchContextsObservable(IEnumerable<ITargetSearchContextNew> contexts,
            int numDecoys, IMessenger messenger = null, CancellationToken cancellationToken = default,
            IProgress<double> progress = null);
    }
}
