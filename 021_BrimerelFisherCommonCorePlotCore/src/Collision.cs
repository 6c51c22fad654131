using System;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Per-pixel column heights of what has been drawn, used to keep labels from overlapping peaks.
    /// </summary>
    public class Collision
    {
        /// <summary>
        /// Column minima are cached in groups of 8 pixels to speed up wide height searches.
        /// </summary>
        private const int CacheStep = 8;
        private int[] _positiveTraceHeights;
        private int[] _negativeTraceHeights;
        private int _startX;
        private int _endX;
        private int _bottomOfGraph;
        private int[] _cachedPositiveHeights;
        private bool _created;

        public GenericRange<int> Coordinates => new GenericRange<int>(_startX, _endX);

        public int YBottom => _bottomOfGraph;

        public int Left => _startX;

        public int Right => _endX;

        public Collision(int xstartPoint, int xendPoint, int ybottomPoint)
        {
            Create(xstartPoint, xendPoint, ybottomPoint);
        }

        public Collision()
        {
            // use Create to set range
            _positiveTraceHeights = new int[1];
            _negativeTraceHeights = new int[1];
        }

        public bool SamePoistion(int xstartPoint, int xendPoint, int ybottomPoint)
        {
            return _created && _startX == xstartPoint && _endX == xendPoint && _bottomOfGraph == ybottomPoint;
        }

        /// <summary>
        /// Sets the pixel range, with both ends included; start greater than end collapses to one
        /// column.
        /// </summary>
        public void Create(int xstartPoint, int xendPoint, int ybottomPoint)
        {
            int start;
            // Measured before the fields change so the arrays can be kept when the width is the
            // same.
            var priorSize = _endX - _startX + 1; // excludes invalid case of start > end
            _created = true;
            // Any cache of the old heights is discarded until CreateTraceHeightCache runs again.
            _cachedPositiveHeights = null;
            _startX = xstartPoint;
            _endX = xendPoint;
            _bottomOfGraph = ybottomPoint;
            if (_endX < _startX)
            {
                _endX = _startX;
            }
            var newSize = _endX - _startX + 1;

            // Arrays are reallocated only when the width changes; a reused array is cleared
            // below, negative heights included.
            if ((_positiveTraceHeights == null) || (priorSize != newSize))
            {
                _positiveTraceHeights = new int[newSize];
                _negativeTraceHeights = new int[newSize];
            }

            // Every column starts at the bottom of the graph, meaning nothing drawn yet.
            for (start = 0; start < newSize; start++)
            {
                _positiveTraceHeights[start] = ybottomPoint;
                _negativeTraceHeights[start] = 0;
            }
        }

        // simple feature point test
        public bool Collides(int x, int y)
        {
            if ((x < _startX) || (x > _endX))
            {
                return false; // x off of reference is out of bounds... no collision
            }
            // Screen y grows downward, so a point at or below the recorded top collides.
            return y >= _positiveTraceHeights[x - _startX];
        }

        // feature point test where peaks are negative
        public bool Collides(int x, int y, bool isPeakNegative)
        {
            if ((x < _startX) || (x > _endX))
            {
                return false; // x off of reference is out of bounds... no collision
            }
            if (isPeakNegative)
            {
                return y <= _negativeTraceHeights[x - _startX];
            }

            return y >= _positiveTraceHeights[x - _startX];
        }

        // method to check if new peak is overlapping old peak.
        // This test if a point is below or above the positive or negative peak of each pixel between xleft and xright.
        public bool Collides(int xleft, int xright, int y)
        {
            if (xleft < _startX)
            {
                xleft = _startX;
            }
            if (xright > _endX)
            {
                xright = _endX;
            }
            if (xright >= xleft)
            {
                for (int i = xleft - _startX, j = xright - _startX; i <= j; i++)
                {
                    // Compares with negative heights as well, so a fresh zero-filled negative
                    // array makes any y of 0 or less collide.
                    if (y >= _positiveTraceHeights[i] || y <= _negativeTraceHeights[i])
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // method to check if new peak is overlapping old peak.
        // server clients who know if the peaks are negative.
        public bool Collides(int xleft, int xright, int y, bool isPeakNegative)
        {
            if (isPeakNegative)
            {
                if (xleft < _startX)
                {
                    xleft = _startX;
                }
                if (xright > _endX)
                {
                    xright = _endX;
                }

                if (xright >= xleft)
                {
                    int left = xleft - _startX;
                    int right = xright - _startX;
                    while (left <= right)
                    {
                        if (y <= _negativeTraceHeights[left++])
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            // Positive case uses the column minimum, which may come from the cache.
            return (y >= HeightOfTrace(xleft, xright));
        }

        // method to check if new peak is overlapping old peak.
        // This tests if a line crosses the positive or negative peak of the previous points.
        // Should be excellent for trace points that connect one point to another.
        public bool Collides(int xstartPoint, int ystartPoint, int xendPoint, int yendPoint)
        {
            if (xendPoint != xstartPoint)
            {
                int temp;
                if (xstartPoint > xendPoint)
                {
                    temp = xstartPoint;
                    xstartPoint = xendPoint;
                    xendPoint = temp;

                    temp = ystartPoint;
                    ystartPoint = yendPoint;
                    yendPoint = temp;
                }

                // The slope is float and y is truncated for each column, so lines can be a pixel
                // off from how they are drawn.
                float slope = (float)(yendPoint - ystartPoint) / (xendPoint - xstartPoint);
                for (var i = xstartPoint; i <= xendPoint; i++)
                {
                    // Columns outside the range are skipped, but the rest of the line is still
                    // checked.
                    if (i >= _startX && i <= _endX)
                    {
                        int y = (int)(ystartPoint + slope * (i - xstartPoint));
                        if ((y >= _positiveTraceHeights[i - _startX]))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            // A vertical segment is tested at its lower end on screen, the larger y.
            return Collides(xstartPoint, Math.Max(ystartPoint, yendPoint));
        }

        // method to check if new peak is overlapping other stuff
        // This tests if a line crosses the positive or negative peak of the previous points.
        // Should be excellent for trace points that connect one point to another.
        public bool Collides(int xstartPoint, int ystartPoint, int xendPoint, int yendPoint, bool isPeakNegative)
        {
            if (xendPoint != xstartPoint)
            {
                int temp;
                if (xstartPoint > xendPoint)
                {
                    temp = xstartPoint;
                    xstartPoint = xendPoint;
                    xendPoint = temp;

                    temp = ystartPoint;
                    ystartPoint = yendPoint;
                    yendPoint = temp;
                }

                float slope = (float)(yendPoint - ystartPoint) / (xendPoint - xstartPoint);
                for (var i = xstartPoint; i <= xendPoint; i++)
                {
                    if (i >= _startX && i <= _endX)
                    {
                        int y = (int)(ystartPoint + slope * (i - xstartPoint));
                        if (isPeakNegative)
                        {
                            if (y <= _negativeTraceHeights[i - _startX])
                            {
                                return true;
                            }
                        }
                        else if (y >= _positiveTraceHeights[i - _startX])
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            return Collides(xstartPoint, Math.Max(ystartPoint, yendPoint));
        }

        // find the smallest Y, which is higher on the screen
        public int Above(int xleft, int xright)
        {
            return HeightOfTrace(xleft, xright) - 1;
        }

        /// <summary>
        /// Returns the top of the drawn trace over the span, or the graph bottom if the span is
        /// empty or off range.
        /// </summary>
        public int HeightOfTrace(int xleft, int xright) //find the smallest Y, which is higher on the screen
        {
            int smallestY = _bottomOfGraph;
            if (xleft < _startX)
            {
                xleft = _startX;
            }
            if (xright > _endX)
            {
                xright = _endX;
            }
            if (xright >= xleft)
            {
                int left = xleft - _startX;
                int right = xright - _startX;
                int leftStep = left / CacheStep;
                int rightStep = right / CacheStep;
                // The cache is only used across more than two whole groups; otherwise a direct
                // scan is fast enough. The cache must be rebuilt after heights change or it
                // reports old values.
                if (_cachedPositiveHeights != null && rightStep - leftStep > 2)
                {
                    int[] cacheHeights = _cachedPositiveHeights;
                    int leftStepLeftX, cacheLoop, rightStepLeftX;

                    // include the left step incomplete segment
                    if (leftStep * CacheStep != left) // if there is a partial segment on the left
                    {
                        leftStep++; // leave out the left partial segment
                        for (int end = leftStep * CacheStep; left <= end; left++)
                        {
                            if (smallestY > _positiveTraceHeights[left])
                            {
                                smallestY = _positiveTraceHeights[left];
                            }
                        }
                    }

                    // include the right step incomplete segment
                    rightStepLeftX = rightStep * CacheStep;
                    // Example: right 29 gives rightStep 3 and rightStepLeftX 24; 24 + 7 is not 29,
                    // so columns 24 to 29 are scanned and groups stop at 2.
                    if (rightStepLeftX + CacheStep - 1 != right) // if there is a partial segment on the right
                    {
                        rightStep--;  // leave out the right partial segment;
                        left = rightStepLeftX;
                        for (; left <= right; left++)
                        {
                            if (smallestY > _positiveTraceHeights[left])
                            {
                                smallestY = _positiveTraceHeights[left];
                            }
                        }
                    }

                    int rightLimit = rightStep - 2;
                    cacheLoop = leftStep;
                    // Unrolled by three; the loop after it handles any leftover groups.
                    for (; cacheLoop <= rightLimit; cacheLoop += 3)
                    {
                        if (smallestY > cacheHeights[cacheLoop])
                        {
                            smallestY = cacheHeights[cacheLoop];
                        }
                        if (smallestY > cacheHeights[cacheLoop + 1])
                        {
                            smallestY = cacheHeights[cacheLoop + 1];
                        }
                        if (smallestY > cacheHeights[cacheLoop + 2])
                        {
                            smallestY = cacheHeights[cacheLoop + 2];
                        }
                    }

                    for (; cacheLoop <= rightStep; cacheLoop++)
                    {
                        if (smallestY > cacheHeights[cacheLoop])
                        {
                            smallestY = cacheHeights[cacheLoop];
                        }
                    }
                }
                else
                { // use the heights
                    for (; left <= right; left++)
                    {
                        if (smallestY > _positiveTraceHeights[left])
                        {
                            smallestY = _positiveTraceHeights[left];
                        }
                    }
                }
            }
            return smallestY;
        }

        // Don't consider negative peaks, since they are below zero, the other margin.
        public void TraceHeight(int x, int y)
        {
            if ((x >= _startX) && (x <= _endX))
            {
                if (y < _positiveTraceHeights[x - _startX])
                {
                    _positiveTraceHeights[x - _startX] = y;
                }
            }
        }

        // for those iterested if positive or negative peak
        public void TraceHeight(int x, int y, bool isPeakNegative)
        {
            if ((x >= _startX) && (x <= _endX))
            {
                if (isPeakNegative)
                {
                    if (y > _negativeTraceHeights[x - _startX])
                    {
                        _negativeTraceHeights[x - _startX] = y;
                    }
                }
                else if (y < _positiveTraceHeights[x - _startX])
                {
                    // Positive heights are clamped at 0 so the top edge of the plot is the limit.
                    _positiveTraceHeights[x - _startX] = y > 0 ? y : 0;
                }
            }
        }

        // This add a collision segment directly in the pixel collision array.
        // Only positive peaks are considered
        public void TraceHeight(int xendPoint, int xright, int y)
        {
            if (xendPoint < _startX)
            {
                xendPoint = _startX;
            }
            if (xright > _endX)
            {
                xright = _endX;
            }
            if (xright >= xendPoint)
            {
                for (int i = xendPoint - _startX, j = xright - _startX; i <= j; i++)
                {
                    if (y < _positiveTraceHeights[i])
                    {
                        _positiveTraceHeights[i] = y;
                    }
                }
            }
        }

        // This add a collision segment directly in the pixel collision array based on a line drawn between two points.
        // It correctly writes the peaks above or below the line depending on the traceIsNegative flag
        public void TraceHeight(PlotPoint start, PlotPoint end, bool traceIsNegative = false)
        {
            int ix0 = (int)start.X;
            int ix1 = (int)end.X;
            // Both ends in one column: record the higher point, the smaller y, or for a negative
            // trace the lower point, the larger y.
            if (ix0 == ix1)
            {
                TraceHeight(ix0, (int)(traceIsNegative ? Math.Max(start.Y, end.Y) : Math.Min(start.Y, end.Y)), traceIsNegative);
                return;
            }
            if (start.X > end.X)
            {
                PlotPoint swap = start;
                start = end;
                end = swap;
                ix0 = (int)start.X;
                ix1 = (int)end.X;
            }

            int y0 = (int)start.Y;
            // Slope uses the truncated x values, so y at the start column is exactly start.Y
            // truncated.
            double slope = (end.Y - start.Y) / (ix1 - ix0);
            int left = ix0;
            if (left < _startX)
            {
                left = _startX;
            }

            int right = ix1;
            if (right > _endX)
            {
                right = _endX;
            }
            // Negative traces keep the largest y per column, the lowest point on screen.
            if (traceIsNegative)
            {
                for (int x = left; x <= right; x++)
                {
                    int y = y0 + (int)(slope * (x - ix0));
                    int loc = x - _startX;
                    if (y > _negativeTraceHeights[loc])
                    {
                        _negativeTraceHeights[loc] = y;
                    }
                }
            }
            else
            {
                for (int x = left; x <= right; x++)
                {
                    int y = y0 + (int)(slope * (x - ix0));
                    if (y < 0)
                    {
                        y = 0;
                    }
                    int loc = x - _startX;
                    if (y < _positiveTraceHeights[loc])
                    {
                        _positiveTraceHeights[loc] = y;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the minimum of each 8-column group. Example: 20 columns give 3 groups, the last
        /// covering columns 16 to 19.
        /// </summary>
        public void CreateTraceHeightCache()
        {
            if (_positiveTraceHeights != null)
            {
                int length = _positiveTraceHeights.Length;
                int cacheLength = (length + CacheStep - 1) / CacheStep;
                _cachedPositiveHeights = new int[cacheLength];
                for (int cacheIndex = 0; cacheIndex < cacheLength; cacheIndex++)
                {
                    int left = cacheIndex * CacheStep;
                    int right = left + CacheStep - 1;
                    if (right >= length)
                    {
                        right = length - 1;
                    }
                    int smallestHeight = _positiveTraceHeights[left];
                    for (int i = left + 1; i <= right; i++)
                    {
                        if (_positiveTraceHeights[i] < smallestHeight)
                        {
                            smallestHeight = _positiveTraceHeights[i];
                        }
                    }
                    // Cached values are clamped at 0, while the raw heights written by some
                    // overloads may be negative.
                    _cachedPositiveHeights[cacheIndex] = smallestHeight > 0 ? smallestHeight : 0;
                }
            }
        }

        //find the smallest Y, which is higher on the screen
        // using one pixel will find all overlapping traces, where their total is positive.
        internal int Above(int x)
        {
            return HeightOfTrace(x) - 1;
        }

        //find the smallest Y, which is higher on the screen
        // using one pixel will find peaks that are higher and saturate a pixel.
        private int HeightOfTrace(int x) //find the smallest Y, which is higher on the screen
        {
            if (x < _startX)
            {
                x = _startX;
            }
            if (x > _endX)
            {
                x = _endX;
            }
            return _positiveTraceHeights[x - _startX];
        }
    }
}
