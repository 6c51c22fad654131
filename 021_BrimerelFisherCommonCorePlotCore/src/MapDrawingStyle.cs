namespace BrimerelFisher.CommonCore.PlotCore;

/// <summary>
/// Chooses how several scans are drawn together. Separate and ColoredSeparate use each graph's own
/// y offset. The other styles draw scans behind each other with a calculated X and Y offset, so
/// each later scan needs that offset.
/// </summary>
public enum MapDrawingStyle
{
    /// <summary>
    /// The graphs are repeatedly overlaid, using their natural y-offset. This is the default.
    /// </summary>
    Separate,
    /// <summary>
    /// The graphs are repeatedly overlaid, using their natural y-offset and using special colors.
    /// </summary>
    ColoredSeparate,
    /// <summary>
    /// The graphs are behind each other using a calculated X and Y offset.
    /// </summary>
    Wireframe,
    /// <summary>
    /// The graphs are behind each other using a calculated X and Y offset. The first scan is drawn with a full background, subsequent scans are drawn with white, the same as the background, so that overlapping areas are drawn white.
    /// </summary>
    HiddenLine,
    /// <summary>
    /// The graphs are behind each other using a calculated X and Y offset. Each later scan is drawn with a slightly lighter grayscale color. Scans are drawn from the back to the front. If the area is blank, draw the scan color, otherwise, shade with white 75% of the scan color.
    /// </summary>
    Shaded,
    /// <summary>
    /// These are all drawn shaded. This adds a drawn line at 8 pixels from the left of the frame. but only if there is data drawn into the area. The first line drawn is full dark black, with each line drawn thereafter is lighter and lighter. Make a list of all places where a line is drawn (X), start with black, and on subsequent scan profiles, subsequent gray scales. If X is in the list, do not draw.
    /// </summary>
    ShadedLined,
    /// <summary>
    /// This option allow for a density colour graph where the bitmap has the scan nearest the front is drawn limiting the scan one pixel in the Y axis. For each subsequent scan, (90%^scan number) the pixel size is increased by 10% until the limit is reached  and the scan is drawn through the Y axis position of each peak.
    /// </summary>
    Density
}
