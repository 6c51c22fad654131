/*
 * Describes one plotted spectrum, together with optional noise and baseline series, and its raw
 * maximum intensity. It can rescale all three series in place and rebuild a spectrum object from
 * the values now plotted.
 */
using System;
using System.Linq;
using Welveza.MassSpectrometry;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;

namespace Welveza.SpectralViewing.ViewModels;

public record ChartInfo(
    Guid Guid, ChartPair Chart, ChartPair? Noise, ChartPair? Baseline, bool IsInverted = false,
    PeakDataType PeakDataType = PeakDataType.Profile)
{
    /// <summary>
    /// This is the unscaled maximum intensity. ChartAxis uses it to work out normalisation factors.
    /// </summary>
    public double MaxYValue { get; set; }

    public void ScaleBy(double factor)
    {
        Scale(Chart, factor);
        Scale(Noise, factor);
        Scale(Baseline, factor);
    }

    /// <summary>
    /// Each Y value is multiplied in place; X values stay unchanged.
    /// </summary>
    private static void Scale(ChartPair? pair, double factor)
    {
        if (pair is null)
        {
            return;
        }

        var series = pair.DataSeries;
        for (var i = 0; i < series.Count; i++)
        {
            series.Update(i, series.YValues[i] * factor);
        }
    }

    public IMzSpectrum GetMzSpectrum(bool isMHPlus)
    {
        // The values read here are the scaled and possibly negated ones that are shown on the
        // chart, not the raw input.
        var mzs = new double[Chart.DataSeries.Count];
        var intensities = new double[Chart.DataSeries.Count];
        for (var i = 0; i < Chart.DataSeries.Count; i++)
        {
            mzs[i] = Chart.DataSeries.XValues[i];
            intensities[i] = Chart.DataSeries.YValues[i];
        }

        SampledNoise? sampledNoise = null;
        if (Noise is not null && Baseline is not null)
        {
            // Baseline X values serve for both lines, because ChartAxis appends noise and baseline
            // points at the same X positions.
            sampledNoise = new SampledNoise(
                Baseline.DataSeries.XValues.ToArray(), Noise.DataSeries.YValues.ToArray(),
                Baseline.DataSeries.YValues.ToArray());
        }

        IMzSpectrum spectrum = PeakDataType == PeakDataType.Profile
            ? new ProfileSpectrum(mzs, intensities, sampledNoise)
            : new CentroidSpectrum(mzs, intensities, null, sampledNoise);

        if (isMHPlus)
        {
            spectrum = PlusProtonSpectrum.Create(spectrum);
        }

        return spectrum;
    }
}

public record ChartPair(XyDataSeries<double, double> DataSeries, IRenderableSeriesViewModel ViewModel);
