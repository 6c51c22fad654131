/*
 * An isoform summary with its full entry, a replaceable feature set, and flags for canonical,
 * alternate, subsequence and terminus coverage.
 */
namespace Welveza.Proteomics
{
    public interface IProteinIsoform : IProteinIsoformSummary
    {
        IProteinEntry ProteinEntry { get; }
        IReadOnlyCollection<IProteinFeature> Features { get; set; }

        bool IsCanonical { get; }
        bool IsSubsequence { get; }
        bool IsAlternateIsoform { get; }

        bool ContainsNTerminus { get; }
        bool ContainsCTerminus { get; }
    }
}
