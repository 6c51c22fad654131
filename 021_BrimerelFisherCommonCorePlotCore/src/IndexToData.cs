using System;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The abstract base to use for Profile data.
    /// </summary>
    public abstract class IndexToData
    {
        /// <summary>
        /// Inclusive index bounds used by Search and RangeToIndex; Convert must give ascending
        /// masses over this range.
        /// </summary>
        private int _lowestIndex;
        private int _highestIndex;

        /// <summary>
        /// Convert from index to mass
        /// </summary>
        /// <param name="index">The index value</param>
        /// <returns>The converted mass</returns>
        public abstract double Convert(int index);

        /// <summary>
        /// Set up the search parameters
        /// </summary>
        /// <param name="lowest">The lowest index</param>
        /// <param name="highest">The highest index</param>
        public void SetLimits(int lowest, int highest)
        {
            _lowestIndex = lowest;
            _highestIndex = highest;
        }

        /// <summary>
        /// Get the index range for the requested mass range
        /// </summary>
        /// <param name="startRange">The start mass.</param>
        /// <param name="endRange">The end mass.</param>
        /// <returns>The current range</returns>
        public GenericRange<int> RangeToIndex(double startRange, double endRange)
        {
            // first index at or above the start mass
            int lowestIndex = Math.Max(_lowestIndex, Search(startRange));
            if (Convert(lowestIndex) < startRange)
                lowestIndex++;
            // Stepping up can move one past the upper limit, so the index is clamped back.
            if (lowestIndex > _highestIndex)
                lowestIndex = _highestIndex;
            // last index at or below the end mass
            int highestIndex = Math.Max(lowestIndex, Search(endRange));
            if (Convert(highestIndex) > endRange && highestIndex > lowestIndex)
                highestIndex--;
            if (highestIndex > _highestIndex)
                highestIndex = _highestIndex;
            return new GenericRange<int>(lowestIndex, highestIndex);
        }

        /// <summary>
        /// Binary search of nominal mass array 
        /// </summary>
        /// <param name="searchFor">The Mass we are searching for</param>
        /// <remarks>This routine returns the index of the closest Mass to the value being searched for.
        /// It assumes that the array is sorted.
        /// An issue occurs if the search value is equidistant between 2 mass. In this situation,
        /// the higher index value will always be returned.</remarks>
        /// <returns>The index</returns>
        public int Search(double searchFor)
        {
            int low = _lowestIndex;
            int high = _highestIndex;

            // A value outside the covered masses returns the end index immediately, without
            // searching.
            if (Convert(low) >= searchFor)
                return low;
            if (Convert(high) < searchFor)
                return high;

            // Keeps Convert(low) < searchFor <= Convert(high) until the two indices are adjacent,
            // then picks the nearer one.
            while (high > low + 1)
            {
                var mid = (high + low) / 2;

                if (Convert(mid) < searchFor)
                    low = mid;
                else high = mid;
            }

           // A tie falls through to high, matching the remark above.
           if ((searchFor - Convert(low)) < (Convert(high) - searchFor))
                return low;
            return high;
        }

    }
}
