/*
 * A candidate sequence drawn from a protein isoform, with its applied features, its possible and
 * applied modifications, mass bounds by mass type, and flags for termini, cleavage and variants.
 */
namespace Welveza.Proteomics
{
    public interface ICandidateIsoformSequence
    {
        IProteinIsoform Isoform { get; }
        string Sequence { get; }
        ICollection<IProteinFeature> AppliedSequenceFeatures { get; }
        ICollection<IProteinFeature> PossibleModifications { get; }
        ICollection<IProteinFeature> AppliedModifications { get; }
        /// <summary>
        /// Both mass bounds use monoisotopic mass when no type is given.
        /// </summary>
        double GetMinimumMass(TopDownProteomics.Chemistry.MassType massType = TopDownProteomics.Chemistry.MassType.Monoisotopic);
        double GetMaximumMass(TopDownProteomics.Chemistry.MassType massType = TopDownProteomics.Chemistry.MassType.Monoisotopic);
        bool IsSubsequence { get; }
        bool ContainsNTerminus { get; }
        bool ContainsCTerminus { get; }
        bool ContainsEndogenousCleavage { get; }
        bool ContainsSequenceVariant { get; }
        int StartIndex { get; }
        int EndIndex { get; }
    }
}
