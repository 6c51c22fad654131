using SciChart.Charting.Model.DataSeries;

namespace Welveza.SpectralViewing.ViewModels;

/// <summary>
/// Represents a vertical line annoation for a spectrum. Intended for peaks or streaks.
/// </summary>
public class SpectralAnnotation(IList<double> xValues, IList<double> yValues) : ISpectralAnnotation
{
    /// <inheritdoc />
    public IList<double> XValues { get; } = xValues;

    /// <inheritdoc />
    public IList<double> YValues { get; } = yValues;
}
