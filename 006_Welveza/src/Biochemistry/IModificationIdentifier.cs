/*
 * Points to a modification by set id and number, which TryGetModification may resolve.
 */
namespace Welveza.Biochemistry
{
    public interface IModificationIdentifier
    {
        string ModificationSetId { get; }
        int ModificationId { get; }
        bool TryGetModification(out IModification? modification);
    }
}
