using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    #region GraphicMarker Class
    /// <summary>
    /// Represents a general graphic marker to draw on the plot.
    /// This marker can be represented by lines, squares, or some other shape.
    /// </summary>
    public class GraphicMarker : GraphicMarkerBase
    {
       
        #region Constants
        /// <summary>
        /// Size of the marker in inches (i.e., 2 milimeters)
        /// </summary>
        private const double MarkerSizeInInches = .0787;
        /// <summary>
        /// Marker name for the baseline
        /// </summary>
        public const string BaselineMarker = "BaselineMarker";

        /// <summary>
        /// Marker name for the ppd
        /// </summary>
        public const string PpdMarker = "PPD";
        #endregion
        #region Private Data Members
        /// <summary>
        /// Screen-relative or data-relative scaling; the copy constructor copies it, but drawing
        /// and hit testing never read it.
        /// </summary>
        private ScaleType _scale;
        private Style _style;
        private ScaleType _intensityScale;
        private bool _behind;
        private bool _outline;
        private bool _fill;
        private bool _drawDrop;
        private Color _lineColor;
        private Color _fillColor;
        private double _dropStartIntensity;
        private double _dropEndIntensity;
        private FillDirectionType _fillDirection;
        
        #endregion
        #region Public Properties
        /// <summary>
        /// Property that determines if the marker is scaled relative to its screen coordinates,
        /// or is scaled relative to its mass and intensity values.
        /// </summary>
        public ScaleType Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                _scale = value;
            }
        }
        /// <summary>
        /// Property, which describes the Markers graphical style; 
        /// either a line, square, single dot, a line with arrows on it, 
        /// or a symbol at each end.
        /// </summary>
        public Style MarkerStyle
        {
            get
            {
                return _style;
            }
            set
            {
                _style = value;
            }
        }
        /// <summary>
        /// Property, which describes the Markers intensity scale; either percentage or absolute.
        /// </summary>
        public ScaleType IntensityScale
        {
            get
            {
                return _intensityScale;
            }
            set
            {
                _intensityScale = value;
            }
        }
        /// <summary>
        /// Property, which determines if the marker is drawn behind the plot or on the plot.
        /// </summary>
        public bool Behind
        {
            get
            {
                return _behind;
            }
            set
            {
                _behind = value;
            }
        }

        /// <summary>
        /// Property, which determines if the outline of the marker is drawn with a line around it.
        /// </summary>
        public bool Outline
        {
            get
            {
                return _outline;
            }
            set
            {
                _outline = value;
            }
        }

        /// <summary>
        /// Property, which determines if the marker is filled in with color when drawn.
        /// </summary>
        public bool Fill
        {
            get
            {
                return _fill;
            }
            set
            {
                _fill = value;
            }
        }

        /// <summary>
        /// Property, which determines if there is a drop either end of the 
        /// line marker to the x axis
        /// </summary>
        public bool DrawDrop
        {
            get
            {
                return _drawDrop;
            }
            set
            {
                _drawDrop = value;
            }
        }

        /// <summary>
        /// Property, which determines the color of the border of the marker.
        /// </summary>
        public Color LineColor
        {
            get
            {
                return _lineColor;
            }
            set
            {
                _lineColor = value;
            }
        }
        /// <summary>
        /// Property, which determines the color to fill in the marker with.
        /// </summary>
        public Color FillColor
        {
            get
            {
                return _fillColor;
            }
            set
            {
                _fillColor = value;
            }
        }

        /// <summary>
        /// Property, which returns the drop start intensity
        /// </summary>
        public double DropStartIntensity
        {
            get
            {
                return _dropStartIntensity;
            }
            set
            {
                _dropStartIntensity = value;
            }
        }

        /// <summary>
        /// Property, which returns the drop end intensity
        /// </summary>
        public double DropEndIntensity
        {
            get
            {
                return _dropEndIntensity;
            }
            set
            {
                _dropEndIntensity = value;
            }
        }
        
        /// <summary>
        /// Property, which sets the direction to 'fill' when the marker is a filled square
        /// </summary>
        public FillDirectionType FillDirection
        {
            get
            {
                return _fillDirection;
            }
            set
            {
                _fillDirection = value;
            }
        }
        
        /// <summary>
        /// Property for the thickness of the marker
        /// </summary>
        public int Thickness { get; set; }

        /// <summary>
        /// Property to clip graphics to trace range 
        /// </summary>
        public bool ClipIntensityToTrace { get; set; }
        #endregion
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public GraphicMarker() : base()
        {
        }

        /// <summary>
        /// Copy Constructor that copies over the GraphicsMarker, and only uses the Id Name.
        /// </summary>
        /// <param name="markerToCopy"></param>
        public GraphicMarker(GraphicMarker markerToCopy)
        {
            // A null source leaves every field at its default, so copying null gives a blank
            // marker and throws nothing.
            if (markerToCopy != null)
            {
                _style = markerToCopy._style;
                _intensityScale = markerToCopy._intensityScale;
                _behind = markerToCopy._behind;
                _outline = markerToCopy._outline;
                _fill = markerToCopy._fill;
                _drawDrop = markerToCopy._drawDrop;
                _lineColor = markerToCopy._lineColor;
                _fillColor = markerToCopy._fillColor;
                _scale = markerToCopy._scale;
                // The base-class values go through their properties; GroupName is never copied, so
                // the copy does not match name-based Remove calls made with the source's group.
                StartIntensity = markerToCopy.StartIntensity;
                EndIntensity = markerToCopy.EndIntensity;
                StartPosition = markerToCopy.StartPosition;
                EndPosition = markerToCopy.EndPosition;
                _dropStartIntensity = markerToCopy._dropStartIntensity;
                _dropEndIntensity = markerToCopy._dropEndIntensity;
                TraceMarkerDrawnOn = markerToCopy.TraceMarkerDrawnOn;
                IdValue = markerToCopy.IdValue;
                _fillDirection = markerToCopy._fillDirection;
                Thickness = markerToCopy.Thickness;
                // The symbol reference is shared, not cloned: DrawMarker sets Diameter on it, so
                // that change reaches every marker holding the same instance.
                SymbolAtMarkerEnds = markerToCopy.SymbolAtMarkerEnds;
                ClipIntensityToTrace = markerToCopy.ClipIntensityToTrace;
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Method, which draws the marker to the graphics context passed in.
        /// If this method is called twice with an amplifying data set, then 
        /// the amplifying data set must be reset before the second call
        /// </summary>
        /// <param name="graphics">The graphics context to draw to</param>
        /// <param name="behind">A boolean value indicating if we are drawing 'behind' the trace, 
        /// or on top of the trace</param>
        /// <param name="xScaler">The scaling (from data-value to pixel) to use for the X-axis</param>
        /// <param name="yScaler">The scaling (from data-value to pixel) to use for the Y-axis</param>
        /// <param name="amplify">The Amplify data as computed "outside" this method</param>
        /// <param name="traceMarkerDrawnOn">The trace</param>
        public override void DrawMarker(Graphics graphics, bool behind, DataScaler xScaler, DataScaler yScaler,
            Amplify amplify, int traceMarkerDrawnOn)
        {
            if (graphics == null)
            {
                return;
            }
            // These are the start and end points
            Point start = new Point();
            Point end = new Point();

            // Positions are never clipped; only intensities are rescaled and possibly replaced
            // below.
            double newStartPosition = StartPosition;
            double newEndPosition = EndPosition;
            double newStartIntensity;
            double newEndIntensity;
            // Percent intensities become data values here, before the range test, so the range
            // test always sees absolute values.
            CalculateIntensityScale(yScaler.DataLow, yScaler.DataHigh, out newStartIntensity, out newEndIntensity);

            // WithinPositionAndIntensity returns (-1, -1) as its "not visible" value, so a marker
            // whose real amplified intensities are both exactly -1 is treated as off screen.
            DoubleRange withinRange = WithinPositionAndIntensity(newStartPosition, newEndPosition, newStartIntensity, newEndIntensity,
                xScaler.DataLow, xScaler.DataHigh, yScaler.DataLow, yScaler.DataHigh, amplify);
            bool onScreenToRender = false;
            if (withinRange.Low != -1.0 && withinRange.High != -1.0)
            {
                onScreenToRender = true;
                // The range result carries the amplified intensities, so these replace the
                // unamplified ones from CalculateIntensityScale.
                newStartIntensity = withinRange.Low;
                newEndIntensity = withinRange.High;
            }

            // A TraceMarkerDrawnOn of -1 draws the marker on every trace; Behind must match the
            // pass, so each marker is drawn in only one of the behind and on-top passes.
            if (((TraceMarkerDrawnOn == traceMarkerDrawnOn) || (TraceMarkerDrawnOn == -1)) &&
                (Behind == behind) && onScreenToRender)
            {

                // If we are scaling relative to the axis, then convert the intensities into pixel
                // intensities, instead of data intensities.
                start.X = xScaler.DataValueToPixel(newStartPosition);
                end.X = xScaler.DataValueToPixel(newEndPosition);
                start.Y = yScaler.DataValueToPixel(newStartIntensity);
                end.Y = yScaler.DataValueToPixel(newEndIntensity);

                // Create the Border Pen
                using (Pen borderPen = new Pen(LineColor, (float)DrawnRectangle.GetPenWidth(graphics, Thickness)))
                {
                    // Create the brush for filling in the rectangle
                    using (Brush fillBrush = new SolidBrush(FillColor))
                    {
                        ISymbol markerEndSymbol = SymbolAtMarkerEnds;
                        if (markerEndSymbol != null) {
                            // On a pixel page unit the symbol is about 2 mm wide, e.g. 96 dpi *
                            // 0.0787 = 7 pixels after truncation; any other page unit falls back
                            // to a fixed 7 units.
                            markerEndSymbol.Diameter = (graphics.PageUnit == GraphicsUnit.Display)
                                ? (int)(graphics.DpiY * MarkerSizeInInches)
                                : 7;
                        }
                        // Only overflow is caught; any other drawing exception still reaches the
                        // caller.
                        try
                        {
                            // A style with no case draws nothing and raises no error.
                            switch (MarkerStyle)
                            {
                                case Style.Line:
                                    // Draw the marker as a line
                                    DrawLineMarker(graphics, yScaler, start, end, markerEndSymbol, borderPen, fillBrush);
                                    break;
                                case Style.Rectangle:
                                    // Draw the marker as a rectangle
                                    DrawRectangleMarker(graphics, start, end, borderPen, fillBrush);
                                    break;
                                case Style.SingleArrowLine:
                                    // Draw the marker as a single arrow line
                                    DrawSingleArrowLineMarker(graphics, start, end, markerEndSymbol, borderPen, fillBrush);
                                    break;
                                case Style.Symbol:
                                    // Draw markers as a symbol
                                    DrawSymbolMarker(graphics, start, markerEndSymbol, borderPen, fillBrush);
                                    break;
                            }
                        }
                        catch (System.OverflowException)
                        {
                            //swallow exception here, rectangle was probably coordinates off of the screen
                        }

                    }
                }
            }
        }

        private void CalculateIntensityScale(double bottomIntensity, double topIntensity, out double newStartIntensity, out double newEndIntensity)
        {
            newStartIntensity = StartIntensity;
            newEndIntensity = EndIntensity;
            // Percent is taken of the axis top only, e.g. a top of 2000 and a StartIntensity of 25
            // give 500, whatever the axis bottom is.
            if (IntensityScale == ScaleType.Percent)
            {
                // Convert percent to value
                newStartIntensity = (topIntensity * newStartIntensity) / 100.0;
                newEndIntensity = (topIntensity * newEndIntensity) / 100.0;
            }

            // only clip to trace if asked
            if (ClipIntensityToTrace)
            {
                if (newStartIntensity < bottomIntensity && (newEndIntensity >= bottomIntensity))
                {
                    // clip so only see start of marker
                    newStartIntensity = bottomIntensity;
                }
                // Uses the start value after the bottom clip above, so both clips can apply to the
                // same marker.
                if (newEndIntensity > topIntensity && newStartIntensity <= topIntensity)
                {
                    // clip so only see top of marker
                    newEndIntensity = topIntensity;
                }
            }
        }

        /// <summary>
        /// Only the start point is drawn; the end position and intensity play no part in this
        /// style.
        /// </summary>
        static private void DrawSymbolMarker(Graphics graphics, Point start, ISymbol plotSymbol, Pen pen, Brush brush)
        {
            if (plotSymbol != null)
                plotSymbol.Draw(graphics, pen, brush, start.X, start.Y);
        }

        /// <summary>
        /// Pixel Y grows downward, so the end with the smaller Y is the higher point on screen and
        /// carries the arrow head.
        /// </summary>
        static private void DrawSingleArrowLineMarker(Graphics graphics, Point start, Point end, ISymbol plotSymbol,
            Pen pen, Brush brush)
        {

            // Draw points at the markers.
            if (plotSymbol != null)
            {
                plotSymbol.Draw(graphics, pen, brush, start.X, start.Y);
                plotSymbol.Draw(graphics, pen, brush, end.X, end.Y);
            }

            // This is the pixel coordinates of the end of the arrow
            Point arrowEnd = new Point();

            // This is the pixel coordinates of the far end of the line segment
            Point lineEnd = new Point();

            // Select the endpoints, depending on which way the points go.
            // lineEnd is the point of the arrow, arrowEnd is on the other side.
            if (start.Y > end.Y)
            {
                // The head's tip sits 8 pixels below the higher point, with its base 6 pixels
                // above the tip and 8 pixels wide, so the head stays below that point.
                arrowEnd.X = end.X;
                arrowEnd.Y = end.Y + 8;
                lineEnd.X = start.X;
                lineEnd.Y = start.Y;
            }
            else
            {
                arrowEnd.X = start.X;
                arrowEnd.Y = start.Y + 8;
                lineEnd.X = end.X;
                lineEnd.Y = end.Y;
            }

            // a couple points to help us draw the arrow
            Point peak1 = new Point(arrowEnd.X - 4, arrowEnd.Y - 6);
            Point peak2 = new Point(arrowEnd.X + 4, arrowEnd.Y - 6);

            // Draw the arrow
            graphics.DrawLine(pen, arrowEnd, peak1);
            graphics.DrawLine(pen, peak1, peak2);
            graphics.DrawLine(pen, peak2, arrowEnd);

            // Draw the long segment of the line
            graphics.DrawLine(pen, arrowEnd, lineEnd);
        }

        /// <summary>
        /// The fill rectangle is normalized with Min and Max, so it works whatever order the
        /// corners come in; the unfilled branch draws the four sides straight from the corners and
        /// needs no normalizing.
        /// </summary>
        private void DrawRectangleMarker(Graphics graphics, Point start, Point end, Pen pen, Brush brush)
        {
            // FillDirection is not read here; Outline matters only when Fill is set, because the
            // unfilled branch always draws the border.
            if (Fill)
            {
                // Calculate the top-left corner of the rectangle and the width+height of the rectangle
                Rectangle rect = new Rectangle();
                rect.X = Math.Min(start.X, end.X);
                rect.Width = Math.Max(start.X, end.X) - rect.X;
                rect.Y = Math.Min(start.Y, end.Y);
                rect.Height = Math.Max(start.Y, end.Y) - rect.Y;

                // Fill the rectangle
                graphics.FillRectangle(brush, rect);

                // Draw the border for the rectangle
                if (Outline)
                {
                    graphics.DrawRectangle(pen, rect);
                }

            }
            else
            {
                // The four sides are drawn as separate lines, so a reversed start and end still
                // give a closed outline.
                graphics.DrawLine(pen, start.X, start.Y, start.X, end.Y);
                graphics.DrawLine(pen, start.X, end.Y, end.X, end.Y);
                graphics.DrawLine(pen, end.X, end.Y, end.X, start.Y);
                graphics.DrawLine(pen, end.X, start.Y, start.X, start.Y);
            }
        }

        private void DrawLineMarker(Graphics graphics, DataScaler yScaler, Point start, Point end, 
            ISymbol plotSymbol, Pen pen, Brush brush)
        {
            //In case of Pixel axis
            double bottomDataIntensity = yScaler.DataHigh;
            double topDataIntensity = yScaler.DataLow;
            int bottomPixelIntensity = yScaler.LowDataPixel;
            double scaleFactor = yScaler.ScaleFactor;

            //Draws the Drop on the left side
            if (DrawDrop)
            {
                // The drop intensity is clamped to the axis span, so the drop never runs past the
                // visible plot.
                double intensity = DropStartIntensity;

                if (intensity > bottomDataIntensity)
                {
                    intensity = bottomDataIntensity;
                }

                if (intensity < topDataIntensity)
                {
                    intensity = topDataIntensity;
                }

                // The foot is measured from LowDataPixel, e.g. LowDataPixel 10, intensity 40,
                // DataLow 0 and ScaleFactor 2 give Y = 10 + 80 = 90.
                Point start2 = new Point(start.X, bottomPixelIntensity + (int)((intensity - topDataIntensity) * scaleFactor));
                graphics.DrawLine(pen, start2, start);
            }

            //Draws the line, not including Drops
            graphics.DrawLine(pen, start, end);

            //Draws the Drop on the right side
            if (DrawDrop)
            {
                double intensity = DropEndIntensity;

                if (intensity > bottomDataIntensity)
                {
                    intensity = bottomDataIntensity;
                }

                if (intensity < topDataIntensity)
                {
                    intensity = topDataIntensity;
                }

                Point end2 = new Point(end.X, bottomPixelIntensity + (int)((intensity - topDataIntensity) * scaleFactor));
                // Drawn from the marker end to the foot, the reverse of the left drop; for a solid
                // pen the line looks the same either way.
                graphics.DrawLine(pen, end, end2);
            }

            // Draw points at the markers.
            if (plotSymbol != null)
            {
                plotSymbol.Draw(graphics, pen, brush, start.X, start.Y);
                plotSymbol.Draw(graphics, pen, brush, end.X, end.Y);
            }
        }

        /// <summary>
        /// Method to determine if a given (x,y) point in the graphics context is 
        /// close enough to this marker to consider it a 'hit'.
        /// </summary>
        /// <param name="graphics">The graphics context to compute the hit detection on</param>
        /// <param name="x">The x-location to perform the hit detection on in pixels</param>
        /// <param name="y">The y-location to perform the hit detection on in pixels</param>
        /// <param name="amplify">The Amplify data, as computed "outside" this class</param>
        /// <param name="region">The Region object used to convert the x,y pixel location to 
        /// mass-and-intensity values</param>
        /// <param name="traceId">The Trace Id associated with this marker.</param>
        /// <returns>True if the hit was close enough, false otherwise</returns>
        public override bool HitTest(Graphics graphics, int x, int y, Amplify amplify, CursorRegion region, int traceId)
        {
            if (graphics == null)
            {
                return false;
            }
            if (region == null)
            {
                return false;
            }
            bool hit = false;
            bool symbolNotNone = true;
            // Only a concrete Symbol with shape None turns off hit testing; a null or other
            // ISymbol still allows hits.
            if (SymbolAtMarkerEnds is Symbol)
            {
                symbolNotNone = !(((Symbol)SymbolAtMarkerEnds).Shape == Symbol.SymbolType.None);
            }
            if (symbolNotNone)
            {
                double newStartIntensity;
                double newEndIntensity;
                double newStartPosition = StartPosition;
                double newEndPosition = EndPosition;

                Rectangle innerRegion = region.Inner;
                // The visible data window is read back from the region's inner pixel rectangle, so
                // hits follow the current zoom.
                double xStartPos = region.XdataValue(innerRegion.Left, innerRegion.Bottom);
                double xEndPos = region.XdataValue(innerRegion.Right, innerRegion.Bottom);
                double yBottom = region.YdataValue(innerRegion.Bottom);
                double yTop = region.YdataValue(innerRegion.Top);
                CalculateIntensityScale(yBottom, yTop, out newStartIntensity, out newEndIntensity);

                // Now test to see if x and y are inside this rectangle
                Rectangle innerAmplify = region.Inner;
                Point point = new Point(x, y);
                // A point outside the inner plot area never hits, even when it lies near a marker
                // end.
                if (innerAmplify.Contains(point))
                {
                    // A negative traceId matches every marker, whatever trace it belongs to.
                    if (traceId < 0 || TraceMarkerDrawnOn == traceId)
                    {
                        // See if the lines are within position and intensity
                        DoubleRange withinDataRange = WithinPositionAndIntensity(newStartPosition, newEndPosition,
                            newStartIntensity, newEndIntensity, xStartPos, xEndPos,
                            yBottom, yTop, amplify);

                        bool foundRange = false;
                        if (withinDataRange.High != -1.0 && withinDataRange.Low != -1.0)
                        {
                            foundRange = true;
                            newStartIntensity = withinDataRange.Low;
                            newEndIntensity = withinDataRange.High;
                        }

                        if (foundRange)
                        {
                            // This repeats the trace test at the enclosing level, so it is always
                            // true here.
                            if (traceId < 0 || TraceMarkerDrawnOn == traceId)
                            {
                                // Calculate the start and end points in pixel (screen) coordinates
                                Point start = new Point(region.XCoordinateAtValue(newStartPosition),
                                    region.YCoordinateAtValue(newStartIntensity));
                                Point end = new Point(region.XCoordinateAtValue(newEndPosition),
                                    region.YCoordinateAtValue(newEndIntensity));

                                // The "hit" threshold is ~1mm
                                SizeF threshold = new SizeF
                                {
                                    Width = (float) (MarkerSizeInInches*0.5f),
                                    Height = (float) (MarkerSizeInInches*0.5f)
                                };

                                // convert the threshold to pixels...
                                if (graphics.PageUnit == GraphicsUnit.Display)
                                {
                                    threshold.Width *= graphics.DpiX;
                                    threshold.Height *= graphics.DpiY;
                                }
                                else
                                {
                                    threshold.Width *= 100;
                                    threshold.Height *= 100;
                                }

                                // Only the two end points count as hits; points along the line
                                // between them never hit.
                                Edge closedEdge = Edge.None;

                                // Determine if the hit is closer to the start of this marker, to the end of this marker, or nothing.
                                if ((Math.Abs(start.X - x) < threshold.Width) && (Math.Abs(start.Y - y) < threshold.Height))
                                {
                                    // Hit is closer to the starting point
                                    closedEdge = Edge.Start;
                                }
                                else if ((Math.Abs(end.X - x) < threshold.Width) && (Math.Abs(end.Y - y) < threshold.Height))
                                {
                                    // Hit is closer to the ending point
                                    closedEdge = Edge.End;
                                }
                                switch (closedEdge)
                                {
                                    case Edge.None:
                                        hit = false;
                                        break;
                                    default:
                                        hit = true;
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            // Return the result
            return hit;
        }
        #endregion 

        #region Private Methods

        /// <summary>
        /// Returns the intensities (amplified when amplify data is present) if the marker overlaps
        /// the window, otherwise (-1, -1); positions only need to overlap, not fit inside.
        /// </summary>
        private static DoubleRange WithinPositionAndIntensity(double startPosition, double endPosition,
            double startIntensity, double endIntensity, double leftPosition, double rightPosition,
            double bottomIntensity, double topIntensity, Amplify amplify)
        {
            DoubleRange withinMarkerRange = new DoubleRange(-1.0, -1.0);
            double newStartIntensity = startIntensity;
            double newEndIntensity = endIntensity;
            double newStartPosition = startPosition;
            double newEndPosition = endPosition;
            bool onScreen = false;
            if ((newStartPosition <= rightPosition) && (newEndPosition >= leftPosition))
            {
                onScreen = true;
            }


            if (onScreen)
            {
                // Amplify the start and end intensities, if we have amplify data available
                if (amplify != null && amplify.Filled())
                {
                    // BeginPlot runs before each Factor call, presumably to restart the lookup for
                    // each position; DrawMarker's remark about resetting amplify data between
                    // calls points to the same stateful behaviour.
                    amplify.BeginPlot();
                    newStartIntensity *= amplify.Factor(newStartPosition);
                    amplify.BeginPlot();
                    newEndIntensity *= amplify.Factor(newEndPosition);
                }

                // Check if the intensities are within the bottomIntensity and topIntensity
                if (newStartIntensity > newEndIntensity)
                {
                    if ((newStartIntensity >= bottomIntensity) && (newEndIntensity <= topIntensity))
                    {
                        // The range keeps the original start and end order, with Low possibly
                        // above High, so callers must read it as start and end, not as a sorted
                        // range.
                        withinMarkerRange = new DoubleRange(newStartIntensity, newEndIntensity);
                    }
                }
                else
                {

                    if ((newStartIntensity <= topIntensity) && (newEndIntensity >= bottomIntensity))
                    {
                        withinMarkerRange = new DoubleRange(newStartIntensity, newEndIntensity);
                    }
                }
            }

            return withinMarkerRange;
        }
        #endregion
        #region Public Enums
        /// <summary>
        /// The enumeration of the scale type: absolute or percent
        /// </summary>
        public enum ScaleType
        {
            /// <summary>
            /// Absolute Scale
            /// </summary>
            Absolute,
            /// <summary>
            /// Percentage Scale
            /// </summary>
            Percent
        }
        /// <summary>
        /// The enumeration of the style of the marker
        /// </summary>
        public enum Style
        {
            /// <summary>
            /// Line-Style
            /// </summary>
            Line,
            /// <summary>
            /// Rectangle-Style
            /// </summary>
            Rectangle,
            /// <summary>
            /// Single arrow with a line
            /// </summary>
            SingleArrowLine,
            /// <summary>
            /// Symbol-Style
            /// </summary>
            Symbol
        }
       
        /// <summary>
        /// The enumeration of the edge that the line is closest to
        /// </summary>
        public enum Edge
        {
            /// <summary>
            /// No edge is closest
            /// </summary>
            None,
            /// <summary>
            /// The starting edge is closest
            /// </summary>
            Start,
            /// <summary>
            /// The ending edge is closest
            /// </summary>
            End
        }

        /// <summary>
        /// The enumeration of Filled Rectangle draw direction
        /// </summary>
        public enum FillDirectionType
        {
            /// <summary>
            /// Fills the marker up
            /// </summary>
            FillUp,
            /// <summary>
            /// Fills the marker down
            /// </summary>
            FillDown
        }
        #endregion
    }
    #endregion
}
