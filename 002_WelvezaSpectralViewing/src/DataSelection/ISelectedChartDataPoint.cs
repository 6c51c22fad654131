using SciChart.Charting.Model.ChartSeries;
using System;
namespace Welveza.SpectralViewing.DataSelection
{
    /// <summary>
    /// A single data point picked on the chart, tied to its series by ID.
    /// </summary>
    public interface ISelectedChartDataPoint
    {
        /// <summary>
        /// The ID of the parent <see cref="IRenderableSeriesViewModel"/> 
        /// </summary>
        Guid SeriesId { get; }
        /// <summary>
        /// X Value of this point
        /// </summary>
        double XValue { get; }
        /// <summary>
        /// Y Value of this point
        /// </summary>
        double YValue { get; }
    }
}
