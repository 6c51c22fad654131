/*
 * Describes a named set of modifications and the web addresses for it.
 */
namespace Welveza.Biochemistry
{
    public interface IModificationSet
    {
        string Id { get; }
        string Description { get; }
        string HomeUrl { get; }
        string ModificationUrl { get; }
    }
}
