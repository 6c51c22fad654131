/*
 * A named Factor row with an optional description, a level number and an active flag; Id is
 * assigned on insert.
 */
using SQLite;

namespace Welveza.Dto;

[SQLite.Table("Factor")]
internal class FactorDto
{
    [SQLite.PrimaryKey]
    [SQLite.AutoIncrement]
    public int Id { get; set; }


    public string Name { get; set; }

    public string? Description { get; set; }

    public int Level { get; set; }


    public bool Active { get; set; }
}
