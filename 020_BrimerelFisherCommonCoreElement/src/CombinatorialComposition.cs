/*
 * Searches for combinations of isotope counts whose summed mass falls inside a tolerance window
 * around a target and whose ring-and-double-bond (RDB) total lies inside RDB limits, and stores
 * each match in a CompositionResults. The constructor fixes the mass window, the RDB window and
 * each isotope's count limits. Analyze then runs one of three depth-first searches over the sorted
 * isotope list. The first allows negative counts and prunes with precomputed suffix mass bounds.
 * The second enumerates every isotope, and the third enumerates all levels but solves carbon and
 * hydrogen counts directly in ChnRunner objects, which can be batched and run in parallel. All
 * three searches share the count array and the index map built at the start of Analyze.
 */
using System;
using System.Collections.Generic;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;

namespace BrimerelFisher.CommonCore.Element
{
    internal class CombinatorialComposition
    {
        /// <summary>
        /// Isotopes in search order; depth d of every recursion works on element d of this list.
        /// </summary>
        private readonly List<Isotope> _sortedIsotopeArray;
        /// <summary>
        /// Mass window from the tolerance applied to the charge-1 target mass; a composition
        /// matches only if its summed mass lies inside it, with both bounds included.
        /// </summary>
        private readonly double _lowMassLimit;
        private readonly double _highMassLimit;
        private readonly bool _useChnAlgorithm;
        private readonly bool _allowNegativeAtomCounts;
        /// <summary>
        /// Number of recursion levels, equal to the count of sorted isotopes.
        /// </summary>
        private readonly int _maxDepth;
        private readonly int _lowLimitOfC;
        private readonly int _highLimitOfC;
        private readonly int _highLimitOfH;
        private readonly double _massH;
        /// <summary>
        /// Twice the hydrogen mass, and two lines below, the carbon mass plus that;
        /// ApplyNewChnAlgorithm uses both to turn the remaining mass and RDB gaps into a carbon
        /// range. They are set only when the CHN search is chosen.
        /// </summary>
        private readonly double _massH2;
        private readonly double _massCh2;
        private readonly int _lowLimitOfH;
        private readonly bool _applyEvenOddElectronRule;
        private readonly bool _evenElectronSpeciesOnly;
        private readonly CompositionResults _compositionResults;
        private readonly double _lowRdbLimit;
        private readonly double _highRdbLimit;
        /// <summary>
        /// The accumulated mass is divided by this before it is stored as a result.
        /// </summary>
        private readonly double _chargeDivisor;
        private readonly List<Isotope> _outputOrderIsotopeArray;
        /// <summary>
        /// Current count per isotope, indexed in output order. Each recursion level overwrites its
        /// own slot on every pass, so a stored result sees the counts of the path being tried.
        /// </summary>
        private readonly int[] _countOfIsotopes;
        /// <summary>
        /// IsEvenElectron compares the RDB parity against this charge parity.
        /// </summary>
        private readonly bool _chargeEven;
        /// <summary>
        /// Output positions of carbon and hydrogen, or -1 when FindIsotope does not find them.
        /// </summary>
        private readonly int _indexForC;
        private readonly int _indexForH;

        private List<ChnRunnerBatch> _chnRunners;
        private ChnRunnerBatch _chnRunnerBatch;
        /// <summary>
        /// Number of trailing levels, beyond one, left to each ChnRunner. Analyze overwrites it
        /// from ParallelSettings in parallel mode. Otherwise the value 20 makes RecurseChn hand off
        /// at depth 0 whenever there are 21 or fewer isotopes.
        /// </summary>
        private int _paralellIsotopes = 20;
        /// <summary>
        /// Runner count at which RecurseChn closes the current batch and opens a new one.
        /// </summary>
        private int _chnRunnerBatchLimit = 10;

