namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A brush blending from one colour to another along a direction given in degrees.
    /// </summary>
    public class PlotLinearGradientBrush : PlotBrush
    {
        public PlotLinearGradientBrush(PlotColor color, PlotColor gradientColor, int angle)
        {
            Color = color;
            GradientColor = gradientColor;
            Angle = angle;
        }

        public PlotColor Color { get; }
        public PlotColor GradientColor { get; }
        public int Angle { get; }
    }
}
