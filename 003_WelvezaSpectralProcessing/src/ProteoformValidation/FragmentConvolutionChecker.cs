/*
 * Groups validation results whose fitted experimental peaks share an m/z value, then re-fits each
 * group of two or more with non-negative least squares to split the shared signal.
 * CheckConvolutionsAndReValidate indexes every fitted peak m/z to the results that use it. It then
 * repeatedly takes the first pending result and walks that index transitively, removing each
 * reached result from the pending list so that it joins exactly one group. ProcessConvolutedGroup
 * builds a shared m/z grid and solves for one weight per member. It validates the summed weighted
 * distribution against the combined peaks, then re-validates each member against the observed
 * intensities scaled to its share. Peaks are matched by exact double equality of m/z.
 */
using MathNet.Numerics.Distributions;
using Welveza.Collections;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing.IsotopicValidation;
using System;
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.SpectralProcessing.ProteoformValidation
{
    public class FragmentConvolutionChecker
    {
        /// <summary>
        /// Returns one ConvolutedGroupResult per group, ordered by each group's first member in the
        /// input order. A group of one keeps its original result, and an empty input gives an empty
        /// list.
        /// </summary>
        public IList<ConvolutedGroupResult> CheckConvolutionsAndReValidate(IList<IIsotopicValidationResult> originalResults, IIsotopicDistributionQualityValidator validator)
        {
            List<ConvolutedGroupResult> results = new List<ConvolutedGroupResult>();

            // Keys are raw m/z doubles, so two peaks link their results only when their values are
            // exactly equal.
            var expMzToResults = new MultiValueDictionary<double, IIsotopicValidationResult>();
            foreach (var result in originalResults)
            {
                var expMz = result.WindowExprimentalFitPeaks.GetMz();
                for (int j = 0; j < result.WindowExprimentalFitPeaks.Length; j++)
                {
                    var obsMz = expMz[j];
                    expMzToResults.Add(obsMz, result);
                }
            }

            // A copy is taken so that removals during grouping leave the caller's list alone.
            var resultsToProcess = originalResults.ToList();
            while (resultsToProcess.Count > 0)
            {
                var firstResult = resultsToProcess.First();
                resultsToProcess.RemoveAt(0);

                // ToList forces the lazy iterator, which removes results from resultsToProcess
                // while it is enumerated. The whole group must be built before the loop checks
                // Count again.
                var convolutedResults = GetAllConvolutedResults(firstResult, resultsToProcess, expMzToResults).ToList();

                var convolutedResult = ProcessConvolutedGroup(convolutedResults, validator);

                results.Add(convolutedResult);
            }

            return results;
        }

        /// <summary>
        /// Depth-first walk. It yields the seed, then for each of the seed's fitted peak m/z it
        /// takes every still-pending result sharing that m/z, removes it and expands it
        /// recursively. A chain where A shares with B and B with C ends up in one group. Removing
        /// before recursing keeps a result from being yielded twice.
        /// </summary>
        private IEnumerable<IIsotopicValidationResult> GetAllConvolutedResults(IIsotopicValidationResult result, IList<IIsotopicValidationResult> currentResultsToProcess, MultiValueDictionary<double, IIsotopicValidationResult> expMzToResults)
        {
            yield return result;

            var expMz = result.WindowExprimentalFitPeaks.GetMz();
            for (int j = 0; j < expMz.Length; j++)
            {
                var obsMz = expMz[j];
                {
                    foreach (var otherResult in expMzToResults[obsMz])
                    {
                        if (currentResultsToProcess.Contains(otherResult))
                        {
                            currentResultsToProcess.Remove(otherResult);
                            foreach (var econd in GetAllConvolutedResults(otherResult, currentResultsToProcess, expMzToResults))
                            {
                                yield return econd;
                            }
                        }
                    }
                }                
            }
        }

        private ConvolutedGroupResult ProcessConvolutedGroup(IList<IIsotopicValidationResult> convolutedGroup, IIsotopicDistributionQualityValidator validator)
        {
            // A lone result needs no unmixing, so its IonResult pairs it with itself as both
            // original and new.
            if (convolutedGroup.Count == 1)
            {
                var originalResult = convolutedGroup.Single();
                var singleGroupResult = new ConvolutedGroupResult(originalResult);
                singleGroupResult.Results.Add(new IonResult(originalResult, originalResult, singleGroupResult));
                return singleGroupResult;
            }

            // The union of all members' peak m/z, sorted, forms the rows of the regression. For
            // example, members with peaks {500.1, 500.6} and {500.6, 501.1} give three rows.
            var fullMz = convolutedGroup.SelectMany((r) => r.WindowExprimentalFitPeaks.GetMz()).Distinct().OrderBy((m) => m).ToArray();
            var averageNoise = convolutedGroup.Average((r) => r.Noise);

            // Noise is set flat at the group's mean noise across every grid point, with a zero
            // baseline.
            var sampledNoise = new SampledNoise(fullMz, Enumerable.Repeat(averageNoise, fullMz.Length), Enumerable.Repeat(0.0, fullMz.Length));

            var mzToPos = new Dictionary<double, int>();
            for (int i = 0; i < fullMz.Length; i++)
            {
                mzToPos.Add(fullMz[i], i);
            }

            // Rows are grid positions and columns are members. A cell holds the member's
            // theoretical intensity at that peak, or zero where the member has no peak. The jagged
            // array feeds the solver and the rectangular copy feeds the rank test.
            var predictors = new double[fullMz.Length][];
            var predictorsMatrix = new double[fullMz.Length, convolutedGroup.Count]; //optimization for full rank calculation
            for (int i = 0; i < predictors.Length; i++)
            {
                predictors[i] = new double[convolutedGroup.Count]; // X -- r2
            }
            var observed = new double[fullMz.Length];

            var nnls = new Accord.Statistics.Models.Regression.Fitting.NonNegativeLeastSquares()
            {
                MaxIterations = 1000,
                Tolerance = 0.0001
            };

            for (int resultIdx = 0; resultIdx < convolutedGroup.Count; resultIdx++)
            {
                var result = convolutedGroup[resultIdx];
                var expMz = result.WindowExprimentalFitPeaks.GetMz();
                var expInten = result.WindowExprimentalFitPeaks.GetIntensity();
                var theoInten = result.TheoreticalChargedIsotopicDistribution.GetIntensity();

                // Precondition: the fitted experimental peaks and the theoretical distribution
                // align index by index.
                if (expMz.Length != theoInten.Length)
                {
                    throw new Exception("Result array was different length from theoretical distribution array.");
                }

                for (int i = 0; i < expMz.Length; i++)
                {
                    var obsMz = expMz[i];
                    var pos = mzToPos[obsMz];

                    var r2 = theoInten[i];
                    var obs = expInten[i];

                    predictors[pos][resultIdx] = r2;
                    predictorsMatrix[pos, resultIdx] = r2;
                    // A shared position comes from one spectrum peak, so every member containing
                    // it must report the same observed intensity.
                    if (observed[pos] > 0 && observed[pos] != obs)
                    {
                        throw new Exception("Observed intensity not consistant across results.");
                    }
                    observed[pos] = obs;
                }
            }

            // A rank below the member count means the distributions are linearly dependent on this
            // grid and the weights are not unique, so the group is rejected with an exception.
            if (Accord.Math.Matrix.Rank(predictorsMatrix) < convolutedGroup.Count)
            {
                throw new TopDownException("Theoretical isotopic distributions resulted in infinite number of solutions.");
            }

            // Finds non-negative weights w that minimize the squared difference between
            // predictors·w and observed. Weights[k] scales member k's theoretical intensities.
            var output = nnls.Learn(predictors, observed);

            var combinedObserved = new CentroidSpectrum(fullMz, observed, null, sampledNoise);

            var theoMzFinal = new double[fullMz.Length];
            var theoIntensityFinal = new double[fullMz.Length];
            var theoIntensityNotMultFinal = new double[fullMz.Length];
            // Builds the summed fitted envelope. Each position's intensity is the sum of
            // weight-scaled theoretical intensities, and theoMzFinal accumulates m/z times each
            // contribution so that it can later be divided into an intensity-weighted mean.
            for (int resultIdx = 0; resultIdx < convolutedGroup.Count; resultIdx++)
            {
                var result = convolutedGroup[resultIdx];
                var expMz = result.WindowExprimentalFitPeaks.GetMz();
                var expInten = result.WindowExprimentalFitPeaks.GetIntensity();

                var theoMz = result.TheoreticalChargedIsotopicDistribution.GetMz();
                var theoInten = result.TheoreticalChargedIsotopicDistribution.GetIntensity();

                for (int i = 0; i < expInten.Length; i++)
                {
                    var expMzv = expMz[i];
                    var pos = mzToPos[expMzv];
                    var multFactor = theoInten[i];
                    multFactor = multFactor * output.Weights[resultIdx];

                    theoMzFinal[pos] += expMzv * multFactor;
                    theoIntensityNotMultFinal[pos] += multFactor;
                    theoIntensityFinal[pos] += multFactor;
                }
            }

            for (int i = 0; i < theoMzFinal.Length; i++)
            {
                // Where the fit weights are zero for every result touching a position, the position
                // keeps its own m/z.
                theoMzFinal[i] = theoIntensityNotMultFinal[i] > 0 ? theoMzFinal[i] / theoIntensityNotMultFinal[i] : fullMz[i];
            }

            // The combined distribution uses charge 1 and the proton mass as its carrier, and its
            // first m/z is the first grid point.
            var theoIsotopeDist = new ChargedIsotopicDistribution(theoMzFinal[0], theoMzFinal, theoIntensityFinal, 1, 1.007276466);

            var combinedResult = validator.Validate(combinedObserved.GetFullCentroidData(), theoIsotopeDist, 0);

            var results = new List<IonResult>(convolutedGroup.Count);

            var convolutedGroupResult = new ConvolutedGroupResult(combinedResult);

            // Each member works on its own copy of the observed intensities, reshaped to its
            // share.
            for (int resultIdx = 0; resultIdx < convolutedGroup.Count; resultIdx++)
            {
                var result = convolutedGroup[resultIdx];
                var subtractedObservedInten = observed.ToArray();

                var expMz = result.WindowExprimentalFitPeaks.GetMz();
                var expInten = result.WindowExprimentalFitPeaks.GetIntensity();

                var theoInten = result.TheoreticalChargedIsotopicDistribution.GetIntensity();

                for (int i = 0; i < expInten.Length; i++)
                {
                    var expMzv = expMz[i];
                    var pos = mzToPos[expMzv];
                    // This is the fraction of fitted intensity at this position that belongs to
                    // this result. For example, with weights giving 30 and 10 at one peak, the
                    // first result gets 0.75. Where no result has fitted intensity, this one's share is 0.
                    var theoIntenCalc = theoIntensityFinal[pos] > 0 ? (theoInten[i] * output.Weights[resultIdx]) / (theoIntensityFinal[pos]) : 0;
                    // Only the part above mean noise is split: the excess is scaled by the share
                    // and the noise floor is added back. For example, observed 100, noise 20 and
                    // share 0.75 give 80. Positions this member does not cover keep their full
                    // observed intensity.
                    if (subtractedObservedInten[pos] > averageNoise)
                    {
                        subtractedObservedInten[pos] = (subtractedObservedInten[pos] - averageNoise) * (theoIntenCalc) + averageNoise;
                    }

                }

                var combinedObserved2 = new CentroidSpectrum(fullMz, subtractedObservedInten, null, sampledNoise);

                var result2 = validator.Validate(combinedObserved2.GetFullCentroidData(), result.TheoreticalChargedIsotopicDistribution, 0);
                // When re-validation returns null, the original result stands in as the new
                // result.
                if (result2 == null)
                {
                    convolutedGroupResult.Results.Add(new IonResult(result, result, convolutedGroupResult));
                }
                else
                {
                    convolutedGroupResult.Results.Add(new IonResult(result, result2, convolutedGroupResult));
                }
            }

            return convolutedGroupResult;
        }
    }
}
