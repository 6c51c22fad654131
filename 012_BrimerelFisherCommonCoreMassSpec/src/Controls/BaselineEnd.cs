namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Enum to specify the end of a baseline
    /// </summary>
    /// 
    public enum BaselineEnd
    {
        /// <summary>
        /// Left end
        /// </summary>
        /// 
        Left,

        /// <summary>
        /// Right end
        /// </summary>
        /// 
        Right
    }
}
