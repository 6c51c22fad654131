using BrimerelFisher.CommonCore.MassSpecPlot.Controls;
using Xunit;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Tests
{
    public class PlotPartsTests
    {
        [Fact]
        public void IonMapOfAnMsOrderWithoutPrecursorsDrawsNoMap()
        {
            using (var control = new IonMapPlotControl())
            {
                control.Map.MSOrder = 1;
                Plot.DrawnPixels(control.Draw);
            }
        }
    }
}
