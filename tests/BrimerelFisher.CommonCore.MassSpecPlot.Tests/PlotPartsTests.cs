/*
 * Checks single plotting parts against edge cases: an ion map with no precursor order, a spectrum
 * with unset bio peak colours or a missing first scan, copied peak labels, a plot a few pixels
 * tall, symbol plots and appended trace points. Scan builds the shared two-peak scan, and
 * DrawnSpectrum loads scans into a fresh spectrum control, hands it the control's cursor input,
 * shows the full range and returns the drawn pixel count. Tests with no assertion pass as long as
 * drawing does not throw.
 */
using System.Drawing;
using BrimerelFisher.CommonCore.MassSpecPlot.Controls;
using Xunit;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Tests
{
    public class PlotPartsTests
    {
        /// <summary>
        /// A scan of m/z 100 to 600 with peaks at 200 and 400.
        /// </summary>
        private static GraphicsScan Scan(int number)
        {
            var peaks = new PeaksPointArray();
            peaks.PointsArray(new[]
            {
                new PeaksPoint { Position = 200, Intensity = 500 },
                new PeaksPoint { Position = 400, Intensity = 1000 },
            });
            // GraphicsScan(1) holds one segment, so the readings and the 100 to 600 mass range go
            // into segment 0, and the count of 2 matches the two peaks.
            var scan = new GraphicsScan(1) { ScanNumber = number, LowMass = 100, HighMass = 600, BasePeakIntensity = 1000 };
            scan.SetReadings(peaks, 2, 0);
            scan.SetSegmentMassRange(100, 600, 0);
            return scan;
        }

        private static int DrawnSpectrum(GraphicsScan[] scans, BioPeak[] bioPeaks, Color[] bioPeakColors)
        {
            using (var control = new SpectrumPlotControl())
            {
                // The second and third arguments give the scans on the scan axis, from 1 up to the
                // number of scans, e.g. 1 to 3 for three scans.
                control.Spectrum.SetScans(scans, 1, scans.Length, true, 0, bioPeaks, bioPeakColors);
                control.Spectrum.AssignCursorInput(control.CursorTranslator);
                control.Spectrum.RangeFull();
                return Plot.DrawnPixels(control.Draw);
            }
        }

        [Fact]
        public void IonMapOfAnMsOrderWithoutPrecursorsDrawsNoMap()
        {
            using (var control = new IonMapPlotControl())
            {
                // No data is prepared and order 1 has no precursors, so this only checks that Draw
                // returns without throwing.
                control.Map.MSOrder = 1;
                Plot.DrawnPixels(control.Draw);
            }
        }

        [Fact]
        public void SpectrumWithBioPeaksAndUnsetPeakColoursDraws()
        {
            var bioPeaks = new[] { new BioPeak(390, 0, 0, 400, 1000, 0, 410, 0, 0) };
            // The colour array has BioPeak.MaxMassColors entries, each left at the default Color.
            Assert.True(DrawnSpectrum(new[] { Scan(1) }, bioPeaks, new Color[BioPeak.MaxMassColors]) > 1000);
        }

        [Fact]
        public void SpectrumWhoseFirstScanIsMissingDrawsTheOthers()
        {
            // The null first entry is passed over while scans 2 and 3 still draw.
            Assert.True(DrawnSpectrum(new[] { null, Scan(2), Scan(3) }, null, null) > 1000);
        }

        [Fact]
        public void CopiedLabelsKeepTheirSmallTextLines()
        {
            var labels = new TextLabel();
            labels.AddNewLabel(new PeakLabel { Lines = 1, LineList = new[] { "b5" }, SmallText = new[] { true } });
            // The copy reports its one label's one line as <b5>, the form a line flagged as small
            // text takes.
            Assert.Equal(new[] { new[] { new[] { "<b5>" } } }, new TextLabel(labels).GetLabelArray());
        }

        [Fact]
        public void PlotOnlyAFewPixelsTallDraws()
        {
            using (var control = new XYPlotControl { MinimumFontSize = 0.001 })
            {
                control.AddTraces(new[] { new double[] { 0, 5, 10 } }, new[] { new double[] { 1, 4, 1 } }, 1);
                control.DataUpdateComplete();
                Plot.DrawnPixels(control.Draw, Plot.Width, 3);
            }
        }

        [Fact]
        public void SymbolPlotDrawsTheSymbolItWasMadeWith()
        {
            Assert.Equal(Symbol.SymbolType.Asterisk, new SymbolPlot(Symbol.SymbolType.Asterisk).DrawSymbolType);
            var custom = new Symbol(Symbol.SymbolType.Asterisk);
            Assert.Same(custom, new SymbolPlot(custom).CustomSymbol);
            Assert.Equal(Symbol.SymbolType.Box, new SymbolPlot().DrawSymbolType);
        }

        [Fact]
        public void AppendedPointsFollowTheEarlierOnes()
        {
            var data = new XYTraceData();
            data.PointsArray(new[] { new XYPoint { X = 1, Y = 1 } });
            data.Append(new[] { new XYPoint { X = 2, Y = 5 } });
            data.Append(new[] { new XYPoint { X = 3, Y = 3 } });
            Assert.Equal(new double[] { 1, 5, 3 }, data.PointsArray().Select(p => p.Y));
            Assert.Equal(5, data.GetMaximumY());
        }
    }
}
