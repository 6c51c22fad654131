/*
 * Each row links one modification, identified by set id and modification id, to one group.
 */
namespace Welveza.Dto;
[Table("ModificationRolePairMap")]
class ModificationGroupMapDto
{
    public string? ModificationSetId { get; set; }
    public int ModificationId { get; set; }
    [Column("ModificationRoleId")]
    public int ModificationGroupId { get; set; }
}
