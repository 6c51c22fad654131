/*
 * Copies a modification set's id, description and two URL strings into a ModificationSet row. The
 * string Id is taken from the source, not generated.
 */
using Welveza.Biochemistry;

namespace Welveza.Dto;

[Serializable]
[Table("ModificationSet")]
class ModificationSetDto
    : IModificationSet
{
    public static ModificationSetDto Wrap(IModificationSet set) => new()
    {
        Id = set.Id,
        Description = set.Description,
        HomeUrl = set.HomeUrl,
        ModificationUrl = set.ModificationUrl
    };

    public string? Id { get; set; }

    public string? Description { get; set; }

    public string? HomeUrl { get; set; }

    public string? ModificationUrl { get; set; }
}
