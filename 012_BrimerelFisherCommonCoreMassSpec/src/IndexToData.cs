using System;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Converts an index to a double value by multiplying the index by 
    /// the bin size and adding the bias
    /// or 
    /// Converts an index to an ElementAt located at (index, binSize(intbinSize+biasPPM*index/1000000)
    /// or
    /// Converts an index to a bandpass object
    /// or
    /// simply return the index
    /// </summary>
    internal abstract class IndexToData
    {
        private int m_lowestIndex;
        private int m_highestIndex;

        /// <summary>
        /// returns the index if the passed in value is valid
        /// returns -1 if the passed in value is invalid
        /// </summary>
        /// <param name="index">The index into the scans array</param>
        public abstract double Convert(int index);

        public void SetLimits(int lowest, int highest)
        {
            m_lowestIndex = lowest;
            m_highestIndex = highest;
        }

        /// <summary>
        /// returns the index range associated with the values passed in
        /// Low value is inclusive where high value is not.
        /// </summary>
        /// <param name="startRange">The beginning of the index range to look at</param>
        /// <param name="endRange">The end of the index range to look at</param>
        public GenericRange<int> RangeToIndex(double startRange, double endRange)
        {
            // The search returns the nearest index, which may fall below startRange; stepping up
            // by one keeps the low end inclusive.
            int lower = Math.Max(m_lowestIndex, Search(startRange));
            if (Convert(lower) < startRange)
                ++lower;
            if (lower > m_highestIndex)
                lower = m_highestIndex;
            // The high end is never allowed below the low end, so an empty or inverted request
            // still gives a range of one index.
            int higher = Math.Max(lower, Search(endRange));
            if (Convert(higher) > endRange && higher > lower)
                --higher;
            if (higher > m_highestIndex)
                higher = m_highestIndex;

            return new GenericRange<int>(lower, higher);
        }

        /// <summary>
        /// Searches for the best match for the passed in value.
        /// I.E. If the match is between two indices chose the one which is closest
        /// If the passed in value is out of bounds, then return either the highest or lowest
        /// indces within the range.
        /// </summary>
        /// <param name="searchFor">The value to search for</param>
        public int Search(double searchFor)
        {
            // The binary search assumes Convert rises with the index between the two limits set by
            // SetLimits.
            int resultLow = m_lowestIndex;
            int resultHigh = m_highestIndex;
            int resultMid;
            if (Convert(resultLow) >= searchFor)
                // not too low
                return resultLow;
            // test above last
            if (Convert(resultHigh) < searchFor)
                return resultHigh; // too high
            while (resultHigh > (resultLow + 1))
            {
                // ok overlap the mid. 
                //retLow <= searchFor <retHigh
                resultMid = ((resultHigh + resultLow)/2);
                if (Convert(resultMid) < searchFor)
                    resultLow = resultMid;
                else
                    resultHigh = resultMid;
            }

                // two end points only
            if ((searchFor - Convert(resultLow)) < (Convert(resultHigh) - searchFor))
                return resultLow;
            return resultHigh;
        }
    }
}
