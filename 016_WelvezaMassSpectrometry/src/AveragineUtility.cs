using System;
using TopDownProteomics;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Tools;
using Welveza.Tools;

namespace Welveza.MassSpectrometry
{
    /// <summary>
    /// Contains utility methods for creating averagine-based isotopic distributions
    /// using the formulas defined in Senko et al. 1996 (Journal of the American Society for Mass Spectrometry).
    /// </summary>
    public static class AveragineUtility
    {
        /// <summary>
        /// Creates an averagine isotopic distribution for the given monoisotopic mass.
        /// </summary>
        /// <param name="generator">Isotopic distribution generator.</param>
        /// <param name="mass">Neutral monoisotopic mass.</param>
        /// <param name="elementProvider">Element provider used to build the target averagine formula.</param>
        /// <returns>Calculated isotopic distribution of averagine composition.</returns>
        public static IIsotopicDistribution GetAveragineDistribution(this IIsotopicDistributionGenerator generator, double mass, IElementProvider elementProvider)
        {
            // Below 20 the averagine counts round to at most one or two atoms, so an empty
            // distribution centred on the mass is returned rather than a pattern from a near-empty
            // formula.
            if (mass < 20)
                return new IsotopicDistribution(mass, [], []);

            // Build averagine composition and generate isotopic distribution
            var averagineFormula = CreateRoundedChemicalFormulaFromAveragine(mass, elementProvider);
            var distribution = generator.GenerateIsotopicDistribution(averagineFormula);

            // Shift peaks so monoisotopic mass matches requested mass
            double massDiff = distribution.MonoisotopicMass - mass;
            // Rounding the atom counts leaves the formula's monoisotopic mass off the requested
            // mass, so every peak moves by the same offset and the spacing and intensities stay as
            // generated.
            for(int i = 0; i < distribution.Length; i++)
                distribution.Masses[i] -= massDiff;

            // The result takes the requested mass as its monoisotopic mass, matching the first
            // shifted peak.
            return new IsotopicDistribution(mass, distribution.Masses, distribution.Intensities);
        }

        /// <summary>
        /// Creates an averagine charged isotopic distribution for the given monoisotopic mass and charge.
        /// </summary>
        /// <param name="generator">Isotopic distribution generator.</param>
        /// <param name="mass">Neutral monoisotopic mass.</param>
        /// <param name="charge">Charge state for the derived distribution.</param>
        /// <param name="elementProvider">Element provider used to build the target averagine formula.</param>
        /// <returns>Calculated isotopic distribution of averagine composition at the requested charge.</returns>
        public static IChargedIsotopicDistribution GetAveragineDistribution(this IIsotopicDistributionGenerator generator, double mass, int charge, IElementProvider elementProvider)
        {
            // The empty result uses the proton mass as its charge carrier, because no generated
            // distribution exists to supply one.
            if (mass < 20)
                return new ChargedIsotopicDistribution(mass, [], [], charge, 1.007276466);

            // Build averagine composition and generate charged isotopic distribution
            var averagineFormula = CreateRoundedChemicalFormulaFromAveragine(mass, elementProvider);
            // The charged distribution supplies the charge carrier, so the target m/z below is
            // computed with the same carrier as the generated peaks.
            var distribution = generator.GenerateChargedIsotopicDistribution(averagineFormula, charge);

            // Convert target mass to m/z using the generated charge carrier
            double monoisotopicMz = ProteomicsUtility.ConvertMassToMz(mass, charge, distribution.ChargeCarrier);

            // Shift peaks so monoisotopic m/z matches the converted target
            double mzDiff = distribution.MonoisotopicMz - monoisotopicMz;
            // The returned distribution is centred on the target m/z and not on the neutral mass.
            double centerMz = monoisotopicMz;
            // The shift is written into the array returned by GetMz, which is then passed to the
            // new distribution.
            double[] mzs = distribution.GetMz();
            for(int i = 0; i < distribution.Length; i++)
                mzs[i] -= mzDiff;

            return new ChargedIsotopicDistribution(centerMz, mzs, distribution.GetIntensity(), charge, distribution.ChargeCarrier);
        }

        /// <summary>
        /// Creates an averagine-derived chemical composition using the standard Senko et al. ratios.
        /// The resulting atom counts are rounded to integers.
        /// </summary>
        /// <param name="mass">Target monoisotopic mass.</param>
        /// <param name="elementProvider">Element provider used to resolve elements.</param>
        /// <returns>Rounded averagine-derived chemical formula.</returns>
        public static ChemicalFormula CreateRoundedChemicalFormulaFromAveragine(double mass, IElementProvider elementProvider)
        {
            // Each atom count is the averagine ratio times mass/111.1253, rounded to the nearest
            // integer. Example: mass 11112.53 gives unitMass 100, so C494 H776 N136 O148 S4.
            double unitMass = mass / 111.1253;
            return new ChemicalFormula(
                [
                    new EntityCardinality<IElement>(elementProvider.GetElement("C"), (int)Math.Round(4.9384 * unitMass)),
                    new EntityCardinality<IElement>(elementProvider.GetElement("H"), (int)Math.Round(7.7583 * unitMass)),
                    new EntityCardinality<IElement>(elementProvider.GetElement("N"), (int)Math.Round(1.3577 * unitMass)),
                    new EntityCardinality<IElement>(elementProvider.GetElement("O"), (int)Math.Round(1.4773 * unitMass)),
                    new EntityCardinality<IElement>(elementProvider.GetElement("S"), (int)Math.Round(0.0417 * unitMass)),
                ]);
        }
    }
}
