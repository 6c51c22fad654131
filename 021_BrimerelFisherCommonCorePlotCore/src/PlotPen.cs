namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A pen described by brush, width and dash style, from which a render makes its own pen.
    /// </summary>
    public class PlotPen : IPlotPen
    {
        public PlotPen(PlotBrush brush) : this(brush, 1.0)
        {
        }

        public PlotPen(PlotBrush brush, double width)
        {
            Brush = brush;
            Width = width;
        }

        public PlotBrush Brush { get; }
        public double Width { get; set; }
        public PlotDashStyle DashStyle { get; set; }
    }
}
