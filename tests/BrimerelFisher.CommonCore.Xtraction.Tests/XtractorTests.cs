/*
 * Checks deconvolution by Xtractor: a synthetic centroid spectrum of one averagine mass at charges
 * 5 and 6 is passed to SetCentroidSpectrum, Deconvolute is run, and the Results groups are
 * inspected. Deconvolute returns 0 when it finds a mass and 1 when the mass window holds no peaks.
 * Each test sets its attributes on a fresh Xtractor before calling Deconvolute. The XML test gives
 * Deconvolute(true) a result file, then reads that file back with XmlSerializer as ResultData and
 * compares it with the in-memory Results.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BrimerelFisher.CommonCore.Averagine;
using BrimerelFisher.CommonCore.Basics;
using BrimerelFisher.CommonCore.XtractResult;
using Xunit;

namespace BrimerelFisher.CommonCore.Xtraction.Tests
{
    public class XtractorTests
    {
        [Fact]
        public void DeconvolutesTwoChargeStatesOfAnAveragineToItsMonoisotopicMass()
        {
            const double mono = 5000.0;
            var xtractor = new Xtractor();
            // The ArrayList holds one double[] per peak, with m/z first and intensity second,
            // which is the order PositionIntensity names.
            xtractor.SetCentroidSpectrum(Spectrum(mono, 5, 6), SpectrumContentType.PositionIntensity);

            Assert.Equal(0, xtractor.Deconvolute(false));

            // Assert.Single proves that the 5+ and 6+ series fold into one result group rather
            // than two.
            var group = Assert.Single(xtractor.Results.ResultItems);
            Assert.Equal(mono, group.MonoisotopicMass, 2);
            // The charges are sorted before comparing, so the order of the group's items does not
            // matter.
            Assert.Equal(new[] { 5, 6 }, group.Items.Select(m => m.ChargeState).OrderBy(z => z));
            // the 5+ monoisotopic peak: (5000 + 5 * 1.00727663) / 5
            Assert.Equal(1001.00727663, group.GetMatch(5).CalcMonoisotopicMtoz, 3);
            // Charge 7 was never put in the spectrum, so the group has no match for it and
            // GetMatch gives null.
            Assert.Null(group.GetMatch(7));

            // The self-adapting remainder threshold finds the same mass.
            xtractor = new Xtractor();
            // The spectrum is identical; only the optional flag differs, so both runs must give
            // the same mass.
            xtractor.SetCentroidSpectrum(Spectrum(mono, 5, 6), SpectrumContentType.PositionIntensity);
            // OptionalSets is an int bit set, so the enum flag is cast to int.
            xtractor.Attributes.OptionalSets = (int)XtractAttribute.Optional.SelfAdapteRemainderThreshold;
            Assert.Equal(0, xtractor.Deconvolute(false));
            Assert.Equal(mono, Assert.Single(xtractor.Results.ResultItems).MonoisotopicMass, 2);
        }

        [Fact]
        public void WritesTheResultAsXml()
        {
            // A Guid file name keeps concurrent test runs from writing to the same file.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                var xtractor = new Xtractor();
                xtractor.SetCentroidSpectrum(Spectrum(5000.0, 5, 6), SpectrumContentType.PositionIntensity);
                xtractor.Attributes.ResultFileName = path;
                Assert.Equal(0, xtractor.Deconvolute(true));

                using var stream = File.OpenRead(path);
                var read = (ResultData)new XmlSerializer(typeof(ResultData)).Deserialize(stream);
                Assert.Equal(5000.0, Assert.Single(read.ResultItems).MonoisotopicMass, 2);
                Assert.Equal(2, read.ResultItems[0].Items.Count);
                // Besides the result groups, the input spectrum is written into the file and read
                // back with the same masses.
                Assert.Equal(xtractor.Results.InputSpectrum.MassArray(), read.InputSpectrum.MassArray());
            }
            finally
            {
                // The finally block deletes the file even when an assertion fails.
                File.Delete(path);
            }
        }

        [Fact]
        public void NoPeaksInTheMassWindowGiveAnError()
        {
            var xtractor = new Xtractor();
            xtractor.SetCentroidSpectrum(Spectrum(5000.0, 5, 6), SpectrumContentType.PositionIntensity);
            // The peaks lie around 834 (6+) and 1001 (5+) m/z and the mass is 5000, so none of
            // them falls in 1500–2000.
            xtractor.Attributes.StartMass = 1500;
            xtractor.Attributes.EndMass = 2000;

            Assert.Equal(1, xtractor.Deconvolute(false));
            Assert.Empty(xtractor.Results.ResultItems);
        }

        /// <summary>
        /// Peaks [m/z, intensity] of the averagine isotope pattern of a mass at the given charges,
        /// isotopes 1.0023 Da apart, sorted by m/z.
        /// </summary>
        private static ArrayList Spectrum(double mono, params int[] charges)
        {
            // Entry index 0 is the monoisotopic peak, and each later index is one more isotope.
            var entry = Averagines.CreateObject().GetInterpolatedAveragineDistribution(mono);
            // Isotopes below intensity 1 are dropped. For i = 0 and z = 5, the m/z is (5000 + 5 ×
            // 1.00727663) / 5 ≈ 1001.007. Intensity is scaled by 1000 × z, so the 6+ series is
            // stronger.
            var peaks = from z in charges
                        from i in Enumerable.Range(0, entry.NumberOfEntries)
                        where entry.GetIntensity(i) >= 1
                        select new[] { (mono + i * 1.0023 + z * Formula.ProtonMass) / z, entry.GetIntensity(i) * 1000 * z };
            // Sorting puts the peaks of both charge series into one ascending m/z list.
            return new ArrayList(peaks.OrderBy(p => p[0]).ToList());
        }
    }
}