        /// <summary>
        /// Maps each sorted position to its output position, so a level writes its count into the
        /// output-ordered count array.
        /// </summary>
        private int[] _indexMapForSorted;
        /// <summary>
        /// Suffix sums: entry i is the least mass (and, in the next array, the greatest mass) that
        /// isotopes i onward can add at their count limits. The extra final entry stays 0.
        /// </summary>
        private double[] _minMassRemainingArray;
        private double[] _maxMassRemainingArray;
        private bool _useParallelCode;

        public bool UseParallelCode
        {
            get { return _useParallelCode; }
            set { _useParallelCode = value; }
        }

        public CompositionParallelSettings ParallelSettings { get; set; }

        /// <summary>
        /// The search windows and limits are all derived from targetMassCharge1; targetMass itself
        /// is only handed to the result collection.
        /// </summary>
        internal CombinatorialComposition(double targetMass, int bestFits, RDBLimit rdbLimit, List<Isotope> sortedIsotopeArray, double targetMassCharge1,
            MassTolerance massTolerance, bool useChnAlgorithm, Isotope isotopeC, Isotope isotopeH, bool applyEvenOddElectronRule, bool evenElectronSpeciesOnly,
            double chargeDivisor, double charge, List<Isotope> outputOrderIsotopeArray, bool allowNegativeAtomCounts = false)
        {
            _sortedIsotopeArray = sortedIsotopeArray;
            _useChnAlgorithm = useChnAlgorithm;
            _allowNegativeAtomCounts = allowNegativeAtomCounts;
            _applyEvenOddElectronRule = applyEvenOddElectronRule;
            _evenElectronSpeciesOnly = evenElectronSpeciesOnly;
            _chargeDivisor = chargeDivisor;
            _outputOrderIsotopeArray = outputOrderIsotopeArray;
            _maxDepth = _sortedIsotopeArray.Count;
            massTolerance.GetMassLimits(targetMassCharge1, out _lowMassLimit, out _highMassLimit);
            _lowRdbLimit = rdbLimit.GetRDBLimitLow(targetMassCharge1);
            _highRdbLimit = rdbLimit.GetRDBLimitHigh(targetMassCharge1);
            // This is an exact remainder test, so a charge of 2.0 or -2.0 counts as even and 1.0
            // as odd.
            _chargeEven = (charge % 2.0) == 0.0;
            _compositionResults = new CompositionResults(bestFits, targetMass);
            _countOfIsotopes = new int[outputOrderIsotopeArray.Count];
            // For isotopes in the output list, limits are set here for this target mass, before
            // the carbon and hydrogen limits are read further down.
            foreach (var isotope in outputOrderIsotopeArray)
                isotope.InitializeIsotopeLimits(targetMassCharge1);
            UseParallelCode = true;
            ParallelSettings = new CompositionParallelSettings
            {
            };
            // Chn algorithm initialization
            if (useChnAlgorithm)
            {
                _massH2 = isotopeH.Mass * 2.0;
                _massH = isotopeH.Mass;
                _massCh2 = isotopeC.Mass + _massH2;
                // FindIsotope returns -1 for either element if it is not in the output list.
                _indexForC = FindIsotope(isotopeC);
                _indexForH = FindIsotope(isotopeH);
            }

            if (isotopeC != null)
            {
                _lowLimitOfC = isotopeC.IsotopeLowLimit;
                _highLimitOfC = isotopeC.IsotopeHighLimit;
            }
            if (isotopeH != null)
            {
                _lowLimitOfH = isotopeH.IsotopeLowLimit;
                _highLimitOfH = isotopeH.IsotopeHighLimit;
            }
        }

