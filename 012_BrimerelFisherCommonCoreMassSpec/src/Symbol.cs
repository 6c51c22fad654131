using System;
using System.Linq;

using System.Drawing;
using System.Drawing.Drawing2D;

namespace BrimerelFisher.CommonCore.MassSpecPlot {
	/// <summary>
	/// Defines the properties and rendering code for the individual markers used
	/// by <see cref="SymbolPlot"/> and <see cref="ScatterPlot"/>.
	/// </summary>
	public class Symbol : ISymbol, ICloneable {
		/// <summary>
		/// An enum that defines the available shapes for markers.
		/// </summary>
		public enum SymbolType {
			/// <summary>
			/// An asterisk or star shape.
			/// </summary>
			Asterisk,
			/// <summary>
			/// A square or rectangle shape.
			/// </summary>
			Box,
			/// <summary>
			/// A caret, or upside-down V shape -- also known as a chevron standing on its point
			/// https://en.wikipedia.org/wiki/Caret
			/// </summary>
			Caret,
			/// <summary>
			/// A disk or circle shape.
			/// </summary>
			Circle,
			/// <summary>
			/// A right-pointing arrow shape.
			/// </summary>
			RightArrow,
			/// <summary>
			/// A left-pointing arrow shape.
			/// </summary>
			LeftArrow,
			/// <summary>
			/// A cross shape, like a plus sign, with the sides slightly rounded.
			/// </summary>
			Cross,
			/// <summary>
			/// A diamond shape.
			/// </summary>
			Diamond,
			/// <summary>
			/// A shape that ressembles the letter X.
			/// </summary>
			SymbolX,
			/// <summary>
			/// A shape that ressembles the hash symbol, #.
			/// </summary>
			Hash,
			/// <summary>
			/// A triangle shape. It has its point upwards.
			/// </summary>
			Triangle,
			/// <summary>
			/// A line shape with rounded ends. The line is horizontal.
			/// </summary>
			Line,
			/// <summary>
			/// A line shape with rounded ends. The line is vertical.
			/// </summary>
			VerticalLine,
			/// <summary>
			/// An ellipse or oval shape.
			/// </summary>
			Ellipse,
			/// <summary>
			/// A triangle shape with its vertex pointing downwards.
			/// </summary>
			TriangleDown,
			/// <summary>
			/// The absence of any shape.
			/// </summary>
			None
		}
		/// <summary>
		/// Selected only through the constructor or Shape; Draw dispatches on this value and draws
		/// nothing for None.
		/// </summary>
		private Symbol.SymbolType _symbolType;
		private bool _fillMarker = false;
		private System.Drawing.Color _fillColor = System.Drawing.Color.Black;
		private System.Drawing.Color _symbolColor = System.Drawing.Color.Black;
		/// <summary>
		/// A negative value means the axis has not been set; the getters then derive it from
		/// Diameter on first read.
		/// </summary>
		private double _horizontalAxis = -1;
		private double _verticalAxis = -1;
		private bool _drawOutline = true;
		private int _diameter = 5;

		/// <summary>
		/// Horizontal (x) axis of the ellipse only.
		/// <para>If the axis is not set using a value greater than zero, the 
		/// default value is half the size of the <see cref="Diameter"/>.</para>
		/// </summary>
		public double HorizontalAxis {
			get {
				// The default is cached on first read, so a later change to Diameter does not
				// update an axis that was already read. Integer division truncates: a Diameter of
				// 5 gives an axis of 2, not 2.5.
				if (this._horizontalAxis < 0) {
					// Zero is kept as a set value because only negative values trigger the
					// default.
					this._horizontalAxis = this.Diameter / 2;
				}
				return this._horizontalAxis;
			}
			set {
				this._horizontalAxis = value;
			}
		}

		/// <summary>
		/// Vertical (y) axis of the ellipse only.
		/// <para>If the axis is not set using a value greater than zero, the 
		/// default value is half the size of the <see cref="Diameter"/>.</para>
		/// </summary>
		public double VerticalAxis {
			get {
				if (this._verticalAxis < 0) {
					this._verticalAxis = this.Diameter / 2;
				}
				return this._verticalAxis;
			}
			set {
				this._verticalAxis = value;
			}
		}

