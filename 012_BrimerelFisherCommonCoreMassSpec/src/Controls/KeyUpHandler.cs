/*
 * Maps released keys on a plot control: Up expands and Down contracts the plot vertically by 2,
 * each followed by a repaint. On controls implementing IUndoRedo, B undoes and F redoes.
 */
using System.Windows.Forms;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    internal static class KeyUpHandler
    {
        internal static void HandleKeyUp(Control control, Keys key, GraphPlotBase plot)
        {
            if (key == Keys.Up)
            {
                plot.ExpandVertical(2);
                control.Invalidate();
            }

            if (key == Keys.Down)
            {
                plot.ContractVertical(2);
                control.Invalidate();
            }

            if (control is IUndoRedo undoRedo)
            {
                if (key == Keys.B)
                {
                    undoRedo.UnDo();
                }

                if (key == Keys.F)
                {
                    undoRedo.ReDo();
                }
            }
        }
    }
}
