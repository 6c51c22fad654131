using System;
using System.Collections.ObjectModel;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.FilterEnums;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// This is the interface to a graphics scan, which matches with the description
    /// of the way a scan is read out of a raw peaks file
    /// </summary>
    public class GraphicsScan
    {
        /// <summary>
        /// The ScanNumber property.
        /// </summary>
        public int ScanNumber
        {
            get; set;
        }

        /// <summary>
        /// The is the actual data available in the scan
        /// This array is indexed by segment number
        /// </summary>
        private PeaksPointArray[] _scanData;

        /// <summary>
        /// state whether or not this scan is of a centroid variety
        /// </summary>
        public bool IsCentroid { get; set; }

        /// <summary>
        /// The number of readings in a particular segment
        /// </summary>
        private int[] _readingsInSegment;

        /// <summary>
        /// The mass value for the first datum of each segment, which is necessary for the scan drawing.
        /// </summary>
        private DoubleRange[] _segmentMassRanges;

        /// <summary>
        /// Gets or sets the StartTime property.
        /// </summary>
        public double StartTime
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the LowMass property.
        /// </summary>
        public double LowMass
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the HighMass property.
        /// </summary>
        public double HighMass
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the BasePeakMass property.
        /// </summary>
        public double BasePeakMass
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the BasePeakIntensity property.
        /// </summary>
        public double BasePeakIntensity
        {
            get; set;
        }

        /// <summary>
        /// The number of segments this scan holds.
        /// </summary>
        private int _segments;

        /// <summary>
        /// Gets or sets the Segments property.
        /// This value is the number of segments our scan will hold.
        /// </summary>
        public int Segments
        {
            get { return _segments; }

            set
            {
                // Resetting the count discards all data and replaces the ranges and counts with
                // new zeroed arrays.
                _segments = value;

                _scanData = null;

                _segmentMassRanges = new DoubleRange[value];

                _readingsInSegment = new int[value];

                // New arrays already hold zeros, so this loop only restates that.
                for (int item = 0; item < _segments; item++)
                {
                    _segmentMassRanges[item].Low = 0;
                    _segmentMassRanges[item].High = 0;
                    _readingsInSegment[item] = 0;
                }
            }
        }

        /// <summary>
        /// Flags are only ever set, never cleared, so the target should start from a default point.
        /// </summary>
        private static void TranslateFlags(PeakOptions rawfileFlags, ref PeaksPoint peaksPointFlags)
        {
            if ((rawfileFlags & PeakOptions.Exception) != 0)
            {
                peaksPointFlags.Exception = true;
            }

            if ((rawfileFlags & PeakOptions.Fragmented) != 0)
            {
                peaksPointFlags.Fragmented = true;
            }

            if ((rawfileFlags & PeakOptions.Locked) != 0)
            {
                peaksPointFlags.LockPeak = true;
            }

            if ((rawfileFlags & PeakOptions.Merged) != 0)
            {
                peaksPointFlags.Merged = true;
            }

            if ((rawfileFlags & PeakOptions.Modified) != 0)
            {
                peaksPointFlags.Modified = true;
            }

            if ((rawfileFlags & PeakOptions.Reference) != 0)
            {
                peaksPointFlags.Reference = true;
            }

            if ((rawfileFlags & PeakOptions.Saturated) != 0)
            {
                peaksPointFlags.Saturated = true;
            }
        }

        /// <summary>
        /// Gets the data points for the indicated segment
        /// </summary>
        /// <param name="segment">
        /// The segment.
        /// </param>
        /// <returns>
        /// The <see cref="PeaksPointArray"/>
        /// </returns>
        public PeaksPointArray GetReadings(int segment)
        {
            PeaksPointArray list = null;

            // Out-of-range segments and scans with no data return null.
            if ((_scanData != null) && (segment >= 0) && (segment < _segments))
            {
                list = _scanData[segment];
            }

            return list;
        }

        /// <summary>
        /// Gets the number of readings in the indicated segment.
        /// </summary>
        /// <param name="segmentIndex">
        /// The segment Index.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int GetNumberOfReadings(int segmentIndex)
        {
            int count = 0;

            // Returns 0 for an out-of-range index or before segments exist.
            if ((_readingsInSegment != null) && (segmentIndex >= 0) && (segmentIndex < _segments))
            {
                count = _readingsInSegment[segmentIndex];
            }

            return count;
        }

        /// <summary>
        /// Standard constructor without segment numbers.
        /// </summary>
        public GraphicsScan()
        {
        }

        /// <summary>
        /// Constructor that enables passing numbers of segments to set up.
        /// </summary>
        /// <param name="segments">
        /// How many segments the scan should have
        /// </param>
        public GraphicsScan(int segments)
        {
            // The backing field is assigned directly, so the Segments setter's reset does not run
            // here.
            _segments = segments;

            if (Segments > 0)
            {
                _scanData = new PeaksPointArray[segments];

                _readingsInSegment = new int[segments];

                _segmentMassRanges = new DoubleRange[segments];
            }

            // DoubleRange is copied into each slot, so the slots do not share state.
            DoubleRange range = new DoubleRange(0.0, 0.0);

            // With a negative count no arrays are created and the loop does not run.
            for (int loop = 0; loop < segments; loop++)
            {
                _scanData[loop] = null;
                _readingsInSegment[loop] = 0;
                _segmentMassRanges[loop] = range;
            }
        }

        /// <summary>
        /// Set the readings that are actuallyin this scan
        /// This method should be called for all segments
        /// </summary>
        /// <param name="data">
        /// The data to be stored.
        /// </param>
        /// <param name="numberOfDataPoints">
        /// How many there are
        /// </param>
        /// <param name="segment">
        /// The segment
        /// </param>
        public void SetReadings(PeaksPointArray data, int numberOfDataPoints, int segment)
        {
            if (data != null)
            {
                // Readings for segments that do not exist are silently dropped.
                if ((segment < 0) || (segment >= _segments) || (_segments == 0))
                {
                    return;
                }

                // Lazily created, because setting Segments nulls the data array.
                if (_scanData == null)
                {
                    _scanData = new PeaksPointArray[_segments];

                    for (int loop = 0; loop < _segments; loop++)
                    {
                        _scanData[loop] = null;
                    }
                }

                _scanData[segment] = new PeaksPointArray();

                // Throws if numberOfDataPoints is negative. The copy assumes data holds at least
                // this many points.
                _scanData[segment].PointsArray(new PeaksPoint[numberOfDataPoints]);

                _scanData[segment].CopyFrom(data, numberOfDataPoints);

                // Colours are copied too, so the stored scan owns its arrays independently of the
                // caller's.
                if (data is ColoredPeakArray lists)
                {
                    PlotColor[] sourceColors = lists.ColorArray();
                    PlotColor[] copyColors = new PlotColor[numberOfDataPoints];

                    for (int count = 0; count < numberOfDataPoints; count++)
                    {
                        copyColors[count] = sourceColors[count];
                    }

                    // this class keeps its peak array and color array capabilities synchronized
                    _scanData[segment] = new ColoredPeakArray(_scanData[segment], copyColors);
                }

                _readingsInSegment[segment] = numberOfDataPoints;
            }
        }

        /// <summary>
        /// Sets the mass range of the specific segment.
        /// </summary>
        /// <param name="lowMass">
        /// The low mass
        /// </param>
        /// <param name="highMass">
        /// The high mass
        /// </param>
        /// <param name="segment">
        /// The segment
        /// </param>
        public void SetSegmentMassRange(double lowMass, double highMass, int segment)
        {
            // Out-of-range segments are ignored.
            if ((segment < 0) || (segment >= _segments) || (_segments == 0))
            {
                return;
            }

            _segmentMassRanges[segment].Low = lowMass;
            _segmentMassRanges[segment].High = highMass;
        }

        /// <summary>
        /// Gets the mass range for the requested segment
        /// </summary>
        /// <param name="segment">
        /// Index of the segment
        /// </param>
        /// <returns>
        /// The mass range Type.
        /// </returns>
        public DoubleRange GetSegmentMassRange(int segment)
        {
            // Out-of-range segments yield the range 0 to 0.
            double low = 0.0;
            double high = 0.0;

            if ((_segmentMassRanges != null) && (segment >= 0) && (segment < _segments))
            {
                low = _segmentMassRanges[segment].Low;
                high = _segmentMassRanges[segment].High;
            }

            return new DoubleRange(low, high);
        }

        /// <summary>
        /// Find the index of the peak closest to the requested position on the X axis
        /// </summary>
        /// <param name="position">
        /// The requested point on the X axis
        /// </param>
        /// <param name="segmentIndex">
        /// Index from 0 to the number of segments - 1
        /// </param>
        /// <returns>
        /// The closest position.
        /// </returns>
        public int FindPeakPosition(double position, int segmentIndex)
        {
            // No range checks are made here, so a bad index or missing data throws instead of
            // returning -1.
            if (_scanData[segmentIndex] != null)
            {
                return _scanData[segmentIndex].FindFirstPeak(position);
            }

            return -1;
        }

        /// <summary>
        /// Constructor that takes some arguments and uses internal methods to
        /// set the scan values rather than waiting for the use tp call them
        /// individually.
        /// </summary>
        /// <param name="stats">
        /// Raw file reader
        /// </param>
        /// <param name="segmentedScanData">
        /// Scan reader
        /// </param>
        /// <returns>
        /// The <see cref="GraphicsScan"/>
        /// </returns>
        public static GraphicsScan InitializeHeader(IScanStatisticsAccess stats, ISegmentedScanAccess segmentedScanData)
        {
            GraphicsScan scan;

            // A positive long wavelength indicates a wavelength scan, so the wavelength limits are
            // used as the X range instead of the mass limits.
            if (stats.LongWavelength > 0)
            {
                // The initializer applies Segments after the constructor, which resets the arrays
                // to the segment count from the reader.
                scan = new GraphicsScan(1)
                {
                    LowMass = stats.ShortWavelength,
                    HighMass = stats.LongWavelength,
                    BasePeakIntensity = stats.BasePeakIntensity,
                    BasePeakMass = stats.BasePeakMass,
                    IsCentroid = stats.IsCentroidScan,

                    Segments = segmentedScanData.SegmentCount
                };
            }
            else
            {
                scan = new GraphicsScan(1)
                {
                    LowMass = stats.LowMass,
                    HighMass = stats.HighMass,
                    BasePeakIntensity = stats.BasePeakIntensity,
                    BasePeakMass = stats.BasePeakMass,
                    IsCentroid = stats.IsCentroidScan,

                    Segments = segmentedScanData.SegmentCount
                };
            }

            scan.ScanNumber = stats.ScanNumber;

            return scan;
        }

        /// <summary>
        /// This routine should be used to stuff the graphics scan object with the
        /// actual profile data that it would contain, in a form convenient to the target application.
        /// </summary>
        /// <param name="segmentedScanData">
        /// An interface to the reader, as opposed to a computer memory setup.
        /// </param>
        /// <param name="peakColors">
        /// The colors that each peak should have for visualization
        /// </param>
        public void AttachSegmentedScanData(ISegmentedScanAccess segmentedScanData, PlotColor[] peakColors = null)
        {
            if (peakColors == null)
            {
                ConvertFromSegmentedScan(segmentedScanData);
            }
            else
            {
                // Offset into the flat arrays, which hold all segments concatenated back to back.
                int startPoint = 0;

                ReadOnlyCollection<int> lengthsPerSegment = segmentedScanData.SegmentLengths;

                ReadOnlyCollection<IRangeAccess> scanSegmentRanges = segmentedScanData.MassRanges;

                for (int segMentStep = 0; segMentStep < segmentedScanData.SegmentCount; segMentStep++)
                {
                    int readingsInSegment = lengthsPerSegment[segMentStep];

                    // convert from the options to the points
                    PeaksPoint[] typeToWrite = new PeaksPoint[readingsInSegment];

                    for (int subStep = 0; subStep < readingsInSegment; subStep++)
                    {
                        typeToWrite[subStep].Position = segmentedScanData.Positions[subStep + startPoint];
                        typeToWrite[subStep].Intensity = segmentedScanData.Intensities[subStep + startPoint];
                        PeaksPoint flags = new PeaksPoint();
                        TranslateFlags(segmentedScanData.Flags[subStep + startPoint], ref flags);
                        typeToWrite[subStep].PeakFlags = flags.PeakFlags;
                    }

                    PeaksPointArray dataToSet = new PeaksPointArray();

                    SetSegmentMassRange(scanSegmentRanges[segMentStep].Low, scanSegmentRanges[segMentStep].High, segMentStep);

                    dataToSet.PointsArray(typeToWrite);

                    PlotColor[] colorArray;

                    // With a single segment the caller's colour array is used as is, with no copy
                    // or length check.
                    if (segmentedScanData.SegmentCount == 1)
                    {
                        colorArray = peakColors;
                    }
                    else
                    {
                        colorArray = new PlotColor[readingsInSegment];

                        // For several segments, peakColors must cover every point across all
                        // segments. For example, with lengths 3 and 4, the second segment takes
                        // colours 3 to 6.
                        Array.Copy(peakColors, startPoint, colorArray, 0, readingsInSegment);
                    }

                    ColoredPeakArray toSet = new ColoredPeakArray(dataToSet, colorArray);

                    SetReadings(toSet, readingsInSegment, segMentStep);

                    startPoint += readingsInSegment;
                }
            }
        }

        /// <summary>
        /// Merge the label data into a segmented data.
        /// </summary>
        /// <param name="segmentedScanData">
        /// The segmented data to convert.
        /// </param>
        private void ConvertFromSegmentedScan(ISegmentedScanAccess segmentedScanData)
        {
            int startPoint = 0;

            for (int segmentStep = 0; segmentStep < segmentedScanData.SegmentCount; segmentStep++)
            {
                // Advances by the raw segment length, not by the number of points kept, so later
                // segments still index the flat arrays correctly.
                int convertedCount = ConvertSegment(segmentedScanData, segmentStep, startPoint);

                startPoint += convertedCount;
            }
        }

        /// <summary>
        /// Convert the segment to label data.
        /// </summary>
        /// <param name="segmentedScanData">
        /// The segmented data to convert.
        /// </param>
        /// <param name="seg">
        /// The segment to convert.
        /// </param>
        /// <param name="segmentStart">
        /// Where the segment starts.
        /// </param>
        /// <returns>
        /// The number of data points in the segment converted
        /// </returns>
        private int ConvertSegment(ISegmentedScanAccess segmentedScanData, int seg, int segmentStart)
        {
            int readingsInSegment = segmentedScanData.SegmentLengths[seg];

            bool[] convertToLabelData = new bool[readingsInSegment];
            double[] inten = segmentedScanData.Intensities;
            double[] pos = segmentedScanData.Positions;
            int count = 0;
            // Starts below any valid position so the first point is always kept.
            double prevLabel = -1.0;

            ReadOnlyCollection<IRangeAccess> newSegmentMassRanges = segmentedScanData.MassRanges;

            for (int subStep = 0; subStep < readingsInSegment; subStep++)
            {
                // Points whose position does not increase are dropped. Note that pos and inten are
                // read with the segment offset, as in the copy loop below.
                if ((pos[subStep + segmentStart]) > prevLabel)
                {
                    convertToLabelData[subStep] = true;
                    ++count;
                    prevLabel = pos[subStep + segmentStart];

                    // now look for just one more data point to be sure that the "peak" isn't
                    // centroid or fm in the labels we have.
                    if (inten[subStep + segmentStart] == 0)
                    {
                        int traverse;

                        for (traverse = subStep;
                            (traverse < readingsInSegment)
                            && (inten[traverse + segmentStart] == 0);
                            ++traverse)
                        {
                        }

                        if (traverse >= readingsInSegment)
                        {
                            // A trailing run of zeros keeps its final point, with no position
                            // check.
                            int last = traverse - 1;

                            if (last > subStep)
                            {
                                subStep = last;

                                convertToLabelData[subStep] = true;

                                ++count;
                            }
                        }
                        else if (traverse > subStep + 1)
                        {
                            // Jumps to the last zero in the run; the outer loop's increment then
                            // resumes at the next non-zero point.
                            subStep = traverse - 1;

                            if ((pos[subStep + segmentStart]) > prevLabel)
                            {
                                convertToLabelData[subStep] = true;
                                ++count;
                                prevLabel = pos[subStep + segmentStart];
                            }
                        }
                    }
                }
            }

            PeaksPoint[] readings = new PeaksPoint[count];

            PeaksPoint collectedFlags;

            int writeStep = 0;

            for (int step = 0; step < readingsInSegment; step++)
            {
                if (convertToLabelData[step])
                {
                    readings[writeStep].Position = segmentedScanData.Positions[step + segmentStart];
                    double value = segmentedScanData.Intensities[step + segmentStart];

                    readings[writeStep].Intensity = value;
                    collectedFlags = new PeaksPoint();
                    TranslateFlags(segmentedScanData.Flags[step + segmentStart], ref collectedFlags);
                    readings[writeStep].PeakFlags = collectedFlags.PeakFlags;
                    ++writeStep;
                }
            }

            PeaksPointArray toSet = new PeaksPointArray();
            toSet.PointsArray(readings);

            if (newSegmentMassRanges != null)
            {
                SetSegmentMassRange(newSegmentMassRanges[seg].Low, newSegmentMassRanges[seg].High, seg);
            }

            // Stores only the kept points, while the return value is the raw length.
            SetReadings(toSet, count, seg);

            return readingsInSegment;
        }

        /// <summary>
        /// This routine attaches data from a IStatus
        /// and uses it to set this particular scan.
        /// </summary>
        /// <param name="labelStream">
        /// An interface to the reader, as opposed to a computer memory setup.
        /// </param>
        /// <param name="rangeOfScan">
        /// The mass range of the attempted scan
        /// </param>
        /// <param name="peakColors">
        /// The colors that each peak should have for visualization
        /// </param>
        public void AttachLabelDataSticks(ICentroidStreamAccess labelStream, IRangeAccess rangeOfScan, PlotColor[] peakColors = null)
        {
            // Stick data is always stored as one centroid segment, so the scan must already have
            // at least one segment or nothing is stored.
            IsCentroid = true;

            int dataCount = labelStream.Length;

            PeaksPoint[] dataPoints = new PeaksPoint[dataCount];

            double[] pos = labelStream.Masses;
            double[] intensity = labelStream.Intensities;

            for (int loop = 0; loop < dataCount; loop++)
            {
                dataPoints[loop].Position = pos[loop];
                dataPoints[loop].Intensity = intensity[loop];
            }

            PeaksPointArray aList = new PeaksPointArray();

            aList.PointsArray(dataPoints);

            if (peakColors != null)
            {
                // Colours must pair one to one with the sticks. For example, 10 sticks need
                // exactly 10 colours.
                if (peakColors.Length != dataCount)
                {
                    throw new ArgumentException(Properties.Resources.GraphicsScan_AttachLabelDataSticks_Color_length_must_be_same_as_label_stream_length, nameof(peakColors));
                }

                ColoredPeakArray Data = new ColoredPeakArray(aList, peakColors);

                SetReadings(Data, dataCount, 0);
            }
            else
            {
                SetReadings(aList, dataCount, 0);
            }

            SetSegmentMassRange(rangeOfScan.Low, rangeOfScan.High, 0);
        }
    }
}
