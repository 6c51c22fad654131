/*
 * Row for a modification type. Wrap copies the id, name and color from any IModificationType.
 */
using Welveza.Biochemistry;
using TopDownProteomics.Biochemistry;

namespace Welveza.Dto;

[Serializable]
[Table("ModificationType")]
class ModificationTypeDto
    : IModificationType
{
    public static ModificationTypeDto Wrap(IModificationType type) => new()
    {
        Id = type.Id,
        Name = type.Name,
        Color = type.Color
    };

    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Color { get; set; }
}
