/*
 * Supplies per-element isotope abundance rows and builds, once when the type is loaded, the sorted
 * mass and abundance tables that it then serves to callers. Each MeasureX row holds an isotope
 * count followed by that many abundance fractions. Measured stacks the rows so that a row's
 * position is the element index used by every per-index table sized from StaticWeights.Length. The
 * static constructor fills the single-character lookup first, then calls CreateSortedIsotopeTable
 * for each index to fill the average-mass array and the four sorted jagged arrays. Reads go
 * through SortedMasses and SortedIsotopeAbundances, which pick between two table sets according to
 * PermitZeroAbundanceIsotopes.
 */
using System;

namespace BrimerelFisher.CommonCore.Element
{
	/// <summary>
	/// Derived class that implements Custom Elements according to Measured Values
	/// </summary>
	[Serializable]
	public class MeasuredElements : StandardMasses
	{
		#region PreMeasured Data

		/// <summary>
		/// Row layout: entry 0 is the number of fractions that follow, stored as a double, and the
		/// rest are the fractions in isotope order. Here 3.0 is followed by three values:
		/// 0.99984426 + 0.00015574 + 0.0 = 1.0. A 0.0 entry keeps an isotope slot that has no
		/// abundance. When editing a row, keep the leading count equal to the number of values
		/// after it.
		/// </summary>
		private static readonly double[] MeasureH = { 3.0, 0.99984426, 0.00015574, 0.0 };
		/// <summary>
		/// D and T each form a single-isotope row at full abundance. They take positions 1 and 2 in
		/// Measured, directly after H, so every later element's index is shifted by these two rows.
		/// </summary>
		private static readonly double[] MeasureD = { 1.0, 1.0 };
		private static readonly double[] MeasureT = { 1.0, 1.0 };

		private static readonly double[] MeasureHe = { 2.0, 1.343E-06, 0.999998657 };
		private static readonly double[] MeasureLi = { 2.0, 0.07589, 0.92411 };
		private static readonly double[] MeasureBe = { 1.0, 1.0 };
		private static readonly double[] MeasureB = { 2.0, 0.1982, 0.8018 };
		private static readonly double[] MeasureC = { 3.0, 0.988922, 0.011078, 0.0 };
		private static readonly double[] MeasureN = { 2.0, 0.996337, 0.003663 };
		private static readonly double[] MeasureO = { 3.0, 0.997628, 0.000372, 0.0020004 };
		private static readonly double[] MeasureF = { 1.0, 1.0 };
		private static readonly double[] MeasureNe = { 3.0, 0.904838, 0.002696, 0.092465 };
		private static readonly double[] MeasureNa = { 1.0, 1.0 };
		private static readonly double[] MeasureMg = { 3.0, 0.78992, 0.10003, 0.11005 };
		private static readonly double[] MeasureAl = { 1.0, 1.0 };

		private static readonly double[] MeasureSi = { 3.0, 0.9222968, 0.0468316, 0.0308716 };
		/// <summary>
		/// The count is 2 even though the second isotope's fraction is 0.0, so the zero slot still
		/// counts toward the row length.
		/// </summary>
		private static readonly double[] MeasureP = { 2.0, 1.0, 0.0 };
		private static readonly double[] MeasureS = { 4.0, 0.95018, 0.0075, 0.04215, 0.00017 };
		private static readonly double[] MeasureCl = { 2.0, 0.75771, 0.24229 };

		private static readonly double[] MeasureAr = { 3.0, 0.003365, 0.000632, 0.996003 };
		private static readonly double[] MeasureK = { 3.0, 0.9325811, 0.00011672, 0.0673022 };
		private static readonly double[] MeasureCa = { 6.0, 0.96941, 0.00647, 0.00135, 0.02086, 0.00004, 0.00187 };

