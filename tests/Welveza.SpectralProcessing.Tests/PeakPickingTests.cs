using System;
using System.Linq;
using Welveza.SpectralProcessing.PeakPicking;
using Xunit;
using Xunit.Abstractions;

namespace Welveza.SpectralProcessing.Tests
{
    public class PeakPickingTests
    {
        private readonly ITestOutputHelper _out;
        public PeakPickingTests(ITestOutputHelper o) => _out = o;

        // Two minutes of trace every 0.6 s, on a flat background of 10.
        private static readonly double[] Times = Enumerable.Range(0, 201).Select(i => i * 0.01).ToArray();

        private static TimeScanIntensityData Chromatogram(params (double Time, double Height, double Sigma)[] peaks)
        {
            var intensities = Times.Select(t => 10 + peaks.Sum(p => p.Height * Math.Exp(-(t - p.Time) * (t - p.Time) / (2 * p.Sigma * p.Sigma)))).ToArray();
            return new TimeScanIntensityData(Times, Enumerable.Range(1, Times.Length).ToArray(), intensities, ChromatogramTraceType.TIC);
        }

        [Fact]
        public void Scratch()
        {
            var peaks = new PwizPeakFinder(null, SavitzkyGolayFilter.Create(3, 2)).GetPeaks(Chromatogram((0.6, 1000, 0.03), (1.4, 400, 0.03)));
            foreach (var p in peaks)
                _out.WriteLine($"{p.RetentionTimeStart} {p.RetentionTimeEnd} {p.Area} {p.Height} {p.SignalToNoise}");
        }
    }
}
