using Welveza.Proteomics;

namespace Welveza.Dto;

[Table("CrossReference")]
class ProteinDatabaseCrossReferenceDto : IProteinDatabaseCrossReference
{
    /// <summary>
    /// EntryId must already hold the key of the stored Entry row; ProteinEntry stays null.
    /// </summary>
    public static ProteinDatabaseCrossReferenceDto Wrap(IProteinDatabaseCrossReference crossReference,
        int entryId) => new()
        {
            EntryId = entryId,
            Identifier = crossReference.Identifier,
            Abbreviation = crossReference.Abbreviation,
        };
    /// <summary>
    /// Navigation property; parent protein entry isn't currently being retained because manual set
    /// was required in order for LINQ queries to work.
    /// </summary>
    [Indexed]
    public int EntryId { get; set; }

    [Ignore]
    public IProteinEntry? ProteinEntry { get; set; }
    public string? Abbreviation { get; set; }
    public string? Identifier { get; set; }
}