		private static readonly double[] MeasureSc = { 1.0, 1.0 };
		private static readonly double[] MeasureTi = { 5.0, 0.08249, 0.07437, 0.7372, 0.05409, 0.05185 };
		private static readonly double[] MeasureV = { 2.0, 0.002497, 0.997503 };
		private static readonly double[] MeasureCr = { 4.0, 0.043452, 0.837895, 0.095006, 0.023647 };
		private static readonly double[] MeasureMn = { 1.0, 1.0 };
		private static readonly double[] MeasureFe = { 4.0, 0.05845, 0.91754, 0.021191, 0.002819 };
		private static readonly double[] MeasureCo = { 1.0, 1.0 };
		private static readonly double[] MeasureNi = { 5.0, 0.680769, 0.262231, 0.011399, 0.036345, 0.009256 };
		private static readonly double[] MeasureCu = { 2.0, 0.69174, 0.30826 };
		private static readonly double[] MeasureZn = { 5.0, 0.48630, 0.27900, 0.04100, 0.18750, 0.00620 };

		private static readonly double[] MeasureGa = { 2.0, 0.601079, 0.398921 };
		private static readonly double[] MeasureGe = { 5.0, 0.21234, 0.27662, 0.07717, 0.35943, 0.07444 };
		private static readonly double[] MeasureAs = { 1.0, 1.0 };
		private static readonly double[] MeasureSe = { 6.0, 0.00889, 0.09366, 0.07635, 0.23772, 0.49607, 0.08731 };
		private static readonly double[] MeasureBr = { 2.0, 0.50686, 0.49314 };
		private static readonly double[] MeasureKr = { 6.0, 0.0035351, 0.0228086, 0.1158304, 0.1149533, 0.569889, 0.1729835 };

		private static readonly double[] MeasureRb = { 2.0, 0.721654, 0.278346 };
		private static readonly double[] MeasureSr = { 4.0, 0.005574, 0.098566, 0.070015, 0.825845 };
		private static readonly double[] MeasureY = { 1.0, 1.0 };
		private static readonly double[] MeasureZr = { 5.0, 0.51452, 0.11223, 0.17146, 0.17380, 0.02799 };
		private static readonly double[] MeasureNb = { 1.0, 1.0 };
		private static readonly double[] MeasureMo = { 7.0, 0.148362, 0.092466, 0.159201, 0.166756, 0.095551, 0.241329, 0.096335 };

		/// <summary>
		/// The three equal thirds sum to 0.99999999. Rn below instead rounds its last share up to
		/// 0.33333334, so that its row sums to exactly 1.0.
		/// </summary>
		private static readonly double[] MeasureTc = { 3.0, 0.33333333, 0.33333333, 0.33333333 };
		private static readonly double[] MeasureRu = { 7.0, 0.055420, 0.018688, 0.127579, 0.125985, 0.17060, 0.315519, 0.18621 };
		private static readonly double[] MeasureRh = { 1.0, 1.0 };
		private static readonly double[] MeasurePd = { 6.0, 0.01020, 0.11140, 0.22330, 0.27330, 0.26460, 0.11720 };
		private static readonly double[] MeasureAg = { 2.0, 0.518392, 0.481608 };
		private static readonly double[] MeasureCd = { 8.0, 0.01250, 0.00890, 0.12490, 0.12800, 0.24130, 0.12220, 0.28730, 0.07490 };

		private static readonly double[] MeasureIn = { 2.0, 0.04288, 0.95712 };
		private static readonly double[] MeasureSn = { 10.0, 0.00973, 0.00659, 0.00339, 0.14536, 0.07676, 0.24223, 0.08585, 0.32593, 0.04629, 0.05789 };
		private static readonly double[] MeasureSb = { 2.0, 0.57213, 0.42787 };
		private static readonly double[] MeasureTe = { 8.0, 0.00096, 0.02603, 0.00908, 0.04816, 0.07139, 0.18952, 0.31687, 0.33799 };
		private static readonly double[] MeasureI = { 2.0, 1.0, 0.0 };
		private static readonly double[] MeasureXe = { 9.0, 0.0008913, 0.0008880, 0.0191732, 0.2643964, 0.0408271, 0.2117961, 0.2689157, 0.1044232, 0.0886890 };