        /// <summary>
        /// Runs the chosen search from depth 0 with the given starting mass and RDB, then returns
        /// the collected results in output order. The negative-count mode takes precedence over the
        /// CHN mode, which takes precedence over the plain recursion.
        /// </summary>
        internal LinkedList<CompositionResult> Analyze(double mass, double ringDoubleBond)
        {
            // This map is rebuilt on every call, and all three searches need it before they start.
            _indexMapForSorted = new int[_sortedIsotopeArray.Count];
            for (var ix = 0; ix < _sortedIsotopeArray.Count; ix++)
                _indexMapForSorted[ix] = FindIsotope(_sortedIsotopeArray[ix]);

            if (_allowNegativeAtomCounts)
            {
                // RecurseWithNegativeValues reads these arrays on every level, so they must be
                // built before it runs.
                PrecomputeMassRemainingArrays();
                RecurseWithNegativeValues(0, mass, ringDoubleBond);
            }
            else if (_useChnAlgorithm)
            {
                if (_useParallelCode)
                {
                    // Example: IsotopesPerJob 5 gives 2, so with 6 sorted isotopes RecurseChn
                    // enumerates depths 0 to 2 and each runner enumerates depths 3 to 5 before
                    // solving carbon and hydrogen. Values below 3 give 0.
                    _paralellIsotopes = Math.Max(0, ParallelSettings.IsotopesPerJob - 3);
                    _chnRunnerBatchLimit = ParallelSettings.JobsPerTask;

                    _chnRunners = new List<ChnRunnerBatch>();
                    _chnRunnerBatch = new ChnRunnerBatch(_compositionResults, _chnRunnerBatchLimit);
                    RecurseChn(0, mass, ringDoubleBond);
                    // The last batch is usually only partly filled, and it is added here even if
                    // it is empty.
                    _chnRunners.Add(_chnRunnerBatch);
                    // Each batch writes only into its own result set, so batches can run
                    // concurrently; their sets are merged into the main results afterwards.
                    new ParallelSmallTasks().RunInParallel(_chnRunners.ToArray());
                    foreach (var result in _chnRunners)
                        _compositionResults.Add(result.Results);
                }
                else
                    RecurseChn(0, mass, ringDoubleBond);
            }
            else
            {
                Recurse(0, mass, ringDoubleBond);
            }

            return _compositionResults.GetResults(_outputOrderIsotopeArray, UseParallelCode);
        }

        /// <summary>
        /// Linear search with the == operator over the output list; returns -1 when the isotope is
        /// absent.
        /// </summary>
        private int FindIsotope(Isotope item)
        {
            for (var i = 0; i < _outputOrderIsotopeArray.Count; i++)
                if (_outputOrderIsotopeArray[i] == item)
                    return i;
            return -1;
        }

