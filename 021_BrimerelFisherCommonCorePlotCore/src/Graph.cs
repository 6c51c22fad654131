using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Draw full set of traces
    /// </summary>
    public class Graph : DrawnRectangle
    {
        #region public members

        public const int MaxYaxisNames = 20;

        /// <summary>
        /// Creates a graph for the traces, using an amplifier.
        /// </summary>
        /// <param name="traces">Traces to draw</param>
        /// <param name="cursor">Cursor onto which traces will be attached</param>
        /// <param name="amplify">Amplifier to draw</param>
        public Graph(ReadOnlyCollection<TraceBase> traces, CursorInput cursor, Amplify amplify)
        {
            this.AxisNameColor = PlotColor.Black;
            this.AxisLineColor = PlotColor.Black;
            this.AxisValueColor = PlotColor.Black;
            this.AmplifyTextColor = PlotColor.Black;
            this.AmplifyLineColor = PlotColor.Black;
            this._traceList = new List<TraceBase>(traces);
            this._cursorInput = cursor;
            this._amplify = amplify;
            this._drawXaxis = true;
            this._elevation = 30;
            this._drawYaxis = true;
            this._yaxisName = new string[MaxYaxisNames];
            this.GlobalYAxisLabel = true;
            this._rightOfTrace = RightOfTrace.Blank;
            this._extraXAxes = true;
            this._backdropColor = PlotColor.FromRgb(255, 255, 255);
            this._screenPercentageAllowed = 60;
            this._splitTitleLineCount = 1;
            this._doTracesStackUp = true;
            this._defaultYaxisWidth = this._yaxisWidth = 3.1;
            this._theXAxis.DecimalMinor = true;
            this._yaxis.DecimalMinor = true;
        }

        /// <summary>
        /// Setter only
        /// </summary>
        public Amplify Amplifier
        {
            set
            {
                _amplify = value;
            }
        }

        /// <summary>
        /// PlotColor of the amplify lines
        /// </summary>
        public PlotColor AmplifyLineColor { get; set; }   // note default is color.black.

        /// <summary>
        /// PlotColor of text in a stretched amplify
        /// </summary>
        public PlotColor AmplifyTextColor { get; set; }

        public PlotColor AxisLineColor { get; set; }  // note default is color.black.

        /// <summary>
        /// Thickness in pixels of axes and tick lines.
        /// </summary>
        public float AxisLineThickness { get; set; }

        /// <summary>
        /// Gets or sets the culture of the numbers drawn.
        /// </summary>
        public IFormatProvider FormatProvider { get; set; }

        /// <summary>
        /// Gets or sets whether Draw only lays the graph out and draws nothing.
        /// </summary>
        public bool LayoutOnly { get; set; }

        /// <summary>
        /// Gets or sets the space kept round large text labels, in characters.
        /// </summary>
        public double LargeTextLabelPad { get; set; }

        /// <summary>
        /// Gets or sets whether only every other grid line is drawn.
        /// </summary>
        public bool SparseGridLines { get; set; }

        /// <summary>
        /// Gets or sets the grid line colour; transparent uses the axis colour lightened.
        /// </summary>
        public PlotColor AxisGridLineColor { get; set; }

        /// <summary>
        /// Gets or sets whether the grid line at zero is drawn in AxisGridLineZeroColor and AxisGridZeroLineThickness.
        /// </summary>
        public bool AxisGridLinesEnhanceZero { get; set; }
        public PlotColor AxisGridLineZeroColor { get; set; }
        public float AxisGridZeroLineThickness { get; set; }

        /// <summary>
        /// Gets or sets the list the traces add the markers they draw to.
        /// </summary>
        public List<GraphicMarkerBase> RenderedMarkers { get; set; }

        /// <summary>
        /// Gets or sets how an axis with no data is scaled.
        /// </summary>
        public EmptyScaleMode EmptyScaleHandling { get; set; }

        /// <summary>
        /// Gets or sets where the X axis is placed and whether the Y axis has a scale.
        /// </summary>
        public AxisLocation AxisLocation { get; set; }
        public AxisScale AxisHasScale { get; set; }


        /// <summary>
        /// Sets the color of the axix name.
        /// </summary>
        public PlotColor AxisNameColor { get; set; }  // note default is color.black.

        /// <summary>
        /// Sets the color of the values (labels).
        /// </summary>
        public PlotColor AxisValueColor { get; set; } // note default is color.black.


        /// <summary>
        /// Cursor onto which traces will be attached
        /// </summary>
        public CursorInput Cursor
        {
            set
            {
                _cursorInput = value;
            }
        }


        /// <summary>
        /// First point to show at left of graph.  Default = 0.
        /// </summary>
        public int FirstCategory
        {
            get { return _theXAxis.FirstCategory; }
            set { _theXAxis.FirstCategory = value; }
        }

        /// <summary>
        /// true if only one y axis name is drawn, otherwise a y axis name is drawn for each trace.
        /// </summary>
        public bool GlobalYAxisLabel { get; set; }

        /// <summary>
        /// PlotRectangle in pixels that includes axis data
        /// </summary>
        public PlotRectangle PlotRectangle
        {
            set
            {
                _plotRectangle = value;
            }
            get
            {
                return _plotRectangle;
            }
        }

        /// <summary>
        /// Maximum percentage allowed when fitting the right axis.
        /// </summary>
        public double ScreenPercentageAllowed
        {
            set
            {
                _screenPercentageAllowed = value;
            }
        }

        /// <summary>
        /// Sense of overlaid traces
        /// Setter only
        /// </summary>
        public bool StackUp
        {
            set
            {
                _doTracesStackUp = value;
            }
        }

        /// <summary>
        /// Trace or array of traces being displayed.  null and 0 length are allowed.
        /// </summary>
        public List<TraceBase> Traces
        {
            set
            {
                _traceList = value;
            }
            get
            {
                return _traceList;
            }
        }

        /// <summary>
        /// Setter only
        /// </summary>
        public bool TracesMustJoin
        {
            set
            {
                _tracesMustJoin = value;
            }
        }

        /// <summary>
        /// Should all the traces be scaled the same?
        /// </summary>
        public bool TracesScaledSame
        {
            set
            {
                _areTracesScaledSame = value;
            }
        }

        /// <summary>
        /// Should UpdatePlotRectangle be updated?
        /// </summary>
        public bool UpdatePlotRectangle
        {
            get
            {
                return _updatePlotRectangle;
            }
            set
            {
                _updatePlotRectangle = value;
            }
        }

        #endregion public members

        #region internal members

        /// <summary>
        /// Centers each top title for the traces in the graph.
        /// </summary>
        internal bool CenterTraceTopTitle { get; set; }

        /// <summary>
        /// Shows horizontal grid lines
        /// </summary>
        internal bool HorizontalGridLines { get; set; }

        /// <summary>
        /// How much vertical separation between the top title and the plotted traces.
        /// </summary>
        internal double TraceTopTitleGapFromTop { get { return _traceTopTitleGapFromTop; } set { _traceTopTitleGapFromTop = value; } }

        /// <summary>
        /// How many lines to display from the trace's title.  Set to zero for no display.
        /// </summary>
        internal int TraceTopTitleLines { get; set; }

        /// <summary>
        /// Shows vertical grid lines
        /// </summary>
        internal bool VerticalGridLines { get; set; }

        #endregion internal members

        #region protected members

        /// <summary>
        /// protected accessor
        /// </summary>
        protected int YAxisLargestLabelLength
        {
            get
            {
                return _yaxisLargestLabelLength;
            }
        }

        #endregion protected members

        #region private members

        // Lines of the graph not available to the traces.
        private const double ApproximateLinesOutsideTraces = 3.0;

        // Average width of a character relative to the test character.
        private const double DefaultAverageCharacterWidth = 0.55;

        // Label shown before the scaling value.
        private const string MaxLabel = "NL:";

        // Gap in lines between trace titles.
        private const double MinimumTraceTitleGap = 0.25;

        /// <summary>
        /// Percentage of the full width which can be devoted to the right side data.
        /// </summary>
        private double _screenPercentageAllowed;

        // The x axis
        private readonly Axis _theXAxis = new Axis();

        // The y axis
        private readonly Axis _yaxis = new Axis();

        // holds the axis name given for each yaxis
        private readonly string[] _yaxisName;

        // Amplifier to draw
        private Amplify _amplify;

        // means that traces lie on top of one another.  Otherwise, they segregated by height...
        private bool _areTracesOverlaid;

        // Are all traces scaled the same?
        private bool _areTracesScaledSame;

        private PlotColor _backdropColor;

        // If a small yaxis width is specified, store it, so we can revert to it when normalizing.
        private double _defaultYaxisWidth;

        private CursorInput _cursorInput = new CursorInput();

        // Delimiters to use on the output...
        private string _delimiters = string.Empty;

        private bool _doTracesStackUp; // sense of the overlapping traces.  True goes from back to front.

        private bool _drawXaxis;
        private bool _drawYaxis;

        private double _elevation; // elevation if traces are staggered

        private bool _extraXAxes;
        private int _groupHeight;


        private IndexToData _indexToData;

        // Our legend being used...

        private PlotRectangle _plotRectangle = new PlotRectangle();

        private Axis _rightAxis;

        private bool _rightAxisToTop;

        private CursorRegion.CursorInputType _rightAxisType;

        private double _rightGapFromGraph;

        private RightOfTrace _rightOfTrace;

        private double _rightWidth; // Width...
        private bool _showBackdrop;
        private double _skew;
        private double _spaceAboveAmount;
        private int _spaceAbovePixelAdjusment;
        private double _spaceOnRightAmount;

        private int _splitTitleLineCount; // How many lines to split the right title into.

        /// <summary>
        /// All traces as one trace
        /// </summary>
        private SuperTraceBase _superTrace; // To create as a supertrace...

        private TraceGrouping _traceGrouping;
        private List<TraceBase> _traceList;
        private bool _tracesMustJoin;

        // holds the axis name given for the xaxis
        private string _xAxisName;
        private double _xAxisOffsetAmount;
        private int _yaxisLargestLabelLength;
        private double _yAxisOffsetAmount;
        private double _yaxisWidth;
        private double _traceTopTitleGapFromTop = 0.5;
        private bool _updatePlotRectangle = true;

        private bool _showNormalizeValue = true;

        #endregion private members

        /// <summary>
        /// Clears the cursor input for the graph area.
        /// </summary>
        public void ClearCursorInput()
        {
            this._cursorInput.Clear(this.RectangleRegion);
        }

        /// <summary>
        /// Draws the axes, the traces and the data around them.
        /// </summary>
        /// <param name="graphics">IPlotRender device</param>
        public override void Draw(IPlotRender graphics)
        {
            if (graphics == null)
            {
                return;
            }
            // With no traces there is nothing to lay out, but old cursor regions are cleared so
            // clicks do not hit traces drawn before.
            if (this._traceList == null || this._traceList.Count <= 0)
            {
                if (this._cursorInput != null)
                {
                    this._cursorInput.Clear(this.RectangleRegion);
                }
                return;
            }
            Collision collision = new Collision();
            ClashBox clashbox = new ClashBox();
            // All spacing below is in units of this measured test character; integer truncation of
            // its size affects every pixel position derived from it.
            PlotSize sizeOfString = EnhancedStringDisplay.MeasureStringExact(graphics, Properties.Resources.TestCharacter, this.DrawFont);
            PlotSize singleChar = new PlotSize((int)sizeOfString.Width, (int)sizeOfString.Height);
            bool fixedTitleFontSize = false;
            bool permitFolding = true;
            bool xaxisEnabled = this._drawXaxis;
            int xXAxisLeft;
            int xXAxisRight;
            int xaxisHeight;
            bool yaxisEnabled = this._drawYaxis;
            int fullWidthEachSegment = 1;
            int widthOfAxisEachSegment = 1;
            bool rightDataEnabled = this._rightOfTrace != RightOfTrace.Blank;
            int scalingLines = 0;
            // The y axis starts at a 0..100 range so its labels can be measured before any trace
            // scaling is applied.
            this._yaxis.SetDataRange(0, 100, false);
            this._yaxis.RectangleRegionFromDrawnRectangle = this;
            this._theXAxis.RectangleRegionFromDrawnRectangle = this;
            int pixelYAxisOffset = (int)(this._yAxisOffsetAmount * singleChar.Width);
            int pixelSpaceRight = (int)(this._spaceOnRightAmount * singleChar.Width);
            TraceVerticalArrangement verticalArrangement = this.InitializeVerticalArrangement(singleChar);
            int pixelRightDataSpace = this.InitializePixelRightDataSpace(graphics, singleChar, ref rightDataEnabled, ref fixedTitleFontSize, ref permitFolding);
            int pixelsForYaxis = this.CalculateYaxisWidth(singleChar, yaxisEnabled);
            int xYAxis = this.RectangleRegion.Left + pixelsForYaxis;
            if (yaxisEnabled)
            {
                this._yaxis.SetLabelFormat(string.Empty, false);
            }
            if (xaxisEnabled)
            {
                this._theXAxis.SetName(this._xAxisName ?? string.Empty, 4, 1);
                int pixelsFromLabelsToRightData;
                this.EstimateXAxisWidth(verticalArrangement, xYAxis, pixelYAxisOffset, pixelSpaceRight, pixelRightDataSpace, ref singleChar, out xXAxisLeft, out xXAxisRight, out pixelsFromLabelsToRightData);
                this._theXAxis.XStart = xXAxisLeft;
                this._theXAxis.XEnd = xXAxisRight;
                xaxisHeight = this._theXAxis.GetHeight(graphics, (int)singleChar.Height);
            }
            else
            {
                xaxisHeight = 0;
            }
            int yXAxis = this.RectangleRegion.Bottom - xaxisHeight;
            // The trace area ends one pixel above the x axis line, so traces and the axis do not
            // overlap.
            verticalArrangement.TraceAreaBottomY = yXAxis - 1;
            verticalArrangement.TraceAreaTopY = this.RectangleRegion.Top;
            // The amplifier text needs one character line above the traces, so the trace area top
            // moves down by one line height.
            if (this._amplify != null && this._amplify.Filled())
            {
                // room for the amplifier text above the traces
                verticalArrangement.TraceAreaTopY += (int)singleChar.Height;
            }
            if (!this.FitTraces(ref singleChar, ref xaxisEnabled, out xXAxisLeft, out xXAxisRight, ref yaxisEnabled, verticalArrangement, ref rightDataEnabled, pixelYAxisOffset, pixelSpaceRight, ref pixelRightDataSpace, xYAxis, ref yXAxis))
            {
                return;
            }
            Scaling scaling = this.GetNormalizingLevel();
            // first pass only sets up the y axis, to find the label sizes
            this.DrawTraces(graphics, verticalArrangement, singleChar, xXAxisLeft, xXAxisRight, pixelSpaceRight, yaxisEnabled, xYAxis, collision, clashbox, rightDataEnabled, true, scaling, pixelRightDataSpace);
            // Widens the y axis to the measured label length, or falls back to the default width;
            // the x axis left edge then moves to match.
            this.InitYAxisWidth();
            pixelsForYaxis = this.CalculateYaxisWidth(singleChar, yaxisEnabled);
            xYAxis = this.RectangleRegion.Left + pixelsForYaxis;
            // Fits again because xYAxis may have moved after the y axis was resized; this can
            // still turn off the y axis or the right data if the graph is too narrow.
            if (!this.FitTraces(ref singleChar, ref xaxisEnabled, out xXAxisLeft, out xXAxisRight, ref yaxisEnabled, verticalArrangement, ref rightDataEnabled, pixelYAxisOffset, pixelSpaceRight, ref pixelRightDataSpace, xYAxis, ref yXAxis))
            {
                return;
            }
            if (this.UpdatePlotRectangle)
            {
                this._plotRectangle.X = xXAxisLeft;
                // The extra 20 pixels widen the plot rectangle past the right end of the x axis.
                this._plotRectangle.Width = xXAxisRight - xXAxisLeft + 20;
            }
            this.DrawAxis(graphics, xaxisEnabled, xXAxisLeft, xXAxisRight, yXAxis, ref fullWidthEachSegment, ref widthOfAxisEachSegment, verticalArrangement.TraceAreaBottomY);
            if (rightDataEnabled)
            {
                this.DrawRightAxis(graphics, verticalArrangement, pixelRightDataSpace);
            }
            this.DrawTraces(graphics, verticalArrangement, singleChar, xXAxisLeft, xXAxisRight, pixelSpaceRight, yaxisEnabled, xYAxis, collision, clashbox, rightDataEnabled, false, scaling, pixelRightDataSpace);
            if (rightDataEnabled)
            {
                this.DrawRightData(graphics, singleChar, verticalArrangement.TraceAreaBottomY, pixelRightDataSpace, ref scalingLines);
            }
            if (this._amplify != null && this._amplify.Filled())
            {
                this.DrawAmplify(graphics, verticalArrangement, xXAxisLeft, xXAxisRight, this._theXAxis.MinDataValue, this._theXAxis.MaxDataValue, fullWidthEachSegment, widthOfAxisEachSegment);
            }
            // Each Draw turns plot rectangle updates back on, so turning them off lasts for only
            // one Draw.
            this.UpdatePlotRectangle = true;
        }

        /// <summary>
        /// Gets the largest absolute base of all traces.
        /// </summary>
        /// <returns>The largest base, or 0 if there are no traces</returns>
        public double GetBase()
        {
            // Starts from a huge negative sentinel so any real base wins; if it is still the
            // sentinel, no segment was seen and 0 is returned.
            double result = -1.0E+50;
            if (this._traceList != null)
            {
                for (int index = 0; index < this._traceList.Count; index++)
                {
                    TraceBase trace = this._traceList[index];
                    for (int segment = 0; segment < trace.NumberOfSegments; segment++)
                    {
                        double traceBase = trace[segment].TraceAbsoluteBase();
                        result = Math.Max(result, traceBase);
                    }
                }
            }
            if (result == -1.0E+50)
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Gets the largest absolute base of one trace.
        /// </summary>
        /// <param name="index">Index of the trace</param>
        /// <returns>The largest base, or 0 if the trace is not found</returns>
        public double GetBaseForTrace(int index)
        {
            // Same sentinel as GetBase; an index out of range gives 0, not an exception.
            double result = -1.0E+50;
            if (this._traceList != null && index >= 0 && index < this._traceList.Count)
            {
                for (int segment = 0; segment < this._traceList[index].NumberOfSegments; segment++)
                {
                    double traceBase = this._traceList[index][segment].TraceAbsoluteBase();
                    result = Math.Max(result, traceBase);
                }
            }
            if (result == -1.0E+50)
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Gets the largest base value of one trace.
        /// </summary>
        /// <param name="index">Index of the trace</param>
        /// <returns>The largest base value, or 0 if the trace is not found</returns>
        public double GetMaxForTrace(int index)
        {
            // Uses TraceBaseValue, not TraceAbsoluteBase; an empty or out of range trace gives 0.
            double result = -1.0E+50;
            if (this._traceList != null && index >= 0 && index < this._traceList.Count)
            {
                for (int segment = 0; segment < this._traceList[index].NumberOfSegments; segment++)
                {
                    double value = this._traceList[index][segment].TraceBaseValue();
                    result = Math.Max(result, value);
                }
            }
            if (result == -1.0E+50)
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Gets the number of traces.
        /// </summary>
        /// <returns>Number of traces</returns>
        public int GetTraceCount()
        {
            if (this._traceList != null)
            {
                return this._traceList.Count;
            }
            return 0;
        }

        /// <summary>
        /// Gets the name of the x axis.
        /// </summary>
        /// <returns>Name of the x axis</returns>
        public string GetXAxisName()
        {
            return this._xAxisName ?? string.Empty;
        }

        /// <summary>
        /// Gets the data range of the x axis.
        /// </summary>
        /// <returns>Range of the x axis</returns>
        public DoubleRange GetXRange()
        {
            return new DoubleRange { Low = this._theXAxis.MinDataValue, High = this._theXAxis.MaxDataValue };
        }

        /// <summary>
        /// Gets the name of a y axis.
        /// </summary>
        /// <param name="index">Which axis name</param>
        /// <returns>Name of the y axis</returns>
        public string GetYAxisName(int index)
        {
            if (this._yaxisName != null)
            {
                // No bounds check: index must be 0..MaxYaxisNames-1 or this throws.
                return this._yaxisName[index];
            }
            return null;
        }

        /// <summary>
        /// Check if trace titles or scaling should be folded.
        /// </summary>
        /// <param name="isTitleSizeFixed"></param>
        /// <param name="allowFolding"></param>
        /// <param name="graphics"></param>
        /// <returns>If false, the title and scaling labels are disabled.</returns>
        private bool AutoSetTitleWidth(out bool isTitleSizeFixed, out bool allowFolding, IPlotRender graphics)
        {
            // A width set by the caller, even as a negative, is kept as the lower bound for the
            // automatic width.
            double save = Math.Abs(_rightWidth);
            bool decision = true;
            PlotSize sizeOfString = graphics.MeasureStringExact(Properties.Resources.TestCharacter, DrawFont);
            PlotSize characterSize = new PlotSize((int)sizeOfString.Width, (int)sizeOfString.Height);
            int heightInPixels = this.RectangleRegion.Bottom - this.RectangleRegion.Top; // pixels...
            int widthInPixels = this.RectangleRegion.Right - this.RectangleRegion.Left; // pixels...
            allowFolding = true;
            isTitleSizeFixed = false;
            double vertical;
            if (characterSize.Height != 0)
            {
                // Converts the graph height into character lines, e.g. 400 px over 16 px
                // characters gives 25 lines.
                vertical = heightInPixels / (double)characterSize.Height;
            }
            else
            {
                vertical = 100; // weird no font. will cause problems elsewhere, so has to be fixed.
            }
            int horizontal;
            if (characterSize.Width != 0)
            {
                horizontal = (int)(widthInPixels / characterSize.Width);
            }
            else
            {
                horizontal = 100; // weird no font. will cause problems elsewhere, so has to be fixed.
            }
            // With no traces decision stays true and _rightWidth is left as it was.
            if (_traceList.Count != 0)
            {
                int maxWidth = 1;
                double minWidth = 1.0;

                // which label is the largest...
                for (int index = 0; index < _traceList.Count; index++)
                {
                    int nextWidth = (_traceList[index].Title ?? string.Empty).Length;
                    if (nextWidth > maxWidth)
                    {
                        maxWidth = nextWidth;
                    }
                }
                // Titles longer than one character, or any scaling label, need at least 7
                // characters of width.
                if (maxWidth > 1 || _rightOfTrace == RightOfTrace.Scaling)
                {
                    minWidth = 7;
                }
                minWidth = Math.Max(minWidth, save); // set to save if > minwidth
                // Lines per trace title after reserving lines outside the traces and a gap between
                // titles, e.g. (25 - 3) / 4 - 0.25 = 5.25 lines.
                double availableVertical = (vertical - ApproximateLinesOutsideTraces) / _traceList.Count - MinimumTraceTitleGap;
                if (_rightOfTrace == RightOfTrace.Scaling)
                {
                    availableVertical -= 1;// Slightly tighter fit (to accommodate NLevel above
                    // the title at small levels)
                }
                // available vertical is not necessarily divisible into a whole number...
                _splitTitleLineCount = (int)(availableVertical + 0.3);
                // Below one line per trace the titles cannot be shown, so the right data is turned
                // off.
                if (_splitTitleLineCount < 1)
                {
                    // unable to handle the graph at any height.  Just remove it....
                    decision = false;
                } // unable to properly...
                else
                {
                    // keep lines within reasonable limits....
                    _splitTitleLineCount = Math.Min(10, _splitTitleLineCount);
                    // Width in characters per line. Narrow characters average 0.55 of the test
                    // character, and this factor grows with the line count. For a 40 character
                    // title on 4 lines: 40 * (0.55 + 0.45 * 4 / 4.5) / 4 = 9.5.
                    double widthWanted = (maxWidth * (DefaultAverageCharacterWidth + (1.0 - DefaultAverageCharacterWidth) * (_splitTitleLineCount / 4.5))) / _splitTitleLineCount;
                    this._rightWidth = Math.Max(minWidth, widthWanted);
                    // If the title needs more than the allowed percentage of the graph width in
                    // characters, the right data is dropped instead of squeezing the traces.
                    if (widthWanted > horizontal * (this._screenPercentageAllowed / 100))
                    {
                        // if the minimum we want is more than the allowable vertical space, bail....
                        decision = false;
                    } // goes past bottom of traces if applied
                } // found title in suitable form...
            } // Right-side axes found...
            return decision;
        }

        /// <summary>
        /// Calculates the width of the Y axis in pixels based on the stored values.
        /// </summary>
        /// <param name="sizeOfSingleCharacter">PlotSize in pixels of one character.</param>
        /// <param name="yaxisEnabled"></param>
        /// <returns>Pixels for Y axis()</returns>
        private int CalculateYaxisWidth(PlotSize sizeOfSingleCharacter, bool yaxisEnabled)
        {
            int pixelsForYaxis = 0;
            if (yaxisEnabled)
            {
                // space for the names...
                pixelsForYaxis = (int)(this._yaxisWidth * Convert.ToDouble(sizeOfSingleCharacter.Width)) // Max labels on Y axis size
                                                   + (int)sizeOfSingleCharacter.Width; // for the name...
                if (this._yaxisName != null)
                {
                    // Only name 0 is used for the overall width; one more character is reserved
                    // when it is set.
                    _yaxis.SetName(this._yaxisName[0], this._yaxisWidth + 1.3, 1);
                    if (this._yaxisName[0] != null)
                    {
                        pixelsForYaxis += (int)sizeOfSingleCharacter.Width;
                    }
                }
            }
            return pixelsForYaxis;
        }

        /// <summary>
        /// Does common connect formulae for rectangles...
        /// </summary>
        /// <param name="tracePositionIndex">Which trace in the display...</param>
        /// <param name="yTraceTop">Altered (if necessary) version of top of the trace itself.</param>
        /// <param name="yTraceBottom">Middle/bottom of the trace itself</param>
        /// <param name="yYAxisTop">Top of the axis.</param>
        /// <param name="yYAxisBottom">Bottom of the axis itself.</param>
        private void ConnectTraceRectangles(int tracePositionIndex, int yTraceTop, int yTraceBottom, ref int yYAxisTop, ref int yYAxisBottom)
        {
            // When stacking up, each trace's axis span starts one pixel above the previous span's
            // top, so the joined traces share no pixel. The first trace reaches down to its own
            // bottom.
            if (this._doTracesStackUp)
            {
                if (tracePositionIndex != 0)
                {
                    yYAxisBottom = yYAxisTop - 1;
                }
                else
                {
                    yYAxisBottom = yTraceBottom;
                }
                yYAxisTop = yTraceTop;
            }
            else
            {
                // When stacking down the order is reversed: each span starts just below the
                // previous bottom, and only the last trace uses its own top.
                if (tracePositionIndex != _traceList.Count - 1)
                {
                    yYAxisTop = yYAxisBottom + 1;
                }
                else
                {
                    yYAxisTop = yTraceTop;
                }
                yYAxisBottom = yTraceBottom;
            }
        }

        /// <summary>
        /// Picks the y value range for the cursor: the shared range when traces scale the same,
        /// else this trace's own range.
        /// </summary>
        private void CreateCursorRegionForOneTrace(TraceBase traceItem, PlotRectangle outerRect, int segmentIndex, int tracePositionIndex, PlotRectangle cursorRect, TraceVerticalArrangement verticalArrangement, double xRangeStart, double xRangeEnd, int currentTraceIndex, Scaling scaling, int yYAxisBottom, int yTraceTop)
        {
            double startOfRange, endOfRange; // value mapping to y axis...
            CursorRegion.CursorInputType type = traceItem.TraceXValueType();
            CursorRegion.CursorInputType secondType = traceItem.TraceYValueType();
            if (_areTracesScaledSame)
            {
                startOfRange = scaling.MinScaleFromLevel;
                endOfRange = scaling.MaxScaleToLevel;
            }
            else
            {
                startOfRange = scaling.ScalingInfoArray[currentTraceIndex]._scaleMinimum;
                endOfRange = scaling.ScalingInfoArray[currentTraceIndex]._scaleMaximum;
            }
            // for percent only.  otherwise it is 1
            double operationalBase;
            // operationalBase turns values into percent of the largest base, e.g. base 2000 gives
            // 0.05; with no positive base, values pass through unscaled.
            if (scaling.MaxBaseLevel > 0)
            {
                operationalBase = 100.0 / scaling.MaxBaseLevel;
            }
            else
            {
                operationalBase = 1.0;
            }
            // The outer rectangle is stretched to touch the neighbouring traces, so clicks between
            // traces still hit one of them.
            if (tracePositionIndex != 0)
            {
                outerRect.Height = yYAxisBottom - outerRect.Y;
            }
            if (tracePositionIndex != _traceList.Count - 1)
            {
                int oldPosition = outerRect.Y;
                outerRect.Y = yTraceTop;
                outerRect.Height = outerRect.Height + oldPosition - yTraceTop;
            }
            // Overlaid traces that are as tall as the offset between them would have overlapping
            // regions, so only the first gets a region unless overlaps are allowed.
            if (!_cursorInput.PermitOverlaps && _areTracesOverlaid && verticalArrangement.TraceHeightInPixels >= verticalArrangement.OffsetBetweenTraces && tracePositionIndex > 0)
            {
                return;
            }
            // Unsegmented traces register once. Segmented ones register per segment only when
            // shown segmented; otherwise they register once, on the last segment.
            if (traceItem.NumberOfSegments == 1)
            {
                traceItem.TraceNumber = currentTraceIndex;
                traceItem.CreateCursorRegion(outerRect, cursorRect, xRangeStart, xRangeEnd, startOfRange, endOfRange, 0, operationalBase);
                // add to the cursor structure...
                _cursorInput.Add(traceItem.PlottedRegion);
            } // not segmented...
            else
            {
                if (traceItem.DoSegmentedDisplay())
                {
                    CursorRegion region = new CursorRegion(type, secondType, traceItem[segmentIndex].TraceMinimumXdata(), traceItem[segmentIndex].TraceMaximumXdata(), startOfRange, endOfRange, traceItem.TraceType, operationalBase, traceItem.Name, currentTraceIndex)
                    {
                        Outer = new PlotRectangle(outerRect),
                        Inner = new PlotRectangle(cursorRect),
                        Skew = 0,
                        TraceId = traceItem.TraceId
                    };
                    traceItem[segmentIndex].PlottedRegion = region;
                    // add to the cursor structure...
                    _cursorInput.Add(region);
                }
                else
                {
                    if (segmentIndex == traceItem.NumberOfSegments - 1)
                    {
                        traceItem.TraceNumber = currentTraceIndex;
                        traceItem.CreateCursorRegion(outerRect, cursorRect, xRangeStart, xRangeEnd, startOfRange, endOfRange, 0, operationalBase);
                        _cursorInput.Add(traceItem.PlottedRegion);
                    }
                }
            }  // common segmented...
        }

        /// <summary>
        /// Only the first trace in position order maps the right axis; the cursor area covers the
        /// right axis labels, not the trace.
        /// </summary>
        private void CreateRightAxisCursorRegion(TraceBase traceItem, PlotRectangle outerRect, int segmentIndex, int tracePositionIndex, PlotRectangle cursorRect, TraceVerticalArrangement verticalArrangement, double rangeStart, double rangeEnd, int currentTraceIndex)
        {
            if (tracePositionIndex != 0)
            {
                return; // no mapping if it is not the first trace.....
            }
            CursorRegion.CursorInputType type = this._rightAxisType;
            CursorRegion.CursorInputType secondType = this._traceList[0].TraceXValueType();
            double valueRangeLow = this._rightAxis?.MinDataValue ?? 0;
            double valueRangeHigh = this._rightAxis?.MaxDataValue ?? 0;

            // Aligns with the slanted label area: from the trace area bottom, less the space below
            // and the offset height.
            cursorRect.Y = verticalArrangement.TraceAreaBottomY - verticalArrangement.PixelSpaceBelow - verticalArrangement.TraceOffsetHeight; // pixels allocated to labels...
            cursorRect.Height = verticalArrangement.TraceOffsetHeight; // area of labels - which is same as trace display area
            // When the axis goes to the top, the region also grows upward by the plot height,
            // matching DrawRightAxis.
            if (this._rightAxisToTop)
            {
                // Extend it up the height of the traces.  Traces have been drawn so I can tell the actual top...
                cursorRect.Y -= verticalArrangement.TracePlotHeight;
            } // over the top
            double skew;
            // Regions lean with the staggered axis only when there is stagger.
            if (verticalArrangement.TotalStagger != 0)
            {
                // skew it the same direction
                skew = this._skew;
            }
            else
            {
                skew = 0;
            }

            if (traceItem.NumberOfSegments == 1)
            {
                CursorRegion region = new CursorRegion(secondType, type, rangeStart, rangeEnd, valueRangeLow, valueRangeHigh, traceItem.TraceType, 1, traceItem.Name, currentTraceIndex)
                {
                    Outer = new PlotRectangle(outerRect),
                    Inner = new PlotRectangle(cursorRect),
                    Skew = skew
                };
                traceItem.PlottedRegion = region;
                this._cursorInput.Add(region);
            }
            else
            {
                // segments....
                CursorRegion region = new CursorRegion(secondType, type, traceItem[segmentIndex].TraceMinimumXdata(), traceItem[segmentIndex].TraceMaximumXdata(), valueRangeLow, valueRangeHigh, traceItem.TraceType, 1, this._traceList[0].Name, currentTraceIndex)
                {
                    Outer = new PlotRectangle(outerRect),
                    Inner = new PlotRectangle(cursorRect),
                    Skew = skew
                };
                traceItem[segmentIndex].PlottedRegion = region;
                this._cursorInput.Add(region);
            }
        }

        private void CreateTraceCursorRegions(TraceVerticalArrangement verticalArrangement, int tracePositionIndex, int currentTraceIndex, TraceBase traceItem, int segmentIndex, int fullWidthEachSegment, int widthOfAxisEachSegment, int traceTop, int traceBottom, Scaling scaling, PlotSize singleChar, PlotRectangle traceRectangleRegion, bool rightDataEnabled, double rangeStart, double rangeEnd)
         {
            PlotRectangle cursorRect = new PlotRectangle(traceRectangleRegion); // to store our cursor placement...
            PlotRectangle outerRect;
            if (!traceItem.DoSegmentedDisplay())
            {
                outerRect = new PlotRectangle(this.RectangleRegion);
                // With overlaid traces and titles or scaling on the right, the right data column
                // has its own regions, so the trace region stops short of it.
                if (rightDataEnabled) // right data splitting is interfering with the segmented data...
                {
                    if (this._areTracesOverlaid && (this._traceList.Count > 1))
                    {
                        if (((this._rightOfTrace == RightOfTrace.TraceTitle) || (this._rightOfTrace == RightOfTrace.Scaling)))
                        {
                            outerRect.Width -= (int)(Math.Abs(this._rightWidth) * singleChar.Width);
                        }
                    }
                }
            }
            else
            {
                outerRect = new PlotRectangle(traceRectangleRegion);
                // twice the space of an axis at each end....
                int sizeBreak = (fullWidthEachSegment - widthOfAxisEachSegment) / 2 - 2;
                if (sizeBreak > 0)
                {
                    outerRect.X -= sizeBreak;
                    outerRect.Width += (sizeBreak * 2);
                }
                // Segment regions cover the full graph height.
                outerRect.Y = RectangleRegion.Y; // so we can click beyond the top and bottom...
                outerRect.Height = RectangleRegion.Height;
                // but don't do this for the labels or the scale...
                if (segmentIndex == 0)
                {
                    outerRect.UpdateLeft(this.RectangleRegion.X);
                }
                if (segmentIndex == traceItem.NumberOfSegments - 1)
                {
                    outerRect.UpdateRight(this.RectangleRegion.Right);
                }
            } // segmented...

            // Make the main rectangle provide input for the first trace....
            if (this._rightAxis != null)
            {
                this.CreateRightAxisCursorRegion(traceItem, outerRect, segmentIndex, tracePositionIndex, cursorRect, verticalArrangement, rangeStart, rangeEnd, currentTraceIndex);
            } // the right axis is enabled...
            else
            {
                this.CreateCursorRegionForOneTrace(traceItem, outerRect, segmentIndex, tracePositionIndex, cursorRect, verticalArrangement, rangeStart, rangeEnd, currentTraceIndex, scaling, traceBottom, traceTop);
            } // When it is just one trace...
        }

        /// <summary>
        /// Draw the amplifier(s)
        /// </summary>
        /// <param name="graphics">To draw on</param>
        /// <param name="verticalArrangement">Vertical layout of the traces</param>
        /// <param name="rangeStartX">Start of the x range</param>
        /// <param name="rangeEndX">End of the x range</param>
        /// <param name="amplifierLeft">Left of the amplifier in pixels</param>
        /// <param name="amplifierWidth">Width of the amplifier in pixels</param>
        private void DrawAmplifiers(IPlotRender graphics, TraceVerticalArrangement verticalArrangement, double rangeStartX, double rangeEndX, int amplifierLeft, int amplifierWidth)
        {
            if (this._amplify != null)
            {
                PlotRectangle rect = new PlotRectangle(this.RectangleRegion);
                rect.X = amplifierLeft;
                rect.Width = amplifierWidth;

                // Staggered traces lean, so the amplifier gets the same skew and ends at the first
                // trace's top, not the area bottom.
                if (verticalArrangement.TotalStagger != 0)
                {
                    this._amplify.Skew = this._skew;
                    rect.UpdateBottom(verticalArrangement.TraceAreaBottomY - verticalArrangement.TraceHeightInPixels + verticalArrangement.PixelSpaceAbove);
                }
                else
                {
                    this._amplify.Skew = 0;
                }
                this._amplify.RectangleRegion = rect;
                this._amplify.SetRange(rangeStartX, rangeEndX); // only deals with the X range....

                this._amplify.Draw(graphics);
            } // there is a valid amplifier to draw....
        }

        /// <summary>
        /// Draw the amplify lines, adjusting for segments and/or stagger
        /// </summary>
        private void DrawAmplify(IPlotRender graphics, TraceVerticalArrangement verticalArrangement, int axisLeft, int axisRight, double rangeStart, double rangeEnd, int fullWidthEachSegment, int widthOfAxisEachSegment)
        {
            if (this._amplify != null)
            {
                PlotBrush textBrush = new PlotSolidColorBrush(this.AmplifyTextColor);
                PlotPen pen = new PlotPen(new PlotSolidColorBrush(this.AmplifyLineColor));
                {
                    this._amplify.DrawFont = this.DrawFont;
                    this._amplify.TextBrush = textBrush;
                    this._amplify.LinePen = pen;
                    // Segmentation is taken from the first trace only; one amplifier is drawn per
                    // segment, each clipped to that segment's axis width.
                    if (!this._traceList[0].DoSegmentedDisplay())
                    {
                        // old fashioned way: I am reconstructing just the clip area...
                        this.DrawAmplifiers(graphics, verticalArrangement, rangeStart, rangeEnd, axisLeft, axisRight - axisLeft);
                    }
                    else
                    {
                        // new way: all the segments are shown across one level
                        for (int currentSegment = 0; currentSegment < this._traceList[0].NumberOfSegments; currentSegment++)
                        {
                            TraceBase traceItem = this._traceList[0][currentSegment];
                            double valueMin = traceItem.TraceMinimumXdata();
                            double valueMax = traceItem.TraceMaximumXdata();
                            Int32 clippedLeft = axisLeft + (fullWidthEachSegment * currentSegment);
                            this.DrawAmplifiers(graphics, verticalArrangement, valueMin, valueMax, clippedLeft, widthOfAxisEachSegment);
                        }// for each segment...
                    }
                    // reset the brush to the usual black...
                    this._amplify.TextBrush = PlotBrush.Black;
                    this._amplify.LinePen = new PlotPen(PlotBrush.Black);
                }
            }
        }

        private void DrawAxis(IPlotRender graphics, bool xaxisEnabled, Int32 xXAxisLeft, int xXAxisRight, int yXAxis, ref int xXfullWidthEachSegment, ref int xXWidthOfAxisEachSegment, int yTraceAreaBottom)
        {
            // A segmented display gets one short x axis per segment, each with its own data range,
            // so _theXAxis ends on the last segment's range.
            if (!this._traceList[0].DoSegmentedDisplay())
            {
                if (xaxisEnabled)
                {
                    this._theXAxis.SetAxisPlace(xXAxisLeft, yXAxis, xXAxisRight, yXAxis);
                    this._theXAxis.NameColor = this.AxisNameColor;
                    this._theXAxis.LineColor = this.AxisLineColor;
                    this._theXAxis.ValueColor = this.AxisValueColor;
                    this._theXAxis.LineThickness = this.AxisLineThickness;
                    this._theXAxis.Draw(graphics);
                }
                else
                {
                    // With the x axis turned off by fitting (though asked for), a plain line still
                    // marks the bottom of the traces.
                    if (this._drawXaxis)
                    {
                        graphics.DrawLine(new PlotPen(PlotBrush.Black), new PlotPoint(xXAxisLeft, yTraceAreaBottom + 1), new PlotPoint(xXAxisRight, yTraceAreaBottom + 1));
                    }
                }
            }
            // Segmented data...
            else
            {
                this.GetSegmentSpacing(graphics, xXAxisLeft, xXAxisRight, this._traceList[0].NumberOfSegments, out xXfullWidthEachSegment, out xXWidthOfAxisEachSegment);
                for (int segmentSequence = 0; segmentSequence < this._traceList[0].NumberOfSegments; segmentSequence++)
                {
                    Double minData = this._traceList[0][segmentSequence].TraceMinimumXdata();
                    Double maxData = this._traceList[0][segmentSequence].TraceMaximumXdata();
                    this._theXAxis.SetDataRange(minData, maxData, false);
                    if (xaxisEnabled)
                    {
                        this._theXAxis.SetAxisPlace(xXAxisLeft + xXfullWidthEachSegment * segmentSequence, yXAxis, xXAxisLeft + xXfullWidthEachSegment * segmentSequence + xXWidthOfAxisEachSegment, yXAxis);
                        this._theXAxis.DrawFont = this.DrawFont;
                        this._theXAxis.Draw(graphics);
                    }
                    else
                    {
                        if (this._drawXaxis)
                        {
                            graphics.DrawLine(new PlotPen(PlotBrush.Black), new PlotPoint(xXAxisLeft + xXfullWidthEachSegment * segmentSequence, yTraceAreaBottom + 1), new PlotPoint(xXAxisLeft + xXfullWidthEachSegment * segmentSequence + xXWidthOfAxisEachSegment, yTraceAreaBottom + 1));
                        } // draw the line across the bottom to indicate cutoffs....
                    } // to make the separation bottom area clear...
                }
            } // segmented...
        }

        private void DrawBatchOfTraces(IPlotRender graphics, TraceVerticalArrangement verticalArrangement)
        {
            // Pixels each trace takes in the batch; if traces don't join, the space above and
            // below is taken off.
            double stagger = verticalArrangement.OffsetBetweenTraces;
            if (!this._tracesMustJoin)
            {
                stagger -= verticalArrangement.PixelSpaceAbove + verticalArrangement.PixelSpaceBelow;
            }
            // A negative stagger draws nothing.
            if (stagger >= 0)
            {
                // figure out how many...
                int tracesInBatch = (int)(this._groupHeight / stagger);
                // if we can't fit one trace, we crash too often...
                if (tracesInBatch < 1)
                {
                    tracesInBatch = 1;
                }
                // Display the traces...
                int tracesSoFar = 0;
                int traceStart = 0;
                if (this._superTrace != null)
                {
                    for (int index = 0; index < this._traceList.Count; index++)
                    {
                        tracesSoFar++;
                        // Draws a batch when it is full, or at the last trace to flush the rest.
                        if (tracesSoFar == tracesInBatch || index == this._traceList.Count - 1)
                        {
                            this._superTrace.SetTraces(this._traceList, traceStart, tracesSoFar);
                            this._superTrace.Draw(graphics);  // draw the subtraces...
                            tracesSoFar = 0;
                            traceStart = index + 1;
                        } // each batch of traces....
                    } // For all traces...
                }
            }
        }

        private void DrawGraphTraces(TraceVerticalArrangement verticalArrangement, IPlotRender graphics, int leftOfXAxis, int rightOfXAxis, int positionOfYAxis, PlotSize singleChar, ClashBox clashbox, int pixelRightDataSpace)
        {
            // Plot the backdrop....
            if (this._showBackdrop && verticalArrangement.AreTracesOverlaid)
            { // Backdrop....
                this.PlotBackdrop(graphics, positionOfYAxis, verticalArrangement.TraceAreaBottomY - verticalArrangement.PixelSpaceBelow, verticalArrangement.TracePlotHeight, verticalArrangement.TotalStagger, verticalArrangement.TraceOffsetHeight, leftOfXAxis, rightOfXAxis);
            }
            // Draw the trace, assume no need to worry about the X and the Y axis work.... (since it is all handled by te trace.)...
            if (this._superTrace != null)
            {
                // For a supertrace, we give it all the rectangles and start and end...
                this._superTrace.SetAxes(this._theXAxis, this._rightAxis);
                // A grouping other than All or Batch draws nothing through the super trace.
                switch (this._traceGrouping)
                {
                    case TraceGrouping.All:
                        this._superTrace.SetTraces(this._traceList, 0, this._traceList.Count);
                        this._superTrace.Draw(graphics);
                        break;
                    case TraceGrouping.Batch:
                        // Old fashioned way won't work if there are too many traces to fit...
                        DrawBatchOfTraces(graphics, verticalArrangement);
                        break;
                }
            } // we have a super trace....
            else
            {
                //Draw the highlights....
                for (int index = 0; index < this._traceList.Count; index++)
                {
                    this._traceList[index].DrawHighlight(graphics);
                }

                // Draw the trace top titles...
                if ((this.TraceTopTitleLines > 0) && (verticalArrangement.PixelSpaceAbove >= singleChar.Height))
                {
                    this.DrawTraceTopTitles(graphics, singleChar, leftOfXAxis, pixelRightDataSpace, clashbox);
                }
                // Draw the traces...
                for (int index = 0; index < this._traceList.Count; index++)
                {
                    // trace...
                    this._traceList[index].DrawFont = this.DrawFont;
                    this._traceList[index].Draw(graphics);
                }
            }
        }

        private void DrawRightAxis(IPlotRender graphics, TraceVerticalArrangement verticalArrangement, int pixelRightDataSpace)
        {
            // one pixel right of the axis labels (to be filled in...)
            int pixelsRightDataCorner = this.RectangleRegion.Right - pixelRightDataSpace; // For right data, start here if there are axis labels
            switch (this._rightOfTrace)
            {
                case RightOfTrace.Axis:
                    {
                        if (this._rightAxis != null)
                        {
                            int yScalingPosition = verticalArrangement.TraceAreaBottomY - verticalArrangement.TraceOffsetHeight;
                            if (this._rightAxisToTop)
                            {
                                yScalingPosition -= verticalArrangement.TracePlotHeight;
                            }
                            // The right axis leans from the bottom right corner, back by
                            // TotalStagger, up to the scaling top, matching the trace stagger.
                            this._rightAxis.SetAxisPlace(pixelsRightDataCorner - verticalArrangement.TotalStagger, verticalArrangement.TraceAreaBottomY, pixelsRightDataCorner, yScalingPosition); // note we can't just change the X axis.
                            if (verticalArrangement.TotalStagger != 0)
                            {
                                // skew it the same direction
                                this._rightAxis.Skew = this._skew;
                            }
                            this._rightAxis.DrawFont = this.DrawFont;
                            this._rightAxis.NameColor = this.AxisNameColor;
                            this._rightAxis.LineColor = this.AxisLineColor;
                            this._rightAxis.ValueColor = this.AxisValueColor;
                            this._rightAxis.LineThickness = this.AxisLineThickness;
                            this._rightAxis.Draw(graphics);
                        } // We need a y axis....
                    }

                    break;
                default:
                    break;
            } // looking for a placeholder for our axis....
        }

        private void DrawRightData(IPlotRender graphics, PlotSize sizeOfSingleCharacter, int traceAreaBottomPixel, int pixelRightDataSpace, ref int scalingLines)
        {
            if (this.DrawFont == null)
            {
                return;
            }
            // one pixel right of the axis labels (to be filled in...)
            int pixelsRightDataCorner = this.RectangleRegion.Right - pixelRightDataSpace; // For right data, start here if there are axis labels
            PlotFont smallFont = new PlotFont(this.DrawFont.Face, this.DrawFont.Size * 0.75F);
            {
                double minimumTractBase;
                int heightTitleInPixels;
                // The right side text uses a font at 0.75 size, so line height scales the same
                // way.
                heightTitleInPixels = (int)(sizeOfSingleCharacter.Height * 0.75F);
                if (this._rightOfTrace == RightOfTrace.Scaling)
                {
                    scalingLines = 1; // has one scaling lines per trace....
                } // scaling took an additional line
                switch (this._rightOfTrace)
                {
                    case RightOfTrace.Scaling:
                    case RightOfTrace.TraceTitle:
                        {
                            // allot lines roughly to each available trace...
                            double verticalTotalSpace = (traceAreaBottomPixel - RectangleRegion.Top) / (double)(sizeOfSingleCharacter.Height);
                            // Character lines available for each trace's right side text.
                            double verticalLines = verticalTotalSpace / _traceList.Count;   // available on-screen height of a normal font

                            double fontScale = 1;
                            int maximumPixelSizeRequired = (MaxLabel.Length + 8);// Effectively in characters.  Whole point of this is to keep the coords in view...
                            // Titles narrower than the "NL:" label plus 8 characters count as
                            // folded and need an extra scaling line.
                            bool titleIsFolded = Math.Abs(this._rightWidth) < (maximumPixelSizeRequired * fontScale);

                            // fits lines to traces, reducing font size until line size doesn't force fixing.
                            // but only to what we consider the minimum appropriate size...
                            while ((fontScale > 0.6) && ((verticalLines / (fontScale * fontScale)) < this._splitTitleLineCount + scalingLines * (1 + (titleIsFolded ? 1 : 0)) + MinimumTraceTitleGap))
                            {
                                fontScale -= 0.1; // step font down a notch
                                titleIsFolded = Math.Abs(this._rightWidth) < (maximumPixelSizeRequired * fontScale); // see if we folded now
                            }
                            // This shouldn't allow an excessively small size...
                            fontScale = Math.Max(0.6, fontScale);
                            // show the required traces....
                            int top = this.FindTopOfFirstTrace();  // start along the trace list here.....
                            string stringSplitChars = string.IsNullOrEmpty(_delimiters) ?  " " : _delimiters;  // returns stored delimiters...
                            // Walks traces top to bottom on screen; transpose maps the screen slot
                            // back to a list index when stacking down.
                            for (int showIndex = this._traceList.Count - 1; showIndex >= 0; showIndex--)
                            {
                                // if we are stacking up, we start at the bottom...
                                int transpose = this._doTracesStackUp ? showIndex : this._traceList.Count - showIndex - 1;
                                TraceBase traceItem = this._traceList[transpose];
                                PlotRectangle rectangleTrace = new PlotRectangle(traceItem.LabelRectangleRegion);
                                // Text goes no higher than its own trace's top, but can be pushed
                                // below it by the text above.
                                if (rectangleTrace.Top > top)
                                {
                                    top = rectangleTrace.Top;
                                }
                                minimumTractBase = 0;
                                for (int segment = 0; segment < traceItem.NumberOfSegments; segment++)
                                {
                                    double traceBase = traceItem[segment].TraceAbsoluteBase();
                                    minimumTractBase = Math.Max(minimumTractBase, traceBase);
                                }
                                // get the position of the next trace title...
                                top += (int)(heightTitleInPixels * 1.2);
                                // get output rectangle
                                // Will not display until they fit...
                                bool storeRegion = ((this._cursorInput != null) && (this._areTracesOverlaid) && (this._traceList.Count > 1) && ((this._rightOfTrace == RightOfTrace.TraceTitle) || (this._rightOfTrace == RightOfTrace.Scaling)));
                                PlotRectangle rectangleOutput = new PlotRectangle
                                {
                                    Y = top - heightTitleInPixels,
                                    X = pixelsRightDataCorner + 1
                                };
                                rectangleOutput.Width = RectangleRegion.Right - rectangleOutput.X;

                                int xStringStart = pixelRightDataSpace - (int)sizeOfSingleCharacter.Width / 2; // un-expand it from the half size above..
                                if (this._rightOfTrace == RightOfTrace.Scaling && this._showNormalizeValue)
                                {
                                    // Scaling
                                    minimumTractBase = this.GetNormalizingLevel().ScalingInfoArray[transpose]._scaleBase;
                                    BaseFormat outputString = new BaseFormat(minimumTractBase);
                                    PlotSolidColorBrush brush = new PlotSolidColorBrush(traceItem.TraceColor);
                                    {
                                        // perform on display string, since it is the same.....
                                        string str = MaxLabel + " " + outputString.ValueAsString();
                                        EnhancedStringDisplay setOne = new EnhancedStringDisplay(str, stringSplitChars, graphics,
                                            xStringStart, (int)sizeOfSingleCharacter.Height, 1, true, false, 0, false, false,
                                            false, false, smallFont, true);
                                        setOne.StringFont = smallFont;
                                        setOne.Xstart = pixelsRightDataCorner;
                                        setOne.Ystart = top;
                                        setOne.Display(str, brush);
                                        top = setOne.NextLine;
                                    }
                                    // They will be drawn one pixelline higher than this...
                                }
                                // In Scaling mode the title is always drawn, even when empty.
                                if ((this._rightOfTrace == RightOfTrace.Scaling) || ((this._rightOfTrace == RightOfTrace.TraceTitle) && (!string.IsNullOrEmpty(traceItem.Title))))
                                {
                                    // Trace title
                                    PlotSolidColorBrush brush = new PlotSolidColorBrush(traceItem.TraceColor);
                                    {
                                        EnhancedStringDisplay setOne = new EnhancedStringDisplay(traceItem.Title ?? string.Empty, stringSplitChars, graphics, xStringStart, (int)sizeOfSingleCharacter.Height, 1, true, false/* don't center for right axis*/, 0, false, false, false, false, smallFont, true);
                                        setOne.Xstart = pixelsRightDataCorner;
                                        setOne.Ystart = top;
                                        setOne.StringFont = smallFont;
                                        setOne.DisplaySplit(brush);
                                        top = setOne.NextLine;
                                    }
                                }
                                if (storeRegion)
                                {
                                    if (this._cursorInput != null)
                                    {
                                        // The region covers from the first text line down to the
                                        // last.
                                        rectangleOutput.UpdateBottom(top - heightTitleInPixels);
                                        this._cursorInput.Add(new CursorRegion(CursorRegion.CursorInputType.CursorNone, CursorRegion.CursorInputType.CursorNone, 0, 1, 0, 1, traceItem.TraceType, 1, traceItem.Name, transpose) { Outer = rectangleOutput, Inner = rectangleOutput, TraceId = traceItem.TraceId });
                                    }
                                }
                            }
                        }

                        break;
                    default:
                        break;
                } // What kind of labelling to recommend....
            } // acquired a font...
        }

        /// <summary>
        /// Runs twice per Draw: with setupAxisOnly true it only positions and measures the y axis
        /// so label widths are known, then with false it draws axes, traces and cursor regions.
        /// Resets the largest y label length first so each pass measures from zero.
        /// </summary>
        private void DrawTraces(IPlotRender graphics, TraceVerticalArrangement verticalArrangement, PlotSize singleChar, int xXAxisLeft, int xXAxisRight, int pixelSpaceRight, Boolean yAxisEnabled, int xYAxis, Collision collision, ClashBox clashbox, Boolean rightDataEnabled, bool setupAxisOnly, Scaling scaling, int pixelRightDataSpace)
        {
            int yTraceTop = 0;
            int yTraceBottom = 0;
            int fullWidthEachSegment = 0; // only matters for segmented displays....
            int widthOfAxisEachSegment = 0;
            this._yaxisLargestLabelLength = 0;

            if (this.UpdatePlotRectangle)
            {
                _plotRectangle.Y = verticalArrangement.TraceAreaTopY;
                _plotRectangle.Height = verticalArrangement.TraceAreaBottomY - verticalArrangement.TraceAreaTopY;
            }

            bool yAxisWasChanged = false;
            // tracePositionIndex is the screen slot counted from the bottom; currentTraceIndex is
            // the list index, reversed when stacking down.
            for (int tracePositionIndex = 0; tracePositionIndex < this._traceList.Count; tracePositionIndex++)
            {
                int currentTraceIndex;
                if (this._doTracesStackUp)
                {
                    currentTraceIndex = tracePositionIndex;
                }
                else
                {
                    currentTraceIndex = this._traceList.Count - tracePositionIndex - 1;
                }
                TraceBase traceItem = this._traceList[currentTraceIndex];
                if (traceItem.DoSegmentedDisplay())
                {
                    this.GetSegmentSpacing(graphics, xXAxisLeft, xXAxisRight, traceItem.NumberOfSegments, out fullWidthEachSegment, out widthOfAxisEachSegment);
                } // segmented data...
                for (int segmentIndex = 0; segmentIndex < traceItem.NumberOfSegments; segmentIndex++)
                {
                    // Overlaid traces move right by StaggerPerTrace per slot and up by
                    // OffsetBetweenTraces per slot.
                    int staggerStart = (int)(verticalArrangement.StaggerPerTrace * tracePositionIndex);
                    int traceAreaPosition = verticalArrangement.TraceAreaBottomY - (int)(verticalArrangement.OffsetBetweenTraces * tracePositionIndex);  // current area anchored onto the y axis...
                    if (this._tracesMustJoin)
                    {
                        traceAreaPosition -= verticalArrangement.PixelSpaceBelow;
                    }
                    int traceTop = traceAreaPosition - verticalArrangement.TraceHeightInPixels;
                    int traceLeft;
                    int traceRight;
                    if (!traceItem.DoSegmentedDisplay())
                    {
                        // not segmented...
                        traceLeft = xXAxisLeft + staggerStart;
                        traceRight = xXAxisRight + staggerStart;
                    }
                    else
                    {
                        traceLeft = xXAxisLeft + staggerStart + fullWidthEachSegment * segmentIndex;
                        traceRight = traceLeft + widthOfAxisEachSegment;
                    }
                    // assume bottom to top.  Each attached to one another.
                    if (this._tracesMustJoin)
                    {
                        this.ConnectTraceRectangles(tracePositionIndex, traceTop, traceAreaPosition, ref yTraceTop, ref yTraceBottom);
                    }
                    else
                    {
                        yTraceBottom = traceAreaPosition - verticalArrangement.PixelSpaceBelow;
                        yTraceTop = traceTop + verticalArrangement.PixelSpaceAbove;
                    }

                    if (yAxisEnabled)
                    {
                        // Overlaid traces share one y axis, drawn only for the bottom slot.
                        if (!this._areTracesOverlaid || (tracePositionIndex == 0))
                        {
                            this._yaxis.SetAxisPlace(xYAxis, yTraceBottom, xYAxis, yTraceTop);
                            this.DrawYAxis(tracePositionIndex, traceItem, scaling, currentTraceIndex, verticalArrangement, setupAxisOnly, graphics);
                            this._yaxis.SetupOnly = false; // back to normal.
                        }
                    } // drawn a yaxis...
                    // This rectangle permits mouse movement beyond the traces (no cursor input for x axis) , but doesn't include the labels or the price scale...
                    PlotRectangle outerRectangle = new PlotRectangle
                    {
                        X = traceLeft - (int)(this._yAxisOffsetAmount * singleChar.Width) + 1,
                        Y = traceTop
                    };
                    outerRectangle.Width = traceRight + pixelSpaceRight + 1 - outerRectangle.X;
                    outerRectangle.Height = yTraceBottom + 1 - outerRectangle.Y;
                    PlotRectangle rectangleTraceLabel = new PlotRectangle(traceLeft, yTraceTop, traceRight - traceLeft, yTraceBottom - yTraceTop);// Device size rectangles. Y axis off to the left....
                    TraceBase renderTrace = traceItem[segmentIndex];
                    renderTrace.LabelRectangleRegion = outerRectangle;
                    renderTrace.RectangleRegion = rectangleTraceLabel;
                    renderTrace.Collision = collision;
                    renderTrace.RenderedMarkers = this.RenderedMarkers;
                    if (renderTrace is XyTraceBase xyTrace && this.FormatProvider != null)
                    {
                        xyTrace.FormatProvider = this.FormatProvider;
                    }
                    renderTrace.ClashBox = clashbox;
                    renderTrace.Amplifier = _amplify;
                    renderTrace.TraceNumber = currentTraceIndex;

                    // Ensures that all the traces are scaled relative to one another...
                    if (this._traceList.Count > 1 && this._areTracesScaledSame)
                    {
                        yAxisWasChanged = true;
                        // We reset, even if there are segments...
                        renderTrace.SetScalingMode(NormalMode.Absolute, scaling.MinLevel, scaling.MaxLevel);
                    }
                    // Draw an x axis at the zero level of each trace which is not overlaid....
                    if ((tracePositionIndex != 0) && (verticalArrangement.TracePlotHeight > (singleChar.Height / 2)) && (this._extraXAxes) && (!this._areTracesOverlaid) && (!setupAxisOnly))
                    {
                        this.PlotAxisBaseline(graphics, traceAreaPosition, traceLeft, traceRight);
                    } // want an axis line at the zero level whenever possible.....
                    if (this._cursorInput != null && !setupAxisOnly)
                    {
                        this.CreateTraceCursorRegions(verticalArrangement, tracePositionIndex, currentTraceIndex, traceItem, segmentIndex, fullWidthEachSegment, widthOfAxisEachSegment, traceTop, yTraceBottom, scaling, singleChar, rectangleTraceLabel, rightDataEnabled, this._theXAxis.MinDataValue, this._theXAxis.MaxDataValue);
                    } //Cursor object enabled...
                } // Draw one segment (or one trace) at a time
            }
            if (!setupAxisOnly)
            {
                this.DrawGraphTraces(verticalArrangement, graphics, xXAxisLeft, xXAxisRight, xYAxis, singleChar, clashbox, pixelRightDataSpace);
            }
            if (yAxisWasChanged)
            {
                this.ResetSpecialScaling(scaling.ScalingInfoArray);
            }
        }

        private void DrawTraceTopTitles(IPlotRender graphics, PlotSize sizeOfSingleCharacter, int xAxisLeft, int pixelRightDataSpace, ClashBox boxList)
        {
            if (this.DrawFont == null)
            {
                return;
            }
            int top;
            int testLeft;
            int testRight;
            PlotRectangle rect = new PlotRectangle(this.RectangleRegion);
            testRight = rect.Right - pixelRightDataSpace; // For right data, start here if there are axis labels
            testLeft = xAxisLeft;
            // Titles start at the top trace and move down; each stays inside its trace and below
            // the one before.
            top = this.FindTopOfFirstTrace();  // start along the trace list here.....
            // Map each trace when possible...
            for (int showIndex = this._traceList.Count - 1; showIndex >= 0; showIndex--)
            {
                // if we are stacking up, we start at the bottom...
                int transpose = this._doTracesStackUp ? showIndex : this._traceList.Count - showIndex - 1;
                TraceBase traceItem = this._traceList[transpose];
                PlotRectangle rectangleTrace = new PlotRectangle(traceItem.LabelRectangleRegion);
                if (rectangleTrace.Top > top)
                {
                    top = rectangleTrace.Top;
                }
                // get the position of the next trace title...
                top += (int)(sizeOfSingleCharacter.Height * (1.0 + this._traceTopTitleGapFromTop));
                // get output rectangle
                // Will not display until they fit...
                PlotRectangle rectangleOutput = new PlotRectangle
                {
                    Y = top,
                    X = testLeft + 1
                };
                rectangleOutput.Width = this.RectangleRegion.Right - rectangleOutput.X;
                int width = testRight - testLeft;
                // Display the title...
                if (!string.IsNullOrEmpty(traceItem.TopTitle))
                {
                    PlotSolidColorBrush brush = new PlotSolidColorBrush(traceItem.TraceColor);
                    {
                        string topTitle = traceItem.TopTitle;
                        EnhancedStringDisplay setOne = new EnhancedStringDisplay(topTitle, string.Empty, graphics, width, (int)sizeOfSingleCharacter.Height, 1, true, true, top + 1, this.CenterTraceTopTitle, false, false, false, DrawFont, true);
                        setOne.StringFont = this.DrawFont;
                        // A centred title is drawn centred on Xstart, so Xstart is the middle of the width.
                        setOne.Xstart = this.CenterTraceTopTitle ? testLeft + width / 2 : testLeft;
                        setOne.Ystart = top;
                        setOne.DisplaySplit(brush);
                        EnhancedStringDisplay measure = new EnhancedStringDisplay(topTitle, string.Empty, graphics, width, (int)sizeOfSingleCharacter.Height, 1, true, true, top + 1, this.CenterTraceTopTitle, false, false, false, DrawFont, true);
                        measure.StringFont = this.DrawFont;
                        measure.Xstart = testLeft;
                        measure.Ystart = top;
                        int result = measure.GetLength();
                        // Records the title's space so other drawn items can avoid it.
                        int titleLeft = this.CenterTraceTopTitle ? testLeft + (width - result) / 2 : testLeft;
                        boxList.Add(titleLeft, titleLeft + result, rectangleTrace.Top, (int)(rectangleTrace.Top + sizeOfSingleCharacter.Height * 1.1), null);
                    }
                }
            }
        }

        private void DrawYAxis(int tracePositionIndex, TraceBase traceItem, Scaling scaling, int currentTraceIndex, TraceVerticalArrangement verticalArrangement, bool setupAxisOnly, IPlotRender graphics)
        {
            int positionTop = verticalArrangement.TraceAreaTopY;
            int positionBottom = verticalArrangement.TraceAreaBottomY;
            string name;
            // Percent axis: the range is turned into percent of the chosen base, e.g. 500..2000
            // over base 2000 gives 25..100.
            if (traceItem.PercentYScale && scaling.MaxBaseLevel != 0)
            {
                double scaleMinim;
                double scaleMaxim;
                double myScaleBase;
                bool shortenAxis = false;
                // Set the data range of the y axis
                if (this._traceList.Count == 1)
                {
                    scaleMinim = scaling.ScalingInfoArray[currentTraceIndex]._scaleMinimum;
                    scaleMaxim = scaling.ScalingInfoArray[currentTraceIndex]._scaleMaximum;
                    myScaleBase = scaling.MaxBaseLevel;
                } // set last...
                else if (this._areTracesScaledSame)
                {
                    scaleMinim = scaling.MinLevel;
                    scaleMaxim = scaling.MaxLevel;
                    myScaleBase = scaling.AllBase;
                }
                else if (this._rightOfTrace == RightOfTrace.Scaling)
                {
                    //allow different scaling
                    scaleMinim = scaling.ScalingInfoArray[currentTraceIndex]._scaleMinimum;
                    scaleMaxim = scaling.ScalingInfoArray[currentTraceIndex]._scaleMaximum;
                    myScaleBase = scaling.ScalingInfoArray[currentTraceIndex]._scaleBase;
                    // A zero base is treated as 1 to avoid dividing by zero.
                    if (myScaleBase == 0)
                    {
                        myScaleBase = 1;
                    }
                }
                else
                {
                    // same
                    scaleMinim = scaling.ScalingInfoArray[currentTraceIndex]._scaleMinimum;
                    scaleMaxim = scaling.ScalingInfoArray[currentTraceIndex]._scaleMaximum;
                    myScaleBase = scaling.MaxBaseLevel;
                    shortenAxis = true;
                }
                scaleMinim = scaleMinim / myScaleBase * 100.0;
                scaleMaxim = scaleMaxim / myScaleBase * 100.0;
                scaleMinim = IntCheck(scaleMinim);
                scaleMaxim = IntCheck(scaleMaxim);
                // A zero width range falls back to 0..100 so the axis can still show labels.
                if (scaleMinim != scaleMaxim)
                {
                    this._yaxis.SetDataRange(scaleMinim, scaleMaxim, shortenAxis);
                }
                else
                {
                    // not so useful, so initialize the whole trace as it plots to the axis...
                    this._yaxis.SetDataRange(0, 100, shortenAxis);
                }
            }
            else
            {
                // show all go by default...
                double scaleMinim;
                double scaleMaxim;
                if (this._areTracesScaledSame)
                {
                    scaleMinim = scaling.MinScaleFromLevel;
                    scaleMaxim = scaling.MaxScaleToLevel;
                }
                else
                {
                    // need to resync scaling (there are two objects involved)
                    scaleMinim = scaling.ScalingInfoArray[currentTraceIndex]._scaleMinimum;
                    scaleMaxim = scaling.ScalingInfoArray[currentTraceIndex]._scaleMaximum;
                }
                if (scaleMinim != scaleMaxim)
                {
                    // Writes the range back into scaling, so the shared levels later follow this
                    // trace.
                    scaling.MinLevel = scaleMinim;
                    scaling.MaxLevel = scaleMaxim;
                    this._yaxis.SetDataRange(scaleMinim, scaleMaxim, false);
                    // NOTE: want to do the to string conversion in the axis, so we don' have over precision....
                }
                else
                {
                    // ensure that all are the same...(should already be done)
                    this._yaxis.SetDataRange(0, 100, false);
                }
            } // Go by defaults for a normal y axis
            this._yaxis.ExponentialScale = traceItem.ExponentialYScale;
            if (this._yaxis.ExponentialScale)
            {
                this._yaxis.MinimumLabelVerticalGap = 0.9;
            }
            else
            {
                this._yaxis.MinimumLabelVerticalGap = 0.6;
            }
            // Trace indexes past the name array use name 0.
            name = this._yaxisName != null ? currentTraceIndex >= 0 && currentTraceIndex < MaxYaxisNames ? this._yaxisName[currentTraceIndex] : this._yaxisName[0] : string.Empty; // trap for dodgy...
            if (!string.IsNullOrEmpty(name))
            {
                this._yaxis.SetAlternateNamePosition(false, 0, 0);
                if (!this.GlobalYAxisLabel)
                {
                    // name every y axis's title individually (but we scale it a fair bit down if more than 1
                    this._yaxis.SetName(name, this._yaxisWidth + 1.3, this._traceList.Count);
                }
                else
                {
                    // With one global label, a stacked graph names only the middle trace's axis,
                    // and places the name along the whole trace area.
                    if (tracePositionIndex == this._traceList.Count / 2 || this._areTracesOverlaid)
                    {
                        if (this.GlobalYAxisLabel)
                        {
                            this._yaxis.SetName(name, this._yaxisWidth + 1.3, 1);
                            if (!this._areTracesOverlaid)
                            {
                                // on the left when it is the first axis....
                                this._yaxis.SetAlternateNamePosition(true, positionTop, positionBottom);
                            }
                        } // only do it once at central axis position...
                        else
                        {
                            //Don't show it if global is not enabled...
                            this._yaxis.SetName(null, this._yaxisWidth + 1.3, 1);
                        }
                    }     // display only the center axis
                    else
                    {
                        // clean out the previous ones.
                        this._yaxis.SetName(null, this._yaxisWidth + 1.3, 1);
                    }
                }
            } // got a name to use...
            else
            {
                this._yaxis.SetName(null, this._yaxisWidth, 1);
            }
            this._yaxis.SetupOnly = setupAxisOnly;
            this._yaxis.NameColor = this.AxisNameColor;
            this._yaxis.LineColor = this.AxisLineColor;
            this._yaxis.ValueColor = this.AxisValueColor;
            this._yaxis.LineThickness = this.AxisLineThickness;
            this._yaxis.Draw(graphics);

            // Vertical and horizontal grid lines...
            if (this.HorizontalGridLines || this.VerticalGridLines)
            {
                if (!this._yaxis.SetupOnly) // real!
                {
                    // Grid lines use the axis colour lightened by 50.
                    PlotPen gridPen = new PlotPen(new PlotSolidColorBrush(this.AxisGridLineColor.A == 0 ? DrawnRectangle.GetHighlightColor(this.AxisLineColor, 50) : this.AxisGridLineColor));
                    {
                        // The zero line is drawn with its own colour and thickness when enhanced.
                        PlotPen zeroPen = this.AxisGridLinesEnhanceZero
                            ? new PlotPen(new PlotSolidColorBrush(this.AxisGridLineZeroColor), DrawnRectangle.GetPenWidth(graphics, this.AxisGridZeroLineThickness))
                            : null;
                        AxisGridLinePlotter plotter = new AxisGridLinePlotter(graphics, gridPen, zeroPen);
                        plotter.DrawGridLines(this._theXAxis, this._yaxis, this.HorizontalGridLines, this.VerticalGridLines, this.SparseGridLines, this.AxisGridLinesEnhanceZero);
                    }
                }
            }
            // Maintain largest...
            this._yaxisLargestLabelLength = Math.Max(this._yaxisLargestLabelLength, this._yaxis.LargestLabelSize);
        }

        private void EstimateXAxisWidth(TraceVerticalArrangement verticalArrangement, int xYAxis, int pixelYAxisOffset, int pixelSpaceRight, int pixelRightDataSpace, ref PlotSize singleChar, out int xXAxisLeft, out int xXAxisRight, out int pixelsFromLabelsToRightData)
        {
            // The gap is cast to int before multiplying, so fractional gaps round down, e.g. 1.5
            // gives 1 character.
            pixelsFromLabelsToRightData = (int)(this._rightGapFromGraph * singleChar.Width);
            // This also determines if we can fit the y axis pieces
            if (verticalArrangement.AreTracesOverlaid)
            {
                // should move this to somewhere else, but doesn't belong in the X axis....
                verticalArrangement.TotalStagger = (int)(verticalArrangement.TraceOffsetHeight * Math.Tan(this._skew * (Math.PI / 180)));
                // With one trace this divides by zero; the layout sets overlaid only with more
                // than one trace.
                verticalArrangement.StaggerPerTrace = (double)verticalArrangement.TotalStagger / (double)(this._traceList.Count - 1);
            } // we have an overlapping set of traces...
            xXAxisLeft = xYAxis + pixelYAxisOffset;
            xXAxisRight = this.RectangleRegion.Right - pixelSpaceRight - verticalArrangement.TotalStagger - pixelRightDataSpace - pixelsFromLabelsToRightData;
        }

        private int FindTopOfFirstTrace()
        {
            int result = 0;
            if (this._traceList.Count > 0)
            {
                int select = this._doTracesStackUp ? this._traceList.Count - 1 : 0;
                result = this._traceList[select].LabelRectangleRegion.Top + 1; // assume one...
            }
            return result;
        }

        private bool FitHorizontal(TraceVerticalArrangement verticalArrangement, out int xXAxisLeft, out int xXAxisRight, int xYAxis, int pixelYAxisOffset, int pixelSpaceRight, ref int pixelRightDataSpace, PlotSize singleChar, ref bool yAxisEnabled, ref bool rightDataEnabled)
        {
            int pixelsFromLabelsToRightData;
            this.EstimateXAxisWidth(verticalArrangement, xYAxis, pixelYAxisOffset, pixelSpaceRight, pixelRightDataSpace, ref singleChar, out xXAxisLeft, out xXAxisRight, out pixelsFromLabelsToRightData);
            // Gives up in steps when under two characters are left: first the stagger, then the y
            // axis, then the right data; fails only if still too narrow.
            if ((xXAxisLeft >= xXAxisRight - 2 * singleChar.Width))
            {
                // alter/remove stagger effect.
                verticalArrangement.TotalStagger = 0;
                verticalArrangement.StaggerPerTrace = 0;
                xXAxisRight = this.RectangleRegion.Right - pixelSpaceRight - pixelRightDataSpace - pixelsFromLabelsToRightData;
                if (xXAxisLeft >= (xXAxisRight - 2 * singleChar.Height))
                {
                    // Too wide - chuck out the y axis name and any labels...
                    if (yAxisEnabled)
                    {
                        yAxisEnabled = false;
                        xXAxisLeft = this.RectangleRegion.Left + pixelYAxisOffset;
                        if (xXAxisLeft >= (xXAxisRight - 2 * singleChar.Height))
                        {
                            // Too wide without the y axis...
                            if (rightDataEnabled)
                            {
                                rightDataEnabled = false;
                                pixelRightDataSpace = 0;
                                xXAxisRight = this.RectangleRegion.Right - pixelSpaceRight;
                                if (xXAxisLeft >= (xXAxisRight - singleChar.Height))
                                {
                                    // wow.  graph is tiny!...
                                    return false;
                                } // if still too shallow...
                            } // try removing the right axis....
                            else
                            {
                                // nope.  Too far......
                                return false;
                            }
                        } // too wide to fit
                    }
                    else
                    {
                        return false; // too wide to fit....
                    }
                }
            }
            return true;
        }

        private bool FitTraces(ref PlotSize sizeOfSingleCharacter, ref bool xaxisEnabled, out int xXAxisLeft, out int xXAxisRight, ref bool yaxisEnabled, TraceVerticalArrangement verticalArrangement, ref bool rightDataEnabled, int pixelYAxisOffset, int pixelSpaceRight, ref int pixelRightDataSpace, int xYAxis, ref int yXAxis)
        {
            // Both fits run even if one fails, since each may change the shared layout values.
            bool verticalDecision = verticalArrangement.FitVertical(sizeOfSingleCharacter, ref xaxisEnabled, ref yXAxis, this._tracesMustJoin, this._traceList.Count, this.RectangleRegion.Bottom, this._elevation);
            bool horizontalDecision = this.FitHorizontal(verticalArrangement, out xXAxisLeft, out xXAxisRight, xYAxis, pixelYAxisOffset, pixelSpaceRight, ref pixelRightDataSpace, sizeOfSingleCharacter, ref yaxisEnabled, ref rightDataEnabled);
            // fit vertically/horizontally, and know what to keep
            return verticalDecision && horizontalDecision;
        }

        internal Scaling GetNormalizingLevel()
        {
            double maximum = 0;
            double minimum = 0;
            double maximumBase = 0; // keeep track of the largest base (for percentages), especially overlapping traces...
            int traceCount;
            // One ScalingInformation per trace, combined over its segments; the same index is used by
            // DrawYAxis and ResetSpecialScaling.
            ScalingInformation[] scale = new ScalingInformation[this._traceList.Count];
            double allMinimum = 1.0E+50;
            double allMaximum = -1.0E+50;
            double allBase = 0;
            NormalMode firstMode = NormalMode.PercentBase;
            double firstMinPercent = 0;
            double firstMaxPercent = 100;
            traceCount = 0;
            int transferCount = 0;
            while (traceCount < this._traceList.Count)
            {
                int segmentCount;
                double rangeMinimum = 1.0E+50;
                double rangeMaximum = -1.0E+50;
                double rangeBase = 0;
                double rangeMaxPercent = 1.0E+50;
                double rangeMinPercent = -1.0E+50;
                ScalingInformation nextScale;
                nextScale = new ScalingInformation();
                for (segmentCount = 0; segmentCount < this._traceList[traceCount].NumberOfSegments; segmentCount++)
                {
                    double minPercent, maxPercent;
                    this._traceList[traceCount][segmentCount].GetScalingModeExtended(out nextScale._normalMode, out nextScale.baseMode, out nextScale._scaleMinimum, out nextScale._scaleMaximum, out nextScale._scaleMinPercent, out nextScale._scaleMaxPercent, out minPercent, out maxPercent, out nextScale._scaleBase);
                    // The names are crossed (min into rangeMaxPercent and max into
                    // rangeMinPercent); only their largest absolute value is used, as allBase.
                    rangeMaxPercent = Math.Min(minPercent, rangeMaxPercent);
                    rangeMinPercent = Math.Max(maxPercent, rangeMinPercent);
                    rangeMinimum = Math.Min(rangeMinimum, nextScale._scaleMinimum);
                    rangeMaximum = Math.Max(rangeMaximum, nextScale._scaleMaximum);
                    rangeBase = Math.Max(rangeBase, nextScale._scaleBase);
                    // Mode and percent range come only from the first segment of the first trace.
                    if (traceCount == 0 && segmentCount == 0)
                    {
                        maximum = nextScale._scaleMaximum;
                        minimum = nextScale._scaleMinimum;
                        maximumBase = nextScale._scaleBase;
                        firstMode = nextScale._normalMode;
                        firstMinPercent = nextScale._scaleMinPercent;
                        firstMaxPercent = nextScale._scaleMaxPercent;
                    }
                    else
                    {
                        maximum = Math.Max(maximum, nextScale._scaleMaximum);
                        minimum = Math.Min(minimum, nextScale._scaleMinimum);
                        maximumBase = Math.Max(maximumBase, nextScale._scaleBase);
                    } // 2nd or later time through loop...
                } // through all the segments in this trace...
                nextScale._scaleMinimum = rangeMinimum;
                nextScale._scaleMaximum = rangeMaximum;
                nextScale._scaleBase = rangeBase;
                scale[transferCount] = nextScale;

                allMinimum = Math.Min(allMinimum, rangeMinimum);
                allMaximum = Math.Max(allMaximum, rangeMaximum);
                double largestRange = Math.Abs(rangeMinPercent) > Math.Abs(rangeMaxPercent) ? Math.Abs(rangeMinPercent) : Math.Abs(rangeMaxPercent);
                allBase = Math.Max(allBase, largestRange);
                traceCount++;
                transferCount++;
            }
            // With shared percent scaling, the shared range is the first trace's percent range of
            // allBase, e.g. base 5000 at 0..50% gives 0..2500.
            if (this._traceList.Count > 1 && this._areTracesScaledSame && (firstMode == NormalMode.PercentBase))
            {
                // Need to build a corresponding output range for the axis....
                allMinimum = allBase * firstMinPercent / 100.0;
                allMaximum = allBase * firstMaxPercent / 100.0;
            }
            return new Scaling(scale) { MinLevel = allMinimum, MaxLevel = allMaximum, AllBase = allBase, MinScaleFromLevel = minimum, MaxScaleToLevel = maximum, MaxBaseLevel = maximumBase };
        }

        /// <summary>
        /// Determines the spacing between the segments in pixels (various widths...)
        /// </summary>
        /// <param name="graphics">Device context...></param>
        /// <param name="xaxisLeft">Incoming left point of axis pixels</param>
        /// <param name="xaxisRight">Incoming right point of axis pixels</param>
        /// <param name="segmentCount">Number of segments in trace</param>
        /// <param name="segmentWidthInPixels">Outgoing segment width in pixels</param>
        /// <param name="segmentAxisWidthInPixels">Outgoing segment axis width in pixels</param>
        private void GetSegmentSpacing(IPlotRender graphics, int xaxisLeft, int xaxisRight, int segmentCount, out int segmentWidthInPixels, out int segmentAxisWidthInPixels)
        {
            PlotSize sizeFloat = graphics.MeasureStringExact(Properties.Resources.TestCharacter, DrawFont);
            PlotSize characterSize = new PlotSize((int)sizeFloat.Width, (int)sizeFloat.Height);
            // Splits the axis width evenly; the axis in each segment is 2.5 characters narrower to
            // leave a gap.
            segmentWidthInPixels = (xaxisRight - xaxisLeft + 1) / segmentCount;
            // segmentCount must be at least 1.
            segmentAxisWidthInPixels = segmentWidthInPixels - 5 * (int)characterSize.Width / 2;
        }

        private int InitializePixelRightDataSpace(IPlotRender graphics, PlotSize rSingleChar, ref bool bRightDataEnabled, ref bool bFixedTitleFontSize, ref bool bPermitFolding)
        {
            int pixelRightDataSpace = 0;

            switch (this._rightOfTrace)
            {
                // normal scaling, with blank area.....
                case RightOfTrace.Blank:
                    // this defined the blank area at the top right (eventually fill it with useful stuff...
                    pixelRightDataSpace = (int)(Math.Abs(this._rightWidth) * rSingleChar.Width);
                    break;
                case RightOfTrace.Axis:
                    // this defined the blank area at the top right (eventually fill it with useful stuff...
                    pixelRightDataSpace = (int)(Math.Abs(this._rightWidth) * rSingleChar.Width);
                    break;

                case RightOfTrace.TraceTitle:
                case RightOfTrace.Scaling:
                    // A width of zero or less asks for automatic sizing; if the title can't fit,
                    // the right data is turned off.
                    if (this._rightWidth <= 0)
                    {
                        // Width unspecified.  We need to make sure we can fit that title.
                        if (this.AutoSetTitleWidth(out bFixedTitleFontSize, out bPermitFolding, graphics))
                        {
                            pixelRightDataSpace = (int)(Math.Abs(this._rightWidth) * rSingleChar.Width);
                        }
                        else
                        {
                            pixelRightDataSpace = 0;
                            bRightDataEnabled = false; // supress the title, since we couldn't fit it with the width specified...
                        } // supress the label/title...
                    } // returned and set the right width...
                    else
                    {
                        pixelRightDataSpace = (int)(Math.Abs(this._rightWidth) * rSingleChar.Width);
                    } // using a predefined size...
                    break;

                case RightOfTrace.ScanIndex:
                    // reverts to a blank
                    pixelRightDataSpace = (int)(Math.Abs(this._rightWidth) * rSingleChar.Width);
                    break;
                default:
                    break;
            } //Specified at the right mid?
            return pixelRightDataSpace;
        }

        private TraceVerticalArrangement InitializeVerticalArrangement(PlotSize sizeOfSingleCharacter)
        {
            return new TraceVerticalArrangement
            {
                AreTracesOverlaid = this._traceList.Count > 1 && this._areTracesOverlaid,
                PixelSpaceAbove = (int)(this._spaceAboveAmount * sizeOfSingleCharacter.Height) + this._spaceAbovePixelAdjusment,
                PixelSpaceBelow = (int)(this._xAxisOffsetAmount * sizeOfSingleCharacter.Height),
                TracesAreGrouped = (this._superTrace != null)
            };
        }

        private void InitYAxisWidth()
        {
            // Adds 0.1 character to the longest label; never goes below the default width.
            double testYaxisWidth = this.YAxisLargestLabelLength + 0.1;
            this._yaxisWidth = this._defaultYaxisWidth;
            if (this._yaxisWidth < testYaxisWidth)
            {
                this._yaxisWidth = testYaxisWidth;
            }
        }

        private void PlotAxisBaseline(IPlotRender graphics, int traceBottom, int traceLeft, int traceRight)
        {
            PlotPen penTheAxisLine = new PlotPen(new PlotSolidColorBrush(this.AxisLineColor), DrawnRectangle.GetPenWidth(graphics, AxisLineThickness));
            int yTraceBottom = traceBottom + 1;
            graphics.DrawLine(penTheAxisLine, new PlotPoint(traceLeft, yTraceBottom), new PlotPoint(traceRight, yTraceBottom));
        }

        private void PlotBackdrop(IPlotRender graphics, int xYAxis, int yBackdropBottom, int pixelsPerTrace, int totalStagger, int traceOffsetHeight, int xXAxisLeft, int xXAxisRight)
        {
            // A slanted panel from the y axis back along the stagger, then a rectangle behind the
            // traces, drawn from below the first trace up to the last.
            PlotPoint[] shape = new PlotPoint[4];
            PlotBrush brushToUse = new PlotSolidColorBrush(this._backdropColor);
            {
                shape[0].X = xYAxis;
                shape[0].Y = yBackdropBottom;
                shape[1].X = xYAxis;
                shape[1].Y = yBackdropBottom - pixelsPerTrace;
                shape[2].X = xYAxis + totalStagger;
                shape[2].Y = shape[1].Y - traceOffsetHeight;
                shape[3].X = xYAxis + totalStagger;
                shape[3].Y = yBackdropBottom - traceOffsetHeight;
                graphics.DrawFastFigure(brushToUse, new PlotPen(PlotBrush.Black), shape, shape.Length, false, true);
                
                // Right rectangle...
                PlotRectangle rectangleBottomRight = new PlotRectangle();
                rectangleBottomRight.X = xXAxisLeft + totalStagger;
                rectangleBottomRight.Width = xXAxisRight + totalStagger - rectangleBottomRight.X;
                rectangleBottomRight.Y = (int)shape[2].Y;
                rectangleBottomRight.Height = (int)shape[3].Y - rectangleBottomRight.Y;
                graphics.DrawRectangle(brushToUse, new PlotPen(PlotBrush.Black), rectangleBottomRight);
                
            }
        }

        private void ResetSpecialScaling(ScalingInformation[] scaling)
        {
            for (int index = 0; index < this._traceList.Count; index++)
            {
                ScalingInformation scale = scaling[index];
                // Only single-segment traces are restored; segmented traces keep the shared
                // absolute scaling.
                if (this._traceList[index].NumberOfSegments == 1)
                {
                    if (scale._normalMode == NormalMode.Absolute)
                    {
                        this._traceList[index].SetScalingMode(scale._normalMode, scale._scaleMinimum, scale._scaleMaximum);
                    }
                    else
                    {
                        // it is not absolute anymore, but has to be reset....
                        this._traceList[index].SetScalingMode(scale._normalMode, scale._scaleMinPercent, scale._scaleMaxPercent);
                    }
                } // segments not changed....
            }
        }

        /// <summary>
        /// Specifies whether the x and y axes are drawn.
        /// </summary>
        /// <param name="xaxis">True to draw configured x axis, false to not.</param>
        /// <param name="yAxis">True to draw configured y axis, false to not.</param>
        public void SetAxes(bool xaxis, bool yAxis)
        {
            this._drawXaxis = xaxis;
            this._drawYaxis = yAxis;
        }

        /// <summary>
        /// Sets the names of the axes for the left axis.
        /// </summary>
        /// <param name="xname">Name to use of the x axis</param>
        /// <param name="yname">Name to use of the y axis</param>
        /// <param name="index">Which axis name this is 0 (default) to MaxYAxisNames - 1</param>
        public void SetAxisNames(string xname, string yname, int index)
        {
            this._xAxisName = xname;
            // Negative index throws; indexes past the array are ignored.
            if (this._yaxisName != null && index < this._yaxisName.Length)
            {
                this._yaxisName[index] = yname;
            }
        }

        /// <summary>
        /// Sets the backdrop parameters.
        /// </summary>
        /// <param name="showBackdrop">Show under the trace?</param>
        /// <param name="color">PlotColor of the backdrop</param>
        public void SetBackdrop(Boolean showBackdrop, PlotColor color)
        {
            this._showBackdrop = showBackdrop;
            this._backdropColor = color;
        }

        /// <summary>
        /// Sets the base mode of the traces
        /// </summary>
        /// <param name="baseMode">Base mode to set the traces to</param>
        public void SetBaseMode(BaseMode baseMode)
        {
            if (_traceList != null)
            {
                foreach (TraceBase trace in _traceList) { trace.BaseModeForTrace = baseMode; }
            }
        }

        /// <summary>
        /// Allows system to show the yscale as exponential
        /// </summary>
        /// <param name="hasExponentialYScale">True if an exponential y scale should be used.</param>
        public void SetExponentialYScale(Boolean hasExponentialYScale)
        {
            if (_traceList != null)
            {
                for (Int32 index = 0; index < _traceList.Count; index++)
                {
                    _traceList[index].ExponentialYScale = hasExponentialYScale;
                }
            }
        }

        /// <summary>
        /// Sets whether we allow x axes to be drawn for each trace
        /// </summary>
        /// <param name="extra">True to enable additional x axes to be drawn (for each trace).</param>
        public void SetExtraXAxes(Boolean extra)
        {
            this._extraXAxes = extra;
        }

        /// <summary>
        /// PlotFont used to draw axes and associated items.
        /// </summary>
        /// <param name="font">PlotFont to use for the axes</param>
        public void SetFont(PlotFont font)
        {
            this._theXAxis.DrawFont = font;
            this._yaxis.DrawFont = font;
            this.DrawFont = font;
        }

        /// <summary>
        /// Sets an object which can be used to represent the plotted x axis and CursorInput data values
        /// as indices on the plot to act as indices into our own data structures).
        /// </summary>
        /// <param name="indexToData">An object which represents this indexing system.</param>
        public void SetIndexToData(IndexToData indexToData)
        {
            this._indexToData = indexToData;
        }

        /// <summary>
        /// Allows traces to overlay.  May require an amplifier to be useful
        /// </summary>
        /// <param name="overlay">True if traces overlay (often with an amplifier)</param>
        /// <param name="elevation">Elevation is the number of degrees above the horizontal we are elevated.  This makes the top of the number of pages more visible...</param>
        /// <param name="skew">Skew is the number of degrees that the overlaid traces will appear to the left of the default pitch independent of the elevation (which will always be the vertical direction)...</param>
        public void SetOverlay(Boolean overlay, double elevation, double skew)
        {
            this._areTracesOverlaid = overlay;
            // Elevation and skew are clamped to 0..90 degrees.
            this._elevation = Math.Min(90, elevation);
            this._elevation = Math.Max(0, this._elevation);
            this._skew = Math.Min(90, skew);
            this._skew = Math.Max(0, this._skew);
        }

        /// <summary>
        /// Allows our y axis to be a percentage of the highest trace.
        /// </summary>
        /// <param name="hasPercentYScale">True if the y scale is shown as a percentage.</param>
        /// <summary>
        /// Mirror style: values below the X axis are labelled as positive values.
        /// </summary>
        public void SetAbsoluteYScale(bool absoluteScale)
        {
            this._yaxis.AbsoluteScale = absoluteScale;
            foreach (var trace in this._traceList)
            {
                trace.AbsoluteScale = absoluteScale;
            }
        }

        /// <summary>
        /// Sets whether the normalization (scaling) value is written at the right of each trace.
        /// </summary>
        public void ShowNormalizeValue(bool show)
        {
            this._showNormalizeValue = show;
        }

        /// <summary>
        /// The largest base (displayed maximum) of all traces; 0 with no traces.
        /// </summary>
        public double GetMaxDisplayedIntensity()
        {
            double result = 0;
            for (int index = 0; index < this.GetTraceCount(); index++)
            {
                result = Math.Max(result, this.GetMaxForTrace(index));
            }

            return result;
        }

        public void SetPercentYScale(Boolean hasPercentYScale)
        {
            if (_traceList != null)
            {
                for (Int32 index = 0; index < _traceList.Count; index++)
                {
                    _traceList[index].PercentYScale = hasPercentYScale;
                }
            }
        }

        /// <summary>
        /// Defines the area to the right of the traces (or below the traces if you are stacking up instead of overlaying the traces).
        /// </summary>
        /// <param name="rightOfTrace">What kind of information should be displayed in the space next to the trace</param>
        /// <param name="width">The width in typical character heights of the space.  If rightOfTrace is specified, and the size is less than or equal to zero, the system wil attempt to figure out a suitable size.  If no fit is possible, the size is forced to zero.</param>
        /// <param name="gapFromGraph">Shim between the graph and the axis.  </param>
        /// <param name="axis">An axis specification constructed by the user.  Use new Axis() to construct one if you don't have one.</param>
        /// <param name="type">Type of data to use from the data list: the user may elect to specify a different coordinate system than the one contained within the trace or traces passsed.</param>
        /// <param name="extendRightAxisToTop">Draws enclosing lines for the attached axis, and extend it to the top of the traces.</param>
        public void SetRightOfTrace(RightOfTrace rightOfTrace, double width, double gapFromGraph, Axis axis, CursorRegion.CursorInputType type, Boolean extendRightAxisToTop)
        {
            this._rightOfTrace = rightOfTrace;
            this._rightWidth = width;
            this._rightAxis = axis;
            this._rightAxisType = type;
            this._rightAxisToTop = extendRightAxisToTop;
            this._rightGapFromGraph = gapFromGraph;
        }

        /// <summary>
        /// Specifies how to split titles to the right of traces.
        /// </summary>
        /// <param name="delimiter">Delimiters in the title to suggest how to  split the title.  Blank designates AutoSplit.</param>
        /// <param name="lineCount">Maximum number of lines available to the right-side label (used mainly for string splitting.)</param>
        public void SetRightTitleSplit(string delimiter, Int32 lineCount)
        {
            _delimiters = delimiter;
            _splitTitleLineCount = lineCount;
        }

        /// <summary>
        /// Sets how to normalize the traces.
        /// </summary>
        /// <param name="yaxisMinimum">Numeric value leftmost of traces (or the bottom of traces...)</param>
        /// <param name="yaxisMaximum">Numeric value rightmost of traces (or the top of traces...)</param>
        /// <param name="normalMode">How the trace will be scaled.  Absolute scales it to the given levels. PercentBase scales it to the given percentages of the base (usually the highest maximum). PercenMax scales it to the given percentages of the maximum (the highest trace per trace). </param>
        /// <param name="areSegmentedTracesPresent">True if any traces are segmented.</param>
        public void SetScalingMode(double yaxisMinimum, double yaxisMaximum, NormalMode normalMode, out bool areSegmentedTracesPresent)
        {
            areSegmentedTracesPresent = false;
            foreach (TraceBase trace in this._traceList)
            {
                if (trace.NumberOfSegments > 1)
                {
                    areSegmentedTracesPresent = true;
                }
                double maxLevel = -1.0E+50;
                double[] levels = new double[trace.NumberOfSegments];
                for (int index = 0; index < trace.NumberOfSegments; index++)
                {
                    levels[index] = trace[index].TraceBaseValue();
                    maxLevel = Math.Max(maxLevel, levels[index]);
                } // for each segment
                for (int index = 0; index < trace.NumberOfSegments; index++)
                {
                    // fix the scaling level for this segment...
                    double scaling = levels[index] > 0 ? (maxLevel / levels[index]) : 1.0;
                    trace[index].SetScalingMode(normalMode, yaxisMinimum * scaling, yaxisMaximum * scaling);
                } // for each segment in trace...
            } // each trace
        }

        /// <summary>
        /// Displays trace and axes with specified spacings.
        /// </summary>
        /// <param name="xaxisOffset">Number of pixel heights offset of the bottom of the x axis from the bottom of the graph.  This does not include the axis itself.</param>
        /// <param name="yAxisOffset">Number of pixel heights offset of the left of the y axis from the left of the graph.  This does include the axis itself.</param>
        /// <param name="spaceAbove">Space above as a percentage of the font.  For 125% point, send in 1.25.</param>
        /// <param name="spaceRight">Positive space on the right margin as a percentage of the font.  For 125% point, send in 1.25.</param>
        /// <param name="abovePixelAdjustment">Amount to add in adjustment to the space above the traces (exists to control physical pixel changes on various platforms).</param>
        public void SetSpacing(Double xaxisOffset, Double yAxisOffset, Double spaceAbove, Double spaceRight, Double abovePixelAdjustment)
        {
            // Negative spacing is clamped to zero.
            this._xAxisOffsetAmount = Math.Max(0, xaxisOffset);
            this._yAxisOffsetAmount = Math.Max(0, yAxisOffset);
            this._spaceAboveAmount = Math.Max(0, spaceAbove);
            this._spaceOnRightAmount = Math.Max(0, spaceRight);
            this._spaceAbovePixelAdjusment = (int)Math.Max(0, abovePixelAdjustment);
        }

        /// <summary>
        /// Sets the initial range of the X axis to be displayed.
        /// </summary>
        /// <param name="start">Start of the range.</param>
        /// <param name="end">End of the range.</param>
        /// <param name="altStart">Start of the alternate range.</param>
        /// <param name="altEnd">End of the alternate range.</param>
        public void SetXRange(double start, double end, double altStart, double altEnd)
        {
            for (int index = 0; index < this._traceList.Count; index++)
            {
                this.SetXRange(index, start, end, altStart, altEnd);
            }
        }

        /// <summary>
        /// Sets the initial range of the X axis to be displayed for a trace here.
        /// </summary>
        /// <param name="traceIndex">Index of the trace.</param>
        /// <param name="start">Start of the range.</param>
        /// <param name="end">End of the range.</param>
        /// <param name="altStart">Start of the alternate range.</param>
        /// <param name="altEnd">End of the alternate range.</param>
        public void SetXRange(int traceIndex, double start, double end, double altStart, double altEnd)
        {
            int startIndex = 0;
            int endIndex = 0;
            if (this._indexToData != null)
            {
                GenericRange<Int32> pair = this._indexToData.RangeToIndex(start, end);
                startIndex = pair.Low;  // index containing the start of the range...
                endIndex = pair.High;
            }
            // Every call resets the shared x axis, so with many traces the last call's range is
            // kept.
            this._theXAxis.SetDataRange(start, end, false);
            for (int segmentIndex = 0; segmentIndex < this._traceList[traceIndex].NumberOfSegments; segmentIndex++)
            {
                if (!this._traceList[traceIndex].DoSegmentedDisplay())
                {
                    // normal...
                    this._traceList[traceIndex][segmentIndex].SetRange(start, end, altStart, altEnd);
                    if (this._indexToData != null)
                    {
                        this._traceList[traceIndex].SetIndexRange(startIndex, endIndex);
                    }
                }
                else
                {
                    // segmented display way....
                    double minimum = this._traceList[traceIndex][segmentIndex].TraceMinimumXdata();
                    double maximum = this._traceList[traceIndex][segmentIndex].TraceMaximumXdata();
                    this._traceList[traceIndex][segmentIndex].SetRange(minimum, maximum);
                    // don't define alternate range...
                } //Segmented display control...
            }
        }

        /// <summary>
        /// Adds or clears a specified string at the tick value of zero and below the x axis.
        /// </summary>
        /// <param name="add">True if adding a text string</param>
        /// <param name="label">String to be put below the zero point on the x axis.</param>
        public void SetXTickLabel(bool add, string label)
        {
            this._theXAxis.SetTickLabel(add, label);
        }

        /// <summary>
        /// Sets the overall width of the yaxis in characters.
        /// </summary>
        /// <param name="yAxisWidth"></param>
        public void SetYAxisWidth(double yAxisWidth)
        {
            // Sets both the current and default width, at least 1 character.
            this._defaultYaxisWidth = this._yaxisWidth = Math.Max(1, yAxisWidth); // default at least 1
        }

        /// <summary>
        /// Draws traces together as one super trace.
        /// </summary>
        /// <param name="super"></param>
        /// <param name="grouping"></param>
        /// <param name="groupHeight"></param>
        internal void SetSuperTrace(SuperTraceBase super, TraceGrouping grouping, Int32 groupHeight)
        {
            this._superTrace = super;
            this._traceGrouping = grouping;
            this._groupHeight = groupHeight;
        }

        /// <summary>
        /// Removes any tiny fractional offset from the value.
        /// </summary>
        /// <param name="value">Value to adjust</param>
        /// <returns>Adjusted value</returns>
        private static double IntCheck(double value)
        {
            // Snaps values within 1e-7 of a nonzero integer to it, e.g. 99.99999999 becomes 100;
            // values near 0 are left as they are.
            int rounded = (int)(value + 0.5);
            double returnValue = value;
            if (rounded != 0 && Math.Abs(value - rounded) <= 0.0000001)
            {
                returnValue = rounded;
            }
            return returnValue;
        }

        /// <summary>
        /// How to group to a "super trace"
        /// Internal
        /// </summary>
        public enum TraceGrouping
        {
            /// <summary>
            /// Group all traces in one trace, create a composite
            /// </summary>
            All,
            /// <summary>
            /// Break up into batches of this many traces.  Mainly useful for staggering
            /// or overlaying subsets.  Must be enough space high enough to allow at least
            /// one trace subset to be drawn...
            /// </summary>
            Batch,
        }

        #region inner class

        /// <summary>
        /// Result of GetNormalizingLevel: per trace ranges plus shared levels. DrawYAxis may
        /// overwrite MinLevel and MaxLevel.
        /// </summary>
        internal class Scaling
        {
            public Scaling(ScalingInformation[] info)
            {
                this.ScalingInfoArray = info;
            }

            public double AllBase { get; set; }

            public double MaxBaseLevel { get; set; }

            public double MaxLevel { get; set; }

            public double MaxScaleToLevel { get; set; }

            public double MinLevel { get; set; }

            public double MinScaleFromLevel { get; set; }

            public ScalingInformation[] ScalingInfoArray { get; set; }
        }
        #endregion inner class

    }
}
