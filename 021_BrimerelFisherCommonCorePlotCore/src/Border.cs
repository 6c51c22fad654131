/*
 * Frames a contained DrawnRectangle: the border insets the contents by Width pixels on each side
 * and draws the frame as Width nested one-pixel rectangles. Draw recomputes the contents' region
 * from the border's own RectangleRegion, then paints the frame when PaintBorder is set, then
 * erases the contents' gradient background if needed and draws the contents on top. An inactive
 * border first blanks its frame in white and then draws a single dotted outline at the innermost
 * ring.
 */
using System;

using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{

    internal class Border : DrawnRectangle
    {
        private DrawnRectangle _contents;
        private int _width;
        private PlotColor _color;
        private bool _paintBorder;
        private bool _isActive;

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

            // A negative width becomes zero, so the ring loops in Draw do not run.
            set => _width = Math.Max(0, value);
        }

        public PlotColor Color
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
            // The Contents setter calls UpdateClientRect, so the contained object has an inset
            // region as soon as the border is built.
            Contents = containedObject;
            _color = PlotColor.White;
            _isActive = true;
        }

        public void UpdateClientRect()
        {
            var itemRect = new PlotRectangle(RectangleRegion.X, RectangleRegion.Y, RectangleRegion.Width, RectangleRegion.Height) { CustomDpi = RectangleRegion.CustomDpi };

            // The inset is applied only when there is room for it. With Width 3, a region 10 wide
            // gives contents X+3 and width 4, while a region 6 wide (not more than 6) leaves the
            // contents at full width.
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

        public override void Draw(IPlotRender graphics)
        {
            // Recomputed on every draw so the contents follow any change to RectangleRegion made
            // since Contents was set.
            UpdateClientRect();

            if (PaintBorder)
            {
                if (_isActive)
                {
                    var pen = new PlotPen(new PlotSolidColorBrush(_color), GetPenWidth(graphics));
                    {
                        // Ring i is inset by i pixels on every side; with Width 3, rings are drawn
                        // at insets 0, 1 and 2.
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
                    var pen = new PlotPen(new PlotSolidColorBrush(PlotColor.White), GetPenWidth(graphics));
                    {
                        for (var i = 0; i < Width; i++)
                        {
                            DrawRect(graphics, pen, RectangleRegion.Left + i, RectangleRegion.Top + i, RectangleRegion.Right - i,
                                RectangleRegion.Bottom - i);
                        }
                    }

                    var dotPen = new PlotPen(new PlotSolidColorBrush(_color), GetPenWidth(graphics));
                    {
                        dotPen.DashStyle = PlotDashStyle.Dot;
                        // Only the innermost ring is dotted. With Width 0 this is i = -1, a ring
                        // one pixel outside the region.
                        var i = Width - 1;
                        DrawRect(graphics, dotPen, RectangleRegion.Left + i, RectangleRegion.Top + i, RectangleRegion.Right - i, RectangleRegion.Bottom - i);
                    }
                }
            }

            if (_contents != null)
            {
                // First fill the background with the gradient fill if necessary
                if (_contents.BackgroundGradientFill)
                {
                    // Erasing first puts the gradient background under the contents rather than
                    // over them.
                    _contents.Erase(graphics);
                }

                // Then draw the silly thing
                _contents.Draw(graphics);
            }
        }

        private static void DrawRect(IPlotRender graphics, PlotPen pen, int xLeft, int yTop, int xRight, int yBottom)
        {
            // Rings that have shrunk to nothing are skipped. For a region 10 wide with Width 6,
            // ring 5 has left 5 and right 5 and is not drawn.
            if (xLeft < xRight && yTop < yBottom)
            {
                graphics.DrawLine(pen, new PlotPoint(xLeft, yTop), new PlotPoint(xRight, yTop));
                graphics.DrawLine(pen, new PlotPoint(xRight, yTop), new PlotPoint(xRight, yBottom));
                graphics.DrawLine(pen, new PlotPoint(xRight, yBottom), new PlotPoint(xLeft, yBottom));
                graphics.DrawLine(pen, new PlotPoint(xLeft, yBottom), new PlotPoint(xLeft, yTop));
            }
        }
    }
}
