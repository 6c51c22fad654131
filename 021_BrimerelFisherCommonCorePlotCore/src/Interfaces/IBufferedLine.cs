namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <summary>
/// Describes a shape composed of short line segments.
/// </summary>
/// <remarks>
/// ILine segments are drawn by incrementing a pointer X,Y. Pixel lines are always drawn to higher 16 bit X or Y values. The X, Y values are stored in the bottom and top 16 bits of the 32 bit array.
/// </remarks>
public interface IBufferedLine
{
    /// <summary>
    /// Move the current point to the new location.
    /// </summary>
    void MoveTo(double startX, double startY);

    /// <summary>
    /// Draws from the current point to the end point with the given pen.
    /// </summary>
    void LineTo(IPlotRender dc, PlotPen pen, double endX, double endY);

    /// <summary>
    /// Finish the line segment.
    /// </summary>
    void FlushLine();

    /// <summary>
    /// Restart with a new line.
    /// </summary>
    void BeginPath();

    /// <summary>
    /// Move the end of the current line to the location.
    /// </summary>
    void PathTo(double x, double y);

    /// <summary>
    /// Returns the point where the next segment will start.
    /// </summary>
    PlotPoint GetCurrentPosition();
    /// <summary>
    /// Fills the path built by BeginPath and PathTo with the brush.
    /// </summary>
    void ClosePath(IPlotRender dc, PlotBrush brush);
}