		private static readonly double[] MeasureCs = { 1.0, 1.0 };
		private static readonly double[] MeasureBa = { 7.0, 0.001058, 0.001012, 0.02417, 0.06592, 0.07853, 0.11232, 0.71699 };
		private static readonly double[] MeasureLa = { 2.0, 0.0009017, 0.9990983 };
		private static readonly double[] MeasureCe = { 4.0, 0.00186, 0.00251, 0.88449, 0.11114 };
		private static readonly double[] MeasurePr = { 1.0, 1.0 };
		private static readonly double[] MeasureNd = { 7.0, 0.27160, 0.12180, 0.23830, 0.08300, 0.17170, 0.05740, 0.05620 };

		private static readonly double[] MeasurePm = { 2.0, 0.5, 0.5 };
		private static readonly double[] MeasureSm = { 7.0, 0.030734, 0.149934, 0.112406, 0.138189, 0.073796, 0.267421, 0.227520 };
		private static readonly double[] MeasureEu = { 2.0, 0.478100, 0.521900 };
		private static readonly double[] MeasureGd = { 7.0, 0.002029, 0.021809, 0.147998, 0.204664, 0.156518, 0.248347, 0.218635 };
		private static readonly double[] MeasureTb = { 1.0, 1.0 };
		private static readonly double[] MeasureDy = { 7.0, 0.00056, 0.00096, 0.02340, 0.18910, 0.25510, 0.24900, 0.28190 };

		private static readonly double[] MeasureHo = { 1.0, 1.0 };
		private static readonly double[] MeasureEr = { 6.0, 0.00137, 0.01609, 0.33610, 0.22930, 0.26790, 0.14930 };
		private static readonly double[] MeasureTm = { 1.0, 1.0 };
		private static readonly double[] MeasureYb = { 7.0, 0.00127, 0.03040, 0.14280, 0.21830, 0.16130, 0.31830, 0.12760 };
		private static readonly double[] MeasureLu = { 2.0, 0.97416, 0.02584 };
		private static readonly double[] MeasureHf = { 6.0, 0.00162, 0.052604, 0.185953, 0.272811, 0.13621, 0.350802 };

		private static readonly double[] MeasureTa = { 2.0, 0.000123, 0.999877 };
		private static readonly double[] MeasureW = { 5.0, 0.001198, 0.264985, 0.143136, 0.306422, 0.284259 };
		private static readonly double[] MeasureRe = { 2.0, 0.37398, 0.62602 };
		private static readonly double[] MeasureOs = { 7.0, 0.000197, 0.015859, 0.019644, 0.132434, 0.161466, 0.262584, 0.407815 };
		private static readonly double[] MeasureIr = { 2.0, 0.37272, 0.62728 };
		private static readonly double[] MeasurePt = { 6.0, 0.00013634, 0.00782659, 0.32967, 0.33831557, 0.2524166, 0.07163490 };

		private static readonly double[] MeasureAu = { 1.0, 1.0 };
		private static readonly double[] MeasureHg = { 7.0, 0.0015344, 0.09968, 0.16873, 0.23096, 0.13181, 0.29863, 0.06865 };
		private static readonly double[] MeasureTl = { 2.0, 0.29524, 0.70476 };
		private static readonly double[] MeasurePb = { 4.0, 0.014245, 0.241447, 0.220827, 0.523481 };
		private static readonly double[] MeasureBi = { 1.0, 1.0 };
		private static readonly double[] MeasurePo = { 2.0, 0.5, 0.5 };
		private static readonly double[] MeasureAt = { 2.0, 0.5, 0.5 };
		private static readonly double[] MeasureRn = { 3.0, 0.33333333, 0.33333333, 0.33333334 };
		private static readonly double[] MeasureFr = { 1.0, 1.0 };

