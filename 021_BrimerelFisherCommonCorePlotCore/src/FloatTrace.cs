using System;
using System.Text;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Implementation of a float trace for aiding in storage and display of data as f(time)
    /// </summary>
    public abstract class FloatTrace : TraceBase
    {
        private double _startRange;
        private double _endRange;
        private int _startIndex;
        private int _endIndex;
        private int _points;
        private float[]? _data;
        private int _dataLength;
        private IndexToData? _indexToData;

        // Temporary storage for data to avoid constant GC
        int[]? _scaledX;
        float[]? _scaledY;
        float[]? _amplified;
        PlotPoint[]? _pointsArray;
        bool _allDataZero = false;
        double _lastMin;
        double _lastMax;

        /// <summary>
        /// Get the data
        /// </summary>
        /// <param name="data">the data array</param>
        /// <param name="length">length of valid data</param>
        public void GetData(out float[] data, out int length)
        {
            data = _data!;
            length = _dataLength;
        }

        /// <summary>
        /// Get the data array
        /// </summary>
        /// <returns></returns>
        public float[] Data()
        {
            return _data!;
        }

        /// <summary>
        /// Get the range indexes for the range, which may be Invalid is no range set
        /// </summary>
        /// <returns>the start and end index</returns>
        public Tuple<int, int> GetIndexRange()
        {
            return new Tuple<int, int>(_startIndex, _endIndex);
        }

        /// <summary>
        /// Set the index for the X values so we will plot the data temporally
        /// </summary>
        /// <param name="indexToData">tool to correct unequal sampling during data plotting</param>
        public void SetIndexToData(IndexToData indexToData)
        {
            if (indexToData == null)
            {
                throw new ArgumentNullException("indexToData");
            }

            _indexToData = indexToData;
        }

        /// <summary>
        /// Set the data and its length
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataLength"></param>
        /// <param name="allDataIsZero"></param>
        public void SetData(float[] data, int dataLength, bool allDataIsZero = false)
        {
            _data = data;
            _dataLength = dataLength;
            InvalidateNormalization();
            _allDataZero = allDataIsZero;

            // Clear both min and max caches so a new array that reuses the previous from/to
            // indexes is rescanned instead of returning a stale value.
            _lastMinFrom = -1;
            _lastMinTo = -1;
            _lastMin = 0;
            _lastMaxFrom = -1;
            _lastMaxTo = -1;
            _lastMax = 0;
        }
        /// <summary>
        /// Set the plot start and end range
        /// </summary>
        /// <param name="start">minimum</param>
        /// <param name="end">maximum</param>
        /// <param name="timeStart">mimimum time range</param>
        /// <param name="timeEnd">maximum time range</param>
        public override void SetRange(double start, double end, double timeStart, double timeEnd)
        {
            _startRange = start;
            _endRange = Math.Max(end, start);
        }

        /// <summary>
        /// Whether all the plot data is zero which results in an early out
        /// </summary>
        public bool AllDataZero
        {
            get
            {
                return _allDataZero;
            }
        }


        int _lastMinFrom = -1;
        int _lastMinTo = -1;
        int _lastMaxFrom = -1;
        int _lastMaxTo = -1;

        public FloatTrace()
        {
            _endIndex = -1;
            PositiveDataOnly = true;
        }

        public DoubleRange Range
        {
            get
            {
                return new DoubleRange(_startRange, _endRange);
            }
        }

        /// <summary>
        /// Set the indexes to plot
        /// </summary>
        /// <param name="start">start index</param>
        /// <param name="end">end index</param>
        public override void SetIndexRange(int start, int end)
        {
            _startIndex = start;
            _endIndex = end;
            _points = _endIndex - _startIndex + 1;
            NormalizeToDisplayRangeValid = false;
        }
        double GetMax(int start, int end)
        {
            //early out for cases with no data
            if (_allDataZero)
            {
                return 0;
            }

            // Cache hit on the same [start, end] pair; SetData resets the keys to -1 so a fresh
            // data array is never served an old result.
            if (start == _lastMaxFrom && end == _lastMaxTo)
            {
                return _lastMax;
            }

            _lastMaxFrom = start;
            _lastMaxTo = end;

            //NOTE NOTE NOTE CAUTION the local variable loop version below is much more complicated in performance,
            //NOTE NOTE NOTE CAUTION please test gthoroughly against baseline datasets before making changes
            double absoluteMax = 0.0;
            int i;
            float[] data = _data!;

            //small improvement observed
            int loopEnd = end - 4;
            // Unrolled by five; with start 0 and end 11 the block loop covers 0..9 and the tail
            // loop below covers 10 and 11.
            for (i = start; i <= loopEnd; i += 5)
            {
                if (data[i] > absoluteMax)
                {
                    absoluteMax = data[i];
                }
                if (data[i + 1] > absoluteMax)
                {
                    absoluteMax = data[i + 1];
                }
                if (data[i + 2] > absoluteMax)
                {
                    absoluteMax = data[i + 2];
                }
                if (data[i + 3] > absoluteMax)
                {
                    absoluteMax = data[i + 3];
                }
                if (data[i + 4] > absoluteMax)
                {
                    absoluteMax = data[i + 4];
                }
            }

            //finish the remainder of the loop
            for (; i <= end; i++)
            {
                if (data[i] > absoluteMax)
                {
                    absoluteMax = data[i];
                }
            }

            // Only a scan of the full valid length that found no positive value sets the all-zero
            // flag, which then short-circuits GetMax and MinimumYdataValue until SetData is called
            // again.
            if (start == 0 && end == _dataLength - 1 && absoluteMax == 0)
            {
                _allDataZero = true;
            }

            _lastMax = absoluteMax;
            return absoluteMax;
        }

        /// <summary>
        /// Get the maximum signal in the data range
        /// </summary>
        /// <returns>the signal value</returns>
        public override double MaximumYdataValue()
        {
            // LargestData mode normalises against the whole data set, so the display index range
            // is ignored and the full-range result is cached separately.
            if (BaseModeForTrace == BaseMode.LargestData)
            {
                if (!NormalizeFullValid)
                {
                    NormalizeFullDataValue = GetMax(0, _dataLength - 1);
                    NormalizeFullValid = true;
                }
                return NormalizeFullDataValue;
            }

            if (!NormalizeToDisplayRangeValid)
            {
                NormalizeToDisplayRangeDataValue = GetMax(_startIndex, _endIndex);
                NormalizeToDisplayRangeValid = true;
            }
            return NormalizeToDisplayRangeDataValue;
        }

        /// <summary>
        /// Minimum value of the Y-data within the range of the X-data
        /// </summary>
        /// <returns>the Y data minimum</returns>
        protected override double MinimumYdataValue()
        {
            //early out for cases with no data
            if (_allDataZero)
            {
                return 0;
            }

            int i;
            int endIndex;
            // Sentinel larger than any expected intensity; an empty range (end before start)
            // returns it unchanged.
            double myMin = 1e+30;
            int startingIndex;
            if (BaseModeForTrace == BaseMode.LargestData)
            {
                //ignore the APPLIED ViewRange and override it in entirety
                startingIndex = 0;
                endIndex = _dataLength - 1;
            }
            else
            {
                startingIndex = _startIndex;
                endIndex = _endIndex;
            }

            // Cache key is the resolved range, so switching base mode between full and display
            // range still hits or misses correctly.
            if (startingIndex == _lastMinFrom && endIndex == _lastMinTo)
            {
                return _lastMin;
            }

            _lastMinFrom = startingIndex;
            _lastMinTo = endIndex;

            float[] data = _data!;

            //small improvement observed
            int loopEnd = endIndex - 4;
            for (i = startingIndex; i <= loopEnd; i += 5)
            {
                if (data[i] < myMin)
                {
                    myMin = data[i];
                }
                if (data[i + 1] < myMin)
                {
                    myMin = data[i + 1];
                }
                if (data[i + 2] < myMin)
                {
                    myMin = data[i + 2];
                }
                if (data[i + 3] < myMin)
                {
                    myMin = data[i + 3];
                }
                if (data[i + 4] < myMin)
                {
                    myMin = data[i + 4];
                }
                // Any value at or below zero already rules out a log scale, so the scan stops
                // early; the cached minimum may then not be the true minimum of the range.
                if (myMin <= 0) //minimum for log
                {
                    _lastMin = myMin;
                    return myMin;
                }
            }

            //finish the remainder of the loop
            for (; i <= endIndex; i++)
            {
                if (data[i] < myMin)
                {
                    myMin = data[i];
                }
            }

            _lastMin = myMin;
            return myMin;
        }

        /// <summary>
        /// Buffers are sized to the current point count (end - start + 1) and are rebuilt on every
        /// draw, so a changed index range never meets an undersized array.
        /// </summary>
        void CreateTables()
        {
            DeleteTables();
            _scaledX = new int[_points];
            _scaledY = new float[_points];
            _amplified = new float[_points];
            _pointsArray = new PlotPoint[_points];
        }

        void DeleteTables()
        {
            _scaledX = null;
            _scaledY = null;
            _amplified = null;
            _pointsArray = null;
        }

        /// <summary>
        /// Draw the trace via the provided command layer
        /// </summary>
        /// <param name="graphics"></param>
        public override void Draw(IPlotRender graphics)
        {
            // No points, or an end index before the start index, draws nothing, not even labels.
            if (_points > 0)
            {
                CreateTables();
                ScaleXOffsets(_scaledX!);
                // Amplification runs before Y scaling, so pixel heights reflect the amplified
                // intensities.
                AmplifyIntensity(_amplified!);
                ScaleY(_amplified!, _scaledY!);
                MakePoints(_scaledX!, _scaledY!, _pointsArray!);
                DrawPoints(graphics);
                DeleteTables();
            }
        }

        /// <summary>
        /// Make the points for plotting
        /// </summary>
        /// <param name="scaledXOffsets"></param>
        /// <param name="scaledY"></param>
        /// <param name="points"></param>
        public void MakePoints(int[] scaledXOffsets, float[] scaledY, PlotPoint[] points)
        {
            int i;
            int xStart = RectangleRegion.Left;

            for (i = 0; i < scaledXOffsets.Length; i++)
            {
                points[i].X = scaledXOffsets[i] + xStart;
                points[i].Y = scaledY[i];
            }
        }



        /// <summary>
        /// Draw the actual plotted points
        /// </summary>
        /// <param name="graphics"></param>
        private void DrawPoints(IPlotRender graphics)
        {
            if (_pointsArray != null && _pointsArray.Length > 1)
            {
                var pen = new PlotPen(PlotBrush.Black);
                BufferedLine.DrawLines(graphics, pen, _pointsArray);
            }

            foreach (var annotation in AnnotationList)
            {
                TextLabel? label = annotation as TextLabel;
                if (label != null)
                {
                    Collision localCollision = new Collision(RectangleRegion.Left, RectangleRegion.Right, RectangleRegion.Bottom);
                    int xExtent = RectangleRegion.Right - RectangleRegion.Left;
                    // A zero plot range gives an infinite or NaN display scale here, unlike
                    // ScaleXOffsets, which guards against it.
                    Double plotRange = _endRange - _startRange;
                    double displayScale = xExtent / plotRange;
                    // Records the trace height across each segment, taking the smaller Y of the
                    // two ends, so label placement can avoid overlapping the line.
                    for (int i = 1; i < _points; i++)
                    {
                        localCollision.TraceHeight((int)_pointsArray![i - 1].X, (int)_pointsArray![i].X, (int)Math.Min(_pointsArray[i - 1].Y, _pointsArray[i].Y));
                    }

                    label.Convert(GetYScaleFactor(), 0, RectangleRegion.Bottom, displayScale, _startRange, RectangleRegion.Left, Amplifier);
                    label.RectangleRegion = LabelRectangleRegion;
                    label.Collision = localCollision;
                    label.Rotate = false; //no industry standard to implement this now
                    label.Draw(graphics);
                }
            }
        }


        /// <summary>
        /// Set the screen X offset values for each X value point
        /// </summary>
        /// <param name="xScaled">list</param>
        public void ScaleXOffsets(int[] xScaled)
        {
            int i;
            int xExtent = RectangleRegion.Right - RectangleRegion.Left;
            double plotRange = _endRange - _startRange;
            if (plotRange > 0)
            {
                double displayScale = xExtent / plotRange;
                for (i = _startIndex; i <= _endIndex; i++)
                {
                    // X is placed by the converted time of each index rather than by the index
                    // itself, so unevenly sampled data is spaced correctly; SetIndexToData must
                    // have been called first.
                    xScaled[i - _startIndex] = (int)((_indexToData!.Convert(i) - _startRange) * displayScale);
                }
            }
            else
            {
                for (i = _startIndex; i <= _endIndex; i++)
                {
                    xScaled[i - _startIndex] = 0;
                }
            }
        }

        /// <summary>
        /// Amplify the intensity  
        /// </summary>
        /// <param name="results">outcome</param>
        public void AmplifyIntensity(float[] results)
        {
            float[] data = _data!;

            if (Amplifier != null && Amplifier.Filled())
            {
                Amplifier.BeginPlot();
                for (int i = _startIndex; i <= _endIndex; i++)
                {
                    results[i - _startIndex] = (float)(data[i] * Amplifier.Factor(_indexToData!.Convert(i)));
                }
            }
            else //special case: linear, so a block copy is enough
            {
                // Byte offsets use 4 bytes per float; for example start 10 and end 19 copy 40
                // bytes starting at byte 40.
                Buffer.BlockCopy(_data!, _startIndex * 4, results, 0, (_endIndex - _startIndex + 1) * 4);
            }
        }

        /// <summary>
        /// Amplify the intensity when the number of pixels is less than the number of data points
        /// </summary>
        /// <param name="results">results</param>
        /// <param name="compress">compression vector</param>
        public void AmplifyIntensity(float[] results, int[] compress)
        {
            float[] data = _data!;
            int index = _startIndex;
            if (Amplifier != null && Amplifier.Filled())
            {
                Amplifier.BeginPlot();
                for (int i = 0; i < compress.Length; i++)
                {
                    float max = (float)(data[index] * Amplifier.Factor(_indexToData!.Convert(index)));
                    index++;
                    for (int j = 1; j < compress[i]; j++)
                    {
                        float current = (float)(data[index] * Amplifier.Factor(_indexToData!.Convert(index)));
                        index++;
                        if (current > max)
                        {
                            max = current;
                        }
                    }

                    results[i] = max;
                }
            }
            else //special case
            {

                for (int i = 0; i < compress.Length; i++)
                {
                    // The first sample of each group seeds the maximum, so a group count of 0 or 1
                    // still consumes one sample.
                    float max = data[index++];
                    int localCompress = compress[i];
                    for (int j = 1; j < localCompress; j++)
                    {
                        if (data[index] > max)
                        {
                            max = data[index];
                        }
                        index++;
                    }

                    results[i] = max;
                }
            }
        }

        double GetYScaleFactor()
        {
            // Top minus Bottom is negative when the screen Y axis runs downward, so larger
            // intensities map to smaller pixel values.
            int yExtent = RectangleRegion.Top - RectangleRegion.Bottom;
            double plotRange = GetScalingMode().IntensityRange;
            // A zero or negative intensity range is treated as 1 to avoid dividing by zero.
            if (plotRange <= 0)
            {
                plotRange = 1;
            }
            return yExtent / plotRange;
        }

        /// <summary>
        /// Convert the data into scaled values for displaying
        /// </summary>
        /// <param name="intensities"></param>
        /// <param name="yPixel"></param>
        public void ScaleY(float[] intensities, float[] yPixel)
        {
            int i;
            double intOffset;
            double ySF = GetYScaleFactor();
            int yOffset = RectangleRegion.Bottom;
            int Clip = RectangleRegion.Top;
            for (i = 0; i < intensities.Length; i++)
            {
                intOffset = intensities[i] * ySF + yOffset;
                // Values are clamped at Top, so peaks beyond the range are flattened against the
                // top edge rather than drawn outside the region.
                yPixel[i] = (float)Math.Max(intOffset, Clip);
            }
        }
    }


}
