using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Used to allow the user to "cursor" the pick.
    /// Records changes to the mouse or touch.
    /// 
    /// Called  by CursorContainer at Control.OnMouseDown, Control.OnMouseMove and Control.OnMouseUp.
    /// 
    /// Calls CursorRegion.XdataValue, Control.PointToScreen
    /// </summary>
    public class CursorPick
    {
        #region Constants / Fields / Data

        /// <summary>
        /// Default for AutoBoxThreshold: both the X and Y drag must exceed this many pixels before
        /// Automatic style turns into a Box.
        /// </summary>
        private const int DefaultPickThreshold = 8;
        /// <summary>
        /// Use to define the shape of mouse cursor pick points to achieve automatic sizing of pick markers.
        /// </summary>
        public enum Style
        {
            /// <summary>
            /// used internally
            /// </summary>
            Invalid,
            /// <summary>
            /// Automatically defines the shape of the pick markers to either the Box, Horizontal or Vertical 
            /// depending on the distance the mouse has moved from the intial backpanel click.
            /// The style is not defined until the mouse has moved fromthe intial point.
            /// </summary>
            Automatic,
            /// <summary>
            /// Base line is parallel to horizontal.
            /// </summary>
            Horizontal,
            /// <summary>
            /// Base line is parallel to vertical.
            /// </summary>
            Vertical,
            /// <summary>
            /// Base line is the diagonal of the backpanel rectangle.
            /// </summary>
            Diagonal,
            /// <summary>
            /// Base is rectangle defined by corners.
            /// </summary>
            Box,
            /// <summary>
            /// Base line is from the intial click point to the left, then vertically to the peak
            /// </summary>
            PeakPick,
            /// <summary>
            /// Base is a fixed cursor region that is always identical to the backpanel rectangle.
            /// </summary>
            FixedBox,
            /// <summary>
            /// Base line is from the intial click point to the left, then vertically to the peak
            /// The line length is determined by the nearest peak below the mouse.
            /// </summary>
            ManualPeakPick,
            /// <summary>
            /// Base is a wider vertical line than normal vertical, extended to skewed bottom
            /// or skewed top.
            /// </summary>
            WideVertical,
            /// <summary>
            /// Base is a wider horizontal line than normal horizontal, extends to skewed left
            /// </summary>
            WideHorizontal,
            /// <summary>
            /// Line extends to skewed left or skewed bottom.
            /// </summary>
            WideNeutralLoss,
            /// <summary>
            /// The line length and peak point are determined by the nearest peak below a line from the backpanel point
            /// to the mouse position.
            /// </summary>
            ManualAddPeak
        }
        /// <summary>
        /// Pen position for MoveTo/LineTo; LineTo advances it to its end point so successive LineTo
        /// calls draw a connected path.
        /// </summary>
        private Point _lineStartPoint;
        private Point _lineEndPoint;
        private Point _pickStart;
        private Point _pickEnd;
        private Style _styleType;
        /// <summary>
        /// End point actually drawn; starts as _pickEnd on each PickMarker call, but some styles
        /// move it (clamped to a line, snapped to a peak or extended to the skewed edges).
        /// Endpoints and EndPick return this, not _pickEnd.
        /// </summary>
        private int _xendPointUsed;
        private int _yendPointUsed;
        private int _xshiftDueToSkew;
        private int _threshold;
        private CursorRegion _cursorRegion;
        private IXYData _peakData;
        /// <summary>
        /// True only between a successful Start and EndPick; Move ignores events while it is false,
        /// so no marker is drawn before one exists.
        /// </summary>
        private bool _hasPickStarted;
        private Symbol.SymbolType _symbolType;

        #endregion

        #region properties
        /// <summary>
        /// Gets the horizontal pixel shift due to the angle of the X axis.
        /// </summary>
        public int XShiftDueToSkew => _xshiftDueToSkew;

        /// <summary>
        /// Gets and sets the pixel coordinates of the point where the cursor capture was started.
        /// </summary>
        public Point DataStart { get; set; }

        /// <summary>
        /// Gets the style of pick marker selected.
        /// </summary>
        public Style StyleUsed { get; private set; }
        /// <summary>
        /// Identifies if mouse down has been performed to initiate the cursor pick.
        /// </summary>
        public bool PickStarted => _hasPickStarted;
        /// <summary>
        /// Allows the user to set or get the threshhold used to switch between box pick marker and various line styles.
        /// </summary>
        public int AutoBoxThreshold
        {
            get { return _threshold; }
            set { _threshold = value; }
        }

        /// <summary>
        /// Allows the user to set trhe special symbol to be placed at the four corners of the pick rectangle.
        /// </summary>
        public Symbol.SymbolType CornerSymbol
        {
            get { return _symbolType; }
            set { _symbolType = value; }
        }
        #endregion

        #region constructs

        /// <summary>
        /// Creates a new instance of the CursorPick class and sets default values.
        /// </summary>
        public CursorPick()
        {
            // Automatic means the style is chosen anew from the drag shape on every PickMarker
            // call.
            _styleType = Style.Automatic;
            _xshiftDueToSkew = 0;
            StyleUsed = Style.Automatic;
            _threshold = DefaultPickThreshold;
        }

        #endregion

        #region methods

        /// <summary>
        /// Used as reference to close data values when using PeakPick.
        /// </summary>
        /// <param name="data">A source for peak data values, such as a LineSeries or a Profile.</param>
        public void SetTrace(IXYData data)
        {
            _peakData = data;
        }

        /// <summary>
        /// Called by the parent control.
        /// </summary>
        /// <param name="region">The control region in which the start point is defined.</param>
        /// <param name="control">The control from which the point was acquired.</param>
        /// <param name="point">The starting point in control coordinates.</param>
        /// <param name="style">Sets the style of the pick marker, defines the exact shape until EndPick is called to mark the end.</param>
        /// <param name="symbol">Sets an optional peak point symbol to be displayed at the top of the marker (if supported by the style).  Can also be 
        /// set by the CornerSymbol property.</param>
        public void Start( CursorRegion region, Control control, Point point, Style style, Symbol.SymbolType symbol )
        {
            // With no control nothing is captured or drawn, and PickStarted stays as it was.
            if( control != null )
            {
                // Capture all events until mouse up
                control.Capture = true;
                // Ready to draw...
                using( var bmap = control.CreateGraphics() )
                {
                    // Remember these points (for the subsequent OnMouseUp)...
                    _pickStart = point;
                    _pickEnd = point;
                    // Cleared before the first draw so a failure part way leaves the pick not
                    // started.
                    _hasPickStarted = false;
                    // A new instance
                    if( region != null )
                    {
                        // A null region keeps the previous region, so a pick can be restarted
                        // without passing it again.
                        _cursorRegion = region;
                    }
                    _styleType = style;
                    _symbolType = symbol;

                    // The first draw has start equal to end; the markers are XOR lines, so drawing
                    // the same shape again later erases it.
                    PickMarker( control );
                    _hasPickStarted = true;
                }
            }
        }

        /// <summary>
        /// Called by the parent control.
        /// </summary>
        /// <param name="control">The control on which to draw.</param>
        /// <param name="eventArguments">The arguments from the paernet mouse move event.</param>
        public void Move( Control control, MouseEventArgs eventArguments )
        {
            if( eventArguments == null )
            {
                return;
            }
            if( control == null )
            {
                return;
            }
            // Drag-drop source regions are skipped here so the mouse drag is left to drag-drop and
            // no marker is drawn.
            if( control.Capture && _hasPickStarted && ( _cursorRegion != null ) && !_cursorRegion.DragDropSource() )
            {
                // New pick point should not be outside the cursor region
                var pickEnd = new Point( eventArguments.X, eventArguments.Y );
                using( var bmap = control.CreateGraphics() )
                {
                    // Clamped to Outer so the marker cannot be drawn outside the region.
                    pickEnd = _cursorRegion.Restrain( pickEnd );
                    // Order matters: redraw the old shape first (XOR erases it), then store the
                    // new end point, then draw the new shape. Swapping these leaves stale lines on
                    // screen.
                    PickMarker( control );
                    _pickEnd = pickEnd;
                    PickMarker( control );
                } // using
            }
        }

        /// <summary>
        /// Called by the parent control.
        /// </summary>
        /// <param name="control">The control from which to get a drawing engine.</param>
        /// <returns>The stored start and endpoints in pixels, or null if no pick has been started.</returns>
        public GenericRange<Point> EndPick( Control control )
        {
            if( control != null )
            {
                // Capture is released even when no pick was started.
                control.Capture = false;
                // Read before the erasing redraw; PickMarker recomputes the end point from the
                // same _pickEnd, so the value stays the same.
                var endPoint = new Point( _xendPointUsed, _yendPointUsed );
                // Erase last line drawn if mouse has been moved (if no PickMarker called since last mouse move)
                if( _hasPickStarted )
                {
                    // Draws the last marker once more, which erases it because the lines are
                    // reversible.
                    PickMarker( control );
                    _hasPickStarted = false;
                    return new GenericRange<Point>( _pickStart, endPoint );
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the points specified for the start and end of the pick marker.
        /// </summary>
        /// <param name="endpoint">The endpoint specified.</param>
        /// <returns>The pixel coordinates that delimit the pick marker.</returns>
        public GenericRange<Point> EndPick( Point endpoint )
        {
            // Unlike the Control overload this one neither erases the marker nor releases capture;
            // the caller supplies the end point.
            if( _hasPickStarted )
            {
                _hasPickStarted = false;
                return new GenericRange<Point>( _pickStart, endpoint );
            }
            return null;
        }

        /// <summary>
        /// Returns the pixel coordinates of the chosen pick points.
        /// </summary>
        /// <returns>Thepixel coordinates of start and endpoints.</returns>
        public GenericRange<Point> Endpoints()
        {
            // Valid even during a drag; it reflects the most recent PickMarker call.
            var endPoint = new Point( _xendPointUsed, _yendPointUsed );
            return new GenericRange<Point>( _pickStart, endPoint );
        }

        /// <summary>
        /// Used to get value on trace at mouse down for peakpick, manual peakpick and manual add peak.
        /// </summary>
        /// <param name="xValue">The x value on the trace.</param>
        /// <param name="yValue">The y value on the trace, corresponding to the xValue.</param>
        /// <returns>true: value found; false: value not found (data not defined).</returns>
        public bool FindNearestTracePoint( ref double xValue, ref double yValue )
        {
            if( _peakData != null )
            {
                // A negative index means no point was found; the refs are then left unchanged and
                // false is returned.
                var index = _peakData.FindPoint( xValue );
                if( index >= 0 )
                {
                    xValue = _peakData.X( index );
                    yValue = _peakData.Y( index );
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the Y value of the trace at the given X, or 0 if the data was not found.
        /// </summary>
        /// <param name="xValue">The x value input to the method.</param>
        /// <returns>The value for the trace.</returns>
        public double TraceY( double xValue )
        {
            if( _peakData != null )
            {
                var index = _peakData.FindPoint( xValue );
                if( index >= 0 )
                {
                    return _peakData.Y( index );
                }
            }
            // 0 also comes back when no trace is set, so it cannot be told apart from a real zero
            // intensity.
            return 0.0;
        }

        /// <summary>
        /// Automatically choose between Box, Horizontal and Vertical styles, then set the end points.
        /// Used internally.
        /// </summary>
        public void AutoChooseStyle()
        {
            if( _cursorRegion != null )
            {
                // Skew is held in degrees; it is converted to radians here for Math.Tan.
                var skew = ( _cursorRegion.Skew * Math.PI ) / 180;

                var innerRegion = _cursorRegion.Inner;

                var differenceX = _pickEnd.X - _pickStart.X;
                var differenceY = _pickEnd.Y - _pickStart.Y;
                var absoluteX = Math.Abs( differenceX );
                var absoluteY = Math.Abs( differenceY );

                // Reset so an unskewed chart never keeps an offset left over from an earlier
                // skewed drag.
                _xshiftDueToSkew = 0;
                if( skew != 0.0d )
                {
                    ChooseStyleWhenSkewed( differenceX, differenceY, skew, absoluteX, absoluteY, innerRegion );
                }
                else
                {
                    ChooseBasicStyle( absoluteX, absoluteY, innerRegion );
                }
            }
        }

        /// <summary>
        /// Called by AutoChooseStyle
        /// </summary>
        /// <param name="absoluteX">The absolute x difference in pixels between the pick start and current end points.</param>
        /// <param name="absoluteY">The absolute y difference in pixels between the pick start and current end points.</param>
        /// <param name="inner">Specifies the limits of the inner region.</param>
        private void ChooseBasicStyle( int absoluteX, int absoluteY, Rectangle inner )
        {
            // A tie (including no movement at all) gives Vertical.
            StyleUsed = absoluteX > absoluteY ? Style.Horizontal : Style.Vertical;

            // Box needs both sides strictly over the threshold; with the default 8 a 9x9 drag
            // gives a Box and an 8x20 drag stays Vertical.
            if( absoluteY > _threshold && absoluteX > _threshold )
            {
                var left = Math.Min( _pickStart.X, _pickEnd.X );
                var top = Math.Min( _pickStart.Y, _pickEnd.Y );
                var right = Math.Max( _pickStart.X, _pickEnd.X );
                var bottom = Math.Max( _pickStart.Y, _pickEnd.Y );
                // Corners are ordered first so the rectangle has no negative size whatever
                // direction the drag went.
                var rect = DrawnRectangle.CreateRectangle( left, top, right, bottom );
                if( inner.IntersectsWith( rect ) )
                {
                    StyleUsed = Style.Box;
                }
            }
        }

        /// <summary>
        /// Called by AutoChooseStyle.  Chooses Horizontal, Box or Diagonal depending on the 
        /// position of the mouse relative to the pick start point and the skew of the x axis.
        /// </summary>
        /// <param name="differenceX">The x difference in pixels from the pick start point to the  current end point.</param>
        /// <param name="differenceY">The y difference in pixels from the pick start point to the  current end point.</param>
        /// <param name="skew">The skew angle of the inner region, in radians.</param>
        /// <param name="absoluteX">The calculated absolute x difference between the pick start and current end points.</param>
        /// <param name="absoluteY">The calculated absolute y difference between the pick start and current end points.</param>
        /// <param name="inner">The inner region boundary limits.</param>
        private void ChooseStyleWhenSkewed( int differenceX, int differenceY, double skew, int absoluteX, int absoluteY, Rectangle inner)
        {
            // Always horizontal
            StyleUsed = Style.Horizontal;
            // Only when mouse y differs from the start point
            if( differenceY != 0 )
            {
                // Compute angle with respect to vertical in 1st and 2nd quadrant.
                var angle = Math.Atan( absoluteX / (double)absoluteY );
                // Compute x pixel shift for the current y pixel shift
                _xshiftDueToSkew = -(int)( Math.Tan( skew ) * differenceY );
                // Compute x shifted pixel coordinates
                var left = _pickStart.X;
                // Removing the shift puts the end point back into unskewed X so it can be compared
                // with the start.
                var right = _pickEnd.X - _xshiftDueToSkew;
                if( left > right )
                {
                    right = _pickStart.X;
                    left = _pickEnd.X - _xshiftDueToSkew;
                }
                // Moves both edges by the skew offset of the start row, giving the rectangle in
                // the unskewed inner frame for the intersection test.
                var shiftFromTop = (int)( ( inner.Bottom - _pickStart.Y ) * Math.Tan( skew ) );
                left -= shiftFromTop;
                right -= shiftFromTop;
                var bottom = _pickStart.Y;
                var top = _pickEnd.Y;
                if( top < bottom )
                {
                    bottom = _pickEnd.Y;
                    top = _pickStart.Y;
                }

                // Here "bottom" holds the smaller Y and "top" the larger, so the arguments line up
                // with the left, top, right, bottom order of the unskewed call.
                var rect = DrawnRectangle.CreateRectangle( left, bottom, right, top );
                var intersects = inner.IntersectsWith( rect );
                var valid = new Rectangle( );
                if( intersects )
                {
                    // Validation of cursor Drawn Rectangle...
                    valid = inner;
                    var draw = rect;
                    valid.Intersect( draw );
                }

                // The threshold is checked on the part inside Inner, not on the raw drag size, so
                // a big drag that mostly leaves the panel can still fail the Box test.
                if( intersects && valid.Width > _threshold && valid.Height > _threshold )
                {
                    // Mouse is in skewed dead space, and threshold test passed, draw the Box instead.
                    StyleUsed = Style.Box;
                }
                else
                {
                    if( differenceX > 0 )
                    {
                        //  Mouse is right of start of box.
                        if( differenceY < 0 )
                        {
                            // Mouse is above the box
                            // Less than half between 90 degrees and  45 degrees above horizontal.
                            if( angle < Math.PI / 4.0d + skew / 2.0d )
                            {
                                // Closer to diagonal
                                StyleUsed = Style.Diagonal;
                            }
                        }
                        else
                        {
                            // between 90 degrees and 45 degrees below horizontal.
                            if( skew + angle < ( Math.PI / 2.0d ) - angle )
                            {
                                // Angle is even closer to diagonal
                                StyleUsed = Style.Diagonal;
                            }
                        }
                    } // quadrant 1.
                    else
                    {
                        // Mouse is left of mouse down position.
                        if( differenceY <= 0 )
                        {
                            // between 90 degrees and 45 degrees above horizontal
                            if( angle + skew < ( Math.PI / 2.0d ) - angle )
                            {
                                StyleUsed = Style.Diagonal;
                            }
                        }
                        else 
                        {
                            // less than half between 90 degrees (below horizontal) and 45 degrees (above horizontal).
                            if( angle < Math.PI / 4.0d + skew / 2.0d )
                            {
                                StyleUsed = Style.Diagonal;
                            }
                        }
                    } // quadrant 2
                } // in the dead space and no way to form a valid Box.
                if( StyleUsed == Style.Diagonal )
                {
                    // A skewed diagonal ends directly above or below the start after the skew
                    // shift, so it follows the slanted axis.
                    _xendPointUsed = _pickStart.X + _xshiftDueToSkew;
                }
            } // in rectangle valid for auto or delegated style pick
        }

        /// <summary>
        /// Update the shape of the pick marker as the mouse is being moved after the 
        /// picking had begun.  
        /// </summary>
        /// <param name="c">The control from which to get the drawing engine.</param>
        private void DrawDiagonalMarker( Control c )
        {
            MoveTo( _pickStart.X, _pickStart.Y );
            LineTo( c, _xendPointUsed, _yendPointUsed );
        }

        /// <summary>
        /// Update the shape of the pick marker as the mouse is being moved after the 
        /// picking had begun.  
        /// </summary>
        /// <param name="c">The control from which to get the drawing engine.</param>
        private void DrawVerticalMarker( Control c )
        {
            var automatic = _styleType == Style.Automatic;
            if( automatic )
            {
                // Automatic locks the line to the start column. For explicit styles the start is
                // moved onto the end column instead, so the change to _pickStart lasts into later
                // draws and into EndPick.
                _xendPointUsed = _pickStart.X;
            }
            else
            {
                _pickStart.X = _xendPointUsed;
            }
            MoveTo( _pickStart.X, _pickStart.Y );
            LineTo( c, _xendPointUsed, _yendPointUsed );
        }

        private void MoveTo( Point p )
        {
            _lineStartPoint = p;
        }

        private void MoveTo( int x, int y )
        {
            _lineStartPoint.X = x;
            _lineStartPoint.Y = y;
        }

        private void LineTo( Control c, int x, int y )
        {
            _lineEndPoint.X = x;
            _lineEndPoint.Y = y;

            // ControlPaint.DrawReversibleLine works in screen coordinates, so both ends are
            // converted from client coordinates first.
            var pt0Screen = c.PointToScreen( _lineStartPoint );
            var pt1Screen = c.PointToScreen( _lineEndPoint );
            // Reversible (XOR) drawing: drawing the same line twice restores the screen. Every
            // marker must be drawn an even number of times with the same points.
            ControlPaint.DrawReversibleLine( pt0Screen, pt1Screen, SystemColors.Control );
            _lineStartPoint = _lineEndPoint;
        }

        /// <summary>
        /// Updates the shape of the pick marker as the mouse is being moved after the 
        /// picking had begun.  
        /// </summary>
        /// <param name="c">The control from which to get the drawing engine.</param>
        private void DrawHorizontalMarker( Control c )
        {
            var automatic = _styleType == Style.Automatic;
            if( automatic )
            {
                // Horizontal mirrors Vertical: Automatic locks Y to the start, while explicit
                // styles change _pickStart.Y.
                _yendPointUsed = _pickStart.Y;
            }
            else
            {
                _pickStart.Y = _yendPointUsed;
            }
            MoveTo( _pickStart.X, _pickStart.Y );
            LineTo( c, _xendPointUsed, _yendPointUsed );
        }

        /// <summary>
        /// Updates the shape of the peakpick marker as the mouse is being moved after the 
        /// picking had begun.  
        /// </summary>
        /// <param name="c">The control from which to get the drawing engine.</param>
        private void DrawPeakPickMarker( Control c )
        {
            if( _cursorRegion != null )
            {
                // Stays 0 when no trace point is found, so the peak line then runs to the Y pixel
                // of value 0 (clamped to Inner.Bottom if 0 is below the data range).
                var peakValue = 0.0d;
                var x = _cursorRegion.XdataValue( _xendPointUsed, _yendPointUsed );
                FindNearestTracePoint( ref x, ref peakValue );
                var yendPointUsed = _cursorRegion.YCoordinateAtValue( peakValue );  // peak height of data point.
                var xendPointUsed = _cursorRegion.XCoordinateAtValue( x );
                // The path starts at DataStart, which the caller must set; it defaults to (0,0).
                MoveTo( DataStart.X, DataStart.Y );
                LineTo( c, _pickStart.X, _pickStart.Y );
                // Runs to the snapped peak X at the mouse row, then down or up to the peak height.
                LineTo( c, xendPointUsed, _yendPointUsed );
                if( _symbolType != Symbol.SymbolType.None )
                {
                    // With a symbol set this move leaves a gap in the path; MoveTo draws nothing.
                    MoveTo( xendPointUsed, _yendPointUsed );
                }
                LineTo( c, xendPointUsed, yendPointUsed );
            }
        }

        /// <summary>
        /// Updates the shape of the peakpick marker as the mouse is being moved after the 
        /// picking had begun.  
        /// </summary>
        /// <param name="c">The control from which to get the drawing engine.</param>
        private void DrawManualPeakPickMarker( Control c )
        {
            if( _cursorRegion != null )
            {
                var peakValue = 0.0d;
                var x = _cursorRegion.XdataValue( _xendPointUsed, _yendPointUsed );
                FindNearestTracePoint( ref x, ref peakValue );
                var yendPointUsed = _cursorRegion.YCoordinateAtValue( peakValue );  // peak height of data point.
                var xendPointUsed = _cursorRegion.XCoordinateAtValue( x );
                MoveTo( DataStart.X, DataStart.Y );
                // Unlike PeakPick, this skips the leg through the pick start point.
                LineTo( c, xendPointUsed, _yendPointUsed );
                if( _symbolType != Symbol.SymbolType.None )
                {
                    MoveTo( xendPointUsed, _yendPointUsed );
                }
                LineTo( c, xendPointUsed, yendPointUsed );
            }
        }

        /// <summary>
        /// Updates the shape of the manually add peak marker as the mouse is being moved after the 
        /// picking had begun.  
        /// </summary>
        /// <param name="c">The control from which to get the drawing engine.</param>
        private void DrawManualAddPeakMarker( Control c )
        {
            if( _cursorRegion != null )
            {
                var peakValue = 0.0d;
                var x = _cursorRegion.XdataValue( _xendPointUsed, _yendPointUsed );
                FindNearestTracePoint( ref x, ref peakValue );
                var yendPointUsed = _cursorRegion.YCoordinateAtValue( peakValue );  // peak height of data point.
                var xendPointUsed = _cursorRegion.XCoordinateAtValue( x );
                MoveTo( DataStart.X, DataStart.Y );
                LineTo( c, _pickStart.X, _pickStart.Y );
                LineTo( c, xendPointUsed, _yendPointUsed );
                // Unlike the two peak-pick styles, the final leg is always drawn, with or without
                // a symbol.
                LineTo( c, xendPointUsed, yendPointUsed );
            }
        }

        /// <summary>
        /// Updates the shape of the backpanel box marker as the mouse is being moved after the 
        /// picking had begun.  
        /// </summary>
        /// <param name="c">The control from which to get the drawing engine.</param>
        private void DrawBoxMarker( Control c )
        {
            if( _xshiftDueToSkew != 0 )
            {
                MoveTo( _pickStart.X, _pickStart.Y );
                // The skewed box is a parallelogram: its vertical sides lean by the skew shift
                // worked out in ChooseStyleWhenSkewed.
                LineTo( c, _pickStart.X + _xshiftDueToSkew, _pickEnd.Y );
                LineTo( c, _pickEnd.X, _pickEnd.Y );
                LineTo( c, _pickEnd.X - _xshiftDueToSkew, _pickStart.Y );
                LineTo( c, _pickStart.X, _pickStart.Y );
            }
            else
            {
                // A box with zero width or height falls back to one line, so four overlapping XOR
                // edges do not cancel each other out.
                if( ( _pickEnd.Y == _pickStart.Y ) || ( _pickEnd.X == _pickStart.X ) )
                {
                    MoveTo( _pickStart.X, _pickStart.Y );
                    LineTo( c, _xendPointUsed, _yendPointUsed );
                }
                else
                {
                    MoveTo( _pickStart.X, _pickStart.Y );
                    LineTo( c, _pickEnd.X, _pickStart.Y );
                    LineTo( c, _pickEnd.X, _pickEnd.Y );
                    LineTo( c, _pickStart.X, _pickEnd.Y );
                    LineTo( c, _pickStart.X, _pickStart.Y );
                }
            }
        }

        /// <summary>
        /// Updates the shape of the backpanel box marker as the mouse is being moved after the 
        /// picking had begun.  The box spans the entire back panel.
        /// </summary>
        /// <param name="c">The control from which to get the drawing engine.</param>
        private void DrawFixedBoxMarker( Control c )
        {
            if( _cursorRegion != null )
            {
                // Uses Outer, not Inner, and ignores the mouse, so every redraw gives the same
                // shape and toggles cleanly.
                var rectFixed = _cursorRegion.Outer;
                MoveTo( rectFixed.Left, rectFixed.Top );
                LineTo( c, rectFixed.Right, rectFixed.Top );
                LineTo( c, rectFixed.Right, rectFixed.Bottom );
                LineTo( c, rectFixed.Left, rectFixed.Bottom );
                LineTo( c, rectFixed.Left, rectFixed.Top );
            }
        }

        /// <summary>
        /// Updates the shape of the wide vertical marker as the mouse is being moved after the 
        /// picking had begun.  The specialized vertical marker extends to the skewed top or to the 
        /// skewed bottom of the inner rectangle.
        /// </summary>
        /// <param name="c">The control from which to get the drawing engine.</param>
        /// <param name="dTanSkew">Specifies the tangent of the skew angle.</param>
        private void DrawWideVerticalMarker( Control c, double dTanSkew )
        {
            if( _cursorRegion != null )
            {
                var innerRect = _cursorRegion.Inner;
                // Runs the slanted line through the mouse down to Inner.Bottom, moving X back by
                // the skew over that height.
                _pickStart.X = _pickEnd.X - (int)( ( innerRect.Bottom - _pickEnd.Y ) * dTanSkew );
                _pickStart.Y = innerRect.Bottom;
                // Same slope upward to Inner.Top; the line follows the skewed axis through the
                // mouse point.
                _xendPointUsed = _pickEnd.X + (int)( ( _pickEnd.Y - innerRect.Top ) * dTanSkew );
                _yendPointUsed = innerRect.Top;
                MoveTo( _pickStart );
                LineTo( c, _xendPointUsed, _yendPointUsed );
            }
        }

        /// <summary>
        /// Updates the shape of the wide horizontal marker as the mouse is being moved after the 
        /// picking had begun.  The marker extends to the left edge of the skewed inner panel.
        /// </summary>
        /// <param name="c">The control from which to get the drawing engine.</param>
        /// <param name="dTanSkew">Specifies the tangent of the skew angle.</param>
        private void DrawWideHorizontalMarker( Control c, double dTanSkew )
        {
            if( _cursorRegion != null )
            {
                var innerRect = _cursorRegion.Inner;
                // Skew offset of the mouse row, added to both Inner edges so the line spans the
                // skewed panel at that height.
                var h = (int)( ( innerRect.Bottom - _pickEnd.Y ) * dTanSkew );
                _pickStart.X = innerRect.Left + h;
                _pickStart.Y = _pickEnd.Y;
                _xendPointUsed = innerRect.Right + h;
                _yendPointUsed = _pickEnd.Y;
                MoveTo( _pickStart );
                LineTo( c, _xendPointUsed, _yendPointUsed );
            }
        }

        /// <summary>
        /// Updates the shape of the Neutral Loss marker as the mouse is being moved after the 
        /// picking had begun.  The marker extends diagonally to the skewed left or skewed gottoom.
        /// </summary>
        /// <param name="c">The control from which to get the drawing engine.</param>
        /// <param name="dTanSkew">Specifies the tangent of the skew angle.</param>
        private void DrawWideNeutralLossMarker( Control c, double dTanSkew )
        {
            if( _cursorRegion != null )
            {
                var innerRect = _cursorRegion.Inner;
                var innerLimits = _cursorRegion.InnerLimits;
                // Pixel slope dY/dX of a line whose data slope matches the diagonal of the data
                // limits (data Y change over data X change). It is 0 when the data range is flat,
                // and then the divisions at the start and end points give infinity or NaN.
                var dSlopeXvsY = innerLimits.Left - innerLimits.Right;
                dSlopeXvsY /= ( innerLimits.Top - innerLimits.Bottom );
                dSlopeXvsY *= innerRect.Top - innerRect.Bottom;
                dSlopeXvsY /= ( innerRect.Left - innerRect.Right );
                // The mouse X is unskewed first, so the line is fitted in the unskewed frame.
                var yIntercept = (int)( _pickEnd.Y - dSlopeXvsY * ( _pickEnd.X - ( innerRect.Bottom - _pickEnd.Y ) * dTanSkew ) );
                _pickStart.Y = (int)( dSlopeXvsY * innerRect.Left ) + yIntercept;
                // If the line meets the left edge inside the panel it starts there; otherwise it
                // is clipped to the bottom edge.
                if( _pickStart.Y <= innerRect.Bottom )
                {
                    // Left line starts on the left.
                    _pickStart.X = innerRect.Left;
                    _pickStart.X += (int)( ( innerRect.Bottom - _pickStart.Y ) * dTanSkew );
                }
                else
                {
                    // bottom line starts at the bottom
                    _pickStart.Y = innerRect.Bottom;
                    _pickStart.X = (int)( ( innerRect.Bottom - yIntercept ) / dSlopeXvsY );
                }
                _yendPointUsed = (int)( dSlopeXvsY * innerRect.Right ) + yIntercept;
                // Likewise, the right end is clipped to the top edge when the line would leave the
                // panel there.
                if( _yendPointUsed >= innerRect.Top )
                {
                    // Top line starts on the right.
                    _xendPointUsed = innerRect.Right;
                    _xendPointUsed += (int)( ( innerRect.Bottom - _yendPointUsed ) * dTanSkew );
                }
                else
                {
                    // Right line starts at the top.
                    _yendPointUsed = innerRect.Top;
                    _xendPointUsed = (int)( ( innerRect.Top - yIntercept ) / dSlopeXvsY );
                    // The top-edge point is moved right by the full panel skew so it sits on the
                    // skewed top.
                    _xendPointUsed += (int)( ( innerRect.Bottom - innerRect.Top ) * dTanSkew );
                }
                // Draw it!
                MoveTo( _pickStart );
                LineTo( c, _xendPointUsed, _yendPointUsed );
            }
        }

        /// <summary>
        /// Updates the shape of the cursor marker.
        /// </summary>
        /// <param name="control">The control on which to draw.</param>
        private void PickMarker( Control control )
        {
            //
            //  Set end point and choose style of pick marker...
            // 
            _xendPointUsed = _pickEnd.X;
            _yendPointUsed = _pickEnd.Y;
            if( _styleType == Style.Automatic )
            {
                // Also sets _xshiftDueToSkew, and for skewed diagonals _xendPointUsed, which the
                // draw step below relies on.
                AutoChooseStyle( );
            }
            else
            {
                // Explicit styles get no skew shift, so DrawBoxMarker always draws a plain
                // rectangle for them.
                _xshiftDueToSkew = 0;
                StyleUsed = _styleType;
            }
            var dTanSkew = 0.0d;
            if( _cursorRegion != null )
            {
                dTanSkew = Math.Tan( ( _cursorRegion.Skew * Math.PI ) / 180 );
            }

            // Draw a marker with the selected style...
            switch( StyleUsed )
            {
                // Invalid and Automatic draw nothing. Because of the XOR drawing, this is also
                // harmless when an erase and a redraw both draw nothing.
                case Style.Horizontal:
                    DrawHorizontalMarker( control );
                    break;
                case Style.Vertical:
                    DrawVerticalMarker( control );
                    break;
                case Style.Diagonal:
                    DrawDiagonalMarker( control );
                    break;
                case Style.PeakPick:
                    DrawPeakPickMarker( control );
                    break;
                case Style.ManualPeakPick:
                    DrawManualPeakPickMarker( control );
                    break;
                case Style.ManualAddPeak:
                    DrawManualAddPeakMarker( control );
                    break;
                case Style.Box:
                    DrawBoxMarker( control );
                    break;
                case Style.FixedBox:
                    DrawFixedBoxMarker( control );
                    break;
                case Style.WideVertical:
                    DrawWideVerticalMarker( control, dTanSkew );
                    break;
                case Style.WideHorizontal:
                    DrawWideHorizontalMarker( control, dTanSkew );
                    break;
                case Style.WideNeutralLoss:
                    DrawWideNeutralLossMarker( control, dTanSkew );
                    break;
            } // switch
        }
        #endregion   //methods
    }
}
