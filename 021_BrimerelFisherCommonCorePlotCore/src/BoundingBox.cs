using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A box in whole pixels (Top is the smaller screen y), as kept in a ClashBox and returned for a drawn label.
    /// </summary>
    public class BoundingBox : Box<int>, IBox
    {
    }
}
