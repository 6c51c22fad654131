/*
 * The basic view of an isoform: accession, sequence, description and its entry's summary.
 */
namespace Welveza.Proteomics
{
    public interface IProteinIsoformSummary
    {
        string AccessionNumber { get; }
        IProteinEntrySummary ProteinEntry { get; }
        string Description { get; }
        string Sequence { get; }
    }
}
