/*
 * Tests whether a deconvolution result's mass is really a fraction of the true mass, and if so
 * rescales the result by a multiple. For each multiple n it predicts the m/z of peaks that a mass
 * n times larger would give at charges lying between, and just past, the observed charge states.
 * It then finds the strongest spectrum point or peak-list peak near each predicted m/z. A
 * candidate is kept only when its intensity is close to that of the neighbouring charge states.
 * Matched candidates are scored as a stretch along the predicted list, and
 * ConfirmHarmonicIsAcceptable decides whether to apply the multiple. A separate fallback looks for
 * intensity dips inside the envelope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welveza.Tools;

namespace Welveza.SpectralProcessing
{
    public partial class DeconEma : IAnalysisToInferMass
    {
        /// <summary>
        /// Checks one fixed multiple n against the raw spectrum. orderedZStates must be sorted by
        /// ascending m/z, and so must the spectrum, because both are walked with forward-only
        /// cursors in one pass. Returns null when n yields no predicted peaks. Otherwise it returns
        /// whatever ConfirmHarmonicIsAcceptable returns for the strongest match found at each
        /// predicted charge.
        /// </summary>
        private DeconResult harmonicPeakCheckOfMultipleWithPeakLists(int n, DeconResult dr, List<MSPeak> orderedZStates,
            double[,] spectrum)
        {
            // Predicted peaks come out in ascending m/z order, which the single-pass cursor below
            // relies on.
            var inBetweenPeaks = GetInBetweenChargeStates(orderedZStates, n, dr.AverageMass);
            int inBetweenNum = inBetweenPeaks.Count;
            if (inBetweenNum <= 0)
                return null;
            var peaksToFind = new List<MSPeak>();

            var spectralPeaks = new List<Tuple<int, double, double>>();
            var goodPeaks = new List<MSPeak>();

            int indexOfZState = 0;
            int indOfInBetweenPeak = 0;
            // Half-width of the match window in m/z units, so a point matches when it lies within
            // ±0.5 of a predicted m/z.
            double toleranceInMz = 0.5;

            var inBetweenPeak = inBetweenPeaks[indOfInBetweenPeak];
            var zstate = orderedZStates[indexOfZState];
            // spectrum is a 2-row array with m/z in row 0 and intensity in row 1, so Length / 2 is
            // the number of points.
            for (int x = 0; x < spectrum.Length / 2; x++)
            {
                var spectMz = spectrum[0, x];
                var Intensity = spectrum[1, x];

                // Once the spectrum is more than the tolerance past the current predicted m/z,
                // that prediction can no longer match and the cursor moves on. It moves at most
                // one step per spectrum point.
                if (spectMz - toleranceInMz > inBetweenPeak.Item1)
                {
                    indOfInBetweenPeak++;
                    if (indOfInBetweenPeak < inBetweenNum)
                        inBetweenPeak = inBetweenPeaks[indOfInBetweenPeak];
                }
                // Keeps zstate on the observed charge state whose m/z was most recently passed, so
                // each candidate is compared with the envelope peak just below it. It stops at the
                // last state instead of running past the list.
                if (spectMz - toleranceInMz > zstate.Mz && indexOfZState + 1 < orderedZStates.Count)
                {
                    indexOfZState++;
                    zstate = orderedZStates[indexOfZState];
                }
                // All predicted peaks have been passed, so the rest of the spectrum cannot
                // contribute.
                if (indOfInBetweenPeak >= inBetweenNum)
                    break;

                // This is a strict two-sided window. For example, a prediction at 1000.0 accepts
                // points from 999.5 to 1000.5, excluding both ends.
                if (spectMz + toleranceInMz > inBetweenPeak.Item1 && spectMz - toleranceInMz < inBetweenPeak.Item1)
                {
                    //harmonic found

                    double intensityOfZState = orderedZStates[indexOfZState].Intensity;
                    // The reference intensity is the mean of the two observed states that surround
                    // the candidate, or only the last one when no higher-m/z state exists.
                    if (indexOfZState + 1 < orderedZStates.Count)
                        intensityOfZState = (intensityOfZState + orderedZStates[indexOfZState + 1].Intensity) / 2;

                    // A candidate counts only if it is within a factor of two of the reference.
                    // With a reference of 1000 it must lie strictly between 500 and 2000.
                    if (Intensity > intensityOfZState * 0.5 && Intensity < intensityOfZState * 2)
                    {
                        spectralPeaks.Add(new Tuple<int, double, double>(x, spectMz, Intensity));
                        int chargeOfPeak = inBetweenPeak.Item2;
                        goodPeaks.Add(new MSPeak(spectMz, Intensity, chargeOfPeak, null, ""));
                    }
                }
            }

            // Several spectrum points can match the same predicted charge. This block reduces them
            // to one peak per charge.
            if (spectralPeaks.Count > 0)
            {
                var chargeStatesOfOurPeaks = new List<int>();
                for (int indexOfGoodPeaks = 0; indexOfGoodPeaks < goodPeaks.Count; indexOfGoodPeaks++)
                {
                    if (!chargeStatesOfOurPeaks.Contains(goodPeaks[indexOfGoodPeaks].Charge))
                        chargeStatesOfOurPeaks.Add(goodPeaks[indexOfGoodPeaks].Charge);
                }
                foreach (var chargeState in chargeStatesOfOurPeaks)
                {
                    // This is the highest intensity among the good peaks of this charge.
                    double mostIntensePeakOfChargeState = goodPeaks.FindAll(x => x.Charge == chargeState).Max(r => r.Intensity);
                    // The lookup by intensity searches all good peaks, not only those of this
                    // charge, and the first peak in scan order with that intensity is taken.
                    var mostIntensePeakOfChargeState2 = goodPeaks.Where(r => r.Intensity == mostIntensePeakOfChargeState).ToList();
                    peaksToFind.Add(mostIntensePeakOfChargeState2.First());
                }
            }


            // When no peaks survived, peaksToFind is empty and the stretch score is (0, 0). The
            // confirmation step below still runs.
            var bestStretchResult = BestStretchMatchingChargeState(peaksToFind, inBetweenPeaks);

            return ConfirmHarmonicIsAcceptable(dr, peaksToFind, n, bestStretchResult);
        }

        /// <summary>
        /// Entry point for harmonic checking. It first tries every multiple through the peak-list
        /// or spectrum trial check, working on a clone so that dr is untouched when the trial
        /// fails. If that finds nothing, it falls back to looking for dips in the envelope. startN
        /// and endN are not read in this method.
        /// </summary>
        private DeconResult TrialRunHarmonicPeakChecker(int startN, int endN, DeconResult dr, double[,] spectrum, MSPeakCollection peakList,
           bool lowPeaksFound, bool usePeakList = false)
        {
            //trial results to get proper multiple to check for harmonics
            DeconResult trialResults = (DeconResult)dr.Clone();
            DeconResult checkResults = null;
            // The peak-list variant tries multiples 2–6 and honours the charge limits in
            // Parameters. The spectrum variant tries multiples 2–9 without charge limits.
            if (usePeakList)
                checkResults = TrialHarmonicPeakCheckOfMultipleWithPeakLists(trialResults, peakList);
            else
                checkResults = TrialHarmonicPeakCheckOfMultipleWithPeakLists(trialResults, spectrum);
            if (checkResults != null)
            {
                return checkResults;
            }

            // Fallback rule: a peak counts as a harmonic when both neighbours two positions apart
            // are clearly stronger than it. The stronger neighbour must be more than error times
            // its intensity and the weaker one more than error2 times.
            int numHarmonics = 0;
            List<int> harmonicIndex = new List<int>();
            double error = 1.5;
            double error2 = 1.2;
            // This slides a window of three consecutive entries over dr.PeakList in its stored
            // order. Lists with fewer than three peaks skip the loop.
            for (int i = 0; i < dr.PeakList.Count - 2; i++)
            {
                var h = dr.PeakList[i];
                var l = dr.PeakList[i + 2];
                var maxPeak = h.Intensity > l.Intensity ? h : l;
                var minPeak = h.Intensity > l.Intensity ? l : h;
                // Worked example: intensities 100, 60, 80 give a max of 100 > 1.5×60 = 90 and a
                // min of 80 > 1.2×60 = 72, so the middle peak is flagged. With 100, 60, 70, the
                // min of 70 fails the 72 threshold.
                if (maxPeak.Intensity > error * dr.PeakList[i + 1].Intensity && minPeak.Intensity > error2 * dr.PeakList[i + 1].Intensity)
                {
                    harmonicIndex.Add(i + 1);
                    numHarmonics += 1;
                }
            }
            // A single dip is not enough; at least two flagged peaks are needed before the result
            // is recalculated.
            if (numHarmonics > 1)
            {
                var checkResult = recalculateDeconResult(dr, harmonicIndex);
                // The share of flagged harmonics among all peaks must stay below 20%.
                if (!checkResult.LegPeak && checkResult.NumberofPeaks > 8 && (double)numHarmonics / checkResult.NumberofPeaks < 0.2)
                {
                    checkResult.LegPeak = true;
                }
                return checkResult;
            }
            else
            {
                // With one or no dips the result is returned as is. When lowPeaksFound is set,
                // LegPeak is cleared first.
                if (lowPeaksFound)
                {
                    dr.LegPeak = false;
                    return dr;
                }
                return dr;
            }
        }

        /// <summary>
        /// Trial check against a centroided peak list for multiples 2–6. It gathers the predicted
        /// peaks of every multiple into one list sorted by m/z, so the peak list is walked once
        /// with a shared index. It then scores each multiple separately. The first multiple, in
        /// ascending order, whose stretch has at least one match and passes
        /// ConfirmHarmonicIsAcceptable is applied to dr. Otherwise it returns null.
        /// </summary>
        private DeconResult TrialHarmonicPeakCheckOfMultipleWithPeakLists(DeconResult dr, MSPeakCollection peakList)
        {
            var orderedZStates = dr.PeakList.OrderBy(d => d.Mz).ToList();

            // The configured charge bounds limit which predicted charges are generated.
            int minZ = Convert.ToInt32(Parameters.GetParameter(DeconParameters.MinimumCharge));
            int maxZ = Convert.ToInt32(Parameters.GetParameter(DeconParameters.MaximumCharge));
            List<Tuple<double, int, int>> spectrumMasses = new List<Tuple<double, int, int>>();
            Dictionary<int, List<Tuple<double, int>>> inBetweenPeaksLibrary = new Dictionary<int, List<Tuple<double, int>>>();
            // Each multiple's predictions are also kept in inBetweenPeaksLibrary, because the
            // stretch score must be computed against that multiple's own ordered list and not the
            // merged one.
            for (int multiple = 2; multiple < 7; multiple++)
            {
                var inBetweenPeaks = GetInBetweenChargeStates(orderedZStates, multiple, dr.AverageMass, minZ, maxZ);
                inBetweenPeaksLibrary.Add(multiple, inBetweenPeaks);
                foreach (var ibp in inBetweenPeaks)
                {
                    spectrumMasses.Add(new Tuple<double, int, int>(ibp.Item1, ibp.Item2, multiple));
                }
            }
            // Every multiple was rejected, for example because the scaled mass exceeds the
            // configured maximum, or the charge limits left no predicted charge.
            if (spectrumMasses.Count <= 0)
                return null;
            // After the merge, the entries of different multiples are interleaved by m/z, and each
            // keeps its multiple in Item3.
            spectrumMasses = spectrumMasses.OrderBy(x => x.Item1).ToList();
            int index = 0;
            // This is an absolute window of 0.5 Th, independent of m/z.
            Tolerance tol = Tolerance.Create(0.5, MassUnit.Thompsons);


            List<Tuple<double, double, int, int, MSPeak>> goodPeakList = new List<Tuple<double, double, int, int, MSPeak>>();
            foreach (var spectrumMass in spectrumMasses)
            {
                // index is passed by ref so each lookup resumes where the last one stopped, which
                // needs spectrumMasses sorted ascending first. It steps back to the first peak of
                // this window, so a window that overlaps the last one sees its peaks as well.
                while (index > 0 && peakList[index - 1].Mz > spectrumMass.Item1 - tol.GetTolerance(spectrumMass.Item1))
                    index--;
                // Only the most intense peak inside the window is kept as this prediction's
                // candidate.
                var peaksFound = peakList.FindAllWithinMassTolerance(spectrumMass.Item1, tol, ref index);
                if (peaksFound.Any())
                {
                    // Sorting by descending intensity puts the strongest peak first.
                    peaksFound.Sort(new DescendingIntensityComparer());
                    var peakToCheck = peaksFound.First();
                    goodPeakList.Add(new Tuple<double, double, int, int, MSPeak>(peakToCheck.Mz, peakToCheck.Intensity, spectrumMass.Item2, spectrumMass.Item3, peakToCheck));
                }
            }

            List<Tuple<Tuple<double, int>, List<MSPeak>, int>> candidateHarmonicContainers =
                new List<Tuple<Tuple<double, int>, List<MSPeak>, int>>();

            // Multiples are tried in ascending order, which sets the order of
            // candidateHarmonicContainers and so gives smaller multiples priority in the final
            // loop.
            for (int n = 2; n < 7; n++)
            {
                List<Tuple<double, double, int, int, MSPeak>> goodPeaksOnly =
                    goodPeakList.Where(y => y.Item4 == n).ToList();


                if (goodPeaksOnly.Count > 0)
                {
                    var zOrHarmonicsToCompareWith = new List<MSPeak>(); //harmonics
                    // Each candidate is compared with every observed state below it in m/z, and
                    // the first state, in ascending order, that gives an acceptable intensity is
                    // used. As a result, each charge appears at most once in the list.
                    for (int countPeaks = 0; countPeaks < orderedZStates.Count; countPeaks++)
                    {
                        for (int countHarmonics = 0; countHarmonics < goodPeaksOnly.Count; countHarmonics++)
                        {
                            // Only candidates at higher m/z than the observed state are compared
                            // with it and its right-hand neighbour.
                            if (goodPeaksOnly[countHarmonics].Item1 > orderedZStates[countPeaks].Mz)
                            {
                                double intensityOfZState = orderedZStates[countPeaks].Intensity;
                                // The same reference rule as the spectrum scan applies: the mean
                                // of this state and the next, and the same 0.5–2× band.
                                if (countPeaks + 1 < orderedZStates.Count)
                                    intensityOfZState = (intensityOfZState + orderedZStates[countPeaks + 1].Intensity) / 2;

                                if (goodPeaksOnly[countHarmonics].Item2 > intensityOfZState * 0.5 && goodPeaksOnly[countHarmonics].Item2 < intensityOfZState * 2)
                                {
                                    int chargeOfPeak = goodPeaksOnly[countHarmonics].Item3;
                                    // The first accepted candidate for a charge wins, and later
                                    // ones with the same charge are ignored.
                                    if (!zOrHarmonicsToCompareWith.Any(x => x.Charge == chargeOfPeak))
                                        zOrHarmonicsToCompareWith.Add(new MSPeak(goodPeaksOnly[countHarmonics].Item1, goodPeaksOnly[countHarmonics].Item2, chargeOfPeak, null, ""));
                                }
                            }
                        }
                    }

                    // BestStretchMatchingChargeState walks both lists forward, so the candidates
                    // must be in ascending m/z like the predictions.
                    zOrHarmonicsToCompareWith = zOrHarmonicsToCompareWith.OrderBy(x => x.Mz).ToList();
                    var bestStretchResult = BestStretchMatchingChargeState(zOrHarmonicsToCompareWith, inBetweenPeaksLibrary[n]);

                    candidateHarmonicContainers.Add(new Tuple<Tuple<double, int>, List<MSPeak>, int>(bestStretchResult, zOrHarmonicsToCompareWith, n));
                }
            }

            foreach (var kv in candidateHarmonicContainers)
            {
                DeconResult checkResults = null;
                // Item2 is the number of matched predictions. Multiples with no match are skipped
                // without calling ConfirmHarmonicIsAcceptable.
                if (kv.Item1.Item2 > 0)
                {
                    checkResults = ConfirmHarmonicIsAcceptable(dr, kv.Item2, kv.Item3, kv.Item1);
                    if (checkResults != null)
                    {
                        return checkResults;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Trial check against the raw spectrum for multiples 2–9, with no charge limits. It uses
        /// the same merge, score and confirm flow as the peak-list overload. The spectrum's m/z row
        /// must be ascending for the single windowed scan below.
        /// </summary>
        private DeconResult TrialHarmonicPeakCheckOfMultipleWithPeakLists(DeconResult dr, double[,] spectrum)
        {
            var orderedZStates = dr.PeakList.OrderBy(d => d.Mz).ToList();


            List<Tuple<double, double, int>> spectrumMasses = new List<Tuple<double, double, int>>();
            Dictionary<int, List<Tuple<double, int>>> inBetweenPeaksLibrary = new Dictionary<int, List<Tuple<double, int>>>();
            // This range goes up to multiple 9, so the n == 7 and n >= 8 thresholds in
            // ConfirmHarmonicIsAcceptable can be reached from here.
            for (int multiple = 2; multiple < 10; multiple++)
            {
                var inBetweenPeaks = GetInBetweenChargeStates(orderedZStates, multiple, dr.AverageMass);
                inBetweenPeaksLibrary.Add(multiple, inBetweenPeaks);
                foreach (var ibp in inBetweenPeaks)
                {
                    spectrumMasses.Add(new Tuple<double, double, int>(ibp.Item1, ibp.Item2, multiple));
                }
            }
            if (spectrumMasses.Count <= 0)
                return null;
            spectrumMasses = spectrumMasses.OrderBy(x => x.Item1).ToList();

            // Item5 stores the predicted charge as a double, because spectrumMasses keeps it as a
            // double. It is rounded back to an int further down.
            List<Tuple<int, double, double, int, double>> goodPeakList = new List<Tuple<int, double, double, int, double>>(); //originalindex,mz of spectrum, intensity of spectrum, multiple, Zstate of IbP 
            // index is the column of the most intense point seen so far in the current window, and
            // -1 means no point yet.
            int index = -1;
            int massIndex = 0;
            double toleranceInMass = 0.5;
            // There is one open window at a time, centred on the current predicted m/z with a
            // half-width of 0.5.
            double currentMass = spectrumMasses[massIndex].Item1;
            double upperBound = currentMass + toleranceInMass;
            double lowerBound = currentMass - toleranceInMass;

            for (int x = 0; x < spectrum.Length / 2; x++)
            {
                // Leaving the window closes it. Its best point, if any, is recorded, and the scan
                // moves to the next prediction in m/z order.
                if (spectrum[0, x] > upperBound)
                {
                    if (index >= 0)
                        goodPeakList.Add(new Tuple<int, double, double, int, double>(index, spectrum[0, index], spectrum[1, index], spectrumMasses[massIndex].Item3, spectrumMasses[massIndex].Item2)); //originalindex,mz of spectrum, intensity of spectrum, multiple, Zstate of IbP 
                    index = -1;
                    massIndex++;
                    if (massIndex >= spectrumMasses.Count)
                        break;
                    currentMass = spectrumMasses[massIndex].Item1;
                    upperBound = currentMass + toleranceInMass;
                    lowerBound = currentMass - toleranceInMass;
                    // Steps back to the first point inside the new window so points shared with
                    // the previous window are scanned again.
                    while (x > 0 && spectrum[0, x - 1] > lowerBound)
                        x--;
                }
                // Both bounds are strict, so a point exactly 0.5 away from the prediction is not
                // counted.
                if (spectrum[0, x] < upperBound && spectrum[0, x] > lowerBound)
                {
                    // Among the points inside the window, this keeps the one with the highest
                    // intensity, and the earliest one wins ties.
                    if (index < 0 || spectrum[1, x] > spectrum[1, index])
                        index = x;
                }
            }

            List<Tuple<Tuple<double, int>, List<MSPeak>, int>> candidateHarmonicContainers =
                new List<Tuple<Tuple<double, int>, List<MSPeak>, int>>();

            for (int n = 2; n < 10; n++)
            {
                List<Tuple<int, double, double, int, double>> goodPeaksOnly =
                    goodPeakList.Where(y => y.Item4 == n).ToList();


                if (goodPeaksOnly.Count > 0)
                {
                    var zOrHarmonicsToCompareWith = new List<MSPeak>(); //harmonics
                    for (int countPeaks = 0; countPeaks < orderedZStates.Count; countPeaks++)
                    {
                        for (int countHarmonics = 0; countHarmonics < goodPeaksOnly.Count; countHarmonics++)
                        {
                            if (goodPeaksOnly[countHarmonics].Item2 > orderedZStates[countPeaks].Mz)
                            {
                                double intensityOfZState = orderedZStates[countPeaks].Intensity;
                                if (countPeaks + 1 < orderedZStates.Count)
                                    intensityOfZState = (intensityOfZState + orderedZStates[countPeaks + 1].Intensity) / 2;

                                if (goodPeaksOnly[countHarmonics].Item3 > intensityOfZState * 0.5 && goodPeaksOnly[countHarmonics].Item3 < intensityOfZState * 2)
                                {
                                    // The charge stored as a double is rounded so that the
                                    // per-charge deduplication below compares whole numbers.
                                    int chargeOfPeak = (int)Math.Round(goodPeaksOnly[countHarmonics].Item5);
                                    if (!zOrHarmonicsToCompareWith.Any(x => x.Charge == chargeOfPeak))
                                        zOrHarmonicsToCompareWith.Add(new MSPeak(goodPeaksOnly[countHarmonics].Item2, goodPeaksOnly[countHarmonics].Item3, chargeOfPeak, null, ""));
                                }
                            }
                        }
                    }

                    zOrHarmonicsToCompareWith = zOrHarmonicsToCompareWith.OrderBy(x => x.Mz).ToList();
                    var bestStretchResult = BestStretchMatchingChargeState(zOrHarmonicsToCompareWith, inBetweenPeaksLibrary[n]);

                    candidateHarmonicContainers.Add(new Tuple<Tuple<double, int>, List<MSPeak>, int>(bestStretchResult, zOrHarmonicsToCompareWith, n));
                }
            }

            // As in the peak-list overload, the smallest acceptable multiple with a non-empty
            // stretch wins, and the method returns null when none is accepted.
            foreach (var kv in candidateHarmonicContainers)
            {
                DeconResult checkResults = null;
                if (kv.Item1.Item2 > 0)
                {
                    checkResults = ConfirmHarmonicIsAcceptable(dr, kv.Item2, kv.Item3, kv.Item1);
                    if (checkResults != null)
                    {
                        return checkResults;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Predicts the m/z values at which a mass multiple times averageMass would show peaks,
        /// limited to charges within [minCharge, maxCharge]. orderedDR must be sorted by ascending
        /// m/z and hold at least one peak, because its last element is read unconditionally. The
        /// list returned is in ascending m/z order and pairs each m/z with its charge.
        /// </summary>
        private List<Tuple<double, int>> GetInBetweenChargeStates(List<MSPeak> orderedDR, int multiple, double averageMass, int minCharge, int maxCharge)
        {
            var inBetweenPeaks = new List<Tuple<double, int>>();
            // The scaled mass is the hypothetical true mass when the observed charges are all
            // 1/multiple of the real ones.
            double monoisotopicMass = averageMass * multiple;
            // A scaled mass above the configured MaximumMass cannot be valid, so no predictions
            // are made for this multiple.
            if (monoisotopicMass > Convert.ToDouble(Parameters.GetParameter("MaximumMass")))
                return inBetweenPeaks;
            for (int i = 0; i < orderedDR.Count - 1; i++)
            {
                // Between two neighbouring observed states with charges c and c', the scaled mass
                // explains charges strictly between c·multiple and c'·multiple. For example,
                // charges 10 and 9 with multiple 3 give high 30, low 27, and predictions at
                // charges 29 and 28.
                int high = orderedDR[i].Charge * multiple, low = orderedDR[i + 1].Charge * multiple;
                // m counts down, so the m/z rises and the predicted list stays sorted.
                for (int m = high - 1; m > low; m--)
                {
                    // Charges only decrease from here on, so once one falls below minCharge the
                    // rest of this gap does too.
                    if (m < minCharge)
                        break;
                    // Charges above maxCharge are skipped without ending the loop, because lower
                    // charges later in the gap may still qualify.
                    if (m <= maxCharge)
                    {
                        double actualMz = ProteomicsUtility.ConvertMassToMz(monoisotopicMass, m, 1.007276466);
                        inBetweenPeaks.Add(new Tuple<double, int>(actualMz, m));
                    }
                }

            }
            // The last block extends the predictions past the highest-m/z observed peak, covering
            // the multiple − 1 charges just below highJ. For example, a last charge of 9 with
            // multiple 3 gives highJ 27 and j = 26, 25.
            int highJ = orderedDR[orderedDR.Count - 1].Charge * multiple;
            int lowJ = highJ - multiple;
            for (int j = highJ - 1; j > lowJ; j--)
            {
                // The charge is re-derived from the scaled mass and the last peak's measured m/z
                // rather than taken from j. Mass / m/z is roughly highJ, so chargeForZ lands near
                // j.
                int chargeForZ = (int)Math.Round((monoisotopicMass / orderedDR[orderedDR.Count - 1].Mz - (highJ - j)));
                if (j < minCharge)
                    break;
                // The charge limits are tested on j, while the stored m/z and charge use
                // chargeForZ.
                if (j <= maxCharge)
                {
                    double actualMz = ProteomicsUtility.ConvertMassToMz(monoisotopicMass, chargeForZ, 1.007276466);
                    inBetweenPeaks.Add(new Tuple<double, int>(actualMz, chargeForZ));
                }
            }
            return inBetweenPeaks;
        }

        /// <summary>
        /// Same predictions as the bounded overload, but with no charge limits. Only the
        /// MaximumMass check can make the result empty. orderedDR must be sorted by ascending m/z
        /// and must not be empty.
        /// </summary>
        private List<Tuple<double, int>> GetInBetweenChargeStates(List<MSPeak> orderedDR, int multiple, double averageMass)
        {
            var inBetweenPeaks = new List<Tuple<double, int>>();
            double monoisotopicMass = averageMass * multiple;
            if (monoisotopicMass > Convert.ToDouble(Parameters.GetParameter("MaximumMass")))
                return inBetweenPeaks;
            for (int i = 0; i < orderedDR.Count - 1; i++)
            {
                int high = orderedDR[i].Charge * multiple, low = orderedDR[i + 1].Charge * multiple;
                for (int m = high - 1; m > low; m--)
                {
                    double actualMz = ProteomicsUtility.ConvertMassToMz(monoisotopicMass, m, 1.007276466);
                    inBetweenPeaks.Add(new Tuple<double, int>(actualMz, m));
                }

            }
            int highJ = orderedDR[orderedDR.Count - 1].Charge * multiple;
            int lowJ = highJ - multiple;
            // This extends past the last observed peak exactly as in the bounded overload, using a
            // charge re-derived from the measured m/z.
            for (int j = highJ - 1; j > lowJ; j--)
            {
                int chargeForZ = (int)Math.Round((monoisotopicMass / orderedDR[orderedDR.Count - 1].Mz - (highJ - j)));
                double actualMz = ProteomicsUtility.ConvertMassToMz(monoisotopicMass, chargeForZ, 1.007276466);
                inBetweenPeaks.Add(new Tuple<double, int>(actualMz, chargeForZ));
            }

            return inBetweenPeaks;
        }

        /// <summary>
        /// Decides whether applying multiple n is justified. It returns dr rescaled in place by
        /// ChangeDeconResultByMultiple when accepted, and null otherwise. Two low-hit tests can
        /// veto the change first. For n == 2 a set of count-based rules is then applied. For every
        /// n, the stretch score must meet a per-multiple table of (fraction, match count)
        /// thresholds and cover more than half the original peak count.
        /// </summary>
        private DeconResult ConfirmHarmonicIsAcceptable(DeconResult dr, List<MSPeak> harmonicContainer, int n, Tuple<double, int> bestStretchResult)
        {
            // The first rescale works on a clone, so the lowHits test can inspect the candidate
            // result without changing dr when the answer is no.
            DeconResult matchingDeconRes = (DeconResult)dr.Clone();
            var resDrClone = ChangeDeconResultByMultiple(n, matchingDeconRes, harmonicContainer);
            // The comparer receives the original peaks marked OriginalChargeState = true and the
            // candidate harmonics marked false.
            List<NewChargeState> peaks = new List<NewChargeState>();
            foreach (var peak in dr.PeakList)
            {
                peaks.Add(new NewChargeState() { Intensity = peak.Intensity, MostAbundantMz = peak.Mz, OriginalChargeState = true });
            }
            foreach (var peak in harmonicContainer)
            {
                peaks.Add(new NewChargeState() { Intensity = peak.Intensity, MostAbundantMz = peak.Mz, OriginalChargeState = false });
            }

            // A score above 0.33 from LowHitsHarmonicComparer with parameter 0.75 rejects the
            // multiple.
            if (LowHitsHarmonicComparer(peaks, 0.75) > 0.33)
            {
                return null;
            }


            // A true result from lowHits on the rescaled clone also rejects it.
            if (lowHits(resDrClone, 0.5))
            {
                return null;
            }

            // Only for n == 2, any of these rules is enough: fewer than 3 peaks with exactly one
            // harmonic; 3–4 peaks with at least count − 1 harmonics; fewer than 7 peaks with at
            // least 4 harmonics; or harmonics outnumbering 65% of the peaks. For example, 4 peaks
            // with 3 harmonics pass the second rule.
            bool meetsBasicHarmCrit = (n == 2 && (dr.PeakList.Count < 3 && harmonicContainer.Count == 1 || dr.PeakList.Count >= 3 && dr.PeakList.Count < 5 && harmonicContainer.Count >= dr.PeakList.Count - 1 || (dr.PeakList.Count < 7 && harmonicContainer.Count >= 4) || (double)harmonicContainer.Count / (double)dr.PeakList.Count > 0.65));
            if (meetsBasicHarmCrit)
                return ChangeDeconResultByMultiple(n, dr, harmonicContainer);

            // Larger multiples need longer stretches: Item1 is the match fraction and Item2 the
            // match count from BestStretchMatchingChargeState. Each n has a
            // stricter-fraction/shorter pair and a looser-fraction/longer pair. For example, n = 3
            // passes with (0.8, 4) or (0.75, 6).
            if (n == 3 && bestStretchResult.Item1 >= 0.8 && bestStretchResult.Item2 >= 4 ||
                n == 3 && bestStretchResult.Item1 >= 0.75 && bestStretchResult.Item2 >= 6 ||
                n == 4 && bestStretchResult.Item1 > 0.83 && bestStretchResult.Item2 >= 5 ||
                n == 4 && bestStretchResult.Item1 > 0.7 && bestStretchResult.Item2 >= 8 ||
                n == 5 && bestStretchResult.Item1 >= 0.8 && bestStretchResult.Item2 >= 8 ||
                n == 5 && bestStretchResult.Item1 >= 0.7 && bestStretchResult.Item2 >= 12 ||
                n == 6 && bestStretchResult.Item1 >= 0.75 && bestStretchResult.Item2 >= 10 ||
                n == 6 && bestStretchResult.Item1 >= 0.66 && bestStretchResult.Item2 >= 12 ||
                n == 7 && bestStretchResult.Item1 >= 0.7 && bestStretchResult.Item2 >= 11 ||
                n == 7 && bestStretchResult.Item1 >= 0.65 && bestStretchResult.Item2 >= 13 ||
                n >= 8 && bestStretchResult.Item1 >= 0.66 && bestStretchResult.Item2 >= 12 ||
                (n >= 8 && bestStretchResult.Item1 >= 0.6 && bestStretchResult.Item2 >= 15))
            {
                //check to see if ruin the envelope
                if ((double)bestStretchResult.Item2 / (double)dr.PeakList.Count > 0.5)
                    return ChangeDeconResultByMultiple(n, dr, harmonicContainer);
                // The stretch met the table, but it matches no more than half as many predictions
                // as there are original peaks, so the multiple is refused.
                return null;
            }
            return null;
        }

        /// <summary>
        /// Rescales dr in place and returns the same object. It multiplies the charge of every
        /// existing peak, the average mass and the overall charge by n, then appends the harmonic
        /// peaks. The order matters: the appended peaks already carry their higher predicted
        /// charges, so multiplying first keeps them from being scaled a second time.
        /// </summary>
        private DeconResult ChangeDeconResultByMultiple(int n, DeconResult dr, List<MSPeak> harmonicContainer)
        {
            foreach (var peak in dr.PeakList)
            {
                peak.Charge = peak.Charge * n;
            }
            dr.AverageMass = dr.AverageMass * n;
            dr.Charge *= n;
            foreach (MSPeak peak in harmonicContainer)
            {
                dr.PeakList.Add(peak);
            }
            // LegPeak is set whenever a multiple is applied.
            dr.LegPeak = true;
            return dr;
        }

        /// <summary>
        /// Scores how well the candidates line up with one contiguous run of predictions.
        /// harmonicContainer and inBetweenPeaks must both be sorted by ascending m/z. It returns
        /// (fraction, count), where count is the largest number of matches from any start
        /// prediction, and fraction breaks ties. If nothing matches it returns (0, 0).
        /// </summary>
        private Tuple<double, int> BestStretchMatchingChargeState(List<MSPeak> harmonicContainer, List<Tuple<double, int>> inBetweenPeaks)
        {
            double toleranceInMz = 0.5;

            int endPoint = 0;
            int startingPoint = 0;

            int maxMatchNum = 0;
            double maxPercent = 0;

            int inBCount = inBetweenPeaks.Count;
            // Candidates below the current start prediction's m/z can never match a later start,
            // so this offset grows and later starts skip them.
            int startingPointPeakList = 0;
            for (int inBetweenPeakIndex = 0; inBetweenPeakIndex < inBCount; inBetweenPeakIndex++)
            {

                int matchnum = 0;
                int matchendPoint = 0;
                double inBetweenMz = inBetweenPeaks[inBetweenPeakIndex].Item1;
                // Every remaining candidate is matched against the predictions from the current
                // start onward. One candidate can match several predictions that lie within 0.5 of
                // each other.
                for (int peakListIndex = startingPointPeakList; peakListIndex < harmonicContainer.Count; peakListIndex++)
                {
                    var peakListMz = harmonicContainer[peakListIndex].Mz;
                    if (peakListMz < inBetweenMz)
                        startingPointPeakList++;
                    double upperError = peakListMz + toleranceInMz;
                    double lowerError = peakListMz - toleranceInMz;

                    // Because predictions are ascending, the inner scan stops at the first one
                    // beyond the candidate's upper window edge.
                    for (int inBetweenIndex = inBetweenPeakIndex; inBetweenIndex < inBCount; inBetweenIndex++)
                    {
                        var inBetweenIndexMz = inBetweenPeaks[inBetweenIndex].Item1;
                        if (upperError > inBetweenIndexMz && lowerError < inBetweenIndexMz)
                        {
                            matchnum++;
                            matchendPoint = inBetweenIndex;
                        }

                        else if (inBetweenIndexMz > upperError)
                        {
                            break;
                        }
                    }
                }
                // The denominator is the index distance from the start to the last match. Worked
                // example: starting at 2 with matches at 2, 3 and 5 gives 3 / (5 − 2) = 1.0, while
                // starting at 0 gives 3 / 5 = 0.6.
                double percMatched = (double)matchnum / (double)(matchendPoint - inBetweenPeakIndex);
                // A higher match count always wins, and among equal counts the higher fraction
                // wins.
                if (matchnum > maxMatchNum || matchnum == maxMatchNum && percMatched > maxPercent)
                {
                    // A single match at the start index gives a zero denominator and an infinite
                    // fraction, and such starts are never selected. Zero matches give NaN, which
                    // fails the comparisons above.
                    if (!double.IsInfinity(percMatched))
                    {
                        startingPoint = inBetweenPeakIndex;
                        endPoint = matchendPoint;
                        maxMatchNum = matchnum;
                        maxPercent = (double)maxMatchNum / (double)(endPoint - startingPoint);
                    }
                }
            }
            // When no start is selected, maxPercent and maxMatchNum keep their initial zeros,
            // which the trial callers treat as no candidate.
            return new Tuple<double, int>(maxPercent, maxMatchNum);
        }

    }
}
