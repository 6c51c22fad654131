/*
 * Describes one mark for SvgGenerator: the residue index, with -1 for the N terminus and the
 * sequence length for the C terminus, the mark's kind, its fill and its opacity.
 */
namespace Welveza.Diagrams
{
    /// <summary>
    /// Member order is drawing order, since SvgGenerator sorts highlights by this value.
    /// </summary>
    public enum SvgHighlightType
    {
        Box,
        TextBackground,
        Cleavage
    }

    public class SvgHighlight
    {
        public SvgHighlight(int index, SvgHighlightType highlightType, string fill, double opacity)
        {
            Index = index;
            HighlightType = highlightType;
            Fill = fill;
            Opacity = opacity;
        }

        public int Index { get; }
        public SvgHighlightType HighlightType { get; }
        public string Fill { get; }
        public double Opacity { get; }
    }
}
