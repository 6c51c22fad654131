/*
 * Cleans up deconvolution output and the spectrum it came from. Two filters drop inferred masses
 * whose charge-state peaks do not stand far enough above the spectrum's sampled noise. Two removal
 * methods strip the points matched by found charge states out of a profile spectrum to make a
 * residual spectrum, and can first probe for extra charge states of each mass. The probing adds
 * accepted states to the results' own ChargeStates collections and appends the probed points to
 * the same shared index list, which RemovePeaksAndMakeNewSpectrum then leaves out. Two static
 * searches rerun runIntensePeakFaster from peaks near each mass's three most intense charge
 * states, keeping new or modification-shifted masses with at least three peaks.
 */
using MathNet.Numerics;
using Welveza.MassSpectrometry;
using Welveza.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.SpectralProcessing
{
    public partial class DeconEma : IAnalysisToInferMass
    {
        #region Filtering

        /// <summary>
        /// Keeps each mass whose charge states clear snCutoff often enough for its mass band. Each
        /// charge state is matched to a sampled-noise point by a forward walk, and its ratio is its
        /// intensity over that point's noise intensity. Kept DeconInferredMass results also get the
        /// geometric mean of those ratios. The input list itself is returned when filtering is off
        /// or there is no noise; otherwise a new list is returned.
        /// </summary>
        private List<IInferredNeutralMass> FilterLowSignalNoiseResultsFaster(List<IInferredNeutralMass> deconResults, IMzSpectrum precursorSpectrumData, double snCutoff)
        {
            // A zero or negative cutoff turns filtering off and hands back the caller's own list
            // instance.
            if (snCutoff <= 0) return deconResults;

            var sampledNoise = precursorSpectrumData.SampledNoise;
            List<IInferredNeutralMass> results = new List<IInferredNeutralMass>();
            int? maximumNumberOfResults = Parameters.GetParameter<int>(DeconParameters.MaximumNumberOfResults);
            // Without noise samples there is nothing to divide by, so the else branch returns
            // every result unfiltered.
            if (sampledNoise != null && sampledNoise.Length > 0)
            {
                var baseCaseMZ_array = sampledNoise.GetMz();
                var baseCaseIntensity_array = sampledNoise.GetIntensity();
                var length = baseCaseMZ_array.Length;

                for (int k = 0; k < deconResults.Count; k++)
                {
                    List<bool> peakWorkedSignalToNoise = new List<bool>();
                    List<double> signalToNoise = new List<double>();
                    // For one mass, a higher charge gives a lower m/z, so descending charge walks
                    // the charge states in rising m/z. On a noise array ordered by m/z, j then
                    // never needs to step back between charge states.
                    var sortedChargeStates = deconResults[k].ChargeStates.OrderByDescending(z => z.Charge).ToList();
                    var n_ChargeStates = sortedChargeStates.Count;
                    int j = 0;
                    int i = 0;
                    int bestPick = 0;

                    // A result with no charge states makes this index access throw.
                    double chargeSatetMZ = GetMostAbundantMz(sortedChargeStates[i]);

                    // j moves forward while each step brings the noise m/z closer to the current
                    // charge state. The ratio is taken at j, the first point whose distance did
                    // not shrink, not at bestPick. Example: noise m/z 500, 600, 700 and a charge
                    // state at 640. j=0 seeds bestPick. j=1 is 40 away against 140, so it is
                    // picked. j=2 is 60 away against 40, so intensity[2] is used. Charge states
                    // still unmatched when j runs off the end get no entry and cannot count toward
                    // the score.
                    while (j < length & i < n_ChargeStates)
                    {
                        // This gets the distance of the value on the sampled noise to the mass of the idealized spectrum we created out of the deconvolution results
                        double distanceActual = Math.Abs(baseCaseMZ_array[j] - chargeSatetMZ);
                        //If the distance when we move forward is less than the previous distance, we move forward. It's convoluted, but basically we iterate through the array until our validation distance starts to increase
                        if (Math.Abs(baseCaseMZ_array[bestPick] - chargeSatetMZ) > distanceActual || j == 0)
                        {
                            // The j == 0 case seeds bestPick with the first noise point, because
                            // there is nothing yet to compare against.
                            bestPick = j;
                            j++;
                            continue;
                        }
                        else
                        {
                            // A zero noise intensity makes the ratio infinite, which passes, or
                            // NaN for zero signal, which fails the cutoff comparison.
                            var nSNR = sortedChargeStates[i].Intensity / baseCaseIntensity_array[j];
                            signalToNoise.Add(nSNR);
                            if (nSNR > snCutoff)
                            {
                                peakWorkedSignalToNoise.Add(true);
                            }
                            else
                            {
                                peakWorkedSignalToNoise.Add(false);
                            }
                            // j is not reset, so the next, lower-m/z-ordered charge state resumes
                            // the walk from the current noise point.
                            i++;
                            if (i < sortedChargeStates.Count)
                            {
                                chargeSatetMZ = GetMostAbundantMz(sortedChargeStates[i]);
                            }
                        }
                    }

                    // Entry p of peakWorkedSignalToNoise lines up with sortedChargeStates[p],
                    // because entries are appended in order of i. goodScore counts every passing
                    // state, and goodChargeStateScore counts only the passing ones that are
                    // DeconChargeState.
                    int goodScore = 0;
                    int goodChargeStateScore = 0;
                    for (int p = 0; p < peakWorkedSignalToNoise.Count; p++)
                    {
                        if (peakWorkedSignalToNoise[p])
                        {
                            goodScore++;
                            if (sortedChargeStates[p] is DeconChargeState)
                            {
                                goodChargeStateScore++;
                            }
                        }
                    }

                    double mass = deconResults[k].Mass;
                    // Heavier masses need more charge states above the cutoff. Example: a mass of
                    // 20000 passes with 4 DeconChargeState hits or with 5 hits of any kind. Each
                    // branch holds only its own mass band, so a heavy mass cannot pass on the
                    // smaller count of a lighter band.
                    if (mass > 30000 && goodChargeStateScore >= 5 ||
                        mass > 18000 && mass <= 30000 && goodChargeStateScore >= 4 ||
                        mass > 13000 && mass <= 18000 && goodChargeStateScore >= 3 ||
                        mass >= 5000 && mass <= 13000 && goodChargeStateScore >= 2 ||
                        mass < 5000 && goodChargeStateScore >= 2 ||
                        mass > 30000 && goodScore >= 6 ||
                        mass > 18000 && mass <= 30000 && goodScore >= 5 ||
                        mass > 13000 && mass <= 18000 && goodScore >= 4 ||
                        mass >= 5000 && mass <= 13000 && goodScore >= 3 ||
                        mass < 5000 && goodScore >= 2)
                    {
                        // Only DeconInferredMass carries GeoMeanSignalToNoise; other result kinds
                        // are kept as they are.
                        var inferredMass = deconResults[k] as DeconInferredMass;
                        if (inferredMass != null)
                        {
                            // The mean covers every matched charge state's ratio, including those
                            // below the cutoff.
                            inferredMass.GeoMeanSignalToNoise = CalculateGeometricMean(signalToNoise);
                            results.Add(deconResults[k]);
                        }
                        else {
                            results.Add(deconResults[k]);
                        }
                    }
                }
            }
            else
            {
                return deconResults;
            }

            return results;
        }

        /// <summary>
        /// Takes the exponential of the mean natural log, so 2 and 8 give exp((ln 2 + ln 8) / 2) =
        /// 4. The sum is kept in float, so the result has float precision despite the double return
        /// type. An empty list gives 0/0 = NaN, a zero value drives the log to negative infinity
        /// and the result to 0, and a negative value gives NaN.
        /// </summary>
        private double CalculateGeometricMean(List<double> values)
        {
            int N = values.Count;
            float sum = 0;
            for (int i = 0; i < N; i++)
            {
                sum = sum + (float)Math.Log(values[i]);
            }
            sum = sum / N;
            return (float)Math.Exp(sum);
        }

        /// <summary>
        /// Works on a copy of the input list and drops each result with fewer than two charge
        /// states above snCutoff, whatever its mass. It sets no geometric mean. Each charge state
        /// gets a fresh noise walk from the first point.
        /// </summary>
        private List<IInferredNeutralMass> FilterLowSignalNoiseResultsNative(List<IInferredNeutralMass> deconResultCollection, IMzSpectrum precursorSpectrumData, double snCutoff)
        {
            // Results are removed from this copy, so the caller's collection is left unchanged.
            var nResults = deconResultCollection.ToList();
            if (snCutoff <= 0) return nResults;

            var sampledNoise = precursorSpectrumData.SampledNoise;
            List<IInferredNeutralMass> resultsToRemove = new List<IInferredNeutralMass>();
            // An empty noise array still enters this branch. The walk then never runs, every
            // goodScore stays 0, and every result is removed.
            if (sampledNoise != null)
            {
                var baseCaseMZ_array = sampledNoise.GetMz();
                var baseCaseIntensity_array = sampledNoise.GetIntensity();

                for (int k = 0; k < nResults.Count; k++)
                {
                    List<bool> peakWorkedSignalToNoise = new List<bool>();
                    var sortedChargeStates = nResults[k].ChargeStates.OrderByDescending(z => z.Charge).ToList();

                    int j = 0;
                    int i = 0;
                    int bestPick = 0;

                    // A result with no charge states skips the walk, scores 0 and is removed,
                    // rather than throwing as the faster filter does.
                    while (j < baseCaseMZ_array.Length && i < sortedChargeStates.Count)
                    {
                        // This gets the distance of the value on the sampled noise to the mass of the idealized spectrum we created out of the deconvolution results
                        double distanceActual = Math.Abs(baseCaseMZ_array[j] - GetMostAbundantMz(sortedChargeStates[i]));
                        //If the distance when we move forward is less than the previous distance, we move forward. It's convoluted, but basically we iterate through the array until our validation distance starts to increase
                        if (Math.Abs(baseCaseMZ_array[bestPick] - GetMostAbundantMz(sortedChargeStates[i])) > distanceActual || j == 0)
                        {
                            bestPick = j;
                            j++;
                            continue;
                        }
                        else
                        {
                            if (sortedChargeStates[i].Intensity / baseCaseIntensity_array[j] > snCutoff)
                            {
                                peakWorkedSignalToNoise.Add(true);
                            }
                            else {
                                peakWorkedSignalToNoise.Add(false);
                            }
                            i++;
                            // Resetting j makes the next charge state scan from the first noise
                            // point again, with bestPick reseeded through the j == 0 case.
                            j = 0;
                        }
                    }

                    int goodScore = 0;
                    for (int p = 0; p < peakWorkedSignalToNoise.Count; p++) {
                        if (peakWorkedSignalToNoise[p])
                        {
                            goodScore++;
                        }
                    }

                    if (goodScore < 2)
                    {
                        resultsToRemove.Add(nResults[k]);
                    }
                }
            }

            // Removal is deferred until all scoring is done, so the indices used in the scoring
            // loop stay valid.
            foreach (var result in resultsToRemove)
            {
                nResults.Remove(result);
            }

            return nResults;
        }

        #endregion Filtering

        /// <summary>
        /// Collects, for every charge state of every result, the spectrum indices inside a ±1.0 m/z
        /// window around its most abundant m/z. It rescans from the start of the spectrum for each
        /// charge state. Overlapping windows can add an index more than once, which does not matter
        /// because the final copy only tests membership.
        /// </summary>
        public IProfileSpectrum RemoveFoundPoints(IMzSpectrum profileSpectrum, ICollection<IInferredNeutralMass> deconOutput, bool lookForAdditionalChargeStates)
        {
            List<int> indicesToRemove = new List<int>();
            // param is the window's half-width in m/z, with strict bounds. For example, a charge
            // state at 800.4 marks points with 799.4 < m/z < 801.4.
            var param = 1.0;
            var relevantDataMz = profileSpectrum.GetMz();
            var relevantDataIntensity = profileSpectrum.GetIntensity();
            var allPointsCount = profileSpectrum.Length;

            foreach (var deconResult in deconOutput)
            {
                foreach (var chargeState in deconResult.ChargeStates)
                {
                    var index = 0;
                    var isoMZ = GetMostAbundantMz(chargeState);
                    while (index < allPointsCount)
                    {
                        if (relevantDataMz[index] > 0)
                        {
                            index++;
                            while (index < allPointsCount && relevantDataMz[index] > isoMZ - param && relevantDataMz[index] < isoMZ + param)
                            {
                                indicesToRemove.Add(index);
                                index++;
                            }
                        }
                    }
                }
            }

            // The probe appends the points it inspects near the ideal m/z of missing charges to
            // indicesToRemove, so those points leave the residual spectrum as well.
            if (lookForAdditionalChargeStates)
            {
                var addl = LookForAdditionalChargeStates(relevantDataMz, relevantDataIntensity, deconOutput, indicesToRemove);
            }

            // The original sampled noise is carried into the residual spectrum.
            return RemovePeaksAndMakeNewSpectrum(relevantDataMz, relevantDataIntensity, indicesToRemove, profileSpectrum.SampledNoise);
        }

        /// <summary>
        /// Does the same work in one forward pass with a narrower ±0.3 window. All charge states
        /// are pooled and sorted by MostAbundantMz, and a single spectrum index is shared across
        /// them. This relies on the spectrum's m/z rising with index.
        /// </summary>
        public IProfileSpectrum RemoveFoundPointsFaster(IMzSpectrum profileSpectrum, ICollection<IInferredNeutralMass> deconOutput, bool lookForAdditionalChargeStates)
        {
            List<int> indicesToRemove = new List<int>();
            var param = 0.3;
            var relevantDataMz = profileSpectrum.GetMz();
            var relevantDataIntensity = profileSpectrum.GetIntensity();
            var allPointsCount = profileSpectrum.Length;
            // Charge states from every result are pooled, so neighbouring states of different
            // masses are handled in one m/z-ordered sweep.
            var chargeStates = new List<IInferredChargeState>();
            foreach (var deconResult in deconOutput)
            {
                foreach (var chargeState in deconResult.ChargeStates)
                {
                    chargeStates.Add(chargeState);
                }
            }

            // Any exception is printed and the method goes on to build the spectrum from the
            // indices collected up to that point.
            try
            {
                var allChargeStates = chargeStates.OrderBy(x => x.MostAbundantMz);
                var index = 0;
                foreach (var chargeState in allChargeStates)
                {
                    var isoMZ = GetMostAbundantMz(chargeState);
                    // index is declared outside the loop, so each charge state resumes where the
                    // previous one stopped. Example: points 500.0, 500.2, 500.5, 501.0 with a
                    // state at 500.3 give the window (500.0, 500.6). Point 0 is skipped, points 1
                    // and 2 are marked, and the scan breaks with index on point 3 for the next
                    // state.
                    for (; index < allPointsCount; index++)
                    {
                        var wasFound = false;
                        while (index < allPointsCount && relevantDataMz[index] > isoMZ - param && relevantDataMz[index] < isoMZ + param)
                        {
                            indicesToRemove.Add(index);
                            wasFound = true;
                            index++;
                        }
                        // When the window run reaches the end of the spectrum, wasFound is true
                        // and short-circuits the check, so relevantDataMz is never read past the
                        // end. break also skips the for-loop increment, so the stopping point is
                        // checked again for the next state.
                        if (wasFound || relevantDataMz[index] > isoMZ + param)
                        {
                            break;
                        }
                    }
                }

                if (lookForAdditionalChargeStates)
                {
                    var addl = LookForAdditionalChargeStates(relevantDataMz, relevantDataIntensity, deconOutput, indicesToRemove);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + ex.InnerException?.Message);
            }
            return RemovePeaksAndMakeNewSpectrum(relevantDataMz, relevantDataIntensity, indicesToRemove, profileSpectrum.SampledNoise);
        }

        /// <summary>
        /// For each result, steps from its most intense charge up to maxCharge and then down to 1.
        /// For each charge not yet present whose ideal m/z lies inside the spectrum, it finds the
        /// most intense point within ±0.33 m/z and asks AddNewChargeState whether to accept it.
        /// Accepted states are added to the input result itself, and the returned list holds copies
        /// of the updated results.
        /// </summary>
        private List<IInferredNeutralMass> LookForAdditionalChargeStates(double[] mz, double[] intensity, ICollection<IInferredNeutralMass> deconOutput, List<int> indexToRemove)
        {
            List<IInferredNeutralMass> newOutput = new List<IInferredNeutralMass>();
            var length = mz.Length;
            // Empty arrays leave nothing to probe, so a copy of the input list is returned.
            if (length == 0 || intensity.Length == 0) return deconOutput.ToList();

            // The first and last m/z serve as the spectrum's range, which holds when mz ascends.
            var minMZ = mz.First();
            var maxMZ = mz.Last();

            var references = deconOutput.ToList();
            double peakTolerance = 0.33;
            // The highest charge is the one that would put MaximumMass at the lowest m/z. For
            // example, 50000 over a minMZ of 500 gives 100, and the upward loop stops at 99.
            var maxCharge = (int)(Convert.ToDouble(Parameters.GetParameter("MaximumMass")) / minMZ);
            for (int i = 0; i < references.Count; i++)
            {
                List<int> knownChargeStates = new List<int>();
                foreach (var chargeStates in references[i].ChargeStates)
                {
                    knownChargeStates.Add(chargeStates.Charge);
                }
                // First() throws for a result with no charge states.
                var mostAbundantCharge = references[i].ChargeStates.OrderByDescending(z => z.Intensity).First().Charge;
                int misses = 0;
                int missesHigh = 0;
                int missesLow = 0;
                // Raising the charge lowers the ideal m/z, so this pass looks below the most
                // abundant peak in m/z.
                for (int q = mostAbundantCharge; q < maxCharge; q++)
                {
                    var idealMZ = Tools.ProteomicsUtility.ConvertMassToMz(references[i].Mass, q, 1.007276466);
                    // Charges already present, or whose ideal m/z falls outside the spectrum, are
                    // skipped without counting as a miss.
                    if (idealMZ > minMZ && idealMZ < maxMZ && knownChargeStates.Contains(q) == false)
                    {
                        var k = 0;
                        int bestIndex = -1;
                        while (k < length)
                        {
                            if (mz[k] > 0)
                            {
                                k++;
                                while (k < length && mz[k] > idealMZ - peakTolerance && mz[k] < idealMZ + peakTolerance)
                                {
                                    if (bestIndex < 0 || intensity[k] > intensity[bestIndex])
                                    {
                                        bestIndex = k;
                                    }
                                    indexToRemove.Add(k);
                                    k++;
                                }
                            }
                        }
                        if (bestIndex > 0)
                        {
                            // The new state records the best point's intensity and the ideal m/z,
                            // not the point's measured m/z.
                            var updatedMZ = intensity[bestIndex];
                            var difference = idealMZ;
                            IInferredChargeState addedState = AddNewChargeState(q, updatedMZ, difference, references[i], false, mostAbundantCharge);
                            if (addedState != null)
                            {
                                // The state is added to the input result's collection, so later
                                // calls to AddNewChargeState for this mass see it as a neighbour.
                                references[i].ChargeStates.Add(addedState);
                                // An accepted state does not reset the miss counters, so misses
                                // accumulate over the whole pass.
                                continue;
                            }
                            else
                            {
                                // misses and missesHigh rise together here, so the pass ends at
                                // the third miss before the limit of four can apply.
                                missesHigh++;
                                misses++;
                                if (misses > 2)
                                {
                                    break;
                                }
                                else if (missesHigh > 4)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            missesHigh++;
                            misses++;
                            if (misses > 2 || missesHigh > 4)
                            {
                                break;
                            }
                        }
                    }
                }

                // The downward pass gets fresh miss counters. It starts at the most abundant
                // charge, which is already known and is therefore skipped.
                misses = 0;
                missesHigh = 0;
                missesLow = 0;
                for (int q = mostAbundantCharge; q >= 1; q--)
                {
                    var idealMZ = Tools.ProteomicsUtility.ConvertMassToMz(references[i].Mass, q, 1.007276466);
                    if (idealMZ > minMZ && idealMZ < maxMZ && knownChargeStates.Contains(q) == false)
                    {
                        var k = 0;
                        int bestIndex = -1;
                        while (k < mz.Length)
                        {
                            if (mz[k] > 0)
                            {
                                k++;
                                while (k < length && mz[k] > idealMZ - peakTolerance && mz[k] < idealMZ + peakTolerance)
                                {
                                    if (bestIndex < 0 || intensity[k] > intensity[bestIndex])
                                    {
                                        bestIndex = k;
                                    }
                                    indexToRemove.Add(k);
                                    k++;
                                }
                            }
                        }

                        if (bestIndex > 0)
                        {
                            var updatedMZ = intensity[bestIndex];
                            var difference = idealMZ;
                            // highside is true for charges below the most abundant one, whose m/z
                            // lies above it.
                            IInferredChargeState addedState = AddNewChargeState(q, updatedMZ, difference, references[i], true, mostAbundantCharge);
                            if (addedState != null)
                            {
                                references[i].ChargeStates.Add(addedState);
                                continue;
                            }
                            else
                            {
                                missesLow++;
                                misses++;
                                if (misses > 2)
                                {
                                    break;
                                }
                                else if (missesLow > 4)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            missesLow++;
                            misses++;
                            if (misses > 2 || missesLow > 4)
                            {
                                break;
                            }
                        }
                    }
                }

                // The cast throws for results that are not DeconInferredMass.
                newOutput.Add(new DeconInferredMass((DeconInferredMass)references[i]));
            }

            return newOutput;
        }

        /// <summary>
        /// Same search as LookForAdditionalChargeStates, with three differences. Charges are
        /// limited by the MinimumCharge and MaximumCharge parameters as well as MaximumMass. The
        /// spectrum index k moves forward only within each direction instead of rescanning from
        /// zero. On any exception, the working list is returned, with whatever states were already
        /// added.
        /// </summary>
        private List<IInferredNeutralMass> LookForAdditionalChargeStatesFaster(double[] mz, double[] intensity, ICollection<IInferredNeutralMass> deconOutput, List<int> indexToRemove)
        {
            List<IInferredNeutralMass> newOutput = new List<IInferredNeutralMass>();
            var length = mz.Length;
            if (length == 0 || intensity.Length == 0) return deconOutput.ToList();

            var minMZ = mz.First();
            var maxMZ = mz.Last();

            var references = deconOutput.ToList();
            double peakTolerance = 0.33;
            var maxMass = Convert.ToDouble(Parameters.GetParameter("MaximumMass"));
            var minCharge = Convert.ToInt32(Parameters.GetParameter(DeconParameters.MinimumCharge));
            var maxCharge = Convert.ToInt32(Parameters.GetParameter(DeconParameters.MaximumCharge));
            // For example, MaximumCharge 60 with MaximumMass 50000 and minMZ 500 gives min(60,
            // 100) = 60, so the upward loop stops at 59.
            var maxChargeByMZ = Math.Min(maxCharge, (int)(maxMass / minMZ));

            try
            {
                for (int i = 0; i < references.Count; i++)
                {
                    List<int> knownChargeStates = new List<int>();
                    foreach (var chargeStates in references[i].ChargeStates)
                    {
                        knownChargeStates.Add(chargeStates.Charge);
                    }
                    var mostAbundantCharge = references[i].ChargeStates.OrderByDescending(z => z.Intensity).First().Charge;
                    int misses = 0;
                    int missesHigh = 0;
                    int missesLow = 0;
                    // k carries over between charges within one direction. After a match it rests
                    // on the first point past the run.
                    int k = 0;
                    for (int q = mostAbundantCharge; q < maxChargeByMZ; q++)
                    {
                        var idealMZ = Tools.ProteomicsUtility.ConvertMassToMz(references[i].Mass, q, 1.007276466);
                        if (idealMZ > minMZ && idealMZ < maxMZ && knownChargeStates.Contains(q) == false)
                        {
                            int bestIndex = -1;
                            for (; k < length; k++)
                            {
                                var wasFound = false;
                                while (k < length && mz[k] > idealMZ - peakTolerance && mz[k] < idealMZ + peakTolerance)
                                {
                                    if (bestIndex < 0 || intensity[k] > intensity[bestIndex])
                                    {
                                        bestIndex = k;
                                    }
                                    wasFound = true;
                                    indexToRemove.Add(k);
                                    k++;
                                }
                                // If the run reaches the end, wasFound short-circuits the check,
                                // so mz is not read at index length.
                                if (wasFound || mz[k] > idealMZ + peakTolerance)
                                {
                                    break;
                                }
                            }

                            if (bestIndex > 0)
                            {
                                var updatedMZ = intensity[bestIndex];
                                var difference = idealMZ;
                                IInferredChargeState addedState = AddNewChargeState(q, updatedMZ, difference, references[i], false, mostAbundantCharge);
                                if (addedState != null)
                                {
                                    references[i].ChargeStates.Add(addedState);
                                    continue;
                                }
                                else
                                {
                                    missesHigh++;
                                    misses++;
                                    if (misses > 2)
                                    {
                                        break;
                                    }
                                    else if (missesHigh > 4)
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                missesHigh++;
                                misses++;
                                if (misses > 2 || missesHigh > 4)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    misses = 0;
                    missesHigh = 0;
                    missesLow = 0;
                    // k goes back to the start of the spectrum for the downward pass.
                    k = 0;
                    // The downward pass stops at MinimumCharge instead of 1.
                    for (int q = mostAbundantCharge; q >= minCharge; q--)
                    {
                        var idealMZ = Tools.ProteomicsUtility.ConvertMassToMz(references[i].Mass, q, 1.007276466);
                        if (idealMZ > minMZ && idealMZ < maxMZ && knownChargeStates.Contains(q) == false)
                        {
                            int bestIndex = -1;
                            for (; k < mz.Length; k++)
                            {
                                var wasFound = false;
                                while (k < length && mz[k] > idealMZ - peakTolerance && mz[k] < idealMZ + peakTolerance)
                                {
                                    if (bestIndex < 0 || intensity[k] > intensity[bestIndex])
                                    {
                                        bestIndex = k;
                                    }
                                    wasFound = true;
                                    indexToRemove.Add(k);
                                    k++;
                                }
                                if (wasFound || mz[k] > idealMZ + peakTolerance)
                                {
                                    break;
                                }
                            }

                            if (bestIndex > 0)
                            {
                                var updatedMZ = intensity[bestIndex];
                                var difference = idealMZ;
                                IInferredChargeState addedState = AddNewChargeState(q, updatedMZ, difference, references[i], true, mostAbundantCharge);
                                if (addedState != null)
                                {
                                    references[i].ChargeStates.Add(addedState);
                                    continue;
                                }
                                else
                                {
                                    missesLow++;
                                    misses++;
                                    if (misses > 2)
                                    {
                                        break;
                                    }
                                    else if (missesLow > 4)
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                missesLow++;
                                misses++;
                                if (misses > 2 || missesLow > 4)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    newOutput.Add(new DeconInferredMass((DeconInferredMass)references[i]));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + ex.InnerException?.Message);
                // references holds the same result objects as the input, so states added before
                // the failure remain on them.
                return references;
            }
            return newOutput;
        }

        /// <summary>
        /// Accepts a candidate charge only if it sits next to the outermost known charge on its
        /// side, and its intensity is close enough to that neighbour's. On the high side, the
        /// candidate must be under 1.5 times the neighbour and above 0.1 times it. On the low side,
        /// it must be under 1.5 times the neighbour and above 0.25 times it. Accepted charges get a
        /// NewChargeState with no monoisotopic m/z; any other charge yields null.
        /// </summary>
        private IInferredChargeState AddNewChargeState(int charge, double intensity, double mostAbundantMZ, IInferredNeutralMass deconResult, bool highside, int mostAbundantCharge)
        {
            var isRealCharge = false;
            var allChargeState = deconResult.ChargeStates.OrderBy(z => z.Charge).ToList();
            // wasFound is the position of the most abundant charge in the charge-sorted list, and
            // each side's scan starts from it.
            var wasFound = allChargeState.FindIndex(x => x.Charge == mostAbundantCharge);
            if (highside)
            {
                var bestIndex = -1;
                // The signed difference shrinks as l falls, so bestIndex ends on the lowest known
                // charge. Example: known charges 10, 11, 12 with 12 most abundant, and a candidate
                // of 9 at intensity 300. The lowest charge, 10, has intensity 400. 400/300 ≈ 1.33
                // > 0.67 and 300/400 = 0.75 > 0.1, so the candidate is accepted. A candidate of 8
                // fails because it is 2 away.
                for (var l = wasFound; l >= 0; l--)
                {
                    if (bestIndex < 0 || allChargeState[l].Charge - charge < allChargeState[bestIndex].Charge - charge)
                    {
                        bestIndex = l;
                    }
                }

                if (bestIndex >= 0 && Math.Abs(charge - allChargeState[bestIndex].Charge) < 2 &&
                    allChargeState[bestIndex].Intensity / intensity > 0.67 &&
                    intensity / allChargeState[bestIndex].Intensity > 0.1)
                {
                    isRealCharge = true;
                }
            }
            else
            {
                var bestIndex = -1;
                // charge minus a known charge shrinks as the known charge rises, so bestIndex ends
                // on the highest known charge. Example: known charges 10 to 12 with 10 most
                // abundant, and a candidate of 13 at intensity 200. Charge 12 has intensity 250.
                // 250/200 = 1.25 > 0.67 and 200/250 = 0.8 > 0.25, so the candidate is accepted.
                for (var m = wasFound; m < allChargeState.Count; m++)
                {
                    if (bestIndex < 0 || charge - allChargeState[m].Charge < charge - allChargeState[bestIndex].Charge)
                    {
                        bestIndex = m;
                    }
                }

                // This gap test is signed, so any candidate no more than one charge above the
                // highest known charge passes it.
                if (bestIndex >= 0 && charge - allChargeState[bestIndex].Charge < 2 &&
                    allChargeState[bestIndex].Intensity / intensity > 0.67 &&
                    intensity / allChargeState[bestIndex].Intensity > 0.25)
                {
                    isRealCharge = true;
                }
            }

            if (isRealCharge)
            {
                return new NewChargeState()
                {
                    Charge = charge,
                    Intensity = intensity,
                    MostAbundantMz = mostAbundantMZ,
                    MonoisotopicMz = null
                };
            }

            return null;
        }

        /// <summary>
        /// Copies every point whose index is not in indicesToRemove, keeping the two arrays aligned
        /// by index. Duplicate or out-of-range indices have no effect. Contains is a linear search,
        /// so the cost is the number of points times the list length.
        /// </summary>
        public IProfileSpectrum RemovePeaksAndMakeNewSpectrum(double[] mz, double[] intensity, List<int> indicesToRemove, ISampledNoise sampledNoise = null)
        {
            var newMZ = new List<double>();
            var newIntensity = new List<double>();

            for (int i = 0; i < mz.Length; i++)
            {
                if (indicesToRemove.Contains(i) == false)
                {
                    newMZ.Add(mz[i]);
                    newIntensity.Add(intensity[i]);
                }
            }

            return new ProfileSpectrum(newMZ.ToArray(), newIntensity.ToArray(), sampledNoise);
        }

        /// <summary>
        /// For the three most intense charge states of each found mass, finds the exact peak at
        /// their most abundant m/z. Each peak within the tolerance below and above is then used to
        /// rerun runIntensePeakFaster at that charge, within the parameter charge limits.
        /// Candidates with at least three peaks whose mass does not match any mass held so far
        /// become new results. returnAllMasses chooses between the input plus the new masses and
        /// the new masses alone.
        /// </summary>
        private static List<IInferredNeutralMass> LookForAdditionalMassesAroundFoundMasses(List<IInferredNeutralMass> deconMasses, MSPeakCollection peakCollection, DeconParameters deconParameters, bool returnAllMasses)
        {
            // A missing or empty peak collection gives an empty list, even when returnAllMasses
            // asks for the input masses back.
            if (peakCollection == null || !peakCollection.Any()) return new List<IInferredNeutralMass>();
            double peakTolerancePPM = Convert.ToDouble(deconParameters.GetParameter(DeconParameters.PeakTolerancePPM));
            var peakTolerance = Tolerance.Create(Convert.ToDouble(deconParameters.GetParameter(DeconParameters.MzToleranceWhenLookingForAdditionalMasses)));
            var additionalChargeStateTolerance = Tolerance.Create(2.2);
            var minCharge = deconParameters.GetParameter<int>(DeconParameters.MinimumCharge);
            var maxCharge = deconParameters.GetParameter<int>(DeconParameters.MaximumCharge);
            var useSummedIntensity = deconParameters.GetParameter<bool>(DeconParameters.UseSummmedIntensity);

            var cumulativeResults = new List<IInferredNeutralMass>(deconMasses);
            var generatedResults = new List<IInferredNeutralMass>();

            foreach (var result in deconMasses)
            {
                var mostAbundantChargeStates = result.ChargeStates.OrderByDescending(x => x.Intensity).Take(3);
                foreach (var chargeState in mostAbundantChargeStates)
                {
                    if (chargeState.MostAbundantMz != null)
                    {
                        double resultMz = (double)chargeState.MostAbundantMz;
                        var closestPeak = new MSPeak(resultMz, chargeState.Intensity, 0, null, "");
                        var peakList = peakCollection.ToList();
                        // List.BinarySearch returns a negative number when no peak has exactly
                        // this m/z, so the check below skips such charge states. It also needs the
                        // peaks ordered as AscendingMZComparer expects.
                        var closestPeakIndex = peakList.BinarySearch(closestPeak, new AscendingMZComparer());
                        // index keeps its own copy because the downward search takes
                        // closestPeakIndex by ref and may move it. The upward search still starts
                        // from the found peak.
                        var index = closestPeakIndex;
                        if (closestPeakIndex <= peakCollection.Count && closestPeakIndex >= 0)
                        {
                            //look for lower mass version of new mass
                            foreach (var peak in peakCollection.FindAllWithinMassToleranceDown(resultMz, peakTolerance, ref closestPeakIndex))
                            {
                                var resultCollectionNew = new DeconResultCollection();
                                resultCollectionNew = runIntensePeakFaster(chargeState.Charge, minCharge, chargeState.Charge, maxCharge, peakTolerancePPM, peak, peakCollection, resultCollectionNew, 0, useSummedIntensity);
                                if (resultCollectionNew.Any())
                                {
                                    foreach (var candidate in resultCollectionNew)
                                    {
                                        if (candidate.PeakList.Count >= 3)
                                        {
                                            bool isUnique = true;
                                            // cumulativeResults grows during the search, so when
                                            // two candidates fall within the 2.2 tolerance of each
                                            // other, only the first one found is kept.
                                            foreach (var existing in cumulativeResults)
                                            {
                                                if (additionalChargeStateTolerance.IsWithinTolerance(existing.Mass, candidate.AverageMass) == 0)
                                                {
                                                    isUnique = false;
                                                }
                                            }
                                            if (isUnique)
                                            {
                                                var newResult = CreateInferredMass(candidate);
                                                cumulativeResults.Add(newResult);
                                                generatedResults.Add(newResult);
                                            }
                                        }
                                    }
                                }
                            }

                            //look for higher mass version of new mass
                            foreach (var peak in peakCollection.FindAllWithinMassTolerance(resultMz, peakTolerance, ref index))
                            {
                                var resultCollectionNew = new DeconResultCollection();
                                resultCollectionNew = runIntensePeakFaster(chargeState.Charge, minCharge, chargeState.Charge, maxCharge, peakTolerancePPM, peak, peakCollection, resultCollectionNew, 0, useSummedIntensity);
                                if (resultCollectionNew.Any())
                                {
                                    foreach (var candidate in resultCollectionNew)
                                    {
                                        if (candidate.PeakList.Count >= 3)
                                        {
                                            bool isUnique = true;
                                            foreach (var existing in cumulativeResults)
                                            {
                                                if (additionalChargeStateTolerance.IsWithinTolerance(existing.Mass, candidate.AverageMass) == 0)
                                                {
                                                    isUnique = false;
                                                }
                                            }
                                            if (isUnique)
                                            {
                                                var newResult = CreateInferredMass(candidate);
                                                cumulativeResults.Add(newResult);
                                                generatedResults.Add(newResult);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // generatedResults holds only masses added in this call, in the order found.
            if (!returnAllMasses)
            {
                return generatedResults;
            }

            return cumulativeResults;
        }

        /// <summary>
        /// Works like LookForAdditionalMassesAroundFoundMasses, with two differences. It searches
        /// only upward in m/z, over a window wide enough for the largest modification at that
        /// charge. It keeps a candidate only if it is new and its average mass matches the found
        /// mass plus one of modificationsToConsider.
        /// </summary>
        private static List<IInferredNeutralMass> LookForModificationsAroundFoundMasses(List<IInferredNeutralMass> deconMasses, MSPeakCollection peakCollection, List<double> modificationsToConsider, DeconParameters deconParameters, bool returnAllMasses)
        {
            // An empty modificationsToConsider makes Max() throw once a peak is matched.
            if (peakCollection == null || !peakCollection.Any()) return new List<IInferredNeutralMass>();
            double peakTolerancePPM = Convert.ToDouble(deconParameters.GetParameter(DeconParameters.PeakTolerancePPM));
            var peakTolerance = Tolerance.Create(Convert.ToDouble(deconParameters.GetParameter(DeconParameters.MzToleranceWhenLookingForAdditionalMasses)));
            var additionalChargeStateTolerance = Tolerance.Create(2.2);
            var minCharge = deconParameters.GetParameter<int>(DeconParameters.MinimumCharge);
            var maxCharge = deconParameters.GetParameter<int>(DeconParameters.MaximumCharge);
            var useSummedIntensity = deconParameters.GetParameter<bool>(DeconParameters.UseSummmedIntensity);

            var cumulativeResults = new List<IInferredNeutralMass>(deconMasses);
            var generatedResults = new List<IInferredNeutralMass>();

            foreach (var result in deconMasses)
            {
                var mostAbundantChargeStates = result.ChargeStates.OrderByDescending(x => x.Intensity).Take(3);
                foreach (var chargeState in mostAbundantChargeStates)
                {
                    if (chargeState.MostAbundantMz != null)
                    {
                        double resultMz = (double)chargeState.MostAbundantMz;
                        var closestPeak = new MSPeak(resultMz, chargeState.Intensity, 0, null, "");
                        var peakList = peakCollection.ToList();
                        var closestPeakIndex = peakList.BinarySearch(closestPeak, new AscendingMZComparer());
                        var index = closestPeakIndex;
                        if (closestPeakIndex <= peakCollection.Count && closestPeakIndex >= 0)
                        {
                            // The window is in m/z: the largest modification mass spread over the
                            // charge, plus 0.5. For example, modifications 16 and 80 at charge 10
                            // give 80/10 + 0.5 = 8.5.
                            var searchWindow = modificationsToConsider.Max() / chargeState.Charge + 0.5;
                            //look for higher mass version of new mass
                            foreach (var peak in peakCollection.FindAllWithinMassTolerance(resultMz, Tolerance.Create(searchWindow), ref index))
                            {
                                var resultCollectionNew = new DeconResultCollection();
                                resultCollectionNew = runIntensePeakFaster(chargeState.Charge, minCharge, chargeState.Charge, maxCharge, peakTolerancePPM, peak, peakCollection, resultCollectionNew, 0, useSummedIntensity);
                                if (resultCollectionNew.Any())
                                {
                                    foreach (var candidate in resultCollectionNew)
                                    {
                                        if (candidate.PeakList.Count >= 3)
                                        {
                                            bool isUnique = true;
                                            foreach (var existing in cumulativeResults)
                                            {
                                                if (additionalChargeStateTolerance.IsWithinTolerance(existing.Mass, candidate.AverageMass) == 0)
                                                {
                                                    isUnique = false;
                                                }
                                            }
                                            if (isUnique)
                                            {
                                                Tolerance modificationTolerance = Tolerance.Create(1.1);
                                                bool inModificationWindow = false;
                                                foreach (var modification in modificationsToConsider)
                                                {
                                                    // Each candidate is checked against the found mass
                                                    // shifted by every modification, such as 12000 + 80
                                                    // = 12080 for a 12000 mass, using the 1.1 tolerance.
                                                    if (modificationTolerance.IsWithinTolerance(candidate.AverageMass, result.Mass + modification) == 0)
                                                    {
                                                        inModificationWindow = true;
                                                    }
                                                }
                                                if (inModificationWindow)
                                                {
                                                    var newResult = CreateInferredMass(candidate);
                                                    cumulativeResults.Add(newResult);
                                                    generatedResults.Add(newResult);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Without returnAllMasses, only the modification-matched masses found in this call are
            // returned.
            if (!returnAllMasses)
            {
                return generatedResults;
            }

            return cumulativeResults;
        }
    }
}
