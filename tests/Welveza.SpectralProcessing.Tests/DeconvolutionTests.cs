using System;
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Tools;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing.Deconvolution;
using Xunit;
using Xunit.Abstractions;

namespace Welveza.SpectralProcessing.Tests
{
    public class DeconvolutionTests
    {
        private const double Mass = 5000.0;
        private static readonly ICoreInformationProvider Provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
        private static readonly Lazy<PrecomputedAveragineCache> Cache = new(() => PrecomputedAveragineCache.CreateAndFill(Provider, 100, 20_000));
        private readonly ITestOutputHelper _out;
        public DeconvolutionTests(ITestOutputHelper output) => _out = output;

        /// <summary>
        /// Profile spectrum of the averagine distribution of <see cref="Mass"/> at the given charges and
        /// most-abundant heights: each isotope a narrow Gaussian, zero between isotopes; noise 100.
        /// </summary>
        internal static ProfileSpectrum AveragineProfile(params (int Charge, double Height)[] charges)
        {
            var points = new SortedDictionary<double, double>();
            foreach (var (charge, height) in charges)
            {
                IChargedIsotopicDistribution distribution = new Mercury7(1e-6).GetAveragineDistribution(Mass, charge, Provider);
                double max = distribution.GetIntensity().Max();
                for (int i = 0; i < distribution.Length; i++)
                {
                    double peak = height * distribution.GetIntensity()[i] / max;
                    if (peak < 1) continue;
                    for (int k = -8; k <= 8; k++)
                        points[Math.Round(distribution.GetMz()[i] + k * 0.001, 6)] = Math.Abs(k) == 8 ? 0 : peak * Math.Exp(-k * k / 8.0);
                }
            }
            var noise = new SampledNoise(new[] { 500.0, 1500.0 }, new[] { 100.0, 100.0 }, new[] { 0.0, 0.0 });
            return new ProfileSpectrum(points.Keys.ToArray(), points.Values.ToArray(), noise);
        }

        [Fact]
        public void Scratch()
        {
            var profile = AveragineProfile((5, 100_000), (6, 60_000));
            var centroid = new Centroider().CalculateCentroidData(profile);
            _out.WriteLine($"{centroid.Length} centroids {centroid.FirstMz}..{centroid.LastMz}");
            var parameters = new ThrashParameters();
            parameters.SetParameter(ThrashParameters.MaximumCharge, 10);
            parameters.SetParameter(ThrashParameters.MaximumMass, 20_000);
            parameters.SetParameter(ThrashParameters.SignalToNoiseCutoff, 3);
            parameters.SetParameter(ThrashParameters.MinimumRL, 0.9);
            parameters.SetParameter(ThrashParameters.AveragineToleranceInPpm, 3.0);
            foreach (var m in new Thrash(parameters, Cache.Value).InferMass(centroid))
                _out.WriteLine($"thrash {m.Mass} {m.Intensity} {m.Score} z={string.Join(",", m.ChargeStates.Select(c => c.Charge))}");
            var tp = new TopDownThrash.Parameters();
            tp.SetParameter(TopDownThrash.Parameters.MaximumMass, 20_000);
            foreach (var m in new TopDownThrash(tp, Cache.Value).InferMass(centroid))
                _out.WriteLine($"tdthrash {m.Mass} {m.Intensity} {m.Score} z={string.Join(",", m.ChargeStates.Select(c => c.Charge))}");
            foreach (var type in new[] { DeconEma.AnalysisDataType.Denatured, DeconEma.AnalysisDataType.Native })
            foreach (IMzSpectrum sp in new IMzSpectrum[] { centroid, profile, AveragineProfile(Enumerable.Range(4, 6).Select(z => (z, 100_000 * Math.Exp(-(z - 6.5) * (z - 6.5) / 4))).ToArray()) })
            {
                var dp = new DeconParameters();
                dp.SetParameter(DeconParameters.AnalysisDataType, type);
                foreach (var m in new DeconEma(dp).InferMass(sp))
                    _out.WriteLine($"deconema {type} {sp.GetType().Name} {m.Mass} {m.Intensity} {m.Score} z={string.Join(",", m.ChargeStates.Select(c => c.Charge))}");
            }
        }
    }
}
