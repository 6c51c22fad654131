namespace BrimerelFisher.CommonCore.PlotCore
{
    using System.Collections.Generic;

    using BrimerelFisher.CommonCore.PlotCore.Interfaces;

    /// <summary>
    /// A class to encapsulate the details of drawing grid lines based on the axis's 
    /// </summary>
    public class AxisGridLinePlotter
    {
        private readonly IPlotRender _draw;

        private readonly PlotPen _pen;

        private readonly PlotPen _enhancePen;

        /// <summary>
        /// Lines are batched here and sent in one DrawLines call per pen.
        /// </summary>
        private readonly List<PlotLine> _lines = new List<PlotLine>();


        private readonly List<PlotLine> _enhancedLines = new List<PlotLine>();

        /// <summary>
        /// Constructor for axis grid line drawer. Uses the specified draw delegate.
        /// </summary>
        /// <param name="render">render for which gridlines are needed.</param>
        /// <param name="pen">The normal PlotPen.</param>
        /// <param name="enhancePen">The zero line enhancement pen based off the normal gridline pen</param>
        public AxisGridLinePlotter(IPlotRender render, PlotPen pen, PlotPen enhancePen = null)
        {
            _draw = render;
            _pen = pen;
            _enhancePen = enhancePen;
        }

        /// <summary>
        /// Adds a line for the gridlines to the gridline block
        /// </summary>
        /// <param name="x1">A grid line endpoint</param>
        /// <param name="y1">A grid line endpoint</param>
        /// <param name="x2">A grid line endpoint</param>
        /// <param name="y2">A grid line endpoint</param>
        private void DrawLine(double x1, double y1, double x2, double y2)
        {
            _lines.Add(new PlotLine(x1, y1, x2, y2));
        }

        /// <summary>
        /// Adds a line for an enhanced type of gridlines to a separate block of gridlines
        /// </summary>
        /// <param name="x1">A gridline endpoint</param>
        /// <param name="y1">A gridline endpoint</param>
        /// <param name="x2">A gridline endpoint</param>
        /// <param name="y2">A gridline endpoint</param>
        private void DrawEnhancedLine(double x1, double y1, double x2, double y2)
        {
            _enhancedLines.Add(new PlotLine(x1, y1, x2, y2));
        }

        /// <summary>
        /// Sends gridlines to the render control
        /// </summary>
        private void FlushLines()
        {
            // Regular lines go out first, so the enhanced zero lines are drawn on top of them.
            _draw.DrawLines(_pen, _lines.ToArray());
            // The enhanced pen is only used when at least one zero line was collected, so it may
            // be null when there is none.
            if (_enhancedLines.Count > 0)
            {
                _draw.DrawLines(_enhancePen, _enhancedLines.ToArray());
            }
            _lines.Clear();
            _enhancedLines.Clear();
        }

        /// <summary>
        /// Plots gridlines based on axis and plot configuration onto separate enhanced and regular gridlines "queues" (collections).
        /// Gridlines are output on a render interface.
        /// </summary>
        /// <param name="axisX">Horizontal axis information </param>
        /// <param name="axisY">Vertical axis information</param>
        /// <param name="horizontal">Whether to draw the horizontal gridlines</param>
        /// <param name="vertical">Whether to draw the vertical gridlines</param>
        /// <param name="sparse">
        ///   Whether to use the longer step of each axis instead of the labeled tick step
        /// </param>
        /// <param name="enhanceZeroGrid">
        ///   Whether to draw the main zero gridline separately with an ehanced color (important if no other zeros are drawn for specific horizontal or vertical traes)
        /// </param>
        public void DrawGridLines(AxisBase axisX, AxisBase axisY, bool horizontal, bool vertical, bool sparse, bool enhanceZeroGrid = true)
        {
            // The static routine only collects lines through the two callbacks, and everything is
            // sent to the renderer in at most two calls.
            AxisBase.DrawGridLines(axisX, axisY, DrawLine, DrawEnhancedLine, horizontal, vertical, sparse, enhanceZeroGrid);
            FlushLines();
        }
    }
}
