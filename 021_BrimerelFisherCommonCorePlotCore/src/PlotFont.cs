namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A typeface at a size in points.
    /// </summary>
    public class PlotFont
    {
        public PlotFont(string familyName, double size)
            : this(new PlotTypeface(familyName, PlotFontStyles.Normal, PlotFontWeights.Normal), size)
        {
        }

        public PlotFont(PlotTypeface face, double size)
        {
            Face = face;
            Size = size;
        }

        public PlotTypeface Face { get; }
        public double Size { get; }

        /// <summary>
        /// Gets or sets whether sub and superscripts are drawn as smaller shifted text rather than as Unicode characters.
        /// </summary>
        public bool UseAlternateSubAndSuperScripts { get; set; }

        /// <summary>
        /// Gets a key that is the same for fonts that draw the same.
        /// </summary>
        public string Key => FormattableString.Invariant($"{Face.FontFamily}|{Face.Style}|{Face.Weight}|{Size}");

        public PlotFont Clone() => new PlotFont(Face, Size) { UseAlternateSubAndSuperScripts = UseAlternateSubAndSuperScripts };
    }
}
