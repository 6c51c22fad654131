/*
 * Checks theoretical fragmentation and isotopic distributions against values worked by hand from
 * the residue masses declared at the top. PEPTIDE is fragmented into b/y or c/z ions using one
 * provider loaded from embedded data; the ions are charged and sorted, and single ions are picked
 * out by terminus, length and charge. Two distribution calculators are compared on glucose and on
 * the empty formula, and the averagine generator is checked for its formula, its mass offset and
 * its charge handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Proteomics;
using TopDownProteomics.Tools;
using Xunit;

namespace Welveza.MassSpectrometry.Tests
{
    public class MassSpectrometryTests
    {
        private const double Proton = 1.007276466;

        // Monoisotopic residue masses (C, H, N, O, S from their lightest isotopes).
        private const double P = 97.052764, E = 129.042593, T = 101.047679, I = 113.084064, D = 115.026943, Water = 18.010565;

        private static readonly ICoreInformationProvider Provider = InMemoryCoreInformationProvider.CreateFromEmbedded();

        /// <summary>
        /// Single throws unless exactly one ion has this charge and a named fragment with this
        /// terminus and length, so each lookup also checks that there is no duplicate.
        /// </summary>
        private static double Mz(IList<TheoreticalChargedIon> ions, Terminus terminus, int length, int charge)
            => ions.Single(x => x.Charge == charge && x.Fragment.NamedFragments.Any(f => f.IonType?.Terminus == terminus && f.Length == length)).MonoisotopicMz;

        [Fact]
        public void PeptideFragmentsIntoChargedBAndYIonsAtHandWorkedMz()
        {
            // Both ion types come from the same BY pair: the N-terminal side gives b ions and the
            // C-terminal side gives y ions.
            IIonType b = Provider.GetIonType(IonPair.BY, Terminus.N);
            IIonType y = Provider.GetIonType(IonPair.BY, Terminus.C);

            // With no internal fragments and a minimum size of 1, the seven residues give terminal
            // fragments of lengths 1 to 6 on each side.
            TheoreticalFragmentation fragmentation = TheoreticalFragmentation.CreateFromSequence(
                "PEPTIDE", [b, y], Provider, minimumFragmentSize: 1, includeInternalFragments: false);
            IList<TheoreticalChargedIon> ions = fragmentation.CreateSortedChargedIons(new IsotopicDistributionCalculator(1e-8), 1, 2, 0, 2000);

            // b1..b6 and y1..y6, each at 1+ and 2+.
            Assert.Equal(24, ions.Count);
            // Checks each neighbouring pair, so the list is in non-decreasing order of first m/z.
            Assert.True(ions.Zip(ions.Skip(1)).All(x => x.First.ChargedIsotopicDistribution.FirstMz <= x.Second.ChargedIsotopicDistribution.FirstMz));

            // b2 (PE) 1+: P + E + proton; y2 (DE) 1+ and 2+: D + E + water + z protons, over z.
            Assert.Equal(P + E + Proton, Mz(ions, Terminus.N, 2, 1), 4);
            // 115.026943 + 129.042593 + 18.010565 = 262.080101, plus one proton gives 263.087377.
            Assert.Equal(D + E + Water + Proton, Mz(ions, Terminus.C, 2, 1), 4);
            // (262.080101 + 2.014552932) / 2 = 132.047327.
            Assert.Equal((D + E + Water + 2 * Proton) / 2, Mz(ions, Terminus.C, 2, 2), 4);
            // y6 (EPTIDE): E + P + T + I + D + E + water.
            Assert.Equal(E + P + T + I + D + E + Water + Proton, Mz(ions, Terminus.C, 6, 1), 4);

            // Internal fragments of at least 3 residues start at every inner index, EPT at 1 too.
            var internals = TheoreticalFragmentation.CreateFromSequence("PEPTIDE", [b, y], Provider, minimumFragmentSize: 3)
                .TheoreticalChemicalFragments.SelectMany(x => x.NamedFragments).Where(x => !x.IsTerminalFragment);
            // With residues at indices 0 to 6, a start at 4 or 5 leaves fewer than three residues
            // before the C-terminal E, so the distinct starts are 1, 2 and 3.
            Assert.Equal([1, 2, 3], internals.Select(x => x.NTerminalCleavageSiteIndex).Distinct().Order());
        }

        [Fact]
        public void ProlineRuleDropsOnlyCAndZIonsAtTheProlineSide()
        {
            // The c and z ion types of the CZ pair, used with the proline rule switched on.
            IIonType c = Provider.GetIonType(IonPair.CZ, Terminus.N);
            IIonType z = Provider.GetIonType(IonPair.CZ, Terminus.C);

            var named = TheoreticalFragmentation.CreateFromSequence("PEPTIDE", [c, z], Provider, 1, false, removeNTerminalProlineCZFragments: true)
                .TheoreticalChemicalFragments.SelectMany(x => x.NamedFragments).ToList();

            // c2 (PE|P...) is followed by a proline and z5 (PTIDE) starts with one.
            Assert.Equal([1, 3, 4, 5, 6], named.Where(x => x.IonType.Terminus == Terminus.N).Select(x => x.Length).Order());
            Assert.Equal([1, 2, 3, 4, 6], named.Where(x => x.IonType.Terminus == Terminus.C).Select(x => x.Length).Order());
        }

        [Fact]
        public void BothCalculatorsAgreeAndPutTheMonoisotopicPeakWhereTheFormulaIs()
        {
            // Parsed against the provider, which supplies the element masses and isotope
            // abundances.
            ChemicalFormula glucose = ChemicalFormula.ParseString("C6H12O6".AsSpan(), Provider);

            IIsotopicDistribution slow = new IsotopicDistributionCalculator(1e-10).GenerateIsotopicDistribution(glucose);
            IIsotopicDistribution fast = new SlightlyFasterIsotopicDistributionCalculator(1e-10).GenerateIsotopicDistribution(glucose);

            // Exact array equality, not a tolerance, so both calculators must give identical peaks
            // and order.
            Assert.Equal(slow.Masses, fast.Masses);
            Assert.Equal(slow.Intensities, fast.Intensities);

            // 6 * 12 + 12 * 1.00782503 + 6 * 15.99491462
            Assert.Equal(180.063388, slow.MonoisotopicMass, 5);
            // The first peak is the monoisotopic one.
            Assert.Equal(180.063388, slow.Masses[0], 5);
            // 0.9893^6 * 0.999885^12 * 0.99757^6; the M+1 cluster over M is 6 * 0.0107 / 0.9893 + 12 * 0.000115 / 0.999885 + 6 * 0.00038 / 0.99757.
            Assert.Equal(0.9226, slow.Intensities[0], 0.001);
            // The M+1 peaks differ by isotope, so they are summed by rounding each peak's distance
            // from the first to 1 Da rather than taken by index.
            double mPlusOne = Enumerable.Range(0, slow.Length).Where(i => Math.Round(slow.Masses[i] - slow.Masses[0]) == 1).Sum(i => slow.Intensities[i]);
            Assert.Equal(0.0686, mPlusOne / slow.Intensities[0], 0.001);
            // Intensities are normalised so that they sum to 1.
            Assert.Equal(1.0, slow.Intensities.Sum(), 6);
        }

        [Fact]
        public void EmptyFormulaThrowsInTheFirstCalculatorAndGivesNoPeaksInTheSecond()
        {
            // The same empty input behaves differently in the two calculators: the first throws
            // and the second returns zero peaks.
            Assert.Throws<TopDownException>(() => new IsotopicDistributionCalculator(1e-10).GenerateIsotopicDistribution(ChemicalFormula.Empty));
            Assert.Equal(0, new SlightlyFasterIsotopicDistributionCalculator(1e-10).GenerateIsotopicDistribution(ChemicalFormula.Empty).Length);
        }

        [Fact]
        public void AveragineDistributionStartsAtTheMassWithTheAveragineMassOffset()
        {
            // The proton mass is passed in; it is what the charged m/z check below uses.
            var generator = new Mercury7(1e-6, Proton);

            // 11112.53 / 111.1253 = 100 averagine units: C494 H776 N136 O148 S4.
            ChemicalFormula formula = AveragineUtility.CreateRoundedChemicalFormulaFromAveragine(11112.53, Provider);
            // Sorting by each symbol's position in "CHNOS" puts the element counts in a fixed
            // order.
            Assert.Equal([494, 776, 136, 148, 4], formula.GetElements().OrderBy(x => "CHNOS".IndexOf(x.Entity.Symbol)).Select(x => x.Count));

            IIsotopicDistribution distribution = generator.GetAveragineDistribution(11112.53, Provider);
            // The given mass is treated as monoisotopic and becomes the first peak.
            Assert.Equal(11112.53, distribution.MonoisotopicMass);
            Assert.Equal(11112.53, distribution.Masses[0], 6);
            // Average minus monoisotopic mass of the formula: 494 * 0.0107 + 776 * 0.000115 + 136 * 0.00363 + 148 * 0.00449 + 4 * 0.0929.
            double centroid = distribution.Masses.Zip(distribution.Intensities, (m, i) => m * i).Sum() / distribution.Intensities.Sum();
            // The terms in the comment above sum to about 6.905 Da.
            Assert.Equal(6.90, centroid - 11112.53, 0.03);

            IChargedIsotopicDistribution charged = generator.GetAveragineDistribution(11112.53, 10, Provider);
            // (11112.53 + 10 * 1.007276466) / 10 = 1112.260276.
            Assert.Equal((11112.53 + 10 * Proton) / 10, charged.MonoisotopicMz, 6);
            Assert.Equal(charged.MonoisotopicMz, charged.GetMz()[0], 6);

            // Below 20 Da no pattern is built.
            Assert.Equal(0, generator.GetAveragineDistribution(10, Provider).Length);
        }
    }
}
