/*
 * Tracks subsets of a fixed universe, each paired with values, and prunes sets that are contained
 * in larger ones. The universe gives every element a bit position, and AddSet turns elements into
 * a BitArray-backed Set. Sets with identical bits share one key in the MultiValueDictionary, so
 * their values collect together. RemoveProperSubsets visits sets from largest to smallest and
 * either drops contained sets or, in the scored form, filters their values, after which GetSets
 * flattens the values that remain.
 */
using System.Collections;

namespace Welveza.Collections;

public class SetCollection<TElement, TValue>
{
    /// <summary>
    /// Maps each universe element to its bit position; a repeated element in the universe makes
    /// Dictionary.Add throw.
    /// </summary>
    private readonly IDictionary<TElement, int> _indices;

    /// <summary>
    /// Universe size, used as the length of every BitArray so that all sets can be compared bit by
    /// bit.
    /// </summary>
    private int _count;
    private MultiValueDictionary<Set, TValue> _sets;

    public SetCollection(IEnumerable<TElement> universe) : this(universe.ToList())
    {
    }

    public SetCollection(IList<TElement> universe)
    {
        _indices = new Dictionary<TElement, int>(universe.Count);
        _sets = new MultiValueDictionary<Set, TValue>();
        FillDictionaryWithUniverse(_indices, universe);
    }

    public SetCollection(IList<TElement> universe, IEqualityComparer<TElement> equalityComparer)
    {
        _indices = new Dictionary<TElement, int>(universe.Count, equalityComparer);
        _sets = new MultiValueDictionary<Set, TValue>();
        FillDictionaryWithUniverse(_indices, universe);
    }

    private void FillDictionaryWithUniverse(IDictionary<TElement, int> dictionary, IList<TElement> universe)
    {
        _count = universe.Count;
        for (var i = 0; i < universe.Count; i++)
        {
            dictionary.Add(universe[i], i);
        }
    }

    public void AddSet(IEnumerable<TElement> elements, TValue value)
    {
        var bitArray = new BitArray(_count);
        var numberAdded = 0;
        // A null elements sequence yields an empty set with Count 0.
        if (elements != null)
        {
            foreach (var element in elements)
            {
                // An element outside the universe throws KeyNotFoundException from the index
                // lookup.
                bitArray[_indices[element]] = true;
                // Count is the number of elements enumerated, so it equals the number of set bits
                // only when elements holds no repeats; equality, hashing and ordering all use it.
                numberAdded++;
            }
        }

        // An existing equal Set acts as the same key, so the value joins that key's bag.
        _sets.Add(new Set(bitArray, numberAdded), value);
    }

