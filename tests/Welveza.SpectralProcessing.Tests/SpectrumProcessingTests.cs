using System;
using System.Linq;
using System.Threading.Tasks;
using MathNet.Numerics.Distributions;
using Welveza.MassSpectrometry;
using Xunit;

namespace Welveza.SpectralProcessing.Tests
{
    public class SpectrumProcessingTests
    {
        // m/z grid from 999.9 to 1000.1 in steps of 0.002, so 1000 is a grid point.
        private static readonly double[] Grid = Enumerable.Range(0, 101).Select(i => 999.9 + i * 0.002).ToArray();

        private static double[] Gaussian(double[] mz, double centre, double height, double sigma)
            => mz.Select(x => height * Math.Exp(-(x - centre) * (x - centre) / (2 * sigma * sigma))).ToArray();

        private static ProfileSpectrum Profile(double height, ISampledNoise noise = null)
        {
            var intensity = Gaussian(Grid, 1000, height, 0.01);
            // Zero-padded at both ends, as profile scans are.
            intensity[0] = intensity[^1] = 0;
            return new ProfileSpectrum(Grid.ToArray(), intensity, noise);
        }

        [Fact]
        public void CentroidingAGaussianPeakGivesItsCentreHeightResolutionAndArea()
        {
            var profile = Profile(10_000);

            ICentroidSpectrum centroids = new Centroider().CalculateCentroidData(profile);
            Assert.Equal(1, centroids.Length);
            // The three top points are symmetric about 1000, so the parabola's vertex is at 1000.
            Assert.Equal(1000.0, centroids.GetMz()[0], 6);
            Assert.Equal(10_000, centroids.GetIntensity()[0], 0);
            // Resolution = m/z over FWHM = 1000 / (2.3548 * 0.01).
            Assert.Equal(1000 / (2 * Math.Sqrt(2 * Math.Log(2)) * 0.01), centroids.GetResolution()[0], 500.0);

            // Area of a Gaussian: height * sigma * sqrt(2 pi).
            ICentroidSpectrum areas = new AreaCentroider().CalculateCentroidData(profile);
            Assert.Equal(10_000 * 0.01 * Math.Sqrt(2 * Math.PI), areas.GetIntensity()[0], 1);
        }

        [Fact]
        public void CentroidingSplitsPeaksAtZerosAndKeepsEmptyAndSinglePointSpectra()
        {
            var intensity = Gaussian(Grid, 999.95, 500, 0.005).Zip(Gaussian(Grid, 1000.05, 800, 0.005), (a, b) => a + b).ToArray();
            intensity[0] = intensity[50] = intensity[^1] = 0;
            var centroids = new Centroider().CalculateCentroidData(new ProfileSpectrum(Grid, intensity));
            Assert.Equal(new[] { 999.95, 1000.05 }, centroids.GetMz().Select(x => Math.Round(x, 4)));
            Assert.Equal(new[] { 500.0, 800.0 }, centroids.GetIntensity().Select(x => Math.Round(x)));

            Assert.Equal(0, new Centroider().CalculateCentroidData(new ProfileSpectrum(Array.Empty<double>(), Array.Empty<double>())).Length);

            var single = new Centroider().CalculateCentroidData(new ProfileSpectrum(new[] { 500.0 }, new[] { 7.0 }));
            Assert.Equal((500.0, 7.0, 0.0), (single.GetMz()[0], single.GetIntensity()[0], single.GetResolution()[0]));

            // A run that only rises to the array end crosses half height at its last point; the
            // right edge is then taken one spacing past the end, so the resolution stays positive.
            var rising = new Centroider().CalculateCentroidData(new ProfileSpectrum(new[] { 500.0, 500.01, 500.02, 500.03 }, new[] { 1.0, 2.0, 4.0, 100.0 }));
            Assert.True(rising.GetResolution()[0] > 0);
        }

        [Fact]
        public async Task AveragingProfileSpectraGivesTheMeanPeak()
        {
            var spectra = new IProfileSpectrum[] { Profile(100), Profile(300) };

            // Lined-up averaging (the default profile strategy) interpolates onto a common grid.
            IProfileSpectrum average = new Averager().Average(spectra);
            Assert.Equal(200, average.GetIntensity().Max(), 0);
            Assert.Equal(1000.0, average.GetMz()[Array.IndexOf(average.GetIntensity(), average.GetIntensity().Max())], 3);
            // A spectrum starting later, on the falling flank of a peak below its range, adds its
            // first intensity (not an extrapolation) to the grid points below its range.
            var later = Grid.Skip(25).ToArray();
            var flank = Gaussian(later, 999.94, 300, 0.01);
            flank[^1] = 0;
            IProfileSpectrum shifted = new Averager().Average(new IProfileSpectrum[] { Profile(100), new ProfileSpectrum(later, flank) });
            Assert.Equal((999.9, flank[0] / 2), (shifted.GetMz()[0], shifted.GetIntensity()[0]));

            // Index-based averaging adds point by point.
            var averager = new Averager(new IndexBasedSpectrumAverager(), new NonLinedUpDataAverager());
            IProfileSpectrum byIndex = await averager.Average(spectra.ToAsyncEnumerable());
            Assert.Equal(Grid, byIndex.GetMz());
            Assert.Equal(200, byIndex.GetIntensity()[50], 9);

            Assert.Throws<ArgumentException>(() => new Averager().Average(new IProfileSpectrum[] { new ProfileSpectrum(Array.Empty<double>(), Array.Empty<double>()) }));
            Assert.Throws<TopDownException>(() => new IndexBasedSpectrumAverager().Average(new IProfileSpectrum[] { Profile(1), new ProfileSpectrum(new[] { 1.0 }, new[] { 1.0 }) }));
        }

