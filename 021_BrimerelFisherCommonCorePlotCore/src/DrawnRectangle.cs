/*
 * Describes a rectangular plot area with a background fill, optional gradient, font and highlight
 * shade, and draws it through an IPlotRender. Erase fills the region with the background,
 * DrawHighlight outlines an inset border in a shade derived from the background, and Repair
 * redraws only when a damaged rectangle touches the region, going through the virtual Draw
 * overloads that derived types fill in. The static helpers build rectangles from edges and pick
 * pen widths and highlight colors.
 */
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    public class DrawnRectangle
    {
        private PlotColor _backgroundColor = PlotColor.White;
        private PlotColor _gradientColor = PlotColor.White;
        private PlotFont _drawFont;
        private TiledGraph.LinearGradientMode _backgroundGradientMode = TiledGraph.LinearGradientMode.Vertical;

        /// <summary>
        ///  How much to highlight the data in the rectangle.  Zero is full color.  Nothing above 100 makes sense.  Shading affects black and white.
        /// </summary>
        public int HighlightShade { get; set; }

        /// <summary>
        /// The color of the rectangle background.
        /// </summary>
        public PlotColor BackgroundColor
        {
            get => this._backgroundColor;
            set => this._backgroundColor = value;
        }

        /// <summary>
        /// Color of end of gradient fill.
        /// </summary>
        public PlotColor GradientColor
        {
            get => this._gradientColor;
            set => this._gradientColor = value;
        }

        /// <summary>
        /// Determines whether the color of the rectangle will vary along its length.
        /// </summary>
        public bool BackgroundGradientFill { get; set; }

        /// <summary>
        /// The direction of a background gradient fill.
        /// </summary>
        public TiledGraph.LinearGradientMode BackgroundGradientMode
        {
            get => this._backgroundGradientMode;
            set => this._backgroundGradientMode = value;
        }

        /// <summary>
        /// The shape of the rectangle.
        /// </summary>
        public PlotRectangle RectangleRegion { get; set; } = new PlotRectangle();

        /// <summary>
        /// Updates the drawn rectangle's size to parameter
        /// </summary>
        public DrawnRectangle RectangleRegionFromDrawnRectangle
        {
            get => this;
            set
            {
                // Reading returns this instance; assigning copies only the other instance's
                // RectangleRegion, and a null assignment is ignored.
                if (value != null)
                {
                    RectangleRegion = value.RectangleRegion;
                }
            }
        }

        public PlotFont DrawFont
        {
            get => this._drawFont;
            set => this._drawFont = value;
        }

        public static PlotRectangle CreateRectangle(int left, int top, int right, int bottom)
        {
            // Converts edges to origin and size: left 10, top 20, right 50, bottom 80 gives X 10,
            // Y 20, Width 40, Height 60.
            return new PlotRectangle
            {
                X = left,
                Y = top,
                Width = right - left,
                Height = bottom - top,
            };
        }

        public static int GetPenWidth(IPlotRender graphics)
        {
            return 1;
        }

        public static float GetPenWidth(IPlotRender graphics, float thickness)
        {
            // A zero or negative thickness falls back to the one-pixel default; otherwise a null
            // renderer gives 0 and any other renderer gets the thickness as given.
            if (thickness <= 0)
            {
                return GetPenWidth(graphics);
            }
            return graphics == null ? 0 : thickness;
        }

        public static PlotColor GetHighlightColor(PlotColor baseColor, int shade)
        {
            byte g = baseColor.G;
            byte r = baseColor.R;
            byte b = baseColor.B;
            // A channel sum above half of 765 (3 × 255) marks a light color, which is darkened;
            // darker colors are lightened toward white.
            bool grey = (g + r + b) > 382.5;
            // A shade outside 0 to 100 is replaced by 5.
            if (shade < 0 || shade > 100)
            {
                shade = 5;
            }
            if (grey)
            {
                // Each light channel drops by shade percent of itself, truncated: at shade 10, 200
                // becomes 180.
                g -= (byte)((shade * g) / 100);
                b -= (byte)((shade * b) / 100);
                r -= (byte)((shade * r) / 100);
            }
            else
            {
                // Each dark channel moves shade percent of the way to 255: at shade 10, 40 gains
                // (10 × 215) / 100 = 21 and becomes 61.
                g += (byte)((shade * (255 - g)) / 100);
                b += (byte)((shade * (255 - b)) / 100);
                r += (byte)((shade * (255 - r)) / 100);
            }
            // Alpha grows with the shade, from 140 at shade 0 to 240 at shade 100.
            return PlotColor.FromArgb((byte)(140 + shade), r, g, b);
        }

        public virtual void Draw(IPlotRender graphics)
        {
        }

        public bool Intersects(DrawnRectangle drawnRectangle)
        {
            return (drawnRectangle != null) && Intersects(drawnRectangle.RectangleRegion);
        }

        public virtual void Draw(IPlotRender graphics, PlotRectangle damage)
        {
            if (graphics == null)
            {
                return;
            }
            // The damage rectangle is not used; the whole item is redrawn through the
            // single-argument Draw, which does nothing in this class.
            Draw(graphics);
        }

        public void Repair(IPlotRender graphics, PlotRectangle rect)
        {
            if (Intersects(rect))
            {
                Draw(graphics, rect);
            }
        }

        public void Erase(IPlotRender graphics)
        {
            // Nothing is filled without a renderer or when either dimension is zero or negative.
            if (graphics != null && RectangleRegion.Width > 0 && RectangleRegion.Height > 0)
            {
                if (BackgroundGradientFill)
                {
                    // The gradient mode is passed by casting one enum to PlotLinearGradientMode,
                    // so the two enums' underlying values must line up.
                    graphics.DrawGradientRectangle(this._backgroundColor,
                                                   this._gradientColor,
                        (PlotLinearGradientMode)this._backgroundGradientMode,
                                                   RectangleRegion);
                }
                else
                {
                    graphics.DrawFilledRectangle(this._backgroundColor,
                                                 RectangleRegion);
                }
            }
        }

        /// <summary>
        /// Determines whether a specified point is within a rectangular region.
        /// </summary>
        /// <param name="point">Point to test for containment.</param>
        /// <returns>True if points is within rectangle, otherwise false.</returns>
        public bool Within(PlotPoint point)
        {
            // Edges are inclusive, so a point on the border counts as within.
            if (point.X >= RectangleRegion.Left && point.X <= RectangleRegion.Right)
            {
                if (point.Y >= RectangleRegion.Top && point.Y <= RectangleRegion.Bottom)
                {
                    return true;
                }
            }
            return false;
        }

        public bool Intersects(PlotRectangle rectangleToTest)
        {
            // Also edge-inclusive: rectangles sharing only a border line are reported as
            // intersecting.
            if (rectangleToTest.Bottom >= RectangleRegion.Top && rectangleToTest.Top <= RectangleRegion.Bottom)
            {
                if (rectangleToTest.Right >= RectangleRegion.Left && rectangleToTest.Left <= RectangleRegion.Right)
                {
                    return true;
                }
            }
            return false;
        }

        public virtual void DrawHighlight(IPlotRender graphics)
        {
            if (graphics == null)
            {
                return;
            }
            // Regions narrower or shorter than 2 pixels have no room for the inset outline.
            if (RectangleRegion.Right - RectangleRegion.Left < 2 ||
                RectangleRegion.Bottom - RectangleRegion.Top < 2)
            {
                return;
            }
            PlotRectangle innerRect = RectangleRegion;
            // Moves the top-left corner in by one pixel and shrinks the size by one, so the right
            // and bottom edges stay where the region's were.
            innerRect.X++; innerRect.Y++; innerRect.Width--; innerRect.Height--;
            // A white background with zero shade gets a plain white outline instead of a computed
            // highlight color.
            if (this._backgroundColor == PlotColor.White && HighlightShade == 0)
            {
                graphics.DrawRectangle(PlotBrush.White, null, innerRect);
                return;
            }
            PlotBrush borderBrush = new PlotSolidColorBrush(GetHighlightColor(this._backgroundColor, HighlightShade));
            graphics.DrawRectangle(borderBrush, null, innerRect);
        }
    }
}
