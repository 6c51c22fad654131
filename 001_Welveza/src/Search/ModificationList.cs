/*
 * Wraps a collection of modification identifiers and forwards every ICollection member to it. It
 * adds a comma-separated text form: CreateFromString parses entries written as set:number or as a
 * bare number, and ToString writes each entry back as set:number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welveza.Biochemistry;

namespace Welveza.Search;

public class ModificationList : ICollection<IModificationIdentifier>
{
    private ICollection<IModificationIdentifier> _modificationList;

    public ModificationList()
    {
        _modificationList = new IModificationIdentifier[0];
    }

    /// <summary>
    /// The given collection is stored by reference, so a change made through either reference is
    /// seen by both; null is replaced with an empty array.
    /// </summary>
    public ModificationList(ICollection<IModificationIdentifier> modificationList)
    {
        if (modificationList == null)
        {
            _modificationList = new IModificationIdentifier[0];
        }
        else
        {
            _modificationList = modificationList;
        }
    }

    /// <summary>
    /// Null or empty input gives an empty list. Empty entries between commas are dropped, and any
    /// entry whose numeric part does not parse throws TopDownException quoting the whole input.
    /// </summary>
    public static ModificationList CreateFromString(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return new ModificationList(new IModificationIdentifier[0]);
        }

        var modificationIdentifiers = new List<IModificationIdentifier>();
        var tokens = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var token in tokens)
        {
            // An entry without a colon falls into the PSI-MOD set, so "12,X:7" gives (PSI-MOD, 12)
            // and (X, 7); with a colon, the set id is everything before the first colon.
            var modSetId = "PSI-MOD";
            string numPortion;

            if (token.Contains(":"))
            {
                var colonIndex = token.IndexOf(":", StringComparison.Ordinal);
                modSetId = token.Substring(0, colonIndex); ;
                numPortion = token.Substring(colonIndex + 1);
            }
            else
            {
                numPortion = token;
            }

            if (!int.TryParse(numPortion, out var modId))
            {
                throw new TopDownException($"Can't parse modification identifiers from: {value}.");
            }

            modificationIdentifiers.Add(new ModificationIdentifier(modSetId, modId));
        }

        return new ModificationList(modificationIdentifiers);
    }

    /// <summary>
    /// The output parses back through CreateFromString as long as no set id contains a comma or a
    /// colon.
    /// </summary>
    public override string ToString()
    {
        return string.Join(",",
            _modificationList.Select(m => $"{m.ModificationSetId}:{m.ModificationId}"));
    }

    public int Count => _modificationList.Count;

    /// <summary>
    /// Passes through the wrapped collection's flag, so a list built around an array, as both empty
    /// cases are, reports read-only.
    /// </summary>
    public bool IsReadOnly => _modificationList.IsReadOnly;

    public void Add(IModificationIdentifier item)
    {
        _modificationList.Add(item);
    }

    public void Clear()
    {
        _modificationList.Clear();
    }

    public bool Contains(IModificationIdentifier item)
    {
        return _modificationList.Contains(item);
    }

    public void CopyTo(IModificationIdentifier[] array, int arrayIndex)
    {
        _modificationList.CopyTo(array, arrayIndex);
    }

    public IEnumerator<IModificationIdentifier> GetEnumerator()
    {
        return _modificationList.GetEnumerator();
    }

    public bool Remove(IModificationIdentifier item)
    {
        return _modificationList.Remove(item);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return _modificationList.GetEnumerator();
    }
}
