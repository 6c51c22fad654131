/*
 * Labels a chart's x axis with names taken by index from an array, so x value 0 shows the first
 * name; negative or too-large values show nothing.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace Welveza.Oso;

public class SummaryThresholdFilterXAxisLabelProvider : LabelProviderBase
{
    readonly string[] _labels;

    public SummaryThresholdFilterXAxisLabelProvider(string[] labels)
    {
        _labels = labels;
    }
    
    /// <summary>
    /// Convert.ToInt32 rounds to the nearest integer with ties to even, so 1.5 and 2.5 both select
    /// the label at index 2.
    /// </summary>
    public override string FormatLabel(IComparable dataValue)
    {
        var dataLabelAsInt = Convert.ToInt32(dataValue);
        if (dataLabelAsInt < 0) return "";
        return dataLabelAsInt < _labels.Length ? _labels[dataLabelAsInt] : "";
    }

    public override string FormatCursorLabel(IComparable dataValue)
    {
        var dataValueAsInt = Convert.ToInt32(dataValue);
        if (dataValueAsInt < 0) return "";
        return dataValueAsInt < _labels.Length ? _labels[dataValueAsInt] : "";
    }
}
