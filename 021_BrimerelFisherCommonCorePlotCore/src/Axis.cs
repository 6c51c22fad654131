using System;
using System.Collections.Generic;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;


namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
	/// This class handles the drawing of an axis.
	/// </summary>
    public class Axis : AxisBase
	{
		private int _decimals;
		private bool _alternateNamePosition;
		private int _alternateNameYStart;
		private int _alternateNameYEnd;
		private string _axisName;
		private double _skew;
		private double _nameXShift;
		private int _lengthDivideValue = 1;
		private int _startStepValue;
		private double _minTickGapInInches = 0.04;

		private readonly PlotStringFormat _stringFormat = new PlotStringFormat();

		/// <summary>
		/// Gets or sets the color of the axis name.
		/// </summary>
		/// <value>
		/// The color of the axis name.
		/// </value>
		public PlotColor NameColor { get; set; }

		/// <summary>
		/// Gets or sets the color of the axis.
		/// </summary>
		/// <value>
		/// The color of the axis.
		/// </value>
		public PlotColor LineColor { get; set; }

		/// <summary>
		/// Gets or sets the color of the axis values.
		/// </summary>
		/// <value>
		/// The color of the axis values.
		/// </value>
		public PlotColor ValueColor { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to turn on sked or not.
		/// </summary>
		/// <value>
		///   <c>true</c> if set skew; otherwise, <c>false</c>.
		/// </value>
        public bool SetSkew { get; set; }

		/// <summary>
		/// Gets or sets the skew.
		/// </summary>
		/// <value>
		/// The skew.
		/// </value>
		public double Skew
        {
			get
			{
				return _skew;
			}
            set
            {
                // Setting any skew value, including 0, turns on SetSkew, and from then on the name
                // angle comes from Skew instead of the axis geometry.
                _skew=value;
                SetSkew=true;
            }
        }

		/// <summary>
		/// Gets or sets the decimals.
		/// </summary>
		/// <value>
		/// The decimals.
		/// </value>
        public int Decimals
        {
			get
			{
				return _decimals;
			}
			set
			{
				_decimals = value;
				// The starting step is computed again each time so it always matches the current
				// decimal count.
				_startStepValue=StartingStep(value);
			}
		}

		/// <summary>
		/// Gets or sets the name of the axis.
		/// </summary>
		/// <value>
		/// The name of the axis.
		/// </value>
		public string Name
        {
			get
			{
				return _axisName;
			}
            set
            {
                _axisName=value;
            }
		}

		/// <summary>
		/// Gets or sets the name x shift.
		/// </summary>
		/// <value>
		/// The name x shift.
		/// </value>
		public double NameXShift
        {
			get
			{
				return _nameXShift;
			}
            set
            {
                _nameXShift=value;
            }
		}

		/// <summary>
		/// Gets or sets the line thickness.
		/// </summary>
		/// <value>
		/// The line thickness.
		/// </value>
        public float LineThickness { get; set; }

        /// <summary>
		/// Gets or sets the minimum size between the ticks.
		/// Default value corresponds to 0.04 inch gap
		/// </summary>
		/// <value>
		/// The minimum gap in terms of inches
		/// </value>
		public double MinTickGapInInches
        {
			get
			{
				return _minTickGapInInches;
			}
            set
            {
                _minTickGapInInches=value;
            }
		}

		/// <summary>
		/// Sets the mode for the axis offset. In normal mode the name will like below the axis.
		/// If the mode is altered then set the range for the name to appear above the axis.
		/// By setting the start and end the position itself along the Y axis can be adjusted.
		/// </summary>
		/// <param name="alt">Set the alternative mode.</param>
		/// <param name="start">The alternative start.</param>
		/// <param name="end">The alternative end name.</param>
		public void SetAlternateNamePosition(bool alt, int start, int end)
		{
			_alternateNamePosition = alt;
			_alternateNameYStart = start;
			_alternateNameYEnd = end;
		}

		/// <summary>
		/// Initializes a new instance of the Axis class.
		/// </summary>
		public Axis()
		{
			MinimumHorizontalLabelGap = 3;
			NameColor = PlotColor.Black;
			LineColor = PlotColor.Black;
			ValueColor = PlotColor.Black;
            LineThickness=0;
			// This goes through the Decimals setter, so the starting step is set up at
			// construction.
			Decimals=12;
		}

		/// <summary>
		/// Sets to hold the format type to use for the label values.
		/// </summary>
		/// <param name="newLabelFormat">The new label format.</param>
		/// <param name="newFormatLabel">if set to <c>true</c> [new format label].</param>
		public void SetLabelFormat(string newLabelFormat, bool newFormatLabel)
		{
			LabelFormat = newLabelFormat;
			IsLabelFormatted = newFormatLabel;
		}

        /// <summary>
		/// Sets the axis for drawing.
		/// </summary>
		/// <param name="startX">Start X</param>
		/// <param name="startY">Start Y</param>
		/// <param name="endX">End X</param>
		/// <param name="endY">End Y</param>
		/// <param name="axisTitleOffset">The offset for the axis title name.</param>
		public void SetAxisPlace (int startX, int startY, int endX, int endY, int axisTitleOffset = 0)
		{
			XStart = startX;
			YStart = startY;
			XEnd = endX;
			YEnd = endY;
			AxisTitleOffset = axisTitleOffset;
		}

		public int AxisTitleOffset { get; set; }

        /// <summary>
        /// Sets the name of the axis and the number of traces.
        /// </summary>
        /// <param name="name">Name of the axis.</param>
        /// <param name="horizontalShift">The shift in X.</param>
        /// <param name="traces">Number of traces.</param>
        public void SetName (string name, double horizontalShift, int traces)
		{
			Name = name;
			// A fixed 2.4 is added to the caller's shift. The result is later multiplied by the
			// text width to give the name offset.
			NameXShift = horizontalShift + 2.4;
			// The trace count divides the vertical space that the name may use in
			// DrawVerticalAxisText.
			_lengthDivideValue = traces;
		}

		/// <summary>
		/// Assuming the Setup method has been called initially,
		/// return writes the height of the axis along with the
		/// name.
		/// </summary>
		/// <returns>The required height of the drawn axis</returns>
		internal int GetHeight(IPlotRender graphics, int height)
		{
            // The measuring delegate must be set before GetAxisHeight is called, because the axis
            // height depends on text sizes.
            GraphicsHelpers help = new GraphicsHelpers(graphics, DrawFont, null, null);
            SizeDelegate = help.MeasureStringSize;

            int axisHeight = GetAxisHeight();
			if (!string.IsNullOrEmpty(Name))
			{
                // The name height is added only when there is a name to draw.
                axisHeight += height; 
			}
			return axisHeight;
		}

		/// <summary>
		/// Displays the axis control.
		/// </summary>
		/// <param name="graphics">The device to draw on.</param>
		public override void Draw(IPlotRender graphics)
		{
		    if (graphics == null)
			{
				return;
			}

		    int dpi = RectangleRegion.GetDpi();

		    PlotBrush axisLineBrush = new PlotSolidColorBrush(LineColor);
		    PlotPen axisLinePen = new PlotPen(axisLineBrush, GetPenWidth(graphics, LineThickness));

            // In setup-only mode nothing is drawn, so the line brush serves in place of a separate
            // value brush.
            PlotBrush textBrush = SetupOnly ? axisLineBrush : new PlotSolidColorBrush(ValueColor);
            GraphicsHelpers help = new GraphicsHelpers(graphics, DrawFont, textBrush, axisLinePen);

            StringSize size = help.MeasureStringSize;
            DrawRotatedText rotate = help.DrawRotatedString;
            DrawLine line = help.DrawSingleLine;

		    // The label alignment must be set before DrawAxis, which uses _stringFormat to place
		    // the tick labels.
		    GetTextAlign();
            LineDelegate = line;
            SizeDelegate = size;
            RotateDelegate = rotate;


            // DrawAxis only queues its lines through LineDelegate; they reach the device in one
            // batch in FlushLines.
            PlotSize titleSize = DrawAxis(dpi, _startStepValue, MinTickGapInInches, _stringFormat);
            if (!SetupOnly)
            {
                // The name is skipped when no label step was found.
                if (LabelStepValue != 0 && !string.IsNullOrEmpty(Name))
                {
                    WriteAxisName(graphics, titleSize);
                }

                help.FlushLines();
            }
		}

		private void GetTextAlign()
		{
			if (AxisIsHorizontal)
			{
				if(TickAbove)
				{
					_stringFormat.Alignment=PlotTextAlignment.Center;
					_stringFormat.LineAlignment=PlotStringAlignment.Far;
				}
				else
				{
					_stringFormat.Alignment=PlotTextAlignment.Center;
					_stringFormat.LineAlignment=PlotStringAlignment.Near;
				}
			}
			else if (AxisIsVertical)
			{
				if(TickLeft)
				{
					_stringFormat.Alignment=PlotTextAlignment.Right;
					_stringFormat.LineAlignment=PlotStringAlignment.Center;
				}
				else
				{
					_stringFormat.Alignment = PlotTextAlignment.Left;
					_stringFormat.LineAlignment = PlotStringAlignment.Center;
				}
			}
			else if (((XEnd > XStart) && (YEnd > YStart)) ||
				((XEnd < XStart) && (YEnd < YStart)))
			{
				if (AxisIsSteep)
				{
					if (TickLeft)
					{
						_stringFormat.Alignment=PlotTextAlignment.Right;
						_stringFormat.LineAlignment=PlotStringAlignment.Center;    
					}
					else
					{
						_stringFormat.Alignment = PlotTextAlignment.Left;
						_stringFormat.LineAlignment = PlotStringAlignment.Center;
					}
				}
				else
				{
					if (TickAbove)
					{
						_stringFormat.Alignment=PlotTextAlignment.Right;
						_stringFormat.LineAlignment=PlotStringAlignment.Far; 
					}
					else
					{
						// LineAlignment is left as it was from earlier calls in this branch.
						_stringFormat.Alignment = PlotTextAlignment.Left;
					}
				}
			}
			else
			{
				// DrawXSkewRight
				if (AxisIsSteep)
				{
					if (TickLeft)
					{
						_stringFormat.Alignment=PlotTextAlignment.Right;
						_stringFormat.LineAlignment=PlotStringAlignment.Center;   
					}
					else
					{
						_stringFormat.Alignment = PlotTextAlignment.Left;
						_stringFormat.LineAlignment = PlotStringAlignment.Center;
					}
				}
				else
				{
					if (TickAbove)
					{
						_stringFormat.Alignment=PlotTextAlignment.Right;
						_stringFormat.LineAlignment=PlotStringAlignment.Far;   
					}
					else
					{
						_stringFormat.Alignment = PlotTextAlignment.Left;
					}
				}
			}
		}

		private void WriteAxisName(IPlotRender graphics, PlotSize size)
		{
			GetTickDirection(out var tickDirection);

		    int textHeight = (int) size.Height;
		    int textWidth = (int) size.Width;

		    int axisVertical1 = Math.Min(YStart, YEnd);
		    int axisVertical2 = Math.Max(YStart, YEnd);

		    if (_alternateNamePosition)
			{
			    axisVertical1 = Math.Min(_alternateNameYEnd, _alternateNameYStart);
				axisVertical2 = Math.Max(_alternateNameYEnd, _alternateNameYStart);
			}

		    int axisHorizontal1 = Math.Min(XStart, XEnd);
		    int axisHorizontal2 = Math.Max(XStart, XEnd);

		    int xaxisCenter = (XStart + XEnd) / 2;
		    int axisVerticalCenter = (axisVertical1 + axisVertical2) / 2;

		    int axisLength = axisHorizontal2 - axisHorizontal1;
		    int axisHeight = axisVertical2 - axisVertical1;

		    // remove line artifacts by doing integer calculations on the axis name
		    // shift the axis name by NameXShift and add the line width to this value
		    // to allow for rotations.
		    int nameYOffset;
		    int nameXOffset;

		    PlotSize nameSize = SizeDelegate.Invoke(Name);
		    if (AxisIsVertical)
			{
                // Names longer than the axis are not drawn at all, rather than being clipped.
                if(nameSize.Width > Math.Abs(axisVertical2 - axisVertical1))
                {
                    // if the title length is greater than the length of the axis than
                    // skip drawing the axis name.
                    return;
                }
			}
			else
			{
                if (nameSize.Width > Math.Abs(XStart-XEnd))
                {
                    // if the title length is greater than the length of the axis than
                    // skip drawing the axis name.
                    return;
                }
			}

		    double axisAngle=GetSkewAngle(axisHeight, axisLength);
			double angle = 0;

            // For any slanted axis, or when a skew is set, the name is turned so it follows the
            // axis. The extra 180 degrees flips it so it does not read upside down.
            if (axisHeight != 0 || SetSkew)
			{
				angle = 90 + (axisAngle * 180) / Math.PI;

				angle += 180;
			}

			if (AxisIsVertical)
			{
				nameYOffset = (int)nameSize.Height;
				nameXOffset = (int)(NameXShift * textWidth);

				if (TickLeft)
				{
					// For ticks on the left, the offset is measured from the region's left edge,
					// minus half the text height, a 2 pixel gap and the title offset.
					nameXOffset = XStart - RectangleRegion.Left - (textHeight / 2) - 2;
					nameXOffset -= AxisTitleOffset;
				}
			}
			else
			{
				double tempTextLines = NameXShift * Math.Cos(axisAngle) * textWidth +
					1.75 * Math.Sin(axisAngle) * textHeight;

				nameXOffset = (int)(tempTextLines * Math.Cos(axisAngle));
				nameYOffset = (int)(tempTextLines * Math.Sin(axisAngle));
			}

		    int rectangleWidth = RectangleRegion.Right - RectangleRegion.Left;
		    int rectangleHeight = RectangleRegion.Bottom - RectangleRegion.Top;

		    if (!SetupOnly)
			{
                TextRotate rotateText = new TextRotate();
                PlotBrush nameBrush = new PlotSolidColorBrush(NameColor);

				switch (tickDirection)
				{
                    case AxisBase.TickDirection.TickVertical:
                        DrawHorizontalAxisText(graphics, angle, nameYOffset, nameSize, rectangleWidth, rotateText, 
                            xaxisCenter, nameXOffset, axisVerticalCenter, nameBrush);
						break;
                    case AxisBase.TickDirection.TickHorizontal:
                        DrawVerticalAxisText(graphics, angle, nameYOffset, nameSize, rotateText,
                            xaxisCenter, nameXOffset, axisVerticalCenter, nameBrush, rectangleHeight);
                        break;
				}
			}
		}

        private void DrawVerticalAxisText(IPlotRender graphics, double angle, int nameYOffset, PlotSize textSize,
            TextRotate text, int xaxisCentre, int nameXOffset, int axisVerticalCenter, PlotBrush brush, 
            int rectangleHeight)
        {
            // A vertical name is dropped when it needs 75% or more of the height share for each
            // trace. For example, a height of 400 with 2 traces allows names under 150 pixels.
            if (rectangleHeight != 0 && textSize.Width >= (rectangleHeight*3/(4d*_lengthDivideValue)))
            {
                return;
            }

            if (TickLeft)
            {
                nameXOffset = xaxisCentre - nameXOffset;
            }
            else
            {
                nameXOffset = xaxisCentre + nameXOffset;
            }

            TextRotate.YAlign yAlign = TextRotate.YAlign.Center;


            text.SetAlignment(TextRotate.Xalign.Center, yAlign);
            PlotFont font = DrawFont;
            text.DrawRotatedString(graphics, Name, font, (float)angle,
                nameXOffset, axisVerticalCenter + nameYOffset, brush);
        }


        private void DrawHorizontalAxisText(IPlotRender graphics, double angle, int nameYOffset,
            PlotSize textSize, int plotWidth, TextRotate text, int xaxisCentre, int nameXOffset,
            int axisVerticalCenter, PlotBrush brush)
        {
            if (UseTextTickLabels)
            {
                // Slanted tick labels take up extra lines below the axis, so the name is pushed
                // down past them.
                nameYOffset += (int) (LinesForSlantedLabels*textSize.Height);
            }

            // Integer maths: a width of 500 allows names narrower than 375 pixels.
            if (plotWidth != 0 && ((int) textSize.Width) >= (plotWidth*3/4)) // the length is 75% of the plot area
            {
                return;
            }

            PlotFont font = DrawFont;

            if (TickAbove)
            {
                text.SetAlignment(TextRotate.Xalign.Center, TextRotate.YAlign.Bottom);
                text.DrawRotatedString(graphics, Name, font, (float) angle,
                    xaxisCentre + nameXOffset, axisVerticalCenter - nameYOffset, brush);
            }
            else
            {
                if (DrawLineOnly || AxisAtZero)
                {
                    // If the axis is only a line then the text is drawn outside the
                    // current axis region.  Or if the axis is set at zero mode.
                    axisVerticalCenter = (RectangleRegion.Bottom - (nameYOffset*2));
                }

                text.SetAlignment(TextRotate.Xalign.Center, TextRotate.YAlign.Top);
                text.DrawRotatedString(graphics, Name, font, (float) angle,
                    xaxisCentre + nameXOffset, axisVerticalCenter + nameYOffset, brush);
            }
        }

        private double GetSkewAngle(int axisHeight, int axisLength)
        {
            double axisAngle;
            if (SetSkew)
            {
                axisAngle = (_skew * Math.PI) / 180;
            }
            else
            {
                if (axisHeight != 0)
                {
                    // atan(length/height) gives the angle measured from the vertical. A flat axis
                    // with no height uses pi/2 instead, which avoids dividing by zero.
                    axisAngle = (double)axisLength / axisHeight;
                    axisAngle = Math.Atan(axisAngle);
                }
                else
                {
                    axisAngle = (Math.PI / 2);
                }
            }
            return axisAngle;
        }

        private class GraphicsHelpers
        {
            private readonly IPlotRender _graphics;
            private readonly PlotFont _drawFont;
            private readonly PlotBrush _textBrush;
            private readonly PlotPen _pen;
            private readonly List<PlotLine> _lines = new List<PlotLine>();

            public GraphicsHelpers(IPlotRender graphics, PlotFont font, PlotBrush brush, PlotPen pen)
            {
                _graphics = graphics;
                _drawFont = font;
                _textBrush = brush;
                _pen = pen;
            }

            public PlotSize MeasureStringSize(string text)
            {
                return EnhancedStringDisplay.MeasureStringExact(_graphics, text, _drawFont);
            }

            public void DrawRotatedString(string text, float textAngle, double x, double y,
                PlotStringFormat stringFormat)
            {
                // Adding 0.5 before the cast rounds positive coordinates to the nearest pixel.
                TextRotate.DrawRotatedString(_graphics, text, _drawFont, textAngle, (int)(x + 0.5), (int)(y + 0.5), _textBrush, stringFormat);
            }

            /// <summary>
            /// Lines are only collected here, and FlushLines draws them all in a single call.
            /// </summary>
            public void DrawSingleLine(double x1, double y1, double x2, double y2)
            {
                _lines.Add(new PlotLine(x1, y1, x2, y2));
            }

            public void FlushLines()
            {
                _graphics.DrawLines(_pen, _lines.ToArray());
            }
        }
	}
}
