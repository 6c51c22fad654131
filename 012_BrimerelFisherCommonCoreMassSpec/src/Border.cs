/*
 * Wraps another drawn rectangle inside a border of a set width. Each Draw first recomputes the
 * contents' region as the border's region inset by the width, then paints the border band and
 * finally the contents. An active border is drawn as nested rectangles in its color. An inactive
 * border is first painted over in white, then drawn as a single dotted rectangle.
 */
using System;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    using System.Drawing;
    using System.Drawing.Drawing2D;

    internal class Border : DrawnRectangle
    {
        private DrawnRectangle _contents;
        private int _width;
        private Color _color;
        private bool _paintBorder;
        private bool _isActive;

        /// <summary>
        /// Setting the contents recomputes their region at once, so they are positioned before the
        /// first Draw.
        /// </summary>
        private DrawnRectangle Contents
        {
            set
            {
                _contents = value;
                UpdateClientRect();
            }
        }

        public int Width
        {
            get => _width;

            // Negative widths clamp to 0, which means no inset and no border lines.
            set => _width = Math.Max(0, value);
        }

        public Color Color
        {
            get => _color;

            set => _color = value;
        }

        public bool PaintBorder
        {
            get => _paintBorder;

            set => _paintBorder = value;
        }

        public bool IsActive { set => _isActive = value; }

        public Border(int width, DrawnRectangle containedObject)
        {
            Width = width;
            Contents = containedObject;
            _color = Color.White;
            _isActive = true;
        }

        public void UpdateClientRect()
        {
            var itemRect = RectangleRegion;

            // Each axis is inset only if the region can hold both border sides. For example, width
            // 100 with Width 3 gives contents X+3 and width 94, while a width of 6 or less leaves
            // the contents at full width.
            if (RectangleRegion.Width > Width * 2)
            {
                itemRect.X += Width;
                itemRect.Width -= Width * 2;
            }

            if (RectangleRegion.Height > Width * 2)
            {
                itemRect.Y += Width;
                itemRect.Height -= Width * 2;
            }

            if (_contents != null)
            {
                _contents.RectangleRegion = itemRect;
            }
        }

        public override void Draw(Graphics graphics)
        {
            // The region may have changed since the last call, so the contents are re-inset before
            // anything is painted.
            UpdateClientRect();

            if (PaintBorder)
            {
                if (_isActive)
                {
                    using (var pen = new Pen(_color, (float)GetPenWidth(graphics)))
                    {
                        // Pass i draws a rectangle shrunk by i on every side, so Width passes fill
                        // the border band one step at a time.
                        for (var i = 0; i < Width; i++)
                        {
                            DrawRect(graphics, pen, RectangleRegion.Left + i, RectangleRegion.Top + i, RectangleRegion.Right - i,
                                RectangleRegion.Bottom - i);
                        }
                    }
                }
                else
                {
                    //	If this border should be inactive, draw it twice
                    //	first blanks out the border
                    using (var pen = new Pen(Color.White, (float)GetPenWidth(graphics)))
                    {
                        for (var i = 0; i < Width; i++)
                        {
                            DrawRect(graphics, pen, RectangleRegion.Left + i, RectangleRegion.Top + i, RectangleRegion.Right - i,
                                RectangleRegion.Bottom - i);
                        }
                    }

                    using (var pen = new Pen(_color, (float)GetPenWidth(graphics)))
                    {
                        pen.DashStyle = DashStyle.Dot;
                        // The dotted outline is drawn only on the innermost of the steps painted
                        // over in white.
                        var i = Width - 1;
                        DrawRect(graphics, pen, RectangleRegion.Left + i, RectangleRegion.Top + i, RectangleRegion.Right - i, RectangleRegion.Bottom - i);
                    }
                }
            }

            if (_contents != null)
            {
                // First fill the background with the gradient fill if necessary
                if (_contents.BackgroundGradientFill)
                {
                    _contents.Erase(graphics);
                }

                // Then draw the silly thing
                _contents.Draw(graphics);
            }
        }

        private static void DrawRect(Graphics graphics, Pen pen, int xLeft, int yTop, int xRight, int yBottom)
        {
            // After insetting, a rectangle with no width or height left is skipped, so thin
            // regions get no lines.
            if (xLeft < xRight && yTop < yBottom)
            {
                graphics.DrawLine(pen, xLeft, yTop, xRight, yTop);
                graphics.DrawLine(pen, xRight, yTop, xRight, yBottom);
                graphics.DrawLine(pen, xRight, yBottom, xLeft, yBottom);
                graphics.DrawLine(pen, xLeft, yBottom, xLeft, yTop);
            }
        }
    }
}
