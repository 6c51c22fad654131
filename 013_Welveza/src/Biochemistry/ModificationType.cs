/*
 * Holds a modification type's ID, name and color string, fixed at construction, which
 * System.Text.Json fills through the constructor.
 */
using System.Text.Json.Serialization;

namespace Welveza.Biochemistry;

[Serializable()]
public class ModificationType : IModificationType
{
    [JsonConstructor]
    public ModificationType(int id, string name, string color)
    {
        Id = id;
        Name = name;
        Color = color;
    }

    public int Id { get; }
    public string Name { get; }
    public string Color { get; }
}
