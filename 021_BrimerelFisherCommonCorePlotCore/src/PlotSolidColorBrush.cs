namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A brush of one colour.
    /// </summary>
    public class PlotSolidColorBrush : PlotBrush
    {
        public PlotSolidColorBrush(PlotColor color)
        {
            Color = color;
        }

        public PlotColor Color { get; }
    }
}
