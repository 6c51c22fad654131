using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Proteomics;
using TopDownProteomics.Tools;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing.IsotopicValidation;
using Welveza.SpectralProcessing.ProteoformValidation;
using Xunit;

namespace Welveza.SpectralProcessing.Tests
{
    public class ValidationTests
    {
        private static readonly ICoreInformationProvider Provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
        private static readonly Mercury7 Generator = new(1e-6);

        /// <summary>
        /// Centroid spectrum holding the given charged distributions, each scaled so its tallest
        /// isotope has <paramref name="height"/>; noise 100 over a baseline of 0.
        /// </summary>
        private static CentroidSpectrum Theoretical(IEnumerable<IChargedIsotopicDistribution> distributions, double height)
        {
            var peaks = distributions
                .SelectMany(d => d.GetMz().Zip(d.GetIntensity(), (mz, i) => (mz, i: height * i / d.GetIntensity().Max())))
                .Where(p => p.i >= 1).OrderBy(p => p.mz).ToArray();
            var noise = new SampledNoise(new[] { 0.0, 5000.0 }, new[] { 100.0, 100.0 }, new[] { 0.0, 0.0 });
            return new CentroidSpectrum(peaks.Select(p => p.mz).ToArray(), peaks.Select(p => p.i).ToArray(), null, noise);
        }

        private static IsotopicDistributionQualityValidator Validator() => new(new IsotopicValidationParameters(10, 4, 100));

        [Fact]
        public void AMatchingDistributionValidatesWithAPerfectFitAndItsChargeStatesAreFound()
        {
            IIsotopicDistribution neutral = Generator.GetAveragineDistribution(2000, Provider);
            var spectrum = Theoretical(new[] { neutral.CreateChargedDistribution(2), neutral.CreateChargedDistribution(3) }, 100_000);

            IIsotopicValidationResult result = Validator().Validate(spectrum.GetFullCentroidData(), neutral.CreateChargedDistribution(2));
            Assert.True(result.IsFragment);
            Assert.Equal(1.0, result.FitScore, 3);
            // Tallest theoretical isotope scaled to 100 000, over a noise of 100.
            Assert.Equal(100_000 / neutral.CreateChargedDistribution(2).GetIntensity().Max(), result.FitScalar, 0);
            Assert.Equal(1000, result.SignaltoNoise, 0);

            // The neutral mass fans out over the charges whose whole pattern fits in the spectrum's
            // m/z range (here limited to 1..4). The spectrum ends below the last (faint) 2+
            // isotope, so 2+ is not tried until a small peak at 1500 m/z extends the range.
            Assert.Equal(new[] { 3 }, FoundCharges(spectrum));
            var extended = new CentroidSpectrum(spectrum.GetMz().Append(1500).ToArray(), spectrum.GetIntensity().Append(50).ToArray(), null, spectrum.SampledNoise);
            Assert.Equal(new[] { 2, 3 }, FoundCharges(extended));

            IEnumerable<int> FoundCharges(ICentroidSpectrum s) => Validator().Validate(s.GetFullCentroidData(), neutral, 1, 4)
                .ChargeStateResults.Where(r => r is { IsFragment: true }).Select(r => r.TheoreticalChargedIsotopicDistribution.Charge).Order();
        }

        [Fact]
        public void ADistributionAwayFromThePeaksOrOutsideTheSpectrumDoesNotValidate()
        {
            IIsotopicDistribution neutral = Generator.GetAveragineDistribution(2000, Provider);
            var spectrum = Theoretical(new[] { neutral.CreateChargedDistribution(2) }, 100_000).GetFullCentroidData();

            // Half a dalton heavier, the 2+ pattern lies inside the m/z range but halfway between
            // the peaks (0.25 m/z, far over 10 ppm), so nothing matches and nothing is scored.
            var between = Validator().Validate(spectrum, Generator.GetAveragineDistribution(2000.5, Provider).CreateChargedDistribution(2))!;
            Assert.False(between.IsFragment);
            Assert.Equal(0, between.FitScalar);
            // Only the first two isotopes keep the pattern's shape (each later one is 4 times lower
            // than the last), so the best intensity cluster holds too few peaks to be scored.
            var plain = Theoretical(new[] { neutral.CreateChargedDistribution(2) }, 100_000);
            var distorted = new CentroidSpectrum(plain.GetMz(), plain.GetIntensity().Select((x, i) => i < 2 ? x : x / Math.Pow(4, i - 1)).ToArray(), null, plain.SampledNoise);
            Assert.False(Validator().Validate(distorted.GetFullCentroidData(), neutral.CreateChargedDistribution(2))!.IsFragment);
            // 1+ lies entirely above the last peak.
            Assert.Null(Validator().Validate(spectrum, neutral.CreateChargedDistribution(1)));
            Assert.Throws<InvalidDataException>(() => Validator().Validate(new CentroidSpectrum(Array.Empty<double>(), Array.Empty<double>(), null).GetFullCentroidData(), neutral.CreateChargedDistribution(2)));
        }

