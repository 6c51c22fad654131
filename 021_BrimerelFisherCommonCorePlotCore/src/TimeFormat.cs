namespace BrimerelFisher.CommonCore.PlotCore;

/// <summary>
/// Describes the various formats for time displayed in labels.
/// </summary>
public enum TimeFormat
{
    /// <summary>
    /// Time in decimal format minutes without any units indicated, just e.g. "10.12345"
    /// </summary>
    DecimalMinutes,

    /// <summary>
    /// Time in decimal format minutes with units, e.g. "10.12345 Min"
    /// </summary>
    DecimalMinutesWithUnits,

    /// <summary>
    /// Time in minutes and seconds, e.g.  "10m35s"
    /// </summary>
    MinutesAndSeconds,

    /// <summary>
    /// Time in seconds, e.g. "10"
    /// </summary>
    Seconds,

    /// <summary>
    /// Time in seconds, e.g. "10 Sec"
    /// </summary>
    SecondsWithUnits
}
