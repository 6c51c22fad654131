/*
 * Labels axis values as multiples of CellWidth: each value is rounded up to a whole number and
 * then multiplied, so 2.3 with CellWidth 5 reads "15".
 */
using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System.Windows;
using SciChart.Core.Extensions;

namespace Welveza.Oso
{
    public class HistogramCellWidthXAxisLabelProvider : LabelProviderBase
    {
        public int CellWidth { get; set; }
        public override string 
            FormatLabel(IComparable dataValue)
        {
            return ((int)Math.Ceiling(dataValue.ToDouble()) * CellWidth).ToString();
        }

        /// <summary>
        /// Cursor labels use the same format.
        /// </summary>
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }
    }
}
