/*
 * Rubber band zoom that ignores the mouse while only Shift is held, and zooms the X axis alone
 * unless Control is held.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;
using System.Windows.Input;

namespace Welveza.Oso
{
    public class RubberBandXyZoomModifierExtension : RubberBandXyZoomModifier
    {
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            // Modifier checks are exact matches: Shift with Control does not count as Shift, and
            // Control with Alt gives an X-only zoom. Buttons other than the left one never reach
            // the base.
            if (e.MouseButtons == MouseButtons.Left && (Keyboard.Modifiers != ModifierKeys.Shift))
            {
                if (Keyboard.Modifiers != ModifierKeys.Control)
                {
                    IsXAxisOnly = true;
                }
                else
                {
                    IsXAxisOnly = false;
                }

                base.OnModifierMouseDown(e);
            }
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            // Move and up events are also dropped while Shift is held, even in the middle of a
            // drag.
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
            }
        }
    }
}
