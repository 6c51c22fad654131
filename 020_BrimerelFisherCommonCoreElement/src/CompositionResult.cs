using System;
using System.Collections.Generic;
using System.Linq;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.FilterEnums;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Holds the results of a single composition query.
    /// </summary>
    [Serializable]
	public class CompositionResult : IExecute
	{
        /// <summary>
        /// Creates an empty instance of the class.
        /// </summary>
        public CompositionResult()
        {
            // Starts empty rather than null, so a result that never runs formula generation still
            // yields a usable string.
            Formula = string.Empty;
        }
		private string _formula;
		/// <summary>
		/// The elemental formula of the compound.
		/// </summary>
		public string Formula {
		get {
			return _formula;
		}
		set {
			_formula = value;
		}
		}
        private double _mass;
		/// <summary>
		/// The exact mass of the compound.
		/// </summary>
		public double Mass {
		get {
			return _mass;
		}
		set {
			_mass = value;
		}
		}
		private double _rdbEquivalents;
		/// <summary>
		/// The RDB equivalents of the compound.
		/// </summary>
		public double RDBEquivalents {
		get {
			return _rdbEquivalents;
		}
		set {
			_rdbEquivalents = value;
		}
		}
		private double _deltaMass;
		/// <summary>
		/// The difference between the requested mass and the compound mass.
		/// </summary>
		public double DeltaMass {
		get {
			return _deltaMass;
		}
		set {
			_deltaMass = value;
		}
		}

        private double _patternFit;
        /// <summary>
        /// A comparison metric between the calculated isotope pattern and the entered pattern.
        /// </summary>
        public double PatternFit
        {
            get { return _patternFit; }
            set { _patternFit = value; }
        }

        private double _combinedFit;
        /// <summary>
        /// A metric used when trying to attempt to determine a results between a number of options.
        /// </summary>
        public double CombinedFit
        {
            get { return _combinedFit; }
            set { _combinedFit = value; }
        }

        private double _spectralDistance;
        /// <summary>
        /// A similarity between the MS spectrum and MSn spectrum when a list of MSn product ion masses were given.
        /// </summary>
        public double SpectralDistance
        {
            get { return _spectralDistance; }
            set { _spectralDistance = value; }
        }
        /// <summary>
        /// The metric by which the results are ordered.
        /// </summary>
        public double SpectralFit { get; set; }

        /// <summary>
        /// The number of matched peaks detected in the MS/MS.
        /// </summary>
		public int MatchedWithNoPenalty { get; set; }
        /// <summary>
        /// The number of mismatched peaks detected in the MS/MS.
        /// </summary>
        public int MatchedWithPenalty { get; set; }
        /// <summary>
        /// The mass deviation in Daltons between the composition query and this result.
        /// </summary>
		public double AbsDeltaMass { get; set; }
        /// <summary>
        /// The number of isotope occurrences that correspond to the isotopes in the isotope pattern.
        /// </summary>
		public int[] IsotopeCounts { get; set; }
        /// <summary>
        /// The isotopic structures that are used to write the formula string.
        /// </summary>
		internal List<Isotope> IsotopeData { get; set; }

        /// <summary>
        /// Retrieves the mass deviation between the composition query and this result in the requested units.
        /// </summary>
        /// <param name="mode"></param>
		public double MassDeviation(ToleranceMode mode)
        {
            switch (mode)
            {
                case ToleranceMode.Mmu:
                    // Daltons to milli mass units, e.g. 0.0025 Da gives 2.5 mmu.
                    return DeltaMass * 1000;
                case ToleranceMode.Ppm:
                    // Parts per million relative to the requested mass: DeltaMass plus Mass
                    // recovers the target, e.g. delta 0.001 at target 500 gives 2 ppm.
                    return DeltaMass * 1000000 / (DeltaMass + Mass);
                default:
                    return DeltaMass;
            }
        }

        private double _msCoverage;
        /// <summary>
        /// The metric used to indicate the MS isotope pattern coverage of the pattern and rdb parameters.
        /// </summary>
        public double MsCoverage
        {
            get { return _msCoverage; }
            set { _msCoverage = value; }
        }

        private double _patternCoverage;
        /// <summary>
        /// The metric used to indicate the isotope pattern coverage of the pattern and rdb parameters.
        /// </summary>
        public double PatternCoverage
        {
            get { return _patternCoverage; }
            set { _patternCoverage = value; }
        }

        private double _msMsCoverage;
        /// <summary>
        /// The metric used to indicate the MS/MS coverage of the pattern and rdb parameters.
        /// </summary>
        public double MsMsCoverage
        {
            get { return _msMsCoverage; }
            set { _msMsCoverage = value; }
        }

        private double _msMsShiftMeasure;
        /// <summary>
        /// A shift measure of the MS/MS peaks and the results.
        /// </summary>
        public double MsMsShiftMeasure
        {
            get { return _msMsShiftMeasure; }
            set { _msMsShiftMeasure = value; }
        }

        private int _msMsMatchedPeaks;
        /// <summary>
        /// The number of masses in the MSn spectrum that match product ions from this result.
        /// </summary>

        public int MsMsMatchedPeaks
        {
            get { return _msMsMatchedPeaks; }
            set { _msMsMatchedPeaks = value; }
        }

        private List<MsMsFormula.FormulaOuts> _msMsMatchedFragments;
        /// <summary>
        /// The list of all product ions that formed this result.
        /// </summary>
        public List<MsMsFormula.FormulaOuts> MsMsMatchedFragments
        {
            get { return _msMsMatchedFragments; }
            set { _msMsMatchedFragments = value; }
        }
        private double _combinedScore;
        /// <summary>
        /// The current score object for the result.
        /// </summary>
        public double CombinedScore
        {
            get { return _combinedScore; }
            set { _combinedScore = value; }
        }

        private int _rank;
        /// <summary>
        /// The rank of this result, 1 is best.
        /// </summary>
        public int Rank
        {
            get { return _rank; }
            set { _rank = value; }
        }
		/// <summary>
		/// Produces the elemental formula from the isotope counts.
		/// </summary>
		internal void MakeAsciiFormula(List<Isotope> outputOrderIsoArray)
		{
			// Scratch space for the decimal digits of one count, collected least significant
			// first.
			char[] digits = new char[30];
            int count = outputOrderIsoArray.Count;
			// Sized at twenty characters per isotope to hold a nominal mass prefix, symbol and
			// count; longer entries would overrun the buffer.
			char[] array = new char[count * 20];
			int position = 0;
            for (int i = 0; i < count; i++)
			{
				int atomCount = IsotopeCounts[i];
				// Isotopes with a zero count are left out of the formula entirely.
				if (atomCount != 0)
				{
					Isotope isotope = outputOrderIsoArray[i];
                    string symbol = isotope.Symbol;
					// A nominal mass prefix distinguishes a specific isotope from the element, for
					// example a labelled carbon written before its symbol.
					if (isotope.HasNominalMassString)
					{
                        string nominal = isotope.NominalMassString;
						for (int j = 0; j < nominal.Length; j++)
						{
							array[position++] = nominal[j];
						}
					}
					for (int j = 0; j < symbol.Length; j++)
					{
						array[position++] = symbol[j];
					}
					int digitCount = 0;
					do
					{
						// Digits are stored as raw values 0 to 9 and turned into characters when
						// copied out.
						digits[digitCount++] = (char)(atomCount % 10);
						int quotient = atomCount / 10;
						atomCount = quotient;
					}
					while (atomCount != 0);
					for (int j = 0; j < digitCount; j++)
					{
						// Writes the digits back to front so the most significant comes first;
						// adding 48 maps 0 to 9 onto the characters '0' to '9'. A count of 12 is
						// stored as 2,1 and written "12".
						array[position + digitCount - 1 - j] = (char)(digits[j] + 48);
					}
					// The count is always written, including 1, so "C1" rather than "C".
					position += digitCount;
				}
			}
			Formula = new string(array, 0, position);
		}
        /// <summary>
        /// Produces the elemental formula from the isotope counts. Handles negative values.
        /// </summary>
        internal void MakeAsciiFormulaWithNegativeValues(List<Isotope> outputOrderIsoArray)
        {
            int currentIndex = 0;
            char[] number = new char[30];
            int length = outputOrderIsoArray.Count;
            char[] buffer = new char[length * 20];
            void AppendIsotope(int i)
            {
                int count = IsotopeCounts[i];
                if (count == 0)
                {
                    return;
                }

                Isotope isotope = outputOrderIsoArray[i];
                string symbol = isotope.Symbol;
                if (isotope.HasNominalMassString)
                {
                    string nominal = isotope.NominalMassString;
                    foreach (char c in nominal)
                    {
                        buffer[currentIndex++] = c;
                    }
                }

                foreach (char c in symbol)
                {
                    buffer[currentIndex++] = c;
                }

                int len = 0;
                bool isNegative = count < 0;
                // The magnitude is taken as unsigned so the digit loop works the same for negative
                // counts.
                uint workValue = (uint)(isNegative ? -count : count);
                do
                {

                    number[len++] = (char)(workValue % 10);
                    workValue /= 10;
                }
                while (workValue != 0);

                if (isNegative)
                {
                    // The minus sign is pushed after the digits so the reversed copy puts it in
                    // front.
                    number[len++] = '-';
                }

                for (int j = 0; j < len; j++)
                {

                    // Digits map to '0' to '9'; the sign slot becomes 45, the '-' character. A
                    // count of -3 is written "-3".
                    buffer[currentIndex + len - 1 - j] = (char) (number[j] != '-' ? number[j] + 48 : 45);
                }

                currentIndex += len;
            }

            // All positive counts are written first and all negative counts after, so removed
            // atoms appear at the end, e.g. "C6H12O6H-2".
            for (int i = 0; i < length; i++)
            {
                if (IsotopeCounts[i] > 0)
                {
                    AppendIsotope(i);
                }
            }

            for (int i = 0; i < length; i++)
            {
                if (IsotopeCounts[i] < 0)
                {
                    AppendIsotope(i);
                }
            }

            Formula = new string(buffer, 0, currentIndex);
        }

        /// <summary>
        /// Makes a copy of this result.
        /// </summary>
        /// <param name="to"></param>
        public void CopyTo(CompositionResult to)
        {
            // Only the scalar scores and formula are copied; isotope counts, ranks and MS/MS
            // fields are left as they are on the target.
            if (to == null)
                throw new ArgumentNullException("to");

            to.CombinedFit = CombinedFit;
            to.DeltaMass = DeltaMass;
            to.AbsDeltaMass = AbsDeltaMass;
            to.Formula = Formula;
            to.Mass = Mass;
            to.PatternFit = PatternFit;
            to.RDBEquivalents = RDBEquivalents;
            to.SpectralDistance = SpectralDistance;
        }
        /// <summary>
        /// Executes the make formula operation.
        /// </summary>
        public void Execute()
        {
            // Picks the writer that handles negative counts only when one is present;
            // IsotopeCounts and IsotopeData must both be set before this runs.
            if (IsotopeCounts.Any(x => x < 0))
            {
                MakeAsciiFormulaWithNegativeValues(IsotopeData);
            }
            else
            {
                MakeAsciiFormula(IsotopeData);
            }
        }

     
    }
}