        [Fact]
        public void ProteoformValidationFindsTheFragmentsPresentAtTheirCharges()
        {
            IIonType b = Provider.GetIonType(IonPair.BY, Terminus.N);
            IIonType y = Provider.GetIonType(IonPair.BY, Terminus.C);
            var fragmentation = TheoreticalFragmentation.CreateFromSequence("PEPTIDE", [b, y], Provider, minimumFragmentSize: 1, includeInternalFragments: false);
            var ions = fragmentation.CreateSortedChargedIons(Generator, 1, 2, 0, 2000);
            // Singly charged b3..b6 and y3..y6 are in the spectrum; no doubly charged ion is.
            var present = ions.Where(i => i.Charge == 1 && i.Fragment.NamedFragments.Any(f => f.Length >= 3)).ToList();
            var spectrum = Theoretical(present.Select(i => i.ChargedIsotopicDistribution), 50_000);

            var results = new ProteoformValidator(Validator()).Validate(spectrum, fragmentation, Generator, 1, 2);

            Assert.Equal(present.Select(i => i.Fragment).ToHashSet(), results.Select(r => r.TheoreticalIon).ToHashSet());
            Assert.All(results, r => Assert.Equal(1, r.IsotopicValidationResults.Single().Charge));
            Assert.All(results, r => Assert.True(r.IsotopicValidationResults.Single().IsotopicValidationResult.FitScore > 0.9));
        }

        [Fact]
        public void AResultTheFitGivesNoWeightGetsNoShareOfTheSharedSignal()
        {
            // A (100, 101) and B (101, 102) share the peak at 101. Observed 100, 50, 1 is best fitted
            // by A alone, so B's weight is 0 and no result has fitted intensity at 102.
            IIsotopicValidationResult Result(double[] mz, double[] observed)
            {
                var peaks = new MzIntensityData(mz, observed);
                return new IsotopicValidationResult(1, 1, 0, observed.Sum(), 0.5, 1, peaks, peaks, peaks, 0, 0, 0, new ChargedIsotopicDistribution(mz[0], mz, new[] { 1.0, 1.0 }, 1, 1.007276466));
            }
            var validator = new RecordingValidator();
            new FragmentConvolutionChecker().CheckConvolutionsAndReValidate(new[] { Result(new[] { 100.0, 101.0 }, new[] { 100.0, 50.0 }), Result(new[] { 101.0, 102.0 }, new[] { 50.0, 1.0 }) }, validator);

            // The combined distribution keeps 102's own m/z, and B's split signal falls to the noise.
            Assert.Equal(new[] { 100.0, 101.0, 102.0 }, validator.Calls[0].Theoretical.GetMz());
            Assert.Equal(new[] { 100.0, 0.5, 0.5 }, validator.Calls[2].Spectrum.Intensity);
        }

        private class RecordingValidator : IIsotopicDistributionQualityValidator
        {
            public List<(ICentroidSpectrumFullData Spectrum, IChargedIsotopicDistribution Theoretical)> Calls { get; } = new();

            public IIsotopicValidationResult? Validate(ICentroidSpectrumFullData spectrum, IChargedIsotopicDistribution theoreticalDistribution, int spectrumStartIndex = 0)
            {
                Calls.Add((spectrum, theoreticalDistribution));
                return null;
            }
        }
    }
}
