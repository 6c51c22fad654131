/*
 * Dictionary wrapper whose indexer creates, stores and returns a new TValue for a missing key, so
 * plain reads can add entries. ContainsKey, Keys and enumeration go straight to the inner
 * Dictionary and add nothing.
 */
using System.Collections;
using System.Collections.Generic;

namespace Welveza.Tools;

public class DefaultDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>> where TValue : new()
{
    private readonly IDictionary<TKey, TValue> _dictionary;


    public DefaultDictionary()
    {
        _dictionary = new Dictionary<TKey, TValue>();
    }

    public TValue this[TKey key]
    {
        get
        {
            // Example: the first read of a missing key stores a new TValue, and a second read
            // returns that same stored value.
            if (!_dictionary.TryGetValue(key, out var value))
            {
                var defaultValue = new TValue();
                Add(key, defaultValue);
                return defaultValue;
            }

            return value;
        }

        set => _dictionary[key] = value;
    }

    public ICollection<TKey> Keys => _dictionary.Keys;

    public bool ContainsKey(TKey key)
    {
        return _dictionary.ContainsKey(key);
    }

    /// <summary>
    /// Writes through the indexer setter, so a duplicate key replaces the existing value instead of
    /// throwing.
    /// </summary>
    public void Add(TKey key, TValue value)
    {
        this[key] = value;
    }

    /// <summary>
    /// Lazy iteration over the live values. An indexer read of a missing key during it changes the
    /// dictionary, which makes the inner enumerator throw.
    /// </summary>
    public IEnumerable<TValue> GetValues()
    {
        foreach (var value in _dictionary.Values)
        {
            yield return value;
        }
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        return _dictionary.GetEnumerator();
    }

    public void Remove(TKey key)
    {
        _dictionary.Remove(key);
    }

    #region Implementation of IEnumerable<out KeyValuePair<TKey,TValue>>

    IEnumerator IEnumerable.GetEnumerator()
    {
        return _dictionary.GetEnumerator();
    }
    #endregion
}
