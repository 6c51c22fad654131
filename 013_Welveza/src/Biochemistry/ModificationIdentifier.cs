/*
 * Names a modification only by set ID and integer ID; it holds no modification, so
 * TryGetModification always reports false with a null result, and ToString gives "set:id", for
 * example "CustomMass:150".
 */
namespace Welveza.Biochemistry;

public class ModificationIdentifier : IModificationIdentifier
{
    public ModificationIdentifier(string modificationSetId, int modificationId)
    {
        ModificationSetId = modificationSetId;
        ModificationId = modificationId;
    }

    public string ModificationSetId { get; }
    public int ModificationId { get; }

    public override string ToString()
    {
        return ModificationSetId + ":" + ModificationId;
    }

    public bool TryGetModification(out IModification? modification)
    {
        modification = null;
        return false;
    }
}
