namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    using System.Drawing;
    using System.Drawing.Drawing2D;

    /// <summary>
    /// This class draws rectangles and contains width and height values and a background color value.
    /// </summary>
    public class DrawnRectangle
    {
        /// <summary>
        /// The private member value for BackgroundColor
        /// </summary>
        private Color _backgroundColor = Color.White;

        /// <summary>
        /// The private member value for GradientColor
        /// </summary>
        private Color _gradientColor = Color.White;

        /// <summary>
        /// The private member value for BackgroundGradientMode
        /// </summary>
        private LinearGradientMode _backgroundGradientMode = LinearGradientMode.Vertical;

        /// <summary>
        /// Gets or sets the HighlightShade
        /// </summary>
        public int HighlightShade
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the BackgroundColor
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                return this._backgroundColor;
            }

            set
            {
                this._backgroundColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the GradientColor
        /// </summary>
        public Color GradientColor
        {
            get
            {
                return this._gradientColor;
            }

            set
            {
                this._gradientColor = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether gradient fill is enabled.
        /// </summary>
        public bool BackgroundGradientFill
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the BackgroundGradientMode
        /// </summary>
        public LinearGradientMode BackgroundGradientMode
        {
            get
            {
                return this._backgroundGradientMode;
            }

            set
            {
                this._backgroundGradientMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the RectangleRegion
        /// </summary>
        public Rectangle RectangleRegion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the RectangleRegionFromDrawnRectangle
        /// </summary>
        public DrawnRectangle RectangleRegionFromDrawnRectangle
        {
            get
            {
                return this;
            }

            set
            {
                if (value != null)
                {
                    this.RectangleRegion = value.RectangleRegion;
                }
            }
        }

        /// <summary>
        /// Gets or sets the DrawFont
        /// </summary>
        public Font DrawFont
        {
            get; 
            set;
        }
        
        /// <summary>
        /// This method updates the bottom of the rectangle
        /// </summary>
        /// <param name="rect">The rectangle to be updated</param>
        /// <param name="bottom">The maximum value of the bottom x-axis pixel.</param>
        /// <returns>The updated rectangle</returns>
        public static Rectangle UpdateBottom(Rectangle rect, int bottom)
        {
            int tBottom = rect.Bottom;
            // Moves the bottom edge to the given pixel and keeps Y fixed. For example, Y 10,
            // height 20, bottom 50 gives height 40.
            rect.Height += bottom - tBottom;

            return rect;
        }

        /// <summary>
        /// This method updates the right of the rectangle
        /// </summary>
        /// <param name="rect">The rectangle to be updated</param>
        /// <param name="right">The maximum value of the right y-axis pixel.</param>
        /// <returns>The updated rectangle</returns>
        public static Rectangle UpdateRight(Rectangle rect, int right)
        {
            int tRight = rect.Right;
            rect.Width += right - tRight;

            return rect;
        }

        /// <summary>
        /// This method updates the top of the rectangle
        /// </summary>
        /// <param name="rect">The rectangle to be updated</param>
        /// <param name="top">The maximum value of the top x-axis pixel.</param>
        /// <returns>The updated rectangle</returns>
        public static Rectangle UpdateTop(Rectangle rect, int top)
        {
            // Moves the top edge and keeps Bottom where it was. For example, Y 10, height 20, top
            // 4 gives Y 4, height 26.
            int tTop = rect.Y;
            rect.Y = top;
            rect.Height += tTop - top;
            return rect;
        }

        /// <summary>
        /// Updates the left of the rectangle
        /// </summary>
        /// <param name="rect">The rectangle to be updated</param>
        /// <param name="left">The maximum value of the top y-axis pixel.</param>
        /// <returns>The updated rectangle</returns>
        public static Rectangle UpdateLeft(Rectangle rect, int left)
        {
            // Moves the left edge and keeps Right where it was; a left value past Right gives a
            // negative width.
            int tLeft = rect.X;
            rect.X = left;
            rect.Width += tLeft - left;

            return rect;
        }

        /// <summary>
        /// This method creates a rectangle to be used in drawing
        /// </summary>
        /// <param name="left">left bottom x-value in pixels</param>
        /// <param name="top">left bottom y-value in pixels</param>
        /// <param name="right">top right x-value in pixels</param>
        /// <param name="bottom">top right y-value in pixels</param>
        /// <returns>rectangle to be used in drawing</returns>
        public static Rectangle CreateRectangle(int left, int top, int right, int bottom)
        {
            // Width and height are not clamped, so right < left or bottom < top yields negative
            // sizes.
            return new Rectangle { X = left, Y = top, Width = right - left, Height = bottom - top };
        }

        /// <summary>
        /// This method draws the rectangle.
        /// </summary>
        /// <param name="graphics">Graphics object for drawing</param>
        public virtual void Draw(Graphics graphics)
        {
        }

        /// <summary>
        /// This method returns the width for the drawing pen
        /// </summary>
        /// <param name="graphics">Graphics object for drawing</param>
        /// <returns>The width of the drawing pen</returns>
        public static int GetPenWidth(Graphics graphics)
        {
            // Only pixel page units are scaled. For example, 96 dpi gives 0 and 144 dpi gives 1.
            // Every other unit, or a null graphics, gives 0.
            if (graphics != null && graphics.PageUnit == GraphicsUnit.Pixel)
            {   // standardise pixel width pens
                return (int)(graphics.DpiY / 140);
            }

            return 0;
        }

        /// <summary>
        /// Gets the pen for the set thickness and the graphics
        /// </summary>
        /// <param name="graphics">Graphics object for drawing</param>
        /// <param name="thickness">Thickness of the pen</param>
        /// <returns>Pen width taking the thickness and the graphics into consideration</returns>
        public static int GetPenWidth(Graphics graphics, int thickness)
        {
            if (thickness <= 0)
            {
                return GetPenWidth(graphics);
            }

            // Thickness is in hundredths of an inch at pixel units. For example, thickness 50 at
            // 96 dpi gives scale 2, so the width is 48.
            double scale = 100 / (double)thickness;

            if (graphics != null)
            {
                if (graphics.PageUnit == GraphicsUnit.Pixel)
                {   // standardise pixel width pens
                    return (int)(((int)graphics.DpiX / scale) + 0.5);
                }

                // Outside pixel units the thickness is returned unscaled.
                return thickness;
            }

            return 0;
        }

        /// <summary>
        /// This method returns true if the this rectangle drawnRectangle intersects the rectangle drawnRectangle
        /// </summary>
        /// <param name="drawnRectangle">drawnRectangle to intersect with this drawnRectangle</param>
        /// <returns>true if rectangle intersects this drawnRectangle</returns>
        public bool Intersects(DrawnRectangle drawnRectangle)
        {
            // Null never intersects.
            return drawnRectangle != null && this.Intersects(drawnRectangle.RectangleRegion);
        }

        /// <summary>
        /// This method draws this drawnRectangle with the background fill color
        /// </summary>
        /// <param name="graphics">Graphics object for drawing</param>
        /// <param name="damage">damaged region of this drawnRectangle that needs to be redrawn</param>
        public virtual void Draw(Graphics graphics, Rectangle damage)
        {
            if (graphics != null)
            {
                this.Draw(graphics);
            }
        }

        /// <summary>
        /// Redraws this drawnRectangle part of it that falls within given rectangle if it falls within
        /// </summary>
        /// <param name="graphics">Graphics object for drawing</param>
        /// <param name="rect">a rectangle to redraw within</param>
        public void Repair(Graphics graphics, Rectangle rect)
        {
            // Redraws only when the damaged area touches this region, including a shared edge.
            if (this.Intersects(rect))
            {   // this rectangle falls within given rectangle
                this.Draw(graphics, rect);
            }
        }

        /// <summary>
        /// This method erases this drawnRectangle deterimined by its given size, highlight width by painting it with its background color
        /// </summary>
        /// <param name="graphics">Graphics object for drawing</param>
        public void Erase(Graphics graphics)
        {
            if (graphics != null)
            {
                // Empty or inverted regions are not painted; the gradient brush constructor would
                // reject a zero-size rectangle.
                if (this.RectangleRegion.Width > 0)
                {
                    if (this.RectangleRegion.Height > 0)
                    {
                        if (this.BackgroundGradientFill)
                        {
                            using (Brush tBrush = new LinearGradientBrush(this.RectangleRegion, this._backgroundColor, this._gradientColor, this.BackgroundGradientMode))
                            {  // fill a rectangle with gradient:
                                graphics.FillRectangle(tBrush, this.RectangleRegion);
                            }
                        }
                        else
                        {// erase with background color
                            // White uses the shared stock brush, which must not be disposed, so
                            // this path returns before creating a brush.
                            if (this._backgroundColor == Color.White)
                            {
                                graphics.FillRectangle(Brushes.White, this.RectangleRegion);
                                return;
                            }

                            using (Brush tBrush = new SolidBrush(this._backgroundColor))
                            {
                                graphics.FillRectangle(tBrush, this.RectangleRegion);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method returns true if the point is with in this drawnRectangle 
        /// </summary>
        /// <param name="point">a point to test</param>
        /// <returns>true if the point falls with in this drawnRectangle</returns>
        public bool Within(Point point)
        {
            // Both edges are inclusive, so a point on Right or Bottom counts as inside even though
            // Rectangle treats those edges as exclusive.
            return this.RectangleRegion.Left <= point.X && point.X <= this.RectangleRegion.Right && this.RectangleRegion.Top <= point.Y && point.Y <= this.RectangleRegion.Bottom;
        }

        /// <summary>
        /// This method returns true if the rectangle rectangleToTest intersects this drawnRectangle
        /// </summary>
        /// <param name="rectangleToTest">rectangle to intersect with this drawnRectangle</param>
        /// <returns>true if rectangle intersects this drawnRectangle</returns>
        public bool Intersects(Rectangle rectangleToTest)
        {
            // Inclusive on every edge, so rectangles that only touch still intersect.
            return this.RectangleRegion.Top <= rectangleToTest.Bottom && rectangleToTest.Top <= this.RectangleRegion.Bottom && this.RectangleRegion.Left <= rectangleToTest.Right && rectangleToTest.Left <= this.RectangleRegion.Right;
        }

        /// <summary>
        /// This method draws this drawnRectange highlighted
        /// </summary>
        /// <param name="graphics">Graphics object for drawing</param>
        public virtual void DrawHighlight(Graphics graphics)
        {
            if (graphics != null)
            {
                // Needs at least 2 pixels each way so the 1-pixel inset below leaves something to
                // fill.
                if (this.RectangleRegion.Right - this.RectangleRegion.Left < 2 || this.RectangleRegion.Bottom - this.RectangleRegion.Top < 2)
                {
                    return;
                }

                // Insets the top and left by one pixel and leaves the right and bottom edges in
                // place, so a border drawn on the top-left is not covered.
                Rectangle rectangleRegion = this.RectangleRegion;
                rectangleRegion.X++;
                rectangleRegion.Y++;
                rectangleRegion.Width--;
                rectangleRegion.Height--;

                if (this._backgroundColor == Color.White && this.HighlightShade == 0)
                {
                    graphics.FillRectangle(Brushes.White, rectangleRegion);
                    return;
                }

                using (Brush tBrush = new SolidBrush(GetHighlightColor(this._backgroundColor, this.HighlightShade)))
                {
                    graphics.FillRectangle(tBrush, rectangleRegion);
                }
            }
        }

        /// <summary>
        /// Get the highlight color for the base color and shade
        /// </summary>
        /// <param name="baseColor">Base color</param>
        /// <param name="shade">Required Shade value</param>
        /// <returns>The modified color</returns>
        public static Color GetHighlightColor(Color baseColor, int shade)
        {
            byte n1;
            byte n2;
            byte n3;
            n1 = baseColor.G;
            n2 = baseColor.R;
            n3 = baseColor.B;
            // Compares the channel sum with half of 765. Bright colors are darkened toward black
            // and dark colors are lightened toward white.
            bool tooBright = n1 + n2 + n3 > 382.5;
            // Shades outside 0..100 fall back to 5, which also keeps the alpha below within
            // 140..240.
            if ((shade < 0) || (shade > 100))
            {
                shade = 5;
            }

            if (tooBright)
            {
                // Computed in int before the cast. For example, G 200 at shade 10 gives 200 - 20 =
                // 180. The result never leaves 0..255.
                n1 = (byte)(n1 - (shade * n1 / 100));
                n3 = (byte)(n3 - (shade * n3 / 100));
                n2 = (byte)(n2 - (shade * n2 / 100));
            }
            else
            {
                n1 = (byte)(n1 + (shade * (255 - n1) / 100));
                n3 = (byte)(n3 + (shade * (255 - n3) / 100));
                n2 = (byte)(n2 + (shade * (255 - n2) / 100));
            }
            // Green is held in n1 and red in n2, so the arguments are reordered back to R, G, B.
            return Color.FromArgb(shade + 140, (int)n2, (int)n1, (int)n3);
        }
    }
}