		/// <summary>
		/// The shape to draw when <see cref="Draw"/> is called.
		/// </summary>
		public Symbol.SymbolType Shape {
			get {
				return this._symbolType;
			}
			set {
				this._symbolType = value;
			}
		}

		/// <summary>
		/// Create a new instance of Symbol. This constructor requires a 
		/// <see cref="SymbolType"/> parameter to specify which shape to draw.
		/// </summary>
		/// <param name="symbol">The marker shape to draw.</param>
		public Symbol(SymbolType symbol) {
			this._symbolType = symbol;
		}

		/// <summary>
		/// Whether or not to fill in the marker, using the color
		/// defined at <see cref="FillColor"/>.
		/// </summary>
		public bool FillSymbol {
			get {
				return this._fillMarker;
			}
			set {
				this._fillMarker = value;
			}
		}

		/// <summary>
		/// Only used when the <see cref="FillSymbol"/> property is set to true, 
		/// this property sets the color of the inner fill part of the marker.
		/// </summary>
		public Color FillColor {
			get {
				return this._fillColor;
			}
			set {
				this._fillColor = value;
			}
		}

		/// <summary>
		/// Whether or not to draw the outline of the marker.
		/// <para>You can use this property, along with setting <see cref="FillSymbol"/>
		/// to true, and setting <see cref="FillColor"/> to a color different from
		/// the one used in <see cref="SymbolColor"/>, to have an independent border
		/// color.</para>
		/// </summary>
		public bool DrawOutline {
			get {
				return this._drawOutline;
			}
			set {
				this._drawOutline = value;
			}
		}

		/// <summary>
		/// The color to use to draw the outline of the marker,
		/// when <see cref="DrawOutline"/> is set to true.
		/// </summary>
		public Color SymbolColor {
			get {
				return this._symbolColor;
			}
			set {
				this._symbolColor = value;
			}
		}

		/// <summary>
		/// The diameter of the marker in pixels, unless explicitely
		/// changed through a call to <code>Graphics.PageUnit</code>;
		/// in that case, units are taken from that call.
		/// </summary>
		public int Diameter {
			get {
				return this._diameter;
			}
			set {
				this._diameter = value;
			}
		}

		/// <summary>
		/// Draws the symbol using the specified parameters. If the symbol is to be filled,
		/// then a Brush needs to be passed into the routine.
		/// </summary>
		/// <param name="graphics">The graphics device being drawn to.</param>
		/// <param name="pen">The pen to be used to draw the edge of the symbol.</param>
		/// <param name="brush">If not null or explicitly filled, applies this brush to the marker.</param>
		/// <param name="x">Position of the marker in the X-axis.</param>
		/// <param name="y">Position of the marker in the Y-axis.</param>
		public void Draw(Graphics graphics, Pen pen, Brush brush, int x, int y) {
			// A null Graphics makes the call a no-op rather than an error, so callers need not
			// check it.
			if (graphics == null) {
				return;
			}

			// Local copies let a missing pen or brush switch off outline or fill for this call
			// only, without changing the stored settings.
			bool drawOutline = this._drawOutline;
			if (pen == null) {
				drawOutline = false;
			}
			bool fillSymbol = this._fillMarker;
			if (brush == null) {
				fillSymbol = false;
			}

			// Integer division makes even diameters symmetric around the point and odd ones lose a
			// pixel. With Diameter 5 the radius is 2, so the limits span x-2 to x+2, five pixels
			// wide once the inclusive +1 used by the shape methods is added.
			int radius = this._diameter / 2;
			SymbolLimits limits = new SymbolLimits() {
				Left = x - radius,
				Top = y - radius,
				Right = x + radius,
				Bottom = y + radius
			};

			// Each shape method receives only the coordinates it needs; the shapes that take
			// limits draw inside the square computed above.
			switch (this._symbolType) {
				case SymbolType.Asterisk:
					this.DrawAsterisk(graphics, pen, brush, x, y, drawOutline, fillSymbol, limits);
					break;
				case SymbolType.RightArrow:
					this.DrawRightArrow(graphics, pen, brush, y, drawOutline, fillSymbol, limits);
					break;
				case SymbolType.LeftArrow:
					this.DrawLeftArrow(graphics, pen, brush, y, drawOutline, fillSymbol, limits);
					break;
				case SymbolType.Box:
					Symbol.DrawBox(graphics, pen, brush, drawOutline, fillSymbol, limits);
					break;
				case SymbolType.Caret:
					Symbol.DrawCaret(graphics, pen, brush, x, y, drawOutline, fillSymbol, limits);
					break;
				case SymbolType.Circle:
					this.DrawCircle(graphics, pen, brush, x, y, drawOutline, fillSymbol);
					break;
				case SymbolType.Cross:
					Symbol.DrawCross(graphics, pen, brush, x, y, drawOutline, fillSymbol, limits);
					break;
				case SymbolType.Diamond:
					Symbol.DrawDiamond(graphics, pen, brush, x, y, drawOutline, fillSymbol, limits);
					break;
				case SymbolType.SymbolX:
					Symbol.DrawSymbolX(graphics, pen, brush, drawOutline, fillSymbol, limits);
					break;
				case SymbolType.Hash:
					this.DrawHash(graphics, pen, brush, x, y, drawOutline, fillSymbol, limits);
					break;
				case SymbolType.Triangle:
					Symbol.DrawTriangle(graphics, pen, brush, x, drawOutline, fillSymbol, limits);
					break;
				case SymbolType.Line:
					Symbol.DrawLine(graphics, pen, brush, y, drawOutline, fillSymbol, limits);
					break;
				case SymbolType.VerticalLine:
					Symbol.DrawVerticalLine(graphics, pen, brush, x, drawOutline, fillSymbol, limits);
					break;
				case SymbolType.Ellipse:
					this.DrawElipse(graphics, pen, brush, x, y, drawOutline, fillSymbol);
					break;
				case SymbolType.TriangleDown:
					Symbol.DrawTriangleDown(graphics, pen, brush, x, drawOutline, fillSymbol, limits);
					break;
				// None, and any value outside the enum, draws nothing.
				default:
					break;
			}
		}

