using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Threading;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Array of peaks, each with position, intensity and optional peak data.
    /// </summary>
    public class PeaksPointArray : IXYData
    {
        /// <summary>
        /// Block size of the manually unrolled loop in GetMaxInIndexRange; changing it means
        /// changing the number of comparisons written out in that loop.
        /// </summary>
        private const int Unrolled_BlockSize = 5;

        private int _length;
        /// <summary>
        /// Starts as an empty array rather than null, so the search methods return -1 on a new
        /// instance instead of failing.
        /// </summary>
        private PeaksPoint[] _points = new PeaksPoint[0];

        /// <summary>
        /// Default constructor assumes all values-added will be specified manually
        /// </summary>
        public PeaksPointArray()
        {
        }

        /// <summary>
        /// Constructor which reads the peaks from a delimited text source.
        /// </summary>
        /// <param name="reader">Should be a pointing at a file of delimited peak positions and intensities, pairs separated optionally by delimiter on earch line (such as space or comma making the file a
        /// simple x/y format csv file, or having any number of additional values which are then the optional values below</param>
        /// <param name="delimiter">character between doubles</param>
        public PeaksPointArray(TextReader reader, char[] delimiter)
        {
            List<PeaksPoint> newPeaks = new List<PeaksPoint>();

            string line;
            // Every line is read; lines with fewer than two fields are skipped silently, and a
            // field that does not parse leaves that value at its default instead of rejecting the
            // line.
            while ((line = reader.ReadLine()) != null)
            {
                string[] split = line.Split(delimiter);
                int length = split.Length;
                if (length >= 2)
                {
                    // New standard is Position Intensity BasePeakMass but may have an alternative header with OriginalScanNumber Flags
                    PeaksPoint peakToAdd = new PeaksPoint();

                    double d;
                    // Invariant culture is used so "1.5" parses the same on machines whose culture
                    // uses a comma as the decimal separator.
                    if (double.TryParse(split[0], NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    {
                        peakToAdd.Position = d;
                    }

                    if (double.TryParse(split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    {
                        peakToAdd.Intensity = d;
                    }

                    // Important things now are optional on these lines
                    peakToAdd = ReadOptionalValues(split, length, peakToAdd);
                    newPeaks.Add(peakToAdd);
                }
            }

            // The peaks are kept in file order; the binary searches below assume positions ascend,
            // so the file must already be sorted by position.
            PointsArray(newPeaks.ToArray());
        }

        /// <summary>
        /// Number of points added by the last append
        /// </summary>
        public int CountAdditionalPoints { get; set; }

        /// <summary>
        /// Length of data
        /// </summary>
        public int Length
        {
            get { return _length; }
        }

        /// <summary>
        /// the [] operator gets/sets a peak by array index value
        /// </summary>
        /// <param name="index">Index of peak to get or set - 0 based array index not X axis</param>
        /// <returns>Gets or Sets PeaksPoint struct as a single peak</returns>
        public PeaksPoint this[int index]
        {
            get { return _points[index]; }
            set { _points[index] = value; }
        }

        /// <summary>
        /// Factory method takes arrays of intensities, positions and scan numbers.  All same-sized arrays required.
        /// </summary>
        public static PeaksPointArray FromArrays(double[] intensities, double[] times, int[] scans)
        {
            // Lengths are not compared; if times or scans is shorter than intensities the loop
            // throws IndexOutOfRangeException, and extra elements are ignored.
            if (intensities == null)
                throw new ArgumentNullException("intensities");
            if (times == null)
                throw new ArgumentNullException("times");
            if (scans == null)
                throw new ArgumentNullException("scans");

            PeaksPoint[] peaks = new PeaksPoint[intensities.Length];

            for (int i = 0; i < intensities.Length; i++)
            {
                peaks[i].Intensity = intensities[i];
                peaks[i].Position = times[i];
                peaks[i].ScanPosition = scans[i];
            }

            PeaksPointArray peak = new PeaksPointArray();
            peak.PointsArray(peaks);
            return peak;
        }

        /// <summary>
        /// Factory method takes arrays of intensities and positions.  All same-sized arrays required.
        /// </summary>
        public static PeaksPointArray FromArrays(double[] intensities, double[] times)
        {
            if (intensities == null)
                throw new ArgumentNullException("intensities");
            if (times == null)
                throw new ArgumentNullException("times");

            PeaksPoint[] peaks = new PeaksPoint[intensities.Length];

            for (int i = 0; i < intensities.Length; i++)
            {
                peaks[i].Intensity = intensities[i];
                peaks[i].Position = times[i];
                // Without scan numbers, peaks are numbered from 1, so the first peak gets scan 1,
                // not 0.
                peaks[i].ScanPosition = i + 1;
            }

            PeaksPointArray peak = new PeaksPointArray();
            peak.PointsArray(peaks);
            return peak;
        }

        /// <summary>
        /// Factory method takes arrays of intensities, positions, scan numbers and base peaks.  All same-sized arrays required.
        /// </summary>
        public static PeaksPointArray FromArrays(double[] intensities, double[] positions, int[] scans,
                                                 double[] basePeaks)
        {
            // Unlike the other overloads there are no null checks here, so a null array fails on
            // first use with NullReferenceException.
            PeaksPoint[] peaks = new PeaksPoint[intensities.Length];

            for (int i = 0; i < intensities.Length; i++)
            {
                peaks[i].Intensity = intensities[i];
                peaks[i].Position = positions[i];
                peaks[i].ScanPosition = scans[i];
                peaks[i].BasePeakMass = basePeaks[i];
            }

            PeaksPointArray peak = new PeaksPointArray();
            peak.PointsArray(peaks);
            return peak;
        }

        /// <summary>
        /// Append takes the passed in array of PeaksPoint instances, and places them on the end of the existing array in this instance
        /// </summary>
        /// <param name="data">New array of peaks to concatenate on the end of the existing array.</param>
        public void Append(PeaksPoint[] data)
        {
            int oldLength = Length;
            // The array grows by exactly the new count on every call, so each append copies all
            // existing points; many small appends cost quadratic time.
            Array.Resize(ref _points, oldLength + data.Length);

            for (int i = 0; i < data.Length; i++)
                _points[oldLength + i] = data[i];

            CountAdditionalPoints = data.Length;
            // _length is taken from the resized array, which assumes _length matched
            // _points.Length before the append.
            _length = _points.Length;
        }

        /// <summary>
        /// Finds the index of the first peak at or after the position passed in.
        /// </summary>
        public int FindFirstPeak(double start)
        {
            // No data
            if (_points == null)
                return -1;

            // Good array?
            int len = _points.GetLength(0);
            // Results are only correct if positions are sorted ascending.
            if (len == 0)
                return -1;

            // Quick escape for at start
            if (_points[0].Position >= start)
                return 0;

            // Special case as we compare between elements
            if (_points[len - 1].Position < start)
                return -1;

            // Use a binary search to reduce cost of algorithm
            int low = 0;
            int high = len - 1;

            // Loop invariant: Position[low] < start <= Position[high]. The early exits above
            // establish it, so high is the first index at or after start. Example: positions
            // 1,3,5,7 with start 4 ends with low=1, high=2.
            while (high > (low + 1))
            {
                int m = (high + low) / 2;

                if (_points[m].Position < start)
                    low = m;
                else
                    high = m;
            }

            // The checks above guarantee Position[len-1] >= start, so high is always a valid
            // index.
            return high;
        }

        /// <summary>
        /// Finds the index of the first point at or after the range start, or -1 if the data starts after the range end.
        /// </summary>
        public int FindFirstPointAfterStart(double rangeStart, double rangeEnd)
        {
            // No data
            if (_points == null)
                return -1;

            // Good array?
            int len = _points.GetLength(0);
            if (len == 0)
                return -1;

            // -1 is returned when the whole array lies after the range end, as well as when it
            // lies before the range start, so callers cannot tell the two cases apart.
            if (_points[0].Position > rangeEnd)
                return -1;

            // Quick escape for at start
            if (_points[0].Position >= rangeStart)
                return 0;

            // Special case as we compare between elements
            if (_points[len - 1].Position < rangeStart)
                return -1;

            // Use a binary search to reduce cost of algorithm
            int low = 0;
            int high = len - 1;

            while (high > (low + 1))
            {
                int m = (high + low) / 2;

                if (_points[m].Position < rangeStart)
                    low = m;
                else
                    high = m;
            }

            return high;
        }

        /// <summary>
        /// Finds closest peak to a target position
        /// </summary>
        public int FindPoint(double find)
        {
            // No data
            if (_points == null)
                return -1;

            // Good array?
            int len = _points.GetLength(0);
            if (len == 0)
                return -1;

            // Specific aim - so get a point either side
            int next = FindFirstPeak(find);

            // Is an approximation available?
            if (next >= 0)
            {
                // Do we need to compare this point and the previous, or is this wherre the trace started?
                if (next != 0 && len != 1)
                {
                    // find point either side of requested X, and return the closest
                    int previous = next - 1;

                    // If the previous position was closer, return it
                    if (Math.Abs(_points[previous].Position - find) < Math.Abs(_points[next].Position - find))
                        return previous;
                }
                return next;
            }

            // No apprixmation: use the last peak
            return len - 1;
        }

        /// <summary>
        /// As FindFirstPointAfterStart, but the data returned is the point before the start of the range.
        /// </summary>
        public int FindPointBeforeStart(double start, double end)
        {
            int retVal = FindFirstPointAfterStart(start, end);
            // Returns 0 when the first point is already in range, because there is no point before
            // it; -1 is passed through unchanged.
            if (retVal > 0)
                retVal--;

            return retVal;
        }

        /// <summary>
        /// Gets index of the first maximum point
        /// </summary>
        /// <returns>array index of the requested point</returns>
        public int GetIndexOfMaximumY()
        {
            int i;

            // Assume inconclusiveness 
            int retval = -1;
            // Returns -1 for empty data. Ties keep the earliest index because the comparison is
            // strict.
            double maxVal = 0.0;

            if (_length > 0)
            {
                maxVal = _points[0].Intensity;
                retval = 0;
            }
            for (i = 1; i < _length; i++)
            {
                double testValue = _points[i].Intensity;
                if (testValue > maxVal)
                {
                    maxVal = testValue;
                    retval = i;
                }
            }

            return retval;
        }

        /// <summary>
        /// Gets index of first point with max for the specified range
        /// </summary>
        /// <returns>array index of the first max value in the range</returns>
        public int GetIndexOfMaximumYOverXRange(double startRange, double endRange)
        {
            // -1 means no peak lies in [startRange, endRange]. The first peak in range seeds the
            // maximum, so ranges with only negative intensities still return a valid index.
            double maxVal = 0;
            int firstMaxIndex = -1;

            int xPoint = FindFirstPeak(startRange);
            if (xPoint < 0)
                return -1;

            // xPoint is never -1 here, so indexing is safe; the Position check excludes a first
            // peak that lies beyond endRange.
            if (xPoint < _length && _points[xPoint].Position <= endRange)
            {
                maxVal = _points[xPoint].Intensity;
                firstMaxIndex = xPoint;
                xPoint++;
            }

            while (xPoint < _length && _points[xPoint].Position <= endRange)
            {
                double testValue = _points[xPoint].Intensity;
                if (testValue > maxVal)
                {
                    maxVal = testValue;
                    firstMaxIndex = xPoint;
                }
                xPoint++;
            }

            return firstMaxIndex;
        }

        /// <summary>
        /// Gets the highest Y value this object knows about
        /// </summary>
        /// <returns>double value containing the highest Y Value</returns>
        public double GetMaximumY()
        {
            int i;
            double maxVal = 0.0;

            if (_length > 0)
            {
                maxVal = _points[0].Intensity;
            }

            // only equal or higher are special cases
            for (i = 1; i < _length; i++)
            {
                double testValue = _points[i].Intensity;
                if (testValue > maxVal)
                {
                    maxVal = testValue;
                }
            }

            // Returns 0 for empty data, which cannot be told apart from data whose maximum is 0.
            return maxVal;
        }
        /// <summary>
        /// Gets the highest Y value this object knows about, for a particular X range
        /// </summary>
        /// <returns>double value containing the highest Y Value for the requested X range</returns>
        public double GetMaximumYOverXRange(double startRange, double endRange)
        {
            double maxVal = 0.0;

            // Don't disturb order in this method
            PeaksPoint[] points = _points;
            int length = _length;

            int xPoint = FindFirstPeak(startRange);
            // Returns 0.0 when no peak is at or after startRange. If the range holds no peaks, the
            // result is also 0.0 rather than a sentinel.
            if (xPoint < 0)
                return 0.0;

            if (xPoint < length && points[xPoint].Position <= endRange)
            {
                maxVal = points[xPoint].Intensity;
                xPoint++;
            }
            // When the last peak lies within endRange, every remaining peak is in range and the
            // scan can run to the end without checking positions. This is the only branch split
            // across threads.
            if (points[length - 1].Position <= endRange)
            {
                if (length - xPoint > 50000)
                {
                    // Split the remaining samples into work items of at most 50,000 samples each, and run them in parallel.
                    int remainingLength = length - xPoint;
                    // Example: 120,000 remaining samples give 120000/50000+1 = 3 work items of
                    // 40,000 each. The last item takes any remainder left by the integer division.
                    int deciderWorkItemsCount = remainingLength / 50000 + 1;
                    int completedSamples = remainingLength / deciderWorkItemsCount;

                    IndexRangeMax[] runners = new IndexRangeMax[deciderWorkItemsCount];

                    for (int runnerNumber = 0; runnerNumber < deciderWorkItemsCount; runnerNumber++)
                    {
                        int startIndex = xPoint + completedSamples * runnerNumber;
                        int endIndex = length;
                        if (runnerNumber < deciderWorkItemsCount - 1)
                            endIndex = startIndex + completedSamples;

                        // Each runner is seeded with the running maximum, so the combined result
                        // also covers the first peak checked above.
                        runners[runnerNumber] = new IndexRangeMax(points, startIndex, endIndex)
                        {
                            MaxValue = maxVal
                        };
                    }

                    ParallelSmallTasks runner = new ParallelSmallTasks();
                    // RunInParallel blocks until every runner has finished, so reading MaxValue
                    // afterwards is safe.
                    runner.RunInParallel(runners);

                    for (int runnerCount = 0; runnerCount < deciderWorkItemsCount; runnerCount++)
                    {
                        if (runners[runnerCount].MaxValue > maxVal)
                            maxVal = runners[runnerCount].MaxValue;
                    }
                }
                else
                    maxVal = GetMaxInIndexRange(maxVal, points, xPoint, length);
            }
            else
            {
                // This loop stops because the last peak is known to be past endRange, so xPoint
                // cannot run off the end of the array.
                while (points[xPoint].Position <= endRange)
                {
                    if (points[xPoint].Intensity > maxVal)
                        maxVal = points[xPoint].Intensity;

                    xPoint++;
                }
            }

            return maxVal;
        }

        /// <summary>
        /// Gets the lowest Y value this object knows about
        /// </summary>
        /// <returns>double value containing the lowest Y Value</returns>
        public double GetMinimumY()
        {
            int i;
            // Returns 0 for empty data.
            double minVal = 0.0;

            PeaksPoint[] points = _points;
            int length = _length;

            // This time we want nothing if there's no data
            if (length > 0)
                minVal = points[0].Intensity;

            // only lower are special cases
            for (i = 1; i < length; i++)
            {
                double testValue = points[i].Intensity;
                if (testValue < minVal)
                    minVal = testValue;
            }

            return minVal;
        }

        /// <summary>
        /// Returns the point at the zero-based index as its X and Y values
        /// </summary>
        public XYPoint Point(int index)
        {
            return new XYPoint()
            {
                X = _points[index].Position,
                Y = _points[index].Intensity
            };
        }

        /// <summary>
        /// Returns the values directly in our array
        /// </summary>
        public PeaksPoint[] PointsArray()
        {
            // Returns the internal array itself, so changes made by a caller affect this instance.
            // After Append the reference is replaced, so references taken earlier become stale.
            return _points;
        }

        /// <summary>
        /// Allows us to set the actual array content without an accessor (our indexer handles that)
        /// </summary>
        public void PointsArray(PeaksPoint[] value)
        {

            // A null argument is ignored and the current data is kept.
            if (value == null)
                return;
            _points = value;
            _length = value.Length;
        }

        /// <summary>
        /// Returns the id'd point as just X
        /// </summary>
        public double X(int index)
        {
            return _points[index].Position;
        }

        /// <summary>
        /// Returns the id'd point as just Y
        /// </summary>
        public double Y(int index)
        {
            return _points[index].Intensity;
        }

        /// <summary>
        /// Copies the first min(count, source length, target length) points into the existing
        /// array. The target is never resized and _length is unchanged.
        /// </summary>
        internal void CopyFrom(PeaksPointArray data, int numberOfDataPoints)
        {
            PeaksPoint[] points = data._points;

            numberOfDataPoints = Math.Min(numberOfDataPoints, points.Length);
            numberOfDataPoints = Math.Min(numberOfDataPoints, _points.Length);

            Array.Copy(points, _points, numberOfDataPoints);
        }

        private static double GetMaxInIndexRange(double maxIntensity, PeaksPoint[] points, int peak, int length)
        {
            // Unrolled by Unrolled_BlockSize; the strict less-than keeps peak+4 inside the range.
            // The tail loop then handles the last 1 to 5 points. Example: for 12 points the blocks
            // cover indices 0 to 9, and the tail covers 10 and 11.
            while (peak < length - Unrolled_BlockSize)
            {
                if (points[peak].Intensity > maxIntensity)
                    maxIntensity = points[peak].Intensity;

                if (points[peak + 1].Intensity > maxIntensity)
                    maxIntensity = points[peak + 1].Intensity;

                if (points[peak + 2].Intensity > maxIntensity)
                    maxIntensity = points[peak + 2].Intensity;

                if (points[peak + 3].Intensity > maxIntensity)
                    maxIntensity = points[peak + 3].Intensity;

                if (points[peak + 4].Intensity > maxIntensity)
                    maxIntensity = points[peak + 4].Intensity;

                peak += Unrolled_BlockSize;
            }

            while (peak < length)
            {
                if (points[peak].Intensity > maxIntensity)
                    maxIntensity = points[peak].Intensity;

                peak++;
            }
            return maxIntensity;
        }

        /// <summary>
        /// Columns after the fourth-and-fifth are ignored. Each optional column is only read if
        /// every earlier column is present, whether or not it parsed.
        /// </summary>
        private static PeaksPoint ReadOptionalValues(string[] split, int length, PeaksPoint peakToAdd)
        {
            // Only position and intensity on this line
            if (length < 3)
                return peakToAdd;

            // Third column is the base peak mass
            double d;
            if (double.TryParse(split[2], NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                peakToAdd.BasePeakMass = d;
            }

            // Fourth column is the scan number
            if (length < 4)
                return peakToAdd;

            int i;
            if (int.TryParse(split[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
            {
                peakToAdd.ScanPosition = i;
            }

            // This is the flags value - best for showing saturation/fragmentation etc.
            if (length < 5)
                return peakToAdd;

            short s;
            // Flags are parsed as a 16-bit value; a value outside the short range leaves Flags
            // unchanged.
            if (short.TryParse(split[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out s))
            {
                peakToAdd.Flags = s;
            }

            return peakToAdd;
        }

        interface IExecute
        {
            void Execute();
        }

        /// <summary>
        /// Class ParallelSmallTasks runs a list of small work items, spreading them
        /// over thread pool threads, with the calling thread also taking part.
        /// </summary>
        class ParallelSmallTasks
        {
            public int BatchSize { get; set; }

            int _nextJobIndex;
            int _workersToComplete;
            private Semaphore _workItemCounter;
            private IList<IExecute> _runners;

            public void RunInParallel(IList<IExecute> runners)
            {
                int threadCount = Environment.ProcessorCount;

                int batchesRequired = runners.Count;

                // BatchSize is never set in this class, so it stays 0 and each runner counts as
                // its own batch.
                bool useBatching = BatchSize > 1;
                if (useBatching)
                {
                    batchesRequired = (batchesRequired + BatchSize - 1) / BatchSize;
                }

                // At most one thread per processor is used, including the calling thread; if there
                // are more runners, threads pick up extra runners through the shared index.
                if (batchesRequired > threadCount)
                    batchesRequired = threadCount;

                // With a single batch, the runners are executed on the calling thread without
                // touching the thread pool.
                if (batchesRequired <= 1)
                {
                    int length = runners.Count;
                    for (int runner = 0; runner < length; runner++)
                    {
                        runners[runner].Execute();
                    }
                    return;
                }

                _nextJobIndex = 0;
                _runners = runners;

                // Only pool workers are counted. The calling thread does its own share before it
                // waits on the semaphore.
                _workersToComplete = batchesRequired - 1;
                // The semaphore starts at 0 with a maximum of 1. The last worker's Release lets
                // WaitOne return, and the using block disposes it only after that.
                using (var workItemCounter = _workItemCounter = new Semaphore(0, 1))
                {
                    for (int runnerCount = 0; runnerCount < batchesRequired - 1; runnerCount++)
                        ThreadPool.QueueUserWorkItem(JobPoolCallBack);

                    ProcessAllAvailableJobs();
                    workItemCounter.WaitOne();
                }
            }

            private void JobPoolCallBack(object state)
            {
                ProcessAllAvailableJobs();
                WorkerComplete();
            }

            private void ProcessAllAvailableJobs()
            {
                if (_runners != null)
                    while (true)
                {
                    // Interlocked.Increment hands out each runner index once across all threads,
                    // so no runner runs twice.
                    int index = Interlocked.Increment(ref _nextJobIndex) - 1;

                    if (index >= _runners.Count)
                        break;

                    _runners[index].Execute();
                }
            }

            void WorkerComplete()
            {
                // Only the worker that brings the count to zero releases, so Release is called
                // once and stays within the semaphore's maximum of 1.
                if (Interlocked.Decrement(ref _workersToComplete) <= 0)
                {
                    _workItemCounter?.Release();
                }
            }
        }

        class IndexRangeMax : IExecute
        {
            private int _length;
            private PeaksPoint[] _points;
            private int _peak;

            public IndexRangeMax(PeaksPoint[] points, int peak, int length)
            {
                _points = points;
                _peak = peak;
                _length = length;
            }

            /// <summary>
            /// Get Max Value of intensity
            /// </summary>
            public double MaxValue { get; set; }

            public void Execute()
            {
                // MaxValue is seeded before Execute runs and is raised only by values within this
                // runner's index range.
                MaxValue = GetMaxInIndexRange(MaxValue, _points, _peak, _length);
            }
        }
    }
}
