using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BrimerelFisher.CommonCore.MassSpecPlot {
    ///<summary>Rotates and writes to a Graphics object.</summary>
    internal class TextRotate : IDisposable {
        /// <summary>Specifices the new horizontal alignment</summary>
        public enum Xalign {
            /// <summary>Left aligning</summary>
            Left,
            /// <summary>Center aligning</summary>
            Center,
            /// <summary> Right aligning</summary>
            Right
        }

        /// <summary>Specifices the new vertical alignment</summary>
        public enum YAlign {
            /// <summary>Bottom aligning</summary>
            Bottom,
            /// <summary>Baseline aligning</summary>
            Baseline,
            /// <summary>Center of baseline aligning</summary>
            Center,
            /// <summary>top aligning</summary>
            Top
        }

        /// <summary>
        /// Set the alignment for all subsequent calls to DrawRotatedString().
        /// </summary>
        /// <param name="x">new horizontal alignment</param>
        /// <param name="y">new vertical alignment</param>
        public void SetAlignment(Xalign x, YAlign y) {
            switch (x) {
                case Xalign.Left:
                    _stringFormat.Alignment = StringAlignment.Near;
                    break;

                case Xalign.Center:
                    _stringFormat.Alignment = StringAlignment.Center;
                    break;

                case Xalign.Right:
                    _stringFormat.Alignment = StringAlignment.Far;
                    break;
            }

            switch (y) {
                case YAlign.Bottom:
                    _stringFormat.LineAlignment = StringAlignment.Far;
                    break;

                // Baseline maps to the same Far line alignment as Bottom, so the two values
                // currently place text identically.
                case YAlign.Baseline:
                    _stringFormat.LineAlignment = StringAlignment.Far;
                    break;

                case YAlign.Center:
                    _stringFormat.LineAlignment = StringAlignment.Center;
                    break;

                case YAlign.Top:
                    _stringFormat.LineAlignment = StringAlignment.Near;
                    break;
            }
        }

        /// <summary>
        /// Draws a string to a graphics control rotated by an angle given in degrees.
        /// The string is drawn with it rotation point as the top-left corner of the
        /// control.
        /// </summary>
        internal static void DrawRotatedString(Graphics graphics, string text, Font font, float angle, float x, float y, Brush brush,
            StringFormat format) {
            using (var path = new GraphicsPath()) {
                AddStringToPath(path, graphics, text, font, angle, x, y, format);
                // The caller's smoothing mode is saved and restored, so anti-aliasing applies only
                // to this text fill and does not leak into later drawing on the same Graphics.
                var temp = graphics.SmoothingMode;
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.FillPath(brush, path);
                graphics.SmoothingMode = temp;
            }

        }

        /// <summary>
        /// Determines the smallest bounding rectangle needed to hold a given string of text.
        /// </summary>
        /// <param name="graphics">The device in which the text will be drawn.</param>
        /// <param name="text">The text to draw. (not that it necessarily has to be drawn.)</param>
        /// <param name="font">The font to be used for the text.</param>
        /// <param name="angle">The angle to draw the text.  This does have a small affect.</param>
        /// <returns>The width and height fo the bounding box.</returns>
        internal SizeF MeasureRotatedString(Graphics graphics, string text, Font font, float angle) {
            // This uses the alignment set by SetAlignment, so the measured size matches what
            // DrawRotatedString draws with the same instance.
            return MeasureRotatedString(graphics, text, font, angle, _stringFormat);
        }

        internal static SizeF MeasureRotatedString(Graphics graphics, string text, Font font, float angle, StringFormat format) {
            // Add the string to the path and calculate the bounds (in the original orientation).
            using (var path = new GraphicsPath()) {
                AddStringToPath(path, graphics, text, font, angle, 0, 0, format);
                var bounds = path.GetBounds();

                //the offset of the bounds was introduced here because partial symbols where not
                //included in the border size and resulted in partially overwritten labels
                return new SizeF() { Width = bounds.Width + 2 * bounds.X, Height = bounds.Height + 2 * bounds.Y };
            }
        }

        /// <summary>
        /// Adds the characters in a string to a graphics path, and rotates them according to the specified angle.
        /// </summary>
        /// <remarks>
        /// The caller is responsible for drawing and filling the path, and for 
        /// disposing it when no longer needed.
        /// </remarks>
        private static GraphicsPath AddStringToPath(GraphicsPath path, Graphics graphics, string text, Font font,
                float angle, float x, float y, StringFormat format) {
            // Convert text size from points to pixels.
            var fontSize = graphics.DpiX / 72 * font.SizeInPoints;

            // Add string to path along the horizontal with its baseline origin at (x, y).
            path.AddString(
                    text,                       // text to draw
                    font.FontFamily,            // or any other font family
                    (int)FontStyle.Regular,     // font style (bold, italic, etc.)
                    fontSize,                   // em size
                    new PointF(x, y),           // location where to draw text
                    format);                    // set options here (e.g. center alignment)

            // Rotate the result around the point where the baseline starts.
            using (var matrix = new Matrix()) {
                // The path was built with its baseline origin at (x, y), so rotating about that
                // same point keeps the text anchored there; rotating about the origin instead
                // would swing the text away from (x, y) by an amount that grows with distance from
                // (0, 0).
                matrix.RotateAt(angle, new PointF(x, y));
                path.Transform(matrix);
            }
            return path;
        }
        /// <summary>
        /// <inheritdoc cref="DrawRotatedString(Graphics, string, Font, float, float, float, Brush, StringFormat)" />
        /// </summary>
        public void DrawRotatedString(Graphics g, string text, Font font, float angle, float x, float y, Color color) {
            using (Brush brush = new SolidBrush(color)) {
                DrawRotatedString(g, text, font, angle, x, y, brush, _stringFormat);
            }
        }

        /// <summary>
        /// <inheritdoc cref="DrawRotatedString(Graphics, string, Font, float, float, float, Brush, StringFormat)" />
        /// </summary>
        public void DrawRotatedString(Graphics g, string text, Font font, float angle, float x, float y, Brush brush) {
            DrawRotatedString(g, text, font, angle, x, y, brush, _stringFormat);
        }

        ///<summary><inheritdoc cref="IDisposable.Dispose" /></summary>
        public void Dispose() {
            // Only the shared StringFormat is owned here; brushes passed in by callers are neither
            // owned nor disposed.
            _stringFormat.Dispose();
        }

        private readonly StringFormat _stringFormat = new StringFormat();
    }
}
