/*
 * Matches theoretical charged fragment ions against a centroid spectrum and scores the matches.
 * Validate runs the isotopic quality validator over the ions in sorted order. It carries the
 * window start index returned by the validator into the next search, and it gathers passing charge
 * states under their fragment. ValidateAggregateScore then splits each fragment's charge states
 * into clusters of nearby charges. It writes per-charge-state and per-cluster logistic scores back
 * onto the isotopic validation results. The private scorers each reduce arrays to a number clamped
 * to [0,1].
 */
using Accord.Math;
using Accord.Statistics.Models.Regression.Fitting;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Statistics;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing.IsotopicValidation;
using Welveza.Tools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Tools;

namespace Welveza.SpectralProcessing.ProteoformValidation
{
    public class ProteoformValidator
    {
        public IIsotopicDistributionQualityValidator IsotopicDistributionQualityValidator { get; }

        public ProteoformValidator(IIsotopicDistributionQualityValidator validator)
        {
            IsotopicDistributionQualityValidator = validator;
        }

        public IList<ProteoformValidatorResult> Validate(
            ICentroidSpectrum spectrum,
            TheoreticalFragmentation fragmentation,
            IIsotopicDistributionGenerator isotopicDistributionGenerator,
            int startCharge = 1,
            int endCharge = 14,
            double minimumRequiredScore = 0.4,
            double minimumSignalToNoise = 1.0
            )
        {
            // Ions are generated only inside the spectrum's m/z range and come back sorted, which
            // the forward-moving window search below depends on.
            var ions = fragmentation.CreateSortedChargedIons(isotopicDistributionGenerator, startCharge, endCharge, spectrum.FirstMz, spectrum.LastMz);
            return Validate(spectrum, ions, minimumRequiredScore, minimumSignalToNoise);
        }

        public IList<ProteoformValidatorResult> Validate(ICentroidSpectrum spectrum, IList<TheoreticalChargedIon> sortedIons, double minimumRequiredScore = 0.4, double minimumSignalToNoise = 1.0)
        {
            return Validate(spectrum, sortedIons, 0, sortedIons.Count, minimumRequiredScore, minimumSignalToNoise);
        }

        /// <summary>
        /// Processes sortedIons from ionStartIndex up to but not including ionEndIndex. Output
        /// order follows each fragment's first passing ion.
        /// </summary>
        public IList<ProteoformValidatorResult> Validate(ICentroidSpectrum spectrum, IList<TheoreticalChargedIon> sortedIons, int ionStartIndex, int ionEndIndex, double minimumRequiredScore = 0.4, double minimumSignalToNoise = 1.0)
        {
            var validatedIons = new List<ProteoformValidatorResult>();
            var validatedIonResults = new Dictionary<TheoreticalChemicalFragment, ProteoformValidatorResult>();
            var spectrumWindowStartIndex = 0;
            // The full centroid data is fetched once and reused for every ion.
            var spectrumFullData = spectrum.GetFullCentroidData();
            for (int ionIdx = ionStartIndex; ionIdx < ionEndIndex; ionIdx++)
            {
                var ion = sortedIons[ionIdx];

                var validationResult = IsotopicDistributionQualityValidator.Validate(spectrumFullData, ion.ChargedIsotopicDistribution, spectrumWindowStartIndex);

                if (validationResult != null)
                {
                    // All three conditions must hold: flagged as a fragment, signal-to-noise at
                    // least minimumSignalToNoise, and fit score at least minimumRequiredScore.
                    if (validationResult.IsFragment && validationResult.SignaltoNoise >= minimumSignalToNoise && validationResult.FitScore >= minimumRequiredScore)
                    {
                        ProteoformValidatorResult ionResult;
                        // Keying by fragment collects several charge states of one fragment into a
                        // single result.
                        if (validatedIonResults.TryGetValue(ion.Fragment, out var tmpIonResult))
                        {
                            ionResult = tmpIonResult;
                        }
                        else
                        {
                            ionResult = new ProteoformValidatorResult(ion.Fragment);
                            validatedIons.Add(ionResult);
                            validatedIonResults.Add(ion.Fragment, ionResult);
                        }

                        ionResult.IsotopicValidationResults.Add(new ProteoformValidatorChargeStateResult(ionResult, validationResult, ion.Charge, ion.ChargedIsotopicDistribution.ChargeCarrier, ion.MonoisotopicMz));
                    }

                    // The window start advances for any non-null result, whether or not it passed
                    // the filters.
                    spectrumWindowStartIndex = validationResult.SpectrumWindowStartIndex;
                }
            }

            return validatedIons;
        }

