/*
 * Validates theoretical isotopic distributions against a centroided spectrum. For each neutral
 * distribution it enumerates the charge states bounded by the spectrum's first and last m/z and
 * has the subclass's single-charge Validate match each one. It then merges the matched charge
 * states into one neutral-mass result scored by FragmentScorer. Both multi-charge overloads visit
 * the charged envelopes in rising m/z, and each match's SpectrumWindowStartIndex becomes the
 * starting index of the next call.
 */
namespace Welveza.SpectralProcessing.IsotopicValidation;

using System;
using System.Collections.Generic;
using System.Linq;
using MassSpectrometry;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics;
using Welveza.Tools;

public abstract class IsotopicDistributionValidatorBase : IIsotopicDistributionQualityValidator
{
    /// <summary>
    /// Returned by FragmentScorer, which sets LScore to positive infinity, Intensity to the sum of
    /// all theoretical intensities and FitPeaks to those intensities in order.
    /// </summary>
    protected class ScoredFragment
    {
        public ScoredFragment(double fitScore, double lScore, double intensity, List<double> fitPeaks)
        {
            FitScore = fitScore;
            LScore = lScore;
            Intensity = intensity;
            FitPeaks = fitPeaks;
        }

        public double FitScore { get; private set; }
        public double LScore { get; private set; }
        public double Intensity { get; private set; }
        public List<double> FitPeaks { get; private set; }
    }

    /// <summary>
    /// Its ChargeState objects are the same instances as in the sorted sweep list, so a Result set
    /// during the sweep is visible here.
    /// </summary>
    private record DistributionAndChargeStates(IIsotopicDistribution IsotopicDistribution, IList<ChargeState> ChargeStates);

    private record ChargeState(IChargedIsotopicDistribution ChargedIsotopicDistribution, double Mz)
    {
        public IIsotopicValidationResult? Result { get; set; }
    }

    public abstract IIsotopicValidationResult? Validate(ICentroidSpectrumFullData spectrum, IChargedIsotopicDistribution theoreticalDistribution, int spectrumStartIndex = 0);

    public IList<NeutralMassValidationResult> Validate(ICentroidSpectrumFullData spectrum, IList<IIsotopicDistribution> theoreticalDistributions)
    {
        var distributionAndChargeStatesList = new List<DistributionAndChargeStates>(theoreticalDistributions.Count);
        var allChargedIsotopicDistributions = new List<ChargeState>();
        foreach (var isotopicDistribution in theoreticalDistributions)
        {
            // Charge bounds are taken from two points. The highest charge is the floor of the
            // charge that places the monoisotopic mass at the first m/z, and the lowest is the
            // ceiling of the charge that places the heaviest isotope at the last m/z.
            var maxCharge = (int)Math.Floor(ProteomicsUtility.FindCharge(isotopicDistribution.MonoisotopicMass, spectrum.FirstMz, true));
            var minCharge = (int)Math.Ceiling(ProteomicsUtility.FindCharge(isotopicDistribution.Masses[isotopicDistribution.Length - 1], spectrum.LastMz, true));
            IList<ChargeState> chargeStates = new List<ChargeState>(maxCharge-minCharge+1);
            for (var charge = minCharge; charge <= maxCharge; charge++)
            {
                var singleChargeDistribution = isotopicDistribution.CreateChargedDistribution(charge);
                var chargeState = new ChargeState(singleChargeDistribution, singleChargeDistribution.MonoisotopicMz);
                allChargedIsotopicDistributions.Add(chargeState);
                chargeStates.Add(chargeState);
            }

            var neutralDistributionAndChargeStates = new DistributionAndChargeStates(isotopicDistribution, chargeStates);
            distributionAndChargeStatesList.Add(neutralDistributionAndChargeStates);
        }

        // Sorting by monoisotopic m/z lets each match's window start seed the next search. A
        // charge state with no match leaves both the start index and its own Result unchanged.
        allChargedIsotopicDistributions = allChargedIsotopicDistributions.OrderBy(c => c.Mz).ToList();
        var spectrumWindowStartIndex = 0;
        foreach (var chargeState in allChargedIsotopicDistributions)
        {
            var deconvoluted = this.Validate(spectrum, chargeState.ChargedIsotopicDistribution, spectrumWindowStartIndex);
            if (deconvoluted is not null)
            {
                chargeState.Result = deconvoluted;
                spectrumWindowStartIndex = deconvoluted.SpectrumWindowStartIndex;
            }
        }

        var results = new List<NeutralMassValidationResult>(distributionAndChargeStatesList.Count);

        foreach (var distributionAndChargeStates in distributionAndChargeStatesList)
        {
            var deconvolutedMass = GetNeutralMassValidationResult(distributionAndChargeStates.ChargeStates.Select(c=>c.Result).ToList(), distributionAndChargeStates.IsotopicDistribution);

            results.Add(deconvolutedMass);
        }
        return results;
    }

