using System;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Holds an ion marker associated with a peptide
    /// </summary>
    /// <remarks>
    /// Add regions with Add() or immonium markers with AddImmonium(), then add the ion marker
    /// to an IonMarkerList, which sets the range and draws it.
    /// </remarks>
    public class IonMarker : DrawnRectangle
    {
        /// <summary>
        /// Make a clone of the object
        /// </summary>
        /// <param name="ionMarker">The marker to copy</param>
        public IonMarker(IonMarker ionMarker)
        {
            // The copy constructor rebuilds the region chain node by node, so editing the copy
            // leaves the source list unchanged.
            IsZoomed = true;
            ClashBox = new ClashBox();
            if (ionMarker != null)
            {
                IonMarkers next = ionMarker._first;
                IonMarkers newMarker = null;
                for (; next != null; next = next.Next)
                {
                    IonMarkers ionMarkers = new IonMarkers();
                    ionMarkers.CopyFieldsFrom(next);
                    // CopyFieldsFrom does not touch Next, so it is cleared here and then linked to
                    // the following copy.
                    ionMarkers.Next = null; // just to be safe
                    if (newMarker == null)
                        _first = ionMarkers;
                    else
                        newMarker.Next= ionMarkers;
                    newMarker = ionMarkers;
                }
            }
        }

        /// <summary>
        /// A singly linked list node sorted by Start. Regions added by Add do not overlap; immonium
        /// nodes have no End.
        /// </summary>
        internal class IonMarkers
        {
            public double Start { get; set; }
            public double End { get; set; }
            public string AminoAcid { get; set; }
            public double Intensity { get; set; } // 0.0 for standard peptide ion markers.
            /// <summary>
            /// Next region where the ion is enabled. null for no more enables regions. 
            /// </summary>
            public IonMarkers Next { get; set; }

            public void CopyFieldsFrom(IonMarkers ionMarkers)
            {
                Start = ionMarkers.Start;
                End = ionMarkers.End;
                Intensity = ionMarkers.Intensity;
                AminoAcid = ionMarkers.AminoAcid;
            }

        }

        private IonMarkers _first;
        private double _plotRangeEnd;
        private double _plotRangeStart;
        /// <summary>
        /// The half width, in mass units, of the vertical arrow bar drawn by DrawVerticalLine.
        /// </summary>
        private double _tolerance = 0.5; // default for charge of 1
        
        /// <summary>
        /// Default constructor for IonMarker
        /// </summary>
        public IonMarker()
        {
            IsZoomed = true;
            ClashBox = new ClashBox();
        }
        /// <summary>
        /// The ion name
        /// </summary>
        public string IonName { get; set; }
        /// <summary>
        /// True if this represents an immonium marker
        /// </summary>
        public bool IsImmonium { get; set; }
        /// <summary>
        /// True if the display is zoomed
        /// </summary>
        public bool IsZoomed { get; set; }
        /// <summary>
        /// The mass to pixel ratio
        /// </summary>
        public double MassToPixel { get; set; }
        /// <summary>
        /// The current rectangular display region
        /// </summary>
        public PlotRectangle SpecRectangleRegion { get; set; }
        /// <summary>
        /// Brush used to draw text
        /// </summary>
        public PlotBrush TextBrush { get; set; }
        /// <summary>
        /// Mass tolerance (actually half a mass unit) for the task
        /// </summary>
        public double Tolerance
        {
            get { return _tolerance; }
            set { _tolerance = value;}
        }

        /// <summary>
        /// Collision object for collision detetion
        /// </summary>
        internal ClashBox ClashBox { get; set; }

        /// <summary>
        /// Collision object for collision detetion
        /// </summary>
        internal Collision Collision { get; set; }

        /// <summary>
        /// Add a new marker range
        /// </summary>
        /// <param name="aminoAcid">The amino acid for the associated ion</param>
        /// <param name="regionStart">The start of the new range</param>
        /// <param name="regionEnd">The end of the new range</param>

        public void Add(string aminoAcid, double regionStart, double regionEnd)
        {
            bool isFirst = true;

            IonMarkers linkPoint = null;

            // this calls ClearRegion()
            Clear(regionStart, regionEnd);

            // search for new start point
            IonMarkers current;
            for (current = _first; current != null && regionStart > current.Start; current = current.Next)
            {
                linkPoint = current;
                isFirst = false;
            }

            IonMarkers newMarker = new IonMarkers {Start = regionStart, End = regionEnd, AminoAcid = aminoAcid};
            if (isFirst)
            {
                _first = newMarker;
            }
            else
            {
                linkPoint.Next = newMarker;
            }
            // even if current is null

            newMarker.Next = current;
        }

        /// <summary>
        /// Add an immonium marker at the specified start region
        /// </summary>
        /// <param name="aminoAcid">The amino acid for the associated ion</param>
        /// <param name="start">The start of the region</param>
        /// <param name="intensity">The intensity for this immonium ion</param>
        public void AddImmonium(string aminoAcid, double start, double intensity)
        {
            bool isFirst = true;

            IonMarkers linkPoint = null;

            // search for new start point
            IonMarkers current;
            for (current = _first; current != null && start > current.Start; current = current.Next)
            {
                linkPoint = current;
                isFirst = false;
            }

            var newMarker = new IonMarkers { Start = start, Intensity = intensity, AminoAcid = aminoAcid };
            if (isFirst)
            {
                _first = newMarker;
            }
            else
            {
                linkPoint.Next = newMarker;
            }

            newMarker.Next = current;     // even if current is null
        }

        /// <summary>
        /// Clears the range by calling other routines
        /// </summary>
        /// <param name="rangeStart">The start of the region</param>
        /// <param name="rangeEnd">The end of the region</param>
        public void Clear(double rangeStart, double rangeEnd)
        {
            IonMarkers linkPoint = null;

            var currentMarker = _first;

            while (currentMarker != null && currentMarker.Start < rangeEnd)
            {
                IonMarkers nextMarker = currentMarker.Next;
                if (currentMarker.End > rangeStart)
                {
                    linkPoint = ClearRegion(rangeStart, rangeEnd, linkPoint, currentMarker, nextMarker);
                }
                else
                    linkPoint = currentMarker;
                currentMarker = nextMarker;
            }            
        }

        /// <summary>
        /// Remove all marker regions
        /// </summary>
        public void ClearAll()
        {
            _first = null;
        }

        /// <summary>
        /// Draw the marker in the space between two peaks. 
        /// </summary>
        /// <param name="graphics">The graphics object</param>
        public override void Draw(IPlotRender graphics)
        {
            if (graphics == null)
                return;
            if (DrawFont == null)
                return;
            if (TextBrush == null)
            {
                TextBrush = new PlotSolidColorBrush(PlotColor.Aqua);
            }
            PlotBrush brush = TextBrush;

            var current = _first;
            PlotSize charSize= TextRotate.MeasureRotatedString(graphics, "O", DrawFont, 0, new PlotStringFormat());
            // skip past hidden start
            while (current != null && current.End <= _plotRangeStart)
                current = current.Next;

            //Half of the height of the text string
            double halfTextSize = (int)(charSize.Height * 2 / 5);
            // half the character height, used as the arrow size
            double halfCharSizeCentre = (int)(charSize.Height / 2);
            // text will be 1/5 widths on each side of marker
            double charMargin = (int)(charSize.Width / 5);

            double arrowEnd=0;
            int regionEnd=0;
            double textUp = 0;
            double markerDown =0;
            for (; current != null && current.Start < _plotRangeEnd; current = current.Next)
            {
                arrowEnd = current.End;
                // determine the area enclosed by this ion marker
                double start1 = Math.Max(_plotRangeStart, current.Start);
                double end1 = Math.Min(_plotRangeEnd, current.End);
                int markerStartX = (int)(MassToPixel * (start1 - _plotRangeStart)) + RectangleRegion.Left;
                int markerEndX = (int)(MassToPixel * (end1 - _plotRangeStart)) + RectangleRegion.Left;

                markerDown = RectangleRegion.Top;
                textUp = markerDown + halfTextSize;

                regionEnd = markerEndX;
                double markerCentreX = (markerStartX + regionEnd) / 2.0;

                PlotStringFormat graphFormat = new PlotStringFormat { Alignment = PlotTextAlignment.Center };
                string aminoChar = current.AminoAcid;
                PlotSize textSize = TextRotate.MeasureRotatedString(graphics, aminoChar, DrawFont, 0, graphFormat);

                // we need the extents of each area enclosed by the markers. These will be the drawing limits of the
                // perpendicular marks
                if (textSize.Width + charMargin * 2 < markerEndX - markerStartX)
                {
                    graphics.DrawText(aminoChar, DrawFont, brush,(int)markerCentreX, (int)markerDown, PlotTextAlignment.Center);
                }
                else
                {
                    textSize.Width = 0;
                    charMargin = 0;
                }

                PlotPoint[] leftPoints = DrawLeftPolygon(graphics, current, markerStartX, markerStartX, textSize, charMargin, markerCentreX, textUp, halfCharSizeCentre);
                PlotPoint[] rightPoints = DrawRightPolygon(markerEndX, regionEnd, textSize, charMargin, markerCentreX, textUp, halfCharSizeCentre);

                // we need both areas
                FillPolygon(graphics, new PlotPen(brush, 1.0), leftPoints);
                FillPolygon(graphics, new PlotPen(brush, 1.0), rightPoints);
                // add on the final part of the arrow if we exceed the left edge
                if (current.Start > _plotRangeStart)
                {
                    DrawVerticalLine(graphics, markerStartX, textUp + 0.5*halfCharSizeCentre, current.Start);
                }
            }

            // add the final part of the arrow if we exceed the right hand edge
            if (arrowEnd < _plotRangeEnd && arrowEnd > _plotRangeStart)
            {
                DrawVerticalLine(graphics, regionEnd, textUp + (int)(0.5 * halfCharSizeCentre), arrowEnd);

                PlotBrush markerBrush = PlotBrush.Black;
                if (String.IsNullOrEmpty(IonName))
                    IonName = String.Empty;

                PlotFont font = DrawFont;
                graphics.DrawText(IonName, font, markerBrush, regionEnd + 20, markerDown);
            }
        }

        /// <summary>
        /// Checks if the IonMarkers are Filled.
        /// </summary>
        /// <returns>Is the condition fulfilled?</returns>
        public bool Filled()
        {
            return _first != null;
        }

        /// <summary>
        /// Sets the start and end range. This must be called before Draw() is called.
        /// </summary>
        /// <param name="start">The start position</param>
        /// <param name="end">The end position</param>
        public void SetRange(double start, double end)
        {
            _plotRangeStart = start;
            _plotRangeEnd = end;
        }

        /// <summary>
        /// Draws the markers for immonium ions
        /// </summary>
        /// <param name="graphics">The graphics object</param>
        internal void DrawImmoniumMarker(IPlotRender graphics)
        {
            if (graphics == null)
                return;
            if (DrawFont == null)
                return;
            if (TextBrush == null)
            {
                TextBrush = new PlotSolidColorBrush(PlotColor.Aqua);
            }

            // all of this works on the assumption that the IonMarker is only used for either immonium ions or other ions.
            IonMarkers currentRegion = _first;
            // A zero width range would put every marker at the same x, so nothing is drawn.
            if (Math.Abs(_plotRangeEnd - _plotRangeStart) < 1E-50)
                return;
            while (currentRegion != null && currentRegion.Start < _plotRangeEnd)
            {
                double start = Math.Max(_plotRangeStart, currentRegion.Start);
                int markerStartX = (int)(MassToPixel * (start - _plotRangeStart)) + RectangleRegion.Left;
                string aminoChar = currentRegion.AminoAcid;
                 DrawEachImmoniumMarker(graphics, markerStartX, currentRegion.Start, aminoChar);
                 currentRegion = currentRegion.Next;
            }
        }

        /// <summary>
        /// Calculate the top of collision box
        /// </summary>
        /// <param name="drawMass">The mass being drawn for</param>
        /// <param name="heightCoordinate">The height coordinate to test</param>
        /// <returns>The top coordinate of the collision box if any</returns>
        private int ClashBoxTop(double drawMass, int heightCoordinate)
        {
            int clashHeight = -1;

            foreach (BoundingBox bo in ClashBox.Boxes)
            {
                object clientData = bo.ClientData;
                if (clientData is PlotPoint)
                {
                    double mass = ((PlotPoint)clientData).X;

                    // +/- 0.5 since we don't need decimal masses
                    if (drawMass > mass - 0.5 && drawMass < mass + 0.5)
                    {
                        if (heightCoordinate > bo.Top && heightCoordinate < bo.Bottom)
                            return -1;

                        if (heightCoordinate < bo.Top)
                            clashHeight = bo.Top;
                        else if (heightCoordinate > bo.Bottom)
                            clashHeight = bo.Bottom;
                        return clashHeight;
                    }
                }
            }
            return clashHeight;
        }

        /// <summary>
        /// Clear a region. We have cases where the region is cut or modified at the start or end.
        /// </summary>
        /// <param name="rangeStart">The start of the region</param>
        /// <param name="rangeEnd">The end of the region</param>
        /// <param name="linkPoint">The linking point for the Link list</param>
        /// <param name="current">The current position</param>
        /// <param name="next">The next position</param>
        private IonMarkers ClearRegion(double rangeStart, double rangeEnd, IonMarkers linkPoint, IonMarkers current, IonMarkers next)
        {

            if (current.Start >= rangeStart)
            {
                // the existing region has started in the cleared range
                current.Start = rangeEnd;
                if (current.Start >= current.End)
                {
                    // completely covered
                    if (linkPoint == null)
                        _first = next;
                    else
                        linkPoint.Next = next;      // performing a cut by leaving this element out of the list
                }
            }
            else if (current.End < rangeEnd)
            {
                // the existing region has ended in the cleared range
                current.End = rangeStart;
                linkPoint = current;
            }
            else
            {
                // current.Start < rangeStart && current.End >= rangeEnd
                linkPoint = CutRegionFromMarker(rangeStart, rangeEnd, linkPoint, current);
            }

            return linkPoint;
        }
    
        /// <summary>
        /// Cut the IonRegion in order to insert in the middle of it
        /// </summary>
        /// <param name="rangeStart">The start of the range</param>
        /// <param name="rangeEnd">The end of the range</param>
        /// <param name="linkPoint">The link in the link list</param>
        /// <param name="toSplit">The ion marker region to cut</param>
        /// <returns>The next link in the link list</returns>
        private IonMarkers CutRegionFromMarker(double rangeStart, double rangeEnd, IonMarkers linkPoint, IonMarkers toSplit)
        {
            IonMarkers cutFront = new IonMarkers
                                      {
                                          Start = toSplit.Start,
                                          End = rangeStart,
                                          AminoAcid = toSplit.AminoAcid
                                      };

            if (linkPoint == null)
                _first = cutFront;
            else
                linkPoint.Next = cutFront;

            cutFront.Next = toSplit;
            linkPoint = cutFront;

            // the remainder
            toSplit.Start = rangeEnd;
            return linkPoint;
        }

        /// <summary>
        /// Draw the mass tick marks that tell us the pk associated with each amino acid
        /// </summary>
        /// <param name="graphics">The Graphics object</param>
        /// <param name="start">The character start mass</param>
        /// <param name="mass">The character mass</param>
        /// <param name="text">The character</param>
        private void DrawEachImmoniumMarker(IPlotRender graphics, double start, double mass, string text)
        {
            if (graphics == null)
                return;
            if (ClashBox == null)
                return;
            int tickMarkHeight = ClashBoxTop(mass, 0);
            // Without a clash box above the peak there is no anchor height, so no marker is drawn.
            if (tickMarkHeight <= 0)
                return;
            // A red downward triangle 10 pixels tall sits 5 pixels above the box top, and the text
            // is placed 2.5 character heights above it.
            PlotPoint[] points = new PlotPoint[3];
            points[0].X = (int)start;
            points[0].Y = tickMarkHeight - 5;
            points[1].X = (int)(start - 3);
            points[1].Y = tickMarkHeight - 15;
            points[2].X = (int)(start + 3);
            points[2].Y = tickMarkHeight - 15;
            PlotBrush brush = new PlotSolidColorBrush(PlotColor.Red);
            FillPolygon(graphics, new PlotPen(brush, 1.0), points);
            PlotSize charSize = TextRotate.MeasureRotatedString(graphics, text, DrawFont, 0, new PlotStringFormat());
            graphics.DrawText(text, DrawFont, TextBrush, start, tickMarkHeight - charSize.Height * 2.5);
            float left = (float)(start - charSize.Width * 0.5);
            float top = (float)(tickMarkHeight - charSize.Height * 2.5);
            graphics.DrawRectangle(brush,
                                   new PlotPen(brush, 1.0), new PlotRectangle((int)left, (int)top, (int)charSize.Width, (int)charSize.Height){CustomDpi = RectangleRegion.CustomDpi});
        }

        /// <summary>
        /// Also fills the polygon itself; the caller fills it again. When the region starts left of
        /// the visible range, the left edge is pinned to the rectangle.
        /// </summary>
        private PlotPoint[] DrawLeftPolygon(IPlotRender graphics, IonMarkers list, int markerStartX, int markerLeftX, PlotSize textSize, double textArrowMargin, double markerCentreX, double markerDownY, double arrowLength)
        {
            PlotPoint[] polygon = new PlotPoint[5];
            polygon[0].Y = (int)(markerDownY + 0.5 * arrowLength);
            if (_plotRangeStart > list.Start)
            {
                polygon[0].X = polygon[1].X = polygon[4].X = RectangleRegion.Left;
            }
            else
            {
                polygon[0].X = markerStartX;
                polygon[1].X = markerStartX + 10;
                polygon[4].X = markerStartX + 10;
            }
            polygon[1].Y = (int)markerDownY;

            int halfTextWidth = (int)textSize.Width / 2;

            polygon[2].X = (int)(markerCentreX - textArrowMargin - halfTextWidth);
            if (polygon[2].X < markerLeftX)
            {
                polygon[2].X = markerLeftX;
            }
            polygon[2].Y = (int)markerDownY;

            polygon[3].X = (int)(markerCentreX - textArrowMargin - halfTextWidth);
            if (polygon[3].X < markerLeftX)
            {
                polygon[3].X = markerLeftX;
            }
            polygon[3].Y = (int)(markerDownY + arrowLength);

            polygon[4].Y = (int)(markerDownY + arrowLength);
            FillPolygon(graphics, new PlotPen(TextBrush, 1.0), polygon);
            return polygon;
        }

        private PlotPoint[] DrawRightPolygon(int markerEndX, int markerRightX, PlotSize textSize, double textArrowMargin, double markerCentreX, double markerDownY, double arrowLength)
        {
            PlotPoint[] polygon = new PlotPoint[5];
            int halfTextWidth = (int)textSize.Width / 2;

            polygon[0].X = (int)(markerCentreX + textArrowMargin + halfTextWidth);
            polygon[0].Y = (int)markerDownY;
            polygon[1].X = (int)(markerCentreX + textArrowMargin + halfTextWidth);
            polygon[1].Y = (int)(markerDownY + arrowLength);
            polygon[2].Y = (int)(markerDownY + arrowLength);

            // A region that runs past the right edge gets a flat end at the rectangle instead of
            // an arrow point.
            if (markerEndX >= RectangleRegion.Right)
            {
                polygon[2].X = polygon[3].X = polygon[4].X = RectangleRegion.Right;
            }
            else
            {
                polygon[2].X = markerEndX - 10;
                polygon[3].X = markerEndX;
                polygon[4].X = markerEndX - 10;

                if (polygon[0].X > markerRightX)
                {
                    polygon[0].X = markerRightX;
                }

                if (polygon[1].X > markerRightX)
                {
                    polygon[1].X = markerRightX;
                }
            }
            polygon[3].Y = (int)(markerDownY + (int)(0.5 * arrowLength));
            polygon[4].Y = (int)markerDownY;

            return polygon;
        }

        /// <summary>
        /// Draw the vertical part of the marker arrow if we exceed the ion region
        /// </summary>
        /// <param name="graphics">The Graphics object</param>
        /// <param name="lineCoordinate">The line x position</param>
        /// <param name="heightCoordinate">The height of the line</param>
        /// <param name="endMass">The ending mass.</param>
        private void DrawVerticalLine(IPlotRender graphics, int lineCoordinate, double heightCoordinate, double endMass)
        {
            if (graphics == null)
                return;
            if (Collision == null)
                return;
            PlotBrush brush = TextBrush;

            // The mass is truncated to an int for the collision lookup; a result of zero or less
            // means nothing is above, so no bar is drawn.
            float collisionHeight = Collision.Above((int)endMass, (int)endMass);
            if (collisionHeight > 0)
            {
                int distance = (int)(collisionHeight - heightCoordinate);
                if (distance >= 0)
                {
                    // this is expressed as a tolerance in terms of mass units on samll charges
                    double graphTolerance = Tolerance * MassToPixel;
                    int width = (int)(graphTolerance * 2.0); // at least one pixel wide
                    if (width < 1) width = 1;
                    double start = lineCoordinate - graphTolerance;
                    PlotRectangle rectangle = new PlotRectangle(
                        (int)start, (int)heightCoordinate, width, distance){CustomDpi = RectangleRegion.CustomDpi};
                    graphics.DrawRectangle(brush, new PlotPen(brush, 1.0),rectangle);
                }
            }
        }

        /// <summary>
        /// Create a polygon from the set of line points
        /// </summary>
        /// <param name="graphics">The graphics object</param>
        /// <param name="pen">The pen to draw with</param>
        /// <param name="points">The line points</param>
        private void FillPolygon(IPlotRender graphics, PlotPen pen, PlotPoint[] points)
        {
            PlotPathFigure pathFigure = new PlotPathFigure();
            for (int i = 1; i < points.Length;i++)
            {
                PlotLineSegment lineSegment = new PlotLineSegment(points[i], true){Aliased = true};
                pathFigure.Segments.Add(lineSegment);
            }
            PlotPathGeometry path = new PlotPathGeometry();
            pathFigure.StartPoint = points[0];
            path.Figures.Add(pathFigure);
            // OverflowException from the renderer, for example with extreme coordinates, is
            // swallowed so that one bad shape does not stop the rest of the drawing.
            try
            {
                graphics.DrawPathGeometry(pen.Brush, pen, path);
            }
            catch (OverflowException)
            {
            }
        }

    }
}
