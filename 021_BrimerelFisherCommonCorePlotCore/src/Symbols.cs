/*
 * Supplies ready-made letter-shaped markers. Each property read builds a new Symbol, so callers
 * can change the one they get without affecting others.
 */
namespace BrimerelFisher.CommonCore.PlotCore
{
    public static class Symbols
    {
        //region Constants

        private const int LetterHalfWidth = 4;
        /// <summary>
        /// These are used as radii, so LetterO is an 8-by-12 ellipse. Diameter stays at the default
        /// 5 for both letters.
        /// </summary>
        private const int LetterHalfHeight = 6;

        //region Static Methods

        public static Symbol LetterO => new Symbol(Symbol.SymbolType.Ellipse)
        {
            HorizontalRadius = LetterHalfWidth,
            VerticalRadius = LetterHalfHeight,
            FillColor = PlotColor.Transparent,
            FillSymbol = false
        };

        /// <summary>
        /// This is a SymbolX, so HitTest uses the square built from Diameter 5, not these radii.
        /// </summary>
        public static Symbol LetterX => new Symbol(Symbol.SymbolType.SymbolX)
        {
            HorizontalRadius = LetterHalfWidth,
            VerticalRadius = LetterHalfHeight,
            FillColor = PlotColor.Transparent,
            FillSymbol = false
        };
    }
}
