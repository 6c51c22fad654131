namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Use with PlotPen to take the color from the instance to draw the next thing,
    /// and store the draw result in the same pen.  
    /// This allows a routine like to paint the peaks in the color picked in Chromatogram editor on Trace 1.
    /// </summary>
    internal interface IPeakColorSelector
    {
        /// <summary>
        /// Returns the pen to use for drawing at position x.
        /// </summary>
        PlotPen GetPen(double x);
    }
}
