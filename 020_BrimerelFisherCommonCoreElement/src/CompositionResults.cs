/*
 * Keeps the candidate compositions closest to a target mass, holding up to twice the requested
 * count before pruning back. SetNextResult and Add reject a candidate that is farther from the
 * target than every held one once the requested count is reached. Otherwise they append it while
 * tracking the largest and summed absolute deviation. When the list reaches twice the requested
 * size, FindCutoff picks a deviation threshold from those totals, and KeepItemsBelowCutoff
 * rebuilds the list and totals from the survivors. GetResults then sorts by deviation, trims to
 * the requested count and writes each formula string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.FilterEnums;

namespace BrimerelFisher.CommonCore.Element
{
    internal class CompositionResults
    {
		#region private fields, delegates, declarations, etc.

		#region private fields
        private const int OverSize = 2;

        // The target which the results are seeking.
        private readonly double _targetMass;

        // The target number of results that are returned from the algorithm.
        private readonly int _maxListSize;

        // The list size at which the internal results are pruned.
        private readonly int _maxInternalListSize;

		#endregion

		#region private nested classes, enums, types, etc.
		/// <summary>
		/// Orders results by absolute mass deviation, ascending, so the closest match comes first;
		/// equal deviations compare as 0, and List.Sort may reorder them.
		/// </summary>
		private class MyComparerCompositionResult : IComparer<CompositionResult>
		{
			#region IComparer Members

            public int Compare(CompositionResult x, CompositionResult y)
			{
                double xValue = x.AbsDeltaMass;
                double yValue = y.AbsDeltaMass;

				if (xValue > yValue)
					return 1;

				if (xValue < yValue)
					return -1;

				return 0;
			}

			#endregion 
        }
		#endregion 

		#endregion 

		#region constructors
        private List<CompositionResult> _results;
        readonly IComparer<CompositionResult> _myCompositionResultComparer = new MyComparerCompositionResult();

        /// <summary>
        /// Pruning starts once the list holds size * 2 items, so with size 10 it runs when the 21st
        /// candidate arrives.
        /// </summary>
        public CompositionResults(int size, double targetMass)
        {
            _results = new List<CompositionResult>(size);
            _targetMass = targetMass;
            _maxListSize = size;
            _maxInternalListSize = _maxListSize * 2;
        }

        public CompositionResults(int size, double targetMass, int initialListSize)
        {
            _results = new List<CompositionResult>(initialListSize);
            _targetMass = targetMass;
            _maxListSize = size;
            _maxInternalListSize = _maxListSize * 2;
        }

        #endregion 

        /// <summary>
        /// Running largest and summed absolute deviation of the held results; FindCutoff uses both,
        /// and KeepItemsBelowCutoff recomputes them from the kept items.
        /// </summary>
        private double _largestDeviation;
        private double _totalDeviation;

        /// <summary>
        /// Adds a new result to the result collection if it is a potentially new result.
        /// </summary>
        /// <param name="mass"></param>
        /// <param name="rdb"></param>
        /// <param name="countOfIsotopes"></param>
        public void SetNextResult(double mass, double rdb, int[] countOfIsotopes)
        {
            int countBefore;
            countBefore = _results.Count;
            double deltaMass;
            double absDeltaMass;
            // The signed delta is positive when the candidate is lighter than the target; the
            // absolute value drives retention and ordering.
            deltaMass = _targetMass - mass;
            absDeltaMass = (deltaMass <= 0 ? -deltaMass : deltaMass);
            // A candidate worse than every held one is kept only while fewer than _maxListSize
            // results are held; the field starts at 0, so the first nonzero deviation raises it.
            if (absDeltaMass > _largestDeviation)
            {
                if (countBefore >= _maxListSize)
                    return;
                _largestDeviation = absDeltaMass;
            }
            var result = new CompositionResult {IsotopeCounts = (int[]) countOfIsotopes.Clone(), Mass = mass, RDBEquivalents = rdb, DeltaMass = deltaMass, AbsDeltaMass =  absDeltaMass};
            _results.Add(result);
            _totalDeviation += absDeltaMass;
            // countBefore excludes the new result, so the new result is itself judged by the
            // cutoff.
            if (countBefore >= _maxInternalListSize)
            {
                Tuple<int,double> cutoff = FindCutoff();
                KeepItemsBelowCutoff(cutoff);
            }
        }

        private void KeepItemsBelowCutoff(Tuple<int, double> cutoff)
        {
            _largestDeviation = 0;
            _totalDeviation = 0;
            var newResults = new List<CompositionResult>(cutoff.Item1);
            double value = cutoff.Item2;
            foreach (CompositionResult latestResult in _results)
            {
                double absDeltaMass = latestResult.AbsDeltaMass;
                if (absDeltaMass < value)
                {
                    newResults.Add(latestResult);
                    if (latestResult.AbsDeltaMass > _largestDeviation)
                        _largestDeviation = latestResult.AbsDeltaMass;
                    _totalDeviation += absDeltaMass;
                }
            }
            _results = newResults;
        }

        private Tuple<int,double> FindCutoff()
        {
            // Starts halfway between the mean and the largest deviation, then halves the gap to
            // the largest until at least _maxListSize results fall below it, with at most 100
            // raises. Example: mean 0.002 and largest 0.010 give 0.006, then 0.008, then 0.009.
            // The comparison is strict, so results exactly at the cutoff are dropped.
            double average = _totalDeviation / _results.Count;
            double cutoff = (average + _largestDeviation) / 2;
            int count;
            int limiter = 0;
            while ((count = CountBelowCutoff(cutoff)) < _maxListSize && limiter++ < 100)
            {
                cutoff = (cutoff + _largestDeviation) / 2;
            }
            return new Tuple<int, double>(count, cutoff);
        }

        private int CountBelowCutoff(double cutoff)
        {
            List<CompositionResult> list = _results;
            int count = list.Count;
            // The main loop checks four items per pass while i < count - 4, and the tail loop
            // covers the rest; for count 10, passes start at 0 and 4, and the tail checks 8 and 9.
            int limit = count - 4;

            int below = 0;
            int i = 0;
            for (; i < limit; i += 4)
            {
                if (list[i    ].AbsDeltaMass < cutoff) below++;
                if (list[i + 1].AbsDeltaMass < cutoff) below++;
                if (list[i + 2].AbsDeltaMass < cutoff) below++;
                if (list[i + 3].AbsDeltaMass < cutoff) below++;
            }
            for (; i < count; i++)
                if (list[i].AbsDeltaMass < cutoff) below++;


            return below;
        }

        internal LinkedList<CompositionResult> GetResults(List<Isotope> isotopes, bool useParallelCode)
        {
            _results.Sort(_myCompositionResultComparer);
            if (_results.Count > _maxListSize)
            {
                _results.RemoveRange(_maxListSize, _results.Count - _maxListSize);
            }

            var list = new LinkedList<CompositionResult>();
            if (useParallelCode)
            {
                foreach (CompositionResult compositionResult in _results)
                {
                    // CompositionResult.Execute reads IsotopeData, so each result gets the isotope
                    // list before the array goes to RunInParallel.
                    compositionResult.IsotopeData = isotopes;
                }

                var parallelSmallTasks = new ParallelSmallTasks
                {
                    BatchSize = 50
                };
                parallelSmallTasks.RunInParallel(_results.ToArray());
                foreach (CompositionResult compositionResult in _results)
                {
                    list.AddLast(compositionResult);
                }
            }
            else
            {
                foreach (CompositionResult result in _results)
                {
                    // Matches the choice Execute makes: any negative count needs the writer that
                    // places negative counts after positive ones.
                    if (result.IsotopeCounts.Any(x => x < 0))
                    {
                        result.MakeAsciiFormulaWithNegativeValues(isotopes);
                    }
                    else
                    {
                        result.MakeAsciiFormula(isotopes);
                    }
                    list.AddLast(result);
                }
            }
            return list;
        }

        /// <summary>
        /// Merges another collection of composition results into this one.
        /// </summary>
        /// <param name="results"></param>
        public void Add(CompositionResults results)
        {
            // Each merged result passes through the same rejection and pruning rules as a single
            // Add.
            foreach (CompositionResult result in results._results)
                Add(result);
        }

        /// <summary>
        /// Adds a new CompositionResult, pruning the collection when it grows too large.
        /// </summary>
        /// <param name="item"></param>
        public void Add(CompositionResult item)
        {
            int countBefore;
            countBefore = _results.Count;
            // With an empty list the item is always accepted, and its deviation becomes the
            // largest.
            if (countBefore == 0)
            {
                _largestDeviation = item.AbsDeltaMass;
            }
            else
            {
                if (item.AbsDeltaMass > _largestDeviation)
                {
                    if (_results.Count >= _maxListSize)
                        return;
                    _largestDeviation = item.AbsDeltaMass;
                }
            }
            _totalDeviation += item.AbsDeltaMass;
            // Unlike SetNextResult, pruning runs before the item is appended, so the new item is
            // kept whatever the cutoff.
            if (countBefore >= _maxInternalListSize)
            {
                Tuple<int,double> cutoff = FindCutoff();
                KeepItemsBelowCutoff(cutoff);
            }
            _results.Add(item);
        }

        public double TargetMass
        {
            get
            {
                return _targetMass;
            }
        }

        public int MaxListSize
        {
            get 
            {
                return _maxListSize;
            }
        }
    }
}
