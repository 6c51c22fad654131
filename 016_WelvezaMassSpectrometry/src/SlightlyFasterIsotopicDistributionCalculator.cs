/*
 * Runs the same per-element square-and-multiply isotopic convolution on bare mass and abundance
 * arrays. Pow, Square, Multiply and MergeAndPrune take the arrays by ref and replace the caller's
 * arrays with new ones at each step. Each product step sorts by mass. MergeAndPrune then sums runs
 * of exactly equal masses and removes peaks whose abundance is below the constructor's pruning
 * limit. Only the final arrays are wrapped in an IsotopicDistribution, tagged with the formula's
 * monoisotopic mass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Tools;
using TopDownProteomics;

namespace Welveza.MassSpectrometry;

public class SlightlyFasterIsotopicDistributionCalculator(double pruningLimit) : IIsotopicDistributionGenerator
{
    #region Public Methods

    public IIsotopicDistribution GenerateIsotopicDistribution(ChemicalFormula chemicalFormula)
        => CalculateIsotopicDistribution(chemicalFormula);

    public IChargedIsotopicDistribution GenerateChargedIsotopicDistribution(ChemicalFormula chemicalFormula, int charge)
        => CalculateIsotopicDistribution(chemicalFormula).CreateChargedDistribution(charge, 1.007276466);

    public IList<IChargedIsotopicDistribution> GenerateChargedIsotopicDistributions(ChemicalFormula chemicalFormula, int firstCharge, int lastCharge)
    {
        var isotopicDistribution = CalculateIsotopicDistribution(chemicalFormula);
        // Covers charges firstCharge through lastCharge inclusive, so 1 to 3 gives three entries,
        // all built from one neutral distribution.
        return Enumerable.Range(firstCharge, lastCharge - firstCharge + 1).Select(x => isotopicDistribution.CreateChargedDistribution(x, 1.007276466)).ToList();
    }

    #endregion Public Methods

    #region Private Methods

    private IsotopicDistribution CalculateIsotopicDistribution(ChemicalFormula chemicalFormula)
    {
        // Empty arrays mean no element has been processed yet. A formula with no elements returns
        // a distribution with no peaks instead of throwing.
        var isotopicDistributionMasses = Array.Empty<double>();
        var isotopicDistributionAbundances = Array.Empty<double>();

        var monoisotopicMass = chemicalFormula.GetMass(MassType.Monoisotopic);

        foreach (var element in chemicalFormula.GetElements())
        {
            var sortedIsotopes = element.Entity.Isotopes.OrderBy(i => i.AtomicMass).ToList();
            var masses = sortedIsotopes.Select(i => i.AtomicMass).ToArray();
            var abundances = sortedIsotopes.Select(i => i.RelativeAbundance).ToArray();

            // Replaces masses and abundances with this element's distribution raised to its atom
            // count.
            Pow(ref masses, ref abundances, element.Count);

            if (isotopicDistributionMasses.Length == 0)
            {
                isotopicDistributionMasses = masses;
                isotopicDistributionAbundances = abundances;
            }
            else
            {
                Multiply(ref isotopicDistributionMasses, ref isotopicDistributionAbundances, masses, abundances);
            }
        }

        return new IsotopicDistribution(monoisotopicMass, isotopicDistributionMasses, isotopicDistributionAbundances);
    }

    private void Pow(ref double[] masses, ref double[] abundances, int power)
    {
        // Copies of the single-atom arrays are kept for the multiply steps, because masses and
        // abundances are reassigned as the powers are built.
        var originalMasses = new double[masses.Length];
        var originalAbundances = new double[abundances.Length];
        Array.Copy(masses, originalMasses, masses.Length);
        Array.Copy(abundances, originalAbundances, abundances.Length);

        // mask ends at the highest set bit of power. The loop then squares once for each lower bit
        // and multiplies by the original where that bit is set, so power 6 goes x, x^2, x^3, x^6.
        var mask = 1;
        while (mask <= power / 2)
        {
            mask <<= 1;
        }

        for (mask >>= 1; mask > 0; mask >>= 1)
        {
            Square(ref masses, ref abundances);
            if ((power & mask) != 0)
            {
                Multiply(ref masses, ref abundances, originalMasses, originalAbundances);
            }
        }
    }

    private void Square(ref double[] masses, ref double[] abundances)
    {
        // Only i <= j pairs are built, with cross terms doubled for the matching (j, i) pair. The
        // inner bound uses abundances.Length, so both arrays must have the same length.
        var productCount = (masses.Length * (masses.Length + 1)) / 2;
        var productMasses = new List<double>(productCount);
        var productAbundances = new List<double>(productCount);

        for (int i = 0; i < masses.Length; i++)
        {
            for (int j = i; j < abundances.Length; j++)
            {
                if (i == j)
                {
                    productMasses.Add(2 * masses[i]);
                    productAbundances.Add(abundances[i] * abundances[i]);
                }
                else
                {
                    productMasses.Add(masses[i] + masses[j]);
                    productAbundances.Add(2 * abundances[i] * abundances[j]);
                }
            }
        }

        masses = productMasses.ToArray();
        abundances = productAbundances.ToArray();
        // Sorting abundances together with masses puts equal masses next to each other for
        // MergeAndPrune.
        Array.Sort(masses, abundances);

        // merge and prune
        MergeAndPrune(ref masses, ref abundances);
    }

    private void Multiply(ref double[] masses, ref double[] abundances, double[] massesToMultiplyBy, double[] abundancesToMultiplyBy)
    {
        // Each pair goes into slot i * massesToMultiplyBy.Length + j of the flat product arrays.
        var productMasses = new double[masses.Length * massesToMultiplyBy.Length];
        var productAbundances = new double[abundances.Length * abundancesToMultiplyBy.Length];

        for (int i = 0; i < masses.Length; i++)
        {
            for (int j = 0; j < massesToMultiplyBy.Length; j++)
            {
                productMasses[(i * massesToMultiplyBy.Length) + j] = masses[i] + massesToMultiplyBy[j];
                productAbundances[(i * massesToMultiplyBy.Length) + j] = abundances[i] * abundancesToMultiplyBy[j];
            }
        }

        Array.Sort(productMasses, productAbundances);

        // merge and prune
        MergeAndPrune(ref productMasses, ref productAbundances);

        // The merged product replaces the caller's arrays. massesToMultiplyBy and
        // abundancesToMultiplyBy are only read.
        masses = productMasses;
        abundances = productAbundances;
    }

    private void MergeAndPrune(ref double[] massInput, ref double[] abundanceInput)
    {
        var masses = massInput.ToList();
        var abundances = abundanceInput.ToList();

        var index = 0;
        // Folds each run of exactly equal adjacent masses into its first entry and then moves on
        // to the next distinct mass. An empty list skips the loop, because Count - 1 is -1.
        while (index < masses.Count - 1)
        {
            while (index + 1 < masses.Count && masses[index] == masses[index + 1])
            {
                abundances[index] += abundances[index + 1];
                masses.RemoveAt(index + 1);
                abundances.RemoveAt(index + 1);
            }

            index++;
        }

        for (int i = 0; i < masses.Count; i++)
        {
            // i-- checks again the entry that RemoveAt shifted into position i.
            if (abundances[i] < _pruningLimit)
            {
                masses.RemoveAt(i);
                abundances.RemoveAt(i);
                i--;
            }
        }

        // Assigning to the ref parameters hands the new arrays back to Square or Multiply.
        massInput = masses.ToArray();
        abundanceInput = abundances.ToArray();
    }

    private double _pruningLimit = pruningLimit;

    #endregion Private Methods
}
