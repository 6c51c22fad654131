/*
 * Checks the elemental composition search several ways: the combinatorial Composition with
 * per-isotope limits and an RDB window, the parameter-driven GetCompositionForMass with and
 * without isotope-pattern fitting, SpectralDistance scoring, and ScanSlicer on an empty window.
 * Expected masses are summed from the monoisotopic constants of ParseAndSimulateTests.
 * CaffeineScan supplies a simulated centroid scan of protonated caffeine, which
 * IsotopePatternTests also uses, and Counts compares formulas however their elements are ordered
 * or spaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using Xunit;
using static BrimerelFisher.CommonCore.Element.Tests.ParseAndSimulateTests;

namespace BrimerelFisher.CommonCore.Element.Tests
{
    public class CompositionTests
    {
        // protonated caffeine, C8H11N4O2+: RDB = 1 + 8 - 11/2 + 4/2 = 5.5
        private const double CaffeineH = 8 * C + 11 * H + 4 * N + 2 * O - Electron;

        [Fact]
        public void CombinatorialSearchFindsTheFormulaOfAMassAndKeepsToTheRdbLimits()
        {
            // With C 0–20, H 0–40, N 0–5 and O 0–10 at 2 ppm, the glucose mass is expected to
            // match exactly one formula, whose RDB is 1 + 6 - 12/2 = 1; DeltaMass must round to
            // zero at six places.
            var composition = NewChnoComposition();
            Assert.True(composition.CalculateComposition(6 * C + 12 * H + 6 * O));
            var result = Assert.Single(composition.ResultList);
            Assert.Equal(Counts("C6H12O6"), Counts(result.Formula));
            Assert.Equal(1.0, result.RDBEquivalents);
            Assert.Equal(0.0, result.DeltaMass, 6);

            // glucose (RDB 1) lies outside an RDB window of 2..10
            composition = NewChnoComposition();
            composition.RDBLimits = new RDBLimit { RDBLow = 2, RDBHigh = 10 };
            composition.CalculateComposition(6 * C + 12 * H + 6 * O);
            Assert.Empty(composition.ResultList);

            // the general search keeps to an atom's lower limit: water has one O, below the minimum of 3
            var table = new RepresentativeElements();
            // The last two FromSymbol arguments are the lowest and highest count, so O here runs
            // from 3 to 10.
            composition = new Composition { MassTolerance = new MassTolerance(2, ToleranceMode.Ppm), Charge = 0, UseCarbonHydrogenNitrogenAlgorithm = false };
            composition.AddIsotope(Isotope.FromSymbol(table, "H", 1, 0, 4));
            composition.AddIsotope(Isotope.FromSymbol(table, "O", 16, 3, 10));
            composition.CalculateComposition(2 * H + O);
            Assert.Empty(composition.ResultList);
        }

        [Fact]
        public void TraditionalSearchFindsTheFormulaByMassAndDisabledSearchGivesNothing()
        {
            // At 3 ppm with CHNOS allowed, more than one formula may fit, so the result closest by
            // absolute DeltaMass is taken rather than the first one.
            var parameters = Parameters(3);
            var results = ElementalComposition.GetCompositionForMass(CaffeineScan(), parameters, CaffeineH, false);
            var best = results.OrderBy(r => Math.Abs(r.DeltaMass)).First();
            Assert.Equal(Counts("C8H11N4O2"), Counts(best.Formula));
            Assert.Equal(5.5, best.RdbEquivalents);

            parameters.DoElementalComposition = false;
            // The null scan means the switch is expected to end the search before any scan is
            // read.
            Assert.Empty(ElementalComposition.GetCompositionForMass(null, parameters, CaffeineH, false));
        }

        [Fact]
        public void SpectralFitAndSpectralDistanceRankTheFormulaWhoseIsotopePatternWasMeasuredFirst()
        {
            // at 20 ppm several CHNOS formulas fit the mass; only one fits the isotope pattern
            var parameters = Parameters(20);
            parameters.UseSpectralFitting = true;
            parameters.MonoIsotopicMassPacketHighLimit = 4;
            parameters.NormalizationMode = PatternNormalizationMode.ByIntensityTheory;
            var scan = CaffeineScan();
            // The simulation tests show that the first centroid is the monoisotopic ion, so mono
            // is that peak's mass.
            double mono = scan.CentroidScan.Masses[0];

            var fit = ElementalComposition.GetCompositionForMass(scan, parameters, mono, true);
            Assert.True(fit.Count > 1);
            Assert.Equal(Counts("C8H11N4O2"), Counts(fit[0].Formula));
            // fit is expected to be ordered by ascending SpectralDistance, and the caffeine
            // formula must beat every other candidate strictly, not tie with one.
            Assert.True(fit[0].SpectralDistance < fit.Skip(1).Min(r => r.SpectralDistance));

            var distance = new SpectralDistance { IsotopeWindowAbove = 4 }.GetElementalComposition(parameters, mono, 100, scan);
            Assert.Equal(Counts("C8H11N4O2"), Counts(distance[0].Formula));
            // In SpectralDistance's results a larger Score ranks higher, the reverse of the
            // distance ordering above.
            Assert.True(distance[0].Score > distance.Skip(1).Max(r => r.Score));
        }

        [Fact]
        public void ScanSlicerGivesNoPacketsWhenNoMassLiesInTheWindow()
        {
            var slicer = new ScanSlicer { WindowBelow = 1, WindowAbove = 3 };
            // 149..153 holds no mass, though 200 and 300 lie above it
            Assert.Equal(0, slicer.SliceScan(new[] { 100.0, 200.0, 300.0 }, new[] { 1.0, 2.0, 3.0 }, 150, out var masses, out _));
            // SliceScan returns the number of packets, and with none it leaves the masses output
            // null rather than an empty array, so callers must check the count before reading it.
            Assert.Null(masses);
        }

        private static Composition NewChnoComposition()
        {
            var table = new RepresentativeElements();
            var composition = new Composition { MassTolerance = new MassTolerance(2, ToleranceMode.Ppm), Charge = 0 };
            composition.AddIsotope(Isotope.FromSymbol(table, "C", 12, 0, 20));
            composition.AddIsotope(Isotope.FromSymbol(table, "H", 1, 0, 40));
            composition.AddIsotope(Isotope.FromSymbol(table, "N", 14, 0, 5));
            composition.AddIsotope(Isotope.FromSymbol(table, "O", 16, 0, 10));
            return composition;
        }

        /// <summary>
        /// Only the tolerance differs between callers. The RDB window of -10 to 50 is wide enough
        /// to keep caffeine's 5.5, and allowing up to two S atoms adds candidate formulas.
        /// </summary>
        private static ElementalCompositionParameters Parameters(double ppm) => new ElementalCompositionParameters
        {
            MassToleranceValue = ppm,
            MinRdbLimit = -10,
            MaxRdbLimit = 50,
            ElementsSubset = new List<ElementLimit>
            {
                new ElementLimit { Sign = "C", NominalMass = 12, Maximum = 20 },
                new ElementLimit { Sign = "H", NominalMass = 1, Maximum = 40 },
                new ElementLimit { Sign = "N", NominalMass = 14, Maximum = 6 },
                new ElementLimit { Sign = "O", NominalMass = 16, Maximum = 10 },
                new ElementLimit { Sign = "S", NominalMass = 32, Maximum = 2 },
            }
        };

        /// <summary>
        /// A centroid scan of the simulated C8H11N4O2+ isotope pattern.
        /// </summary>
        internal static Scan CaffeineScan()
        {
            // Centroids of abundance 1e3 or less are dropped, and intensities are scaled so the
            // largest is 1e6; for example, a peak at 6 % of the largest gets 6e4. Noise is a flat
            // 100, the baseline is 0, and resolution is 60000 to match the simulated resolving
            // power.
            var centroids = new Simulation
            {
                FormulaToSimulate = "C8H11N4O2", Style = Simulation.OutputStyle.Centroid, ResolvingPower = 60000,
                CentroidAlgorithm = CentroidAlgorithm.InterpolationMat
            }.Simulate().Where(c => c.Abundance > 1e3).ToArray();
            double max = centroids.Max(c => c.Abundance);
            return new Scan
            {
                CentroidScan = new CentroidStream
                {
                    Masses = centroids.Select(c => c.Mass).ToArray(),
                    Intensities = centroids.Select(c => c.Abundance / max * 1e6).ToArray(),
                    Noises = centroids.Select(c => 100.0).ToArray(),
                    Baselines = new double[centroids.Length],
                    Resolutions = centroids.Select(c => 60000.0).ToArray()
                }
            };
        }

        /// <summary>
        /// Element counts of a formula string, whatever the element order ("[32]S" counts as S).
        /// </summary>
        internal static IDictionary<string, int> Counts(string formula) =>
            Regex.Matches(formula.Replace(" ", ""), @"(?:\[\d+\])?([A-Z][a-z]?)(\d*)")
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.Length == 0 ? 1 : int.Parse(m.Groups[2].Value));
    }
}