        /// <summary>
        /// Enumerates counts for the leading levels of the CHN search. Once depth reaches _maxDepth
        /// - _paralellIsotopes - 1, it hands the remaining levels to a ChnRunner.
        /// </summary>
        private void RecurseChn(int depth, double mass, double rdb)
        {
            var newDepth = depth + 1;
            if (newDepth < (_maxDepth - _paralellIsotopes))
            {
                var currentIsotope = _sortedIsotopeArray[depth];
                var low = currentIsotope.IsotopeLowLimit;
                var high = currentIsotope.IsotopeHighLimit;
                var isotopeMass = currentIsotope.Mass;
                var isotopeRdb = currentIsotope.DoubleBondEquiv;
                var depthIx = _indexMapForSorted[depth];
                var highLimit = _highMassLimit;

                var newMass = mass + (low * isotopeMass);
                var newRdb = rdb + (low * isotopeRdb);
                // Counts rise from the low limit to the high limit. The method returns as soon as
                // the accumulated mass exceeds the upper limit, because for a positive isotope
                // mass higher counts only add more.
                for (var ii = low; ii <= high; ii++)
                {
                    if (newMass > highLimit)
                        return;
                    _countOfIsotopes[depthIx] = ii;
                    RecurseChn(newDepth, newMass, newRdb);
                    newMass += isotopeMass;
                    newRdb += isotopeRdb;
                }
            }
            else
            {
                if (_useParallelCode)
                {
                    // The count array is cloned because the recursion keeps overwriting the shared
                    // array after this runner is queued and before it executes.
                    _chnRunnerBatch.Add(new ChnRunner(this, depth, mass, rdb, (int[])_countOfIsotopes.Clone()));
                    if (_chnRunnerBatch.Count >= _chnRunnerBatchLimit)
                    {
                        _chnRunners.Add(_chnRunnerBatch);
                        _chnRunnerBatch = new ChnRunnerBatch(_compositionResults, _chnRunnerBatchLimit);
                    }
                }
                else
                {
                    // In serial mode the runner runs at once on the shared count array and the
                    // main results, so no copy is made.
                    var cc = new ChnRunner(this, depth, mass, rdb, _countOfIsotopes);
                    cc.Results = _compositionResults;
                    cc.Execute();
                }
            }
        }
        /// <summary>
        /// Plain search: enumerates each isotope's counts within its limits, pruning only on the
        /// upper mass limit, and tests the complete composition at the last level.
        /// </summary>
        private void Recurse(int depth, double mass, double rdb)
        {
            var newDepth = depth + 1;
            var currentIsotope = _sortedIsotopeArray[depth];
            var low = currentIsotope.IsotopeLowLimit;
            var high = currentIsotope.IsotopeHighLimit;
            var isotopeMass = currentIsotope.Mass;
            var isotopeRdb = currentIsotope.DoubleBondEquiv;
            var depthIx = _indexMapForSorted[depth];
            var highLimit = _highMassLimit;

            var useLow = low;
            var useHigh = high;
            var newMass = mass;
            // At the last level, counting starts near the first count that reaches the lower mass
            // limit. Example: low limit 100, mass 70 and isotope mass 14 give (int)(30/14) = 2, so
            // with a low limit of 0, counts 0 and 1 are skipped. Count 2 gives 98 and is rejected
            // by the test; count 3 gives 112.
            if (newDepth == _maxDepth)
            {
                useLow = (int)((_lowMassLimit - newMass) / isotopeMass);
                if (useLow < 0)
                    useLow = 0;
                if (useLow < low)
                    useLow = low;
            }
            newMass += useLow * isotopeMass;
            var newRdb = rdb + (useLow * isotopeRdb);
            for (var ii = useLow; ii <= useHigh; ii++)
            {
                if (newMass > highLimit)
                    return;
                _countOfIsotopes[depthIx] = ii;
                if (newDepth < _maxDepth)
                    Recurse(newDepth, newMass, newRdb);
                else
                    TestForMatchInLimits(newMass, newRdb);
                newMass += isotopeMass;
                newRdb += isotopeRdb;
            }
        }

