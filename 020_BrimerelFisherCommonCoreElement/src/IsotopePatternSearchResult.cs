using System.Collections.Generic;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Isotope pattern search results. The peaks become annotated with information about what charge they belong to and more.
    /// </summary>
    public class IsotopePatternSearchResult
    {
        /// <summary>
        /// The same peak objects that were searched, carrying the flags, charges and daughter
        /// indices set by the search.
        /// </summary>
        public List<IsotopePatternPeak> Peaks { get; set; }

        public int PatternsFound { get; set; }
    }
}
