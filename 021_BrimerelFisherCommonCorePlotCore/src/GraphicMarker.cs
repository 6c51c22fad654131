#region using

using System;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

#endregion

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A marker that is drawn on a trace of the graph.
    /// </summary>
    public class GraphicMarker : GraphicMarkerBase
    {
        #region Types

        #endregion

        #region Fields

        /// <summary>
        /// Size of the marker in inches.
        /// </summary>
        private const double MarkerSizeInInches = 0.0787d; //2mm

        /// <summary>
        /// Distance in pixels within which a click hits a marker end.
        /// </summary>
        private const float HitTestTolerance = 3.935f;

        /// <summary>
        /// This is the type of scale that will be used when drawing the markers.
        /// </summary>
        private ScaleType _scale;

        /// This is the style of marker that will be drawn.
        private Style _style;
        /// This is the scale in which the start and end intensities are given.
        private ScaleType _intensityScale;
        /// This field holds whether or not the marker will be drawn
        /// behind the trace or in front of the trace.
        private bool _behind;
        /// This field indicates if the shape should be outlined with
        /// the color currentpen color after it is filled.
        private bool _outline;
        /// This field indicated if the shape should be filled with
        /// the current color.
        private bool _fill;
        /// This field indicates whether to draw drop lines or not.
        private bool _drawDrop; // (drop line from baseline)
        /// This is the color that shapes are filled with when the
        /// _fill flag is true.
        private PlotColor _fillColor;
        /// This is the intensity where the drop line starts.
        private double _dropStartIntensity;
        /// This is the intenstiy where the drop line stops.
        private double _dropEndIntensity;
        /// This is the direction that a drop is supposed to be filled
        private FillDirectionType _fillDirection;
        public const string BaselineMarker = "BaselineMarker";
        public const string PpdMarker = "PPD";

        #endregion

        #region Properties

        public ScaleType Scale
        {
            get => _scale;
            set => _scale = value;
        }

        public Style MarkerStyle
        {
            get => _style;
            set => _style = value;
        }

        public ScaleType IntensityScale
        {
            get => _intensityScale;
            set => _intensityScale = value;
        }

        public bool Behind
        {
            get => _behind;
            set => _behind = value;
        }

        public bool Outline
        {
            get => _outline;
            set => _outline = value;
        }

        public PlotPoint[] PathPoints { get; set; }

        public bool Fill
        {
            get => _fill;
            set => _fill = value;
        }

        public bool DrawDrop
        {
            get => _drawDrop;
            set => _drawDrop = value;
        }

        public PlotColor LineColor { get; set; }

        public int Thickness { get; set; }

        public PlotDashStyle DashStyle { get; set; }

        public PlotColor FillColor
        {
            get => _fillColor;
            set => _fillColor = value;
        }

        public double DropStartIntensity
        {
            get => _dropStartIntensity;
            set => _dropStartIntensity = value;
        }

        public double DropEndIntensity
        {
            get => _dropEndIntensity;
            set => _dropEndIntensity = value;
        }

        public FillDirectionType FillDirection
        {
            get => _fillDirection;
            set => _fillDirection = value;
        }

        public bool ClipIntensityToTrace { get; set; }

        public bool RemoveWhenMinimal { get; set; }

        public bool HasRollover { get; set; }

        /// <summary>
        /// The first string is the grouping name
        /// The second string is the value of the peak at the mouse location
        /// </summary>
        public string[] RolloverText { get; set; }


        #endregion

        #region Public methods

        #region constructor

        public GraphicMarker()
        {
            GroupName = string.Empty;
        }

        public GraphicMarker(GraphicMarker markerToCopy)
        {
            if (markerToCopy == null)
                return;

            GroupName = markerToCopy.GroupName;
            _style = markerToCopy._style;
            _intensityScale = markerToCopy._intensityScale;
            _behind = markerToCopy._behind;
            _outline = markerToCopy._outline;
            _fill = markerToCopy._fill;
            _drawDrop = markerToCopy._drawDrop;
            _fillColor = markerToCopy._fillColor;
            _scale = markerToCopy._scale;
            LineColor = markerToCopy.LineColor;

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
            DashStyle = markerToCopy.DashStyle;
            SymbolAtMarkerEnds = markerToCopy.SymbolAtMarkerEnds;
            ExcludeFromScaling = markerToCopy.ExcludeFromScaling;
            PathPoints = markerToCopy.PathPoints;
            ClipIntensityToTrace = markerToCopy.ClipIntensityToTrace;
            RemoveWhenMinimal = markerToCopy.RemoveWhenMinimal;
            HasRollover = markerToCopy.HasRollover;
            RolloverText = markerToCopy.RolloverText;
            TextColor = markerToCopy.TextColor;
            TextScale = markerToCopy.TextScale;
            BoldText = markerToCopy.BoldText;
            TextOffsetX = markerToCopy.TextOffsetX;
            TextOffsetY = markerToCopy.TextOffsetY;
        }

        #endregion

        /// <summary>
        /// When PathPoints is set, the maximum comes only from the path points inside the range,
        /// and the start and end intensities are ignored.
        /// </summary>
        internal override double GetMaximumOverXRange(double startRange, double endRange, double maximum)
        {
            if (PathPoints == null)
                return base.GetMaximumOverXRange(startRange, endRange, maximum);

            foreach (var point in PathPoints)
            {
                if (point.X >= startRange && point.X <= endRange)
                {
                    maximum = Math.Max(maximum, point.Y);
                }
            }

            return maximum;
        }


        #region DrawMarker

        /// <summary>
        /// Returns false when this marker is skipped for this trace or this z-level, or has nothing
        /// to draw. Returns true once drawing has been attempted, even if that drawing was cut
        /// short.
        /// </summary>
        internal override bool DrawMarker(IPlotRender plotRender, bool behind, DataScaler dataScalerX,
           DataScaler dataScalerY, Amplify amplify, int traceMarkerDrawnOn, SavedPen cache)
        {

            // A TraceMarkerDrawnOn of -1 means the marker is drawn on every trace.
            if ((TraceMarkerDrawnOn != traceMarkerDrawnOn) && (TraceMarkerDrawnOn != -1))
                return false; //not ours to draw
            if (Behind != behind)
                return false; //not drawn at proper z-level

            //the intensityscale is triggered by the scale type
            var start = StartPosition;
            var end = EndPosition;

            // Intensities are converted to absolute values before any range test, so Percent and
            // FullTrace markers follow the displayed Y range.
            CalculateIntensityScale(dataScalerY.DataLow, dataScalerY.DataHigh, out var startIntensity, out var endIntensity);

            DoubleRange intensityRange = WithinPositionAndIntensity(start, end, startIntensity, endIntensity,
                dataScalerX.DataLow, dataScalerX.DataHigh, dataScalerY.DataLow, dataScalerY.DataHigh, amplify);

            // A polyline takes its extent from PathPoints, so the start and end range check must
            // not reject it.
            bool drawLine = (MarkerStyle == Style.PolyLine) == false;
            if (drawLine)
            {
                // WithinPositionAndIntensity uses -1 in both bounds to mean "not visible". A real
                // range with a bound of exactly -1 is also treated as not visible.
                if (intensityRange.Low == -1 || intensityRange.High == -1)
                {
                    return false; //nothing to show for this marker
                }
            }

            // After this point the intensities include any amplify factor applied by
            // WithinPositionAndIntensity.
            startIntensity = intensityRange.Low;
            endIntensity = intensityRange.High;

            var startCoordinates = new PlotPoint(dataScalerX.DataValueToPixel(start), dataScalerY.DataValueToPixel(startIntensity));
            var endCoordinates = new PlotPoint(dataScalerX.DataValueToPixel(end), dataScalerY.DataValueToPixel(endIntensity));

            if (drawLine)
            {
                if (RemoveWhenMinimal)
                {
                    // For example, a start of (100,50) and an end of (101,51) spans at most one
                    // pixel each way, so the marker is dropped.
                    if ((Math.Abs(startCoordinates.X - endCoordinates.X) <= 1) &&
                        (Math.Abs(startCoordinates.Y - endCoordinates.Y) <= 1))
                    {
                        return false; // draws one pixel only, nothing to see here
                    }
                }
            }

            var symbol = SymbolAtMarkerEnds;
            // This sets the diameter on the shared symbol object, so the symbol on the copy
            // constructor's source marker changes as well.
            if (symbol != null)
                symbol.Diameter = 7;
            // we currently only have an implementation for the plotsymbol, implement
            // others from that class first. Shouldn't require much alteration though.
            PlotSymbol plotSymbol = symbol as PlotSymbol;

            // Pens come from the shared cache. Brushes are created for each draw instead.
            var pen = cache.GetSavedPen(LineColor, Thickness, DashStyle);

            try
            {
                switch (MarkerStyle)
                {
                    case Style.Line:
                        DrawLineMarker(plotRender, dataScalerY, startCoordinates, endCoordinates, plotSymbol, pen);
                        break;

                    case Style.Rectangle:
                        DrawRectangleMarker(plotRender, startCoordinates, endCoordinates, pen);
                        break;

                    case Style.SingleArrowLine:
                        DrawSingleArrowLineMarker(plotRender, startCoordinates, endCoordinates, plotSymbol, pen);
                        break;

                    case Style.FlatMarker:
                        DrawFlatLineMarker(plotRender, startCoordinates, endCoordinates, pen);
                        break;

                    case Style.Symbol:
                        DrawSymbolMarker(plotRender, startCoordinates, plotSymbol, pen);
                        break;

                    case Style.PolyLine:
                        // Markers in the PpdMarker group are never drawn as polylines here.
                        if (GroupName != PpdMarker)
                        {
                            DrawPolyLineMarker(plotRender, dataScalerX, dataScalerY, pen);
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (OverflowException)
            {
            }

            // An OverflowException during drawing is swallowed, so this can still be reached after
            // partial drawing.
            return true; //something was done
        }


        /// <summary>
        /// This will draw a line by passing it a list of points to connect.
        /// </summary>
        /// <param name="graphics">The graphics object to draw with.</param>
        /// <param name="dataScaleX">The scaler to convert the points from data to screen coordinates.</param>
        /// <param name="dataScaleY">The scaler for the Y the same as X.</param>
        /// <param name="pen">The pen to draw the line with.</param>
        private void DrawPolyLineMarker(IPlotRender graphics, DataScaler dataScaleX, DataScaler dataScaleY, IRenderPen pen)
        {
            var inputPoints = PathPoints;
            int pointCount;
            // A path needs at least two points to make a figure. A null path or a single point
            // draws nothing.
            if (inputPoints == null || (pointCount = inputPoints.Length) <= 1)
                return;

            var startX = dataScaleX.DataLow;
            var endX = dataScaleX.DataHigh;

            // Only X is checked against the visible range. If any one point is inside, the whole
            // path is drawn, including points outside it.
            bool inBounds = false;
            // determine if points are in visible range, if not skip the whole marker
            foreach (var c in inputPoints)
            {
                if (c.X >= startX && c.X <= endX)
                {
                    inBounds = true;
                    break;
                }
            }

            if (!inBounds)
                return;

            var points = new PlotPoint[pointCount];
            // Exact pixel conversion is used here, unlike the start and end points in DrawMarker.
            for (var n = 0; n < inputPoints.Length; n++)
            {
                var c = inputPoints[n];
                points[n] = new PlotPoint(dataScaleX.DataValueToPixelExact(c.X), dataScaleY.DataValueToPixelExact(c.Y));
            }

            if (Fill)
            {
                // A filled figure gets no pen, so Outline has no effect on polylines.
                graphics.DrawFastFigure(new PlotSolidColorBrush(FillColor), null, points, pointCount, true, false);
            }
            else
            {
                graphics.DrawFastFigure(new PlotSolidColorBrush(PlotColor.Transparent), pen, points, pointCount, true, false);
            }
        }


        /// <summary>
        /// Absolute keeps the given intensities as they are. Percent is taken of the top only, not
        /// of the span: with a top of 2000, 50% gives 1000 even when the bottom is 500.
        /// </summary>
        private void CalculateIntensityScale(double bottomIntensity, double topIntensity, out double newStartIntensity, out double newEndIntensity)
        {
            newStartIntensity = StartIntensity;
            newEndIntensity = EndIntensity;

            if (IntensityScale == ScaleType.Percent)
            {
                newStartIntensity = topIntensity * newStartIntensity / 100;
                newEndIntensity = topIntensity * newEndIntensity / 100;
            }
            else if (IntensityScale == ScaleType.FullTrace)
            {
                newStartIntensity = bottomIntensity;
                newEndIntensity = topIntensity;
            }

            // A bound is clipped only when the marker still reaches into the range. For example,
            // with a range of 0..100, a start of -10 and an end of 50 gives 0..50, while -20..-10
            // is left as it is.
            if (ClipIntensityToTrace)
            {
                if ((newStartIntensity < bottomIntensity) && (newEndIntensity >= bottomIntensity))
                {
                    newStartIntensity = bottomIntensity;
                }
                if ((newEndIntensity > topIntensity) && (newStartIntensity <= topIntensity))
                {
                    newEndIntensity = topIntensity;
                }
            }
        }

        private void DrawSymbolMarker(IPlotRender graphics, PlotPoint start,
            PlotSymbol plotSymbol, IRenderPen pen)
        {
            // only plotsymbol supported at the moment. Don't even bother to draw (fixes a null reference)
            if (plotSymbol == null)
                return;

            var brush = new PlotSolidColorBrush(FillColor);
            // Symbol centres are truncated to whole pixels.
            plotSymbol.Draw(graphics, pen, brush, (int)start.X, (int)start.Y);
        }

        private void DrawSingleArrowLineMarker(IPlotRender graphics, PlotPoint start, PlotPoint end,
            PlotSymbol plotSymbol, IRenderPen pen)
        {
            if (plotSymbol != null)
            {
                var brush = new PlotSolidColorBrush(FillColor);
                plotSymbol.Draw(graphics, pen, brush, (int)start.X, (int)start.Y);
                plotSymbol.Draw(graphics, pen, brush, (int)end.X, (int)end.Y);
            }

            PlotPoint arrowBase = new PlotPoint();
            PlotPoint staffTop = new PlotPoint();

            // Pixel Y grows downward, so the point with the smaller Y is the upper one on screen.
            // The arrowhead goes there, pointing down.
            if (start.Y > end.Y)
            {
                arrowBase.X = end.X;
                // The head is 8 pixels wide and 6 pixels tall. Its tip sits 8 pixels below the
                // upper end, and its base edge 2 pixels below that end.
                arrowBase.Y = end.Y + 8;
                staffTop.X = start.X;
                staffTop.Y = start.Y;
            }
            else
            {
                arrowBase.X = start.X;
                arrowBase.Y = start.Y + 8;
                staffTop.X = end.X;
                staffTop.Y = end.Y;
            }

            var arrowLeftCoord = new PlotPoint(arrowBase.X - 4, arrowBase.Y - 6);
            var arrowRightCoord = new PlotPoint(arrowBase.X + 4, arrowBase.Y - 6);

            graphics.DrawLine(pen, arrowBase, arrowLeftCoord);
            graphics.DrawLine(pen, arrowLeftCoord, arrowRightCoord);
            graphics.DrawLine(pen, arrowRightCoord, arrowBase);
            graphics.DrawLine(pen, arrowBase, staffTop);
        }

        //Avoid caching the brush.
        private void DrawRectangleMarker(IPlotRender graphics, PlotPoint start, PlotPoint end,
          IRenderPen pen)
        {
            PlotRectangle rect = new PlotRectangle();
            // The corners are normalised so the width and height are never negative, whichever
            // corner is the start.
            rect.X = (int)Math.Min(start.X, end.X);
            rect.Width = (int)(Math.Max(start.X, end.X) - rect.X);
            rect.Y = (int)Math.Min(start.Y, end.Y);
            rect.Height = (int)(Math.Max(start.Y, end.Y) - rect.Y);

            if (Fill)
            {
                IRenderPen borderOutline = null;
                if (Outline)
                {
                    borderOutline = pen;
                }

                var brush = new PlotSolidColorBrush(FillColor);
                graphics.DrawRectangle(brush, borderOutline, rect);
            }
            else
            {
                graphics.DrawLine(pen, new PlotPoint(start.X, start.Y), new PlotPoint(start.X, end.Y));
                graphics.DrawLine(pen, new PlotPoint(start.X, end.Y), new PlotPoint(end.X, end.Y));
                graphics.DrawLine(pen, new PlotPoint(end.X, end.Y), new PlotPoint(end.X, start.Y));
                graphics.DrawLine(pen, new PlotPoint(end.X, start.Y), new PlotPoint(start.X, start.Y));
            }

            // Bounds is set only by rectangle markers. The rollover hit test depends on it and
            // needs a positive width.
            Bounds = rect;
        }

        internal PlotRectangle Bounds { get; set; }

        #endregion

        #region rollover annotations

        /// <summary>
        /// Text and placement of text that is drawn at the mouse
        /// location based on what plot rollover markers are at the
        /// mouse location.  See also RolloverText which allows for
        /// a variable number of grouping for rollover text
        /// </summary>
        public PlotColor TextColor { get; set; }
        public double TextScale { get; set; }
        public bool BoldText { get; set; }
        public int TextOffsetX { get; set; }
        public int TextOffsetY { get; set; }


        #endregion

        #region Private methods

        private void DrawLineMarker(IPlotRender graphics, DataScaler yScaler, PlotPoint start, PlotPoint end,
            PlotSymbol plotSymbol, IRenderPen pen)
        {
            var highDataIntensity = yScaler.DataHigh;
            var lowDataIntensity = yScaler.DataLow;
            var lowDataPixel = yScaler.LowDataPixel;
            var scaleFactor = yScaler.ScaleFactor;

            if (DrawDrop)
            {
                var dropIntensity = DropStartIntensity;
                if (dropIntensity > highDataIntensity)
                    dropIntensity = highDataIntensity;
                if (dropIntensity < lowDataIntensity)
                    dropIntensity = lowDataIntensity;

                // The drop intensity is clamped to the visible Y range, so the drop line stays
                // within the plot.
                var plotPointX = new PlotPoint(start.X, lowDataPixel + (int)((dropIntensity - lowDataIntensity) * scaleFactor));
                graphics.DrawLine(pen, plotPointX, start);
            }

            graphics.DrawLine(pen, start, end);

            if (DrawDrop)
            {
                var dropIntensity = DropEndIntensity;
                if (dropIntensity > highDataIntensity)
                    dropIntensity = highDataIntensity;
                if (dropIntensity < lowDataIntensity)
                    dropIntensity = lowDataIntensity;

                var plotPointX = new PlotPoint(end.X, lowDataPixel + (int)((dropIntensity - lowDataIntensity) * scaleFactor));
                graphics.DrawLine(pen, end, plotPointX);
            }

            if (plotSymbol != null)
            {
                var brush = new PlotSolidColorBrush(FillColor);
                plotSymbol.Draw(graphics, pen, brush, (int)start.X, (int)start.Y);
                plotSymbol.Draw(graphics, pen, brush, (int)end.X, (int)end.Y);
            }
        }

        private void DrawFlatLineMarker(IPlotRender graphics, PlotPoint start, PlotPoint end, IRenderPen pen)
        {
            PlotPoint lineStart;
            PlotPoint lineEnd;
            if (start.X < end.X)
            {
                lineStart = start;
                lineEnd = end;
            }
            else
            {
                lineStart = end;
                lineEnd = start;
            }

            // Both triangles are centred on the mean Y of the two ends, while the connecting line
            // runs to the true end point.
            var middle = (lineStart.Y + lineEnd.Y) / 2;

            PlotPoint leftMiddle;
            leftMiddle.X = lineStart.X;
            leftMiddle.Y = middle;

            PlotPoint leftBottom;
            // Each triangle sits 5 pixels beyond its end point, and is 10 pixels tall and 5 pixels
            // deep.
            leftBottom.X = lineStart.X - 5;
            leftBottom.Y = middle + 5;

            PlotPoint leftTop;
            leftTop.X = lineStart.X - 5;
            leftTop.Y = middle - 5;

            graphics.DrawLine(pen, leftMiddle, leftBottom);
            graphics.DrawLine(pen, leftBottom, leftTop);
            graphics.DrawLine(pen, leftTop, leftMiddle);

            leftTop.X = lineEnd.X + 5;
            leftTop.Y = middle - 5;

            PlotPoint leftBottomEnd;
            leftBottomEnd.X = lineEnd.X + 5;
            leftBottomEnd.Y = middle + 5;

            leftMiddle.X++; // put the new line on the fat line
            graphics.DrawLine(pen, leftMiddle, lineEnd);
            graphics.DrawLine(pen, lineEnd, leftTop);
            graphics.DrawLine(pen, leftTop, leftBottomEnd);
            graphics.DrawLine(pen, leftBottomEnd, lineEnd);

        }

        /// <summary>
        /// This function determines if a mouse click was within this marker.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="amplify">The amplify HScale.</param>
        /// <param name="region">The region of the trace graph.</param>
        /// <returns>Returns true if the click hit this marker.</returns>
        internal override bool HitTest(int x, int y, Amplify amplify, CursorRegion region,
          double leftPosition, double rightPosition, double bottomIntensity, double topIntensity, int traceId)
        {
            // With rollover on, a hit means the point lies inside the drawn rectangle Bounds.
            // Otherwise a hit means the point is near either end.
            if (HasRollover == true)
            {
                if (region.Inner.Contains(x, y) && ((traceId < 0) || (TraceMarkerDrawnOn == traceId)))
                {

                    bool foundGraphicMarkerInXrange = false;
                    CalculateIntensityScale(bottomIntensity, topIntensity, out var startIntensity, out var endIntensity);
                    var startPosition = StartPosition;
                    var endPosition = EndPosition;
                    {
                        DoubleRange intensityRange = WithinPositionAndIntensity(startPosition, endPosition, startIntensity,
                            endIntensity, leftPosition, rightPosition, bottomIntensity, topIntensity, amplify);
                        if (intensityRange.High != -1 && intensityRange.Low != -1)
                        {
                            foundGraphicMarkerInXrange = true;
                            startIntensity = intensityRange.Low;
                            endIntensity = intensityRange.High;
                        }
                        if (foundGraphicMarkerInXrange)
                        {
                            if ((traceId < 0) || (TraceMarkerDrawnOn == traceId))
                            {
                                if (Bounds.Width > 0 && Bounds.Contains(x, y))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }

            else
            {
                bool validSymbol = true;
                if ((SymbolAtMarkerEnds as Symbol) != null)
                {
                    validSymbol = (SymbolAtMarkerEnds as Symbol).Shape == Symbol.SymbolType.None ? false : true;
                }
                // A Symbol whose Shape is None cannot be picked. Any other ISymbol, or no symbol
                // at all, can be picked.
                if (validSymbol == true)
                {
                    if (region.Inner.Contains(x, y))
                    {
                        if ((traceId < 0) || (TraceMarkerDrawnOn == traceId))
                        {
                            bool foundGraphicMarkerInXrange = false;
                            CalculateIntensityScale(bottomIntensity, topIntensity, out var startIntensity, out var endIntensity);
                            var startPosition = StartPosition;
                            var endPosition = EndPosition;

                            DoubleRange intensityRange = WithinPositionAndIntensity(startPosition, endPosition,
                                startIntensity, endIntensity, leftPosition, rightPosition, bottomIntensity, topIntensity, amplify);
                            if (intensityRange.High != -1 && intensityRange.Low != -1)
                            {
                                foundGraphicMarkerInXrange = true;
                                startIntensity = intensityRange.Low;
                                endIntensity = intensityRange.High;
                            }
                            if (foundGraphicMarkerInXrange)
                            {
                                if ((traceId < 0) || (TraceMarkerDrawnOn == traceId))
                                {
                                    // The end points take the Percent or FullTrace conversion,
                                    // as drawing does.
                                    PlotPoint start = new PlotPoint(region.XCoordinateAtValue(startPosition), region.YCoordinateAtValue(startIntensity));
                                    PlotPoint end = new PlotPoint(region.XCoordinateAtValue(endPosition), region.YCoordinateAtValue(endIntensity));

                                    // The test uses a square zone: both offsets must be under
                                    // about 3.9 pixels.
                                    if (Math.Abs(start.X - x) < HitTestTolerance && Math.Abs(start.Y - y) < HitTestTolerance)
                                    {
                                        return true;
                                    }

                                    if (Math.Abs(end.X - x) < HitTestTolerance && Math.Abs(end.Y - y) < HitTestTolerance)
                                    {
                                        return true;
                                    }
                                }
                            }

                        }

                    }
                }
                return false;
            }

        }

        #endregion
        /// <summary>
        /// Returns the intensities, amplified when amplify is filled, if the marker overlaps both
        /// the X window and the Y window. Otherwise it returns (-1,-1). The result can be in either
        /// order.
        /// </summary>
        private static DoubleRange WithinPositionAndIntensity(double startPosition, double endPosition,
          double startIntensity, double endIntensity, double leftPosition, double rightPosition,
          double bottomIntensity, double topIntensity, Amplify amplify)
        {
            if ((startPosition <= rightPosition) && (endPosition >= leftPosition))
            {
                if (amplify != null && amplify.Filled())
                {
                    // BeginPlot is called before each Factor lookup, so each position is evaluated
                    // independently.
                    amplify.BeginPlot();
                    startIntensity *= amplify.Factor(startPosition);
                    amplify.BeginPlot();
                    endIntensity *= amplify.Factor(endPosition);
                }

                if (startIntensity > endIntensity)
                {
                    if ((startIntensity >= bottomIntensity) && (endIntensity <= topIntensity))
                    {
                        return new DoubleRange(startIntensity, endIntensity);
                    } //End inner if
                }
                else // (startIntensity <= endIntensity)
                {
                    if ((startIntensity <= topIntensity) && (endIntensity >= bottomIntensity))
                    {
                        return new DoubleRange(startIntensity, endIntensity);
                    } //End inner
                }
            }
            return new DoubleRange(-1, -1);
        }
        #endregion

        #region Enums
        /// This is the type of scale that intensities are specified in.
        public enum ScaleType
        {
            /// The absolute intensity is specified for markers.
            Absolute,
            /// Markers are drawn based upon a percentage of displayed trace height.
            Percent,
            /// Markers are drawn to cover the full height of the trace.
            FullTrace
        }

        /// This is the style of marker that will be drawn.
        public enum Style
        {
            /// A simple line is drawn from start position, start intensity
            /// to end position, end intensity.
            Line,
            /// A rectangle is drawn from start position to end position
            /// from start intensity to end intensity.
            Rectangle,
            /// A line with an arrowhead at its lower end
            SingleArrowLine,
            /// A symbol drawn at the start position.
            Symbol,
            /// A line which passes through the
            /// points defined by PathPoints.
            PolyLine,
            /// A line joining two triangles, one beyond each end
            FlatMarker
        }

        /// This is the marker edge where clicked.
        public enum Edge
        {
            /// No edge clicked.
            None,
            /// The start edge clicked.
            Start,
            /// The end edge clicked.
            End
        }

        public enum FillDirectionType
        {
            FillUp,
            FillDown
        }
        #endregion
    }
}
