/*
 * Lists three normalization choices: none, within a series, or across series.
 */
namespace Welveza.SpectralViewing
{
    public enum NormalizationMode
    {
        None,
        IntraSeries,
        InterSeries,
    }
}
