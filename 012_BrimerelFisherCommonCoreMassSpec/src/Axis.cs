/*
 * Draws a straight plot axis with ticks, value labels and a rotated name, passing most drawing to
 * the base class's DrawAxis through delegates. Draw finds the pixels per inch and builds the tick
 * pen. It then sets label alignment from the axis direction, and RenderAxis binds a
 * GraphicsHelpers instance to the line, size and rotated-text delegates before DrawAxis runs.
 * WriteAxisName then places the name using the size DrawAxis returned and a skew angle. The name
 * is left out when it is too long for the plot rectangle. GetHeight binds only the size delegate,
 * to measure the space the axis needs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using BrimerelFisher.CommonCore.MassSpecPlot;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    public class Axis : AxisBase, IDisposable
    {
        /// <summary>
        /// Wraps one Graphics with its font, brush and pen in the shapes the base drawing code
        /// calls back. Text is skipped when there is no font, and lines when there is no pen.
        /// </summary>
        private sealed class GraphicsHelpers
        {
            private readonly Graphics _graphics;
            private readonly Font _drawFont;
            private readonly Brush _textBrush;
            private readonly Pen _pen;
            /// <summary>
            /// Every line passes through this, so RenderAxis calls FlushLines after all drawing.
            /// </summary>
            private readonly BufferedLine _bufferedLine;

            public GraphicsHelpers(Graphics graphics, Font font, Brush brush, Pen pen)
            {
                _graphics = graphics;
                _drawFont = font;
                _textBrush = brush;
                _pen = pen;
                _bufferedLine = new BufferedLine(null);
            }

            public SizeF StringSize(string text)
            {
                return EnhancedStringDisplay.MeasureStringExact(_graphics, text, _drawFont);
            }

            public void DrawRotatedText(string text, float textAngle, int x, int y, StringFormat stringFormat)
            {
                if (_drawFont != null)
                {
                    TextRotate.DrawRotatedString(_graphics, text, _drawFont, textAngle, x, y,_textBrush, stringFormat);
                }
            }

            public void DrawLine(int x1, int y1, int x2, int y2)
            {
                if (_pen != null)
                {
                    _bufferedLine.MoveTo(x1, y1);
                    _bufferedLine.LineTo(_graphics, _pen, x2, y2);
                }
            }

            public void FlushLines()
            {
                _bufferedLine.FlushLine();
            }
        }

        private int _decimals;
        /// <summary>
        /// Trace count from SetName. It divides the space a vertical name may use.
        /// </summary>
        private int _lengthDivideValue = 1;
        /// <summary>
        /// Passed to DrawAxis as the smallest allowed gap between ticks, in inches.
        /// </summary>
        private double _minTickGapInInches = 0.04;
        /// <summary>
        /// When set, the name is centred on the Y range below instead of on the axis ends.
        /// </summary>
        private bool _alternateNamePosition;
        private int _alternateNameYStart;
        private int _alternateNameYEnd;
        private string _axisName;
        private double _skew;
        private double _nameXShift;
        private readonly StringFormat _stringFormat = new StringFormat();
        /// <summary>
        /// Derived from Decimals by StartingStep and passed to DrawAxis.
        /// </summary>
        private int _startStepValue;
        private bool _disposed;

        public Color NameColor { get; set; }

        public Color LineColor { get; set; }

        public int LineThickness { get; set; }

        public Color ValueColor { get; set; }

        public bool SetSkew { get; set; }

        /// <summary>
        /// Setting any value, zero included, also sets SetSkew. GetSkewAngle then uses this angle
        /// in degrees instead of the axis slope.
        /// </summary>
        public double Skew
        {
            get
            {
                return _skew;
            }
            set
            {
                _skew = value;
                SetSkew = true;
            }
        }

        public int Decimals
        {
            get
            {
                return _decimals;
            }
            set
            {
                _decimals = value;
                _startStepValue = StartingStep(value);
            }
        }

        public string Name
        {
            get
            {
                return _axisName;
            }
            set
            {
                _axisName = value;
            }
        }

        public double NameXShift
        {
            get
            {
                return _nameXShift;
            }
            set
            {
                _nameXShift = value;
            }
        }

        public double MinTickGapInInches
        {
            get
            {
                return _minTickGapInInches;
            }
            set
            {
                _minTickGapInInches = value;
            }
        }

        public void SetAlternateNamePosition(bool alt, int start, int end)
        {
            _alternateNamePosition = alt;
            _alternateNameYStart = start;
            _alternateNameYEnd = end;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the owned StringFormat needs releasing. A finalizer call touches nothing managed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _stringFormat.Dispose();
                }
            }
            _disposed = true;
        }

        ~Axis()
        {
            Dispose(false);
        }

        public Axis()
        {
            MinimumHorizontalLabelGap = 3.0;
            NameColor = Color.Black;
            LineColor = Color.Black;
            ValueColor = Color.Black;
            LineThickness = 0;
            // Going through the Decimals setter here also computes the starting step.
            Decimals = 10;
        }

        public void SetLabelFormat(string newLabelFormat, bool newFormatLabel)
        {
            LabelFormat = newLabelFormat;
            IsLabelFormatted = newFormatLabel;
        }

        public void SetAxisPlace(int startPointX, int startPointY, int endPointX, int endPointY)
        {
            XStart = startPointX;
            YStart = startPointY;
            XEnd = endPointX;
            YEnd = endPointY;
        }

        /// <summary>
        /// The trace count limits the length of a vertical name; see DrawVerticalAxisText.
        /// </summary>
        public void SetName(string name, double horizontalShift, int traces)
        {
            Name = name;
            NameXShift = horizontalShift;
            _lengthDivideValue = traces;
        }

        /// <summary>
        /// Measures through a helper with no brush or pen. It adds the caller's height for a name
        /// row when a name is set. SizeDelegate stays bound to this Graphics afterwards.
        /// </summary>
        public int GetHeight(Graphics graphics, int height)
        {
            GraphicsHelpers graphicsHelpers = new GraphicsHelpers(graphics, DrawFont, null, null);
            SizeDelegate = graphicsHelpers.StringSize;
            int axisHeight = GetAxisHeight();
            if (!string.IsNullOrEmpty(Name))
            {
                axisHeight += height;
            }
            return axisHeight;
        }

        public override void Draw(Graphics graphics)
        {
            if (graphics == null)
            {
                return;
            }
            int graphicsPixelsPerInch;
            // Display units use the device's horizontal DPI. Any other page unit is treated as 100
            // per inch.
            if (graphics.PageUnit == GraphicsUnit.Display)
            {
                graphicsPixelsPerInch = (int)graphics.DpiX;
            }
            else
            {
                graphicsPixelsPerInch = 100;
            }
            using (Pen penTicks = new Pen(LineColor, (float)GetPenWidth(graphics, LineThickness)))
            {
                // Must run before DrawAxis, so labels get the alignment for this axis direction.
                GetTextAlign();
                // A setup pass creates no brush, so the helper receives a null brush and no name
                // is written.
                if (SetupOnly)
                {
                    RenderAxis(graphics, graphicsPixelsPerInch, penTicks, null);
                    return;
                }
                using (SolidBrush brush = new SolidBrush(ValueColor))
                {
                    RenderAxis(graphics, graphicsPixelsPerInch, penTicks, brush);
                }
            }
        }

        private void RenderAxis(Graphics graphics, int graphicsPixelsPerInch, Pen penTicks, Brush brush)
        {
            GraphicsHelpers graphicsHelpers = new GraphicsHelpers(graphics, DrawFont, brush, penTicks);
            StringSize sizeDelegate = graphicsHelpers.StringSize;
            DrawRotatedText rotateDelegate = graphicsHelpers.DrawRotatedText;
            DrawLine lineDelegate = graphicsHelpers.DrawLine;
            // The base drawing code calls back through these three delegates, so they must be set
            // before DrawAxis.
            LineDelegate = lineDelegate;
            SizeDelegate = sizeDelegate;
            RotateDelegate = rotateDelegate;
            Size size = DrawAxis(graphicsPixelsPerInch, _startStepValue, MinTickGapInInches, _stringFormat);
            // The name is written only when a label step was found, a name exists and this is not
            // a setup pass.
            if (LabelStepValue != 0.0 && !string.IsNullOrEmpty(Name) && !SetupOnly)
            {
                WriteAxisName(graphics, size);
            }
            graphicsHelpers.FlushLines();
        }

        /// <summary>
        /// Sets label alignment around each tick anchor so text lands on the tick side. Labels are
        /// centred along horizontal axes and vertically centred on vertical or steep ones.
        /// </summary>
        private void GetTextAlign()
        {
            if (AxisIsHorizontal)
            {
                if (TickAbove)
                {
                    _stringFormat.Alignment = StringAlignment.Center;
                    _stringFormat.LineAlignment = StringAlignment.Far;
                    return;
                }
                _stringFormat.Alignment = StringAlignment.Center;
                _stringFormat.LineAlignment = StringAlignment.Near;
                return;
            }
            else if (AxisIsVertical)
            {
                if (TickLeft)
                {
                    _stringFormat.Alignment = StringAlignment.Far;
                    _stringFormat.LineAlignment = StringAlignment.Center;
                    return;
                }
                _stringFormat.Alignment = StringAlignment.Near;
                _stringFormat.LineAlignment = StringAlignment.Center;
                return;
            }
            else
            {
                // True when the axis runs down-right or up-left in screen coordinates, where Y
                // grows downward. For shallow axes, the other diagonal mirrors the horizontal
                // alignment.
                if ((XEnd > XStart && YEnd > YStart) || (XEnd < XStart && YEnd < YStart))
                {
                    if (AxisIsSteep)
                    {
                        if (TickLeft)
                        {
                            _stringFormat.Alignment = StringAlignment.Far;
                            _stringFormat.LineAlignment = StringAlignment.Center;
                            return;
                        }
                        _stringFormat.Alignment = StringAlignment.Near;
                        _stringFormat.LineAlignment = StringAlignment.Center;
                        return;
                    }
                    else
                    {
                        if (TickAbove)
                        {
                            _stringFormat.Alignment = StringAlignment.Far;
                            _stringFormat.LineAlignment = StringAlignment.Far;
                            return;
                        }
                        _stringFormat.Alignment = StringAlignment.Near;
                        return;
                    }
                }
                else
                {
                    if (AxisIsSteep)
                    {
                        if (TickLeft)
                        {
                            _stringFormat.Alignment = StringAlignment.Far;
                            _stringFormat.LineAlignment = StringAlignment.Center;
                            return;
                        }
                        _stringFormat.Alignment = StringAlignment.Near;
                        _stringFormat.LineAlignment = StringAlignment.Center;
                        return;
                    }
                    else
                    {
                        if (TickAbove)
                        {
                            _stringFormat.Alignment = StringAlignment.Near;
                            _stringFormat.LineAlignment = StringAlignment.Far;
                            return;
                        }
                        _stringFormat.Alignment = StringAlignment.Far;
                        return;
                    }
                }
            }
        }

        private void WriteAxisName(Graphics graphics, Size size)
        {
            GetTickDirection(out var tickDirection);
            int height = size.Height;
            int width = size.Width;
            int top = Math.Min(YStart, YEnd);
            int bottom = Math.Max(YStart, YEnd);
            // The alternate range replaces only the vertical extent; the horizontal centre still
            // comes from the axis ends.
            if (_alternateNamePosition)
            {
                top = Math.Min(_alternateNameYEnd, _alternateNameYStart);
                bottom = Math.Max(_alternateNameYEnd, _alternateNameYStart);
            }
            int left = Math.Min(XStart, XEnd);
            int right = Math.Max(XStart, XEnd);
            int axisCentreX = (XStart + XEnd) / 2;
            // The vertical centre of the axis, or of the alternate name range when that is set.
            int axisCentreY = (top + bottom) / 2;
            int axisLength = right - left;
            int axisHeight = bottom - top;
            SizeF nameSize = EnhancedStringDisplay.MeasureStringExact(graphics, Name, DrawFont);
            double skewAngle = GetSkewAngle(axisHeight, axisLength);
            double angle = 0.0;
            // A sloped or vertical axis, or any explicit skew, rotates the name by 270 degrees
            // plus the skew. Example: a vertical axis has skew 0 and gets 270. A 100-by-100
            // diagonal has skew 45 and gets 315.
            if (axisHeight != 0 || SetSkew)
            {
                angle = 90.0 + skewAngle * 180.0 / Math.PI;
                angle += 180.0;
            }
            // Shift of the name from the axis centre, along the skew direction. On a horizontal
            // axis the skew is 90 degrees, so the shift is 1.75 label heights and goes in effect
            // all into Y. On a vertical axis the skew is 0, so the shift is NameXShift label
            // widths and goes all into X.
            double nameShift = NameXShift * Math.Cos(skewAngle) * width + (1.75 * Math.Sin(skewAngle) * height);
            int nameXOffset = (int)(nameShift * Math.Cos(skewAngle));
            int nameYOffset = (int)(nameShift * Math.Sin(skewAngle));
            // Plot rectangle width and height. A name at least three quarters of the length that
            // applies is not drawn.
            int graphicXaxisLength = RectangleRegion.Right - RectangleRegion.Left;
            int yclip = RectangleRegion.Bottom - RectangleRegion.Top;
            if (!SetupOnly)
            {
                using (TextRotate textRotate = new TextRotate())
                {
                    using (Brush brush = new SolidBrush(NameColor))
                    {
                        // Vertical ticks mean a horizontal axis and horizontal ticks a vertical
                        // one. Any other tick direction draws no name.
                        switch (tickDirection)
                        {
                            case TickDirection.TickVertical:
                                DrawHorizontalAxisText(graphics, angle, nameYOffset, nameSize, graphicXaxisLength, textRotate, axisCentreX, nameXOffset, axisCentreY, brush);
                                return;
                            case TickDirection.TickHorizontal:
                                DrawVerticalAxisText(graphics, angle, nameYOffset, nameSize, textRotate, axisCentreX, nameXOffset, axisCentreY, brush, yclip);
                                break;
                        }
                    }
                }
            }
        }

        private void DrawVerticalAxisText(Graphics graphics, double angle, int nameYOffset, SizeF textSize, TextRotate text, int xaxisCentre, int nameXOffset, int axisCentreY, Brush brush, int yclip)
        {
            if (Name != null && DrawFont != null)
            {
                // Integer limit of three quarters of the plot height shared among traces. Example:
                // height 400 with 2 traces gives 150, so a name 150 or wider is skipped.
                if (yclip != 0 && textSize.Width >= yclip * 3 / (4 * _lengthDivideValue))
                {
                    return;
                }
                int x;
                // The tick side decides which way the offset points and which text edge sits on
                // the anchor.
                if (TickLeft)
                {
                    x = xaxisCentre - nameXOffset;
                    text.SetAlignment(TextRotate.Xalign.Center, TextRotate.YAlign.Bottom);
                }
                else
                {
                    x = xaxisCentre + nameXOffset;
                    text.SetAlignment(TextRotate.Xalign.Center, TextRotate.YAlign.Top);
                }
                text.DrawRotatedString(graphics, Name, DrawFont, (float)angle, (float)x, (float)(axisCentreY + nameYOffset), brush);
            }
        }

        private void DrawHorizontalAxisText(Graphics graphics, double angle, int nameYOffset, SizeF textSize, int xclip, TextRotate text, int xaxisCentre, int nameXOffset, int centreOfYAxis, Brush brush)
        {
            if (Name != null && DrawFont != null)
            {
                // Slanted text tick labels take extra rows, so the name moves out by that many
                // text heights.
                if (UseTextTickLabels)
                {
                    nameYOffset += (int)(LinesForSlantedLabels * textSize.Height);
                }
                // Example: a width of 600 gives a limit of 450, so only names narrower than 450
                // pixels are drawn.
                if (xclip != 0 && (int)textSize.Width >= xclip * 3 / 4)
                {
                    return;
                }
                // A name above the axis is bottom-aligned at centre minus the offset. A name below
                // is top-aligned at centre plus the offset.
                if (TickAbove)
                {
                    text.SetAlignment(TextRotate.Xalign.Center, TextRotate.YAlign.Bottom);
                    text.DrawRotatedString(graphics, Name, DrawFont, (float)angle, (float)(xaxisCentre + nameXOffset), (float)(centreOfYAxis - nameYOffset), brush);
                    return;
                }
                text.SetAlignment(TextRotate.Xalign.Center, TextRotate.YAlign.Top);
                text.DrawRotatedString(graphics, Name, DrawFont, (float)angle, (float)(xaxisCentre + nameXOffset), (float)(centreOfYAxis + nameYOffset), brush);
            }
        }

        /// <summary>
        /// Returns radians measured from vertical. An explicit skew is converted from degrees.
        /// Otherwise the angle is atan(length / height), and a horizontal axis with height 0 gives
        /// pi / 2.
        /// </summary>
        private double GetSkewAngle(int axisHeight, int axisLength)
        {
            double result;
            if (SetSkew)
            {
                result = Skew * Math.PI / 180.0;
            }
            else if (axisHeight != 0)
            {
                result = Math.Atan(axisLength / (double)axisHeight);
            }
            else
            {
                result = 1.5707963267948966;
            }
            return result;
        }
    }
}
