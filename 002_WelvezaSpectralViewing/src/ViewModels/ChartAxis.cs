/*
 * Holds the spectra plotted against one Y axis and normalises their intensities so that they share
 * the axis range. Each series is scaled by ±1/max: its own maximum in IntraSeries mode, or the
 * largest maximum among all series in InterSeries mode. When that shared maximum changes, the
 * series already plotted are rescaled in place. Inverted series get a negative factor, so they are
 * drawn below zero. Noise and baseline lines are clipped to the spectrum's X range and use the
 * same factor. Counts of upright and inverted series decide the axis GrowBy margins.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;

namespace Welveza.SpectralViewing.ViewModels;

/// <summary>
/// Offset only shapes the GrowBy margin on a side that has no series.
/// </summary>
public class ChartAxis(AxisInfo axisInfo, double offset = 0) : NumericAxisViewModel
{
    public const string ChartInfosPropertyName = nameof(ChartInfos);

    public double Offset { get; } = offset;
    private ObservableCollection<ChartInfo> _chartInfos = [];
    public ObservableCollection<ChartInfo> ChartInfos
    {
        get => _chartInfos;
        set
        {
            if (_chartInfos == value)
            {
                return;
            }

            _chartInfos = value;
            // Add and Remove on the collection itself never pass through this setter; only
            // replacing the whole collection raises the notification.
            OnPropertyChanged(ChartInfosPropertyName);
        }
    }

    public AxisInfo AxisInfo { get; } = axisInfo;

    /// <summary>
    /// These counts stay correct only if each UpdateGrowByYAdd call is later matched by one
    /// UpdateGrowByYRemove call with the same flag.
    /// </summary>
    private int _uprightCharts;
    private int _invertedCharts;

    internal async Task AddSeriesAndNormalize(ChartInfo series, ChartInputData inputData, NormalizationMode normalizationMode)
    {
        ChartInfos.Add(series);
        await SetSeriesAndNormalize(series, inputData, normalizationMode);

        UpdateGrowByYAdd(series.IsInverted);
    }

    internal void RemoveSeriesAndNormalize(ChartInfo info, NormalizationMode normalizationMode)
    {
        ChartInfos.Remove(info);

        // This is the largest raw maximum among the remaining series. If the removed series held
        // the shared maximum, the remaining series are scaled back up. Example: removed 200,
        // remaining top 50, so factor 4 brings the top from 0.25 to 1. With no series left,
        // nothing is scaled.
        var maxY = GetMaxChartYValue(info);

        if (normalizationMode == NormalizationMode.InterSeries && info.MaxYValue > maxY)
        {
            ScaleAllSeries(x => info.MaxYValue / maxY);
        }

        UpdateGrowByYRemove(info.IsInverted);
    }

    internal async Task SetSeriesAndNormalize(ChartInfo series, ChartInputData inputData, NormalizationMode normalizationMode)
    {
        // The suspension lasts until the method returns, after the noise lines are also rebuilt,
        // so the chart redraws once.
        using var _ = series.Chart!.DataSeries.SuspendUpdates();
        var yValueScale = await Task.Run(() =>
            NormalizeAndUpdateData(inputData, series, normalizationMode));

        await UpdateNoiseLine(series, inputData, yValueScale);
    }

    private double NormalizeAndUpdateData(
        ChartInputData inputData, ChartInfo info, NormalizationMode normalizationMode)
    {
        var series = info.Chart.DataSeries;
        // The sign is folded into the factor, so inverted data, noise and baseline all plot below
        // zero.
        var yValueScale = info.IsInverted ? -1.0 : 1.0;
        if (series.HasValues)
        {
            series.Clear(false);
        }

        if (normalizationMode == NormalizationMode.IntraSeries)
        {
            info.MaxYValue = inputData.Y.Max();
            // Example: a raw maximum of 400 gives a factor of 1/400, so the peak plots at 1 (or -1
            // if inverted).
            yValueScale /= info.MaxYValue;
        }
        else if (normalizationMode == NormalizationMode.InterSeries)
        {
            var maxY = GetMaxChartYValue(info);
            info.MaxYValue = inputData.Y.Max();

            // Example: the other series peak at 100 and the new one at 400. The others are
            // multiplied by 0.25, and the new series uses 1/400. If the new peak is not larger, it
            // simply uses 1/100.
            if (info.MaxYValue > maxY)
            {
                ScaleAllSeries(x => maxY / info.MaxYValue, info);
                maxY = info.MaxYValue;
            }
            yValueScale /= maxY;
        }

        var flippedX = new double[inputData.X.Length];
        var flippedY = new double[inputData.Y.Length];
        // The loop runs over X's length, so Y must have at least that many values.
        for (var i = 0; i < inputData.X.Length; i++)
        {
            flippedX[i] = inputData.X[i];
            flippedY[i] = inputData.Y[i] * yValueScale;
        }

        series.Append(flippedX, flippedY);

        // The factor is returned so the noise and baseline lines are scaled exactly like the
        // spectrum.
        return yValueScale;
    }

    private void ScaleAllSeries(Func<double, double> scaleFunc, ChartInfo? exclude = null)
    {
        foreach (var chartInfo in ChartInfos)
        {
            if (chartInfo != exclude)
            {
                var scaleValue = scaleFunc(chartInfo.MaxYValue);
                chartInfo.ScaleBy(scaleValue);
            }
        }
    }

    /// <summary>
    /// Returns the largest MaxYValue among series other than the excluded one, or 0.0 if none
    /// count.
    /// </summary>
    private double GetMaxChartYValue(ChartInfo? exclude = null)
    {
        var maxY = 0.0;
        foreach (var chartInfo in ChartInfos)
        {
            if (exclude is not null && chartInfo != exclude)
            {
                maxY = Math.Max(maxY, chartInfo.MaxYValue);
            }
        }

        return maxY;
    }

    private async Task UpdateNoiseLine(ChartInfo chartInfo, ChartInputData inputData, double yValueScale)
    {
        // Without spectrum points there is no XMin/XMax range to clip the noise to.
        if (chartInfo?.Chart?.DataSeries?.XValues?.Any() != true)
        {
            return;
        }

        if (chartInfo.Noise is not null && chartInfo.Baseline is not null)
        {
            using var _ = chartInfo.Noise.DataSeries.SuspendUpdates();
            using var _1 = chartInfo.Baseline.DataSeries.SuspendUpdates();

            // The clipping range is the spectrum's own X span.
            await Task.Run(() => UpdateNoiseLine(
                chartInfo.Noise.DataSeries, chartInfo.Baseline.DataSeries,
                inputData, (double)chartInfo.Chart.DataSeries.XMin, (double)chartInfo.Chart.DataSeries.XMax, yValueScale));
        }
    }

    private void UpdateNoiseLine(
        XyDataSeries<double, double> noiseData, XyDataSeries<double, double> baselineData, ChartInputData inputData,
        double minimumX, double maximumX, double yValueScale)
    {
        if (inputData.NoiseX is null || inputData.NoiseIntensity is null || inputData.NoiseBaseline is null)
        {
            return;
        }

        var noiseX = inputData.NoiseX;
        var noiseIntensity = inputData.NoiseIntensity;
        var noiseBaseline = inputData.NoiseBaseline;

        if (noiseData.HasValues)
        {
            noiseData.Clear(false);
        }

        if (baselineData.HasValues)
        {
            baselineData.Clear(false);
        }

        // Only the first sample past the range gets an end point; later ones are ignored.
        var hasAddedMaximumRange = false;
        for (var i = 0; i < noiseX.Length; i++)
        {
            if (noiseX[i] < minimumX)
            {
                continue;
            }

            // Example: noiseX [0,10,20,30] with range 5..25. Sample 0 is skipped. Sample 10 first
            // adds a point at 5, interpolated from 0 and 10. Samples 10 and 20 are added as they
            // are. Sample 30 adds a point at 25, interpolated from 20 and 30.
            if (noiseX[i] >= minimumX && noiseX[i] <= maximumX)
            {
                // Add values to the noise and baseline as they should be within the spectrum's range
                if (noiseData.Count == 0)
                {
                    // Ensure the lines are drawn till the min range if there isn't data in the min range
                    if (i > 0)
                    {
                        noiseData.Append(
                            minimumX,
                            LinearInterpolationToFindY(
                                minimumX, noiseX[i - 1], noiseIntensity[i - 1], noiseX[i], noiseIntensity[i],
                                yValueScale));
                        baselineData.Append(
                            minimumX,
                            LinearInterpolationToFindY(
                                minimumX, noiseX[i - 1], noiseBaseline[i - 1], noiseX[i], noiseBaseline[i],
                                yValueScale));
                    }
                    else
                    {
                        // The first sample is already inside the range, so its value is carried
                        // back to minimumX flat.
                        noiseData.Append(minimumX, noiseIntensity[i] * yValueScale);
                        baselineData.Append(minimumX, noiseBaseline[i] * yValueScale);
                    }
                }

                noiseData.Append(noiseX[i], noiseIntensity[i] * yValueScale);
                baselineData.Append(noiseX[i], noiseBaseline[i] * yValueScale);
            }
            else if (!hasAddedMaximumRange)
            {
                // The spectrum is extending out of the spectrum viewer, add a limit point on the noise range
                if (i > 0)
                {
                    // The previous sample may lie below minimumX if no sample fell inside the
                    // range.
                    noiseData.Append(
                        maximumX,
                        LinearInterpolationToFindY(
                            maximumX, noiseX[i - 1], noiseIntensity[i - 1], noiseX[i], noiseIntensity[i], yValueScale));
                    baselineData.Append(
                        maximumX,
                        LinearInterpolationToFindY(
                            maximumX, noiseX[i - 1], noiseBaseline[i - 1], noiseX[i], noiseBaseline[i], yValueScale));
                }
                else
                {
                    // But there is no earlier point, so no interpolation
                    noiseData.Append(maximumX, noiseIntensity[i] * yValueScale);
                    baselineData.Append(maximumX, noiseBaseline[i] * yValueScale);
                }

                hasAddedMaximumRange = true;
            }
        }
    }

    /// <summary>
    /// Example: x=5 between (0,2) and (10,6) gives 4, then multiplied by yScale.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double LinearInterpolationToFindY(double x, double x0, double y0, double x1, double y1, double yScale)
        => yScale * ((x - x0) * (y1 - y0) / (x1 - x0) + y0);

    public void UpdateGrowByYAdd(bool isInverted)
    {
        if (isInverted)
        {
            _invertedCharts++;
        }
        else
        {
            _uprightCharts++;
        }

        UpdateGrowByY();
    }

    public void UpdateGrowByYRemove(bool isInverted)
    {
        if (isInverted)
        {
            _invertedCharts--;
        }
        else
        {
            _uprightCharts--;
        }

        UpdateGrowByY();
    }

    private void UpdateGrowByY()
    {
        // A side that holds series gets a 0.1 margin; an empty side gets 1 - Offset. Example:
        // Offset 0 with only upright series gives GrowBy (-1, 0.1).
        var upright = _uprightCharts > 0 ? 0.1 : 1.0 - Offset;
        var inverted = _invertedCharts > 0 ? 0.1 : -1.0 * (1.0 - Offset);

        GrowBy = new SciChart.Data.Model.DoubleRange(inverted, upright);
    }
}