        /// <summary>
        /// Search used when counts may be negative. Each level's count range is narrowed so that
        /// the mass so far, plus what the remaining levels can still add, can reach the window.
        /// </summary>
        private void RecurseWithNegativeValues(int depth, double mass, double rdb)
        {
            var newDepth = depth + 1;
            var currentIsotope = _sortedIsotopeArray[depth];
            var isotopeMass = currentIsotope.Mass;
            var isotopeRdb = currentIsotope.DoubleBondEquiv;
            
            // Get isotope limits from the actual Isotope object
            var low = currentIsotope.IsotopeLowLimit;
            var high = currentIsotope.IsotopeHighLimit;
            
            var depthIx = _indexMapForSorted[depth];
            var lowLimit = _lowMassLimit;
            var highLimit = _highMassLimit;
            
            // Bounds for the levels after this one, from PrecomputeMassRemainingArrays; at the
            // last level both are 0.
            var minMassLeft = _minMassRemainingArray[newDepth];
            var maxMassLeft = _maxMassRemainingArray[newDepth];

            // At the last level the count alone must land the mass in the window. Example: window
            // 100 to 101, mass 76 and isotope mass 12 give a start of ceiling(24/12) = 2 and an
            // end of floor(25/12) = 2, so only count 2, giving mass 100, is tested.
            if (newDepth == _maxDepth)
            {
                // Last atom: test every count that keeps the mass within the limits
                
                // Calculate initial bounds for this atom (store in temporary variables)
                int tempStartValue = (int)Math.Ceiling((lowLimit - mass) / isotopeMass);
                if (tempStartValue < low)
                    tempStartValue = low;
                if (tempStartValue > high)
                    return; // No valid values possible

                int tempEndValue = (int)Math.Floor((highLimit - mass) / isotopeMass);
                if (tempEndValue > high)
                    tempEndValue = high;
                if (tempEndValue < low)
                    return; // No valid values possible

                // Start from the pruned starting value
                var useLow = tempStartValue;
                var useHigh = tempEndValue;
                
                var newMass = mass + useLow * isotopeMass;
                var newRdb = rdb + (useLow * isotopeRdb);
                
                for (var ii = useLow; ii <= useHigh; ii++)
                {
                    _countOfIsotopes[depthIx] = ii;
                    TestForMatchInLimits(newMass, newRdb);
                    newMass += isotopeMass;
                    newRdb += isotopeRdb;
                }
            }
            else
            {
                // Non-last atom: prune using the mass the remaining atoms can add
                
                // Initial bounds calculation
                int startValue = (int)Math.Ceiling((lowLimit - mass - maxMassLeft) / isotopeMass);
                // Example: window 100 to 101, mass 20, isotope mass 12, remaining maximum 50 and
                // remaining minimum -10 give a start of ceiling(30/12) = 3 and an end of
                // floor(91/12) = 7, before both are clamped to the isotope's limits.
                if (startValue < low)
                    startValue = low;
                if (startValue > high)
                    return; // No valid values possible

                int endValue = (int)Math.Floor((highLimit - mass - minMassLeft) / isotopeMass);
                if (endValue > high)
                    endValue = high;
                if (endValue < startValue)
                    return; // No valid values possible

                var newMass = mass + startValue * isotopeMass;
                var newRdb = rdb + (startValue * isotopeRdb);
                
                for (var ii = startValue; ii <= endValue; ii++)
                {
                    // Check if current accumulated mass can still reach target
                    if (((newMass + maxMassLeft) < lowLimit))
                    {
                        // Only this count is skipped, not the whole level, since a higher count
                        // may still reach the window.
                        newMass += isotopeMass;
                        newRdb += isotopeRdb;
                        continue;
                    }
                    
                    // Check if we've exceeded the upper limit
                    if (((newMass + minMassLeft) > highLimit))
                        break;
                    
                    _countOfIsotopes[depthIx] = ii;
                    RecurseWithNegativeValues(newDepth, newMass, newRdb);
                    newMass += isotopeMass;
                    newRdb += isotopeRdb;
                }
            }
        }

        /// <summary>
        /// Builds the suffix sums from the last isotope backwards. Example: isotopes with limits 0
        /// to 2 at mass 12 and -1 to 3 at mass 1 give minimum entries -1, -1, 0 and maximum entries
        /// 27, 3, 0.
        /// </summary>
        private void PrecomputeMassRemainingArrays()
        {
            _minMassRemainingArray = new double[_maxDepth + 1];
            _maxMassRemainingArray = new double[_maxDepth + 1];
            
            for (var i = _maxDepth - 1; i >= 0; i--)
            {
                var isotope = _sortedIsotopeArray[i];
                _minMassRemainingArray[i] = _minMassRemainingArray[i + 1] + (isotope.IsotopeLowLimit * isotope.Mass);
                _maxMassRemainingArray[i] = _maxMassRemainingArray[i + 1] + (isotope.IsotopeHighLimit * isotope.Mass);
            }
        }

