/*
 * Pairs the X and Y visible ranges of a chart as one record value.
 */
using SciChart.Data.Model;

namespace Welveza.Oso.ViewModels
{
    public record ZoomState(DoubleRange XRange, DoubleRange YRange)
    {

    }
}
