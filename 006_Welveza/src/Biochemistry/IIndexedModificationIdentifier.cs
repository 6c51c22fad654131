/*
 * Adds a position, Index, to a modification identifier and makes such identifiers comparable.
 */
namespace Welveza.Biochemistry
{
    public interface IIndexedModificationIdentifier : IModificationIdentifier, IComparable, IComparable<IIndexedModificationIdentifier>
    {
        int Index { get; }
    }
}
