namespace BrimerelFisher.CommonCore.PlotCore;

/// <summary>
/// Describes what type of text rendering occurs.
/// </summary>
internal enum TextSectionStyle
{
    /// <summary>
    /// Render with a normal font size and rendering position.
    /// </summary>
    Normal,

    /// <summary>
    /// Render in smaller text and render it just below the baseline.
    /// </summary>
    Subscript,

    /// <summary>
    /// Render smaller text situated just above the baseline.
    /// </summary>
    Superscript
}