        /// <summary>
        /// Doubles the RDB and truncates it, so 3.0 gives 6 (even) and 2.5 gives 5 (odd). Returns
        /// true when that parity agrees with the charge parity; for example, RDB 2.5 with charge 1
        /// gives true.
        /// </summary>
        private bool IsEvenElectron(double testRdb)
        {
            var isevenElectron = ((int)(testRdb * 2.0)) % 2 == 0;
            return _chargeEven == isevenElectron;
        }

        /// <summary>
        /// Final check for a complete composition. Both windows are inclusive, and if the electron
        /// rule is applied, results whose parity check differs from _evenElectronSpeciesOnly are
        /// dropped.
        /// </summary>
        private void TestForMatchInLimits(double testMass, double testRdb)
        {
            if (testMass <= _highMassLimit && testMass >= _lowMassLimit)
                if (testRdb >= _lowRdbLimit && testRdb <= _highRdbLimit)
                {
                    var iseven = IsEvenElectron(testRdb);
                    if (_applyEvenOddElectronRule && (_evenElectronSpeciesOnly != iseven))
                        return;
                    _compositionResults.SetNextResult(testMass / _chargeDivisor, testRdb, _countOfIsotopes);
                }
        }

        /// <summary>
        /// Groups runners so that each parallel task executes several of them in sequence.
        /// </summary>
        class ChnRunnerBatch : IExecute
        {
            /// <summary>
            /// Each batch owns its own result set, so batches running in parallel never share one;
            /// all runners in the batch write into it.
            /// </summary>
            private readonly CompositionResults _results;
            private readonly List<ChnRunner> _chnRunners = new List<ChnRunner>();

            public ChnRunnerBatch(CompositionResults compositionResults, int batchSize)
            {
                _results = new CompositionResults(compositionResults.MaxListSize, compositionResults.TargetMass, Math.Min(batchSize, compositionResults.MaxListSize));
            }

            public int Count
            {
                get { return _chnRunners.Count; }
            }

            public CompositionResults Results
            {
                get { return _results; }
            }

            public void Add(ChnRunner chnRunner)
            {
                // Redirects the runner's output to this batch's result set.
                chnRunner.Results = _results;
                _chnRunners.Add(chnRunner);
            }

            public void Execute()
            {
                foreach (var chnRunner in _chnRunners)
                    chnRunner.Execute();
            }
        }

        /// <summary>
        /// Finishes one branch of the CHN search. It enumerates the remaining sorted levels from a
        /// given depth, then, for each resulting partial mass, solves the carbon and hydrogen
        /// counts directly instead of recursing over them.
        /// </summary>
        class ChnRunner
        {
            /// <summary>
            /// This is a private clone in parallel mode or the caller's shared array in serial
            /// mode; AnalyzeWithChn writes into it.
            /// </summary>
            private readonly int[] _countOfIsotopes;
            private readonly CombinatorialComposition _caller;
            private CompositionResults _compositionResults;
            private readonly int _depth;
            private readonly double _mass;
            private readonly double _rdb;
            private readonly double _runnerLowMassLimit;
            private readonly double _runnerHighMassLimit;
            private readonly double _runnerMassH2;
            private readonly double _runnerLowRdbLimit;
            private readonly double _runnerHighRdbLimit;
            private readonly double _runnerMassCh2;
            private readonly int _runnerHighLimitOfC;
            private readonly int _runnerLowLimitOfC;
            private readonly int _runnerLowLimitOfH;
            private readonly int _runnerHighLimitOfH;
            private readonly int _runnerIndexForC;
            private readonly int _runnerIndexForH;
            private readonly bool _runnerApplyEvenOddElectronRule;
            private readonly double _runnerChargeMultiplier;
            private readonly bool _runnerEvenElectronSpeciesOnly;

            public CompositionResults Results
            {
                get { return _compositionResults; }
                set { _compositionResults = value; }
            }

