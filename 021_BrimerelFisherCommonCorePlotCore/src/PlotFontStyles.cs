namespace BrimerelFisher.CommonCore.PlotCore;

/// <summary>
/// Describes the rendering style of a font.
/// </summary>
public enum PlotFontStyles
{
    /// <summary>
    /// Normal rendering
    /// </summary>
    Normal,

    /// <summary>
    /// Normal rendering, under the name the SVG render uses
    /// </summary>
    Regular = Normal,

    /// <summary>
    /// Oblique rendering
    /// </summary>
    Oblique,

    /// <summary>
    /// Italic rendering
    /// </summary>
    Italic
}
