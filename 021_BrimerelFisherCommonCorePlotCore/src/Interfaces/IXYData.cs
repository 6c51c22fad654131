namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <summary>
/// Supports generic indirect collections of X/Y data points.
/// </summary>
public interface IXYData
{
    /// <summary>
    /// Gets a point object from the collection
    /// </summary>
    XYPoint Point(int index);

    /// <summary>
    /// Gets the X value of a point.
    /// </summary>
    double X(int index);

    /// <summary>
    /// Gets the Y value of a point.
    /// </summary>
    double Y(int index);

    /// <summary>
    /// Gets the total of all the displayable points.
    /// (Three points of zero X, zero Y, MaxValue,MaxValue are added internally for
    /// auto scaling.)
    /// </summary>
    int Length { get; }

    /// <summary>
    /// Gets or sets how much to subtract from Length to get number of displayable points.
    /// </summary>
    int CountAdditionalPoints { get; set; }

    /// <summary>
    /// These minimum and maximum queries may see the extra scaling points counted in Length. Check
    /// CountAdditionalPoints before relying on them.
    /// </summary>
    double GetMaximumY();

    double GetMinimumY();

    int GetIndexOfMinimumY();

    int GetIndexOfMaximumY();

    /// <summary>
    /// X ranges are in data units, from startRange to endRange.
    /// </summary>
    double GetMaximumYOverXRange(double startRange, double endRange);

    /// <summary>
    /// Returns the lowest and highest Y within the X range together.
    /// </summary>
    DoubleRange GetLimitsOverXRange(double startRange, double endRange);

    double GetMinimumYOverXRange(double startRange, double endRange);

    /// <summary>
    /// Limits of Y over all the points.
    /// </summary>
    DoubleRange GetLimitsOfY();

    /// <summary>
    /// Gets the index of the point with the maximum Y value over the x range.
    /// </summary>
    int GetIndexOfMaximumYOverXRange(double startRange, double endRange);

    /// <summary>
    /// Get the absolute value of maximum over the x range.
    /// </summary>
    double GetAbsoluteMaximumYOverXRange(double startRange, double endRange);

    #region DATAPAIRS

    /// <summary>
    /// Find the point whose x value starts the absolute range specified.
    /// </summary>
    int FindPoint(double find);

    /// <summary>
    /// Find a peak after(in x order) the specified x.
    /// </summary>
    /// <remarks>Used by PlotChart detect peak to find the dominant trace as the first point in a trace
    /// valleys combined into other traces have one additional scan at the front.
    /// </remarks>
    int FindFirstPeak(double start);

    /// <summary>
    /// Get the first point after the start of a range.
    /// </summary>
    int FindFirstPointAfterStart(double rangeStart, double rangeEnd);
    #endregion
}
