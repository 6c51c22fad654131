using System.Globalization;
using System.Linq;
using BrimerelFisher.CommonCore.Data.Business;
using Xunit;

namespace BrimerelFisher.CommonCore.Element.Tests
{
    public class ParseAndSimulateTests
    {
        // Monoisotopic masses (NIST): 12C 12, 1H 1.00782503207, 14N 14.0030740048, 16O 15.99491461956
        internal const double C = 12.0, H = 1.00782503207, N = 14.0030740048, O = 15.99491461956;
        internal const double Electron = 0.0005484;

        [Fact]
        public void ParsesAFormulaAndPeptidesInOneAndThreeLetterCodes()
        {
            var table = new RepresentativeElements();
            var glucose = new FormulaParser(table).DevelopElementStructuresFromString("C6H12O6");
            Assert.Equal("C6 H12 O6", string.Join(" ", Nodes(glucose).Select(e => e.IsotopeMnemonic + e.Quantity)));
            Assert.Equal(6 * C + 12 * H + 6 * O, glucose.MonoisotopicMass, 6);

            var parser = new ParserFactory().CreatePeptideParser(table);
            // PEPTIDE residues: C34H51N7O14 (the free peptide less one water)
            Assert.Equal(34 * C + 51 * H + 7 * N + 14 * O, parser.Parse("PEPTIDE").MonoisotopicMass, 6);
            // Gly + 3 Ala + Lys residues: C2H3NO + 3 C3H5NO + C6H12N2O = C17H30N6O5
            Assert.Equal(17 * C + 30 * H + 6 * N + 5 * O, parser.Parse("GlyAla3K").MonoisotopicMass, 6);
            // a counted bracket may end the peptide: K residue C6H12N2O + 2 CH2
            Assert.Equal(8 * C + 16 * H + 2 * N + O, parser.Parse("K(CH2)2").MonoisotopicMass, 6);

            // a mixture written under a comma-decimal culture parses back with its multiplier
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var text = MixtureComponent.ToString(new[] { new MixtureComponent { Formula = "H2O", Multiplier = 2.5 } });
                Assert.Equal(2.5, MixtureComponent.GetMixtureComponents(text)[0].Multiplier);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void UnknownSymbolsAreNotParsedAndOneAndTwoLetterSymbolsAreTold()
        {
            var table = new RepresentativeElements();
            Assert.Null(new FormulaParser(table).DevelopElementStructuresFromString("C6Xx2"));
            Assert.Equal("Cl", table.ChemicalSymbol[table.FindElement("Cl")]);
            Assert.Equal("C", table.ChemicalSymbol[table.FindElement('c')]);
            Assert.Equal(-1, table.FindElement("Q"));
            // an adduct that does not parse, met after the protonated ion was simulated
            Assert.Null(new Simulation { FormulaToSimulate = "C6H12O6", Adduct = "Xx", AdductConcentration = Simulation.Concentration.Low }.Simulate());
            // average mass of carbon: 0.9893 * 12 + 0.0107 * 13.0033548378
            Assert.Equal(12.010736, table.AverageMasses[table.FindElement("C")], 5);
        }

        [Fact]
        public void SimulatesPatternProfileAndCentroidsAtTheMonoisotopicMass()
        {
            // singly charged C6H12O6: one electron less than the neutral mass
            double ion = 6 * C + 12 * H + 6 * O - Electron;

            var pattern = new Simulation { FormulaToSimulate = "C6H12O6", Style = Simulation.OutputStyle.Pattern }.Simulate();
            Assert.Equal(ion, pattern[0].Mass, 5);
            // the 13C isotopologue is 1.0033548 above and ~6 x 1.07 % of the monoisotopic peak
            var c13 = pattern.Single(p => System.Math.Abs(p.Mass - (ion + 1.0033548378)) < 1e-4);
            Assert.InRange(c13.Abundance / pattern[0].Abundance, 0.062, 0.068);

            // a run without isotope descriptions fills the element cache that a run with them then reads
            Simulation.ClearCaches();
            var cached = new Simulation { FormulaToSimulate = "C6H12O6", Style = Simulation.OutputStyle.Pattern, IncludeIsotopeDescriptionsWithPattern = false };
            cached.PatternOptimizations.ElementIsotopeCutoffTableOptimization = true;
            cached.PatternOptimizations.ElementIsotopeCutoffKeepAbundances = 300;
            cached.Simulate();
            cached.IncludeIsotopeDescriptionsWithPattern = true;
            Assert.Equal(pattern.Length, cached.Simulate().Length);

            var profile = new Simulation { FormulaToSimulate = "C6H12O6", Style = Simulation.OutputStyle.Profile, ResolvingPower = 20000 }.Simulate();
            Assert.True(profile.Length > 50);
            Assert.Equal(ion, profile.OrderByDescending(p => p.Abundance).First().Mass, 3);

            // a centroider given a second profile finds its peaks as on the first
            var centroider = new Centroider();
            centroider.SetProfile(profile, profile.Length, 10);
            var first = centroider.FindPeaks();
            centroider.SetProfile(profile, profile.Length, 10);
            Assert.NotEmpty(first);
            Assert.Equal(first, centroider.FindPeaks());
            // arrays longer than the point count, smoothed
            double[] Padded(System.Func<SimulationResult, double> value) => profile.Select(value).Concat(new double[10]).ToArray();
            var smoothed = new Centroider(Padded(p => p.Mass), Padded(p => p.Abundance), profile.Length) { Smooth = true, Algorithm = CentroidAlgorithm.InterpolationMat }.FindPeaks();
            Assert.Equal(ion, smoothed[0].Mass, 3);

            var centroids = new Simulation
            {
                FormulaToSimulate = "C6H12O6", Style = Simulation.OutputStyle.Centroid, ResolvingPower = 20000,
                CentroidAlgorithm = CentroidAlgorithm.InterpolationMat
            }.Simulate();
            Assert.Equal(ion, centroids[0].Mass, 3);
            // unresolved isotopologues merge into one centroid per nominal mass, about 1.003 apart
            Assert.Equal(1.003, centroids[1].Mass - centroids[0].Mass, 2);
            Assert.True(centroids[0].Abundance > centroids[1].Abundance);

            // the pipelined path centroids with the same custom valley percent
            Simulation Valley(bool pipelined) => new Simulation
            {
                FormulaToSimulate = "C6H12O6", Style = Simulation.OutputStyle.Centroid, ResolvingPower = 20000, CentroidAlgorithm = CentroidAlgorithm.InterpolationMat,
                ValleyDefinition = ValleyDefinition.CustomPercentPeakDefinition, CustomValleyPercent = 10, PipelinedMode = pipelined
            };
            Assert.Equal(1, Valley(true).Simulate()[0].Abundance / Valley(false).Simulate()[0].Abundance, 2);
        }

        [Fact]
        public void SortsALargeRunOfEqualAbundances()
        {
            // zero abundances with one peak, as many empty points give
            var points = new PatternPoint[100000];
            points[7].Abundance = 1;
            PatternPoint.SortInAbundanceOrder(points, 0, points.Length);
            Assert.Equal(1, points[^1].Abundance);

            var results = new SimulationResult[100000];
            results[7].Abundance = 1;
            SimulationResult.SortInAbundanceOrder(results, 0, results.Length);
            Assert.Equal(1, results[^1].Abundance);
        }

        [Fact]
        public void ACustomCarbonAbundanceChangesThePattern()
        {
            var custom = new CustomElements(new RepresentativeElements());
            var carbon = custom.FindIsotopes("C");
            carbon.AbundanceArray(new[] { 0.5, 0.5, 0.0 });
            custom.ReplaceElement(carbon);
            Assert.True(custom.MakeParseTables());

            var pattern = new Simulation { AbundanceData = custom, FormulaToSimulate = "C2", Style = Simulation.OutputStyle.Pattern, Charge = 0 }.Simulate();
            // 12C2 : 12C13C : 13C2 = 1 : 2 : 1
            Assert.Equal(3, pattern.Length);
            Assert.Equal(2.0, pattern[1].Abundance / pattern[0].Abundance, 3);
            Assert.Equal(1.0, pattern[2].Abundance / pattern[0].Abundance, 3);
        }

        internal static System.Collections.Generic.IEnumerable<ElementList> Nodes(ElementList list)
        {
            for (var node = list; node != null; node = node.Next)
            {
                yield return node;
            }
        }
    }
}
