namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A width and height in pixels.
    /// </summary>
    public struct PlotSize
    {
        public PlotSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }

        /// <summary>
        /// Both dimensions rounded to the nearest whole pixel.
        /// </summary>
        public PlotSize Round() => new PlotSize(Math.Round(Width), Math.Round(Height));
    }
}
