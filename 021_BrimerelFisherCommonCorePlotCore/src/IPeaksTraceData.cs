namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// IPeaksTraceData Interface
    /// </summary>
    public interface IPeaksTraceData : Interfaces.IXYData
    {
        /// <summary>
        /// Gets IPeakPoint
        /// </summary>
        PeaksPoint this[int point]{ get;}
    }

}
