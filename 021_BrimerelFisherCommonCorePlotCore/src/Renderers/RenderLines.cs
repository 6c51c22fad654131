namespace BrimerelFisher.CommonCore.PlotCore.Renderers;

/// <summary>
/// All segments share one pen. Record equality compares the Lines array by reference, not by its
/// contents.
/// </summary>
public record RenderLines : RenderItem
{
    /// <summary>
    /// Pen
    /// </summary>
    public required IPlotPen Pen { get; init; }

    /// <summary>
    /// Lines
    /// </summary>
    public required PlotLine[] Lines { get; init; }
}
