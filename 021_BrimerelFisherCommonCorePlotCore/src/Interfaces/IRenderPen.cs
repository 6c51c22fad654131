namespace BrimerelFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// A pen made by a render for its own device (see IPlotRender.CreatePen); dispose it when done.
    /// </summary>
    public interface IRenderPen : IPlotPen, IDisposable
    {
    }
}
