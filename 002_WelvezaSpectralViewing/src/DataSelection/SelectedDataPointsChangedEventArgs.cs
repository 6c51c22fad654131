/*
 * Event data that carries the selected points, as a sequence that is passed in and stored.
 */
using System;
using System.Collections.Generic;

namespace Welveza.SpectralViewing.DataSelection;

public class SelectedDataPointsChangedEventArgs : EventArgs
{
    public SelectedDataPointsChangedEventArgs(IEnumerable<ISelectedChartDataPoint> selectedDataPoints)
    {
        SelectedDataPoints = selectedDataPoints;
    }

    public IEnumerable<ISelectedChartDataPoint> SelectedDataPoints { get; }
}
