namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <summary>
/// Describes the type of marker to be used both for when it's time to draw and for dialogs.
/// </summary>
public enum MarkerStyle
{
    /// <summary>
    /// Marker shapes. Box draws an outline only, while FilledBox also fills the box.
    /// </summary>
    HorizontalLine,
    VerticalLine,
    DiagonalLine,
    Box,
    FilledBox
}
