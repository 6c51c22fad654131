// Stands in for SciChart's DataPointInfo (the points a DataPointSelectionModifier selects), which
// stubs/SciChart does not have yet; delete this file once the stand-in there supplies it.
namespace SciChart.Charting.ChartModifiers
{
    /// <summary>
    /// One selected data point; SpectrumTabViewModel only keeps a collection of them.
    /// </summary>
    public class DataPointInfo
    {
    }
}
