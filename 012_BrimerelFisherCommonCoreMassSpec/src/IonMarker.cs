using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Class to facilitate drawing combined ion/neutral gaps
    /// </summary>
    public class IonMarker : DrawnRectangle
    {
        /// <summary>
        /// Node of a singly linked list kept in ascending Start order. A gap node uses Start and
        /// End; an immonium node uses Start and Intensity and leaves End at zero.
        /// </summary>
        internal class IonMarkers
        {
            public string AminoAcid { get; set; } = string.Empty;

            /// <summary>
            /// Set/Get the end of the gap
            /// </summary>
            public double End { get; set; }
            /// <summary>
            /// Intensity of the immonium ion
            /// </summary>
            public double Intensity { get; set; }
            /// <summary>
            /// Used for the linked list
            /// </summary>
            public IonMarkers Next { get; set; }
            /// <summary>
            /// Set/Get the start of the gap
            /// </summary>
            public double Start { get; set; }
            /// <summary>
            /// Function to copy the arguments from the passed object into this one
            /// </summary>
            /// <param name="ionMarkers">The object to copy from</param>
            public void CopyFieldsFrom(IonMarkers ionMarkers)
            {
                // Copies the data fields only; Next is left for the caller to relink, so the copy
                // never shares nodes with the source list.
                Start = ionMarkers.Start;
                End = ionMarkers.End;
                Intensity = ionMarkers.Intensity;
                AminoAcid = ionMarkers.AminoAcid;
            }
        }
        /// <summary>
        /// The first of the linked list of gaps
        /// </summary>
        private IonMarkers _first;
        private double _plotRangeEnd;
        private double _plotRangeStart;

        /// <summary>
        /// Half-width in m/z of the filled band drawn at each gap edge; the band is 2 * Tolerance *
        /// MassToPixel pixels wide.
        /// </summary>
        private double _tolerance = 0.5;
        /// <summary>
        /// The name of the ion
        /// </summary>
        public string IonName { get; set; } = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public IonMarker()
        {
            // New markers draw in zoomed mode and carry their own empty ClashBox until a list
            // assigns a shared one.
            IsZoomed = true;
            ClashBox = new ClashBox();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public IonMarker(IonMarker ionMarker)
        {
            IsZoomed = true;
            ClashBox = new ClashBox();
            if (ionMarker == null)
            {
                return;
            }

            // Rebuilds the list node by node so that editing either marker's gaps later never
            // changes the other. Plot range, pens and IonName are not copied.
            IonMarkers from = ionMarker._first;
            IonMarkers toIonMarker = null;
            for (; from != null; from = from.Next)
            {
                IonMarkers ionToAdd = new IonMarkers();
                ionToAdd.CopyFieldsFrom(from);
                ionToAdd.Next = null;
                if (toIonMarker == null)
                {
                    _first = ionToAdd;
                }
                else
                {
                    toIonMarker.Next = ionToAdd;
                }
                toIonMarker = ionToAdd;
            }
        }

        /// <summary>
        /// Chooses which drawing path IonMarkerList uses: triangles for immonium ions, or arrow
        /// bars for gaps.
        /// </summary>
        public bool IsImmonium { get; set; }

        /// <summary>
        /// Draw Full spectrum or Zoom spectrum?
        /// </summary>
        public bool IsZoomed { get; set; }

        /// <summary>
        /// Pen used for drawing lines
        /// </summary>
        public Pen LinePen { get; set; }

        /// <summary>
        /// Mass to pixel conversion
        /// </summary>
        public double MassToPixel { get; set; }

        /// <summary>
        /// RectangleRegion of full ms spectrum
        /// </summary>
        public Rectangle SpecRectangleRegion { get; set; }

        /// <summary>
        /// Brush of amino acid letter
        /// </summary>
        public Brush TextBrush { get; set; }

        /// <summary>
        /// Get the tolerance (in m/z) of the gap
        /// </summary>
        public double Tolerance
        {
            get=>_tolerance;
            set=>_tolerance=value;
        }

        internal ClashBox ClashBox { get; set; }

        internal Collision Collision { get; set; }

        /// <summary>
        /// Add a region to the gap list
        /// </summary>
        /// <param name="aminoAcid">The amino acid for which to add the gap</param>
        /// <param name="regionStart">the start position of the gap</param>
        /// <param name="regionEnd">the end position or the gap</param>
        public void Add(string aminoAcid, double regionStart, double regionEnd)
        {
            IonMarkers previousIonMarkers = null;
            // Clears any overlapping part of existing gaps first, so the list never holds two gaps
            // covering the same m/z.
            Clear(regionStart, regionEnd);

            IonMarkers currentIonMarkers = _first;
            // Walks to the first node whose Start is not less than regionStart; an equal Start
            // puts the new node in front of the existing one.
            for (; currentIonMarkers != null && regionStart > currentIonMarkers.Start; currentIonMarkers = currentIonMarkers.Next)
            {
                previousIonMarkers = currentIonMarkers;
            }

            IonMarkers newIonMarkers = new IonMarkers
            {
                Start = regionStart,
                End = regionEnd,
                AminoAcid = aminoAcid
            };
            if (previousIonMarkers == null)
            {
                _first = newIonMarkers;
            }
            else
            {
                previousIonMarkers.Next = newIonMarkers;
            }
            newIonMarkers.Next = currentIonMarkers;
        }

        /// <summary>
        /// Inserts by Start like Add but clears no overlap, so several immonium entries may share a
        /// position.
        /// </summary>
        public void AddImmonium(string aminoAcid, double start, double intensity)
        {
            IonMarkers previousIonMarkers = null;

            IonMarkers currentIonMarkers = _first;
            for (; currentIonMarkers != null && start > currentIonMarkers.Start;
                 currentIonMarkers = currentIonMarkers.Next)
            {
                previousIonMarkers = currentIonMarkers;
            }

            var newIonMarkers = new IonMarkers
            {
                Start = start,
                Intensity = intensity,
                AminoAcid = aminoAcid
            };
            if (previousIonMarkers == null)
            {
                _first = newIonMarkers;
            }
            else
            {
                previousIonMarkers.Next = newIonMarkers;
            }
            newIonMarkers.Next = currentIonMarkers;
        }

        /// <summary>
        /// Clear the gap between rangeStart and rangeEnd
        /// </summary>
        /// <param name="rangeStart">Start position of the gap</param>
        /// <param name="rangeEnd">End position of the gap</param>
        public void Clear(double rangeStart, double rangeEnd)
        {
            IonMarkers previousIonMarkers = null;
            // The list is sorted by Start, so once a node starts at or past rangeEnd no later node
            // can overlap and the walk stops.
            for (IonMarkers currentIonMarkers = _first; currentIonMarkers != null && currentIonMarkers.Start < rangeEnd;)
            {
                // Next is read before ClearRegion may unlink or split the current node.
                IonMarkers nextIonMarkers = currentIonMarkers.Next;
                // A node ending at or before rangeStart does not touch the range and becomes the
                // link point for the next node.
                if (currentIonMarkers.End > rangeStart)
                {
                    previousIonMarkers = ClearRegion(rangeStart, rangeEnd, previousIonMarkers, currentIonMarkers, nextIonMarkers);
                }
                else
                {
                    previousIonMarkers = currentIonMarkers;
                }
                currentIonMarkers = nextIonMarkers;
            }
        }

        /// <summary>
        /// Clear all the gaps
        /// </summary>
        public void ClearAll()
        {
            _first = null;
        }

        /// <summary>
        /// Draw the ion marks that have been added
        /// </summary>
        /// <param name="graphics">Graphics objects with which to draw</param>
        public override void Draw(Graphics graphics)
        {
            if (graphics == null)
            {
                return;
            }
            // Null draw font is an indication that we don't want to draw anything.
            if (DrawFont == null)
            {
                return;
            }

            if (LinePen == null)
            {
                LinePen = Pens.Black;
            }

            if (TextBrush == null)
            {
                TextBrush = Brushes.Aqua;
            }

            IonMarkers currentIonMarkers = _first;
            // Every vertical size below comes from this test character. For example a height of 15
            // gives an offset of 6 and an arrow height of 7.
            SizeF testRectangle = graphics.MeasureString(Resource1.TestCharacter, DrawFont);
            // Find the first element
            for (; currentIonMarkers != null && currentIonMarkers.End <= _plotRangeStart; currentIonMarkers = currentIonMarkers.Next)
            {
            }

            double collisionZoomVerticalOffset = (int)(testRectangle.Height * 2f / 5f);
            double height = (int)(testRectangle.Height / 2f);
            double textArrowMargin = (int)(testRectangle.Width / 5f);
            // drawMass, rightCoordinate and the heights keep the last drawn gap's values after the
            // loop, where the closing line and IonName use them.
            double drawMass = 0;
            int rightCoordinate = 0;
            double heightCoordinateForStringAndArrow = 0;
            double heightCoordinate = 0;
            using (StringFormat centerStringFormat = new StringFormat())
            {
                centerStringFormat.Alignment = StringAlignment.Center;
                for (; currentIonMarkers != null && currentIonMarkers.Start < _plotRangeEnd; currentIonMarkers = currentIonMarkers.Next)
                {
                    drawMass = currentIonMarkers.End;
                    // Clips the gap to the visible range. The names are swapped: endPointToDraw is
                    // the clipped start and startPointToDraw the clipped end.
                    double endPointToDraw = Math.Max(_plotRangeStart, currentIonMarkers.Start);
                    double startPointToDraw = Math.Min(_plotRangeEnd, currentIonMarkers.End);
                    int markerStart = (int)(MassToPixel * (endPointToDraw - _plotRangeStart)) + RectangleRegion.Left;
                    int markerEnd = (int)(MassToPixel * (startPointToDraw - _plotRangeStart)) + RectangleRegion.Left;
                    double markerLength = markerEnd - markerStart;
                    heightCoordinate = RectangleRegion.Top;
                    heightCoordinateForStringAndArrow = heightCoordinate + collisionZoomVerticalOffset;
                    int leftCoordinate = markerStart;
                    rightCoordinate = markerEnd;
                    // Integer division, so the centre is rounded down to a whole pixel before the
                    // double conversion.
                    double markerCentreX = (leftCoordinate + rightCoordinate) / 2;
                    string aminoAcidText = currentIonMarkers.AminoAcid;
                    SizeF textSize = graphics.MeasureString(aminoAcidText, DrawFont);
                    //Checks to see if the text fits inside the arrow marker
                    if (textSize.Width + (textArrowMargin * 2) < markerLength)
                    {
                        graphics.DrawString(aminoAcidText, DrawFont, TextBrush, new PointF((int)markerCentreX, (int)heightCoordinate), centerStringFormat);
                    }
                    else
                    {
                        //Reset textSize.Width and textArrowMargin so that the arrow tips are 5 pixels long.
                        textSize.Width = 0;
                        // This changes the local for all later gaps too, so after one narrow gap
                        // no later gap leaves margin space around its letter.
                        textArrowMargin = 0;
                    }

                    // Draw the left side of the collision gap marker
                    Point[] leftPolygon = DrawLeftPolygon(graphics, currentIonMarkers, markerStart, (int)leftCoordinate, textSize, textArrowMargin, markerCentreX,
                    heightCoordinateForStringAndArrow, height);

                    // Draw the right side of the collision gap marker
                    Point[] rightPolygon = DrawRightPolygon(markerEnd, rightCoordinate, textSize, textArrowMargin,
                                                            markerCentreX, heightCoordinateForStringAndArrow, height);
                    // Both halves get filled here as well, and DrawLeftPolygon has already filled
                    // the left half once.
                    graphics.FillPolygon(TextBrush, leftPolygon);
                    graphics.FillPolygon(TextBrush, rightPolygon);

                    // Now draw the lines to show where the gap is.
                    if (currentIonMarkers.Start > _plotRangeStart)
                    {
                        DrawVerticalLine(graphics, (int)leftCoordinate, heightCoordinateForStringAndArrow + 0.5 * height, currentIonMarkers.Start);
                    }
                }

                // Allow for the middle part of the string and the vertical line to be drawn
                if (drawMass < _plotRangeEnd && drawMass > _plotRangeStart)
                {
                    DrawVerticalLine(graphics, rightCoordinate, heightCoordinateForStringAndArrow + (int)(0.5 * height), drawMass);
                    Brush fontBrush = Brushes.Black;
                    // Draw the IonName at the last gap position
                    graphics.DrawString(IonName, DrawFont, fontBrush, new PointF(rightCoordinate + 20, (int)heightCoordinate), centerStringFormat);
                }
            }
        }
        //Draws the marker polygon with a triangular tip.
        private Point[] DrawLeftPolygon(Graphics graphics, IonMarkers list, int markerStartX,
                                        int markerLeftX, SizeF textSize, double textArrowMargin,
                                        double markerCentreX,
                                        double markerDownY, double arrowLength)
        {
            // Five-point left half: tip at 0, upper and lower shoulders at 1 and 4 (10 px from the
            // tip), and a flat end at 2 and 3 just left of the text.
            Point[] markerArrowPoints = new Point[5];
            // Start with the polygon from the apex down
            markerArrowPoints[0].Y = (int)(markerDownY + 0.5 * arrowLength);

            // When the gap starts off-plot, the tip and shoulders collapse onto the left edge,
            // giving a square end with no arrow tip.
            if (_plotRangeStart > list.Start)
            {
                // Somewhere in the middle of a long gap. No left peak needed
                markerArrowPoints[0].X = markerArrowPoints[1].X = markerArrowPoints[4].X = RectangleRegion.Left;
            }
            else
            {
                markerArrowPoints[0].X = markerStartX;
                markerArrowPoints[1].X = markerStartX + 10;
                markerArrowPoints[4].X = markerStartX + 10;
            }
            markerArrowPoints[1].Y = (int)markerDownY;

            markerArrowPoints[2].X = (int)(markerCentreX - textArrowMargin - (int)textSize.Width / 2);
            // Clamping to the marker's left pixel keeps a narrow marker from folding back past its
            // own start.
            if (markerArrowPoints[2].X < markerLeftX)
            {
                markerArrowPoints[2].X = markerLeftX;
            }
            markerArrowPoints[2].Y = (int)markerDownY;

            markerArrowPoints[3].X = (int)(markerCentreX - textArrowMargin - (int)textSize.Width / 2);
            if (markerArrowPoints[3].X < markerLeftX)
            {
                markerArrowPoints[3].X = markerLeftX;
            }
            markerArrowPoints[3].Y = (int)(markerDownY + arrowLength);
            markerArrowPoints[4].Y = (int)(markerDownY + arrowLength);
            graphics.FillPolygon(TextBrush, markerArrowPoints);
            return markerArrowPoints;
        }
        //Draws the marker polygon with a triangular tip.
        private Point[] DrawRightPolygon(int markerEndX, int markerRightX,
                                         SizeF textSize, double textArrowMargin,
                                         double markerCentreX,
                                         double markerDownY, double arrowLength)
        {
            Point[] markerArrowPoints = new Point[5];
            // Start with the polygon from the apex down (right polygon)
            markerArrowPoints[0].X = (int)(markerCentreX + textArrowMargin + (int)textSize.Width / 2);
            markerArrowPoints[0].Y = (int)markerDownY;

            markerArrowPoints[1].X = (int)(markerCentreX + textArrowMargin + (int)textSize.Width / 2);
            markerArrowPoints[1].Y = (int)(markerDownY + arrowLength);
            markerArrowPoints[2].Y = (int)(markerDownY + arrowLength);

            // A gap running past the right edge of the plot gets a square end at
            // RectangleRegion.Right in place of the arrow tip.
            if (markerEndX >= RectangleRegion.Right)
            {
                // Somewhere in the middle of a long gap. No right peak needed
                markerArrowPoints[2].X = markerArrowPoints[3].X = markerArrowPoints[4].X = RectangleRegion.Right;
            }
            else
            {
                // The tip is at 3; the shoulders are 10 px in from the marker end, which gives the
                // 10 px arrow head.
                markerArrowPoints[2].X = markerEndX - 10;
                markerArrowPoints[3].X = markerEndX;
                markerArrowPoints[4].X = markerEndX - 10;
                // The inner end is clamped to the marker's right pixel only when the tip is drawn,
                // so narrow markers cannot cross over.
                if (markerArrowPoints[0].X > markerRightX)
                {
                    markerArrowPoints[0].X = markerRightX;
                }
                if (markerArrowPoints[1].X > markerRightX)
                {
                    markerArrowPoints[1].X = markerRightX;
                }
            }

            markerArrowPoints[3].Y = (int)(markerDownY + (int)(0.5 * arrowLength));
            markerArrowPoints[4].Y = (int)markerDownY;

            return markerArrowPoints;
        }

        /// <summary>
        /// Draw a vertical dotted line beginning at the heightCoordinate.
        /// </summary>
        private void DrawVerticalLine(Graphics graphics, int lineCoordinate, double heightCoordinate, double endMass)
        {
            if (graphics == null)
            {
                return;
            }
            if (Collision == null)
            {
                return;
            }

            // Find the lowest line location                
            float lineHeightCoordinate = Collision.Above((int)endMass, (int)endMass);
            if (lineHeightCoordinate > 0)
            {
                // The left pixel x of the band, which is centred on the gap edge and extends
                // Tolerance in m/z on each side.
                double bandLeft = lineCoordinate - Tolerance * MassToPixel;
                Rectangle toolToleranceLine = new Rectangle
                {
                    X = (int)bandLeft,
                    Y = (int)heightCoordinate,
                    Width = (int)(Tolerance * MassToPixel * 2),
                    Height = (int)(lineHeightCoordinate - heightCoordinate)
                };
                // A band narrower than one pixel is widened to 1 so that the edge stays visible at
                // low zoom.
                if (toolToleranceLine.Width < 1)
                {
                    toolToleranceLine.Width = 1;
                    graphics.FillRectangle(TextBrush, toolToleranceLine);
                }
                else
                {
                    graphics.FillRectangle(TextBrush, toolToleranceLine);
                }
            }
        }
        /// <summary>
        /// Determine whether there there are any gaps left
        /// </summary>
        /// <returns>true if there are any gaps left; false otherwise</returns>
        public bool Filled()
        {
            return _first != null;
        }

        /// <summary>
        /// Make this instance of the gaps draw in the correct area
        /// </summary>
        /// <param name="start">the start position of the gap</param>
        /// <param name="end">the end position of the gap</param>
        public void SetRange(double start, double end)
        {
            _plotRangeStart = start;
            _plotRangeEnd = end;
        }

        //find whether a point is close to a point in a clashBox and return the line offset.
        private int ClashBoxTop(double drawMass, int heightCoordinate)
        {
            // Returns -1 when no box lies within 0.5 m/z or the point falls inside a box.
            // Otherwise it returns the nearest edge of the first matching box.
            int lineOfffset = -1;
            // See if we overlap at all with the last ClashBox.
            if (ClashBox == null)
                return lineOfffset;
            foreach (ClashBox.BoxInt curClashBox in ClashBox.Boxes)
            {
                object data = curClashBox.ClientData;
                // Only boxes whose ClientData is a PointF take part; its X is read as the box's
                // m/z.
                if (data != null && data is PointF)
                {
                    PointF val = (PointF)data;
                    double iMass = val.X;
                    //Find a m/z value that is near the curClashBox's x value within tolerance, else return -1.
                    if (drawMass > (iMass - 0.5) && drawMass < (iMass + 0.5))
                    {
                        if (heightCoordinate > curClashBox.Top && heightCoordinate < curClashBox.Bottom)
                        {
                            return -1;
                        }
                        if (heightCoordinate < curClashBox.Top)
                        {
                            lineOfffset = curClashBox.Top;
                        }
                        else if (heightCoordinate > curClashBox.Bottom)
                        {
                            lineOfffset = curClashBox.Bottom;
                        }

                        return lineOfffset;
                    }
                }
            }
            return lineOfffset;
        }
        private IonMarkers ClearRegion(double rangeStart, double rangeEnd, IonMarkers linkPoint,
                                       IonMarkers current, IonMarkers nextIonMarkers)
        {
            // The existing gap starts inside the cleared range, so its start moves to rangeEnd. If
            // nothing remains, the node is unlinked and the old link point is kept.
            if (current.Start >= rangeStart)
            {
                current.Start = rangeEnd;
                if (current.Start >= current.End)
                {
                    if (linkPoint == null)
                    {
                        _first = nextIonMarkers;
                    }
                    else
                    {
                        linkPoint.Next = nextIonMarkers;
                    }
                }
            }
            else
            {
                // The gap starts before the range. If it ends inside the range it is truncated; if
                // it reaches past, it is split in two.
                if (current.End < rangeEnd)
                {
                    current.End = rangeStart;
                    linkPoint = current;
                }
                else
                {
                    linkPoint = CutRegionFromMarker(rangeStart, rangeEnd, linkPoint, current);
                }
            }
            return linkPoint;
        }

        private IonMarkers CutRegionFromMarker(double rangeStart, double rangeEnd, IonMarkers linkPoint,
                                              IonMarkers toSplit)
        {
            // The new node takes the part before rangeStart and goes ahead of toSplit. toSplit
            // keeps the part after rangeEnd, which keeps the list in order.
            var cutOutPart = new IonMarkers
            {
                Start = toSplit.Start,
                End = rangeStart,
                AminoAcid = toSplit.AminoAcid
            };
            if (linkPoint == null)
            {
                _first = cutOutPart;
            }
            else
            {
                linkPoint.Next = cutOutPart;
            }
            cutOutPart.Next = toSplit;
            linkPoint = cutOutPart;

            toSplit.Start = rangeEnd;

            return linkPoint;
        }

        private void DrawEachImmoniumMarker(Graphics graphics, double start, double mass, string text)
        {
            if (graphics == null)
            {
                return;
            }

            if(ClashBox is null)
                return;

            // Passing height 0 makes any matching box's Top the anchor, so the triangle sits above
            // the peak's label box.
            int clashBoxTopCoord = ClashBoxTop(mass, 0);
            if (clashBoxTopCoord > 0)
            {
                // Red downward triangle whose tip is 5 px above the box and whose base is 15 px
                // above, 6 px wide.
                var pt = new Point[3];
                pt[0].X = (int)start;
                pt[0].Y = clashBoxTopCoord - 5;
                pt[1].X = (int)start - 3;
                pt[1].Y = clashBoxTopCoord - 15;
                pt[2].X = (int)start + 3;
                pt[2].Y = clashBoxTopCoord - 15;
                Brush redBrush = Brushes.Red;
                graphics.FillPolygon(redBrush, pt);

                SizeF textrectangle = graphics.MeasureString(text, DrawFont as Font);
                using (StringFormat centerFormat = new StringFormat())
                {
                    centerFormat.Alignment = StringAlignment.Center;
                    // The text is drawn 2.5 text heights above the box top and framed by a red
                    // rectangle of the measured text size.
                    graphics.DrawString(text, DrawFont as Font, TextBrush, new PointF((float)start, (float)(clashBoxTopCoord - textrectangle.Height * 2.5)), centerFormat);
                }
                using (Pen pen = new Pen(redBrush, GetPenWidth(graphics)))
                {
                    float x1 = (float)(start - textrectangle.Width * 0.5);
                    float y1 = (float)(clashBoxTopCoord - textrectangle.Height * 2.5);
                    graphics.DrawRectangle(pen, x1, y1, textrectangle.Width, textrectangle.Height);
                }
            }
        }

        public void DrawImmoniumMarker(Graphics graphics)
        {
            if (graphics == null)
            {
                return;
            }

            // Null draw font is an indication that we don't want to draw anything.
            if (DrawFont == null)
            {
                return;
            }

            if (LinePen == null)
            {
                LinePen = Pens.Black;
            }

            if (TextBrush == null)
            {
                TextBrush = Brushes.Aqua;
            }

            IonMarkers currentIonMarkers = _first;
            // A zero-width plot range draws nothing.
            if (_plotRangeEnd - _plotRangeStart == 0)
            {
                return;
            }

            // Unlike Draw, entries before the visible start are not skipped; they are clamped to
            // the left edge.
            for (; currentIonMarkers != null && currentIonMarkers.Start < _plotRangeEnd; currentIonMarkers = currentIonMarkers.Next)
            {
                double endPointToDraw = Math.Max(_plotRangeStart, currentIonMarkers.Start);
                int markerStart = (int)(MassToPixel * (endPointToDraw - _plotRangeStart)) + RectangleRegion.Left;

                string amino = currentIonMarkers.AminoAcid;
                DrawEachImmoniumMarker(graphics, markerStart, currentIonMarkers.Start, amino);
            }
        }
    }

    public class IonMarkerList
    {
        #region Members

        private List<IonMarker> m_AllIonMarkerList;
        /// <summary>
        /// Returns a new read-only wrapper on each call, or null if nothing has been added yet.
        /// </summary>
        public ReadOnlyCollection<IonMarker> AllIonMarkerList => m_AllIonMarkerList != null ? new System.Collections.ObjectModel.ReadOnlyCollection<IonMarker>(m_AllIonMarkerList) : null;
        private Collision m_collision = null;
        private ClashBox m_clashBox = null;

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for IonMarkerList
        /// </summary>
        public IonMarkerList() { }

        public IonMarkerList(IonMarkerList markerListToCopy)
        {
            if (markerListToCopy == null)
            {
                return;
            }
            // Each IonMarker of the source list is copied, so the two lists never share markers.
            if (markerListToCopy.m_AllIonMarkerList == null)
            {
                return;
            }
            m_AllIonMarkerList = new List<IonMarker>();
            foreach (IonMarker ionMarker in markerListToCopy.m_AllIonMarkerList)
            {
                m_AllIonMarkerList.Add(ionMarker == null ? null : new IonMarker(ionMarker)
                {
                    IonName = ionMarker.IonName,
                    IsImmonium = ionMarker.IsImmonium,
                    IsZoomed = ionMarker.IsZoomed,
                    LinePen = ionMarker.LinePen,
                    TextBrush = ionMarker.TextBrush,
                    Tolerance = ionMarker.Tolerance,
                    MassToPixel = ionMarker.MassToPixel,
                    SpecRectangleRegion = ionMarker.SpecRectangleRegion
                });
            }
        }
        #endregion

        internal Collision Collision
        {
            get => m_collision;
            set => m_collision = value;
        }

        internal ClashBox ClashBox
        {
            get => m_clashBox;
            set => m_clashBox = value;
        }
        private Font font;
        public Font DrawFont
        {
            get
            {
                return this.font;
            }

            set
            {
                this.font = value;
            }
        }
        #region Methods
        public void Add(IonMarkerList markerList)
        {
            if (markerList == null)
            {
                return;
            }

            var tempArrayList = markerList.m_AllIonMarkerList;
            if (tempArrayList != null)
            {
                if (m_AllIonMarkerList == null)
                {
                    m_AllIonMarkerList = new List<IonMarker>();
                }
                foreach (IonMarker ionMarker in tempArrayList)
                {
                    // References are added, so a later Clear on either list calls ClearAll on
                    // markers that the other list also holds.
                    m_AllIonMarkerList.Add(ionMarker);
                }
            }
        }

        public void Add(IonMarker marker)
        {
            if (m_AllIonMarkerList == null)
                m_AllIonMarkerList = new List<IonMarker>();

            m_AllIonMarkerList.Add(marker);
        }

        public void DrawIonMarker(Graphics graphics, double rangeStart, double rangeEnd,
                                       Rectangle rectangleRegion, double massToPixel)
        {
            int drawPart = 0;
            if (graphics == null)
            {
                return;
            }

            if (m_AllIonMarkerList != null && m_AllIonMarkerList.Count > 0)
            {
                foreach (IonMarker ionMarker in m_AllIonMarkerList)
                {
                    Rectangle iRegion = rectangleRegion;
                    iRegion.X = rectangleRegion.Left;
                    iRegion.Width = rectangleRegion.Width;

                    var size = EnhancedStringDisplay.MeasureStringExact(graphics, Resource1.TestCharacter, this.DrawFont);
                    // Each later marker is raised by 0.8 of a text height times its index, so bars
                    // stack in rows: for a height of 15, rows start at 0, 12, 24 and so on.
                    iRegion.Y = (int)(iRegion.Y + (int)size.Height * drawPart * 0.8); // to make the text higher than arrow.

                    // Shared plot state is pushed into every marker just before it draws, so
                    // settings on a marker are overwritten here.
                    ionMarker.RectangleRegion = iRegion;
                    ionMarker.SetRange(rangeStart, rangeEnd);
                    ionMarker.DrawFont = this.DrawFont;
                    ionMarker.ClashBox = ClashBox;
                    ionMarker.Collision = Collision;
                    ionMarker.MassToPixel = massToPixel;
                    if (ionMarker.IsImmonium)
                    {
                        ionMarker.DrawImmoniumMarker(graphics);
                    }
                    else
                    {
                        ionMarker.Draw(graphics);
                    }

                    drawPart++; // Set this up so it draws subsequent ion legend bars at a higher level.
                }
            }
        }

        public void Clear()
        {
            if (m_AllIonMarkerList != null)
            {
                foreach (IonMarker ionMarker in m_AllIonMarkerList)
                {
                    // Empties each marker's gap list before dropping it, which also affects
                    // markers shared with other lists.
                    ionMarker.ClearAll();
                }
                m_AllIonMarkerList.Clear();
            }
        }

        #endregion

    }
}
