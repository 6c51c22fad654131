/*
 * Finds targeted neutral masses in a spectrum and corrects deconvolution results whose charges
 * should be multiplied by a whole number. The public Targeted entry points first call
 * FormPeaksFromSpectrum, which cuts the spectrum to an m/z range, removes noise and forms peaks,
 * and then pass those peaks to a search routine. LookForSpecificMasses reruns runIntensePeakFaster
 * around the strongest charge states of each target mass. The harmonic checks score how many peaks
 * or charge states of a result are unexpectedly weak. They then test whether peaks that fit a
 * doubled or n-fold charge exist in the raw spectrum, and they rewrite the result's charges and
 * mass when enough of those peaks are found.
 */
#nullable disable
using Welveza.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.SpectralProcessing
{
    public partial class DeconEma : IAnalysisToInferMass
    {
        #region Private Methods

        /// <summary>
        /// For each target mass, takes its topNCharges most intense charge states and locates the
        /// peak nearest each one's most abundant m/z. It then runs runIntensePeakFaster from peaks
        /// within massToleranceForMatchingMass, searching downward first and then upward. The first
        /// result with at least three peaks whose AverageMass matches the target is converted and
        /// added, and the search for that target stops. Each target therefore adds at most one
        /// mass, unmatched targets add none, and the returned list is not aligned one-to-one with
        /// the input.
        /// </summary>
        private static List<IInferredNeutralMass> LookForSpecificMasses(List<IInferredNeutralMass> deconMasses, MSPeakCollection? peakCollection, DeconParameters? deconParameters, Tolerance? massToleranceForMatchingMass, int topNCharges)
        {
            // Without peaks nothing can be matched, so an empty list is returned rather than null.
            if (peakCollection == null || !peakCollection.Any())
            {
                return new List<IInferredNeutralMass>();
            }
            // The ppm tolerance, charge range and summed-intensity flag are read once and shared
            // by every runIntensePeakFaster call below.
            var peakTolerancePPM = Convert.ToDouble(deconParameters.GetParameter(DeconParameters.PeakTolerancePPM));
            var massToleranceForFindingMinMax = Tolerance.Create(0.7, MassUnit.Mass);

            var minm = deconParameters.GetParameter<int>(DeconParameters.MinimumCharge);
            var maxm = deconParameters.GetParameter<int>(DeconParameters.MaximumCharge);

            var useSummed = deconParameters.GetParameter<bool>(DeconParameters.UseSummmedIntensity);

            List<IInferredNeutralMass> deconvolutedMasses = new List<IInferredNeutralMass>();
            foreach (var targetMass in deconMasses)
            {
                // foundIt is reset for each target. Once it is true, it breaks out of the result,
                // seed and charge-state loops in turn.
                var foundIt = false;
                // Charge states are tried from most to least intense, so the strongest evidence
                // for a target is searched first. With the default of 5, a target with 12 charge
                // states tries only its 5 brightest.
                foreach (var chargeState in targetMass.ChargeStates.OrderByDescending(x => x.Intensity).Take(topNCharges))
                {
                    // A charge state without a most abundant m/z gives no anchor in the spectrum
                    // and is skipped.
                    if (chargeState.MostAbundantMz != null)
                    {
                        var mostAbundantMass = chargeState.MostAbundantMz.Value;
                        var thisChargePeak = new MSPeak(mostAbundantMass, chargeState.Intensity, 0, null, "");

                        // The index of the peak closest to the most abundant m/z becomes the
                        // starting point of both directional searches.
                        var allMzs = peakCollection.Select(x => x.Mz).ToArray()
                            .BinarySearchClosestOrEqualValue(mostAbundantMass);

                        // startSpectrumIndex keeps a copy of the index because allMzs is passed by
                        // ref to the downward search. The upward search therefore starts from the
                        // position found by the binary search, whatever the downward call does to
                        // allMzs.
                        var startSpectrumIndex = allMzs;

                        // An index outside the collection means there is no usable closest peak,
                        // so this charge state is skipped and the next one is tried.
                        if (startSpectrumIndex > peakCollection.Count || startSpectrumIndex < 0)
                        {
                            //DIDNT FIND ANYTHING;
                            continue;
                        }

                        // Peaks within tolerance below the anchor are tried first. Each one seeds
                        // a new deconvolution that starts at this charge state's charge, bounded
                        // by the minimum and maximum charge parameters.
                        var downstreamMzs = peakCollection.FindAllWithinMassToleranceDown(
                            mostAbundantMass,
                            massToleranceForMatchingMass, ref allMzs);

                        foreach (var downstreamMz in downstreamMzs)
                        {
                            // A new DeconResultCollection per seed keeps the results of one seed
                            // separate from the next.
                            var dr = new DeconResultCollection();
                            dr = runIntensePeakFaster(chargeState.Charge, minm, chargeState.Charge,
                                maxm,
                                peakTolerancePPM, downstreamMz, peakCollection, dr, 0, useSummed);

                            if (dr.Any())
                            {
                                foreach (var dm in dr)
                                {
                                    // A result with fewer than three peaks is too short a charge
                                    // series to accept as a match.
                                    if (dm.PeakList.Count >= 3)
                                    {
                                        // Only a return of 0 from IsWithinTolerance counts as the
                                        // result's average mass matching the target mass.
                                        var toleranceTarget = massToleranceForMatchingMass.IsWithinTolerance(dm.AverageMass, targetMass.Mass);
                                        if (toleranceTarget == 0)
                                        {
                                            foundIt = true;
                                            // This break stops scanning the results. The foundIt
                                            // checks below then leave the seed loop and the
                                            // charge-state loop.
                                            deconvolutedMasses.Add(CreateInferredMass(dm));
                                            break;
                                        }
                                    }
                                }
                            }

                            if (foundIt)
                            {
                                break;
                            }
                        }

                        // A downward match ends this target before the upward search runs, so
                        // downward hits take precedence.
                        if (foundIt)
                        {
                            break;
                        }

                        // The upward search repeats the same seeding and matching rules, starting
                        // from the unmoved startSpectrumIndex.
                        var upstreamMzs = peakCollection.FindAllWithinMassTolerance(
                            mostAbundantMass,
                            massToleranceForMatchingMass, ref startSpectrumIndex);

                        foreach (var upstreamMz in upstreamMzs)
                        {
                            var ud = new DeconResultCollection();
                            ud = runIntensePeakFaster(chargeState.Charge, minm, chargeState.Charge,
                                maxm,
                                peakTolerancePPM, upstreamMz, peakCollection, ud, 0, useSummed);

                            if (ud.Any())
                            {
                                foreach (var dm in ud)
                                {
                                    if (dm.PeakList.Count >= 3)
                                    {
                                        var toleranceTarget =
                                            massToleranceForMatchingMass.IsWithinTolerance(dm.AverageMass,
                                                targetMass.Mass);
                                        if (toleranceTarget == 0)
                                        {

                                            deconvolutedMasses.Add(CreateInferredMass(dm));
                                            foundIt = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (foundIt)
                            {
                                break;
                            }
                        }
                    }

                    if (foundIt)
                    {
                        break;
                    }
                }
            }

            return deconvolutedMasses;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Forms peaks for the m/z window and passes them, with returnAllMasses unchanged, to
        /// LookForAdditionalMassesAroundFoundMasses.
        /// </summary>
        public static List<IInferredNeutralMass> TargetedDeconToLookForSimilarMasses(List<IInferredNeutralMass> targetMasses, DeconParameters deconParameters, Welveza.MassSpectrometry.IMzSpectrum spectrum, double startMZ, double endMZ, bool returnAllMasses)
        {
            MSPeakCollection peakCollection = FormPeaksFromSpectrum(deconParameters, spectrum, startMZ, endMZ);
            return LookForAdditionalMassesAroundFoundMasses(targetMasses, peakCollection, deconParameters, returnAllMasses);
        }

        /// <summary>
        /// Uses the same peak forming as the other entry points. The modification masses and
        /// returnAllMasses go through unchanged to LookForModificationsAroundFoundMasses.
        /// </summary>
        public static List<IInferredNeutralMass> TargetedDeconToLookForModsOfTargetMasses(List<IInferredNeutralMass> targetMasses, List<double> modificationsToConsider, DeconParameters deconParameters, Welveza.MassSpectrometry.IMzSpectrum spectrum, double startMZ, double endMZ, bool returnAllMasses)
        {
            MSPeakCollection peakCollection = FormPeaksFromSpectrum(deconParameters, spectrum, startMZ, endMZ);
            return LookForModificationsAroundFoundMasses(targetMasses, peakCollection, modificationsToConsider, deconParameters, returnAllMasses);
        }

        /// <summary>
        /// When no tolerance is given, 2.2 in mass units is used both to pick seed peaks and to
        /// accept a deconvoluted mass. topNCharges defaults to the five most intense charge states
        /// per target.
        /// </summary>
        public static List<IInferredNeutralMass> TargetedDeconToLookForTargetMasses(List<IInferredNeutralMass> targetMasses, DeconParameters deconParameters, Welveza.MassSpectrometry.IMzSpectrum spectrum, double startMZ, double endMZ, Tolerance massToleranceForMatchingMass = null, int topNCharges = 5)
        {
            MSPeakCollection peakCollection = FormPeaksFromSpectrum(deconParameters, spectrum, startMZ, endMZ);
            if (massToleranceForMatchingMass == null)
            {
                massToleranceForMatchingMass = Tolerance.Create(2.2, MassUnit.Mass);
            }
            return LookForSpecificMasses(targetMasses, peakCollection, deconParameters, massToleranceForMatchingMass, topNCharges);
        }

        /// <summary>
        ///  Cuts the spectrum to the requested m/z range, removes noise and forms the peaks used for deconvolution.
        /// </summary>
        public static MSPeakCollection FormPeaksFromSpectrum(DeconParameters deconParameters, Welveza.MassSpectrometry.IMzSpectrum data, double startMZ, double endMZ)
        {
            // An empty spectrum yields an empty collection before any arrays are allocated.
            if (data.Length == 0)
            {
                return new MSPeakCollection();
            }
            // Row 0 holds m/z and row 1 holds intensity. The cut branch below replaces this array
            // with a smaller one.
            double[,] spectrum = new double[2, data.Length];
            double[] mz = data.GetMz();
            double[] intensity = data.GetIntensity();
            double[,] cutoffSpectrum;
            // The window is cut only when both bounds differ from the spectrum's first and last
            // m/z. If either bound matches, the full spectrum is kept, even when the other bound
            // is narrower.
            if (startMZ != data.FirstMz && endMZ != data.LastMz)
            {
                // This scan expects mz in ascending order. startIndex is the first point strictly
                // above startMZ, and endIndex counts points up to the first one above endMZ,
                // giving the range [startIndex, endIndex) of points in (startMZ, endMZ]. For
                // example, with mz 100, 200, 300, 400, startMZ 150 and endMZ 350, startIndex is 1
                // and endIndex is 3, so 200 and 300 are kept.
                int startIndex = -1;
                int endIndex = 0;
                for (int i = 0; i < mz.Length; i++)
                {
                    if (mz[i] > startMZ && startIndex < 0)
                    {
                        startIndex = i;
                    }
                    if (mz[i] > endMZ)
                    {
                        break;
                    }
                    endIndex++;
                }
                // If no point lies above startMZ, or no point falls inside the window, an empty
                // collection is returned.
                if (startIndex < 0 || endIndex == 0 || endIndex - startIndex <= 0)
                {
                    return new MSPeakCollection();
                }
                spectrum = new double[2, endIndex - startIndex];
                int j = 0;
                for (int i = startIndex; i < endIndex; i++)
                {
                    spectrum[0, j] = mz[i];
                    spectrum[1, j] = intensity[i];
                    j++;
                }
            }
            else
            {
                for (int i = 0; i < data.Length; i++)
                {
                    // creates an array of m/z (row 0) and intensity (row 1) corresponding to the mass spectrum
                    spectrum[0, i] = mz[i];
                    spectrum[1, i] = intensity[i];
                }
            }

            // The EMA window is one hundredth of the point count, with a minimum of 1. For
            // example, 2500 points give a window of 25, and any count below 200 gives 1.
            if (deconParameters.GetParameter<bool>(DeconParameters.ExponentialMovingAverageNoiseReduction))
            {
                int movingWindow = Math.Max(1, spectrum.GetLength(1) / 100);
                double[] shiftedEma = ExponentialMovingAverage(spectrum, movingWindow);
                cutoffSpectrum = EMA_noiseCutoff(spectrum, shiftedEma, movingWindow, 1d);
            }
            else
            {
                // Otherwise points are cut using the spectrum's SampledNoise and the
                // signal-to-noise result cutoff parameter.
                double signalToNoise = deconParameters.GetParameter<double>(DeconParameters.SignalToNoiseResultCutoff);
                cutoffSpectrum = SampledNoiseSpectralCutoff(spectrum, data.SampledNoise, signalToNoise);
            }
            // Peaks are formed from the noise-cut array, but their intensities are summed against
            // spectrum, which is the range-cut array from before noise removal.
            double maximumMassError = 0.4;
            MSPeakCollection peakList = FormPeaks(cutoffSpectrum, maximumMassError);
            SumPeakIntensities(spectrum, peakList, maximumMassError);
            return peakList;
        }

        #endregion Public Methods

        #region Harmonic Checks

        /// <summary>
        /// Reviews a DeconResult's PeakList for missing or low peaks and checks it for harmonic (charge multiple) errors.
        /// </summary>
        private DeconResult ErrorCheckDeconResult(DeconResult dr, double[,] spectrum, MSPeakCollection peakList, double cutoff, AnalysisDataType dataType, bool oldHarmonic = true, bool usePeakList = false)
        {
            // startN and endN bound the charge multiples, 2 through 8, tried by
            // RunHarmonicPeakChecker. The trial checker is called with 2 through 9 instead.
            int startN = 2;
            int endN = 8;

            // For this data type, whether low peaks were found depends on two scores: the
            // profile-based lowHits over charge states built from the peaks, and the
            // neighbour-based lowHits over the peak list.
            if (dataType == AnalysisDataType.TopDownHarmonicSpacingPrecursorHarmonicCheck)
            {
                double bestHits = 0d;

                // The profile score is computed only for four or more peaks. With fewer, bestHits
                // stays 0 and the peak-list check alone decides. The charge states keep PeakList
                // order, which that overload uses without sorting.
                if (dr.PeakList.Count >= 4)
                {
                    List<IInferredChargeState> tempChargeStates = new List<IInferredChargeState>();
                    foreach (MSPeak peak in dr.PeakList)
                    {
                        tempChargeStates.Add(new NewChargeState()
                        {
                            Intensity = peak.Intensity,
                            MostAbundantMz = peak.Mz,
                        });
                    }
                    bestHits = lowHits(tempChargeStates, 0.4);
                }

                // Low peaks count as not found only when under 30% of the profile is low and the
                // neighbour check is negative. The outcome reaches the checker as lowPeaksFound.
                if (bestHits < 0.3 && !lowHits(dr, cutoff))
                {
                    // When oldHarmonic is false, the call goes to TrialRunHarmonicPeakChecker,
                    // which also receives the peak collection and usePeakList.
                    if (!oldHarmonic)
                    {
                        return TrialRunHarmonicPeakChecker(2, 9, dr, spectrum, peakList, false, usePeakList);
                    }

                    return RunHarmonicPeakChecker(startN, endN, dr, spectrum, false);
                }

                if (!oldHarmonic)
                {
                    return TrialRunHarmonicPeakChecker(2, 9, dr, spectrum, peakList, true, usePeakList);
                }

                return RunHarmonicPeakChecker(startN, endN, dr, spectrum, true);
            }

            // Other data types set lowPeaksFound with lowNativeHits, which does not count the edge
            // peaks.
            if (!lowNativeHits(dr, cutoff))
            {
                return RunHarmonicPeakChecker(startN, endN, dr, spectrum, false);
            }

            return RunHarmonicPeakChecker(startN, endN, dr, spectrum, true);
        }

        /// <summary>
        ///  Checks a deconvolution result for a doubled charge error.
        /// </summary>
        private DeconResult errorCheckTargetedDeconResult(DeconResult dr, double[,] spectrum, double cutoff)
        {
            // The low-hits test only sets the lowPeaksFound flag. harmonicPeaks runs the
            // doubled-charge test either way.
            if (!lowHits(dr, cutoff))
            {
                return harmonicPeaks(dr, spectrum, false);
            }

            return harmonicPeaks(dr, spectrum, true);
        }

        /// <summary>
        /// Returns true if more than a third of the peaks of the DeconResult are low compared to their neighbours.
        /// </summary>
        private bool lowHits(DeconResult dr, double cutoff)
        {
            // Peaks are walked in m/z order. A peak before the most intense one is compared with a
            // reference to its right, and a peak after it with a reference to its left. A peak
            // counts as low when its intensity is below cutoff times the reference intensity.
            double maxIntensity = dr.PeakList.Max(x => x.Intensity);
            double minMZ = dr.PeakList.Min(x => x.Mz);
            double maxMZ = dr.PeakList.Max(x => x.Mz);
            bool lowHit = false;
            double lowHitCount = 0d;
            List<MSPeak> sortByMzPeakList = dr.PeakList.OrderBy(peak => peak.Mz).ToList();
            bool hasSeenBiggest = false;
            // A reference index moves forward by one only when a peak passes. After a low peak,
            // the reference lags behind j instead of being the direct neighbour, so later peaks
            // are compared with an earlier, possibly stronger peak.
            int beforePeakIndex = 0;
            int afterPeakIndex = 1;
            List<MSPeak> addedPeaks = new List<MSPeak>();
            for (int j = 0; j < sortByMzPeakList.Count; j++)
            {
                // Every peak equal to the maximum intensity resets the right-side reference to
                // itself. Peaks before the first maximum use the left-side branch.
                if (sortByMzPeakList[j].Intensity == maxIntensity)
                {
                    hasSeenBiggest = true;
                    beforePeakIndex = j;
                }
                else if (hasSeenBiggest)
                {
                    // With two or fewer peaks, the highest-m/z peak after the maximum counts as
                    // low whatever its intensity.
                    if (sortByMzPeakList[j].Intensity < cutoff * sortByMzPeakList[beforePeakIndex].Intensity
                        || (sortByMzPeakList[j].Mz == maxMZ && sortByMzPeakList.Count <= 2))
                    {
                        lowHitCount++;
                        if (!addedPeaks.Contains(sortByMzPeakList[beforePeakIndex]))
                        {
                            addedPeaks.Add(sortByMzPeakList[beforePeakIndex]);
                        }
                    }
                    else
                    {
                        beforePeakIndex++;
                    }
                }
                else
                {
                    // Likewise, with two or fewer peaks the lowest-m/z peak before the maximum
                    // always counts as low.
                    if (sortByMzPeakList[j].Intensity < cutoff * sortByMzPeakList[afterPeakIndex].Intensity
                        || (sortByMzPeakList[j].Mz == minMZ && sortByMzPeakList.Count <= 2))
                    {
                        lowHitCount++;
                        if (!addedPeaks.Contains(sortByMzPeakList[afterPeakIndex]))
                        {
                            addedPeaks.Add(sortByMzPeakList[afterPeakIndex]);
                        }
                    }
                    else
                    {
                        afterPeakIndex++;
                    }
                }
            }
            // The ratio must exceed 0.33. One low peak among three (0.333) is enough, any two-peak
            // result with distinct intensities scores 0.5 and returns true, and a single peak
            // scores 0.
            if (lowHitCount / sortByMzPeakList.Count > 0.33)
            {
                lowHit = true;
            }
            return lowHit;
        }

        /// <summary>
        /// Returns true if more than a third of the peaks are low compared to the peak next to them on the side of the most intense peak.
        /// </summary>
        private bool lowNativeHits(DeconResult dr, double cutoff)
        {
            // Unlike lowHits, each peak is compared with its immediate neighbour toward the most
            // intense peak. The lowest- and highest-m/z peaks are not counted unless there are at
            // most two peaks.
            double maxIntensity = dr.PeakList.Max(x => x.Intensity);
            double minMZ = dr.PeakList.Min(x => x.Mz);
            double maxMZ = dr.PeakList.Max(x => x.Mz);
            bool lowHit = false;
            double lowHitCount = 0d;

            List<MSPeak> sortByMzPeakList = dr.PeakList.OrderBy(peak => peak.Mz).ToList();
            bool hasSeenBiggest = false;
            for (int j = 0; j < sortByMzPeakList.Count; j++)
            {
                if (sortByMzPeakList[j].Intensity == maxIntensity)
                {
                    hasSeenBiggest = true;
                    // Skipping the maximum means j + 1 below is read only for peaks left of a
                    // later maximum, and j - 1 only for peaks right of an earlier one, so neither
                    // index leaves the list.
                    continue;
                }

                if (hasSeenBiggest && sortByMzPeakList[j].Intensity < cutoff * sortByMzPeakList[j - 1].Intensity)
                {
                    if (sortByMzPeakList[j].Mz != maxMZ || (sortByMzPeakList[j].Mz == maxMZ && sortByMzPeakList.Count <= 2))
                    {
                        lowHitCount++;
                        continue;
                    }
                }

                if (!hasSeenBiggest && sortByMzPeakList[j].Intensity < cutoff * sortByMzPeakList[j + 1].Intensity)
                {
                    if (sortByMzPeakList[j].Mz != minMZ || (sortByMzPeakList[j].Mz == minMZ && sortByMzPeakList.Count <= 2))
                    {
                        lowHitCount++;
                    }
                }
            }
            // For intensities 50, 100, 20, 60 in m/z order with cutoff 0.5, only 20 (below half of
            // 100) is low. The share is 1 / 4 = 0.25, so the result is false.
            if (lowHitCount / sortByMzPeakList.Count > 0.33)
            {
                lowHit = true;
            }
            return lowHit;
        }

        /// <summary>
        ///  Returns the share of charge states that are low compared to their neighbour on the side of the most intense one.
        /// </summary>
        private double lowHitsOriginal(ICollection<IInferredChargeState> dr, double cutoff)
        {
            // Applies the same neighbour rule as lowNativeHits to charge states sorted by
            // MostAbundantMz. It returns the share instead of a 0.33 decision, and the edge
            // exemption applies to any charge state at the minimum or maximum m/z.
            double maxIntensity = dr.Max(x => x.Intensity);
            double minMZ = dr.Min(x => GetMostAbundantMz(x));
            double maxMZ = dr.Max(x => GetMostAbundantMz(x));
            double lowHitCount = 0d;
            List<IInferredChargeState> sortByMzList = dr.OrderBy(peak => peak.MostAbundantMz).ToList();
            bool hasSeenBiggest = false;
            for (int j = 0; j < sortByMzList.Count; j++)
            {
                if (sortByMzList[j].Intensity == maxIntensity)
                {
                    hasSeenBiggest = true;
                    continue;
                }

                if (hasSeenBiggest && sortByMzList[j].Intensity < cutoff * sortByMzList[j - 1].Intensity)
                {
                    if (sortByMzList[j].MostAbundantMz != maxMZ || sortByMzList.Count <= 2)
                    {
                        lowHitCount++;
                        continue;
                    }
                }

                if (!hasSeenBiggest && sortByMzList[j].Intensity < cutoff * sortByMzList[j + 1].Intensity)
                {
                    if (sortByMzList[j].MostAbundantMz != minMZ || sortByMzList.Count <= 2)
                    {
                        lowHitCount++;
                    }
                }
            }
            return lowHitCount / sortByMzList.Count;
        }

        /// <summary>
        ///  Returns the share of charge states around the most intense one that fall below an expected intensity (0 - no error; 1 - all low).
        /// </summary>
        private double lowHits(ICollection<IInferredChargeState> dr, double cutoff)
        {
            // Builds an expected intensity profile that decays geometrically from the most intense
            // charge state, multiplying by cutoff at each step in either direction. It returns the
            // share of charge states in the window that fall below this profile. The collection is
            // used in its own order, not sorted, and LINQ Max throws on an empty collection.
            double maxIntensity = dr.Max(x => x.Intensity);
            double lowHitCount = 0d;

            List<IInferredChargeState> chargeStates = dr.ToList();
            double[] cutoffList = new double[chargeStates.Count];
            int maxPeakIndex = 0;
            // Only the first charge state with the maximum intensity is used as the centre.
            for (int j = 0; j < chargeStates.Count; j++)
            {
                if (chargeStates[j].Intensity == maxIntensity)
                {
                    maxPeakIndex = j;
                    cutoffList[j] = maxIntensity;
                    break;
                }
            }
            double nextIntensity = maxIntensity;

            // The window reaches 3 steps on each side for up to 10 charge states, and 4 steps for
            // more.
            int back = 4;
            if (chargeStates.Count <= 10)
            {
                back = 3;
            }
            int minLookback = 0;
            // With more than four charge states and the maximum past index 1, the first charge
            // state is left out of the left window.
            if (chargeStates.Count > 4 && maxPeakIndex > 1)
            {
                minLookback = 1;
            }
            int leftStart = Math.Max(minLookback, maxPeakIndex - back);
            // hitsLeft and hitsRight both include the centre, so the denominator counts it twice
            // even though it can never be low.
            int hitsLeft = maxPeakIndex - leftStart + 1;

            for (int j = maxPeakIndex; j >= leftStart; j--)
            {
                cutoffList[j] = nextIntensity;
                nextIntensity *= cutoff;
            }
            nextIntensity = maxIntensity;

            int forwardLimit = chargeStates.Count;
            // When the maximum is among the last three of more than four charge states, the last
            // one is dropped from the right window. For example, with 6 charge states and the
            // maximum at index 4, 4 + 3 > 6, so the right window holds only index 4.
            if (chargeStates.Count > 4 && maxPeakIndex + 3 > chargeStates.Count)
            {
                forwardLimit = chargeStates.Count - 1;
            }

            int rightEnd = Math.Min(back + maxPeakIndex + 1, forwardLimit);
            int hitsRight = rightEnd - maxPeakIndex;

            for (int j = maxPeakIndex; j < rightEnd; j++)
            {
                cutoffList[j] = nextIntensity;
                nextIntensity *= cutoff;
            }
            for (int j = leftStart; j < rightEnd; j++)
            {
                if (chargeStates[j].Intensity < cutoffList[j])
                {
                    lowHitCount++;
                }
            }
            // Example with intensities 10, 40, 100, 30, 5 and cutoff 0.4: the centre is index 2
            // and the window covers indexes 1 to 4, with expected values 40, 100, 40, 16. Both 30
            // and 5 are low, giving 2 / (2 + 3) = 0.4.
            return lowHitCount / (hitsLeft + hitsRight);
        }

        /// <summary>
        ///  Checks the added charge states around the most intense one for intensities that are too low, indicating a harmonic error.
        /// </summary>
        private double LowHitsHarmonicComparer(List<NewChargeState> dr, double cutoff)
        {
            // Works like the charge-state lowHits but sorts by MostAbundantMz and uses a window of
            // 5 on each side. Charge states flagged OriginalChargeState reset the expected
            // intensity to their own intensity times cutoff; they are never low and are not
            // counted in the denominator. Only added charge states are scored against the decaying
            // profile.
            double maxIntensity = dr.Max(x => x.Intensity);
            double lowHitCount = 0d;

            List<NewChargeState> sortByMzList = dr.OrderBy(x => x.MostAbundantMz).ToList();
            double[] cutoffList = new double[sortByMzList.Count];
            int maxPeakIndex = 0;
            for (int j = 0; j < sortByMzList.Count; j++)
            {
                if (sortByMzList[j].Intensity == maxIntensity)
                {
                    maxPeakIndex = j;
                    cutoffList[j] = maxIntensity;
                    break;
                }
            }
            double nextIntensity = maxIntensity;

            int back = 5;
            int leftStart = Math.Max(0, maxPeakIndex - back);

            int hitsLeft = 0;
            for (int j = maxPeakIndex; j >= leftStart; j--)
            {
                NewChargeState chargeState = sortByMzList[j];
                if (!chargeState.OriginalChargeState)
                {
                    cutoffList[j] = nextIntensity;
                    nextIntensity *= cutoff;
                    hitsLeft++;
                }
                else
                {
                    cutoffList[j] = chargeState.Intensity;
                    nextIntensity = chargeState.Intensity * cutoff;
                }
            }
            nextIntensity = maxIntensity;

            int rightEnd = Math.Min(back + maxPeakIndex + 1, sortByMzList.Count);
            int hitsRight = 0;
            for (int j = maxPeakIndex; j < rightEnd; j++)
            {
                NewChargeState chargeState = sortByMzList[j];
                if (!chargeState.OriginalChargeState)
                {
                    cutoffList[j] = nextIntensity;
                    nextIntensity *= cutoff;
                    hitsRight++;
                }
                else
                {
                    cutoffList[j] = chargeState.Intensity;
                    nextIntensity = chargeState.Intensity * cutoff;
                }
            }
            for (int j = leftStart; j < rightEnd; j++)
            {
                if (sortByMzList[j].Intensity < cutoffList[j])
                {
                    lowHitCount++;
                }
            }
            // Example, sorted as original 100 (the maximum), added 30, added 20, with cutoff 0.5:
            // the added ones are expected at 50 and 25, both are low, and the result is 2 / 2 = 1.
            // An added centre is counted on both sides. If every charge state in the window is
            // original, both counts are zero and the double division gives NaN.
            return lowHitCount / (hitsLeft + hitsRight);
        }

        /// <summary>
        ///  Looks for the peaks that lie between the charge states if the true charge were doubled; if enough are found the charges and mass are doubled.
        /// </summary>
        private DeconResult harmonicPeaks(DeconResult dr, double[,] spectrum, bool lowPeaksFound)
        {
            // Valleys are found in PeakList order, not in the m/z order used below. If no doubling
            // is accepted, two or more valleys let recalculateDeconResult rebuild the result.
            int peaksFound = 0;
            List<int> indexOfPeaks = new List<int>();
            for (int i = 0; i < dr.PeakList.Count - 2; i++)
            {
                // a peak less than half as intense as both of its neighbours
                if (dr.PeakList[i].Intensity > 2d * dr.PeakList[i + 1].Intensity && dr.PeakList[i + 2].Intensity > 2d * dr.PeakList[i + 1].Intensity)
                {
                    indexOfPeaks.Add(i + 1);
                    peaksFound++;
                }
            }

            List<MSPeak> harmonicPeakList = new List<MSPeak>();
            List<MSPeak> sortedPeakList = dr.PeakList.OrderBy(d => d.Mz).ToList();
            for (int i = 0; i < sortedPeakList.Count - 1; i++)
            {
                // The mass is m/z times charge with no carrier adjustment, then doubled. Peaks
                // whose doubled mass reaches the MaximumMass parameter are not tested.
                double doubledMass = sortedPeakList[i].Mz * sortedPeakList[i].Charge * 2d;
                if (doubledMass < Convert.ToDouble(Parameters.GetParameter("MaximumMass")))
                {
                    // the charge state between this peak and the next one if the charge were doubled
                    double chargeRight = sortedPeakList[i].Charge * 2 - 1;
                    // For a peak at m/z 1000 with charge 10, doubledMass is 20000 and chargeRight
                    // is 19, so mzRight is about 1052.6. That lies between the charge 10 peak and
                    // a charge 9 peak near 1111.1.
                    double mzRight = doubledMass / chargeRight;

                    List<Tuple<int, double, double>> candidates = new List<Tuple<int, double, double>>();
                    List<MSPeak> potentialPeaks = new List<MSPeak>();
                    // spectrum.Length / 2 is the column count of the two-row array. Every point
                    // within ±0.5 of mzRight is scanned, once for each gap.
                    for (int j = 0; j < spectrum.Length / 2; j++)
                    {
                        if (spectrum[0, j] + 0.5 > mzRight && spectrum[0, j] - 0.5 < mzRight)
                        {
                            double averageIntensity = (sortedPeakList[i].Intensity + sortedPeakList[i + 1].Intensity) / 2d;
                            // the intensity must be between 50% and 200% of the average intensity of the two peaks
                            if (spectrum[1, j] > averageIntensity * 0.5 && spectrum[1, j] < averageIntensity * 2d)
                            {
                                candidates.Add(new Tuple<int, double, double>(j, spectrum[0, j], spectrum[1, j]));
                                int theoreticalCharge = (int)Math.Round(chargeRight);
                                potentialPeaks.Add(new MSPeak(spectrum[0, j], spectrum[1, j], theoreticalCharge, null, ""));
                            }
                        }
                    }
                    // Only the most intense candidate is kept, so each gap adds at most one
                    // harmonic peak. The second loop reuses the index over potentialPeaks, which
                    // holds the same points in the same order.
                    if (candidates.Count > 0)
                    {
                        int highestPeak = 0;
                        for (int j = 0; j < candidates.Count; j++)
                        {
                            if (candidates[j].Item3 > candidates[highestPeak].Item3)
                            {
                                highestPeak = j;
                            }
                        }
                        for (int j = 0; j < potentialPeaks.Count; j++)
                        {
                            if (potentialPeaks[j].Intensity > potentialPeaks[highestPeak].Intensity)
                            {
                                highestPeak = j;
                            }
                        }
                        harmonicPeakList.Add(potentialPeaks[highestPeak]);
                    }
                }
            }

            // The number of harmonic peaks needed grows with the peak count. Two peaks need 1,
            // three or four need one per gap (count - 1), five or six need 4, and more need over
            // 65% of the count, for example 7 of 10.
            if (dr.PeakList.Count < 3 && harmonicPeakList.Count == 1
                || (dr.PeakList.Count >= 3 && dr.PeakList.Count < 5 && harmonicPeakList.Count >= dr.PeakList.Count - 1)
                || (dr.PeakList.Count < 7 && harmonicPeakList.Count >= 4)
                || (double)harmonicPeakList.Count / dr.PeakList.Count > 0.65)
            {
                // Peak charges, AverageMass and Charge are doubled in place on dr. The harmonic
                // peaks are appended unsorted, and LegPeak marks the correction.
                foreach (MSPeak peak in dr.PeakList)
                {
                    peak.Charge *= 2;
                }
                dr.AverageMass *= 2d;
                dr.Charge *= 2;
                foreach (MSPeak peak in harmonicPeakList)
                {
                    dr.PeakList.Add(peak);
                }
                dr.LegPeak = true;
                return dr;
            }

            // Without a doubling, two or more valleys send the result to recalculateDeconResult.
            // Otherwise dr is returned, with LegPeak cleared if low peaks were found.
            if (peaksFound > 1)
            {
                return recalculateDeconResult(dr, indexOfPeaks);
            }
            if (lowPeaksFound)
            {
                dr.LegPeak = false;
                return dr;
            }
            return dr;
        }

        /// <summary>
        ///  Tries the charge multiples from startN to endN and returns the first one that fits the spectrum.
        /// </summary>
        private DeconResult RunHarmonicPeakChecker(int startN, int endN, DeconResult dr, double[,] spectrum, bool lowPeaksFound)
        {
            // Valleys are recorded from the original PeakList before any multiple is tried.
            int peaksFound = 0;
            List<int> indexOfPeaks = new List<int>();
            for (int i = 0; i < dr.PeakList.Count - 2; i++)
            {
                // a peak less than half as intense as both of its neighbours
                if (dr.PeakList[i].Intensity > 2d * dr.PeakList[i + 1].Intensity && dr.PeakList[i + 2].Intensity > 2d * dr.PeakList[i + 1].Intensity)
                {
                    indexOfPeaks.Add(i + 1);
                    peaksFound++;
                }
            }

            // Multiples are tried in ascending order and the first accepted one wins, so 2 is
            // preferred over higher multiples that might also fit. Each try receives a new Clone
            // of dr, along with a list sorted from dr's peaks.
            for (int i = startN; i <= endN; i++)
            {
                List<MSPeak> sortedPeakList = dr.PeakList.OrderBy(d => d.Mz).ToList();
                DeconResult temp = (DeconResult)dr.Clone();
                DeconResult drTry = harmonicPeakCheckOfMultipleWithPeakLists(i, temp, sortedPeakList, spectrum);
                if (drTry != null)
                {
                    return new DeconResult(drTry, true);
                }
            }

            // The fallbacks match harmonicPeaks: two or more valleys lead to recalculation, and
            // otherwise LegPeak is cleared when low peaks were found.
            if (peaksFound > 1)
            {
                return recalculateDeconResult(dr, indexOfPeaks);
            }
            if (lowPeaksFound)
            {
                dr.LegPeak = false;
                return dr;
            }
            return dr;
        }

        /// <summary>
        ///  Looks for the peaks expected if the true charge were n times the found charge; returns the corrected result or null.
        /// </summary>
        private DeconResult harmonicPeakCheckOfMultiple(int n, DeconResult dr, double[,] spectrum)
        {
            // Generalises the doubled-charge test of harmonicPeaks to a multiple n. Each gap is
            // searched for charge n × z - 1 of the n-fold mass, using the same ±0.5 m/z window,
            // 50% to 200% intensity band and acceptance thresholds. For example, with m/z 1000 at
            // charge 10 and n = 3, the mass is 30000 and charge 29 gives about 1034.5.
            List<MSPeak> harmonicPeakList = new List<MSPeak>();
            List<MSPeak> sortedPeakList = dr.PeakList.OrderBy(d => d.Mz).ToList();
            for (int i = 0; i < sortedPeakList.Count - 1; i++)
            {
                double multipliedMass = sortedPeakList[i].Mz * sortedPeakList[i].Charge * n;
                if (multipliedMass < Convert.ToDouble(Parameters.GetParameter("MaximumMass")))
                {
                    double theoreticalCharge = sortedPeakList[i].Charge * n - 1;
                    double convertedMZ = multipliedMass / theoreticalCharge;

                    List<Tuple<int, double, double>> candidates = new List<Tuple<int, double, double>>();
                    List<MSPeak> potentialPeaks = new List<MSPeak>();
                    for (int j = 0; j < spectrum.Length / 2; j++)
                    {
                        if (spectrum[0, j] + 0.5 > convertedMZ && spectrum[0, j] - 0.5 < convertedMZ)
                        {
                            double averageIntensity = (sortedPeakList[i].Intensity + sortedPeakList[i + 1].Intensity) / 2d;
                            // the intensity must be between 50% and 200% of the average intensity of the two peaks
                            if (spectrum[1, j] > averageIntensity * 0.5 && spectrum[1, j] < averageIntensity * 2d)
                            {
                                candidates.Add(new Tuple<int, double, double>(j, spectrum[0, j], spectrum[1, j]));
                                int roundedCharge = (int)Math.Round(theoreticalCharge);
                                potentialPeaks.Add(new MSPeak(spectrum[0, j], spectrum[1, j], roundedCharge, null, ""));
                            }
                        }
                    }
                    if (candidates.Count > 0)
                    {
                        int highestPeak = 0;
                        for (int j = 0; j < candidates.Count; j++)
                        {
                            if (candidates[j].Item3 > candidates[highestPeak].Item3)
                            {
                                highestPeak = j;
                            }
                        }
                        for (int j = 0; j < potentialPeaks.Count; j++)
                        {
                            if (potentialPeaks[j].Intensity > potentialPeaks[highestPeak].Intensity)
                            {
                                highestPeak = j;
                            }
                        }
                        harmonicPeakList.Add(potentialPeaks[highestPeak]);
                    }
                }
            }

            if (dr.PeakList.Count < 3 && harmonicPeakList.Count == 1
                || (dr.PeakList.Count >= 3 && dr.PeakList.Count < 5 && harmonicPeakList.Count >= dr.PeakList.Count - 1)
                || (dr.PeakList.Count < 7 && harmonicPeakList.Count >= 4)
                || (double)harmonicPeakList.Count / dr.PeakList.Count > 0.65)
            {
                // On acceptance, dr's peak charges, mass and charge are multiplied by n in place.
                // Otherwise null is returned, and dr has not been modified up to that point.
                foreach (MSPeak peak in dr.PeakList)
                {
                    peak.Charge *= n;
                }
                dr.AverageMass *= n;
                dr.Charge *= n;
                foreach (MSPeak peak in harmonicPeakList)
                {
                    dr.PeakList.Add(peak);
                }
                dr.LegPeak = true;
                return dr;
            }

            return null;
        }

        #endregion Harmonic Checks
    }
}
