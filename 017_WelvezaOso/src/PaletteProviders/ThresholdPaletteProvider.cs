using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Collections;
using System.Windows.Media;

namespace Welveza.Oso.PaletteProviders;

/// <summary>
/// Colours the histogram columns whose X value is at or above Threshold (the ions kept) in the
/// include colour; columns below it keep the series' own colour.
/// </summary>
public class ThresholdPaletteProvider(Color includeColor) : IPaletteProvider
{
    private IList _xValues;

    public double Threshold { get; set; }

    public void OnBeginSeriesDraw(IRenderableSeries series)
    {
        _xValues = series.DataSeries?.XValues;
    }

    public Color? OverrideStrokeColor(IRenderableSeries series, int index, IPointMetadata metadata) => GetColor(index);

    public Brush OverrideFillBrush(IRenderableSeries series, int index, IPointMetadata metadata)
        => GetColor(index) is Color color ? new SolidColorBrush(color) : null;

    private Color? GetColor(int index)
    {
        if (_xValues == null || index < 0 || index >= _xValues.Count)
        {
            return null;
        }

        return Convert.ToDouble(_xValues[index]) >= Threshold ? includeColor : null;
    }
}
