/*
 * Builds, for each node in a chain of ElementList nodes linked by Next, the masses and abundances
 * of the isotope combinations of its atoms, keeping only combinations above a probability floor.
 * For multi-isotope elements the floor comes from a process-wide cache or from a search over
 * count-only walks. Buffers are sized by a count-only walk, then filled by a matching walk, then
 * sorted and pruned by dynamic range. The walks share _currentElement, _lowLimit,
 * _largestProbability and the power table, so the table must be built for the current element
 * before any walk over more than two isotopes.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// This class calculates the isotope distributions of an element and provides basic mass information.
    /// </summary>
    internal class ElementDistribution
    {
        #region Cutoff cache

        /// <summary>
        /// Static cache shared by every instance and thread, keyed by ElementList.Key; an entry
        /// holds the chosen floor and, when the result is small enough, the sorted result arrays.
        /// Entries are written with TryAdd, so an existing entry for a key is never replaced, and
        /// entries stay until ClearCutoffCache runs. The constructor arguments set the concurrency
        /// level to the processor count and the initial capacity to 2000.
        /// </summary>
        private static readonly ConcurrentDictionary<string, CutoffData> CutoffTable = new ConcurrentDictionary<string, CutoffData>(System.Environment.ProcessorCount, 2000);

        //cached data
        private class CutoffData
        {
            /// <summary>
            /// Restored into _lowLimit by FindCutoffKeyForElement, so later walks for the same key
            /// reuse the same floor.
            /// </summary>
            public double Limit { get; set; } //low limit value
            /// <summary>
            /// For entries made by FindCutoffForElement this is the unpruned count-only walk size;
            /// for entries made by AddCutoffData with arrays it is the count after sorting and
            /// pruning, and it stays 0 when no arrays are kept.
            /// </summary>
            public int Count { get; set; } //number of calculated abundances
            /// <summary>
            /// Null unless AddCutoffData stored copies; CheckIfAlreadySorted treats a non-null
            /// value as the sign that the arrays can be reused as they are.
            /// </summary>
            public double[] Masses { get; set; } //calculated masses
            /// <summary>
            /// Null means no result arrays were stored, which makes CreateElementDistributions
            /// repeat the count-only walk instead of trusting Count.
            /// </summary>
            public double[] Abundances { get; set; } //calculated abundances
            /// <summary>
            /// Copied back into _largestProbability on reuse, so the combined largest probability
            /// comes out right without running a walk.
            /// </summary>
            public double Largest { get; set; } //largest abundance
        }
        
        /// <summary>
        /// Clears the cache containing peak information from previous 
        /// runs to save memory between runs.
        /// </summary>
        public static void ClearCutoffCache()
        {
            // Affects every instance, since the table is static; afterwards the next call for each
            // key searches for its floor again.
            CutoffTable.Clear();
        }

        #endregion

        #region Variables

        /// <summary>
        /// Starting floor for every multi-isotope element and the lowest value the floor search can
        /// fall back to; a combination must be strictly above the floor to be counted or stored.
        /// </summary>
        internal const double DefaultAbsoluteCutoff = 1e-50;
        /// <summary>
        /// Ratio between the largest abundance and the smallest one that sorting keeps; it also
        /// divides the cutoff used when building the power table.
        /// </summary>
        private double _maxIsotopeDynamicRange = 1e10;

        //Intenal
        private double _largestProbability;
        /// <summary>
        /// Floor read by all recursive walks. It is reset to AbsoluteCutoff for each multi-isotope
        /// element, then may be replaced from the cache or by the floor search.
        /// </summary>
        private double _lowLimit;
        /// <summary>
        /// Jagged table where [i][t] holds the abundance of isotope i raised to t. It is built per
        /// element and cleared after the chain; entries past an early stop stay 0.
        /// </summary>
        private double[][] _isotopePowers;
        private int _powerTableIsotopesLength;

        /// <summary>
        /// Should we optimize calculation or not.
        /// </summary>
        public int PowerSeriesOptimization { get; set; }

        //constants
        private const double LimitStepFactor = 5; 
        /// <summary>
        /// Only used by the constructor; CreateElementDistributions overwrites _lowLimit before any
        /// multi-isotope walk reads it.
        /// </summary>
        private const double DefaultPatternLowLimit = 1e-4;
        /// <summary>
        /// Target window for the floor search: the search stops once a count-only walk lands
        /// between these two counts. Twice the upper value caps how far any walk runs before it
        /// returns early.
        /// </summary>
        private const int PeakCountLowerLimit = 6000;
        public const int PeakCountDefaultUpperLimit = 9900;
        private const int CutoffHistoryLimit = 2000;
        private readonly int _maxIonsSimulated;
        private readonly int _minIonsSimulated;
        /// <summary>
        /// Node being processed. The walks read its isotope arrays and write its buffers and its
        /// counter _tableElementsAllocated, which serves both as the next write position and as the
        /// final count.
        /// </summary>
        private ElementList _currentElement;

        /// <summary>
        /// Underflow guard. The two-isotope routines switch to a split power when the first
        /// abundance raised to the atom count falls below it. The multi-isotope walks stop once the
        /// running remainder falls below it, since a child level divides by that remainder.
        /// </summary>
        private const double VerySmall = 1e-300;

        /// <summary>
        /// Absolute cutoff. All values below this are definitely cut.
        /// </summary>
        public double AbsoluteCutoff { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// UseCutoffTable, KeepAbundancesInCutoff and PowerSeriesOptimization keep their default
        /// values of false, 0 and 0, so by default no cache is used and the simple power table is
        /// built.
        /// </summary>
        public ElementDistribution()
        {
            _lowLimit = DefaultPatternLowLimit;
            _minIonsSimulated = PeakCountLowerLimit;
            _maxIonsSimulated = PeakCountDefaultUpperLimit;
            AbsoluteCutoff = DefaultAbsoluteCutoff;
        }

        #endregion

        #region Create Distributions

        /// <summary>
        /// Creates a distribution for an element (consisting of 1 or more isotopes).
        /// </summary>
        /// <param name="elementList">The element or first element of a molecule.</param>
        /// <param name="descriptionsNeeded">True if a list of component isotope
        /// descriptions are needed.</param>
        /// <param name="totalPossible">total possible isotope combinations</param>
        /// <param name="largestCombinedProbability">Largest isotope abundance</param>
        /// <returns>False if no distribution could be created.</returns>
        public bool CreateElementDistributions(ElementList elementList, bool descriptionsNeeded, 
            ref double totalPossible, ref double largestCombinedProbability)
        {
            // Processes the node passed in and every node reached through Next. totalPossible is
            // multiplied by each node's final count, and largestCombinedProbability by the largest
            // probability of each multi-isotope node, so both act as running products over the
            // chain.
            _currentElement = elementList;
            var succeeded = true;
            do
            {
                // Reset per element so largestCombinedProbability picks up this element's own
                // maximum, not one carried over from the previous node.
                _largestProbability = 0;
                var quantity = _currentElement.Quantity;
                // One isotope gives exactly one combination, so no floor, power table or walk is
                // needed.
                if (_currentElement._numberOfIsotopes == 1)
                {
                    CreateSingleIsotopeResults(quantity, descriptionsNeeded);
                }
                else
                {
                    CutoffData cutoff;
                    // Every multi-isotope element starts from the absolute floor;
                    // FindCutoffKeyForElement may replace it with the cached floor for the same
                    // key.
                    _lowLimit = AbsoluteCutoff;
                    // Gives an empty key and a null cutoff when caching is off or the element is
                    // below the size that gets a key.
                    var key = FindCutoffKeyForElement(out cutoff);
                    var cachedExists = cutoff != null;
                    var calculateCutoffAlso = false;
                    int limitedAllocated;
                    if (cachedExists)
                    {
                        //use caches
                        if (cutoff.Abundances == null)
                        {
                            //no values cached, need to calculate here
                            CreatePowerTable(_currentElement, quantity);
                            // The cached entry holds only the floor, so the count-only walk is run
                            // again at that floor to size the buffers.
                            RecurseIsotopeDistCountOnly(1, 1, 1, quantity, 0);
                            limitedAllocated = _currentElement._tableElementsAllocated;
                        }
                        else if (descriptionsNeeded)
                        {
                            // Cached count is after pruning; count the full walk to size the buffers.
                            CreatePowerTable(_currentElement, quantity);
                            // Zeroed so the recount measures this walk alone.
                            _currentElement._tableElementsAllocated = 0;
                            RecurseIsotopeDistCountOnly(1, 1, 1, quantity, 0);
                            limitedAllocated = _currentElement._tableElementsAllocated;
                        }
                        else
                        {
                            // Cached arrays exist and no descriptions are wanted, so the stored
                            // count matches the arrays that CheckIfAlreadySorted will hand to the
                            // node.
                            limitedAllocated = cutoff.Count;
                        }
                    }
                    else
                    {
                        //calculate anew everything
                        CreatePowerTable(_currentElement, quantity);
                        calculateCutoffAlso = true;
                        // No cached floor exists, so one is searched for; the search also returns
                        // the count-only walk size at that floor.
                        cutoff = FindCutoffForElement(quantity);
                        limitedAllocated = cutoff.Count;
                    }
                    // The counter doubles as the write position, so it must be zero before the
                    // fill walk.
                    _currentElement._tableElementsAllocated = 0;
                    // With zero combinations above the floor the whole chain is abandoned: the
                    // loop exits, the power table is still cleared and the method returns false.
                    if (limitedAllocated == 0)
                    {
                        succeeded = false;
                        break;
                    }
                    if (descriptionsNeeded)
                    {
                        // Only the floor and count are cached on this path, never arrays carrying
                        // descriptions. A new search result is stored so that the next call with
                        // this key skips the search.
                        if (!cachedExists && !string.IsNullOrEmpty(key))
                            CutoffTable.TryAdd(key, cutoff);
                        // When the search built the table during this pass it is reused; otherwise
                        // the table is built again before the fill walk.
                        if (!calculateCutoffAlso)
                            CreatePowerTable(_currentElement, quantity);
                        // Buffers are sized from a count-only walk at the same floor, with the
                        // same stop rules as the fill walk, so the fill walk writes one entry per
                        // counted combination.
                        _currentElement._abundances = new double[limitedAllocated];
                        _currentElement._masses = new double[limitedAllocated];
                        _currentElement.Simulated = new List<SimulatedIsotope>[limitedAllocated];
                        //ok now recompute the buffers
                        RecurseIsotopeDistWithIsotopes(1, 1, 1, 0, quantity, 0, new List<SimulatedIsotope>());
                        // Sorting also drops entries below the dynamic-range limit and may lower
                        // _tableElementsAllocated.
                        SortElementAbundances();
                    }
                    else
                    {
                        //WANT THIS WITHOUT DESCRIPTIONS
                        _currentElement.Simulated = null;
                        // Cached sorted arrays are used when present. The node then shares them
                        // with every other node that used this key, so they must not be changed.
                        if (!CheckIfAlreadySorted(cutoff))
                        {
                            _currentElement._abundances = new double[limitedAllocated];
                            _currentElement._masses = new double[limitedAllocated];
                            if (!calculateCutoffAlso)
                                CreatePowerTable(_currentElement, quantity);

                            //populate the actual mass numbers!
                            RecurseIsotopeDistFast(1, 1, 1, 0, quantity, 0);
                            SortElementAbundances();

                            // Results are stored only when caching is on, a keep threshold is set
                            // and the element has a key. TryAdd leaves any existing entry for the
                            // key as it was.
                            if (UseCutoffTable && KeepAbundancesInCutoff > 0 && !string.IsNullOrEmpty(key))
                            {
                                AddCutoffData(cutoff, key);
                            }
                        }
                    }
                    // Only multi-isotope elements multiply in their maximum; the sole abundance of
                    // a single-isotope element is 1.0.
                    largestCombinedProbability = largestCombinedProbability*_largestProbability;
                }
                // A single-isotope node contributes a factor of 1. A multi-isotope node
                // contributes its count after pruning, or the cached count when cached arrays were
                // reused.
                totalPossible = totalPossible*_currentElement._tableElementsAllocated;
                _currentElement = _currentElement.Next;
            } while (_currentElement != null);
            // Cleared once after the chain; each multi-isotope element builds its own table.
            DeletePowerTable();
            return succeeded;
        }

        /// <summary>
        /// Stores this element's sorted result under key. The arrays are cloned, so later changes
        /// to the node's buffers cannot alter the cache. Copies are kept only when the pruned count
        /// is below KeepAbundancesInCutoff; otherwise only the floor and the largest probability
        /// are stored, and a later call walks again at that floor. Example: with a threshold of
        /// 5000, a 4200-entry result is kept and a 7000-entry one is not.
        /// </summary>
        private void AddCutoffData(CutoffData cutoff, string key)
        {
            if (_currentElement._tableElementsAllocated < KeepAbundancesInCutoff)
            {
                cutoff = new CutoffData
                {
                    Limit = cutoff.Limit,
                    Largest = _largestProbability,
                    Masses = _currentElement._masses.Clone() as double[],
                    Abundances = _currentElement._abundances.Clone() as double[],
                    Count = _currentElement._tableElementsAllocated
                };
            }
            else
            {
                cutoff = new CutoffData { Limit = cutoff.Limit, Largest = _largestProbability };
            }
            CutoffTable.TryAdd(key, cutoff);
        }

        /// <summary>
        /// Fills the single combination: every atom is isotope 0, the abundance is 1.0 and the mass
        /// is the count times that isotope's mass, so 6 atoms of mass 12.0 give 72.0. Only index 0
        /// is written, and the count is set to 1.
        /// </summary>
        private void CreateSingleIsotopeResults(int quantity, bool descriptionsNeeded)
        {
            _currentElement._abundances = new double[quantity];
            _currentElement._masses = new double[quantity];
            _currentElement._abundances[0] = 1.0;
            _currentElement._masses[0] = quantity * _currentElement._isotopeMasses[0];
            if (descriptionsNeeded)
            {
                CreateIsotopeDescriptionRecord(quantity);
            }
            else
            {
                _currentElement.Simulated = null;
            }
            _currentElement._tableElementsAllocated = 1;
        }

        /// <summary>
        /// Returns true and points the node at the cached arrays when they exist. Those arrays were
        /// stored after sorting, so no walk or sort is needed. The node gets the cache's own
        /// arrays, not copies, which is why SharedData is set. Returns false when only a floor was
        /// cached.
        /// </summary>
        private bool CheckIfAlreadySorted(CutoffData cutoff)
        {
            //this value was cached, retrieve from cutoff
            if (cutoff.Masses != null)
            {
                _largestProbability = cutoff.Largest;
                _currentElement._masses = cutoff.Masses;
                _currentElement._abundances = cutoff.Abundances;
                _currentElement._tableElementsAllocated = cutoff.Count;
                _currentElement.SharedData = true; //tell the world, not to mess with this data!
                return true;
            }
            return false;
        }

        #endregion

        #region Natural cutoff

        /// <summary>
        /// The single description names the element's first real isotope, with the node's index and
        /// the full atom count.
        /// </summary>
        private void CreateIsotopeDescriptionRecord(int quantity)
        {
            _currentElement.Simulated = new [] {
                new List<SimulatedIsotope>() { new SimulatedIsotope(_currentElement.RealIsotope(0), _currentElement._index, quantity) }
            };
        }

        /// <summary>
        /// Gets / Sets how many abundances will be stored in the cutoff table in this class.
        /// Useful in qual where the cutoff limit is a higher value than the actual mass value list. 
        /// </summary>
        public int KeepAbundancesInCutoff { get; set; }

        #endregion

        #region Power table

        /// <summary>
        /// Builds the table only for elements with more than two isotopes; two-isotope elements go
        /// straight to the two-isotope routines, which compute their own powers. Each row stops
        /// once a power falls below testLimit times that isotope's abundance.
        /// </summary>
        private void CreatePowerTable(ElementList element, int quantity)
        {
            DeletePowerTable();
            if (element._numberOfIsotopes > 2)
            {
                _powerTableIsotopesLength = element._numberOfIsotopes;
                _isotopePowers = new double[_powerTableIsotopesLength][];
                //the lowest actual value we could ever see
                var testLimit = System.Math.Pow(element._isotopeAbundances[0], quantity)/MaxIsotopeDynamicRange/System.Math.Pow(1.4, quantity);
                var abundances = element._isotopeAbundances;
                // Values above 1 select the table that calls Pow only every few entries.
                if (PowerSeriesOptimization > 1)
                {
                    for (var i = 0; i < _powerTableIsotopesLength; i++)
                    {
                        var powers = new double[quantity + 1];
                        _isotopePowers[i] = powers;
                        var ai = abundances[i];
                        CreateOptimizedPowerTable(quantity, powers, ai, testLimit * ai);
                    }
                    return;
                }
                for (var i = 0; i < _powerTableIsotopesLength; i++)
                {
                    var powers = new double[quantity + 1];
                    _isotopePowers[i] = powers;
                    var ai = abundances[i];
                    CreateSimplePowerTable(quantity, powers, ai, testLimit*ai);
                }
            }
        }

        /// <summary>
        /// Calls Pow for each exponent from 0 to quantity and stops after storing the first value
        /// below the limit. For an abundance below 1 the powers only fall, so every later entry
        /// would be below the limit too.
        /// </summary>
        private static void CreateSimplePowerTable(int quantity, double[] powers, double abundance, double limit)
        {
            for (var t = 0; t <= quantity; t++)
            {
                var value = System.Math.Pow(abundance, t);
                powers[t] = value;
                if (value < limit)
                    break; 
            }
        }

        /// <summary>
        /// Calls Pow only at every multi-th exponent and fills the gaps by repeated multiplication,
        /// restarting from an exact power at each block so rounding cannot build up. Example:
        /// PowerSeriesOptimization 4 and quantity 10 call Pow at 0, 4 and 8, and multiply for 1 to
        /// 3, 5 to 7, and 9 to 10.
        /// </summary>
        private void CreateOptimizedPowerTable(int quantity, double[] powers, double abundance, double limit)
        {
            // Block length is capped at 10.
            var multi = System.Math.Min(PowerSeriesOptimization, 10);
            var offset = 0;
            while (offset <= quantity)
            {
                var value = System.Math.Pow(abundance, offset);
                powers[offset] = value;
                if (value < limit)
                    break; 
                var key = offset + multi - 1;
                if (key > quantity)
                    key = quantity;
                for (var key2 = offset + 1; key2 <= key; key2++)
                {
                    value *= abundance;
                    powers[key2] = value;
                    // Ends only the current block; for an abundance below 1 the Pow check at the
                    // start of the next block then ends the table.
                    if (value < limit)
                        break; 
                }
                offset += multi;
            }
        }
        #endregion

        #region Create whole element cutoff

        /// <summary>
        /// Only elements with more than 19 atoms, or with more than 5 atoms and more than two
        /// isotopes, get a key. Example: 12 atoms of a two-isotope element get none, while 12 atoms
        /// of a three-isotope element get one. On a hit the cached floor replaces _lowLimit. The
        /// key is returned on a miss as well, so a new result can be stored under it.
        /// </summary>
        private string FindCutoffKeyForElement(out CutoffData cutoffData)
        {
            if (UseCutoffTable)
            {
                var quantity = _currentElement.Quantity;
                if (quantity > 19 || quantity > 5 && _currentElement._numberOfIsotopes > 2)
                {
                    var key = _currentElement.Key;
                    if (CutoffTable.TryGetValue(key, out cutoffData))
                        _lowLimit = cutoffData.Limit;
                    return key;
                }
            }
            cutoffData = null;
            return string.Empty;
        }

        /// <summary>
        /// Searches for a floor at which the count-only walk yields between _minIonsSimulated and
        /// _maxIonsSimulated combinations, starting at the current floor. limitMax keeps the
        /// highest floor seen that gave too many combinations, and qmin the lowest that gave too
        /// few. A step that would cross either bound instead moves halfway toward it.
        /// </summary>
        private CutoffData FindCutoffForElement(int quantity)
        {
            var n0 = 0;
            var qmin = 1.0;
            var limitMax = AbsoluteCutoff;
            var tries = 0;
            // Each pass adjusts the floor from the previous count and then counts again; after the
            // first pass the loop ends only when a count lands inside the window.
            while (n0 < _minIonsSimulated || n0 > _maxIonsSimulated)
            {
                _currentElement._tableElementsAllocated = 0;
                // Midpoint of the window, 7950 with the constructor values; each step aims for
                // this count.
                var mid = (_maxIonsSimulated + _minIonsSimulated) / 2;
                if (tries != 0)
                {
                    if (n0 < _minIonsSimulated) {
                        if (_lowLimit < qmin)
                            qmin = _lowLimit;
                        // Too few combinations: the floor is lowered by the shortfall ratio,
                        // capped at 5. A count of 0 makes the ratio infinite, so the cap applies.
                        // Example: floor 0.5 and 1590 combinations give a ratio of 5 and a new
                        // floor of 0.1.
                        var ratio = (double) mid/n0;
                        ratio = System.Math.Min(ratio, LimitStepFactor);
                        // If dividing would go below the highest floor that gave too many
                        // combinations, the midpoint between the two is taken instead.
                        if (_lowLimit/ratio < limitMax) {
                            _lowLimit = (_lowLimit + limitMax)/2;
                        }
                        else
                        {
                            _lowLimit = _lowLimit/ratio;
                        }
                    } else
                    {
                        if (_lowLimit > limitMax)
                            limitMax = _lowLimit;
                        // Too many combinations: the floor is raised by the excess ratio, unless
                        // it is still the absolute cutoff or the raise would pass qmin; in those
                        // cases it moves halfway to qmin. Example: from 1e-50, with qmin still
                        // 1.0, the first raise goes to about 0.5.
                        var ratio = (double) n0/mid;
                        if (_lowLimit <= AbsoluteCutoff || _lowLimit*ratio > qmin)
                        {
                            _lowLimit = (_lowLimit + qmin)/2;
                        } else
                        {
                            _lowLimit = _lowLimit*ratio;
                        }
                    }
                }
                tries++;
                // Count-only walk at the current floor. It returns early once the count passes
                // twice the upper limit, so a large n0 is not the full count.
                RecurseIsotopeDistCountOnly(1, 1, 1, quantity, 0);
                n0 = _currentElement._tableElementsAllocated;
                // The first try runs at the starting floor, so a count within the upper limit is
                // accepted there even when it is below the lower one.
                if (tries == 1 && n0 <= _maxIonsSimulated)
                {
                    break;
                }
            }
            // Count is the unpruned walk size and is used to size the buffers.
            return new CutoffData {Count = n0, Limit = _lowLimit};
        }

        #endregion

        #region Recurse methods

        /// <summary>
        /// Off by default. When off no key is made, so the cache is neither read nor written.
        /// </summary>
        internal bool UseCutoffTable { get; set; }

        /// <summary>
        /// Called before each build and once after the chain, so no table outlives the call.
        /// </summary>
        private void DeletePowerTable()
        {
            _isotopePowers = null;
            _powerTableIsotopesLength = 0;
        }

        //strore instance data
        private void RecurseIsotopeDistWithIsotopes(
            double probabilitySpace, double probabilityRemaining, double remainderIncluded, 
            double massToDate, int quantity, int offset, List<SimulatedIsotope> si)
        {
            // The parent multiplied in R raised to the number of atoms still unassigned; dividing
            // that back out leaves the probability of the part already fixed, which this level
            // then spreads over the isotopes from offset on. At the top call both values are 1.
            probabilitySpace /= remainderIncluded;
            var c = _currentElement;
            var abundance = c._isotopeAbundances[offset];
            var mass = c._isotopeMasses[offset];
            // From here probabilityRemaining is the summed abundance of the isotopes after offset,
            // given that the value passed in was the sum from offset on.
            probabilityRemaining -= abundance;

            // With more than two isotopes left, the atoms are split between this isotope and the
            // rest by a binomial walk, and the walk recurses. With exactly two left, the
            // two-isotope routine ends the branch.
            if (c._numberOfIsotopes - offset > 2)
            {
                // Twice the upper target count. Once the count passes it, every level returns,
                // cutting the walk short.
                var allDone = 2*_maxIonsSimulated;
                var lastNum = -1d;
                var ratio = probabilityRemaining/abundance;
                // The walk starts from the end with the larger single term: with no atoms of this
                // isotope when the rest outweighs it, otherwise with all atoms of it. Binomial
                // terms rise to one peak and then fall, so a term below the floor that follows a
                // larger one means every later term is smaller too.
                if (ratio > 1)
                {
                    var remainder = System.Math.Pow(probabilityRemaining, quantity);
                    // The term for i atoms of this isotope is C(q,i) a^i R^(q-i) times the fixed
                    // part. It starts at i=0, and remainder holds R^(q-i) for the child.
                    var prob = remainder*probabilitySpace;
                    for (var i = 0; i <= quantity; i++)
                    {
                        var localMass = massToDate + i * mass;
                        var list = new List<SimulatedIsotope>(si);
                        if (i != 0)
                        {
                            list.Add(new SimulatedIsotope(c.RealIsotope(offset), c._index, i));
                        }
                        // Terms at or below the floor on the rising side are skipped, not taken as
                        // the end, because lastNum starts at -1 and only a falling term stops the
                        // loop.
                        if (prob > _lowLimit) {
                            if (i == quantity) {
                                AddResultWithIsotopes(list, prob, localMass);
                            } else {
                                RecurseIsotopeDistWithIsotopes(prob, probabilityRemaining, remainder, localMass, quantity - i, offset + 1, list);
                            }
                            if (c._tableElementsAllocated > allDone)
                                return;
                        } else if (prob < lastNum) {
                            break; //transient state probabilities have started to decrease
                        }
                        lastNum = prob;
                        // Binomial step from i to i+1 atoms: multiply by (q-i)/(i+1) and by a/R.
                        // Example: q=10, a=0.2 and R=0.8 give 0.8^10 = 0.1074 at i=0, then
                        // 0.1074*10*0.25 = 0.2684 at i=1.
                        prob *= (quantity - i)/((i + 1)*ratio);
                        remainder /= probabilityRemaining;
                    }
                }
                else
                {
                    var remainder = 1d;
                    // Starts with all atoms in this isotope, read from the power table built for
                    // the current element; i counts the atoms left for later isotopes, and
                    // remainder holds R^i. A table entry cut off during the build reads as 0 and
                    // yields no terms.
                    var prob = _isotopePowers[offset][quantity]*probabilitySpace;
                    for (var i = 0; i < quantity + 1; i++)
                    {
                        if (prob > _lowLimit)
                        {
                            var localMass = massToDate + (quantity - i)*mass;
                            var list = new List<SimulatedIsotope>(si);
                            if (quantity != i)
                            {
                                list.Add(new SimulatedIsotope(c.RealIsotope(offset), c._index, quantity - i));
                            }
                            if (i == 0)
                            {
                                AddResultWithIsotopes(list, prob, localMass);
                            }
                            else
                            {
                                RecurseIsotopeDistWithIsotopes(prob, probabilityRemaining, remainder, localMass, i, offset + 1, list);
                            }
                            if (c._tableElementsAllocated > allDone)
                                return;
                        }
                        else if (prob < lastNum)
                        {
                            break; //transient state probabilities have started to decrease
                        }
                        lastNum = prob;
                        // Moves one atom from this isotope to the rest: multiply by R/a and by
                        // (q-i)/(i+1). Example: q=10, a=0.9 and R=0.1 give 0.3487, then 0.3874.
                        prob *= ratio*((double) (quantity - i)/(i + 1));
                        // Stops before R^i underflows, since the child divides its fixed part by
                        // this value.
                        if ((remainder *= probabilityRemaining) < VerySmall) break;
                    }
                }
            } else if (c._numberOfIsotopes - offset == 2) {
                CalcTwoIsotopeDist(probabilitySpace, massToDate, quantity, offset, si);
            }
        }

        /// <summary>
        /// Writes one combination at the current count and advances the count. The description list
        /// is copied again, so the stored entry is separate from the list the caller keeps using.
        /// </summary>
        private void AddResultWithIsotopes(List<SimulatedIsotope> si, double probability, double mass)
        {
            var alreadyAllocated = _currentElement._tableElementsAllocated;
            if (probability > _largestProbability)
            {
                _largestProbability = probability;
            }
            _currentElement._abundances[alreadyAllocated] = probability;
            _currentElement._masses[alreadyAllocated] = mass;
            _currentElement.Simulated[alreadyAllocated] = new List<SimulatedIsotope>(si);
            _currentElement._tableElementsAllocated++;
        }

        //strore instance data
        private void RecurseIsotopeDistFast(
                double probabilitySpace, double probabilityRemaining, double remainderIncluded, 
                double massToDate, int quantity, int offset)
        {
            // Same walk as RecurseIsotopeDistWithIsotopes, with the same floor, bounds and order,
            // but storing only abundance and mass. Its entries therefore line up with those of the
            // count-only walk at the same floor.
            probabilitySpace /= remainderIncluded;
            var c = _currentElement;
            var abundance = c._isotopeAbundances[offset];
            var mass = c._isotopeMasses[offset];
            probabilityRemaining -= abundance;

            if (c._numberOfIsotopes - offset > 2)
            {
                var allDone = 2*_maxIonsSimulated;
                var lastNum = -1d;
                var ratio = probabilityRemaining/abundance;
                var limit = _lowLimit;
                if (ratio > 1)
                {
                    var remainder = System.Math.Pow(probabilityRemaining, quantity);
                    var prob = remainder*probabilitySpace;
                    var t = 0;
                    while (t <= quantity)
                    {
                        if (prob > limit)
                        {
                            var localMass = massToDate + t * mass;
                            if (t == quantity)
                            {
                                var buffer = c._tableElementsAllocated;
                                if (prob > _largestProbability)
                                {
                                    _largestProbability = prob;
                                }
                                c._abundances[buffer] = prob;
                                c._masses[buffer] = localMass;
                                c._tableElementsAllocated++;
                            }
                            else
                            {
                                RecurseIsotopeDistFast(prob, probabilityRemaining, remainder, localMass, quantity - t, offset + 1);
                            }
                            if (c._tableElementsAllocated > allDone)
                                return;
                        } else if (prob < lastNum) {
                            break; //transient state probabilities have started to decrease
                        }
                        lastNum = prob;
                        // t is advanced inside the step, so the factor uses (q-t) with the old t
                        // and (t+1) with the new one, the same step as in the walk that builds
                        // descriptions.
                        prob *= (quantity - t)/((++t)*ratio);
                        remainder /= probabilityRemaining;
                    }
                }
                else
                {
                    var remainder = 1d;
                    var prob = _isotopePowers[offset][quantity]*probabilitySpace;

                    for (var t = 0; t <= quantity; t++)
                    {
                        if (prob > limit)
                        {
                            var localMass = massToDate + (quantity - t) * mass;
                            if (t == 0)
                            {
                                var buffer = c._tableElementsAllocated;
                                if (prob > _largestProbability)
                                {
                                    _largestProbability = prob;
                                }
                                c._abundances[buffer] = prob;
                                c._masses[buffer] = localMass;
                                c._tableElementsAllocated++;
                            }
                            else
                            {
                                RecurseIsotopeDistFast(prob, probabilityRemaining, remainder, localMass, t, offset + 1);
                            }
                            if (c._tableElementsAllocated > allDone)
                                return;
                        }
                        else if (prob < lastNum)
                        {
                            break; //transient state probabilities have started to decrease
                        }
                        lastNum = prob;
                        prob *= ratio*((double) (quantity - t)/(t + 1));
                        if ((remainder *= probabilityRemaining) < VerySmall)
                            break; 
                    }
                }

            }
            else if (c._numberOfIsotopes - offset == 2)
            {
                CalcTwoIsotopeDistFast(probabilitySpace, massToDate, quantity, offset);
            }
        }

        #endregion

        #region Sort

        /// <summary>
        /// Finds the largest abundance in the whole buffer and drops entries below it divided by
        /// MaxIsotopeDynamicRange, e.g. below 3e-11 when the largest is 0.3 and the range is 1e10.
        /// Small tables use linked-list insertion and larger ones an array pass; both write the
        /// kept entries back to the start of the buffers.
        /// </summary>
        private void SortElementAbundances()
        {
            var sort = _currentElement._tableElementsAllocated;
            // Nothing was stored, so there is nothing to scan or reorder.
            if (sort == 0)
                return;
            var maxIsotopeAbundance = 0d;
            foreach (var v in _currentElement._abundances)
            {
                if (v > maxIsotopeAbundance)
                    maxIsotopeAbundance = v;
            }
            var lowLimitOfAbundance = maxIsotopeAbundance/MaxIsotopeDynamicRange;
            //Optimazation connected to smaller groups of items being sorted
            if (sort < 50 || sort < 200 && _currentElement.NumberOfIsotopes <= 3)
            {
                SortSmallGroup(sort, lowLimitOfAbundance);
            }
            else
            {
                SortLargeGroup(sort, lowLimitOfAbundance);
            }
        }

        //class for sorting
        private class SortPair
        {
            /// <summary>
            /// Holds one kept entry while it sits in the linked list, along with its description
            /// list when descriptions exist.
            /// </summary>
            public double Mass { get; set; }
            public double Abundance { get; set; }
            public List<SimulatedIsotope> InternalIsotopes { get; set; }
        }
        
        //small optimization for smaller group
        //doesn't even need indexing, just 2 points linking previous/next values 
        private void SortSmallGroup(int sort, double lowLimitOfAbundance)
        {
            // Keeps the list in falling abundance from First. Each new entry is inserted by
            // walking from the node inserted last, so input already close to order needs few
            // steps. The cursor moves toward smaller values past larger ones, or toward larger
            // values past smaller or equal ones.
            var sorter = new LinkedList<SortPair>();
            LinkedListNode<SortPair> smallestNode = null;
            
            //straight loop with 2 points; straight insert/advance loop to place to correct point / direction
            var abundances = _currentElement._abundances;
            var masses = _currentElement._masses;
            var hasInternal = _currentElement.Simulated != null;
            for (var firstInsert = 0; firstInsert < sort; firstInsert++)
            {
                var newValue = abundances[firstInsert];
                if (newValue < lowLimitOfAbundance)
                    continue; //low limit check
                var sp = new SortPair { Abundance = newValue, Mass = masses[firstInsert] };
                if (hasInternal)
                {
                    sp.InternalIsotopes = _currentElement.Simulated[firstInsert];
                }

                if (sorter.Count == 0)
                {
                    sorter.AddFirst(sp);
                    smallestNode = sorter.First;
                }
                else
                {
                    //first insert stage; noted that it is much faster to first check
                    //the current head/upper exact move value/if value is smaller than the head value
                    if (sp.Abundance <= smallestNode.Value.Abundance)
                    {
                        //smaller, move down
                        if (smallestNode.Next == null)
                        {
                            sorter.AddLast(sp);
                            smallestNode = sorter.Last;
                        }
                        else
                        {
                            var lastNode = smallestNode;
                            var cn = lastNode.Next;
                            while (cn != null && cn.Value.Abundance > sp.Abundance)
                            {
                                lastNode = cn;
                                cn = cn.Next;
                            }
                            sorter.AddAfter(lastNode, sp);
                            smallestNode = lastNode.Next;
                        }
                    }
                    else
                    {
                        //transient state,
                        if (smallestNode.Previous == null)
                        {
                            sorter.AddFirst(sp);
                            smallestNode = sorter.First;
                        }
                        else
                        {
                            var currentNode = smallestNode.Previous;
                            var lastNode = currentNode;
                            while (currentNode != null && currentNode.Value.Abundance <= sp.Abundance)
                            {
                                currentNode = currentNode.Previous;
                                lastNode = currentNode;
                            }
                            if (lastNode == null)
                            {
                                //new first element
                                sorter.AddFirst(sp);
                                smallestNode = sorter.First;
                            }
                            else
                            {
                                sorter.AddAfter(lastNode, sp);
                                smallestNode = lastNode.Next;
                            }
                        }
                    }
                }
            }
            //ok finally store abundances
            var smallerSize = sorter.Count;
            // First holds the largest value and is written to the last index, so the buffers end
            // up in rising abundance with the largest last. Copying out of the list nodes means
            // overwriting the buffers in place cannot lose unread entries.
            var index = smallerSize - 1;
            var node = sorter.First;
            while (node != null)
            {
                var pair = node.Value;
                _currentElement._abundances[index] = pair.Abundance;
                _currentElement._masses[index] = pair.Mass;
                if (_currentElement.Simulated != null)
                {
                    _currentElement.Simulated[index] = pair.InternalIsotopes;
                }
                index--;
                node = node.Next;
            }
            _currentElement._tableElementsAllocated = smallerSize; //how many elements we kept
        }

        /// <summary>
        /// Copies the kept entries into SimulationResult records while checking whether they
        /// arrived in non-rising abundance. If they did, writing them back in reverse gives rising
        /// order without a sort; otherwise SimulationResult.SortInAbundanceOrder orders the first
        /// smallerSize records, and they are written back in that order.
        /// </summary>
        private void SortLargeGroup(int sort, double lowLimitOfAbundance)
        {
            var results = new SimulationResult[sort];
            var smallerSize = 0;
            var last = 0.0;
            // Stays true while each kept abundance is no larger than the one before it; a single
            // rise clears it for good.
            var aorder = true;
            var abundances = _currentElement._abundances;
            var masses = _currentElement._masses;
            for (var t = 0; t < sort; t++)
            {
                var temp = abundances[t];
                if (temp < lowLimitOfAbundance)
                    continue; //low limit check
                if (smallerSize == 0)
                {
                    last = temp;
                }
                else if (aorder && temp > last)
                {
                    aorder = false;
                }
                else
                {
                    last = temp;
                }
                results[smallerSize] = new SimulationResult { Abundance = temp, Mass = masses[t] };
                if (_currentElement.Simulated != null)
                {
                    results[smallerSize].InternalIsotopes = _currentElement.Simulated[t];
                }
                smallerSize++;
            }
            // The count is lowered only when entries were dropped; otherwise it already equals
            // sort.
            if (smallerSize < sort)
                _currentElement._tableElementsAllocated = smallerSize; //how many elements we kept
            //check if though do reverse sort?
            if (aorder)
            {
                // Reverse copy: record 0, the largest, lands at index smallerSize-1. Example: kept
                // values 0.4, 0.3, 0.1 become 0.1, 0.3, 0.4.
                var c = 0;
                var i = smallerSize - 1;
                while (c < smallerSize)
                {
                    abundances[i] = results[c].Abundance;
                    masses[i] = results[c].Mass;
                    if (_currentElement.Simulated != null)
                    {
                        _currentElement.Simulated[i] = results[c].InternalIsotopes;
                    }
                    c++;
                    i--;
                }
            }
            else
            {
                SimulationResult.SortInAbundanceOrder(results, 0, smallerSize);
                var internalIsotopes = _currentElement.Simulated != null;
                for (var o = 0; o < smallerSize; o++)
                {
                    abundances[o] = results[o].Abundance;
                    masses[o] = results[o].Mass;
                    if (internalIsotopes)
                    {
                        _currentElement.Simulated[o] = results[o].InternalIsotopes;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Read when the power-table limit is computed and when sorting prunes, so a change takes
        /// effect for the next element processed.
        /// </summary>
        public double MaxIsotopeDynamicRange
        {
            get { return _maxIsotopeDynamicRange; }
            set
            {
                _maxIsotopeDynamicRange = value;
            }
        }

        //NO mass calc routine
        //strore instance data
        private void RecurseIsotopeDistCountOnly(
                double probabilitySpace, double probabilityRemaining, double remainderIncluded, 
                int quantity, int offset) 
        {
            // Counts the combinations the fill walks would store, without computing masses, using
            // the same recursion, floor and stop rules. The count accumulates in
            // _tableElementsAllocated.
            probabilitySpace /= remainderIncluded;
            var allDone = 2 * _maxIonsSimulated;

            var atom = _currentElement; 
            var abundance = atom._isotopeAbundances[offset];

            //First resolve things we'll definitely need so we don't have to repeat it recursively
            probabilityRemaining -= abundance;

            if (atom._numberOfIsotopes - offset > 2)
            {
                var ratio = probabilityRemaining/abundance;
                var lastNum = -1d;
                var limit = _lowLimit;
                if (ratio > 1)
                {
                    var remainder = System.Math.Pow(probabilityRemaining, quantity);
                    var prob = remainder*probabilitySpace;
                    var t = 0;
                    while (t <= quantity)
                    {
                        if (prob > limit) {
                            if (t == quantity) {
                                atom._tableElementsAllocated ++;
                            } else {
                                RecurseIsotopeDistCountOnly(prob, probabilityRemaining, remainder, quantity - t, offset + 1);
                            }
                            if (atom._tableElementsAllocated > allDone)
                                return;
                        } else if (prob < lastNum) {
                            break; //transient state probabilities have started to decrease
                        }
                        lastNum = prob;
                        prob *= (quantity - t)/((++t)*ratio);
                        remainder /= probabilityRemaining;
                    }
                }
                else
                {
                    var remainder = 1d;
                    var prob = _isotopePowers[offset][quantity]*probabilitySpace;

                    for (var t = 0; t <= quantity; t++)
                    {
                        if (prob > limit)
                        {
                            if (t == 0)
                            {
                                if (prob > _lowLimit)
                                    atom._tableElementsAllocated += 1;
                            }
                            else
                            {
                                RecurseIsotopeDistCountOnly(prob, probabilityRemaining, remainder, t, offset + 1);
                            }
                            if (atom._tableElementsAllocated > allDone)
                            {
                                return;
                            }
                        }
                        else if (prob < lastNum)
                        {
                            break; //transient state probabilities have started to decrease
                        }
                        lastNum = prob;
                        prob *= ratio*((double) (quantity - t)/(t + 1));
                        if ((remainder *= probabilityRemaining) < VerySmall) break;
                    }               
                }
            } 
            else if (atom._numberOfIsotopes - offset == 2)
            {
                CalcTwoIsotopeDistCountOnly(probabilitySpace, quantity, offset);
            }
        }

        //... and a counter part for isotopes

        //strore instance data
        private void CalcTwoIsotopeDist(
                double probabilitySpace, double massToDate, int numberOfAtoms,
                int offset, List<SimulatedIsotope> si)
        {
            // Ends a branch with the last two isotopes. For i atoms of the second isotope it
            // stores C(n,i) a1^(n-i) a2^i times the fixed part, with mass massToDate + (n-i)m1 + i
            // m2, plus a description naming each isotope with a nonzero count. Entries go straight
            // into the buffers at the running count, and this routine does not check the
            // early-return cap.
            var c = _currentElement;
            var isotopeAbundances = c._isotopeAbundances;
            var isotopeMasses = c._isotopeMasses;
            var abundances = c._abundances;
            var masses = c._masses;
            var abundance1 = isotopeAbundances[offset]; //short cuts
            var abundance2 = isotopeAbundances[offset + 1];
            var mass1 = isotopeMasses[offset];
            var mass2 = isotopeMasses[offset + 1];

            var lastNum = -1d;
            var limit = _lowLimit;
            var bufferIndex = c._tableElementsAllocated;
            var tableStarts = bufferIndex;
            // a1^n is the i=0 term. Starting from it after it underflows to 0 would leave every
            // later term, built by multiplying, at 0 as well.
            var a1N = System.Math.Pow(abundance1, numberOfAtoms);
            var ratio = abundance2/abundance1;

            //Checking that the number is large enough
            if (a1N < VerySmall)
            {
                //unroll the nature surrounding the middle (with decreases to 1/2 in both directions) 
                var halfEvenNumber = numberOfAtoms/2;
                var baseA = System.Math.Pow(abundance1, halfEvenNumber);
                // The amplifier supplies the rest of a1^n: baseA again for even n, baseA times a1
                // for odd n. Example: n=7 gives baseA = a1^3 and an amplifier of a1^4.
                var amplifier = (halfEvenNumber + halfEvenNumber == numberOfAtoms)
                    ? baseA
                    : baseA*abundance1;
                // remainder carries the term without the amplifier and grows by the binomial step,
                // so it stays nonzero; the full term is formed only when it is tested.
                var remainder = probabilitySpace*baseA; 
                var i = 0;
                while (i <= numberOfAtoms)
                {
                    var prob = remainder*amplifier;

                    if (prob > limit)
                    {
                        if (prob>_largestProbability) {
                            _largestProbability=prob;
                        }
                        abundances[bufferIndex] = prob;
                        masses[bufferIndex] = massToDate + mass1*(numberOfAtoms - i) + (mass2)*(i);
                        var list = new List<SimulatedIsotope>(si);
                        if (numberOfAtoms - i != 0)
                        {
                            list.Add(new SimulatedIsotope(_currentElement.RealIsotope(offset), _currentElement._index, numberOfAtoms - i));
                        }
                        if (i != 0)
                        {
                            list.Add(new SimulatedIsotope(_currentElement.RealIsotope(offset + 1), _currentElement._index, i));
                        }
                        //store list of isotopic distributions inside elists
                        _currentElement.Simulated[bufferIndex++] = list;
                    } else if (prob < lastNum) {
                        break; //transient state probabilities have started to decrease
                    }
                    lastNum = prob;
                    // Binomial step to i+1 atoms of the second isotope: multiply by a2/a1 and by
                    // (n-i)/(i+1).
                    remainder *= ratio*(numberOfAtoms - i)/(i + 1);
                    i++;
                }
            } else {
                //Optimization where the single isotope probability is high enough
                //we can simply multiple them together and calculate remaining
                //probability from A-1^Num - A^Num, since there are only two
                var remainder = probabilitySpace*a1N;
                var i = 0;
                while (i <= numberOfAtoms)
                {
                    if (remainder > limit)
                    {
                        if (remainder > _largestProbability)
                        {
                            _largestProbability = remainder;
                        }
                        abundances[bufferIndex] = remainder;
                        masses[bufferIndex] = massToDate + mass1*(numberOfAtoms - i) + (mass2)*(i);
                        var list = new List<SimulatedIsotope>(si);
                        if (numberOfAtoms - i != 0)
                        {
                            list.Add(new SimulatedIsotope(_currentElement.RealIsotope(offset), _currentElement._index, numberOfAtoms - i));
                        }
                        if (i != 0)
                        {
                            list.Add(new SimulatedIsotope(_currentElement.RealIsotope(offset + 1), _currentElement._index, i));
                        }
                        _currentElement.Simulated[bufferIndex++] = list;
                    } else if (remainder < lastNum) {
                        break; //transient state probabilities have started to decrease
                    }
                    lastNum = remainder;
                    remainder *= ratio*(numberOfAtoms - i)/(i + 1);
                    i++;
                }
            }

            // Adds the number of entries written here to the count the caller sees.
            c._tableElementsAllocated += (bufferIndex - tableStarts);
        }

        //It just needs to dig down into the last two as quickly as possible
        //strore instance data
        private void CalcTwoIsotopeDistFast(
                double probabilitySpace, double massToDate, int numberOfAtoms,
                int offset)
        {
            //instead of inside loop
            var c = _currentElement;
            // Same terms, order and stop rules as CalcTwoIsotopeDist, storing abundance and mass
            // only.
            var isotopeAbundances = c._isotopeAbundances;
            var isotopeMasses = c._isotopeMasses;
            var abundance1 = isotopeAbundances[offset]; //short cuts
            var abundance2 = isotopeAbundances[offset + 1];
            var mass1 = isotopeMasses[offset];
            var mass2 = isotopeMasses[offset + 1];
            var bufferIndex = c._tableElementsAllocated;
            var ratio = abundance2/abundance1;

            var abundances = c._abundances;
            var masses = c._masses;
            var tableStarts = bufferIndex;
            var lastNum = -1d;
            var limit = _lowLimit;
            var i = 0;
            var a1N = System.Math.Pow(abundance1, numberOfAtoms);
            if (a1N < VerySmall) {
                var halfEvenNumber = numberOfAtoms/2;
                var baseA = System.Math.Pow(abundance1, halfEvenNumber);
                var amplifier = (halfEvenNumber + halfEvenNumber == numberOfAtoms)
                    ? baseA
                    : baseA*abundance1;
                var remainder = probabilitySpace*baseA;
                while (i <= numberOfAtoms)
                {
                    var prob = remainder*amplifier;
                    if (prob > limit)
                    {
                        if (prob>_largestProbability) {
                            _largestProbability=prob;
                        }
                        abundances[bufferIndex] = prob;
                        masses[bufferIndex] = massToDate + mass1*(numberOfAtoms - i) + (mass2)*(i);
                        bufferIndex++;
                    } else if (prob < lastNum) {
                        break; //transient state probabilities have started to decrease
                    }
                    lastNum = prob;
                    remainder *= ratio*(numberOfAtoms - i)/(i + 1);
                    i++;
                }

            } else {
                var remainder = probabilitySpace*a1N;
                while (i <= numberOfAtoms)
                {
                    if (remainder > limit)
                    {
                        if (remainder > _largestProbability)
                        {
                            _largestProbability = remainder;
                        }
                        abundances[bufferIndex] = remainder;
                        masses[bufferIndex] = massToDate + mass1*(numberOfAtoms - i) + (mass2)*(i);
                        bufferIndex++;
                    } else if (remainder < lastNum) {
                        break; //transient state probabilities have started to decrease
                    }
                    lastNum = remainder;
                    remainder *= ratio*(numberOfAtoms - i)/(i + 1);
                    i++;
                }
            }

            c._tableElementsAllocated += (bufferIndex - tableStarts);
        }

        //NO mass calc routine
        //strore instance data
        private void CalcTwoIsotopeDistCountOnly(
                double probabilitySpace, int numberOfAtoms, int offset)
        {
            //instead of inside loop
            var tmpo = _currentElement;
            // Counts the terms the two storing routines would write, using the same start value,
            // step and stop rules, and adds the tally to the node's counter.
            var isotopeAbundances = tmpo._isotopeAbundances;
            var abundance1 = isotopeAbundances[offset]; //short cuts

            var abundance2 = isotopeAbundances[offset + 1];
            var ratio = abundance2/abundance1;

            //Calculated values
            var limit = _lowLimit;
            var lastNum = -1d;
            var tableCount = 0;
            var c = 0; //number of atoms 
            var a1N = System.Math.Pow(abundance1, numberOfAtoms);

            if (a1N < VerySmall)
            {
                //unroll the nature surrounding the middle (with decreases to 1/2 in both directions) 
                var halfEvenNumber = numberOfAtoms/2;
                var baseA = System.Math.Pow(abundance1, halfEvenNumber);
                var amplifier = (halfEvenNumber + halfEvenNumber == numberOfAtoms)
                    ? baseA
                    : baseA*abundance1;
                var remainder = probabilitySpace*baseA;
                while (c <= numberOfAtoms)
                {
                    var prob = remainder*amplifier;
                    if (prob > limit)
                    {
                        tableCount++;
                    } else if (prob < lastNum) {
                        break; //transient state probabilities have started to decrease
                    }
                    lastNum = prob;
                    remainder *= ratio*(numberOfAtoms - c)/(c + 1);
                    c++;
                }
            } else
            {
                //Optimization where the single isotope probability is high enough
                //we can simply multiple them together and calculate remaining
                //probability from A-1^Num - A^Num
                var remainder = probabilitySpace*a1N;
                while (c <= numberOfAtoms)
                {
                    if (remainder > limit)
                    {
                        tableCount++;
                    } else if (remainder < lastNum) {
                        break; //transient state probabilities have started to decrease
                    }
                    lastNum = remainder;
                    remainder *= ratio*(numberOfAtoms - c)/(c + 1);
                    c++;
                }
            }

            tmpo._tableElementsAllocated += tableCount;
        }
    }
}
