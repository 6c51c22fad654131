/*
 * Supplies isotope abundance data to a StandardMasses subclass: one fixed array per element, each
 * holding an isotope count followed by that many fractional abundances, gathered in element-index
 * order into Isotopes. A static constructor runs once, before any instance or static member is
 * used. For each element index, it hands these rows, WeightList and the still-empty average-mass
 * and sorted tables to CreateSortedIsotopeTable. The overrides then expose the raw rows, the
 * average masses and the sorted tables, taking the zero-including sorted set whenever
 * PermitZeroAbundanceIsotopes is true. Every table is static and shared by all instances, and
 * serialization of an instance carries none of them, since static fields are not serialized.
 */
using System;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// the full set of elements with isotopic composition that is used within the Xcalibur software for estimation of protein molecular weights
    /// </summary>
    [Serializable]
    public class ProteinElements : StandardMasses
    {
        #region constant arrays for isotopic composition data

        //from table of isotopes (12/2009)
        readonly static double[] ElementAc = { 1,//  1
                                                 1.0 };
        /// <summary>
        /// Laid out like each Element array and ProteinC: the first value equals the number of
        /// abundances after it, here 2, and the abundances follow as fractions, 0.518390 + 0.481610
        /// = 1.0. Adding or removing an abundance breaks that match unless the leading count is
        /// changed with it.
        /// </summary>
        readonly static double[] ElementAg = { 2,//  2
                                                 0.518390,
                                                 0.481610 };
        /// <summary>
        /// A single-isotope row: count 1 and an abundance of 1.0.
        /// </summary>
        readonly static double[] ElementAl = { 1,//  1
                                                 1.0 };
        /// <summary>
        /// An even split, 0.5 + 0.5 = 1.0, with the leading 2 counting both entries.
        /// </summary>
        readonly static double[] ElementAm = { 2,//  2
                                                 0.5,
                                                 0.5 };
        /// <summary>
        /// Three abundances, 0.0033650 + 0.0006320 + 0.9960030 = 1.0, so the largest share is the
        /// last entry, not the first.
        /// </summary>
        readonly static double[] ElementAr = { 3,//  3
                                                 0.0033650,
                                                 0.0006320,
                                                 0.9960030 };
        /// <summary>
        /// One abundance of 1.0, like the other single-isotope rows.
        /// </summary>
        readonly static double[] ElementAs = { 1,//  1
                                                 1.0 };
        /// <summary>
        /// Same even two-way split as ElementAm; only the array values reach the code, and the
        /// numbers in trailing comments such as this one are never read.
        /// </summary>
        readonly static double[] ElementAt = { 2,//  0
                                                 0.5,
                                                 0.5 };
        /// <summary>
        /// Single isotope, count 1 and abundance 1.0.
        /// </summary>
        readonly static double[] ElementAu = { 1, //  0
                                                 1.0 };
        /// <summary>
        /// 0.1990000 + 0.8010000 = 1.0 across the two entries.
        /// </summary>
        readonly static double[] ElementB = { 2,  //2,    2
                                                 0.1990000,
                                                 0.8010000 };
        /// <summary>
        /// Seven abundances that sum to 1.0 (0.00106 + 0.00101 + 0.02417 + 0.06592 + 0.07854 +
        /// 0.11232 + 0.71698), with the largest one last.
        /// </summary>
        readonly static double[] ElementBa = { 7,//  5,    7
                                                 0.0010600,
                                                 0.0010100,
                                                 0.0241700,
                                                 0.0659200,
                                                 0.0785400,
                                                 0.1123200,
                                                 0.7169800 };
        /// <summary>
        /// Count 1 with a single abundance of 1.0000000, the same value as the rows written as 1.0.
        /// </summary>
        readonly static double[] ElementBe = { 1,//  2,    1,    1
                                                 1.0000000};
        /// <summary>
        /// Integer literals 1 convert implicitly to the double 1.0 in a double[] initializer, so
        /// this row has the same values as the rows written with 1.0.
        /// </summary>
        readonly static double[] ElementBh = { 1, //  0
                                                 1 };
        /// <summary>
        /// Single-isotope row with count 1 and abundance 1.0.
        /// </summary>
        readonly static double[] ElementBi = { 1, //  1
                                                 1.0 };
        /// <summary>
        /// Two equal abundances of 0.5, the same contents as ElementAm and ElementAt but a separate
        /// array instance.
        /// </summary>
        readonly static double[] ElementBk = { 2,//  0
                                                 0.5,
                                                 0.5 };
        /// <summary>
        /// 0.5069 + 0.4931 = 1.0, a nearly even two-way split.
        /// </summary>
        readonly static double[] ElementBr = { 2,//  2,    2
                                                 0.5069,
                                                 0.4931 };
        /// <summary>
        /// Six abundances, 0.96941 + 0.00647 + 0.00135 + 0.02086 + 0.00004 + 0.00187 = 1.0,
        /// dominated by the first entry.
        /// </summary>
        readonly static double[] ElementCa = { 6, //  6,    6
                                                 0.9694100,
                                                 0.0064700,
                                                 0.0013500,
                                                 0.0208600,
                                                 0.0000400,
                                                 0.0018700};
        /// <summary>
        /// Eight abundances summing to 1.0: 0.0125 + 0.0089 + 0.1249 + 0.128 + 0.2413 + 0.1222 +
        /// 0.2873 + 0.0749. The entries are in neither ascending nor descending order of abundance.
        /// </summary>
        readonly static double[] ElementCd = { 8,//  5,    8
                                                 0.0125,
                                                 0.0089,
                                                 0.1249,
                                                 0.128,
                                                 0.2413,
                                                 0.1222,
                                                 0.2873,
                                                 0.0749 };
        /// <summary>
        /// Four abundances, the third holding most of the total.
        /// </summary>
        readonly static double[] ElementCe = { 4, //4,    4
                                                 0.0018500,
                                                 0.0025100,
                                                 0.88449997,
                                                 0.1111400};
        /// <summary>
        /// Four equal abundances of 0.25, totalling 1.0.
        /// </summary>
        readonly static double[] ElementCf = { 4,//  0
                                                 0.25,
                                                 0.25,
                                                 0.25,
                                                 0.25 };
        /// <summary>
        /// 0.7578 + 0.2422 = 1.0 for the two entries.
        /// </summary>
        readonly static double[] ElementCl = { 2,//  2, 2
                                                 0.7578,
                                                 0.2422 };
        /// <summary>
        /// Six near-equal abundances, four of 0.16666667 and two of 0.16666666, so in decimal the
        /// total is 0.66666668 + 0.33333332 = 1.0.
        /// </summary>
        readonly static double[] ElementCm = { 6,//  0
                                                 0.16666667,
                                                 0.16666667,
                                                 0.16666667,
                                                 0.16666667,
                                                 0.16666666,
                                                 0.16666666 };
        /// <summary>
        /// Count 1, abundance 1.0.
        /// </summary>
        readonly static double[] ElementCo = { 1,//  1,    1
                                                 1.0 };
        /// <summary>
        /// 0.04345 + 0.83789 + 0.09501 + 0.02365 = 1.0 across four entries, with the second entry
        /// dominant.
        /// </summary>
        readonly static double[] ElementCr = { 4,//  4,    4
                                                 0.0434500,
                                                 0.8378900,
                                                 0.0950100,
                                                 0.0236500};
        /// <summary>
        /// Single-isotope row.
        /// </summary>
        readonly static double[] ElementCs = { 1,  //1,    1
                                                 1.0 };
        /// <summary>
        /// 0.6917 + 0.3083 = 1.0 over two entries.
        /// </summary>
        readonly static double[] ElementCu = { 2,//  2,    2
                                                 0.6917,
                                                 0.3083 };
        /// <summary>
        /// Kept as its own single-entry row with abundance 1.0, and placed in Isotopes straight
        /// after ElementH.
        /// </summary>
        readonly static double[] ElementD = {1,  //1,    0
                                                1.0 };
        /// <summary>
        /// Integer 1 literals, stored as the doubles 1.0.
        /// </summary>
        readonly static double[] ElementDb = { 1,//  1
                                                 1 };
        /// <summary>
        /// Seven abundances totalling 1.0: 0.0006 + 0.0010 + 0.0234 + 0.1891 + 0.2551 + 0.2490 +
        /// 0.2818.
        /// </summary>
        readonly static double[] ElementDy = { 7, //  7,    7
                                                 0.0006,
                                                 0.0010,
                                                 0.0234,
                                                 0.1891,
                                                 0.2551,
                                                 0.2490,
                                                 0.2818 };
        /// <summary>
        /// Six abundances, the third (0.3361) and fifth (0.26780001) being the two largest.
        /// </summary>
        readonly static double[] ElementEr = { 6,//  5,    6
                                                 0.0014,
                                                 0.0161,
                                                 0.3361,
                                                 0.22930,
                                                 0.26780001,
                                                 0.1493 };
        /// <summary>
        /// Single entry of integer 1, converted to 1.0.
        /// </summary>
        readonly static double[] ElementEs = { 1,//  0
                                                 1 };
        /// <summary>
        /// 0.4781 + 0.5219 = 1.0.
        /// </summary>
        readonly static double[] ElementEu = { 2,//  2,    2
                                                 0.4781,
                                                 0.5219 };
        /// <summary>
        /// Count 1, abundance 1.0.
        /// </summary>
        readonly static double[] ElementF = {   1,  //1,    0
                                                 1.0 };
        /// <summary>
        /// 0.05845 + 0.91754 + 0.02119 + 0.00282 = 1.0, with the second entry dominant.
        /// </summary>
        readonly static double[] ElementFe = { 4,//  4,    4
                                                 0.0584500,
                                                 0.9175400,
                                                 0.0211900,
                                                 0.0028200 };
        /// <summary>
        /// Count 1, with the integer 1 stored as 1.0.
        /// </summary>
        readonly static double[] ElementFm = { 1,  //  0
                                                 1 };
        readonly static double[] ElementFr = { 1, //  1
                                                 1 };
        /// <summary>
        /// 0.60108 + 0.39892 = 1.0.
        /// </summary>
        readonly static double[] ElementGa = { 2,//  2,    2
                                                 0.6010800,
                                                 0.3989200 };
        /// <summary>
        /// Seven abundances, the largest being the sixth at 0.2484.
        /// </summary>
        readonly static double[] ElementGd = { 7,//  5,    7
                                                 0.0020000,
                                                 0.0218000,
                                                 0.1480000,
                                                 0.20469999,
                                                 0.1565000,
                                                 0.2484000,
                                                 0.2186000};
        /// <summary>
        /// Five abundances, 0.2084 + 0.2754 + 0.0773 + 0.3628 + 0.0761 = 1.0.
        /// </summary>
        readonly static double[] ElementGe = { 5,//  5,    5
                                                 0.2084,
                                                 0.2754,
                                                 0.0773,
                                                 0.3628,
                                                 0.0761};
        /// <summary>
        /// Three entries, 0.999885 + 0.000115 + 0.000000 = 1.0. The third is a zero abundance, yet
        /// it still counts toward the leading 3.
        /// </summary>
        readonly static double[] ElementH = { 3,//  2,    3
                                                 0.999885,
                                                 0.000115,
                                                 0.000000 };
        /// <summary>
        /// 0.00000137 + 0.99999863 = 1.0, so the first entry is tiny but not zero.
        /// </summary>
        readonly static double[] ElementHe = { 2,//  1,    2
                                                 0.0000013700,
                                                 0.9999986300};
        /// <summary>
        /// Six abundances totalling 1.0, with the last (0.3508) the largest.
        /// </summary>
        readonly static double[] ElementHf = { 6,//  5,    6
                                                 0.0016000,
                                                 0.0526000,
                                                 0.1860000,
                                                 0.2728000,
                                                 0.1362000,
                                                 0.3508000 };
        /// <summary>
        /// Seven abundances, 0.0015 + 0.0997 + 0.1687 + 0.2310 + 0.1318 + 0.2986 + 0.0687 = 1.0.
        /// </summary>
        readonly static double[] ElementHg = { 7,//  5,    7
                                                 0.0015,
                                                 0.0997,
                                                 0.1687,
                                                 0.2310,
                                                 0.1318,
                                                 0.2986,
                                                 0.0687 };
        /// <summary>
        /// Single isotope, abundance 1.0.
        /// </summary>
        readonly static double[] ElementHo = { 1,//   1
                                                 1.0 };
        /// <summary>
        /// Single isotope, abundance 1.0.
        /// </summary>
        readonly static double[] ElementHs = { 1,//   1
                                                 1.0 };
        /// <summary>
        /// Two entries, 1.0 and 0.0: the count is 2 although only the first has any abundance.
        /// </summary>
        readonly static double[] ElementI = { 2,//  2,    2
                                                 1.0,
                                                 0.0 };
        /// <summary>
        /// Two abundances, the second (0.95709999) holding nearly all of the share.
        /// </summary>
        readonly static double[] ElementIn = { 2,//  2,    2
                                                 0.0429,
                                                 0.95709999 };
        /// <summary>
        /// 0.373 + 0.627 = 1.0.
        /// </summary>
        readonly static double[] ElementIr = { 2,//  2,    2
                                                 0.373,
                                                 0.627 };
        /// <summary>
        /// 0.932581 + 0.000117 + 0.067302 = 1.0, with the middle entry near zero but not zero.
        /// </summary>
        readonly static double[] ElementK = { 3,//  3,    3
                                                0.9325810,
                                                0.0001170,
                                                0.0673020 };
        /// <summary>
        /// Six abundances, 0.0035 + 0.0228 + 0.1158 + 0.1149 + 0.5700 + 0.1730 = 1.0.
        /// </summary>
        readonly static double[] ElementKr = { 6,//  6,    6
                                                 0.0035,
                                                 0.0228,
                                                 0.1158,
                                                 0.1149,
                                                 0.5700,
                                                 0.1730 };
        /// <summary>
        /// 0.0009 + 0.9991 = 1.0.
        /// </summary>
        readonly static double[] ElementLa = { 2,//  2,    2
                                                 0.0009,
                                                 0.9991 };
        /// <summary>
        /// 0.0759 + 0.9241 = 1.0.
        /// </summary>
        readonly static double[] ElementLi = { 2,//  1,    2
                                                 0.0759,
                                                 0.9241 };
        /// <summary>
        /// Integer 1 stored as 1.0.
        /// </summary>
        readonly static double[] ElementLr = { 1, //  0
                                                 1 };
        /// <summary>
        /// 0.9741 + 0.0259 = 1.0, with the first entry dominant.
        /// </summary>
        readonly static double[] ElementLu = { 2,//  2,    2
                                                 0.9741,
                                                 0.0259 };
        /// <summary>
        /// Even two-way split of 0.5 each.
        /// </summary>
        readonly static double[] ElementMd = { 2, //  0
                                                 0.5,
                                                 0.5 };
        /// <summary>
        /// 0.7899 + 0.1000 + 0.1101 = 1.0.
        /// </summary>
        readonly static double[] ElementMg = { 3, //  3,    3
                                                 0.7899,
                                                 0.1000,
                                                 0.1101 };
        /// <summary>
        /// Single isotope, abundance 1.0.
        /// </summary>
        readonly static double[] ElementMn = { 1, //  1
                                                 1.0 };
        /// <summary>
        /// Seven abundances, 0.1484 + 0.0925 + 0.1592 + 0.1668 + 0.0955 + 0.2413 + 0.0963 = 1.0,
        /// with no single entry above a quarter.
        /// </summary>
        readonly static double[] ElementMo = { 7,//  5,    7
                                                 0.1484,
                                                 0.0925,
                                                 0.1592,
                                                 0.1668,
                                                 0.0955,
                                                 0.2413,
                                                 0.0963 };
        /// <summary>
        /// Integer 1 row, stored as 1.0.
        /// </summary>
        readonly static double[] ElementMt = { 1,//  0
                                                 1 };
        /// <summary>
        /// 0.99632 + 0.00368 = 1.0.
        /// </summary>
        readonly static double[] ElementN = { 2,//  2,    2
                                                 0.9963200,
                                                 0.0036800};
        /// <summary>
        /// Count 1, abundance 1.0.
        /// </summary>
        readonly static double[] ElementNa = { 1,//  1,    1
                                                 1.0};
        readonly static double[] ElementNb = { 1,   //1,    1
                                                 1.0 };
        /// <summary>
        /// Seven abundances, 0.272 + 0.122 + 0.238 + 0.083 + 0.172 + 0.057 + 0.056 = 1.0.
        /// </summary>
        readonly static double[] ElementNd = { 7,//  6,    7
                                                 0.2720000,
                                                 0.1220000,
                                                 0.2380000,
                                                 0.0830000,
                                                 0.1720000,
                                                 0.0570000,
                                                 0.0560000 };
        /// <summary>
        /// 0.9048 + 0.0027 + 0.0925 = 1.0.
        /// </summary>
        readonly static double[] ElementNe = { 3, //3    3
                                                 0.9048000,
                                                 0.0027000,
                                                 0.0925000 };
        /// <summary>
        /// Five abundances, 0.680769 + 0.262231 + 0.011399 + 0.036345 + 0.009256 = 1.0.
        /// </summary>
        readonly static double[] ElementNi = { 5, //5    5
                                                 0.6807690,
                                                 0.2622310,
                                                 0.0113990,
                                                 0.0363450,
                                                 0.0092560 };
        /// <summary>
        /// Integer 1 row, stored as 1.0.
        /// </summary>
        readonly static double[] ElementNo = { 1, // 0
                                                 1 };
        /// <summary>
        /// Even split of 0.5 and 0.5.
        /// </summary>
        readonly static double[] ElementNp = { 2, //0
                                                 0.5,
                                                 0.5 };
        /// <summary>
        /// Three entries, 0.99757 + 0.00038 + 0.00205 = 1.0, so the leading 3 matches the three
        /// values listed.
        /// </summary>
        readonly static double[] ElementO = { 3,//  2,    2
                                               0.997570,
                                               0.000380,
                                               0.002050 };
        /// <summary>
        /// Seven abundances, 0.0002 + 0.0159 + 0.0196 + 0.1324 + 0.1615 + 0.2626 + 0.4078 = 1.0,
        /// each larger than the one before.
        /// </summary>
        readonly static double[] ElementOs = { 7,//  6,    7
                                                0.0002000,
                                                0.0159000,
                                                0.0196000,
                                                0.1324000,
                                                0.1615000,
                                                0.2626000,
                                                0.4078000};
        /// <summary>
        /// Like ElementI, a count of 2 with abundances 1.0 and 0.0.
        /// </summary>
        readonly static double[] ElementP = { 2,//  1,    2
                                                1.0,
                                                0.0 };
        /// <summary>
        /// Integer 1 row, stored as 1.0.
        /// </summary>
        readonly static double[] ElementPa = { 1, //  0
                                                 1 };
        /// <summary>
        /// 0.014 + 0.241 + 0.221 + 0.524 = 1.0.
        /// </summary>
        readonly static double[] ElementPb = { 4,//  4,    4
                                                 0.0140000,
                                                 0.2410000,
                                                 0.2210000,
                                                 0.5240000 };
        /// <summary>
        /// 0.0102 + 0.1114 + 0.2233 + 0.2733 + 0.2646 + 0.1172 = 1.0.
        /// </summary>
        readonly static double[] ElementPd = { 6,//  5,    6
                                                 0.0102000,
                                                 0.1114000,
                                                 0.2233000,
                                                 0.2733000,
                                                 0.2646000,
                                                 0.1172000 };
        /// <summary>
        /// Even split of 0.5 each.
        /// </summary>
        readonly static double[] ElementPm = { 2, //0
                                                 0.5,
                                                 0.5 };
        /// <summary>
        /// Even split of 0.5 each.
        /// </summary>
        readonly static double[] ElementPo = { 2,//  0
                                                 0.5,
                                                 0.5 };
        /// <summary>
        /// Single isotope, abundance 1.0.
        /// </summary>
        readonly static double[] ElementPr = { 1,//  1
                                                 1.0 };
        /// <summary>
        /// Six abundances, 0.00014 + 0.00782 + 0.32967 + 0.33832 + 0.25242 + 0.07163 = 1.0.
        /// </summary>
        readonly static double[] ElementPt = { 6,//  5,    6
                                                 0.0001400,
                                                 0.0078200,
                                                 0.3296700,
                                                 0.3383200,
                                                 0.2524200,
                                                 0.0716300 };
        /// <summary>
        /// Same six values as ElementCm, four of 0.16666667 and two of 0.16666666, summing to 1.0
        /// in decimal.
        /// </summary>
        readonly static double[] ElementPu = { 6,//  0
                                                 0.16666667,
                                                 0.16666667,
                                                 0.16666667,
                                                 0.16666667,
                                                 0.16666666,
                                                 0.16666666 };
        /// <summary>
        /// Four equal shares of 0.25, as in ElementCf.
        /// </summary>
        readonly static double[] ElementRa = { 4,//  0
                                                 0.25,
                                                 0.25,
                                                 0.25,
                                                 0.25 };
        /// <summary>
        /// 0.7217 + 0.2783 = 1.0.
        /// </summary>
        readonly static double[] ElementRb = { 2,//  2,    2
                                                 0.7217000,
                                                 0.2783000 };
        /// <summary>
        /// 0.374 + 0.626 = 1.0.
        /// </summary>
        readonly static double[] ElementRe = { 2, //2,    2
                                                 0.3740000,
                                                 0.6260000 };
        /// <summary>
        /// Integer 1 row, stored as 1.0.
        /// </summary>
        readonly static double[] ElementRf = { 1, //1,    0
                                                 1 };
        /// <summary>
        /// Single isotope at 1.0.
        /// </summary>
        readonly static double[] ElementRh = { 1, //2,    1,    1
                                                 1.0 };
        /// <summary>
        /// Three near-equal shares, 0.33333333 + 0.33333333 + 0.33333334 = 1.0, with the last
        /// rounded up so that the decimal total comes out exact.
        /// </summary>
        readonly static double[] ElementRn = { 3,//  0
                                                 0.33333333,
                                                 0.33333333,
                                                 0.33333334 };
        /// <summary>
        /// Seven abundances, with the sixth (0.3155) the largest.
        /// </summary>
        readonly static double[] ElementRu = { 7,//  5,    7
                                                 0.0554000,
                                                 0.0187000,
                                                 0.1276000,
                                                 0.1260000,
                                                 0.17059999,
                                                 0.3155000,
                                                 0.1862000 };
        /// <summary>
        /// 0.9493 + 0.0076 + 0.0429 + 0.0002 = 1.0 over four entries.
        /// </summary>
        readonly static double[] ElementS = { 4,//  3,    4
                                                 0.9493,
                                                 0.0076,
                                                 0.0429,
                                                 0.0002 };
        /// <summary>
        /// 0.5721 + 0.4279 = 1.0.
        /// </summary>
        readonly static double[] ElementSb = { 2,//  2,    2
                                                 0.5721,
                                                 0.4279 };
        /// <summary>
        /// Single isotope, abundance 1.0.
        /// </summary>
        readonly static double[] ElementSc = { 1, //1,    1
                                                 1.0 };
        /// <summary>
        /// 0.0089 + 0.0937 + 0.0763 + 0.2377 + 0.4961 + 0.0873 = 1.0.
        /// </summary>
        readonly static double[] ElementSe = { 6,//  5,    6
                                                 0.0089,
                                                 0.0937,
                                                 0.0763,
                                                 0.2377,
                                                 0.4961,
                                                 0.0873};
        /// <summary>
        /// Integer 1 row, stored as 1.0.
        /// </summary>
        readonly static double[] ElementSg = { 1,//  1
                                                 1 };
        /// <summary>
        /// 0.922297 + 0.0468315 + 0.0308715 = 1.0; the last two values carry seven decimal places.
        /// </summary>
        readonly static double[] ElementSi = { 3,//  3,    3
                                                 0.922297,
                                                 0.0468315,
                                                 0.0308715};
        /// <summary>
        /// Seven abundances, 0.0307 + 0.1499 + 0.1124 + 0.1382 + 0.0738 + 0.2675 + 0.2275 = 1.0.
        /// </summary>
        readonly static double[] ElementSm = { 7,//  6,    7
                                                 0.0307000,
                                                 0.1499000,
                                                 0.1124000,
                                                 0.1382000,
                                                 0.0738000,
                                                 0.2675000,
                                                 0.2275000 };
        /// <summary>
        /// The longest row here, with ten abundances: 0.0097 + 0.0066 + 0.0034 + 0.1454 + 0.0768 +
        /// 0.2422 + 0.0859 + 0.3258 + 0.0463 + 0.0579 = 1.0.
        /// </summary>
        readonly static double[] ElementSn = { 10,//  6,    10
                                                 0.0097000,
                                                 0.0066000,
                                                 0.0034000,
                                                 0.1454000,
                                                 0.0768000,
                                                 0.2422000,
                                                 0.0859000,
                                                 0.3258000,
                                                 0.0463000,
                                                 0.0579000 };
        /// <summary>
        /// 0.0056 + 0.0986 + 0.0700 + 0.8258 = 1.0.
        /// </summary>
        readonly static double[] ElementSr = { 4,//  4,    4
                                                 0.0056000,
                                                 0.0986000,
                                                 0.0700000,
                                                 0.8258000 };
        /// <summary>
        /// Single-entry row, placed third in Isotopes after ElementH and ElementD.
        /// </summary>
        readonly static double[] ElementT = { 1, //  0,   1
                                                 1.0 };
        /// <summary>
        /// 0.00012 + 0.99988 = 1.0.
        /// </summary>
        readonly static double[] ElementTa = { 2,//  2,    2
                                                 0.0001200,
                                                 0.9998800};
        /// <summary>
        /// Integer 1 row, stored as 1.0.
        /// </summary>
        readonly static double[] ElementTb = { 1, // 1
                                                 1 };
        /// <summary>
        /// Three equal entries of 0.33333333.
        /// </summary>
        readonly static double[] ElementTc = { 3,//  0
                                                 0.33333333,
                                                 0.33333333,
                                                 0.33333333 };
        /// <summary>
        /// Eight abundances, 0.0009 + 0.0255 + 0.0089 + 0.0474 + 0.0707 + 0.1884 + 0.3174 + 0.3408
        /// = 1.0.
        /// </summary>
        readonly static double[] ElementTe = { 8,//  6,    8
                                                 0.0009000,
                                                 0.0255000,
                                                 0.0089000,
                                                 0.0474000,
                                                 0.0707000,
                                                 0.1884000,
                                                 0.3174000,
                                                 0.3408000 };
        /// <summary>
        /// Count 2 with 0.0 first and 1.0 second, the reverse order of ElementI and ElementP.
        /// </summary>
        readonly static double[] ElementTh = { 2,//  0
                                                 0.0,
                                                 1.0 };
        /// <summary>
        /// 0.0825 + 0.0744 + 0.7372 + 0.0541 + 0.0518 = 1.0.
        /// </summary>
        readonly static double[] ElementTi = { 5,//  5,    5
                                                 0.0825,
                                                 0.0744,
                                                 0.7372,
                                                 0.0541,
                                                 0.0518};
        /// <summary>
        /// 0.29524 + 0.70476 = 1.0.
        /// </summary>
        readonly static double[] ElementTl = { 2,// 2,    2
                                                 0.29524,
                                                 0.70476 };
        /// <summary>
        /// Single isotope, abundance 1.0.
        /// </summary>
        readonly static double[] ElementTm = { 1,//  1
                                                 1.0 };
        /// <summary>
        /// Five entries, two of them zero: 0.0 + 0.000055 + 0.0072 + 0.0 + 0.992745 = 1.0, with
        /// both zeros still counted in the leading 5.
        /// </summary>
        readonly static double[] ElementU = { 5,//  5,    6
                                                0.000000,
                                                0.000055,
                                                0.007200,
                                                0.0,
                                                0.992745 };
        /// <summary>
        /// 0.0025 + 0.9975 = 1.0.
        /// </summary>
        readonly static double[] ElementV = { 2,// 2, 2
                                                 0.0025,
                                                 0.9975 };
        /// <summary>
        /// 0.0012 + 0.2650 + 0.1431 + 0.3064 + 0.2843 = 1.0.
        /// </summary>
        readonly static double[] ElementW = { 5,//  5,    5
                                                 0.0012,
                                                 0.2650,
                                                 0.1431,
                                                 0.3064,
                                                 0.2843 };
        /// <summary>
        /// Nine abundances, 0.0009 + 0.0009 + 0.0192 + 0.2644 + 0.0408 + 0.2118 + 0.2689 + 0.1044 +
        /// 0.0887 = 1.0.
        /// </summary>
        readonly static double[] ElementXe = { 9,//  6,    9
                                                 0.0009000,
                                                 0.0009000,
                                                 0.0192000,
                                                 0.2644000,
                                                 0.0408000,
                                                 0.2118000,
                                                 0.2689000,
                                                 0.1044000,
                                                 0.0887000 };
        /// <summary>
        /// Single isotope, abundance 1.0.
        /// </summary>
        readonly static double[] ElementY = { 1,//  1,    1
                                                 1.0 };
        /// <summary>
        /// 0.0013 + 0.0304 + 0.1428 + 0.2183 + 0.1613 + 0.3183 + 0.1276 = 1.0.
        /// </summary>
        readonly static double[] ElementYb = { 7, //7,    7
                                                 0.0013000,
                                                 0.0304000,
                                                 0.1428000,
                                                 0.2183000,
                                                 0.1613000,
                                                 0.3183000,
                                                 0.1276000 };
        /// <summary>
        /// 0.4863 + 0.2790 + 0.0410 + 0.1875 + 0.0062 = 1.0.
        /// </summary>
        readonly static double[] ElementZn = { 5,//4,    5
                                                 0.4863,
                                                 0.2790,
                                                 0.0410,
                                                 0.1875,
                                                 0.0062 };
        /// <summary>
        /// 0.5145 + 0.1122 + 0.1715 + 0.1738 + 0.0280 = 1.0.
        /// </summary>
        readonly static double[] ElementZr = { 5,//  5,    5
                                                 0.5145,
                                                 0.1122,
                                                 0.1715,
                                                 0.1738,
                                                 0.0280 };
        /// <summary>
        /// The row Isotopes uses for carbon. It has three entries: the first two sum to 0.989136445
        /// + 0.010863555 = 1.0, the third is zero, and the values are written to nine places
        /// instead of the shorter style of the other rows.
        /// </summary>
        readonly static double[] ProteinC = {3,
                                                0.989136445,
                                                0.010863555,
                                                0.00000000000000    };

        /// <summary>
        /// One average mass per element index, sized from the base class's StaticWeights so it
        /// lines up with the sorted tables. It starts as all zeros and is handed to
        /// CreateSortedIsotopeTable by the static constructor; reading StaticWeights here first
        /// runs the static initialization of StandardMasses.
        /// </summary>
        readonly static double[] AverageMassTable = new double[StaticWeights.Length];

        /// <summary>
        /// Row position is the element index: the static constructor walks indexes 0 to
        /// StaticWeights.Length - 1, passing this array with WeightList for each, and Abundances
        /// returns it unchanged, so inserting, dropping or reordering a row shifts the data of
        /// every later element. Static initializers run in textual order, so this declaration must
        /// stay below the Element arrays and ProteinC; placed above them, it would capture nulls.
        /// </summary>
        readonly static double[][] Isotopes = new[]{
                                                          ElementH,   //Hydrogen
                                                          ElementD,   //Deuterium
                                                          ElementT,   //Tritium
                                                          ElementHe,  //Helium
                                                          ElementLi,  //Lithium

                                                          ElementBe,  //Beryllium
                                                          ElementB,   //Boron
                                                          ProteinC,    //Carbon - special case
                                                          ElementN,   //Nitrogen
                                                          ElementO,   //Oxygen
                                                          ElementF,   //Fluorine
                                                          ElementNe,  //Neon
                                                          ElementNa,  //Sodium

                                                          ElementMg,  //Magnesium
                                                          ElementAl,  //Aluminium
                                                          ElementSi,  //Silicon
                                                          ElementP,   //Phosphorus
                                                          ElementS,   //Sulphur
                                                          ElementCl,  //Chlorine
                                                          ElementAr,  //Argon

                                                          ElementK,   //Potassium

                                                          ElementCa,  //Calcium
                                                                      //first transition metals
                                                          ElementSc,  //Scandium
                                                          ElementTi,  //Titanium
                                                          ElementV,   //Vanadium
                                                          ElementCr,  //Chromium
                                                          ElementMn,  //Manganese
                                                          ElementFe,  //Iron
                                                          ElementCo,  //Cobalt
                                                          ElementNi,  //Nickel
                                                          ElementCu,  //Copper

                                                          ElementZn,  //Zinc
                                                          ElementGa,  //Gallium
                                                          ElementGe,  //Germanium
                                                          ElementAs,  //Arsenic
                                                          ElementSe,  //Selenium
                                                          ElementBr,  //Bromine
                                                          ElementKr,  //Krypton
                                                          ElementRb,  //Rubidium
                                                          ElementSr,  //Strontium
                                                          ElementY,   //Yttrium
                                                          ElementZr,  //Zirconium

                                                          ElementNb,  //Niobium
                                                          ElementMo,  //Molybdenum
                                                          ElementTc,  //Technetium
                                                          ElementRu,  //Ruthenium
                                                          ElementRh,  //Rhodium
                                                          ElementPd,  //Palladium
                                                          ElementAg,  //Silver
                                                          ElementCd,  //Cadmium
                                                          ElementIn,  //Indium
                                                          ElementSn,  //Tin
                                                          ElementSb,  //Antimony
                                                          ElementTe,  //Tellurium
                                                          ElementI,   //Iodine

                                                          ElementXe,  //Xenon
                                                          ElementCs,  //Caesium
                                                          ElementBa,  //Barium
                                                          ElementLa,  //Lanthanum
                                                                      //Lanthanides
                                                          ElementCe,  //Cerium
                                                          ElementPr,  //Praseodymium
                                                          ElementNd,  //Neodymium
                                                          ElementPm,  //Promethium
                                                          ElementSm,  //Samarium
                                                          ElementEu,  //Europium
                                                          ElementGd,  //Gadolinium
                                                          ElementTb,  //Terbium
                                                          ElementDy,  //Dysprosium
                                                          ElementHo,  //Holmium
                                                          ElementEr,  //Erbium
                                                          ElementTm,  //Thulium
                                                          ElementYb,  //Ytterbium
                                                          ElementLu,  //Lutetium

                                                          ElementHf,  //Hafnium
                                                          ElementTa,  //Tantalum
                                                          ElementW,    //Tungsten
                                                          ElementRe,  //Rhenium
                                                          ElementOs,  //Osmium
                                                          ElementIr,  //Iridium
                                                          ElementPt,  //Platinum
                                                          ElementAu,  //Gold
                                                          ElementHg,  //Mercury

                                                          ElementTl,  //Thallium
                                                          ElementPb,  //Lead
                                                          ElementBi,  //Bismuth
                                                          ElementPo,  //Polonium
                                                          ElementAt,  //Astatine
                                                          ElementRn,  //Radon
                                                          ElementFr,  //Francium
                                                          ElementRa,  //Radium
                                                          ElementAc,  //Actinium
                                                          ElementTh,  //Thorium
                                                          ElementPa,  //Protoactinium

                                                          ElementU,   //Uranium
                                                          ElementNp,  //Neptunium
                                                          ElementPu,  //Plutonium
                                                          ElementAm,  //Americium
                                                          ElementCm,  //Curium
                                                          ElementBk,  //Berkelium
                                                          ElementCf,  //Californium
                                                          ElementEs,  //Einsteinium
                                                          ElementFm,  //Fermium
                                                          ElementMd,  //Mendelevium
                                                          ElementNo,  //Nobelium
                                                          ElementLr,  //Lawrencium
                                                          ElementRf,  //Rutherfordium
                                                          ElementDb,  //Dubnium
                                                          ElementSg,  //Seaborganium
                                                          ElementBh,  //Bohrium
                                                          ElementHs,  //Hassium
                                                          ElementMt  //Meitnerium
            };

        /// <summary>
        /// Sorted masses per element. Each row starts null and is passed to
        /// CreateSortedIsotopeTable during static construction, and SortedMasses returns this set
        /// when PermitZeroAbundanceIsotopes is false.
        /// </summary>
        readonly static double[][] SortedMassTable = new double[StaticWeights.Length][];
        /// <summary>
        /// Sorted abundances, kept row for row with SortedMassTable. SortedIsotopeAbundances
        /// returns this set when PermitZeroAbundanceIsotopes is false, and the static constructor
        /// tests its slot 0 before filling.
        /// </summary>
        readonly static double[][] SortedAbundances = new double[StaticWeights.Length][];

        #endregion

        /// <summary>
        /// Second set of sorted abundances, returned instead of SortedAbundances when
        /// PermitZeroAbundanceIsotopes is true; it is handed to the same per-element call in the
        /// static constructor.
        /// </summary>
        static double[][] _sortedAbundancesWithZeros = new double[StaticWeights.Length][];
        /// <summary>
        /// Mass counterpart of _sortedAbundancesWithZeros, returned by SortedMasses when
        /// PermitZeroAbundanceIsotopes is true.
        /// </summary>
        static double[][] _sortedMassesWithZeros = new double[StaticWeights.Length][];

        /// <summary>
        /// Runs once, before the first instance is created or any static member is touched, so
        /// every instance finds the tables already built; all the static field initializers above
        /// have run by the time this body starts.
        /// </summary>
        static ProteinElements()
        {
            // Runs the base StandardMasses setup step ahead of the per-element loop, so whatever
            // it prepares exists before CreateSortedIsotopeTable is called.
            StandardMasses.FillStandardSingleCharacterFastLookup();

            // The if has no braces, so the whole for loop is its body. Slot 0 of the freshly
            // allocated SortedAbundances is still null at this point, so the loop runs on first
            // construction, and the test only skips it if slot 0 was already set.
            if (SortedAbundances[0] == null)
            for (int etElem = 0; etElem < SortedAbundances.Length; ++etElem)
            {
                // Each call gets the element index, the raw Isotopes rows, WeightList and every
                // output table. Readonly fixes only the array references, not their contents, so
                // the callee can write row etElem of each table in place.
                CreateSortedIsotopeTable(etElem, Isotopes, AverageMassTable, SortedAbundances, SortedMassTable, _sortedAbundancesWithZeros, _sortedMassesWithZeros, WeightList);
            }
        }

        /// <summary>
        /// Returns the static Isotopes array itself, not a copy, so every instance sees the same
        /// rows, and a write through this property changes them for all instances.
        /// </summary>
        public override double[][] Abundances => Isotopes;

        /// <summary>
        /// Returns the shared average-mass table, with one entry per element index, as left by
        /// static construction.
        /// </summary>
        public override double[] AverageMasses => AverageMassTable;

        /// <summary>
        /// Chosen on each call from PermitZeroAbundanceIsotopes, so the same instance can return
        /// different tables if that setting changes between calls.
        /// </summary>
        public override double[][] SortedMasses => PermitZeroAbundanceIsotopes ? _sortedMassesWithZeros : SortedMassTable;

        /// <summary>
        ///  The sorted tables of masses and abundances are created at static initialization time
        /// </summary>
        public override int SortedIsotopeAbundances(int elementIndex, out double[] isotopeMasses, out double[] isotopeAbundances)
        {
            // Masses come from SortedMasses, which already applies the PermitZeroAbundanceIsotopes
            // choice.
            isotopeMasses = SortedMasses[elementIndex];
            // Makes the same choice for abundances, so both out arrays come from the same table
            // set for this element.
            isotopeAbundances = PermitZeroAbundanceIsotopes ? _sortedAbundancesWithZeros[elementIndex] : SortedAbundances[elementIndex];
            // The returned count is the length of the mass row; the abundance row is not measured
            // separately.
            return isotopeMasses.Length;
        }
    }
}
