namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <summary>
/// Defines the X, Y position of a text boundingbox a shape anchors to.
/// </summary>
public enum YAnchor
{
    /// <summary>
    /// The Y position is the top of the text box.
    /// </summary>
    TopY,

    /// <summary>
    /// The Y position is the center of the text box.
    /// </summary>
    CenterY,

    /// <summary>
    /// The Y position is the bottom of the text box.
    /// </summary>
    BottomY
}
