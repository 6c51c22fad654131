namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A font family with its style and weight.
    /// </summary>
    public class PlotTypeface
    {
        public PlotTypeface(string fontFamily, PlotFontStyles style, PlotFontWeights weight)
        {
            FontFamily = fontFamily;
            Style = style;
            Weight = weight;
        }

        public string FontFamily { get; }
        public PlotFontStyles Style { get; }
        public PlotFontWeights Weight { get; }
    }
}
