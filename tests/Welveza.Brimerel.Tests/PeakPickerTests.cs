/*
 * Runs one two-Gaussian chromatogram through each of the three IPeakFinder implementations. Every
 * picker must find both peaks, with each apex time inside the peak's start–end range and the
 * expected height and area. The peaks are sorted by start time, so results from any picker line up
 * with the expected pair.
 */
using System;
using System.Linq;
using Welveza.SpectralProcessing;
using Welveza.SpectralProcessing.PeakPicking;
using Xunit;

namespace Welveza.Brimerel.Tests
{
    public class PeakPickerTests
    {
        /// <summary>
        /// The property builds a new TheoryData on each read, so every theory case gets its own
        /// picker instances.
        /// </summary>
        public static TheoryData<IPeakFinder> Pickers => new TheoryData<IPeakFinder> { new IcisPeakPicker(), new GenesisPeakPicker(), new AvalonPeakPicker() };

        [Theory]
        [MemberData(nameof(Pickers))]
        public void FindsTwoGaussianPeaksWithTheirAreaAndHeight(IPeakFinder picker)
        {
            // Gaussians at 2 min (height 1000) and 6 min (height 500), sigma 0.1 min, sampled every 0.01 min.
            var times = Enumerable.Range(0, 801).Select(i => i * 0.01).ToArray();
            // The centres are 40 sigma apart, so neither peak's tail adds anything measurable to
            // the other. The 0.01 grid puts a sample at each centre, and the six-decimal height
            // checks depend on that.
            var intensities = times.Select(t => 1000 * Gauss(t, 2.0) + 500 * Gauss(t, 6.0)).ToArray();
            // The 801 scan numbers run from 1 to 801, one for each time point.
            var chromatogram = new TimeScanIntensityData(times, Enumerable.Range(1, 801).ToArray(), intensities, ChromatogramTraceType.TIC);

            var peaks = picker.GetPeaks(chromatogram).OrderBy(p => p.RetentionTimeStart).ToList();

            Assert.Equal(2, peaks.Count);
            Assert.InRange(2.0, peaks[0].RetentionTimeStart, peaks[0].RetentionTimeEnd);
            Assert.InRange(6.0, peaks[1].RetentionTimeStart, peaks[1].RetentionTimeEnd);
            Assert.Equal(1000, peaks[0].Height, 6);
            Assert.Equal(500, peaks[1].Height, 6);
            // Area of a Gaussian: height * sigma * sqrt(2 pi).
            Assert.Equal(1000 * 0.1 * Math.Sqrt(2 * Math.PI), peaks[0].Area, 0);
            // Worked: 1000 × 0.1 × 2.5066 ≈ 250.66 for the first peak and 500 × 0.1 × 2.5066 ≈
            // 125.33 for the second, both checked to whole units.
            Assert.Equal(500 * 0.1 * Math.Sqrt(2 * Math.PI), peaks[1].Area, 0);
        }

        /// <summary>
        /// This Gaussian is not normalised: it equals 1 at its centre, so the factors 1000 and 500
        /// are the peak heights.
        /// </summary>
        private static double Gauss(double t, double center) => Math.Exp(-(t - center) * (t - center) / (2 * 0.1 * 0.1));
    }
}
