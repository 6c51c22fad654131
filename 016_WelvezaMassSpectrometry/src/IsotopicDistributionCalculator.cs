/*
 * Builds a molecule's isotopic distribution by treating each element's isotopes as a small
 * mass/abundance distribution, raising it to the element's atom count and convolving the
 * per-element results together. Pow uses square-and-multiply over the bits of the count. Square
 * and Multiply form pairwise mass sums and abundance products, sort them by mass, then call
 * MergeAndPrune, which sums exactly equal masses and drops peaks below the constructor's pruning
 * limit. The public methods compute the neutral distribution once and pass it to
 * CreateChargedDistribution with the fixed mass 1.007276466.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Tools;
using TopDownProteomics;

namespace Welveza.MassSpectrometry;

public class IsotopicDistributionCalculator(double pruningLimit) : IIsotopicDistributionGenerator
{
    #region Public Methods

    public IIsotopicDistribution GenerateIsotopicDistribution(ChemicalFormula chemicalFormula)
        => CalculateIsotopicDistribution(chemicalFormula);

    public IChargedIsotopicDistribution GenerateChargedIsotopicDistribution(ChemicalFormula chemicalFormula, int charge)
        => CalculateIsotopicDistribution(chemicalFormula).CreateChargedDistribution(charge, 1.007276466);

    public IList<IChargedIsotopicDistribution> GenerateChargedIsotopicDistributions(ChemicalFormula chemicalFormula, int firstCharge, int lastCharge)
    {
        var isotopicDistribution = CalculateIsotopicDistribution(chemicalFormula);
        // Enumerable.Range takes a count, so firstCharge 2 and lastCharge 4 give a count of 3 and
        // charges 2, 3 and 4. A lastCharge one below firstCharge gives an empty list, and anything
        // lower makes Range throw.
        return Enumerable.Range(firstCharge, lastCharge - firstCharge + 1).Select(x => isotopicDistribution.CreateChargedDistribution(x, 1.007276466)).ToList();
    }

    #endregion Public Methods

    #region Private Methods

    private IsotopicDistribution CalculateIsotopicDistribution(ChemicalFormula chemicalFormula)
    {
        IsotopicDistribution result = null;

        foreach (var element in chemicalFormula.GetElements())
        {
            // Sorting by mass keeps the parallel mass and abundance arrays aligned index by index.
            var sortedIsotopes = element.Entity.Isotopes.OrderBy(i => i.AtomicMass).ToList();
            var masses = sortedIsotopes.Select(i => i.AtomicMass).ToArray();
            var abundances = sortedIsotopes.Select(i => i.RelativeAbundance).ToArray();

            // Each element distribution is tagged with the whole formula's monoisotopic mass, and
            // MergeAndPrune copies that mass from its first argument, so the final result reports
            // it.
            var elementDistribution = new IsotopicDistribution(chemicalFormula.GetMass(MassType.Monoisotopic), masses, abundances);
            elementDistribution = Pow(elementDistribution, element.Count);

            if (result == null)
            {
                result = elementDistribution;
            }
            else
            {
                result = Multiply(result, elementDistribution);
            }
        }

        // A formula with no elements leaves result null, and that case throws instead of returning
        // an empty distribution.
        if (result == null)
        {
            throw new TopDownException("The formula must contain elements.");
        }

        return result;
    }

    private IsotopicDistribution Pow(IsotopicDistribution isotopicDistribution, int power)
    {
        var result = isotopicDistribution;

        // Finds the highest set bit of power: for power 5, mask goes 1, 2, 4 and stops because 4 >
        // 5 / 2.
        var mask = 1;
        while (mask <= power / 2)
        {
            mask <<= 1;
        }

        // Starting from the base covers the highest bit. For power 5 the loop squares to x^2 (bit
        // 2 is clear), then squares to x^4 and multiplies by x to reach x^5. Power 1 skips the
        // loop and returns the base.
        for (mask >>= 1; mask > 0; mask >>= 1)
        {
            result = Square(result);
            if ((power & mask) != 0)
            {
                result = Multiply(result, isotopicDistribution);
            }
        }

        return result;
    }

    private IsotopicDistribution Square(IsotopicDistribution isotopicDistribution)
    {
        // Only pairs with i <= j are built, n(n+1)/2 of them, and cross terms are doubled for the
        // matching (j, i) pair; 3 isotopes give 6 entries instead of 9.
        var productCount = (isotopicDistribution.Length * (isotopicDistribution.Length + 1)) / 2;
        IList<double> masses = new List<double>(productCount);
        IList<double> abundances = new List<double>(productCount);

        for (int i = 0; i < isotopicDistribution.Length; i++)
        {
            for (int j = i; j < isotopicDistribution.Length; j++)
            {
                if (i == j)
                {
                    masses.Add(2 * isotopicDistribution.Masses[i]);
                    abundances.Add(isotopicDistribution.Intensities[i] * isotopicDistribution.Intensities[i]);
                }
                else
                {
                    masses.Add(isotopicDistribution.Masses[i] + isotopicDistribution.Masses[j]);
                    abundances.Add(2 * isotopicDistribution.Intensities[i] * isotopicDistribution.Intensities[j]);
                }
            }
        }

        var massesArray = masses.ToArray();
        var abundancesArray = abundances.ToArray();
        // Abundances are reordered together with masses, so equal masses end up next to each other
        // for MergeAndPrune.
        Array.Sort(massesArray, abundancesArray);

        return MergeAndPrune(isotopicDistribution, massesArray, abundancesArray);
    }

    private IsotopicDistribution Multiply(IsotopicDistribution isotopicDistribution1, IsotopicDistribution isotopicDistribution2)
    {
        var masses = new double[isotopicDistribution1.Length * isotopicDistribution2.Length];
        var abundances = new double[isotopicDistribution1.Length * isotopicDistribution2.Length];

        for (int i = 0; i < isotopicDistribution1.Length; i++)
        {
            for (int j = 0; j < isotopicDistribution2.Length; j++)
            {
                masses[(i * isotopicDistribution2.Length) + j] = isotopicDistribution1.Masses[i] + isotopicDistribution2.Masses[j];
                abundances[(i * isotopicDistribution2.Length) + j] = isotopicDistribution1.Intensities[i] * isotopicDistribution2.Intensities[j];
            }
        }

        Array.Sort(masses, abundances);

        return MergeAndPrune(isotopicDistribution1, masses, abundances);
    }

    private IsotopicDistribution MergeAndPrune(IsotopicDistribution isotopicDistribution, double[] masses, double[] abundances)
    {
        IList<double> mergedMasses = new List<double>(masses.Length);
        IList<double> mergedAbundances = new List<double>(abundances.Length);

        for (int i = 0; i < masses.Length; i++)
        {
            var abundanceSum = abundances[i];
            var j = i + 1;
            // Only exactly equal double masses are merged. j stops at the first different mass,
            // and setting i = j - 1 lets the loop increment resume there.
            for (; j < masses.Length && masses[i] == masses[j]; j++)
            {
                abundanceSum += abundances[j];
            }

            // The limit is tested against the summed abundance, so several small peaks with the
            // same mass can pass together.
            if (abundanceSum >= _pruningLimit)
            {
                mergedMasses.Add(masses[i]);
                mergedAbundances.Add(abundanceSum);
            }

            i = j - 1;
        }

        return new IsotopicDistribution(isotopicDistribution.MonoisotopicMass, mergedMasses.ToArray(), mergedAbundances.ToArray());
    }

    private double _pruningLimit = pruningLimit;

    #endregion Private Methods
}
