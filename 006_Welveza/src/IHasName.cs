/*
 * Exposes a read-only name; several interfaces here inherit it.
 */
namespace Welveza
{
    public interface IHasName
    {
        string Name { get; }
    }
}
