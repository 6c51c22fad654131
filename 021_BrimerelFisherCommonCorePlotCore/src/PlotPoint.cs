namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A point in device (pixel) coordinates.
    /// </summary>
    public struct PlotPoint
    {
        public PlotPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X;
        public double Y;
    }
}
