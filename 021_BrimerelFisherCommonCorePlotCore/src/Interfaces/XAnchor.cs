namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <summary>
/// Defines the X, Y position of a text boundingbox a shape anchors to.
/// </summary>
public enum XAnchor
{
    /// <summary>
    /// The X position is the left side of the text box.
    /// </summary>
    LeftX,

    /// <summary>
    /// The X position is the center of the text box.
    /// </summary>
    CenterX,

    /// <summary>
    /// The X position is the right side of the text box.
    /// </summary>
    RightX
}
