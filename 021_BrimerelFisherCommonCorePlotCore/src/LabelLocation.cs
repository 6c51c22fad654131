namespace BrimerelFisher.CommonCore.PlotCore;

/// <summary>
/// Selects where a peak label sits relative to its bar.
/// </summary>
public enum LabelLocation
{
    /// <summary>
    /// Place the label near the top of the bar at the top of the bar.
    /// </summary>
    TopWithinBar,

    /// <summary>
    /// Place the label near the top of the bar but strictly inside the bar
    /// </summary>
    StrictlyWithinBarTop,

    /// <summary>
    /// Place the label closer to the peak by the height of the label.
    /// </summary>
    Above,

    /// <summary>
    /// No location chosen; treated as Above.
    /// </summary>
    Unset
}
