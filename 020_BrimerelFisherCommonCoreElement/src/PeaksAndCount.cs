using System.Collections.ObjectModel;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Aggregates peaks, which are the isotope peaks which match a query, with the number of points
    /// required.
    /// </summary>
    public class PeaksAndCount
    {
        #region Properties

        /// <summary>
        /// Gets or sets the peaks.
        /// </summary>
        ///
        /// <value>
        /// The peaks.
        /// </value>
        public ReadOnlyCollection<IsotopePatternPeak> Peaks { get; set; }

        /// <summary>
        /// Gets or sets the number to find.
        /// </summary>
        ///
        /// <value>
        /// The number to find.
        /// </value>
        public int PatternsFound { get; set; }
        #endregion Properties
    }
}
