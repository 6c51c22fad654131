using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    //***************************************
    /// This class holds methods and attributes used to draw rotated text labels. It has no
    /// dependencies on GDI, but it still requires a IPlotRender to work.
    public class TextRotate
    {
        /// <summary>
        /// The per-instance format starts with default alignment until SetAlignment changes it.
        /// </summary>
        private readonly PlotStringFormat _stringFormat = new PlotStringFormat();

        //***************************************
        /// A static routine that measures rotated text with the given
        /// string format. Too often using the "MeasureString" method on a graphics
        /// context does not appropriately measure the width of the string if it
        /// contains trailing space characters.

        public static PlotSize MeasureRotatedString(IPlotRender graphics, string text, PlotFont font, float angle, PlotStringFormat format)
        {
            return graphics.MeasureRotatedString(text, font, angle, format);
        }

        //***************************************
        /// This method forces a certain kind of alignment when the rotated text is drawn. The default
        /// is that an angle of zero will draw to the right-hand side of the given point, but that
        /// may not always be the best place. For example, if a Y-label is rotated 90 degrees, the
        /// alignment might best be near the end or far end, depending on how you wish the label
        /// to appear. This method forces such an alignment.
        public void SetAlignment(Xalign x, YAlign y)
        {
            switch (x)
            {
                case Xalign.Left:
                    _stringFormat.Alignment = PlotTextAlignment.Left;
                    break;

                case Xalign.Center:
                    _stringFormat.Alignment = PlotTextAlignment.Center;
                    break;

                case Xalign.Right:
                    _stringFormat.Alignment = PlotTextAlignment.Right;
                    break;
            }

            switch (y)
            {
                // Bottom and Baseline both map to the far line alignment, so the baseline has no
                // separate handling.
                case YAlign.Bottom:
                case YAlign.Baseline:
                    _stringFormat.LineAlignment = PlotStringAlignment.Far;
                    break;

                case YAlign.Center:
                    _stringFormat.LineAlignment = PlotStringAlignment.Center;
                    break;

                case YAlign.Top:
                    _stringFormat.LineAlignment = PlotStringAlignment.Near;
                    break;
            }
        }

        //***************************************
        internal static void DrawRotatedString(IPlotRender graphics, string text, PlotFont font, float angle, float x, float y, PlotBrush brush, PlotStringFormat format)
        {
            graphics.DrawRotatedString(text, font, angle, x, y, brush, format);
        }

        //***************************************
        /// A routine that measures rotated text with the members's internal
        /// string format. This can be set how you wish by the
        /// SetAlignment method.
        public PlotSize MeasureRotatedString(IPlotRender graphics, string text, PlotFont font, float angle)
        {
            return MeasureRotatedString(graphics, text, font, angle, _stringFormat);
        }

        //***************************************
        public void DrawRotatedString(IPlotRender render, string text, PlotFont font, float angle, float x, float y, PlotColor color)
        {
            var textBrush = new PlotSolidColorBrush(color);
            DrawRotatedString(render, text, font, angle, x, y, textBrush, _stringFormat);
        }

        //***************************************
        public void DrawRotatedString(IPlotRender render, string text, PlotFont font, float angle, float x, float y, PlotBrush brush)
        {
            DrawRotatedString(render, text, font, angle, x, y, brush, _stringFormat);
        }

        //***************************************
        /// An emurated enumerated type to declare options for the SetAlignment
        /// method.
        public enum Xalign
        {
            Left,
            Center,
            Right
        }

        /// An emurated enumerated type to declare options for the SetAlignment
        /// method.
        public enum YAlign
        {
            Bottom,
            Baseline,
            Center,
            Top
        }
    }
}
