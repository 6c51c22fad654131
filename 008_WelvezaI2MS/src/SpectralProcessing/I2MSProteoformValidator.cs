/*
 * Checks theoretical fragments, or a single isotopic distribution, against a centroided spectrum.
 * Scoring is handed to the injected quality validator, and only matches whose signal-to-noise and
 * best score reach both thresholds are kept. The list overload first builds each fragment's
 * isotopic distribution from its chemical formula. The single-distribution overload returns null
 * when the match is rejected. Each kept match is wrapped in a result that exposes the validator's
 * values next to the monoisotopic and average masses.
 */
using Welveza.MassSpectrometry;
using Welveza.Tools;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Tools;

namespace Welveza.I2MS.SpectralProcessing;

public class I2MSProteoformValidator
{
    private II2MSIsotopicDistributionQualityValidator _distributionQualityValidator;
    private IIsotopicDistributionGenerator _distributionGenerator;

    public I2MSProteoformValidator(
        II2MSIsotopicDistributionQualityValidator distributionQualityValidator,
        IIsotopicDistributionGenerator distributionGenerator)
    {
        _distributionQualityValidator = distributionQualityValidator;
        _distributionGenerator = distributionGenerator;
    }

    public IList<I2MSProteoformValidatorResult> Validate(
        ICentroidSpectrum spectrum,
        ICollection<TheoreticalChemicalFragment> theoreticalChemicalFragments,
        double minimumRequiredScore = 0.4,
        double minimumSignalToNoise = 1.0)
    {
        IList<I2MSProteoformValidatorResult> output = new List<I2MSProteoformValidatorResult>();
        // The full centroid data is fetched once and reused for every fragment in the loop.
        ICentroidSpectrumFullData spectrumFullData = spectrum.GetFullCentroidData();
        foreach (TheoreticalChemicalFragment ion in theoreticalChemicalFragments)
        {
            // A distribution is generated for every fragment before scoring, so the cost grows
            // with the number of fragments, not with the size of the spectrum.
            IsotopicMassValidationResult result = _distributionQualityValidator.ValidateMass(
                spectrumFullData,
                _distributionGenerator.GenerateIsotopicDistribution(ion.ChemicalFormula));

            // A null result or a missed threshold drops the fragment. Both comparisons are
            // inclusive, so with the defaults a best score of exactly 0.4 and a signal-to-noise of
            // exactly 1.0 still pass.
            if (result != null && result.SignaltoNoise >= minimumSignalToNoise && result.BestScore >= minimumRequiredScore)
            {
                I2MSProteoformValidatorResult proteoformValidatorResult = new I2MSProteoformValidatorResult(ion, result);
                output.Add(proteoformValidatorResult);
            }
        }

        return output;
    }

    public I2MSProteoformValidatorResult Validate(
        ICentroidSpectrum spectrum,
        IIsotopicDistribution isotopicDistribution,
        double minimumRequiredScore = 0.4,
        double minimumSignalToNoise = 1.0)
    {
        ICentroidSpectrumFullData spectrumFullData = spectrum.GetFullCentroidData();
        IsotopicMassValidationResult result = _distributionQualityValidator.ValidateMass(spectrumFullData,
               isotopicDistribution);

        if (result != null && result.SignaltoNoise >= minimumSignalToNoise && result.BestScore >= minimumRequiredScore)
        {
            return new I2MSProteoformValidatorResult(isotopicDistribution, result);
        }

        // Null is the rejection signal here, so callers must check for it before using the result.
        return null;
    }
}

public class I2MSProteoformValidatorResult
{
    /// <summary>
    /// Every property except the two masses reads through to this validation result.
    /// </summary>
    private IsotopicMassValidationResult result;

    public I2MSProteoformValidatorResult(TheoreticalChemicalFragment ion, IsotopicMassValidationResult result)
    {
        this.result = result;
        MonoMass = ion.GetMass(MassType.Monoisotopic);
        AverageMass = ion.GetMass(MassType.Average);
    }

    public I2MSProteoformValidatorResult(IIsotopicDistribution isotopicDistribution, IsotopicMassValidationResult result)
    {
        this.result = result;
        MonoMass = isotopicDistribution.MonoisotopicMass;
        AverageMass = isotopicDistribution.GetAverageMass();
    }

    public double MonoMass { get; }
    public double AverageMass { get; }
    /// <summary>
    /// Score reports the fit score, while the Validate thresholds test BestScore, which is exposed
    /// as OriginalScore.
    /// </summary>
    public double Score => result.FitScore;
    public double OriginalScore => result.BestScore;
    public double Scalar => result.FitScalar;
    public IIsotopicDistribution Distribution => result.IsotopicDistribution;

    public double SignalToNoise => result.SignaltoNoise;

    public double SumIntensity => result.SumIntensity;

    /// <summary>
    /// The average m/z error is divided by the monoisotopic mass and scaled to parts per million;
    /// for example, an error of 0.01 with MonoMass 10000 gives 1.0.
    /// </summary>
    public double PpmError => ((result.AverageMzError / MonoMass) * 1E+06);

    public double Error => result.AverageMzError;
}
