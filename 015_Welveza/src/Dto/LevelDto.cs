/*
 * A named Level row that belongs to a factor through FactorId and carries an active flag.
 */
using SQLite;

namespace Welveza.Dto;

[SQLite.Table("Level")]
internal class LevelDto
{
    [SQLite.PrimaryKey]
    [SQLite.AutoIncrement]
    public int Id { get; set; }


    public int FactorId { get; set; }


    public string Name { get; set; }


    public bool Active { get; set; }
}
