using Welveza.Biochemistry;

namespace Welveza.Proteomics
{
    // applied sequence features include sequence variants like SNPs, TADs, truncations
    // chemical proteoform stores mass differences induced by PTMs
    public interface IBiologicalProteoform
    {
        /// <summary>
        /// The isoform this proteoform was derived from.
        /// </summary>
        IProteinIsoformSummary Isoform { get; }
        IChemicalProteoform ChemicalProteoform { get; }
        /// <summary>
        /// StartIndex and EndIndex bound the proteoform within the isoform sequence.
        /// </summary>
        int StartIndex { get; }
        int EndIndex { get; }
        string Description { get; }
        ICollection<IProteinFeature> AppliedSequenceFeatures { get; }
    }
}
