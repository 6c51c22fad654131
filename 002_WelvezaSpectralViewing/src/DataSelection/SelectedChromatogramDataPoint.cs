/*
 * Immutable selected point from a chromatogram, with an optional scan number. XValue and YValue
 * expose Time and Intensity, so generic ISelectedChartDataPoint consumers can read it like any
 * other point.
 */
using System;

namespace Welveza.SpectralViewing.DataSelection;

public class SelectedChromatogramDataPoint : ISelectedChartDataPoint 
{
    public SelectedChromatogramDataPoint(Guid seriesId, int? scanNumber, double time, double intensity)
    {
        SeriesId = seriesId;
        ScanNumber = scanNumber;
        Time = time;
        Intensity = intensity;
    }

    public Guid SeriesId { get; }
    public int? ScanNumber { get; }
    public double Time { get; }
    public double Intensity { get; }
    public double XValue => Time;
    public double YValue => Intensity;
}
