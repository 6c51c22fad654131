namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <summary>
/// Settings shared by a group of labels for pointer lines, elbow markers, collision tests and
/// shifting.
/// </summary>
public interface ILabelAttributes
{
    /// <summary>
    /// When true, a line joins the label to its point.
    /// </summary>
    bool JoiningLine { get; set; }
    bool VerticalPointerLinePermitted { get; set; }
    /// <summary>
    /// Margin in pixels kept around a vertical marker.
    /// </summary>
    int VerticalMarkerMargin { get; set; }
    bool Boxed { get; set; }

    /// <summary>
    /// Gets or sets to flag that label should always be drawn inside graph - getting  the label in any case - providing
    /// client code doesn't change it's position the label will be forced in when ready to draw it.
    /// </summary>
    bool ForceInGraph { get; set; }

    /// <summary>
    /// When true, a label may sit below the apex of its peak.
    /// </summary>
    bool AllowLabelsBelowPeakApex { get; set; }

    /// <summary>
    /// When true, elbow markers may be used after a label has been moved.
    /// </summary>
    bool ElbowMarkersPermitted { get; set; }

    /// <summary>
    /// IGraph thermoformat property makes it harder to use glyphs in Flash. use a number constant.
    /// </summary>
    int ElbowMarkerShapes { get; set; }

    /// <summary>
    /// Gets or sets Minumum labels may be moved before an elbow marker must be used to protect the diagonal pointer.
    /// </summary>
    int ProtectElbowDiagonal { get; set; }

    /// <summary>
    /// set false if collision detection not required
    /// </summary>
    bool TestCollision { get; set; }

    /// <summary>
    /// set false if ClashBox detection not wanted
    /// </summary>
    bool TestClashBox { get; set; }

    /// <summary>
    /// set true if allowed to shift to get clearance
    /// </summary>
    bool PermitShift { get; set; }

    /// <summary>
    /// How far out a shift can be attempted.
    /// </summary>
    double MaxCharacterShift { get; set; }

    /// <summary>
    /// Gets or sets how far the point may be moved to permit it to be labeled.
    /// </summary>
    int MaxShift { get; set; }

    /// <summary>
    /// Gets or sets property determining whether to allow multiple labels at same pixel if multiple peaks in this pixel.
    /// </summary>
    bool PermitMultipleLabelsAtSamePixel { get; set; }

    /// <summary>
    /// When true, the label is drawn even if the placement tests fail.
    /// </summary>
    bool DrawAlways { get; set; }
}
