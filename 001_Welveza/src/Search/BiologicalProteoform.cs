/*
 * Immutable holder that ties a chemical proteoform to the isoform it came from, along with the
 * start and end positions it occupies there, the sequence features applied and an optional
 * description. Every value is set once in the constructor.
 */
using System.Collections.Generic;
using Welveza.Proteomics;

namespace Welveza.Search
{
    public class BiologicalProteoform : IBiologicalProteoform
    {
        public BiologicalProteoform(IProteinIsoformSummary proteinIsoform, IChemicalProteoform chemicalProteoform, ICollection<IProteinFeature> appliedSequenceFeatures, int startIndex, int endIndex, string description = null)
        {
            Isoform = proteinIsoform;
            ChemicalProteoform = chemicalProteoform;
            AppliedSequenceFeatures = appliedSequenceFeatures;
            StartIndex = startIndex;
            EndIndex = endIndex;
            Description = description;
        }

        public IProteinIsoformSummary Isoform { get; }
        public IChemicalProteoform ChemicalProteoform { get; }
        public int StartIndex { get; }
        public int EndIndex { get; }
        public string Description { get; }
        public ICollection<IProteinFeature> AppliedSequenceFeatures { get; }
    }
}
