using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    // Uses the text in a label, sets text size and also alignment.
    // The plot is drawn first, then the labels should be estimated in the order of importance
    // then the labels should be rendered.

    // Here is the order in which the labels are prepared and drawn.
    // 	Estimate the size of the boxes for the text
    // 	Check which labels are 'above the graph' these are put on the higher trace in the stack of plots
    // 	Calculate the peaks of the traces
    // 	If the labels are 'above the graph' calculate the position.
    // 	Work out the rest of the positions until something is found that fits
    // 	Measure the text and draw it. (can't be done earlier, don't know the size that's used)
    //
    // This class uses the Collision object to determine where there is space for a label.
    // 	In some cases the label is 'AboveTheGraph' this means that the label should start at a higher Y coordinate.
    internal class RenderLabel
    {
        #region fields

        /// <summary>
        /// Holds the label being placed; every helper reads this field, so only one label can be
        /// processed at a time per instance.
        /// </summary>
        private PeakLabel _labelToDraw = new PeakLabel();
        private int _maxPixels;
        private int _markerStartX;
        private int _markerEndX;
        private int _markerStartY;
        private int _markerEndY;
        private int _yFromMarkerAtBoxBottom;
        private int _markerLeftX;
        private int _xMarkerRight;
        private int _labelOffset;
        private bool _markerHasTwoParts;
        private int _splitPoint;
        private int _xLeft;
        private int _xRight;
        private int _boxesBeforeLabel;
        private int _boxCollisionMargin;
        private int _boxHeight;
        private int _boxWidth;

        private bool _shifting;
        private bool _isShiftingRight;
        private bool[] _rejected;
        private int _rejectStartPixel;

        private class QualitySettings
        {
            public CompositingMode CompositingMode { get; set; }
            public CompositingQuality CompositingQuality { get; set; }
            public SmoothingMode SmoothingMode { get; set; }
        }

        private class MarkerAttempt
        {
            public bool AllTried => VerticalMarkerTried && SideMarkerTried && TwoPartMarkerTried;
            public bool VerticalMarkerTried { get; set; }
            public bool SideMarkerTried { get; set; }
            public bool TwoPartMarkerTried { get; set; }
            public int TwoPartMarkerAttempt { get; set; }
        }
		#endregion

		#region Properties
		private Graphics GraphicsSurface { get; set; }

        // Gets or sets the pixels that need to be added around the text for better aesthetic affect.
        public int MarginPixels { get; set; }

        public int MarginAdjustment { get; set; }

        // Size of one character, for estimating text size at run time (faster than measuring each time).
        public SizeF SingleChar { get; set; }

        // Pixels to shift label when left/right
        public int LeftRightLabelShiftStep { get; set; }

        // Pixels to shift label up/down
        public int UpDownLabelShiftStep { get; set; }

        // Property DrawFlaggedOnly - defines whether to draw flagged labels or not in a multipage method.
        public bool DrawFlaggedOnly { get; set; }

        public int XStartPoint { get; set; }
        public int XEndPoint { get; set; }

        // string that is treated as the splitter for formula splitting.
        private string SplitAt { get; set; }
        private Font SmallFont { get; set; }

        // Stepping to get above collision of a single trace plot has different values for x and y.
        public int ShiftUpStep { get; set; }

        // Size of gap from marker to end that shows peak of trace.
        public int PeakMarkerGap { get; set; }

        // Test only, just return value, used to see whether a label will fit before drawing.
        public bool TestOnly { get; set; }
        private StringFormat StringFormat { get; set; }

        // Used to draw a center line so that the labels' text is not really centered on the plot, but can
        // be adjusted to the left or right.
        public int PeakCentreAdjust { get; set; }

        // Used only for the demo.
        public int LabelsDrawn { get; set; }
        private Brush TextBrush { get; set; }
        private Pen LinePen { get; set; }

        // The trace or plot that is being andled
        public int TraceNumber { get; set; }
        public int MaxShift { get; set; }

        // Determines from a adjusted property in the caller whether to draw the 'marker'.
        public bool JoiningLine { get; set; }
        private Collision TraceCollision { get; set; }
        public Rectangle RectangleRegion { get; set; }

        //Rotate labels
        public bool Rotate { get; set; }
        private Font DrawFont { get; set; }
        private ClashBox ClashBoxList { get; set; }
        public bool Boxed { get; set; }

        // How much to increase line height for formulas (eg for subscripts)
        public double FormulaExtraHeight { get; set; }

        // How much to reduce total line height for small text
        public double SmallTextReduceHeight { get; set; }

        // Force labels inside graph. This prevents more labels than will fit from being drawn.
        public bool ForceInGraph { get; set; }

        // Whether below the peak apex is a valid place to be for a label.
        public bool AllowLabelsBelowPeakApex { get; set; }

        // Tests whether the label clashes with the collision, implying there is already something underneath
        // the tests that the label is actually underneath the peak somewhere.
        public bool TestCollision { get; set; }

        // Tests any clash boxes and makes sure that none of them overlap the current label drawing position.
        // This prevents reserved text.
        public bool TestClashBox { get; set; }

        // Whether to do line smoothing on all the things that get drawn with this Class.
        public bool SmoothJoiningLine { get; set; }

        // Allows connection of elbow shapes from the peak to the label. In the great majority of cases this is
        // undesirable.
        public bool ElbowMarkersPermitted { get; set; }

        // Shift labels this number of pixels horizontally
        public int LabelShiftStep { get; set; }
        #endregion

        public RenderLabel(Graphics graphics, string splitAt, Font smallFont, StringFormat stringFormat, Brush textBrush, Pen pen, Collision collision, Font drawFont, ClashBox clashBox)
        {
            GraphicsSurface = graphics;
            SplitAt = splitAt;
            SmallFont = smallFont;
            StringFormat = stringFormat;
            TextBrush = textBrush;
            LinePen = pen;
            TraceCollision = collision;
            DrawFont = drawFont;
            ClashBoxList = clashBox;
        }

        public void DrawLabel(PeakLabel label)
        {
            _labelToDraw = label;

            // Labels belonging to another trace are ignored by this renderer.
            if (TraceNumber != _labelToDraw.Trace)
            {
                return;
            }

            // In flagged-only mode, labels already marked drawable are skipped. Otherwise the flag
            // is cleared and recomputed below.
            if (DrawFlaggedOnly)
            {
                if (_labelToDraw.CanDraw)
                {
                    return;
                }
            }
            else
            {
                _labelToDraw.CanDraw = false;
            }

            var shifting = MaxShift != 0;

            if (JoiningLine || shifting)
            {
                //collision might not be important when it's just labels
                if (ShouldAbandonLabel())
                {
                    return;
                }
            }

            var rotateThisLabel = Rotate || (DrawFont != null && _labelToDraw.Rotated);

            int xInitial, xCentre, yCentre;

            // A 1x1 box makes the first position call yield only the anchor point; real sizes are
            // not known until after measuring.
            _boxWidth = 1;
            _boxHeight = 1;
            // Initialize the label position based on the label's own positioning, without worrying about graph boundaries
            // yes, this initial position is actually only giving the size of the boundin box around the text and the alignment of that position
            // relative to the x and y values. For instance if we have TextAlign = 'right' and 'BottomY', then
            // the text will be drawn to the left and up of the x, y coordinates.
            var initialPosition = InitializeLabelPosition(out xInitial, out yCentre);
            if (initialPosition == null)
            {
                return;
            }

            // xInitial is only set for CentreX anchoring; other anchors leave it at -1, which maps
            // outside the reject list.
            if (RejectedNear(xInitial))
            {
                return;
            }
            //CalculateBoundingBox measures strings based on the graphics context so we have to supply a graics context.

            bool hasFormula, hasSmallText;
            var lineSizes = CalculateBoundingBox(SplitAt, rotateThisLabel, out _maxPixels, out hasFormula, out hasSmallText);
            // Measuring fails on a missing font, no lines, or zero-width text. The spot is then
            // remembered as rejected.
            if (_boxHeight <= 0 || _boxWidth <= 0 || lineSizes == null)
            {
                RejectedAt(xInitial);
                return;
            }

            //repeat in initialize label position, to get size set, IS NECESSARY.
            initialPosition = InitializeLabelPosition(out xCentre, out yCentre);
            if (initialPosition == null)
            {
                RejectedAt(xInitial);
                return;
            }

            var yBottom = initialPosition.Bottom;
            var yTop = initialPosition.Top;

            int yHighest = 0;
            var yLargestValid = yBottom;

            if (_labelToDraw.AboveGraph && TraceCollision != null)
            {
                CalculateLabelPositionForAboveGraph(initialPosition, ref yBottom, ref yTop, shifting, ref yHighest, ref yLargestValid);
            }

            _boxCollisionMargin = 0;

            if (Boxed || _labelToDraw.Boxed)
            {
                if (GraphicsSurface.PageUnit == GraphicsUnit.Pixel)
                {
                    // Box margin scales with DPI: 96 dpi gives 2 pixels, 120 dpi gives 3, and
                    // never less than 1.
                    _boxCollisionMargin = Math.Max(1, (int)(GraphicsSurface.DpiX / 40));
                }
                else
                {
                    _boxCollisionMargin = 2;
                }
            }

            // true means no position fit within the shift limits.
            if (CalculateLabelPosition(initialPosition, ref yBottom, ref yTop, ref xCentre, yHighest, yLargestValid))
            {
                RejectedAt(xInitial);
                return;
            }

            // The label is only marked drawable after a place was found. In flagged-only mode the
            // flag is left unchanged.
            if (!DrawFlaggedOnly)
            {
                _labelToDraw.CanDraw = true;
            }

            // Space is reserved even in TestOnly mode, so later labels in a trial run avoid this
            // one.
            AddMarkerClashBoxes(yBottom, yTop);

            if (TestOnly)
            {
                return;
            }

            DrawLabelText(_maxPixels, yBottom, yTop, xCentre, PeakCentreAdjust, SplitAt, hasFormula, rotateThisLabel, lineSizes);

            if (_labelToDraw.Boxed || Boxed)
            {
                DrawBox(yBottom, yTop);
            }

            DrawPointer(yBottom, yTop, yLargestValid);
        }

        public void CreateRejectList(Collision collision)
        {
            if (collision == null)
            {
                return;
            }

            var left = collision.Left;
            var right = collision.Right;
            _rejectStartPixel = left;
            // Inclusive range: Left 100 and Right 499 give 400 entries, one per pixel column.
            var lim = (right - left + 1);

            _rejected = new bool[lim];
        }

        private void RejectedAt(int xCentre)
        {
            if (_rejected == null || _rejected.Length == 0)
            {
                return;
            }

            var pos = xCentre - _rejectStartPixel;
            if (pos < 0 || pos >= _rejected.Length)
            {
                return;
            }

            // Positions outside the collision span, or before CreateRejectList is called, are
            // silently not recorded.
            _rejected[pos] = true;
        }

        private bool RejectedNear(int xCentre)
        {
            if (_rejected == null || _rejected.Length == 0)
            {
                return false;
            }

            var pos = xCentre - _rejectStartPixel;
            // Any rejection within 10 pixels either side blocks the label. For a start pixel of
            // 100 and x 105, indexes 0 to 15 are checked.
            var p1 = pos - 10;
            if (p1 < 0)
            {
                p1 = 0;
            }

            var p2 = pos + 10;
            if (p2 > _rejected.Length - 1)
            {
                p2 = _rejected.Length - 1;
            }

            for (var p = p1; p <= p2; ++p)
            {
                if (_rejected[p])
                {
                    return true;
                }
            }

            return false;
        }

        private void AddMarkerClashBoxes(int yBottom, int yTop)
        {
            //this box is to make sure that nothing else is drawn within the text.
            _boxesBeforeLabel = ClashBoxList.Boxes.Count;
            ClashBoxList.Add(_xLeft - MarginAdjustment, _xRight + MarginAdjustment, yTop - MarginAdjustment, yBottom + MarginAdjustment, _labelToDraw.ClientData);

            var yStart = Math.Min(_markerStartY, _markerEndY);
            var yEnd = Math.Max(_markerStartY, _markerEndY);

            //prevents the marker line as well as the text below from being drawn.
            if (_markerHasTwoParts)
            {
                // An elbow marker reserves its upright part as a 2-pixel column and its slanted
                // part as a box between the split point and the far end.
                ClashBoxList.Add(_markerEndX - 1, _markerEndX + 1, yStart - 1, _splitPoint, null);
                ClashBoxList.Add(Math.Min(_markerEndX, _markerStartX), Math.Max(_markerEndX, _markerStartX), _splitPoint, yEnd + 1, null);
            }
            else
            {
                // A straight marker reserves its bounding box, padded by 1 pixel.
                ClashBoxList.Add(_markerLeftX - 1, _xMarkerRight + 1, yStart - 1, yEnd + 1, null);
            }
        }

        // Used for multipage drawing. In a single page with many labels this ideally will not happen at all.
        // but if not a huge penalty if it happens.
        private bool ShouldAbandonLabel()
        {
            var abandon = false;

            if (TraceCollision == null)
            {
                // With no collision data the label must lie strictly inside the region
                // horizontally. Otherwise the XStartPoint..XEndPoint range is inclusive.
                if (_labelToDraw.X <= RectangleRegion.Left || _labelToDraw.X >= RectangleRegion.Right || _labelToDraw.Y < RectangleRegion.Top || _labelToDraw.Y > RectangleRegion.Bottom)
                {
                    //completely ignores x,y if out of rectangle region
                    abandon = true;
                }
            }
            else
            {
                if (_labelToDraw.X < XStartPoint || _labelToDraw.X > XEndPoint || _labelToDraw.Y < RectangleRegion.Top || _labelToDraw.Y > RectangleRegion.Bottom)
                {
                    abandon = true;
                }
            }

            return abandon;
        }

        private Size[] CalculateBoundingBox(string splitAtString, bool rotateThisLabel, out int maxPixels, out bool hasFormula, out bool hasSmallText)
        {
            //set to these to trigger user to set to more reasonable values
            _boxWidth = -1;
            _boxHeight = -1;

            var yHeight = 0;
            hasFormula = false;
            hasSmallText = false;
            maxPixels = -1;

            if (DrawFont == null || _labelToDraw == null)
            {
                return null;
            }

            var lineSizes = new Size[_labelToDraw.Lines];
            int i;

            for (i = 0; i < _labelToDraw.Lines; i++)
            {
                SizeF stringSize;

                if (_labelToDraw.Formula != null && _labelToDraw.Formula[i])
                {
                    hasFormula = true;
                    stringSize = GetLinePixelsForFormula(i, splitAtString, lineSizes);
                }
                else if (_labelToDraw.SmallText != null && _labelToDraw.SmallText[i])
                {
                    hasSmallText = true;
                    stringSize = GetLinePixelsForSmallText(i, splitAtString, lineSizes);
                }
                else
                {
                    stringSize = EnhancedStringDisplay.MeasureStringExact(GraphicsSurface, _labelToDraw.LineList[i], DrawFont);
                    // Rounds to the nearest pixel: 12.5 becomes 13 and 12.4 becomes 12.
                    lineSizes[i] = new Size((int)(stringSize.Width + 0.5), (int)(stringSize.Height + 0.5));
                }

                yHeight += lineSizes[i].Height;
                if (stringSize.Width > maxPixels)
                {
                    maxPixels = (int)stringSize.Width;
                }
            }

            // With no lines or zero width, the box stays at -1 and the caller rejects the label.
            if (i == 0 || maxPixels == 0)
            {
                return lineSizes;
            }

            _boxWidth = maxPixels + MarginPixels;
            _boxHeight = yHeight + MarginPixels;

            // Rotated text runs vertically, so width and height are swapped.
            if (rotateThisLabel)
            {
                var temp = _boxWidth;
                _boxWidth = _boxHeight;
                _boxHeight = temp;
            }

            // the extra is to prevent collisions in single trace plots which have no y compensation.
            _boxHeight++;
            _boxWidth++;

            return lineSizes;
        }

        private SizeF GetLinePixelsForSmallText(int lineIndex, string splitAtString, Size[] lineSizes)
        {
            var stringSize = EnhancedStringDisplay.MeasureStringExact(GraphicsSurface, _labelToDraw.LineList[lineIndex], DrawFont);

            var enhancedStringDisplay = new EnhancedStringDisplay(_labelToDraw.LineList[lineIndex], splitAtString, GraphicsSurface, 0, 0, 0, false, false, 0, false, false, true, SmallFont, false)
            {
                StringFont = DrawFont
            };

            // Width comes from the formatted string length, not the plain measurement, because
            // split parts use a smaller font.
            stringSize.Width = (float)enhancedStringDisplay.GetStringLength(_labelToDraw.LineList[lineIndex]);
            var stringSz = stringSize;
            // Height 20 with SmallTextReduceHeight 0.2 gives a line height of 16. Only the stored
            // size shrinks; the returned size keeps full height.
            stringSz.Height -= (int)(stringSize.Height * SmallTextReduceHeight);
            lineSizes[lineIndex] = new Size((int)(stringSz.Width + 0.5), (int)(stringSz.Height + 0.5));
            return stringSize;
        }

        //extra space for formulas
        private SizeF GetLinePixelsForFormula(int lineIndex, string splitAtString, Size[] lineSizes)
        {
            var stringSize = EnhancedStringDisplay.MeasureStringExact(GraphicsSurface, _labelToDraw.LineList[lineIndex], DrawFont);

            var enhancedStringDisplay = new EnhancedStringDisplay(_labelToDraw.LineList[lineIndex], splitAtString, GraphicsSurface, 0, 0, 0, false, false, 0, false, false, true, SmallFont, false)
            {
                StringFont = DrawFont
            };

            stringSize.Width = (float)enhancedStringDisplay.GetStringLength(_labelToDraw.LineList[lineIndex]);
            var stringSz = stringSize;
            // Height 20 with FormulaExtraHeight 0.25 gives 25, leaving room for subscripts.
            stringSz.Height += (int)(stringSize.Height * FormulaExtraHeight);
            lineSizes[lineIndex] = new Size((int)(stringSz.Width + 0.5), (int)(stringSz.Height + 0.5));
            return stringSize;
        }

        private LabelPosition InitializeLabelPosition(out int xCentre, out int yCentre)
        {
            var initialPosition = new LabelPosition
            {
                Left = -1,
                Right = -1,
                Bottom = -1,
                Top = -1
            };

            yCentre = -1;
            xCentre = -1;

            switch (_labelToDraw.XAnchor)
            {
                case TextLabel.XAnchor.LeftX:
                    initialPosition.Left = _labelToDraw.X;
                    initialPosition.Right = initialPosition.Left + _boxWidth;
                    break;
                case TextLabel.XAnchor.CentreX:
                    xCentre = _labelToDraw.X;
                    initialPosition.Left = xCentre - (_boxWidth / 2);
                    initialPosition.Right = initialPosition.Left + _boxWidth;
                    break;
                case TextLabel.XAnchor.RightX:
                    initialPosition.Right = _labelToDraw.X;
                    initialPosition.Left = initialPosition.Right - _boxWidth;
                    break;
            }

            switch (_labelToDraw.YAnchor)
            {
                case TextLabel.YAnchor.TopY:
                    initialPosition.Top = _labelToDraw.Y;
                    initialPosition.Bottom = initialPosition.Top + _boxHeight;
                    break;
                case TextLabel.YAnchor.CentreY:
                    yCentre = _labelToDraw.Y;
                    initialPosition.Top = yCentre - (_boxHeight / 2);
                    initialPosition.Bottom = initialPosition.Top + _boxHeight;
                    break;
                case TextLabel.YAnchor.BottomY:
                    initialPosition.Bottom = _labelToDraw.Y;
                    initialPosition.Top = initialPosition.Bottom - _boxHeight;
                    break;
            }

            var useThisPosition = true;
            // Only anchors already inside the region are pulled in. A false result from the fit
            // discards the label.
            if (ForceInGraph)
            {
                if (RectangleRegion.Contains(_labelToDraw.X, _labelToDraw.Y))
                {
                    useThisPosition = initialPosition.PutLabelBoxInGraph(RectangleRegion);
                }
            }

            if (useThisPosition)
            {
                return initialPosition;
            }

            return null;
        }

        private void CalculateLabelPositionForAboveGraph(LabelPosition _initialPosition, ref int yBottom, ref int yTop, bool shifting, ref int yHighest,
            ref int yLargestValid)
        {
            _xLeft = 0;
            _xRight = 0;
            // Trace height at the peak column alone; later used as the marker start and as a limit
            // for yBottom.
            yLargestValid = TraceCollision.Above(_labelToDraw.X, _labelToDraw.X);

            var ytemp = TraceCollision.Above(_initialPosition.Left, _initialPosition.Right);
            _labelOffset = 0;
            var goingLeftClockwise = true;

            // Screen y grows downward, so the smallest y seen is the highest trace point and the
            // largest is the lowest.
            yHighest = ytemp;

            if (shifting)
            {
                var more = true;
                do
                {
                    // Sweeps offsets 0, step, up to MaxShift, then -step down to -MaxShift,
                    // sampling the trace under each box position.
                    _xLeft = _initialPosition.Left + _labelOffset; //as defined this time
                    _xRight = _initialPosition.Right + _labelOffset; //as defined this time

                    var y1 = TraceCollision.Above(_xLeft, _xRight);
                    if (y1 > ytemp)
                    {
                        ytemp = y1;
                    }

                    if (y1 < yHighest)
                    {
                        yHighest = y1;
                    }

                    if (goingLeftClockwise)
                    {
                        if (_labelOffset < MaxShift)
                        {
                            _labelOffset += LeftRightLabelShiftStep; //shift right
                        }
                        else
                        {
                            _labelOffset = -LeftRightLabelShiftStep;
                            goingLeftClockwise = false;
                        }
                    }
                    else
                    {
                        if (_labelOffset > -MaxShift)
                        {
                            _labelOffset -= LeftRightLabelShiftStep; // shift left
                        }
                        else
                        {
                            more = false;
                        }
                    }
                } while (more);
            }

            // Takes the higher of the two positions (smaller y), so the box never starts below the
            // peak apex.
            yBottom = Math.Min(yLargestValid, ytemp);

            yTop = yBottom - _boxHeight;
        }

        private bool CalculateLabelPosition(LabelPosition initialPosition, ref int yBottom, ref int yTop, ref int xCentre, int yHighest,
            int yLargestValid)
        {
            _markerStartX = 0;
            _markerEndX = 0;
            _markerLeftX = 0;
            _xMarkerRight = 0;
            _markerEndY = 0;
            _markerStartY = 0;
            _yFromMarkerAtBoxBottom = 0;

            var jumpUp = false;
            var jumpDownStart = false;

            var maxHighest = RectangleRegion.Top;
            // Limits how far upward the label may climb. With MaxShift 40 the safety distance is
            // 60, so from yBottom 300 the label never goes above y 240, or above the region top if
            // that is lower.
            var safety = (int)(MaxShift * 1.5);
            if (yBottom - safety > maxHighest)
            {
                maxHighest = yBottom - safety;
            }

            //find a suitable place for the end of the label.
            if (_labelToDraw.AboveGraph)
            {
                //this is to cover the case where the textAlign is set to the middle for x, and there is a large item above it.
                //the label will be a long way above the trace then.
                var ytemp2 = yLargestValid - safety;
                // For above-graph labels the limit is taken from the peak apex instead, so a tall
                // neighbour cannot push the label far above its own peak.
                maxHighest = Math.Max(maxHighest, ytemp2);

                //put label in default position, on y but move along in x until found space.
                jumpUp = yBottom != yHighest;
                // Jumping down is only considered when the label starts at the highest point and
                // labels below the apex are allowed.
                jumpDownStart = !jumpUp ? AllowLabelsBelowPeakApex : false;
                //then make jump down to look here. If it does not work shift up as normal
            }

            _labelOffset = 0;
            _markerHasTwoParts = false;
            // A return value of true from the placement helpers means "clashed / no place found",
            // not success.
            _splitPoint = 0;

            // The first pass sweeps only half of MaxShift. With MaxShift 40 and step 5, offsets go
            // 0 to 20 rightward, then -5 to -20 leftward.
            var labelMaxShift = MaxShift / 2;
            var labelOffsetReset = 0;

            var pointsPicked = TryLabelShiftPattern(initialPosition, yHighest, ref yBottom, jumpUp, ref yTop,
                out xCentre, yLargestValid, jumpDownStart, maxHighest, labelOffsetReset, labelMaxShift);

            // if two tries for small was not enough, try again with more bottom allowed
            if (pointsPicked)
            {
                // The second pass widens to the full MaxShift. The leftward sweep starts past the
                // half already tried: -25 down to -40 for MaxShift 40 and step 5.
                labelMaxShift = MaxShift;
                labelOffsetReset = MaxShift / 2;

                pointsPicked = TryLabelShiftPattern(initialPosition, yHighest, ref yBottom, jumpUp, ref yTop,
                    out xCentre, yLargestValid, jumpDownStart, maxHighest, labelOffsetReset, labelMaxShift);
            }

            return pointsPicked;
        }

        private bool TryLabelShiftPattern(LabelPosition _initialPosition, int yHighest, ref int yBottom, bool jumpUp,
            ref int yTop, out int xCentre, int yLargestValid,
            bool jumpDownStart, int maxLabelJumpUp, int labelOffsetReset,
            int labelMaxShift)
        {
            var xLimitLeft = RectangleRegion.Left;
            var xLimitRight = RectangleRegion.Right;
            var yLimitTop = RectangleRegion.Top;
            var yLimitBottom = RectangleRegion.Bottom;

            _isShiftingRight = true;
            _shifting = true;
            var jumpDown = false;

            bool pointsPicked;

            do
            {
                _xLeft = _initialPosition.Left + _labelOffset; //as defined this time
                _xRight = _initialPosition.Right + _labelOffset; //as defined this time
                xCentre = (_xLeft + _xRight) / 2;

                // Any part of the box outside the plot region counts as a clash before trace or
                // box tests run.
                pointsPicked = _xLeft < xLimitLeft || _xRight > xLimitRight || yTop < yLimitTop || yBottom > yLimitBottom;

                if (TestCollision)
                {
                    if (!pointsPicked)
                    {
                        // The box is widened by the box margin, so an outline drawn around the
                        // text also clears the trace.
                        pointsPicked = TraceCollision.Collides(_xLeft - _boxCollisionMargin, _xRight + _boxCollisionMargin, yBottom);
                    }
                }

                if (TestClashBox)
                {
                    if (!pointsPicked)
                    {
                        pointsPicked = ClashBoxList.Test(_xLeft - MarginAdjustment, _xRight + MarginAdjustment, yTop - MarginAdjustment, yBottom + MarginAdjustment);
                    }
                }

                if (!pointsPicked)
                {
                    pointsPicked = CalculateMarkerPosition(yBottom, yTop, xCentre, jumpDown, yLargestValid);
                }

                if (pointsPicked)
                {
                    TryNextShift(_initialPosition, ref yBottom, ref yTop, yHighest, ref jumpUp, ref jumpDown, ref jumpDownStart, maxLabelJumpUp, labelOffsetReset, labelMaxShift);
                }
            } while (pointsPicked && _shifting);

            return pointsPicked;
        }

        private void TryNextShift(LabelPosition initialPosition, ref int yBottom, ref int yTop,
            int yHighest, ref bool jumpUp, ref bool jumpDown,
            ref bool jumpDownStart, int maxLabelJumpUp,
            int labelOffsetReset, int labelMaxShift)
        {
            if (_isShiftingRight)
            {
                if (_labelOffset < labelMaxShift) //check that label does not cross maximum length when shifting right
                {
                    _labelOffset += LeftRightLabelShiftStep;
                }
                else
                {
                    // Reversing direction jumps past the offsets already covered by
                    // labelOffsetReset, then continues leftward.
                    _labelOffset = -LeftRightLabelShiftStep - labelOffsetReset;
                    _isShiftingRight = false;
                }

                return;
            }

            if (_labelOffset > -labelMaxShift)
            {
                _labelOffset -= LeftRightLabelShiftStep;
                return;
            }

            // Once the leftward sweep is exhausted, the label restarts from its initial bottom and
            // begins stepping downward.
            if (jumpDownStart)
            {
                jumpDown = true;
                jumpDownStart = false;
                //reset to common start
                yBottom = initialPosition.Bottom;
            }

            if (jumpUp)
            {
                // Each upward step restarts the horizontal sweep at the new height. Reaching the
                // limit ends upward jumps and may arm the downward search.
                yBottom = yBottom - UpDownLabelShiftStep;
                if (yBottom <= maxLabelJumpUp)
                {
                    yBottom = maxLabelJumpUp;
                    jumpUp = false;
                    jumpDownStart = AllowLabelsBelowPeakApex;
                }

                yTop = yBottom - _boxHeight;
                _labelOffset = labelOffsetReset;
                _isShiftingRight = true;
            }

            if (jumpDown)
            {
                yBottom = yBottom + UpDownLabelShiftStep;
                // Going past the plot bottom ends the downward search and puts the label back at
                // the highest trace point.
                if (yBottom >= RectangleRegion.Bottom) // allow it to go to end of chart if it has to
                {
                    yBottom = yHighest;
                    jumpDown = false;
                }

                yTop = yBottom - _boxHeight;
                _labelOffset = labelOffsetReset;
                _isShiftingRight = true;
            }

            // If no vertical jump re-armed a rightward sweep, the search stops here with the label
            // still clashing.
            _shifting = _isShiftingRight; // complete full circle if not found anything.
        }

        private void DrawLabelText(int maxPixels, int yBottom, int yTop, int xCentre, int peakCenterAdjustValue, string splitAtString, bool hasFormula,
            bool isLabelRotated, Size[] lineSizes)
        {
            if (!isLabelRotated)
            {
                // set String format (these don't have to be changed, default)
                switch (_labelToDraw.TextAlign)
                {
                    case TextLabel.TextAlign.AlignLeft:
                        StringFormat.Alignment = StringAlignment.Near;
                        StringFormat.LineAlignment = StringAlignment.Far;
                        break;
                    case TextLabel.TextAlign.AlignCentre:
                        StringFormat.Alignment = StringAlignment.Center;
                        StringFormat.LineAlignment = StringAlignment.Far;
                        break;
                    case TextLabel.TextAlign.AlignRight:
                        StringFormat.Alignment = StringAlignment.Far;
                        StringFormat.LineAlignment = StringAlignment.Far;
                        break;
                }
            }

            for (var i = 0; i < _labelToDraw.Lines; i++)
            {
                var xLine = 0;
                int yLine;

                if (isLabelRotated)
                {
                    // Rotated lines are spread around the centre. With 3 lines and a character
                    // height of 12, the offsets are -12, 0 and +12.
                    xLine = (int)(xCentre + peakCenterAdjustValue - ((_labelToDraw.Lines - 1) * SingleChar.Height / 2) + (i * SingleChar.Height));
                    yLine = yBottom;
                    //must Measure the width of the text
                    var size = EnhancedStringDisplay.MeasureStringExact(GraphicsSurface, _labelToDraw.LineList[i], DrawFont);

                    switch (_labelToDraw.TextAlign)
                    {
                        case TextLabel.TextAlign.AlignLeft:
                            break;
                        case TextLabel.TextAlign.AlignCentre:
                            // For rotated text, y runs along the text, so alignment moves the
                            // start up by the width difference.
                            yLine -= (int)((maxPixels - size.Width) / 2);
                            break;
                        case TextLabel.TextAlign.AlignRight:
                            yLine -= (int)(maxPixels - size.Width); //move full width left
                            break;
                    }
                }
                else
                {
                    //work out from the bottom of the label the line that is to be drawn on
                    var numExtraPixelsToMove = 0;

                    // Lines are stacked upward from the box bottom by summing the heights of the
                    // lines below.
                    for (var j = i + 1; j < _labelToDraw.Lines; j++)
                    {
                        numExtraPixelsToMove += lineSizes[j].Height;
                    }

                    yLine = yBottom - numExtraPixelsToMove - MarginAdjustment;

                    // if its a formula, need to leave some more room for raised characters
                    if (hasFormula && _labelToDraw.Formula[i])
                    {
                        // Raises formula lines. With a character width of 9 and FormulaExtraHeight
                        // 0.4, the line moves up by 3 pixels.
                        yLine -= (int)((SingleChar.Width * FormulaExtraHeight) / 1.2);
                    }

                    switch (_labelToDraw.TextAlign)
                    {
                        case TextLabel.TextAlign.AlignLeft:
                            xLine = xCentre - (maxPixels / 2);
                            StringFormat.Alignment = StringAlignment.Near;
                            break;
                        case TextLabel.TextAlign.AlignCentre:
                            xLine = xCentre - (maxPixels / 2);
                            StringFormat.Alignment = StringAlignment.Center;
                            break;
                        case TextLabel.TextAlign.AlignRight:
                            xLine = xCentre - (maxPixels / 2);
                            StringFormat.Alignment = StringAlignment.Far;
                            break;
                    }
                }

                DrawLabelTextLine(maxPixels, yTop, xCentre, splitAtString, isLabelRotated, i, xLine, yLine);
            }
        }

        private void DrawLabelTextLine(int maxPixels, int yTop, int xCentre, string sSplitAt, bool isLabelRotated,
            int lineIndex, int xLine, int yLine)
        {
            var hasFormula = _labelToDraw.Formula != null && _labelToDraw.Formula[lineIndex];
            var hasSmallText = _labelToDraw.SmallText != null && _labelToDraw.SmallText[lineIndex];

            if (hasFormula || hasSmallText)
            {
                DrawSpecialFormatText(lineIndex, isLabelRotated, xLine, yLine, xCentre, maxPixels, sSplitAt);
                return;
            }

            DrawStandardFormatText(lineIndex, isLabelRotated, xLine, yLine, yTop);
        }

        private void DrawStandardFormatText(int lineIndex, bool isLabelRotated, int xLine, int yLine, int yTop)
        {
            RectangleF rect;

            switch (_labelToDraw.TextAlign)
            {
                case TextLabel.TextAlign.AlignLeft:
                    // Clip rectangles are wider than the box, so DrawString does not wrap or
                    // truncate text measured slightly differently.
                    rect = new RectangleF(xLine, yTop, (_xRight - _xLeft + 100), (yLine - yTop + 1));
                    break;
                case TextLabel.TextAlign.AlignCentre:
                    rect = new RectangleF(_xLeft - 50, yTop, (_xRight - _xLeft + 50 + 50), (yLine - yTop + 1));
                    break;
                case TextLabel.TextAlign.AlignRight:
                    rect = new RectangleF(xLine, yTop, (_xRight - _xLeft + 5), (yLine - yTop + 1));
                    break;
                default: // should not happen
                    rect = new RectangleF(xLine, yTop, (_xRight - _xLeft + 100), (yLine - yTop + 1));
                    break;
            }

            if (isLabelRotated)
            {
                // Rotating by 270 degrees draws the text upward from the translated point.
                // ResetTransform clears any transform on the surface, not just this one.
                GraphicsSurface.TranslateTransform((float)(xLine - (SingleChar.Width * 3.0 / 4.0)), yLine);
                GraphicsSurface.RotateTransform(270);
                GraphicsSurface.DrawString(_labelToDraw.LineList[lineIndex], DrawFont, TextBrush, 0, 0, StringFormat);
                GraphicsSurface.ResetTransform();
                LabelsDrawn++;
                return;
            }

            LabelsDrawn++;
            GraphicsSurface.DrawString(_labelToDraw.LineList[lineIndex], DrawFont, TextBrush, rect, StringFormat);
        }

        private void DrawSpecialFormatText(int lineIndex, bool isLabelRotated, int xLine, int yLine,
            int xCentre, int maxPixels, string sSplitAt)
        {
            int xStart, yStart;

            if (isLabelRotated)
            {
                xStart = xLine - (int)(SingleChar.Width * 3.0 / 4.0);
                yStart = yLine;
            }
            else
            {
                xStart = xCentre - (maxPixels / 2);
                yStart = yLine;
            }

            var enhancedStringDisplay = new EnhancedStringDisplay(_labelToDraw.LineList[lineIndex], sSplitAt, GraphicsSurface, maxPixels,
                    (int)SingleChar.Height, 1, true, false, 0,
                    _labelToDraw.TextAlign == TextLabel.TextAlign.AlignCentre, isLabelRotated, true, SmallFont, true)
            {
                Xstart = xStart,
                Ystart = yStart,
                StringFont = DrawFont,
            };

            enhancedStringDisplay.Display(_labelToDraw.LineList[lineIndex], TextBrush);
        }

        private void DrawBox(int yBottom, int yTop)
        {
            var left = _xLeft + 1;
            var right = _xRight - 1;
            // With shifting enabled, a boxed label's bottom edge follows the marker end, keeping
            // the marker's cross line inside the box.
            var bottom = MaxShift == 0 ? yBottom : _yFromMarkerAtBoxBottom;

            GraphicsSurface.DrawLine(LinePen, left, yTop, right, yTop);
            GraphicsSurface.DrawLine(LinePen, right, yTop, right, bottom);
            GraphicsSurface.DrawLine(LinePen, right, bottom, left, bottom);
            GraphicsSurface.DrawLine(LinePen, left, bottom, left, yTop);
        }

        private void DrawPointer(int yBottom, int yTop, int yLargestValid)
        {
            var hasPointerLine = _labelToDraw.HasPointerLine;

            // When a marker is drawn, the label's own pointer line is suppressed, so only one
            // connector appears.
            if (JoiningLine || _labelOffset != 0 || (MaxShift != 0 && yBottom != yLargestValid))
            {
                if (hasPointerLine)
                {
                    hasPointerLine = false;
                }

                var oldQuality = SetQuality();

                if (_markerHasTwoParts)
                {
                    GraphicsSurface.DrawLine(LinePen, _markerStartX, _markerStartY, _markerEndX, _splitPoint);
                    GraphicsSurface.DrawLine(LinePen, _markerEndX, _splitPoint, _markerEndX, _markerEndY);
                }
                else
                {
                    GraphicsSurface.DrawLine(LinePen, _markerStartX, _markerStartY, _markerEndX, _markerEndY);
                }

                //this turns the quality back to the normal setting in the graphics context
                RestoreQuality(oldQuality);
            }

            if (!hasPointerLine)
            {
                return;
            }

            var xMin = Math.Min(_labelToDraw.X, _labelToDraw.XEnd);
            var xMax = Math.Max(_labelToDraw.X, _labelToDraw.XEnd);
            var yMin = Math.Min(_labelToDraw.Y, _labelToDraw.YEnd);
            var yMax = Math.Max(_labelToDraw.Y, _labelToDraw.YEnd);

            // The trace is only queried when TestCollision is set, so it is not touched when
            // collision testing is off.
            var abandonLine = TestCollision && TraceCollision.Collides(xMin, xMax, yMax);

            if (TestClashBox)
            {
                if (!abandonLine)
                {
                    // The line's bounding rectangle is tested against the boxes stored before the
                    // label's own box and marker boxes.
                    var earlierBoxes = new ClashBox();
                    earlierBoxes.Boxes.AddRange(ClashBoxList.Boxes.GetRange(0, _boxesBeforeLabel));
                    abandonLine = earlierBoxes.Test(xMin, xMax, yMin, yMax);
                }
            }

            if (abandonLine)
            {
                return;
            }

            GraphicsSurface.DrawLine(LinePen, _labelToDraw.X, _labelToDraw.Y, _labelToDraw.XEnd, _labelToDraw.YEnd);
            // The drawn pointer reserves its bounding box so later labels avoid it.
            ClashBoxList.Add(xMin, xMax, yMin, yMax, null);
        }

        private void RestoreQuality(QualitySettings qualitySettings)
        {
            // Settings are only written back when SetQuality changed them.
            if (!SmoothJoiningLine)
            {
                return;
            }

            GraphicsSurface.CompositingMode = qualitySettings.CompositingMode;
            GraphicsSurface.CompositingQuality = qualitySettings.CompositingQuality;
            GraphicsSurface.SmoothingMode = qualitySettings.SmoothingMode;
        }

        /// <summary>
        /// Captures the current settings before any change, so RestoreQuality can put them back.
        /// </summary>
        private QualitySettings SetQuality()
        {
            var currentQuality = new QualitySettings
            {
                CompositingMode = GraphicsSurface.CompositingMode,
                CompositingQuality = GraphicsSurface.CompositingQuality,
                SmoothingMode = GraphicsSurface.SmoothingMode
            };

            if (SmoothJoiningLine)
            {
                GraphicsSurface.CompositingMode = CompositingMode.SourceOver;
                GraphicsSurface.CompositingQuality = CompositingQuality.HighQuality;
                GraphicsSurface.SmoothingMode = SmoothingMode.AntiAlias;
            }

            return currentQuality;
        }

        private bool CalculateMarkerPosition(int yBottom, int yTop, int xCentre, bool isJumpDown, int yLargestValid)
        {
            var pointsPicked = false;
            //start from exact point of peak.
            _markerStartX = _labelToDraw.X;
            _markerStartY = yBottom - PeakMarkerGap;

            //then join to bottom of box (slightly above bottom, to reduce chance of collision)
            _markerEndX = xCentre;
            // The end sits ShiftUpStep above the box bottom, adjusted by the peak gap, to reduce
            // the chance of clipping the text.
            _markerEndY = yBottom - ShiftUpStep + PeakMarkerGap;

            //_yFromMarkerAtBoxBottom used for case in which feature is boxed, to ensure that cross line is still inside the box.
            _yFromMarkerAtBoxBottom = _markerEndY;

            // Left and right bounds are needed by the clash-box reservation and by the
            // narrow-marker test.
            OrderMarkerCoordinates();

            // The same condition decides in DrawPointer whether a marker is drawn. A marker is
            // only needed when the label has moved off its anchor.
            if (JoiningLine || _labelOffset != 0 || (yBottom != yLargestValid && MaxShift != 0))
            {
                if (_labelToDraw.AboveGraph)
                {
                    _markerStartY = yLargestValid;
                }
                else
                {
                    _markerStartY = _labelToDraw.Y; //uses actual Y coordinate value for measurement.
                }

                _markerStartY -= PeakMarkerGap; // move it to PeakMarkerGap pixels away from the trace

                var isClockwiseMarker = true;
                var sideMarkerPermitted = false;
                var twoPartPermitted = ElbowMarkersPermitted;

                // After the downward jump the label sits beside the peak. A vertical marker would
                // repeat the upward case, so only the horizontal side marker is offered.
                if (isJumpDown)
                {
                    //can't try straight up (clockwise) and straight down, means code would be identicle
                    isClockwiseMarker = false;
                    sideMarkerPermitted = true;
                    twoPartPermitted = false;
                    _markerEndY = _markerStartY = yLargestValid - PeakMarkerGap;
                    if (_markerEndY > yBottom)
                    {
                        _markerEndY = yBottom;
                    }

                    if (_markerEndY < yTop)
                    {
                        _markerEndY = yTop;
                    }

                    // The side marker runs from the peak to the label edge facing it: the left
                    // edge when the sweep is moving right, otherwise the right edge.
                    if (_isShiftingRight)
                    {
                        _markerStartX = _markerLeftX = _labelToDraw.X;
                        _markerEndX = _xMarkerRight = _xLeft;
                    }
                    else
                    {
                        _markerStartX = _markerLeftX = _xRight;
                        _markerEndX = _xMarkerRight = _labelToDraw.X;
                    }
                }

                // A marker spanning more than twice MaxShift vertically rejects this position
                // outright. With MaxShift 40, a drop of 81 pixels fails.
                if (Math.Abs(_markerEndY - _markerStartY) > MaxShift * 2)
                {
                    return true;
                }

                // The flags start inverted: a shape that is not permitted counts as already tried,
                // so AllTried can become true without ever building it.
                var markerAttempt = new MarkerAttempt()
                {
                    VerticalMarkerTried = !isClockwiseMarker,
                    SideMarkerTried = !sideMarkerPermitted,
                    TwoPartMarkerTried = !twoPartPermitted
                };

                _markerHasTwoParts = false;
                do
                {
                    // The first pass tests the marker built above. Later passes run only after a
                    // clash and switch to the next shape, in the order vertical, side, then
                    // two-part.
                    if (pointsPicked && !TryAnotherPosition(yBottom, xCentre, yLargestValid, yTop, markerAttempt))
                    {
                        break;
                    }

                    pointsPicked = false;
                    if (TestClashBox)
                    {
                        pointsPicked = TestAgainstBoxes();
                    }

                    if (TestCollision)
                    {
                        if (!pointsPicked)
                        {
                            pointsPicked = TestMarkerForTraceCollision();
                        }
                    }
                } while (pointsPicked && !markerAttempt.AllTried);
            }

            return pointsPicked;
        }

        private bool TryAnotherPosition(int yBottom, int xCentre, int yLargestValid, int yTop, MarkerAttempt markerAttempt)
        {
            if (markerAttempt.VerticalMarkerTried)
            {
                // not initially. No boxclash by definition
                if (markerAttempt.SideMarkerTried)
                {
                    if (markerAttempt.TwoPartMarkerTried)
                    {
                        return false;
                    }

                    // Two-part attempts are numbered 0 to 5. Once attempt 5 has been set up, the
                    // shape is marked tried, so the surrounding loop stops after testing it.
                    if (markerAttempt.TwoPartMarkerAttempt >= 5)
                    {
                        markerAttempt.TwoPartMarkerTried = true;
                    }

                    _markerHasTwoParts = true;
                    _markerEndX = xCentre;
                    _markerEndY = yBottom - ShiftUpStep + PeakMarkerGap;
                    TryNextTwoPartMarkerPosition(xCentre, markerAttempt.TwoPartMarkerAttempt);
                    markerAttempt.TwoPartMarkerAttempt++;
                }
                else
                {
                    markerAttempt.SideMarkerTried = true;
                    TrySideMarker(yBottom, yLargestValid, yTop);
                }
            }
            else
            {
                markerAttempt.VerticalMarkerTried = true;
                if (!TryVerticalMarker(yBottom, yLargestValid))
                {
                    return TryAnotherPosition(yBottom, xCentre, yLargestValid, yTop, markerAttempt);
                }
            }

            return true;
        }

        private void OrderMarkerCoordinates()
        {
            if (_markerStartX < _markerEndX)
            {
                _markerLeftX = _markerStartX;
                _xMarkerRight = _markerEndX;
            }
            else
            {
                _markerLeftX = _markerEndX;
                _xMarkerRight = _markerStartX;
            }
        }

        private bool TestMarkerForTraceCollision()
        {
            bool pointsPicked;
            if (_markerHasTwoParts)
            {
                // Only the slanted part of an elbow is tested against the trace.
                pointsPicked = TraceCollision.Collides(_markerStartX, _markerStartY, _markerEndX, _splitPoint);
            }
            else
            {
                // A marker that is at most one pixel wide is tested as a horizontal band at its
                // mid-height, widened by LabelShiftStep on each side, instead of as a line.
                var avgYTop = (_markerStartY + _markerEndY) / 2;
                if (_xMarkerRight > _markerLeftX + 1)
                {
                    pointsPicked = TraceCollision.Collides(_markerStartX, _markerStartY, _markerEndX, _markerEndY);
                }
                else
                {
                    pointsPicked = TraceCollision.Collides(_markerLeftX - LabelShiftStep, _xMarkerRight + LabelShiftStep, avgYTop);
                }
            }

            return pointsPicked;
        }

        private void TrySideMarker(int yBottom, int yLargestValid, int yTop)
        {
            _markerEndY = _markerStartY = yLargestValid + MarginAdjustment;
            if (_markerEndY > yBottom)
            {
                _markerEndY = yBottom;
            }

            if (_markerEndY < yTop)
            {
                _markerEndY = yTop;
            }

            if (_isShiftingRight)
            {
                _markerStartX = _markerLeftX = _labelToDraw.X + MarginPixels;
                _markerEndX = _xMarkerRight = _xLeft;
                // Keeps the start strictly left of the end, so the side marker never has zero or
                // negative length.
                if (_markerStartX > _markerEndX)
                {
                    _markerStartX = _markerLeftX = _markerEndX - 1;
                }
            }
            else
            {
                _markerStartX = _markerLeftX = _xRight;
                _markerEndX = _xMarkerRight = _labelToDraw.X - MarginPixels;
            }

            // Same rule for the leftward case. The end is put one pixel right of the start.
            if (_markerStartX > _markerEndX)
            {
                _markerEndX = _xMarkerRight = _markerStartX + 1;
            }
        }

        private bool TryVerticalMarker(int yBottom, int yLargestValid)
        {
            // A vertical marker is only possible when the peak x lies within the label's
            // horizontal span.
            var pointsPicked = _labelToDraw.X >= _xLeft && _labelToDraw.X <= _xRight;

            if (pointsPicked)
            {
                _markerEndX = _xMarkerRight = _labelToDraw.X; //vertical line
                _markerStartX = _markerLeftX = _labelToDraw.X; //vertical line
                _markerStartY = yLargestValid - PeakMarkerGap;
                _markerEndY = yBottom;
            }

            return pointsPicked;
        }

        private bool TestAgainstBoxes()
        {
            bool pointsPicked;
            if (_markerHasTwoParts)
            {
                // The elbow is tested as two segments: the upright part first, then the slanted
                // part from the peak.
                pointsPicked = ClashBoxList.TestLine(_markerEndX, _splitPoint, _markerEndX, _markerEndY);
                if (!pointsPicked)
                {
                    pointsPicked = ClashBoxList.TestLine(_markerStartX, _markerStartY, _markerEndX, _splitPoint);
                }
            }
            else
            {
                pointsPicked = ClashBoxList.TestLine(_markerStartX, _markerStartY, _markerEndX, _markerEndY);
            }

            return pointsPicked;
        }

        private void TryNextTwoPartMarkerPosition(int xCentre, int twoPartMarkerAttempt)
        {
            switch (twoPartMarkerAttempt)
            {
                default:
                    // Split-point heights move from the midpoint toward the marker start as the
                    // attempt number grows. With start y 200 and end y 100 the attempts give 150,
                    // 175, 187, 191, 175 and 180 (integer division).
                    _splitPoint = (_markerEndY + _markerStartY) / 2;
                    break;
                case 1:
                    _splitPoint = (_markerEndY + (3 * _markerStartY)) / 4;
                    break;
                case 2:
                    _splitPoint = (_markerEndY + (7 * _markerStartY)) / 8;
                    break;
                case 3:
                    _splitPoint = (_markerEndY + (11 * _markerStartY)) / 12;
                    break;
                case 4:
                    _splitPoint = (_markerEndY + (_markerStartY * 3)) / 4;
                    break;
                // The last attempt also pulls the horizontal end halfway toward the label centre,
                // so the elbow's upright part sits between the peak side and the centre.
                case 5:
                    if (_isShiftingRight)
                    {
                        _markerEndX = (xCentre + _markerLeftX) / 2;
                    }
                    else
                    {
                        _markerEndX = (xCentre + _xMarkerRight) / 2;
                    }

                    _splitPoint = (_markerEndY + (4 * _markerStartY)) / 5;
                    break;
            }
        }
    }
}
