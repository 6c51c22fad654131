/*
 * Changes zoom-to-extents so that, when AllowManualRangeLimits is true and a parent surface
 * exists, each axis animates to its VisibleRangeLimit instead of the data extents. Otherwise the
 * base behaviour runs unchanged.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Axes;
using System;
using System.Windows;

namespace Welveza.SpectralViewing
{
    public class ZoomExtentsModifierExtension : ZoomExtentsModifier
    {
        public static readonly DependencyProperty AllowManualRangeLimitsProperty =
            DependencyProperty.Register(nameof(AllowManualRangeLimits), typeof(bool), typeof(ZoomExtentsModifierExtension), new PropertyMetadata(default(bool)));
        public bool AllowManualRangeLimits
        {
            get { return (bool)GetValue(AllowManualRangeLimitsProperty); }
            set { SetValue(AllowManualRangeLimitsProperty, value); }
        }

        protected override void PerformZoom()
        {
            if (!AllowManualRangeLimits || ParentSurface == null)
            {
                base.PerformZoom();
                return;
            }

            // IsAnimated selects a 500 ms animation; otherwise TimeSpan.Zero is passed.
            var duration = IsAnimated ? TimeSpan.FromMilliseconds(500.0) : TimeSpan.Zero;

            var yAxes = ParentSurface.YAxes;
            if (yAxes != null && yAxes.Count > 0)
            {
                foreach (var ax in yAxes)
                {
                    // Y-axes without a limit keep their current range rather than zooming to the
                    // data.
                    if (ax.VisibleRangeLimit != null)
                    {
                        ax.AnimateVisibleRangeTo(ax.VisibleRangeLimit, duration, null);
                    }
                }
            }

            // The X-axis follows the same rule and is left unchanged when it has no limit.
            if (ParentSurface.XAxis.VisibleRangeLimit != null)
            {
                ParentSurface.XAxis.AnimateVisibleRangeTo(ParentSurface.XAxis.VisibleRangeLimit, duration, null);
            }
        }
    }
}
