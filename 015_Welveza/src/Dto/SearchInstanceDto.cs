/*
 * Records one pairing of a target id with a search id as a SQLite row; Id is assigned by the
 * database on insert.
 */
using SQLite;

namespace Welveza.Dto;

[Table("SearchInstance")]
internal class SearchInstanceDto
{
    public static SearchInstanceDto Wrap(int targetId, int searchId) =>
        new()
        {
            TargetId = targetId,
            SearchId = searchId,
        };

    // Properties.
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public int TargetId { get; set; }
    public int SearchId { get; set; }
}
