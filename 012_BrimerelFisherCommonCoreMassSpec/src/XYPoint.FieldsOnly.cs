namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// X and Y values for data
    /// </summary>
    /// 
    public struct XYPoint
    {
        /// <summary>
        /// The x value
        /// </summary>
        /// 
        public double X;

        /// <summary>
        /// The Y value
        /// </summary>
        /// 
        public double Y;
    }
}
