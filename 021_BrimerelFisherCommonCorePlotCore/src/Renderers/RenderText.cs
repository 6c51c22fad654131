namespace BrimerelFisher.CommonCore.PlotCore.Renderers;

/// <summary>
/// Aligned text item with whole-number coordinates. Its properties use set, not init, so a recorded
/// item can still be changed after it is added.
/// </summary>
public record RenderText : RenderItem
{
    /// <summary>
    /// Text
    /// </summary>
    public required string Text { get; set; }

    /// <summary>
    /// Font
    /// </summary>
    public required PlotFont Font { get; set; }

    /// <summary>
    /// Brush
    /// </summary>
    public required PlotBrush Brush { get; set; }

    /// <summary>
    /// X
    /// </summary>
    public required int X { get; set; }

    /// <summary>
    /// Y
    /// </summary>
    public required int Y { get; set; }

    /// <summary>
    /// Alignment
    /// </summary>
    public required PlotTextAlignment Alignment { get; set; }
}
