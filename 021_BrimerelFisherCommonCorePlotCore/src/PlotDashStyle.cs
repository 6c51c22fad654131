namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The on/off pattern of a pen, in multiples of the pen width, with its start offset.
    /// </summary>
    public class PlotDashStyle
    {
        public PlotDashStyle(double[] dashes, double offset)
        {
            Dashes = dashes;
            Offset = offset;
        }

        public static PlotDashStyle Solid { get; } = new PlotDashStyle(Array.Empty<double>(), 0);

        public static PlotDashStyle Dot { get; } = new PlotDashStyle(new double[] { 1, 1 }, 0);

        public double[] Dashes { get; }
        public double Offset { get; }
    }
}
