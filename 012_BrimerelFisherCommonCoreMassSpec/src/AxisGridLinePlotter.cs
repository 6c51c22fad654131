using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Draws grid lines for a pair of axes through a BufferedLine and flushes it when done.
    /// </summary>
    internal class AxisGridLinePlotter
    {
        private readonly Graphics _graphics;
        private readonly Pen _pen;
        private readonly BufferedLine _bufferedLine;
        public AxisGridLinePlotter(Graphics graphics, Pen pen)
        {
            _graphics = graphics;
            _pen = pen;
            // The buffer holds drawn segments until FlushLines runs.
            _bufferedLine = new BufferedLine(null);
        }

        /// <summary>
        /// Draws a line between two points.  Line is buffered for continuity.
        /// </summary>
        private void DrawLine(int x1, int y1, int x2, int y2)
        {
            _bufferedLine.MoveTo(x1, y1);
            _bufferedLine.LineTo(_graphics, _pen, x2, y2);
        }

        /// <summary>
        /// Flushes lines.  Flushing required after grid lines are computed
        /// to ensure graphics are rendered.
        /// </summary>
        private void FlushLines()
        {
            _bufferedLine.FlushLine();
        }

        /// <summary>
        /// Computes grid lines based on x and y axises.
        /// </summary>
        /// <param name="theXAxis">x-axis</param>
        /// <param name="theYAxis">y-axis</param>
        /// <param name="horizontal">True if horizontal gridlines are to be drawn.</param>
        /// <param name="vertical">True if vertical gridlines are to be drawn.</param>
        public void DrawGridLines(AxisBase theXAxis, AxisBase theYAxis, bool horizontal, bool vertical)
        {
            // Nothing is drawn or flushed unless both axes are given.
            if (theXAxis != null && theYAxis != null)
            {
                AxisBase.DrawGridLines(theXAxis, theYAxis, DrawLine, horizontal, vertical);
                // Must follow the drawing call; segments left in the buffer would not be rendered.
                FlushLines();
            }
        }
    }
}
