namespace BrimerelFisher.CommonCore.PlotCore.Renderers;

/// <summary>
/// Wraps the window APIs to provide a proper text measurement for MeasureString.
/// </summary>
public interface ITextMetricProvider
{
    /// <summary>
    /// Public form of text measurement used by renderers; the angle sets the text rotation.
    /// </summary>
    PlotSize MeasureString(string text, PlotFont font, double angle, bool exactMeasure);
}
