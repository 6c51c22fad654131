/*
 * Checks that a calibration curve plot draws, finds the symbol under a pixel, and zooms, undoes,
 * redoes, prints and resets. The control's last screen drawing is what places the cursor region,
 * so each hit test works from pixels computed after a draw.
 */
using System.Drawing;
using BrimerelFisher.CommonCore.MassSpecPlot.Controls;
using Xunit;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Tests
{
    public class CalibrationCurvePlotControlTests
    {
        [Fact]
        public void DrawsZoomsUndoesRedoesHitTestsAndPrints()
        {
            // Undo and redo are switched on so that Do, UnDo and ReDo below can step between saved
            // ranges.
            using (var control = new CalibrationCurvePlotControl { EnableUndoRedo = true })
            {
                control.CalibrationCurve.AddData(
                    new[] { new XYPoint { X = 0, Y = 0 }, new XYPoint { X = 10, Y = 100 } },
                    new[]
                    {
                        new NamedPoint { X = 2, Y = 20, Key = "Std1", PeakKey = "P1" },
                        new NamedPoint { X = 8, Y = 80, Key = "Std2", PeakKey = "P2" },
                    },
                    new[] { new NamedPoint { X = 5, Y = 30, Key = "Outlier", PeakKey = "P3" } },
                    new[] { new NamedPoint { X = 4, Y = 40, Key = "Earlier", PeakKey = "P4" } },
                    null);
                // Drawing also lays out the cursor regions that Plot.Centre then searches.
                Assert.True(Plot.DrawnPixels(control.Draw) > 1000);

                // Each symbol is found at its own pixel and reports its amount, response and keys;
                // the curve between them is no symbol.
                CursorRegion region = Plot.Centre(control.CursorTranslator);
                Assert.NotNull(region);
                // The pixel is worked out from data values (8, 80) through the region, so the test
                // holds whatever margins the plot uses.
                CalibrationCurveHitTestResult hit = control.HitTest(new Point(region.XCoordinateAtValue(8), region.YCoordinateAtValue(80)));
                Assert.True(hit.Hit);
                Assert.Equal("Std2", hit.Key);
                Assert.Equal("P2", hit.PeakKey);
                Assert.Equal(8.0, hit.Amount);
                Assert.Equal(80.0, hit.Response);
                hit = control.HitTest(new Point(region.XCoordinateAtValue(5), region.YCoordinateAtValue(30)));
                Assert.Equal("Outlier", hit.Key);
                // At amount 5 the line from (0, 0) to (10, 100) passes through response 50, so
                // this pixel lies on the curve but on no symbol.
                Assert.False(control.HitTest(new Point(region.XCoordinateAtValue(5), region.YCoordinateAtValue(50))).Hit);

                // The amount axis spans the curve, 0..10; zooming in keeps its centre.
                control.Do();
                // Zooming in halves the width of 10 about its centre 5, which gives 2.5 to 7.5.
                Assert.True(control.ZoomInX());
                Assert.Equal(2.5, control.CalibrationCurve.Range.Low);
                Assert.Equal(7.5, control.CalibrationCurve.Range.High);
                control.UnDo();
                Assert.Equal(0.0, control.CalibrationCurve.Range.Low);
                Assert.Equal(10.0, control.CalibrationCurve.Range.High);

                // The restored copy draws its own symbols where the original drew them.
                Plot.DrawnPixels(control.Draw);
                region = Plot.Centre(control.CursorTranslator);
                Assert.Equal("Std2", control.HitTest(new Point(region.XCoordinateAtValue(8), region.YCoordinateAtValue(80))).Key);
                Assert.Equal("Earlier", control.HitTest(new Point(region.XCoordinateAtValue(4), region.YCoordinateAtValue(40))).Key);
                control.ReDo();
                Assert.Equal(7.5, control.CalibrationCurve.Range.High);

                // The page is twice the screen size, 800 by 600 pixels.
                Assert.True(Plot.DrawnPixels(control.PrintPageHandler, 2 * Plot.Width, 2 * Plot.Height) > 1000);

                control.ResetScaling();
                Plot.DrawnPixels(control.Draw);
                Assert.Equal(0.0, control.CalibrationCurve.Range.Low);
                Assert.Equal(10.0, control.CalibrationCurve.Range.High);

                // The using block calls Dispose a second time, so a repeated Dispose must not
                // throw.
                control.Dispose();
                Assert.True(control.IsDisposed);
            }
        }
    }
}
