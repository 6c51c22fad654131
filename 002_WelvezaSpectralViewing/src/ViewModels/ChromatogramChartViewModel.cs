using Welveza.SpectralProcessing;
using Welveza.SpectralViewing.DataSelection;
using Welveza.Tools;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using System.Windows.Media;
using SciChart.Charting.Model.ChartData;

namespace Welveza.SpectralViewing.ViewModels;

/// <summary>
/// Represents a chromatogram chart.
/// </summary>
public class ChromatogramChartViewModel : ChartViewModel
{
    /// <summary>
    /// Holds the source data for every series added through this class, keyed by series id.
    /// UpdatedSelectedXRange throws if a charted series has no entry, so adding, updating and
    /// removing must keep this in step with ChartData.
    /// </summary>
    private readonly Dictionary<Guid, ITimeScanIntensityData> _chromatogramChartData;

    /// <summary>
    /// Creates a new instance of the <see cref="ChromatogramChartViewModel"/> class.
    /// </summary>
    public ChromatogramChartViewModel() : base()
    {
        _chromatogramChartData = [];
        XAxisTitle = "Time";
    }

    /// <summary>
    /// Adds a chromatogram to the chart.
    /// </summary>
    /// <returns>guid representing the series that has been added</returns>
    public async Task<Guid> AddChromatogram(ITimeScanIntensityData chromatogram, bool isInverted = false, Guid? seriesId = null, Color? stroke = null, bool fillAreaUnderCurve = true, string name = "Chromatogram", double opacity = 1, AxisInfo? yAxisInfo = null)
    {
        seriesId ??= Guid.NewGuid();
        stroke ??= Colors.Black;

        // The casts cannot fail because both nullable arguments were given defaults just above.
        ChartInfo chartInfo = CreateChartInfo((Guid)seriesId, chromatogram, null, null, name, (Color)stroke, isInverted, fillAreaUnderCurve, opacity, yAxisInfo);

        await AddChartInfo(chartInfo, yAxisInfo, chromatogram);

        return (Guid)seriesId;
    }

    /// <summary>
    /// Adds a chromatogram to the chart.
    /// </summary>
    /// <returns>guid representing the series that has been added</returns>
    public async Task<Guid> AddChromatogram(ITimeScanIntensityData chromatogram, ITimeScanIntensityData noise, ITimeScanIntensityData baseline, bool isInverted = false, Guid? seriesId = null, Color? stroke = null, bool fillAreaUnderCurve = true, string name = "Chromatogram", double opacity = 1, AxisInfo? yAxisInfo = null)
    {
        seriesId ??= Guid.NewGuid();
        stroke ??= Colors.Black;

        ChartInfo chartInfo = CreateChartInfo((Guid)seriesId, chromatogram, noise, baseline, name, (Color)stroke, isInverted, fillAreaUnderCurve, opacity, yAxisInfo);

        await AddSeries(chartInfo, yAxisInfo, ChartInputData.Create(chromatogram, noise, baseline));

        _chromatogramChartData.Add(chartInfo.Guid, chromatogram);

        return (Guid)seriesId;
    }

    #region UpdateFunctions

    /// <summary>
    /// Updates the chromatogram data for the specified series.
    /// </summary>
    /// <param name="id">The GUID of the chromatogram series to update.</param>
    /// <param name="newChromatogram">The new chromatogram data.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public async Task UpdateChromatogram(Guid id, ITimeScanIntensityData newChromatogram)
    {
        // The chart series is updated before the stored source data, so if UpdateSeries throws,
        // the dictionary still holds the data that is currently drawn.
        await UpdateSeries(id, ChartInputData.Create(newChromatogram));

        _chromatogramChartData[id] = newChromatogram;
    }

    /// <summary>
    /// Updates the chromatogram data, noise series, and baseline series of a chart ID.
    /// </summary>
    /// <param name="id">The unique identifier of the chart.</param>
    /// <param name="newChromatogram">The new chromatogram data.</param>
    /// <param name="newNoise">The new noise data.</param>
    /// <param name="newBaseline">The new baseline data.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public async Task UpdateChromatogram(Guid id, ITimeScanIntensityData newChromatogram, ITimeScanIntensityData newNoise, ITimeScanIntensityData newBaseline)
    {
        await UpdateSeries(id, ChartInputData.Create(newChromatogram, newNoise, newBaseline));

        _chromatogramChartData[id] = newChromatogram;
    }

