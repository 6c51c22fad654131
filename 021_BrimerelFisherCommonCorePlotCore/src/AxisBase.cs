using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    ///   Methods, properties, and delegate references common to XAxis and YAxis
    /// </summary>
    public class AxisBase : DrawnRectangle
    {
        public AxisBase()
            : base()
        {
            MinimumHorizontalLabelGap = 3.0;
            MinimumLabelVerticalGap = 0.5;
        }

        #region "Properties"

        /// <summary>
        ///   The <see cref="IFormatProvider"/> to use when a label value is converted to a <see cref="String"/>
        /// </summary>
        /// <remarks>
        ///   The default format is the en-US culture.
        ///   If another culture is used, results in the plot may differ on different machines/settings.
        /// </remarks>
        public IFormatProvider FormatProvider { get; set; } = new CultureInfo("en-US");

        #endregion "Properties"

        #region "Public methods and properties"
        /// <summary>
        ///   Whether the axis scale is absolute
        /// </summary>
        public bool AbsoluteScale { get; set; }

        /// <summary>
        ///   Set if you want the axis to pass through 0 rather than bottom edge
        /// </summary>
        public bool AxisAtZero { get; set; }
        
        /// <summary>
        ///   The difference between the current max and min values
        /// </summary>
        public double DataRange => MaxDataValue - MinDataValue;
        
        /// <summary>
        ///   Whether to draw the tick marks with 36 and 18-minute steps
        /// </summary>
        public bool DecimalMinor { get; set; }
        
        /// <summary>
        ///   Whether or not to draw a line only and no tick mark labels
        /// </summary>
        /// <remarks>
        ///   No tick labels and uses whatever else is set in PlotStringFormat.
        /// </remarks>
        public bool DrawLineOnly { get; set; }
        
        /// <summary>
        ///   Flip to use exponential values for the tick marks
        /// </summary>
        public bool ExponentialScale { get; set; }
        
        /// <summary>
        ///   Index of the first element in the scan
        /// </summary>
        public int FirstCategory { get; set; }

        /// <summary>
        ///   Value in the middle of 2 typical tick marks where the first value occurs
        /// </summary>
        /// <remarks>
        ///   Modified in <see cref="DrawTickMarks"/> to the value the axis needs for the graph based on data.
        ///   Adjusts when the the data neatly fits, it does not, or another graph has already set this to a common value.
        ///   For instance, `[0, 86, 100, 200]` modifies to 0 (instead of 1) because it neatly fits,
        ///   `[0, 86.001, 100, 200]` modifies to 1.5 because 0 is too far away and 2 is more centered,
        ///   and `[88.2, 188.2]` modifies to 93.2 because the setup graph for the first `DrawAxis` called sets this to 93.2
        /// </remarks>
        public double FirstTickValue { get; protected set; }

        /// <summary>
        ///   Whether the format string should be used for formatting tick mark labels
        /// </summary>
        public bool IsLabelFormatted { get; set; }

        protected const int LargestNumberOfDecimalPlaces = 12;

        /// <summary>
        ///   String format of the tick mark labels
        /// </summary>
        public string LabelFormat { get; set; }

        /// <summary>
        ///   Gap between the typical tick marks of two subsequent axes in double values
        /// </summary>
        public double LabelStepValue
        {
            get;

            // value (might be a cached value based on the data range) is affected by:
            // data range (max, min)
            // axis length (width or height)
            // MinimumHorizontalLabelGap - for xaxis or yaxis when width > height
            // MinimumLabelVerticalGap - for yaxis when width <= height
            set;
        }
        
        /// <summary>
        ///   Largest character count needed for a tick mark label
        /// </summary>
        /// <remarks>
        ///   For a numeric axis, the character count of the largest numeric tick mark
        /// </remarks>
        public int LargestLabelSize { get; protected set; }

        /// <summary>
        ///   If not specified, the default <see cref="DrawLine"/> method of PlotControl is called
        /// </summary>
        public DrawLine LineDelegate { get; set; }

        /// <summary>
        ///   The maximum value in the data range
        /// </summary>
        public double MaxDataValue { get; set; }

        /// <summary>
        ///   The minimum value in the data range
        /// </summary>
        public double MinDataValue { get; set; }

        /// <summary>
        ///   The required gap between tick marks along the x axis
        /// </summary>
        public double MinimumHorizontalLabelGap { get; set; }

        /// <summary>
        ///   The required gap between tick marks along the y axis
        /// </summary>
        public double MinimumLabelVerticalGap { get; set; }
        
        /// <summary>
        ///   If not specified, the default <see cref="PlotControl.DrawRotatedText"/> method is called
        /// </summary>
        public DrawRotatedText RotateDelegate { get; set; }

        /// <summary>
        /// Whether to only layout the axis
        /// </summary>
        /// <remarks>
        /// For auto-axis
        /// </remarks>
        public bool SetupOnly { get; set; }

        /// <summary>
        ///   Whether the last value in the data range should be shown as a tick mark label
        /// </summary>
        /// <remarks>
        ///   The last tick mark is the value at after the last labelStepValue tick mark value that is by the data range after the labelStepValue tick mark.
        ///   If that value is within 1/50th of labelStepValue tick mark of the max value in the data range,
        ///   that tick mark is eliminated.
        /// </remarks>
        public bool ShowFinalValue { get; set; }
        
        /// <summary>
        ///   If not specified, the dummy <see cref="PlotControl.StringSize"/> method of PlotControl is called.
        ///   This should be set so it returns an appropriate font size
        /// </summary>
        public StringSize SizeDelegate { get; set; }

        /// <summary>
        ///   Whether the tick marks should draw over the axis line
        /// </summary>
        public bool TickAbove { get; set; }

        /// <summary>
        ///   Whether the tick marks should draw left or below the axis line when false, or right or above when true
        /// </summary>
        public bool TickLeft
        {
            // Allow the tick labels to be moved left or right on an axis when the tick location changes
            // GetLabelStep() and CalcTickSpacing() don't account for the tick marker labels, so this must be accounted for there
            get => _tickLeft;
            set => _tickLeft = value;
        }
        
        /// <summary>
        ///   Whether to draw tick labels from the TickLabelsArrayList instead of a numeric label
        /// </summary>
        public bool UseTextTickLabels { get; set; }
        
        /// <summary>
        ///   The pixel value at the end of the x axis
        /// </summary>
        /// <remarks>
        ///   x axis tick marks (when an internal command to do this is migrated)
        ///   should be drawn between (XStart.. XEnd, YStart)
        /// </remarks>
        public int XEnd { get; set; }

        /// <summary>
        ///   The pixel value at the start of the x axis
        /// </summary>
        /// <remarks>
        ///   x axis line should be between 
        ///   (XStart, YStart)... (XEnd, YStart)
        /// </remarks>
        public int XStart { get; set; }
        
        /// <summary>
        ///   The pixel value at the end of the y axis
        /// </summary>
        /// <remarks>
        ///   y axis tick marks (when an internal command to do this is migrated)
        ///   should be drawn between (XStart, YStart.. YEnd)
        /// </remarks>
        public int YEnd { get; set; }

        /// <summary>
        ///   The pixel value at the start of the y axis
        /// </summary>
        /// <remarks>
        ///   y axis line should be between 
        ///   (XStart, YStart).. (XStart, YEnd)
        /// </remarks>
        public int YStart { get; set; }

        #endregion "Public methods and properties"

        #region "Protected and internal elements"

        private const int StepsPerDecimalPlace = 3;

        private double _longStepValue;

        private readonly List<string> _tickLabelsArrayList = new List<string>();

        private bool _tickLeft = true;

        /// <summary>
        ///   Returns whether this is the X axis (a Y axis returns false)
        /// </summary>
        internal bool AxisIsHorizontal => Height == 0;

        /// <summary>
        ///   Returns whether the x axis is higher than it is wide (it is more vertical than horizontal)
        /// </summary>
        internal bool AxisIsSteep => Math.Abs(Height) >= Math.Abs(Width);

        /// <summary>
        ///   Returns whether this is the Y axis (an X axis returns false)
        /// </summary>
        internal bool AxisIsVertical => Width == 0;

        /// <summary>
        ///   The height of the bounding rectangle of the axis
        /// </summary>
        internal int Height => YEnd - YStart;

        /// <summary>
        ///   Expected minimum number of extra lines for slanted tick mark labels
        /// </summary>
        internal double LinesForSlantedLabels { get; set; }

        /// <summary>
        ///   List of string labels corresponding to tick marks
        /// </summary>
        internal List<string> TickLabelsArrayList => _tickLabelsArrayList;

        /// <summary>
        ///   The width of the bounding rectangle of the axis
        /// </summary>
        internal int Width => XEnd - XStart;

        #endregion  "Protected and internal elements"
        #region "public methods"

        /// <summary>
        ///   Return a PlotRange of the axis's bounding rectangle
        /// </summary>
        /// <returns>A PlotRange structure representing the axis's bounding rectangle</returns>
        public GenericRange<PlotPoint> AxisPointRange()
        {
            return new GenericRange<PlotPoint>(new PlotPoint(XStart, YStart), new PlotPoint(XEnd, YEnd));
        }

        /// <summary>
        ///   Converts a value into the corresponding plot point (pixel position in the PlotControl)
        /// </summary>
        /// <param name="data">Value in data units</param>
        /// <returns>The corresponding PlotPoint structure</returns>
        public PlotPoint DataToPoint(double data)
        {
            PlotPoint returnValue = new PlotPoint();
            var distanceFromMin = data - MinDataValue;
            // When the range is zero, the default point is returned instead of dividing by zero.
            if (DataRange!=0)
            {
                // The same fraction of the range is applied to both the width and the height, so
                // the point follows a slanted axis as well. For example, the value 25 on the range
                // 0 to 100, with width 200 from XStart 10, maps to X = 60.
                returnValue.X = (int)(distanceFromMin * this.Width / DataRange) + this.XStart;
                returnValue.Y = (int)(distanceFromMin * Height / DataRange) + YStart;
            }
            return returnValue;
        }

        /// <summary>
        ///   Sets the data value range displayed on an axis
        /// </summary>
        /// <param name="min">data value at the start of the axis</param>
        /// <param name="max">data value at the end of the axis</param>
        /// <param name="showFinal">
        ///   Whether to show a marker for the last value (required to write text as it makes it difficult to decide where to put a tic)
        /// </param>
        public void SetDataRange(double min, double max, bool showFinal)
        {
            MinDataValue = min;
            MaxDataValue = max;
            ShowFinalValue = showFinal;
        }

        /// <summary>
        ///   Sets the list of strings that should be used to generate tick marks
        /// </summary>
        /// <param name="tickLabels"> The text to be used in the next xaxis tick mark</param>
        /// <param name="add">if true this tick mark is to be added to the previous string set if false the list is cleared and this string is added</param>
        public void SetTickLabel(bool add, string tickLabels)
        {
            // This will prevent possible problems with setting minorsteps in determining how tick marks move, but I
            // expect it is more appropriate to use GetTickLabelStep when the tick labels are being used
            DecimalMinor = !add && DecimalMinor;

            // Adding appends a text label and switches the axis to text labels; any other call
            // clears the labels and returns to numeric ones.
            if (add)
            {
                UseTextTickLabels = true;
                _tickLabelsArrayList.Add(tickLabels);
            }
            else
            {
                UseTextTickLabels = false;
                _tickLabelsArrayList.Clear();
            }
        }


        /// <summary>
        ///   Draws the grid lines for an X or Y axis into the axis's location on the plot
        /// </summary>
        /// <param name="theXAxis">
        ///   The x axis element to use for the gridlines
        ///   Determines vertical (my convention) grid line locations independently of the y axis
        /// </param>
        /// <param name="theYAxis">
        ///   The y axis element to use for the gridlines
        ///   Determines horizontal (my convention) grid lines independently of the x axis
        /// </param>
        /// <param name="lineDrawer">A DrawLine method that draws a standard grid line</param>
        /// <param name="enhancedDrawer">A DrawLine that draws a grid line for the 0 value (possibly an emphasized color)</param>
        /// <param name="horizontal">Set to true to draw the horizontal gridlines based on theYAxis, otherwise they are ignored</param>
        /// <param name="vertical">Set to true to draw the vertical gridlines based on theXAxis, otherwise they are ignored</param>
        /// <param name="sparse">
        ///   Whether to use the longer step of each axis instead of the labeled tick step
        /// </param>
        /// <param name="enhanceZeroGrid">
        ///   Whether to use a line delegate to draw the line in a specific color
        /// </param>
        /// <remarks>
        ///   This routine only makes sense if, as typical, the gridlines for the X axis are parallel to the Y axis and 
        ///   the gridlines for the Y axis are parallel to the X axis
        /// </remarks>
        internal static void DrawGridLines(AxisBase theXAxis, AxisBase theYAxis, DrawLine lineDrawer,
                DrawLine enhancedDrawer, bool horizontal, bool vertical, bool sparse, bool enhanceZeroGrid)
        {
            double currentX, currentY;
            double xFirstTick, yFirstTick;
            double xLabelStep, yLabelStep;

            // Sparse grids use the long step, and the first tick is found again because
            // FirstTickValue belongs to the label step.
            if (sparse)
            {
                yLabelStep = theYAxis._longStepValue;
                yFirstTick = theYAxis.FindFirstTick(yLabelStep);
            }
            else
            {
                yFirstTick = theYAxis.FirstTickValue;
                yLabelStep = theYAxis.LabelStepValue;
            }

            double yMin = theYAxis.MinDataValue;
            double yMax = theYAxis.MaxDataValue;

            if (sparse)
            {
                xLabelStep = theXAxis._longStepValue;
                xFirstTick = theXAxis.FindFirstTick(xLabelStep);
            }
            else
            {
                xFirstTick = theXAxis.FirstTickValue;
                xLabelStep = theXAxis.LabelStepValue;
            }

            double xMin = theXAxis.MinDataValue;
            double xMax = theXAxis.MaxDataValue;

            int xCount = 0;
            int yCount = 0;

            // Near-zero steps would make the counting loops below run forever or take huge numbers
            // of steps, so the counts stay 0.
            if (Math.Abs(yLabelStep) > 1e-15 && Math.Abs(xLabelStep) > 1e-15)
            {
                if (xMin < xMax) // Then there is a number of gridlines (>0)
                {
                    // Count the number of vertical gridlines needed (yes, vertical)
                    for (currentX = xFirstTick; currentX <= xMax; currentX += xLabelStep)
                    {
                        xCount++;
                    }
                }

                if (yMin < yMax) // Then there is a number of gridlines (>0)
                {
                    // Count the number of horizontal gridlines needed
                    for (currentY = yFirstTick; currentY <= yMax; currentY += yLabelStep)
                    {
                        yCount++;
                    }
                }
            }

            // With no ticks on either axis, neither set of grid lines is drawn, even when only one
            // direction was requested.
            if (xCount == 0 || yCount == 0)
            {
                return; // No sense calculating gridline locations without sufficient axis information;
            }


            GenericRange<PlotPoint> rangeX = theXAxis.AxisPointRange();
            int xLowX = (int)rangeX.Low.X;
            int xHighX = (int)rangeX.High.X;

            GenericRange<PlotPoint> rangeY = theYAxis.AxisPointRange();
            int yLowX = (int)rangeY.Low.X;
            int yLowY = (int)rangeY.Low.Y;
            int yHighY = (int)rangeY.High.Y;

            if (vertical)
            {
                int axisWidth = theYAxis.Width;
                for (int count = 0; count < xCount; count++)
                {
                    currentX = xFirstTick + count * xLabelStep;
                    int currentXPixel = (int)theXAxis.DataToPoint(currentX).X;

                    // Zero is tested with a tolerance because tick values are built by adding
                    // steps in floating point.
                    if (Math.Abs(currentX) < 1e-20 && enhanceZeroGrid != false)
                    {
                        // Adding the Y axis width to the top end makes grid lines run parallel to
                        // a slanted Y axis; for a vertical Y axis the width is 0.
                        enhancedDrawer(currentXPixel, yLowY, currentXPixel + axisWidth, yHighY);
                    }
                    else if (currentXPixel != theYAxis.XStart) // don't draw it if it's the same place as an axis line
                    {
                        lineDrawer(currentXPixel, yLowY, currentXPixel + axisWidth, yHighY);
                    }
                }
            }

            if (horizontal)
            {
                for (int count = 0; count < yCount; count++)
                {
                    currentY = yFirstTick + count * yLabelStep;

                    PlotPoint pixel = theYAxis.DataToPoint(currentY);
                    // Horizontal grid lines are shifted by how far the Y axis leans at this
                    // height, so they stay parallel to the X axis.
                    var pixelOffset = (int)(pixel.X - yLowX);
                    int currentYPixel = (int)pixel.Y;

                    int xLowPixel = xLowX + pixelOffset;
                    int xHighPixel = xHighX + pixelOffset;

                    if (currentYPixel != theXAxis.YStart)
                    {
                        if (Math.Abs(currentY) < 1e-20 & enhanceZeroGrid)
                        {
                            enhancedDrawer(xLowPixel, currentYPixel, xHighPixel, currentYPixel);
                        }
                        else
                        {
                            lineDrawer(xLowPixel, currentYPixel, xHighPixel, currentYPixel);
                        }
                    }
                }
            }
        }


        internal int GetTickDirection(out TickDirection direction)
        {
            // The return value is the sign applied to tick lengths: -1 draws left or above, and 1
            // draws right or below.
            if (AxisIsVertical || AxisIsSteep)
            {
                direction = TickDirection.TickHorizontal;
                if (_tickLeft)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                direction = TickDirection.TickVertical;
                if (TickAbove)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
        }


        /// <summary>
        ///   Given a number of decimal places needed, returns the starting step size.
        ///   LargestNumberOfDecimalPlaces is the default, returning 0; every digit more decimal place moves the step lower by 3.
        /// </summary>
        /// <param name="decimals">Number of digits after the decimal place</param>
        /// <returns>Step value</returns>
        protected static int StartingStep(int decimals)
        {
            // Each decimal place below the maximum moves the start up by three entries: 12 places
            // gives index 0 (1e-12), 2 places gives 30 (0.01), and 0 places gives 36 (1).
            // Out-of-range input starts at the finest step.
            if (decimals <= LargestNumberOfDecimalPlaces && decimals >= 0)
            {
                return (LargestNumberOfDecimalPlaces - decimals) * StepsPerDecimalPlace;
            }
            return 0;
        }


        /// <summary>
        ///   Draws an axis.
        ///   The string formatter passed is used as the base formatter for the tick label strings.
        /// </summary>
        /// <param name="graphicsPixelsPerInch">The hardware display's resolution in DPI at the time of calling</param>
        /// <param name="startStepValue">The step at which to start labeling tick marks along the axis.</param>
        /// <param name="minTickGapInInches">Minimum tick gap in inches</param>
        /// <param name="stringFormat">A PlotStringFormat element that specifies how the label's text should be formatted (serif, alignment, etc.)</param>
        /// <returns>A PlotSize structure specifying the width and height of the drawn axis</returns>
        protected PlotSize DrawAxis(int graphicsPixelsPerInch, int startStepValue, double minTickGapInInches,
                PlotStringFormat stringFormat)
        {
            if (!SetupOnly)
            {
                LineDelegate(XStart, YStart, XEnd, YEnd);
            }

            int labelExtent, labelLineHeight, xCharExtent, labelYInterval, labelXSpacing;
            double labelCount1, maxLabelsAcross, maxLabelsDown;
            int decimalPlaces;

            // Measures the maximum value without decimals as the base label width; the decimal
            // digits are added per step in GetLabelStep.
            string maxValueString = MaxDataValue.ToString("F0", new NumberFormatInfo());

            PlotSize sizeOfDigitOrString = SizeDelegate(maxValueString);
            labelExtent = (int)sizeOfDigitOrString.Width;
            labelLineHeight = (int)sizeOfDigitOrString.Height; // Height of one line, including leading but not centerline-to-centerline
            xCharExtent = (int)SizeDelegate("O").Width;
            // Vertical label pitch is one line plus MinimumLabelVerticalGap lines; with the
            // default 0.5 and 16-pixel lines this gives 24 pixels.
            labelYInterval = (int)(labelLineHeight * (1 + MinimumLabelVerticalGap));
            maxLabelsDown = (double)Math.Abs(Height) / labelYInterval;
            LargestLabelSize = 0;
            // Starts at startStepValue and returns the first step whose labels fit. LabelStepValue
            // and the long grid step are both derived from this index.
            int stepSizeIndex = GetLabelStep(startStepValue, out decimalPlaces, labelExtent, xCharExtent, out labelXSpacing,
                    out labelCount1, out maxLabelsAcross, maxLabelsDown);
            PlotSize axisNumberSize = SizeDelegate("0");
            var returnValue = new PlotSize() {Width = (int)axisNumberSize.Width, Height = labelLineHeight};
            LabelStepValue = StepSizes[stepSizeIndex];

            _longStepValue = GetLongStep(stepSizeIndex);

            if (LabelStepValue > 0)
            {
                double axisPixelScale;

                // The label spacing in pixels is turned into a data-unit distance along whichever
                // direction holds more labels. DrawTextLabelForTickMark uses it to suppress a
                // tick label too close to the final value.
                if (maxLabelsAcross >= maxLabelsDown)
                {
                    axisPixelScale = Math.Abs(DataRange * labelXSpacing / Width);
                }
                else
                {
                    axisPixelScale = Math.Abs(DataRange * labelYInterval / Height);
                }

                // 36 is the StepSizes index of 1, so unless DecimalMinor is set, minor ticks never
                // go finer than a step of 1. The value is passed as the minimum minor step index.
                int isAtMiddleOfAxis = DecimalMinor ? 0 : 36;

                // Converts the minimum tick gap from inches to pixels. The +1 keeps a tiny gap
                // from truncating to 0; for example, 0.05 inch at 96 DPI gives 5.
                int minimumMinorStep = (int)(minTickGapInInches * graphicsPixelsPerInch + 1);
                int minorStepIndex = stepSizeIndex;

                DrawAllTickMarks(
                    maxLabelsDown, maxLabelsAcross, minorStepIndex, isAtMiddleOfAxis, minimumMinorStep,
                    labelLineHeight, axisPixelScale, decimalPlaces,
                    stringFormat);
            }
            return returnValue;
        }


        /// <summary>
        ///   Given a specific StringMeasurement - get the R height from xxGrid.Widths['O'] -
        ///   this does a simple enough calculation to set the graph to a specific size
        /// </summary>
        /// <returns>Tick mark height in pixels</returns>
        protected int GetAxisHeight()
        {
            PlotSize size = SizeDelegate("O");
            PlotSize sizeRound = size.Round();
            return GetAxisHeight((int)sizeRound.Height, (int)sizeRound.Width);
        }

        /// <summary>
        /// Floating-point remainder used to test whether a tick value lands on a multiple of a
        /// coarser step.
        /// </summary>
        private static double Fmod(double item, double divideBy)
        {
            // The cast truncates toward zero, so the remainder takes the sign of item; for example
            // Fmod(-7, 5) gives -2, not 3.
            long quotient = (long)(item / divideBy);
            return (item - quotient * divideBy);
        }

        /// <summary>
        /// Draws the minor tick marks, then the labeled tick marks with their text
        /// </summary>
        /// <param name="maxLabelsDown"></param>
        /// <param name="minorStepIndex"> The XStep/YStep convenient index for a specific tick mark.  - sets GUI tick size. </param>
        private void DrawAllTickMarks(double maxLabelsDown, double maxLabelsAcross, 
                int minorStepIndex, int minimumMinorStep, int minTickGap,
                int charHeight, double crowdStep, int decimalPlaces, PlotStringFormat stringFormat)
        {
            StringBuilder builder = new StringBuilder(30);
            int minorTick = charHeight * 3 / 5;
            int majorTick = charHeight * 2 / 5;

            GetTickDirection(out TickDirection tickDirection);

            if (!DrawLineOnly)
            {
                minorStepIndex = DrawMinorTicks(tickDirection, minorStepIndex,
                        minimumMinorStep, minTickGap, majorTick, stringFormat);
            }
            if (tickDirection == TickDirection.TickHorizontal && UseTextTickLabels)
            {
                if (minorStepIndex < 0)
                {
                    return;
                }
                // With text labels on a horizontal run of ticks, labels follow the finest minor
                // step reached; a negative index means no usable step and no labels.
                LabelStepValue = StepSizes[minorStepIndex]; 
            }
            bool shouldDrawText = maxLabelsAcross >= 1 || maxLabelsDown >= 1;
            string labelTextFormat = String.Empty;
            if (DrawLineOnly)
            {
                shouldDrawText = false;
            }
            if (shouldDrawText)
            {
                if (IsLabelFormatted)
                {
                    labelTextFormat = LabelFormat;
                }
                else
                {
                    // Builds a format string such as "{0:F2}" from the number of decimal places
                    // chosen for the step.
                    builder.Length = 0;
                    builder.Append("{0:F");
                    builder.AppendFormat("{0:d}", decimalPlaces);
                    builder.Append("}");
                    labelTextFormat = builder.ToString();
                }
            }

            if (!DrawLineOnly)
            {
                FirstTickValue = DrawTickMarks(LabelStepValue, -1, minorTick,
                        shouldDrawText,
                        labelTextFormat, crowdStep, stringFormat);

            }
        }


        private int DrawMinorTicks(TickDirection tickDirection,
                       int minorStepIndex, int minimumMinorStep, int minTickGap, int minorTickHeight,
                       PlotStringFormat stringFormat)
        {
            bool drawMinorStep;
            do
            {
                int oldMinorStepIndex = minorStepIndex;
                // Moves one level finer in the 1-2-5 pattern: a 5 step (remainder 2) drops two
                // entries to 1, so 5 becomes 1, 2 becomes 1, and 1 becomes 0.5.
                if (minorStepIndex % 3 == 2)
                {
                    minorStepIndex -= 2;
                }
                else
                {
                    minorStepIndex--;
                }
                if (minorStepIndex < 0)
                {
                    break;
                }
                // Minor steps never go finer than this index. When clamping leaves the index at
                // its old value, the check below stops the loop.
                if (minorStepIndex < minimumMinorStep)
                {
                    minorStepIndex = minimumMinorStep;
                }
                double stepSize = StepSizes[minorStepIndex];
                
                int tickGap;
                if (tickDirection == TickDirection.TickHorizontal)
                {
                    tickGap = (int)(stepSize * Math.Abs(Width) / DataRange);
                }
                else
                {
                    tickGap = (int)(stepSize * Math.Abs(Height) / DataRange);
                }

                // A finer level is drawn only if it really is finer and its ticks are at least
                // minTickGap pixels apart. Otherwise the loop ends, and the returned index may be
                // below 0 or equal to the clamp.
                drawMinorStep = minorStepIndex < oldMinorStepIndex && tickGap >= minTickGap;
                if (drawMinorStep)
                {
                    DrawTickMarks(stepSize, StepSizes[oldMinorStepIndex], minorTickHeight, false, string.Empty, 0, stringFormat);
                }
                // Each finer level of minor ticks is drawn at half the length of the previous one.
                minorTickHeight /= 2;
            }
            while (drawMinorStep);
            return minorStepIndex;
        }
        

        // Data for index i to compare to confirm fit between tick marks (GUI sizes) and GetLabelStep decimal step value.
        private static readonly double[] StepSizes = {
            1e-12, 2e-12, 5e-12, 1e-11, 2e-11, 5e-11,
            1e-10, 2e-10, 5e-10, 1e-09, 2e-09, 5e-09,
            1e-08, 2e-08, 5e-08, 1e-07, 2e-07, 5e-07,
            1e-06, 2e-06, 5e-06, 1e-05, 2e-05, 5e-05,
            0.0001, 0.0002, 0.0005, 0.001, 0.002, 0.005,
            0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1,
            2, 5, 10, 20, 50, 100,
            200, 500, 1e+03, 2e+03, 5e+03, 1e+04, 2e+04, 5e+04,
            1e+05, 2e+05, 5e+05, 1e+06, 2e+06, 5e+06, 1e+07, 2e+07, 5e+07,
            1e+08, 2e+08, 5e+08, 1e+09, 2e+09, 5e+09, 1e+10, 2e+10, 5e+10,
            1e+11, 2e+11, 5e+11, 1e+12, 2e+12, 5e+12, 1e+13, 2e+13, 5e+13, 1e+14, 2e+14, 5e+14, 1e+15, 0
        };

        /// <summary>
        ///   Calculates a textual label to be used for an individual tick mark
        /// </summary>
        /// <param name="firstTick">Offset of the first tick from the left or bottom edge</param>
        /// <param name="tickDirection"> Specifies whether the tick label will use X scaling or Y scaling to resize itself to the data range?</param>
        /// <param name="rotatedLabelStep">Number of tick marks per pixel</param>
        /// <param name="textAngle">The angle at which the label text is drawn</param>
        /// <param name="stringFormat">The xxx_LabelStringFormat instance to use and modify if it needs to be changed.
        /// This sets the direction that the text is drawn around the point (left, right, center - vertical or horizontal does not matter)
        /// </param>
        /// <param name="labelTextBuilder">A string builder to append this label name to</param>
        /// <param name="format">String format to use in formatting the tick mark labels</param>
        /// <param name="tickIndex">The index of the tick to be labeled, increased by 1 each step away from the reference point</param>
        /// <param name="tickValue">The value of the tick mark to be labeled</param>
        /// <param name="xpointForTick">The pixel position of the tick mark on the horizontal axis</param>
        /// <param name="ypointForTick">The pixel position of the tick mark on the vertical axis</param>
        /// <param name="crowdStep">The grid size.  Unmodified, this would draw a tick mark.</param>
        /// <param name="pixelsPerTick">The width of a tick mark in pixels</param>
        /// <returns>The trailing zero count of an exponential label, otherwise 0.</returns>
        private int DrawTextLabelForTickMark(double firstTick, TickDirection tickDirection,
            double rotatedLabelStep, double textAngle, PlotStringFormat stringFormat,
            StringBuilder labelTextBuilder, string format, int tickIndex, double tickValue,
            double xpointForTick, double ypointForTick, double crowdStep, int pixelsPerTick)
        {
            int decimalPlacesLimit = 0;

            // For the last tick mark when it's very close to the final data value, just suppress it
            if (ShowFinalValue && !UseTextTickLabels && Math.Abs(tickValue - MaxDataValue) < crowdStep)
            {
                return decimalPlacesLimit;
            }

            labelTextBuilder.Length = 0;

            // The +.1 makes a value just under a whole category number, after rounding, still
            // truncate to the intended index.
            var index = (int)(tickValue - FirstCategory + .1);
            if (UseTextTickLabels && index >= 0 && index < _tickLabelsArrayList.Count) // need this check if using an XIC scan range
            {
                labelTextBuilder.Append(_tickLabelsArrayList[index]);
            }
            else
            {
                decimalPlacesLimit = FormatAxisLabel(labelTextBuilder, format, tickValue);
            }

            string labelText = labelTextBuilder.ToString();

            LargestLabelSize = Math.Max(LargestLabelSize, labelTextBuilder.Length);

            // The setup pass still records label sizes and trailing zeros but draws nothing.
            if (SetupOnly)
                return decimalPlacesLimit; // Jump out early to skip the expensive DrawText call


            // Adjust the x coord to prevent cropping of the first and last axes
            double xCoord = xpointForTick;
            double yCoord = ypointForTick;

            // Text can extend past the edges in some cases; then it is moved back or skipped
            bool noDrawText = false;
            bool isTextAngleZero = Math.Abs(textAngle) < 0.00001;
            // Only centered, unrotated labels on a horizontal run of ticks can hang past the
            // region edges at the first and last tick.
            if (isTextAngleZero && stringFormat.Alignment == PlotTextAlignment.Center && tickDirection == TickDirection.TickHorizontal)
            {
                bool isFinalTick = firstTick + ((tickIndex + 1) * rotatedLabelStep) >  MaxDataValue;

                if (isFinalTick || tickIndex == 0)
                {
                    PlotSize sizeOfString = SizeDelegate(labelText);

                    // The room a label has within one tick spacing; an edge label is moved back by
                    // less than this or not drawn at all.
                    int tickWidth = pixelsPerTick - (int)sizeOfString.Width;
                    if (isFinalTick)
                    {
                        if (xCoord + sizeOfString.Width / 2 > RectangleRegion.Right) // text extends past the right
                        {
                            int extreme = RectangleRegion.Right - (int)sizeOfString.Width/2 - 1;
                            if (Math.Abs(xCoord - extreme) < tickWidth ) // Corrections of up to 1 tick width are allowed
                                xCoord = extreme;
                            else
                                noDrawText = true; // It's skippable
                        }
                    }
                    if (tickIndex == 0)
                    {
                        if (xCoord - sizeOfString.Width / 2 < RectangleRegion.Left) // text extends past the left
                        {
                            var extreme = RectangleRegion.Left + (int)sizeOfString.Width/2 + 1;
                            if (Math.Abs(xCoord - extreme) < tickWidth ) // Corrections of up to 1 tick width are allowed
                                xCoord = extreme;
                            else
                                noDrawText = true; // It's skippable
                        }
                    }
                }
            }

            // Right-aligned text on a horizontal tick is moved one pixel to the left
            if (isTextAngleZero && stringFormat.Alignment == PlotTextAlignment.Right
                    && tickDirection == TickDirection.TickHorizontal)
            {
                xCoord--;
            }

            if (!noDrawText)
            {
                RotateDelegate(labelText, (float)textAngle, xCoord, yCoord, stringFormat
                );
            }
            
            return decimalPlacesLimit;
        }
        
        /// <summary>
        /// Draws the tick marks of an axis for one step size
        /// </summary>
        /// <param name="labelStep">Spacing in between tick marks</param>
        /// <param name="previousStep">Value of spacing in between tick marks in previous major timestep </param>
        /// <param name="tickLength">Length in pixels of the tick mark</param>
        /// <param name="shouldDrawText">Whether to call RotateDelegate with a value of text</param>
        /// <param name="format">Tick mark label format</param>
        /// <param name="crowdStep">Grid size</param>
        /// <param name="stringFormat"></param>
        /// <returns>The coordinate in data units on the data axis of the first tick mark wherever it may be</returns>
        private double DrawTickMarks(double labelStep, double previousStep, int tickLength, bool shouldDrawText, string format, 
                double crowdStep,
                PlotStringFormat stringFormat)
        {
            double adjustedLabelStep = labelStep;
            var labelTextBuilder = new StringBuilder(100);

            // Zero or reversed ranges return before any division by DataRange.
            if (DataRange <= 0)
            {
                return 0; // Ridiculous case; would cause the division below to fail
            }

            TickDirection tickDirection;
            // Pixels per data unit across the width; for text labels this is roughly the pixel
            // width of one category.
            int bounds = (int)(Width / DataRange);
            double textAngle = 0;

            if (UseTextTickLabels)
            {
                adjustedLabelStep = GetRotatedLabelStep(bounds, adjustedLabelStep, ref textAngle, ref stringFormat);
            }

            int direction = GetTickDirection(out tickDirection);

            tickLength = tickLength * direction;

            if (shouldDrawText && ShowFinalValue && !UseTextTickLabels)
            {
                WriteFinalValue(tickDirection, tickLength, textAngle, stringFormat, labelTextBuilder, format);
            }

            int rotatedLabelLength;
            if (tickDirection == TickDirection.TickHorizontal)
            {
                rotatedLabelLength = (int)(adjustedLabelStep * Math.Abs(Width) / DataRange);
            }
            else
            {
                rotatedLabelLength = (int)(adjustedLabelStep * Math.Abs(Height) / DataRange);
            }

            // Starts above any real trailing-zero count so that Math.Min below picks up the
            // smallest count seen across the labels.
            int decimalPlacesLimit = 50; // a big number greater than 28

            // During the setup pass labels are formatted with 10 mantissa digits, so that the
            // trailing zeros of every tick can be counted.
            if (SetupOnly && ExponentialScale)
            {
                _expLabelDigits = 10;
            }
            
            double widthScale = Width / DataRange;
            double heightScale = Height / DataRange;

            double firstTick = FindFirstTick(labelStep);
            double tickValue;
            int tickIndex = 0;
            // Each tick value is computed from firstTick plus index times step, rather than by
            // repeated addition, so rounding error does not accumulate along the axis.
            while ((tickValue = firstTick + (tickIndex * adjustedLabelStep)) <= MaxDataValue)
            {
                double tickDeltaFromDataMin = tickValue - MinDataValue;

                // Conversion of value to a plotpoint
                double xpointForTick = tickDeltaFromDataMin * widthScale + XStart;
                double ypointForTick = tickDeltaFromDataMin * heightScale + YStart;

                // Ticks that coincide with a multiple of the coarser previous step are skipped
                // because that level already drew them. Adding previousStep/50 absorbs rounding.
                // For example, with previousStep 10, value 20 gives Fmod(20.2, 10) = 0.2, which is
                // not above 0.5, so it is skipped, while 22 gives 2.2, so it is drawn.
                bool shouldDrawTick =
                    previousStep <= 0 || Fmod(Math.Abs(tickValue) + previousStep / 50, previousStep) > previousStep / 20;

                if (shouldDrawTick)
                {
                    double lineStartX = xpointForTick;
                    double lineStartY = ypointForTick;

                    // Extend the tick away from the axis line
                    if (tickDirection == TickDirection.TickVertical)
                        ypointForTick = ypointForTick + tickLength;
                    else
                        xpointForTick = xpointForTick + tickLength;

                    if (!SetupOnly)
                    {
                        LineDelegate(lineStartX, lineStartY, xpointForTick, ypointForTick);
                    }

                    // Draw the text next to the tick
                    if (shouldDrawText)
                    {
                        int decimalPlacesMinimum = DrawTextLabelForTickMark(firstTick, 
                            tickDirection, 
                            adjustedLabelStep, 
                            textAngle, 
                            stringFormat, 
                            labelTextBuilder, 
                            format, 
                            tickIndex,
                            tickValue,
                            xpointForTick, 
                            ypointForTick, 
                            crowdStep, 
                            rotatedLabelLength);

                        decimalPlacesLimit = Math.Min(decimalPlacesLimit, decimalPlacesMinimum);
                    }
                }
                
                tickIndex++;
            }

            // Once the rounding cutoffs are reached, the maximum number of decimal places for axis labels is known
            if (SetupOnly && ExponentialScale)
            {
                // The digit count is reduced by the fewest trailing zeros seen, with at least 1
                // kept. For example, if every label has 7 or more trailing zeros, later labels use
                // 10 - 7 = 3 digits.
                _expLabelDigits -= decimalPlacesLimit;
                _expLabelDigits = Math.Max(1, _expLabelDigits);

                // The width is measured from the first tick value past the end of the axis,
                // formatted with the reduced digit count.
                LargestLabelSize = LabelFormatter(FormatProvider, tickValue, out int zeroTerminatedCharactersArePossible).Length;
            }

            return firstTick;
        }


        /// <summary>
        /// Returns the first category to display as a tick.
        /// </summary>
        /// <param name="labelStep">The spacing in between a tick that is a major step.</param>
        /// <returns>A value that is a spacing in between tick mark reference points.</returns>
        private double FindFirstTick(double labelStep)
        {
            // The C# % operator keeps the sign of MinDataValue, so this rounds toward zero. For
            // min 7 and step 5 this gives 5, and the loop then moves it to 10. For min -7 it gives
            // -5, which is already at or above min.
            double firstTick = MinDataValue - (MinDataValue % labelStep);
            while (firstTick < MinDataValue)
            {
                {
                    firstTick = firstTick + labelStep;
                }
            }
            return firstTick;
        }

        
        /// <summary>
        ///   Respects formatting and writes a tick's label to a StringBuilder,
        ///   returning the maximum of digits until decimal that you see when this numeric value is used
        /// </summary>
        /// <param name="labelTextBuilder">A string builder to append this label name to</param>
        /// <param name="format">The format string to use with <see cref="FormatProvider"/></param>
        /// <param name="tickValue">The numeric value to use in asking for the string format (and possibly to write itself)</param>
        /// <returns>The trailing zero count of an exponential label, otherwise 0</returns>
        private int FormatAxisLabel(StringBuilder labelTextBuilder, string format, double tickValue)
        {
            int decimalPlacesLimit = 0;
            // Absolute scales show negative tick values without their sign.
            if (AbsoluteScale && tickValue < 0)
            {
                tickValue = 0 - tickValue;
            }

            if (ExponentialScale)
            {
                labelTextBuilder.Append(LabelFormatter(FormatProvider, tickValue, out decimalPlacesLimit));
            }
            else
            {
                labelTextBuilder.AppendFormat(FormatProvider, format, tickValue);
            }

            return decimalPlacesLimit;
        }

        /// <summary>
        ///   Returns the height of the axis in pixels (typically the window height)
        /// </summary>
        /// <param name="height">Custom height specification</param>
        /// <param name="width">Custom width specification</param>
        /// <returns>The height of the axis in pixels</returns>
        private int GetAxisHeight(int height, int width)
        {
            // The base height is two lines, for the tick mark and one line of labels; slanted text
            // labels add their extra lines.
            int result = 2 * height;

            if (UseTextTickLabels)
            {
                int xExtent = LargestLabelExtent(SizeDelegate, out int maxCharacterCount);
                const int charToLinesConversion = 3;

                // About three characters per extra line of slanted text, with at least one line.
                int estimatedCutOffLinesBelowBounds = Math.Max(1, maxCharacterCount / charToLinesConversion);

                xExtent += width / 2; // extra buffer between end of axis and beginning of text allow one pixel per char
                int availableSpace = (int)(Width / DataRange);
                

                // Pixels per category are treated as no less than two character widths.
                availableSpace = Math.Max(availableSpace, width * 2);


                if (availableSpace != 0 && xExtent > availableSpace)
                {
                    // Extra lines are capped by the character estimate. Otherwise they grow with
                    // how much the widest label overruns the space per category; for example, 90
                    // pixels over 30 gives 4.6.
                    LinesForSlantedLabels = Math.Min(estimatedCutOffLinesBelowBounds, (xExtent * 1.5 / availableSpace) + 0.1);
                }
                else
                {
                    LinesForSlantedLabels = 0;
                }

                result += (int)(LinesForSlantedLabels * height);
            }

            return result;
        }

        internal int LargestLabelExtent(StringSize stringSize, out int largestChars)
        {
            largestChars = 0;
            if (TickLabelsArrayList == null)
            {
                return 0;
            }

            int extent = 0;
            foreach (var label in TickLabelsArrayList)
            {
                if (!string.IsNullOrEmpty(label))
                {
                    PlotSize size = stringSize(label);
                    largestChars = Math.Max(largestChars, label.Length);
                    extent = (int)Math.Max(extent, size.Width);
                }
            }
            return extent;
        }

        /// <summary>
        ///   Gets the step size for labeled tick marks based on how many tick marks could be crowded onto the given amount of
        ///   space
        /// </summary>
        /// <param name="stepSizeIndex">Initial guess for the step size </param>
        /// <param name="decimalPlaces">The amount of decimal places to show</param>
        /// <param name="labelWidth">The width of the label between intervals</param>
        /// <param name="charWidth">The width of a character between intervals</param>
        /// <param name="labelXSpacing">The amount of pixels between each increment of labels</param>
        /// <param name="labelCount">Number of labels on the axis - the data range divided by the step size</param>
        /// <param name="maxLabelsAcross">Max amount of labels that can be printed across the x axis (according to the label width)</param>
        /// <param name="maxLabelsDown">Max amount of labels that can be printed down the y axis (according to the label height)</param>
        /// <returns>Index of the chosen step size</returns>
        private int GetLabelStep(int stepSizeIndex, out int decimalPlaces, int labelWidth, int charWidth,
            out int labelXSpacing, out double labelCount, out double maxLabelsAcross, double maxLabelsDown)
        {
            // Walks toward coarser steps until the labels fit across the width or down the height.
            // The zero sentinel at the end of StepSizes stops the loop if nothing fits.
            do
            {
                labelCount = DataRange / StepSizes[stepSizeIndex];
                // Three indices per decimal place: index 30 (0.01) gives 12 - 10 = 2 places, and
                // index 36 (1) gives 0. Steps of 10 and above would go negative, so they are
                // clamped to 0.
                decimalPlaces = LargestNumberOfDecimalPlaces - (stepSizeIndex / StepsPerDecimalPlace);
                if (decimalPlaces < 0)
                {
                    decimalPlaces = 0;
                }

                // Each extra decimal place widens a label by one character. For example, 2 places
                // with a 3-character gap adds 5 character widths to the measured width of the
                // maximum value.
                labelXSpacing = labelWidth + (int)(charWidth * (decimalPlaces + MinimumHorizontalLabelGap));
                maxLabelsAcross = (double)Width / labelXSpacing;
                if (labelCount <= maxLabelsAcross || labelCount <= maxLabelsDown)
                {
                    break;
                }
                else
                {
                    stepSizeIndex++;
                }
            }
            while (StepSizes[stepSizeIndex] > 0);
            return stepSizeIndex;
        }

        private double GetLongStep(int currentStep)
        {
            int index = currentStep;
            // Long steps skip to the next multiple within the 1-2-5 pattern. A 1 step (remainder
            // 0) goes up two entries to 5, a 2 step goes to 10, and a 5 step goes up one entry to
            // 10.
            if ((currentStep % StepsPerDecimalPlace) <= 1)
            {
                index = index + 2;
            }
            else
            {
                index++;
            }
            // Near the end of the table the longer step would fall on or past the sentinel, so the
            // current step is reused.
            if (index >= StepSizes.Length)
            {
                index = currentStep;
            }
            return StepSizes[index];
        }

        private double GetRotatedLabelStep(int xValueForTick, double rotatedLabelStep, ref double textAngle, ref PlotStringFormat stringFormat)
        {
            const double radiansToDegrees = 57.29577951308232;

            int labelHeight = 0;

            foreach (var label in TickLabelsArrayList)
            {
                if (!string.IsNullOrEmpty(label))
                {
                    labelHeight = (int)SizeDelegate(label).Height;
                }
            }

            // Each slanted label is given 1.6 label heights of spacing along the axis.
            var labelSpacing = (int)(1.6 * labelHeight);

            if (LinesForSlantedLabels > 0)
            {
                if (xValueForTick == 0)
                {
                    // When there are zero pixels per category, a very large step effectively
                    // labels only the first category.
                    rotatedLabelStep = 1000;
                }
                else
                {
                    // Integer division rounds down, and adding 1 makes the label step in
                    // categories at least cover labelSpacing pixels. For example, 32 pixels over 10
                    // pixels per category gives a step of 4.
                    rotatedLabelStep = (labelSpacing / xValueForTick) + 1;  //getting rounded
                }
                // The Math.Min keeps the Acos argument within its domain of at most 1. The
                // resulting angle is halved and negated, slanting the text downward, and the text
                // is aligned right.
                var angleInRadians = Math.Acos(Math.Min(1, (labelSpacing * 1.3) / (xValueForTick * rotatedLabelStep)));
                var angle = 90 - (radiansToDegrees * angleInRadians); //converting angle from radians to degrees

                textAngle = -angle / 2.0;
                stringFormat = new PlotStringFormat()
                {
                    Alignment = PlotTextAlignment.Right,
                    LineAlignment = PlotStringAlignment.Near
                };

            }
            return rotatedLabelStep;
        }

        /// <summary>
        /// The number of mantissa digits for exponential labels. A setup pass may replace it so
        /// that shared trailing zeros are dropped.
        /// </summary>
        private int _expLabelDigits = 6;

        /// <summary>
        /// Convert a double value into it's string representation scientific string format with 
        /// specified number of decimal digits (e.g. 6 means "0.000000E+00")
        /// </summary>
        /// <param name="formatProvider">The format provider to use.</param>
        /// <param name="value">value to format.</param>
        /// <param name="zeros">The count of trailing zeros in the mantissa.</param>
        /// <returns>exponential string representation of given double value.</returns>
        /// <remarks><see cref="double"/> values are genereally stored with 15-16 significant digits, so the default value of
        ///          6 decimals is conservative. Higher values result in random digits, coming from undefined double storage as described in
        ///          <see href="http://msdn2.microsoft.com/en-us/library/678hzkk9.aspx"/> Remarks section. Lower values add more noice
        ///          but this algorithm handles even value of 0 decimals - to have plain exponential string format without any fractional digits.
        /// </remarks>
        private string LabelFormatter(IFormatProvider formatProvider, double value, out int zeros)
        {
            // Labels are written in compact exponential form; the trailing-zero count tells the
            // setup pass how many digits can be dropped.
            var format = new BaseFormat(value, _expLabelDigits, formatProvider);
            zeros = format.TrailingZeros;
            return format.ValueAsString();
        }

        private void WriteFinalValue(TickDirection tickDirection, int tickLength, double textAngle,
                                   PlotStringFormat stringFormat,
                                   StringBuilder labelTextBuilder, string format)
        {
            int x2 = XEnd;
            int y2 = YEnd;
            int textXCoord = x2;
            int textYCoord = y2;

            if (tickDirection == TickDirection.TickVertical)
            {
                y2 += tickLength;
            }
            else
            {
                x2 += tickLength;
            }

            // Draw a little short line on the end of an axis at the max value extent of the axis
            labelTextBuilder.Length = 0;

            // The final value is labelled exactly at XEnd/YEnd, independent of the tick grid.
            FormatAxisLabel(labelTextBuilder, format, MaxDataValue);

            LargestLabelSize = Math.Max(LargestLabelSize, labelTextBuilder.Length);
            
            if (!SetupOnly)
            {
                LineDelegate(textXCoord, textYCoord, x2, y2);
                RotateDelegate(labelTextBuilder.ToString(), (float)textAngle, x2, y2, stringFormat);
            }
        }

        #endregion

        /// <summary>
        ///   Draws a line between two points
        /// </summary>
        public delegate void DrawLine(double x1, double y1, double x3, double y2);

        /// <summary>
        ///   Draws text at a point with the given angle
        /// </summary>
        public delegate void DrawRotatedText(string text, float textAngle, double x, double y, PlotStringFormat stringFormat);

        /// <summary>
        ///   Measures the size of a text
        /// </summary>
        public delegate PlotSize StringSize(string text);

        /// <summary>
        ///   The direction in which tick marks are drawn
        /// </summary>
        public enum TickDirection
        {
            TickVertical = 0,
            TickHorizontal = 1,
        }
    }
}
