/*
 * Rescores a single charged match by how its score changes when the theoretical envelope is
 * shifted by whole isotope spacings. It trims the theoretical profile to peaks at or above 1% of
 * the tallest and runs the injected validator at each shift. Each shift's score is compared with
 * the unshifted score scaled by the profile height there. The largest gap, passed through a
 * standard normal CDF, discounts the unshifted score.
 */
namespace Welveza.SpectralProcessing.IsotopicValidation;

using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Distributions;
using MassSpectrometry;
using TopDownProteomics.MassSpectrometry;
using Welveza.Tools;

public class ShapeIsotopicDistributionValidator : IsotopicDistributionValidatorBase
{
    private readonly IIsotopicDistributionQualityValidator _isotopicDistributionQualityValidator;
    private readonly ICoreInformationProvider _coreInformationProvider;
    private readonly Normal _normal;

    public ShapeIsotopicDistributionValidator(IIsotopicDistributionQualityValidator isotopicDistributionQualityValidator, ICoreInformationProvider coreInformationProvider)
    {
        _isotopicDistributionQualityValidator = isotopicDistributionQualityValidator;
        _coreInformationProvider = coreInformationProvider;
        _normal = new Normal();
    }

    /// <summary>
    /// Returns null when the unshifted match fails. Otherwise it returns a copy of that match with
    /// only the score and the theoretical distribution replaced.
    /// </summary>
    public override IIsotopicValidationResult? Validate(ICentroidSpectrumFullData spectrum, IChargedIsotopicDistribution theoreticalDistribution, int spectrumStartIndex = 0)
    {
        var results = new List<IIsotopicValidationResult?>();
        IIsotopicValidationResult? vals = null;
        double threshold = 0.01;

        var theoreticalIntensities = theoreticalDistribution.GetIntensity();
        double max = theoreticalIntensities.Max();
        var max_index = Array.IndexOf(theoreticalIntensities, max);
        int left = -1;
        int right = -1;

        // Example: intensities [0.005, 0.3, 1.0, 0.6, 0.2, 0.008] give max index 2 and left 1,
        // since the first qualifying peak is at index 1. They give right 3, since the first later
        // peak at or below 1% is at index 5. Five offsets are therefore tried.
        for (int i = 0; i < theoreticalIntensities.Length; i++)
        {
            if (left == -1)
            {
                if (theoreticalIntensities[i] >= threshold * max)
                {
                    // left and right count peaks on each side of the tallest that reach the
                    // threshold; right falls back to the last peak if no later peak falls below it.
                    left = max_index - i;
                }
            }
            else
            {
                if (theoreticalIntensities[i] <= threshold * max && right == -1)
                {
                    right = i - max_index;
                }
            }
        }

        if (right == -1)
        {
            right = theoreticalIntensities.Length - 1 - max_index;
        }

        // Stores intensities divided by the maximum, indexed by offset plus left. In the example
        // this is [0.3, 1.0, 0.6, 0.2, 0.008], with 1.0 at the unshifted offset.
        var normalizedIntensities = new double[left + right + 1];
        for (int i = 0; i < theoreticalIntensities.Length; i++)
        {
            if (i - max_index + left < normalizedIntensities.Length && (i - max_index + left >= 0))
            {
                normalizedIntensities[(i - max_index + left)] = theoreticalIntensities[i] / max;
            }
        }

        var mass = _coreInformationProvider.GetIsotopeDifferenceMass();
        var centralPeakMass = -left * mass + theoreticalDistribution.FirstMz;
        int index = 0;
        var spectrumMzs = spectrum.GetMz();
        // With a given start index, it walks back until the m/z is no longer above centralPeakMass
        // or index 0 is reached. Otherwise a binary search picks the index, clamped to the last
        // one.
        if (spectrumStartIndex != 0)
        {
            index = Math.Min(spectrumStartIndex, spectrumMzs.Length - 1);
            for (; spectrumMzs[index] > centralPeakMass && index != 0; index--)
            {
            }
        }
        else
        {
            index = Math.Min(spectrumMzs.BinarySearchClosestLargerOrEqualValue(centralPeakMass), spectrumMzs.Length - 1);
        }

        // Offsets run from -left to right, so results and normalizedIntensities have equal length
        // and matching positions. Every shifted search starts from the same index.
        for (int i = -left; i <= right; i++)
        {
            var shiftedDistribution = theoreticalDistribution.CloneAndShift(i * mass);
            var result = _isotopicDistributionQualityValidator.Validate(spectrum, shiftedDistribution, index);

            results.Add(result);
            if (i == 0)
            {
                vals = result;
            }
        }

        if (vals == null)
        {
            return null;
        }

        var averages = results.Select(r => r == null || double.IsNaN(r.FitScore) ? 0 : r.FitScore).ToList();
        if (averages.Count == 0)
        {
            return null;
        }

        var vs = new List<double>();
        for (int i = 0; i < averages.Count; i++)
        {
            // The unshifted offset gives a zero gap whenever its FitScore is a number, because its
            // normalized height is 1.0.
            var val = Math.Abs(averages[i] - normalizedIntensities[i] * vals.FitScore);
            vs.Add(val);
        }

        // Example: an unshifted FitScore of 0.8 and a largest gap of 0.3 give z = 0.5, a CDF of
        // about 0.69 and a score of about 0.55.
        var zscore = CalculateZScore(vs, vals.FitScore);
        var probability = _normal.CumulativeDistribution(zscore);
        var score = vals.FitScore * probability;

        return new IsotopicValidationResult(vals.FitScalar, score, vals.LScore, vals.SumIntensity, vals.Noise, vals.SignaltoNoise, vals.WindowExperimentalPeaks, vals.WindowExprimentalFitPeaks, vals.WindowTheoreticalPeaks1, vals.SpectrumWindowStartIndex, vals.AverageMzError, vals.MostIntenseExperimentalIndex, theoreticalDistribution);
    }

    /// <summary>
    /// An empty list gives positive infinity, whose CDF of 1 leaves the score unchanged. A NaN
    /// difference becomes 0, whose CDF of 0.5 halves it.
    /// </summary>
    private static double CalculateZScore(List<double> scores, double realScore)
    {
        double zscore = double.PositiveInfinity;
        if (scores.Count > 0)
        {
            var bestScore = scores.Max();
            zscore = realScore - bestScore;
            if (double.IsNaN(zscore))
            {
                zscore = 0;
            }
        }
        return zscore;
    }

}
