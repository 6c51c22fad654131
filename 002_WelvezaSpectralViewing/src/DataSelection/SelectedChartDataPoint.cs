/*
 * Immutable record of one selected point: the series it belongs to and its X and Y values.
 */
using System;

namespace Welveza.SpectralViewing.DataSelection;

public class SelectedChartDataPoint : ISelectedChartDataPoint
{
    public SelectedChartDataPoint(Guid seriesId, double xValue, double yValue)
    {
        SeriesId = seriesId;
        XValue = xValue;
        YValue = yValue;
    }

    public Guid SeriesId { get; }
    public double XValue { get; }
    public double YValue { get; }
}