		private static readonly double[] MeasureRa = { 4.0, 0.25, 0.25, 0.25, 0.25 };
		private static readonly double[] MeasureAc = { 1.0, 1.0 };
		private static readonly double[] MeasureTh = { 2.0, 0.0, 1.0 };
		private static readonly double[] MeasurePa = { 1.0, 1.0 };
		/// <summary>
		/// Five slots, two of them 0.0. Only 0.0000548 + 0.0072 + 0.992745 carry abundance, and
		/// they sum to 0.9999998.
		/// </summary>
		private static readonly double[] MeasureU = { 5.0, 0.0, 0.0000548, 0.0072, 0.0, 0.992745 };
		private static readonly double[] MeasureNp = { 2.0, 0.5, 0.5 };

		/// <summary>
		/// Six equal shares, rounded so that 4 × 0.16666667 + 2 × 0.16666666 = 0.66666668 +
		/// 0.33333332 = 1.0 exactly. Cm repeats this pattern.
		/// </summary>
		private static readonly double[] MeasurePu = { 6.0, 0.16666667, 0.16666667, 0.16666667, 0.16666667, 0.16666666, 0.16666666 };
		private static readonly double[] MeasureAm = { 2.0, 0.5, 0.5 };
		private static readonly double[] MeasureCm = { 6.0, 0.16666667, 0.16666667, 0.16666667, 0.16666667, 0.16666666, 0.16666666 };
		private static readonly double[] MeasureBk = { 2.0, 0.5, 0.5 };
		private static readonly double[] MeasureCf = { 4.0, 0.25, 0.25, 0.25, 0.25 };
		private static readonly double[] MeasureEs = { 1.0, 1.0 };
		private static readonly double[] MeasureFm = { 1.0, 1.0 };
		private static readonly double[] MeasureMd = { 2.0, 0.5, 0.5 };
		private static readonly double[] MeasureNo = { 1.0, 1.0 };
		private static readonly double[] MeasureLr = { 1.0, 1.0 };

		private static readonly double[] MeasureRf = { 1.0, 1.0 };
		private static readonly double[] MeasureDb = { 1.0, 1.0 };
		private static readonly double[] MeasureSg = { 1.0, 1.0 };
		private static readonly double[] MeasureBh = { 1.0, 1.0 };
		private static readonly double[] MeasureHs = { 1.0, 1.0 };
		private static readonly double[] MeasureMt = { 1.0, 1.0 };

		/// <summary>
		/// 111 rows in element-index order: H is 0, D is 1, T is 2, He is 3, and so on through Mt
		/// at 110. Inserting or reordering a row changes the index of every element after it.
		/// Abundances returns this same array instance, leading counts included.
		/// </summary>
		private static readonly double[][] Measured =
		{
			MeasureH, MeasureD, MeasureT,
			MeasureHe, MeasureLi, MeasureBe,
			MeasureB, MeasureC, MeasureN,
			MeasureO, MeasureF, MeasureNe,
			MeasureNa, MeasureMg, MeasureAl,
			MeasureSi, MeasureP, MeasureS,
			MeasureCl, MeasureAr, MeasureK,
			MeasureCa, MeasureSc, MeasureTi,
			MeasureV, MeasureCr, MeasureMn,
			MeasureFe, MeasureCo,
			MeasureNi, MeasureCu, MeasureZn,
			MeasureGa, MeasureGe, MeasureAs,
			MeasureSe, MeasureBr, MeasureKr,
			MeasureRb, MeasureSr, MeasureY,
			MeasureZr, MeasureNb, MeasureMo,
			MeasureTc, MeasureRu, MeasureRh,
			MeasurePd, MeasureAg, MeasureCd,
			MeasureIn, MeasureSn, MeasureSb,
			MeasureTe, MeasureI, MeasureXe,
			MeasureCs, MeasureBa, MeasureLa,
			MeasureCe, MeasurePr, MeasureNd,
			MeasurePm, MeasureSm, MeasureEu,
			MeasureGd, MeasureTb, MeasureDy,
			MeasureHo, MeasureEr, MeasureTm,
			MeasureYb, MeasureLu, MeasureHf,
			MeasureTa, MeasureW, MeasureRe,
			MeasureOs, MeasureIr, MeasurePt,
			MeasureAu, MeasureHg, MeasureTl,
			MeasurePb, MeasureBi, MeasurePo,
			MeasureAt, MeasureRn, MeasureFr,
			MeasureRa, MeasureAc, MeasureTh,
			MeasurePa, MeasureU, MeasureNp,
			MeasurePu, MeasureAm, MeasureCm,
			MeasureBk, MeasureCf, MeasureEs,
			MeasureFm, MeasureMd, MeasureNo,
			MeasureLr,
			MeasureRf, MeasureDb, MeasureSg,
			MeasureBh, MeasureHs, MeasureMt
		};
		#endregion PreMeasured Data

