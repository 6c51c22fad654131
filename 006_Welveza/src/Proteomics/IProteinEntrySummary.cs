/*
 * Identifies a protein entry by accession, description and an optional taxon id.
 */
namespace Welveza.Proteomics
{
    public interface IProteinEntrySummary
    {
        string AccessionNumber { get; }
        string Description { get; }
        int? TaxonId { get; }
    }
}
