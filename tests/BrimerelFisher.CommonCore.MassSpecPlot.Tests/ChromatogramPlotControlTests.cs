/*
 * Checks that a chromatogram plot draws one trace, maps its trace area to the time range, and
 * zooms, undoes, redoes, prints and resets. The intensity zoom comes before Do, so undo and redo
 * step only between the time ranges.
 */
using BrimerelFisher.CommonCore.MassSpecPlot.Controls;
using Xunit;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Tests
{
    public class ChromatogramPlotControlTests
    {
        [Fact]
        public void DrawsZoomsUndoesRedoesHitTestsAndPrints()
        {
            using (var control = new ChromatogramPlotControl { EnableUndoRedo = true })
            {
                // The count is passed by ref and holds the number of traces after the call.
                int traces = 0;
                // One trace of eleven times from 0 to 10 with scan numbers 1 to 11, peaking at
                // 1000 at time 5.
                control.AddChromatogramTraces(
                    new[] { new double[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 } },
                    new[] { new double[] { 0, 0, 0, 100, 500, 1000, 500, 100, 0, 0, 0 } },
                    new[] { new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 } },
                    1,
                    ref traces);
                Assert.Equal(1, traces);
                Assert.True(Plot.DrawnPixels(control.Draw) > 1000);

                // The trace area maps its left and right edges to the ends of the time range.
                CursorRegion region = Plot.Centre(control.CursorTranslator);
                // The match is to one decimal place, which allows for rounding to whole pixels.
                Assert.Equal(0.0, region.XdataValue(region.Inner.Left, region.Inner.Top), 1);
                Assert.Equal(10.0, region.XdataValue(region.Inner.Right, region.Inner.Top), 1);

                // Zooming in on intensity halves the percent scale; zooming in on time halves the
                // width about the centre, and undo and redo step between the two time ranges.
                Assert.True(control.ZoomInY());
                // The percent scale of 0 to 100 is halved to a top of 50.
                Assert.Equal(50.0, control.Chromatogram.IntensityRange.High);
                control.Do();
                // A width of 10 about centre 5 becomes 2.5 to 7.5.
                Assert.True(control.ZoomInX());
                Assert.Equal(2.5, control.Chromatogram.Range.Low);
                Assert.Equal(7.5, control.Chromatogram.Range.High);
                control.UnDo();
                Assert.Equal(0.0, control.Chromatogram.Range.Low);
                Assert.Equal(10.0, control.Chromatogram.Range.High);
                control.ReDo();
                Assert.Equal(2.5, control.Chromatogram.Range.Low);
                Assert.Equal(7.5, control.Chromatogram.Range.High);

                // Printing draws into a page twice the screen size.
                Assert.True(Plot.DrawnPixels(control.PrintPageHandler, 2 * Plot.Width, 2 * Plot.Height) > 1000);

                control.ResetScaling();
                Plot.DrawnPixels(control.Draw);
                Assert.Equal(0.0, control.Chromatogram.Range.Low);
                Assert.Equal(10.0, control.Chromatogram.Range.High);
                // Resetting restores the full 100 percent intensity scale as well as the time
                // range.
                Assert.Equal(100.0, control.Chromatogram.IntensityRange.High);

                control.Dispose();
                Assert.True(control.IsDisposed);
            }
        }
    }
}
