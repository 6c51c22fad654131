namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// The structure that contains summary statistics about a <see cref="FormulaEditor"/>.  These statics are different from the
    /// Statistics created by the elementList because this consists of doubles instead of integers, so it is a merger of the
    /// data contained in the Isotope and Envelope structures.  This is the structure present in the results of statistics, while
    /// the individual classes for Isotope, Element and Molecule are widely used in Formula Editor.
    /// </summary>
    public struct FormulaStatistics
    {
        /// <summary>
        /// The average isotope weighted atomic mass 
        /// </summary>
        private double _averageIsotopeMass;

        /// <summary>
        /// The monoisotopic mass which is the isotope with the greatest abundance percentage.
        /// </summary>
        private double _largestIsotopeMass;

        /// <summary>
        /// A sorted string of the elements from smallest isotope mass to heaviest. They are in the form of 
        /// Au100 Ag50 O10 S2.
        /// </summary>
        private string _elements;

        /// <summary>
        /// Gets the average weighted atomic mass of the isotopes of an element.
        /// An element has several isotopes and each isotope has its 
        /// own atomic mass, which is weighted by abundance.
        /// </summary>
        public double AverageIsotopeMass
        {
            get { return _averageIsotopeMass; }
            internal set { _averageIsotopeMass = value; }
        }

        /// <summary>
        /// Gets the mass of the most abundant peak of a massed listing.
        /// </summary>
        public double LargestIsotopeMass
        {
            get { return _largestIsotopeMass; }
            internal set { _largestIsotopeMass = value; }
        }

        /// <summary>
        /// Gets presenter arguments for the element.
        /// </summary>
        public string Elements
        {
            get { return _elements; }
            internal set { _elements = value; }
        }

        /// <summary>
        /// Determines if two statistic structures are equal.
        /// </summary>
        /// <param name="obj">The statistics to compare.</param>
        /// <returns>
        /// True if the statistics are the same.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A null or a non-FormulaStatistics argument is never equal.
            if (!(obj is FormulaStatistics))
            {
                return false;
            }

            var statisticsToCompare = (FormulaStatistics)obj;
            return _averageIsotopeMass == statisticsToCompare._averageIsotopeMass &&
                   _largestIsotopeMass == statisticsToCompare._largestIsotopeMass &&
                   _elements == statisticsToCompare._elements;
        }

        /// <summary>
        /// Gets a hash code for the statistics.
        /// </summary>
        /// <returns>
        /// The hash code value.
        /// </returns>
        public override int GetHashCode()
        {
            // Equal values always give equal hashes. Values that differ by less than 0.001 Da in
            // summed mass may collide.
            return (int)((_averageIsotopeMass + _largestIsotopeMass) * 1000.0);
        }

        /// <summary>
        /// Determines if two statistic structures are equal.
        /// </summary>
        /// <param name="left">Left hand side of the equal sign.</param>
        /// <param name="right">Right hand side of the equal sign.</param>
        /// <returns>
        /// True if the items are equal.
        /// </returns>
        public static bool operator ==(FormulaStatistics left, FormulaStatistics right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Determines if two statistic structures are not equal.
        /// </summary>
        /// <param name="left">
        /// Left hand side of the unequal sign.
        /// </param>
        /// <param name="right">
        /// Right hand side of the unequal sign.
        /// </param>
        /// <returns>
        /// True if the formulas are not equal.
        /// </returns>
        public static bool operator !=(FormulaStatistics left, FormulaStatistics right)
        {
            return !left.Equals(right);
        }
    }
}
