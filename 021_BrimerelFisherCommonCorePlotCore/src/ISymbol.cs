namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Interface for Symbol objects
    /// </summary>
    public interface ISymbol
    {
        /// <summary>
        /// Method to hit test a symbol
        /// </summary>
        /// <param name="point">the test point</param>
        /// <param name="centerX">x coordinate of center of symbol</param>
        /// <param name="centerY">y coordinate of center of symbol</param>
        /// <returns>True if the point is within this object.</returns>
        bool HitTest(PlotPoint point, int centerX, int centerY);
        /// <summary>
        /// Gets or sets the Diameter of the symbol (same width and height)
        /// </summary>
        int Diameter { get; set; }
    }
}
