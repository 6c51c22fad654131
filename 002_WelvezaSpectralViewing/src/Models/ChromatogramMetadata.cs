using SciChart.Charting.Model.DataSeries;

namespace Welveza.SpectralViewing.Models;

/// <summary>
/// Per-point metadata of a chromatogram: the selection flag and the label text shown for the point.
/// </summary>
public class ChromatogramMetadata(string label) : IPointMetadata
{
    public bool IsSelected { get; set; }

    public string Label { get; } = label;
}
