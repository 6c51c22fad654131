using System;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Maintains the data related to the pick marker.  
    /// Also provides services related to maintaining the marker.
    /// 
    /// Called by CursorPick.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The CursorContainer contains the chart the TheCursor member.
    /// The CursorPick member references a CursorRegion.
    /// 
    /// The TheCursor member of CursorContainer is an optional filter cursor.
    /// </para>
    /// <para>
    /// Records the pick start point and the current end point, converts these locations to data values using the
    /// "back panel graph" (entire panel), and puts out a list of all limits (top, bottom, left, right) for:
    /// - backpanel
    /// - graph (backpanel but with scale text printed inside)
    /// - inner (the skewed graph)
    /// - fixed size (fixed width filter, for example)
    /// </para>
    /// </remarks>
    public class CursorRegion
    {
        #region Constants / Fields / Data

        /// <summary>
        /// Type of the data on an axis of the cursor region, including an Intensity type.
        /// </summary>
        public enum CursorInputType
        {
            /// <summary>
            /// An X value is mass.
            /// </summary>
            CursorMass,
            /// <summary>
            /// An X value is time.
            /// </summary>
            CursorTime,
            /// <summary>
            /// An X value is the scan number.
            /// </summary>
            CursorScan,
            /// <summary>
            /// A Y value is intensity (compressed on a log scale or toggle between absolute and percent).
            /// </summary>
            CursorIntensity,
            /// <summary>
            /// The data values are not calcualted for a given dimension.
            /// </summary>
            CursorNone,
            /// <summary>
            /// An X value is a function value and is the median between the start of the product range and the mass of the first fragment.
            /// </summary>
            CursorProductMass,
            /// <summary>
            /// An X value is a function value and is the mass of the precursor plus or minus the lower range.
            /// </summary>
            CursorPrecursorMass
        }

        /// <summary>
        /// To set valid properties of a CursorRegion (at least one instance is required to use CursorPick)
        /// This may be set to show that the CursorRegion is used to compute the x value range from the precursor mass and product range.
        /// </summary>
        [Flags]
        public enum CursorRegionProperties
        {
            /// <summary>
            /// Cursorz Region Convert X: used with masss tolerance window.
            /// </summary>
            CursorRegionConvertX = 0x01,
            /// <summary>
            /// Cursorz Region Convert Y: not used.
            /// </summary>
            CursorRegionConvertY = 0x02,
            /// <summary>
            /// Cursorz Region Drag Drop Source: for drage drop.
            /// </summary>
            CursorRegionDragDropSource = 0x04,
            /// <summary>
            /// Cursorz Region Has Filter: for filter name and expansion level.
            /// </summary>
            CursorRegionHasFilter = 0x08,
            /// <summary>
            /// Cursorz Region Trace Number: used with background subtraction
            /// </summary>
            CursorRegionTraceNumber = 0x10,
            /// <summary>
            /// Combination of other properties
            /// </summary>
            CursorRegionMatchAll = CursorRegionConvertX | CursorRegionConvertY | CursorRegionDragDropSource | CursorRegionHasFilter | CursorRegionTraceNumber
        }
        /// <summary>
        /// Used in cursor region for filters only.
        /// </summary>
        public enum TraceType
        {
            /// <summary>
            /// Default Trace: 
            /// </summary>
            DefaultTrace,
            /// <summary>
            /// Ion Map Trace
            /// </summary>
            IonMapTrace
        }
#pragma warning disable IDE1006 // Naming Styles
        /// <summary>
        /// Data values at the Inner edges; Left and Bottom map to Inner.Left and Inner.Bottom.
        /// These are used by every pixel and data conversion.
        /// </summary>
        private readonly double _dataXLeft;
        private readonly double _dataXRight;
        private readonly double _dataYBottom;
        private readonly double _dataYTop;
        private readonly CursorInputType _xdataType;
        private readonly CursorInputType _ydataType;
        private readonly string _name;
        private readonly CursorRegionProperties _style;
        private readonly TraceType _traceType;    // used for special filter cursor.
        private readonly int _traceNumber;
#pragma warning restore IDE1006

        #endregion

        #region properties
        /// <summary>
        /// The conversion factor is used to determine whether to use a percentage or the level itself as the values.
        /// or if necessary convert data in one units to a new form.
        /// </summary>
        public double ConversionFactor { get; set; }
        /// <summary>
        /// Get the type of the X property of the region.
        /// if None, the XValue in CursorRegionPoints =0.0d.
        /// </summary>
        public CursorInputType XdataType => _xdataType;

        /// <summary>
        /// Get the type of the Y property of the region.
        /// if None, the YValue in CursorRegionPoints =0.0d.
        /// </summary>
        public CursorInputType YdataType => _ydataType;

        /// <summary>
        /// Gets or sets the outer limits of the CursorRegion.
        /// </summary>
        public Rectangle Outer { get; set; }

        /// <summary>
        /// Gets or sets the INNER limits of the CursorRegion.
        /// </summary>
        public Rectangle Inner { get; set; }

        /// <summary>
        /// Gets or sets the skew.
        /// </summary>
        public double Skew { get; set; }

        /// <summary>
        /// Gets the name that's used in CursorRegion instances used for for filtering (graph, filter cursors).
        /// </summary>
        public string Name => _name;

        /// <summary>
        /// Gets the style used in CursorRegion instances used for for filtering (graph, filter cursors).
        /// </summary>
        public CursorRegionProperties Style => _style;

        /// <summary>
        /// Gets the type of the trace used in CursorRegion instances used for for filtering (graph cursors).
        /// </summary>
        public TraceType RegionTraceType => _traceType;

        /// <summary>
        /// Gets the number of the trace in CursorRegion instances used for for filtering (graph cursors).
        /// </summary>
        public int TraceNumber => _traceNumber;

        /// <summary>
        /// Gets or sets nominally for internal use.
        /// </summary>
        public int TraceId { get; set; }

        /// <summary>
        /// Gets the limits of the inner area, in data values.
        /// </summary>
        public Box< double > InnerLimits =>
            new Box<double>( )
            {
                Left = _dataXLeft,
                Right = _dataXRight,
                Top = _dataYTop,
                Bottom = _dataYBottom
            };

        #endregion

        #region construction / destruction

        /// <summary>
        /// Creates a new instance of the CursorRegion with the parameters specified.
        /// </summary>
        /// <param name="newXType">Sets the type of the data on the X axis
        /// <list type="bullet">
        /// <item>CursorMass</item>
        /// <item>CursorTime</item>
        /// <item>CursorScan</item>
        /// </list>
        /// </param>
        /// <param name="newYType">Sets the type of the data on the Y axis
        /// <list type="bullet">
        /// <item>CursorIntensity</item>
        /// </list>
        /// </param>
        /// <param name="newDataLeft">Left extremity of the inner region.</param>
        /// <param name="newDataRight">Rigyht extreimity of the inner region.</param>
        /// <param name="newDataBottom">Bottom extremity of the inner region.</param>
        /// <param name="newDataTop">Top extreimity of the inner region.</param>
        /// <param name="newTraceType">Sets the trace type, e.g. Ion Map trace.</param>
        /// <param name="newConvertToPercent">Allows the plotter to convert the data to another presentation format.</param>
        /// <param name="newName">>Allows the cursor region to have an identity independent fom the csursor.</param>
        /// <param name="newTraceNumber">Identifies whether or not this is being used to compute a background.</param>
        public CursorRegion( CursorInputType newXType, CursorInputType newYType, double newDataLeft, double newDataRight, double newDataBottom, double newDataTop, TraceType newTraceType, double newConvertToPercent = 1.0d, string newName = "", int newTraceNumber = -1 )
        {
            _xdataType = newXType;
            _ydataType = newYType;
            _dataXLeft = newDataLeft;
            _dataXRight = newDataRight;
            _dataYBottom = newDataBottom;
            _dataYTop = newDataTop;
            ConversionFactor = newConvertToPercent;
            _traceNumber = newTraceNumber;
            _traceType = newTraceType;
            if( _xdataType != CursorInputType.CursorNone )
            {
                // Style flags are derived from the inputs, never passed in; each constructor
                // rebuilds them.
                _style |= CursorRegionProperties.CursorRegionConvertX;
            }
            if( _ydataType != CursorInputType.CursorNone )
            {
                _style |= CursorRegionProperties.CursorRegionConvertY;
            }
            if( !string.IsNullOrEmpty( newName ) )
            {
                _style |= CursorRegionProperties.CursorRegionHasFilter;
                _name = newName;
            }
            else
            {
                _name = string.Empty;
            }
            // -1 is the value for "no trace number"; any other value sets the TraceNumber flag.
            if( newTraceNumber != -1 )
            {
                _style |= CursorRegionProperties.CursorRegionTraceNumber;
            }
        }

        /// <summary>
        /// Create a new instance of the CursorRegion with the values specified for inner and outer.
        /// </summary>
        /// <param name="outer">The limits of the bounding region (the outer boundary).</param>
        /// <param name="newName">A name for the filter, only the filter will be used to distinguish the functional data,
        /// typically drag-drop source or target for filtering.</param>
        /// <param name="isDragDropSource">If true, indicates that this is the source region.</param>
        /// <param name="newTraceId">Identifies the source data.</param>
        public CursorRegion( Rectangle outer, string newName, bool isDragDropSource, int newTraceId )
        {
            Outer = outer;
            // Inner equals Outer here, and the data limits stay 0, so the data conversions give
            // constant or NaN results for such regions.
            Inner = outer;
            if( !string.IsNullOrEmpty( newName ) )
            {
                _style |= CursorRegionProperties.CursorRegionHasFilter;
                _name = newName;
            }
            else
            {
                _name = string.Empty;
            }
            _xdataType = CursorInputType.CursorNone;
            _ydataType = CursorInputType.CursorNone;
            if( isDragDropSource )
            {
                _style |= CursorRegionProperties.CursorRegionDragDropSource;
            }
            ConversionFactor = 1.0d;
            _traceNumber = -1;
            _traceType = TraceType.DefaultTrace;
            TraceId = newTraceId;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="regionToCopy">The instance to be copied.</param>
        public CursorRegion( CursorRegion regionToCopy )
        {
            if( regionToCopy != null )
            {
                _xdataType = regionToCopy._xdataType;
                _ydataType = regionToCopy._ydataType;
                // _style is rebuilt from the other fields; the DragDropSource flag is taken from
                // the source region.
                Outer = regionToCopy.Outer;
                Inner = regionToCopy.Inner;
                _dataXLeft = regionToCopy._dataXLeft;
                _dataXRight = regionToCopy._dataXRight;
                _dataYBottom = regionToCopy._dataYBottom;
                _dataYTop = regionToCopy._dataYTop;
                Skew = regionToCopy.Skew;
                ConversionFactor = regionToCopy.ConversionFactor;
                _traceNumber = regionToCopy._traceNumber;
                TraceId = regionToCopy.TraceId;
                _traceType = regionToCopy._traceType;
                if( _xdataType != CursorInputType.CursorNone )
                {
                    _style |= CursorRegionProperties.CursorRegionConvertX;
                }
                if( _ydataType != CursorInputType.CursorNone )
                {
                    _style |= CursorRegionProperties.CursorRegionConvertY;
                }
                var localName = regionToCopy._name;
                if( !string.IsNullOrEmpty( localName ) )
                {
                    _style |= CursorRegionProperties.CursorRegionHasFilter;
                    _name = localName;
                }
                else
                {
                    _name = string.Empty;
                }
                if( _traceNumber != -1 )
                {
                    _style |= CursorRegionProperties.CursorRegionTraceNumber;
                }
                if( regionToCopy.DragDropSource( ) )
                {
                    _style |= CursorRegionProperties.CursorRegionDragDropSource;
                }
            }
            else
            {
                // A null source gives an empty region with an empty name and no flags set.
                _name = string.Empty;
            }
        }
        #endregion //construction / destruction

        #region methods

        /// <summary>
        /// Determine if the point is within the outer boundaries.
        /// </summary>
        /// <param name="point">The point to be tested.</param>
        /// <returns>True if the point is within the outer bounding box.</returns>
        public bool Within( Point point )
        {
            return Within( point.X, point.Y );
        }

        /// <summary>
        /// Determine if the x- and  y- coordinates are within the outer boundaries.
        /// </summary>
        /// <param name="x">The x coordinate in window pixels of the point to be tested.</param>
        /// <param name="y">The y coordinate in window pixels of the point to be tested.</param>
        /// <returns>True if the x- and y- coordinates are within the boundaries.</returns>
        public bool Within( int x, int y )
        {
            return ( x >= Outer.Left ) && ( x <= Outer.Right ) && ( y >= Outer.Top ) && ( y <= Outer.Bottom );
        }

        /// <summary>
        /// See if the Style property is set to CursorRegionDragDropSource.
        /// </summary>
        /// <returns>True if so.</returns>
        public bool DragDropSource()
        {
            return ( ( _style & CursorRegionProperties.CursorRegionDragDropSource ) != 0 );
        }

        /// <summary>
        /// Determine if the data is within the limits.
        /// </summary>
        /// <param name="xData">The x data to be tested.</param>
        /// <param name="yData">The y data to be tested.</param>
        /// <returns>True if the test passes, false otherwise.</returns>
        public bool WithinDataValues( double xData, double yData )
        {
            return ( xData >= _dataXLeft )
                && ( xData <= _dataXRight )
                && ( yData >= _dataYBottom )
                && ( yData <= _dataYTop );
        }

        /// <summary>
        /// Tests the x- and y-coordinates to see if they are within the constraints specified by the Outer property.
        /// </summary>
        /// <param name="point">The points to be tested.</param>
        /// <returns>The given point if the tests pass; otherwise, a point that satisfies the tests and is as close as possible to the given value.</returns>
        public Point Restrain( Point point )
        {
            point.X = Math.Max( point.X, Outer.Left );
            point.X = Math.Min( point.X, Outer.Right );
            point.Y = Math.Max( point.Y, Outer.Top );
            point.Y = Math.Min( point.Y, Outer.Bottom );
            return point;
        }

        /// <summary>
        /// Tests the x- and y-coordinates to see if they are within the constraints specified by the Inner property.
        /// </summary>
        /// <param name="point">The points to be tested.</param>
        public void RestrainInner( ref Point point )
        {
            if( point.Y < Inner.Top )
            {
                point.Y = Inner.Top;
            }
            else if( point.Y > Inner.Bottom )
            {
                point.Y = Inner.Bottom;
            }
            // X limits move with the row's skew offset. Example: Bottom 400, y 300, skew 45
            // degrees gives an offset of 100, so the left limit is Inner.Left + 100.
            var skewPixel = Skew != 0.0d ? (long)( ( Inner.Bottom - point.Y ) * Math.Tan( Skew * Math.PI / 180 ) ) : 0L;
            if( point.X < Inner.Left + skewPixel )
            {
                point.X = (int)( Inner.Left + skewPixel );
                // Clamped on the left, so the right limit check can be skipped.
                return;
            }

            if( point.X > Inner.Right + skewPixel )
            {
                point.X = (int)( Inner.Right + skewPixel );
            }
        }

        /// <summary>
        /// Determine if the outer limits overlap those of another CursorRegion.
        /// </summary>
        /// <param name="region">given CursorRegion object whose Outer will be intersected with the Outer of this object.</param>
        /// <returns>True if the two outer limits intersect.</returns>
        public bool Clash( CursorRegion region )
        {
            if( region == null )
            {
                throw new ArgumentNullException( "region" );
            }
            // Strict comparisons: regions that only share an edge do not clash.
            return ( ( region.Outer.Bottom > Outer.Top )
                    && ( region.Outer.Top < Outer.Bottom )
                    && ( region.Outer.Right > Outer.Left )
                    && ( region.Outer.Left < Outer.Right ) );
        }

        /// <summary>
        /// Gets the data value at the given point.
        /// </summary>
        /// <param name="x">Pixel location.</param>
        /// <param name="y">Pixel location.</param>
        /// <returns>The data value corresponding to the pixels.</returns>
        public double XdataValue( int x, int y )
        {
            return XValue( x, y ).Value;
        }

        /// <summary>
        /// Calculate the data value at the given point including data type.
        /// </summary>
        /// <param name="x">Pixel location.</param>
        /// <param name="y">Pixel location.</param>
        /// <returns>A composite point that has the corresponding data value, data type, and conversion factor.</returns>
        public CursorRegionPoint XValue( int x, int y )
        {
            // 
            // Calculate the XValue given the rectangular region limits
            //
            // First skew the x value by prorating the tan of skew * height-above-bottom
            // The resulting rectangular region has a predictable graph...
            var result = new CursorRegionPoint( )
            {
                CursorInputType = _xdataType,
                ConversionFactor = ConversionFactor
            };
            if( Skew != 0.0d )
            {
                if( y < Inner.Bottom )
                {
                    var bottomToPoint = Inner.Bottom - y; // Compute using unskewed value
                    // Above Inner.Top the skew stays at the full panel height.
                    if( bottomToPoint > Inner.Bottom - Inner.Top )
                    {
                        bottomToPoint = Inner.Bottom - Inner.Top; // Don't skew above the biggest possible peak.
                    }
                    x -= (int)( bottomToPoint * Math.Tan( Skew * Math.PI / 180 ) );
                }
            }
            if( x <= Inner.Left )
            {
                result.Value = _dataXLeft;
            }
            else if( x >= Inner.Right )
            {
                result.Value = _dataXRight;
            }
            else
            {
                // Linear map. Example: Inner 100..500, data 200..1000, x = 300 gives 200 +
                // 200*800/400 = 600.
                result.Value = _dataXLeft + ( ( x - Inner.Left ) * ( _dataXRight - _dataXLeft ) / ( Inner.Right - Inner.Left ) );
            }
            return result;
        }

        /// <summary>
        /// Calculate the data value at the given point.
        /// </summary>
        /// <param name="y">Pixel location.</param>
        /// <returns>The data value corresponding to the pixels.</returns>
        public double YdataValue( int y )
        {
            return YValue( y ).Value;
        }

        /// <summary>
        /// Calculate the data value at the given point including data type.
        /// </summary>
        /// <param name="y">Pixel location.</param>
        /// <returns>A composite point that has the corresponding data value, data type, and conversion factor.</returns>
        public CursorRegionPoint YValue( int y )
        {
            var result = new CursorRegionPoint( )
            {
                CursorInputType = _ydataType,
                ConversionFactor = ConversionFactor
            };
            // 
            // Calculate the YValue  given the rectangular region limits
            //
            if( y <= Inner.Top )
            {
                result.Value = _dataYTop;
            }
            else if( y >= Inner.Bottom )
            {
                result.Value = _dataYBottom;
            }
            else
            {
                result.Value = _dataYTop + ( ( y - Inner.Top ) * ( _dataYBottom - _dataYTop ) / ( Inner.Bottom - Inner.Top ) );
            }
            return result;
        }

        /// <summary>
        /// Gets the location of the given position (data value) in pixels along the X axis of the control.
        /// </summary>
        /// <param name="value">The data value for which the location is required.</param>
        /// <returns>Data location for the given value, in pixels from the left edge of the controls region.</returns>
        public int XCoordinateAtValue( double value )
        {
            if( value <= _dataXLeft )
            {
                return Inner.Left;
            }
            if( value >= _dataXRight )
            {
                return Inner.Right;
            }
            // Inverse of the unskewed part of XValue, truncated toward zero; skew is not added,
            // and values outside the data range are clamped to the Inner edges.
            return (int)( Inner.Left + ( value - _dataXLeft ) * ( Inner.Right - Inner.Left ) / ( _dataXRight - _dataXLeft ) );
        }

        /// <summary>
        /// Gets the location of the given position (data value) in pixels along the Y axis of the control.
        /// </summary>
        /// <param name="value">The data value for which the location is required.</param>
        /// <returns>Data location for the given value, in pixels from the top edge of the controls region.</returns>
        public int YCoordinateAtValue( double value )
        {
            if( value >= _dataYTop )
            {
                return Inner.Top;
            }
            if( value <= _dataYBottom )
            {
                return Inner.Bottom;
            }
            // Example: Inner Top 50, Bottom 450, data top 100, bottom 0, value 25 gives 50 +
            // (-75)(400)/(-100) = 350.
            return (int)( Inner.Top + ( value - _dataYTop ) * ( Inner.Bottom - Inner.Top ) / ( _dataYBottom - _dataYTop ) );
        }
        #endregion   //methods
    }
}
