namespace BrimerelFisher.CommonCore.PlotCore;

/// <summary>
/// Indicates an item that has an alignment action.
/// </summary>
/// <remarks>
/// The PlotChart LegendInfo class maintains a list of LegendItem wrappers.
/// These describe how the line position and text change as the width of the surrounding list or page changes.
/// </remarks>
internal enum LegendItemAlignment
{
    /// <summary>
    /// No alignment action.
    /// </summary>
    None,

    /// <summary>
    /// Start a line after the previous.
    /// </summary>
    AfterPrevious,

    /// <summary>
    /// Indent to center alignment.
    /// </summary>
    Center,

    /// <summary>
    /// Indent to right alignment
    /// </summary>
    Right
}