    public void RemoveProperSubsets()
    {
        // Sorting ascends by size and then by bits, and reversing puts the largest sets first.
        // Example with universe A,B,C and sets {A,B}, {A}, {C}: ascending order is {C}, {A},
        // {A,B}, because {A} holds the first differing bit, so the loop sees {A,B}, {A}, {C}.
        var setList = _sets.Keys.ToList();
        setList.Sort();
        setList.Reverse();
        var setIndex = 0;
        while (setIndex < setList.Count)
        {
            // Each pass takes the next run of equal-sized sets as candidates and tests every
            // later, strictly smaller set against them. In the example, the pass on {A,B} removes
            // {A} and keeps {C}, leaving the values of {A,B} and {C}.
            IList<Set> biggerSets = new List<Set>();

            // add next set
            var checkSet = setList[setIndex];
            var setSize = checkSet.Count;
            biggerSets.Add(checkSet);
            setIndex++;

            // Add same-sized sets
            while (setIndex < setList.Count && setList[setIndex].Count == setSize)
            {
                // Distinct sets of equal size cannot contain one another, so they join the
                // candidates instead of being tested.
                biggerSets.Add(setList[setIndex]);
                setIndex++;
            }

            // for each thing in our sets smaller than the check set, if Subset, remove
            for (var testIndex = setList.Count - 1; testIndex >= setIndex; testIndex--)
            {
                // Walking backward keeps lower indices valid after RemoveAt. Removed sets are
                // never needed as supersets later, because anything they contain is also contained
                // in the set that removed them.
                var testSet = setList[testIndex];
                foreach (var otherSet in biggerSets)
                {
                    if (testSet.IsSubsetOf(otherSet))
                    {
                        _sets.Remove(testSet);
                        setList.RemoveAt(testIndex);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works like the plain version, but a contained set loses only the values that score at or
    /// below the best value of the containing set, and it is removed only when none of its values
    /// remain.
    /// </summary>
    public void RemoveProperSubsets(Func<TValue, double> scoreSelector)
    {
        var setList = _sets.Keys.ToList();
        setList.Sort();
        setList.Reverse();
        var setIndex = 0;
        while (setIndex < setList.Count)
        {
            IList<Set> biggerSets = new List<Set>();

            // add next set
            var checkSet = setList[setIndex];
            var setSize = checkSet.Count;
            biggerSets.Add(checkSet);
            setIndex++;

            // Add same-sized sets
            while (setIndex < setList.Count && setList[setIndex].Count == setSize)
            {
                biggerSets.Add(setList[setIndex]);
                setIndex++;
            }

            // for each thing in our sets smaller than the check set, if Subset, remove
            for (var testIndex = setList.Count - 1; testIndex >= setIndex; testIndex--)
            {
                var testSet = setList[testIndex];
                foreach (var otherSet in biggerSets)
                {
                    // Highest score among the candidate's values; it is computed for every
                    // candidate, before the subset test.
                    var maxScore = _sets[otherSet].Max(t => scoreSelector(t));
                    if (testSet.IsSubsetOf(otherSet))
                    {
                        // Example: containing values that score 0.8 and 0.5 give maxScore 0.8, and
                        // subset values that score 0.9, 0.8 and 0.3 leave only 0.9, because ties
                        // are dropped.
                        var toKeep = _sets[testSet].ToList();
                        for (int i = toKeep.Count - 1; i >= 0; i--)
                        {
                            var value = toKeep[i];
                            if (scoreSelector(value) <= maxScore)
                            {
                                toKeep.RemoveAt(i);
                            }
                        }

                        if (toKeep.Count == 0)
                        {
                            _sets.Remove(testSet);
                            setList.RemoveAt(testIndex);
                            break;
                        }
                        else
                        {
                            // Removing the key and adding the survivors back replaces the bag's
                            // contents. The Set stays in setList, so later groups that also
                            // contain it can filter its values again, and the break means only the
                            // first containing candidate in this group filters it.
                            _sets.Remove(testSet);
                            for (int i = 0; i < toKeep.Count; i++)
                            {
                                _sets.Add(testSet, toKeep[i]);
                            }

                            break;
                        }
                    }
                }
            }
        }
    }

    public IEnumerable<TValue> GetSets()
    {
        // Enumeration order is not specified for ConcurrentDictionary or ConcurrentBag, so the
        // order of values is arbitrary.
        return _sets.Values.SelectMany(c => c);
    }

    /// <summary>
    /// A set value: the bits give membership by universe position, and Count stores the size used
    /// for quick rejection and ordering.
    /// </summary>
    private class Set : IComparable<Set>
    {
        public Set(BitArray bitArray, int count)
        {
            BitArray = bitArray;
            Count = count;
        }

        public BitArray BitArray { get; }

        public int Count { get; private set; }

        // A set is a subset of another if it is the same length
        // and all the slots containing "true" in the first set
        // contain "true" in the second set.
        public bool IsSubsetOf(Set other)
        {
            // Every Set is created in AddSet with the universe length, so within one collection
            // this check does not trigger.
            if (BitArray.Length != other.BitArray.Length)
            {
                throw new ArgumentException("Universe size must be the same.", nameof(other));
            }

            for (var i = 0; i < BitArray.Length; i++)
            {
                if (BitArray[i] && !other.BitArray[i])
                {
                    return false;
                }
            }

            return true;
        }

        public bool Equals(Set? other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // Comparing counts first rejects most unequal sets without scanning their bits.
            if (other.Count != Count || BitArray.Length != other.BitArray.Length)
                return false;

            for (var i = 0; i < BitArray.Length; i++)
            {
                if (BitArray[i] != other.BitArray[i])
                {
                    return false;
                }
            }

            return true;
        }

        public override bool Equals(object? obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != typeof(Set))
                return false;

            return Equals((Set)obj);
        }

        public override int GetHashCode()
        {
            // Mixes the same Count and bits that Equals compares, so equal sets get equal hashes,
            // as their use as dictionary keys requires.
            var hashCode = Count * 397;
            for (var i = 0; i < BitArray.Length; i++)
            {
                hashCode = hashCode * 397 + BitArray[i].GetHashCode();
            }

            return hashCode;
        }

        /// <summary>
        /// Orders by Count, then by the first differing bit, where the set holding that bit is
        /// greater, and null sorts after every set. Example: in universe A,B,C, {A} and {C} differ
        /// at bit 0, so {A} is greater.
        /// </summary>
        public int CompareTo(Set? other)
        {
            if (other == null)
                return -1;

            if (Count > other.Count)
                return 1;
            if (Count < other.Count)
                return -1;

            for (var i = 0; i < BitArray.Length; i++)
            {
                if (BitArray[i] && !other.BitArray[i])
                {
                    return 1;
                }
                else if (!BitArray[i] && other.BitArray[i])
                {
                    return -1;
                }
            }

            return 0;
        }
    }
}
