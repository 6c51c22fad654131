namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Horizontal and vertical alignment of drawn text relative to its anchor point.
    /// </summary>
    public class PlotStringFormat
    {
        public PlotTextAlignment Alignment { get; set; }
        public PlotStringAlignment LineAlignment { get; set; }
    }
}
