using System;
using System.Linq;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The Generic Graphics Scan Class
    /// </summary>
    public class GraphicsScan
    {
        #region Private Data Members
        /// <summary>
        /// The scan data array, for each segment
        /// </summary>
        private PeaksPointArray[] _scanData;

        /// <summary>
        /// The number of data points in each segment
        /// </summary>
        private int[] _readingsInSegment;

        /// <summary>
        /// The data range of the masses for each segment
        /// </summary>
        private DoubleRange[] _segmentMassRanges;

        /// <summary>
        /// The total number of segments
        /// </summary>
        private Int32 _segments;

        #endregion
        #region Public Properties
        /// <summary>
        /// Property, which returns the scan number.
        /// </summary>
        public int ScanNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Property, which returns if the scan is centroided or not.
        /// </summary>
        public bool IsCentroid
        {
            get;
            set;
        }

        /// <summary>
        /// Property, which returns the start time of the scan.
        /// </summary>
        public double StartTime
        {
            get;
            set;
        }
        /// <summary>
        /// Property, which returns the mass range read from the spectrum.
        /// </summary>
        public double LowMass
        {
            get;
            set;
        }

        /// <summary>
        /// Property, which returns the mass range read from the spectrum.
        /// </summary>
        public double HighMass
        {
            get;
            set;
        }

        /// <summary>
        /// Property, which returns the base peak mass.
        /// </summary>
        public double BasePeakMass
        {
            get;
            set;
        }

        /// <summary>
        /// Property, which returns the base peak intensity.
        /// </summary>
        public double BasePeakIntensity
        {
            get;
            set;
        }

        /// <summary>
        /// Property, which sets and gets the total number of segments.
        /// </summary>
        /// <remarks>The reset of this property causes all data to retained in the
        /// scan class to be cleared out and the peak readings to be set to 0.
        /// </remarks>
        public Int32 Segments
        {
            get { return _segments;  }
            set
            {
                _segments = value;
                // Clearing the readings means GetReadings returns null until SetReadings runs
                // again.
                _scanData = null;
                // Passing a negative value throws here; the field was already set to that value
                // before the throw.
                _segmentMassRanges = new DoubleRange[value];
                _readingsInSegment = new int[value];
                // DoubleRange must be a value type: the elements are updated in place and are
                // never allocated.
                for (int i = 0; i < _segments; i++)
                {
                    _segmentMassRanges[i].Low = 0.0;
                    _segmentMassRanges[i].High = 0.0;
                    _readingsInSegment[i] = 0;
                }
            }
        }

        /// <summary>
        /// Method to get the profile/peak readings for a segment.
        /// </summary>
        /// <param name="segment">The segment to obtain</param>
        /// <returns>The profile/peak data</returns>
        public PeaksPointArray GetReadings(int segment)
        {
            PeaksPointArray readings = null;
            if (_scanData != null && segment >= 0 && segment < _segments)
            {
                readings = _scanData[segment];
            }
            return readings;
        }

        /// <summary>
        /// Method to get the number of profile/peak readings for a data segment.
        /// </summary>
        /// <param name="segmentIndex">The segment index</param>
        /// <returns>The number of profile/peak readings in the specific segment</returns>
        public Int32 GetNumberOfReadings(int segmentIndex)
        {
            Int32 numberOfReadings = 0;

            if (_readingsInSegment != null && segmentIndex >= 0 && segmentIndex < _segments)
            {
                numberOfReadings = _readingsInSegment[segmentIndex];
            }

            return numberOfReadings;
        }
        #endregion
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public GraphicsScan()
        {
        }

        /// <summary>
        /// Constructor, which initializes the data associated with the segments or portions of the scan.
        /// </summary>
        /// <param name="segments">The number of the data segments in the scan.</param>
        public GraphicsScan(Int32 segments)
        {
            _segments = segments;
            // With zero or negative segments the arrays stay null, and every accessor returns its
            // default.
            if (Segments > 0)
            {
                _scanData = new PeaksPointArray[segments];
                _readingsInSegment = new Int32[segments];
                _segmentMassRanges = new DoubleRange[segments];
                var initialRange = new DoubleRange(0.0, 0.0);


                for (int i = 0; i < segments; i++)
                {
                    _scanData[i] = null;
                    _readingsInSegment[i] = 0;
                    _segmentMassRanges[i] = initialRange;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Method to set the profile/peak readings for a segment.
        /// </summary>
        /// <param name="data">The readings to copy into storage</param>
        /// <param name="numberOfDataPoints">The number of data points to copy</param>
        /// <param name="segment">The segment index</param>
        public void SetReadings(PeaksPointArray data, int numberOfDataPoints, Int32 segment)
        {
            if (data == null || _readingsInSegment == null)
            {
                return;
            }
            // SetReadings stores data only for segments set up through the constructor or
            // Segments.
            if (segment < 0 || segment >= _segments || _segments == 0)
            {
                return;
            }
            // Make sure we have our copy of the graphs peak data
            // If we don't the data is lost
            // Fine tunning here... get the memory allocated
            if (_scanData == null)
            {
                _scanData = new PeaksPointArray[_segments];
                for (int i = 0; i < _segments; i++)
                {
                    _scanData[i] = null;
                }
            }
            // In case of Colored Peaks we need a new Array
            // Create a new Point Array
            PeaksPointArray pointArray = new PeaksPointArray();
            // Stored before copying, so an exception in the copy still leaves a new, part-filled
            // array in the slot.
            _scanData[segment] = pointArray;
            // numberOfDataPoints sets the new length and is trusted as is; the copy reads that
            // many points from data, and a negative value throws here.
            pointArray.PointsArray(new PeaksPoint[numberOfDataPoints]);
            pointArray.CopyFrom(data, numberOfDataPoints);

            // Handle the Colored Peaks
            if (data is ColoredPeakArray)
            {
                // Points with no source color, or when ColorArray returns null, keep the default
                // Color.
                var tempColors = new Color[numberOfDataPoints ];
                Color[] colors = ((ColoredPeakArray)data).ColorArray();
                if (colors != null)
                {
                    for (int i = 0; i < numberOfDataPoints; i++)
                    {
                        // Assumes the color array holds at least numberOfDataPoints entries.
                        tempColors[i] = colors[i];
                    }
                }

                // Swap out the new point array with the extended colorArray
                PeaksPointArray temp = _scanData[segment];
                if (temp != null)
                {
                    // Swapped after the copy, so a colored source yields a ColoredPeakArray
                    // holding the copied points.
                    _scanData[segment] = new ColoredPeakArray(temp,tempColors);
                }
            }

            // The reading count is set last, so a failed copy above leaves the old count.
            _readingsInSegment[segment] = numberOfDataPoints;
        }

        /// <summary>
        /// Method to set the mass range for a specific segment.
        /// </summary>
        /// <param name="lowMass">The low mass of the segment</param>
        /// <param name="highMass">The high mass of the segment</param>
        /// <param name="segment">The segment index</param>
        public void SetSegmentMassRange(Double lowMass, Double highMass, Int32 segment)
        {
            if (segment < 0 || segment >= _segments || _segments == 0 || _segmentMassRanges == null)
            {
                return;
            }

            // Low and High are stored as given, with no order check.
            _segmentMassRanges[segment].Low = lowMass;
            _segmentMassRanges[segment].High = highMass;
        }

        /// <summary>
        /// Method to get the mass range for a specific segment.
        /// </summary>
        /// <param name="segment">The segment index</param>
        /// <returns>The mass range of the segment</returns>
        public DoubleRange GetSegmentMassRange(Int32 segment)
        {
            double lowMass = 0.0;
            double highMass = 0.0;

            if (_segmentMassRanges != null && segment >= 0 && segment < _segments)
            {
                lowMass = _segmentMassRanges[segment].Low;
                highMass = _segmentMassRanges[segment].High;
            }

            return new DoubleRange(lowMass, highMass);
        }

        /// <summary>
        /// Method to return the index into the peak data array
        /// </summary>
        /// <param name="position">The position to start the search from</param>
        /// <param name="segmentIndex">The data segment index</param>
        /// <returns>The index into the peak data array.</returns>
        public int FindPeakPosition(double position, Int32 segmentIndex)
        {
            if (_scanData != null)
            {
                // The index is not range-checked here, unlike in GetReadings, so an out-of-range
                // segment throws; an unset segment returns -1.
                PeaksPointArray peakArray = _scanData[segmentIndex];
                if (peakArray != null)
                {
                    return peakArray.FindFirstPeak(position);
                }
            }
            return -1;
        }

        #endregion
    }
}
