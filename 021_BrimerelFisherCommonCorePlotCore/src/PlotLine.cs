/*
 * Holds a straight segment as two settable PlotPoint ends, built from points or four coordinates.
 */
namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A straight line between two points.
    /// </summary>
    public struct PlotLine
    {
        public PlotLine(PlotPoint from, PlotPoint to)
        {
            From = from;
            To = to;
        }

        /// <summary>
        /// (x1, y1) becomes From and (x2, y2) becomes To.
        /// </summary>
        public PlotLine(double x1, double y1, double x2, double y2) : this(new PlotPoint(x1, y1), new PlotPoint(x2, y2))
        {
        }

        public PlotPoint From { get; set; }
        public PlotPoint To { get; set; }
    }
}
