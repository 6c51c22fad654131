/*
 * Checks that a clone of a SpectrumPlot draws the same bitmap as its source. Pixels draws a plot
 * over the whole of a white Plot.Width by Plot.Height bitmap and returns every pixel's ARGB value,
 * so two results are equal only when each pixel matches.
 */
using System.Drawing;
using Xunit;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Tests
{
    public class SpectrumPlotTests
    {
        private static GraphicsScan Scan(int number, double mass)
        {
            var peaks = new PeaksPointArray();
            peaks.PointsArray(new[] { new PeaksPoint { Position = mass, Intensity = 1000 } });
            var scan = new GraphicsScan(1) { ScanNumber = number, LowMass = 100, HighMass = 600, BasePeakIntensity = 1000 };
            scan.SetReadings(peaks, 1, 0);
            scan.SetSegmentMassRange(100, 600, 0);
            return scan;
        }

        /// <summary>
        /// The colours of the pixels the plot draws into a white bitmap.
        /// </summary>
        private static int[] Pixels(SpectrumPlot spectrum)
        {
            using (var bitmap = new Bitmap(Plot.Width, Plot.Height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    // Cleared first so that pixels the plot leaves untouched compare equal in both
                    // bitmaps.
                    graphics.Clear(Color.White);
                    spectrum.RectangleRegion = new Rectangle(0, 0, Plot.Width, Plot.Height);
                    spectrum.Draw(graphics);
                }

                // Pixel i is read at column i % Width and row i / Width, so with a width of 400,
                // index 401 is (1, 1).
                return Enumerable.Range(0, Plot.Width * Plot.Height).Select(i => bitmap.GetPixel(i % Plot.Width, i / Plot.Width).ToArgb()).ToArray();
            }
        }

        [Fact]
        public void AClonedSpectrumOfRelatedScansDrawsLikeItsSource()
        {
            var spectrum = new SpectrumPlot();
            spectrum.SetScans(new[] { Scan(10, 300), Scan(11, 500) }, 10, 11, true, 0, null, null);
            int[] drawn = Pixels(spectrum);

            // The clone keeps the scan axis of scans 10 to 11 and the padded mass range.
            Assert.Equal(drawn, Pixels((SpectrumPlot)spectrum.Clone()));
        }
    }
}
