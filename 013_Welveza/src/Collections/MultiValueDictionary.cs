/*
 * Maps each key to a concurrent collection of values, backed by a ConcurrentDictionary. The
 * IDictionary members pass straight through to it and work with whole collections, while Add(key,
 * value) appends a single value and creates a ConcurrentBag for a new key. Only that creation step
 * takes the lock; other members rely on the concurrent types alone.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace Welveza.Collections;

public class MultiValueDictionary<TKey, TValue> :
    IDictionary<TKey, IProducerConsumerCollection<TValue>>
{
    private readonly IDictionary<TKey, IProducerConsumerCollection<TValue>> _dictionary;

    /// <summary>
    /// Guards the check-then-create in Add(key, value): without it two threads could both find the
    /// key missing, and the second Add would throw for a duplicate key.
    /// </summary>
    private object _padlock = new();

    public MultiValueDictionary()
    {
        _dictionary = new ConcurrentDictionary<TKey, IProducerConsumerCollection<TValue>>();
    }

    public MultiValueDictionary(IEqualityComparer<TKey> equalityComparer)
    {
        _dictionary = new ConcurrentDictionary<TKey, IProducerConsumerCollection<TValue>>(equalityComparer);
    }

    /// <summary>
    /// Through the IDictionary interface, the ConcurrentDictionary throws ArgumentException if the
    /// key already exists.
    /// </summary>
    public void Add(TKey key, IProducerConsumerCollection<TValue> value)
    {
        _dictionary.Add(key, value);
    }

    public bool ContainsKey(TKey key)
    {
        return _dictionary.ContainsKey(key);
    }

    public ICollection<TKey> Keys
    {
        get { return _dictionary.Keys; }
    }

    /// <summary>
    /// Removes the key together with all of its values.
    /// </summary>
    public bool Remove(TKey key)
    {
        return _dictionary.Remove(key);
    }

    public bool TryGetValue(TKey key, [MaybeNullWhen(false)] out IProducerConsumerCollection<TValue> value)
    {
        return _dictionary.TryGetValue(key, out value);
    }

    public ICollection<IProducerConsumerCollection<TValue>> Values => _dictionary.Values;

    /// <summary>
    /// Getting a missing key throws KeyNotFoundException; setting replaces the whole collection.
    /// </summary>
    public IProducerConsumerCollection<TValue> this[TKey key]
    {
        get { return _dictionary[key]; }
        set { _dictionary[key] = value; }
    }

    public void Add(KeyValuePair<TKey, IProducerConsumerCollection<TValue>> item)
    {
        _dictionary.Add(item);
    }

    public void Clear()
    {
        _dictionary.Clear();
    }

    public bool Contains(KeyValuePair<TKey, IProducerConsumerCollection<TValue>> item)
    {
        return _dictionary.Contains(item);
    }

    public void CopyTo(KeyValuePair<TKey, IProducerConsumerCollection<TValue>>[] array, int arrayIndex)
    {
        _dictionary.CopyTo(array, arrayIndex);
    }

    public int Count => _dictionary.Count;

    public bool IsReadOnly => _dictionary.IsReadOnly;

    public bool Remove(KeyValuePair<TKey, IProducerConsumerCollection<TValue>> item)
    {
        return _dictionary.Remove(item);
    }

    public IEnumerator<KeyValuePair<TKey, IProducerConsumerCollection<TValue>>> GetEnumerator()
    {
        return _dictionary.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return _dictionary.GetEnumerator();
    }

    public void Add(TKey key, TValue value)
    {
        lock (_padlock)
        {
            if (!ContainsKey(key)) Add(key, new ConcurrentBag<TValue>());
        }

        // A ConcurrentBag keeps duplicates, so adding the same value twice stores it twice.
        this[key].TryAdd(value);
    }
}
