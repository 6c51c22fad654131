using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using BrimerelFisher.CommonCore.MassSpecPlot.Controls;
using Xunit;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Tests
{
    public class IonMapPlotControlTests
    {
        /// <summary>
        /// Three MS2 scans, precursors 400, 500 and 600, each with a product at 150 and one 100
        /// below its precursor (a neutral loss of 100); with a last order of 3, the last scan is
        /// MS3 with products up to 900.
        /// </summary>
        private sealed class ThreePrecursors : IonMapDataSourceBase
        {
            private static readonly double[] Precursors = { 400, 500, 600 };
            private readonly GraphicsScan[] _scans = new GraphicsScan[3];
            private readonly int _lastOrder;

            public ThreePrecursors(int lastOrder = 2)
            {
                _lastOrder = lastOrder;
                for (int i = 0; i < 3; i++)
                {
                    var peaks = new PeaksPointArray();
                    peaks.PointsArray(new[]
                    {
                        new PeaksPoint { Position = 150, Intensity = 10 * (i + 1) },
                        new PeaksPoint { Position = Precursors[i] - 100, Intensity = 1000 },
                    });
                    _scans[i] = new GraphicsScan(1) { ScanNumber = i + 1, StartTime = i, LowMass = 100, HighMass = i == 2 && lastOrder == 3 ? 900 : 600, BasePeakIntensity = 1000 };
                    _scans[i].SetReadings(peaks, 2, 0);
                    _scans[i].SetSegmentMassRange(100, 600, 0);
                }

                FirstSpectrum = 0;
                LastSpectrum = 2;
                Scans = 3;
                MassSpecData = true;
            }

            public override double Bandwidth { get; set; } = 1;

            public override bool PassesFilter(int scan) => true;

            public override GraphicsScan GetIndex(int scan) => _scans[scan];

            public override GraphicsScan GetScan(int scan) => _scans[scan];

            public override PrecursorMasses GetPrecursorMasses(GraphicsScan scan)
            {
                int i = Array.IndexOf(_scans, scan);
                var masses = new PrecursorMasses { MSOrder = i == 2 ? _lastOrder : 2 };
                masses.SetPrecursorMassTable(new ReadOnlyCollection<double>(new[] { Precursors[i], Precursors[i] }));
                return masses;
            }
        }

        /// <summary>
        /// A host's map source: twenty scans 0.1 min apart of m/z 100 (or a given low mass) to 110
        /// with a peak at 105 that rises scan by scan; with a reading step, each scan reads every
        /// step from 100 to 110, zero but at 105.
        /// </summary>
        private sealed class Peak105 : MapDataSourceBase
        {
            public Peak105(double lowMass)
            {
                LowMass = lowMass;
                HighMass = 110;
                Scans = 20;
                MassSpecData = true;
            }

            public override double Bandwidth { get; set; } = 1;

            public Func<int, bool> Filter { get; set; } = scan => true;

            public override bool PassesFilter(int scan) => Filter(scan);

            public override GraphicsScan GetIndex(int scan) => GetScan(scan);

            public double ReadingStep { get; set; }

            public override GraphicsScan GetScan(int scan)
            {
                var peaks = new PeaksPointArray();
                IEnumerable<double> positions = ReadingStep > 0 ? Enumerable.Range(0, (int)(10 / ReadingStep) + 1).Select(i => 100 + i * ReadingStep) : new[] { 105.0 };
                peaks.PointsArray(positions.Select(position => new PeaksPoint { Position = position, Intensity = position == 105 ? 100 * scan : 0 }).ToArray());
                var graphicsScan = new GraphicsScan(1) { StartTime = scan * 0.1, BasePeakIntensity = 100 * scan };
                graphicsScan.SetReadings(peaks, peaks.Length, 0);
                graphicsScan.SetSegmentMassRange(LowMass, 110, 0);
                return graphicsScan;
            }
        }

        [Theory]
        [InlineData(1, 100, 100, 5)]
        [InlineData(2, 100, 100, 2)]
        [InlineData(3, 100, 100, 1)]
        // Zoomed above the lowest mass, the first band shown is the one that holds the start.
        [InlineData(1, 100, 103, 2)]
        [InlineData(2, 100, 104, 0)]
        [InlineData(3, 100, 103, 0)]
        [InlineData(10, 80, 90, 1)]
        // A fractional bandwidth of 0.35 fits 29 bands of 10/29 in 100 to 110; 103 is in band 8, 105 in band 14.
        [InlineData(0.35, 100, 100, 14)]
        [InlineData(0.35, 100, 103, 6)]
        public void FileMapDrawsTheBandOfItsPeak(double bandwidth, double lowMass, double start, int band)
        {
            var map = new FileMapPlot { MassRange = new DoubleRange(start, 110) };
            map.PrepareData(new Peak105(lowMass) { Bandwidth = bandwidth });
            // Drawn twice, as a control redraws: the second draw shows the same bands.
            for (int draw = 0; draw < 2; draw++)
            {
                Assert.True(Plot.DrawnPixels((rect, graphics) => { map.RectangleRegion = rect; map.Draw(graphics); }) > 1000);
                // Each band shown, from the start up, is a trace; only the peak's band has a base.
                Assert.Equal(new[] { band }, Enumerable.Range(0, 20).Where(trace => map.BaseForTrace(trace) > 0));
            }
        }

        [Fact]
        public void FileMapOfPdaReadingsCloserThanHalfAUnitDrawsBandsOneUnitWide()
        {
            var map = new FileMapPlot();
            // Asked for from 102 up, readings every 0.25 from 100: bands one unit wide from 101.5, so 105 is in band 3.
            map.PrepareData(new Peak105(102) { MassSpecData = false, ReadingStep = 0.25 });
            Assert.True(Plot.DrawnPixels((rect, graphics) => { map.RectangleRegion = rect; map.Draw(graphics); }) > 1000);
            Assert.Equal(new[] { 3 }, Enumerable.Range(0, 20).Where(trace => map.BaseForTrace(trace) > 0));
        }

        [Fact]
        public void FileMapCopyDrawsWithTheEnhancedSizeAndKeepsItsOwnGrayscale()
        {
            var map = new FileMapPlot { EnhanceSize = true };
            map.PrepareData(new Peak105(100));
            int drawn = Plot.DrawnPixels((rect, graphics) => { map.RectangleRegion = rect; map.Draw(graphics); });
            var copy = new FileMapPlot(map);
            Assert.Equal(drawn, Plot.DrawnPixels((rect, graphics) => { copy.RectangleRegion = rect; copy.Draw(graphics); }));
            copy.IsGrayscale = true;
            Assert.False(map.IsGrayscale);
        }

        [Fact]
        public void FileMapOfAnUnfilteredSourceShowsOnlyTheScansThatPassItsFilter()
        {
            var map = new FileMapPlot();
            map.PrepareData(new Peak105(100) { Filter = scan => scan < 10 });
            Assert.True(Plot.DrawnPixels((rect, graphics) => { map.RectangleRegion = rect; map.Draw(graphics); }) > 1000);
            // The peak rises by 100 a scan, so its band's base is that of scan 9, the last that passes.
            Assert.Equal(900, map.BaseForTrace(5));
        }

        [Fact]
        public void IonMapAtAFixedScaleDrawsAnOrderChosenBeforeItsDataIsRead()
        {
            var map = new IonMapPlot { FixedScale = true, NormalizeTo = 1000 };
            var source = new ThreePrecursors(lastOrder: 3);
            map.PrepareData(source);
            // The rows read are MS2's; MS3's wider product range does not fit them, so no trace is made.
            map.MSOrder = 3;
            Plot.DrawnPixels((rect, graphics) => { map.RectangleRegion = rect; map.Draw(graphics); });
            map.PrepareData(source);
            Assert.True(Plot.DrawnPixels((rect, graphics) => { map.RectangleRegion = rect; map.Draw(graphics); }) > 1000);
        }

        [Fact]
        public void IonMapOfAProductRangeAboveItsDataDrawsTheWholeRange()
        {
            using (var control = new IonMapPlotControl())
            {
                control.Map.PrepareData(new ThreePrecursors());
                // As a zoom on a file with heavier products leaves it.
                control.Map.SetProductMassRange(new DoubleRange(700, 800));
                Assert.True(Plot.DrawnPixels(control.Draw) > 1000);
                Assert.Equal(100.0, control.Map.ProductMassRange.Low);
                Assert.Equal(600.0, control.Map.ProductMassRange.High);
            }
        }

        [Fact]
        public void SettingsSendTheMassShownUnderACommaCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var settings = new IonMapPlotSettingsControl())
                {
                    IonMapAttribute sent = null;
                    settings.IonMapSettingsChanged += (sender, e) => sent = e.Attributes;
                    settings.Initialize(new IonMapAttribute { Mode = IonMapAttribute.SpecMode.Precursor, ProductMass = 150.5 });
                    Assert.Equal(150.5, sent.ProductMass);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DrawsZoomsHitTestsPrintsAndBuildsSpectra()
        {
            using (var control = new IonMapPlotControl())
            {
                // The host hands the map the control's cursor input, as the spectrum control does.
                control.Map.AssignCursorInput(control.CursorTranslator);
                control.Map.PrepareData(new ThreePrecursors());
                Assert.True(Plot.DrawnPixels(control.Draw) > 1000);
                Assert.Equal(400.0, control.Map.GetPrecursorRange().Low);
                Assert.Equal(600.0, control.Map.GetPrecursorRange().High);

                // The map area spans the precursor range from its left edge to its right edge.
                CursorRegion region = Plot.Centre(control.CursorTranslator);
                Assert.NotNull(region);
                Assert.Equal(400.0, region.XdataValue(region.Inner.Left, region.Inner.Top), 0);
                Assert.Equal(600.0, region.XdataValue(region.Inner.Right, region.Inner.Top), 0);

                Assert.True(control.ZoomInX());
                Assert.Equal(450.0, control.Map.GetPrecursorRange().Low);
                Assert.Equal(550.0, control.Map.GetPrecursorRange().High);
                Assert.True(Plot.DrawnPixels(control.PrintPageHandler, 2 * Plot.Width, 2 * Plot.Height) > 1000);
                control.ResetScaling();
                Assert.Equal(400.0, control.Map.GetPrecursorRange().Low);
                Assert.Equal(600.0, control.Map.GetPrecursorRange().High);

                // A product scan is the nearest precursor's scan; a precursor scan and a neutral
                // loss scan put every product within one unit of the mass at its precursor.
                Assert.Equal(2, control.Map.CreateProductScan(520).ScanNumber);
                PeaksPointArray precursorsOf150 = control.Map.CreatePrecursorScan(150.5).GetReadings(0);
                Assert.Equal(new double[] { 400, 500, 600 }, precursorsOf150.PointsArray().Select(p => p.Position));
                Assert.Equal(new double[] { 10, 20, 30 }, precursorsOf150.PointsArray().Select(p => p.Intensity));
                GraphicsScan losses = control.Map.CreateNeutralLossScan(100);
                Assert.Equal(new double[] { 400, 500, 600 }, losses.GetReadings(0).PointsArray().Select(p => p.Position));

                using (var spectrum = new IonMapSpectrumPlotControl())
                {
                    spectrum.SetScan(losses);
                    Assert.True(Plot.DrawnPixels(spectrum.Draw) > 1000);
                }
            }
        }
    }
}
