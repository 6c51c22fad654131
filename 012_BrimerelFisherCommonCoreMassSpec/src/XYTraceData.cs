namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    using System;

    /// <summary>
    /// Holds chart points in a plain array; Length is a separate count kept in step by
    /// PointsArray(value) and Append, not read from the array.
    /// </summary>
    public class XYTraceData : IXYData
    {
        public int Length
        {
            get
            {
                return this._length;
            }
        }

        public XYPoint[] PointsArray()
        {
            return this._Points;
        }

        /// <summary>
        /// A null argument is ignored, so the previous points and Length stay as they were.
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
        /// Binary search assuming points are sorted by ascending X. Returns the index of the first
        /// point with X &gt;= rangeStart, or -1 when there are no points, the first X lies past
        /// rangeEnd, or every X lies before rangeStart. Only the first point is checked against
        /// rangeEnd.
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
        /// Steps back one point so a drawn segment can start just before the range; -1 and 0 are
        /// returned unchanged.
        /// </summary>
        public int FindPointBeforeStart(double start, double end)
        {
            var num = this.FindFirstPointAfterStart(start, end);
            if (num > 0)
            {
                num--;
            }
            return num;
        }

        /// <summary>
        /// Returns the index whose X is nearest to find. If find lies past the last point, the last
        /// index is returned, and -1 only when there are no points.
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
            var num2 = this.FindFirstPeak(find);
            if (num2 >= 0)
            {
                if ((num2 == 0) || (length == 1))
                {
                    return 0;
                }
                // Compares against the point just before the first one at or after find. For X
                // values 1 and 3 and find 1.5, index 0 is nearer. On a tie the later point wins.
                var num3 = num2 - 1;
                if (Math.Abs((this._Points[num3].X - find)) < Math.Abs((this._Points[num2].X - find)))
                {
                    return num3;
                }
            }
            else
            {
                num2 = length - 1;
            }
            return num2;
        }

        /// <summary>
        /// Same sorted binary search as FindFirstPointAfterStart but with no upper bound, so any
        /// point at or past start counts.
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

        public int CountAdditionalPoints
        {
            get;
            set;
        }

        public double GetMaximumY()
        {
            // With no points the result is 0.0, not an infinity.
            double num = 0.0;
            if (_length > 0)
            {
                num = _Points[0].Y;
            }
            for (var i = 1; i < _length; i++)
            {
                var num3 = _Points[i].Y;
                if (num3 > num)
                {
                    num = num3;
                }
            }
            return num;
        }

        public double GetMinimumY()
        {
            double num = 0.0;
            if (_length > 0)
            {
                num = _Points[0].Y;
            }
            for (var i = 1; i < _length; i++)
            {
                var num3 = _Points[i].Y;
                if (num3 < num)
                {
                    num = num3;
                }
            }
            return num;
        }

        public int GetIndexOfMaximumY()
        {
            // Returns 0 both when there are no points and when the first point is the largest; the
            // first index wins ties because only a strictly greater value moves it.
            var num = 0;
            double num2 = 0.0;
            if (_length > 0)
            {
                num2 = _Points[0].Y;
            }
            for (var i = 1; i < _length; i++)
            {
                var num4 = _Points[i].Y;
                if (num4 > num2)
                {
                    num2 = num4;
                    num = i;
                }
            }
            return num;
        }

        /// <summary>
        /// Returns 0.0 when no point falls in the range, which cannot be told apart from a real
        /// maximum of 0.
        /// </summary>
        public double GetMaximumYOverXRange(double startRange, double endRange)
        {
            double num = 0.0;
            var num2 = FindFirstPeak(startRange);
            if (num2 < 0)
            {
                return 0.0;
            }
            // Seeds the maximum from the first point in range so that ranges of negative values
            // still give their true maximum.
            if ((num2 < _length) && (_Points[num2].X <= endRange))
            {
                num = _Points[num2].Y;
                num2++;
            }
            while ((num2 < _length) && (_Points[num2].X <= endRange))
            {
                var num3 = _Points[num2].Y;
                if (num3 > num)
                {
                    num = num3;
                }
                num2++;
            }
            return num;
        }

        /// <summary>
        /// Returns 0 when no point falls in the range, the same value as a real match at index 0.
        /// </summary>
        public int GetIndexOfMaximumYOverXRange(double startRange, double endRange)
        {
            double num = 0.0;
            var num2 = 0;
            var num3 = FindFirstPeak(startRange);
            if (num3 < 0)
            {
                return 0;
            }
            if ((num3 < _length) && (_Points[num3].X <= endRange))
            {
                num = _Points[num3].Y;
                num2 = num3;
                num3++;
            }
            while ((num3 < _length) && (_Points[num3].X <= endRange))
            {
                var num4 = _Points[num3].Y;
                if (num4 > num)
                {
                    num = num4;
                    num2 = num3;
                }
                num3++;
            }
            return num2;
        }

        public double X(int index) => _Points[index].X;

        public double Y(int index) => _Points[index].Y;

        /// <summary>
        /// Returns a new point built from X and Y, so changing it leaves the stored array
        /// unchanged.
        /// </summary>
        public XYPoint Point(int index) => new XYPoint { X = _Points[index].X, Y = _Points[index].Y };

        /// <summary>
        /// Grows the array and copies data after the current Length. CountAdditionalPoints records
        /// only the size of this last batch, not a running total.
        /// </summary>
        public void Append(XYPoint[] data)
        {
            var num = this.Length;
            var num2 = this.Length + data.Length;
            Array.Resize<XYPoint>(ref this._Points, num2);
            this._length = num2;
            foreach (XYPoint xypoint in data)
            {
                this._Points[num] = xypoint;
                num++;
            }
            CountAdditionalPoints = data.Length;
        }

        private int _length;
        private XYPoint[] _Points = new XYPoint[0];
    }
}
