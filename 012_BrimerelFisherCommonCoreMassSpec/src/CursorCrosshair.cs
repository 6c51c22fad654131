/*
 * Draws and erases a cursor marker over a plot control with ControlPaint.DrawReversibleLine, so
 * drawing the same lines a second time removes them. After its null checks, each public Update
 * overload calls Clear, which erases the visible marker by redrawing the geometry stored at its
 * last draw. It then recomputes that geometry (crosshair points, neutral-loss diagonal, box
 * corners or marker end points) from a CursorRegion, a drag rectangle or a data value, and calls
 * Draw. Draw picks a routine from the current CrosshairStyle and flips _drawCursor, which records
 * whether a marker is on screen. The geometry fields and the style must therefore not change
 * between a draw and its matching erase.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
	public class CursorCrosshair
	{
		public enum CrosshairStyle
		{
			Crosshair,
			SmallCrosshair,
			OneArrowMarker,
			TwoArrowMarker,
			FlatMarker,
			SquareMarker,
			BoxMarker
		}

		/// <summary>
		/// Selects the Draw* routine that Draw uses; the Create* helpers overwrite it, so a
		/// data-value update also changes the style of later crosshair draws.
		/// </summary>
		private CrosshairStyle _crosshairStyle;

		/// <summary>
		/// Set to true by the constructor and never changed; it gates the neutral-loss diagonal in
		/// both crosshair styles.
		/// </summary>
		private readonly bool _drawNeutralLoss;

		/// <summary>
		/// True while a marker is on screen; Draw flips it on every call, so two identical draws
		/// leave it false and the screen as it was.
		/// </summary>
		private bool _drawCursor;

		/// <summary>
		/// Crosshair points in client coordinates: _top and _bottom end the vertical line, and
		/// _left and _right start the arms that run to _centre; the rectangle overloads reuse these
		/// as marker end points.
		/// </summary>
		private Point _centre;

		private Point _top;

		private Point _bottom;

		private Point _left;

		private Point _right;

		/// <summary>
		/// Box corners, which Clear sets to (-1, -1) after erasing.
		/// </summary>
		private Point _righttop;

		private Point _rightbottom;

		private Point _lefttop;

		private Point _leftbottom;

		/// <summary>
		/// Horizontal skew offset of a box drag, negated by UpdateBoxCrossHair when the drag starts
		/// on the right; a non-zero value selects the skewed square drawing.
		/// </summary>
		private int _xShiftDueToSkew;

		/// <summary>
		/// Tangent of the region's skew angle, kept for the skewed corner ticks.
		/// </summary>
		private double _skewTangent;

		/// <summary>
		/// Ends of the neutral-loss diagonal; when the two are equal, the crosshair routines skip
		/// the diagonal.
		/// </summary>
		private Point _zeroLossBottomLeft;

		private Point _zeroLossTopRight;

		/// <summary>
		/// Passed as the background colour argument of DrawReversibleLine; each Draw* routine sets
		/// it before drawing.
		/// </summary>
		private Color _color = SystemColors.Control;

		/// <summary>
		/// Length in pixels of each crosshair arm and, for the small crosshair, of half the
		/// vertical line; fixed at construction.
		/// </summary>
		private readonly int _halfWidth;

		private bool _enabled;

		private CursorPick.Style _styleUsed;

		/// <summary>
		/// Pen position shared by MoveTo and RubberBandLineTo.
		/// </summary>
		private Point _lineStartPoint;

		private Point _lineEndPoint;

		public CrosshairStyle CursorStyle => _crosshairStyle;

		public bool Enabled
		{
			get
			{
				return _enabled;
			}
			set
			{
				_enabled = value;
			}
		}

		public CursorPick.Style StyleUsed
		{
			get
			{
				return _styleUsed;
			}
			set
			{
				_styleUsed = value;
			}
		}

		/// <summary>
		/// Uses a half width of 10 pixels.
		/// </summary>
		public CursorCrosshair()
			: this(10)
		{
		}

		public CursorCrosshair(int halfWidth)
		{
			_halfWidth = halfWidth;
			_enabled = true;
			_crosshairStyle = CrosshairStyle.Crosshair;
			_drawNeutralLoss = true;
			_crosshairStyle = CrosshairStyle.Crosshair;
			_styleUsed = CursorPick.Style.Automatic;
		}

		/// <summary>
		/// Marks the marker as not shown without drawing anything, so the next Clear does not
		/// redraw, and thereby reveal, the old lines.
		/// </summary>
		public void Reset()
		{
			_drawCursor = false;
		}

		/// <summary>
		/// Erases by redrawing the stored geometry, but only when a marker is shown and drawing is
		/// enabled; a redraw while nothing is shown would paint the marker instead.
		/// </summary>
		public void Clear(Control controlItem)
		{
			if (_drawCursor && _enabled)
			{
				Draw(controlItem);
			}
			// Corners are reset after the erase because the erase needs their old values.
			_lefttop = new Point(-1, -1);
			_righttop = new Point(-1, -1);
			_leftbottom = new Point(-1, -1);
			_rightbottom = new Point(-1, -1);
		}

		/// <summary>
		/// The old marker is erased before the style changes, because Draw chooses its routine from
		/// _crosshairStyle and erasing with another style would leave the old lines in place.
		/// </summary>
		public void UpdateMarkerStyle(Control control, CrosshairStyle style)
		{
			if (_crosshairStyle != style)
			{
				Clear(control);
			}
			_crosshairStyle = style;
		}

		/// <summary>
		/// Moves the crosshair to cursorPoint within region.Inner, allowing for the region's skew
		/// in degrees. It returns whether a marker is shown afterwards; a point outside the region
		/// leaves nothing drawn.
		/// </summary>
		public bool Update(Control control, CursorRegion region, Point cursorPoint)
		{
			if (control == null)
			{
				return false;
			}
			if (region == null)
			{
				return false;
			}
			if (_enabled)
			{
				Clear(control);
				Rectangle inner = region.Inner;
				_righttop = new Point(inner.Right, inner.Top);
				_rightbottom = new Point(inner.Right, inner.Bottom);
				_lefttop = new Point(inner.Left, inner.Top);
				_leftbottom = new Point(inner.Left, inner.Bottom);
				// Example: Skew 45 gives tanSkew 1; with inner.Bottom 200 and cursor Y 150, xShift
				// is 50, so the vertical line meets the bottom edge 50 pixels left of the cursor.
				double tanSkew = Math.Tan(region.Skew * (System.Math.PI / 180.0));
				_skewTangent = tanSkew;
				int xShift = (int)((inner.Bottom - cursorPoint.Y) * tanSkew);
				// The hit test uses the de-skewed X, moved back to the bottom-edge column, before
				// comparing it with Left and Right.
				if (cursorPoint.X - xShift >= inner.Left && cursorPoint.X - xShift <= inner.Right && cursorPoint.Y >= inner.Top && cursorPoint.Y <= inner.Bottom)
				{
					_centre = cursorPoint;
					_bottom = new Point(cursorPoint.X - xShift, inner.Bottom);
					_left = new Point(cursorPoint.X - _halfWidth, cursorPoint.Y);
					_right = new Point(cursorPoint.X + _halfWidth, cursorPoint.Y);
					// Ion-map traces get full-width arms shifted by the skew and a neutral-loss
					// diagonal; other traces keep arms of _halfWidth, and their diagonal is
					// suppressed by making its two ends equal.
					if (region.RegionTraceType == CursorRegion.TraceType.IonMapTrace)
					{
						_left.X = inner.Left + xShift;
						_right.X = inner.Right + xShift;
						if (_drawNeutralLoss)
						{
							Box<double> innerLimits = region.InnerLimits;
							double leftLimit = innerLimits.Left;
							double rightLimit = innerLimits.Right;
							double top = innerLimits.Top;
							double bottom = innerLimits.Bottom;
							// Converts the data slope (Left-Right)/(Top-Bottom) into pixels.
							// Example: limits 0..100 on both axes and a 400 by 200 pixel box at
							// the origin give -1 * (0-200) / (0-400) = -0.5; the line passes
							// through the de-skewed column _bottom.X at the cursor's Y.
							double slope = (leftLimit - rightLimit) / (top - bottom);
							slope *= (double)(inner.Top - inner.Bottom);
							slope /= (double)(inner.Left - inner.Right);
							double intercept = (double)cursorPoint.Y - slope * (double)_bottom.X;
							// The left end is where the line crosses the left edge if that point
							// is at or above the bottom, and otherwise where it crosses the bottom
							// edge.
							int zeroLossY = (int)(slope * (double)inner.Left + intercept);
							int zeroLossX;
							if (zeroLossY <= inner.Bottom)
							{
								zeroLossX = inner.Left;
								zeroLossX += (int)((inner.Bottom - zeroLossY) * tanSkew);
							}
							else
							{
								zeroLossY = inner.Bottom;
								zeroLossX = (int)((inner.Bottom - intercept) / slope);
							}
							_zeroLossBottomLeft = new Point(zeroLossX, zeroLossY);
							// The right end is where the line crosses the right edge, clamped to
							// the top edge when that crossing is above it; each case adds the skew
							// shift for the end's height.
							_zeroLossTopRight.Y = (int)Math.Round(slope * (double)inner.Right + intercept);
							if (_zeroLossTopRight.Y >= inner.Top)
							{
								_zeroLossTopRight.X = inner.Right;
								_zeroLossTopRight.X += (int)((inner.Bottom - _zeroLossTopRight.Y) * tanSkew);
							}
							else
							{
								_zeroLossTopRight.Y = inner.Top;
								_zeroLossTopRight.X = (int)((inner.Top - intercept) / slope);
								_zeroLossTopRight.X += (int)((inner.Bottom - inner.Top) * tanSkew);
							}
						}
					}
					else
					{
						_zeroLossTopRight = _zeroLossBottomLeft;
					}
					// Recomputed from the cursor's height below the top edge, so the vertical line
					// keeps the skew angle; with tanSkew 1, Top 0 and cursor Y 150, the top end is
					// 150 pixels right of the cursor.
					xShift = (int)((cursorPoint.Y - inner.Top) * tanSkew);
					_top = new Point(cursorPoint.X + xShift, inner.Top);
					Draw(control);
				}
			}
			return _drawCursor;
		}

		/// <summary>
		/// Erases the marker, then redraws it with the style and skew offset recorded in
		/// cursorPick.
		/// </summary>
		public bool Update(Control control, CursorInput cursorInput, Point startPoint, Point endpoint, CursorPick cursorPick)
		{
			if (control == null)
			{
				return false;
			}
			if (cursorInput == null)
			{
				return false;
			}
			if (cursorPick == null)
			{
				return false;
			}
			Clear(control);
			return Update(control, cursorInput, startPoint, endpoint, cursorPick.StyleUsed, cursorPick.XShiftDueToSkew);
		}

		/// <summary>
		/// Draws a drag marker between startPoint and endPoint, but only when endPoint lies in a
		/// registered region. Box style builds skewed corners; any other style stores the corners
		/// of the normalised rectangle in the crosshair points, which the arrow and flat markers
		/// use as end points.
		/// </summary>
		public bool Update(Control control, CursorInput cursorInput, Point startPoint, Point endPoint, CursorPick.Style styleUsed, int xShiftDueToSkew)
		{
			if (control == null)
			{
				return false;
			}
			if (cursorInput == null)
			{
				return false;
			}
			if (_enabled)
			{
				Clear(control);
				if (cursorInput.Find(endPoint, CursorRegion.CursorRegionProperties.CursorRegionMatchAll) != null)
				{
					_styleUsed = styleUsed;
					_xShiftDueToSkew = xShiftDueToSkew;
					if (_styleUsed == CursorPick.Style.Box)
					{
						UpdateBoxCrossHair(endPoint, xShiftDueToSkew, startPoint);
					}
					else
					{
						// Example: start (50,20) and end (10,80) give left 10, right 50, top 20
						// and bottom 80, so _top is (50,20) and _bottom is (10,80).
						int left = ((startPoint.X < endPoint.X) ? startPoint.X : endPoint.X);
						int right = ((startPoint.X < endPoint.X) ? endPoint.X : startPoint.X);
						int top = ((startPoint.Y < endPoint.Y) ? startPoint.Y : endPoint.Y);
						int bottom = ((startPoint.Y < endPoint.Y) ? endPoint.Y : startPoint.Y);
						_top = new Point(right, top);
						_bottom = new Point(left, bottom);
						_left = new Point(left, top);
						_right = new Point(right, bottom);
					}
					Draw(control);
				}
			}
			return _drawCursor;
		}

		/// <summary>
		/// Fills the four corners from the drag, offsetting the horizontal edges by the skew shift
		/// to form a parallelogram. The left/right test uses _xShiftDueToSkew, which the caller has
		/// just set to the same value as the parameter.
		/// </summary>
		private void UpdateBoxCrossHair(Point endpoint, int xshiftDueToSkew, Point startPoint)
		{
			bool startAbove = startPoint.Y < endpoint.Y;
			bool startLeft = (startAbove && startPoint.X + _xShiftDueToSkew < endpoint.X) || (!startAbove && startPoint.X < endpoint.X - _xShiftDueToSkew);
			_righttop.Y = (_lefttop.Y = (startAbove ? startPoint.Y : endpoint.Y));
			_leftbottom.Y = (_rightbottom.Y = (startAbove ? endpoint.Y : startPoint.Y));
			if (startLeft)
			{
				_lefttop.X = startPoint.X;
				_righttop.X = endpoint.X;
				_rightbottom.X = endpoint.X;
				_leftbottom.X = startPoint.X;
				_xShiftDueToSkew = xshiftDueToSkew;
			}
			else
			{
				_lefttop.X = endpoint.X;
				_righttop.X = startPoint.X;
				_rightbottom.X = startPoint.X;
				_leftbottom.X = endpoint.X;
				_xShiftDueToSkew = -xshiftDueToSkew;
			}
			// Example: start (10,10), end (100,80) and a shift of 5 make startAbove and startLeft
			// both true, so the top edge runs from 10 to 95 and the bottom edge from 15 to 100.
			if (startAbove == startLeft)
			{
				_righttop.X -= _xShiftDueToSkew;
				_leftbottom.X += _xShiftDueToSkew;
			}
			else
			{
				_lefttop.X += _xShiftDueToSkew;
				_rightbottom.X -= _xShiftDueToSkew;
			}
		}

		/// <summary>
		/// Places a full-width or full-height marker at a data value. It finds a region of the
		/// trace type that contains the value for pickStyle, lets a Create* helper build the end
		/// points and set the style, then draws through the CursorPick overload. Pick styles other
		/// than the three wide ones return false after the old marker has already been erased.
		/// </summary>
		public bool Update(Control controlItem, CursorInput cursorInput, double dataValue, CursorRegion.TraceType regionTraceType, CursorPick.Style pickStyle)
		{
			if (controlItem == null)
			{
				return false;
			}
			if (cursorInput == null)
			{
				return false;
			}
			// Erasing before a helper changes _crosshairStyle means the erase uses the style that
			// painted the old marker; the later Clear in the delegated Update then finds nothing
			// shown and does nothing.
			Clear(controlItem);
			CursorRegion cursorRegion = cursorInput.Find(dataValue, pickStyle, regionTraceType);
			if (cursorRegion != null)
			{
				double tanSkew = Math.Tan(cursorRegion.Skew * (System.Math.PI / 180.0));
				_skewTangent = tanSkew;
				Rectangle inner = cursorRegion.Inner;
				Point start = new Point(0, 0);
				Point end = new Point(0, 0);
				switch (pickStyle)
				{
				case CursorPick.Style.WideVertical:
					CreateWideVerticalCursor(dataValue, cursorRegion, tanSkew, ref start, inner, ref end);
					break;
				case CursorPick.Style.WideHorizontal:
					CreateWideHorizontalCursor(dataValue, cursorRegion, tanSkew, ref start, inner, ref end);
					break;
				case CursorPick.Style.WideNeutralLoss:
					CreateWideNeutralLossCursor(dataValue, cursorRegion, tanSkew, ref start, ref end);
					break;
				default:
					return false;
				}
				CursorPick cursorPick = new CursorPick();
				cursorPick.Start(cursorRegion, controlItem, start, CursorPick.Style.WideHorizontal, Symbol.SymbolType.None);
				cursorPick.EndPick(new Point(end.X, end.Y));
				return Update(controlItem, cursorInput, start, end, cursorPick);
			}
			return false;
		}

		/// <summary>
		/// Draws a horizontal line at the value's Y across the region width, with both ends shifted
		/// by the skew for that height; for example, Bottom 200, y 120 and tanSkew 0.5 give a shift
		/// of 40.
		/// </summary>
		private void CreateWideHorizontalCursor(double dataValue, CursorRegion region, double tanSkew, ref Point start, Rectangle boundsRectangle, ref Point end)
		{
			int y = region.YCoordinateAtValue(dataValue);
			int xShift = (int)Math.Round((boundsRectangle.Bottom - y) * tanSkew);
			start.X = boundsRectangle.Left + xShift;
			start.Y = y;
			end.X = boundsRectangle.Right + xShift;
			end.Y = y;
			_crosshairStyle = CrosshairStyle.FlatMarker;
		}

		/// <summary>
		/// Runs from the bottom edge at the value's X to the top edge, moving the top end right by
		/// the full height times tanSkew.
		/// </summary>
		private void CreateWideVerticalCursor(double dataValue, CursorRegion region, double tanSkew, ref Point start, Rectangle boundsRectangle, ref Point end)
		{
			int x = region.XCoordinateAtValue(dataValue);
			start.X = x;
			start.Y = boundsRectangle.Bottom;
			end.X = (int)Math.Round(x + (boundsRectangle.Bottom - boundsRectangle.Top) * tanSkew);
			end.Y = boundsRectangle.Top;
			_crosshairStyle = CrosshairStyle.TwoArrowMarker;
		}

		/// <summary>
		/// Draws the line of points whose X value minus Y value equals dataValue, clipped to the
		/// data limits. Example: X 100..500, Y 0..200 and dataValue 18 put the lower end on the
		/// left limit at (100, 82) and the upper end on the top limit at (218, 200). Pixel X adds
		/// the skew for each end's height above the bottom.
		/// </summary>
		private void CreateWideNeutralLossCursor(double dataValue, CursorRegion pRegion, double tanSkew, ref Point start, ref Point end)
		{
			Box<double> innerLimits = pRegion.InnerLimits;
			double left = innerLimits.Left;
			double right = innerLimits.Right;
			double top = innerLimits.Top;
			double bottom = innerLimits.Bottom;
			double yValue;
			long bottomCoordinate = pRegion.YCoordinateAtValue(bottom);
			double xValue = bottom + dataValue;
			if (left <= xValue && xValue <= right)
			{
				yValue = xValue - dataValue;
			}
			else
			{
				yValue = left - dataValue;
				xValue = left;
			}
			start.Y = pRegion.YCoordinateAtValue(yValue);
			start.X = (int)((double)pRegion.XCoordinateAtValue(xValue) + (bottomCoordinate - start.Y) * tanSkew);
			xValue = top + dataValue;
			if (left <= xValue && xValue <= right)
			{
				yValue = xValue - dataValue;
			}
			else
			{
				yValue = right - dataValue;
				xValue = right;
			}
			end.Y = pRegion.YCoordinateAtValue(yValue);
			end.X = (int)((double)pRegion.XCoordinateAtValue(xValue) + (bottomCoordinate - end.Y) * tanSkew);
			_crosshairStyle = CrosshairStyle.TwoArrowMarker;
		}

		/// <summary>
		/// Flips _drawCursor even when the chosen routine draws nothing, as DrawSquareMarker does
		/// for a skewed Diagonal pick.
		/// </summary>
		private void Draw(Control controlItem)
		{
			switch (_crosshairStyle)
			{
			case CrosshairStyle.SmallCrosshair:
				DrawSmallCursor(controlItem);
				break;
			case CrosshairStyle.Crosshair:
				DrawCrossHair(controlItem);
				break;
			case CrosshairStyle.OneArrowMarker:
				DrawOneArrowMarker(controlItem);
				break;
			case CrosshairStyle.TwoArrowMarker:
				DrawTwoArrowMarker(controlItem);
				break;
			case CrosshairStyle.FlatMarker:
				DrawFlatMarker(controlItem);
				break;
			case CrosshairStyle.BoxMarker:
				DrawBoxMarker(controlItem);
				break;
			case CrosshairStyle.SquareMarker:
				DrawSquareMarker(controlItem);
				break;
			}
			_drawCursor = !_drawCursor;
		}

		/// <summary>
		/// Draws a plain square when there is no skew offset; otherwise it draws a skewed outline,
		/// or nothing at all for Diagonal picks.
		/// </summary>
		private void DrawSquareMarker(Control controlItem)
		{
			_color = Color.Cyan;
			if (_xShiftDueToSkew != 0)
			{
				if (StyleUsed != CursorPick.Style.Diagonal)
				{
					DrawSkewedSquareMarker(controlItem);
				}
				return;
			}
			DrawPlainSquareMarker(controlItem);
		}

		/// <summary>
		/// Draws the box outline plus an L-shaped tick 2 pixels inside each corner, with arms 3 and
		/// 5 pixels long; for _lefttop (100,50) the tick runs (105,52) to (102,52) to (102,57).
		/// </summary>
		private void DrawPlainSquareMarker(Control controlItem)
		{
			Point cornerStart = default(Point);
			Point cornerMiddle = default(Point);
			Point cornerEnd = default(Point);
			DrawPlainSquare(controlItem);
			cornerStart.X = _lefttop.X + 5;
			cornerStart.Y = _lefttop.Y + 2;
			cornerMiddle.X = _lefttop.X + 2;
			cornerMiddle.Y = _lefttop.Y + 2;
			cornerEnd.X = _lefttop.X + 2;
			cornerEnd.Y = _lefttop.Y + 7;
			MoveTo(cornerStart);
			RubberBandLineTo(controlItem, cornerMiddle);
			RubberBandLineTo(controlItem, cornerEnd);
			cornerStart.X = _leftbottom.X + 5;
			cornerStart.Y = _leftbottom.Y - 2;
			cornerMiddle.X = _leftbottom.X + 2;
			cornerMiddle.Y = _leftbottom.Y - 2;
			cornerEnd.X = _leftbottom.X + 2;
			cornerEnd.Y = _leftbottom.Y - 7;
			MoveTo(cornerStart);
			RubberBandLineTo(controlItem, cornerMiddle);
			RubberBandLineTo(controlItem, cornerEnd);
			cornerStart.X = _righttop.X - 5;
			cornerStart.Y = _righttop.Y + 2;
			cornerMiddle.X = _righttop.X - 2;
			cornerMiddle.Y = _righttop.Y + 2;
			cornerEnd.X = _righttop.X - 2;
			cornerEnd.Y = _righttop.Y + 7;
			MoveTo(cornerStart);
			RubberBandLineTo(controlItem, cornerMiddle);
			RubberBandLineTo(controlItem, cornerEnd);
			cornerStart.X = _rightbottom.X - 5;
			cornerStart.Y = _rightbottom.Y - 2;
			cornerMiddle.X = _rightbottom.X - 2;
			cornerMiddle.Y = _rightbottom.Y - 2;
			cornerEnd.X = _rightbottom.X - 2;
			cornerEnd.Y = _rightbottom.Y - 7;
			MoveTo(cornerStart);
			RubberBandLineTo(controlItem, cornerMiddle);
			RubberBandLineTo(controlItem, cornerEnd);
		}

		private void DrawSkewedSquareMarker(Control controlItem)
		{
			DrawSkewedRectangle(controlItem);
			DrawSkewedDecorativeCornerLeftTop(controlItem);
			DrawDecorativeCornerLeftBottom(controlItem);
			DrawDecorativeCornerRightTop(controlItem);
			DrawSkewedDecorativeCornerRightBottom(controlItem);
		}

		/// <summary>
		/// The upright arm ends at _rightbottom.X + 2 - 5 * _skewTangent instead of the plain
		/// tick's _rightbottom.X - 2, so the arm leans with the skew.
		/// </summary>
		private void DrawSkewedDecorativeCornerRightBottom(Control controlItem)
		{
			Point cornerStart = new Point();
			Point cornerMiddle = new Point();
			Point cornerEnd = new Point();
			cornerStart.X = _rightbottom.X - 5;
			cornerStart.Y = _rightbottom.Y - 2;
			cornerMiddle.X = _rightbottom.X - 2;
			cornerMiddle.Y = _rightbottom.Y - 2;
			cornerEnd.X = _rightbottom.X + 2 - (int)(5.0 * _skewTangent);
			cornerEnd.Y = _rightbottom.Y - 7;
			MoveTo(cornerStart);
			RubberBandLineTo(controlItem, cornerMiddle);
			RubberBandLineTo(controlItem, cornerEnd);
		}

		/// <summary>
		/// A fixed tick inset 4 to 8 pixels from the corner, unaffected by the skew.
		/// </summary>
		private void DrawDecorativeCornerRightTop(Control controlItem)
		{
			Point cornerStart = new Point();
			Point cornerMiddle = new Point();
			Point cornerEnd = new Point();
			cornerStart.X = _righttop.X - 8;
			cornerStart.Y = _righttop.Y + 2;
			cornerMiddle.X = _righttop.X - 4;
			cornerMiddle.Y = _righttop.Y + 2;
			cornerEnd.X = _righttop.X - 8;
			cornerEnd.Y = _righttop.Y + 8;
			MoveTo(cornerStart);
			RubberBandLineTo(controlItem, cornerMiddle);
			RubberBandLineTo(controlItem, cornerEnd);
		}

		private void DrawDecorativeCornerLeftBottom(Control controlItem)
		{
			Point cornerStart = new Point();
			Point cornerMiddle = new Point();
			Point cornerEnd = new Point();
			cornerStart.X = _leftbottom.X + 6;
			cornerStart.Y = _leftbottom.Y - 7;
			cornerMiddle.X = _leftbottom.X + 4;
			cornerMiddle.Y = _leftbottom.Y - 2;
			cornerEnd.X = _leftbottom.X + 8;
			cornerEnd.Y = _leftbottom.Y - 2;
			MoveTo(cornerStart);
			RubberBandLineTo(controlItem, cornerMiddle);
			RubberBandLineTo(controlItem, cornerEnd);
		}

		/// <summary>
		/// The upright arm ends at _lefttop.X + 2 * _skewTangent rather than a fixed 2 pixels
		/// inside.
		/// </summary>
		private void DrawSkewedDecorativeCornerLeftTop(Control controlItem)
		{
			Point cornerStart = new Point();
			Point cornerMiddle = new Point();
			Point cornerEnd = new Point();
			cornerStart.X = _lefttop.X + 5;
			cornerStart.Y = _lefttop.Y + 2;
			cornerMiddle.X = _lefttop.X + 2;
			cornerMiddle.Y = _lefttop.Y + 2;
			cornerEnd.X = _lefttop.X + (int)(2.0 * _skewTangent);
			cornerEnd.Y = _lefttop.Y + 7;
			MoveTo(cornerStart);
			RubberBandLineTo(controlItem, cornerMiddle);
			RubberBandLineTo(controlItem, cornerEnd);
		}

		/// <summary>
		/// Draws a closed outline through the four corners in order, following whatever
		/// parallelogram UpdateBoxCrossHair built.
		/// </summary>
		private void DrawSkewedRectangle(Control controlItem)
		{
			MoveTo(_lefttop.X, _lefttop.Y);
			RubberBandLineTo(controlItem, _leftbottom.X, _leftbottom.Y);
			RubberBandLineTo(controlItem, _rightbottom.X, _rightbottom.Y);
			RubberBandLineTo(controlItem, _righttop.X, _righttop.Y);
			RubberBandLineTo(controlItem, _lefttop.X, _lefttop.Y);
		}

		private void DrawBoxMarker(Control controlItem)
		{
			_color = Color.Cyan;
			DrawPlainSquare(controlItem);
		}

		private void DrawPlainSquare(Control controlItem)
		{
			MoveTo(_leftbottom);
			RubberBandLineTo(controlItem, _lefttop);
			RubberBandLineTo(controlItem, _righttop);
			RubberBandLineTo(controlItem, _rightbottom);
			RubberBandLineTo(controlItem, _leftbottom);
		}

		/// <summary>
		/// Draws a right-pointing triangle with its tip at _left, a line from one pixel right of
		/// that tip to _right, and a left-pointing triangle with its tip at _right; each triangle
		/// is 5 pixels deep and 10 pixels high.
		/// </summary>
		private void DrawFlatMarker(Control controlItem)
		{
			_color = Color.Cyan;
			Point tip = new Point
			{
				X = _left.X,
				Y = _left.Y
			};
			Point rightLower = default(Point);
			Point leftLower = new Point
			{
				X = _left.X - 5,
				Y = _left.Y + 5
			};
			Point upper = new Point
			{
				X = _left.X - 5,
				Y = _left.Y - 5
			};
			MoveTo(tip);
			RubberBandLineTo(controlItem, leftLower);
			RubberBandLineTo(controlItem, upper);
			RubberBandLineTo(controlItem, tip);
			upper.X = _right.X + 5;
			upper.Y = _right.Y - 5;
			rightLower.X = _right.X + 5;
			rightLower.Y = _right.Y + 5;
			tip.X++;
			MoveTo(tip);
			RubberBandLineTo(controlItem, _right);
			RubberBandLineTo(controlItem, upper);
			RubberBandLineTo(controlItem, rightLower);
			RubberBandLineTo(controlItem, _right);
		}

		/// <summary>
		/// Draws a down-pointing arrowhead above _top with barbs 4 pixels to each side and 6 above,
		/// a line from one pixel below _top to _bottom, and an up-pointing arrowhead below _bottom.
		/// </summary>
		private void DrawTwoArrowMarker(Control controlItem)
		{
			_color = Color.Cyan;
			Point tip = _top;
			MoveTo(tip);
			Point barbLeft = new Point
			{
				X = _top.X - 4,
				Y = _top.Y - 6
			};
			Point barbRight = new Point
			{
				X = _top.X + 4,
				Y = _top.Y - 6
			};
			RubberBandLineTo(controlItem, barbLeft);
			RubberBandLineTo(controlItem, barbRight);
			RubberBandLineTo(controlItem, tip);
			tip.Y++;
			MoveTo(tip);
			barbLeft.X = _bottom.X - 4;
			barbLeft.Y = _bottom.Y + 6;
			barbRight.X = _bottom.X + 4;
			barbRight.Y = _bottom.Y + 6;
			RubberBandLineTo(controlItem, _bottom);
			RubberBandLineTo(controlItem, barbLeft);
			RubberBandLineTo(controlItem, barbRight);
			RubberBandLineTo(controlItem, _bottom);
		}

		/// <summary>
		/// Draws a line from _bottom up to 5 pixels below _top, ending in a down-pointing arrowhead
		/// whose barbs sit 6 pixels above its tip.
		/// </summary>
		private void DrawOneArrowMarker(Control controlItem)
		{
			_color = Color.Cyan;
			Point tip = new Point
			{
				X = _top.X,
				Y = _top.Y + 5
			};
			MoveTo(_bottom);
			RubberBandLineTo(controlItem, tip);
			Point barbLeft = new Point
			{
				X = tip.X - 4,
				Y = tip.Y - 6
			};
			Point barbRight = new Point
			{
				X = tip.X + 4,
				Y = tip.Y - 6
			};
			RubberBandLineTo(controlItem, barbLeft);
			RubberBandLineTo(controlItem, barbRight);
			RubberBandLineTo(controlItem, tip);
		}

		/// <summary>
		/// Draws the optional neutral-loss diagonal, the full vertical line, and the two arms
		/// inward to _centre.
		/// </summary>
		private void DrawCrossHair(Control controlItem)
		{
			_color = SystemColors.Control;
			if (_drawNeutralLoss && _zeroLossTopRight != _zeroLossBottomLeft)
			{
				MoveTo(_zeroLossBottomLeft);
				RubberBandLineTo(controlItem, _zeroLossTopRight);
			}
			MoveTo(_top);
			RubberBandLineTo(controlItem, _bottom);
			MoveTo(_left);
			RubberBandLineTo(controlItem, _centre);
			MoveTo(_right);
			RubberBandLineTo(controlItem, _centre);
		}

		private void DrawSmallCursor(Control controlItem)
		{
			_color = SystemColors.Control;
			if (_drawNeutralLoss && _zeroLossTopRight != _zeroLossBottomLeft)
			{
				MoveTo(_zeroLossBottomLeft);
				RubberBandLineTo(controlItem, _zeroLossTopRight);
			}
			// Shortens the vertical line to _halfWidth either side of the centre by overwriting
			// _top.Y and _bottom.Y; the erase repeats the same overwrite, so the values match.
			_top.Y = _centre.Y - _halfWidth;
			_bottom.Y = _centre.Y + _halfWidth;
			MoveTo(_top);
			RubberBandLineTo(controlItem, _bottom);
			MoveTo(_left);
			RubberBandLineTo(controlItem, _centre);
			MoveTo(_right);
			RubberBandLineTo(controlItem, _centre);
		}

		private void MoveTo(Point p)
		{
			_lineStartPoint = p;
		}

		private void MoveTo(int x, int y)
		{
			_lineStartPoint = new Point(x, y);
		}

		private void RubberBandLineTo(Control control, int x, int y)
		{
			RubberBandLineTo(control, new Point(x, y));
		}

		/// <summary>
		/// Draws in screen coordinates, as DrawReversibleLine expects, then moves the pen to point
		/// so that consecutive calls form a polyline.
		/// </summary>
		private void RubberBandLineTo(Control control, Point point)
		{
			_lineEndPoint = point;
			Point start = control.PointToScreen(_lineStartPoint);
			Point end = control.PointToScreen(_lineEndPoint);
			ControlPaint.DrawReversibleLine(start, end, _color);
			_lineStartPoint = _lineEndPoint;
		}
	}
}
