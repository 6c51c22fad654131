/*
 * Limits SciChart's pan to middle-button drags made without exactly Control held. It records the
 * press point so that a release at the same spot is passed on unhandled.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;
using System.Windows;
using System.Windows.Input;

namespace Welveza.SpectralViewing
{
    public class ZoomPanModifierExtension : ZoomPanModifier
    {
        private Point _startPoint;

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            // Disable click and drag with control key.

            if (e.MouseButtons == MouseButtons.Middle && Keyboard.Modifiers != ModifierKeys.Control)
            {
                base.OnModifierMouseDown(e);
                // Only qualifying presses update this value, which the release compares against.
                _startPoint = e.MousePoint;
            }
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            // Disable click and drag with control key.

            if (e.MouseButtons == MouseButtons.Middle && Keyboard.Modifiers != ModifierKeys.Control)
            {
                base.OnModifierMouseUp(e);

                // A release with no movement resets Handled to false after the base call, so the
                // event is not reported as consumed.
                if (_startPoint == e.MousePoint)
                {
                    e.Handled = false;
                }
            }
        }
    }
}
