/*
 * Pins a modification identifier to a position, with a prior weight that defaults to 1, and
 * forwards set ID, ID and modification lookup to the wrapped identifier. Instances sort by Index
 * and then ModificationId, while Equals and the hash code also include ModificationSetId, so two
 * entries from different sets at the same index with the same ID compare as 0 yet are unequal.
 */
namespace Welveza.Biochemistry;

public class IndexedModificationIdentifier : IIndexedModificationIdentifier, IEquatable<IndexedModificationIdentifier>
{
    private IModificationIdentifier _identifier;

    public IndexedModificationIdentifier(IModificationIdentifier modification, int index, double priorWeight = 1)
    {
        _identifier = modification ?? throw new ArgumentNullException(nameof(modification));
        Index = index;
        PriorWeight = priorWeight;
    }

    public int Index { get; }
    public int ModificationId => _identifier.ModificationId;
    public string ModificationSetId => _identifier.ModificationSetId;
    public double PriorWeight { get; }

    public int CompareTo(IIndexedModificationIdentifier? other)
    {
        // A null other makes this instance sort first.
        if (other == null || Index < other.Index)
            return -1;
        if (Index > other.Index)
            return 1;
        return ModificationId.CompareTo(other.ModificationId);
    }

    public int CompareTo(object? obj)
    {
        // Anything that is not an identifier, null included, compares as 0.
        if (obj is not IIndexedModificationIdentifier other)
            return 0;

        return CompareTo(other);
    }

    public override string ToString()
    {
        // Example: set "CustomMass", ID 150, index 5 gives "CustomMass:150@5".
        return ModificationSetId + ":" + ModificationId + "@" + Index;
    }

    public bool TryGetModification(out IModification? modification)
    {
        return _identifier.TryGetModification(out modification);
    }

    public bool Equals(IndexedModificationIdentifier? indexedModification)
    {
        if (indexedModification == null)
            return false;

        if (Index == indexedModification.Index &&
            ModificationId == indexedModification.ModificationId &&
            ModificationSetId == indexedModification.ModificationSetId)
            return true;

        return false;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Index, ModificationId, ModificationSetId);
    }
}
