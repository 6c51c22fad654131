/*
 * Hands out drawing pens for peaks from a ColoredPeakArray. The factory wraps the data if it is
 * one, and otherwise uses a newly built ColoredPeakArray. GetPen builds a new pen from the colour
 * at the peak's index and otherwise returns the shared stock black pen, which FreePen leaves
 * undisposed.
 */
using System;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot;

internal static class PenFromColorCreatorFactory
{
    public static IPeakPen ColorSupplier(IXYData data)
    {
        return new PenFromColorCreator(data as ColoredPeakArray ?? new ColoredPeakArray());
    }
}

internal class PenFromColorCreator : IPeakPen, IDisposable
{
    private readonly ColoredPeakArray _coloredPeakArray;

    internal PenFromColorCreator(ColoredPeakArray colors)
    {
        _coloredPeakArray = colors;
    }

    public void Dispose()
    {
    }

    public Pen GetPen(int index)
    {
        if (_coloredPeakArray != null)
        {
            var colors = _coloredPeakArray.ColorArray();
            // Only the upper bound is checked here; an index at or past the end of the colour
            // array gets black.
            if ((colors != null) && (index < colors.Length))
                return new Pen(colors[index]);
        }

        return Pens.Black;
    }

    /// <summary>
    /// Frees a pen returned by GetPen; the shared stock black pen is left undisposed.
    /// </summary>
    public void FreePen(Pen pen)
    {
        if (!ReferenceEquals(pen, Pens.Black))
            pen.Dispose();
    }

    public bool IsInitialized => true;
}
