/*
 * Keeps a binary min-heap in a list and a dictionary from each element to its heap index, so an
 * element can be found, reprioritised or removed without a search. Every move goes through Swap or
 * RemoveAt, and both keep the dictionary in step with the list. Up and Down restore the heap order
 * after an insert, an update or a removal.
 */
using System.Collections.Generic;

namespace Welveza.SpectralProcessing.Deconvolution;

/// <summary>
/// Binary heap of distinct elements whose priorities can be changed or which can be removed while
/// queued. The element the comparer orders first is dequeued first. Updating or removing an element
/// that is not queued does nothing.
/// </summary>
public class UpdatablePriorityQueue<TElement, TPriority> where TElement : notnull
{
    private readonly List<(TElement Element, TPriority Priority)> _heap = new();
    /// <summary>
    /// Holds exactly the queued elements; for each, _heap[_positions[e]].Element is e.
    /// </summary>
    private readonly Dictionary<TElement, int> _positions = new();
    private readonly IComparer<TPriority> _comparer;

    public UpdatablePriorityQueue(IEnumerable<(TElement, TPriority)> items, IComparer<TPriority> comparer = null)
    {
        _comparer = comparer ?? Comparer<TPriority>.Default;
        foreach (var (element, priority) in items)
        {
            _heap.Add((element, priority));
            _positions[element] = _heap.Count - 1;
            // Each item is sifted up as it is added.
            Up(_heap.Count - 1);
        }
    }

    public bool TryDequeue(out TElement element, out TPriority priority)
    {
        if (_heap.Count == 0)
        {
            element = default;
            priority = default;
            return false;
        }

        (element, priority) = _heap[0];
        RemoveAt(0);
        return true;
    }

    public void UpdatePriority(TElement element, TPriority priority)
    {
        if (!_positions.TryGetValue(element, out var index))
            return;

        _heap[index] = (element, priority);
        // Up returns where the element stopped; if it did not rise, Down may sink it, so either
        // change of priority is handled.
        Down(Up(index));
    }

    public void Remove(TElement element)
    {
        if (_positions.TryGetValue(element, out var index))
            RemoveAt(index);
    }

    private void RemoveAt(int index)
    {
        _positions.Remove(_heap[index].Element);
        var last = _heap.Count - 1;
        if (index != last)
        {
            // The last entry fills the hole, keeping the list compact.
            _heap[index] = _heap[last];
            _positions[_heap[index].Element] = index;
        }
        _heap.RemoveAt(last);
        // When the removed entry was last, nothing moved and there is nothing to sift.
        if (index < _heap.Count)
            Down(Up(index));
    }

    private int Up(int index)
    {
        while (index > 0)
        {
            var parent = (index - 1) / 2;
            // Equal priorities do not swap, so sifting stops at ties.
            if (_comparer.Compare(_heap[index].Priority, _heap[parent].Priority) >= 0)
                break;
            Swap(index, parent);
            index = parent;
        }
        return index;
    }

    private void Down(int index)
    {
        while (true)
        {
            var first = index;
            var left = 2 * index + 1;
            if (left < _heap.Count && _comparer.Compare(_heap[left].Priority, _heap[first].Priority) < 0)
                first = left;
            if (left + 1 < _heap.Count && _comparer.Compare(_heap[left + 1].Priority, _heap[first].Priority) < 0)
                first = left + 1;
            if (first == index)
                return;
            Swap(index, first);
            index = first;
        }
    }

    private void Swap(int a, int b)
    {
        (_heap[a], _heap[b]) = (_heap[b], _heap[a]);
        _positions[_heap[a].Element] = a;
        _positions[_heap[b].Element] = b;
    }
}