		/// <summary>
		/// The path runs from the top-left corner down to the bottom point at x, up to the
		/// top-right corner and back along the top edge.
		/// </summary>
		private static void DrawTriangleDown(Graphics graphics, Pen pen, Brush brush, int x, bool drawOutline, bool fillShape, SymbolLimits limits) {
			GraphicsPath symbol = new GraphicsPath();
			symbol.AddLine(limits.Left, limits.Top, x, limits.Bottom);
			symbol.AddLine(x, limits.Bottom, limits.Right, limits.Top);
			symbol.AddLine(limits.Right, limits.Top, limits.Left, limits.Top);
			// The fill runs before the outline so that the outline stays visible on top of the
			// fill.
			if (fillShape) {
				graphics.FillPath(brush, symbol);
			}
			if (drawOutline) {
				graphics.DrawPath(pen, symbol);
			}
			// GraphicsPath holds an unmanaged handle, so it is released as soon as the shape is
			// drawn.
			symbol.Dispose();
		}

		/// <summary>
		/// Sized by HorizontalAxis and VerticalAxis rather than Diameter, so an ellipse can be
		/// wider than it is tall.
		/// </summary>
		private void DrawElipse(Graphics graphics, Pen pen, Brush brush, int x, int y, bool drawOutline, bool fillShape) {
			// The axes are truncated to whole pixels. With HorizontalAxis 3.7 the left edge is x-3
			// and the right edge is x+3.
			int left = x - (int)this.HorizontalAxis;
			int right = left + 2 * (int)this.HorizontalAxis;
			int top = y - (int)this.VerticalAxis;
			int bottom = top + 2 * (int)this.VerticalAxis;

			if (fillShape) {
				// The +1 makes the right and bottom edges inclusive, so an axis of 2 gives a box 5
				// pixels wide.
				graphics.FillEllipse(brush, left, top, right + 1 - left, bottom + 1 - top);
			}

			if (drawOutline) {
				graphics.DrawEllipse(pen, left, top, right + 1 - left, bottom + 1 - top);
			}
		}

		/// <summary>
		/// The fill covers the whole bounding square, not just the line, so the filled marker shows
		/// as a box behind the line.
		/// </summary>
		private static void DrawVerticalLine(Graphics graphics, Pen pen, Brush brush, int x, bool drawOutline, bool fillShape, SymbolLimits limits) {
			if (fillShape) {
				graphics.FillRectangle(brush, limits.Left, limits.Top, limits.Right + 1 - limits.Left, limits.Bottom + 1 - limits.Top);
			}
			if (drawOutline) {
				graphics.DrawLine(pen, x, limits.Top, x, limits.Bottom);
			}
		}

