/*
 * Stores a selected X interval in data units by converting the pixel edges of a selection
 * rectangle with the X axis's current coordinate calculator. Contains tests whether a data X value
 * falls inside that interval, including its ends.
 */
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals;
using System;

namespace Welveza.SpectralViewing.DataSelection;

public class AreaSelection
{
    private IComparable _x1;
    private IComparable _x2;

    public AreaSelection(ISciChartSurface surface)
    {
        Surface = surface;
    }

    public ISciChartSurface Surface { get; }

    /// <summary>
    /// Example: x1 = 100 and width = 50 store the data values at pixels 100 and 150. When the
    /// surface has no X axis, the previous bounds are kept.
    /// </summary>
    public void SetSelectionRect(double x1, double width)
    {
        ICoordinateCalculator<double>? xCalculator = Surface.XAxis?.GetCurrentCoordinateCalculator();

        if (xCalculator is not null)
        {
            _x1 = xCalculator.GetDataValue(x1);
            _x2 = xCalculator.GetDataValue(x1 + width);
        }
    }

    public bool Contains(double x)
    {
        return x.CompareTo(_x1) >= 0 && x.CompareTo(_x2) <= 0;
    }

    public IComparable X1 => _x1;

    public IComparable X2 => _x2;
}