    public INeutralMassValidationResult? Validate(ICentroidSpectrumFullData spectrum, IIsotopicDistribution isotopicDistribution, int? minCharge, int? maxCharge)
    {
        var theoreticalMaxCharge = (int)Math.Floor(ProteomicsUtility.FindCharge(isotopicDistribution.MonoisotopicMass, spectrum.FirstMz, true));
        var theoreticalMinCharge = (int)Math.Ceiling(ProteomicsUtility.FindCharge(isotopicDistribution.Masses[isotopicDistribution.Length - 1], spectrum.LastMz, true));

        if (minCharge.HasValue && theoreticalMinCharge < minCharge)
        {
            theoreticalMinCharge = minCharge.Value;
        }

        // When maxCharge has a value it replaces the computed maximum, whether smaller or larger.
        // With a null maxCharge both tests are false and the computed maximum stays.
        if (theoreticalMaxCharge > maxCharge || maxCharge != null)
        {
            theoreticalMaxCharge = maxCharge!.Value;
        }

        var spectrumWindowStartIndex = 0;
        var results = new Dictionary<int, IIsotopicValidationResult>(Math.Max(0, theoreticalMaxCharge - theoreticalMinCharge + 1));
        // Going from high to low charge visits the envelopes in rising m/z, which the carried
        // start index relies on. Only matched charges are stored, keyed by charge.
        for (var charge = theoreticalMaxCharge; charge >= theoreticalMinCharge; charge--)
        {
            var isotopicDistributionForCharge = isotopicDistribution.CreateChargedDistribution(charge);
            var deconvoluted = this.Validate(spectrum, isotopicDistributionForCharge, spectrumWindowStartIndex);
            if (deconvoluted is not null)
            {
                spectrumWindowStartIndex = deconvoluted.SpectrumWindowStartIndex;
                results.Add(charge, deconvoluted);
            }
        }

        // A single match keeps its own FitScore and its undivided SumIntensity. With zero matches,
        // the merge below scores empty arrays and gives a score of 0 and a total intensity of 0.
        if (results.Count == 1)
        {
            // if there is only one charge state, use it for this object.
            var chargeResult = results.Values.Single() ?? throw new TopDownException("Can't find result");

            return new NeutralMassValidationResult(results.Values, chargeResult.FitScore, chargeResult.SumIntensity, isotopicDistribution);
        }

        return GetNeutralMassValidationResult(results.Values, isotopicDistribution);
    }