		/// <summary>
		/// One slot per StaticWeights entry. Every slot is null until the static constructor fills
		/// it. Slot 0 also serves as the test for whether the tables have already been built.
		/// </summary>
		private static readonly double[][] SortedAbundances = new double[StaticWeights.Length][];

		/// <summary>
		/// Return the set of unique isotope Abundances for the element
		/// </summary>
		/// <returns>double[][] of the set of isotope Abundances for the element</returns>
		public override double[][] Abundances => Measured;

		/// <summary>
		/// Element Mass Weighted Average array. This is the base of the mass at index. 
		/// </summary>
		private static readonly double[] _averageMasses = new double[StaticWeights.Length];

		/// <summary>
		/// The per-index sorted mass arrays, served when PermitZeroAbundanceIsotopes is false. The
		/// two WithZeros arrays below are served when the flag is true.
		/// </summary>
		private static readonly double[][] _sortedMasses = new double[StaticWeights.Length][];
		private static readonly double[][] _sortedAbundancesWithZeros = new double[StaticWeights.Length][];
		private static readonly double[][] _sortedMassesWithZeros = new double[StaticWeights.Length][];

		public override int SortedIsotopeAbundances(int index, out double[] isotopeMasses, out double[] isotopeAbundances)
		{
			// The count comes from SortedMasses, which reads the same flag as the abundance choice
			// below, so the mass and abundance arrays are taken from the same table set.
			int NIsotopes = SortedMasses[index].Length;
			// The out arrays are the shared static instances, not copies. Writing into them
			// changes the tables for every caller and every instance of this type.
			isotopeMasses = SortedMasses[index];
			isotopeAbundances = PermitZeroAbundanceIsotopes ? _sortedAbundancesWithZeros[index] : SortedAbundances[index];
			return NIsotopes;
		}

		/// <summary>
		/// PermitZeroAbundanceIsotopes is read on each access, so changing it switches which jagged
		/// array later calls see. The arrays themselves are not rebuilt.
		/// </summary>
		public override double[][] SortedMasses => PermitZeroAbundanceIsotopes ? _sortedMassesWithZeros : _sortedMasses;

		/// <summary>
		/// Holds one mass-weighted average per element index, filled by CreateSortedIsotopeTable in
		/// the static constructor.
		/// </summary>
		public override double[] AverageMasses => _averageMasses;

		static MeasuredElements()
		{
			// This runs before any sorted table is built, so it comes first even when the tables
			// are skipped.
			FillStandardSingleCharacterFastLookup();

			// If slot 0 is already non-null, the whole build loop is skipped. This assumes that
			// whenever slot 0 is filled, all later slots were filled with it.
			if (SortedAbundances[0] == null)
			{
				// The loop bound is SortedAbundances.Length, which equals StaticWeights.Length, so
				// Measured needs a row for every index up to that length.
				for (int i = 0; i < SortedAbundances.Length; i++)
				{
					// Each call receives index i, the raw Measured rows, WeightList, and the
					// average and sorted output arrays. It writes entry i of _averageMasses,
					// SortedAbundances, _sortedMasses, _sortedAbundancesWithZeros and
					// _sortedMassesWithZeros.
					CreateSortedIsotopeTable(i, Measured, _averageMasses, SortedAbundances, _sortedMasses, _sortedAbundancesWithZeros, _sortedMassesWithZeros, WeightList);
				}
			}
		}
	}
}
