/*
 * Supplies a fixed isotope table for the element indices defined by StandardMasses. Each raw array
 * begins with a count, followed by that many abundance fractions, and Isotopes lists the arrays in
 * element-index order. The first time the class is used, the static constructor visits every
 * element index. For each one it passes the raw table, the per-element output arrays and the base
 * WeightList to CreateSortedIsotopeTable, which fills the sorted mass, sorted abundance and
 * average mass tables. The properties and SortedIsotopeAbundances then read those shared static
 * tables, picking the with-zeros or plain variants according to PermitZeroAbundanceIsotopes.
 */
namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Provide a standard table of elements.
    /// </summary>
    public class RepresentativeElements: StandardMasses
    {

// ReSharper disable InconsistentNaming
        private static readonly double[] ElementH = { 3, 0.999885, 0.000115, 0.0 };
        /// <summary>
        /// D and T are stored as their own entries right after H, each with a single fraction of
        /// 1.0. So in Isotopes they sit at indices 1 and 2, and He moves to index 3.
        /// </summary>
        private static readonly double[] ElementD = { 1, 1.0 };
        private static readonly double[] ElementT = { 1, 1.0 };
        /// <summary>
        /// The leading 2 is the number of fractions that follow. Here the tiny value comes first
        /// and the large one second, so the raw order is not the abundance order; only the tables
        /// built in the static constructor are described as sorted.
        /// </summary>
        private static readonly double[] ElementHe = { 2, 1.37e-6, 0.99999863 };
        private static readonly double[] ElementLi = { 2, 0.0759, 0.9241 };
        private static readonly double[] ElementBe = { 1, 1.0 };
        private static readonly double[] ElementB = { 2, 0.199, 0.801 };
        /// <summary>
        /// The count of 3 includes the trailing 0.0. Zero fractions are kept in the raw data, and
        /// what happens to them depends on which sorted variant is built.
        /// </summary>
        private static readonly double[] ElementC = { 3, 0.9893, 0.0107, 0.0 };
        private static readonly double[] ElementN = { 2, 0.99632, 0.00368 };
        private static readonly double[] ElementO = { 3, 0.99757, 0.00038, 0.00205 };
        private static readonly double[] ElementF = { 1, 1.0 };
        private static readonly double[] ElementNe = { 3, 0.9048, 0.0027, 0.0925 };
        private static readonly double[] ElementNa = { 1, 1.0 };
        private static readonly double[] ElementMg = { 3, 0.7899, 0.1, 0.1101 };
        private static readonly double[] ElementAl = { 1, 1.0 };
        private static readonly double[] ElementSi = { 3, 0.922297, 0.0468315, 0.0308715 };
        /// <summary>
        /// One isotope carries the whole fraction and the second is 0.0, so the count is 2 even
        /// though only one value is non-zero.
        /// </summary>
        private static readonly double[] ElementP = { 2, 1.0, 0.0 };
        private static readonly double[] ElementS = { 4, 0.9493, 0.0076, 0.0429, 0.0002 };
        private static readonly double[] ElementCl = { 2, 0.7578, 0.2422 };
        private static readonly double[] ElementAr = { 3, 0.003365, 0.000632, 0.996003 };
        private static readonly double[] ElementK = { 3, 0.932581, 0.000117, 0.067302 };
        private static readonly double[] ElementCa = { 6, 0.96941, 0.00647, 0.00135, 0.02086, 0.00004, 0.00187 };
        private static readonly double[] ElementSc = { 1, 1.0 };
        private static readonly double[] ElementTi = { 5, 0.0825, 0.0744, 0.7372, 0.0541, 0.0518 };
        private static readonly double[] ElementV = { 2, 0.0025, 0.9975 };
        private static readonly double[] ElementCr = { 4, 0.04345, 0.83789, 0.09501, 0.02365 };
        private static readonly double[] ElementMn = { 1, 1.0 };
        private static readonly double[] ElementFe = { 4, 0.05845, 0.91754, 0.02119, 0.00282 };
        private static readonly double[] ElementCo = { 1, 1.0 };
        private static readonly double[] ElementNi = { 5, 0.680769, 0.262231, 0.011399, 0.036345, 0.009256 };
        private static readonly double[] ElementCu = { 2, 0.6917, 0.3083 };
        private static readonly double[] ElementZn = { 5, 0.4863, 0.2790, 0.041, 0.1875, 0.0062 };
        private static readonly double[] ElementGa = { 2, 0.60108, 0.39892 };
        private static readonly double[] ElementGe = { 5, 0.2084, 0.2754, 0.0773, 0.3628, 0.0761 };
        private static readonly double[] ElementAs = { 1, 1.0 };
        private static readonly double[] ElementSe = { 6, 0.0089, 0.0937, 0.0763, 0.2377, 0.4961, 0.0873 };
        private static readonly double[] ElementBr = { 2, 0.5069, 0.4931 };
        private static readonly double[] ElementKr = { 6, 0.0035, 0.0228, 0.1158, 0.1149, 0.57, 0.173 };
        private static readonly double[] ElementRb = { 2, 0.7217, 0.2783 };
        private static readonly double[] ElementSr = { 4, 0.0056, 0.0986, 0.07, 0.8258 };
        private static readonly double[] ElementY = { 1, 1.0 };
        private static readonly double[] ElementZr = { 5, 0.5145, 0.1122, 0.1715, 0.1738, 0.0280 };
        private static readonly double[] ElementNb = { 1, 1.0 };
        private static readonly double[] ElementMo = { 7, 0.1484, 0.0925, 0.1592, 0.1668, 0.0955, 0.2413, 0.0963 };
        /// <summary>
        /// Three equal thirds written as 0.333333333 add up to 0.999999999, not exactly 1.0.
        /// </summary>
        private static readonly double[] ElementTc = { 3, 0.333333333, 0.333333333, 0.333333333 };
        private static readonly double[] ElementRu = { 7, 0.0554, 0.0187, 0.1276, 0.1260, 0.170600, 0.3155, 0.1862 };
        private static readonly double[] ElementRh = { 1, 1.0 };
        private static readonly double[] ElementPd = { 6, 0.0102, 0.1114, 0.2233, 0.2733, 0.2646, 0.1172 };
        private static readonly double[] ElementAg = { 2, 0.51839, 0.48161 };
        private static readonly double[] ElementCd = { 8, 0.0125, 0.0089, 0.1249, 0.1280, 0.2413, 0.1222, 0.2873, 0.0749 };
        private static readonly double[] ElementIn = { 2, 0.0429, 0.957100 };
        /// <summary>
        /// With a count of 10, this is the longest row in the table, so per-element arrays built
        /// from it hold ten entries.
        /// </summary>
        private static readonly double[] ElementSn = { 10, 0.0097, 0.0066, 0.0034, 0.1454, 0.0768, 0.2422, 0.0859, 0.3258, 0.0463, 0.0579 };
        private static readonly double[] ElementSb = { 2, 0.5721, 0.4279 };
        private static readonly double[] ElementTe = { 8, 0.0009, 0.0255, 0.0089, 0.0474, 0.0707, 0.1884, 0.3174, 0.3408 };
        private static readonly double[] ElementI = { 2, 1.0, 0 };
        private static readonly double[] ElementXe = { 9, 0.0009, 0.0009, 0.0192, 0.2644, 0.0408, 0.2118, 0.2689, 0.1044, 0.0887 };
        private static readonly double[] ElementCs = { 1, 1.0 };
        private static readonly double[] ElementBa = { 7, 0.0010600, 0.0010100, 0.0241700, 0.0659200, 0.0785400, 0.1123200, 0.7169800 };
        private static readonly double[] ElementLa = { 2, 0.0009, 0.9991 };
        private static readonly double[] ElementCe = { 4, 0.00185, 0.00251, 0.884500, 0.11114 };
        private static readonly double[] ElementPr = { 1, 1.0 };
        private static readonly double[] ElementNd = { 7, 0.272, 0.122, 0.238, 0.083, 0.172, 0.057, 0.056 };
        private static readonly double[] ElementPm = { 2, 0.5, 0.5 };
        private static readonly double[] ElementSm = { 7, 0.0307, 0.1499, 0.1124, 0.1382, 0.0738, 0.2675, 0.2275 };
        private static readonly double[] ElementEu = { 2, 0.4781, 0.5219 };
        private static readonly double[] ElementGd = { 7, 0.0020, 0.0218, 0.1480, 0.2047, 0.1565, 0.2484, 0.2186 };
        private static readonly double[] ElementTb = { 1, 1.0 };
        private static readonly double[] ElementDy = { 7, 0.0006, 0.0010, 0.0234, 0.1891, 0.2551, 0.2490, 0.2818 };
        private static readonly double[] ElementHo = { 1, 1.0 };
        private static readonly double[] ElementEr = { 6, 0.00140, 0.01610, 0.33610, 0.22930, 0.26780, 0.14930 };
        private static readonly double[] ElementTm = { 1, 1.0 };
        private static readonly double[] ElementYb = { 7, 0.0013, 0.0304, 0.1428, 0.2183, 0.1613, 0.3183, 0.1276 };
        private static readonly double[] ElementLu = { 2, 0.9741, 0.0259 };
        private static readonly double[] ElementHf = { 6, 0.0016, 0.0526, 0.1860, 0.2728, 0.1362, 0.3508 };
        private static readonly double[] ElementTa = { 2, 0.00012, 0.99988 };
        private static readonly double[] ElementW = { 5, 0.0012, 0.2650, 0.1431, 0.3064, 0.2843 };
        private static readonly double[] ElementRe = { 2, 0.3740, 0.6260 };
        private static readonly double[] ElementOs = { 7, 0.0002, 0.0159, 0.0196, 0.1324, 0.1615, 0.2626, 0.4078 };
        private static readonly double[] ElementIr = { 2, 0.3730, 0.6270 };
        private static readonly double[] ElementPt = { 6, 0.00014, 0.00782, 0.329670, 0.338320, 0.2524200, 0.071630 };
        private static readonly double[] ElementAu = { 1, 1.0 };
        private static readonly double[] ElementHg = { 7, 0.0015, 0.0997, 0.1687, 0.2310, 0.1318, 0.2986, 0.0687 };
        private static readonly double[] ElementTl = { 2, 0.29524, 0.70476 };
        private static readonly double[] ElementPb = { 4, 0.0140, 0.2410, 0.2210, 0.5240 };
        private static readonly double[] ElementBi = { 1, 1.0 };
        private static readonly double[] ElementPo = { 2, 0.5, 0.5 };
        private static readonly double[] ElementAt = { 2, 0.5, 0.5 };
        /// <summary>
        /// The last third is written as 0.333333334, so the three values add up to exactly 1.0.
        /// Compare the Tc row, which falls one billionth short.
        /// </summary>
        private static readonly double[] ElementRn = { 3, 0.333333333, 0.333333333, 0.333333334 };
        private static readonly double[] ElementFr = { 1, 1.0 };
        /// <summary>
        /// Four equal quarters of 0.25; the Cf row uses the same split.
        /// </summary>
        private static readonly double[] ElementRa = { 4, 0.25, 0.25, 0.25, 0.25 };
        private static readonly double[] ElementAc = { 1, 1.0 };
        /// <summary>
        /// Here the zero fraction comes first instead of last, so a zero can appear at any position
        /// in a raw row.
        /// </summary>
        private static readonly double[] ElementTh = { 2, 0.0, 1.0 };
        private static readonly double[] ElementPa = { 1, 1.0 };
        /// <summary>
        /// Two of the five fractions are 0.0, at the first and fourth positions. The three non-zero
        /// values, 0.000055 + 0.0072 + 0.992745, add up to 1.0.
        /// </summary>
        private static readonly double[] ElementU = { 5, 0.0, 0.000055, 0.0072, 0.0, 0.992745 };
        private static readonly double[] ElementNp = { 2, 0.5, 0.5 };
        /// <summary>
        /// Six-way split: four values of 0.166666667 (0.666666668) plus two of 0.166666666
        /// (0.333333332) add up to exactly 1.0. The Cm row repeats it.
        /// </summary>
        private static readonly double[] ElementPu = { 6, 0.166666667, 0.166666667, 0.166666667, 0.166666667, 0.166666666, 0.166666666 };
        private static readonly double[] ElementAm = { 2, 0.5, 0.5 };
        private static readonly double[] ElementCm = { 6, 0.166666667, 0.166666667, 0.166666667, 0.166666667, 0.166666666, 0.166666666 };
        private static readonly double[] ElementBk = { 2, 0.5, 0.5 };
        private static readonly double[] ElementCf = { 4, 0.25, 0.25, 0.25, 0.25 };
        private static readonly double[] ElementEs = { 1, 1.0 };
        private static readonly double[] ElementFm = { 1, 1.0 };
        private static readonly double[] ElementMd = { 2, 0.5, 0.5 };
        private static readonly double[] ElementNo = { 1, 1.0 };
        private static readonly double[] ElementLr = { 1, 1.0 };
        private static readonly double[] ElementRf = { 1, 1.0 };
        /// <summary>
        /// Like the rows around it, this holds a single isotope with fraction 1.0.
        /// </summary>
        private static readonly double[] ElementDb = { 1, 1.0 };
        private static readonly double[] ElementSg = { 1, 1.0 };
        private static readonly double[] ElementBh = { 1, 1.0 };
        private static readonly double[] ElementHs = { 1, 1.0 };
        /// <summary>
        /// This is the last array listed in Isotopes. A new element must be added both here and in
        /// Isotopes, at the position matching its index in StandardMasses.
        /// </summary>
        private static readonly double[] ElementMt = { 1, 1.0 };
// ReSharper restore InconsistentNaming
        private static readonly double[][] Isotopes = { ElementH, ElementD, ElementT, ElementHe, ElementLi, ElementBe, ElementB, ElementC, ElementN, ElementO, ElementF, ElementNe, ElementNa, 
            ElementMg, ElementAl, ElementSi, ElementP, ElementS, ElementCl, ElementAr, ElementK, ElementCa, ElementSc, ElementTi, ElementV, ElementCr, ElementMn, ElementFe, ElementCo, ElementNi,
            ElementCu, ElementZn, ElementGa, ElementGe, ElementAs, ElementSe, ElementBr, ElementKr, ElementRb, ElementSr, ElementY, ElementZr, ElementNb, ElementMo, ElementTc, ElementRu, ElementRh,
            ElementPd, ElementAg, ElementCd, ElementIn, ElementSn, ElementSb, ElementTe, ElementI, ElementXe, ElementCs, ElementBa, ElementLa, ElementCe, ElementPr, ElementNd, ElementPm, ElementSm,
            ElementEu, ElementGd, ElementTb, ElementDy, ElementHo, ElementEr, ElementTm, ElementYb, ElementLu, ElementHf, ElementTa, ElementW, ElementRe, ElementOs, ElementIr, ElementPt, ElementAu, ElementHg,
            ElementTl, ElementPb, ElementBi, ElementPo, ElementAt, ElementRn, ElementFr, ElementRa, ElementAc, ElementTh, ElementPa, ElementU, ElementNp, ElementPu, ElementAm, ElementCm, ElementBk,
            ElementCf, ElementEs, ElementFm, ElementMd, ElementNo, ElementLr, ElementRf, ElementDb, ElementSg, ElementBh, ElementHs, ElementMt
        };

        /// <summary>
        /// These tables are sized by StaticWeights.Length, not by the number of rows in Isotopes,
        /// and the static constructor fills one index per slot. Isotopes must therefore line up
        /// with the base class's element count and order.
        /// </summary>
        private static readonly double[][] SortedAbundances = new double[StaticWeights.Length][];
        /// <summary>
        /// This holds the masses that match SortedAbundances row for row. SortedMasses returns it
        /// when PermitZeroAbundanceIsotopes is false.
        /// </summary>
        private static readonly double[][] _sortedMasses = new double[StaticWeights.Length][];
        /// <summary>
        /// One average mass per element index, filled in the static constructor and exposed
        /// unchanged through AverageMasses.
        /// </summary>
        private static readonly double[] _averageMasses = new double[StaticWeights.Length];
        /// <summary>
        /// This is the with-zeros counterpart of _sortedMasses, paired row for row with
        /// SortedAbundancesWithZeros and returned when PermitZeroAbundanceIsotopes is true.
        /// </summary>
        private static readonly double[][] _sortedMassesWithZeros = new double[StaticWeights.Length][];
        private static readonly double[][] SortedAbundancesWithZeros = new double[StaticWeights.Length][];
        /// <summary>
        /// Gets the abundances.
        /// This is a table of Elements first, then isotopes in order of highest abundance to lowest.
        /// </summary>
        /// <value>
        /// The abundances.
        /// </value>
        public override double[][] Abundances => Isotopes;

        /// <summary>
        /// Gets the sorted masses.
        /// This is a table of Elements first, then isotopes in order of highest abundance to lowest.
        /// </summary>
        /// <value>
        /// The isotopes sorted in the same way as the abundances.
        /// </value>
        public override double[][] SortedMasses => PermitZeroAbundanceIsotopes ? _sortedMassesWithZeros : _sortedMasses;

        /// <summary>
        /// Returns the sorted isotope masses and abundances for an element.
        /// </summary>
        /// <param name="index">
        /// The element to return isotopes for as an index.
        /// </param>
        /// <param name="isotopeMasses">
        /// The sorted (by abundance) isotope masses.
        /// </param>
        /// <param name="isotopeAbundances">
        /// The sorted (by abundance) isotope abundances.
        /// </param>
        /// <returns>
        /// The number of isotopes.
        /// </returns>
        public override int SortedIsotopeAbundances(int index, out double[] isotopeMasses, out double[] isotopeAbundances)
        {
            // SortedMasses already chooses its variant from PermitZeroAbundanceIsotopes. The next
            // line makes the same choice for abundances, which keeps the two outputs paired.
            isotopeMasses = SortedMasses[index];
            // Testing the same flag here ensures isotopeAbundances[k] belongs to isotopeMasses[k].
            // Mixing the variants would misalign the two arrays whenever a zero fraction is
            // treated differently.
            isotopeAbundances = PermitZeroAbundanceIsotopes ? SortedAbundancesWithZeros[index] : SortedAbundances[index];
            // The isotope count comes from the mass array's length, not from the leading count in
            // the raw row. An index outside the table throws IndexOutOfRangeException.
            return isotopeMasses.Length;
        }

        /// <summary>
        /// Gets the average masses.
        /// </summary>
        /// <value>
        /// The average masses.
        /// </value>
        public override double[] AverageMasses => _averageMasses;

        /// <summary>
        /// Runs once, before the first access to any static member or the first instance. Field
        /// initializers have already allocated the empty tables by then, so every row starts out
        /// null.
        /// </summary>
        static RepresentativeElements()
        {
            // Called before the null check, so it runs even when the tables are already filled.
            StandardMasses.FillStandardSingleCharacterFastLookup();
            // The loop fills index 0 first, so a non-null first row means the tables were already
            // built and the loop is skipped.
            if(SortedAbundances[0] == null)
            {
                // The loop runs over the length of SortedAbundances, which is
                // StaticWeights.Length, so every element index defined by the base class gets a
                // row in each output table.
                for(int i = 0; i < SortedAbundances.Length; i++)
                {
                    // Each call writes index i of all five output arrays from the raw Isotopes
                    // data and the base WeightList. Nothing reads these tables until the loop
                    // finishes.
                    CreateSortedIsotopeTable(i, Isotopes, _averageMasses, SortedAbundances, _sortedMasses, 
                        SortedAbundancesWithZeros, _sortedMassesWithZeros, WeightList);
                }
            }
        }
    }
}
