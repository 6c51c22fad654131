using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers;

/// <summary>
/// Exact-rectangle item. As a record it has value equality, comparing Brush, Pen and Rectangle with
/// their own Equals.
/// </summary>
public record RenderRectangleExact : RenderItem
{
    /// <summary>
    /// Brush
    /// </summary>
    public required PlotBrush Brush { get; init; }

    /// <summary>
    /// Pen
    /// </summary>
    public required IPlotPen Pen { get; init; }

    /// <summary>
    /// Rectangle
    /// </summary>
    public required PlotRectangleExact Rectangle { get; init; }
}
