/*
 * Maps whole-number axis positions to the label strings passed in. Any position outside the array
 * shows an empty string, for tick labels and cursor labels alike.
 */
using System;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace Welveza.Oso;

public class SummaryThresholdFilterXAxisLabelProviderlProvider : LabelProviderBase
{
    private readonly string[] _labels;

    public SummaryThresholdFilterXAxisLabelProviderlProvider(string[] labels)
    {
        this._labels = labels;
    }
    public override string FormatLabel(IComparable dataValue)
    {
        // Fractional values round to the nearest integer, with ties going to the even one, so 1.5
        // and 2.5 both map to index 2.
        var ordinal = Convert.ToInt32(dataValue);
        if (ordinal < 0) return "";
        return ordinal < this._labels.Length ? this._labels[ordinal] : "";
    }

    /// <summary>
    /// Repeats the FormatLabel lookup inline, so both methods must change together.
    /// </summary>
    public override string FormatCursorLabel(IComparable dataValue)
    {
        var ordinal = Convert.ToInt32(dataValue);
        if (ordinal < 0) return "";
        return ordinal < this._labels.Length ? this._labels[ordinal] : "";
    }
}
