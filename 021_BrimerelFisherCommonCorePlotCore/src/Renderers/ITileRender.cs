namespace BrimerelFisher.CommonCore.PlotCore.Renderers;

/// <summary>
/// Allows a client to supply "first" and "continued" drawing for a histogram tile or bar.
/// </summary>
public interface ITileRender
{
    /// <summary>
    /// The first tile of a bar is drawn differently from the tiles that follow it.
    /// </summary>
    void DrawFirstTile(PlotSolidColorBrush brush, PlotPen pen, PlotPoint[] points);

    void DrawNextTile(PlotSolidColorBrush brush, PlotPen pen, PlotPoint[] points);
}
