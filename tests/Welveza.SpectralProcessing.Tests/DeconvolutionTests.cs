/*
 * Builds synthetic averagine spectra with Mercury7, centroids them with Centroider, and checks
 * that Thrash, TopDownThrash and DeconEma recover the mass and the charge states that carry it.
 * Every spectrum is made by the AveragineProfile helpers, and the THRASH tests then run it through
 * the same Centroider. Provider and the lazily built averagine cache are static and shared by all
 * tests. The TopDownThrash test changes its Parameters object after constructing the engine and
 * expects later InferMass calls to follow the new values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Tools;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing.Deconvolution;
using Xunit;

namespace Welveza.SpectralProcessing.Tests
{
    public class DeconvolutionTests
    {
        /// <summary>
        /// Neutral mass behind most envelopes; the engines must return it within 0.01 (THRASH) or
        /// its average mass within 0.5 (DeconEma).
        /// </summary>
        private const double Mass = 5000.0;
        private static readonly ICoreInformationProvider Provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
        /// <summary>
        /// Built on first use only, covering masses 100 to 20 000, then reused by every THRASH
        /// test; the DeconEma tests never touch it.
        /// </summary>
        private static readonly Lazy<PrecomputedAveragineCache> Cache = new(() => PrecomputedAveragineCache.CreateAndFill(Provider, 100, 20_000));

        /// <summary>
        /// Profile spectrum of the averagine distribution of <see cref="Mass"/> at the given charges and
        /// most-abundant heights: each isotope a narrow Gaussian, zero between isotopes; noise 100.
        /// </summary>
        internal static ProfileSpectrum AveragineProfile(params (int Charge, double Height)[] charges) => AveragineProfile(0, charges);

        /// <summary>As above, every m/z moved by <paramref name="mzShift"/> (-2 protons gives the negative-mode envelope).</summary>
        internal static ProfileSpectrum AveragineProfile(double mzShift, params (int Charge, double Height)[] charges) => AveragineProfile(Mass, mzShift, charges);

        /// <summary>As above, for the averagine of <paramref name="mass"/>.</summary>
        private static ProfileSpectrum AveragineProfile(double mass, double mzShift, params (int Charge, double Height)[] charges)
        {
            // Keys are rounded m/z, so points from several charge states come out in ascending
            // order; where two envelopes produce the same key, the later charge overwrites the
            // earlier one.
            var points = new SortedDictionary<double, double>();
            foreach (var (charge, height) in charges)
            {
                IChargedIsotopicDistribution distribution = new Mercury7(1e-6).GetAveragineDistribution(mass, charge, Provider);
                double max = distribution.GetIntensity().Max();
                for (int i = 0; i < distribution.Length; i++)
                {
                    // Scales each isotope against the most abundant one, e.g. an isotope at half
                    // the maximum with height 100 000 gets 50 000.
                    double peak = height * distribution.GetIntensity()[i] / max;
                    // Isotopes scaled below 1 are left out entirely, so faint tails add no points.
                    if (peak < 1) continue;
                    // Seventeen samples 0.001 m/z apart around each isotope, a Gaussian of sigma 2
                    // samples (k = 2 gives 0.607 of the peak); the two end samples are forced to 0
                    // so the signal returns to zero between isotopes, and rounding to 6 decimals
                    // keeps keys stable.
                    for (int k = -8; k <= 8; k++)
                        points[Math.Round(distribution.GetMz()[i] + mzShift + k * 0.001, 6)] = Math.Abs(k) == 8 ? 0 : peak * Math.Exp(-k * k / 8.0);
                }
            }
            // Flat noise of 100 attached to the spectrum; THRASH's signal-to-noise cutoff of 3 is
            // measured against it.
            var noise = new SampledNoise(new[] { 300.0, 3000.0 }, new[] { 100.0, 100.0 }, new[] { 0.0, 0.0 });
            return new ProfileSpectrum(points.Keys.ToArray(), points.Values.ToArray(), noise);
        }

        /// <summary>
        /// 5+ at 100 000 and 6+ at 60 000, so the 5+ envelope is the stronger of the two.
        /// </summary>
        private static ICentroidSpectrum TwoChargeCentroids() => new Centroider().CalculateCentroidData(AveragineProfile((5, 100_000), (6, 60_000)));

        /// <summary>The Decon tab's THRASH settings, with the mass range of the test cache.</summary>
        private static ThrashParameters DeconTabParameters(int maximumCharge)
        {
            var parameters = new ThrashParameters();
            parameters.SetParameter(ThrashParameters.MaximumCharge, maximumCharge);
            // Kept equal to the upper mass of the shared cache.
            parameters.SetParameter(ThrashParameters.MaximumMass, 20_000);
            parameters.SetParameter(ThrashParameters.SignalToNoiseCutoff, 3);
            parameters.SetParameter(ThrashParameters.MinimumRL, 0.9);
            parameters.SetParameter(ThrashParameters.AveragineToleranceInPpm, 3.0);
            parameters.SetParameter(ThrashParameters.WindowSize, 0.0);
            return parameters;
        }

        /// <summary>
        /// First throws when nothing is found, so a test with no reported masses fails at this
        /// call.
        /// </summary>
        private static IInferredNeutralMass Strongest(IEnumerable<IInferredNeutralMass> masses) => masses.OrderByDescending(m => m.Intensity).First();

        [Fact]
        public void ThrashGivesBackTheMonoisotopicMassFromBothChargeStates()
        {
            var masses = new Thrash(DeconTabParameters(10), Cache.Value).InferMass(TwoChargeCentroids());

            var found = Strongest(masses);
            Assert.Equal(Mass, found.Mass, 0.01);
            // Sorted so the check does not depend on the order in which charge states are
            // returned.
            Assert.Equal(new[] { 5, 6 }, found.ChargeStates.Select(c => c.Charge).Order());
            // The 5+ monoisotopic peak sits at (M + 5 protons) / 5.
            Assert.Equal((Mass + 5 * 1.007276466) / 5, found.ChargeStates.Single(c => c.Charge == 5).MonoisotopicMz.Value, 3);

            // The mass view's [M+H]+ envelope, charge 1 alone: its window spans the whole pattern.
            var single = new Thrash(DeconTabParameters(1), Cache.Value).InferMass(new Centroider().CalculateCentroidData(AveragineProfile((1, 100_000))));
            Assert.Equal(Mass, Strongest(single).Mass, 0.01);
        }

        [Fact]
        public void ThrashSearchesOnlyTheAllowedChargesAndNeedsNoise()
        {
            var centroids = TwoChargeCentroids();
            // With charges up to 5 the 6+ envelope cannot be assigned, so the mass rests on 5+ alone.
            var masses = new Thrash(DeconTabParameters(5), Cache.Value).InferMass(centroids);
            var found = Strongest(masses);
            Assert.Equal(Mass, found.Mass, 0.01);
            Assert.Equal(new[] { 5 }, found.ChargeStates.Select(c => c.Charge));
            Assert.DoesNotContain(masses, m => m.ChargeStates.Any(c => c.Charge > 5));

            // Same peaks rebuilt without noise data; THRASH cannot compute signal to noise and
            // throws.
            var noiseless = new CentroidSpectrum(centroids.GetMz(), centroids.GetIntensity(), centroids.GetResolution());
            Assert.Throws<TopDownException>(() => new Thrash(DeconTabParameters(10), Cache.Value).InferMass(noiseless));
        }

        [Fact]
        public void TopDownThrashGivesBackTheMonoisotopicMassAndTakesOnlyCentroids()
        {
            var parameters = new TopDownThrash.Parameters();
            parameters.SetParameter(TopDownThrash.Parameters.MaximumMass, 20_000);
            // The engine keeps this Parameters object, so the SetParameter calls below change how
            // later InferMass calls behave.
            var thrash = new TopDownThrash(parameters, Cache.Value);

            var found = Strongest(thrash.InferMass(TwoChargeCentroids()));
            Assert.Equal(Mass, found.Mass, 0.01);
            Assert.Equal(new[] { 5, 6 }, found.ChargeStates.Select(c => c.Charge).Order());

            // Polarity +1 (negative ions): the neighbouring charge state is found as well.
            parameters.SetParameter(TopDownThrash.Parameters.Polarity, 1);
            var negative = Strongest(thrash.InferMass(new Centroider().CalculateCentroidData(AveragineProfile(-2 * 1.007276466, (5, 100_000), (6, 60_000)))));
            Assert.Equal(new[] { 5, 6 }, negative.ChargeStates.Select(c => c.Charge).Order());
            // Sets polarity back so the remaining checks use the same positive envelopes as the
            // first one.
            parameters.SetParameter(TopDownThrash.Parameters.Polarity, -1);

            // Masses below the minimum mass are not reported.
            parameters.SetParameter(TopDownThrash.Parameters.MinimumMass, 6000.0);
            Assert.DoesNotContain(thrash.InferMass(TwoChargeCentroids()), m => m.Mass < 6000);

            // A profile spectrum is rejected; only centroid data is accepted.
            Assert.Throws<TopDownException>(() => thrash.InferMass(AveragineProfile((5, 100_000))));
        }

        [Fact]
        public void DeconEmaGivesBackTheAverageMassOfAChargeLadder()
        {
            // DeconEma assembles charge ladders, so the envelope spans 4+ to 9+.
            var ladder = AveragineProfile(Enumerable.Range(4, 6).Select(z => (z, 100_000 * Math.Exp(-(z - 6.5) * (z - 6.5) / 4))).ToArray());
            IIsotopicDistribution neutral = new Mercury7(1e-6).GetAveragineDistribution(Mass, Provider);
            // Intensity-weighted mean of the isotope masses, the average mass that DeconEma
            // reports in place of the monoisotopic one.
            double averageMass = neutral.Masses.Zip(neutral.Intensities, (m, i) => m * i).Sum() / neutral.Intensities.Sum();

            // Ladder heights follow exp(-(z - 6.5)^2 / 4): 6+ and 7+ at about 94 000, 4+ and 9+ at
            // about 21 000.
            var found = Strongest(new DeconEma(new DeconParameters()).InferMass(ladder));
            Assert.Equal(averageMass, found.Mass, 0.5);
            Assert.Equal(Enumerable.Range(4, 6), found.ChargeStates.Select(c => c.Charge).Order());

            // An empty profile yields no masses rather than an exception, also with default
            // parameters.
            Assert.Empty(new DeconEma().InferMass(new ProfileSpectrum(Array.Empty<double>(), Array.Empty<double>())));
        }

        [Fact]
        public void DeconEmaAsksMoreChargeStatesOfAHeavierMass()
        {
            // Every charge gets height 100 000; a hit counts when any reported mass lies within 50
            // of the target.
            bool Finds(double mass, params int[] charges) => new DeconEma(new DeconParameters())
                .InferMass(AveragineProfile(mass, 0, charges.Select(z => (z, 100_000.0)).ToArray())).Any(m => Math.Abs(m.Mass - mass) < 50);

            // Two charge states carry a mass of 5000, but not one of 15000 (three needed).
            Assert.True(Finds(5000, 5, 6));
            Assert.False(Finds(15000, 11, 12));

            // Above 30000 it takes five charge states.
            Assert.False(Finds(40000, 30, 31, 32, 33));
            // The fifth charge state, 34+, is what lets the 40 000 mass be reported.
            Assert.True(Finds(40000, 30, 31, 32, 33, 34));
        }
    }
}
