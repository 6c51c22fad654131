using System;
using System.Globalization;
using System.Text;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;


namespace BrimerelFisher.CommonCore.PlotCore
{
	/// <summary>
	/// This class handles the amplification factors for a region of a graph.
	/// A graphical element using the offsetting has to refresh the display
	/// when settings change.
	/// </summary>
    public class Amplify : DrawnRectangle
	{
	    /// <summary>
	    /// Zones form a singly linked list kept sorted by Start; Add and Clear keep the zones from
	    /// overlapping, so each walk can stop at the first zone past the range it needs.
	    /// </summary>
	    private class Amplifier
		{
			public Amplifier Next { get; set; }

		    public double Factor { get; set; }

		    public double Start { get; set; }

		    public double End { get; set; }

		    public void CopyFieldsFrom(Amplifier amplifier)
		    {
		        Factor = amplifier.Factor;
		        Start = amplifier.Start;
		        End = amplifier.End;
		    }
		}

		private Amplifier _first;
		private Amplifier _current;
		private double _plotRangeStart;
		private double _plotRangeEnd;

		private PlotPen _pen;
		private PlotBrush _brush;

		/// <summary>
		/// Gets the the text angle and arrow head skew.
		/// </summary>
		/// <value>
		/// The the text angle and arrow head skew.
		/// </value>
	    public double Skew { get; set; }


	    /// <summary>
		/// Gets or sets the line pen.
		/// </summary>
		/// <value>
		/// The line pen.
		/// </value>
		public PlotPen LinePen 
        {
			get
			{
				return _pen;
			}
            set
            {
                _pen=value;
            }
		}

		/// <summary>
		/// Gets or sets the text brush.
		/// </summary>
		/// <value>
		/// The text brush.
		/// </value>
		public PlotBrush TextBrush
        {
			get
			{
				return _brush;
			}
            set
            {
                _brush=value;
            }
		}

		/// <summary>
		/// Gets the format provider.
		/// </summary>
		/// <value>
		/// The format provider.
		/// </value>
        public IFormatProvider FormatProvider { get; private set; } = CultureInfo.InvariantCulture;

        /// <summary>
		/// Initializes a new instance of the Amplify class.
		/// </summary>
		public Amplify()
		{
		}

        /// <summary>
		/// A copy constructor.
		/// </summary>
		/// <param name="amplify">The amplification zone.</param>
		public Amplify(Amplify amplify)
		{
			if (amplify != null)
			{
			    // Each node is copied into a new Amplifier, so later edits to either instance
			    // leave the other's zones unchanged. A null source gives an empty zone list.
			    Amplifier amp = amplify._first;
			    Amplifier last = null;

			    for (; amp != null; amp = amp.Next)
				{
				    Amplifier newElement = new Amplifier();
				    newElement.CopyFieldsFrom(amp);
				    newElement.Next = null;

				    if (last == null)
					{
						_first = newElement;
					}
					else
					{
						last.Next = newElement;
					}

					last = newElement;
				}
			}
		}

		/// <summary>
		/// Set the range to the full data value range used by the graph which is being amplified.
		/// </summary>
		/// <param name="start">Range starting point</param>
		/// <param name="end">Range end point</param>
		public void SetRange(double start, double end)
		{
			_plotRangeStart = start;
			_plotRangeEnd = end;
		}

		/// <summary>
		/// A call to set up the begin method in an enumerator pair.  Use the
		/// enumerator pair to move from left to right through data independent
		/// of iterating the amplification zones.
		/// </summary>
		public void BeginPlot()
		{
			// Factor walks _current forward only, so BeginPlot must be called again before each
			// left-to-right pass over the data.
			_current = _first;
		}

		/// <summary>
		/// Indicates if any amplification zone is currently defined.
		/// </summary>
		/// <returns>TRUE if there is a zone otherwise FALSE.</returns>
		public bool Filled() => _first != null;

		/// <summary>
		/// Draw the amplification zones.
		/// </summary>
		/// <param name="graphics">The drawing surface</param>
		public override void Draw (IPlotRender graphics)
		{
			if (graphics == null)
			{
				return;
			}

			if (DrawFont == null)
			{
				return;
			}

			if (_pen == null)
			{
				_pen = new PlotPen(new PlotSolidColorBrush(PlotColor.Black), 1.0);
			}

			if (_brush == null)
			{
				_brush = PlotBrush.Black;
			}

			Amplifier amp = _first;
			// The height and width of "O" set the arrow and gap sizes below, so the marks scale
			// with the font.
			PlotSize stringSize = EnhancedStringDisplay.MeasureStringExact(graphics, "O", DrawFont);
			StringBuilder text = new StringBuilder(50);

			// Skip zones that end at or before the visible start; because the list is sorted, the
			// next loop can stop at the first zone starting past the visible end.
			for (; (amp != null) && (amp.End <= _plotRangeStart); amp = amp.Next){}

			// Pixels per data unit. For example, a 500 pixel wide region showing data 100 to 200
			// gives 5 pixels per unit. A zero-width data range divides by zero here.
			double dataToPixel = (RectangleRegion.Right - RectangleRegion.Left) / (_plotRangeEnd - _plotRangeStart);
			// Example: a text height of 20 gives charCenter 8, arrowLength 10, and with a width of
			// 10 a margin of 2.
			int charCenter = (int)(stringSize.Height * 2.0 / 5.0);
			int arrowLength = (int)(stringSize.Height / 2.0);
			int textArrowMargin = (int)(stringSize.Width / 5.0);

			for (; (amp != null) && (amp.Start < _plotRangeEnd); amp = amp.Next)
			{
				DrawOneAmplifier(graphics, amp, dataToPixel, charCenter, arrowLength, text, textArrowMargin);
			}
		}

