namespace BrimerelFisher.CommonCore.PlotCore.Renderers;

/// <summary>
/// Rectangle item. A null Pen means no outline is drawn, only the brush fill.
/// </summary>
public record RenderRectangle : RenderItem
{
    /// <summary>
    /// Brush
    /// </summary>
    public required PlotBrush Brush { get; init; }

    /// <summary>
    /// Rectangle
    /// </summary>
    public required PlotRectangle Rectangle { get; init; }

    /// <summary>
    /// Pen
    /// </summary>
    public required IPlotPen? Pen { get; init; }
}
