namespace BrimerelFisher.CommonCore.PlotCore;

/// <summary>
/// Describes what type of spectrum is represented,continuous or profile.
/// </summary>
public enum SpectrumStyle
{
    /// <summary>
    /// Not shown.
    /// </summary>
    AutoStyle,

    /// <summary>
    /// Profile represents continuous data .
    /// </summary>
    ProfileStyle,

    /// <summary>
    /// Stick represents centroid data.
    /// </summary>
    StickStyle,

    /// <summary>
    /// No comment text describes this style, so look at the code that draws it before you depend on
    /// what it does.
    /// </summary>
    ShadeStyle
}
