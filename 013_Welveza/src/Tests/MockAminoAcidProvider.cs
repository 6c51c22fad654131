/*
 * Supplies a fixed table of amino acid residues to tests through the residue provider interface.
 * The constructor builds every entry once from the given element provider. A lookup maps an
 * uppercase symbol straight to an array slot by subtracting 'A', so residues are found by position
 * rather than by search. Slots that are left unfilled count as unknown symbols, both when looking
 * up a residue and when listing them all.
 */
using Welveza.Biochemistry;
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Tests
{
    /// <summary>
    /// Mock <see cref="IResidueProvider"/> interface implementation for testing
    /// </summary>
    public class MockAminoAcidProvider : IResidueProvider
    {
        /// <summary>
        /// Subtracted from a symbol's character code to get its slot, so 'A' lands at index 0 and
        /// 'Z' at index 25.
        /// </summary>
        private const int AA_A_INDEX = 'A';
        /// <summary>
        /// One slot per letter from A to Z; the table builder leaves the slots for B, J, X and Z
        /// null.
        /// </summary>
        private const int UPPERCASE_COUNT = 26;

        /// <summary>
        /// Filled once by the constructor and only read afterwards; GetResidues skips its null
        /// slots.
        /// </summary>
        private AminoAcid[] _aaMass;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="elementProvider">Source of elements</param>
        public MockAminoAcidProvider(IElementProvider elementProvider) => _aaMass = CreateAminoAcidArray(elementProvider);

        /// <inheritdoc />
        public IResidue GetResidue(char symbol)
        {
            if (char.IsUpper(symbol))
            {
                // Example: 'K' is 75, and 75 minus 65 gives slot 10, which holds Lysine.
                var aa = _aaMass[symbol - AA_A_INDEX];
                if (aa != null)
                    return aa;
            }

            // Reached for lowercase or non-letter symbols and for the four unfilled letters, so
            // callers get an exception rather than null.
            throw new TopDownException($"Unknown amino acid character: {symbol}");
        }

        /// <inheritdoc />
        public IEnumerable<IResidue> GetResidues() => _aaMass.Where(aa => aa != null);

        /// <summary>
        /// Each residue is stored at its own letter's offset from 'A', not in the order listed, so
        /// the array index must match the symbol passed to GetResidue.
        /// </summary>
        private AminoAcid[] CreateAminoAcidArray(IElementProvider elementProvider)
        {
            // Masses and formulas of amino acids. Values are standard except selenocystein and pyrrolysine.
            AminoAcid[] aaMass = new AminoAcid[UPPERCASE_COUNT];
            aaMass[0] = new AminoAcid('A', "Ala", "Alanine", 71.03711, 71.0788, "C3H5NO", elementProvider);
            aaMass[17] = new AminoAcid('R', "Arg", "Arginine", 156.10111, 156.1875, "C6H12N4O", elementProvider);
            aaMass[13] = new AminoAcid('N', "Asn", "Asparagine", 114.04293, 114.1038, "C4H6N2O2", elementProvider);
            aaMass[3] = new AminoAcid('D', "Asp", "Aspartic Acid", 115.02694, 115.0886, "C4H5NO3", elementProvider);
            aaMass[2] = new AminoAcid('C', "Cys", "Cysteine", 103.00919, 103.1388, "C3H5NOS", elementProvider);
            aaMass[4] = new AminoAcid('E', "Glu", "Glutamic acid", 129.04259, 129.1155, "C5H7NO3", elementProvider);
            aaMass[16] = new AminoAcid('Q', "Gln", "Glutamine", 128.05858, 128.1307, "C5H8N2O2", elementProvider);
            aaMass[6] = new AminoAcid('G', "Gly", "Glycine", 57.02146, 57.0519, "C2H3NO", elementProvider);
            aaMass[7] = new AminoAcid('H', "His", "Histidine", 137.05891, 137.1411, "C6H7N3O", elementProvider);
            aaMass[8] = new AminoAcid('I', "Ile", "Isoleucine", 113.08406, 113.1594, "C6H11NO", elementProvider);
            // Leucine repeats Isoleucine's masses and formula, so the two cannot be told apart by
            // mass.
            aaMass[11] = new AminoAcid('L', "Leu", "Leucine", 113.08406, 113.1594, "C6H11NO", elementProvider);
            aaMass[10] = new AminoAcid('K', "Lys", "Lysine", 128.09496, 128.1741, "C6H12N2O", elementProvider);
            aaMass[12] = new AminoAcid('M', "Met", "Methionine", 131.04049, 131.1926, "C5H9NOS", elementProvider);
            aaMass[5] = new AminoAcid('F', "Phe", "Phenylalanine", 147.06841, 147.1766, "C9H9NO", elementProvider);
            aaMass[15] = new AminoAcid('P', "Pro", "Proline", 97.05276, 97.1167, "C5H7NO", elementProvider);
            aaMass[14] = new AminoAcid('O', "Pry", "Pyrrolysine", 255.15829, 255.3172, "C12H19N3O2", elementProvider);
            aaMass[20] = new AminoAcid('U', "Sel", "Selenocysteine", 150.95364, 150.0388, "C3H5NOSe", elementProvider);
            aaMass[18] = new AminoAcid('S', "Ser", "Serine", 87.03203, 87.0782, "C3H5NO2", elementProvider);
            aaMass[19] = new AminoAcid('T', "Thr", "Threonine", 101.04768, 101.1051, "C4H7NO2", elementProvider);
            aaMass[22] = new AminoAcid('W', "Trp", "Tryptophan", 186.07931, 186.2132, "C11H10N2O", elementProvider);
            aaMass[24] = new AminoAcid('Y', "Tyr", "Tyrosine", 163.06333, 163.176, "C9H9NO2", elementProvider);
            aaMass[21] = new AminoAcid('V', "Val", "Valine", 99.06841, 99.1326, "C5H9NO", elementProvider);
            return aaMass;
        }
    }
}
