/*
 * Holds the fixed element data that every built-in element table shares, as parallel per-element
 * arrays indexed by one row: row i of the symbols, ring double bond values, first-isotope flags
 * and isotope masses all describe the same element. The static constructor derives the symbol
 * parse tables once, grouping the symbols by their first letter. The fast lookup arrays it
 * allocates stay zero until FillStandardSingleCharacterFastLookup hands them to the base class
 * filler, so that call must come before any parsing that relies on them. Every override returns
 * one of these static arrays, so all instances share one copy, and a write into a returned array
 * is seen by all of them.
 */
using System;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// The standard element table shared by the built-in element sets: chemical symbols, isotope
    /// masses (public NIST/IUPAC isotope data), ring double bond values and the parse tables.
    /// The derived classes supply the isotope abundances, row for row in the same element order.
    /// </summary>
    [Serializable]
    public abstract class StandardMasses : ElementTableBase
    {
        /// <summary>
        /// The chemical symbols, in the order of the rows of every table.
        /// </summary>
        private static readonly string[] Symbols =
        {
            "H", "D", "T", "He", "Li", "Be", "B", "C", "N", "O", "F", "Ne", "Na", "Mg", "Al", "Si", "P", "S",
            "Cl", "Ar", "K", "Ca", "Sc", "Ti", "V", "Cr", "Mn", "Fe", "Co", "Ni", "Cu", "Zn", "Ga", "Ge", "As",
            "Se", "Br", "Kr", "Rb", "Sr", "Y", "Zr", "Nb", "Mo", "Tc", "Ru", "Rh", "Pd", "Ag", "Cd", "In", "Sn",
            "Sb", "Te", "I", "Xe", "Cs", "Ba", "La", "Ce", "Pr", "Nd", "Pm", "Sm", "Eu", "Gd", "Tb", "Dy", "Ho",
            "Er", "Tm", "Yb", "Lu", "Hf", "Ta", "W", "Re", "Os", "Ir", "Pt", "Au", "Hg", "Tl", "Pb", "Bi", "Po",
            "At", "Rn", "Fr", "Ra", "Ac", "Th", "Pa", "U", "Np", "Pu", "Am", "Cm", "Bk", "Cf", "Es", "Fm", "Md",
            "No", "Lr", "Rf", "Db", "Sg", "Bh", "Hs", "Mt"
        };

        /// <summary>
        /// Ring double bond value of each element: (valence - 2) / 2.
        /// </summary>
        private static readonly double[] Rdb =
        {
            -0.5, -0.5, -0.5, -1.0, -0.5, 0.0, 0.5, 1.0, 0.5, 0.0, -0.5, -1.0, -0.5, 0.0, 0.5, 1.0, 0.5, 0.0,
            -0.5, -1.0, -0.5, 0.0, 0.5, 1.0, 0.5, 0.5, 0.0, 0.0, 0.0, 0.0, -0.5, 0.0, 0.5, 1.0, 0.5, 0.0, -0.5,
            -1.0, -0.5, 0.0, 0.5, 1.0, 1.5, 2.0, 2.5, 0.5, 0.5, 0.0, -0.5, 0.0, 0.5, 1.0, 0.5, 0.0, -0.5, -1.0,
            -0.5, 0.0, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 1.0, 1.5, 2.0,
            2.5, 1.0, 0.5, 0.0, -0.5, 0.0, -0.5, 0.0, 0.5, 0.0, -0.5, -1.0, -0.5, 0.0, 0.5, 1.0, 1.5, 2.0, 1.5,
            1.0, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.0, 0.5, 1.0, 1.5, 2.0, 2.5, 3.0, 0.5
        };

        /// <summary>
        /// One flag per symbol, all false as created. It relies on Symbols being declared above it,
        /// because static initializers run in text order and a later Symbols would still be null
        /// here.
        /// </summary>
        private static readonly bool[] ShowFirst = new bool[Symbols.Length];

        /// <summary>
        /// Isotope masses of each element: slot 0 holds the isotope count, then the masses in
        /// ascending order, matching the abundance rows of the derived tables.
        /// </summary>
        internal static readonly double[][] StaticWeights =
        {
            new double[] { 3, 1.00782503207, 2.0141017778, 3.0160492777 }, // H
            new double[] { 1, 2.0141017778 }, // D
            new double[] { 1, 3.0160492777 }, // T
            new double[] { 2, 3.0160293191, 4.00260325415 }, // He
            new double[] { 2, 6.015122795, 7.01600455 }, // Li
            new double[] { 1, 9.0121822 }, // Be
            new double[] { 2, 10.0129370, 11.0093054 }, // B
            new double[] { 3, 12.0, 13.0033548378, 14.003241989 }, // C
            new double[] { 2, 14.0030740048, 15.0001088982 }, // N
            new double[] { 3, 15.99491461956, 16.99913170, 17.9991610 }, // O
            new double[] { 1, 18.99840322 }, // F
            new double[] { 3, 19.9924401754, 20.99384668, 21.991385114 }, // Ne
            new double[] { 1, 22.9897692809 }, // Na
            new double[] { 3, 23.985041700, 24.98583692, 25.982592929 }, // Mg
            new double[] { 1, 26.98153863 }, // Al
            new double[] { 3, 27.9769265325, 28.976494700, 29.97377017 }, // Si
            new double[] { 2, 30.97376163, 31.97390727 }, // P
            new double[] { 4, 31.97207100, 32.97145876, 33.96786690, 35.96708076 }, // S
            new double[] { 2, 34.96885268, 36.96590259 }, // Cl
            new double[] { 3, 35.967545106, 37.9627324, 39.9623831225 }, // Ar
            new double[] { 3, 38.96370668, 39.96399848, 40.96182576 }, // K
            new double[] { 6, 39.96259098, 41.95861801, 42.9587666, 43.9554818, 45.9536926, 47.952534 }, // Ca
            new double[] { 1, 44.9559119 }, // Sc
            new double[] { 5, 45.9526316, 46.9517631, 47.9479463, 48.9478700, 49.9447912 }, // Ti
            new double[] { 2, 49.9471585, 50.9439595 }, // V
            new double[] { 4, 49.9460442, 51.9405075, 52.9406494, 53.9388804 }, // Cr
            new double[] { 1, 54.9380451 }, // Mn
            new double[] { 4, 53.9396105, 55.9349375, 56.9353940, 57.9332756 }, // Fe
            new double[] { 1, 58.9331950 }, // Co
            new double[] { 5, 57.9353429, 59.9307864, 60.9310560, 61.9283451, 63.9279660 }, // Ni
            new double[] { 2, 62.9295975, 64.9277895 }, // Cu
            new double[] { 5, 63.9291422, 65.9260334, 66.9271273, 67.9248442, 69.9253193 }, // Zn
            new double[] { 2, 68.9255736, 70.9247013 }, // Ga
            new double[] { 5, 69.9242474, 71.9220758, 72.9234589, 73.9211778, 75.9214026 }, // Ge
            new double[] { 1, 74.9215965 }, // As
            new double[] { 6, 73.9224764, 75.9192136, 76.9199140, 77.9173091, 79.9165213, 81.9166994 }, // Se
            new double[] { 2, 78.9183371, 80.9162906 }, // Br
            new double[] { 6, 77.9203648, 79.9163790, 81.9134836, 82.914136, 83.911507, 85.91061073 }, // Kr
            new double[] { 2, 84.911789738, 86.909180527 }, // Rb
            new double[] { 4, 83.913425, 85.9092602, 86.9088771, 87.9056121 }, // Sr
            new double[] { 1, 88.9058483 }, // Y
            new double[] { 5, 89.9047044, 90.9056458, 91.9050408, 93.9063152, 95.9082734 }, // Zr
            new double[] { 1, 92.9063781 }, // Nb
            new double[] { 7, 91.906811, 93.9050883, 94.9058421, 95.9046795, 96.9060215, 97.9054082, 99.907477 }, // Mo
            new double[] { 3, 96.906365, 97.907216, 98.9062547 }, // Tc
            new double[] { 7, 95.907598, 97.905287, 98.9059393, 99.9042195, 100.9055821, 101.9043493, 103.905433 }, // Ru
            new double[] { 1, 102.905504 }, // Rh
            new double[] { 6, 101.905609, 103.904036, 104.905085, 105.903486, 107.903892, 109.905153 }, // Pd
            new double[] { 2, 106.905097, 108.904752 }, // Ag
            new double[] { 8, 105.906459, 107.904184, 109.9030021, 110.9041781, 111.9027578, 112.9044017, 113.9033585, 115.904756 }, // Cd
            new double[] { 2, 112.904058, 114.903878 }, // In
            new double[] { 10, 111.904818, 113.902779, 114.903342, 115.901741, 116.902952, 117.901603, 118.903308, 119.9021947, 121.9034390, 123.9052739 }, // Sn
            new double[] { 2, 120.9038157, 122.9042140 }, // Sb
            new double[] { 8, 119.904020, 121.9030439, 122.9042700, 123.9028179, 124.9044307, 125.9033117, 127.9044631, 129.9062244 }, // Te
            new double[] { 2, 126.904473, 128.904988 }, // I
            new double[] { 9, 123.9058930, 125.904274, 127.9035313, 128.9047794, 129.9035080, 130.9050824, 131.9041535, 133.9053945, 135.907219 }, // Xe
            new double[] { 1, 132.905451933 }, // Cs
            new double[] { 7, 129.9063208, 131.9050613, 133.9045084, 134.9056886, 135.9045759, 136.9058274, 137.9052472 }, // Ba
            new double[] { 2, 137.907112, 138.9063533 }, // La
            new double[] { 4, 135.907172, 137.905991, 139.9054387, 141.909244 }, // Ce
            new double[] { 1, 140.9076528 }, // Pr
            new double[] { 7, 141.9077233, 142.9098143, 143.9100873, 144.9125736, 145.9131169, 147.916893, 149.920891 }, // Nd
            new double[] { 2, 144.912749, 146.9151385 }, // Pm
            new double[] { 7, 143.911999, 146.9148979, 147.9148227, 148.9171847, 149.9172755, 151.9197324, 153.9222093 }, // Sm
            new double[] { 2, 150.9198502, 152.9212303 }, // Eu
            new double[] { 7, 151.9197910, 153.9208656, 154.9226220, 155.9221227, 156.9239601, 157.9241039, 159.9270541 }, // Gd
            new double[] { 1, 158.9253468 }, // Tb
            new double[] { 7, 155.924283, 157.924409, 159.9251975, 160.9269334, 161.9267984, 162.9287312, 163.9291748 }, // Dy
            new double[] { 1, 164.9303221 }, // Ho
            new double[] { 6, 161.928778, 163.929200, 165.9302931, 166.9320482, 167.9323702, 169.9354643 }, // Er
            new double[] { 1, 168.9342133 }, // Tm
            new double[] { 7, 167.933897, 169.9347618, 170.9363258, 171.9363815, 172.9382108, 173.9388621, 175.9425717 }, // Yb
            new double[] { 2, 174.9407718, 175.9426863 }, // Lu
            new double[] { 6, 173.940046, 175.9414086, 176.9432207, 177.9436988, 178.9458161, 179.9465500 }, // Hf
            new double[] { 2, 179.9474648, 180.9479958 }, // Ta
            new double[] { 5, 179.946704, 181.9482042, 182.9502230, 183.9509312, 185.9543641 }, // W
            new double[] { 2, 184.9529550, 186.9557531 }, // Re
            new double[] { 7, 183.9524891, 185.9538382, 186.9557505, 187.9558382, 188.9581475, 189.9584470, 191.9614807 }, // Os
            new double[] { 2, 190.9605940, 192.9629264 }, // Ir
            new double[] { 6, 189.959932, 191.9610380, 193.9626803, 194.9647911, 195.9649515, 197.967893 }, // Pt
            new double[] { 1, 196.9665687 }, // Au
            new double[] { 7, 195.965833, 197.9667690, 198.9682799, 199.9683260, 200.9703023, 201.9706430, 203.9734939 }, // Hg
            new double[] { 2, 202.9723442, 204.9744275 }, // Tl
            new double[] { 4, 203.9730436, 205.9744653, 206.9758969, 207.9766521 }, // Pb
            new double[] { 1, 208.9803987 }, // Bi
            new double[] { 2, 208.9824304, 209.9828737 }, // Po
            new double[] { 2, 209.987148, 210.9874963 }, // At
            new double[] { 3, 210.990601, 220.0113940, 222.0175777 }, // Rn
            new double[] { 1, 223.0197359 }, // Fr
            new double[] { 4, 223.0185022, 224.0202118, 226.0254098, 228.0310703 }, // Ra
            new double[] { 1, 227.0277521 }, // Ac
            new double[] { 2, 230.0331338, 232.0380553 }, // Th
            new double[] { 1, 231.0358840 }, // Pa
            new double[] { 5, 233.0396352, 234.0409521, 235.0439299, 236.0455680, 238.0507882 }, // U
            new double[] { 2, 236.046570, 237.0481734 }, // Np
            new double[] { 6, 238.0495599, 239.0521634, 240.0538135, 241.0568515, 242.0587426, 244.064204 }, // Pu
            new double[] { 2, 241.0568291, 243.0613811 }, // Am
            new double[] { 6, 243.0613891, 244.0627526, 245.0654912, 246.0672237, 247.070354, 248.072349 }, // Cm
            new double[] { 2, 247.070307, 249.0749867 }, // Bk
            new double[] { 4, 249.0748535, 250.0764061, 251.079587, 252.081626 }, // Cf
            new double[] { 1, 252.082980 }, // Es
            new double[] { 1, 257.095105 }, // Fm
            new double[] { 2, 258.098431, 260.10365 }, // Md
            new double[] { 1, 259.10103 }, // No
            new double[] { 1, 262.10963 }, // Lr
            new double[] { 1, 265.11670 }, // Rf
            new double[] { 1, 268.12545 }, // Db
            new double[] { 1, 271.13347 }, // Sg
            new double[] { 1, 272.13803 }, // Bh
            new double[] { 1, 270.13465 }, // Hs
            new double[] { 1, 276.15116 }, // Mt
        };

        /// <summary>
        /// Gives code without an instance the same array that Weights returns. It hands out the
        /// array itself, so readonly only stops the field being reassigned, not the rows being
        /// edited.
        /// </summary>
        internal static double[][] WeightList => StaticWeights;

        /// <summary>
        /// Holds the distinct first letters of all symbols, in order of first appearance in
        /// Symbols, so it starts "HDTL". A letter's position i is the group index used by every
        /// parse table below.
        /// </summary>
        private static readonly string StandardFirstCharacters;
        /// <summary>
        /// For group i, holds the second letters of its symbols in Symbols order, with '.' for a
        /// one letter symbol. For example, the D group (D, Dy, Db) holds ".yb" and the Z group (Zn,
        /// Zr) holds "nr".
        /// </summary>
        private static readonly string[] StandardSecondCharacters;
        /// <summary>
        /// True for group i when any of its symbols is a single letter: true for the D group, false
        /// for the Z group.
        /// </summary>
        private static readonly bool[] StandardSingleCharacterElement;
        /// <summary>
        /// Its 26 entries are sized by the initializer, which runs before the static constructor.
        /// The values are set only through FillStandardSingleCharacterFastLookup.
        /// </summary>
        private static readonly int[] StandardAlphaCharToElement = new int[26];
        /// <summary>
        /// Jagged: row i has one slot per character of StandardSecondCharacters[i], so the D row
        /// has three slots. LookUpElement[i][j] therefore lines up with SecondCharacters[i][j].
        /// </summary>
        private static readonly int[][] StandardLookUpElement;
        /// <summary>
        /// Has one entry per first-letter group, allocated in the static constructor and filled
        /// only through FillStandardSingleCharacterFastLookup.
        /// </summary>
        private static readonly int[] StandardLookUpSingleCharacterElement;

        /// <summary>
        /// Builds the first and second letter tables from the symbols; "." marks a one letter symbol.
        /// </summary>
        static StandardMasses()
        {
            // The groups are built by appending, so a letter's group index is the order in which
            // it first appears among the symbols, not its alphabetical place.
            var first = string.Empty;
            foreach (var symbol in Symbols)
            {
                // A negative IndexOf result means this first letter has no group yet, so one is
                // appended. Later symbols with the same letter, like He after H, reuse that group.
                if (IndexOf(first, symbol[0]) < 0)
                {
                    first += symbol[0];
                }
            }

            StandardFirstCharacters = first;
            // Both arrays are sized by the group count. The string entries start as null, which
            // the += below treats as empty, so the first append gives a one character string.
            StandardSecondCharacters = new string[first.Length];
            StandardSingleCharacterElement = new bool[first.Length];
            foreach (var symbol in Symbols)
            {
                // Every symbol's first letter was added to first by the loop above, so i is never
                // negative here.
                var i = IndexOf(first, symbol[0]);
                // Appending in Symbols order keeps each group's letters in ascending row order;
                // '.' stands for "no second letter".
                StandardSecondCharacters[i] += symbol.Length > 1 ? symbol[1] : '.';
                // OR-ing keeps the flag once it is set. In the D group, D sets it, and Dy and Db
                // leave it true.
                StandardSingleCharacterElement[i] |= symbol.Length == 1;
            }

            // Only the shapes are fixed here; every entry stays zero until the fill step.
            StandardLookUpElement = new int[first.Length][];
            StandardLookUpSingleCharacterElement = new int[first.Length];
            for (var i = 0; i < first.Length; i++)
            {
                StandardLookUpElement[i] = new int[StandardSecondCharacters[i].Length];
            }
        }

        /// <summary>
        /// Fills the single character fast lookup arrays of the standard table.
        /// </summary>
        internal static void FillStandardSingleCharacterFastLookup()
        {
            // Passes the shared standard arrays to the base class filler in one call. The runtime
            // runs the static constructor first, on first access to the class, so the tables exist
            // by then. Because the arrays are shared, one fill serves every instance.
            FillSingleCharacterFastLookup(StandardFirstCharacters, StandardSingleCharacterElement, StandardAlphaCharToElement,
                StandardLookUpSingleCharacterElement, Symbols, StandardSecondCharacters, StandardLookUpElement);
        }

        /// <summary>
        /// In a row such as C's {3, 12.0, 13.0033548378, 14.003241989}, slot 0 says three masses
        /// follow, so that row's Length is 4. H's row lists three masses, including those of D and
        /// T, while D and T also have one-mass rows of their own.
        /// </summary>
        public override double[][] Weights => StaticWeights;

        /// <summary>
        /// Row i belongs to Symbols[i]. For example, C is row 7 and gives 1.0, from (4 - 2) / 2 for
        /// carbon's valence of 4.
        /// </summary>
        public override double[] ElementRdb => Rdb;

        /// <summary>
        /// Returns the flags exactly as ShowFirst was built.
        /// </summary>
        public override bool[] ShowFirstIsotope => ShowFirst;

        /// <summary>
        /// Symbol row i names the element for row i of Weights and ElementRdb, and the derived
        /// classes' abundance rows follow the same order.
        /// </summary>
        public override string[] ChemicalSymbol => Symbols;

        /// <summary>
        /// The parse properties all index by a letter's position in FirstCharacters. Group i's
        /// symbols are FirstCharacters[i] followed by each character of SecondCharacters[i] other
        /// than '.'.
        /// </summary>
        internal override string FirstCharacters => StandardFirstCharacters;

        internal override bool[] SingleCharacterElement => StandardSingleCharacterElement;

        internal override int[] AlphaCharToElement => StandardAlphaCharToElement;

        internal override string[] SecondCharacters => StandardSecondCharacters;

        internal override int[][] LookUpElement => StandardLookUpElement;

        /// <summary>
        /// Has one entry per group, matching the group positions of SingleCharacterElement.
        /// </summary>
        internal override int[] LookUpSingeCharacterElement => StandardLookUpSingleCharacterElement;
    }
}
