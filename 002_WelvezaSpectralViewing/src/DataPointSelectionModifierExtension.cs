/*
 * Restricts SciChart's data-point selection to right-button presses made while exactly Control is
 * held. Matching down and up events are forwarded to the base modifier, and the up event is marked
 * handled when the pointer moved between press and release.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;
using System.Windows;
using System.Windows.Input;

namespace Welveza.SpectralViewing
{
    public class DataPointSelectionModifierExtension : DataPointSelectionModifier
    {
        private Point _startPoint;

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            // Click and drag with control key.

            if (e.MouseButtons == MouseButtons.Right && Keyboard.Modifiers == ModifierKeys.Control)
            {
                base.OnModifierMouseDown(e);
                // The press position is kept for mouse-up, and it is updated only by qualifying
                // presses.
                _startPoint = e.MousePoint;
            }
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            // Click and drag with control key.

            if (e.MouseButtons == MouseButtons.Right && Keyboard.Modifiers == ModifierKeys.Control)
            {
                base.OnModifierMouseUp(e);

                // A release at the press point leaves Handled as the base call set it.
                if (_startPoint != e.MousePoint)
                {
                    e.Handled = true;
                }
            }
        }
    }
}
