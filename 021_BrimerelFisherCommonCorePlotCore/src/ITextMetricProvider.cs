namespace BrimerelFisher.CommonCore.PlotCore;

/// <summary>
/// Wraps the window APIs to provide a proper text measurement for MeasureString.
/// </summary>
internal interface ITextMetricProvider
{
    /// <summary>
    /// Measures text at an angle. exactMeasure asks for an exact measurement rather than an
    /// estimate.
    /// </summary>
    PlotSize MeasureString(string text, PlotFont plotFont, double angle, bool exactMeasure);
}
