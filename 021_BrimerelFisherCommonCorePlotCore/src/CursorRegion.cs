using System;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Class to store a region of the output window to be marked out as a cursor region.
    /// The region is likely to be either a square or a rectangle, but the plot control
    /// is aware of rotation, the y axis of the graph is likely to be rotated by 30
    /// degrees so that railways in mapping scans etc will look 'level'. All regions have
    /// an outer (programmer view) and an inner (user view) boundary. Use Within() and
    /// WithinInner() to determine whether certain coordinates are within a cursor
    /// region.
    /// Outer = needed by software, not needed by user, needed to make sure a user cannot
    /// accidentally show one of his areas is out of the window, catering for his user
    /// errors.
    /// Inner = what an end user can see.
    /// </summary>
    public class CursorRegion
    {
        /// <summary>
        /// An enum to say what the cursor can be dragged over
        /// </summary>
        public enum CursorInputType
        {
            /// <summary>
            /// for spectra
            /// </summary>
            CursorMass = 0,

            /// <summary>
            /// for chromatograms
            /// </summary>
            CursorTime = 1,

            /// <summary>
            /// for scans
            /// </summary>
            CursorScan = 2,

            /// <summary>
            /// for y axis
            /// </summary>
            CursorIntensity = 3,

            /// <summary>
            /// no drag required
            /// </summary>
            CursorNone = 4,
            /// <summary>
            /// For MS2
            /// </summary>
            CursorProductMass = 5,
            /// <summary>
            /// For MS2
            /// </summary>
            CursorPrecursorMass = 6
        }

        /// <summary>
        /// An enum to deteremine how its arguments are cast where multiple options exist for them
        /// (because of unions).
        /// </summary>
        [Flags]
        public enum CursorRegionProperties
        {
            /// <summary>
            /// Should be converged X Axis - essentially an intersecty thing
            /// </summary>
            CursorRegionConvertX = 1,

            /// <summary>
            /// Should be converged Y Axis - essentially a histogram/union thingy
            /// </summary>
            CursorRegionConvertY = 2,

            /// <summary>
            /// Should be dropped onto the graph
            /// </summary>
            CursorRegionDragDropSource = 4,

            /// <summary>
            /// At least one of the string properties is valid.
            /// </summary>
            CursorRegionHasFilter = 8,

            /// <summary>
            /// Integer constructor
            /// </summary>
            CursorRegionTraceNumber = 16,

            /// <summary>
            /// We support Z axis cursors
            /// </summary>
            CursorRegionConvertZ = 32,

            /// <summary>
            /// We can match properties of two regions.
            /// </summary>
            CursorRegionMatchAll = CursorRegionConvertZ | CursorRegionConvertY | CursorRegionConvertX | CursorRegionDragDropSource | CursorRegionHasFilter | CursorRegionTraceNumber
        }

        /// <summary>
        /// Different tarce types depending on the type of image builder version being used
        /// </summary>
        public enum TraceType
        {
            /// <summary>
            /// The classic image builder
            /// </summary>
            DefaultTrace,

            /// <summary>
            /// There is a possibly of multiple ion maps rather than single data.
            /// </summary>
            IonMapTrace,
        }

        /// <summary>
        /// Constructor - for when X zoom is disabled.
        /// </summary>
        /// <param name="newXType">The type of cursor for X</param>
        /// <param name="newYType">The type of cursor for Y</param>
        /// <param name="newDataLeft">The coordinate to the left</param>
        /// <param name="newDataRight">The coordinate to the right</param>
        /// <param name="newDataBottom">The coordinate to the bottom</param>
        /// <param name="newDataTop">The coordinate to the top</param>
        /// <param name="newTraceType">Type of Image Builder being used</param>
        /// <param name="newConvertToPercent">Value to allow Y coordinates to display as a
        /// percentage.</param>
        /// <param name="newName">The name of the cursor region to be created</param>
        /// <param name="newTraceNumber">The number of the trace we're hooked onto</param>
        public CursorRegion(
            CursorInputType newXType,
            CursorInputType newYType,
            double newDataLeft,
            double newDataRight,
            double newDataBottom,
            double newDataTop,
            TraceType newTraceType,
            double newConvertToPercent = 1.0,
            string newName = "",
            int newTraceNumber = -1
            )
        {
            // The style flags are derived from the arguments rather than passed in: CursorNone on
            // an axis leaves its Convert flag clear, an empty name leaves HasFilter clear and Name
            // null, and a trace number of -1 means "no trace".
            _xdataType = newXType;
            _ydataType = newYType;
            _dataXLeft = newDataLeft;
            _dataXRight = newDataRight;
            _dataYBottom = newDataBottom;
            _dataYTop = newDataTop;
            // Cached once because the fields are readonly; XValue and XCoordinateAtValue divide by
            // it, so equal left and right edges give a zero range.
            _dataRangeX = _dataXRight - _dataXLeft;

            // Only the Y factor is set here; ConversionFactorZ keeps its default of 0.
            ConversionFactor = newConvertToPercent;

            _traceNumber = newTraceNumber;
            _traceType = newTraceType;

            if (_xdataType != CursorInputType.CursorNone)
            {
                _style |= CursorRegionProperties.CursorRegionConvertX;
            }

            if (_ydataType != CursorInputType.CursorNone)
            {
                _style |= CursorRegionProperties.CursorRegionConvertY;
            }

            if (!string.IsNullOrEmpty(newName))
            {
                _style |= CursorRegionProperties.CursorRegionHasFilter;
                _name = newName;
            }

            if (newTraceNumber != -1)
            {
                _style |= CursorRegionProperties.CursorRegionTraceNumber;
            }
        }

        /// <summary>
        /// Constructor - for spectrum data.
        /// </summary>
        /// <param name="newXType">Type of cursor for X.</param>
        /// <param name="newYType">Type of cursor for Y.</param>
        /// <param name="newZType">Type of cursor for Z.</param>
        /// <param name="newDataLeft">Left edge in trace units.</param>
        /// <param name="newDataRight">Right edge in trace units.</param>
        /// <param name="newDataBottom">Bottom edge in trace units.</param>
        /// <param name="newDataTop">Top edge in trace units.</param>
        /// <param name="newBottomZ">Bottom edge of Z axis in trace units.</param>
        /// <param name="newTopZ">Top edge of Z axis in trace units.</param>
        /// <param name="newTraceType">Type of Image Builder being used</param>
        /// <param name="newConvertToPercent">Value to allow Y coordinates to 
        /// display as a percentage.</param>
        /// <param name="newName">Name of the CursorRegion to create.</param>
        /// <param name="newTraceNumber">The number of the trace we're hooked onto</param>
        public CursorRegion(
            CursorInputType newXType,
            CursorInputType newYType,
            CursorInputType newZType,
            double newDataLeft,
            double newDataRight,
            double newDataBottom,
            double newDataTop,
            double newBottomZ,
            double newTopZ,
            TraceType newTraceType,
            double newConvertToPercent = 1.0,
            string newName = "",
            int newTraceNumber = -1
            )
        {
            // Same as the two-axis constructor, plus a Z range that ZValue maps onto the same
            // Inner height as Y.
            _xdataType = newXType;
            _ydataType = newYType;
            _zDataType = newZType;
            _dataXLeft = newDataLeft;
            _dataXRight = newDataRight;
            _dataYBottom = newDataBottom;
            _dataYTop = newDataTop;
            _dataRangeX = _dataXRight - _dataXLeft;

            _dataBottomZ = newBottomZ;
            _dataTopZ = newTopZ;

            // The percent factor goes to exactly one axis: Z when Z is intensity, otherwise Y. The
            // other factor keeps its default of 0.
            if (newZType == CursorInputType.CursorIntensity)
            {
                ConversionFactorZ = newConvertToPercent;
            }
            else
            {
                ConversionFactor = newConvertToPercent;
            }


            _traceNumber = newTraceNumber;
            _traceType = newTraceType;

            if (_xdataType != CursorInputType.CursorNone)
            {
                _style |= CursorRegionProperties.CursorRegionConvertX;
            }

            if (_ydataType != CursorInputType.CursorNone)
            {
                _style |= CursorRegionProperties.CursorRegionConvertY;
            }

            if (_zDataType != CursorInputType.CursorNone)
            {
                _style |= CursorRegionProperties.CursorRegionConvertZ;
            }

            if (!string.IsNullOrEmpty(newName))
            {
                _style |= CursorRegionProperties.CursorRegionHasFilter;
                _name = newName;
            }

            if (newTraceNumber != -1)
            {
                _style |= CursorRegionProperties.CursorRegionTraceNumber;
            }
        }

        /// <summary>
        /// Constructor - for when the area limits do not represent levels on the axes
        /// </summary>
        /// <param name="outer">The constraint rectangle.</param>
        /// <param name="newName">The name to give the cursor.</param>
        /// <param name="isDragDropSource">An indicator as to whether or not the cursor region is
        /// a drag drop source.</param>
        /// <param name="newTraceId">An indicator of the Trace Id behind the CursorRegion</param>
        public CursorRegion(
            PlotRectangle outer,
            string newName,
            bool isDragDropSource,
            int newTraceId
            )
        {
            // This region carries only a screen rectangle. Inner starts equal to Outer, and every
            // data limit stays 0, so the data-value conversions have no range to map onto.
            Outer = outer;
            Inner = outer;

            if (!string.IsNullOrEmpty(newName))
            {
                _style |= CursorRegionProperties.CursorRegionHasFilter;
                _name = newName;
            }

            _xdataType = CursorInputType.CursorNone;
            _ydataType = CursorInputType.CursorNone;

            if (isDragDropSource)
            {
                _style |= CursorRegionProperties.CursorRegionDragDropSource;
            }

            ConversionFactor = 1.0;
            ConversionFactorZ = 1.0;

            // -1 is the "no trace number" value, so the TraceNumber flag is never set here;
            // TraceId identifies the trace instead.
            _traceNumber = -1;
            _traceType = TraceType.DefaultTrace;
            TraceId = newTraceId;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="regionToCopy">The original CursorRegion for which a copy is being made.
        /// </param>
        public CursorRegion(CursorRegion regionToCopy)
        {
            // A null source leaves every field at its default, with no exception.
            if (regionToCopy != null)
            {
                _xdataType = regionToCopy._xdataType;
                _ydataType = regionToCopy._ydataType;
                _zDataType = regionToCopy._zDataType;
                Outer = regionToCopy.Outer;
                Inner = regionToCopy.Inner;
                _dataXLeft = regionToCopy._dataXLeft;
                _dataXRight = regionToCopy._dataXRight;
                // Recomputed from the copied edges rather than copied; the result is the same
                // value.
                _dataRangeX = _dataXRight - _dataXLeft;
                _dataYBottom = regionToCopy._dataYBottom;
                _dataYTop = regionToCopy._dataYTop;

                _dataBottomZ = regionToCopy._dataBottomZ;
                _dataTopZ = regionToCopy._dataTopZ;

                Skew = regionToCopy.Skew;
                ConversionFactor = regionToCopy.ConversionFactor;
                ConversionFactorZ = regionToCopy.ConversionFactorZ;
                _traceNumber = regionToCopy._traceNumber;
                TraceId = regionToCopy.TraceId;
                _traceType = regionToCopy._traceType;

                // The style is rebuilt from the copied fields instead of being copied. The
                // drag-drop flag is taken from the source region.
                if (_xdataType != CursorInputType.CursorNone)
                {
                    _style |= CursorRegionProperties.CursorRegionConvertX;
                }
                if (_ydataType != CursorInputType.CursorNone)
                {
                    _style |= CursorRegionProperties.CursorRegionConvertY;
                }

                if (_zDataType != CursorInputType.CursorNone)
                {
                    _style |= CursorRegionProperties.CursorRegionConvertZ;
                }

                string tempName = regionToCopy._name;
                if (!string.IsNullOrEmpty(tempName))
                {
                    _style |= CursorRegionProperties.CursorRegionHasFilter;
                    _name = tempName;
                }

                if (_traceNumber != -1)
                {
                    _style |= CursorRegionProperties.CursorRegionTraceNumber;
                }

                if (regionToCopy.DragDropSource())
                {
                    _style |= CursorRegionProperties.CursorRegionDragDropSource;
                }
            }
        }

        /// <summary>
        /// Is the supplied point within the outer region?
        /// </summary>
        /// <param name="point">The point to check</param>
        /// <returns>True or False depending on whether or not the point is within the region</returns>
        public bool Within(PlotPoint point)
        {
            // The casts truncate toward zero, so 10.9 is tested as 10.
            return Within((int)point.X, (int)point.Y);
        }

        /// <summary>
        /// Is the supplied point within the inner region?
        /// </summary>
        /// <param name="point">The point to check</param>
        /// <returns>True or False depending on whether or not the point is within the region</returns>
        public bool WithinInner(PlotPoint point)
        {
            return WithinInner((int)point.X, (int)point.Y);
        }

        /// <summary>
        /// Is the supplied point within the outer region?
        /// </summary>
        /// <param name="x">Size of X in plot units.</param>
        /// <param name="y">Size of Y in plot units.</param>
        /// <returns>True or False depending on whether or not the point is within the region</returns>

        public bool Within(int x, int y)
        {
            // All four edges are inclusive. Screen Y grows downward, so Top is the smaller value.
            return (x >= Outer.Left)
                && (x <= Outer.Right)
                && (y >= Outer.Top)
                && (y <= Outer.Bottom);
        }

        /// <summary>
        /// Is the supplied point within the inner region?
        /// </summary>
        /// <param name="x">Size of X in plot units.</param>
        /// <param name="y">Size of Y in plot units</param>
        /// <returns>True or False depending on whether or not the point is within the region</returns>
        public bool WithinInner(int x, int y)
        {
            return (x >= Inner.Left)
                && (x <= Inner.Right)
                && (y >= Inner.Top)
                && (y <= Inner.Bottom);
        }

        /// <summary>
        /// Does it came from tooltips? It can only be dragged from tooltops.
        /// </summary>
        /// <returns>True if the region is a drag drop source</returns>
        public bool DragDropSource()
        {
            // True only if the rectangle constructor was given isDragDropSource = true.
            return 0 != (_style & CursorRegionProperties.CursorRegionDragDropSource);
        }
        
        /// <summary>
        /// Checks whether data is within the data values
        /// </summary>
        /// <param name="valueX">The X value to check</param>
        /// <param name="valueY">The y value to check</param>
        /// <returns>True if it's within the data values</returns>
        public bool WithinDataValues(double valueX, double valueY)
        {
            // Inclusive on all edges. Assumes Left <= Right and Bottom <= Top in data units,
            // otherwise nothing matches.
            return (valueX >= _dataXLeft) && (valueX <= _dataXRight) && (valueY >= _dataYBottom) && (valueY <= _dataYTop);
        }

        /// <summary>
        /// Constrains a point so it doesnt go outside the outer edges
        /// </summary>
        /// <param name="point">Location to check against limits</param>
        /// <returns>constrained toward the centre</returns>
        public PlotPoint Restrain(PlotPoint point)
        {
            // Max then Min: if Left were greater than Right, the result would be Right.
            point.X = Math.Max(point.X, Outer.Left);
            point.X = Math.Min(point.X, Outer.Right);
            point.Y = Math.Max(point.Y, Outer.Top);
            point.Y = Math.Min(point.Y, Outer.Bottom);
            return point;
        }

        /// <summary>
        /// Restrains data so it doesnt go outside the inner edges
        /// </summary>
        /// <param name="point">Point to check against limits</param>        
        public void RestrainInner(ref PlotPoint point)
        {
            // Y is clamped first because the skew offset below depends on the final Y.
            if (point.Y < Inner.Top)
            {
                point.Y = Inner.Top;
            }
            else if (point.Y > Inner.Bottom)
            {
                point.Y = Inner.Bottom;
            }

            // The allowed X band slides right as the point rises above Inner.Bottom. For example,
            // Skew 30 and 100 pixels above the bottom gives 100 * tan(30°) ≈ 57.7, truncated to
            // 57, so the band becomes Left+57 to Right+57.
            long skewOffset = (Skew != 0) ? (long) ((Inner.Bottom - point.Y) * Math.Tan(Skew * (Math.PI / 180.0))) : 0;

            if (point.X < (Inner.Left + skewOffset))
            {
                point.X = (int)(Inner.Left + skewOffset);
            }
            else if (point.X > (Inner.Right + skewOffset))
            {
                point.X = (int)(Inner.Right + skewOffset);
            }
        }

        /// <summary>
        /// Determine whether two cursor regions clash, i.e. their outer regions overlap
        /// </summary>
        /// <param name="region">Region to compare</param>
        /// <returns>true if they clash</returns>
        public bool Clash(CursorRegion region)
        {
            // Strict comparisons, so two regions that only share an edge do not clash.
            return (region.Outer.Bottom > Outer.Top)
                && (region.Outer.Top < Outer.Bottom)
                && (region.Outer.Right > Outer.Left)
                && (region.Outer.Left < Outer.Right);
        }
        
        // XdataValue simply converts a data point into a value (mass, time or scan) useful
        // for graphs showing uneven data, i.e. if data sets were aligned.
        // YdataValue does much the same with an intensity.
        /// <summary>
        /// Calculates data value of mass or time values
        /// </summary>
        /// <param name="x">The X coordinate of a point</param>
        /// <param name="y">The Y coordinate of a point</param>
        public double XdataValue(int x, int y)
        {
            // Only the Value of the full result is used; the input type and conversion factor are
            // dropped.
            return XValue(x, y).Value;
        }

        /// <summary>
        /// Calculates data value of mass or time values
        /// </summary>
        /// <param name="x">The X coordinate of a point</param>
        /// <param name="y">The Y coordinate of a point</param>
        public CursorRegionPoint XValue(int x, int y)
        {
            // X points carry the region's ConversionFactor, as Y points do.
            var result = new CursorRegionPoint
            {
                CursorInputType = _xdataType,
                ConversionFactor = ConversionFactor,
            };

            // Undoes the skew before mapping. The pixel is moved left by the offset the skewed
            // axis adds at this height, which is the inverse of the shift applied in
            // RestrainInner.
            if (Skew != 0)
            {
                if (y < Inner.Bottom)
                {
                    var offset = Inner.Bottom - y;
                    // Points above Inner.Top are corrected by the full height only, so the shift
                    // never exceeds Height * tan(Skew).
                    if (offset > Inner.Height)
                    {
                        offset = Inner.Height;
                    }
                    x -= (int)(offset * Math.Tan(Skew * (Math.PI / 180.0)));
                }
            }

            // Pixels outside Inner clamp to the end values, so a drag past the edge still yields a
            // data value inside the region.
            if (x <= Inner.Left)
            {
                result.Value = _dataXLeft;
            }
            else if (x >= Inner.Right)
            {
                result.Value = _dataXRight;
            }
            else
            {
                // Linear map. For example, Inner.Left 100, Width 200, data 400 to 600: x = 150
                // gives 400 + 50 * 200 / 200 = 450.
                result.Value = _dataXLeft + (((x - Inner.Left) * _dataRangeX) / (double)Inner.Width);
            }

            return result;
        }

        /// <summary>
        /// Calculates value of data points
        /// </summary>
        /// <param name="y">The y coordinate of a point</param>
        public double YdataValue(int y)
        {
            return YValue(y).Value;
        }

        /// <summary>
        /// Calculates value of Z points
        /// </summary>
        /// <param name="y">The y coordinate of a point</param>
        public double ZdataValue(int y)
        {
            return ZValue(y).Value;
        }

        /// <summary>
        /// Calculates value of data points
        /// </summary>
        /// <param name="y">The y coordinate of a point</param>
        public CursorRegionPoint YValue(int y)
        {
            var result = new CursorRegionPoint
            {
                CursorInputType = _ydataType,
                ConversionFactor = ConversionFactor,
            };

            // Screen Y grows downward, so Inner.Top maps to the top data value and Inner.Bottom to
            // the bottom one.
            if (y <= Inner.Top)
            {
                result.Value = _dataYTop;
            }
            else if (y >= Inner.Bottom)
            {
                result.Value = _dataYBottom;
            }
            else
            {
                // For example, Inner.Top 50, Height 100, data top 1000 and bottom 0: y = 75 gives
                // 1000 + 25 * (0 - 1000) / 100 = 750.
                result.Value = _dataYTop + (((y - Inner.Top) * (_dataYBottom - _dataYTop)) / (double)Inner.Height);
            }

            return result;
        }


        /// <summary>
        /// Calculates value of data points
        /// </summary>
        /// <param name="y">The y coordinate of a point</param>
        public CursorRegionPoint ZValue(int y)
        {
            var result = new CursorRegionPoint
            {
                CursorInputType = _zDataType,
                ConversionFactor = ConversionFactorZ,
            };

            // Same mapping as YValue, but over the Z limits and with the Z conversion factor.
            if (y <= Inner.Top)
            {
                result.Value = _dataTopZ;
            }
            else if (y >= Inner.Bottom)
            {
                result.Value = _dataBottomZ;
            }
            else
            {
                result.Value = _dataTopZ + (((y - Inner.Top) * (_dataBottomZ - _dataTopZ)) / (double)Inner.Height);
            }

            return result;
        }

        /// <summary>
        /// Calculates the X coordinate of a supplied data value
        /// </summary>
        /// <param name="value">Value of data i.e. time or intensity</param>
        /// <returns>X coordinate</returns>
        public int XCoordinateAtValue(double value)
        {
            // Inverse of XValue without any skew correction. For example, Inner.Left 100, Width
            // 200, data 400 to 600: value 450 gives 100 + 50 * 200 / 200 = 150. The cast truncates
            // toward zero.
            if (value <= _dataXLeft)
            {
                return Inner.Left;
            }
            if (value >= _dataXRight)
            {
                return Inner.Right;
            }
            return (int)(Inner.Left + ((value - _dataXLeft) * Inner.Width / _dataRangeX));
        }

        /// <summary>
        /// Calculates the Y coordinate of a supplied data value
        /// </summary>
        /// <param name="value">Value of data i.e. time or intensity</param>
        /// <returns>Y coordinate</returns>
        public int YCoordinateAtValue(double value)
        {
            // The clamps assume the top data value is larger than the bottom one; the result grows
            // downward from Inner.Top.
            if (value >= _dataYTop)
            {
                return Inner.Top;
            }
            if (value <= _dataYBottom)
            {
                return Inner.Bottom;
            }
            return (int)(Inner.Top + ((value - _dataYTop) * Inner.Height / (_dataYBottom - _dataYTop)));
        }

        /// <summary>
        /// Ensures that time/mass etc values go smallest to biggest
        /// </summary>
        /// <param name="start">Range start</param>
        /// <param name="end">Range end</param>
        /// <returns>A range from low value to high value.</returns>
        public DoubleRange OrderedXdataRange(PlotPoint start, PlotPoint end)
        {
            // Each end is converted with its own Y, so under skew two points in the same pixel
            // column can give different X values.
            var startDataValue = XdataValue((int)start.X, (int)start.Y);
            var endDataValue = XdataValue((int)end.X, (int)end.Y);

            // Dragging right to left gives start > end, so the values are swapped to keep the
            // range low to high.
            if (startDataValue > endDataValue)
            {
                var swapTemp = startDataValue;
                startDataValue = endDataValue;
                endDataValue = swapTemp;
            }

            return new DoubleRange(startDataValue, endDataValue);
        }

        /// <summary>
        /// Ensures that time/mass etc values go smallest to biggest
        /// </summary>
        /// <param name="start">Range start</param>
        /// <param name="end">Range end</param>
        /// <returns>A range from low value to high value.</returns>
        public DoubleRange OrderedYdataRange(PlotPoint start, PlotPoint end)
        {
            // Only the Y coordinates are used; X has no effect on the Y range.
            var startDataValue = YdataValue((int)start.Y);
            var endDataValue = YdataValue((int)end.Y);

            if (startDataValue > endDataValue)
            {
                var swapTemp = startDataValue;
                startDataValue = endDataValue;
                endDataValue = swapTemp;
            }

            return new DoubleRange(startDataValue, endDataValue);
        }

        /// <summary>
        /// Ensures that Z values go smallest to biggest
        /// </summary>
        /// <param name="start">Range start</param>
        /// <param name="end">Range end</param>
        /// <returns>A range from low value to high value.</returns>
        public DoubleRange OrderedZdataRange(PlotPoint start, PlotPoint end)
        {
            // Z shares the Y pixel axis, so only Y coordinates are read here.
            var startDataValue = ZdataValue((int)start.Y);
            var endDataValue = ZdataValue((int)end.Y);

            if (startDataValue > endDataValue)
            {
                var swapTemp = startDataValue;
                startDataValue = endDataValue;
                endDataValue = swapTemp;
            }

            return new DoubleRange(startDataValue, endDataValue);
        }


        private readonly double _dataXLeft;
        private readonly double _dataXRight;
        private readonly double _dataRangeX;
        private readonly double _dataYBottom;
        private readonly double _dataYTop;
        private readonly double _dataBottomZ;
        private readonly double _dataTopZ;
        private readonly CursorInputType _xdataType;
        private readonly CursorInputType _ydataType;
        private readonly CursorInputType _zDataType;
        private readonly string _name;
        private readonly CursorRegionProperties _style;
        private readonly TraceType _traceType;
        private readonly int _traceNumber;

        /// <summary>
        /// Conversion factor for non-zoomable Y values (default = 1)
        /// </summary>
        public double ConversionFactor { get; set; }

        /// <summary>
        /// Conversion factor for non-zoomable/Z values (default = 1)
        /// </summary>
        public double ConversionFactorZ { get; set; }

        /// <summary>
        /// Read property for X cursor type (i.e. mass, time or scan).
        /// </summary>
        public CursorInputType XdataType => _xdataType;

        /// <summary>
        /// Read property for Y cursor type (i.e. mass, time or scan).
        /// </summary>
        public CursorInputType YdataType => _ydataType;

        /// <summary>
        /// Read property for Z cursor type (i.e. mass, time or scan).
        /// </summary>
        public CursorInputType ZdataType => _zDataType;

        /// <summary>
        /// The constrained version of the cursor, i.e. the region within which it can be
        /// moved and resized
        /// </summary>
        public PlotRectangle Outer { get; set; }

        /// <summary>
        /// The rectangle inside which the user thinks he can see data.
        /// </summary>
        public PlotRectangle Inner { get; set; }

        /// <summary>
        /// If the Y axis is skewed, i.e. rotated to the right, set this
        /// to the number of degrees of rotation (for adjustment of X values)
        /// </summary>
        public double Skew { get; set; }


        /// <summary>
        /// If the Cursor Region was created manually (by PlotControl, there will not be
        /// an appropriate name..
        /// </summary>
        public string Name => _name;
        
        /// <summary>
        /// Read Property for Style.
        /// </summary>
        public CursorRegionProperties Style => _style;

        /// <summary>
        /// Type of trace the cursorRegion is hooked onto.
        /// </summary>
        public TraceType RegionTraceType => _traceType;

        /// <summary>
        /// Read Property for the trace number
        /// </summary>
        public int TraceNumber => _traceNumber;

        /// <summary>
        /// Read/Write Property for the TraceId - required as with ion maps there will be 
        /// multiple sets of data per scan, and so this value cannot be used.
        /// </summary>
        public int TraceId { get; set; }

        /// <summary>
        /// Read Property for the inner limits of the region
        /// </summary>
        public Box<double> InnerLimits => new Box<double>() {
            Left = _dataXLeft,
            Right = _dataXRight,
            Top = _dataYTop,
            Bottom = _dataYBottom
        };

        /// <summary>
        /// Read Property for the label
        /// </summary>
        public ILabel Label { get; set; }

    }

}
