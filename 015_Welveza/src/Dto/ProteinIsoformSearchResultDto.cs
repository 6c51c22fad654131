using Welveza.Proteomics;

namespace Welveza.Dto;

/// <summary>
/// A summary view over the Isoform table that reads only the key, entry key, accession, description
/// and sequence.
/// </summary>
[Table("Isoform")]
class ProteinIsoformSearchResultDto : IProteinIsoformSummary
{
    public static ProteinIsoformSearchResultDto Wrap(IProteinIsoformSummary isoform, int entryId) => new()
    {
        AccessionNumber = isoform.AccessionNumber,
        EntryId = entryId,
        Sequence = isoform.Sequence,
        Description = isoform.Description,
    };

    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [Indexed]
    public int EntryId { get; set; }
    /// <summary>
    /// Navigation property; parent protein entry isn't currently being retained because manual set
    /// was required in order for LINQ queries to work.
    /// </summary>
    [Ignore]
    public IProteinEntrySummary? ProteinEntry { get; set; }
    /// <summary>
    /// Not a column, so it holds null after a load.
    /// </summary>
    [Ignore]
    public ICollection<IProteinFeature> Features { get; set; } = default!;

    public string? AccessionNumber { get; set; }

    public string? Description { get; set; }

    public string? Sequence { get; set; }
}