        /// <summary>
        /// Converts an m/z at charge `charge` to an m/z at baseCharge through the neutral mass,
        /// using a proton carrier. For example, 500.5 at charge 2 to base 1 gives (1001 −
        /// 2×1.007276 + 1.007276) / 1 ≈ 999.993.
        /// </summary>
        private static double TransformToBaseCharge(int baseCharge, int charge, double[] winExpEnvelopeMz, int peakIdx)
        {
            return (winExpEnvelopeMz[peakIdx] * charge - charge * 1.007276466 + baseCharge * 1.007276466) / (baseCharge);
        }

        /// <summary>
        /// Only points whose theoretical intensity exceeds the noise count. An experimental value
        /// above twice the theoretical adds theo². One below theo adds 3×(exp−theo)², or
        /// 3×(noise−theo)² when exp is under the noise. Anything else adds (exp−theo)². The root of
        /// the sum is divided by the summed theoretical excess over noise, subtracted from 1,
        /// clamped at 0 and squared. Example: theo 10, exp 8, noise 2 give 12, then √12 ≈ 3.46,
        /// divided by 8 ≈ 0.433, giving 0.567 and a score of about 0.32.
        /// </summary>
        private double FragmentScorerInte(double[] theoreticalIntensity, double[] experimentalIntensities, double[] noise)
        {
            var sumTheoretical = 0.0;
            var sumResult = 0.0;
            for (var i = 0; i < theoreticalIntensity.Length; i++)
            {
                var theoInte = theoreticalIntensity[i];
                var expInte = experimentalIntensities[i];
                var noiseThreshold = noise[i];
                if (theoInte > noiseThreshold)
                {
                    if (expInte - theoInte > 1 * theoInte)
                    {
                        // peak is too high
                        sumResult += 1 * Math.Pow(theoInte, 2);
                    }
                    else if (expInte < theoInte)
                    {
                        if (expInte < noiseThreshold)
                        {
                            sumResult += 3 * Math.Pow((noiseThreshold - theoInte), 2);
                        }
                        else
                        {
                            sumResult += 3 * Math.Pow((expInte - theoInte), 2);
                        }
                    }
                    else
                    {
                        sumResult += Math.Pow((expInte - theoInte), 2);
                    }

                    sumTheoretical += theoInte - noiseThreshold;
                }
            }

            sumResult = Math.Sqrt(sumResult);

            //get a weighted score
            if (sumTheoretical > 0)
            {
                sumResult = 1 - (sumResult / sumTheoretical);
            }
            else
            {
                sumResult = 0;
            }
            if (sumResult < 0) { sumResult = 0; }
            else { sumResult *= sumResult; }

            return sumResult;
        }

        /// <summary>
        /// Compares squared relative deviation from the theoretical m/z, scaled by 10000, with the
        /// squared relative spread of the experimental m/z around their mean. The score is 1 minus
        /// their ratio, clamped to [0,1].
        /// </summary>
        private double FragmentScorerMz(double[] theoreticalMz, double[] experimentalMz)
        {
            var r2 = MathNet.Numerics.GoodnessOfFit.RSquared(theoreticalMz, experimentalMz);
            var mean = experimentalMz.Average();
            var sumResult2 = 0.0; //E
            var sumResult2v = 0.0; //C
            for (var i = 0; i < theoreticalMz.Length; i++)
            {
                var exp = experimentalMz[i];
                var theo = theoreticalMz[i];

                var r2v = 10000 * (Math.Pow((exp - theo) / theo, 2));

                var r2v2 = Math.Pow((exp - mean) / mean, 2);
                sumResult2 += r2v;
                sumResult2v += r2v2;
            }

            var score = 1 - (sumResult2 / (sumResult2v));
            score = Math.Max(0, Math.Min(1, score));
            return score;
        }

        /// <summary>
        /// Divides the spread of trueIntensity around the observed mean by the spread of the
        /// observed values around that same mean, then clamps to [0,1]. The two arrays may differ
        /// in length.
        /// </summary>
        private double FragmentScorerSignal(double[] observedIntensity, double[] trueIntensity)
        {
            var average = observedIntensity.Average();
            var lowerCalc = 0.0;
            for (int i = 0; i < observedIntensity.Length; i++)
            {
                lowerCalc += Math.Pow(observedIntensity[i] - average, 2);
            }
            var topCalc = 0.0;
            for (int i = 0; i < trueIntensity.Length; i++)
            {
                topCalc += Math.Pow(trueIntensity[i] - average, 2);
            }

            var score = topCalc / lowerCalc;
            score = Math.Max(0, Math.Min(1, score));
            return score;
        }

