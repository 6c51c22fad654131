namespace BrimerelFisher.CommonCore.PlotCore
{
    using BrimerelFisher.CommonCore.Data;

    /// <summary>
    /// This class looks at a slice of points in the given array and finds the
    /// most minimum and maximum value in that order.
    /// </summary>
    internal class IndexRangeMinMax : IExecute
    {
        /// <summary>
        /// This is a pointer to the array of points, but this class itself
        /// restricts the search to only those elements being queried.
        /// </summary>
        private PeaksPoint[] _points;

        /// <summary>
        /// The starting point of the range.
        /// </summary>
        private int _startIndex;

        /// <summary>
        /// The ending point of the range.
        /// </summary>
        private int _endIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexRangeMinMax"/> class.
        /// </summary>
        /// <param name="points">Points to query.</param>
        /// <param name="startIndex">First array element to search.</param>
        /// <param name="endIndex">Last array element to search.</param>
        public IndexRangeMinMax(PeaksPoint[] points, int startIndex, int endIndex)
        {
            this._points = points;
            this._startIndex = startIndex;
            this._endIndex = endIndex;
        }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        public double MinValue { get; set; }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        public double MaxValue { get; set; }

        /// <summary>
        /// Finds the minimum and maximum intensity in the range.
        /// </summary>
        public void Execute()
        {
            // The range is half-open: _endIndex itself is not read.
            for (int i = _startIndex; i < _endIndex; ++i)
            {
                var value = _points[i].Intensity;

                // Begins from the seeded MinValue and MaxValue, so the results are only as good as
                // those seeds; each instance writes only to its own fields, so parallel runs do
                // not clash.
                if (value < MinValue)
                {
                    MinValue = value;
                }

                if (value > MaxValue)
                {
                    MaxValue = value;
                }
            }
        }
    }
}