            /// <summary>
            /// Copies the search limits from the caller at construction. The hydrogen low limit is
            /// raised to at least 0 here, while the carbon low limit is copied unchanged.
            /// </summary>
            public ChnRunner(CombinatorialComposition caller, int depth, double mass, double rdb, int[] countOfIsotopes)
            {
                _countOfIsotopes = countOfIsotopes;
                _caller = caller;
                _depth = depth;
                _mass = mass;
                _rdb = rdb;
                _runnerLowMassLimit = caller._lowMassLimit;
                _runnerHighMassLimit = caller._highMassLimit;
                _runnerMassH2 = caller._massH2;
                _runnerLowRdbLimit = caller._lowRdbLimit;
                _runnerHighRdbLimit = caller._highRdbLimit;
                _runnerMassCh2 = caller._massCh2;
                _runnerHighLimitOfC = caller._highLimitOfC;
                _runnerLowLimitOfC = caller._lowLimitOfC;
                _runnerLowLimitOfH = Math.Max(0, caller._lowLimitOfH);
                _runnerHighLimitOfH = caller._highLimitOfH;
                _runnerIndexForC = caller._indexForC;
                _runnerIndexForH = caller._indexForH;
                _runnerApplyEvenOddElectronRule = caller._applyEvenOddElectronRule;
                // Kept as a reciprocal so results are multiplied by it, which matches the division
                // in TestForMatchInLimits up to rounding.
                _runnerChargeMultiplier = (1 / caller._chargeDivisor);
                _runnerEvenElectronSpeciesOnly = _caller._evenElectronSpeciesOnly;
            }

            public void Execute()
            {
                AnalyzeWithChn(_caller, _depth, _mass, _rdb);
            }


            /// <summary>
            /// Same enumeration as RecurseChn, but at the last sorted level each count's mass is
            /// passed to ApplyNewChnAlgorithm instead of being tested directly.
            /// </summary>
            private void AnalyzeWithChn(CombinatorialComposition combinatorial, int depth, double mass, double rdb)
            {
                var newDepth = depth + 1;
                var currentIsotope = combinatorial._sortedIsotopeArray[depth];
                var low = currentIsotope.IsotopeLowLimit;
                var high = currentIsotope.IsotopeHighLimit;
                var isotopeMass = currentIsotope.Mass;
                var isotopeRdb = currentIsotope.DoubleBondEquiv;
                var depthIx = combinatorial._indexMapForSorted[depth];
                var highLimit = _runnerHighMassLimit;

                var newMass = mass + (low * isotopeMass);
                var newRdb = rdb + (low * isotopeRdb);
                if (newDepth < combinatorial._maxDepth)
                {
                    for (var ii = low; ii <= high; ii++)
                    {
                        if (newMass > highLimit)
                            return;
                        _countOfIsotopes[depthIx] = ii;
                        AnalyzeWithChn(combinatorial, newDepth, newMass, newRdb);
                        newMass += isotopeMass;
                        newRdb += isotopeRdb;
                    }
                }
                else
                {
                    // Stepping back one isotope mass lets the loop add it first, so the first pass
                    // sees the mass at the low count. Example: with a low limit of 0, the passes
                    // see mass, then mass plus one isotope mass.
                    newMass -= isotopeMass;
                    if (depthIx >= 0)
                    {
                        for (var ii = low; ii <= high; ii++)
                        {
                            newMass += isotopeMass;
                            if (newMass > highLimit)
                                return;
                            _countOfIsotopes[depthIx] = ii;
                            ApplyNewChnAlgorithm(newMass, newRdb);
                            newRdb += isotopeRdb;
                        }
                    }
                    else
                    {
                        // An isotope with no output position gets no count written, but its mass
                        // still feeds the carbon and hydrogen step.
                        for (var ii = low; ii <= high; ii++)
                        {
                            newMass += isotopeMass;
                            if (newMass > highLimit)
                                return;
                            ApplyNewChnAlgorithm(newMass, newRdb);
                            newRdb += isotopeRdb;
                        }
                    }
                }
            }

