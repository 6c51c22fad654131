using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A marker shape that can draw itself centred on a pixel.
    /// </summary>
    public abstract class PlotSymbol
    {
        internal abstract void Draw(IPlotRender context, IRenderPen pen, PlotBrush brush, int x, int y);
    }
}
