/*
 * Exception whose message carries the modification set ID and the modification ID.
 */
namespace Welveza;

public class ModificationNotFoundException : TopDownException
{
    public ModificationNotFoundException(string modificationSetId, int modificationId) :
        base($"Modification set: {modificationSetId}, modification ID: {modificationId}")
    { }
}
