/*
 * Stores a trace as an array of XY points plus a separately kept length, and answers lookups on
 * it: binary searches by X, nearest-point lookup, and Y maximum and minimum overall or over an X
 * range. The searches assume ascending X; nothing here sorts the points, Append included.
 * PointsArray(value) and Append replace the array and keep the length in step with it.
 */
namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    using System;

    public class XYTraceData : IXYData
    {
        public int Length
        {
            get
            {
                return this._length;
            }
        }

        /// <summary>
        /// Returns the stored array itself, not a copy.
        /// </summary>
        public XYPoint[] PointsArray()
        {
            return this._Points;
        }

        /// <summary>
        /// Null is ignored; otherwise the array is kept by reference and its length recorded.
        /// </summary>
        public void PointsArray(XYPoint[] value)
        {
            if (value != null)
            {
                this._Points = value;
                this._length = value.Length;
            }
        }

        public XYPoint this[int index]
        {
            get
            {
                return this._Points[index];
            }
            set
            {
                this._Points[index] = value;
            }
        }

        /// <summary>
        /// Returns -1 when there are no points, when the first X is above rangeEnd, or when the
        /// last X is below rangeStart. rangeEnd is compared only with the first point, so the index
        /// found may lie past it.
        /// </summary>
        public int FindFirstPointAfterStart(double rangeStart, double rangeEnd)
        {
            if (this._Points == null)
            {
                return -1;
            }
            var length = this._Points.GetLength(0);
            if (length == 0)
            {
                return -1;
            }
            if (this._Points[0].X > rangeEnd)
            {
                return -1;
            }
            if (this._Points[0].X >= rangeStart)
            {
                return 0;
            }
            var low = 0;
            var high = length - 1;
            if (this._Points[high].X < rangeStart)
            {
                return -1;
            }
            // Invariant: X at low is below rangeStart and X at high is not, so high ends as the
            // first point at or after rangeStart. For X values 1, 3, 5, 7 and rangeStart 4 the
            // result is index 2.
            while (high > (low + 1))
            {
                var index = (high + low) / 2;
                if (this._Points[index].X < rangeStart)
                {
                    low = index;
                }
                else
                {
                    high = index;
                }
            }
            return high;
        }

        /// <summary>
        /// Steps back one point from the first point at or after start, so for X values 1, 3, 5, 7
        /// and start 4 it returns 1; results of 0 and -1 pass through unchanged.
        /// </summary>
        public int FindPointBeforeStart(double start, double end)
        {
            var index = this.FindFirstPointAfterStart(start, end);
            if (index > 0)
            {
                index--;
            }
            return index;
        }

        /// <summary>
        /// Picks whichever lies nearer: the first point at or after find, or the one before it.
        /// Ties go to the later point, and a value past the last X gives the last index. For X 1,
        /// 3, 5, 7: 3.9 gives 1, while 4 and 4.2 give 2.
        /// </summary>
        public int FindPoint(double find)
        {
            if (this._Points == null)
            {
                return -1;
            }
            var length = this._Points.GetLength(0);
            if (length == 0)
            {
                return -1;
            }
            var index = this.FindFirstPeak(find);
            if (index >= 0)
            {
                if ((index == 0) || (length == 1))
                {
                    return 0;
                }
                var previous = index - 1;
                if (Math.Abs((this._Points[previous].X - find)) < Math.Abs((this._Points[index].X - find)))
                {
                    return previous;
                }
            }
            else
            {
                index = length - 1;
            }
            return index;
        }

        /// <summary>
        /// Returns the first index with X at least start, found as in FindFirstPointAfterStart but
        /// with no upper limit; returns -1 when empty or when every X is below start.
        /// </summary>
        public int FindFirstPeak(double start)
        {
            if (this._Points == null)
            {
                return -1;
            }
            var length = this._Points.GetLength(0);
            if (length == 0)
            {
                return -1;
            }
            if (this._Points[0].X >= start)
            {
                return 0;
            }
            var low = 0;
            var high = length - 1;
            if (this._Points[high].X < start)
            {
                return -1;
            }
            while (high > (low + 1))
            {
                var index = (high + low) / 2;
                if (this._Points[index].X < start)
                {
                    low = index;
                }
                else
                {
                    high = index;
                }
            }
            return high;
        }

        /// <summary>
        /// Append sets this to the size of the latest batch, not a running total.
        /// </summary>
        public int CountAdditionalPoints
        {
            get;
            set;
        }

        /// <summary>
        /// Returns 0.0 for an empty trace; otherwise the scan starts from the first Y, so an
        /// all-negative trace gives a negative maximum.
        /// </summary>
        public double GetMaximumY()
        {
            double maximum = 0.0;
            if (_length > 0)
            {
                maximum = _Points[0].Y;
            }
            for (var i = 1; i < _length; i++)
            {
                var y = _Points[i].Y;
                if (y > maximum)
                {
                    maximum = y;
                }
            }
            return maximum;
        }

        public double GetMinimumY()
        {
            double minimum = 0.0;
            if (_length > 0)
            {
                minimum = _Points[0].Y;
            }
            for (var i = 1; i < _length; i++)
            {
                var y = _Points[i].Y;
                if (y < minimum)
                {
                    minimum = y;
                }
            }
            return minimum;
        }

        /// <summary>
        /// Returns the first index holding the largest Y, as equal later values don't replace it;
        /// returns 0 when empty.
        /// </summary>
        public int GetIndexOfMaximumY()
        {
            var maximumIndex = 0;
            double maximum = 0.0;
            if (_length > 0)
            {
                maximum = _Points[0].Y;
            }
            for (var i = 1; i < _length; i++)
            {
                var y = _Points[i].Y;
                if (y > maximum)
                {
                    maximum = y;
                    maximumIndex = i;
                }
            }
            return maximumIndex;
        }

        /// <summary>
        /// Scans from the first point with X at or after startRange while X stays within endRange.
        /// With X 1, 3, 5, 7, Y 10, 40, 20, 30 and range 2 to 6, it checks 40 and 20 and returns
        /// 40; with no point in range it returns 0.0.
        /// </summary>
        public double GetMaximumYOverXRange(double startRange, double endRange)
        {
            double maximum = 0.0;
            var index = FindFirstPeak(startRange);
            if (index < 0)
            {
                return 0.0;
            }
            if ((index < _length) && (_Points[index].X <= endRange))
            {
                maximum = _Points[index].Y;
                index++;
            }
            while ((index < _length) && (_Points[index].X <= endRange))
            {
                var y = _Points[index].Y;
                if (y > maximum)
                {
                    maximum = y;
                }
                index++;
            }
            return maximum;
        }

        /// <summary>
        /// Runs the same scan as GetMaximumYOverXRange but returns the index of the first largest
        /// Y; an empty range returns 0, the same as a real result at index 0.
        /// </summary>
        public int GetIndexOfMaximumYOverXRange(double startRange, double endRange)
        {
            double maximum = 0.0;
            var maximumIndex = 0;
            var index = FindFirstPeak(startRange);
            if (index < 0)
            {
                return 0;
            }
            if ((index < _length) && (_Points[index].X <= endRange))
            {
                maximum = _Points[index].Y;
                maximumIndex = index;
                index++;
            }
            while ((index < _length) && (_Points[index].X <= endRange))
            {
                var y = _Points[index].Y;
                if (y > maximum)
                {
                    maximum = y;
                    maximumIndex = index;
                }
                index++;
            }
            return maximumIndex;
        }

        public double X(int index) => _Points[index].X;

        public double Y(int index) => _Points[index].Y;

        public XYPoint Point(int index) => new XYPoint { X = _Points[index].X, Y = _Points[index].Y };

        /// <summary>
        /// Places the new points after the existing ones in the given order and records the batch
        /// size. Array.Resize moves the points into a new array, so an array taken earlier from
        /// PointsArray() stops tracking this trace.
        /// </summary>
        public void Append(XYPoint[] data)
        {
            var index = this.Length;
            var newLength = this.Length + data.Length;
            Array.Resize<XYPoint>(ref this._Points, newLength);
            this._length = newLength;
            foreach (XYPoint xypoint in data)
            {
                this._Points[index] = xypoint;
                index++;
            }
            CountAdditionalPoints = data.Length;
        }

        private int _length;
        private XYPoint[] _Points = new XYPoint[0];
    }
}
