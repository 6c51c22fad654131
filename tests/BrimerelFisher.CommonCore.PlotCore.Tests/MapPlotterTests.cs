using BrimerelFisher.CommonCore.PlotCore;
using BrimerelFisher.CommonCore.PlotCore.Plotters;
using BrimerelFisher.CommonCore.PlotCore.Renderers;
using Xunit;

namespace BrimerelFisher.CommonCore.PlotCore.Tests
{
    public class MapPlotterTests
    {
        [Theory]
        [InlineData(1, 100, 100, 11, 5)]
        [InlineData(2, 100, 100, 5, 2)]
        [InlineData(3, 100, 100, 3, 1)]
        // Zoomed above the lowest mass, the first row shown is the band that holds the start.
        [InlineData(1, 100, 103, 8, 2)]
        [InlineData(2, 100, 104, 3, 0)]
        [InlineData(3, 100, 103, 2, 0)]
        [InlineData(10, 80, 90, 2, 1)]
        public void MapDrawsOneDensityRowPerMassBandToSvg(double bandwidth, double lowMass, double start, int bands, int band)
        {
            var map = new MapPlotter();
            map.Map.MassRange = new DoubleRange(start, 110);
            map.Map.PrepareData(new Source(lowMass) { Bandwidth = bandwidth });
            var pixels = new Pixels();
            map.Map.ImageCreator = pixels;

            string svg = map.RenderSvgString(500, 400, new CrudeTextMetricProvider());

            Assert.Contains(">Time (min)</text>", svg);
            Assert.Contains($">{start}", svg);
            Assert.Contains("<image", svg);
            // The bands from the start to 110, drawn top (110) to bottom (the start).
            Assert.Equal(bands, pixels.Height);
            // The peak at m/z 105 colours its band; the bands with no ions keep the background.
            Assert.Equal(new[] { bands - 1 - band }, pixels.Set.Select(p => p.Y).Distinct());
        }

        [Fact]
        public void MapZoomedAtAFractionalBandwidthShowsOnlyTheBandsOfItsRange()
        {
            var map = new MapPlotter();
            map.Map.MassRange = new DoubleRange(100.1, 102);
            map.Map.PrepareData(new Source { Bandwidth = 0.35 });
            var pixels = new Pixels();
            map.Map.ImageCreator = pixels;
            map.RenderSvgString(500, 400, new CrudeTextMetricProvider());
            // 29 bands of 10/29 fit 100 to 110; the zoom shows bands 0 to 5, below the peak's band 14.
            Assert.Equal(6, pixels.Height);
            Assert.Empty(pixels.Set);
        }

        [Fact]
        public void MapOfPdaReadingsCloserThanHalfAUnitDrawsBandsOneUnitWide()
        {
            var map = new MapPlotter();
            // Asked for from 102 up, readings every 0.25 from 100: bands one unit wide from 101.5, so 105 is in band 3.
            map.Map.PrepareData(new Source(102) { MassSpecData = false, ReadingStep = 0.25 });
            var pixels = new Pixels();
            map.Map.ImageCreator = pixels;
            map.RenderSvgString(500, 400, new CrudeTextMetricProvider());
            Assert.Equal(9, pixels.Height);
            Assert.Equal(new[] { 9 - 1 - 3 }, pixels.Set.Select(p => p.Y).Distinct());
        }

        [Fact]
        public void MapCopyDrawsWithTheEnhancedSizeIntoItsOwnImage()
        {
            var map = new MapPlotter { EnhancePointSize = true };
            map.Map.PrepareData(new Source());
            var pixels = new Pixels();
            map.Map.ImageCreator = pixels;
            map.RenderSvgString(500, 400, new CrudeTextMetricProvider());
            var copy = (MapGraph)map.Map.Clone();
            var copyPixels = new Pixels();
            copy.ImageCreator = copyPixels;
            copy.Draw(new SvgRender(500, 400, new CrudeTextMetricProvider()));
            Assert.Equal(pixels.Set, copyPixels.Set);
            // Drawing the map again leaves the copy's image alone.
            int copied = copyPixels.Set.Count;
            map.RenderSvgString(500, 400, new CrudeTextMetricProvider());
            Assert.Equal(copied, copyPixels.Set.Count);
        }

        [Fact]
        public void MapOfAnUnfilteredSourceShowsOnlyTheScansThatPassItsFilter()
        {
            var map = new MapPlotter();
            map.Map.PrepareData(new Source { Filter = scan => scan != 10 });
            map.Map.ImageCreator = new Pixels();
            map.RenderSvgString(500, 400, new CrudeTextMetricProvider());
            // The peak is highest at scan 10; without it, its band's base is that of scans 9 and 11.
            Assert.Equal(1000 * Math.Exp(-1.0 / 9), map.Map.BaseForTrace(5), 0.01);
        }

        /// <summary>
        /// Twenty scans 0.1 min apart of m/z 100 (or a given low mass) to 110 with a peak at 105 that
        /// rises to scan 10; with a reading step, each scan reads every step from 100 to 110, zero
        /// but at 105.
        /// </summary>
        private sealed class Source : MapDataSourceBase
        {
            public Source(double lowMass = 100)
            {
                LowMass = lowMass;
                HighMass = 110;
                Scans = 20;
                FirstSpectrum = 1;
                MassSpecData = true;
            }

            public override double Bandwidth { get; set; } = 1;

            public Func<int, bool> Filter { get; set; } = scan => true;

            public override bool PassesFilter(int scan) => Filter(scan);

            public override GraphicsScan GetIndex(int scan) => GetScan(scan);

            public double ReadingStep { get; set; }

            public override GraphicsScan GetScan(int scan)
            {
                double height = 1000 * Math.Exp(-Math.Pow((scan - 10) / 3.0, 2));
                double[] positions = ReadingStep > 0 ? Enumerable.Range(0, (int)(10 / ReadingStep) + 1).Select(i => 100 + i * ReadingStep).ToArray() : new[] { 105.0 };
                var points = PeaksPointArray.FromArrays(positions.Select(position => position == 105 ? height : 0).ToArray(), positions);
                var graphicsScan = new GraphicsScan(1) { StartTime = scan * 0.1, BasePeakIntensity = height };
                graphicsScan.SetReadings(points, points.Length, 0);
                graphicsScan.SetSegmentMassRange(LowMass, 110, 0);
                return graphicsScan;
            }
        }

        /// <summary>
        /// An image that keeps the pixels set to a colour other than the background.
        /// </summary>
        private sealed class Pixels : IImageFactory, IImage
        {
            private PlotColor _background;

            public List<(int X, int Y)> Set { get; } = new List<(int X, int Y)>();
            public int Width { get; private set; }
            public int Height { get; private set; }

            public IImage Create(int width, int height, PlotColor background)
            {
                Width = width;
                Height = height;
                _background = background;
                return this;
            }

            public IImage Create(int width, int height, PlotColor[] palette) => Create(width, height, palette[0]);

            public void SetPixel(int x, int y, PlotColor color)
            {
                if (color != _background)
                {
                    Set.Add((x, y));
                }
            }

            public void SetPixel(int x, int y, byte red, byte green, byte blue) => SetPixel(x, y, PlotColor.FromRgb(red, green, blue));

            public void SetPalettePixel(byte color, int x, int y) => Set.Add((x, y));

            public byte[] Save(bool compress = false) => new byte[] { 0x89, 0x50, 0x4E, 0x47 };
        }
    }
}
