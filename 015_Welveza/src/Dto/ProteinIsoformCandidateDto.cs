/*
 * Row of the Isoform table. Wrap copies the sequence, description and flag fields, and takes the
 * parent entry key as a separate argument rather than from the isoform. PriorWeight and
 * HasCuratedProteoforms are also columns, but Wrap leaves them at their defaults. ProteinEntry and
 * Features are not stored, so they stay unset until someone assigns them.
 */
using Welveza.Proteomics;

namespace Welveza.Dto;

[Table("Isoform")]
class ProteinIsoformCandidateDto : IProteinIsoform
{
    public static ProteinIsoformCandidateDto Wrap(IProteinIsoform isoform, int entryId) => new()
    {
        AccessionNumber = isoform.AccessionNumber,
        EntryId = entryId,
        Sequence = isoform.Sequence,
        Description = isoform.Description,
        IsSubsequence = isoform.IsSubsequence,
        IsCanonical = isoform.IsCanonical,
        IsAlternateIsoform = isoform.IsAlternateIsoform,
        ContainsNTerminus = isoform.ContainsNTerminus,
        ContainsCTerminus = isoform.ContainsCTerminus,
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
    public IProteinEntry? ProteinEntry { get; set; }
    /// <summary>
    /// This explicit interface member returns the same entry object through the summary interface.
    /// </summary>
    [Ignore]
    IProteinEntrySummary? IProteinIsoformSummary.ProteinEntry => ProteinEntry;
    [Ignore]
    public IReadOnlyCollection<IProteinFeature> Features { get; set; } = default!;

    public string? AccessionNumber { get; set; }

    public string? Description { get; set; }

    public bool IsSubsequence { get; set; }

    public double PriorWeight { get; set; }

    public string? Sequence { get; set; }

    public bool IsCanonical { get; set; }

    public bool IsAlternateIsoform { get; set; }

    public bool ContainsNTerminus { get; set; }

    public bool ContainsCTerminus { get; set; }
    public bool HasCuratedProteoforms { get; set; }
}
