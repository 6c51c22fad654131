namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The IPlotPen Interface
    /// </summary>
    public interface IPlotPen
    {
        /// <summary>
        /// Gets Brush of the Plot Pen Interface
        /// </summary>
        PlotBrush Brush { get; }
        /// <summary>
        /// Gets Width of the Plot Pen Interface
        /// </summary>
        double Width { get; }
        /// <summary>
        /// Gets DashStyle of the Plot Pen Interface
        /// </summary>
        PlotDashStyle DashStyle { get; }
    }
}
