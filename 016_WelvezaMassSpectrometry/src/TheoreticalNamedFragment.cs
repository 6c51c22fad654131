using Welveza.Tools;
using TopDownProteomics.Chemistry;

namespace Welveza.MassSpectrometry
{
    /// <summary>
    /// Represents a single fragment.
    /// </summary>
    public class TheoreticalNamedFragment
    {
        /// <summary>
        /// Constructs an instance from a chemical fragment.
        /// </summary>
        /// <param name="chemicalFragment">The chemical fragment associated with this named fragment.</param>
        public TheoreticalNamedFragment(TheoreticalChemicalFragment chemicalFragment)
        {
            // The caller is expected to also add this instance to the chemical fragment's
            // NamedFragments. The constructor does not do that.
            TheoreticalChemicalFragment = chemicalFragment;
        }

        /// <summary>
        /// Gets the chemical fragment associated with this named fragment.
        /// </summary>
        public TheoreticalChemicalFragment TheoreticalChemicalFragment { get; }

        /// <summary>
        /// Gets or sets the ion type; if not an internal fragment, this is the abbreviated user-defined name.
        /// </summary>
        public IIonType IonType { get; set; }

        /// <summary>
        /// Gets the length of the fragment.
        /// </summary>
        /// <remarks>For internal fragments, will be equal to the length of the fragment.</remarks>
        public int Length => CTerminalCleavageSiteIndex - NTerminalCleavageSiteIndex;

        /// <summary>
        /// Gets whether or not this is a terminal fragment.
        /// </summary>
        public bool IsTerminalFragment => IonType != null;

        /// <summary>
        /// Gets or sets the N-terminal cleavage site index (aka zero-based index of the first residue included in this fragment).
        /// </summary>
        public int NTerminalCleavageSiteIndex { get; set; }

        /// <summary>
        /// Gets or sets the C-terminal cleavage site index (aka zero-based index just past the final residue included in this fragment).
        /// </summary>
        public int CTerminalCleavageSiteIndex { get; set; }

        /// <summary>
        /// The name of this fragment.
        /// </summary>
        public string Name
        {
            get
            {
                // A non-null ion type marks a terminal fragment, and its name is built from the
                // ion type and the residue count.
                if (IsTerminalFragment)
                {
                    return ProteomicsUtility.GetFragmentIonName(IonType, Length);
                }
                else if (NTerminalCleavageSiteIndex != 0 || CTerminalCleavageSiteIndex != 0)
                {
                    return $"I{NTerminalCleavageSiteIndex}-{CTerminalCleavageSiteIndex}";
                }
                else if (CustomName != null)
                {
                    return CustomName;
                }
                else
                {
                    throw new Welveza.TopDownException("Cannot generate a name for this fragment.");
                }
            }
        }

        /// <summary>
        /// Gets or sets a custom name.
        /// </summary>
        /// <remarks>This name will only be used if <see cref="NTerminalCleavageSiteIndex"/> and <see cref="CTerminalCleavageSiteIndex"/> are both zero.</remarks>
        public string CustomName { get; set; }

        public ChemicalFormula ChemicalFormula => TheoreticalChemicalFragment.ChemicalFormula;

        /// <summary>
        /// Determine whether two fragments overlap.
        /// </summary>
        /// <param name="ion">The ion to check for overlaps with.</param>
        /// <returns>Whether or not this ion overlaps the passed ion.</returns>
        /// <remarks>Two fragments that perfectly abut each other do not register as overlapping.</remarks>
        public bool Overlaps(TheoreticalNamedFragment ion)
        {
            // Strict comparisons apply to half-open spans, so [0,3) and [3,5) do not overlap,
            // while [0,3) and [2,5) do.
            return NTerminalCleavageSiteIndex < ion.CTerminalCleavageSiteIndex
                && CTerminalCleavageSiteIndex > ion.NTerminalCleavageSiteIndex;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