		private static void DrawLine(Graphics graphics, Pen pen, Brush brush, int y, bool drawOutline, bool fillShape, SymbolLimits limits) {
			if (fillShape) {
				graphics.FillRectangle(brush, limits.Left, limits.Top, limits.Right + 1 - limits.Left, limits.Bottom + 1 - limits.Top);
			}
			if (drawOutline) {
				graphics.DrawLine(pen, limits.Left, y, limits.Right, y);
			}
		}

		/// <summary>
		/// The apex is at the top centre and the base runs along the bottom edge of the bounding
		/// square.
		/// </summary>
		private static void DrawTriangle(Graphics graphics, Pen pen, Brush brush, int x, bool drawOutline, bool fillShape, SymbolLimits limits) {
			GraphicsPath symbol = new GraphicsPath();
			symbol.AddLine(x, limits.Top, limits.Left, limits.Bottom);
			symbol.AddLine(limits.Left, limits.Bottom, limits.Right, limits.Bottom);
			symbol.AddLine(limits.Right, limits.Bottom, x, limits.Top);
			if (fillShape) {
				graphics.FillPath(brush, symbol);
			}
			if (drawOutline) {
				graphics.DrawPath(pen, symbol);
			}
			symbol.Dispose();
		}

		/// <summary>
		/// The four bars are placed a quarter of the diameter either side of the centre. With
		/// Diameter 8 the vertical bars sit at x-2 and x+2 and run from y+4 up to y-5.
		/// </summary>
		private void DrawHash(Graphics graphics, Pen pen, Brush brush, int x, int y, bool drawOutline, bool fillShape, SymbolLimits limits) {
			if (fillShape) {
				graphics.FillRectangle(brush, limits.Left, limits.Top, limits.Right + 1 - limits.Left, limits.Bottom + 1 - limits.Top);
			}
			if (drawOutline) {
				// The extra -1 on the top end lengthens each vertical bar by one pixel upward, and
				// the +1 on the horizontal bars does the same to the right.
				graphics.DrawLine(pen, x - (this._diameter / 4), y + (this._diameter / 2), x - (this._diameter / 4), y - (this._diameter / 2) - 1);
				graphics.DrawLine(pen, x + (this._diameter / 4), y + (this._diameter / 2), x + (this._diameter / 4), y - (this._diameter / 2) - 1);
				graphics.DrawLine(pen, x - (this._diameter / 2), y + (this._diameter / 4), x + (this._diameter / 2) + 1, y + (this._diameter / 4));
				graphics.DrawLine(pen, x - (this._diameter / 2), y - (this._diameter / 4), x + (this._diameter / 2) + 1, y - (this._diameter / 4));
			}
		}

		private static void DrawSymbolX(Graphics graphics, Pen pen, Brush brush, bool drawOutline, bool fillShape, SymbolLimits limits) {
			if (fillShape) {
				graphics.FillRectangle(brush, limits.Left, limits.Top, limits.Right + 1 - limits.Left, limits.Bottom + 1 - limits.Top);
			}
			if (drawOutline) {
				// The endpoints are pushed one pixel past the limits on the right side, so both
				// diagonals reach the far corner of the square.
				graphics.DrawLine(pen, limits.Left, limits.Bottom, limits.Right + 1, limits.Top - 1);
				graphics.DrawLine(pen, limits.Left, limits.Top, limits.Right + 1, limits.Bottom + 1);
			}
		}

		/// <summary>
		/// The four sides are added in clockwise order, starting from the top point, to make a
		/// closed rhombus.
		/// </summary>
		private static void DrawDiamond(Graphics graphics, Pen pen, Brush brush, int x, int y, bool drawOutline, bool fillShape, SymbolLimits limits) {
			GraphicsPath symbol = new GraphicsPath();
			symbol.AddLine(x, limits.Top, limits.Right, y);
			symbol.AddLine(limits.Right, y, x, limits.Bottom);
			symbol.AddLine(x, limits.Bottom, limits.Left, y);
			symbol.AddLine(limits.Left, y, x, limits.Top);
			if (fillShape) {
				graphics.FillPath(brush, symbol);
			}
			if (drawOutline) {
				graphics.DrawPath(pen, symbol);
			}
			symbol.Dispose();
		}

