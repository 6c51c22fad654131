using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Collects separate line segments drawn with one pen (as the sticks of a spectrum) and draws them
    /// in one DrawLines call; each segment is also entered in the trace height record of the Collision.
    /// </summary>
    internal class BufferedLineEx
    {
        private readonly List<PlotLine> _lines = new List<PlotLine>();
        private PlotPen _pen;
        private PlotPoint _current;

        public BufferedLineEx(IPlotRender render, Collision collision)
        {
            Render = render;
            Collision = collision;
        }

        public IPlotRender Render { get; }

        public Collision Collision { get; }

        public void MoveTo(double x, double y)
        {
            _current = new PlotPoint(x, y);
        }

        /// <summary>
        /// A line from the current position to the whole pixel (x, y).
        /// </summary>
        public void LineTo(PlotPen pen, int x, int y)
        {
            LineToExact(pen, x, y);
        }

        /// <summary>
        /// A line from the current position to (x, y), x kept at sub-pixel precision.
        /// </summary>
        public void LineToExact(PlotPen pen, double x, double y)
        {
            if (pen != _pen)
            {
                FlushLine();
                _pen = pen;
            }

            var end = new PlotPoint(x, y);
            _lines.Add(new PlotLine(_current, end));
            Collision?.TraceHeight(_current, end);
            _current = end;
        }

        /// <summary>
        /// Draws the collected segments.
        /// </summary>
        public void FlushLine()
        {
            if (_lines.Count > 0 && _pen != null)
            {
                Render.DrawLines(_pen, _lines.ToArray());
            }

            _lines.Clear();
        }
    }
}
