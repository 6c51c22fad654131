/*
 * Merges several score-sorted hit lists into one lazily yielded sequence with rescaled scores. A
 * min-heap holds the current head of each nonempty list keyed by score, so hits come out in
 * ascending order, provided each list is already ascending. A hit that appears again later is
 * skipped, so it keeps its lowest score. Each emitted score is multiplied by the number of entries
 * already taken from every list plus heads tying it, then divided by the distinct hits emitted so
 * far.
 */
using System;
using System.Collections.Generic;

namespace Welveza.Reporting.Statistics
{
    public static class QValueUtility
    {
        /// <summary>
        /// Points to a list and a position in it; for a finished list the position equals that
        /// list's length.
        /// </summary>
        private class DoubleIndex(int indexForList, int indexForValue)
        {
            public int IndexForList { get; set; } = indexForList;

            public int IndexForValue { get; set; } = indexForValue;
        }

        // Users specific equality comparer.
        public static IEnumerable<IHitScorePair<T>> MergeAndCorrectQValues<T>(IList<IList<IHitScorePair<T>>> datasetsWithQValues, IEqualityComparer<T> equalityComparer = null)
        {
            var heap = new PriorityQueue<DoubleIndex, double>();

            for (var i = 0; i < datasetsWithQValues.Count; i++)
            {
                if (datasetsWithQValues[i].Count > 0)
                {
                    heap.Enqueue(new DoubleIndex(i, 0), datasetsWithQValues[i][0].Score);
                }
            }

            var uniqueValues = equalityComparer == null ? [] : new HashSet<T>(equalityComparer);

            var finishedLists = new List<DoubleIndex>();

            while (heap.Count > 0)
            {
                var index = heap.Dequeue();

                var hit = datasetsWithQValues[index.IndexForList][index.IndexForValue];

                if (!uniqueValues.Contains(hit.Hit))
                {
                    uniqueValues.Add(hit.Hit);
                    var q = index.IndexForValue + 1;

                    foreach (var item in heap.UnorderedItems)
                    {
                        var idx = item.Element;
                        q += idx.IndexForValue;

                        if (datasetsWithQValues[idx.IndexForList][idx.IndexForValue].Score == hit.Score)
                        {
                            q++;
                        }
                    }

                    foreach (var fin in finishedLists)
                    {
                        q += fin.IndexForValue;
                    }

                    // Example: score 0.01 with q = 2 entries and 1 distinct hit gives 0.02.
                    var pValue = hit.Score * q / uniqueValues.Count;

                    yield return new HitScorePair<T>(hit.Hit, pValue);
                }

                if (index.IndexForValue + 1 < datasetsWithQValues[index.IndexForList].Count)
                {
                    heap.Enqueue(new DoubleIndex(index.IndexForList, index.IndexForValue + 1), datasetsWithQValues[index.IndexForList][index.IndexForValue + 1].Score);
                }
                else
                {
                    finishedLists.Add(new DoubleIndex(index.IndexForList, index.IndexForValue + 1));
                }
            }
        }
    }

}
