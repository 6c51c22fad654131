/*
 * Row of the Entry table for a protein entry. Wrap copies the four scalar fields and leaves Id to
 * the database. The isoform and cross-reference collections are ignored columns that Wrap leaves
 * unset.
 */
using Welveza.Proteomics;

namespace Welveza.Dto;

[Table("Entry")]
class ProteinEntryCandidateDto : IProteinEntry
{
    public static ProteinEntryCandidateDto Wrap(IProteinEntry entry) => new()
    {
        AccessionNumber = entry.AccessionNumber,
        GeneName = entry.GeneName,
        Description = entry.Description,
        TaxonId = entry.TaxonId
    };

    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public string? AccessionNumber { get; set; }

    public string? GeneName { get; set; }

    public string? Description { get; set; }

    public int? TaxonId { get; set; }

    [Ignore]
    public ICollection<IProteinIsoform> Isoforms { get; set; } = default!;
    [Ignore]
    public ICollection<IProteinDatabaseCrossReference> CrossReferences { get; set; } = default!;
}
