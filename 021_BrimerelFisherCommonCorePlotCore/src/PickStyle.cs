namespace BrimerelFisher.CommonCore.PlotCore;

/// <summary>
/// Lists the ways that the Select tool may work.
/// </summary>
public enum PickStyle
{
    /// <summary>
    /// No selection style selected for some reason.
    /// </summary>
    Invalid,

    /// <summary>
    /// Automatic selection, the PlotChart will decide based upon the situation.
    /// </summary>
    Automatic,

    /// <summary>
    /// Horizontal selection of a region.
    /// </summary>
    Horizontal,

    /// <summary>
    /// Vertical selection of a region.
    /// </summary>
    Vertical,

    /// <summary>
    /// Diagonal (not supported), selection of a region.
    /// </summary>
    Diagonal,

    /// <summary>
    /// An undemarcated rectangular region, but a fixed width.
    /// </summary>
    Box,

    /// <summary>
    /// Deprecated, selection of a peak.
    /// </summary>
    PeakPick,

    /// <summary>
    /// Start dragging a rectangular region of fixed size.
    /// </summary>
    FixedBox,

    /// <summary>
    /// Deprecated, peak pick by hand.
    /// </summary>
    ManualPeakPick,

    /// <summary>
    /// Not implemented yet.
    /// </summary>
    WideVertical,

    /// <summary>
    /// Not implemented yet.
    /// </summary>
    WideHorizontal,

    /// <summary>
    /// Not implemented yet.
    /// </summary>
    WideNeutralLoss,

    /// <summary>
    /// Deprecated, peak pick by hand, but always the same size and adds on each click.
    /// </summary>
    ManualAddPeak,

    /// <summary>
    /// Drag a line from one point to another.
    /// </summary>
    SingleArrow,

    /// <summary>
    /// Create geometric shapes.
    /// </summary>
    GeometricDrawing,

    /// <summary>
    /// Select a size region of the page.
    /// </summary>
    Image
}
