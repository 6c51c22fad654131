/*
 * Finds isotope patterns in a centroided peak list by repeatedly taking the most intense unflagged
 * peak and asking a Composition which element composition and charge best explains the peaks just
 * above it. The public entry points turn a scan or generic peak inputs into IsotopePatternPeak
 * objects. A shared loop then sets composition parameters, clears old flags, and tries each
 * candidate at every charge from Settings.ChargeHigh down to ChargeLow. The winning result flags
 * the start peak and its matched daughter peaks so later rounds skip them, while a failed
 * candidate is flagged NotInPattern. The _composition field holds per-search state, so concurrent
 * searches on one instance share and overwrite it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data;
using System.IO;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Settings comes from IsotopePatternBase and is read again on each search, so changes to it
    /// take effect at the next call.
    /// </summary>
    public class IsotopePatternFinder : IsotopePatternBase
    {
        private readonly IElementTable _elementTable;            // Uses.  Doesn't own.
        /// <summary>
        /// Built by ConfigureElements and null until then; SetCompositionElements passes it to the
        /// composition.
        /// </summary>
        private List<ElementWithIsotopes> _elementsWithIsotopes; // Owns.

        /// <summary>
        /// The overload that takes a Composition swaps this field out for the length of that search
        /// and then puts it back.
        /// </summary>
        private Composition _composition;

        /// <summary>
        /// When true, which is the constructor default, a candidate at a later charge replaces the
        /// best only if it also has strictly more matched packets; when false, a lower spectral
        /// distance is enough.
        /// </summary>
        public bool PreferLongerPatterns { get; set; }
        private static PeaksInRange FindPeaksInRange(List<IsotopePatternPeak> peaks, int firstPeakIndex, int lastIdx,
            int absoluteCharge)
        {
            // The window also reaches one peak width below the start peak, e.g. at charge 2 and
            // mass 500.0 it spans 499.5 to 505.0.
            double low = peaks[firstPeakIndex].Mass - 1.0 / absoluteCharge;

            // The search range is about 10 times the peak width starting
            // at the peak and then into the direction of higher masses.
            // The peak width is 1.0 divided by the charge.

            double high = peaks[firstPeakIndex].Mass + 10.0 / absoluteCharge;
            // Index bounds are inclusive, and the arrays are copied from exactly that slice;
            // StartIdx and EndIdx later bound the daughter search in FlagPattern.
            Tuple<int, int> foundIndexRange = FindIndexRange(peaks, firstPeakIndex, lastIdx, low, high);
            Tuple<double[], double[]> labelsInRange = CopySlicedScan(peaks, foundIndexRange);
            PeaksInRange inRange = new PeaksInRange
            {
                StartIdx = foundIndexRange.Item1,
                EndIdx = foundIndexRange.Item2,
                Masses = labelsInRange.Item1,
                Intensities = labelsInRange.Item2
            };
            return inRange;
        }

        /// <summary>
        /// One charge's search window: inclusive peak indices plus copies of their masses and
        /// intensities, which are handed to the composition.
        /// </summary>
        private struct PeaksInRange
        {
            public int StartIdx;
            public int EndIdx;
            public double[] Masses;
            public double[] Intensities;
        };

        /// <summary>
        /// Walks outward from the start peak and relies on peaks sorted by ascending mass. The
        /// lower walk stops at the first peak at or below lowMass, which is then included, or at
        /// index 0. The upper walk stops at the first peak at or above highMass, or at lastIndex.
        /// Item1 holds the lower index.
        /// </summary>
        private static Tuple<int, int> FindIndexRange(List<IsotopePatternPeak> peaks, int firstPeakIndex, int lastIndex,
            double lowMass, double highMass)
        {
            int startIdx = firstPeakIndex;
            while (peaks[startIdx].Mass > lowMass && startIdx > 0) startIdx--;

            // endIdx keeps the lower bound, and startIdx is reused for the upward walk.
            int endIdx = startIdx;
            startIdx = firstPeakIndex;
            while (peaks[startIdx].Mass < highMass && startIdx < lastIndex) startIdx++;

            return new Tuple<int, int>(endIdx, startIdx);
        }

        private static Tuple<double[], double[]> CopySlicedScan(List<IsotopePatternPeak> peaks,
            Tuple<int, int> foundIndexRange)
        {
            int startIdx = foundIndexRange.Item1;
            int endIdx = foundIndexRange.Item2;
            // Both ends are inclusive, so indices 3 to 7 give five entries.
            int length = endIdx - startIdx + 1;
            double[] masses = new double[length];
            double[] intensities = new double[length];
            int counter = 0;
            for (int idx = startIdx; idx <= endIdx; idx++)
            {
                masses[counter] = peaks[idx].Mass;
                intensities[counter] = peaks[idx].Intensity;
                counter++;
            }
            return new Tuple<double[], double[]>(masses, intensities);
        }

        /// <summary>
        /// A packet with a positive PacketMode counts as missed; UpdateBestResult subtracts this
        /// count from NumberPackets to get the pattern size.
        /// </summary>
        private static int NumberOfIsotopePacketsMissed(SdSpectrumDistanceDetails detailsForComposition)
        {
            int missedPackets = 0;
            for (int i = 0; i < detailsForComposition.NumberPackets; ++i)
            {
                if (detailsForComposition.PacketMode(i) > 0) missedPackets++;
            }
            return missedPackets;
        }

        /// <summary>
        /// Count is left as an all-zero array. NominalMass rounds the monoisotopic mass to the
        /// nearest integer, e.g. 31.97 becomes 32.
        /// </summary>
        private static ElementWithIsotopes FillElementDetails(ElementList myElement, IElementQuantities element)
        {
            ElementWithIsotopes result = new ElementWithIsotopes(element);
            int numberOfIsotopes = myElement.NumberOfIsotopes;
            double[] abundance = new double[numberOfIsotopes];
            double[] mass = new double[numberOfIsotopes];
            int[] count = new int[numberOfIsotopes];
            for (int j = 0; j < numberOfIsotopes; ++j)
            {
                abundance[j] = myElement.GetIsotopeAbundance(j);
                mass[j] = myElement.GetIsotopeMass(j);
            }

            result.Abundance = abundance;
            result.ExactMass = mass;
            result.Count = count;
            result.NominalMass = (int)(myElement.MonoisotopicMass + 0.5);

            return result;
        }

        /// <summary>
        /// Every search starts from cleared flags, except the Excluded flag set from the
        /// intensity threshold when peaks were built, which is kept.
        /// </summary>
        private static void ClearFlags(IEnumerable<IsotopePatternPeak> peaks)
        {
            foreach (var peak in peaks)
            {
                // Masking with Excluded alone drops StartOfPattern, PartOfPattern and NotInPattern
                // from an earlier search, so IndexOfMax can pick those peaks again.
                peak.Flags &= PatternFlags.Excluded;
            }
        }

        /// <summary>
        /// Each packet with PacketMode 0 adds its observed mass, theoretical minus delta, in packet
        /// order. FlagPattern then looks for peaks at these masses.
        /// </summary>
        private static double[] FindBestMasses(SdSpectrumDistanceDetails detailsForComposition, int bestPatternSize)
        {
            double[] bestMasses = new double[bestPatternSize];
            int ctr = 0;
            int numberPackets = detailsForComposition.NumberPackets;
            for (int i = 0; i < numberPackets; ++i)
            {
                if (detailsForComposition.PacketMode(i) == 0)
                {
                    bestMasses[ctr] = detailsForComposition.TheoreticalMass(i) - detailsForComposition.DeltaMass(i);
                    ctr++;
                }
            }
            return bestMasses;
        }
        /// <summary>
        /// Returns the most intense peak that is not Excluded and not flagged by a search, or -1
        /// when none is left, which ends the loop in FindNumberOfMatchingPatterns. Because max
        /// starts at 0, a peak with zero or negative intensity is never chosen.
        /// </summary>
        private int IndexOfMax(List<IsotopePatternPeak> peaks)
        {
            double max = 0.0;
            int index = -1;
            for (int i = 0; i < peaks.Count; ++i)
            {
                var label = peaks[i];
                // The break assumes ascending mass order: once a peak is past SearchRangeEnd, no
                // later peak can be in range.
                if (RestrictSearchRange)
                {
                    if (label.Mass < SearchRangeStart) continue;
                    if (label.Mass > SearchRangeEnd) break;
                }
                if ((label.Flags &
                     (PatternFlags.Excluded | PatternFlags.StartOfPattern | PatternFlags.PartOfPattern |
                      PatternFlags.NotInPattern)) != 0) continue;
                if (label.Intensity > max)
                {
                    max = label.Intensity;
                    index = i;
                }
            }
            return index;
        }


        /// <summary>
        /// Limits which peaks may start a pattern. The window built in FindPeaksInRange ignores
        /// this range, so daughters can lie outside it.
        /// </summary>
        public bool RestrictSearchRange { get; set; }
        public double SearchRangeStart { get; set; }
        public double SearchRangeEnd { get; set; }

        /// <summary>
        /// The composition gets its element list only through ConfigureElements, not here.
        /// </summary>
        public IsotopePatternFinder(IElementTable elementTable)
        {
            if (elementTable == null)
            {
                throw new ArgumentNullException("elementTable");
            }
            _elementTable = elementTable;
            _composition = new Composition();
            PreferLongerPatterns = true;
        }

        /// <summary>
        /// The field is assigned only after FindElements returns, so a null entry or an unknown
        /// mnemonic throws and leaves the previous list in place.
        /// </summary>
        public void ConfigureElements(IEnumerable<IElementQuantities> elements)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }
            _elementsWithIsotopes = FindElements(elements);
            SetCompositionElements();
        }

        /// <summary>
        /// Writes into Settings.RdbLimit and sets both IsRel flags to the same value. Only the
        /// relative pair or only the absolute pair is overwritten; the other pair keeps its earlier
        /// values. The composition sees the change when SetCompositionParameters next clones these
        /// limits.
        /// </summary>
        public void SetRdbLimits(bool rdbIsRelative, double rdbLow, double rdbHigh)
        {
            RDBLimit settingsRdbLimit = Settings.RdbLimit;
            settingsRdbLimit.RDBHighIsRel = settingsRdbLimit.RDBLowIsRel = rdbIsRelative;
            if (rdbIsRelative)
            {
                settingsRdbLimit.RDBLowRel = rdbLow;
                settingsRdbLimit.RDBHighRel = rdbHigh;
            }
            else
            {
                settingsRdbLimit.RDBLow = rdbLow;
                settingsRdbLimit.RDBHigh = rdbHigh;
            }
        }

        private void SetCompositionElements()
        {
            _composition.SetElements(_elementsWithIsotopes, _elementTable);
        }

        /// <summary>
        /// Keeps input order, and the first null or unknown entry throws.
        /// </summary>
        private List<ElementWithIsotopes> FindElements(IEnumerable<IElementQuantities> elements)
        {
            List<ElementWithIsotopes> result = new List<ElementWithIsotopes>();
            foreach (IElementQuantities iter in elements)
            {
                if (iter == null)
                {
                    throw new InvalidDataException("Element list contains a null element");
                }

                ElementList myElement = GetElementForMnemonic(iter.Mnemonic);
                if (myElement != null)
                {
                    ElementWithIsotopes fillElementDetails = FillElementDetails(myElement, iter);
                    result.Add(fillElementDetails);
                }
                else
                {
                    throw new InvalidDataException("Element list contains an unknown element: " + iter.Mnemonic);
                }
            }
            return result;
        }

        /// <summary>
        /// A new FormulaParser is built for each lookup; FindElements reports a null result as an
        /// unknown element.
        /// </summary>
        private ElementList GetElementForMnemonic(string mnemonic)
        {
            if (mnemonic == null)
            {
                throw new ArgumentNullException("mnemonic");
            }
            FormulaParser formulaParser = new FormulaParser(_elementTable);
            return formulaParser.DevelopElementStructuresFromString(mnemonic);
        }

        /// <summary>
        /// When percentageThreshold is true, ConvertScanToPeaks treats the threshold as a
        /// percentage of base peak intensity, e.g. 5 with a base peak of 2e6 excludes peaks under
        /// 1e5. The returned Peaks list is the same list the search annotated.
        /// </summary>
        public IsotopePatternSearchResult FindIsotopePatterns(CentroidStream scan, double threshold, bool percentageThreshold)
        {
            if (scan == null)
            {
                throw new ArgumentNullException("scan");
            }
            var peaks = IsotopePatternPeak.ConvertScanToPeaks(scan, threshold, percentageThreshold);
            var matchesFound = FindIsotopePatterns(peaks);
            return new IsotopePatternSearchResult {PatternsFound = matchesFound, Peaks = peaks};
        }

        /// <summary>
        /// Peaks below the absolute threshold start as Excluded, so with the default of 0 only
        /// negative intensities are excluded. LabelIndex numbers peaks in input order.
        /// </summary>
        public PeaksAndCount FindIsotopePatterns(IEnumerable<IPatternInput> peaks, double threshold = 0)
        {
            if (peaks == null)
            {
                throw new ArgumentNullException("peaks");
            }
            var returnedPeaks = new List<IsotopePatternPeak>();
            int labelCounter = 0;
            foreach (var peak in peaks)
            {
                returnedPeaks.Add(new IsotopePatternPeak
                {
                    ResultList = null,
                    Flags = peak.Intensity >= threshold ? 0 : PatternFlags.Excluded,
                    Intensity = peak.Intensity,
                    Mass = peak.Mass,
                    Noise = peak.Noise,
                    PatternStart = 0,
                    Resolution = peak.Resolution,
                    LabelIndex = labelCounter++
                });
            }
            int matchesFound = FindIsotopePatterns(returnedPeaks);
            return new PeaksAndCount {PatternsFound = matchesFound, Peaks = new ReadOnlyCollection<IsotopePatternPeak>(returnedPeaks)};
        }

        /// <summary>
        /// An empty list returns 0 before any composition setup. Otherwise the steps run in a fixed
        /// order: parameters from Settings, flag reset, search loop, then Simulation.ClearCaches.
        /// </summary>
        public override int FindIsotopePatterns(List<IsotopePatternPeak> peaks)
        {
            if (peaks == null)
            {
                throw new ArgumentNullException("peaks");
            }

            if (peaks.Count <= 0) return 0;

            SetCompositionParameters();
            ClearFlags(peaks);

            int numberOfPatterns = FindNumberOfMatchingPatterns(peaks);

            Simulation.ClearCaches();

            return numberOfPatterns;
        }

        /// <summary>
        /// Uses the caller's Composition without SetCompositionParameters, so the caller's
        /// parameters apply. The null check on the composition comes after the empty check, so an
        /// empty list with a null composition returns 0.
        /// </summary>
        public int FindIsotopePatterns(List<IsotopePatternPeak> peaks, Composition spectralDistanceCompositionOptions)
        {
            if (peaks == null)
            {
                throw new ArgumentNullException("peaks");
            }
            if (peaks.Count <= 0) return 0;
            if (spectralDistanceCompositionOptions == null)
            {
                throw new ArgumentNullException("spectralDistanceCompositionOptions");
            }
            // The field is swapped because every helper reads _composition; it is restored after
            // the caches are cleared.
            var compositionOriginal = _composition;
            _composition = spectralDistanceCompositionOptions;

            ClearFlags(peaks);

            int numberOfPatterns = FindNumberOfMatchingPatterns(peaks);

            Simulation.ClearCaches();

            _composition = compositionOriginal;

            return numberOfPatterns;
        }

        /// <summary>
        /// Each IsPattern call flags the chosen peak as StartOfPattern or NotInPattern, so
        /// IndexOfMax never returns it again and the loop ends. Peaks are therefore tried in
        /// falling intensity order, and a strong pattern claims its daughters before weaker peaks
        /// are tried.
        /// </summary>
        private int FindNumberOfMatchingPatterns(List<IsotopePatternPeak> peaks)
        {
            int numberOfPatterns = 0;
            int firstPeakPatternIndex;

            while ((firstPeakPatternIndex = IndexOfMax(peaks)) >= 0)
            {
                if (IsPattern(peaks, firstPeakPatternIndex)) numberOfPatterns++;
            }
            return numberOfPatterns;
        }

        /// <summary>
        /// Best candidate across charges for one start peak; Masses holds the observed masses of
        /// matched packets.
        /// </summary>
        private struct BestResult
        {
            public double Distance;
            public int PatternSize;
            public int Charge;
            public int StartIndex;
            public int EndIndex;
            public double[] Masses;
        };


        private bool IsPattern(List<IsotopePatternPeak> peaks, int firstPeakIndex)
        {
            int lastIndex = peaks.Count - 1;
            // Distance starts at 1.0, so only results with a spectral distance below 1.0 can be
            // accepted; PatternSize starts at 0.
            BestResult best = new BestResult {Distance = 1.0};

            bool result = FindPatternsForAllCharges(peaks, firstPeakIndex, lastIndex, ref best);

            if (result)
            {
                FlagPattern(peaks, firstPeakIndex, best);
            }
            else
            {
                peaks[firstPeakIndex].Flags |= PatternFlags.NotInPattern;
            }
            return result;
        }

        /// <summary>
        /// Once foundPattern is true it stays true, because UpdateBestResult only ever sets it. If
        /// ChargeLow exceeds ChargeHigh, no charge is tried and the peak is marked NotInPattern.
        /// </summary>
        private bool FindPatternsForAllCharges(List<IsotopePatternPeak> peaks, int firstPeakIndex, int lastPeakIndex, ref BestResult best)
        {
            bool foundPattern = false;

            int chargeLow = Settings.ChargeLow;
            int chargeHigh = Settings.ChargeHigh;

            for (int absoluteCharge = chargeHigh; absoluteCharge >= chargeLow; absoluteCharge--)
            {
                foundPattern = FindPatternForCharge(peaks, firstPeakIndex, lastPeakIndex, absoluteCharge, foundPattern, ref best);
            }
            return foundPattern;
        }

        private bool FindPatternForCharge(List<IsotopePatternPeak> peaks, int firstPeakIndex, int lastIndex,
            int absoluteCharge, bool foundPattern, ref BestResult best)
        {
            // The window depends on charge, so it is rebuilt for each charge.
            PeaksInRange inRange = FindPeaksInRange(peaks, firstPeakIndex, lastIndex, absoluteCharge);

            int charge = FindPossibleIsotopePatterns(peaks, firstPeakIndex, absoluteCharge, inRange);

            var results = _composition.ResultList;
            // If this charge yields no composition, the best result and the flag stay as they
            // were.
            if (results.Count == 0) return foundPattern;

            // Only the first entry of the result list is compared against the best so far.
            CompositionResult bestCompositionResult = results.First.Value;

            foundPattern = UpdateBestResult(peaks, firstPeakIndex, bestCompositionResult, ref best, charge, inRange,
                foundPattern);

            return foundPattern;
        }

        private int FindPossibleIsotopePatterns(List<IsotopePatternPeak> peaks, int firstPeakIndex, int absoluteCharge,
            PeaksInRange inRange)
        {
            // The sign of charge follows polarity, while absoluteCharge stays positive for the
            // mass and window arithmetic.
            int charge = Settings.Polarity == Polarity.Positive ? absoluteCharge : -absoluteCharge;

            SetCompositionChargeAndResolution(peaks[firstPeakIndex].Resolution, charge);

            // m/z times charge, e.g. 600.3 at charge 2 gives 1200.6, selects the dynamic range
            // limit.
            double singlyChargedMass = peaks[firstPeakIndex].Mass * absoluteCharge;
            SetupOptimizations(singlyChargedMass);

            _composition.CalculateSpectralDistance(peaks[firstPeakIndex].Mass, peaks[firstPeakIndex].Intensity,
                peaks[firstPeakIndex].Noise, inRange.Masses, inRange.Intensities, 0);

            return charge;
        }

        /// <summary>
        /// A resolution of zero or below, such as input without resolution data, falls back to
        /// Settings.Resolution.
        /// </summary>
        private void SetCompositionChargeAndResolution(int peakResolution, int charge)
        {
            _composition.Charge = charge;
            if (peakResolution <= 0)
            {
                peakResolution = Settings.Resolution;
            }
            _composition.SdResolutionForSimulation = peakResolution;
        }

        /// <summary>
        /// A candidate must beat the current distance and have at least MinimumNumberOfIsotopes
        /// matched packets. With PreferLongerPatterns it also needs more packets than the best.
        /// Example: the best is 0.2 with 4 packets at charge 3, then 0.1 with 4 packets arrives at
        /// charge 2. It is rejected when PreferLongerPatterns is true and accepted when false.
        /// </summary>
        private bool UpdateBestResult(List<IsotopePatternPeak> peaks, int firstPeakIndex, CompositionResult bestCompositionResult,
            ref BestResult best, int charge, PeaksInRange inRange, bool foundPattern)
        {
            int startIdx = inRange.StartIdx;
            int endIdx = inRange.EndIdx;

            if (bestCompositionResult.SpectralDistance < best.Distance)
            {
                SdSpectrumDistanceDetails detailsForComposition =
                    _composition.SdGetDetailsForComposition(bestCompositionResult.Formula, 0.0);
                int missedPackets = NumberOfIsotopePacketsMissed(detailsForComposition);
                int numberPackets = detailsForComposition.NumberPackets;
                int patternSize = numberPackets - missedPackets;

                bool isBetter =
                    patternSize >= Settings.MinimumNumberOfIsotopes
                    && (!PreferLongerPatterns || patternSize > best.PatternSize);

                if (isBetter)
                {
                    foundPattern = true;
                    best.Distance = bestCompositionResult.SpectralDistance;
                    best.PatternSize = patternSize;
                    best.Charge = charge;
                    best.StartIndex = startIdx;
                    best.EndIndex = endIdx;
                    best.Masses = FindBestMasses(detailsForComposition, best.PatternSize);
                    // Stores a snapshot of the whole result list on the start peak; a later,
                    // better charge overwrites it.
                    peaks[firstPeakIndex].ResultList = new ReadOnlyCollection<CompositionResult>(_composition.ResultList.ToArray());
                }
            }
            return foundPattern;
        }

        /// <summary>
        /// Masses[0] is skipped because the start peak is flagged directly. For each later mass,
        /// every peak in the window within 1e-6 of it becomes a daughter, so one mass can match
        /// more than one peak.
        /// </summary>
        private void FlagPattern(List<IsotopePatternPeak> peaks, int firstPeakPatternIndex, BestResult best)
        {
            IsotopePatternPeak label = peaks[firstPeakPatternIndex];
            label.Flags |= PatternFlags.StartOfPattern;
            label.PeakType = 0;
            label.MatchedCharge = best.Charge;

            List<int> daughterPeaks = new List<int>();

            double parentMass = label.Mass;

            for (int misses = best.Masses.Length, j = 1; j < misses; j++)
            {
                double mass = best.Masses[j];
                double low = mass - 1e-06;
                double high = mass + 1e-06;
                for (int i = best.StartIndex; i <= best.EndIndex; i++)
                {
                    if (peaks[i].Mass < low) continue;

                    if (peaks[i].Mass >= high) break;

                    {
                        var daughterLabel = peaks[i];
                        daughterLabel.Flags |= PatternFlags.PartOfPattern;
                        // The mass offset times charge, rounded, e.g. charge 2 with parent 500.00
                        // and daughter 500.50 gives 1.5, truncated to 1.
                        daughterLabel.PeakType = (int) (best.Charge * (daughterLabel.Mass - parentMass) + 0.5);
                        daughterLabel.PatternStart = firstPeakPatternIndex;
                        daughterLabel.ParentMass = parentMass;
                        daughterPeaks.Add(i);
                        daughterLabel.MatchedCharge = best.Charge;
                    }
                }
            }

            label.DaughterPeaks = daughterPeaks;
        }

        /// <summary>
        /// The limit falls as mass rises. Below 500 it is 50000, and from 1000 up it is 1000. In
        /// between it is 5000 + (1000 - m) * 90, e.g. 750 gives 27500 and 500 gives 50000.
        /// </summary>
        private void SetupOptimizations(double singlyChargedMass)
        {
            if (singlyChargedMass >= 1000)
            {
                _composition.DynamicRangeLimit = 1000;
            }
            else if (singlyChargedMass < 500)
            {
                _composition.DynamicRangeLimit = 50000;
            }
            else
            {
                _composition.DynamicRangeLimit = 5000 + (1000 - singlyChargedMass) * 90;
            }

            // These constants are written again for every charge of every candidate.
            _composition.FastCentroidMode = true;
            _composition.PeakShapeCutoff = Settings.PeakShapeCutoff;

            _composition.UseParallelism = true;
            _composition.PowerSeriesOptimization = 31;
            _composition.UseBufferPooling = true;
            _composition.ElementIsotopeCutoffTableOptimization = true;
            _composition.WorkersToQueue = 20;

            _composition.ParallelSettings = Settings.CompositionParallelSettings;
        }

        /// <summary>
        /// Charge 1.0 is only a starting value, since FindPossibleIsotopePatterns sets the real
        /// charge for each attempt. The RDB limits are a Clone of Settings.RdbLimit, not the shared
        /// object.
        /// </summary>
        private void SetCompositionParameters()
        {
            _composition.Charge = 1.0;
            _composition.KeepBest = 500;

            _composition.MassTolerance = Settings.MassTolerance;
            _composition.NitrogenRuleUsed = Settings.NitrogenRule;
            _composition.RDBLimits = Settings.RdbLimit.Clone() as RDBLimit;
            _composition.SdResolutionForSimulation = Settings.Resolution;

            ConfigureSpectralDistance();
        }

        /// <summary>
        /// AutomaticDynamicRange is on only when DynamicRangeMethod is Noise. The expected mass
        /// error reuses the numeric value of MassTolerance, which is 3 under the default settings.
        /// </summary>
        private void ConfigureSpectralDistance()
        {
            _composition.SdAbsoluteIntensityErrors = true;
            _composition.SdAbundanceData = _elementTable;
            _composition.SdAbundanceWeightedIntensityError = true;
            _composition.SdAbundanceWeightedMassError = true;
            _composition.SdAutomaticIntensityThreshold = true;
            _composition.SdCentroidAlgorithm = CentroidAlgorithm.FastHybridLfct;
            _composition.SdExpectedIntensityErrorStddev = Settings.ExpectedIntensityErrorPercent;
            _composition.SdExpectedMassErrorStddev = Settings.MassTolerance.Value;
            _composition.SdMissingPacketPenaltyMode = Settings.MissingPacketPenalty;
            _composition.SdNormalizationMode = PatternNormalizationMode.LargestPeak;
            _composition.UseCarbonHydrogenNitrogenAlgorithm = true;
            _composition.AutomaticDynamicRange = Settings.DynamicRangeMethod == DynamicRangeMethod.Noise;
        }

    }
}
