namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <summary>
/// A plotter for general X/Y data. Add traces and then call DataUpdateComplete so scaling and
/// overlays are refreshed.
/// </summary>
public interface IXyPlotter : IPlotterBase
{
    /// <summary>
    /// The XY graph plot that this plotter drives.
    /// </summary>
    XYGraphPlot XYPlot { get; }

    /// <summary>
    /// Gets or sets the style of plot as defined in this enumeration.
    /// </summary>
    XYGraphBase.Style PlotStyle { get; set; }

    /// <summary>
    /// true if want series names in the legend
    /// </summary>
    bool IncludeSeriesNamesInLegend { get; set; }

    /// <summary>
    /// Initializes the plot display.
    /// </summary>
    void InitializePlot();

    /// <summary>
    /// Remove all the traces from the plot.
    /// </summary>
    void RemoveAllTraces();

    /// <summary>
    /// Add traces to the plot
    /// </summary>
    /// <param name="pointsX">First index is the plot number, second index is the X list for that plot</param>
    /// <param name="pointsY">First index is the plot number, second index is the Y list for that plot</param>
    /// <param name="numberOfPlots">Number of rows in the pointsX and pointsY parameters to use when making plots</param>
    /// <returns>PlotChart index of the last trace added, -1 if none added</returns>
    int AddTraces(double[][] pointsX, double[][] pointsY, int numberOfPlots);

    /// <summary>
    /// Refresh the scaling, overlays, etc after all traces added.
    /// </summary>
    void DataUpdateComplete();

    /// <summary>
    /// Reset the scaling for the traces to normal - used when first making
    /// the overlay plot.  The scaling changes in the Trace Editor in such a way
    /// that resetting scaling automatically causes problems.
    /// </summary>
    void ResetScaling();

    /// <summary>
    /// Asks for a redraw after settings change.
    /// </summary>
    void InvalidateVisual();

    /// <summary>
    /// Create a plot for category histogram or bar charts.
    /// </summary>
    /// <param name="categories">Category list</param>
    /// <param name="dataSeries">Series of data</param>
    /// <param name="chartTitle">Chart Title</param>
    /// <param name="legendTextColor">legend text color</param>
    /// <param name="setStyles">flag to specify if styles set</param>
    /// <param name="margin">used in place of constant value</param>
    void CreateCategoryPlot(string[] categories, DataSeries[] dataSeries, string chartTitle,
                            PlotColor legendTextColor, bool setStyles, double margin, double[] numericPositions);
}
