/*
 * Row of the ModificationRole table; its key is assigned by the database on insert.
 */
using Welveza.Biochemistry;

namespace Welveza.Dto;
[Serializable]
[Table("ModificationRole")]
class ModificationGroupDto : IModificationGroup
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string? Name { get; set; }
    public bool IsSystemRole { get; set; }
}