            /// <summary>
            /// Given the mass and RDB from every other isotope, finds carbon and hydrogen counts
            /// that close both gaps. With C carbons and H hydrogens, the RDB gain is C - H/2 and
            /// the mass gain is 12C plus H hydrogen masses. Substituting for H gives C = (mass gap
            /// + RDB gap × mH2) / mCH2, which sets the carbon range; the high end is also capped at
            /// the high mass gap divided by 12.
            /// </summary>
            private void ApplyNewChnAlgorithm(double mass, double rdb)
            {
                var chargeMultiplier = _runnerChargeMultiplier;
                // Carbon and hydrogen together must add at least this mass and at most the high
                // difference.
                var massDifference = _runnerLowMassLimit - mass;
                var massDifferenceHigh = _runnerHighMassLimit - mass;

                var massH = _caller._massH;
                var mH2 = _runnerMassH2;
                var mCH2 = _runnerMassCh2;

                var rdbDifference = _runnerLowRdbLimit - rdb;
                var rdbDifferenceHigh = _runnerHighRdbLimit - rdb;
                var startCDouble = (massDifference + rdbDifference * mH2) / mCH2;
                var endCDouble = (massDifferenceHigh + rdbDifferenceHigh * mH2) / mCH2;
                endCDouble = Math.Min(massDifferenceHigh / 12.0, endCDouble);

                var startC = (int)Math.Ceiling(startCDouble);
                var endC = (int)Math.Floor(endCDouble);
                var limitCstartRange = Math.Max(startC, _runnerLowLimitOfC);
                endC = Math.Min(endC, _runnerHighLimitOfC);

                var massRevH = 1 / massH;
                // For each carbon count, the hydrogen range follows from the mass gap: ceiling at
                // the low end, truncation at the high end, then clamped to the hydrogen limits.
                // Example: gaps 28.0 to 28.05, two carbons and a hydrogen mass of 1.007825 give
                // about 3.97 and 4.02, so only four hydrogens are tried.
                for (var ix = limitCstartRange; ix <= endC; ix++)
                {
                    var atMass12 = ix * 12.0;
                    var startH = (int)Math.Ceiling((massDifference - atMass12) * massRevH);
                    var endH = (int)((massDifferenceHigh - atMass12) * massRevH);
                    if (_runnerLowLimitOfH > startH)
                        startH = _runnerLowLimitOfH;
                    if (_runnerHighLimitOfH < endH)
                        endH = _runnerHighLimitOfH;

                    for (var iy = startH; iy <= endH; iy++)
                    {
                        // Example: three carbons and four hydrogens give an RDB gain of 3 - 2 =
                        // 1.0.
                        var hAsRdb = ix - iy * 0.5;
                        if (hAsRdb < rdbDifference)
                            continue;
                        if (hAsRdb > rdbDifferenceHigh)
                            continue;

                        // The exact checks still apply, because the ranges above come from rounded
                        // bounds.
                        var newMass = atMass12 + (iy * massH);
                        if (newMass < massDifference)
                            continue;
                        if (newMass > massDifferenceHigh)
                            continue;

                        var tryRdb = rdb + hAsRdb;
                        if (_runnerApplyEvenOddElectronRule)
                        {
                            // Don't report items with ambiguous electron occupancies
                            var isevenElectron = _caller.IsEvenElectron(tryRdb);
                            if (_runnerEvenElectronSpeciesOnly != isevenElectron)
                                continue;
                        }

                        // Carbon and hydrogen counts go into their output slots just before
                        // storing, while the other slots already hold this branch's counts. The
                        // stored mass is the full composition mass scaled by the charge
                        // multiplier.
                        _countOfIsotopes[_runnerIndexForC] = ix;
                        _countOfIsotopes[_runnerIndexForH] = iy;
                        _compositionResults.SetNextResult((newMass + mass) * chargeMultiplier, tryRdb, _countOfIsotopes);
                    }
                }
            }
        }
    }
}