    /// <summary>
    /// Updates the stroke color of the chart with the specified ID.
    /// </summary>
    /// <param name="id">The ID of the chart to update.</param>
    /// <param name="stroke">The new stroke color.</param>
    public void UpdateChartStroke(Guid id, Color stroke)
    {
        ChartInfo chartInfo = GetById(id);

        if (chartInfo.Chart.ViewModel is MountainRenderableSeriesViewModel mountainChart)
        {
            // The fill brush is rebuilt in the new colour, so the old opacity is read first to
            // keep the fill transparency unchanged.
            double opacity = mountainChart.Fill.Opacity;

            mountainChart.Stroke = stroke;
            // For filled charts the fill follows the stroke colour, and only the fill carries the
            // opacity.
            mountainChart.Fill = new SolidColorBrush(stroke) { Opacity = opacity };
        }
        else if (chartInfo.Chart.ViewModel is BaseRenderableSeriesViewModel lineChart)
        {
            lineChart.Stroke = stroke;
        }
    }

    /// <summary>
    /// Updates the opacity of a chart.
    /// </summary>
    /// <param name="id">The ID of the chart.</param>
    /// <param name="opacity">The new opacity value.</param>
    public void UpdateChartOpacity(Guid id, double opacity)
    {
        ChartInfo chartInfo = GetById(id);

        // Filled charts keep their opacity on the fill brush, not on the series, so the line stays
        // fully opaque.
        if (chartInfo.Chart.ViewModel is MountainRenderableSeriesViewModel mountainChart)
        {
            // With no stroke set, the fill falls back to black.
            var stroke = mountainChart.Stroke == default ? Colors.Black : mountainChart.Stroke;

            mountainChart.Fill = new SolidColorBrush(stroke) { Opacity = opacity };
        }
        else if (chartInfo.Chart.ViewModel is BaseRenderableSeriesViewModel lineChart)
        {
            lineChart.Opacity = opacity;
        }
    }

    #endregion

    #region Dispose

    /// <summary>
    /// Removes a chromatogram from the chart.
    /// </summary>
    public async Task RemoveChromatogram(Guid id)
    {
        await RemoveSeries(id);
        _chromatogramChartData.Remove(id);
    }

    #endregion

    /// <summary>
    /// Selects the data points of series between the two input times.
    /// </summary>
    public override void UpdatedSelectedXRange(double time1, double time2)
    {
        var selectedData = new List<ISelectedChartDataPoint>();
        // The two times may arrive in either order, for example when a drag runs right to left.
        var (min, max) = GetMinMax(time1, time2);

        foreach (var series in ChartData)
        {
            if (!_chromatogramChartData.TryGetValue(series.Key, out ITimeScanIntensityData? value) || value is null)
            {
                throw new TopDownException($"Unable to find chart data for guid {series.Key}");
            }

            var spectrum = value.GetFullData();

            // The search result is stepped back one place and clamped at zero, so the scan starts
            // at or just before the first time at or above min. Points before min are skipped by
            // the check below.
            int startIndex = Math.Max(spectrum.Times.BinarySearchClosestLargerOrEqualValue(min) - 1, 0);

            // Times are assumed to be ascending, which both the binary search and the early break
            // depend on.
            for (int i = startIndex; i < spectrum.Times.Length; i++)
            {
                if (spectrum.Times[i] > max)
                {
                    break;
                }

                if (spectrum.Times[i] >= min)
                {
                    selectedData.Add(new SelectedChromatogramDataPoint(series.Key, spectrum.Scans?[i], spectrum.Times[i], spectrum.Intensities[i]));
                }
            }

            // selectedData is shared across all series, so this fallback adds a point only when no
            // series so far has produced one. With a range that holds no points it adds the point
            // nearest the start for that series alone; a series with no points has none to add.
            if (!selectedData.Any() && spectrum.Times.Length > 0)
            {
                // Scans may be null, in which case the selected point carries no scan number.
                selectedData.Add(new SelectedChromatogramDataPoint(series.Key, spectrum.Scans?[startIndex], spectrum.Times[startIndex], spectrum.Intensities[startIndex]));
            }
        }

        UpdateSelectedDataPoints(selectedData);

        ColorSelectedRange(min, max);
    }

