/*
 * Extends the chart's rubber-band XY zoom so that outside code can react to each zoom the user
 * performs by subscribing to ZoomPerformed.
 */
using System;
using System.Windows;
using SciChart.Charting.ChartModifiers;

namespace Welveza.Oso.ViewModels
{
    public class EventRubberBandXyZoomModifier : RubberBandXyZoomModifier
    {
        public event EventHandler<EventArgs> ZoomPerformed;

        public override void PerformZoom(Point startPoint, Point endPoint)
        {
            base.PerformZoom(startPoint, endPoint);
            // The event fires after the base zoom call returns, and only when a handler is
            // attached.
            ZoomPerformed?.Invoke(this, EventArgs.Empty);
        }
    }
}
