/*
 * Limits SciChart's data point selection to the right mouse button, so left and middle presses and
 * releases never reach the base selection logic, and remembers where each right press started.
 */
using SciChart.Core.Utility.Mouse;
using SciChart.Charting.ChartModifiers;

namespace Welveza.Oso;

/// <summary>
/// This allows the datapointselection modifier NOT to respond to middle mouse point selection
/// </summary>
class SpectrumFitDataPointSelectionModifierExtension: DataPointSelectionModifier
{
    private System.Windows.Point _startPoint;

    public override void OnModifierMouseDown(ModifierMouseArgs e)
    {
        if (e.MouseButtons == MouseButtons.Right){
            base.OnModifierMouseDown(e);
            _startPoint = e.MousePoint;
        }
    }

    public override void OnModifierMouseUp(ModifierMouseArgs e)
    {
        if (e.MouseButtons == MouseButtons.Right)
        {
            base.OnModifierMouseUp(e);
            // A release away from the press point is a drag rather than a click, so the event is
            // marked handled after selection runs.
            if (_startPoint != e.MousePoint)
                e.Handled = true;
        }
    }
}