		private void DrawOneAmplifier(IPlotRender graphics, Amplifier list, double dataToPixel, int charCenter,
			int arrowLength, StringBuilder text, int textArrowMargin)
		{
			// Clip the zone to the visible range so that zones reaching past either edge stop at
			// the border.
			double start = Math.Max(_plotRangeStart, list.Start);
			double end = Math.Min(_plotRangeEnd, list.End);

			int left = (int)(dataToPixel * (start - _plotRangeStart)) + RectangleRegion.Left;
			int right = (int)(dataToPixel * (end - _plotRangeStart)) + RectangleRegion.Left;
			int width = right - left;

			int annotationLeft;
			int annotationRight;
			int annotationCenter;
			int annotationBase;
			int annotationTop;
			int annotationMiddle;

			if (Skew != 0)
			{
				annotationTop = RectangleRegion.Top;
				annotationMiddle = annotationTop + charCenter;
				annotationBase = RectangleRegion.Bottom - arrowLength;
				// Skew is in degrees. The top of each side line is shifted sideways by tan(Skew)
				// times the vertical drop, so the label sits at a slant above the zone.
				int skewBy = (int)((annotationBase - annotationMiddle) * Math.Tan(Skew * 2 * Math.PI / 360));
				annotationLeft = left + skewBy;
				annotationRight = right + skewBy;

				PlotLine leftLine  = new PlotLine (annotationLeft, annotationMiddle, left, annotationBase);
				PlotLine rightLine = new PlotLine (annotationRight, annotationMiddle, right, annotationBase);

				graphics.DrawLines(_pen, new[] {leftLine, rightLine});
			}
			else
			{
				annotationTop = RectangleRegion.Top;
				annotationMiddle = annotationTop + charCenter;
				// With no skew there are no slanted side lines, and the end ticks hang straight
				// down from the label line.
				annotationBase = annotationMiddle;
			    annotationLeft = left;
			    annotationRight = right;
			}

			annotationCenter = (annotationLeft + annotationRight) / 2;

			graphics.DrawLine(_pen, new PlotPoint(left, annotationBase), new PlotPoint(left, annotationBase + arrowLength));
			graphics.DrawLine(_pen, new PlotPoint(right, annotationBase), new PlotPoint(right, annotationBase + arrowLength));

			CreateAmplifierText(list, text);
			PlotSize size = EnhancedStringDisplay.MeasureStringExact(graphics, text.ToString(), DrawFont);
			// The label is drawn only if it fits with a margin on both sides; otherwise a plain
			// line spans the zone.
			if ((size.Width + (textArrowMargin * 2)) < width)
			{
				PlotStringFormat stringFormat = new PlotStringFormat();
				stringFormat.Alignment=PlotTextAlignment.Center;
                TextRotate.DrawRotatedString(graphics, text.ToString(), DrawFont, 0, annotationCenter, annotationTop, TextBrush, stringFormat);
				// The label line is split around the text, leaving textArrowMargin pixels of space
				// on each side of it.
				int lineLeft = annotationCenter - textArrowMargin - ((int)size.Width / 2);
				int lineRight = annotationCenter + textArrowMargin + ((int)size.Width / 2);
				graphics.DrawLine(_pen, new PlotPoint(annotationLeft, annotationMiddle), new PlotPoint(lineLeft, annotationMiddle));
				graphics.DrawLine(_pen, new PlotPoint(annotationRight, annotationMiddle), new PlotPoint(lineRight, annotationMiddle));
			}
			else
			{
				graphics.DrawLine(_pen, new PlotPoint(annotationLeft, annotationMiddle), new PlotPoint(annotationRight, annotationMiddle));
			}
		}

		private void CreateAmplifierText(Amplifier list, StringBuilder text)
		{
			// Factors within 0.05 of a whole number are shown as integers. For example, 2.03
			// prints "x2", while 2.5 prints "x2.5" using FormatProvider.
			if (Math.Abs(list.Factor - (int)list.Factor) < 0.05)
			{
				text.Length = 0;
				text.AppendFormat("x{0:d}", (int)list.Factor);
			}
			else
			{
				text.Length = 0;
				text.AppendFormat(FormatProvider, "x{0:f1}", list.Factor);
			}    
		}

