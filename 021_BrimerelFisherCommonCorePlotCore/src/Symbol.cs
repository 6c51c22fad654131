/*
 * Draws one plot marker of a chosen shape centred on a pixel, and tests whether a point falls on
 * it. The public Draw turns a PlotPen into a render pen, disposes it afterwards and passes it to
 * the internal Draw. That method drops the outline or the fill when the pen or brush is null,
 * builds a bounding box of half the Diameter around the centre, and dispatches on Shape to one
 * private helper. Circle sizes itself from Diameter, while Ellipse and SymbolX use the two radii
 * and ignore the box. HitTest uses an ellipse test for Ellipse and a square test for every other
 * shape.
 */
using System;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    public class Symbol : PlotSymbol, ISymbol, ICloneable
    {
        //region Constructor

        public Symbol(SymbolType symbol)
        {
            // By default the outline is on and the diameter is 5; FillSymbol stays false until
            // set, so a new symbol draws outline only.
            DrawOutline = true;
            Diameter = 5;

            _symbolType = symbol;
        }

        //region Properties

        public bool FillSymbol { get; set; }

        public PlotColor FillColor { get; set; }

        public bool DrawOutline { get; set; }

        public PlotColor SymbolColor { get; set; }

        public int Diameter { get; set; }

        /// <summary>
        /// A negative stored value means the radius is derived from Diameter. The first read caches
        /// Diameter / 2f, so 5 gives 2.5. After that read, changing Diameter no longer affects the
        /// radius unless a negative value is assigned again.
        /// </summary>
        public double HorizontalRadius
        {
            get
            {
                if (_horizontalRadius < 0)
                {
                    _horizontalRadius = Diameter / 2f;
                }
                return _horizontalRadius;
            }
            set { _horizontalRadius = value; }
        }

        /// <summary>
        /// Follows the same lazy rule as HorizontalRadius. Only Ellipse, SymbolX and the ellipse
        /// hit test read the radii.
        /// </summary>
        public double VerticalRadius
        {
            get
            {
                if (_verticalRadius < 0)
                {
                    _verticalRadius = Diameter / 2f;
                }
                return _verticalRadius;
            }
            set { _verticalRadius = value; }
        }

        public SymbolType Shape
        {
            get { return _symbolType; }
            set { _symbolType = value; }
        }

        //region Nested Types

        public enum SymbolType
        {
            Asterisk,
            Box,
            Caret,
            Circle,
            RightArrow,
            LeftArrow,
            Cross,
            Diamond,
            SymbolX,
            Hash,
            Triangle,
            Line,
            VerticalLine,
            Ellipse,
            TriangleDown,
            /// <summary>
            /// No case in Draw handles None, so a None symbol draws nothing, but HitTest still
            /// tests its square.
            /// </summary>
            None
        }

        //region Methods

        public void Draw(IPlotRender context, PlotPen pen, PlotBrush brush, int x, int y)
        {
            // The render pen is created for this call only and disposed as soon as the internal
            // Draw returns.
            using (var rpen = context.CreatePen(pen))
            {
                Draw(context, rpen, brush, x, y);
            }
        }

        /// <summary>
        /// x and y are the centre of the symbol, and a null context makes the call draw nothing.
        /// </summary>
        internal override void Draw(IPlotRender context, IRenderPen pen, PlotBrush brush, int x, int y)
        {
            if (context == null)
            {
                return;
            }

            var drawOutline = DrawOutline;
            // A missing pen turns off only the outline, so the brush may still fill.
            if (pen == null)
            {
                drawOutline = false;
            }

            var fillShape = FillSymbol;
            if (brush == null)
            {
                fillShape = false;
            }

            // This is an integer half: Diameter 5 gives 2, so with centre (10, 10) the box runs
            // from 8 to 12 on both axes. A Diameter of 6 gives 7 to 13.
            var half = Diameter / 2;

            IBox limits = new BoundingBox
            {
                Left = x - half,
                Top = y - half,
                Right = x + half,
                Bottom = y + half
            };

            // Each helper receives only the centre coordinates it needs alongside the box.
            switch (_symbolType)
            {
                case SymbolType.Asterisk:
                    DrawAsterix(context, pen, brush, x, y, drawOutline, fillShape, limits);
                    break;

                case SymbolType.RightArrow:
                    DrawRightArrow(context, pen, brush, y, drawOutline, fillShape, limits);
                    break;

                case SymbolType.LeftArrow:
                    DrawLeftArrow(context, pen, brush, y, drawOutline, fillShape, limits);
                    break;

                case SymbolType.Box:
                    DrawBox(context, pen, brush, drawOutline, fillShape, limits);
                    break;

                case SymbolType.Caret:
                    DrawCaret(context, pen, brush, x, y, drawOutline, fillShape, limits);
                    break;

                case SymbolType.Circle:
                    DrawCircle(context, pen, brush, x, y, drawOutline, fillShape);
                    break;

                case SymbolType.Cross:
                    DrawCross(context, pen, brush, x, y, drawOutline, fillShape, limits);
                    break;

                case SymbolType.Diamond:
                    DrawDiamond(context, pen, brush, x, y, drawOutline, fillShape, limits);
                    break;

                case SymbolType.SymbolX:
                    DrawSymbolX(context, pen, brush, x, y, drawOutline, fillShape);
                    break;

                case SymbolType.Hash:
                    DrawHash(context, pen, brush, x, y, drawOutline, fillShape, limits);
                    break;

                case SymbolType.Triangle:
                    DrawTriangle(context, pen, brush, x, drawOutline, fillShape, limits);
                    break;

                case SymbolType.Line:
                    DrawLine(context, pen, brush, y, drawOutline, fillShape, limits);
                    break;

                case SymbolType.VerticalLine:
                    DrawVerticalLine(context, pen, brush, x, drawOutline, fillShape, limits);
                    break;

                case SymbolType.Ellipse:
                    DrawEllipse(context, pen, brush, x, y, drawOutline, fillShape);
                    break;

                case SymbolType.TriangleDown:
                    DrawTriangleDown(context, pen, brush, x, drawOutline, fillShape, limits);
                    break;
            }
        }

        private static void DrawTriangleDown(IPlotRender context, IRenderPen pen, PlotBrush brush, int x, bool drawOutline, bool fillShape, IBox limits)
        {
            // The points run top-left, bottom-centre, top-right and back to the start so the
            // figure closes. The null brush or pen passed below suppresses that part of the
            // drawing.
            PlotPoint[] list =
            {
                new PlotPoint(limits.Left, limits.Top),
                new PlotPoint(x, limits.Bottom),
                new PlotPoint(limits.Right, limits.Top),
                new PlotPoint(limits.Left, limits.Top)
            };
            context.DrawFastFigure(fillShape ? brush : null, drawOutline ? pen : null, list, list.Length);
        }

        private static void DrawVerticalLine(IPlotRender context, IRenderPen pen, PlotBrush brush, int x, bool drawOutline, bool fillShape, IBox limits)
        {
            // Width and height add 1 so the rectangle covers both edge pixels; Left 8 and Right 12
            // give a width of 5.
            var rect = new PlotRectangle(limits.Left, limits.Top, limits.Right + 1 - limits.Left, limits.Bottom + 1 - limits.Top);
            if (fillShape)
            {
                context.DrawRectangle(brush, pen, rect);
            }
            if (drawOutline)
            {
                // The outline is a single vertical stroke through the centre, from the top edge to
                // the bottom edge.
                context.DrawLine(pen, new PlotPoint(x, limits.Top), new PlotPoint(x, limits.Bottom));
            }
        }

        private static void DrawLine(IPlotRender context, IRenderPen pen, PlotBrush brush, int y, bool drawOutline, bool fillShape, IBox limits)
        {
            if (fillShape)
            {
                // The fill rectangle reaches one unit above Top and one below Bottom, beyond the
                // bounding box.
                context.DrawRectangle(brush, pen, new PlotRectangle(new PlotPoint(limits.Left, limits.Top - 1), new PlotPoint(limits.Right, limits.Bottom + 1)));
            }
            if (drawOutline)
            {
                // The outline is a single horizontal stroke through the centre, from the left edge
                // to the right edge.
                context.DrawLine(pen, new PlotPoint(limits.Left, y), new PlotPoint(limits.Right, y));
            }
        }

        private static void DrawTriangle(IPlotRender context, IRenderPen pen, PlotBrush brush, int x, bool drawOutline, bool fillShape, IBox limits)
        {
            // The apex is at top-centre and the base lies along the bottom edge; repeating the
            // apex closes the outline.
            PlotPoint[] list =  {
                                    new PlotPoint(x, limits.Top),
                                    new PlotPoint(limits.Left, limits.Bottom),
                                    new PlotPoint(limits.Right, limits.Bottom),
                                    new PlotPoint(x, limits.Top)
                                };
            context.DrawFastFigure(fillShape ? brush : null, drawOutline ? pen : null, list, list.Length);
        }

        private static void DrawDiamond(IPlotRender context, IRenderPen pen, PlotBrush brush, int x, int y, bool drawOutline, bool fillShape, IBox limits)
        {
            // The four edge midpoints run clockwise from the top, and the top point is repeated to
            // close the figure.
            PlotPoint[] list =  {
                                    new PlotPoint(x, limits.Top),
                                    new PlotPoint(limits.Right, y),
                                    new PlotPoint(x, limits.Bottom),
                                    new PlotPoint(limits.Left, y),
                                    new PlotPoint(x, limits.Top)
                                };
            context.DrawFastFigure(fillShape ? brush : null, drawOutline ? pen : null, list, list.Length);
        }

        private static void DrawCross(IPlotRender context, IRenderPen pen, PlotBrush brush, int x, int y, bool drawOutline, bool fillShape, IBox limits)
        {
            if (fillShape)
            {
                context.DrawRectangle(brush, pen, new PlotRectangle(new PlotPoint(limits.Left, limits.Top - 1), new PlotPoint(limits.Right, limits.Bottom + 1)));
            }
            if (drawOutline)
            {
                // Both strokes end one unit past the right and bottom edges, so the cross spans
                // Left to Right + 1 and Top to Bottom + 1.
                context.DrawLine(pen, new PlotPoint(limits.Left, y), new PlotPoint(limits.Right + 1, y));
                context.DrawLine(pen, new PlotPoint(x, limits.Top), new PlotPoint(x, limits.Bottom + 1));
            }
        }

        private static void DrawCaret(IPlotRender context, IRenderPen pen, PlotBrush brush, int x, int y, bool drawOutline, bool fillShape, IBox limits)
        {
            if (fillShape)
            {
                context.DrawRectangle(brush, pen, new PlotRectangle(limits.Left, limits.Top, limits.Right + 1 - limits.Left, limits.Bottom + 1 - limits.Top));
            }
            if (drawOutline)
            {
                // Two strokes run from left-middle up to top-centre and down to right-middle,
                // forming an upward chevron.
                context.DrawLine(pen, new PlotPoint(limits.Left, y), new PlotPoint(x, limits.Top));
                context.DrawLine(pen, new PlotPoint(x, limits.Top), new PlotPoint(limits.Right, y));
            }
        }

        private static void DrawBox(IPlotRender context, IRenderPen pen, PlotBrush brush, bool drawOutline, bool fillShape, IBox limits)
        {
            var rect = new PlotRectangle(limits.Left, limits.Top, limits.Right + 1 - limits.Left, limits.Bottom + 1 - limits.Top);
            if (fillShape)
            {
                context.DrawRectangle(brush, pen, rect);
            }

            if (drawOutline)
            {
                // The outline is drawn with no brush after the fill, so it lies over the filled
                // rectangle.
                context.DrawRectangle(null, pen, rect);
            }
        }

        private void DrawEllipse(IPlotRender context, IRenderPen pen, PlotBrush brush, int x, int y, bool drawOutline, bool fillShape)
        {
            if (fillShape)
            {
                // Width and height are twice each radius. When filled, the outline comes from the
                // pen passed with the fill, so the separate outline call below is skipped.
                context.DrawEllipse(brush, pen, new PlotPoint(x, y), HorizontalRadius * 2, VerticalRadius * 2);
            }
            if (drawOutline && !fillShape)
            {
                context.DrawEllipse(null, pen, new PlotPoint(x, y), HorizontalRadius * 2, VerticalRadius * 2);
            }
        }

        private void DrawHash(IPlotRender context, IRenderPen pen, PlotBrush brush, int x, int y, bool drawOutline, bool fillShape, IBox limits)
        {
            if (fillShape)
            {
                context.DrawRectangle(brush, pen, new PlotRectangle(new PlotPoint(limits.Left, limits.Top - 1), new PlotPoint(limits.Right, limits.Bottom + 1)));
            }
            if (drawOutline)
            {
                // Two vertical strokes sit a quarter Diameter either side of x, and two horizontal
                // ones a quarter either side of y, all by integer division. Diameter 8 at (10, 10)
                // gives verticals at x 8 and 12 from y 14 to 5, and horizontals at y 12 and 8 from
                // x 6 to 15.
                context.DrawLine(pen, new PlotPoint(x - Diameter / 4, y + Diameter / 2), new PlotPoint(x - Diameter / 4, y - Diameter / 2 - 1));
                context.DrawLine(pen, new PlotPoint(x + Diameter / 4, y + Diameter / 2), new PlotPoint(x + Diameter / 4, y - Diameter / 2 - 1));
                context.DrawLine(pen, new PlotPoint(x - Diameter / 2, y + Diameter / 4), new PlotPoint(x + Diameter / 2 + 1, y + Diameter / 4));
                context.DrawLine(pen, new PlotPoint(x - Diameter / 2, y - Diameter / 4), new PlotPoint(x + Diameter / 2 + 1, y - Diameter / 4));
            }
        }

        private void DrawSymbolX(IPlotRender context, IRenderPen pen, PlotBrush brush, int x, int y, bool drawOutline, bool fillShape)
        {
            // This shape uses the radii, not Diameter. With radii 4 and 6 the X spans 8 wide and
            // 12 tall whatever Diameter is.
            var top = y - VerticalRadius;
            var bottom = y + VerticalRadius;
            var left = x - HorizontalRadius;
            var right = x + HorizontalRadius;

            if (fillShape)
            {
                context.DrawRectangle(brush, pen, new PlotRectangle(new PlotPoint(left, top), new PlotPoint(right, bottom)));
            }
            if (drawOutline)
            {
                context.DrawLine(pen, new PlotPoint(left, bottom), new PlotPoint(right, top));
                context.DrawLine(pen, new PlotPoint(left, top), new PlotPoint(right, bottom));
            }
        }

        private void DrawCircle(IPlotRender context, IRenderPen pen, PlotBrush brush, int x, int y, bool drawOutline, bool fillShape)
        {
            if (fillShape)
            {
                // Diameter is passed as both width and height. Fill and outline are exclusive
                // branches, and the filled call carries the pen.
                context.DrawEllipse(brush, pen, new PlotPoint(x, y), Diameter, Diameter);
            }
            else if (drawOutline)
            {
                context.DrawEllipse(null, pen, new PlotPoint(x, y), Diameter, Diameter);
            }
        }

        private void DrawLeftArrow(IPlotRender context, IRenderPen pen, PlotBrush brush, int y, bool drawOutline, bool fillShape, IBox limits)
        {
            // The head half-height is a third of Diameter by integer division. Diameter 5 gives 1,
            // so the base runs from y - 1 to y + 1 on the right edge and the tip sits at
            // left-middle.
            int lineDelta = Diameter / 3;
            int top = y - lineDelta;
            int bottom = y + lineDelta;

            PlotPoint[] list =  {
                                    new PlotPoint(limits.Right, top),
                                    new PlotPoint(limits.Left, y),
                                    new PlotPoint(limits.Right, bottom),
                                    new PlotPoint(limits.Right, top),
                                };
            context.DrawFastFigure(fillShape ? brush : null, drawOutline ? pen : null, list, list.Length);
        }

        private void DrawRightArrow(IPlotRender context, IRenderPen pen, PlotBrush brush, int y, bool drawOutline, bool fillShape, IBox limits)
        {
            // This mirrors the left arrow: the base is on the left edge and the tip is at
            // right-middle.
            int lineDelta = Diameter / 3;
            int top = y - lineDelta;
            int bottom = y + lineDelta;

            PlotPoint[] list =  {
                                    new PlotPoint(limits.Left, top),
                                    new PlotPoint(limits.Right, y),
                                    new PlotPoint(limits.Left, bottom),
                                    new PlotPoint(limits.Left, top),
                                };
            context.DrawFastFigure(fillShape ? brush : null, drawOutline ? pen : null, list, list.Length);
        }

        private void DrawAsterix(IPlotRender context, IRenderPen pen, PlotBrush brush, int x, int y, bool drawOutline, bool fillShape, IBox limits)
        {
            if (fillShape)
            {
                context.DrawRectangle(brush, pen, new PlotRectangle(limits.Left, limits.Top, limits.Right + 1 - limits.Left, limits.Bottom + 1 - limits.Top));
            }
            if (drawOutline)
            {
                // A full-width horizontal stroke is joined by two diagonals whose half-length is
                // Diameter / 3. Diameter 5 gives 1, so the diagonals are much shorter than the
                // bar.
                context.DrawLine(pen, new PlotPoint(limits.Left, y), new PlotPoint(limits.Right, y));
                int lineDelta = Diameter / 3;
                context.DrawLine(pen, new PlotPoint(x - lineDelta, y + lineDelta), new PlotPoint(x + lineDelta, y - lineDelta));
                context.DrawLine(pen, new PlotPoint(x - lineDelta, y - lineDelta), new PlotPoint(x + lineDelta, y + lineDelta));
            }
        }

        public bool HitTest(PlotPoint point, int centerX, int centerY)
        {
            // Only Ellipse gets the exact ellipse test; every other shape, including Circle and
            // None, is tested against its square.
            if (Shape != SymbolType.Ellipse)
            {
                return HitTestSquare(point, centerX, centerY);
            }

            return HitTestEllipse(point, centerX, centerY);
        }

        private bool HitTestSquare(PlotPoint point, int centerX, int centerY)
        {
            var x = centerX - Diameter / 2;
            var y = centerY - Diameter / 2;

            // The square starts Diameter / 2 left of and above the centre and is Diameter + 1
            // wide. Diameter 5 at (10, 10) gives origin (8, 8) and size 6.
            var rect = new PlotRectangle(x, y, Diameter + 1, Diameter + 1);
            return rect.Contains(point);
        }

        private bool HitTestEllipse(PlotPoint point, int centerX, int centerY)
        {
            // The bounding rectangle, with the radii truncated to whole units, rejects far points
            // before the exact test runs.
            var x = centerX - (int)HorizontalRadius;
            var y = centerY - (int)VerticalRadius;
            var xe = x + (2 * (int)HorizontalRadius);
            var ye = y + (2 * (int)VerticalRadius);

            var rectRange = new PlotRectangle(x, y, xe - x, ye - y);
            if (rectRange.Contains(point))
            {
                double rx = HorizontalRadius;
                double ry = VerticalRadius;
                // Offsets from the centre are truncated to ints, and the point is inside when
                // (xc/rx)² + (yc/ry)² is strictly below 1. With radii 4 and 6, offset (2, 3) gives
                // 0.25 + 0.25 = 0.5, a hit; a point exactly on the boundary is a miss.
                var xc = (int)(point.X - centerX);
                var yc = (int)(point.Y - centerY);

                if ((((xc * xc) / (rx * rx)) + ((yc * yc) / (ry * ry))) < 1)
                {
                    return true;
                }
            }

            return false;
        }

        public object Clone()
        {
            // MemberwiseClone makes a shallow copy that includes the stored radius values, or
            // their -1 markers if the radii have not been read yet.
            return MemberwiseClone();
        }

        //region Fields

        private SymbolType _symbolType;
        /// <summary>
        /// -1 marks a radius that has not been set or derived yet, which the radius getters replace
        /// with Diameter / 2f on first read.
        /// </summary>
        private double _horizontalRadius = -1;
        private double _verticalRadius = -1;
    }
}