    /// <summary>
    /// Clear all chart data.
    /// </summary>
    public override void Clear()
    {
        // Only the local lookup is cleared here, and the base class clears the series.
        _chromatogramChartData.Clear();
        base.Clear();
    }

    #region Private Helpers

    private async Task AddChartInfo(ChartInfo chartInfo, AxisInfo? axisInfo, ITimeScanIntensityData? chromatogram)
    {
        // The null-forgiving operator reflects that its caller always passes a non-null
        // chromatogram. This builds input without noise, as its caller adds no noise or
        // baseline series.
        await AddSeries(chartInfo, axisInfo, ChartInputData.Create(chromatogram!));

        // Dictionary.Add throws if a caller reuses a seriesId that is already present. This
        // happens after the series has already been added to the chart.
        _chromatogramChartData.Add(chartInfo.Guid, chromatogram!);
    }

    private ChartInfo CreateChartInfo(Guid guid, ITimeScanIntensityData chromatogram, ITimeScanIntensityData? noise, ITimeScanIntensityData? baseline, string name, Color strokeColor, bool isInverted, bool fillAreaUnderCurve, double opacity, AxisInfo? yAxisInfo)
    {
        var chromatogramChart = GetChromatogramChart(chromatogram, strokeColor, name, fillAreaUnderCurve, opacity, yAxisInfo);

        ChartPair? noiseDataChart = null;
        ChartPair? baselineDataChart = null;

        // Noise and baseline are only drawn as a pair. If only one is given, neither is drawn.
        if (noise != null && baseline != null)
        {
            (noiseDataChart, baselineDataChart) = GetNoise(noise, baseline, NoiseColor, yAxisInfo);
        }

        return new ChartInfo(guid, chromatogramChart, noiseDataChart, baselineDataChart, isInverted);
    }

    private (ChartPair, ChartPair) GetNoise(ITimeScanIntensityData noise, ITimeScanIntensityData baseline, Color noiseColor, AxisInfo? yAxis)
    {
        // The series are created empty, with capacity set from the input length, and no points are
        // appended here.
        var noiseSeries = new XyDataSeries<double, double>(noise.Length) { SeriesName = "Noise" };
        var baselineSeries = new XyDataSeries<double, double>(baseline.Length) { SeriesName = "Baseline" };

        return CreateNoiseChartData(noiseColor, noiseSeries, baselineSeries, yAxis);
    }

    private ChartPair GetChromatogramChart(ITimeScanIntensityData chromatogram, Color stroke, string name, bool fillAreaUnderCurve, double opacity, AxisInfo? yAxis)
    {
        double[] times = chromatogram.GetTimes();
        double[] intensities = chromatogram.GetIntensities();

        // An empty series gets no preset capacity and no SeriesName, so the given name is not
        // applied to it.
        XyDataSeries<double, double> dataSeries = times.Any() && intensities.Any()
            ? new XyDataSeries<double, double>(times.Length) { SeriesName = name }
            : new XyDataSeries<double, double>();

        IRenderableSeriesViewModel seriesViewModel;

        if (fillAreaUnderCurve)
        {
            seriesViewModel = new MountainRenderableSeriesViewModel
            {
                DataSeries = dataSeries,
                Stroke = stroke,
                Fill = new SolidColorBrush(stroke) { Opacity = opacity },
                StrokeThickness = StrokeThickness
            };
        }
        else
        {
            seriesViewModel = new LineRenderableSeriesViewModel
            {
                DataSeries = dataSeries,
                Stroke = stroke,
                StrokeThickness = StrokeThickness,
                Opacity = opacity
            };
        }

        if (yAxis != null)
        {
            seriesViewModel.YAxisId = yAxis.Id;
        }

        return new ChartPair(dataSeries, seriesViewModel);
    }

    #endregion

    /// <inheritdoc />
    protected override string GetFileTypeFilter()
    {
        // The filter pairs a label with its pattern, so the order decides the index the save
        // dialog reports for each format.
        return "PNG|*.png|BMP|*.bmp|JPEG|*.jpeg|SVG|*.svg|CSV|*.csv|TEXT|*.txt";
    }
}
