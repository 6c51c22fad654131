/*
 * Adapts SciChart's rubber-band zoom so that a left drag without Control zooms only the X-axis,
 * while a Control drag zooms both axes. A Control-only drag also switches the Y-axes to fixed
 * ranging. The down, move and up handlers all ignore events while exactly Shift is held. After any
 * release made without exactly Control, Y-axes return to automatic ranging unless
 * AllowManualRangeLimits is true.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Extensions;
using SciChart.Core.Utility.Mouse;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Welveza.SpectralViewing
{
    public class RubberBandXyZoomModifierExtension : RubberBandXyZoomModifier
    {
        public static readonly DependencyProperty AllowManualRangeLimitsProperty =
            DependencyProperty.Register(nameof(AllowManualRangeLimits), typeof(bool), typeof(RubberBandXyZoomModifierExtension), new PropertyMetadata(default(bool)));

        public bool AllowManualRangeLimits
        {
            get => (bool)GetValue(AllowManualRangeLimitsProperty);
            set => SetValue(AllowManualRangeLimitsProperty, value);
        }

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            // Zoom only on left-click
            // Zoom only Y-axis on control-click

            if (e.MouseButtons == MouseButtons.Left && Keyboard.Modifiers != ModifierKeys.Shift)
            {
                // Control held, alone or with other keys, gives a two-dimensional zoom; without it
                // only the X range changes.
                IsXAxisOnly = !Keyboard.Modifiers.HasFlag(ModifierKeys.Control);

                if (YAxes.Any() && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    // Setting AutoRange to Never keeps the Y range drawn by the rubber band from
                    // being recalculated from the data; it stays Never until a later non-Control
                    // release resets it.
                    YAxes.ForEachDo(x => x.AutoRange = AutoRange.Never);
                }

                base.OnModifierMouseDown(e);
            }
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.Shift)
            {
                base.OnModifierMouseMove(e);
            }
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.Shift)
            {
                base.OnModifierMouseUp(e);

                // Set Y-axes to auto range if user didn't do zoom with 'ctrl'
                // and user didn't explicitly set manual range.

                if (Keyboard.Modifiers != ModifierKeys.Control)
                {
                    // With manual limits allowed, the current Y ranges are kept; otherwise Always
                    // lets the Y-axes refit to the data shown after an X-only zoom.
                    if (!AllowManualRangeLimits)
                    {
                        if (YAxes.Any())
                        {
                            YAxes.ForEachDo(x => x.AutoRange = AutoRange.Always);
                        }
                    }
                }
            }
        }
    }
}
