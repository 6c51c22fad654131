using System.Diagnostics.CodeAnalysis;

namespace Welveza.Tools;

public static class CollectionExtensions
{
	/// <summary>
	/// Both start and end are inclusive indices; for example, start 2 and end 4 take three items.
	/// </summary>
	public static IEnumerable<T> SubSequence<T>(this IEnumerable<T> source, int start, int end)
	{
		return source.Skip(start).Take(end - start + 1);
	}

	public static TOut[] Select<T, TOut>(this IList<T> source, Func<T, TOut> selector)
	{
		var output = new TOut[source.Count];

		for (var i = 0; i < source.Count; i++)
		{
			output[i] = selector(source[i]);
		}

		return output;
	}

	public static T GetItemAtIndex<T>(this IEnumerable<T> items, int index)
	{
		var count = 0;

		foreach (T item in items)
		{
			if (count == index)
			{
				return item;
			}

			count++;
		}

		throw new TopDownException($"Enumeration didn't contain at least {index + 1} items.");
	}

	public static void AddRange<T>(this ICollection<T> list, IEnumerable<T> items)
	{
		foreach (T item in items)
		{
			list.Add(item);
		}
	}

	public static void RemoveAll<T>(this ICollection<T> list, Predicate<T> match)
	{
		if (list == null)
		{
			throw new ArgumentNullException(nameof(list));
		}

		if (list.Count == 0)
		{
			return;
		}

		var toRemove = new List<T>(list.Count);

		// Matches are collected first so the collection is not changed while it is enumerated.
		// Remove then deletes one equal item per match, so duplicates are removed once per
		// occurrence.
		foreach (T item in list.Where(x => match(x)))
		{
			toRemove.Add(item);
		}

		foreach (T item in toRemove)
		{
			list.Remove(item);
		}
	}

    public static bool IsNotNullAndAny<TSource>([NotNullWhen(true)] this IEnumerable<TSource>? source)
    {
        return source != null && source.Any();
    }

    public static bool IsNotNullAndAny<TSource>([NotNullWhen(true)] this IEnumerable<TSource>? source, Func<TSource, bool> predicate)
    {
        return source != null && source.Any(predicate);
    }

    /// <summary>
    /// Performs a binary search. If the source doesn't contain the target the closest larger or equal value will be returned.
    /// If the target is larger than all the values source.Length is returned.
    /// </summary>
    public static int BinarySearchClosestLargerOrEqualValue<T>(this T[] source, T target)
	{
		var result = Array.BinarySearch(source, target);

		// If the value is not found, Binary Search returns the two's complement of the index of the next larger item compared to the missing value
		if (result < 0)
		{
			result = ~result;
		}

		return result;
	}

    /// <summary>
    /// Returns the index of the nearest value, with ties going to the smaller one. An empty array
    /// returns 0, which is not a valid index.
    /// </summary>
    public static int BinarySearchClosestOrEqualValue(this double[] source, double target)
    {
        var result = source.BinarySearchClosestLargerOrEqualValue(target);

        if (result == source.Length)
        {
            return Math.Max(0, source.Length - 1);
        }

        // At index 0 there is no smaller neighbour to compare against.
        if (source[result] == target || result == source.Length - 1 || result == 0)
        {
            return result;
        }

        var indexLarge = result;
        var indexSmall = result - 1;

        var diffLarge = source[indexLarge] - target;
        var diffSmall = target - source[indexSmall];

        // For example, with [1, 4] and target 3, the distances are 1 and 2, so index 1 is
        // returned.
        return diffLarge < diffSmall ? indexLarge : indexSmall;
    }

    public static int IndexOf<T>(this IEnumerable<T> items, T item)
    {
        return items.FindIndex(n => EqualityComparer<T>.Default.Equals(item, n));
    }
}
