/*
 * Splits an already ordered sequence into groups; capacity defaults to zero.
 */
namespace Welveza.Partitioners
{
    public interface IPartitioner<T>
    {
        IList<IList<T>> PartitionOrderedEnumerable(IEnumerable<T> orderedEnumerable, int capacity = 0);
    }
}