		private static void DrawCross(Graphics graphics, Pen pen, Brush brush, int x, int y, bool drawOutline, bool fillShape, SymbolLimits limits) {
			if (fillShape) {
				graphics.FillRectangle(brush, limits.Left, limits.Top, limits.Right + 1 - limits.Left, limits.Bottom + 1 - limits.Top);
			}
			if (drawOutline) {
				// The arms run one pixel past the right and bottom limits so they reach the same
				// extent as the filled box.
				graphics.DrawLine(pen, limits.Left, y, limits.Right + 1, y);
				graphics.DrawLine(pen, x, limits.Top, x, limits.Bottom + 1);
			}
		}

		private void DrawCircle(Graphics graphics, Pen pen, Brush brush, int x, int y, bool drawOutline, bool fillShape) {
			// The left and top offsets use (diameter+1)/2. For an odd Diameter of 5 this gives an
			// offset of 3 and a width of 5, spanning x-3 to x+1.
			Rectangle ellipseBounds = new Rectangle(x - (this._diameter + 1) / 2, y - (this._diameter + 1) / 2, this._diameter, this._diameter);
			if (fillShape) {
				// A full 360-degree pie fills the same area as an ellipse inside these bounds.
				graphics.FillPie(brush, ellipseBounds, 0, 360);
			}
			if (drawOutline) {
				graphics.DrawArc(pen, ellipseBounds, 0, 360);
			}
		}

		private static void DrawCaret(Graphics graphics, Pen pen, Brush brush, int x, int y, bool drawOutline, bool fillShape, SymbolLimits limits) {
			if (fillShape) {
				graphics.FillRectangle(brush, limits.Left, limits.Top, limits.Right + 1 - limits.Left, limits.Bottom + 1 - limits.Top);
			}
			if (drawOutline) {
				// The two strokes meet at the top centre and end at mid-height, so the caret fills
				// only the upper half of the square.
				graphics.DrawLine(pen, limits.Left, y, x, limits.Top);
				graphics.DrawLine(pen, x, limits.Top, limits.Right, y);
			}
		}

		private static void DrawBox(Graphics graphics, Pen pen, Brush brush, bool drawOutline, bool fillShape, SymbolLimits limits) {
			// The +1 makes the limits inclusive, so with Diameter 5 the box is 5 by 5 pixels.
			Rectangle rectangle = new Rectangle(limits.Left, limits.Top, limits.Right + 1 - limits.Left, limits.Bottom + 1 - limits.Top);
			if (fillShape) {
				graphics.FillRectangle(brush, rectangle);
			}
			if (drawOutline) {
				graphics.DrawRectangle(pen, rectangle);
			}
		}

		private void DrawLeftArrow(Graphics graphics, Pen pen, Brush brush, int y, bool drawOutline, bool fillShape, SymbolLimits limits) {
			// The arrow's half-height is one third of the diameter. With Diameter 9 the head spans
			// y-3 to y+3, while it runs the full width of the square.
			int offset = this._diameter / 3;
			int topY = y - offset;
			int bottomY = y + offset;

			GraphicsPath symbol = new GraphicsPath();
			// The point is on the left edge and the flat back of the arrow is on the right edge.
			symbol.AddLine(limits.Right, topY, limits.Left, y);
			symbol.AddLine(limits.Left, y, limits.Right, bottomY);
			symbol.AddLine(limits.Right, bottomY, limits.Right, topY);
			if (fillShape) {
				graphics.FillPath(brush, symbol);
			}
			if (drawOutline) {
				graphics.DrawPath(pen, symbol);
			}
			symbol.Dispose();
		}

		private void DrawRightArrow(Graphics graphics, Pen pen, Brush brush, int y, bool drawOutline, bool fillShape, SymbolLimits limits) {
			int offset = this._diameter / 3;
			int topY = y - offset;
			int bottomY = y + offset;

			GraphicsPath symbol = new GraphicsPath();
			// This mirrors the left arrow: the point is on the right edge and the flat back is on
			// the left.
			symbol.AddLine(limits.Left, topY, limits.Right, y);
			symbol.AddLine(limits.Right, y, limits.Left, bottomY);
			symbol.AddLine(limits.Left, bottomY, limits.Left, topY);
			if (fillShape) {
				graphics.FillPath(brush, symbol);
			}
			if (drawOutline) {
				graphics.DrawPath(pen, symbol);
			}
			symbol.Dispose();
		}

