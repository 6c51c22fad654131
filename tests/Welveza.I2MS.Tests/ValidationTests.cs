using TopDownProteomics.Chemistry;
using TopDownProteomics.Tools;
using Welveza.I2MS.SpectralProcessing;
using Welveza.MassSpectrometry;
using Welveza.Tests;
using Xunit;

namespace Welveza.I2MS.Tests;

/// <summary>Isotopic and proteoform validation of centroided I2MS mass spectra.</summary>
public class ValidationTests
{
    [Fact]
    public void A_measured_isotope_pattern_validates_its_formula_only()
    {
        var core = new MockCoreInformationProvider();
        var generator = new Mercury7(1e-26);
        var formula = ChemicalFormula.ParseString("C500H800N140O150S4", core);
        var distribution = generator.GenerateIsotopicDistribution(formula);
        // The measured isotopes: every one above 1 % of the tallest, 10000 counts at the top, over noise 100.
        var kept = distribution.Masses.Zip(distribution.Intensities).Where(x => x.Second >= 0.01 * distribution.Intensities.Max()).ToArray();
        var masses = kept.Select(x => x.First).ToArray();
        var heights = kept.Select(x => 10000 * x.Second / distribution.Intensities.Max()).ToArray();
        var noise = new SampledNoise([masses[0] - 10, masses[^1] + 10], [100.0, 100.0], [0.0, 0.0]);
        var spectrum = new CentroidSpectrum(masses, heights, masses.Select(_ => 500000.0).ToArray(), noise);

        var validator = new I2MSIsotopicDistributionMassQualityValidator(new IsotopicMassValidationParameters(10, 4, 100), core);
        var result = validator.ValidateMass(spectrum.GetFullCentroidData(), distribution);

        Assert.Equal(100, result.SignaltoNoise, 1e-9);     // tallest isotope over the noise
        Assert.Equal(0, result.AverageMzError, 1e-9);
        Assert.True(result.BestScore > 0.9);

        var proteoforms = new I2MSProteoformValidator(validator, generator);
        var match = proteoforms.Validate(spectrum, distribution);
        var shifted = proteoforms.Validate(spectrum, distribution.CloneAndShift(-2 * core.GetIsotopeDifferenceMass()));
        var elsewhere = proteoforms.Validate(spectrum, generator.GenerateIsotopicDistribution(ChemicalFormula.ParseString("C400H640N112O120S3", core)));
        Assert.Equal(0, match!.PpmError, 1e-6);
        Assert.Null(shifted);       // the same pattern placed two isotopes too low
        Assert.Null(elsewhere);     // a smaller protein with no peaks in the spectrum
    }
}
