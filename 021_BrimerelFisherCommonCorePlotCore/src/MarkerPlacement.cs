using System;
using System.Linq;

using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Class to calculate where a maker box should appear and if a marker line is appropriate
    /// </summary>
    internal class MarkerPlacement
    {
        private bool _isCurrentPeakNegative;
        private bool _isShiftingRight;
        private IBox _labelPosition;
        private ILabel _labelToDraw;
        private int _markerBoxBottomY;
        private int _markerEndx;
        private int _markerEndy;
        private bool _markerHasTwoParts;
        private int _markerLeftx;
        private int _markerRightx;
        private int _markerStartx;
        private int _markerStarty;
        private int _peakMarkerGap;
        private float[] _splitPointFromTop = SplitPointFromTopA;
        private int _shiftUpStep;
        private int _splitPoint;

        /// <summary>
        /// Fractions of the way from the marker end towards the start where an elbow bends. Table B
        /// starts lower, giving shorter verticals. One entry is used per two-part attempt.
        /// </summary>
        private static readonly float[] SplitPointFromTopA = new float[] { 0.50f, 0.75f, 0.82f, 0.875f, 0.93f, 0.96f };
        private static readonly float[] SplitPointFromTopB = new float[] { 0.25f, 0.50f, 0.75f, 0.82f, 0.875f, 0.93f };

        /// <summary>
        /// Gets or sets the attributes for this placement
        /// </summary>
        public ILabelAttributes Attributes { get; set; }

        /// <summary>
        /// Gets or sets the clash box list to use for testing for clashing
        /// </summary>
        public ClashBox ClashBoxList { get; set; }

        /// <summary>
        /// Gets or sets the margin gap leeway to apply when placing a marker
        /// </summary>
        public int MarginAdjustment { get; set; }

        /// <summary>
        /// Gets or sets the margin in points to apply around a label
        /// </summary>
        public int MarginPixels { get; set; }

        /// <summary>
        /// Gets the bottom of the marker y coordinate
        /// </summary>
        public int MarkerBoxBottomY => _markerBoxBottomY;

        /// <summary>
        /// Gets or sets the gap between the peak apex and a marker line end
        /// </summary>
        public int PeakMarkerGap
        {
            get => _peakMarkerGap;
            set => _peakMarkerGap = value;
        }

        /// <summary>
        /// Gets or sets the amount that marker will be moved upwards 
        /// </summary>
        public int ShiftUpStep
        {
            get => _shiftUpStep;
            set => _shiftUpStep = value;
        }

        /// <summary>
        /// Gets or sets the trace collision instance to use for this placement
        /// </summary>
        public Collision TraceCollision { get; set; }

        /// <summary>
        /// Gets or sets whether elbows should have short verticals or message a message box position is used
        /// </summary>
        public bool ElbowsHaveShortVerticals
        {
            get => _splitPointFromTop == SplitPointFromTopB;
            set => _splitPointFromTop = value ? SplitPointFromTopB : SplitPointFromTopA;
        }

        /// <summary>
        /// Draws the marker and message box
        /// </summary>
        /// <param name="context">The context to draw on</param>
        /// <param name="linePen">The line pen to use when just drawing a line</param>
        /// <param name="lineDownPen">The line pen to use when drawing a line jumped down</param>
        /// <param name="elbowPen">The elbow pen to use when elbowing</param>
        /// <param name="elbowDownPen">The elbow pen to use when elbowing downwards</param>
        public void Draw(IPlotRender context, PlotPen linePen, PlotPen lineDownPen, PlotPen elbowPen, PlotPen elbowDownPen)
        {
            PlotPoint start;
            PlotPoint end;
            // With WPF render fixes, the points are moved off integer coordinates before drawing.
            if (context.ApplyWpfRenderFixes)
            {
                start = BufferedLine.MakeNotAnInteger(new PlotPoint(_markerStartx, _markerStarty));
                end = BufferedLine.MakeNotAnInteger(new PlotPoint(_markerEndx, _markerEndy));
            }
            else
            {
                start = new PlotPoint(_markerStartx, _markerStarty);
                end = new PlotPoint(_markerEndx, _markerEndy);
            }

            if (_markerHasTwoParts)
            {
                PlotPoint middle;
                if (context.ApplyWpfRenderFixes)
                    middle = BufferedLine.MakeNotAnInteger(new PlotPoint(_markerEndx, _splitPoint));
                else
                    middle = new PlotPoint(_markerEndx, _splitPoint);
                PlotPathFigure figure = new PlotPathFigure(start, new PlotLineSegment[]
                    {
                            new PlotLineSegment(middle, true),
                            new PlotLineSegment(end, true),
                    },
                    false,
                    false);

                PlotPathGeometry geometry = new PlotPathGeometry(new PlotPathFigure[]
                {
                        figure
                });
                // The elbow pen is used when the start lies below the end on screen (larger Y),
                // and the down pen otherwise.
                PlotPen pen = _markerStarty > _markerEndy ? elbowPen : elbowDownPen;
                context.DrawPathGeometry(null, pen, geometry);
            }
            else
            {
                // The down pen is used only for a straight line that runs downward and only when
                // one is supplied. Otherwise the ordinary line pen is used.
                if (end.Y > start.Y && lineDownPen != null)
                {
                    context.DrawLine(lineDownPen, start, end);
                }
                else
                {
                    context.DrawLine(linePen, start, end);
                }
            }
        }

        /// <summary>
        /// Initializes all members of this instance
        /// </summary>
        public void Initialize()
        {
            _markerLeftx = 0;
            _markerRightx = 0;

            _markerStartx = 0;
            _markerEndx = 0;
            _markerEndy = 0;
            _markerStarty = 0;
            _markerBoxBottomY = 0;
            _markerHasTwoParts = false;

            _splitPoint = 0;
        }

        /// <summary>
        /// Adds the current marker and message box encasing clash positions to the clash box list of this instance given constraints of top and bottom
        /// </summary>
        /// <param name="bottom">The bottom limit to restrict the message box</param>
        /// <param name="top">The top limit to restrict the message box</param>
        internal void AddMarkerClashBoxes(int bottom, int top)
        {
            // Clash boxes are added to ClashBoxList, so later labels avoid this marker.
            int smallermarkery = Math.Min(_markerStarty, _markerEndy);
            int largermarkery = Math.Max(_markerStarty, _markerEndy);
            if (_markerHasTwoParts)
            {
                // For an elbow, a 3-pixel-wide strip covers the vertical from the top of the
                // marker to the split point, and a box spans the diagonal from the split to the
                // lower end plus one.
                ClashBoxList.Add(_markerEndx - 1, _markerEndx + 1, smallermarkery - 1, _splitPoint, null);
                ClashBoxList.Add(Math.Min(_markerEndx, _markerStartx), Math.Max(_markerEndx, _markerStartx), _splitPoint, largermarkery + 1, null);
            }
            else
                UpdateClashBoxWithMarkerBox(_markerStartx, _markerStarty, _markerEndx, _markerEndy);
        }

        /// <summary>
        /// Sets up the pointer line from the label box towards the peak at centerX. It then tries
        /// vertical, side and elbow shapes until one avoids the clash boxes and the traces or all
        /// are exhausted. Returns true if the final position still clashes.
        /// </summary>
        internal bool CalculateMarkerPosition(ILabel labelToDraw, IBox labelPosition, bool isCurrentPeakNegative,
                            bool isShiftingRight, int labelOffsetFromOriginal, int centerX, bool isJumpDown, int largestValidy)
        {
            _isCurrentPeakNegative = isCurrentPeakNegative;
            _isShiftingRight = isShiftingRight;
            _labelToDraw = labelToDraw;
            _labelPosition = labelPosition;
            int labelleftendx = _labelPosition.Left;
            int labelrightendx = _labelPosition.Right;
            bool clash = false;

            _markerStartx = _labelToDraw.X;  // next line fixes the y position as it may or may not have shifted from the initial position
            _markerEndx = centerX;

            int bounding_rect_top = _labelPosition.Top;
            int bounding_rect_bottom = _labelPosition.Bottom;

            // For a negative peak the box lies below the peak, so the line starts just under the
            // box top. Otherwise it starts just above the box bottom. Each end is kept
            // PeakMarkerGap from its target.
            if (_isCurrentPeakNegative)
            {
                _markerStarty = bounding_rect_top + _peakMarkerGap;
                _markerEndy = bounding_rect_top + _shiftUpStep - _peakMarkerGap;
            }
            else
            {
                _markerEndy = bounding_rect_bottom - _shiftUpStep + _peakMarkerGap;
                _markerStarty = bounding_rect_bottom - _peakMarkerGap;
            }

            _markerBoxBottomY = _markerEndy;

            OrderMarkerCoordinates();

            // further work not needed if the shifting up did not happen or if not shifted far and no joining line asked for.
            // cannot move up if max shift is zero
            if (Attributes.JoiningLine || labelOffsetFromOriginal != 0 || (bounding_rect_bottom != largestValidy && Attributes.MaxShift != 0))
            {

                if (_labelToDraw.AboveGraph)
                    _markerStarty = largestValidy - _peakMarkerGap;
                else
                {
                    _markerStarty = _labelToDraw.Y;
                    if (_isCurrentPeakNegative)
                        _markerStarty += _peakMarkerGap;
                    else
                        _markerStarty -= _peakMarkerGap;
                }

                bool verticalMarkerPermitted = Attributes.VerticalPointerLinePermitted;
                bool sideMarkerPermitted = false;
                bool elbowPermitted = Attributes.ElbowMarkersPermitted;
                // A jumped-down label only allows a side marker.
                if (isJumpDown)                                                       // due to apparent line jumping or labeloffset
                {
                    verticalMarkerPermitted = false;
                    sideMarkerPermitted = true;
                    elbowPermitted = false;
                    CalculateJumpedDownMarkerLine(largestValidy, labelleftendx, labelrightendx, bounding_rect_bottom, bounding_rect_top);
                }

                // A line longer than twice MaxShift ends the search early and reports a clash. For
                // example, with MaxShift 20, a 41-pixel line is rejected.
                if (Math.Abs(_markerEndy - _markerStarty) > Attributes.MaxShift <<1)
                    return true;

                // Shapes that are not permitted are marked as already tried, so the search never
                // chooses them.
                MarkerAttempt markerAttempt = new MarkerAttempt
                    {
                        VerticalMarkerTried = !verticalMarkerPermitted,
                        SideMarkerTried = !sideMarkerPermitted,
                        TwoPartMarkerTried = !elbowPermitted
                    };

                _markerHasTwoParts = false;

                do
                {
                    // The first pass tests the position as set. Each later pass moves to the next
                    // untried shape and stops with the clash when none remains.
                    if (clash && !TryAnotherPosition(bounding_rect_bottom, centerX, largestValidy, bounding_rect_top, markerAttempt))
                        return clash;

                    // carry on testing the current marker and message box with suitable tests
                    if (Attributes.TestClashBox)
                    {
                        bool verticalSectionFailed = false;
                        clash = TestAgainstBoxes(ref verticalSectionFailed);
                        // If the elbow's vertical hits a box while the start is below the end,
                        // further elbow split points are abandoned.
                        if (verticalSectionFailed && _markerStarty > _markerEndy)
                            markerAttempt.TwoPartMarkerTried = true;

                    }
                    if (Attributes.TestCollision && !clash)
                        clash = TestMarkerForTraceCollision();
                }
                while (clash && !markerAttempt.AllTried); // have to stop when tried every possibility
            }
            return clash;
        }

        /// <summary>
        /// Replaces the elbow with a horizontal line at largestValidy less the gap, clamped inside
        /// the label box. It runs from the label X to the box edge nearest that X.
        /// </summary>
        private void CalculateJumpedDownMarkerLine(int largestValidy, int labelleftendx, int labelrightendx, 
            int bounding_rect_bottom, int bounding_rect_top)
        {
            // use a straight line (or slanted line) to replace the elbow
            _markerEndy = _markerStarty = largestValidy - _peakMarkerGap;
            // ensure the horizontal end piece is in bounds on the x-axis
            if (_markerEndy > bounding_rect_bottom)
                _markerEndy = bounding_rect_bottom;
            if (_markerEndy < bounding_rect_top)
                _markerEndy = bounding_rect_top;


            // rearrange so line is drawn right to left and horizontal and not above the message box.
            if (_isShiftingRight)
            {
                _markerStartx = _markerLeftx = _labelToDraw.X;
                _markerEndx = _markerRightx = labelleftendx;
            }
            else
            {
                _markerStartx = _markerRightx = _labelToDraw.X;
                _markerEndx = _markerLeftx = labelrightendx;
            }
        }

        private void OrderMarkerCoordinates()
        {
            if (_markerStartx < _markerEndx)
            {
                _markerLeftx = _markerStartx;
                _markerRightx = _markerEndx;
            }
            else
            {
                _markerLeftx = _markerEndx;
                _markerRightx = _markerStartx;
            }

        }

        private bool SelectNextTwoPartMarker(int bottom, int horizontalCentre, MarkerAttempt markerAttempt)
        {
            // A marker already at the peak centre has no horizontal run, so no elbow can be
            // formed.
            if (_markerStartx == horizontalCentre)       // cannot do two-part
            {
                markerAttempt.TwoPartMarkerTried = true;
                return true;
            }

            // Attempts are capped by both the table length and ElbowMarkerShapes.
            // TwoPartMarkerTried becomes true on the final attempt, while that shape is still used
            // this time.
            int maxSplitPointTries = Math.Min(_splitPointFromTop.Length - 1, Attributes.ElbowMarkerShapes - 1);
            markerAttempt.TwoPartMarkerTried = markerAttempt.TwoPartMarkerAttempt >= maxSplitPointTries;
            _markerHasTwoParts = true;
            _markerEndx = horizontalCentre;
            _markerEndy = bottom - _shiftUpStep + _peakMarkerGap;
            {
                float fmarkery = _splitPointFromTop[markerAttempt.TwoPartMarkerAttempt];
                // Interpolates between end and start Y. With end 100, start 200 and fraction 0.75,
                // the split lands at 175.
                _splitPoint = (int)(_markerEndy * (1.0 - fmarkery) + _markerStarty * fmarkery);
            }

            markerAttempt.TwoPartMarkerAttempt += 1;
            return false;
        }
  
        private bool TestAgainstBoxes(ref bool verticalSectionFailed)
        {
            bool clash = false;
            if (_markerHasTwoParts)                                                       //2 part line may clash with the _message box or itself
            {
                verticalSectionFailed = ClashBoxList.TestLine(_markerEndx, _splitPoint, _markerEndx, _markerEndy);
                if (verticalSectionFailed)
                    return true;

                // ProtectElbowDiagonal is a percentage. At 100 or more the whole diagonal is
                // tested. Below that, only the part from that percentage of the way along to the
                // split is tested. For example, 40 skips the first 40% near the start.
                if (Attributes.ProtectElbowDiagonal >= 100)
                    clash = ClashBoxList.TestLine(_markerStartx, _markerStarty, _markerEndx, _splitPoint);
                else if (Attributes.ProtectElbowDiagonal > 0)                              // check out diagonal wasn't too close
                {
                    int upper, lower;
                    upper = Attributes.ProtectElbowDiagonal;
                    lower = 100 - upper;
                    int ximprovedStart = (_markerStartx * lower + _markerEndx * upper) / 100;
                    int yimprovedStart = (_markerStarty * lower + _splitPoint * upper) / 100;
                    clash = ClashBoxList.TestLine(ximprovedStart, yimprovedStart, _markerEndx, _splitPoint);
                }
            }
            else
                clash = ClashBoxList.TestLine(_markerStartx, _markerStarty, _markerEndx, _markerEndy);       // simple straight line
            return clash;
        }

        private bool TestMarkerForTraceCollision()
        {
            bool clash;
            // An elbow is tested as diagonal, vertical and a horizontal bar of ±MarginPixels at
            // the split.
            if (_markerHasTwoParts)
            {
                clash = TraceCollision.Collides(_markerStartx, _markerStarty, _markerEndx, _splitPoint);

                if (!clash)                                                                         // and both vertical bits
                {
                    clash = TraceCollision.Collides(_markerEndx, _splitPoint, _markerEndx, _markerEndy);

                    if (!clash)
                    {
                        clash = TraceCollision.Collides(_markerEndx - MarginPixels, _splitPoint, _markerEndx + MarginPixels, _splitPoint);
                    }
                }
            }
            else
            {
                int midy = (_markerStarty + _markerEndy) / 2;                                        //mid point vertically
                // A line at least 2 pixels wide is tested as a segment. A near-vertical one is
                // tested as a band widened by VerticalMarkerMargin on each side.
                if (_markerRightx > _markerLeftx + 1)
                {
                    clash = TraceCollision.Collides(_markerStartx, _markerStarty, _markerEndx, _markerEndy, _isCurrentPeakNegative);
                }
                else
                {
                    int horizop = Attributes.VerticalMarkerMargin;
                    // last parameter is attempt to do the vertical margin differently
                    clash = TraceCollision.Collides(_markerLeftx - Attributes.VerticalMarkerMargin, _markerRightx + horizop, midy, _isCurrentPeakNegative);
                }
            }
            return clash;
        }

        /// <summary>
        /// Moves to the next untried shape in the order vertical, side, elbow. Returns false when
        /// nothing is left to try.
        /// </summary>
        private bool TryAnotherPosition(int bottom, int horizontalCentre, int largestValidY, int top, MarkerAttempt markerAttempt)
        {
            _markerHasTwoParts = false;                                             // unless set otherwise

            if (markerAttempt.VerticalMarkerTried)                                          // already tried vertical
            {
                bool notdone = true;
                if (!markerAttempt.SideMarkerTried)                                         // can try a side marker
                {
                    markerAttempt.SideMarkerTried = true;
                    notdone = TrySideMarker(bottom, largestValidY, top);
                }

                if (notdone)                                                            // if not using sidemarker or sidemarker failed
                {
                    if (markerAttempt.TwoPartMarkerTried)               
                        return false;

                    if (SelectNextTwoPartMarker(bottom, horizontalCentre, markerAttempt))
                        return false;
                }
            }
            else
            {
                markerAttempt.VerticalMarkerTried = true;
                if (!TryVerticalMarker(bottom, largestValidY))
                    return TryAnotherPosition(bottom, horizontalCentre, largestValidY, top, markerAttempt);
            }

            return true;
        }

        /// <summary>
        /// Places a horizontal line at largestValidY plus MarginAdjustment, clamped to the box.
        /// Returns true when the short stretch beside the label hits a trace.
        /// </summary>
        private bool TrySideMarker(int bottom, int largestValidY, int top)
        {
            _markerEndy = _markerStarty = largestValidY + MarginAdjustment;
            if (_markerEndy > bottom)
                _markerEndy = bottom;
            if (_markerEndy < top)
            {
                _markerEndy = top;
                // If the line had to be lifted to the box top, it becomes an elbow only when the
                // run exceeds 30 pixels and the lift 15. The split then lies a quarter of the way
                // from the end towards the start.
                if (this.Attributes.ElbowMarkersPermitted && Math.Abs(_markerEndx - _markerStartx) > 30 && (top - _markerStarty) > 15)
                {
                    _markerHasTwoParts = true;
                    _splitPoint = (3 * _markerEndy + _markerStarty) / 4;
                }
            }

            if (_isShiftingRight)
            {
                if (this.Attributes.TestCollision && TraceCollision.Collides(_labelToDraw.X + 1, _labelToDraw.X +MarginPixels, _markerEndy, _isCurrentPeakNegative))
                    return true;
                
                _markerStartx = _markerLeftx = _labelToDraw.X +MarginPixels;
                _markerEndx = _markerRightx = _labelPosition.Left;
                // The start never passes the box edge, which keeps the line at least 1 pixel long.
                if (_markerStartx > _markerEndx)  // plot without hitting message box?
                    _markerStartx = _markerLeftx = _markerEndx-1;       // if it hits the message its invisible
            }
            else  // is shifting left
            {
                if (Attributes.TestCollision && TraceCollision.Collides(_labelToDraw.X - MarginPixels, _labelToDraw.X -1, _markerEndy, _isCurrentPeakNegative))
                    return true;
                
                _markerStartx = _markerRightx = _labelToDraw.X - MarginPixels;
                _markerEndx = _markerLeftx = _labelPosition.Right;
                if (_markerEndx > _markerStartx)
                    _markerStartx = _markerRightx = _markerEndx+1;
            }
            
            return false;
        }

        private bool TryVerticalMarker(int bottom, int largestValidY)
        {
            // A vertical line is only possible when the label X lies within the label box's
            // horizontal extent.
            bool success = _labelToDraw.X >= _labelPosition.Left && _labelToDraw.X <= _labelPosition.Right;
            if (success)
            {
                _markerEndx = _markerRightx = _labelToDraw.X;
                _markerStartx = _markerLeftx = _labelToDraw.X;
                _markerStarty = largestValidY - _peakMarkerGap;
                _markerEndy = bottom;
            }
            return success;
        }

        /// <summary>
        /// Adds the marker line's bounding rectangle as one clash box.
        /// </summary>
        private void UpdateClashBoxWithMarkerBox(int xstart, int ystart, int xend, int yend)
        {
            int lptx, lpty;
            lptx = (xstart < xend) ? xstart : xend;
            lpty = (ystart < yend) ? ystart : yend;
            ClashBoxList.Add(lptx, lptx + Math.Abs(xstart - xend), lpty, lpty + Math.Abs(ystart - yend), null);
        }

        // Keeps track of what methods have been used to try and achieve a non-clashing message box position
        class MarkerAttempt
        {
            public bool AllTried => VerticalMarkerTried && SideMarkerTried && TwoPartMarkerTried;

            public bool SideMarkerTried { get; set; }

            public int TwoPartMarkerAttempt { get; set; }

            public bool TwoPartMarkerTried { get; set; }

            public bool VerticalMarkerTried { get; set; }
        }
    }
}
