namespace BrimerelFisher.CommonCore.PlotCore
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Xml.Serialization;
    using BrimerelFisher.CommonCore.Data;
    using BrimerelFisher.CommonCore.PlotCore.Interfaces;

    /// <summary>
    /// Data points drawn with sticks, used by XML serianization, binary serialization wants to
    /// use Position, Intensity.
    /// </summary>
    public class PeaksPointArray : IPeaksTraceData
    {
        /// <summary>
        /// The actual stick mass spec points
        /// </summary>
        private PeaksPoint[] _points;

        /// <summary>
        /// The actual number of points available
        /// </summary>
        private int _length;

        /// <summary>
        /// Gets the length of the array.
        /// </summary>
        /// <value>The length of the array.</value>
        public int Length
        {
            get { return this._length; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PeaksPointArray"/> class.
        /// </summary>
        public PeaksPointArray()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PeaksPointArray"/> class.
        /// </summary>
        /// <param name="reader">The reader for reading the array.</param>
        /// <param name="delimiter">The delimiter for controlling the array reading.</param>
        public PeaksPointArray(TextReader reader, char[] delimiter)
        {
            // Reads one point per line; lines with fewer than two fields are skipped, while a line
            // whose numbers fail to parse is still added with those fields left at 0.
            List<PeaksPoint> points = new List<PeaksPoint>();

            string currentLine;
            while ((currentLine = reader.ReadLine()) != null)
            {
                // A delimiter repeated in a row gives empty fields, which fail to parse and leave
                // the value at 0.
                string[] split = currentLine.Split(delimiter);
                int length = split.Length;
                if (length >= 2)
                {
                    // Attempt to convert numbers.
                    PeaksPoint addPoint = new PeaksPoint();
                    double result;
                    // Invariant culture means a dot decimal separator is expected, whatever the
                    // machine's locale.
                    if (double.TryParse(split[0], NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                    {
                        addPoint.Position = result;
                    }
                    
                    if (double.TryParse(split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                    {
                        addPoint.Intensity = result;
                    }

                    // Now if we have any fields convert the remaining ones if there are any
                    addPoint = ReadOptionalValues(split, length, addPoint);

                    // Every valid line has to be added - I cannot skip any line.
                    points.Add(addPoint);
                }
            }
            // The list is turned into an array, so Length equals the number of accepted lines;
            // zero lines gives an empty array.
            this.PointsArray(points.ToArray());
        }

        /// <summary>
        /// Read optional values into the stick point structure.
        /// </summary>
        /// <param name="split">Split the line using the delimiters.</param>
        /// <param name="length">The length of the split array.</param>
        /// <param name="peakBeingRead">Add the information to this structure.</param>
        /// <returns>A stick mass spec point.</returns>
        private static PeaksPoint ReadOptionalValues(string[] split, int length, PeaksPoint peakBeingRead)
        {
            // Field 3 is the base peak mass and field 4 the scan position; any fields after that
            // are ignored.
            if (length < 3)
            {
                return peakBeingRead;
            }

            double basePeak;
            if (double.TryParse(split[2], NumberStyles.Float, CultureInfo.InvariantCulture, out basePeak))
            {
                peakBeingRead.BasePeakMass = basePeak;
            }

            if (length < 4)
            {
                return peakBeingRead;
            }

            int scanPosition;
            // The scan field must be an integer; text like "12.0" fails to parse and the scan
            // position stays 0.
            if (int.TryParse(split[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out scanPosition))
            {
                peakBeingRead.ScanPosition = scanPosition;
            }

            return peakBeingRead;
        }
        
        /// <summary>
        /// From the given intensities, times, and scans, fill an array of peak points.
        /// </summary>
        /// <param name="intensities">The intensities.</param>
        /// <param name="times">The times.</param>
        /// <param name="scans">The scans.</param>
        /// <returns>The peak points array created from the lists.</returns>
        public static PeaksPointArray FromArrays(IList<double> intensities, IList<double> times, IList<int> scans)
        {
            // All lists are indexed with the count of intensities, so times and scans must be at
            // least that long or an out-of-range exception is thrown.
            var peakPoints = new PeaksPoint[intensities.Count];
            for (int i = 0; i < intensities.Count; i++)
            {
                peakPoints[i].Intensity = intensities[i];
                peakPoints[i].Position = times[i];
                peakPoints[i].ScanPosition = scans[i];
            }

            PeaksPointArray result = new PeaksPointArray();
            result.PointsArray(peakPoints);
            return result;
        }

        /// <summary>
        /// From the given intensities and times, fill an array of peak points.
        /// </summary>
        /// <param name="intensities">The intensities.</param>
        /// <param name="times">The times.</param>
        /// <returns>The peak points array created from the lists/.</returns>
        public static PeaksPointArray FromArrays(IList<double> intensities, IList<double> times)
        {
            var peakPoints = new PeaksPoint[intensities.Count];
            for (int i = 0; i < intensities.Count; i++)
            {
                peakPoints[i].Intensity = intensities[i];
                peakPoints[i].Position = times[i];
                // Without scan numbers, scans are numbered from 1: the third point gets scan 3.
                peakPoints[i].ScanPosition = i + 1;
            }

            PeaksPointArray result = new PeaksPointArray();
            result.PointsArray(peakPoints);
            return result;
        }

        /// <summary>
        /// From the given intensities, times, and base peaks, fill an array of peak points.
        /// </summary>
        /// <param name="intensities">The intensities.</param>
        /// <param name="positions">The times.</param>
        /// <param name="basePeaks">The base Peaks.</param>
        /// <param name="scans">The scans.</param>
        /// <returns>The peak points array created from the lists/.</returns>
        public static PeaksPointArray FromArrays(IList<double> intensities, IList<double> positions, IList<int> scans, IList<double> basePeaks)
        {
            var peakPoints = new PeaksPoint[intensities.Count];
            for (int i = 0; i < intensities.Count; i++)
            {
                peakPoints[i].Intensity = intensities[i];
                peakPoints[i].Position = positions[i];
                peakPoints[i].ScanPosition = scans[i];
                peakPoints[i].BasePeakMass = basePeaks[i];
            }

            PeaksPointArray result = new PeaksPointArray();
            result.PointsArray(peakPoints);
            return result;
        }

        /// <summary>
        /// Gets the peaks point array being proxied (in this case, only used for copying)
        /// </summary>
        /// <returns>Value Points.</returns>
        public PeaksPoint[] PointsArray()
        {
            return _points;
        }

        /// <summary>
        /// Establish the peaks points to be proxied.
        /// </summary>
        /// <param name="value">This should be a value to proxy.points</param>
        public void PointsArray(PeaksPoint[] value)
        {
            // A null value is ignored, so the previous points and length are kept.
            if (value != null)
            {
                // The array is kept as given, not copied, so later changes by the caller show up
                // here.
                _points = value;
                _length = value.Length;
            }
        }

        /// <summary>
        /// Gets or sets the point at the given index.
        /// </summary>
        public PeaksPoint this[int index] { get { return this._points[index]; } set { this._points[index] = value; } }

        /// <summary>
        /// Searches the first point after the start of the indicated range,
        /// at or after the absolute beginning of the array.
        /// </summary>
        /// <param name="rangeStart">The range start.</param>
        /// <param name="rangeEnd">The range end.</param>
        /// <returns>The closest value within the range.</returns>
        public int FindFirstPointAfterStart(double rangeStart, double rangeEnd)
        {
            // Must not return a value not in the range
            if (_points == null)
            {
                return -1;
            }

            // A reversed range has no points, so -1 is returned.
            if (rangeStart > rangeEnd)
            {
                return -1;
            }

            int length = _points.GetLength(0);
            if (length == 0)
            {
                return -1;
            }

            // Positions are taken as ascending; the binary search below relies on this.
            if (_points[0].Position > rangeEnd)
            {
                return -1;
            }

            if (_points[0].Position >= rangeStart)
            {
                return 0;
            }

            int locLow = 0;
            int locHigh = length - 1;
            if (_points[locHigh].Position < rangeStart)
            {
                return -1;
            }

            // Loop invariant: Position at locLow is below rangeStart and Position at locHigh is at
            // or above it; it stops when the two are next to each other, so locHigh is the first
            // point at or after rangeStart. Example: positions 1,3,5,7 with rangeStart 4 gives 2.
            while (locHigh > locLow + 1)
            {
                int probe = (locHigh + locLow) / 2;
                if (_points[probe].Position < rangeStart)
                {
                    locLow = probe;
                }
                else
                {
                    locHigh = probe;
                }
            }

            // The result may lie beyond rangeEnd when no point falls inside the range, as only the
            // first point is compared with rangeEnd.
            return locHigh;
        }

        /// <summary>
        /// Finds the last point before the absolute start of the range,
        /// which is not defined at what it is if none lies outside of the range.
        /// </summary>
        /// <param name="start">The community start.</param>
        /// <param name="end">The community end.</param>
        /// <returns>The last point before the start of the range.</returns>
        public int FindPointBeforeStart(double start, double end)
        {
            int lowerPoint = this.FindFirstPointAfterStart(start, end);
            // Steps back one index when possible; a result of 0 or -1 is passed through unchanged.
            if (lowerPoint > 0)
            {
                lowerPoint--;
            }

            return lowerPoint;
        }

        /// <summary>
        /// Finds the first point nearest to the requested x value.
        /// </summary>
        /// <param name="find">The to find.</param>
        /// <returns>The closes position to the desired value.</returns>
        public int FindPoint(double find)
        {
            if (_points == null)
            {
                return -1;
            }

            int length = _points.GetLength(0);
            if (length == 0)
            {
                return -1;
            }

            int locFirst = FindFirstPeak(find);
            if (locFirst >= 0)
            {
                // A single point, or a find value at or before the first point, always gives index
                // 0.
                if (locFirst == 0 || length == 1)
                {
                    return 0;
                }

                int locPrev = locFirst - 1;
                // Picks the nearer of the two neighbours; on a tie the later point wins, because
                // the comparison is strict.
                if (Math.Abs(_points[locPrev].Position - find) < Math.Abs(_points[locFirst].Position - find))
                {
                    return locPrev;
                }
            }
            else
            {
                // A find value above every position gives the last point.
                locFirst = length - 1;
            }

            return locFirst;
        }

        /// <summary>
        /// Search the first mass spec point that is at or after the start position.
        /// </summary>
        /// <param name="start">The minimum start value that will be returned.</param>
        /// <returns>The first value that is at or after the start value.</returns>
        public int FindFirstPeak(double start)
        {
            if (_points == null)
            {
                return -1;
            }

            int length = _points.GetLength(0);
            if (length == 0)
            {
                return -1;
            }

            if (_points[0].Position >= start)
            {
                return 0;
            }

            int locLow = 0;
            int locHigh = length - 1;
            if (_points[locHigh].Position < start)
            {
                return -1;
            }

            // Same binary search as FindFirstPointAfterStart, without the end-of-range checks.
            while (locHigh > locLow + 1)
            {
                int probe = (locHigh + locLow) / 2;
                if (_points[probe].Position < start)
                {
                    locLow = probe;
                }
                else
                {
                    locHigh = probe;
                }
            }

            return locHigh;
        }

        /// <summary>
        /// Gets or sets the additional added points in case they are added.
        /// </summary>
        public int CountAdditionalPoints { get; set; }

        /// <summary>
        /// Gets a point along the horizontal axis.
        /// </summary>
        /// <param name="index">The index into the array.</param>
        /// <returns>The value of X with the given index.</returns>
        public double X(int index)
        {
            return this._points[index].Position;
        }

        /// <summary>
        /// Gets a point along the vertical axis.
        /// </summary>
        /// <param name="index">The index into the array.</param>
        /// <returns>The value of Y with the given index.</returns>
        public double Y(int index)
        {
            return this._points[index].Intensity;
        }

        /// <summary>
        /// Gets an XY point at the indicated position.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The XY point.</returns>
        public XYPoint Point(int index)
        {
            return new XYPoint { X = this._points[index].Position, Y = this._points[index].Intensity };
        }

        /// <summary>
        /// Appends the specified data to the buffer.
        /// </summary>
        /// <param name="data">Stick points we are appending to our current buffer.</param>
        public void Append(PeaksPoint[] data)
        {
            int length = Length;
            // Resize also works when _points is null, so appending to an empty array creates it.
            Array.Resize(ref _points, length + data.Length);
            for (int i = 0; i < data.Length; i++)
            {
                this._points[length + i] = data[i];
            }

            // Holds only the size of the latest append, not a running total.
            this.CountAdditionalPoints = data.Length;
            _length = this._points.Length;
        }

        /// <summary>
        /// Gets the maximum y value.
        /// </summary>
        /// <returns>The maximum Y value of the array.</returns>
        public double GetMaximumY()
        {
            int i;
            // An empty array gives 0 rather than a sentinel value.
            double max = 0;
            if (_length > 0)
            {
                max = _points[0].Intensity;
            }

            for (i = 1; i < this._length; i++)
            {
                double compare = _points[i].Intensity;
                if (compare > max)
                {
                    max = compare;
                }
            }

            return max;
        }

        /// <summary>
        /// Gets the minimum y value.
        /// </summary>
        /// <returns>The minimum Y value of the array.</returns>
        public double GetMinimumY()
        {
            int i;
            PeaksPoint[] points = this._points;
            int length = this._length;
            double min = 0;
            if (_length > 0)
            {
                min = points[0].Intensity;
            }

            for (i = 1; i < length; i++)
            {
                if (points[i].Intensity < min)
                {
                    min = points[i].Intensity;
                }
            }

            return min;
        }

        /// <summary>
        /// Gets the index value that has the maximum y.
        /// </summary>
        /// <returns>The index value raised by calling.</returns>
        public int GetIndexOfMaximumY()
        {
            int i;
            // -1 is returned only when the array is empty; on equal values the first index wins.
            int maxIndex = -1;
            double max = 0;
            if (_length > 0)
            {
                max = _points[0].Intensity;
                maxIndex = 0;
            }

            for (i = 1; i < this._length; i++)
            {
                double compare = _points[i].Intensity;
                if (compare > max)
                {
                    max = compare;
                    maxIndex = i;
                }
            }

            return maxIndex;
        }

        /// <summary>
        /// Gets the index value that has the minimum y.
        /// </summary>
        /// <returns>The index of the minimum y value.</returns>
        public int GetIndexOfMinimumY()
        {
            int i;
            int minIndex = -1;
            double min = 0;
            if (_length > 0)
            {
                min = _points[0].Intensity;
                minIndex = 0;
            }

            for (i = 1; i < this._length; i++)
            {
                double compare = _points[i].Intensity;
                if (compare < min)
                {
                    min = compare;
                    minIndex = i;
                }
            }

            return minIndex;
        }

        /// <summary>
        /// Gets the maximum y value between the given two minimum and maximum values.
        /// </summary>
        /// <param name="startRange">The start range.</param>
        /// <param name="endRange">The end range to find the maximum y.</param>
        /// <returns>The value found y value between the x values given.</returns>
        public double GetMaximumYOverXRange(double startRange, double endRange)
        {
            double returnValue = 0;

            PeaksPoint[] points = _points;
            int length = _length;
            // Past this check, peaks is a valid index, because FindFirstPeak returns either -1 or
            // an index into the array.
            int peaks = FindFirstPeak(startRange);

            if (peaks < 0)
            {
                return 0;
            }

            if (peaks < length && points[peaks].Position <= endRange)
            {
                returnValue = points[peaks].Intensity;
                peaks++;
            }

            // When the last point is inside the range, every point from peaks onward counts, so
            // scanning can stop at the array end instead of testing each position.
            if (points[length - 1].Position <= endRange)
            {
                // Work is split only above 50000 points, where the cost of starting workers pays
                // off.
                if (length - peaks > 50000)
                {
                    // Since this can take some time for a big collection of objects,
                    // we will do our best with a high end CPU to partition the work, and
                    // immediately dive into our threads.
                    var loops = ((length - peaks) / 50000) + 1;
                    var subrange = (length - peaks) / loops;

                    var parts = new IndexRangeMax[loops];

                    for (int i = 0; i < loops; ++i)
                    {
                        var min = (subrange * i) + peaks;
                        // Every chunk covers [min, min+subrange), and the last chunk stretches to
                        // length so the remainder from integer division is still scanned.
                        var max = length;

                        if (i < loops - 1)
                        {
                            max = min + subrange;
                        }

                        // Each chunk starts from the running maximum, so a chunk with lower values
                        // returns that maximum unchanged.
                        parts[i] = new IndexRangeMax(points, min, max) { MaxValue = returnValue };
                    }

                    var tasky = new ParallelSmallTasks { MaxWorkers = System.Environment.ProcessorCount };
                    tasky.RunInParallel(parts);

                    for (int i = 0; i < loops; ++i)
                    {
                        if (parts[i].MaxValue > returnValue)
                        {
                            returnValue = parts[i].MaxValue;
                        }
                    }
                }
                else
                {
                    returnValue = GetMaxInIndexRange(returnValue, points, peaks, length);
                }
            }
            else
            {
                // Ends without a bounds check, because the last point is known to lie past
                // endRange.
                while (points[peaks].Position <= endRange)
                {
                    if (points[peaks].Intensity > returnValue)
                    {
                        returnValue = points[peaks].Intensity;
                    }

                    peaks++;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Gets the max in index range.
        /// </summary>
        /// <param name="maxIntensity">The maximum intensity value.</param>
        /// <param name="points">The points in the array.</param>
        /// <param name="peak">The index of the peak to find.</param>
        /// <param name="length">The maximum length of the array.</param>
        /// <returns>The maximum intensity.</returns>
        private static double GetMaxInIndexRange(double maxIntensity, PeaksPoint[] points, int peak, int length)
        {
            // Handled five points at a time to cut loop overhead; the second loop covers the up to
            // five points left over.
            for (; peak < length - 5; peak += 5)
            {
                if (points[peak].Intensity > maxIntensity)
                {
                    maxIntensity = points[peak].Intensity;
                }

                if (points[peak + 1].Intensity > maxIntensity)
                {
                    maxIntensity = points[peak + 1].Intensity;
                }

                if (points[peak + 2].Intensity > maxIntensity)
                {
                    maxIntensity = points[peak + 2].Intensity;
                }

                if (points[peak + 3].Intensity > maxIntensity)
                {
                    maxIntensity = points[peak + 3].Intensity;
                }

                if (points[peak + 4].Intensity > maxIntensity)
                {
                    maxIntensity = points[peak + 4].Intensity;
                }
            }

            for (; peak < length; peak++)
            {
                if (points[peak].Intensity > maxIntensity)
                {
                    maxIntensity = points[peak].Intensity;
                }
            }

            return maxIntensity;
        }

        /// <summary>
        /// This method is used to avoid allocating the ranges over and over again.
        /// </summary>
        private class IndexRangeMax : IExecute
        {
            /// <summary>
            /// This is a pointer to the Points collection to be queried, because it is on the
            /// PeaksPointArray it may not be allocated at the time the thread is spawned.
            /// </summary>
            private readonly PeaksPoint[] _points;

            /// <summary>
            /// Top or bottom of slices to be queried
            /// </summary>
            private readonly int _peak;

            /// <summary>
            /// Top or bottom of slices to be queried
            /// </summary>
            private readonly int _length;

            /// <summary>
            /// Initializes a new instance of the <see cref="IndexRangeMax"/> class.
            /// </summary>
            /// <param name="points">The points to query.</param>
            /// <param name="peak">The first queried near top of peak.</param>
            /// <param name="length">The final length near top of peak.</param>
            public IndexRangeMax(PeaksPoint[] points, int peak, int length)
            {
                _points = points;
                _peak = peak;
                _length = length;
            }

            /// <summary>
            /// Gets or sets the value of maximum
            /// </summary>
            public double MaxValue { get; set; }

            /// <summary>
            /// Segment of points to query.
            /// </summary>
            public void Execute()
            {
                this.MaxValue = GetMaxInIndexRange(this.MaxValue, this._points, this._peak, this._length);
            }
        }

        /// <summary>
        /// Gets the minimum y value at the indicated x scale.
        /// </summary>
        /// <param name="startRange">The first value to begin the minimum Y.</param>
        /// <param name="endRange">The end range of the minimum Y.</param>
        /// <returns>The minimum y value found in the given range.</returns>
        public double GetMinimumYOverXRange(double startRange, double endRange)
        {
            double returnValue = 0;
            int start = FindFirstPeak(startRange);
            if (start < 0)
            {
                return 0;
            }

            // The first point in range is the starting minimum; when none is in range the minimum
            // stays 0.
            if (start < this._length)
            {
                if (this._points[start].Position <= endRange)
                {
                    returnValue = this._points[start].Intensity;
                    start++;
                }
            }

            // stop is the exclusive end: the first point at or past endRange, stepped past it when
            // it equals endRange to within 10e-21.
            int stop = FindFirstPeak(endRange);
            if (stop < 0)
            {
                stop = this._length;
            }
            else if (stop >= this._length)
            {
                stop = this._length;
            }
            else if (Math.Abs(_points[stop].Position - endRange) < 10e-21)
            {
                stop++;
            }

            PeaksPoint[] points = this._points;
            while (start < stop)
            {
                if (points[start].Intensity < returnValue)
                {
                    returnValue = points[start].Intensity;
                }

                start++;
            }

            return returnValue;
        }

        /// <summary>
        /// Gets the minimum and maximum in the given range.
        /// </summary>
        /// <param name="startRange">The start range.</param>
        /// <param name="endRange">The end range.</param>
        /// <returns>The minimum and the maximum in the given range.</returns>
        public DoubleRange GetLimitsOverXRange(double startRange, double endRange)
        {
            double returnMaximum = 0;
            double returnMinimum = 0;
            int start = FindFirstPeak(startRange);
            if (start < 0)
            {
                return new DoubleRange(0, 0);
            }

            if (start < this._length)
            {
                if (this._points[start].Position <= endRange)
                {
                    returnMaximum = returnMinimum = this._points[start].Intensity;
                    start++;
                }
            }

            // Find the end
            int stop = FindFirstPeak(endRange);
            if (stop < 0)
            {
                stop = this._length;
            }
            else if (stop >= this._length)
            {
                stop = this._length;
            }
            else if (Math.Abs(_points[stop].Position - endRange) < 10e-21)
            {
                stop++;
            }

            PeaksPoint[] points = this._points;
            // Split across workers above 30000 points; chunks are sized the same way as in
            // GetMaximumYOverXRange.
            if (stop - start > 30000)
            {
                // Since this can take some time for a big collection of objects,
                // we will do our best with a high end CPU to partition the work, and
                // immediately dive into our threads.
                var loops = ((stop - start) / 30000) + 1;
                var subrange = (stop - start) / loops;
                var parts = new IndexRangeMinMax[loops];

                for (int i = 0; i < loops; ++i)
                {
                    var min = (subrange * i) + start;
                    var max = stop;

                    if (i < loops - 1)
                    {
                        max = min + subrange;
                    }

                    // Caution: this is accessing the initial returnMinimum and Maximum...
                    // it is not initialized to the start and end values themselves!
                    parts[i] = new IndexRangeMinMax(points, min, max) { MinValue = returnMinimum, MaxValue = returnMaximum };
                }

                var tasky = new ParallelSmallTasks { MaxWorkers = System.Environment.ProcessorCount };
                tasky.RunInParallel(parts);

                for (int i = 0; i < loops; ++i)
                {
                    var part = parts[i];
                    if (part.MinValue < returnMinimum)
                    {
                        returnMinimum = part.MinValue;
                    }

                    if (part.MaxValue > returnMaximum)
                    {
                        returnMaximum = part.MaxValue;
                    }
                }
            }
            else
            {
                while (start < stop)
                {
                    var value = points[start].Intensity;
                    if (value > returnMaximum)
                    {
                        returnMaximum = value;
                    }

                    if (value < returnMinimum)
                    {
                        returnMinimum = value;
                    }
                    start++;
                }
            }

            return new DoubleRange(returnMinimum, returnMaximum);
        }
       
        /// <summary>
        /// Gets the limits of Intensity.
        /// </summary>
        /// <returns>The minimum and maximum of Y in the given range.</returns>
        public DoubleRange GetLimitsOfY()
        {
            if (this._length <= 0) 
            { 
                return new DoubleRange(0, 0); 
            }
            
            // Starting from the first point, not from 0, means an array of only positive values
            // gives its true minimum.
            double returnMaximum = this._points[0].Intensity;
            double returnMinimum = returnMaximum;
            for (int start = 1; start < _length; start++)
            {
                double compare = _points[start].Intensity;
                if (compare > returnMaximum)
                {
                    returnMaximum = compare;
                }

                if (compare < returnMinimum)
                {
                    returnMinimum = compare;
                }
            }

            return new DoubleRange(returnMinimum, returnMaximum);
        }

        /// <summary>
        /// Finds in a range the index of the maximum y for the peak.
        /// </summary>
        /// <param name="startRange">The minimum x for the maximum y.</param>
        /// <param name="endRange">The maximum x for the maximum y.</param>
        /// <returns>The y value for the peak.</returns>
        public int GetIndexOfMaximumYOverXRange(double startRange, double endRange)
        {
            double returnValue = 0;
            int index = -1;

            int peaks = FindFirstPeak(startRange);
            if (peaks < 0)
            {
                return -1;
            }

            // Returns -1 when no point lies inside the range.
            if (peaks < this._length && this._points[peaks].Position <= endRange)
            {
                returnValue = this._points[peaks].Intensity;
                index = peaks;
                peaks++;
            }

            while (peaks < this._length && this._points[peaks].Position <= endRange)
            {
                double test = this._points[peaks].Intensity;
                if (test > returnValue)
                {
                    returnValue = test;
                    index = peaks;
                }

                peaks++;
            }

            return index;
        }

        /// <summary>
        /// Gets the absolute maximum y value at the x range given.
        /// </summary>
        /// <param name="startRange">The starting range.</param>
        /// <param name="endRange">The end of the x range.</param>
        /// <returns>The value found in the given range.</returns>
        public double GetAbsoluteMaximumYOverXRange(double startRange, double endRange)
        {
            double returnValue = 0;

            int peaks = FindFirstPeak(startRange);
            if (peaks < 0)
            {
                // On this path the result is -1, while an in-range search with no points gives 0.
                return -1;
            }

            if (peaks < this._length && this._points[peaks].Position <= endRange)
            {
                returnValue = Math.Abs(this._points[peaks].Intensity);
                peaks++;
            }

            while (peaks < this._length && this._points[peaks].Position <= endRange)
            {
                double test = Math.Abs(this._points[peaks].Intensity);
                if (test > returnValue)
                {
                    returnValue = test;
                }

                peaks++;
            }

            return returnValue;
        }

        /// <summary>
        /// From any trace data source create a locally defined source that can be implicitly reused.
        /// </summary>
        /// <param name="peaksTraceData">The trace data to convert.</param>
        /// <returns>A locally defined peaks point array.</returns>
        public static PeaksPointArray FromTraceData(IPeaksTraceData peaksTraceData)
        {
            var peaksPointArray = peaksTraceData as PeaksPointArray;
            if (peaksPointArray != null)
            {
                // The same instance is handed back, not a copy.
                return peaksPointArray;
            }

            peaksPointArray = new PeaksPointArray();

            var points = new PeaksPoint[peaksTraceData.Length];
            for (int i = 0; i < peaksTraceData.Length; i++)
            {
                // Each point is copied by value through the indexer of the source.
                points[i] = peaksTraceData[i];
            }

            peaksPointArray._points = points;
            peaksPointArray._length = points.Length;
            return peaksPointArray;
        }

        /// <summary>
        /// The copy from something.
        /// </summary>
        /// <param name="data">From this.</param>
        /// <param name="numberOfDataPoints">Number of points to safely copy.</param>
        internal void CopyFrom(PeaksPointArray data, int numberOfDataPoints)
        {
            var sourcePoints = data._points;
            // Copies no more than either array holds, so a count that is too big is cut down
            // rather than throwing.
            numberOfDataPoints = Math.Min(numberOfDataPoints, sourcePoints.Length);
            numberOfDataPoints = Math.Min(numberOfDataPoints, _points.Length);
            Array.Copy(sourcePoints, _points, numberOfDataPoints);
        }
    }
}