		/// <summary>
		/// Add a new amplification zone.
		/// </summary>
		/// <param name="factor">The amplification factor</param>
		/// <param name="regionStart">The starting position</param>
		/// <param name="regionEnd">The end position</param>
		public void Add(double factor, double regionStart, double regionEnd)
		{
			bool firstInList = true;
			Amplifier previous = null;

			// The new range is cleared first so that it replaces any overlapping zones instead of
			// lying on top of them.
			Clear(regionStart, regionEnd);

		    Amplifier current = _first;
			// Find the sorted insert point: the first zone whose Start is at or after regionStart.
			while ((current != null) && (regionStart > current.Start))
			{
				previous = current;
				current = current.Next;
				firstInList = false;
			}

			Amplifier newElement = new Amplifier();
			newElement.Start = regionStart;
			newElement.End = regionEnd;
			newElement.Factor = factor;
			
			if (firstInList == true)
			{
				_first = newElement;
			}
			else
			{
				previous.Next = newElement;
			}
			
			newElement.Next = current;
			// Tidy merges the new zone with touching neighbours that have the same factor.
			Tidy();
		}

		/// <summary>
		/// Clear the amplification region.
		/// Called with a full range, removes all regions.
		/// </summary>
		/// <param name="rangeStart">The range start.</param>
		/// <param name="rangeEnd">The range end.</param>
		public void Clear(double rangeStart, double rangeEnd)
		{
		    Amplifier previous = null;

		    // Zones are sorted, so the walk stops at the first zone that starts at or after
		    // rangeEnd. next is read first because ClearRegion may unlink current.
		    for (Amplifier current = _first, next; (current != null) && (current.Start < rangeEnd); current = next)
			{
				next = current.Next;

				// A zone that ends before the cleared range stays untouched and becomes the link
				// point for any later removal.
				if (current.End <= rangeStart)
				{
					previous = current;
				}
				else
				{
					previous = ClearRegion(rangeStart, rangeEnd, previous, current, next);
				}
			}
		}

		private Amplifier ClearRegion (double rangeStart, double rangeEnd, Amplifier linkPoint, Amplifier current, Amplifier next)
		{
			// The zone starts inside the cleared range: its head is cut off, and it is unlinked
			// when nothing is left. The link point is not advanced, because current may be gone.
			if (current.Start >= rangeStart)
			{
				current.Start = rangeEnd;
				if (current.Start >= current.End)
				{
					if (linkPoint == null)
					{
						_first = next;
					}
					else
					{
						linkPoint.Next = next;
					}
				}
			}
			else if (current.End < rangeEnd)
			{
				current.End = rangeStart;
				linkPoint = current;
			}
			else
			{
				// The zone covers the whole range, so it is split into a left part and a right
				// part, leaving a gap.
				linkPoint = CutRegionFromAmplifier(rangeStart, rangeEnd, linkPoint, current);
			}
			return linkPoint;
		}

		private Amplifier CutRegionFromAmplifier(double rangeStart, double rangeEnd, Amplifier linkPoint, Amplifier toSplit)
		{
		    // The left part becomes a new node in front, and the existing node keeps the right
		    // part from rangeEnd onward.
		    Amplifier resultPart = new Amplifier();
			resultPart.Start = toSplit.Start;
			resultPart.End = rangeStart;
			resultPart.Factor = toSplit.Factor;
			if (linkPoint == null)
			{
				_first = resultPart;
			}
			else
			{
				linkPoint.Next = resultPart;
			}

			resultPart.Next = toSplit;
			linkPoint = resultPart;
			toSplit.Start = rangeEnd;
			return linkPoint;
		}

		/// <summary>
		/// This call is a specialised version of ClearRegion when it is known that everthing
		/// must be removed.
		/// </summary>
		public void ClearAll()
		{
			// Garbage collection will relcaim the emlments.
			_first = null;
		}

		/// <summary>
		/// Get the amplification factor at a position.
		/// </summary>
		/// <param name="value">The position</param>
		/// <returns>The amplification factor</returns>
		public double Factor(double value)
		{
			// Advance only forward from the last position; positions must be asked for in rising
			// order after BeginPlot.
			while ((_current != null) && (value > _current.End))
			{
				_current = _current.Next;
			}

			if ((_current != null) && (value >= _current.Start))
			{
				return _current.Factor;
			}

			// Positions outside every zone are not amplified.
			return 1.0;
		}	

		private void Tidy()
		{
		    Amplifier current = _first;

			while (current != null)
			{
				Amplifier next = current.Next;
				if (next == null)
				{
					current = null;
				}
				else if ((Math.Abs(current.Factor - next.Factor) < 0.001) && (Math.Abs(current.End - next.Start) < 0.0001))
				{
					current.End = next.End;
					current.Next = next.Next;
				}
				else
				{
					current = next;
				}
			}
		}
	}
}
