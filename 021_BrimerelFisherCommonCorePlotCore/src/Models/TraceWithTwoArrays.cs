using System;
using System.Collections.Generic;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore.Models
{
    /// <summary>
    /// TraceWithTwoArrays class
    /// </summary>
    public class TraceWithTwoArrays : IPeaksTraceData
    {
        /// <summary>
        /// Intensity
        /// </summary>
        protected readonly IList<double> Intensity;
        /// <summary>
        /// Time
        /// </summary>
        protected readonly IList<double> Time;
        /// <summary>
        /// The length comes from the time list when the object is built; the intensity list is
        /// assumed to be at least this long, and later changes to the list are not seen.
        /// </summary>
        private readonly int _length;
        /// <summary>
        /// Initializes a new instance of the TraceWithTwoArrays class.
        /// </summary>
        /// <param name="chroInten">chroInten</param>
        /// <param name="chroTime">chroTime</param>
        public TraceWithTwoArrays(IList<double> chroInten, IList<double> chroTime)
        {
            Intensity = chroInten;
            Time = chroTime;
            _length = Time.Count;
        }

        /// <summary>
        /// The point at the scan position
        /// </summary>
        /// <param name="index">Scan position (0..Length-1)</param>
        /// <returns>XYPoint object</returns>
        public XYPoint Point(int index)
        {
            return new XYPoint {X = Time[index], Y = Intensity[index]};
        }

        /// <summary>
        /// From IXYData
        /// </summary>
        /// <param name="index">scan index</param>
        /// <returns>double value</returns>
        public double X(int index)
        {
            return Time[index];
        }

        /// <summary>
        /// From IXYData
        /// </summary>
        /// <param name="index">scan index</param>
        /// <returns>double value</returns>
        public double Y(int index)
        {
            return Intensity[index];
        }

        /// <summary>
        /// Standard find routine to bisect a position which should be the retention time
        /// </summary>
        /// <param name="find">the rt to find</param>
        /// <returns>The index of the point nearest</returns>
        public int FindPoint(double find)
        {
            if (Time == null)
                return -1;
            int length = _length;
            if (length == 0)
                return -1;
            // FindFirstPeak gives the first index with Time >= find, so the nearest point is that
            // one or the one before it. For times 1,2,3 and find 2.4, found is 2 (time 3), and the
            // index of time 2 is returned because it is closer.
            int found = FindFirstPeak(find);
            if (found >= 0)
            {
                // When the distances are equal, the later point wins.
                if (found == 0 || length == 1)
                    return 0;
                int other = found - 1;
                if ((Math.Abs(Time[other] - find) < Math.Abs(Time[found] - find)))
                    return other;
            }
            else
                found = length - 1;

            return found;
        }
        /// <summary>
        /// Find first peak
        /// </summary>
        /// <param name="start">Start</param>
        /// <returns>value</returns>
        public int FindFirstPeak(double start)
        {
            // Times must be in ascending order for the bisection. Returns the first index with
            // Time >= start, or -1 when every time is below start.
            if (Intensity == null)
                return -1;
            int length = _length;
            if (length == 0)
                return -1;
            if (Time[0] >= start)
                return 0;
            int before = 0;
            int after = length - 1;
            if (Time[after] < start)
                return -1;
            // Holds Time[before] < start <= Time[after]; the loop stops when the two are next to
            // each other.
            while (after > before + 1)
            {
                int half = (after + before) / 2;
                if ((Time[half]) < start)
                    before = half;
                else
                    after = half;
            }
            return after;
        }



        /// <summary>
        /// This returns all points inside the range but including, if needed, the one just
        /// before.  What is returned is a list of points within the IChroDataX.Points list.
        /// </summary>
        /// <param name="rangeStart">Start X axis coordinate</param>
        /// <param name="rangeEnd">End X axis coordinate</param>
        /// <returns>Index of the first in the list of points</returns>
        public int FindFirstPointAfterStart(double rangeStart, double rangeEnd)
        {
            if (Time == null)
                return -1;
            if (rangeStart > rangeEnd)
                return -1;
            int length = _length;
            if (length == 0)
                return -1;
            // Returns the first index with Time >= rangeStart, or -1 when no point falls inside
            // the range; it does not step back to the point before.
            if (Time[0] > rangeEnd)
                return -1;  // y values are all outside range.
            if (Time[0] >= rangeStart)
                return 0;
            int before = 0;
            int after = length - 1;
            if (Time[after] < rangeStart)
                return -1;
            while (after > before + 1)
            {
                int half = (after + before) / 2;
                if ((Time[half]) < rangeStart)
                    before = half;
                else
                    after = half;
            }
            return after;
        }

        /// <summary>
        /// Gets the length of the underlying list
        /// </summary>
        public int Length { get { return _length; } }
        /// <summary>
        /// Gets or sets the Count of additional points
        /// </summary>
        public int CountAdditionalPoints { get; set; }

        /// <summary>
        /// Get the maximum Y coordinate
        /// </summary>
        /// <returns>double value</returns>
        public double GetMaximumY()
        {
            int i;
            // An empty trace gives 0.
            double intensityMaximum = 0;
            if (_length > 0)
            {
                intensityMaximum = Intensity[0];
            }
            for (i = 1; i < _length; i++)
            {
                double intens = Intensity[i];
                if (intens > intensityMaximum)
                    intensityMaximum = intens;
            }
            return intensityMaximum;
        }

        /// <summary>
        /// GetMinimumY method
        /// </summary>
        /// <returns>double value</returns>
        public double GetMinimumY()
        {
            int i;
            double intensityMinimum = 0;
            if (_length > 0)
            {
                intensityMinimum = Intensity[0];
            }
            for (i = 1; i < _length; i++)
            {
                double intens = Intensity[i];
                if (intens < intensityMinimum)
                    intensityMinimum = intens;
            }
            return intensityMinimum;
        }

        /// <summary>
        /// Get the index of the minimum Y coordinate
        /// </summary>
        /// <returns>int value</returns>
        public int GetIndexOfMinimumY()
        {
            int i;
            // Returns -1 when empty; on ties the first index found is kept.
            int index = -1;
            double intensityMaximum = 0;
            if (_length > 0)
            {
                intensityMaximum = Intensity[0];
                index = 0;
            }
            for (i = 1; i < _length; i++)
            {
                double intens = Intensity[i];
                if (intens < intensityMaximum)
                {
                    intensityMaximum = intens;
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Get the index of the maximum Y coordinate
        /// </summary>
        /// <returns>int value</returns>
        public int GetIndexOfMaximumY()
        {
            int i;
            int index = -1;
            double intensityMaximum = 0;
            if (_length > 0)
            {
                intensityMaximum = Intensity[0];
                index = 0;
            }
            for (i = 1; i < _length; i++)
            {
                double intens = Intensity[i];
                if (intens > intensityMaximum)
                {
                    intensityMaximum = intens;
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Get the Maximum Y Over Time Range.
        /// </summary>
        /// <param name="startRange">Range from value.</param>
        /// <param name="endRange">Range to value.</param>
        /// <returns>double value</returns>
        public double GetMaximumYOverXRange(double startRange, double endRange)
        {
            // Gives 0 when no point lies at or after startRange, and 0 can also win over values
            // that are all negative.
            double intensityMaximum = 0;
            // Find the first peak at or after the start point
            int iStart = FindFirstPeak(startRange);

            // No peaks so return 0
            if (iStart < 0)
                return 0;

            // If this value is less than or equal to the end range I use this
            // value as the starting maximum
            if (iStart < _length && (Time[iStart] <= endRange))
            {
                // Assign the first value as the starting maximum
                intensityMaximum = Intensity[iStart];
                // The first point is skipped only when it falls inside the range.
                iStart++;
            }

            // Everything is below so we are done.
            if (Time[_length - 1] <= endRange)
            {
                // Process the remaining data.
                for (; iStart < _length; iStart++)
                {
                    if (Intensity[iStart] > intensityMaximum)
                        intensityMaximum = Intensity[iStart];
                }
            }
            else
            {
                // This path runs only when some time is above endRange, so the loop stops inside
                // the list.
                while (Time[iStart] <= endRange)
                {
                    if (Intensity[iStart] > intensityMaximum)
                        intensityMaximum = Intensity[iStart];
                    iStart++;
                }
            }

            return intensityMaximum;
        }

        /// <summary>
        /// Get the maximum and minimum limits over a range.
        /// </summary>
        /// <param name="startRange">Starting x axis value.</param>
        /// <param name="endRange">Ending x axis value.</param>
        /// <returns>Double Range Structure containing maximum and minimum y axis values.</returns>
        public DoubleRange GetLimitsOverXRange(double startRange, double endRange)
        {
            // If the first point after start is past endRange, both values stay 0, so the range
            // always includes zero in that case.
            double intensityMaximum = 0;
            double intensityMinimum = 0;

            int iStart = FindFirstPeak(startRange);

            if (iStart < 0)
                return new DoubleRange(0,0);

            if (iStart < _length && (Time[iStart] <= endRange))
            {
                intensityMinimum = intensityMaximum = Intensity[iStart];
                iStart++;
            }

            // The end is exclusive. A point exactly on endRange (within 1e-20) is included by
            // stepping past it.
            int end = FindFirstPeak(endRange);
            if (end < 0)
            {
                end = _length;
            }
            else if (end >= _length)
            {
                end = _length;
            }
            else if (Math.Abs(Time[end] - endRange) < 1e-20)
            {
                end++;
            }

            while (iStart < end)
            {
                double intenValue = Intensity[iStart];

                if (intenValue > intensityMaximum)
                {
                    intensityMaximum = intenValue;
                }
                if (intenValue < intensityMinimum)
                {
                    intensityMinimum = intenValue;
                }
                iStart++;
            }
            return new DoubleRange(intensityMinimum, intensityMaximum);
        }
        /// <summary>
        /// Gets the Limits of Y
        /// </summary>
        /// <returns>DoubleRange indicating the Limits of Y</returns>
        public DoubleRange GetLimitsOfY()
        {
            // An empty trace gives the range 0..0.
            if (_length <= 0)
                return new DoubleRange(0, 0);
            double intensityMaximum;
            double intensityMinimum = intensityMaximum = Intensity[0];
            for (int i = 1; i < _length; i++)
            {
                double intenValue = Intensity[i];

                if (intenValue > intensityMaximum)
                {
                    intensityMaximum = intenValue;
                }
                if (intenValue < intensityMinimum)
                {
                    intensityMinimum = intenValue;
                }
            }
            return new DoubleRange(intensityMinimum, intensityMaximum);
        }

        /// <summary>
        /// Gets the Index Of Maximum Y Over X range.
        /// </summary>
        /// <param name="startRange">startRange</param>
        /// <param name="endRange">endRange</param>
        /// <returns>Index for maximum Y Over X range</returns>
        public int GetIndexOfMaximumYOverXRange(double startRange, double endRange)
        {
            double intensityMaximum = 0;
            // -1 when no point lies inside the range.
            int maximumIndex = -1;

            // Find the first peak at or after the start point
            int iStart = FindFirstPeak(startRange);

            // No peaks so return -1
            if (iStart < 0)
                return -1;

            // If this value is less than or equal to the end range I use this
            // value as the starting maximum
            if (iStart < _length && (Time[iStart] <= endRange))
            {
                // Assign the first value as the starting maximum
                intensityMaximum = Intensity[iStart];
                maximumIndex = iStart;
                iStart++;
            }

            while (iStart < _length && Time[iStart] <= endRange)
            {
                double intenValue = Intensity[iStart];
                if (intenValue > intensityMaximum)
                {
                    intensityMaximum = intenValue;
                    maximumIndex = iStart;
                }
                iStart++;
            }
            return maximumIndex;
        }

        /// <summary>
        /// Get the Absolute Maximum Y Over Time Range.
        /// </summary>
        /// <param name="startRange">Range from value.</param>
        /// <param name="endRange">Range to value.</param>
        /// <returns>double value</returns>
        public double GetAbsoluteMaximumYOverXRange(double startRange, double endRange)
        {
            double intensityMaximum = 0;
            // Returns -1 when no point lies at or after startRange, unlike the 0 returned by the
            // signed versions.
            int iStart = FindFirstPeak(startRange);

            if (iStart < 0)
                return -1;

            if (iStart < _length && (Time[iStart] <= endRange))
            {
                intensityMaximum = Math.Abs(Intensity[iStart]);
                iStart++;
            }

            while (iStart < _length && Time[iStart] <= endRange)
            {
                double intenValue = Math.Abs(Intensity[iStart]);
                if (intenValue > intensityMaximum)
                {
                    intensityMaximum = intenValue;
                }
                iStart++;
            }
            return intensityMaximum;
        }

        /// <summary>
        /// Gets the Minimum Y Over X Range
        /// </summary>
        /// <param name="startRange">startRange</param>
        /// <param name="endRange">endRange</param>
        /// <returns>Minimum in X range</returns>
        public double GetMinimumYOverXRange(double startRange, double endRange)
        {
            double intensityMinimum = 0;
            IList<double> intensityData = Intensity;
            IList<double> timeData = Time;

            // Starts at 0 unless the first point is inside the range, so positive data can report
            // 0.
            int iStart = FindFirstPeak(startRange);

            if (iStart < 0)
                return 0;

            if (iStart < _length && (timeData[iStart] <= endRange))
            {
                intensityMinimum = intensityData[iStart];
                iStart++;
            }

            int end = FindFirstPeak(endRange);
            if (end < 0)
            {
                end = _length;
            }
            else if (end >= _length)
            {
                end = _length;
            }
            else if (Math.Abs(timeData[end] - endRange) < 1e-20)
            {
                end++;
            }

            while (iStart < end)
            {
                if (intensityData[iStart] < intensityMinimum)
                {
                    intensityMinimum = intensityData[iStart];
                }
                iStart++;
            }
            return intensityMinimum;
        }

        /// <summary>
        /// Gets a PeaksPoint from the data
        /// </summary>
        /// <param name="point">point</param>
        /// <returns>Peaks Point</returns>
        public virtual PeaksPoint this[int point]
        {
            get
            {
                // The base point has no scan or base-peak data; subclasses add those.
                return new PeaksPoint { Position = Time[point], Intensity = Intensity[point] };
            }
        }
    }
}
