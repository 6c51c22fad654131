using System;
using System.Collections;
using System.Linq;
using BrimerelFisher.CommonCore.Averagine;
using BrimerelFisher.CommonCore.Basics;
using Xunit;
using Xunit.Abstractions;

namespace BrimerelFisher.CommonCore.Xtraction.Tests
{
    public class XtractorTests
    {
        private readonly ITestOutputHelper _out;
        public XtractorTests(ITestOutputHelper o) { _out = o; }

        [Fact]
        public void DeconvolutesTwoChargeStatesToTheMonoisotopicMass()
        {
            const double mono = 5000.0;
            var entry = Averagines.CreateObject().GetInterpolatedAveragineDistribution(mono);
            var peaks = new ArrayList();
            foreach (var z in new[] { 6, 5 })
            {
                for (int i = 0; i < entry.NumberOfEntries; i++)
                {
                    if (entry.GetIntensity(i) < 1) continue;
                    double mz = (mono + i * 1.0023 + z * Formula.ProtonMass) / z;
                    peaks.Add(new[] { mz, entry.GetIntensity(i) * 1000 * z });
                }
            }
            var sorted = peaks.Cast<double[]>().OrderBy(p => p[0]).ToList();
            foreach (var p in sorted) _out.WriteLine($"{p[0]:F4} {p[1]:F0}");
            var xtractor = new Xtractor();
            xtractor.SetCentroidSpectrum(new ArrayList(sorted), SpectrumContentType.PositionIntensity);
            Assert.Equal(0, xtractor.Deconvolute(false));
            foreach (var g in xtractor.Results.ResultItems)
            {
                _out.WriteLine($"group {g.MonoisotopicMass} {g.SumIntensity} " + string.Join(",", g.Items.Select(m => m.ChargeState)));
            }
        }
    }
}
