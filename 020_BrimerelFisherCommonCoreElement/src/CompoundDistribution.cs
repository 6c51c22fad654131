using System;
using System.Collections.Generic;
using System.Linq;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.FilterEnums;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Used to determine all the peaks that may exist from the combining of
    /// several sets of isotopes. 
    /// 
    /// Inputs are ElementList instances.
    /// 
    /// Results are available in a list of CompoundElement that contains the
    /// isotopic mass and its relative abundance to the most abundant combination
    /// of isotopes.
    /// </summary>
    internal class CompoundDistribution
	{
        /// <summary>
        /// Default abundance floor relative to the most abundant combination, replaced once pruning
        /// runs.
        /// </summary>
        private const double DefaultPatternLowLimit = 0.0001;

        /// <summary>
        /// The default dynamic range limit.
        /// </summary>
        public const double DynamicRangeLimitDefault = 1e9;

        /// <summary>
        /// The largest number of isotopes that are saved in a pattern.
        /// </summary>
        public const int LargestSavedPattern = 50000000;

        private long _ionsOfCompound;
        private SimulationResult[] _simulatedPattern;
        private long _countingLimit;
        private double _lowLimit = DefaultPatternLowLimit;

        private double _dynamicRangeLimit = 1e9;
        /// <summary>
        /// In parts per billion of the monoisotopic mass, since it is divided by
        /// DynamicRangeLimitDefault; 80 gives 0.00004 Da at mass 500.
        /// </summary>
        private double _isotopeMergeTolerance = 80;

        /// <summary>
        /// The dynamic range limit of the entire isotope combination.
        /// </summary>
        public double DynamicRangeLimit
        {
            get { return _dynamicRangeLimit; }
            set { _dynamicRangeLimit = value; }
        }
        /// <summary>
        /// The dynamic range limit is set from the dynamic range input parameter or
        /// from the target number of isotopes to return.
        /// </summary>
        public bool StrictDynamicRange { get; set; }
        /// <summary>
        /// The calculator is allowed to use multiple threads when counting and calculating.
        /// </summary>
        public bool MayUseThreads { get; set; }
        /// <summary>
        /// The aggressiveness on the variable cutoff. Only testing can determine the best
        /// values for this parameter.
        /// </summary>
        public double CutoffAggression { get; set; }
        /// <summary>
        /// Merge isotopes that have similar masses.
        /// </summary>
        public bool MergeIsotopesAtSimilarMass { get; set; }
        /// <summary>
        /// The tolerance by which the merge works.
        /// </summary>
        public double IsotopeMergeTolerance
        {
            get { return _isotopeMergeTolerance; }
            set { _isotopeMergeTolerance = value; }
        }

        /// <summary>
        /// Include the monoisotopic peak as one of the collected isotopes. The user
        /// or isotope parameters must set DynamicRangeLimit or TargetIsotopes to a
        /// nonzero positive value.
        /// </summary>
        public bool IncludeMonisotopicPeak { get; set; }

        /// <summary>
        /// Combine the elements on the list. Publish results with all the information required if countRequired is set.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="totalPossible"></param>
        /// <param name="largestCombinedProbability"></param>
        /// <param name="maxIonCombinations"></param>
        /// <param name="publisher"></param>
		public void CombineElements(ElementList list, double totalPossible, double largestCombinedProbability, long maxIonCombinations, IDistributionPublisher publisher) 
		{
            _ionsOfCompound = 0;

            // An empty element list publishes nothing, not even begin or end events.
            if (list._tableElementsAllocated != 0)
            {
                long count = PerformPruning(list, totalPossible, maxIonCombinations, largestCombinedProbability, descriptionsNeeded:false, publisher.CountRequired);
                // Reset after pruning because the count from pruning is handed to the publisher
                // and the publisher produces the isotopes itself.
                _ionsOfCompound = 0;
                _countingLimit = maxIonCombinations;
                publisher.PublishBegin(list, count);
                var pub = new PublishDistribution(publisher.PublishIsotope, _lowLimit);
                pub.CreateResults(list);
                publisher.PublishEnd();
            }
		}
		/// <summary>
		/// Called on DistributionForCompoundEvents to actually do the calculation.
		/// </summary>
        /// <param name="list"></param>
        /// <param name="descriptionsNeeded"></param>
        /// <param name="totalPossible"></param>
        /// <param name="largestCombinedProbability"></param>
        /// <param name="maxIonCombinations"></param>
        /// <param name="ionsCreated"></param>
        public SimulationResult[] CombineElements(ElementList list, bool descriptionsNeeded, double totalPossible, double largestCombinedProbability, long maxIonCombinations, out long ionsCreated) 
		{
            // Caps the array allocated below at LargestSavedPattern entries.
            if (maxIonCombinations > LargestSavedPattern)
                maxIonCombinations = LargestSavedPattern;

            _ionsOfCompound = 0;

			if (list._tableElementsAllocated != 0) 
			{
			    long isotopesToReturn = PerformPruning(list, totalPossible, maxIonCombinations, largestCombinedProbability, descriptionsNeeded);
                // Sized from the pruning count; the recursion stops at this count so it never
                // writes past the end.
                _simulatedPattern = new SimulationResult[isotopesToReturn];
                CreateDistributionResults(list, descriptionsNeeded, isotopesToReturn);
            }
            ionsCreated = _ionsOfCompound;
			return _simulatedPattern;
		}

        /// <summary>
        /// Picks isotpotes to return based on limits and previously materialized results.
        /// Merges isotopes if required. Trims the number of isotopes returned when possible.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="totalPossible"></param>
        /// <param name="maxIonCombinations"></param>
        /// <param name="largestCombinedProbability"></param>
        /// <param name="descriptionsNeeded"></param>
        /// <param name="countRequired"></param>
        /// <returns>
        /// The number of vectors that could be returned. If threshold special case then -1 is returned. This special 
        /// case happens only if MaximumNumberOfIsotopes is less than the number of isotopes generated and DynamicRange
        /// is the intended pruning method. In this instance, we have to materialized all the isotopes.
        /// </returns>
        private long PerformPruning(ElementList list, double totalPossible, long maxIonCombinations, double largestCombinedProbability, bool descriptionsNeeded, bool countRequired = true)
        {
            // Abundance floor from the dynamic range, e.g. largest probability 0.5 with range 1e9
            // gives 5e-10.
            double lowLimit = largestCombinedProbability / DynamicRangeLimit;
            long isotopesToReturn;
            if (totalPossible < maxIonCombinations)
            {
                //The number of isotopes that generated is less than the number of points allowed, so we show all the elements.
                if (!descriptionsNeeded)
                {
                    if (MergeIsotopesAtSimilarMass)
                    {
                        var tiniest = list.MonoisotopicPeak;
                        var isotopeCompactor = new IsotopeCompactor(MayUseThreads);
                        // Merge window scales with mass but is capped at 0.03 Da; at mass 500 with
                        // tolerance 80 it is 0.00004 Da.
                        double tiniestMerge = Math.Min(tiniest.Mass * (_isotopeMergeTolerance / DynamicRangeLimitDefault), 0.03);
                        totalPossible = isotopeCompactor.CompactCloseElementMasses(list, maxIonCombinations, tiniestMerge, tiniest.Mass, 0);
                    }
                }

                _lowLimit = lowLimit;

                _ionsOfCompound = 0;
                // Truncated to int, so totals above int.MaxValue would not survive this cast.
                _countingLimit = (int)totalPossible;
                if (countRequired)
                {
                    var counter = new IsotopeCounter(false);
                    _ionsOfCompound = counter.GetIsotopeCount(list, _lowLimit, _countingLimit);
                    // The count is clamped to the counting limit because the counter is given that
                    // limit and the caller allocates from this value.
                    if (_ionsOfCompound > _countingLimit)
                    {
                        _ionsOfCompound = _countingLimit;
                    }

                    isotopesToReturn = _ionsOfCompound;
                }
                else
                {
                    isotopesToReturn = _countingLimit;
                }
            }
            else
            {
                //If here, many more isotopes are in the pattern than we are interested. First we see if the low limit will take care of it.
                //Lighter isotopes are usually more abundant than other isotopes, so there is an implicit low mass window.
                var mono = list.MonoisotopicPeak;
                // Initial floor allows about maxIonCombinations peaks, e.g. a limit of 10000 gives
                // 1e-4.
                _lowLimit = (double)1 / maxIonCombinations;
                double monoIsotopicLimit = 0;
                if (IncludeMonisotopicPeak)
                {
                    // Lowers _lowLimit so the monoisotopic peak stays above it; that floor is then
                    // used as the merge abundance cutoff.
                    GetLimitForMonoIsotopic(largestCombinedProbability, mono);
                    monoIsotopicLimit = _lowLimit;
                }

                if (!descriptionsNeeded)
                {
                    if (MergeIsotopesAtSimilarMass)
                    {
                        var isotopeCompactor = new IsotopeCompactor(MayUseThreads);
                        var mergeRange = Math.Min(mono.Mass * (_isotopeMergeTolerance / DynamicRangeLimitDefault), 0.03);
                        maxIonCombinations = isotopeCompactor.CompactCloseElementMasses(list, maxIonCombinations, mergeRange, monoMass: mono.Mass, cutoff: monoIsotopicLimit);
                    }
                }

                //Dynamic range further trims the number of isotopes 
                //that are in the current pattern. However, the dynamic range has little penalty to use so we always apply it. The dynamic range is usually the easiest
                //for the user to understand. 
                if (IncludeMonisotopicPeak)
                {
                    RestrictElementIsotopes(list, monoIsotopicLimit);
                    if (countRequired)
                    {
                        var ic = new IsotopeCounter(MayUseThreads);
                        // Lets the count run up to 50% past the target so a slight overshoot is
                        // measured rather than cut short.
                        var limit =  maxIonCombinations * 3 / 2;
                        _ionsOfCompound = ic.GetIsotopeCount(list, _lowLimit, limit);
                        if (_ionsOfCompound <= maxIonCombinations)
                            return _ionsOfCompound;

                        // Only when close masses were not already merged, small peaks are merged
                        // with a widening mass window and a looser abundance cutoff until the
                        // count fits.
                        if (!MergeIsotopesAtSimilarMass)
                        {
                            double tinyMergeMass = Math.Min(mono.Mass * (_isotopeMergeTolerance / DynamicRangeLimitDefault), 0.03);
                            double abundanceMergeCutoff = 20;
                            var elementCompacter = new IsotopeCompactor(MayUseThreads);
                            elementCompacter.MergeSmallPeaks(list, tinyMergeMass, mono.Mass, monoIsotopicLimit, abundanceMergeCutoff);
                            _ionsOfCompound = ic.GetIsotopeCount(list, _lowLimit, limit);
                            if (_ionsOfCompound <= maxIonCombinations)
                                return _ionsOfCompound;

                            // Two more passes: the window doubles and the abundance cutoff halves
                            // each time, e.g. 20 then 10 then 5.
                            for (int i = 0; i < 2; i++)
                            {
                                tinyMergeMass *= 2;
                                abundanceMergeCutoff /= 2;
                                elementCompacter.MergeSmallPeaks(list, tinyMergeMass, mono.Mass, monoIsotopicLimit, abundanceMergeCutoff);
                                _ionsOfCompound = ic.GetIsotopeCount(list, _lowLimit, limit);
                                if (_ionsOfCompound <= maxIonCombinations)
                                    return _ionsOfCompound;
                            }
                        }
                    }
                }
                else
                {
                    RestrictElementIsotopes(list, lowLimit);
                }

                //If the number of isotopes is still too many, then use the cutoff that tries to target the number we are looking for.
                var calculator = new CutoffCalculator(_lowLimit) {CutoffAggression = CutoffAggression, StrictDynamicRange = StrictDynamicRange, MayUseThreads = MayUseThreads};
                double low = 0;
                double high = 1;
                if (countRequired)
                {
                    // Searches for an abundance floor that yields about maxIonCombinations peaks,
                    // returning the count reached and the floor used.
                    Tuple<long,double> number = calculator.FindCutoff(list, totalPossible, maxIonCombinations, ref low, ref high, lowLimit);
                    _ionsOfCompound = number.Item1;
                    _lowLimit = number.Item2;
                    isotopesToReturn = Math.Min(_ionsOfCompound, maxIonCombinations);
                }
                else
                {
                    if (StrictDynamicRange)
                    {
                        _lowLimit = lowLimit;
                        // Without a count the floor cannot be tuned, so -1 tells the caller every
                        // isotope above the dynamic range floor must be produced.
                        return -1;
                    }

                    if (IncludeMonisotopicPeak)
                    {
                        return -1;
                    }

                    Tuple<long,double> number = calculator.FindCutoff(list, totalPossible, maxIonCombinations, ref low, ref high, lowLimit);
                    _ionsOfCompound = number.Item1;
                    _lowLimit = number.Item2;
                    isotopesToReturn = Math.Min(_ionsOfCompound, maxIonCombinations);
                }

                // Trims each element's table to the final floor so later recursion skips entries
                // that cannot reach it.
                RestrictElementIsotopes(list, _lowLimit);
            }
            return isotopesToReturn;
        }

        private void GetLimitForMonoIsotopic(double largestCombinedProbability, PatternPoint mono)
        {
            // Uses the default dynamic range so the floor is never higher than the default allows,
            // whatever DynamicRangeLimit is set to.
            double dynamicLowLimit = largestCombinedProbability / DynamicRangeLimitDefault;
            if (dynamicLowLimit < _lowLimit)
                _lowLimit = dynamicLowLimit;
            // Keeps the floor just under the monoisotopic abundance, so that peak passes the
            // strict greater-than tests.
            if (mono.Abundance < _lowLimit)
                _lowLimit = mono.Abundance * 0.999;
        }

        private void RestrictElementIsotopes(ElementList first, double lowLimit)
        {
            // Tables carrying precomputed descriptions are left untouched, as trimming would
            // misalign them with their abundances.
            if (first.Simulated != null)
            {
                //These are precomputed values we are trying to prune back. We cannot trim them.
                return;
            }

            for (ElementList current = first; current != null; current = current.Next)
            {
                // An entry can reach the floor only if abundance times the best product of the
                // other elements exceeds it, so the floor is divided by that product.
                double value = IsotopeCompactor.FindLargestNotIncluding(first, current);
                // Tables are sorted ascending by abundance, as the recursions read them from the
                // end; entries before the index are too small to contribute.
                int index = IsotopeCounter.FirstAfter(current._abundances, current._tableElementsAllocated, lowLimit / value);
                if (index > 0)
                {
                    TrimIsotopes(current, index);
                }
            }
        }

        private void TrimIsotopes(ElementList list, int index)
        {
            int newSize = list._tableElementsAllocated - index;
            // If every entry falls below the floor the table is kept whole rather than left empty.
            if (newSize <= 0)
                return;

            var newArray = new double[newSize];
            Array.Copy(list._abundances, index, newArray, 0, newSize);
            list._abundances = newArray;

            var newMassArray = new double[newSize];
            Array.Copy(list._masses, index, newMassArray, 0, newSize);
            list._masses = newMassArray;

            list._tableElementsAllocated = newSize;
        }
        private void CreateDistributionResults(ElementList list, bool descriptionsNeeded, long maxIonCombinations)
        {
            _ionsOfCompound = 0;
            if (descriptionsNeeded)
            {
                RecurseAtomDist(list, 1, 0, new List<SimulatedIsotope>(), maxIonCombinations);
            }
            else
            {
                _countingLimit = maxIonCombinations;
                RecurseAtomDistFast(list, 1, 0);
            }
        }
        /// <summary>
        /// This recursion adds a new element to Check list.
        /// For each element currently in Check list, and calls RecurseAtomDist with the increased list. 
        /// It does this until Check contains all the elements I want.
        /// You must have a list of elements for RecurseAtomDist to work correctly.  EG: new Element(), new Element("C", 5, 100, 15");
        /// Algorithm from Yost book "Recursive Method".
        /// </summary>
        /// <param name="current">A list of elements that make up the compoud. The desired ion is [M]+. You can form [M-1]- by the mass of an electron (0.00054858) and give it a -1 charge</param>
        /// <param name="probabilitySpace"></param>
        /// <param name="massToDate"></param>
        /// <param name="results"></param>
        /// <param name="maxIonCombinations"></param>
        private void RecurseAtomDist(ElementList current, double probabilitySpace, double massToDate, List<SimulatedIsotope> results, long maxIonCombinations)
        {
            // Stops creating results once the allocated pattern is full.
            if (_ionsOfCompound >= maxIonCombinations)
                return;

			double[] abundances = current._abundances;
			double[] masses = current._masses;
			// Abundance this element needs so the running product stays above the floor, e.g.
			// floor 1e-6 with product 0.01 needs above 1e-4.
			double lowProbabilitySpace = _lowLimit / probabilitySpace;
			if (current.Next != null)
			{

				for (int i = current._tableElementsAllocated - 1; i >= 0; i--)
				{
					// Walks from the most abundant entry down; once one fails, the remaining
					// smaller entries fail too, so the loop stops.
					if (abundances[i] > lowProbabilitySpace)
					{
                        var toDate = massToDate + masses[i];
                        var toSpace = probabilitySpace * abundances[i];
                        // Each branch gets its own copy so sibling branches do not share isotope
                        // descriptions.
                        var info = new List<SimulatedIsotope>(current.Simulated[i]);
                        info.InsertRange(0, results);
						RecurseAtomDist(current.Next, toSpace, toDate, info, maxIonCombinations);
					}
					else
						break;
				}
			}
			else
			{
                var theory = current.Simulated;
                var tableElementsAllocated = current._tableElementsAllocated - 1;
				for (int i = tableElementsAllocated; i >= 0; i--)
				{
					if (abundances[i] > lowProbabilitySpace)
					{
                        _simulatedPattern[_ionsOfCompound].Abundance = probabilitySpace * abundances[i];
                        var info = new List<SimulatedIsotope>(results);
                        info.AddRange(theory[i]);
                        _simulatedPattern[_ionsOfCompound].InternalIsotopes = info;

                        _simulatedPattern[_ionsOfCompound++].Mass = massToDate + masses[i];
                        if (_ionsOfCompound>= maxIonCombinations)
						    break;
					}
					else
						break;
				}
			}
		}

        private bool RecurseAtomDistFast(ElementList current, double probabilitySpace, double massToDate)
        {
            double[] abundances = current._abundances;
            double[] masses = current._masses;
            double lowProbabilitySpace = _lowLimit / probabilitySpace;
            if (current.Next != null)
            {

                for (int i = current._tableElementsAllocated - 1; i >= 0; i--)
                {
                    if (abundances[i] > lowProbabilitySpace)
                    {
                        // A true return means the pattern is full, so the rest of this level is
                        // skipped.
                        if (RecurseAtomDistFast(current.Next, probabilitySpace * abundances[i], massToDate + masses[i]))
                            break;
                    }
                    else
                        break;
                }
            }
            else
            {
                for (int i = current._tableElementsAllocated - 1; i >= 0; i--)
                {
                    double abundance = abundances[i];
                    if (abundance > lowProbabilitySpace)
                    {
                        _simulatedPattern[_ionsOfCompound].Abundance = probabilitySpace * abundance;
                        _simulatedPattern[_ionsOfCompound++].Mass = massToDate + masses[i];
                        if (_ionsOfCompound >= _countingLimit)
                            break;
                    }
                    else
                        break;
                }
            }

            // Reports whether the pattern is full, letting every level of the recursion stop.
            return _ionsOfCompound >= _countingLimit;
        }
	} 
}
