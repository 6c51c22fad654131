using System;
using System.Linq;
using System.Reflection;
using Welveza.SpectralProcessing.PeakPicking;
using Xunit;

namespace Welveza.SpectralProcessing.Tests
{
    public class PeakPickingTests
    {
        // Two minutes of trace, one point every 0.01 min.
        private static readonly double[] Times = Enumerable.Range(0, 201).Select(i => i * 0.01).ToArray();

        /// <summary>Gaussian peaks 3 points (0.03 min) wide on a flat background of 10.</summary>
        private static TimeScanIntensityData Chromatogram(params (double Time, double Height)[] peaks)
        {
            var intensities = Times.Select(t => 10 + peaks.Sum(p => p.Height * Math.Exp(-(t - p.Time) * (t - p.Time) / (2 * 0.03 * 0.03)))).ToArray();
            return new TimeScanIntensityData(Times, Enumerable.Range(1, Times.Length).ToArray(), intensities, ChromatogramTraceType.TIC);
        }

        [Fact]
        public void PicksEachChromatogramPeakTallestFirstWithItsHeightAndArea()
        {
            var peaks = new PwizPeakFinder(null, SavitzkyGolayFilter.Create(3, 2)).GetPeaks(Chromatogram((0.5, 1000), (1.5, 400)));

            Assert.Equal(2, peaks.Count);
            Assert.InRange(0.5, peaks[0].RetentionTimeStart, peaks[0].RetentionTimeEnd);
            Assert.InRange(1.5, peaks[1].RetentionTimeStart, peaks[1].RetentionTimeEnd);
            Assert.True(peaks[0].RetentionTimeEnd < peaks[1].RetentionTimeStart);
            // The 7-point quadratic Savitzky-Golay weights (-2,3,6,7,6,3,-2)/21 on a Gaussian of
            // sigma 3 points leave 0.9871 of its apex above the background.
            Assert.Equal(0.9871 * 1000, peaks[0].Height, 1.0);
            Assert.Equal(0.9871 * 400, peaks[1].Height, 1.0);
            // Area over the background, in intensity times points: height * sigma * sqrt(2 pi).
            Assert.Equal(1000 * 3 * Math.Sqrt(2 * Math.PI), peaks[0].Area, 1000 * 3 * Math.Sqrt(2 * Math.PI) * 0.01);
            Assert.Equal(400 * 3 * Math.Sqrt(2 * Math.PI), peaks[1].Area, 400 * 3 * Math.Sqrt(2 * Math.PI) * 0.01);
        }

        [Fact]
        public void PeakCountFollowsTheLimitAndAnEmptyTraceHasNone()
        {
            var parameters = new PeakPickingParameters();
            parameters.SetParameter(PeakPickingParameters.MaxNumberOfPeaks, 1);
            var tallest = new PwizPeakFinder(parameters).GetPeaks(Chromatogram((0.5, 1000), (1.5, 400)));
            Assert.InRange(0.5, tallest.Single().RetentionTimeStart, tallest.Single().RetentionTimeEnd);

            var empty = new TimeScanIntensityData(Array.Empty<double>(), Array.Empty<int>(), Array.Empty<double>(), ChromatogramTraceType.TIC);
            Assert.Empty(new PwizPeakFinder().GetPeaks(empty));
        }

        [Fact]
        public void ASlicedPeakKeepsItsUncorrectedAreaAsRawArea()
        {
            // The peak class is internal, so it is built and sliced through reflection.
            var type = typeof(PwizPeakFinder).Assembly.GetType("Welveza.SpectralProcessing.PeakPicking.PwizInferredChromatogramPeak")!;
            var trace = new TimeScanIntensityData(new double[] { 0, 1, 2, 3, 4 }, new[] { 1, 2, 3, 4, 5 }, new double[] { 10, 20, 60, 20, 10 }, ChromatogramTraceType.TIC);
            var peak = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
                new object[] { 0, 4, trace, trace, 0.0, 4.0, 1.0, 2.0, 0.0, 1.0, 1.0, 1.0, false }, null);
            var slice = type.GetMethod("GetSlice")!.Invoke(peak, new object[] { 1, 3 });

            // Slice 20, 60, 20: trapezoid area 80, less its minimum 20.
            Assert.Equal(80.0, (double)type.GetProperty("RawArea")!.GetValue(slice)!);
            Assert.Equal(60.0, (double)type.GetProperty("Area")!.GetValue(slice)!);
        }
    }
}