        /// <summary>
        /// Sorts charge states by charge and starts a new cluster wherever consecutive charges
        /// differ by more than 2. For example, charges 3, 4, 6, 10, 11 give {3, 4, 6} and {10, 11}.
        /// No charge states give no clusters.
        /// </summary>
        private static List<List<ProteoformValidatorChargeStateResult>> GetChargeClusters(ProteoformValidatorResult result)
        {
            var ordered = result.IsotopicValidationResults
                .OrderBy(r => r.Charge)
                .ToList();

            var clusters = new List<List<ProteoformValidatorChargeStateResult>>();
            var current = new List<ProteoformValidatorChargeStateResult>();
            int? prevCharge = null;

            foreach (var r in ordered)
            {
                int charge = r.Charge;

                if (prevCharge == null || Math.Abs(charge - prevCharge.Value) <= 2)
                {
                    current.Add(r);
                }
                else
                {
                    if (current.Count > 0)
                        clusters.Add(current);

                    current = new List<ProteoformValidatorChargeStateResult> { r };
                }

                prevCharge = charge;
            }

            if (current.Count > 0)
                clusters.Add(current);

            return clusters;
        }

        /// <summary>
        /// Mutates the results in place. Each charge state gets FitScoreMz, FitScoreSignal and
        /// ScoreEnvelope, and every state in a cluster gets the same AggregateScoreEnvelope. Scores
        /// are combined with the weights and intercept and passed through 1/(1+e^−x), so they fall
        /// in (0,1).
        /// </summary>
        public void ValidateAggregateScore(IReadOnlyList<ProteoformValidatorResult> results, IFitterScoreWeights weights)
        {
            foreach (var proteoformResult in results)
            {
                // Split charge results into charge clusters
                var clusters = GetChargeClusters(proteoformResult);

                // Calculate score for each charge cluster
                foreach (var chargeCluster in clusters)
                {
                    // Calculate composite expi and mz kernel
                    var expIList = new List<double>();
                    var expEnvelopeIList = new List<double>();
                    var theoMzLip = new List<double>();
                    var theoIList = new List<double>();
                    var theoMzList = new List<double>();
                    var expIListFlap = new List<double>();
                    double sumn = 0;

                    // With base charge 1, every charge state is compared on a singly charged m/z
                    // scale.
                    var baseCharge = 1;
                    foreach (var rr in chargeCluster)
                    {
                        var z = rr.Charge;
                        var r = rr.IsotopicValidationResult;
                        var sn = r.SignaltoNoise;
                        sumn += r.Noise;

                        var winExpMz = r.WindowExperimentalPeaks.GetMz();
                        var winExpIntensity = r.WindowExperimentalPeaks.GetIntensity();
                        var winTheoMz = r.WindowTheoreticalPeaks1.GetMz();
                        var winTheoIntensity = r.WindowTheoreticalPeaks1.GetIntensity();
                        var winExpEnvelopeMz = r.WindowExprimentalFitPeaks.GetMz();
                        var winExpEnvelopeIntensity = r.WindowExprimentalFitPeaks.GetIntensity();

                        var envMz = new List<double>();
                        var envMz2 = new List<double>();
                        var envInte = new List<double>();
                        var envInte2 = new List<double>();
                        // The theoretical window arrays are read at the same index as the fitted
                        // envelope, so they must be at least as long.
                        for (var iii = 0; iii < winExpEnvelopeMz.Length; iii++)
                        {
                            var mzt = TransformToBaseCharge(baseCharge, z, winTheoMz, iii);
                            var mzt2 = TransformToBaseCharge(baseCharge, z, winExpEnvelopeMz, iii);

                            envMz.Add(mzt2);
                            envMz2.Add(mzt);
                            envInte.Add(winExpEnvelopeIntensity[iii]);
                            envInte2.Add(winTheoIntensity[iii]);

                            //Build the exp intensity list
                            expEnvelopeIList.Add(winExpEnvelopeIntensity[iii]);

                            //Build out the aggregates
                            if (iii >= theoMzLip.Count)
                            {
                                // The first charge state to reach an isotope index opens a slot
                                // for it. Later states average m/z pairwise with the running
                                // value, so a, b, c give ((a+b)/2 + c)/2, and they sum
                                // intensities.
                                theoMzLip.Add(mzt);
                                theoMzList.Add(mzt2);
                                theoIList.Add(winTheoIntensity[iii]);
                                expIListFlap.Add(winExpEnvelopeIntensity[iii]);
                            }
                            else
                            {
                                theoMzLip[iii] = (theoMzLip[iii] + mzt) / 2;
                                theoMzList[iii] = (theoMzList[iii] + mzt2) / 2;
                                theoIList[iii] += winTheoIntensity[iii];
                                expIListFlap[iii] += winExpEnvelopeIntensity[iii];
                            }
                        }

                        var minEnvMz = envMz.Min();
                        var maxEnvMz = envMz.Max();

                        var averageEnvIntensity = envInte.Average();
                        var maxEnvIntensity = envInte.Max();

                        // Holds the envelope intensities gathered so far in this cluster. It tests
                        // whether a window peak's intensity exactly equals one of them.
                        var aggEnvMz = new HashSet<double>(expEnvelopeIList);
                        var expIntensitySubset = new List<double>();
                        for (var iii = 0; iii < winExpIntensity.Length; iii++)
                        {
                            var mzt = TransformToBaseCharge(baseCharge, z, winExpMz, iii);
                            var mzin = winExpIntensity[iii];
                            // Window peaks more than 0.01 outside the envelope's base-charge m/z
                            // span are dropped. At a signal-to-noise of exactly 100, neither
                            // intensity filter below applies.
                            if (mzt < minEnvMz - 0.01 || mzt > maxEnvMz + 0.01)
                            {
                                //Ignore since it isn't in envelope region
                                continue;
                            }
                            else if (sn < 100 && mzin > maxEnvIntensity)
                            {
                                //Low sn, ignore if greater than the max theoretical peak
                                continue;
                            }
                            else if (sn > 100 && !aggEnvMz.Contains(mzin) && mzin > averageEnvIntensity)
                            {
                                //High s/n, ignore if isn't part of original envelope and is above the average envelope intensity
                                continue;
                            }

                            expIntensitySubset.Add(mzin);
                            expIList.Add(mzin);
                        }

                        rr.IsotopicValidationResult.FitScoreMz = FragmentScorerMz(envMz2.ToArray(), envMz.ToArray());
                        rr.IsotopicValidationResult.FitScoreSignal = FragmentScorerSignal(expIntensitySubset.ToArray(), envInte.ToArray());
                        // Takes a weighted sum of this state's intensity, m/z and signal scores
                        // plus the intercept, then maps it through the logistic function on the
                        // next line.
                        var cvc = weights.IntensityWeight * rr.IsotopicValidationResult.FitScore + weights.MzWeight * rr.IsotopicValidationResult.FitScoreMz + weights.SnrWeight * rr.IsotopicValidationResult.FitScoreSignal + weights.Intercept;
                        rr.IsotopicValidationResult.ScoreEnvelope = 1 / (1 + Math.Exp(-1 * cvc));
                    }

                    // The cluster's mean noise serves as a flat threshold at every isotope index
                    // for the intensity scorer.
                    var avgNoise = sumn / chargeCluster.Count;
                    var noiseAgg = Enumerable.Repeat(avgNoise, expIListFlap.Count).ToList();

                    //Calculate aggregate score for the charge cluster
                    //intensity score
                    var intensityScore = FragmentScorerInte(theoIList.ToArray(), expIListFlap.ToArray(), noiseAgg.ToArray());
                    var mzScore = FragmentScorerMz(theoMzLip.ToArray(), theoMzList.ToArray());
                    // expIList pools the filtered window intensities of every state, and
                    // expEnvelopeIList pools their fitted envelope intensities.
                    var signalScore = FragmentScorerSignal(expIList.ToArray(), expEnvelopeIList.ToArray());

                    // Every member of the cluster receives the same aggregate score.
                    foreach (var rr in chargeCluster)
                    {
                        var cvc = weights.IntensityWeight * intensityScore + weights.MzWeight * mzScore + weights.SnrWeight * signalScore + weights.Intercept;
                        rr.IsotopicValidationResult.AggregateScoreEnvelope = 1 / (1 + Math.Exp(-1 * cvc));
                    }
                }
            }
        }

    }
}
