/*
 * Turns plotting calls into the text of a standalone HTML page whose inline script replays them on
 * a 2D canvas. The constructor writes the page head and context setup into the caller's
 * StringBuilder, each draw call appends script statements, and Dispose appends the closing tags,
 * so the page is complete only after disposal. Small JavaScript helpers for paths, tiles, ellipses
 * and rotated text are written into the script once, at first use, guarded by per-helper flags. A
 * ContextData cache records the fill colour, stroke, font, alignment, baseline and dash pattern
 * last written, so unchanged settings are not written again. Clip push and pop save and restore
 * that cache on a stack, in step with the canvas save and restore.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using BrimerelFisher.CommonCore.PlotCore;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;


namespace BrimerelFisher.CommonCore.PlotCore.Renderers
{
    /// <summary>
    /// Beyond the page builder, the emitted-helper flags, an image counter and the context cache,
    /// the renderer keeps no drawing state. Every public draw method writes straight into the
    /// shared StringBuilder in call order, so the script replays calls in exactly the order they
    /// were made.
    /// </summary>
    public class HtmlCanvasRender : IPlotRender, ITileRender, IDisposable
    {
        /// <summary>
        /// Always false here: the renderer reports that no WPF-specific adjustments apply to its
        /// output.
        /// </summary>
        public bool ApplyWpfRenderFixes
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a canvas linear gradient whose end points depend on the mode, then fills the
        /// rectangle with it. The canvas fill style is left set to that gradient. The script
        /// variable grd is declared again on each call, which var allows.
        /// </summary>
        public void DrawGradientRectangle(PlotColor startColor, PlotColor endColor, PlotLinearGradientMode gradientMode, PlotRectangle rectangle)
        {
            _page.Append("var grd=c.createLinearGradient(");
            // Horizontal runs along the top edge from left to right, Vertical runs down the left
            // edge, and Diagonal runs from top-left to bottom-right. Any other mode falls back to
            // a fixed span from 0,0 to 1,1.
            switch (gradientMode)
            {
                case PlotLinearGradientMode.Horizontal: _page.Append(PixelString(rectangle.Left) + ',' + PixelString(rectangle.Top) + ','
                    + PixelString(rectangle.Right) + ',' + PixelString(rectangle.Top)); break;
                case PlotLinearGradientMode.Vertical: _page.Append(PixelString(rectangle.Left) + ',' + PixelString(rectangle.Top) + ','
                    + PixelString(rectangle.Left) + ',' + PixelString(rectangle.Bottom)); break;
                case PlotLinearGradientMode.Diagonal: _page.Append(PixelString(rectangle.Left) + ',' + PixelString(rectangle.Top) + ','
                    + PixelString(rectangle.Right) + ',' + PixelString(rectangle.Bottom)); break;
                default: _page.Append("0,0,1,1"); break;
            }
            _page.Append(");");
            // Stop 0 holds the start colour and stop 1 the end colour, so the colour changes
            // across the whole span between the two end points.
            _page.Append("grd.addColorStop(0,\"" + ConvertColor(startColor) + "\");");
            _page.Append("grd.addColorStop(1,\"" + ConvertColor(endColor) + "\");");
            // The cached fill colour is marked unknown because the canvas fill style is now the
            // gradient.
            _currentConext.FillColorSaved = false;
            _page.AppendLine("c.fillStyle=grd;");
            _page.AppendLine("c.fillRect(" + ConvertRectangle(rectangle) + ");");
        }

        /// <summary>
        /// Opaque colours become six-digit hex such as #FF8000. Any other alpha becomes an rgba()
        /// string with alpha scaled to 0..1 at three decimals, so alpha 128 gives 0.502. The
        /// invariant culture keeps the decimal separator a period, as CSS colour parsing expects.
        /// </summary>
        private static string ConvertColor(PlotColor color)
        {
            if (color.A == 255)
            {
                return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
            }
            return "rgba(" + color.R.ToString() + "," + color.G.ToString() + "," + color.B.ToString() + "," + (color.A / 255.0).ToString("F3", CultureInfo.InvariantCulture) + ")";
        }

        /// <summary>
        /// Gives gradient pens a fixed 0..100 box for their end points, because line and rectangle
        /// calls have no bounds to pass. A null pen emits nothing.
        /// </summary>
        private void ConvertPen(IPlotPen pen)
        {
            if (pen != null)
            {
                ConvertPen(pen, new Rectangle(0, 0, 100, 100));
            }
        }

        /// <summary>
        /// Solid pens go through UpdateStroke, which caches colour, width and dash. Gradient pens
        /// emit a fresh gradient as the stroke style, and their width and dash are not updated
        /// here. A null pen, or a pen with no brush, emits nothing and leaves the previous stroke
        /// style in force.
        /// </summary>
        private void ConvertPen(IPlotPen pen, Rectangle rectangle)
        {
            if (pen == null)
            {
                return;
            }
            PlotBrush penBrush = pen.Brush;
            if (penBrush == null)
            {
                return;
            }
            if (penBrush is PlotSolidColorBrush solidBrush)
            {
                UpdateStroke(solidBrush, pen);
                return;
            }
            if (penBrush is PlotLinearGradientBrush gradientBrush)
            {
                // Rectangle coordinates are integers, so the midpoint uses integer division: Top 0
                // and Bottom 101 give 50.
                double middle = (rectangle.Top + rectangle.Bottom) / 2;
                PlotPoint first = new PlotPoint(rectangle.Left, middle);
                PlotPoint second = new PlotPoint(rectangle.Right, middle);
                // Angle 0, or any angle not listed, runs the gradient left to right. 180 reverses
                // it, 90 runs top to bottom and 270 runs bottom to top.
                int angle = gradientBrush.Angle;
                if (angle == 180)
                {
                    var t = first;
                    first = second;
                    second = t;
                }
                else if (angle == 90)
                {
                    var mid = (rectangle.Left + rectangle.Right) / 2;
                    first = new PlotPoint(mid, rectangle.Top);
                    second = new PlotPoint(mid, rectangle.Bottom);
                }
                else if (angle == 270)
                {
                    var mid = (rectangle.Left + rectangle.Right) / 2;
                    second = new PlotPoint(mid, rectangle.Top);
                    first = new PlotPoint(mid, rectangle.Bottom);
                }

                // A new script variable is declared for each gradient; var permits declaring grad
                // again on later calls.
                _page.Append("var grad=c.createLinearGradient(");
                _page.Append(PixelString(first.X) + ',' + PixelString(first.Y) + ','
                    + PixelString(second.X) + ',' + PixelString(second.Y));
                _page.AppendLine(");");
                _page.Append("grad.addColorStop(0,\"" + ConvertColor(gradientBrush.Color) + "\");");
                _page.Append("grad.addColorStop(1,\"" + ConvertColor(gradientBrush.GradientColor) + "\");");
                _page.AppendLine("c.strokeStyle=grad;");
                // Recording transparent black as the stroke colour marks it as known but unequal
                // to other solid colours. As a result, the next solid pen of any other colour
                // writes strokeStyle again, replacing the gradient.
                _currentConext.StrokeColor = PlotColor.FromArgb(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// The caller's StringBuilder. The renderer only appends to it, so one builder holds the
        /// whole page from head to closing tags.
        /// </summary>
        private StringBuilder _page;
        /// <summary>
        /// Each flag below records that one JavaScript helper has already been written into the
        /// script, so later calls only emit a call to it. The flags are never reset, which ties one
        /// renderer instance to one page.
        /// </summary>
        private bool _pathFillerEmitted;
        private bool _pathStrokerEmitted;
        private bool _drawLinesEmitted;
        private bool _drawFigureEmitted;
        private bool _outlineEllipseEmitted;
        private bool _fillEllipseEmitted;
        private bool _fillStrokeEmitted;
        private bool _fillStyleEmitted;
        private bool _tileStartFillerEmitted;
        private bool _fillTileStartStrokeEmitted;
        private bool _tileNextFillerEmitted;
        private bool _fillTileNextStrokeEmitted;
        private bool _rotateTextEmitted;
        private bool _dashProtectEmitted;
        private bool _ellipseEmitted;
        private bool _tileNextStrokeEmitted;
        private bool _strokeFirstTileEmitted;
        /// <summary>
        /// Numbers each embedded image, so that its script variable name is unique within the page.
        /// </summary>
        private int _imageCount;
        /// <summary>
        /// Holds cache snapshots taken by PushState, each restored by PopState, so pushes and pops
        /// must stay balanced.
        /// </summary>
        private Stack<ContextData> _contextStack = new Stack<ContextData>();
        /// <summary>
        /// The cached record of what has been written to the canvas context. Update and Convert
        /// methods compare against it and emit only on a change, or when a value is not yet known.
        /// </summary>
        private ContextData _currentConext = new ContextData();
        private const double CharWidthScaleEst = 1.4; // scales Font to WPF's slightly larger font
        /// <summary>
        /// A 12-point font thus gives an estimated line height of 18.
        /// </summary>
        private const double PointToLineHeight = 1.5; // scales Font.Size to line height

        /// <summary>
        /// Defines a do-nothing setLineDash on contexts that lack one, so the dash updates written
        /// later by UpdateStroke do not raise a script error.
        /// </summary>
        private void EmitDashProtect()
        {
            _dashProtectEmitted = true;
            _page.AppendLine("if (!c.setLineDash){ c.setLineDash=function(){}}");
        }

        /// <summary>
        /// Only solid brushes change the fill state here. For any other brush type nothing is
        /// emitted and the current fill style stays as it was.
        /// </summary>
        private void ConvertBrush(PlotBrush brush, Rectangle rectangle)
        {
            switch (brush)
            {
                case PlotSolidColorBrush solidBrush:
                    UpdateFillColor(solidBrush.Color);
                    return;
            }
        }

        /// <summary>
        /// Writes a textAlign assignment only when the alignment is unknown or differs from the
        /// cached one. The cache is updated before the write.
        /// </summary>
        private void UpdateAlignment(PlotTextAlignment alignment)
        {
            if (!_currentConext.AlignmentSaved || alignment != _currentConext.TextAlignment)
            {
                _currentConext.TextAlignment = alignment;
                ConvertAlignment(alignment);
            }
        }

        /// <summary>
        /// Writes the colour through the fs helper, defining fs on first use. A colour that is
        /// already known and unchanged emits nothing.
        /// </summary>
        private void UpdateFillColor(PlotColor plotColor)
        {
            if (!_currentConext.FillColorSaved || plotColor != _currentConext.FillColor)
            {
                _currentConext.FillColor = plotColor;
                if (!_fillStyleEmitted)
                {
                    EmitFillStyle();
                }

                _page.Append("fs(\"" + ConvertColor(plotColor) + "\");");
            }
        }

        private void EmitFillStyle()
        {
            _fillStyleEmitted = true;
            // all changes go through this so we can ignore repeated calls
            _page.AppendLine("function fs(s){c.fillStyle=s;}");
        }


        /// <summary>
        /// Called with no pen, as when a brush colour is used for the stroke, the dash style is
        /// null and the width falls back to 1. Colour, width and dash are each compared with the
        /// cache and written separately, so changing one does not rewrite the others.
        /// </summary>
        private void UpdateStroke(PlotSolidColorBrush solidBrush, IPlotPen pen = null)
        {
            PlotDashStyle dashStyle = null;
            double penWidth = 0;
            if (pen != null)
            {
                dashStyle = pen.DashStyle;
                penWidth = pen.Width;
            }

            // A zero width, including the no-pen case, becomes 1, so lineWidth is never set to
            // zero.
            if (penWidth == 0.0)
            {
                penWidth = 1;
            }

            var plotColor = solidBrush.Color;
            if (!_currentConext.StrokeColorSaved || plotColor != _currentConext.StrokeColor)
            {
                _currentConext.StrokeColor = plotColor;
                _page.AppendLine("c.strokeStyle=\"" + ConvertColor(plotColor) + "\";");
            }

            if (!_currentConext.PenWidthSaved || penWidth != _currentConext.PenWidth)
            {
                _currentConext.PenWidth = penWidth;
                // The width is written as a quoted string; the canvas converts it to a number on
                // assignment.
                _page.AppendLine("c.lineWidth=\"" + PixelString(penWidth) + "\";");
            }

            string dashString = string.Empty;
            // The setLineDash guard is written before the first dash update, so it appears ahead
            // of every setLineDash call in the script.
            if (!_dashProtectEmitted)
            {
                EmitDashProtect();
            }

            // Dash lengths are joined with commas, and lengths at even positions get 2 added, so
            // dashes {4, 2} become "6,2".
            if (dashStyle != null)
            {
                var dashes = dashStyle.Dashes;
                var length = dashes.Length;
                StringBuilder dashBuilder = new StringBuilder(50);
                for (int i = 0; i < length; i++)
                {
                    if (i > 0)
                    {
                        dashBuilder.Append(",");
                    }

                    var dash = dashes[i];
                    if (0 == (i & 1)) // even numbers must be bumped up to avoid brackets being shown
                    {
                        dash += 2;
                    }

                    dashBuilder.Append(PixelString(dash));
                }

                dashString = dashBuilder.ToString();
            }

            // A null dash style yields an empty string, so switching from dashed to solid writes
            // setLineDash([]) to clear the pattern. The cache starts empty, so a solid pen on a
            // fresh context writes nothing here.
            if (dashString != _currentConext.DashString)
            {
                _currentConext.DashString = dashString;
                _page.Append("c.setLineDash([");
                _page.Append(dashString);
                _page.AppendLine("]);");
            }
        }

        /// <summary>
        /// Joins X, Y, Width and Height with commas as the x, y, w, h arguments for fillRect,
        /// strokeRect or rect, using each value's default string form.
        /// </summary>
        private string ConvertRectangle(PlotRectangle rectangle)
        {
            return rectangle.X + "," + rectangle.Y + "," + rectangle.Width + "," + rectangle.Height;
        }

        /// <summary>
        /// Keeps fractional positions, written with three decimals in the invariant culture, for
        /// example 1.500,2.250,10.000,4.000.
        /// </summary>
        private string ConvertRectangle(PlotRectangleExact rectangle)
        {
            return rectangle.X.ToString("F3", CultureInfo.InvariantCulture) + "," + rectangle.Y.ToString("F3", CultureInfo.InvariantCulture) + ","
                   + rectangle.Width.ToString("F3", CultureInfo.InvariantCulture) + "," + rectangle.Height.ToString("F3", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets the fill colour through the cache, then fills the rectangle. The stroke state is
        /// untouched.
        /// </summary>
        public void DrawFilledRectangle(PlotColor fillColor, PlotRectangle rectangle)
        {
            UpdateFillColor(fillColor);
            _page.Append("c.fillRect(");
            _page.Append(ConvertRectangle(rectangle));
            _page.AppendLine(");");
        }

        /// <summary>
        /// Angle and format do not change the result: the size is the same estimate used for
        /// unrotated text.
        /// </summary>
        public PlotSize MeasureRotatedString(string text, PlotFont font, float angle, PlotStringFormat format)
        {
            return EstimatedStringSize(text, font);
        }

        /// <summary>
        /// Estimates size from the font size alone. A single capital letter is one font size wide.
        /// Otherwise underscores and hashes count a full font size and every other character counts
        /// the font size divided by 1.4. For "a_b" at size 14 the width is 2 × 14 / 1.4 + 14 = 34.
        /// Height is always 1.5 times the size, 21 here, and empty text gets width 0.
        /// </summary>
        private static PlotSize EstimatedStringSize(string text, PlotFont font)
        {
            if (text.Length == 1 && text[0] >= 'A' && text[0] <= 'Z')
            {
                return new PlotSize(text.Length * font.Size, font.Size * PointToLineHeight);
            }

            int carets = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (ch == '_' || ch == '#')
                {
                    carets++;
                }
            }
            return new PlotSize((text.Length - carets) * font.Size / CharWidthScaleEst + carets * font.Size, font.Size * PointToLineHeight);
        }

        /// <summary>
        /// Justify and any unlisted value are written as center, since canvas textAlign has no
        /// justify keyword.
        /// </summary>
        private void ConvertAlignment(PlotTextAlignment alignment)
        {
            switch (alignment)
            {
                case PlotTextAlignment.Left:
                    _page.AppendLine("c.textAlign=\"left\"; ");
                    break;
                case PlotTextAlignment.Right:
                    _page.AppendLine("c.textAlign=\"right\"; ");
                    break;
                case PlotTextAlignment.Center:
                    _page.AppendLine("c.textAlign=\"center\"; ");
                    break;
                case PlotTextAlignment.Justify:
                    _page.AppendLine("c.textAlign=\"center\"; ");
                    break;
                default:
                    _page.AppendLine("c.textAlign=\"center\"; ");
                    break;
            }
        }

        /// <summary>
        /// Fonts are cached by their Key, so two fonts with the same key produce one assignment.
        /// The pixel size is the point size times 1.3 at one decimal: size 10 gives "13.0px"
        /// followed by the escaped family name.
        /// </summary>
        private void ConvertFont(PlotFont font)
        {
            string key = font.Key;
            if (!_currentConext.FontSaved || key != _currentConext.Font)
            {
                _currentConext.Font = key;
                var size = font.Size * PointToCharSize;
                _page.AppendLine("c.font=\"" + size.ToString("F1", CultureInfo.InvariantCulture) + "px " + EscapeScriptString($"{font.Face.FontFamily}") + "\";");
            }
        }

        /// <summary>
        /// A null pen draws nothing. Otherwise the stroke is set from the pen and the drawL helper
        /// is defined if needed. The line is then passed as four numbers, which drawL turns into
        /// one moveTo/lineTo pair.
        /// </summary>
        public void DrawLine(IPlotPen pen, PlotPoint first, PlotPoint second)
        {
            if (pen != null)
            {
                ConvertPen(pen);
                if (!_drawLinesEmitted)
                {
                    EmitDrawLines();
                }
                _page.Append("drawL([");
                AddPoint( first);
                _page.Append(',');
                AddPoint(second);
                _page.AppendLine("]);");
            }
        }

        /// <summary>
        /// Appends x and y as a comma-separated pair in PixelString form, with no brackets or
        /// trailing comma; callers add the separators.
        /// </summary>
        private void AddPoint(double x, double y)
        {
            _page.Append(PixelString(x));
            _page.Append(',');
            _page.Append(PixelString(y));
        }

        private void AddPoint(PlotPoint point)
        {
            AddPoint(point.X, point.Y);
        }

        /// <summary>
        /// Passing the brush-present flag as alwaysFill means every figure is filled when a brush
        /// is given, whatever each figure's own IsFilled says.
        /// </summary>
        public void DrawPathGeometry(PlotBrush brush, IPlotPen pen, PlotPathGeometry path)
        {
            bool fill = brush != null;
            DrawPathGeometry(brush, pen, path, path.CalculateBounds(), fill);
        }

        /// <summary>
        /// The fill is emitted before the outline, so the outline is painted over it. The bounds
        /// matter only for gradient pens, whose end points are placed on them.
        /// </summary>
        private void DrawPathGeometry(PlotBrush brush, IPlotPen pen, PlotPathGeometry path, PlotRectangle rect, bool alwaysFill = false)
        {
            bool fill = false;
            bool stroke = false;
            Rectangle rectangle = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
            if (brush != null)
            {
                fill = true;
                FillPathGeometry(brush, path, rectangle, alwaysFill);
            }

            if (pen != null)
            {
                stroke = true;
                OutlinePathGeometry(pen, path, rectangle);
            }

            // With a solid brush and no pen, the edge is stroked in the brush colour at width 1
            // with no dash. c.stroke() acts on the canvas's current path, which after the fill
            // loop is the last figure emitted.
            if (fill && !stroke)
            {
                if (brush is PlotSolidColorBrush solidColorBrush)
                {
                    UpdateStroke(solidColorBrush);
                    Stroke();
                }
            }
        }

        /// <summary>
        /// Each figure is emitted as its own drawFigure call with fill off, so each one gets its
        /// own beginPath and stroke.
        /// </summary>
        private void OutlinePathGeometry(IPlotPen pen, PlotPathGeometry path, Rectangle rectangle)
        {
            ConvertPen(pen, rectangle);
            foreach (var plotPathFigure in path.Figures)
            {
                DrawFigure(plotPathFigure);
            }
        }

        /// <summary>
        /// Encodes the figure as a flat array of tagged entries for the drawFigure helper: tag 0
        /// with x,y; tag 1 with x,y; or tag 2 with a point count and that many x,y pairs. The start
        /// point always opens with tag 0. In the helper, tag 0 issues moveTo, tag 1 issues lineTo,
        /// and tag 2 issues lineTo through each listed point.
        /// </summary>
        private void DrawFigure(PlotPathFigure plotPathFigure, bool fill = false)
        {

            if (!_drawFigureEmitted)
            {
                EmitDrawFigure();
            }
            _page.Append("drawFigure(" + (fill ? "true,[" : "false,["));
            var segments = plotPathFigure.Segments;
            var length = segments.Count;
            _page.Append("0," + PixelString(plotPathFigure.StartPoint.X) + ','
                + PixelString(plotPathFigure.StartPoint.Y));

            for (int i = 0; i < length; i++)
            {
                _page.Append(',');
                var segment = segments[i];
                switch (segment)
                {
                    case PlotLineSegment lineSegment:
                        if (lineSegment.IsLine) // a command
                        {
                            _page.Append("1,");
                        }
                        else
                        {
                            _page.Append("0,"); // a continuation point, Lineto for javascript
                        }
                        AddPoint(lineSegment.PathPoint);
                        break;
                    // Bezier points are sent as straight lineTo steps, not curves. Any tag 2 entry
                    // makes drawFigure stroke the figure rather than fill it.
                    case PlotPolyBezierSegment bezierSegment:
                        var points = bezierSegment.Points;
                        if (points.Length == 0)
                        {
                            break;
                        }

                        _page.Append("2,");
                        _page.Append(points.Length);
                        _page.Append(',');
                        for (int j = 0; j < points.Length; j++)
                        {
                            if( j > 0)
                            {
                                _page.Append(',');
                            }
                            AddPoint(points[j]);
                        }
                        break;
                }
            }

            _page.AppendLine("]);");

        }

        /// <summary>
        /// Strokes the canvas's current path with the current stroke style; nothing else is
        /// written.
        /// </summary>
        private void Stroke()
        {
            _page.AppendLine("c.stroke();");
        }


        /// <summary>
        /// Rounds by adding 0.5 and truncating. When the value lies within 0.1 of that result it is
        /// written as an integer, otherwise with one decimal: 3.95 gives "4", 3.5 gives "3.5" and
        /// 7.04 gives "7". Truncation goes toward zero, so for -2 the rounded value is -1 and the
        /// output is "-2.0".
        /// </summary>
        private static string PixelString(double pixel)
        {
            int integer = (int)(pixel+ 0.5);
            if (Math.Abs(pixel - (int)(pixel + 0.5)) < 0.1) // integer
            {
                return integer.ToString(CultureInfo.InvariantCulture);
            }

            return pixel.ToString("F1", CultureInfo.InvariantCulture);
        }

        private static string EscapeScriptString(string text)
        {
            var builder = new StringBuilder(text.Length + 8);
            foreach (char ch in text)
            {
                switch (ch)
                {
                    case '\\': builder.Append("\\\\"); break;
                    case '"': builder.Append("\\\""); break;
                    case '\'': builder.Append("\\'"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '<': builder.Append("\\u003C"); break;
                    case '>': builder.Append("\\u003E"); break;
                    case '&': builder.Append("\\u0026"); break;
                    case '\u2028': builder.Append("\\u2028"); break;
                    case '\u2029': builder.Append("\\u2029"); break;
                    default:
                        if (ch < ' ')
                        {
                            builder.Append("\\u").Append(((int)ch).ToString("X4"));
                        }
                        else
                        {
                            builder.Append(ch);
                        }
                        break;
                }
            }

            return builder.ToString();
        }
        /// <summary>
        /// Sets the fill from the brush, then emits each figure with fill on when the figure is
        /// marked filled or alwaysFill is set.
        /// </summary>
        private void FillPathGeometry(PlotBrush brush, PlotPathGeometry path, Rectangle rectangle, bool alwaysFill = false)
        {
            ConvertBrush(brush, rectangle);

            foreach (var plotPathFigure in path.Figures)
            {
                DrawFigure(plotPathFigure, plotPathFigure.IsFilled | alwaysFill);
            }
        }


        /// <summary>
        /// Writes font, fill colour, baseline and alignment through their caches before drawing.
        /// Center line alignment maps to the middle baseline, Far to alphabetic, and anything else
        /// to top.
        /// </summary>
        public void DrawRotatedString(string text, PlotFont font, float angle, float x, float y, PlotBrush brush, PlotStringFormat format)
        {
            ConvertFont(font);
            ConvertBrush(brush);
            UpdateTextBaseline(ConvertBaseline(format.LineAlignment));


            // Escaping happens after the state updates and before the text is embedded in the
            // fillText or rt call.
            text = EscapeScriptString(text);

            UpdateAlignment(format.Alignment);

            // A non-zero angle goes through the rt helper. It saves the canvas, moves the origin
            // to x,y, rotates, draws at 0,0 and then restores. The angle is converted to radians,
            // so 90 degrees is written as 1.571.
            if (angle != 0)
            {
                if (!_rotateTextEmitted)
                {
                    EmitRotateText();
                }
                // The snapshot taken here is restored after the call, matching the save and
                // restore inside rt, so the cache and the canvas agree afterwards.
                PushState();

                _page.Append("rt(");
                var radians = angle * Math.PI / 180;
                _page.Append(radians.ToString("F3", CultureInfo.InvariantCulture));
                _page.Append(',');
                _page.Append(PixelString(x));
                _page.Append(',');
                _page.Append(PixelString(y));
                _page.Append(",\"");
                _page.Append(text);
                _page.AppendLine("\");");
                PopState();
            }
            else
            {
                // Whole-number coordinates are written as integers and others with three decimals,
                // so x 12 and y 7.5 give 12,7.500.
                if (x == (int)x)
                {
                    if (y == (int)y)
                    {
                        _page.AppendLine("c.fillText(\"" + text + "\"," + ((int)x) + "," + ((int)y) + ");");
                    }
                    else
                    {
                        _page.AppendLine("c.fillText(\"" + text + "\"," + ((int)x) + "," + y.ToString("F3", CultureInfo.InvariantCulture) + ");");
                    }
                }
                else
                {
                    if (y == (int)y)
                    {
                        _page.AppendLine("c.fillText(\"" + text + "\"," + x.ToString("F3", CultureInfo.InvariantCulture) + "," + ((int)y) + ");");
                    }
                    else
                    {
                        _page.AppendLine("c.fillText(\"" + text + "\"," + x.ToString("F3", CultureInfo.InvariantCulture) + "," + y.ToString("F3", CultureInfo.InvariantCulture) + ");");
                    }
                }
            }

            
        }

        /// <summary>
        /// Replaces the cache with the most recent snapshot. Popping an empty stack throws
        /// InvalidOperationException, so every pop needs an earlier push.
        /// </summary>
        private void PopState()
        {
            _currentConext = _contextStack.Pop();
        }

        /// <summary>
        /// Pushes a copy rather than the live object, so later assignments to the current cache
        /// leave the saved state as it was.
        /// </summary>
        private void PushState()
        {
            var old = _currentConext.Clone();
            _contextStack.Push(old);
        }

        private void EmitRotateText()
        {
            _rotateTextEmitted = true;
            _page.AppendLine("function rt(a,x,y,t){c.save();c.translate(x,y);c.rotate(a);c.fillText(t,0,0);c.restore();}");
        }

        private TextBaseline ConvertBaseline(PlotStringAlignment plotStringAlignment)
        {
            switch (plotStringAlignment)
            {
                case PlotStringAlignment.Center:
                    return TextBaseline.Middle;
                case PlotStringAlignment.Far:
                    return TextBaseline.Alphabetic;
                default:
                    return TextBaseline.Top;
            }
        }

        /// <summary>
        /// Pairs a cache snapshot with c.save(). Because c.restore() brings back the earlier fill,
        /// stroke, font and other settings, the cache must be rolled back with it. Otherwise later
        /// updates would skip writes the canvas needs.
        /// </summary>
        private void SaveState()
        {
            PushState();
            _page.AppendLine("c.save();");
        }

        private void RestoreState()
        {
            PopState();
            _page.AppendLine("c.restore();");
        }

        /// <summary>
        /// Starts a strip of tiles and needs at least two points. Styles are set first. Then either
        /// the fill helper runs (stroking too when a pen is given) or the stroke-only helper runs.
        /// Both store the polygon's last two points in the script variables nextX1..nextY2 as the
        /// edge shared with the next tile, so this call must come before DrawNextTile.
        /// </summary>
        public void DrawFirstTile(PlotSolidColorBrush brush, PlotPen pen, PlotPoint[] points)
        {
            var length = points.Length;

            if (length < 2)
            {
                return;
            }

            bool stroke = pen != null;
            bool fill = brush != null;

            if(fill)
            {
                ConvertBrush(brush);
            }

            if (stroke)
            {
                ConvertPen(pen);
            }


            if (fill)
            {
                FillFirstTile(points, length, stroke);
            } 

            if (stroke && !fill)
            {
                StrokeFirstTile(points, length);
            }
        }

        /// <summary>
        /// Adds one tile to the strip begun by DrawFirstTile. Exactly two points, the new far edge,
        /// are required; any other count draws nothing. The helper closes a quadrilateral from the
        /// stored edge to the new points, then stores the new points, reversed, as the next shared
        /// edge.
        /// </summary>
        public void DrawNextTile(PlotSolidColorBrush brush, PlotPen pen, PlotPoint[] points)
        {
            var length = points.Length;

            if (length != 2)
            {
                return;
            }

            bool stroke = pen != null;
            bool fill = brush != null;

            if (fill)
            {
                ConvertBrush(brush);
            }

            if (stroke)
            {
                ConvertPen(pen);
            }


            if (fill)
            {
                FillNextTile(points, length, stroke);
            }

            if (stroke && !fill)
            {
                StrokeNextTile(points, length);
            }
        }

        /// <summary>
        /// Draws a figure of 'validPoints' POLYGON
        /// </summary>
        /// <param name="brush"></param>
        /// <param name="pen"></param>
        /// <param name="points"></param>
        /// <param name="validPoints"></param>
        /// <returns></returns>
        public void DrawFastFigure(PlotBrush brush, IPlotPen pen, PlotPoint[] points, int validPoints
            , bool strokeAsBrush, bool closeFigure = false)
        {
            // Fewer than two valid points draws nothing, and only the first validPoints entries of
            // the array are read. When filled, the flP helper closes the path; a stroke-only path
            // drawn through strokePath stays open.
            if (validPoints < 2)
            {
                return;
            }

            bool stroke = pen != null;
            bool fill = brush != null;
            if (fill)
            {
                ConvertBrush(brush);
            }

            if (stroke)
            {
                ConvertPen(pen);
            }

            if (fill)
            {
                FillSimpleGraphicsPath(points, validPoints, stroke);
            }

            if (stroke && !fill)
            {
                DrawSimpleGraphicsPath(points, validPoints);
            }

            // With strokeAsBrush, a solid-brush fill with no pen also has its edge stroked in the
            // brush colour at width 1. The stroke follows the path the fill just built.
            if (strokeAsBrush && fill && !stroke)
            {
                if (brush is PlotSolidColorBrush solidColorBrush)
                {
                    UpdateStroke(solidColorBrush);
                    Stroke();
                }
            }
        }

        /// <summary>
        /// Follows the same steps as the IPlotPen overload, taking a renderer pen instead.
        /// </summary>
        public void DrawFastFigure(PlotBrush brush, IRenderPen pen, PlotPoint[] points, int validPoints
           , bool strokeAsBrush, bool closeFigure = false)
        {
            if (validPoints < 2)
            {
                return;
            }

            bool stroke = pen != null;
            bool fill = brush != null;
            if (fill)
            {
                ConvertBrush(brush);
            }

            if (stroke)
            {
                ConvertPen(pen);
            }

            if (fill)
            {
                FillSimpleGraphicsPath(points, validPoints, stroke);
            }

            if (stroke && !fill)
            {
                DrawSimpleGraphicsPath(points, validPoints);
            }

            if (strokeAsBrush && fill && !stroke)
            {
                if (brush is PlotSolidColorBrush solidColorBrush)
                {
                    UpdateStroke(solidColorBrush);
                    Stroke();
                }
            }
        }

        /// <summary>
        /// Emits an open polyline through the strokePath helper: moveTo the first point, lineTo
        /// each later one, then stroke.
        /// </summary>
        private void DrawSimpleGraphicsPath(PlotPoint[] points, int validPoints)
        {
            if (!_pathStrokerEmitted)
            {
                EmitPathStroke();
            }

            _page.Append("strokePath(");
            ConvertPoints(points, validPoints);
            _page.AppendLine(");");
        }

        private void StrokeFirstTile(PlotPoint[] points, int validPoints)
        {
            if(!_strokeFirstTileEmitted)
            {
                EmitTileStartStroke();
            }
            _page.Append("tileStartStroke(");
            ConvertPoints(points, validPoints);
            _page.AppendLine(");");
        }

        /// <summary>
        /// Builds on the edge stored by the previous tile. The two new points go unbracketed
        /// because tns takes four separate arguments.
        /// </summary>
        private void StrokeNextTile(PlotPoint[] points, int validPoints)
        {
            if(!_tileNextStrokeEmitted)
            {
                EmitTileNextStroke();
            }
            _page.Append("tns(");
            ConvertPoints(points, validPoints, false);
            _page.AppendLine(");");
        }

        /// <summary>
        /// strokePath reads flat x,y pairs, starting at index 2 after the opening moveTo pair.
        /// </summary>
        private void EmitPathStroke()
        {
            _pathStrokerEmitted = true;
            _page.Append("function strokePath(p){var all=p.length;c.beginPath();c.moveTo(p[0],p[1]);");
            _page.Append("for(i=2;i<all;i+=2){c.lineTo(p[i],p[i+1]);}");
            _page.AppendLine("c.stroke();}");
        }

        /// <summary>
        /// drawL takes groups of four numbers, each an independent segment, and strokes them all as
        /// one path, so a batch of lines costs a single stroke call.
        /// </summary>
        private void EmitDrawLines()
        {
            _drawLinesEmitted = true;
            _page.Append("function drawL(p){c.beginPath();");
            _page.Append("for(i=0;i<p.length;i+=4){c.moveTo(p[i],p[i+1]);c.lineTo(p[i+2],p[i+3]);}");
            _page.AppendLine("c.stroke();}");
        }

        /// <summary>
        /// The loop advances its index inside the body. For [0,10,20,1,30,40] it reads tag 0 and
        /// moves to 10,20, then reads tag 1 and draws to 30,40. For tag 2 it reads the count and
        /// steps past that many pairs. A figure is filled only when fill is true and it has no tag
        /// 2 entry; otherwise it is stroked.
        /// </summary>
        private void EmitDrawFigure()
        {
            _drawFigureEmitted = true;
            _page.Append("function drawFigure(fill,p){c.beginPath();var hasCurves=false;");
            _page.Append("for(i=0;i<p.length;i++){");
            _page.Append("var t=p[i++];if(t==0){c.moveTo(p[i++],p[i]);}");
            _page.Append("else if(t==1){c.lineTo(p[i++],p[i]);}");
            _page.Append("else if(t==2){var count=p[i];hasCurves=true;for(j=0;j<count;j++){c.lineTo(p[i+j*2+1],p[i+j*2+2]);}i+=count*2;}");
            _page.AppendLine("}if(fill&&!hasCurves){c.fill();}else{c.stroke();}}");
        }

        /// <summary>
        /// Writes the first validPoints points as a flat x,y list. An interior point is dropped
        /// when the next point is within 0.3 pixels on both axes, but never two points in a row.
        /// For 0,0 5,5 5.1,5.2 10,10, the point 5,5 is dropped and the output is 0,0,5.1,5.2,10,10.
        /// The first and last points are always kept.
        /// </summary>
        private void ConvertPoints(PlotPoint[] points, int validPoints, bool addBrackets = true)

        {
            if (addBrackets)
            {
                _page.Append("[");
            }

            bool skip = false;
            for (int i = 0; i < validPoints; i++)
            {
                var point = points[i];
                if (i > 0 && i < validPoints - 1)
                {
                    var next = points[i + 1];
                    if (!skip && (Math.Abs(point.X - next.X) < 0.3 && Math.Abs(point.Y - next.Y) < 0.3))
                    {
                        skip = true;
                        continue;
                    }
                }

                if (i > 0)
                {
                    _page.Append(",");
                }

                _page.Append(PixelString(points[i].X) + "," + PixelString(points[i].Y));
                skip = false;
            }

            if (addBrackets)
            {
                _page.Append("]");
            }

        }

        /// <summary>
        /// Chooses ftss when a pen is also given, which fills the tile and then strokes the same
        /// path; otherwise tileStartFill alone.
        /// </summary>
        private void FillFirstTile(PlotPoint[] points, int validPoints, bool stroked)
        {
            if (!_tileStartFillerEmitted)
            {
                EmitTileStartFill();
            }

            if (stroked)
            {
                if (!_fillTileStartStrokeEmitted)
                {
                    EmitFillTileStartStroke();
                }

                _page.Append("ftss(");
            }
            else
            {
                _page.Append("tileStartFill(");
            }

            ConvertPoints(points, validPoints);
            _page.AppendLine(");");
        }

        /// <summary>
        /// The two new points go unbracketed as four arguments. ftns fills the tile and then
        /// strokes its path; tnf only fills.
        /// </summary>
        private void FillNextTile(PlotPoint[] points, int validPoints, bool stroked)
        {
            if (!_tileNextFillerEmitted)
            {
                EmitTileNextFill();
            }

            if (stroked)
            {
                if (!_fillTileNextStrokeEmitted)
                {
                    EmitFillTileNextStroke();
                }
                _page.Append("ftns(");
            }
            else
            {
                _page.Append("tnf(");
            }

            ConvertPoints(points, validPoints, false);
            _page.AppendLine(");");
        }

        /// <summary>
        /// fls fills and then strokes the same closed path when a pen is also given; flP only
        /// fills.
        /// </summary>
        private void FillSimpleGraphicsPath(PlotPoint[] points, int validPoints, bool stroked)
        {
            if (!_pathFillerEmitted)
            {
                EmitPathFill();
            }

            if (stroked)
            {
                if (!_fillStrokeEmitted)
                {
                    EmitFillStroke();
                }

                _page.Append("fls(");
            }
            else
            {
                _page.Append("flP(");
            }

            ConvertPoints(points, validPoints);
            _page.AppendLine(");");
        }

        private void EmitPathFill()
        {
            _pathFillerEmitted = true;
            _page.Append("function flP(p){c.beginPath();c.moveTo(p[0],p[1]);");
            _page.Append("for(i=2;i<p.length;i+=2){c.lineTo(p[i],p[i+1]);}");
            _page.AppendLine("c.closePath();c.fill();}");
        }

        /// <summary>
        /// Declares the shared edge variables alongside the helper. After drawing, nextX1,nextY1
        /// take the last point and nextX2,nextY2 the one before it. For points 0,0 10,0 10,5 0,5
        /// the stored edge runs from 0,5 to 10,5. JavaScript allows repeated var declarations, so
        /// both this and the stroke variant may be emitted on one page.
        /// </summary>
        private void EmitTileStartFill()
        {
            _tileStartFillerEmitted = true;
            _page.Append("var nextX1;var nextY1;var nextX2;var nextY2;");
            _page.Append("function tileStartFill(p){var l=p.length;c.beginPath();c.moveTo(p[0],p[1]);");
            _page.Append("for(i=2;i<l;i+=2){c.lineTo(p[i],p[i+1]);}");
            _page.Append("nextX1=p[l-2];nextY1=p[l-1];nextX2=p[l-4];nextY2=p[l-3];");
            _page.AppendLine("c.closePath();c.fill();}");
        }

        private void EmitTileStartStroke()
        {
            _strokeFirstTileEmitted = true;
            _page.Append("var nextX1;var nextY1;var nextX2;var nextY2;");
            _page.Append("function tileStartStroke(p){var l=p.length;c.beginPath();c.moveTo(p[0],p[1]);");
            _page.Append("for(i=2;i<l;i+=2){c.lineTo(p[i],p[i+1]);}");
            _page.Append("nextX1=p[l-2];nextY1=p[l-1];nextX2=p[l-4];nextY2=p[l-3];");
            _page.AppendLine("c.closePath();c.stroke();}");
        }

        /// <summary>
        /// With the stored edge 0,5 to 10,5 and new points 10,10 and 0,10, the quad runs 0,5 → 10,5
        /// → 10,10 → 0,10. Afterwards the edge is 0,10 to 10,10, ready for the next tile.
        /// </summary>
        private void EmitTileNextFill()
        {
            _tileNextFillerEmitted = true;
            _page.Append("function tnf(x1,y1,x2,y2){c.beginPath();c.moveTo(nextX1,nextY1);c.lineTo(nextX2,nextY2);");
            _page.Append("c.lineTo(x1,y1);c.lineTo(x2,y2);");
            _page.Append("nextX1=x2;nextY1=y2;nextX2=x1;nextY2=y1;");
            _page.AppendLine("c.closePath();c.fill();}");
        }

        /// <summary>
        /// Uses the same geometry and edge update as tnf but strokes instead of filling. Both share
        /// the nextX1..nextY2 variables, so fill and stroke tiles continue one chain.
        /// </summary>
        private void EmitTileNextStroke()
        {
            _tileNextStrokeEmitted = true;
            _page.Append("function tns(x1,y1,x2,y2){c.beginPath();c.moveTo(nextX1,nextY1);c.lineTo(nextX2,nextY2);");
            _page.Append("c.lineTo(x1,y1);c.lineTo(x2,y2);");
            _page.Append("nextX1=x2;nextY1=y2;nextX2=x1;nextY2=y1;");
            _page.AppendLine("c.closePath();c.stroke();}");
        }

        private void EmitFillTileStartStroke()
        {
            _fillTileStartStrokeEmitted = true;
            _page.AppendLine("function ftss(p){tileStartFill(p);c.stroke();}");
        }

        private void EmitFillTileNextStroke()
        {
            _fillTileNextStrokeEmitted = true;
            _page.AppendLine("function ftns(x1,y1,x2,y2){tnf(x1,y1,x2,y2);c.stroke();}");
        }

        private void EmitFillStroke()
        {
            _fillStrokeEmitted = true;
            _page.AppendLine("function fls(p){flP(p);c.stroke();}");
        }

        /// <summary>
        /// Fills with the current fill style, then strokes the same rectangle with the pen, so the
        /// outline is drawn over the fill.
        /// </summary>
        public void DrawRectangle(PlotBrush brush, IPlotPen pen, PlotRectangle rect)
        {
            if (brush != null)
            {
                ConvertBrush(brush);
                _page.AppendLine("c.fillRect(" + ConvertRectangle(rect) + ");");
            }

            if (pen != null)
            {
                ConvertPen(pen);
                _page.AppendLine("c.strokeRect(" + ConvertRectangle(rect) + ");");
            }
        }

        /// <summary>
        /// Works like DrawRectangle, but keeps fractional coordinates to three decimals.
        /// </summary>
        public void DrawRectangleExact(PlotBrush brush, IPlotPen pen, PlotRectangleExact rect)
        {
            if (brush != null)
            {
                ConvertBrush(brush);
                _page.AppendLine("c.fillRect(" + ConvertRectangle(rect) + ");");
            }

            if (pen != null)
            {
                ConvertPen(pen);
                _page.AppendLine("c.strokeRect(" + ConvertRectangle(rect) + ");");
            }
        }

        /// <summary>
        /// ell moves the origin to the bounding box's top-left and scales by the radii, so a unit
        /// circle centred at 1,1 fills the box. Save and restore undo the transform afterwards.
        /// </summary>
        private void EmitEllipse()
        {
            _ellipseEmitted = true;
            // use unified ellipse renderer
            _page.AppendLine("function ell(x,y,xs,ys,s,f){c.save();c.beginPath();c.translate(x,y);c.scale(xs,ys);c.arc(1,1,1,0,2*Math.PI,false);if(s){c.stroke()}if(f){c.fill();};c.restore();}");
        }

        /// <summary>
        /// Converts the centre and full axes into a top-left corner and radii. Centre 50,40 with
        /// axes 20 and 10 becomes ell(40,35,10,5,…), covering x 40 to 60 and y 35 to 45. Pen only
        /// calls oll, brush and pen call fll, and brush only or neither calls ell with explicit
        /// stroke and fill flags.
        /// </summary>
        public void DrawEllipse(PlotBrush brush, IRenderPen pen, PlotPoint point, double horizontalAxis, double verticalAxis)
        {
            if (!_ellipseEmitted)
            {
                EmitEllipse();
            }

            bool fill;
            // The assignment inside the condition both stores and tests whether a brush is
            // present.
            if (fill = brush != null)
            {
                ConvertBrush(brush);
            }

            bool stroke;
            if (stroke = pen != null)
            {
                ConvertPen(pen);
            }

            bool outline = stroke && !fill;
            bool solid = fill && stroke;
            if (outline)
            {
                if (!_outlineEllipseEmitted)
                {
                    EmitOutlineEllipse();
                }
                _page.Append("oll(");
            }
            else if (solid)
            {
                if (!_fillEllipseEmitted)
                {
                    EmitFillEllipse();
                }
                _page.Append("fll(");
            }
            else
            {
                _page.Append("ell(");
            }


            var horizontalRadius = horizontalAxis / 2;
            var verticalRadius = verticalAxis / 2;
            AddPoint(point.X - horizontalRadius, point.Y - verticalRadius);
            _page.Append(',');
            AddPoint(horizontalRadius, verticalRadius);
            // oll and fll set the flags themselves, so their calls end after the four numbers.
            if (outline || solid)
            {
                _page.AppendLine(");");
                return;
            }

            if (stroke)
            {
                _page.Append(",true,");
            }
            else
            {
                _page.Append(",false,");
            }

            if (fill)
            {
                _page.AppendLine("true);");
            }
            else
            {
                _page.AppendLine("false);");
            }
        }

        private void EmitOutlineEllipse()
        {
            _outlineEllipseEmitted = true;
            _page.AppendLine("function oll(x,y,sx,sy){ell(x,y,sx,sy,true,false);}");
        }

        private void EmitFillEllipse()
        {
            _fillEllipseEmitted = true;
            _page.AppendLine("function fll(x,y,sx,sy){ell(x,y,sx,sy,true,true);}");
        }

        /// <summary>
        /// Writes a canvas scale by x and y in PixelString form; the transform stays in effect
        /// until a restore.
        /// </summary>
        private void Scale(double x, double y)
        {
            _page.Append("c.scale(");
            AddPoint(x, y);
            _page.AppendLine(");");
        }


        private void Translate(double x, double y)
        {
            _page.Append("c.translate(");
            AddPoint(x, y);
            _page.AppendLine(");");
        }

        /// <summary>
        /// Gives the two-argument overload a fixed 0..100 box; a null brush emits nothing.
        /// </summary>
        private void ConvertBrush(PlotBrush brush)
        {
            if (brush != null)
            {
                ConvertBrush(brush, new Rectangle(0, 0, 100, 100));
            }
        }

        /// <summary>
        /// Mirrors the canvas context settings last written to the script. Each setter also marks
        /// its value as known through the matching Saved flag. All flags start false, so the first
        /// update of each setting always writes it. DashString has no flag and starts empty.
        /// </summary>
        private class ContextData
        {
            private PlotColor _fillColor;
            private PlotColor _strokeColor;
            public bool StrokeColorSaved { get; set; }
            public bool FillColorSaved { get; set; }
            public bool FontSaved { get; set; }
            public bool AlignmentSaved { get; set; }
            private string _lastFont = string.Empty;
            private PlotTextAlignment _alignment;
            private string _dashString = string.Empty;
            private TextBaseline _textBaseline;
            private double _penWidth;

            public PlotColor FillColor
            {
                get
                {
                    return _fillColor;
                }

                set
                {
                    FillColorSaved = true;
                    _fillColor = value; 
                }
            }

            public PlotColor StrokeColor
            {
                get
                {
                    return _strokeColor;
                }

                set
                {
                    StrokeColorSaved = true;
                     _strokeColor = value; 
                }
            }

            public string Font
            {
                get
                {
                    return _lastFont;
                }

                set
                {
                    FontSaved = true;
                    _lastFont = value; 
                }
            }

            public PlotTextAlignment TextAlignment
            {
                get
                {
                    return _alignment;
                }

                set
                {
                    AlignmentSaved = true; 
                    _alignment = value; 
                }
            }

            public string DashString
            {
                get
                {
                    return _dashString;
                }

                set
                {
                    _dashString = value; 
                }
            }

            public bool TextBaselineSaved {get;set;}

            public TextBaseline TextBaseline
            {
                get
                {
                    return _textBaseline;
                }

                set
                {
                    TextBaselineSaved = true;
                    _textBaseline = value;
                }
            }

            public double PenWidth
            {
                get
                {
                    return _penWidth;
                }

                set
                {
                    PenWidthSaved = true; 
                    _penWidth = value; 
                }
            }

            /// <summary>
            /// Copies every value and flag into a new instance, with colours rebuilt through the
            /// PlotColor copy constructor, so assigning to the live cache afterwards does not
            /// change the snapshot.
            /// </summary>
            internal ContextData Clone()
            {
                var clone = new ContextData
                {
                    _alignment = _alignment,
                    _fillColor = new PlotColor(_fillColor),
                    _strokeColor = new PlotColor(_strokeColor),
                    _lastFont = _lastFont,
                    _textBaseline = _textBaseline,
                    _dashString = _dashString,
                    _penWidth = _penWidth,
                    AlignmentSaved = AlignmentSaved,
                    FillColorSaved = FillColorSaved,
                    StrokeColorSaved = StrokeColorSaved,
                    FontSaved = FontSaved,
                    TextBaselineSaved = TextBaselineSaved,
                    PenWidthSaved = PenWidthSaved,
                };

                return clone;
            }

            public bool PenWidthSaved { get; set; }
        }
        /// <summary>
        /// Null or empty text draws nothing. Text is drawn with a top baseline and whatever
        /// alignment was last set, since this overload does not write textAlign.
        /// </summary>
        public void DrawText(string text, PlotFont font, PlotBrush textBrush, double x, double y)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            text = EscapeScriptString(text);

            ConvertBrush(textBrush);
            UpdateTextBaseline(TextBaseline.Top);
            ConvertFont(font);

            if (x == (int)x)
            {
                if (y == (int)y) // both whole numbers
                {
                    _page.AppendLine("c.fillText(\"" + text + "\"," + ((int)x) + "," + ((int)y) + ");");
                }
                else
                {
                    _page.AppendLine("c.fillText(\"" + text + "\"," + ((int)x) + "," + y.ToString("F3", CultureInfo.InvariantCulture) + ");");
                }
            }
            else
            {
                if (y == (int)y)
                {
                    _page.AppendLine("c.fillText(\"" + text + "\"," + x.ToString("F3", CultureInfo.InvariantCulture) + "," + ((int)y) + ");");
                }
                else
                {
                    _page.AppendLine("c.fillText(\"" + text + "\"," + x.ToString("F3", CultureInfo.InvariantCulture) + "," + y.ToString("F3", CultureInfo.InvariantCulture) + ");");
                }

            }
        }

        /// <summary>
        /// Each value maps to the matching canvas textBaseline keyword, written only when the
        /// baseline is unknown or has changed.
        /// </summary>
        private void UpdateTextBaseline(TextBaseline textBaseline)
        {
            if (!_currentConext.TextBaselineSaved || textBaseline != _currentConext.TextBaseline)
            {
                _currentConext.TextBaseline = textBaseline;

                switch (textBaseline)
                {
                    case TextBaseline.Alphabetic:
                        _page.AppendLine("c.textBaseline=\"alphabetic\"; ");
                        break;
                    case TextBaseline.Top:
                        _page.AppendLine("c.textBaseline=\"top\"; ");
                        break;
                    case TextBaseline.Hanging:
                        _page.AppendLine("c.textBaseline=\"hanging\"; ");
                        break;
                    case TextBaseline.Middle:
                        _page.AppendLine("c.textBaseline=\"middle\"; ");
                        break;
                    case TextBaseline.Ideographic:
                        _page.AppendLine("c.textBaseline=\"ideographic\"; ");
                        break;
                    case TextBaseline.Bottom:
                        _page.AppendLine("c.textBaseline=\"bottom\"; ");
                        break;
                };
            }
        }

        /// <summary>
        /// Saves both the canvas and the cache, then intersects the clip with the rectangle. The
        /// clip lasts until the matching PopClip, which also undoes every colour, font and other
        /// setting written in between.
        /// </summary>
        public void PushClip(PlotRectangle clipGeometry)
        {
            SaveState();

            _page.Append("c.beginPath();");
            _page.Append("c.rect(");
            _page.Append(ConvertRectangle(clipGeometry));
            _page.Append(");");
            _page.AppendLine("c.clip();");
        }

        /// <summary>
        /// Must pair with an earlier PushClip; an unmatched call fails on the empty context stack.
        /// </summary>
        public void PopClip()
        {
            RestoreState();
        }

        public PlotSize MeasureStringExact(string text, PlotFont font)
        {
            // Returns the same font-size estimate as MeasureRotatedString; no real font metrics
            // are consulted.
            return EstimatedStringSize(text, font);
        }

        /// <summary>
        /// Unlike the double-coordinate overload, this one also writes alignment and emits the
        /// coordinates as plain integers.
        /// </summary>
        public void DrawText(string text, PlotFont font, PlotBrush textBrush, int x, int y, PlotTextAlignment alignment)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            text = EscapeScriptString(text);

            ConvertBrush(textBrush);
            ConvertFont(font);
            UpdateAlignment(alignment);
            UpdateTextBaseline(TextBaseline.Top);
            _page.AppendLine("c.fillText(\"" + text + "\"," + x + "," + y + ");");
        }

        private enum TextBaseline
        {
            Alphabetic,
            Top,
            Hanging,
            Middle,
            Ideographic,
            Bottom,
        }

        private const double PointToCharSize = 1.3; // points to approx height in use here

        /// <summary>
        /// Writes the page head and sizes the canvas. It binds the 2D context to the script
        /// variable c, which every emitted statement uses. It also shifts the origin by half a
        /// pixel, so one-pixel lines on whole coordinates cover single pixel rows. The page stays
        /// open until Dispose.
        /// </summary>
        public HtmlCanvasRender(StringBuilder page, int width, int height)
        {
            _page = page;
            page.AppendLine("<!DOCTYPE html>");
            page.AppendLine("<html>");
            page.AppendLine("<body>");
            page.AppendLine("<canvas id=\"myCanvas\">Your browser does not support the HTML5 canvas tag.</canvas>");
            page.AppendLine("<script>");
            page.AppendLine("var canv=document.getElementById(\"myCanvas\");");
            page.AppendLine("canv.width=" + width + ";");
            page.AppendLine("canv.height=" + height + ";");
            page.AppendLine("var c=canv.getContext(\"2d\");");
            page.AppendLine("c.translate(0.5, 0.5);");
        }

        /// <summary>
        /// Smoothing and interpolation requests emit nothing and change no state.
        /// </summary>
        public void PushSmooth()
        {
        }

        public void PopSmooth()
        {
        }

        public void PushInterpolation(bool smooth)
        {
        }

        public void PopInterpolation()
        {
        }

        /// <summary>
        /// The returned pen forwards brush, width and dash style from the given pen, which is how
        /// drawing code reads them.
        /// </summary>
        public IRenderPen CreatePen(IPlotPen pen)
        {
            return new HtmlRenderPen(pen);
        }

        public void DrawLine(IRenderPen pen, PlotPoint first, PlotPoint second)
        {
            if (pen != null)
            {
                ConvertPen(pen);
                if (!_drawLinesEmitted)
                {
                    EmitDrawLines();
                }
                _page.Append("drawL([");
                AddPoint(first);
                _page.Append(',');
                AddPoint(second);
                _page.AppendLine("]);");
            }
        }

        /// <summary>
        /// The drawL helper is defined even when the array is empty. Each line adds four numbers,
        /// so the whole batch is stroked as one path. A null pen leaves the stroke style from
        /// earlier calls in effect.
        /// </summary>
        public void DrawLines(IPlotPen pen, PlotLine[] lines)
        {
            if (!_drawLinesEmitted)
            {
                EmitDrawLines();
            }

            if (lines.Length == 0)
            {
                return;
            }

            ConvertPen(pen);
            _page.Append("drawL([");
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                if (i > 0)
                {
                    _page.Append(",");
                }

                _page.Append(PixelString(line.From.X) + "," + PixelString(line.From.Y));
                _page.Append("," + PixelString(line.To.X) + "," + PixelString(line.To.Y));
            }

            _page.AppendLine("]);");
        }

        public void DrawRectangle(PlotBrush brush, IRenderPen pen, PlotRectangle rect)
        {
            if (brush != null)
            {
                ConvertBrush(brush);
                _page.AppendLine("c.fillRect(" + ConvertRectangle(rect) + ");");
            }

            if (pen != null)
            {
                ConvertPen(pen);
                _page.AppendLine("c.strokeRect(" + ConvertRectangle(rect) + ");");
            }
        }

        /// <summary>
        /// Completes the page by appending the closing tags; anything drawn after this lands after
        /// &lt;/html&gt;.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
        }

        private void Close()
        {
            _page.AppendLine("</script>");
            _page.AppendLine("</body>");
            _page.AppendLine("</html>");
        }

        /// <summary>
        /// Emits nothing and changes no state.
        /// </summary>
        public void PushSharpLineFix()
        {
        }

        public void PopSharpLineFix()
        {
        }

        /// <summary>
        /// Adapter whose properties read through to the wrapped pen on each access; its Dispose
        /// releases nothing.
        /// </summary>
        private class HtmlRenderPen : IRenderPen, IPlotPen, IDisposable
        {
            public HtmlRenderPen(IPlotPen pen)
            {
                _pen = pen;
            }

            private IPlotPen _pen;

            public PlotBrush Brush
            {
                get
                {
                    return _pen.Brush;
                }
            }

            public double Width
            {
                get
                {
                    return _pen.Width;
                }
            }

            public PlotDashStyle DashStyle
            {
                get
                {
                    return _pen.DashStyle;
                }
            }

            public void Dispose()
            {
            }

        }

        /// <summary>
        /// Embeds the PNG bytes as a base64 data URI in a numbered Image object. Drawing runs in
        /// onload, after the browser decodes the data, so it uses the canvas state current at that
        /// moment rather than at this point in the script. The image is drawn at its natural size
        /// with its top-left at the rectangle's corner.
        /// </summary>
        public void DrawPng(byte[] imageData, PlotRectangle imageRect)
        {
            _imageCount++;
            var base64 = Convert.ToBase64String(imageData);
            var name = "image" + _imageCount;
            _page.AppendLine("var " + name + "= new Image();");
            _page.AppendLine(name + ".onload = function() {");
            _page.AppendLine("c.drawImage(" + name + "," + imageRect.Left + "," + imageRect.Top + ");};"); 
            _page.AppendLine(name + ".src=\"data:image/png;base64," + base64 + "\";");

        }
    }
}