        [Fact]
        public void AveragingCentroidSpectraGroupsPeaksWithinAPeakWidthAndAveragesTheirNoise()
        {
            // Noise level 300 over a baseline of 100 in both scans, sampled every 400 m/z.
            var noiseMz = new[] { 400.0, 800, 1200, 1600, 2000 };
            ISampledNoise Noise() => new SampledNoise(noiseMz, Enumerable.Repeat(300.0, 5).ToArray(), Enumerable.Repeat(100.0, 5).ToArray());
            var first = new CentroidSpectrum(new[] { 1000.0, 1500.0 }, new[] { 100.0, 80.0 }, new[] { 10_000.0, 10_000.0 }, Noise());
            var second = new CentroidSpectrum(new[] { 1000.02 }, new[] { 300.0 }, new[] { 10_000.0 }, Noise());

            ICentroidSpectrum average = new Averager().Average(new ICentroidSpectrum[] { first, second });

            // 1000.02 lies within 1000 / 10000 = 0.1 of 1000, so the two join: intensity-weighted m/z,
            // summed intensity over the two scans. The peak seen in one scan keeps half its intensity.
            Assert.Equal(new[] { (1000 * 100 + 1000.02 * 300) / 400, 1500 }, average.GetMz().Select(x => Math.Round(x, 6)));
            Assert.Equal(new[] { 200.0, 40.0 }, average.GetIntensity());
            // Averaging two scans shrinks the noise above the baseline by sqrt(2).
            Assert.All(average.SampledNoise.GetIntensity(), x => Assert.Equal(100 + 200 / Math.Sqrt(2), x, 6));
            Assert.All(average.SampledNoise.GetBaseline(), x => Assert.Equal(100, x, 6));
        }

        [Fact]
        public void NoiseOfGaussianNoiseIsItsModePlusItsFullWidthAtHalfMaximum()
        {
            // Intensities with mean 100 and standard deviation 10, taken from the normal quantiles
            // and spread over m/z in a scrambled order.
            const int n = 6000;
            var mz = Enumerable.Range(0, n).Select(i => 400 + i * 0.1).ToArray();
            var intensity = Enumerable.Range(0, n).Select(i => 100 + 10 * Normal.InvCDF(0, 1, ((i * 7919L) % n + 0.5) / n)).ToArray();

            var calculator = new NoiseCalculator(100, 100);
            ISampledNoise noise = calculator.CalculateNoise(mz, intensity);

            Assert.Equal(6, noise.Length);
            Assert.Equal(450, noise.GetMz()[0], 6);
            // Baseline at the densest intensity (the mean); level one full width at half maximum
            // (2.355 standard deviations) above it.
            Assert.All(noise.GetBaseline(), x => Assert.InRange(x, 98, 102));
            Assert.All(noise.GetIntensity().Zip(noise.GetBaseline(), (l, b) => l - b), x => Assert.InRange(x, 21, 26));

            // A calculator made with another bin count does not change this one's result.
            _ = new NoiseCalculator(100, 100, numberOfBins: 10);
            Assert.Equal(noise.GetIntensity(), calculator.CalculateNoise(mz, intensity).GetIntensity());
        }

        [Fact]
        public async Task ReaderWrappersShiftMzAndHandOutTheReader()
        {
            var centroid = new CentroidSpectrum(new[] { 1000.0, 2000.0 }, new[] { 1.0, 2.0 }, null);
            using var factory = new FuncInstrumentDataFileReaderFactory(() => new CalibratingDataFileReader(new SingleSpectrumFileReader(centroid, "scan.txt"), 10));

            var reader = await factory.GetFileReader();
            Assert.Equal("scan.txt", reader.FilePath);
            var shifted = await reader.GetCentroidScanData(1);
            // 10 ppm of 1000 is 0.01; of 2000, 0.02.
            Assert.Equal(new[] { 1000.01, 2000.02 }, shifted.GetMz().Select(x => Math.Round(x, 9)));

            // With no centroid scan, the extension centroids the profile scan instead.
            var profileReader = new SingleSpectrumFileReader(Profile(50), "profile.txt");
            var centroided = await profileReader.GetCentroidScanData(1, new Centroider());
            Assert.Equal(1000.0, centroided.GetMz().Single(), 6);
        }
    }
}
