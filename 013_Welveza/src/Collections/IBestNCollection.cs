/*
 * Declares a collection capped at MaxSize that takes values together with a key and enumerates the
 * values.
 */
using System.Collections;

namespace Welveza.Collections;

public interface IBestNCollection<in TKey, TValue> : IEnumerable<TValue>, IEnumerable
{
    int Count { get; }
    int MaxSize { get; }

    bool Add(TKey key, TValue value);

    bool Remove(TValue value);

    void Clear();
}
