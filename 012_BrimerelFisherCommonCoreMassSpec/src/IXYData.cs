namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// An interface for getting paired data
    /// </summary>
    /// 
    public interface IXYData
    {
        /// <summary>
        /// Gets x,y of the item at the specified index   
        /// </summary>
        /// <param name="index">Index of the item</param>
        /// <returns>X,Y value pair</returns>
        XYPoint Point(int index);

        /// <summary>
        /// Gets the x value of the item at the specified index
        /// </summary>
        /// <param name="index">Index of the item</param>
        /// <returns>X value</returns>
        double X(int index);

        /// <summary>
        /// Gets the y value of the item at the specified index
        /// </summary>
        /// <param name="index">Index of the item</param>
        /// <returns>Y value</returns>
        double Y(int index);

        /// <summary>
        /// Gets index for the given X value
        /// </summary>
        /// <param name="find">Value of x to find</param>
        /// <returns>Index found, or next greater if not found</returns>
        int FindPoint(double find);

        /// <summary>
        /// Gets index for the first peak after the given value
        /// </summary>
        /// <param name="start">Starting x value</param>
        /// <returns>Index found, or -1 if not found</returns>
        int FindFirstPeak(double start);

        /// <summary>
        /// FindFirstPointAfterStart
        /// </summary>
        /// <param name="rangeStart">Range start value</param>
        /// <param name="rangeEnd">Range end value</param>
        int FindFirstPointAfterStart(double rangeStart, double rangeEnd);

        /// <summary>
        /// Gets the length or number of items in the series
        /// </summary>
        int Length { get; }

        /// <summary>
        /// Count of additional points in the series
        /// </summary>
        int CountAdditionalPoints { get; set; }

        /// <summary>
        /// GetMaximumY
        /// </summary>
        /// <returns>Maximum y value</returns>
        double GetMaximumY();

        /// <summary>
        /// GetMinimumY
        /// </summary>
        /// <returns>Minimum Y value</returns>
        double GetMinimumY();

        /// <summary>
        /// Gets the index of maximum y value in the list
        /// </summary>
        /// <returns>Index of the Mmaximum Y</returns>
        int GetIndexOfMaximumY();

        /// <summary>
        /// GetMaximumYOverXRange
        /// </summary>
        /// <param name="startRange">start range value</param>
        /// <param name="endRange">end range value</param>
        /// <returns>Maximum Y in Range</returns>
        double GetMaximumYOverXRange(double startRange, double endRange);


        /// <summary>
        /// Gets the index of maximum y value  over the given range
        /// </summary>
        /// <param name="startRange"> start range value</param>
        /// <param name="endRange">end range value</param>
        /// <returns>Index of the maximum y value</returns>
        int GetIndexOfMaximumYOverXRange(double startRange, double endRange);
    }
}
