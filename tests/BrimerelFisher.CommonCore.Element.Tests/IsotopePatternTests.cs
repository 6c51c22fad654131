/*
 * Tests isotope pattern detection: IsotopePatternFinder on the simulated caffeine centroids plus
 * one lone extra peak, and IsotopePatternTracer with a hand-built two-peak filter shaped like the
 * chlorine isotope pair.
 */
using System.Linq;
using BrimerelFisher.CommonCore.Data.Business;
using Xunit;

namespace BrimerelFisher.CommonCore.Element.Tests
{
    public class IsotopePatternTests
    {
        // Needs PatternNormalizationMode.LargestPeak to be ByMostAbundantIonTheory in the data stand-in.
        [Fact]
        public void FinderFlagsTheIsotopePatternOfAFormulaAndLeavesALonePeakOut()
        {
            var scan = CompositionTests.CaffeineScan().CentroidScan;
            // Prepend puts the lone 150.1234 peak at index 0, so the caffeine peaks start at index
            // 1; the assertions read found.Peaks by these indices and so expect the input order to
            // be kept.
            var peaks = scan.Masses.Select((m, i) => (IPatternInput)new PatternInput { Mass = m, Intensity = scan.Intensities[i], Noise = 100, Resolution = 60000 })
                .Prepend(new PatternInput { Mass = 150.1234, Intensity = 5e5, Noise = 100, Resolution = 60000 }).ToList();
            var finder = new IsotopePatternFinder(new RepresentativeElements());
            finder.ConfigureElements(ElementQuantities.ParseElementQuantities("C 0 20\nH 0 40\nN 0 6\nO 0 10"));

            var found = finder.FindIsotopePatterns(peaks);

            Assert.Equal(1, found.PatternsFound);
            Assert.Equal(PatternFlags.NotInPattern, found.Peaks[0].Flags & PatternFlags.NotInPattern);
            Assert.True(found.Peaks[1].Flags.HasFlag(PatternFlags.StartOfPattern));
            Assert.Equal(1, found.Peaks[1].MatchedCharge);
            Assert.True(found.Peaks[2].Flags.HasFlag(PatternFlags.PartOfPattern));
            Assert.Equal(1, found.Peaks[2].PeakType);
            // the pattern's distance, not the last packet's share of it in percent
            Assert.InRange(found.Peaks[1].ResultList[0].SpectralDistance, 0, 1);

            // a peak below the intensity threshold stays Excluded and is not searched
            Assert.Equal(PatternFlags.Excluded, finder.FindIsotopePatterns(peaks, 6e5).Peaks[0].Flags);
        }

        [Fact]
        public void TracerFindsAChlorinePatternOnlyWhereTheIntensityRatioFits()
        {
            var tracer = new IsotopePatternTracer();
            // 35Cl : 37Cl = 100 : 32, 1.99705 apart, intensities within 20 %
            tracer.AddMassPatternToFilter(0, 100, 0.2);
            tracer.AddMassPatternToFilter(1.99705, 32, 0.2);
            var scan = new CentroidStream
            {
                Masses = new[] { 150.0, 200.0, 201.99705, 250.0, 251.99705 },
                Intensities = new[] { 1000.0, 1000.0, 320.0, 500.0, 20.0 },
                Noises = new[] { 1.0, 1.0, 1.0, 1.0, 1.0 }
            };

            // Only 200 and 201.99705 match: 320 / 1000 = 0.32 fits 32 % within 20 %, while 20 /
            // 500 = 0.04 at 250 does not, and 150 has no partner. Item1 holds the matched masses
            // and Item2 their intensities.
            var match = Assert.Single(tracer.FindAllPatternsInCentroidScan(scan));
            Assert.Equal(new[] { 200.0, 201.99705 }, match.Item1);
            Assert.Equal(new[] { 1000.0, 320.0 }, match.Item2);

            // an optional peak missing from the scan does not cost the match
            tracer.AddMassPatternToFilter(3.0, 10, 0.2, isRequired: false);
            // No peak lies 3.0 above 200, yet the match stands and still lists only the two peaks
            // that were found.
            Assert.Equal(new[] { 200.0, 201.99705 }, Assert.Single(tracer.FindAllPatternsInCentroidScan(scan)).Item1);
        }
    }
}
