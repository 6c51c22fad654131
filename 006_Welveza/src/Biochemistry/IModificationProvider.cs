/*
 * Looks up one modification by identifier, or lists every modification it offers.
 */
namespace Welveza.Biochemistry
{
    public interface IModificationProvider
    {
        IModification GetModification(IModificationIdentifier modification);
        IEnumerable<IModification> GetModifications();
    }
}
