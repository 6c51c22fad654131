/*
 * Counts how many combinations, taking one table entry per element along an ElementList chain,
 * have an abundance product above a low limit, stopping once a counting limit is reached. Tables
 * are read from their last entry, the largest abundance, and a branch ends as soon as an entry
 * cannot keep the running product above the limit. GetIsotopeCount uses a plain recursion for
 * small chains. For large chains it turns the first element's entries into Worker items, runs them
 * on three tasks plus the calling thread, and adds each worker's count with Interlocked. The
 * instance fields hold the state of the current count and are reset by each GetIsotopeCount call.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BrimerelFisher.CommonCore.Element
{
    internal class IsotopeCounter
    {
        private readonly bool _mayUseThreads;
        /// <summary>
        /// Per-count state set by GetIsotopeCount or Worker.DoWork; _ionsOfCompound is the running
        /// total that is returned.
        /// </summary>
        private long _countingLimit;
        private long _ionsOfCompound;
        private bool _isFinalElementShort;
        private double _lowLimit;

        public IsotopeCounter()
        {
            _mayUseThreads = true;
        }

        public IsotopeCounter(bool mayUseThreads)
        {
            _mayUseThreads = mayUseThreads;
        }

        /// <summary>
        /// The result can end above countingLimit, because the limit is only checked after a whole
        /// branch or block of entries has been added.
        /// </summary>
        public long GetIsotopeCount(ElementList list, double lowLimit, long countingLimit)
        {
            _lowLimit = lowLimit;
            _ionsOfCompound = 0;
            _countingLimit = countingLimit;

            _isFinalElementShort = CheckForShortFinal(list);
            if (_mayUseThreads)
            {
                GetIsotopeCount(list);
            }
            else
            {
                PerformSimpleCount(list, 1.0);
            }
            return _ionsOfCompound;
        }

        /// <summary>
        /// Binary search over ascending data: returns the first index whose value is not below
        /// start, or length if there is none. For example, with data 0.1, 0.2, 0.3, 0.4 and start
        /// 0.25 it returns 2. Requires length of at least one.
        /// </summary>
        internal static int FirstAfter(double[] data, int length, double start)
        {
            var high = length - 1;

            if (data[high] < start)
            {
                return length;
            }

            if (data[0] >= start)
            {
                return 0;
            }

            var low = 0;

            // low always points at a value below start and high at one that is not, so high is the
            // answer once the two are adjacent. A pass can probe twice, and low moves only on the
            // second probe.
            while (high > (low + 1))
            {
                int mid;
                if (data[mid = (high + low) / 2] < start)
                {
                    if (high > (mid + 1))
                    {
                        if (data[mid = (high + mid) / 2] < start)
                        {
                            low = mid;
                        }
                        else
                        {
                            high = mid;
                        }
                    }
                    else
                    {
                        return high;
                    }
                }
                else
                {
                    high = mid;
                }
            }
            return high;
        }

        /// <summary>
        /// Walks to the tail and reports whether its table has fewer than 60 entries. This choice
        /// selects the recursion used by the whole count.
        /// </summary>
        private bool CheckForShortFinal(ElementList list)
        {
            while (list.Next != null)
            {
                list = list.Next;
            }

            return list._tableElementsAllocated < 60;
        }


        /// <summary>
        /// Recursion used when the final table is long. Each element narrows the threshold by the
        /// running product, and the tail is counted with FirstAfter instead of a scan.
        /// </summary>
        private void CountWithLongFinal(ElementList currentElement, double probabilitySpace)
        {
            var sizeCurrent = currentElement._tableElementsAllocated;

            if (currentElement.Next != null)
            {
                var abundances = currentElement._abundances;
                // The abundance this element's entry must exceed for the product so far to stay
                // above _lowLimit. For example, a limit of 0.001 under a running product of 0.1
                // requires more than 0.01.
                var nextLimit = _lowLimit / probabilitySpace;
                var nextElement = currentElement.Next;
                var limit = _countingLimit;

                var firstAbundance = abundances[0];
                // The smallest entry is already at or below nextLimit, so the walk goes down only
                // while entries exceed it. It ends at index 0 at the latest, because that entry
                // fails the test.
                if (firstAbundance <= nextLimit)
                {
                    double abundance;
                    while ((abundance = abundances[--sizeCurrent]) > nextLimit)
                    {
                        CountWithLongFinal(nextElement, probabilitySpace * abundance);
                        if (_ionsOfCompound >= limit)
                        {
                            return;
                        }
                    }
                }
                else
                {
                    // Every entry passes, so each one is recursed into without a test.
                    for (var index = (sizeCurrent - 1); index >= 0; index--)
                    {
                        CountWithLongFinal(nextElement, probabilitySpace * abundances[index]);
                        if (_ionsOfCompound >= limit)
                        {
                            return;
                        }
                    }
                }
            }
            else
            {
                // Counts the tail entries that are not below the threshold.
                var firstAfter = FirstAfter(currentElement._abundances, sizeCurrent, _lowLimit / probabilitySpace);
                _ionsOfCompound += (sizeCurrent - firstAfter);
            }
        }

        /// <summary>
        /// Recursion used when the final table is short. Requires currentElement to have a Next
        /// element, because the last two elements are handled together in one pass.
        /// </summary>
        private void CountWithShortFinal(ElementList currentElement, double probabilitySpace)
        {
            var abundances = currentElement._abundances;
            var nextLimit = _lowLimit / probabilitySpace;
            var sizeCurrent = currentElement._tableElementsAllocated;
            var nextElement = currentElement.Next;

            if (nextElement.Next == null) // last pass
            {
                var data = nextElement._abundances;
                var lastSlot = nextElement._tableElementsAllocated - 1;   // can never be zero, zero probabilities ignored
                var first = data[0];
                // A current entry must exceed this value for even the largest final entry to lift
                // the product above the limit.
                var inverse = nextLimit / data[lastSlot];                 // divide abundance instead of divide by abundance

                for (var currentIndex = (sizeCurrent - 1); currentIndex >= 0; currentIndex--)
                {
                    double currentValue;
                    if ((currentValue = abundances[currentIndex]) > inverse)  // if all of final is too low, done
                    {
                        if (first <= (nextLimit / currentValue))                // if first element could use product
                        {
                            // Steps down six entries at a time while the entry five below is still
                            // above the threshold. For example, with 12 final entries and the
                            // threshold between entries 3 and 4, the walk checks 6, moves to 5,
                            // finds entry 0 at or below the threshold, and the checks below count
                            // entries 4 to 11, which is 8.
                            var nextTable = lastSlot;
                            while (nextTable >= 5)
                            {
                                if (data[nextTable -5] <= (nextLimit/currentValue))
                                {
                                    break;
                                }
                                nextTable -= 6;
                            }
                            // data[0] is at or below the threshold, so one of these checks matches
                            // before any index would go negative.
                            if (data[nextTable] <= (nextLimit / currentValue))
                            {
                                _ionsOfCompound += (lastSlot - nextTable);
                            }
                            else if( (data[nextTable-1] <= (nextLimit/currentValue) ) )
                            {
                                _ionsOfCompound += (lastSlot - nextTable + 1);
                            }
                            else if( data[nextTable-2] <= (nextLimit/currentValue) )
                            {
                                _ionsOfCompound += (lastSlot - nextTable + 2);
                            }
                            else if( data[nextTable-3] <= (nextLimit/currentValue) )
                            {
                                _ionsOfCompound += (lastSlot - nextTable + 3);
                            }
                            else if( data[nextTable-4] <= (nextLimit/currentValue) )
                            {
                                _ionsOfCompound += (lastSlot - nextTable + 4);
                            }
                            else
                            {
                                _ionsOfCompound += (lastSlot - nextTable + 5);
                            }
                        }
                        else
                        {
                            _ionsOfCompound += nextElement._tableElementsAllocated;  // found all in this case
                        }
                        if (_ionsOfCompound >= _countingLimit)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // Entries get smaller from here down, so none of the remaining ones can
                        // pass either.
                        return;
                    }

                }
            }
            else
            {
                // Not yet at the last pair: recurse for each entry above nextLimit, starting with
                // the largest, and stop at the first entry that fails.
                for (var index = (sizeCurrent - 1); index >= 0; index--)
                {
                    double currentAbundance;
                    if ((currentAbundance = abundances[index]) > nextLimit)
                    {
                        CountWithShortFinal(nextElement, probabilitySpace * currentAbundance);
                        if (_ionsOfCompound >= _countingLimit)
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Chains with a total table size under 500, fewer than four elements, or a first table
        /// under five entries are counted without threads. Otherwise each first-element entry
        /// becomes one work item.
        /// </summary>
        private void GetIsotopeCount(ElementList list)
        {
            int count = 0;
            int total = 0;
            int firstSize = 0;

            var scanList = list;

            while (scanList != null)
            {
                if (count == 0)
                {
                    firstSize = scanList._tableElementsAllocated;
                }

                count++;
                total += scanList._tableElementsAllocated;
                scanList = scanList.Next;
            }

            if (total < 500 || count < 4 || firstSize < 5)
            {
                PerformSimpleCount(list);
                return;
            }

            // The tasks start before any item is added and block until items arrive. The calling
            // thread also consumes items after adding ends, and disposal waits until every task
            // has finished.
            using (var workers = new BlockingCollection<Worker>())
            {
                var tasks = new Task[3];
                for (var index = 0; index < tasks.Length; index++)
                {
                    tasks[index] = Task.Factory.StartNew(() => { ProcessWorkItem(workers.GetConsumingEnumerable()); });
                }
                RecurseUsingThreads(workers, list);
                // Marks the end of production, so each consumer's enumeration finishes once the
                // queue is drained.
                workers.CompleteAdding();

                ProcessWorkItem(workers.GetConsumingEnumerable());
                Task.WaitAll(tasks);
            }
        }

        /// <summary>
        /// Single-threaded entry point. A lone short table is counted by scanning down from its
        /// end; for example, abundances 0.1, 0.3, 0.6 with a limit of 0.2 count 2.
        /// </summary>
        private void PerformSimpleCount(ElementList list, double probabilitySpace=1.0)
        {
            if (_isFinalElementShort)
            {
                if (list.Next == null)
                {
                    //we just need to count the number of isotopes in this element between the high and low limit

                    var size = list._tableElementsAllocated;
                    var sizeOriginal = size - 1;

                    var limit = _lowLimit / probabilitySpace;

                    var abundances = list._abundances;
                    while (--size >= 0)
                    {
                        if (abundances[size] <= limit)
                        {
                            break;
                        }
                    }
                    _ionsOfCompound += (sizeOriginal - size);
                }
                else
                {
                    CountWithShortFinal(list, probabilitySpace);
                }
            }
            else
            {
                CountWithLongFinal(list, probabilitySpace);
            }

        }

        /// <summary>
        /// Several threads run this loop at once, so the shared total is read and updated only
        /// through Interlocked.
        /// </summary>
        private void ProcessWorkItem(IEnumerable<Worker> workers)
        {
            foreach (var worker in workers)
            {
                //think about it: When a thread gets a worker, we could have already achieved the final count, because other workers
                // went nuts with large numbers of ions. 
                if (Interlocked.Read(ref _ionsOfCompound) >= worker.MaxCount)
                {
                    continue;
                }

                worker.DoWork();
                Interlocked.Add(ref _ionsOfCompound, worker.FinalCount);
            }
        }

        /// <summary>
        /// Queues one worker for each first-element entry above _lowLimit, from the largest down.
        /// Each worker starts at the next element with that entry's abundance as its running
        /// product; the next element exists because threading needs at least four elements.
        /// </summary>
        private void RecurseUsingThreads(BlockingCollection<Worker> workers, ElementList firstElement)
        {
            var abundances = firstElement._abundances;
            var size = firstElement._tableElementsAllocated;
            var nextElement = firstElement.Next;

            var scanIndex = (size - 1);

            for (; scanIndex >= 0; scanIndex--)
            {
                double currentAbundance;
                if ((currentAbundance = abundances[scanIndex]) <= _lowLimit)
                {
                    break;
                }

                workers.Add(new Worker { InitialList = nextElement, InitialProbability = currentAbundance, MaxCount=_countingLimit, Limit = _lowLimit, ShortFinal = _isFinalElementShort });
            }
        }

        #region worker

        /// <summary>
        /// A separate IsotopeCounter per work item, so each thread recurses on its own copies of
        /// the limit and total fields.
        /// </summary>
        private class Worker : IsotopeCounter
        {
            public long FinalCount { get; set; }

            public ElementList InitialList { get; set; }

            public double InitialProbability { get; set; }

            public double Limit { get; set; }

            public long MaxCount { get; set; }

            public bool ShortFinal { get; set; }

            public bool StoppedAtLimit { get; set; }

            internal void DoWork()
            {
                _ionsOfCompound = 0;
                _countingLimit = MaxCount;
                _lowLimit = Limit;
                _isFinalElementShort = ShortFinal;

                if (ShortFinal)
                {
                    CountWithShortFinal(InitialList, InitialProbability);
                }
                else
                {
                    CountWithLongFinal(InitialList, InitialProbability);
                }
                // Each worker stops at MaxCount on its own, so the shared total can pass the limit
                // once several workers' counts are added together.
                StoppedAtLimit = _ionsOfCompound >= _countingLimit;
                FinalCount = _ionsOfCompound;
            }
        }

        #endregion
    }
}
