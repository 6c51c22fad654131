namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A rectangle at sub-pixel precision.
    /// </summary>
    public struct PlotRectangleExact
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
