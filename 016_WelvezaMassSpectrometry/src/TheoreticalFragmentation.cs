using TopDownProteomics.Tools;

namespace Welveza.MassSpectrometry
{
    public partial class TheoreticalFragmentation
    {
        /// <summary>
        /// Constructs an instance from a collection of theoretical chemical fragments.
        /// </summary>
        /// <param name="ions">A collection of <see cref="TheoreticalChemicalFragment"/> instances.</param>
        public TheoreticalFragmentation(
            ICollection<TheoreticalChemicalFragment> ions
        )
        {
            // The collection is stored as given, without a copy.
            TheoreticalChemicalFragments = ions;
        }

        /// <summary>
        /// Gets the theoretical chemical fragments of the protein.
        /// </summary>
        public ICollection<TheoreticalChemicalFragment> TheoreticalChemicalFragments { get; private set; }

        /// <summary>
        /// Generates a list of theoretical charged ions sorted by m/z.
        /// </summary>
        /// <param name="generator">The isotopic distribution generator to use to create isotopic distributions.</param>
        /// <param name="startCharge">The starting charge to create.</param>
        /// <param name="endCharge">The ending charge to create.</param>
        /// <param name="minimumMz">The minimum mass to charge value to create.</param>
        /// <param name="maximumMz">The maximum mass to charge value to create.</param>
        public IList<TheoreticalChargedIon> CreateSortedChargedIons(IIsotopicDistributionGenerator generator, int startCharge, int endCharge, double minimumMz, double maximumMz)
        {
            List<TheoreticalChargedIon> list = [];

            foreach (TheoreticalChemicalFragment item in TheoreticalChemicalFragments)
            {
                // Each fragment yields one distribution per charge from startCharge to endCharge.
                foreach (TopDownProteomics.MassSpectrometry.IChargedIsotopicDistribution distribution in generator.GenerateChargedIsotopicDistributions(item.ChemicalFormula, startCharge, endCharge))
                {
                    // Empty distributions are skipped, because FirstMz is read next.
                    if (distribution.Length == 0)
                    {
                        continue;
                    }

                    // Only the first peak's m/z is checked, so the later isotopes of a kept ion
                    // may fall above maximumMz. Both bounds are inclusive.
                    if (!(distribution.FirstMz >= minimumMz && distribution.FirstMz <= maximumMz))
                    {
                        continue;
                    }

                    list.Add(new TheoreticalChargedIon(item, distribution));
                }
            }

            // The sort is by first-peak m/z. List.Sort is not stable, so ties can come out in any
            // order.
            list.Sort((x, y) => x.ChargedIsotopicDistribution.FirstMz.CompareTo(y.ChargedIsotopicDistribution.FirstMz));

            return list;
        }
    }
}
