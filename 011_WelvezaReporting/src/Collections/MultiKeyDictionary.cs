namespace Welveza.Collections;

/// <summary>
/// A dictionary keyed by two keys: the first key gives the inner dictionary of the second.
/// </summary>
public class MultiKeyDictionary<TKey1, TKey2, TValue> : Dictionary<TKey1, Dictionary<TKey2, TValue>> where TKey1 : notnull where TKey2 : notnull
{
    public TValue this[TKey1 key1, TKey2 key2] => this[key1][key2];

    public bool ContainsKey(TKey1 key1, TKey2 key2) => TryGetValue(key1, out var inner) && inner.ContainsKey(key2);

    public void Add(TKey1 key1, TKey2 key2, TValue value)
    {
        if (!TryGetValue(key1, out var inner)) Add(key1, inner = new Dictionary<TKey2, TValue>());
        inner.Add(key2, value);
    }
}
