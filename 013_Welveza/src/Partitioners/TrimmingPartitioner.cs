/*
 * Refines another partitioner's output by splitting each base partition around peak items. For
 * each base partition it repeatedly takes the item that IndexOfMax returns for the key selector
 * and collects the remaining items that the pairwise predicate keeps with it. Each peak and its
 * collected items become one partition, and this repeats until the base partition is empty.
 */
using Welveza.Tools;

namespace Welveza.Partitioners;

public class TrimmingPartitioner<T> : IPartitioner<T>
{
    private readonly IPartitioner<T> _basePartitioner;
    private readonly Func<T, double> _keySelector;
    private readonly Func<T, T, bool> _shouldStayInPartition;

    /// <param name="basePartitioner">Some other partitioner to run first.</param>
    /// <param name="keySelector">Selects a key from T in an already defined order, probably stuff like mz/scan time.</param>
    /// <param name="shouldStayInPartition">
    /// (A lowKeyItem, B highKeyItem) => whether they should stay in the same partition
    /// </param>
    public TrimmingPartitioner(IPartitioner<T> basePartitioner, Func<T, double> keySelector,
        Func<T, T, bool> shouldStayInPartition)
    {
        _basePartitioner = basePartitioner;
        _keySelector = keySelector;
        _shouldStayInPartition = shouldStayInPartition;
    }

    public IList<IList<T>> PartitionOrderedEnumerable(IEnumerable<T> orderedEnumerable, int capacity = 0)
    {
        // Items are removed from the base partitions as they move out, so the lists that the base
        // partitioner returned end up empty.
        var basePartitions = _basePartitioner.PartitionOrderedEnumerable(orderedEnumerable);
        var partitions = new List<IList<T>>();

        foreach (var list in basePartitions)
        {
            while (list.Count > 0)
            {
                var i = list.IndexOfMax(_keySelector);
                var maxT = list[i];
                var partition = new List<T> { list[i] };
                list.RemoveAt(i);

                // Items after the peak's old position are tested as (peak, item) and items before
                // it as (item, peak). A removal leaves j in place because the next item shifts
                // into that slot. Each new partition lists the peak first, then accepted later
                // items, then accepted earlier items from nearest outward.
                var j = i;
                while (j < list.Count)
                {
                    if (_shouldStayInPartition(maxT, list[j]))
                    {
                        partition.Add(list[j]);
                        list.RemoveAt(j);
                    }
                    else
                    {
                        j++;
                    }
                }

                j = i - 1;
                for (; j >= 0; j--)
                {
                    if (_shouldStayInPartition(list[j], maxT))
                    {
                        partition.Add(list[j]);
                        list.RemoveAt(j);
                    }
                }

                partitions.Add(partition);
            }
        }

        return partitions;
    }
}
