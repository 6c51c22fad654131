namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <summary>
/// Enumerates ways to surround a drawing.
/// </summary>
public enum RenderSection
{
    /// <summary>
    /// At the beginning of trace drawing.
    /// </summary>
    TraceStart,
    /// <summary>
    /// At the end of trace drawing.
    /// </summary>
    TraceEnd,

    /// <summary>
    /// At the beginning of peak labelling or axis drawing
    /// </summary>
    AxisStart,
    /// <summary>
    /// At the end of peak labelling or axis drawing
    /// </summary>
    AxisEnd,

    /// <summary>
    /// Before drawing markers.
    /// </summary>
    MarkersStart,
    /// <summary>
    /// After drawing markers.
    /// </summary>
    MarkersEnd
}
