/*
 * Adds vertical layout state for drawing split text on top of StringSplit: the row spacing, the
 * current row, a draw flag and an optional clip point. NextLine reports Ystart.
 */
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot;

internal abstract class StringDisplay : StringSplit
{
    protected int _ydistance;
    protected int _currentRow;
    protected int _yclipPoint;
    protected bool _shouldDraw;
    protected bool _yclip;

    public StringDisplay(string fullString, string delimiter, Graphics graphics, int xwidth, int distancey,
        int newCurrentRow, bool draw, bool isYclipped, int newYclipPoint) : base(fullString, delimiter, graphics, xwidth)
    {
        _ydistance = distancey;
        _currentRow = newCurrentRow;
        _shouldDraw = draw;
        _yclip = isYclipped;

        // The clip point is stored only when clipping is on; otherwise it stays 0.
        if (isYclipped)
            _yclipPoint = newYclipPoint;
    }

    public int NextLine => Ystart;

    public int Xstart { get; set; }

    public int Ystart { get; set; }
}
