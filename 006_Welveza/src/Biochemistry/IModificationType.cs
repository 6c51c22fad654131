/*
 * A named category of modification with a numeric id and a display color.
 */
namespace Welveza.Biochemistry
{
    public interface IModificationType : IHasName
    {
        int Id { get; }
        string Color { get; }
    }
}
