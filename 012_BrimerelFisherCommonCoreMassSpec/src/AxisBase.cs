using System;
using System.Drawing;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using BrimerelFisher.CommonCore.MassSpecPlot.Properties;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Lays out and draws an axis with its tick marks and labels.
    /// </summary>
    public class AxisBase : DrawnRectangle
    {
        #region Delegates
        /// <summary>
        /// The signature of the delegate to draw lines.
        /// </summary>
        /// <param name="x1">The beginning x coordinate.</param>
        /// <param name="y1">The beginning y coordinate</param>
        /// <param name="x2">The ending x coordinate.</param>
        /// <param name="y2">The ending y coordinate.</param>
        internal delegate void DrawLine(int x1, int y1, int x2, int y2);
        /// <summary>
        /// The signature of the delegate to draw rotated text.
        /// </summary>
        /// <param name="text">The text to draw.</param>
        /// <param name="textAngle">The angle to draw the text.</param>
        /// <param name="x">The beginning x coordinate</param>
        /// <param name="y">The beginning y coordinate</param>
        /// <param name="stringFormat">The string format to apply to the text.</param>
        internal delegate void DrawRotatedText(string text, float textAngle,  int x, int y, StringFormat stringFormat);
        /// <summary>
        /// The signature of the delegate to return the size of some text.
        /// </summary>
        /// <param name="text">The text to examine.</param>
        /// <returns>The size of the text.</returns>
        internal delegate SizeF StringSize(string text);
        internal StringSize SizeDelegate { get; set; }
        internal DrawRotatedText RotateDelegate { get; set; }
        internal DrawLine LineDelegate { get; set; }
        #endregion

        #region Public variables
        /// <summary>
        /// The x coordinate at which the axis begins.
        /// </summary>
        public int XStart { get; set; }

        /// <summary>
        /// The x coordinate at which the axis ends.
        /// </summary>
        public int XEnd { get; set; }

        /// <summary>
        /// The y coordinate at which the axis begins.
        /// </summary>
        public int YStart { get; set; }

        /// <summary>
        /// Gets or sets whether the ticks are above or below the axis.
        /// </summary>
        public bool TickAbove { get; set; }

        /// <summary>
        /// The y coordinate at which the axis ends.
        /// </summary>
        public int YEnd { get; set; }

        /// <summary>
        /// Gets or sets the flag that indicates whether to show the final (maximum) value on the axis.
        /// </summary>
        public bool ShowFinalValue { get; set; }

        /// <summary>
        /// Gets or sets the format string used for the axis numbers.
        /// </summary>
        /// <remarks>Use standard numeric format strings.</remarks>
        public string LabelFormat { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets whether the axis is only measured and not drawn.
        /// </summary>
        public bool SetupOnly { get; set; }

        /// <summary>
        /// Gets or sets the distance across which we can spread items on the axis.
        /// </summary>
        public double MinimumHorizontalLabelGap { get; set; }

        /// <summary>
        /// Gets or sets the distance vertically left between labels.
        /// </summary>
        public double MinimumLabelVerticalGap { get; set; }

        /// <summary>
        /// Gets or sets the minimum data value to be shown on this axis.
        /// </summary>
        public double MinDataValue { get; set; }

        /// <summary>
        /// Gets or sets the maximum data value to be shown on this axis.
        /// </summary>
        public double MaxDataValue { get; set; }

        /// <summary>
        /// Gets or sets the flag which indicates whether labels are text (rather than numbers).
        /// </summary>
        public bool UseTextTickLabels { get; set; }

        /// <summary>
        /// Gets or sets the first value to be shown on this axis.
        /// </summary>
        public int FirstCategory { get; set; }

        /// <summary>
        /// Gets the size of the largest label.
        /// </summary>
        public int LargestLabelSize { get; protected set; }

        /// <summary>
        /// Gets or sets whether tick marks are to be drawn to the left of the axis.
        /// </summary>
        public bool TickLeft
        {
            get => _tickLeft;
            set => _tickLeft = value;
        }

        /// <summary>
        /// Gets or sets the value between tick marks for the labels.
        /// </summary>
        public double LabelStepValue { get; set; }

        /// <summary>
        /// Gets the first label on the axis.
        /// </summary>
        public double FirstTickValue { get; protected set; }

        /// <summary>
        /// Gets or sets whether the label is already formatted and does not have to be formatted again.
        /// </summary>
        public bool IsLabelFormatted { get; set; }

        /// <summary>
        /// Gets or sets whether minor ticks may be drawn at steps smaller than one.
        /// </summary>
        public bool DecimalMinor { get; set; }
        #endregion

        #region Internal and private variables
        internal double DataRange => MaxDataValue - MinDataValue;

        internal List<string> TickLabelsArrayList => _tickLabelsArrayList;

        private readonly List<string> _tickLabelsArrayList = new List<string>();

        internal double LinesForSlantedLabels { get; set; }

        private bool _tickLeft = true;

        private int _expLabelDigits = 6;

        /// <summary>
        /// Steps follow a 1-2-5 pattern, three entries per power of ten, starting at index 0 with
        /// 1E-10; index 30 is 1.0. The closing 0.0 is a terminator that GetLabelStep stops on, and
        /// DrawAxis skips all ticks when it is chosen.
        /// </summary>
        private static readonly double[] StepSizes = new double[]
                                                         {
                                                             1.0E-10,
                                                             2.0E-10,
                                                             5.0E-10,
                                                             1.0E-09,
                                                             2.0E-09,
                                                             5.0E-09,
                                                             1.0E-08,
                                                             2.0E-08,
                                                             5.0E-08,
                                                             1.0E-07,
                                                             2.0E-07,
                                                             5.0E-07,
                                                             1.0E-06,
                                                             2.0E-06,
                                                             5.0E-06,
                                                             1.0E-05,
                                                             2.0E-05,
                                                             5.0E-05,
                                                             0.0001,
                                                             0.0002,
                                                             0.0005,
                                                             0.001,
                                                             0.002,
                                                             0.005,
                                                             0.01,
                                                             0.02,
                                                             0.05,
                                                             0.1,
                                                             0.2,
                                                             0.5,
                                                             1.0,
                                                             2.0,
                                                             5.0,
                                                             10.0,
                                                             20.0,
                                                             50.0,
                                                             100.0,
                                                             200.0,
                                                             500.0,
                                                             1000.0,
                                                             2000.0,
                                                             5000.0,
                                                             10000.0,
                                                             20000.0,
                                                             50000.0,
                                                             100000.0,
                                                             200000.0,
                                                             500000.0,
                                                             1000000.0,
                                                             2000000.0,
                                                             5000000.0,
                                                             10000000.0,
                                                             2.0E+07,
                                                             5.0E+07,
                                                             1.0E+08,
                                                             2.0E+08,
                                                             5.0E+08,
                                                             1.0E+09,
                                                             2.0E+09,
                                                             5.0E+09,
                                                             1.0E+10,
                                                             2.0E+10,
                                                             5.0E+10,
                                                             1.0E+11,
                                                             2.0E+11,
                                                             5.0E+11,
                                                             1.0E+12,
                                                             2.0E+12,
                                                             5.0E+12,
                                                             1.0E+13,
                                                             2.0E+13,
                                                             5.0E+13,
                                                             1.0E+14,
                                                             2.0E+14,
                                                             5.0E+14,
                                                             1.0E+15,
                                                             0.0,
                                                         };

        // used for ordering of labeling the axis
        internal enum TickDirection
        {
            TickVertical = 0,
            TickHorizontal = 1,
        };
        /// <summary>
        /// Ties StepSizes to decimal places: index = (10 - decimals) * 3.
        /// </summary>
        protected const int LargestNumberOfDecimalPlaces = 10;
        private const int StepsPerDecimalPlace = 3;

        internal int Width => XEnd - XStart;
        internal int Height => YEnd - YStart;
        /// <summary>
        /// A zero width means vertical and a zero height means horizontal; a diagonal axis is
        /// neither.
        /// </summary>
        internal bool AxisIsVertical => Width == 0;
        internal bool AxisIsHorizontal => Height == 0;
        /// <summary>
        /// Axes at 45 degrees or steeper are treated as vertical for tick direction.
        /// </summary>
        internal bool AxisIsSteep => Math.Abs(Height) >= Math.Abs(Width);
        #endregion

        #region Constructors
        public AxisBase()
        {
            MinimumHorizontalLabelGap = 3;
            MinimumLabelVerticalGap = .5;
            // NoSize returns 1 by 1 rather than zero so size-based divisions stay finite while no
            // renderer is attached.
            SizeDelegate = NoSize;
            RotateDelegate = NoRotate;
            LineDelegate = NoLine;
        }

        private void NoLine(int x1, int y1, int x2, int y2)
        {
        }

        private void NoRotate(string text, float textAngle, int x, int y, StringFormat stringFormat)
        {
        }

        private SizeF NoSize(string text)
        {
            return new SizeF(1,1);
        }
        #endregion
        #region Public methods
        public void SetDataRange(double min, double max, bool showFinal)
        {
            MinDataValue = min;
            MaxDataValue = max;
            ShowFinalValue = showFinal;
        }

        public void SetTickLabel(bool add, string tickLabels)
        {
            // Adding a text label always turns off decimal minor ticks; clearing leaves the flag
            // as it was.
            DecimalMinor = !add && DecimalMinor;
            if (add)
            {
                // Each call appends one label, so labels must be added in category order starting
                // from FirstCategory.
                UseTextTickLabels= true;
                _tickLabelsArrayList.Add(tickLabels);
            }
            else
            {
                UseTextTickLabels = false;
                // Passing add as false discards every stored text label and returns the axis to
                // numeric labels.
                _tickLabelsArrayList.Clear();
            }
        }

        /// <summary>
        /// Gets or sets whether the axis uses exponential format for numbers.
        /// </summary>
        public bool ExponentialScale { get; set; }
        #endregion

        #region Static methods
        /// <summary>
        /// Maps a number of decimal places to its StepSizes index; 0 gives 30 (step 1.0), 2 gives
        /// 24 (step 0.01). Values outside 0 to 10 throw.
        /// </summary>
        protected static int StartingStep(int decimals)
        {
            if (decimals <= LargestNumberOfDecimalPlaces && decimals >= 0)
            {
                return (LargestNumberOfDecimalPlaces - decimals) * StepsPerDecimalPlace;
            }
            throw new ArgumentException(Resources.AxisBase_StartingStep_Value_must_be_between_0_and_10,"decimals");
        }
        #endregion

        #region Protected methods
        protected int GetAxisHeight()
        {
            SizeF dummySize =  SizeDelegate(Resource1.TestCharacter);
            Size characterSize = new Size((int)dummySize.Width,(int)dummySize.Height);
            return GetAxisHeight(characterSize.Height, characterSize.Width);
        }

        private int GetAxisHeight(int height, int width)
        {
            // Minimum height is two characters high  - one for the 
            // numbers on the bottom and one just to separate off the 
            // chart from numbers above. If we are in slant mode, 
            // add extra space.
            int returnHeight = 2 * height;
            // Pixels per data unit, floored at two character widths so a very dense axis still
            // gets a usable slot width.
            int tempSpace = (int)(Width / DataRange);
            tempSpace = Math.Max(tempSpace, width * 2);

            int maxSizeForLabels = 0;
            
            if (UseTextTickLabels)
            {
                foreach (string tickLabel in TickLabelsArrayList)
                {
                    SizeF labelSize = SizeDelegate(tickLabel);
                    maxSizeForLabels = (int)Math.Max(maxSizeForLabels, labelSize.Width);
                }

                // Half a character of padding is added to the widest text label before comparing
                // it with the slot.
                maxSizeForLabels += width / 2;

                if (tempSpace != 0 && maxSizeForLabels > tempSpace)
                {
                    // Number of extra text lines reserved for slanted labels; a 60 pixel label in
                    // a 20 pixel slot gives 60 * 1.5 / 20 + 0.1 = 4.6 lines.
                    LinesForSlantedLabels = (maxSizeForLabels * 1.5) / tempSpace + 0.1;
                }
                else
                {
                    LinesForSlantedLabels = 0;
                }

                // Fractional line counts are scaled by the character height and then truncated to
                // whole pixels.
                returnHeight += (int)(LinesForSlantedLabels * height);
            }
            return returnHeight;
        }

        /// <summary>
        /// Draws the axis.
        /// </summary>
        /// <param name="graphicsPixelsPerInch">The height (and width) of this Graphics object.</param>
        /// <param name="startStepValue">The first value to use for the step (label) between ticks.</param>
        /// <param name="minTickGapInInches">The gap (in inches) between ticks.</param>
        /// <param name="stringFormat">The string format to apply/adjust.</param>
        /// <returns>The size of the label.</returns>
        protected Size DrawAxis(int graphicsPixelsPerInch, int startStepValue, double minTickGapInInches, StringFormat stringFormat)
        {
            //Populate Line collection (if draw is required)
            if (!SetupOnly)
            {
                //Add the line for X-Axis....
                LineDelegate(XStart, YStart, XEnd, YEnd);
            }

            // Formatted with no decimals and an invariant-style NumberFormatInfo, so the width of
            // the largest whole-number label does not depend on the current culture.
            string maxValueString = (MaxDataValue).ToString("F0", new NumberFormatInfo());
            SizeF dummySize = SizeDelegate(maxValueString);
            int charWidth = (int)dummySize.Width;
            int charHeight = (int)dummySize.Height;
            SizeF characterWidthDummySize = SizeDelegate(Resource1.TestCharacter);
            int pixelsPerCharacter = (int)characterWidthDummySize.Width;
            // Vertical label pitch is the text height plus a gap fraction; with a 12 pixel height
            // and the default 0.5 gap, labels need 18 pixels each.
            int minPixelDistance = (int)(charHeight * (1 + MinimumLabelVerticalGap));
            double maxLabels = (double)Math.Abs(Height) / minPixelDistance;

            LargestLabelSize = 0;
            int decimalPlaces;
            // Step 1: 
            // Determine the first value on this axis to actually draw a tick on.
            // Also determine the number of decimal places to show.
            double maxLabelsAcross;
            double labelCount;
            int labelXSpacing;
            // Walks up StepSizes from startStepValue until the labels fit across or down; it may
            // stop on the trailing 0.0 entry, and that turns off all tick drawing below.
            int nextStepIndex = GetLabelStep(startStepValue, out decimalPlaces, charWidth, pixelsPerCharacter, out labelXSpacing, out labelCount, out maxLabelsAcross, maxLabels);

            SizeF usesingleDummySize = SizeDelegate(Resource1.ZeroCharacter);

            Size size = new Size((int)usesingleDummySize.Width, charHeight);

            //Set up LabelStep...
            LabelStepValue = StepSizes[nextStepIndex];

            //Draw Import Tick-Marks
            if (LabelStepValue != 0.0)
            {
                //Calculate the ratio of Pixels-per-unit in X
                double crowdStep;
                // crowdStep is one label spacing expressed in data units, using the horizontal
                // spacing when labels fit across and the vertical pitch otherwise; labels closer
                // than this to the final value are suppressed.
                if (labelCount <= maxLabelsAcross)
                {
                    crowdStep = Math.Abs(DataRange * labelXSpacing / Width);
                }
                else
                {
                    crowdStep = Math.Abs(DataRange * minPixelDistance / Height);
                }

                // With DecimalMinor off, index 30 (the step of 1.0) is used so minor ticks do not
                // go below whole-number steps.
                int minorStepIndex = DecimalMinor ? 0 : StartingStep(0);
                // The minimum tick gap in pixels, rounded up by one; 0.05 inches at 96 pixels per
                // inch gives 5.
                int minimumMinorStep = (int)((minTickGapInInches * graphicsPixelsPerInch) + 1);
                int thisStepIndex = nextStepIndex;
                DrawAllTickMarks(maxLabels, maxLabelsAcross, thisStepIndex, minorStepIndex, minimumMinorStep, charHeight, crowdStep, decimalPlaces, stringFormat);

            }
            return size;
        }

        private int GetLabelStep(int stepSizeIndex, out int decimalPlaces, int labelWidth, int charWidth, out int labelXSpacing, out double labelCount, out double maxLabelsAcross, double maxLabelsDown)
        {
            while (true)
            {
                labelCount = DataRange / StepSizes[stepSizeIndex];
                // Three steps per decimal place: index 24 (0.01) gives 10 - 8 = 2 places; indexes
                // of 30 and above give 10 or fewer steps and are clamped to zero places.
                decimalPlaces = LargestNumberOfDecimalPlaces - (stepSizeIndex / StepsPerDecimalPlace);
                if (decimalPlaces < 0)
                {
                    decimalPlaces = 0;
                }
                // Horizontal room per label: label width plus characters for the decimals and the
                // gap; a 30 pixel label, 6 pixel characters, 2 decimals and a gap of 3 gives 30 +
                // 6 * 5 = 60 pixels.
                labelXSpacing = labelWidth + (int)(charWidth * (decimalPlaces + MinimumHorizontalLabelGap));
                maxLabelsAcross = (double) Width / labelXSpacing;

                // Is there enough space for the labels at this step?
                if (labelCount <= maxLabelsAcross || labelCount <= maxLabelsDown)
                {
                    break;
                }
                ++stepSizeIndex;
                // Stops on the 0.0 terminator so the index never runs past the table.
                if (StepSizes[stepSizeIndex] == 0)
                {
                    break;
                }
            }
            return stepSizeIndex;
        }

        private string LabelFormatter(double value, out int zeros)
        {
            // Exponent digits come from _expLabelDigits, which a SetupOnly pass with
            // ExponentialScale narrows before the drawing pass.
            BaseFormat baseFormat = new BaseFormat(value, _expLabelDigits);
            zeros = baseFormat.TrailingZeros;
            return baseFormat.ValueAsString();
        }

        private void DrawAllTickMarks(double maxLabelsDown, double maxLabelsAcross, int minorStepIndex, int minimumMinorStep, int minTickGap, int charHeight, double crowdStep, int decimalPlaces, StringFormat stringFormat)
        {
            StringBuilder reusableStringBuilder = new StringBuilder(30);   
            int tickLen = (charHeight * 3) / 5;
            int minorTickHeight = (charHeight * 2) / 5;
            TickDirection tickDirection;
            GetTickDirection(out tickDirection);
            // Minor ticks are drawn first, working down from the given index; the returned index
            // is the last minor step tried.
            minorStepIndex = DrawMinorTicks(tickDirection, minorStepIndex, minimumMinorStep, minTickGap, minorTickHeight, stringFormat);

            int angleDegrees;
            if (AxisIsVertical)
            {
                angleDegrees = 0;
            }
            else
            {
                angleDegrees = 0;
            }

            if (tickDirection == TickDirection.TickVertical && UseTextTickLabels)
            {
                // For text labels along a horizontal axis the label step is replaced by the last
                // minor step reached.
                LabelStepValue = StepSizes[minorStepIndex];
            }

            //We don't Draw textual ticks until axis-gap Vs. charheight is OK...
            bool shouldShowText = maxLabelsAcross >= 1 || maxLabelsDown >= 1;
            
            string xFormat = string.Empty;
            if (shouldShowText)
            {
                if (IsLabelFormatted)
                {
                    xFormat = LabelFormat;
                }
                else
                {
                    // Builds a composite format such as "{0:F2}" for two decimal places.
                    reusableStringBuilder.Length = 0;
                    reusableStringBuilder.Append("{0:F");
                    reusableStringBuilder.AppendFormat("{0:d}", decimalPlaces);
                    reusableStringBuilder.Append("}");
                    xFormat = reusableStringBuilder.ToString();
                }
            }

            // Major ticks pass -1 as the previous step so none are skipped as duplicates of a
            // coarser level.
            FirstTickValue = DrawTickMarks(LabelStepValue, - 1, tickLen, shouldShowText, xFormat, angleDegrees, crowdStep, stringFormat);
        }

        /// <summary>
        /// Each pass moves to a finer step, draws it if ticks would be at least minTickGap pixels
        /// apart, and halves the tick height for the next level.
        /// </summary>
        private int DrawMinorTicks(TickDirection tickDirection, int minorStepIndex, int minimumMinorStep, int minTickGap, int minorTickHeight, StringFormat stringFormat)
        {
            bool ticksDrawn;
            do
            {
                int previousMinorStep = minorStepIndex;
                // From a 5-step the next finer step is the 1 of the same decade (5.0 to 1.0); from
                // 1 or 2 it moves one entry down (1.0 to 0.5, 2.0 to 1.0), so each finer step
                // divides the coarser one.
                if (CanDecrementBy2(minorStepIndex))
                {
                    minorStepIndex -= 2;
                }
                else
                {
                    --minorStepIndex;
                }

                //We can't go lower - stop!
                if (minorStepIndex < 0)
                {
                    break;
                }

                //Bottom out at the minimum!
                if (minorStepIndex < minimumMinorStep)
                {
                    // Clamping to the floor index makes the step equal the previous one on the
                    // next pass, and the index comparison below then ends the loop.
                    minorStepIndex = minimumMinorStep;
                }
                double minorStepValue = StepSizes[minorStepIndex];
                int spaceInPixels;
                if (tickDirection == TickDirection.TickVertical)
                {
                    spaceInPixels = (int)(minorStepValue * Math.Abs(Width) / DataRange);
                }
                else
                {
                    spaceInPixels = (int)(minorStepValue * Math.Abs(Height) / DataRange);
                }


                // Drawing needs both a genuinely finer step and enough pixel spacing; either
                // failing ends the loop.
                ticksDrawn = minorStepIndex < previousMinorStep && (spaceInPixels >= minTickGap);
                if (ticksDrawn)
                {

                    //It is enough to draw ticks - so draw them...
                    DrawTickMarks(minorStepValue, StepSizes[previousMinorStep], minorTickHeight, false,string.Empty,
                                  0, 0.0, stringFormat);
                }
            
                //Minor ticks are half as long as the one above...
                minorTickHeight /= 2;
            }
            while (ticksDrawn);
            return minorStepIndex;
        }

        private static bool CanDecrementBy2(int minorStepIndex)
        {
            // Indexes with remainder 2 hold the 5 of each decade.
            return (minorStepIndex % 3 == 2);
        }
        /// <summary>
        /// Calculates the remainder of Item divided by DivideBy.
        /// </summary>
        /// <param name="item">The number to adjust.</param>
        /// <param name="divideBy">The divisor for the number.</param>
        /// <returns>The remainder.</returns>
        private static double FloatingPointMod(double item, double divideBy)
        {
            //Find the whole number of divisions
            long temp = (long)(item / divideBy);
            // The quotient is truncated toward zero, so the remainder takes the sign of item:
            // FloatingPointMod(-3.7, 1) is -0.7.
            return item - temp * divideBy;
        }

        /// <summary>
        /// Draws the tick marks (and optionally their labels) along the axis.
        /// </summary>
        private double DrawTickMarks(double labelStep, double previousStep, int tickLength, bool shouldDrawText, string format, int textShift, double crowdStep, StringFormat stringFormat)
        {

            //****** PROC BEGIN ******
            double stepValue = labelStep;
            // One builder is reused for every label in this call to avoid per-tick allocations.
            StringBuilder reusableStringBuilder = new StringBuilder(100);

            //****** PROC BEGIN ******
            if (DataRange <= 0.0)
            {
                // An empty or inverted range draws nothing and reports 0 as the first tick value.
                return 0;
            }

            // Step 1: Determine the first value on this axis to actually draw a tick on
            double firstTickValue = MinDataValue - FloatingPointMod(MinDataValue, labelStep);
            for (; firstTickValue < MinDataValue; firstTickValue += labelStep)
                ;

            //Step 2: Determine the direction in which ticks are to grow - X could grow cudwards, and
            //        Y could move rightwards
            TickDirection tickDirection;
            // Negative direction vectors flip the tick toward the left or upward.
            int directionVector = GetTickDirection(out tickDirection);

            //Alter Ticklength to match VECTOR
            tickLength *= directionVector;
            
            //Get the Ratio of Pixels-per-Unit, will be useful in rotated labels calculations
            int pixelsPerTick = (int)(Width / DataRange);
            //Initially Angle is ZERO, unless we are displaying text then after the rotation the apt angle is calculated
            double textAngle = 0.0;

            if (UseTextTickLabels)
            {
                // Text labels may widen the step so slanted labels do not overlap, and may replace
                // the string format with a rotated alignment.
                stepValue = GetRotatedLabelStep(0, pixelsPerTick, stepValue, ref textAngle, ref stringFormat);
            }

            //If it is required only to write down Starding/Ending values as labels - just do it...
            if (shouldDrawText && ShowFinalValue && (!UseTextTickLabels))
            {
                // The maximum value gets its own tick and label at the axis end; labels within
                // crowdStep of it are then skipped.
                WriteFinalValue(tickDirection, tickLength, textAngle, stringFormat, reusableStringBuilder, format, textShift);
            }


            int pixelsPerTickStep;
            if (tickDirection == TickDirection.TickVertical)
            {
                //No slant...
                pixelsPerTickStep = (int)(stepValue * Math.Abs(Width) / DataRange);
            }
            else
            {
                pixelsPerTickStep = (int)(stepValue * Math.Abs(Height) / DataRange);
            }

            int minStepInDecimals = 50;
            // In the measuring pass the exponent digits start at the maximum and are cut down
            // after the labels are known.
            if (SetupOnly && ExponentialScale)
            {
                _expLabelDigits = LargestNumberOfDecimalPlaces;
            }

            //Holds the counter of steps from Min-Axis-Value to Max-Axis-Value...
            int tickIndex = 0;
            double tickValue;

            //Draw ticks between two extremes...
            while ((tickValue = firstTickValue + (tickIndex * stepValue)) <= MaxDataValue)
            {
                //Draw this only if 
                //0. There is no effective restriction on the output as a whole
                //1. The gap between ticks is adequately large
                //2. This is the first tick in the sequence...

                //****** Calculate the Corresponding X and Y-Value ******

                double tickValueAlteredForMin = tickValue - MinDataValue;
                // Position is linear between the axis end points, so the same code serves
                // horizontal, vertical and diagonal axes.
                int xpointForTick = (int)(tickValueAlteredForMin * Width / DataRange) + XStart;
                int ypointForTick = (int)(tickValueAlteredForMin * Height / DataRange) + YStart;

                //If we have already drawn a big enough tick in the past, do not draw more...
                if (previousStep <= 0.0 || !(FloatingPointMod(Math.Abs(tickValue) + previousStep / 50.0, previousStep) <= previousStep / 20.0))
                {
                    int xpointTickStart = xpointForTick;
                    int ypointTickStart = ypointForTick;

                    //o  Line1: From the start-point of Axis - to length chosen
                    if (tickDirection == TickDirection.TickVertical)
                    {
                        ypointForTick += tickLength;
                    }
                    else
                    {
                        xpointForTick += tickLength;
                    }
                    //Add the Line1 for this Tick...
                    if (!SetupOnly)
                    {
                        LineDelegate(xpointTickStart, ypointTickStart, xpointForTick, ypointForTick);
                    }


                    //After drawing the Tick Line, we now proceed towards drawing the associated numerical label...

                    //****** LabelForTick <BEGIN> ******

                    if (shouldDrawText)
                    {
                        int tempExponent =  DrawTextLabelForTickMark(firstTickValue, tickDirection, stepValue, textAngle, stringFormat, reusableStringBuilder, format, textShift, tickIndex, tickValue, xpointForTick, ypointForTick, crowdStep, pixelsPerTickStep);
                        // Tracks the fewest trailing zeros over all labels; it starts at 50 so any
                        // label lowers it.
                        minStepInDecimals = Math.Min(minStepInDecimals, tempExponent);
                    }

                    //****** LabelForTick <END> ******
                }
                ++tickIndex;
            }
            
            //****** FOR <END> ******

            if (SetupOnly && ExponentialScale)
            {
                // Removes digits every label showed as trailing zeros, keeping at least one; if no
                // label was made, 10 - 50 is clamped to 1.
                _expLabelDigits -= minStepInDecimals;
                _expLabelDigits= Math.Max(1, _expLabelDigits); //Always ensure that exponential has at lest decimal point
                int temp;
                // tickValue here is the first value past MaxDataValue, where the loop stopped, so
                // the size is measured on a value one step beyond the range.
                LargestLabelSize = LabelFormatter(tickValue, out temp).Length;
            }

            //****** LabelForTick <END> ******
            return firstTickValue;
        }

        private int DrawTextLabelForTickMark(double firstTick, TickDirection tickDirection, double rotatedLabelStep, double textAngle, StringFormat stringFormat, StringBuilder labelTextBuilder, string format, int textShift, int tickIndex, double tickValue, int xpointForTick, int ypointForTick, double crowdStep, int pixelsPerTick)
        {
            int exponent = 0;
            //****** LabelForTick <BEGIN> ******
            //It is crowded just after Label-0 - due to Minimum/Maximum labels....
            if (ShowFinalValue && (!UseTextTickLabels) && (Math.Abs(tickValue - MaxDataValue) < crowdStep))
                return exponent;
            labelTextBuilder.Length = 0;
            //FirstCategory is added, so as to have the option of showing strings instead of
            //simple numbers...
            int iValue = (int) (tickValue - FirstCategory + 0.1);
            // Ticks outside the text label list fall back to numeric labels.
            if (UseTextTickLabels && iValue >= 0 && iValue < _tickLabelsArrayList.Count)
            {
                labelTextBuilder.Append(_tickLabelsArrayList[iValue]);
            }
            else
            {
                if (ExponentialScale)
                {
                    labelTextBuilder.Append(LabelFormatter(tickValue, out exponent));
                }
                else
                {
                    labelTextBuilder.AppendFormat(format, tickValue);
                }
            }
            string stringValue = labelTextBuilder.ToString();

            // Measured in characters, not pixels.
            LargestLabelSize = Math.Max(LargestLabelSize, labelTextBuilder.Length);

            // The measuring pass stops after sizing the label so nothing is drawn.
            if (SetupOnly)
            {
                return exponent;
            }

            //Line2: Possibly the text to display...
            //The numerical label...

            int xpointTextPos = xpointForTick;
            int ypointTextPos = ypointForTick + textShift;

            //We want to draw the right-most label into the clientangle - 
            //so despite the fact that it doesn't belong to the data-range,
            //we may want to draw it into the rectangle...
            bool avoidDrawingText = false;
            // Only centred, unrotated labels on a horizontal-tick axis can overhang the right edge
            // by half their width, so only they get this check.
            if (textAngle == 0.0 && stringFormat.Alignment == StringAlignment.Center && tickDirection == TickDirection.TickVertical)
            {
                //****** FIX FOR ALIGNMENT-CENTER ******
                // The proposed value for the current index
                double proposedValue = firstTick + ((tickIndex + 1) * rotatedLabelStep);
                // True only for the last label in range.
                if (proposedValue > MaxDataValue)
                {
                    SizeF sizeOfLabel = SizeDelegate(stringValue);
                    //XPixelGap: The largest gap we would fit with a text-angle of zero...
                    int spaceInPixels = pixelsPerTick - (int) sizeOfLabel.Width;
                    // The label would cross the right side of RectangleRegion when centred on its
                    // tick.
                    if (xpointTextPos + (sizeOfLabel.Width / 2) > RectangleRegion.Right)
                    {
                        //We Can place it at the end - given it was leftbehind due to excessive length...
                        int newTextAlmostRightmost = (RectangleRegion.Right - ((int) sizeOfLabel.Width / 2)) - 1;

                        // The label is moved inside only if the shift is smaller than the free
                        // space between labels; otherwise it would crowd its neighbour and is
                        // dropped.
                        if (Math.Abs(xpointTextPos - newTextAlmostRightmost) < (spaceInPixels))
                        {
                            xpointTextPos = newTextAlmostRightmost;
                        }
                        else
                        {
                            //Label isn't required...
                            avoidDrawingText = true;
                        }
                    }
                }
            }

            if (!avoidDrawingText)
            {
                RotateDelegate(stringValue, (float) textAngle, xpointTextPos, ypointTextPos, stringFormat);
            }
            return exponent;
        }

        private void WriteFinalValue(TickDirection tickDirection, int tickLength, double textAngle, StringFormat stringFormat, StringBuilder labelTextBuilder, string format, int textShift)
        {
            // The final tick is always at the axis end point, whatever the step.
            int xpointTickStart = XEnd;
            int ypointTickStart = YEnd;

            int xPointEnd = xpointTickStart;
            int yPointEnd = ypointTickStart;

            if (tickDirection == TickDirection.TickVertical)
            {
                ypointTickStart += tickLength;
            }
            else
            {
                xpointTickStart += tickLength;
            }
            
            labelTextBuilder.Length = 0;
            if (ExponentialScale)
            {
                int exponent;
                labelTextBuilder.Append(LabelFormatter(MaxDataValue, out exponent));
            }
            else
            {
                labelTextBuilder.AppendFormat(format, MaxDataValue);
            }
            LargestLabelSize = Math.Max(LargestLabelSize, labelTextBuilder.Length);

            if (!SetupOnly)
            {
                //Add the Line1 for this Tick...
                LineDelegate(xPointEnd, yPointEnd, xpointTickStart, ypointTickStart);

                RotateDelegate(labelTextBuilder.ToString(), (float)textAngle, xpointTickStart, ypointTickStart + textShift, stringFormat);
            }
        }

        /// <summary>
        /// Runs only its rotation branch when GetAxisHeight found labels too wide; pixels per tick
        /// below one count as one, since the step is an integer division by it.
        /// </summary>
        private double GetRotatedLabelStep(int height, int xValueForTick, double rotatedLabelStep, ref double textAngle, ref StringFormat stringFormat)
        {
            //Calculate height of maximum sized-label...
            foreach (string tickLabel in TickLabelsArrayList)
            {
                if (!string.IsNullOrEmpty(tickLabel))
                {
                    // The height kept is that of the last non-empty label; empty labels are not
                    // measured.
                    height = (int) SizeDelegate(tickLabel).Height;
                }
            }

            //Allow space for two lines above TickMark...
            int allowSpace = (int) (1.6*height);

            //Needs rotation: Did the slope-calculator compute 45 degree or less to be enough?
            if (LinesForSlantedLabels > 0)
            {
                // How many rotatedLabels need to share a slot.
                rotatedLabelStep = (allowSpace/Math.Max(1, xValueForTick)) + 1;

                //We could have used ((1/Sin)Multiplied by charHeight) - if we want enough pixels to draw text
                //if we only have 75% label width - we may allow upto 30% empty space in alloted width, so we
                //won't want that x-sin-multiplier to be more than 25/70 = 1.28
                double xrotate
                    = Math.Acos(Math.Min(1.0, ((allowSpace*1.3)/(xValueForTick*rotatedLabelStep))));

                //Now convert the radians to Degrees
                double rotateAngle = 90 - ((180/Math.PI)*xrotate);

                //Scale it down by 2 to adjust the growth of text
                textAngle = -(rotateAngle/2);

                //The new alignment of text is to be vertically near - horizontal right aligned
                stringFormat = new StringFormat();
                try
                {
                    stringFormat.Alignment = StringAlignment.Far;
                    stringFormat.LineAlignment = StringAlignment.Near;
                }
                catch
                {
                    // Disposes the new format if setting it up fails, since the caller never
                    // receives it.
                    stringFormat.Dispose();
                    throw;
                }
            }
            return rotatedLabelStep;
        }

        internal int GetTickDirection(out TickDirection direction)
        {
            //The width/height is a tick larger than it should thus we need >= 0
            int directionVector;
            // Steep axes grow ticks sideways (left unless TickLeft is off); shallow axes grow them
            // up or down (down unless TickAbove is set).
            if (AxisIsVertical || AxisIsSteep)
            {
                //I don't know why these are opposite from the crossline - but that is what it does.
                direction = TickDirection.TickHorizontal;
                if (_tickLeft)
                {
                    directionVector = -1;
                }
                else
                {
                    directionVector = 1;
                }
            }
            else
            {
                direction = TickDirection.TickVertical;
                if (TickAbove)
                {
                    directionVector = -1;
                }
                else
                {
                    directionVector = 1;
                }
            }
            return directionVector;
        }

        /// <summary>
        /// Returns a Range from XStart,YStart to XEnd,YEnd as a PointF range.
        /// </summary>
        /// <returns>The range.</returns>
        public GenericRange<Point> AxisPointRange()
        {
            return new GenericRange<Point>(new Point(XStart, YStart), new Point(XEnd, YEnd));
        }

        /// <summary>
        /// Gets the point which represents a given value.
        /// </summary>
        /// <param name="data">The value to examine.</param>
        /// <returns>The Point which represents the value.</returns>
        public Point DataToPoint(double data)
        {
            Point result;
            result = new Point();
            double dataAdjustedToDataMinimum
                = data - MinDataValue;

            //If DataRange were 0 - we want to protect against divideByZero
            if (DataRange != 0.0)
            {
                // With a zero range the result stays at (0, 0) instead of dividing by zero.
                result.X = (int)(dataAdjustedToDataMinimum * Width / DataRange) + XStart;
                result.Y = (int)(dataAdjustedToDataMinimum * Height / DataRange) + YStart;
            }
            return result;
        }
        #endregion

        #region Static shared methods
        /// <summary>
        /// Draws the gridlines for this Axis, using the owning Plotter's DrawBufferedLine method.
        /// </summary>
        /// <param name="xAxis">The horizontal axis.</param>
        /// <param name="yAxis">The vertical axis.</param>
        /// <param name="lineDrawer">The delegate used to draw lines.</param>
        /// <param name="horizontal">Flag to indicate whether to draw horizontal lines.</param>
        /// <param name="vertical">Flag to indicate whether to draw vertical lines.</param>
        internal static void DrawGridLines(AxisBase xAxis, AxisBase yAxis, DrawLine lineDrawer, bool horizontal, bool vertical)
        {
            //***** PROC BEGIN *****
            double dDataValue, dDataPos;

            //
            // Obtain the paramters for the two axses - X an Ys
            //
            double ydFirstTickValue = yAxis.FirstTickValue;
            double ydLabelStepValue = yAxis.LabelStepValue;
            double yMinDataValue = yAxis.MinDataValue;
            double yMaxDataValue = yAxis.MaxDataValue;

            double xFirstTickValue = xAxis.FirstTickValue;
            double xLabelStepValue = xAxis.LabelStepValue;
            double xMinDataValue = xAxis.MinDataValue;
            double xMaxDataValue = xAxis.MaxDataValue;

            //
            // Calcluate the parameters for the two axses - X an Y
            //
            int majorStepsCountX = 0;
            int majorStepCountY = 0;
            // A zero step on either axis means no ticks were laid out, so no grid is drawn.
            if (xLabelStepValue != 0 && ydLabelStepValue != 0)
            {
                if (xMinDataValue < xMaxDataValue)
                {
                    // Counts ticks strictly below the maximum, so no grid line lands on the
                    // maximum itself.
                    for (dDataValue = xFirstTickValue; dDataValue < xMaxDataValue; dDataValue += xLabelStepValue)
                    {
                        majorStepsCountX++;
                    }
                }
                if (yMinDataValue < yMaxDataValue)
                {
                    for (dDataValue = ydFirstTickValue; dDataValue < yMaxDataValue; dDataValue += ydLabelStepValue)
                    {
                        majorStepCountY++;
                    }
                }
            }

            // Lines are drawn only when both axes have at least one tick.
            if (majorStepsCountX != 0 && majorStepCountY != 0)
            {
                GenericRange<Point> xAxisRange = xAxis.AxisPointRange();
                Point axisPointPosition;
                int xAxisLow = xAxisRange.Low.X;
                int xAxisHigh = xAxisRange.High.X;
                GenericRange<Point> yAxisrange = yAxis.AxisPointRange();
                int yAxisLow = yAxisrange.Low.X;
                int yStart = yAxisrange.Low.Y;
                int yEnd = yAxisrange.High.Y;
                //
                // Start drawing the grid lines
                //
                if (vertical)
                {
                    //Vertical Grid Lines
                    for (int i = 0; i < majorStepsCountX; i++)
                    {
                        dDataValue = xFirstTickValue + i * xLabelStepValue;
                        axisPointPosition = xAxis.DataToPoint(dDataValue);
                        // Vertical lines span the y axis end points at each x tick.
                        lineDrawer(axisPointPosition.X, yStart, axisPointPosition.X, yEnd);
                    }
                }
                if (horizontal)
                {
                    for (int j = 0; j < majorStepCountY; j++)
                    {
                        dDataPos = ydFirstTickValue + j * ydLabelStepValue;
                        axisPointPosition = yAxis.DataToPoint(dDataPos);
                        // The offset of the y axis from its lower end is applied to both ends, so
                        // horizontal lines follow a y axis that is not vertical.
                        int shiftBy = axisPointPosition.X - yAxisLow;
                        lineDrawer(xAxisLow + shiftBy, axisPointPosition.Y, xAxisHigh + shiftBy, axisPointPosition.Y);
                    }
                }
            }
        }
        #endregion
    }
}
