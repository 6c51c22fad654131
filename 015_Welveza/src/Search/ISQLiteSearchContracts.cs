using Quadruple;
using TopDownProteomics.Biochemistry;
using Welveza.Results;
using Welveza.SpectralProcessing;

namespace Welveza.Search
{
    /// <summary>
    /// A candidate matched to a target: the precursor it matched, its fragment matches and its named scores.
    /// </summary>
    public interface IHit
    {
        ICandidateProteoform Proteoform { get; }
        IInferredNeutralMass MatchingPrecursor { get; }
        IReadOnlyCollection<IMatchedTheoreticalFragment> MatchedTheoreticalFragments { get; }
        double MassDifferenceDaltons { get; }
        double MassDifferencePpm { get; }
        int MatchedTheoreticalFragmentsCount { get; }
        int NTerminalIonsCount { get; }
        int CTerminalIonsCount { get; }
        IDictionary<string, Quad> Scores { get; }
    }

    /// <summary>
    /// A target with the forward and decoy hits a search found for it.
    /// </summary>
    public interface ITargetHitsPair
    {
        ITarget Target { get; }
        IEnumerable<IHit> Hits { get; }
        IEnumerable<IHit> DecoyHits { get; }
    }

    public interface ISearch
    {
        string Name { get; }
        ICollection<ISearchParameter> Parameters { get; }
    }

    public interface ISearchParameter
    {
        string Key { get; }
        string Value { get; }
    }

    /// <summary>
    /// Gives the search targets of a source, such as a stored search database.
    /// </summary>
    public interface ITargetCreator
    {
        Task<IEnumerable<ITarget>> CreateTargets(CancellationToken cancellationToken = default, IProgress<double> progress = null);
    }

    /// <summary>
    /// A mass (such as a fixed modification) that applies to one residue.
    /// </summary>
    public interface ITargetedDualMass : IDualMass
    {
        IResidue Target { get; }
    }
}

namespace Welveza.MassSpectrometry
{
    /// <summary>
    /// The description of an instrument data file as stored with search results.
    /// </summary>
    public interface IInstrumentDataFile
    {
        string Creator { get; }
        DateTime CreationDate { get; }
        string Name { get; }
        string? Description { get; }
        string? FilePath { get; }
    }
}

namespace Welveza.CoreInformation
{
    /// <summary>
    /// Writes core information to a store; nothing is kept until Commit.
    /// </summary>
    public interface ICoreInformationLoader : IDisposable
    {
    }
}

namespace Welveza.Search.BrilaTra
{
    /// <summary>
    /// One gene of the database with the protein sequence it codes.
    /// </summary>
    public class GeneSequenceInformation
    {
        public int GeneId { get; set; }
        public string Description { get; set; }
        public string Sequence { get; set; }
    }
}
