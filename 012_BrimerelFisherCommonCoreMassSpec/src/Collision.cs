using System;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A Collision Test system for managing boundaries
    /// </summary>
    internal class Collision
    {
        /// <summary>
        /// Per column, the smallest Y (highest on screen) reached by anything drawn; _yBottom means
        /// empty.
        /// </summary>
        private int[] _positiveTraceHeights;

        /// <summary>
        /// Gets the X coordinates of the boundary.
        /// </summary>
        public GenericRange<int> Coordinates
        {
            get
            {
                return new GenericRange<int>( _xStart, _xEnd);
            }
        }
        /// <summary>
        /// Gets the initial value of the bottom of the boundary.
        /// </summary>
        public int YBottom
        {
            get { return _yBottom; }
        }

        /// <summary>
        /// Gets the left extent
        /// </summary>
        public int Left
        {
            get { return _xStart; }
        }

        /// <summary>
        /// Gets the right extent
        /// </summary>
        public int Right
        {
            get { return _xEnd; }
        }

        private int _xStart;
        private int _xEnd;
        private int _yBottom;

        private int[] _cachedPositiveHeights;

        /// <summary>
        /// Width in columns of each cached block minimum.
        /// </summary>
        const int CacheStep = 8;    

        /// <summary>
        /// Method to construct an empty boundary.
        /// </summary>
        /// <param name="xstartPoint">The x start point.</param>
        /// <param name="xendPoint">The x end point.</param>
        /// <param name="ybottomPoint">The y bottom point.</param>
        public Collision(int xstartPoint, int xendPoint, int ybottomPoint)
        {
            _positiveTraceHeights = Create(xstartPoint, xendPoint, ybottomPoint);
        }
        /// <summary>
        /// Method to create an empty boundary. 
        /// </summary>
        public Collision()
        {
            _positiveTraceHeights = new int[1];
        }

        /// <summary>
        /// Create a collision range boundary, allowing 'collisions' to be defined with the heights. 
        /// </summary>
        /// <param name="xstartPoint">The starting point.</param>
        /// <param name="xendPoint">The end point.</param>
        /// <param name="ybottomPoint">The initialiser for the heights, and equal to the 'bottom' of the boundary.</param>
        /// <returns>The array of heights</returns>
        public int[] Create(int xstartPoint, int xendPoint, int ybottomPoint)
        {
            int i;
            // The old size must be read before the new bounds are assigned, so the height array is
            // reused only when the width is unchanged.
            int size= _xEnd - _xStart + 1;
            _xStart = xstartPoint;
            _xEnd = xendPoint;
            _yBottom = ybottomPoint;

            // A reversed range collapses to a single column.
            if (_xEnd < _xStart)
                _xEnd = _xStart;

            int arraySize = _xEnd - _xStart + 1;
            int[] returnValue;
            if( _positiveTraceHeights != null && _positiveTraceHeights.Length != 0)
            {
                if (size != arraySize)
                {
                    returnValue = new int[arraySize];
                }
                else
                {
                    returnValue = _positiveTraceHeights;
                }
            }
            else
            {
                returnValue = new int[arraySize];
            }

            for (i = 0; i < arraySize; i++)
                returnValue[i] = ybottomPoint;

            // The cache is not rebuilt here. Any existing _cachedPositiveHeights is discarded
            // until CreateTraceHeightCache runs again.
            _cachedPositiveHeights = null;
            return _positiveTraceHeights = returnValue;
        }

        /// <summary>
        /// Method to test if a point collides.
        /// </summary>
        /// <param name="x">The x-coordinate of the point.</param>
        /// <param name="y">The y-coordinate of the point.</param>
        /// <returns>True if the point collides, otherwise false.</returns>
        public bool Collides(int x, int y)
        {
            // Points outside the covered X range never collide.
            if ((x < _xStart) || (x > _xEnd))
                return false;
            // Y grows downward, so a point at or below the recorded top touches the trace.
            return (y >= _positiveTraceHeights[x - _xStart]);
        }

        /// <summary>
        /// Computes the point above the trace in the range xleft to xright
        /// </summary>
        /// <param name="xleft">the start of the range</param>
        /// <param name="xright">the end of the range</param>
        /// <returns>The y-coordinate just above the trace</returns>

        public int Above(int xleft, int xright)
        {
            return HeightOfTrace(xleft, xright) - 1;
        }

        /// <summary>
        /// Method to test if a rectangular region collides with a boundary.
        /// </summary>
        /// <param name="xleft">The x-coordinate of the left of the region.</param>
        /// <param name="xright">The x-coordinate of the right of the region.</param>
        /// <param name="y">The y-coordinate.</param>
        /// <returns>True if the region collides with the boundary, otherwise false.</returns>
        public bool Collides(int xleft, int xright, int y)
        {
            return (y >= HeightOfTrace(xleft, xright));
        }

        /// <summary>
        /// Method to test if a line iterates with the boundary.
        /// </summary>
        /// <param name="xstartPoint">The x-coordinate of the start of the line.</param>
        /// <param name="ystartPoint">The y-coordinate of the start of the line.</param>
        /// <param name="xendPoint">The x-coordinate of the end of the line.</param>
        /// <param name="yendPoint">The y-coordinate of the end of the line.</param>
        /// <returns>True if the line interacts with the boundary, otherwise false.</returns>
        public bool Collides(int xstartPoint, int ystartPoint, int xendPoint, int yendPoint)
        {
            if (xendPoint != xstartPoint)
            {
                if (xstartPoint > xendPoint)
                {
                    int t = xstartPoint;
                    xstartPoint = xendPoint;
                    xendPoint = t;
                    t = ystartPoint;
                    ystartPoint = yendPoint;
                    yendPoint = t;
                }

                // Each column in range is sampled on the line, truncated to an int, and tested
                // against that column's height.
                float slope = (float)(yendPoint - ystartPoint) / (float)(xendPoint - xstartPoint);
                for (int i = xstartPoint; i <= xendPoint; i++)
                {
                    if (!((i < _xStart) || (i > _xEnd)))
                    {
                        int tx = (int)(ystartPoint + slope * (i - xstartPoint));
                        if (tx >= _positiveTraceHeights[i - _xStart])
                            return true;
                    }
                }
                return false;
            }
            else
                return Collides(xstartPoint, Math.Max(ystartPoint,yendPoint));
        }

        /// <summary>
        /// Calculates the height of the trace over the specified range.
        /// </summary>
        /// <param name="xleft">The x-coordinate of the left of the range.</param>
        /// <param name="xright">The x-coordinate of the right of the range.</param>
        /// <returns>The height of the trace over the range.</returns>
        public int HeightOfTrace(int xleft, int xright)
        {
            // A range lying wholly outside the boundary returns _yBottom.
            int returnValue = _yBottom;

            if (xleft < _xStart)
                xleft = _xStart;
            if (xright > _xEnd)
                xright = _xEnd;

            if (xright >= xleft)
            {
                int left = xleft - _xStart;
                int right = xright - _xStart;

                // If a cache of the minimum height over every eighth value exists, use it for long ranges

                if (_cachedPositiveHeights == null)
                {
                    while (left <= right)
                    {
                        if (returnValue > _positiveTraceHeights[left])
                            returnValue = _positiveTraceHeights[left];
                        left++;
                    }
                }
                else
                {
                    int[] cachedValues = _cachedPositiveHeights;

                    // Block indices are found by integer division: columns 0–7 map to block 0,
                    // 8–15 to block 1.
                    int safeLeftStart = left / CacheStep;
                    int safeRightEnd = right / CacheStep;

                    // If the range spans too few cache steps, the cache is not useful
                    if (safeRightEnd - safeLeftStart <= 2)
                    {
                        // Run through and find the min
                        while (left <= right)
                        {
                            if (returnValue > _positiveTraceHeights[left])
                                returnValue = _positiveTraceHeights[left];
                            left++;
                        }
                    }
                    else
                    {
                        // Run through and find the minimum in the 'unsafe' ranges
                        if (safeLeftStart * CacheStep != left)
                        {
                            safeLeftStart++;
                            for (int i = safeLeftStart * CacheStep; left <= i; left++)
                            {
                                if (returnValue > _positiveTraceHeights[left])
                                    returnValue = _positiveTraceHeights[left];
                            }
                        }
                        int tmpR = safeRightEnd * CacheStep;
                        // A block ends at offset 7 within it; if right stops short of that, the
                        // last block is partial.
                        if (tmpR + 7 != right)
                        {
                            // The last cache step is only partly covered, so evaluate it point by point
                            safeRightEnd--;
                            for (left = tmpR; left <= right; left++)
                            {
                                if (returnValue > _positiveTraceHeights[left])
                                    returnValue = _positiveTraceHeights[left];
                            }
                        }

                        // The loop is unrolled by three. The tail loop picks up the 0–2 blocks
                        // left over.
                        int allUnsafeEnd = safeRightEnd - 2;

                        // Run through the safe range
                        int t = safeLeftStart;

                        for (; t <= allUnsafeEnd; t += 3)
                        {
                            if (returnValue > cachedValues[t]) { returnValue = cachedValues[t]; }
                            if (returnValue > cachedValues[t + 1]) { returnValue = cachedValues[t + 1]; }
                            if (returnValue > cachedValues[t + 2]) { returnValue = cachedValues[t + 2]; }
                        }

                        // Tail for the remaining cache entries
                        for (; t <= safeRightEnd; t++)
                        {
                            if (returnValue > cachedValues[t]) { returnValue = cachedValues[t]; }
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Method to set a point onto the boundary. If the new point is lower on the graph than the existing boundary, it is ignored.
        /// </summary>
        /// <param name="x">The x-coordinate of the point.</param>
        /// <param name="y">The y-coordinate of the point.</param>
        public void TraceHeight(int x, int y)
        {
            if ((x >= _xStart) && (x <= _xEnd))
            {
                if (y < _positiveTraceHeights[x - _xStart])
                    _positiveTraceHeights[x - _xStart] = y;
            }
        }

        /// <summary>
        /// Method to set a horizontal range of points onto the boundary, where all points have the same height.
        /// </summary>
        /// <param name="xendPoint">The horizontal start of the range.</param>
        /// <param name="xright">The horizontal end of the range.</param>
        /// <param name="y">The height of the points.</param>
        public void TraceHeight(int xendPoint, int xright, int y)
        {
            if (xendPoint < _xStart)
                xendPoint = _xStart;
            if (xright > _xEnd)
                xright = _xEnd;
            if (xright >= xendPoint)
            {
                for (int i = xendPoint - _xStart; i <= xright - _xStart; i++)
                {
                    if (y < _positiveTraceHeights[i])
                        _positiveTraceHeights[i] = y;
                }
            }
        }

        /// <summary>
        /// Set a trace line on the boundary.
        /// </summary>
        /// <param name="start">The start position of the line.</param>
        /// <param name="end">the end position of the line</param>
        public void TraceHeight(Point start, Point end)
        {
            if (start.X == end.X)
            {
                // A vertical segment records only its highest end, in one column.
                TraceHeight(start.X, Math.Min(start.Y, end.Y));
            }
            else
            {
                if (start.X > end.X)
                {
                    Point t = start;
                    start = end;
                    end = t;
                }

                int startX = start.X;
                int endX = end.X;
                int startY = start.Y;

                float slope = (float)(end.Y - start.Y) / (float)(end.X - start.X);
                int xstart = startX;
                if (xstart < _xStart)
                    xstart = _xStart;
                int xend = endX;
                if (xend > _xEnd) 
                    xend = _xEnd;

                for (int x = xstart; x <= xend; x++)
                {
                    // Interpolates Y along the segment for each column and clips to the boundary's
                    // range.
                    int positiveY = startY + (int)(slope * (x - startX));
                    int i = x - _xStart;
                    if (positiveY < _positiveTraceHeights[i])
                        _positiveTraceHeights[i] = positiveY;
                }
            }
        }

        /// <summary>
        /// Computes and caches the traces portion of heights, storing the min over every 8th sample.
        /// </summary>
        public void CreateTraceHeightCache()
        {
            if (_positiveTraceHeights != null)
            {
                int size = _positiveTraceHeights.Length;
                // Rounds up so a last partial block is included. For example, 20 columns give 3
                // blocks.
                int cacheSize = (size + CacheStep - 1) / CacheStep;
                _cachedPositiveHeights = new int[cacheSize];

                for (int i = 0; i < cacheSize; i++)
                {
                    // Compute step range
                    int left = i * CacheStep;
                    int right = left + CacheStep - 1;

                    // Clamp left and right bounds to ensure good bounds
                    if (right >= size)
                        right = size - 1;

                    int min = _positiveTraceHeights[left];

                    for (int j = left + 1; j <= right; j++)
                        if (_positiveTraceHeights[j] < min) min = _positiveTraceHeights[j];

                    // Cache the subrange top most trace point
                    _cachedPositiveHeights[i] = min;
                }
            }
        }
    }
}
