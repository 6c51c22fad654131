using TopDownProteomics.Proteomics;

namespace Welveza.Digestion
{
    /// <summary>
    /// An enzyme's cleavage rule: where it cuts and which sequences stop it.
    /// </summary>
    public interface ICleavageRule
    {
        string Id { get; }
        string Title { get; }
        string Description { get; }
        ICollection<IEnzymeCut> EnzymeCuts { get; }
        ICollection<ICleavageInhibitor>? CleavageInhibitors { get; }
    }

    /// <summary>
    /// A cut within MatchSequence, Location residues from its start.
    /// </summary>
    public interface IEnzymeCut
    {
        string MatchSequence { get; }
        int Location { get; }
    }

    /// <summary>
    /// A sequence on one side of a cut that prevents it.
    /// </summary>
    public interface ICleavageInhibitor
    {
        string InhibitingSequence { get; }
        Terminus Terminus { get; }
    }
}
