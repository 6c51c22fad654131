/*
 * Exercises XYPlotControl end to end: drawing, the data range its cursor region maps, zooming with
 * undo and redo, printing, resetting, resizing and disposing, then a trace built only from
 * appended points and a category plot wider than the image. Plot.DrawnPixels runs a draw and
 * returns a pixel count, and Plot.Centre reads a CursorRegion through the control's
 * CursorTranslator; each region check follows a draw at the range being checked.
 */
using System.Drawing;
using BrimerelFisher.CommonCore.MassSpecPlot.Controls;
using Xunit;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Tests
{
    public class XYPlotControlTests
    {
        [Fact]
        public void DrawsZoomsUndoesRedoesHitTestsAndPrints()
        {
            // EnableUndoRedo lets Do, UnDo and ReDo save and restore the zoom below.
            using (var control = new XYPlotControl { EnableUndoRedo = true })
            {
                control.AddTraces(new[] { new double[] { 0, 2.5, 5, 7.5, 10 } }, new[] { new double[] { 1, 2, 4, 2, 1 } }, 1);
                control.DataUpdateComplete();
                Assert.True(Plot.DrawnPixels(control.Draw) > 1000);

                // The trace area maps its left and right edges to the ends of the data range.
                CursorRegion region = Plot.Centre(control.CursorTranslator);
                Assert.NotNull(region);
                // The last argument compares the values to one decimal place.
                Assert.Equal(0.0, region.XdataValue(region.Inner.Left, region.Inner.Top), 1);
                Assert.Equal(10.0, region.XdataValue(region.Inner.Right, region.Inner.Top), 1);

                // Zooming in halves the width about the centre: 0..10 becomes 2.5..7.5.
                control.Do();
                Assert.True(control.ZoomInX());
                Assert.Equal(2.5, control.XYPlot.Range.Low);
                Assert.Equal(7.5, control.XYPlot.Range.High);
                control.UnDo();
                Assert.Equal(0.0, control.XYPlot.Range.Low);
                Assert.Equal(10.0, control.XYPlot.Range.High);
                control.ReDo();
                Assert.Equal(2.5, control.XYPlot.Range.Low);
                Assert.Equal(7.5, control.XYPlot.Range.High);

                // Redrawn so the region reflects the zoom: its left edge now maps to 2.5.
                Plot.DrawnPixels(control.Draw);
                region = Plot.Centre(control.CursorTranslator);
                Assert.Equal(2.5, region.XdataValue(region.Inner.Left, region.Inner.Top), 1);
                Rectangle screenArea = region.Inner;

                // A page twice the size is drawn, and the screen's hit regions stay as they were.
                Assert.True(Plot.DrawnPixels(control.PrintPageHandler, 2 * Plot.Width, 2 * Plot.Height) > 1000);
                Assert.Equal(screenArea, Plot.Centre(control.CursorTranslator).Inner);

                // Reset and redrawn, the range returns to the full 0..10 of the data.
                control.ResetScaling();
                Plot.DrawnPixels(control.Draw);
                Assert.Equal(0.0, control.XYPlot.Range.Low);
                Assert.Equal(10.0, control.XYPlot.Range.High);

                bool resized = false;
                control.Resize += (sender, e) => resized = true;
                control.Size = new Size(Plot.Width, Plot.Height);
                Assert.True(resized);
                // Disposed inside the using so IsDisposed can be checked; the using then disposes
                // it a second time.
                control.Dispose();
                Assert.True(control.IsDisposed);
            }
        }

        [Fact]
        public void DrawsATraceWhosePointsWereAllAppended()
        {
            // Each call builds its own control, so the two counts differ only in whether the
            // points were set or appended.
            int Drawn(bool appended)
            {
                using (var control = new XYPlotControl())
                {
                    var points = new[] { new XYPoint { X = 0, Y = 1 }, new XYPoint { X = 5, Y = 4 }, new XYPoint { X = 10, Y = 1 } };
                    var data = new XYTraceData();
                    if (appended)
                    {
                        data.Append(points);
                    }
                    else
                    {
                        data.PointsArray(points);
                    }
                    control.XYPlot.AddTrace(data, false, string.Empty);
                    control.DataUpdateComplete();
                    return Plot.DrawnPixels(control.Draw);
                }
            }

            // The appended points are drawn from the first one, as the same points set at once.
            Assert.Equal(Drawn(false), Drawn(true));
        }

        [Fact]
        public void DrawsMoreCategoriesThanPixels()
        {
            using (var control = new XYPlotControl())
            {
                // Twice as many categories as the image is wide, named C0, C1 and so on, each with
                // a value of 1.0.
                var categories = Enumerable.Range(0, 2 * Plot.Width).Select(i => "C" + i).ToArray();
                control.CreateCategoryPlot(categories, new[] { categories.Select(c => 1.0).ToArray() }, 0.5);
                Assert.True(Plot.DrawnPixels(control.Draw) > 1000);
            }
        }
    }
}
