using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers;

/// <summary>
/// Ellipse item. The axis values are stored as given, and the pen is an IRenderPen rather than an
/// IPlotPen.
/// </summary>
public record RenderEllipse : RenderItem
{
    /// <summary>
    /// Brush
    /// </summary>
    public required PlotBrush Brush { get; init; }

    /// <summary>
    /// Pen
    /// </summary>
    public required IRenderPen Pen { get; init; }

    /// <summary>
    /// Point
    /// </summary>
    public required PlotPoint Point { get; init; }

    /// <summary>
    /// Horizontal Axis
    /// </summary>
    public required double HorizontalAxis { get; init; }

    /// <summary>
    /// Vertical Axis
    /// </summary>
    public required double VerticalAxis { get; init; }
}
