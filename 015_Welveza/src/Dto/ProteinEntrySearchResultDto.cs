/*
 * A lighter mapping of the same Entry table that holds only summary fields, so queries can read
 * entries without gene name or child collections.
 */
using Welveza.Proteomics;

namespace Welveza.Dto;

[Table("Entry")]
class ProteinEntrySearchResultDto : IProteinEntrySummary
{
    public static ProteinEntrySearchResultDto Wrap(IProteinEntrySummary entry) => new()
    {
        AccessionNumber = entry.AccessionNumber,
        Description = entry.Description,
        TaxonId = entry.TaxonId
    };

    [PrimaryKey, AutoIncrement, Indexed]
    public int Id { get; set; }

    public string? AccessionNumber { get; set; }

    public string? Description { get; set; }

    public int? TaxonId { get; set; }
}