		private void DrawAsterisk(Graphics graphics, Pen pen, Brush brush, int x, int y, bool drawOutline, bool fillShape, SymbolLimits limits) {
			if (fillShape) {
				graphics.FillRectangle(brush, limits.Left, limits.Top, limits.Right + 1 - limits.Left, limits.Bottom + 1 - limits.Top);
			}
			if (drawOutline) {
				graphics.DrawLine(pen, limits.Left, y, limits.Right, y);
				// The diagonals use a third of the diameter, so they end inside the square and do
				// not reach its corners.
				int offset = (int)(this._diameter / 3);
				graphics.DrawLine(pen, x - offset, y + offset, x + offset, y - offset);
				graphics.DrawLine(pen, x - offset, y - offset, x + offset, y + offset);
			}
		}

		/// <summary>
		/// Verifies if a set of coordinates hits this symbol or not.
		/// </summary>
		/// <param name="point">A point in XY coordinates relative to the plot's region.</param>
		/// <param name="centerX">Horizontal (X-axis) position of the symbol in plot coordinates.</param>
		/// <param name="centerY">Vertical (Y-axis) position of the symbol in plot coordinates.</param>
		/// <returns>True if the point given is withing the limits of this symbol.</returns>
		public bool HitTest(System.Drawing.Point point, int centerX, int centerY) {
			bool result = false;

			// Only Ellipse uses its true outline for hit testing; every other shape is tested
			// against its full bounding square.
			if (this.Shape == SymbolType.Ellipse) {
				int left = centerX - (int)this.HorizontalAxis;
				int top = centerY - (int)this.VerticalAxis;
				int right = left + 2 * (int)this.HorizontalAxis;
				int bottom = top + 2 * (int)this.VerticalAxis;
				// Rectangle.Contains excludes the right and bottom edges, so points on those edges
				// never count as hits.
				Rectangle boundingBox = new Rectangle(left, top, right - left, bottom - top);
				if (boundingBox.Contains(point)) {
					// See if the point is inside the ellipse
					double horizontalRadius = this.HorizontalAxis;
					double verticalRadius = this.VerticalAxis;
					// The centre parameters are reused here to hold the point's offset from the
					// centre.
					centerX = point.X - centerX;
					centerY = point.Y - centerY;
					// The standard ellipse equation is used, with a strict < so that points
					// exactly on the outline are misses. If an axis is zero, the division by zero
					// gives infinity or NaN and no hit.
					if ((centerX * centerX) / (horizontalRadius * horizontalRadius) + (centerY * centerY) / (verticalRadius * verticalRadius) < 1.0) {
						result = true;
					}
				}
			} else {
				int symbolLeft = centerX - this._diameter / 2;
				int symbolTop = centerY - this._diameter / 2;
				// The +1 matches the inclusive limits that Draw uses, so the hit area covers the
				// same pixels as the drawn marker.
				Rectangle symbolBoundingBox = new Rectangle(symbolLeft, symbolTop, this._diameter + 1, this._diameter + 1);
				if (symbolBoundingBox.Contains(point)) {
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Size limits for a <see cref="Symbol" />.
		/// </summary>
		private class SymbolLimits {
			/// <summary>
			/// Gets or sets the left X boundary for a <see cref="Symbol"/>.
			/// </summary>
			public int Left { get; set; }
			/// <summary>
			/// Gets or sets the right X boundary for a <see cref="Symbol"/>.
			/// </summary>
			public int Right { get; set; }
			/// <summary>
			/// Gets or sets the top Y boundary for a <see cref="Symbol"/>.
			/// </summary>
			public int Top { get; set; }
			/// <summary>
			/// Gets or sets the bottom Y boundary for a <see cref="Symbol"/>.
			/// </summary>
			public int Bottom { get; set; }
		}

		/// <summary>
		/// Copies the contents of the current object into another instance of <see cref="Symbol"/> and returns that one. This uses 
		/// the method MemberwiseClone.
		/// </summary>
		/// <returns>A new instance of <see cref="Symbol"/> with all properties identical to this instance.</returns>
		public object Clone() {
			// This is a shallow copy, but every field is a value type, so the clone is independent
			// of the original.
			return this.MemberwiseClone();
		}
	}
}
