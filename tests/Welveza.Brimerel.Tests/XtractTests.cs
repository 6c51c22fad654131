/*
 * Tests the Xtract wrapper on the same two-charge averagine spectrum, wrapped in a
 * CentroidSpectrum with sampled noise. XtractParameters are set one by one, and InferMass must
 * return a single mass with both charge states. The second test covers input that InferMass
 * rejects and empty input.
 */
using System;
using System.IO;
using System.Linq;
using BrimerelFisher.CommonCore.Averagine;
using Welveza.MassSpectrometry;
using Xunit;

namespace Welveza.Brimerel.Tests
{
    public class XtractTests
    {
        private const double Proton = 1.00727663;

        [Fact]
        public void InfersTheMonoisotopicMassOfTwoChargeStates()
        {
            const double mono = 5000.0;
            var entry = Averagines.CreateObject().GetInterpolatedAveragineDistribution(mono);
            // Keeps isotopes of intensity 1 or more for charges 5 and 6, then sorts them by m/z.
            var peaks = (from z in new[] { 5, 6 }
                         from i in Enumerable.Range(0, entry.NumberOfEntries)
                         where entry.GetIntensity(i) >= 1
                         select (Mz: (mono + i * 1.0023 + z * Proton) / z, Intensity: entry.GetIntensity(i) * 1000.0 * z))
                        .OrderBy(p => p.Mz).ToArray();
            // As the Decon tab builds it: a placeholder value per peak in the third array.
            var spectrum = new CentroidSpectrum(peaks.Select(p => p.Mz).ToArray(), peaks.Select(p => p.Intensity).ToArray(),
                Enumerable.Repeat(2e6, peaks.Length).ToArray(), new SampledNoise(new[] { 400.0, 1200 }, new[] { 100.0, 100 }, new[] { 0.0, 0 }));

            var parameters = new XtractParameters();
            // The window runs from the first to the last peak m/z, so every peak is inside it.
            parameters.SetParameter(XtractParameters.StartMass, spectrum.FirstMz);
            parameters.SetParameter(XtractParameters.EndMass, spectrum.LastMz);
            // The charge range 1–10 includes both 5 and 6.
            parameters.SetParameter(XtractParameters.StartCharge, 1);
            parameters.SetParameter(XtractParameters.EndCharge, 10);
            parameters.SetParameter(XtractParameters.ResolutionAt400, 200_000);
            parameters.SetParameter(XtractParameters.AnalyzerType, "Analyzer_Sector");
            // The built-in averagine table (no table file ships with this build).
            parameters.SetParameter(XtractParameters.AveragineTablePath, "");

            var mass = Assert.Single(new Xtract(parameters).InferMass(spectrum));

            Assert.Equal(mono, mass.Mass, 2);
            Assert.Equal(new[] { 5, 6 }, mass.ChargeStates.Select(c => c.Charge).OrderBy(z => z));
            // (5000 + 5 × 1.00727663) / 5 ≈ 1001.0073, checked to three decimals.
            Assert.Equal((mono + 5 * Proton) / 5, mass.ChargeStates.Single(c => c.Charge == 5).MonoisotopicMz.Value, 3);
        }

        [Fact]
        public void RejectsProfileDataAndANonPositiveStart()
        {
            var xtract = new Xtract();
            var profile = new ProfileSpectrum(new[] { 500.0, 500.01 }, new[] { 1.0, 2.0 });

            // Centroid data is required, so the profile spectrum is rejected.
            Assert.Throws<InvalidDataException>(() => xtract.InferMass(profile, 400, 600));
            // A start of 0 raises ArgumentException even for profile data, so the start is checked
            // before the data type.
            Assert.Throws<ArgumentException>(() => xtract.InferMass(profile, 0, 600));
            // An empty centroid spectrum, with null for the third array, gives an empty result and
            // no error.
            Assert.Empty(xtract.InferMass(new CentroidSpectrum(new double[0], new double[0], null), 400, 600));
        }
    }
}
