using System;
using System.Drawing;
using System.Linq;
using BrimerelFisher.CommonCore.Data.Interfaces;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.PeakDetect;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;



namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// This code draws a label (text with a box and a pointer) such that it overlays a trace.
    /// This will find a good position vertically and horizontally to put the label.
    /// </summary>
    public class RenderLabel : ILabelRenderData
    {
        #region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		public RenderLabel()
		{
        }
        #endregion


        #region Fields
        /// <summary>
        /// Minimum horizontal shift step in pixels. InitializeAdjustments applies the same floor of
        /// 3.
        /// </summary>
        private const int LabelShiftStep = 3;
        /// <summary>
        /// Minimum vertical shift step in pixels. InitializeAdjustments applies the same floor of
        /// 5.
        /// </summary>
        private const int LabelShiftStepUp = 5;
        /// <summary>
        /// Indexed by centre x minus _rejectStartPixel. Stays null until CreateRejectList runs, and
        /// every lookup treats null as "nothing recorded".
        /// </summary>
        private bool[] _accepted;
        private int _boxCollisionMargin;
        private int _boxHeight;
        private int _boxWidth;
        private LabelPosition _initialPosition;
        private bool _isCurrentPeakNegative;
        private bool _isShiftingRight;
        private int _labelOffsetFromOriginal;
        private ILabel _labelToDraw;
        private int _left;
        private int _leftRightLabelShiftStep;
        private int _peakMarkerGap;
        /// <summary>
        /// Same indexing and lifetime as _accepted. A true entry makes RejectedNear refuse any
        /// label centred within 10 pixels of it.
        /// </summary>
        private bool[] _rejected;
        private int _rejectStartPixel;
        private int _right;
        private bool _shifting;
        private int _shiftUpStep;
        private int _verticalLabelShiftStep;
        /// <summary>
        /// Lowest unshifted label bottom found by CalculateLabelPositionForAboveGraph. The upward
        /// search in TryNextShift snaps to this value once, instead of stepping past it.
        /// </summary>
        private int _unshiftedBottom;
        #endregion


        #region Properties
        /// <summary>
        /// If this property is set to a value less than the maximum intensity of the
        /// trace being labeled, the label is suppressed.
        /// </summary>
        public double AbsoluteThreshold { get; set; }

        /// <summary>
        /// Gets or sets the attributes that tell how to decide the location of the label
        /// and pointer to it. See <see cref="ILabelAttributes"/>
        /// </summary>
        public ILabelAttributes Attributes { get; set; }

        /// <summary>
        /// Gets or sets the attributes that describe how to draw the rectangle around a label.
        /// The label may be drawn with or without an rectangle regardless of this pen.
        /// </summary>
        public PlotPen BoxPen { get; set; }

        /// <summary>
        /// Gets or sets the object that keeps track of running information about prior labels
        /// so that we know where the next label should go.
        /// </summary>
        public ClashBox ClashBoxList { get; set; }

        /// <summary>
        /// Gets or sets the current object that knows about drawing lines and text.
        /// See <see cref="IPlotRender"/>.
        /// </summary>
        public IPlotRender Context { get; set; }

        /// <summary>
        /// If we are planning to draw the label we let the caller know by setting this
        /// property to true. If DrawFlaggedOnly is true we will on draw the label if
        /// the can draw property is true.
        /// </summary>
        public bool DrawFlaggedOnly { get; set; }

        /// <summary>
        /// Gets or sets the font to be used to draw the label
        /// </summary>
        public PlotFont DrawFont { get; set; }

        /// <summary>
        /// Gets or sets the pen to be used to draw a line going up de-elbowed - if it needs to
        /// stretch back to the original data.
        /// </summary>
        public PlotPen ElbowDownPen { get; set; }

        /// <summary>
        /// Gets or sets the pen to be used to draw a line going back to the original data
        /// after the line was floated down to clear the label.
        /// </summary>
        public PlotPen ElbowPen { get; set; }

        /// <summary>
        /// If this is true in combination with the elbow pen lines, the pointers always have
        /// some length before changing size - e.g. we don't look for the exact vertical
        /// position to end - this has the effect of reducing risk of collisions.
        /// </summary>
        public bool ElbowsHaveShortVerticals { get; set; }

        /// <summary>
        /// Gets or sets the object that knows how to draw a label of a specific type - e.g.
        /// a single line of text or a chunk of text formatted to fit into a box of given width.
        /// </summary>
        public IRenderLabel LabelRenderer { get; set; } 

        /// <summary>
        /// Gets or sets the pen to be used to draw a line that goes back from slightly
        /// different size to the original data.
        /// </summary>
        public PlotPen LineDownPen { get; set; }
       
        /// <summary>
        /// Gets or sets the pen to be used to draw a line.
        /// </summary>
        public PlotPen LinePen { get; set; }

        /// <summary>
        /// A margin adjustment for line drawing - half of the margin.
        /// </summary>
        public int MarginAdjustment
        {
            get;
            private set;
        }

        /// <summary>
        /// A margin in pixel from the attribute margin value.
        /// </summary>
        public int MarginPixels
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by Initialize to one third of the single character height.
        /// </summary>
        public int PeakCenterAdjust
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the region of the graph. This is the clipping area. Some of this region
        /// may be left blank for the axes - e.g. we don't want to allow the label to intrude
        /// into the area of the axes.
        /// </summary>
        public PlotRectangle RectangleRegion { get; set; }

        /// <summary>
        /// Set this to true to have all text rotated 90 degrees, if the label does not already
        /// have the rotation flag set.
        /// </summary>
        public bool Rotate { get; set; }

        /// <summary>
        /// Do not draw anything - but record the clash boxes.
        /// </summary>
        public bool TestOnly { get; set; }

        /// <summary>
        /// Gets or sets the destination object that keeps track of where things cannot be
        /// drawn without overleaping the trace. 
        /// </summary>
        public Collision TraceCollision { get; set; }

        /// <summary>
        /// Gets or sets the number of the trace that this label are being placed on.
        /// If a label is encountered for another trace is will be ignored.
        /// </summary>
        public int TraceNumber { get; set; }

        /// <summary>
        /// If the label must go above the graph, this specifies the x pixel at the right end of the graph, if it differs from the rectangle.
        /// </summary>
        public int XEndPoint { get; set; }

        /// <summary>
        /// If the label must go above the graph, this specifies the x pixel at the left end of the graph, if it differs from the rectangle.
        /// </summary>
        public int XStartPoint { get; set; }
        #endregion

        #region Methods - public

        /// <summary>
        /// This method is used to get the number of pixels to use in calculations
        /// dealing with padding around labels that are boxed or placed above the traces.
        /// </summary>
        /// <param name="context">Reference to the display context</param>
        /// <param name="font">Font being used to determine the margin</param>
        /// <param name="margin">Racio of font height to the size of a margin</param>
        /// <returns></returns>
        public static int MarginInPixels(IPlotRender context, PlotFont font, double margin)
        {
            int result = 0;
            if (context != null)
            {
                // A capital O is measured unrotated so the margin scales with the font's character
                // width.
                PlotSize stringSize = TextRotate.MeasureRotatedString(context, "O", font, 0, new PlotStringFormat());

                int adjustment;
                // Only the pixel margin is returned. No line thickness is passed, so the pen-width
                // widening used by Initialize is not applied here.
                InitializeMargins(out result, out adjustment, margin, (float)stringSize.Width);
            }
            return result;

        }
      
        /// <summary>
        /// For good performance we need a list of pixels that we have tried
        /// and failed to find a place to put a label on. For negative peaks this list stores the
        /// peak high. For positive peaks it stores the peak base.
        /// If we have failed it is unlikely that we will have useful success with the same pixel.
        /// We still try all the positions again because there are several that were not tried and could work.
        /// </summary>
        /// <param name="collision"></param>
        public void CreateRejectList(Collision collision)
        {
            if (collision != null)
            {
                // The arrays cover every pixel from Left to Right inclusive. For example, Left 100
                // and Right 199 give 100 entries, and centre x 150 maps to index 50.
                int leftX = collision.Left;
                int rightX = collision.Right;
                _rejectStartPixel = leftX;
                int count = rightX - leftX + 1;
                // Recreating the arrays clears every earlier accept and reject record. Call this
                // once per pass over a trace, before the DrawLabel calls for that trace.
                _rejected = new bool[count];
                _accepted = new bool[count];
            }
        }


        /// <summary>
        /// This look at a label, and a set of properties and draws a label at the best
        /// position that it can find that will not collide with something else.
        /// </summary>
        /// <param name="label">The label to draw</param>
        /// <returns>
        /// Returns a bounding box that indicates the actually area drawn
        /// </returns>
        public BoundingBox DrawLabel(ILabel label)
        {
            // Only labels whose Trace matches TraceNumber are handled. Others return null without
            // touching CanDraw.
            if (TraceNumber != label.Trace)//If not this trace then skip
            {
            return null;
            }

            // With DrawFlaggedOnly set, a label already marked CanDraw is skipped. In the other
            // mode CanDraw is cleared first, so it ends true only when a position is accepted
            // below.
            if (DrawFlaggedOnly)
            {
                if (label.CanDraw) // The label is already flagged to draw no need to recalculate this.
                {
                return null;
                }
            }
            else
            {
                label.CanDraw = false; // Initialize to not draw it
            }

            _labelToDraw = label;

            // MaxShift 0 means the label is tried only near its anchor, with no sideways search.
            bool shifting = Attributes.MaxShift != 0;

            // The off-graph test runs only when a pointer or a shift could reach the label.
            // Without either, a label outside the region still goes through placement.
            if ((Attributes.JoiningLine || shifting) && ShouldAbandonLabel()) 
            {
                return null;
            }

            // The box is sized 1 by 1 here so the first InitializeLabelPosition call yields only
            // the anchor centre and the reject check. The real size is only known after measuring
            // the text further down.
            _boxWidth = 1;
            _boxHeight = 1;

            int labelCentreX;
            int peakX;
            bool rotate;
            PlotSize size;
            int margin;
            int highest;
            int bottom;
            int top;
            int larger;
            MarkerPlacement markerPlacement;
            bool collided;
            BoundingBox box;
            int labelHeight;


            // This first call fills peakX. Because the box is 1 pixel wide, peakX is about the
            // anchor x. That value is the key used for every accept and reject record of this
            // label.
            _initialPosition = InitializeLabelPosition(out peakX, out labelHeight);

            if (_initialPosition == null)
            {
            return null;
            }

            // By default only one label is accepted per centre pixel. A second label whose anchor
            // lands on an accepted pixel is dropped before any measuring.
            if (!Attributes.PermitMultipleLabelsAtSamePixel && PreviouslyAcceptedAt(peakX)) 
                return null;

            // The threshold is checked after the cheap pixel tests, so labels already known to be
            // unplaceable skip it.
            if (!label.PassesThreshold(AbsoluteThreshold))  
            {
                return null;
            }

            // For negative peaks the collision tests use the box top instead of the bottom, and
            // InitializeLabelPosition hangs the box below the anchor.
            _isCurrentPeakNegative = label.HasNegatives;

            rotate = Rotate || _labelToDraw.Rotated;
            // The renderer reads properties of this object, including the label being drawn, so
            // _labelToDraw must already be set.
            size = LabelRenderer.CalculateBoundingBox(this, rotate);

            // For example, a MarginPixels of 4 and text 40 by 12 give a box 45 wide and 17 high.
            margin = MarginPixels + 1;//1 is a pixel of blank between the label and the pointer
            _boxHeight = (int)(size.Height + margin);
            _boxWidth = (int)(size.Width + margin);
            // A measured size at or below minus the margin gives an empty box. The anchor pixel is
            // then rejected so nearby labels skip it too.
            if (_boxHeight <= 0 || _boxWidth <= 0)
            {
                RejectedAt(peakX);
                return null; 
            }


            // Second call with the real box size. This one sets the left, right, top and bottom
            // used by the whole search.
            _initialPosition = InitializeLabelPosition(out labelCentreX, out labelHeight);
            if (_initialPosition == null)
            {
            RejectedAt(peakX);
            return null;
            }

            bottom = _initialPosition.Bottom;
            top = _initialPosition.Top;

            highest = 0;
            larger = bottom;
            if ((TraceCollision != null) && _labelToDraw.AboveGraph) 
            {
                // For above-graph labels the vertical start comes from the trace outline across
                // the whole shift range, replacing the anchored top and bottom.
                this.CalculateLabelPositionForAboveGraph(out bottom, out top, shifting, out highest, out larger);
                // A negative bottom is treated as no room above the trace. It returns without
                // recording a reject.
                if (bottom < 0)//if still negative, return with no label
                {
                return null;
                }
            }

            // Boxed labels widen the trace test by 2 pixels on each side so the drawn frame lines
            // are also kept off the trace.
            _boxCollisionMargin = (Attributes.Boxed || _labelToDraw.Boxed) ? 2 : 0; //2 for the two lines

            markerPlacement = new MarkerPlacement
            {
                Attributes = Attributes,
                ClashBoxList = ClashBoxList,
                TraceCollision = TraceCollision,
                MarginPixels = MarginPixels,
                MarginAdjustment = MarginAdjustment,
                ShiftUpStep = _shiftUpStep,
                PeakMarkerGap = _peakMarkerGap,
                ElbowsHaveShortVerticals = ElbowsHaveShortVerticals,
            };
            //markerPlacement is a helper class

            collided = CalculateLabelPosition(markerPlacement, ref bottom, ref top, out labelCentreX, highest, larger); //TRIAL #1 - DO NOT DRAW ALWAYS

            // DrawAlways retries with clash-box and trace tests switched off. If even that
            // collides, the label goes at its unshifted initial position.
            if (collided && Attributes.DrawAlways) 
            {
                LabelAttributes labelAttributesNoTests = new LabelAttributes(Attributes)
                {
                    TestClashBox = false,
                    TestCollision = false,
                };
                
                // The copied attributes apply only to the retry. The Attributes property keeps its
                // tests for later labels.
                markerPlacement.Attributes = labelAttributesNoTests;
                bottom = _initialPosition.Bottom;
                top = _initialPosition.Top;
                if ((TraceCollision != null) && _labelToDraw.AboveGraph) 
                {
                    // The above-graph start is recomputed because the first search changed bottom
                    // and top through ref.
                    CalculateLabelPositionForAboveGraph(out bottom, out top, shifting, out highest, out larger);
                    if (bottom < 0)
                    {
                    return null;
                    }
                }

                collided = CalculateLabelPosition(markerPlacement, ref bottom, ref top, out labelCentreX, highest, larger);
                // Forcing collided to false means a DrawAlways label is always accepted and drawn,
                // possibly over the trace or other labels.
                if (collided)
                {
                    bottom = _initialPosition.Bottom;
                    top = _initialPosition.Top;
                    _left = _initialPosition.Left;
                    _right = _initialPosition.Right;
                    // _left and _right must match the fallback position, because the box, clash
                    // boxes and pointer are all built from them.
                    labelCentreX = (_left + _right) / 2;
                    collided = false;
                }
            }

            if (collided) // no location found
            {
                RejectedAt(peakX);
                return null;
            }

            // Records are kept against peakX, the anchor centre, not against the shifted position
            // finally chosen.
            AcceptedAt(peakX);
            if (!DrawFlaggedOnly)
            {
                _labelToDraw.CanDraw = true;
            }

            // Clash boxes are added before the TestOnly return, so a test pass still reserves
            // space for later labels.
            box = AddLabelAndMarkerClashBoxes(bottom, top, markerPlacement);

            if (TestOnly)
                return null;

            // Drawing order matters: text first, then the frame, then the pointer.
            LabelRenderer.DrawLabel(this, bottom, top, labelCentreX, rotate);

            if (_labelToDraw.Boxed || Attributes.Boxed)
                DrawBox(bottom, top, markerPlacement);

            DrawPointer(bottom, top, larger, markerPlacement, box);

            return box;
        }


        /// <summary>
        /// Initializes this object.
        /// </summary>
        /// <param name="margin">The margin.</param>
        /// <param name="maxShift">Maximum amount to shift horizontally or vertically</param>
        /// <param name="singleChar">Size of a single character.</param>
        public void Initialize(double margin, int maxShift, PlotSize singleChar)
        {
            int marginPixels;
            int marginAdjustment;
            // The pen width is passed here, so for example a 3 pixel pen adds 4 pixels of margin.
            InitializeMargins(out marginPixels, out marginAdjustment, margin, (float)singleChar.Width, LinePen.Width);

            int horizontalLabelShiftStep;
            int verticalLabelShiftStep;
            int shiftUpValue;
            int peakMarkerGap;
            int peakCenterAdjust;
            // Every step size comes from the single character size, so the placement scales with
            // the font.
            InitializeAdjustments(singleChar, maxShift, out horizontalLabelShiftStep, 
                                    out verticalLabelShiftStep, out shiftUpValue, out peakMarkerGap, out peakCenterAdjust);

            MarginPixels = marginPixels;
            MarginAdjustment = marginAdjustment;
            // _leftRightLabelShiftStep, _verticalLabelShiftStep and _shiftUpStep stay 0 until this
            // runs. With a 0 step the shift loops stop only through other conditions.
            _leftRightLabelShiftStep = horizontalLabelShiftStep;
            _verticalLabelShiftStep = verticalLabelShiftStep;
            _shiftUpStep = shiftUpValue;
            _peakMarkerGap = peakMarkerGap;
            PeakCenterAdjust = peakCenterAdjust;
        }
        #endregion

        #region Methods - internal

        /// <summary>
        /// Initializes the step sizes for the given character size.
        /// </summary>
        /// <param name="sizeOfSingleChar"></param>
        /// <param name="maxShift"></param>
        /// <param name="horizontalLabelShiftStep"></param>
        /// <param name="verticalLabelShiftStep"></param>
        /// <param name="shiftUpValue"></param>
        /// <param name="peakMarkerGap"></param>
        /// <param name="peakCenterAdjust"></param>
        internal static void InitializeAdjustments(PlotSize sizeOfSingleChar, int maxShift,
                                                out int horizontalLabelShiftStep,
                                                out int verticalLabelShiftStep,
                                                out int shiftUpValue,
                                                out int peakMarkerGap,
                                                out int peakCenterAdjust)
        {
            // For example, a 12 by 15 character gives gap 1, centre adjust 5, horizontal step 4
            // and vertical step 10. Shift up is 3 either way, because 3.75 and 3.0 both truncate
            // to 3.
            peakMarkerGap = (int)(sizeOfSingleChar.Height / 15.0);
            // Small fonts truncate to 0, so the gap is raised to at least 1 pixel between the
            // pointer and the peak.
            if (peakMarkerGap <= 0)
            {
                peakMarkerGap = 1;
            }

            peakCenterAdjust = (int)(sizeOfSingleChar.Height / 3.0);

            horizontalLabelShiftStep = (int)(sizeOfSingleChar.Width / 2.5);
            // The floors keep each search loop moving at least a few pixels per try on small
            // fonts.
            if (horizontalLabelShiftStep < 3)
            {
                horizontalLabelShiftStep = 3;
            }

            verticalLabelShiftStep = (int)(sizeOfSingleChar.Height / 1.5);
            if (verticalLabelShiftStep < 5)
            {
                verticalLabelShiftStep = 5;
            }

            // Shifting labels get a somewhat larger upward nudge, a quarter of the height instead
            // of a fifth.
            if (maxShift != 0)
            {
                shiftUpValue = (int)(0.25 * sizeOfSingleChar.Height);
            }
            else
            {
                shiftUpValue = (int)(0.2 * sizeOfSingleChar.Height);
            }
        }


        /// <summary>
        /// Initializes the margins number-of-pixels and half of that for adjustments.
        /// </summary>
        /// <param name="marginPixels"></param>
        /// <param name="marginAdjustment"></param>
        /// <param name="margin"></param>
        /// <param name="width"></param>
        /// <param name="thickness"></param>
        internal static void InitializeMargins(out int marginPixels, out int marginAdjustment, 
                                        double margin, float width, double thickness = 1.0)
        {
            // Truncated toward zero. For example, width 10 and margin 0.5 give 5 pixels.
            marginPixels = (int)(width * margin);

            // Thick pens add 2 pixels per extra unit of width, so a label kept off a line still
            // clears a wide stroke. For example, thickness 3 adds 4.
            if (thickness > 1.0)
            {
                marginPixels += (int)(2.0 * (thickness - 1.0));
            }

            // Integer halving: a margin of 5 gives an adjustment of 2. Both sides of a box are
            // padded by this amount.
            marginAdjustment = marginPixels / 2;
        }

        #endregion


        /// <summary>
        /// This records the position we had success with.
        /// We will not try any overlap anywhere near this.
        /// </summary>
        /// <param name="centerX">
        /// This is the x value of the center of the label - not the left side or pointer end.
        /// </param>
        private void AcceptedAt(int centerX) 
        {
            if ((_accepted != null) && (_accepted.Length > 0))//if null or empty, return n/a
            {
                // Centres outside the range given to CreateRejectList are silently not recorded.
                int i = centerX - _rejectStartPixel;
                if ((i >= 0) && (i < _accepted.Length))//if out of bounds, return n/a
                {
                    _accepted[i] = true;
                }
            }
        }


        /// <summary>
        /// After success it saves information about the label and pointer. 
        /// </summary>
        /// <param name="bottomOfLabelBox">
		/// Bottom vertical position of the label in pixels
        /// </param>
        /// <param name="topOfLabelBox">
		/// Top vertical position of the label in pixels
        /// </param>
        /// <param name="markerPlacement">
        /// Record of information about how the pointer line should be drawn
        /// given a certain position finally selected for the label itself.
        /// </param>
        /// <returns></returns>
        BoundingBox AddLabelAndMarkerClashBoxes(int bottomOfLabelBox, int topOfLabelBox, MarkerPlacement markerPlacement)
        {
            // The stored clash box is the label rectangle grown by MarginAdjustment on every side.
            // Later labels therefore keep that gap from this one.
            BoundingBox box = new BoundingBox
            {
                Left = _left - MarginAdjustment,
                Right = _right + MarginAdjustment,
                Top = topOfLabelBox - MarginAdjustment,
                Bottom = bottomOfLabelBox + MarginAdjustment,
                ClientData = _labelToDraw.ClientData,
            };

            // Only the label box is added here. The pointer pieces are added by markerPlacement
            // from the position chosen in the search.
            ClashBoxList.Add(box);
            markerPlacement.AddMarkerClashBoxes(bottomOfLabelBox, topOfLabelBox);

            return box;
            
        }

/// <summary>
/// If label is pinned to above the graph, we may want to have the pointer be modified rather than drawing the standard pointer.
/// </summary>
/// <param name="box">box for the label</param>
void AutoPlacePointerLine(IBox box) //Helper method for above, so we can have an early "return".
{
    // The pointer runs from a point on the label box toward (XEnd, YEnd).
    int x = _labelToDraw.XEnd;//The end of the pointer - may be adjusted
    int y = _labelToDraw.YEnd;
    if (_labelToDraw.AutoPointerEndHeight)
    {
	// With AutoPointerEndHeight, the end sits just above the trace at x, _peakMarkerGap pixels
	// clear of it.
	y = TraceCollision.Above(x, x) - _peakMarkerGap;
    }
    // The end point is clamped so it never goes above the plot region.
    if (y < RectangleRegion.Top)
    {
        y = RectangleRegion.Top;
    }

    int xStart;
    // The start point is on the box side facing the end point, pulled MarginAdjustment inside the
    // box edge. When the end lies within the box span on an axis, the start uses the box middle on
    // that axis.
    if (x < box.Left)
    {
        xStart = box.Left + MarginAdjustment;
    }
    else if (x > box.Right)
    {
        xStart = box.Right - MarginAdjustment;
    }
    else
    {
        xStart = (box.Right + box.Left) / 2;
    }
    int yStart;
    if (y < box.Top)
    {
        yStart = box.Top + MarginAdjustment;
    }
    else if (y > box.Bottom)
    {
        yStart = box.Bottom - MarginAdjustment;
    }
    else
    {
        yStart = (box.Top + box.Bottom) / 2;
    }

    // The WPF path offsets both points by BufferedLine.MakeNotAnInteger before drawing. The
    // default path draws at the integer pixels.
    if (Context.ApplyWpfRenderFixes)
    {
        Context.DrawLine(LinePen, BufferedLine.MakeNotAnInteger(new PlotPoint(xStart, yStart)), BufferedLine.MakeNotAnInteger(new PlotPoint(x, y)));
        return;
    }

    Context.DrawLine(LinePen, new PlotPoint(xStart, yStart), new PlotPoint(x, y));
}


        /// <summary>
        /// Returns true when every trial collided and no position was found. On false,
        /// bottomOfLabelBox, topOfLabelBox, horizontalCentre, _left and _right describe the chosen
        /// spot.
        /// </summary>
        bool CalculateLabelPosition(MarkerPlacement markerPlacement,
                                    ref int bottomOfLabelBox, ref int topOfLabelBox,
                                    out int horizontalCentre, int highestY, int largestValidY)
        {
            // Pointer data is reset so each search starts with no pointer from a previous label.
            markerPlacement.Initialize();

            bool above = false;
            int top = RectangleRegion.Top;
            // Vertical travel is capped at 1.5 times MaxShift above the starting bottom. For
            // example, MaxShift 20 allows 30 pixels, but never above the region top.
            int labelMaxShiftUp = (int)(Attributes.MaxShift * 1.5);
            if ((bottomOfLabelBox - labelMaxShiftUp) > top)
            {
                top = bottomOfLabelBox - labelMaxShiftUp;
            }

            // Above-graph labels start the search with upward jumps. The cap is measured from the
            // valid y at the peak x, not from the shifted bottom.
            if (_labelToDraw.AboveGraph) 
            {
                int highestLabelTop = largestValidY - labelMaxShiftUp;
                top = Math.Max(top, highestLabelTop);
                above = true;
            }

            _labelOffsetFromOriginal = 0;

            int initialBottomOfLabelBox = bottomOfLabelBox;

            // Trial 1 keeps the label close. The left sweep starts at half of MaxShift, and with
            // no vertical pointer line allowed the jump limit is 2 to 8.
            int labelOffsetReset = Attributes.MaxShift / 2;//initial shift
            int maxLabelJumpUp = Attributes.VerticalPointerLinePermitted ? 0 : Math.Max(2, Math.Min(8, Attributes.MaxShift / 8));
            // The argument order follows the parameter list. Local top fills maxLabelJumpUp, which
            // is the smallest bottom an upward jump reaches. The local maxLabelJumpUp fills
            // labelReset, and labelOffsetReset fills maxShift.
            bool ok = TryLabelShiftPattern(highestY, ref bottomOfLabelBox, above, 
                                            ref topOfLabelBox,
                                            out horizontalCentre, 
                                            largestValidY, 
                                            false, top, maxLabelJumpUp, labelOffsetReset, 
                                            markerPlacement, 
                                            initialBottomOfLabelBox);

            // ok holds a collision here, so trial 2 runs only after trial 1 failed. It starts
            // again from the initial bottom with wider settings.
            if (ok)//TRIAL #2
            {
                bottomOfLabelBox = initialBottomOfLabelBox;
                labelOffsetReset = Attributes.MaxShift;
                maxLabelJumpUp = Attributes.MaxShift / 2;
                _labelOffsetFromOriginal = maxLabelJumpUp;
                ok = TryLabelShiftPattern(highestY, ref bottomOfLabelBox, above, 
                                        ref topOfLabelBox, 
                                        out horizontalCentre, 
                                        largestValidY, 
                                        false, top, maxLabelJumpUp, labelOffsetReset, 
                                        markerPlacement, 
                                        initialBottomOfLabelBox);
            }

            // Trial 3 runs only for DrawAlways labels that still collided. It is limited to
            // regions wider than MaxShift.
            if (ok)//TRIAL #3 PEAK MAX 
            {
                if (Attributes.DrawAlways) 
                {
                    if (RectangleRegion.Width > Attributes.MaxShift)
                    {
                        bottomOfLabelBox = initialBottomOfLabelBox;
                        labelOffsetReset = RectangleRegion.Width;
                        maxLabelJumpUp = Attributes.MaxShift;
                        _labelOffsetFromOriginal = maxLabelJumpUp;
                        ok = TryLabelShiftPattern(highestY, ref bottomOfLabelBox, above, 
                                                ref topOfLabelBox,
                                                out horizontalCentre, 
                                                largestValidY, 
                                                false, top, maxLabelJumpUp, labelOffsetReset, 
                                                markerPlacement, 
                                                initialBottomOfLabelBox);
                    }
                }
            }

            return ok;
        }


        /// <summary>
        /// Calculates the vertical position of a label that must go above the graph.
        /// </summary>
        /// <param name="bottomOfLabelBox">
        /// Bottom vertical position of the label in pixels
        /// </param>
        /// <param name="topOfLabelBox">
        /// Top vertical position of the label in pixels
        /// </param>
        /// <param name="shifting"></param>
        /// <param name="highest">
        /// Pixel closest to top of graph verticall
        /// </param>
		/// <param name="largestValid">
		/// Highest pixel position that is valid - this is at or before overlap with original data if drawing a leader that might change size
		/// </param>
        void CalculateLabelPositionForAboveGraph(out int bottomOfLabelBox, out int topOfLabelBox, bool shifting, out int highest, out int largestValid)
        {
            _left = 0;
            _right = 0;
            // The valid y is taken at the peak x alone. The box bottom is later capped at it so
            // the label never starts below the trace at the peak.
            largestValid = TraceCollision.Above(_labelToDraw.X, _labelToDraw.X);

            // largerY tracks the largest Above value across every horizontal offset, and highest
            // the smallest. Both feed the vertical search.
            int largerY = TraceCollision.Above(_initialPosition.Left, _initialPosition.Right);
            _unshiftedBottom = largerY;
            _labelOffsetFromOriginal = 0;
            bool increasing = true;

            highest = largerY;

            if (shifting)
            {
                bool ok = true;
                // The offset walks right from 0 in steps until it reaches MaxShift, then left from
                // minus one step down to minus MaxShift. This samples every x span the later
                // search can try.
                do
                {
                    _left = _initialPosition.Left + _labelOffsetFromOriginal;
                    _right = _initialPosition.Right + _labelOffsetFromOriginal;
                    int aboveY = TraceCollision.Above(_left, _right);
                    if (aboveY > largerY)
                    {
                        largerY = aboveY;
                    }
                    if (aboveY < highest)
                    {
                        highest = aboveY;
                    }


                    if (increasing)
                    {
                        if (_labelOffsetFromOriginal < Attributes.MaxShift)
                        {
                            _labelOffsetFromOriginal += _leftRightLabelShiftStep;
                        }
                        else
                        {
                            _labelOffsetFromOriginal = -_leftRightLabelShiftStep;
                            increasing = false;
                        }
                    }
                    else
                    {
                        if (_labelOffsetFromOriginal > -Attributes.MaxShift)
                        {
                            _labelOffsetFromOriginal -= _leftRightLabelShiftStep;
                        }
                        else
                        {
                            ok = false;
                        }
                    }
            } while (ok);
            }

            // The lower of the two limits, so the box clears the trace under the whole shift range
            // and at the peak.
            bottomOfLabelBox = Math.Min(largestValid, largerY);
            topOfLabelBox = bottomOfLabelBox - _boxHeight;
        }


        /// <summary>
        /// Incrementally shifts <seealso cref="_labelOffsetFromOriginal"/> acrosse the bounding box
        /// </summary>
        /// <param name="labelOffsetReset"></param>
        /// <param name="labelMaxShift"></param>
        /// <returns>returns true if can shift, false if cannot shift right or left, the loop will end.</returns>
        private bool CanShiftLabelRightAndLeft(int labelOffsetReset, int labelMaxShift)
        {
            if (_isShiftingRight)
            {
                // Right sweep first. For example, with step 4 and limit 10 the offsets are 0, 4, 8
                // and 12, and 12 is the first value at or past the limit.
                if (_labelOffsetFromOriginal < labelMaxShift)
                {
                    _labelOffsetFromOriginal += _leftRightLabelShiftStep;
                    return true;
                }
                else
                {
                    // After the right side the sweep restarts on the left at minus
                    // labelOffsetReset, or at minus one step when the reset is 0 or less.
                    if (labelOffsetReset > 0)
                    {
                        _labelOffsetFromOriginal = -labelOffsetReset;
                    }
                    else
                    {
                        _labelOffsetFromOriginal = -_leftRightLabelShiftStep;
                    }
                    _isShiftingRight = false;
                    return true;
                }
            }
            else
            {
                if (_labelOffsetFromOriginal > -labelMaxShift)
                {
                    _labelOffsetFromOriginal -= _leftRightLabelShiftStep;
                    return true;
                }
                else
                {
                    // Both sides are exhausted, so the caller moves on to a vertical shift.
                    return false;
                }
            }
        }


        /// <summary>
        /// This draws the box around a label. It takes into account the pointer, if there is
        /// one. The box may be drawn at a different place than the label if needed to not
        /// hide the pointer.
        /// </summary>
        /// <param name="bottom">Tyhe bottom pixel of the label</param>
        /// <param name="top">The top edge of the label - usually near the peak</param>
        /// <param name="markerPlacement">
		/// Object that contains information about where the pointer can draw to
        /// </param>
        void DrawBox(int bottom, int top, MarkerPlacement markerPlacement)
        {
            // The frame is drawn 1 pixel inside the label's left and right edges.
            int left = _left + 1;
            int right = _right - 1;

            // With shifting on, the frame bottom follows the pointer's marker box instead of the
            // label bottom, so the frame does not cover the pointer.
            int boxBottom = (Attributes.MaxShift != 0) ? markerPlacement.MarkerBoxBottomY : bottom;
            // Thick pens push the frame bottom down by the extra width, for example 2 pixels for a
            // 3 pixel pen.
            if (LinePen.Width > 1.0)
            {
                int diff = (int)(LinePen.Width - 1.0);
                boxBottom += diff; 
            }

            if (Context.ApplyWpfRenderFixes)
            {
                double boxLeft = BufferedLine.MakeNotAnInteger(left);
                double boxRight = BufferedLine.MakeNotAnInteger(right);
                double boxTop = BufferedLine.MakeNotAnInteger(top);
                double boxBottomY = BufferedLine.MakeNotAnInteger(boxBottom);
                PlotPoint topLeft = new PlotPoint(boxLeft, boxTop);
                PlotPoint topRight = new PlotPoint(boxRight, boxTop);
                PlotPoint bottomLeft = new PlotPoint(boxLeft, boxBottomY);
                PlotPoint bottomRight = new PlotPoint(boxRight, boxBottomY);
                PlotLine topEdge = new PlotLine(topLeft, topRight);
                PlotLine rightEdge = new PlotLine(topRight, bottomRight);
                PlotLine bottomEdge = new PlotLine(bottomRight, bottomLeft);
                PlotLine leftEdge = new PlotLine(bottomLeft, topLeft);
                Context.DrawLines(BoxPen, new PlotLine[] { topEdge, rightEdge, bottomEdge, leftEdge });
                return;
            }

            // Width and height are inclusive pixel counts. For example, left 10 and right 19 give
            // width 10.
            Context.DrawRectangle(null, BoxPen, new PlotRectangle(left, top, (right - left + 1), (boxBottom - top + 1)));
        }


        /// <summary>
        /// This location and render the pointer that the user can use to see where the peak is.
        /// This pointer may be draw around the label edge to not overlap the label text.
        /// </summary>
        /// <param name="bottom">the bottom of the label</param>
        /// <param name="top">the top of the label - which is the peak highest high</param>
		/// <param name="largestValidY">
		/// Highest pixel position that is valid when making the pointer - pointer cannot cross the original data
		/// </param>		
        /// <param name="markerPlacement">
		/// Object that contains information about where the pointer can draw to
        /// </param>
        /// <param name="box">information about where the label was drawn</param>
        void DrawPointer(int bottom, int top, int largestValidY, MarkerPlacement markerPlacement, IBox box)
        {
            // A pointer line set by the caller replaces the computed pointer entirely.
            if (_labelToDraw.HasPointerLine) //specific point defined by caller
            {
                DrawPointerLine(bottom, top, box);
                return;
            }

            // The computed pointer is drawn only when it is requested, when the label moved
            // sideways, or when it moved vertically away from the valid y with shifting on. A
            // label still resting on its peak gets none.
            if (Attributes.JoiningLine || 
                _labelOffsetFromOriginal != 0 || 
                ((Attributes.MaxShift != 0) && (bottom != largestValidY)))
            {
                markerPlacement.Draw(Context,
                                    LinePen, LineDownPen, ElbowPen, ElbowDownPen);
            }
        }

        /// <summary>
        /// OR special path for drawing a line with caltulated start and end points
        /// </summary>
        /// <param name="bottom"></param>
        /// <param name="top"></param>
        /// <param name="box"></param>
        private void DrawPointerLine(int bottom, int top, IBox box)
        {
            bool collides = false;
            if (_labelToDraw.AutoPointerPlacement)
            {
                AutoPlacePointerLine(box);
                return;
            }
            // The clash test and the stored clash box use the line's bounding rectangle, not the
            // line itself.
            int left = Math.Min(_labelToDraw.X, _labelToDraw.XEnd);
            int right = Math.Max(_labelToDraw.X, _labelToDraw.XEnd);
            int highest = Math.Min(_labelToDraw.Y, _labelToDraw.YEnd);
            int lowest = Math.Max(_labelToDraw.Y, _labelToDraw.YEnd);

            if (!_labelToDraw.NoCollisionTestsOnPointerLine) //If caller desires, can force "collides" to false to skip calculations
            {
				if (Attributes.TestCollision)
                {
                    // Only the lower edge of the line's rectangle is tested against the trace.
                    collides = TraceCollision.Collides(left, right, lowest);
                }

                // The clash test uses the line's bounding rectangle against the boxes stored before
                // the label's own box and marker boxes. When it collides, the line is neither drawn
                // nor recorded.
                if (Attributes.TestClashBox && !collides)
                {
                    ClashBox earlierBoxes = new ClashBox();
                    foreach (BoundingBox stored in ClashBoxList.Boxes.TakeWhile(stored => stored != box))
                    {
                        earlierBoxes.Add(stored);
                    }
                    collides = earlierBoxes.Test(left, right, highest, lowest);
                }
            }

            if (!collides)
            {
                if (Context.ApplyWpfRenderFixes)
                {
                    Context.DrawLine(LinePen, BufferedLine.MakeNotAnInteger(new PlotPoint(_labelToDraw.X, _labelToDraw.Y)), BufferedLine.MakeNotAnInteger(new PlotPoint(_labelToDraw.XEnd, _labelToDraw.YEnd)));
                }
                else
                {
                    Context.DrawLine(LinePen, new PlotPoint(_labelToDraw.X, _labelToDraw.Y), new PlotPoint(_labelToDraw.XEnd, _labelToDraw.YEnd));
                }
                // The line's rectangle is recorded so later labels keep clear of it.
                ClashBoxList.Add(left, right, highest, lowest, null);
            }
        }

        /// <summary>
        /// This little subroutine initializes a box as if it were centered
        /// over the center - or above or below - or left or right.
        /// If this is a problem it may return NULL. 
        /// </summary>
        /// <param name="horizontalCentre"></param>
        /// <param name="verticalCentre"></param>
        /// <returns></returns>
        LabelPosition InitializeLabelPosition(out int horizontalCentre, out int verticalCentre)
        {
            LabelPosition position = new LabelPosition();
            bool ok = true;
            //Set a position for x.
            if (_labelToDraw.XAnchor == XAnchor.LeftX)
            {
                position.Left = _labelToDraw.X;
                position.Right = position.Left + _boxWidth;
                horizontalCentre = (position.Left + position.Right) / 2;
                // Returning null here makes DrawLabel drop the label before any measuring.
                if (RejectedNear(horizontalCentre))
                {
                    verticalCentre = 0;//this value is not used
                    return null;
                }
            }
            else if (_labelToDraw.XAnchor == XAnchor.RightX)
            {
                position.Right = _labelToDraw.X;
                position.Left = position.Right - _boxWidth;
                horizontalCentre = (position.Left + position.Right) / 2;
                if (RejectedNear(horizontalCentre))
                {
                    verticalCentre = 0;//this value is not used
                    return null;
                }
            }
            else 
            {
                horizontalCentre = _labelToDraw.X;
                if (RejectedNear(horizontalCentre))
                {
                    verticalCentre = 0;//this value is not used
                    return null;
                }
                // Centred boxes put the odd pixel on the right. For example, width 45 gives left =
                // x - 22 and right = x + 23.
                position.Left = horizontalCentre - (_boxWidth / 2);
                position.Right = position.Left + _boxWidth;
            }

            //Set a position for y
            if (_labelToDraw.YAnchor == YAnchor.TopY)
            {
                position.Top = _labelToDraw.Y;
                position.Bottom = position.Top + _boxHeight;
                verticalCentre = (position.Top + position.Bottom) / 2;
            }
            else if (_labelToDraw.YAnchor == YAnchor.CenterY)
            {
                verticalCentre = _labelToDraw.Y;
                position.Top = verticalCentre - (_boxHeight / 2);
                position.Bottom = position.Top + _boxHeight;
            }
            else // Bottom edge starts at the peak y+2.
            {
                // Negative peaks hang the box below the anchor, starting 2 pixels down. Positive
                // peaks rest the box bottom on the anchor y.
                if (_labelToDraw.HasNegatives)
                {
                    position.Top = _labelToDraw.Y + 2;
                    position.Bottom = position.Top + _boxHeight - 1;
                }
                else
                {
                    position.Bottom = _labelToDraw.Y;
                    position.Top = position.Bottom - _boxHeight;
                }
                verticalCentre = (position.Top + position.Bottom) / 2;
            }

            if (Attributes.ForceInGraph)
            {
                // Forcing into the graph applies only when the anchor itself is inside the region.
                // The call can report failure, and the position is then treated as unusable.
                if (RectangleRegion.Contains(_labelToDraw.X, _labelToDraw.Y))
                {
                    ok = position.PutLabelBoxInGraph(RectangleRegion);
                }
            }

            return ok ? position : null;
        }


        /// <summary>
        /// This indicates if the label has been written down to the given center X position.
        /// </summary>
        /// <param name="centerX">This is the x value of the center of the label - not the left side or pointer end.</param>
        /// <returns></returns>
        private bool PreviouslyAcceptedAt(int centerX)
        {
            if ((_accepted != null) && (_accepted.Length > 0))//if null or empty, return n/a
            {
                int x = centerX - _rejectStartPixel;
                if ((x >= 0) && (x < _accepted.Length))
                {
                    return _accepted[x];
                }
            }

            // An unknown pixel counts as not accepted, so a label is never suppressed for lack of
            // a record.
            return false; //if null or out of range return 'false' as if not previously accepted (good to err here)
        }

        /// <summary>
        /// This record the fact that no label placement was acceptible. It keeps this
        /// information in case a label is re-rendered. Knowing the place it could not go
        /// saves us from retrying that exact position.
        /// </summary>
        /// <param name="centerX">This is the x value of the center of the label - not the left side or pointer end.</param>
        private void RejectedAt(int centerX)
        {
            if ((_rejected != null) && (_rejected.Length > 0))//if null or empty, return n/a
            {
                int i = centerX - _rejectStartPixel;
                if ((i >= 0) && (i < _rejected.Length))//if out of bounds, return n/a
                {
                    _rejected[i] = true;
                }
            }
        }


        /// <summary>
        /// If this is on the rejected list it has not much chance of working.
        /// There are so many tries on top of each other that the chances are not very good.
        /// </summary>
        /// <param name="labelPositionX"></param>
        /// <returns>returns true if a position within 10 pixels was rejected before, otherwise false.</returns>
        private bool RejectedNear(int labelPositionX)
        {
            if ((_rejected != null) && (_rejected.Length > 0))//if null or empty, return n/a
            {
                int centre = labelPositionX - _rejectStartPixel;
                // The window spans 21 pixels, from 10 on either side of the centre, clipped to the
                // array bounds.
                int left = centre - 10;

                if (left < 0)
                {
                    left = 0;//clip to the left so it doesnt go out of bounds
                }

                int right = centre + 10;
                if (right > (_rejected.Length - 1))
                {
                    right = _rejected.Length - 1;//clip to the right so it doesnt go out of bounds
                }

                for (int i = left; i <= right; i++)
                {
                    if (_rejected[i])//if any x within 10 of the label position is rejected, report it
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// returns true if the label is off the graph - so do not show it
        /// </summary>
        /// <returns></returns>
        private bool ShouldAbandonLabel()
        {
            if (TraceCollision != null)
            {
                if (_labelToDraw.X < XStartPoint || _labelToDraw.X > XEndPoint ||
                   (_labelToDraw.Y < RectangleRegion.Top || _labelToDraw.Y > RectangleRegion.Bottom))
                {
                    return true;
                }
            }
            else
            {
                if (_labelToDraw.X <= RectangleRegion.Left ||
                    _labelToDraw.X >= RectangleRegion.Right ||
                    _labelToDraw.Y < RectangleRegion.Top ||
                    _labelToDraw.Y > RectangleRegion.Bottom)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// This indicates if the label can be placed without overlapping things we do not 
        /// want it to overlap on top of.
        /// </summary>
        /// <param name="bottomOfLabel"></param>
        /// <param name="topOfLabel"></param>
        /// <returns>
        /// Returns true if the label cannot go over the given box.
        /// Returns false if it can go on top.
        /// </returns>
        bool TestAgainstPreviousLabelsAndTrace(int bottomOfLabel, int topOfLabel)
        {
            bool collides = false;

            if (Attributes.TestClashBox)
            {
                // Padding by MarginAdjustment matches the padding of the stored boxes, so
                // neighbouring labels keep at least that gap.
                collides = ClashBoxList.Test(_left - MarginAdjustment, _right + MarginAdjustment,
                                                topOfLabel - MarginAdjustment, bottomOfLabel + MarginAdjustment);
            }
            if (collides)
            {
                return true; //return YES collision
            }

            if (Attributes.TestCollision)
            {
                // The tested edge is the one nearest the trace: the top for a negative peak, the
                // bottom otherwise.
                int tempLabelBottomTop = _isCurrentPeakNegative ? topOfLabel : bottomOfLabel;
                collides = TraceCollision.Collides(_left - _boxCollisionMargin, _right + _boxCollisionMargin,
                                                    tempLabelBottomTop, _isCurrentPeakNegative);
                return collides;
            }

            return false;
        }


        /// <summary>
        /// This tries to shift the label up or down or right or left or a combination.
        /// It tunts with a minimum of shift if MaxShift = 0 or with a maximum if shifting is desired
        /// because there is are possibilities.
        /// </summary>
        /// <param name="highestY"></param>
        /// <param name="bottomOfLabel"></param>
        /// <param name="jumpUp"></param>
        /// <param name="topOfLabel"></param>
        /// <param name="horizontalCentre"></param>
        /// <param name="largestValidY"></param>
        /// <param name="jumpDownStart"></param>
        /// <param name="maxLabelJumpUp">Where the highest position - and thus any attempts at pointer lines, but not label squiggles</param>
        /// <param name="labelReset"></param>
        /// <param name="maxShift"></param>
        /// <param name="markerPlacement">Pointer lines with different sizes. Information is collected on how to draw a pointer line.</param>
        /// <param name="initialBottomOfLabelBox"></param>
        /// <returns></returns>
        bool TryLabelShiftPattern(int highestY, 
                                ref int bottomOfLabel, 
                                bool jumpUp, 
                                ref int topOfLabel, 
                                out int horizontalCentre,
                                int largestValidY, 
                                bool jumpDownStart,
                                int maxLabelJumpUp, 
                                int labelReset, int maxShift, 
                                MarkerPlacement markerPlacement,
                                int initialBottomOfLabelBox)
        {
            int left = RectangleRegion.Left;
            int right = RectangleRegion.Right;
            int top = RectangleRegion.Top;
            int bottom = RectangleRegion.Bottom;

            // Each pattern starts with a right sweep, with _shifting true. TryNextShift clears
            // _shifting when no further move is left, which ends the loop.
            _isShiftingRight = true;
            _shifting = true;
            bool jumpDown = false;
            bool result;
            do
            {
                _left = _initialPosition.Left + _labelOffsetFromOriginal;
                _right = _initialPosition.Right + _labelOffsetFromOriginal;
                horizontalCentre = (_left + _right) / 2;

                //result represents collision or rejection.
                //Check if it stays inside the defined bounding box (of an on-screen graph, or line trace)
                result = (_left < left || _right > right || topOfLabel < top || bottomOfLabel > bottom);

                if (!result) //skip if rect outside bounding box.
                {
                    //Test if the rectangle collides with any previously stored ClashBox
                    result = TestAgainstPreviousLabelsAndTrace(bottomOfLabel, topOfLabel);
                    if (!result)
                    {
                        BoundingBox testAgainstTrace = new BoundingBox
                        {
                            Left = _left,
                            Right = _right,
                            Top = topOfLabel,
                            Bottom = bottomOfLabel
                        };
                        // The label box alone fitting is not enough. The pointer must also be
                        // placeable, and a failure there also moves the search on.
                        result = markerPlacement.CalculateMarkerPosition(_labelToDraw, 
                                                            testAgainstTrace, 
                                                            _isCurrentPeakNegative,
                                                            _isShiftingRight, 
                                                            _labelOffsetFromOriginal, 
                                                            horizontalCentre,
                                                            jumpDown, largestValidY);
                    }
                }


                if (result)
                {
                    TryNextShift(ref bottomOfLabel, ref topOfLabel, highestY, ref jumpUp, ref jumpDown, ref jumpDownStart, 
                                    maxLabelJumpUp,
                                    labelReset, maxShift, initialBottomOfLabelBox);
                }

        } while (result && _shifting); 

            // true means the pattern ended without a usable position.
            return result; //false=no collision, true=collision
        }

        /// <summary>
        /// Check the next shift state, adjust all variables according to the next step.
        /// </summary>
        /// <param name="bottom"></param>
        /// <param name="top"></param>
        /// <param name="highest"></param>
        /// <param name="jumpUp"></param>
        /// <param name="jumpDown"></param>
        /// <param name="jumpDownStart"></param>
        /// <param name="maxLabelJumpUp"></param>
        /// <param name="labelOffsetReset"></param>
        /// <param name="labelMaxShift"></param>
        /// <param name="initialBottomOfLabelBox"></param>
        private void TryNextShift(ref int bottom, 
                                    ref int top, 
                                    int highest, 
                                    ref bool jumpUp, ref bool jumpDown, ref bool jumpDownStart,
                                    int maxLabelJumpUp, 
                                    int labelOffsetReset, int labelMaxShift, 
                                    int initialBottomOfLabelBox)
        {
            // While searching below the apex, the sideways sweep starts at least half a box width
            // plus margin away, so the box clears the peak column.
            if (jumpDown)
            {
                int halfLabelWidth = (_initialPosition.Right - _initialPosition.Left) / 2;
                int halfLabelWidthWithMargin = halfLabelWidth + MarginPixels;
                labelOffsetReset = Math.Max(halfLabelWidthWithMargin, labelOffsetReset);
            }

            if (!this.CanShiftLabelRightAndLeft(labelOffsetReset, labelMaxShift))
            {
                #region SHIFT VERTICALLY
                if (jumpUp)
                {
                    // Moving up, the bottom snaps to _unshiftedBottom when one step would pass it,
                    // so that row is always tried.
                    if (bottom > _unshiftedBottom && bottom - _verticalLabelShiftStep < _unshiftedBottom)
                    {
                        bottom = _unshiftedBottom;
                    }
                    else
                    {
                        bottom = bottom - _verticalLabelShiftStep;
                    }

                    // Reaching the jump limit ends the upward phase. A downward phase follows only
                    // when AllowLabelsBelowPeakApex is set.
                    if (bottom <= maxLabelJumpUp)
                    {
                        bottom = maxLabelJumpUp;
                        jumpUp = false;
                        jumpDownStart = Attributes.AllowLabelsBelowPeakApex;
                    }

                    top = (bottom - _boxHeight);

                    // Each new row restarts the sweep on the right at the reset offset.
                    _labelOffsetFromOriginal = labelOffsetReset;
                    _isShiftingRight = true;
                }
                else if (jumpDownStart)
                {
                    jumpDown = true;
                    jumpDownStart = false;
                    // The downward phase starts from the original bottom.
                    bottom = initialBottomOfLabelBox;
                }

                if (jumpDown)
                {
                    bottom = bottom + _verticalLabelShiftStep;
                    // At the region bottom the search falls back to the highest y and stops moving
                    // down. _shifting then ends the pattern once the sweep is done.
                    if (bottom >= RectangleRegion.Bottom)
                    {
                        bottom = highest;
                        jumpDown = false;
                    }
                    top = (bottom - _boxHeight);
                    int halfLabelWidth = (_initialPosition.Right - _initialPosition.Left) / 2;
                    _labelOffsetFromOriginal = Math.Max(halfLabelWidth + MarginPixels, labelOffsetReset);

                    _isShiftingRight = true;
                }
                #endregion

                // No row change leaves _isShiftingRight false, which stops TryLabelShiftPattern.
                _shifting = _isShiftingRight;
            }

        }

    }
}