    /// <summary>
    /// Concatenates the matched states' fit peaks, theoretical window peaks and per-peak noise into
    /// parallel arrays, skipping null entries, and scores them as one envelope. Total intensity
    /// sums each SumIntensity divided by its charge: 1000 at charge 2 plus 2000 at charge 4 gives
    /// 500 + 500 = 1000.
    /// </summary>
    private NeutralMassValidationResult GetNeutralMassValidationResult(ICollection<IIsotopicValidationResult?> chargeStateResults, IIsotopicDistribution isotopicDistribution)
    {
        var experimentalIntensities = new List<double>();
        var theoreticalIntensities = new List<double>();
        var noise = new List<double>();
        var totalIntensity = 0.0;

        // Takes the arrays of the same peaks, and make it into one big object
        foreach (var chargeStateResult in chargeStateResults)
        {
            if (chargeStateResult is not null)
            {
                experimentalIntensities.AddRange(chargeStateResult.WindowExprimentalFitPeaks.GetIntensity());
                theoreticalIntensities.AddRange(chargeStateResult.WindowTheoreticalPeaks1.GetIntensity());
                // Noise is repeated once per experimental fit peak. FragmentScorer indexes all
                // three arrays by the theoretical length, so each state's fit and theoretical
                // windows must be the same length.
                noise.AddRange(Enumerable.Repeat(chargeStateResult.Noise, chargeStateResult.WindowExprimentalFitPeaks.Length));
                totalIntensity += chargeStateResult.SumIntensity / chargeStateResult.TheoreticalChargedIsotopicDistribution.Charge;
            }
        }

        // Scores the envelope.
        var theoFragment = FragmentScorer(theoreticalIntensities.ToArray(), experimentalIntensities.ToArray(), noise.ToArray());

        return new NeutralMassValidationResult(chargeStateResults, theoFragment.FitScore, totalIntensity, isotopicDistribution);
    }

    /// <summary>
    /// Only peaks whose theoretical intensity exceeds the noise are scored. Experimental above
    /// twice theoretical costs theo squared; a shortfall costs three times its square, with
    /// experimental floored at noise; anything else costs the plain squared difference. The score
    /// is (1 - sqrt(cost) / sum(theo - noise)) squared, clamped at 0. Example: theo [100, 50],
    /// experimental [90, 50] and noise [10, 10] give cost 300, sqrt 17.32 and peak sum 130, so the
    /// score is (1 - 0.133)² ≈ 0.75.
    /// </summary>
    protected ScoredFragment FragmentScorer(double[] theoreticalIntensity, double[] experimentalIntensities, double[] noise)
    {
        var fitPeaks = new List<double>();
        var sumDelta = 0.0;
        var sumTheo = 0.0;
        var peakSum = 0.0;

        for (int i = 0; i < theoreticalIntensity.Length; i++)
        {
            if (theoreticalIntensity[i] > noise[i])
            {
                if (experimentalIntensities[i] - theoreticalIntensity[i] > 1.0 * theoreticalIntensity[i])
                {
                    sumDelta += 1.0 * Math.Pow(theoreticalIntensity[i], 2);
                }
                else if (experimentalIntensities[i] < theoreticalIntensity[i])
                {
                    if (experimentalIntensities[i] < noise[i])
                    {
                        sumDelta += 3.0 * Math.Pow(noise[i] - theoreticalIntensity[i], 2);
                    }
                    else
                    {
                        sumDelta += 3.0 * Math.Pow(experimentalIntensities[i] - theoreticalIntensity[i], 2);
                    }
                }
                else
                {
                    sumDelta += Math.Pow(experimentalIntensities[i] - theoreticalIntensity[i], 2);
                }
                peakSum += theoreticalIntensity[i] - noise[i];
            }
            sumTheo += theoreticalIntensity[i];
            fitPeaks.Add(theoreticalIntensity[i]);
        }

        sumDelta = Math.Sqrt(sumDelta);
        if (peakSum > 0)
        {
            sumDelta = (1 - (sumDelta / peakSum));
        }
        else
        {
            sumDelta = 0;
        }
        // A negative value means the residual exceeded the signal above noise, so it is clamped
        // before squaring would make it positive.
        if (sumDelta < 0)
        {
            sumDelta = 0;
        }
        else
        {
            sumDelta *= sumDelta;
        }

        return new ScoredFragment(sumDelta, double.PositiveInfinity, sumTheo, fitPeaks);
    }
}
