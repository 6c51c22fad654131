namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Marker styles
    /// </summary>
    /// 
    public enum MarkerStyle
    {
        /// <summary>
        /// Horizontal line
        /// </summary>
        /// 
        HorizontalLine = 0,

        /// <summary>
        /// Vertical line
        /// </summary>
        /// 
        VerticalLine,

        /// <summary>
        /// Diagonal Line
        /// </summary>
        /// 
        DiagonalLine,

        /// <summary>
        /// Box, just an outline
        /// </summary>
        /// 
        Box,

        /// <summary>
        /// Filled Box, a rectangle replacing colored pixels
        /// </summary>
        /// 
        FilledBox
    }
}
