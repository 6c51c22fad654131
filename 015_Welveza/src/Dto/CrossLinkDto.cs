/*
 * Records a cross-link between two isoforms as a CrossLink row. Each side is an isoform id plus an
 * index within that isoform, and the link points to a modification by set id and modification id.
 * One Wrap overload copies these values from an ICrossLink, and the other takes the six values
 * directly.
 */
using Welveza.Proteomics;

using SQLite;

namespace Welveza.Dto;

[SQLite.Table("CrossLink")]
internal class CrossLinkDto
{
    public static CrossLinkDto Wrap(ICrossLink crosslink)
    {
        return Wrap(
            crosslink.ModificationSetId,
            crosslink.ModificationId,
            crosslink.FirstIsoformId,
            crosslink.SecondIsoformId,
            crosslink.FirstIsoformIndex,
            crosslink.SecondIsoformIndex);
    }

    public static CrossLinkDto Wrap(string modificationSetId, int modificationId, int firstIsoformId, int secondIsoformId, int firstIsoformIndex, int secondIsoformIndex)
    {
        return new CrossLinkDto
        {
            ModificationSetId = modificationSetId,
            ModificationId = modificationId,
            FirstIsoformId = firstIsoformId,
            SecondIsoformId = secondIsoformId,
            FirstIsoformIndex = firstIsoformIndex,
            SecondIsoformIndex = secondIsoformIndex
        };
    }

    /// <summary>
    /// Neither Wrap overload sets Id, so it stays 0 and the database assigns it on insert.
    /// </summary>
    [SQLite.PrimaryKey]
    [SQLite.AutoIncrement]
    public int Id { get; set; }


    [SQLite.Indexed]
    public int FirstIsoformId { get; set; }


    [SQLite.Indexed]
    public int SecondIsoformId { get; set; }


    public int FirstIsoformIndex { get; set; }


    public int SecondIsoformIndex { get; set; }


    public string ModificationSetId { get; set; }


    public int ModificationId { get; set; }
}
