/*
 * Formats histogram axis values as multiples of the cell width, rounding each value up first.
 */
using System;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Core.Extensions;

namespace Welveza.Oso;

public class HistogramCellWidthXAxisLabelProviderlProvider : LabelProviderBase
{
    public int CellWidth { get; set; }

    public override string FormatLabel(IComparable dataValue)
    {
        // Example: with CellWidth 5, a value of 2.3 rounds up to 3 and prints "15".
        return ((int)Math.Ceiling(dataValue.ToDouble()) * this.CellWidth).ToString();
    }
    
    /// <summary>
    /// Cursor labels use the same text as tick labels.
    /// </summary>
    public override string FormatCursorLabel(IComparable dataValue)
    {
        return this.FormatLabel(dataValue);
    }
}
