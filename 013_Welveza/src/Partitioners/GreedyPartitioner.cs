/*
 * Splits items that are already in order into consecutive runs in one greedy pass, starting a new
 * run whenever a predicate rejects the next item. The list form uses the constructor predicate on
 * the whole current run. The array form compares each item with the first item of its run and can
 * skip items. The tuple form returns inclusive index ranges instead of copying items.
 */
namespace Welveza.Partitioners;

public class GreedyPartitioner<T> : IPartitioner<T>
{
    private readonly Func<IList<T>, T, bool> _partitionFunc;

    /// <param name="shouldBeInPartition">
    /// (list, item) => list is empty || list.First() meetsMyPartitioningCriteria with item
    /// </param>
    public GreedyPartitioner(Func<IList<T>, T, bool> shouldBeInPartition)
    {
        _partitionFunc = shouldBeInPartition;
    }

    public IList<IList<T>> PartitionOrderedEnumerable(IEnumerable<T> orderedEnumerable, int capacity = 0)
    {
        // The predicate receives the whole current partition, so it can compare against any member
        // of it. The first item of each partition is added without calling the predicate.
        var partitions = new List<IList<T>>(capacity);
        var currentPartition = new List<T>();

        if (_partitionFunc is null)
        {
            throw new TopDownException("Partition function must not be null.");
        }

        foreach (var x in orderedEnumerable)
        {
            if (currentPartition.Count > 0 && !_partitionFunc(currentPartition, x))
            {
                partitions.Add(currentPartition);
                currentPartition = new List<T>();
            }

            currentPartition.Add(x);
        }

        if (currentPartition.Count != 0)
        {
            partitions.Add(currentPartition);
        }

        return partitions;
    }
    
    public T[][] PartitionOrderedArray(Func<T, T, bool> partitionFunc, Func<T, bool> include, T[] nums)
    {
        // Both buffers are sized to the input length, which is the most partitions or items there
        // can be, and Array.Resize trims the result at the end. Items that fail include are
        // dropped and never start or break a run. Example: nums 1,2,5,6 with (a,b)=>b-a<=1 give
        // [1,2] and [5,6].
        var partitions = new T[nums.Length][];
        var max = nums.Length;
        var currentPartition = new T[max];
        var currentPartitionItemCount = 0;
        var partitionIndex = 0;
        for (var i = 0; i < max; i++)
        {
            if (!include(nums[i]))
            {
                continue;
            }
            
            if (currentPartitionItemCount > 0 && !partitionFunc(currentPartition[0], nums[i]))
            {

                partitions[partitionIndex] = new T[currentPartitionItemCount];
                for (var j = 0; j < currentPartitionItemCount; j++)
                {
                    partitions[partitionIndex][j] = currentPartition[j];
                }

                partitionIndex++;
                currentPartitionItemCount = 0;
            }

            currentPartition[currentPartitionItemCount++] = nums[i];
        }

        if (currentPartitionItemCount > 0)
        {
            partitions[partitionIndex] = new T[currentPartitionItemCount];
            for (var j = 0; j < currentPartitionItemCount; j++)
            {
                partitions[partitionIndex][j] = currentPartition[j];
            }
            partitionIndex++;
        }
        
        Array.Resize(ref partitions, partitionIndex);
        return partitions;
    }

    public (int, int)[] PartitionOrderedTuples(Func<T, T, bool> partitionFunc, T[] nums, out int size)
    {
        // The array has nums.Length slots, but only the first size entries are filled. Example:
        // nums 1,2,5,6 with (a,b)=>b-a<=1 break at index 2, which gives (0,1) and (2,3) with size
        // 2.
        var partitions = new(int, int)[nums.Length];
        var lastP = 0;
        size = 0;
        for (var i = 0; i < nums.Length; i++)
        {
            if (!partitionFunc(nums[lastP], nums[i]))
            {
                partitions[size++] = new ValueTuple<int, int>(lastP, i - 1);                
                lastP = i;
            }
        }

        if (nums.Length > 0)
        {
            partitions[size++] = new ValueTuple<int, int>(lastP, nums.Length - 1);
        }

        return partitions;
    }
}
