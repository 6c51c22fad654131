/*
 * A sequence feature spanning StartIndex to EndIndex, typed and optionally tied to an isoform
 * accession. It can be cloned onto new indexes and marked as always present.
 */
using Welveza.Biochemistry;

namespace Welveza.Proteomics
{
    public interface IProteinFeature : IIndexedModificationIdentifier
    {
        IProteinFeature CloneWithDifferentIndexes(int start, int end);
        ProteinFeatureType Type { get; }
        string FeatureId { get; }
        int StartIndex { get; }
        int EndIndex { get; }
        string? IsoformAccessionFilter { get; }
        string ReplacementSequence { get; }
        string OriginalType { get; }
        string? Description { get; }

        int Length { get; }
        bool IsAlwaysPresent { get; set; }
    }
}
