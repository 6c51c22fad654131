using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;
using BrimerelFisher.CommonCore.PeakDetect;
using BrimerelFisher.CommonCore.PlotCore;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;
using BrimerelFisher.CommonCore.PlotCore.Plotters;
using BrimerelFisher.CommonCore.PlotCore.Renderers;
using Xunit;

namespace BrimerelFisher.CommonCore.PlotCore.Tests
{
    public class PlotterTests
    {
        private static readonly CrudeTextMetricProvider Metrics = new CrudeTextMetricProvider();

        private static ChromatogramPlotter Chromatogram()
        {
            var plotter = new ChromatogramPlotter();
            plotter.AddChromatogramTrace(0, new double[] { 0, 1, 2, 3, 4 }, new double[] { 0, 10, 100, 10, 0 });
            return plotter;
        }

        /// <summary>
        /// The path of the figure drawn with the most points.
        /// </summary>
        private static PlotPoint[] TracePoints(RenderRecorder recorder) =>
            recorder.RenderList.OfType<FastFigureRender>().OrderByDescending(f => f.Points.Length).First().Points;

        /// <summary>
        /// A centroid scan of m/z 200 to 600 with one peak of 1000 at <paramref name="mass"/>.
        /// </summary>
        private static GraphicsScan CentroidScan(double mass)
        {
            var points = PeaksPointArray.FromArrays(new double[] { 1000 }, new[] { mass });
            var scan = new GraphicsScan(1) { IsCentroid = true };
            scan.SetReadings(points, points.Length, 0);
            scan.SetSegmentMassRange(200, 600, 0);
            return scan;
        }

        [Fact]
        public void ChromatogramDrawsTraceAxisTitlesAndApexLabelToSvg()
        {
            string svg = Chromatogram().RenderSvgString(400, 300, Metrics);

            Assert.Contains(">RT(min)</text>", svg);
            Assert.Contains(">Relative Intensity</text>", svg);
            // The apex at 2 minutes is labelled with its retention time.
            Assert.Contains(">2.00</text>", svg);
            // The five data points make one path of a move and four lines.
            Assert.Matches(new Regex(@"<path d=""M[\d.]+,[\d.]+(L[\d.]+,[\d.]+){4}"""), svg);
        }

        [Fact]
        public void ChromatogramScalesTheApexToTheTopAndZeroToTheAxis()
        {
            var recorder = new RenderRecorder(400, 300, Metrics);
            var plotter = Chromatogram();
            plotter.Draw(recorder, 400, 300);
            PlotPoint[] points = TracePoints(recorder);

            Assert.Equal(5, points.Length);
            // Times 0..4 are evenly spaced across the axis, to the whole pixel.
            double step = (points[4].X - points[0].X) / 4;
            Assert.True(step > 10);
            Assert.InRange(points[2].X, points[0].X + 2 * step - 1, points[0].X + 2 * step + 1);
            // 10 of 100 is a tenth of the height from the base (screen Y grows downward).
            double height = points[0].Y - points[2].Y;
            Assert.True(height > 100);
            Assert.Equal(points[0].Y - height / 10, points[1].Y, 0);
            Assert.Equal(points[0].Y, points[4].Y);

            // Zoomed to 3..4 min, the 10 at 3 min is the tallest point shown and reaches the apex's height.
            plotter.RetentionTimeRange = new DoubleRange(3, 4);
            recorder = new RenderRecorder(400, 300, Metrics);
            plotter.Draw(recorder, 400, 300);
            Assert.Equal(points[2].Y, TracePoints(recorder).Min(p => p.Y));
        }

        [Fact]
        public void ChromatogramOfTwoTracesLabelsEachIntensityAxis()
        {
            var plotter = Chromatogram();
            plotter.AddChromatogramTrace(1, new double[] { 0, 1, 2, 3, 4 }, new double[] { 0, 20, 50, 10, 0 });

            // Besides the time axis, each trace's own intensity axis is labelled from 0.
            Assert.Equal(3, Regex.Matches(plotter.RenderSvgString(400, 300, Metrics), ">0</text>").Count);
        }

        [Fact]
        public void ChromatogramOfAPeakShowsHeadingPeakLabelAndMarkerAndZooms()
        {
            // A Gaussian of height 1000 at 2 min, sampled every 0.1 min over 0..4, with its detected peak.
            var times = Enumerable.Range(0, 41).Select(i => i * 0.1).ToArray();
            var signal = new ChromatogramSignal(times, times.Select(t => 1000 * Math.Exp(-Math.Pow((t - 2) / 0.2, 2))).ToArray(), Enumerable.Range(1, 41).ToArray());
            var peak = new Peak { Apex = new PeakPoint(2.0, 21, 1000, 0), Left = new PeakPoint(1.5, 16, 0, 0), Right = new PeakPoint(2.5, 26, 0, 0), Area = 354 };
            var plotter = new ChromatogramPlotter();
            plotter.CreateChromatogramFromSignalAndPeak(signal, new DoubleRange(0, 4), peak, "/data/run42.raw", "Caffeine", "FTMS + p ESI");
            plotter.RetentionTimeMarkerRetentionTime = 2.0;

            // The heading shows the file name without folder and extension, the peak name and the filter;
            // the peak is labelled with its time, area and height.
            string svg = plotter.RenderSvgString(400, 300, Metrics);
            foreach (string text in new[] { "run42", "Caffeine", "FTMS + p ESI", "RT: 2.00", "AA: 354.00", "AH: 1000.00" })
            {
                Assert.Contains(">" + text + "</text>", svg);
            }

            // Zoomed to 1.5..3.5 min the apex lies a quarter of the way across; the time marker stands on it,
            // rising from the base.
            plotter.RetentionTimeRange = new DoubleRange(1.5, 3.5);
            var recorder = new RenderRecorder(400, 300, Metrics);
            plotter.Draw(recorder, 400, 300);
            PlotPoint[] points = TracePoints(recorder);
            PlotPoint apex = points.OrderBy(p => p.Y).First();
            double quarter = points[0].X + (points[^1].X - points[0].X) / 4;
            Assert.InRange(apex.X, quarter - 1, quarter + 1);
            Assert.Contains(recorder.RenderList.OfType<RenderSimpleLine>(), l => l.First.X == apex.X && l.Second.X == apex.X && l.Second.Y == points[0].Y);

            plotter.ResetZoom();
            recorder = new RenderRecorder(400, 300, Metrics);
            plotter.Draw(recorder, 400, 300);
            points = TracePoints(recorder);
            double middle = (points[0].X + points[^1].X) / 2;
            Assert.InRange(points.OrderBy(p => p.Y).First().X, middle - 1, middle + 1);
        }

        [Fact]
        public void ChromatogramFromTraceDataLabelsItsPeaks()
        {
            var signal = new ChromatogramSignal(new double[] { 0, 1, 2, 3, 4 }, new double[] { 0, 10, 100, 10, 0 }, new[] { 1, 2, 3, 4, 5 });
            var peak = new Peak { Apex = new PeakPoint(2.0, 3, 100, 0), Left = new PeakPoint(1.0, 2, 0, 0), Right = new PeakPoint(3.0, 4, 0, 0), Area = 120 };
            var plotter = new ChromatogramPlotter();
            plotter.CreateChromatogramFromTraceData(new IChromatogramTraceData[] { new TraceData { Points = signal, Peaks = new IPeakAccess[] { peak }, LabelOptions = new ChromatogramTraceLabelOptions() } },
                new DoubleRange(0, 4), "/data/run42.raw", false, false, false, 0);

            Assert.Contains(">RT: 2.00</text>", plotter.RenderSvgString(400, 300, Metrics));
        }

        [Fact]
        public void ChromatogramAnnotationsAreAddedAndClearedByRange()
        {
            var plotter = Chromatogram();
            plotter.AddAnnotation(new AnnotationAttribute { AnnotationText = "spike" }, new DoubleRange(2.5, 3.5), new DoubleRange(20, 60), 0);
            Assert.Contains(">spike</text>", plotter.RenderSvgString(400, 300, Metrics));

            // Clearing a range without the note keeps it; clearing the range it stands in removes it.
            plotter.AddAnnotation(new AnnotationAttribute { ClearAnnotationsInRange = true }, new DoubleRange(0, 1), new DoubleRange(0, 100), 0);
            Assert.Contains(">spike</text>", plotter.RenderSvgString(400, 300, Metrics));
            plotter.AddAnnotation(new AnnotationAttribute { ClearAnnotationsInRange = true }, new DoubleRange(2, 4), new DoubleRange(0, 100), 0);
            Assert.DoesNotContain(">spike</text>", plotter.RenderSvgString(400, 300, Metrics));
        }

        [Fact]
        public void ProtectedAnnotationDrawsItsPointerLine()
        {
            var plotter = Chromatogram();
            plotter.AddAnnotation(new AnnotationAttribute { AnnotationText = "note", IsPointer = true, LabelProtection = true }, new DoubleRange(2.5, 3.5), new DoubleRange(20, 60), 0);
            var recorder = new RenderRecorder(400, 300, Metrics);
            plotter.Draw(recorder, 400, 300);

            // The pointer runs from the label at (3.5, 60) down to the left, to (2.5, 20).
            Assert.Contains(recorder.RenderList.OfType<RenderSimpleLine>(), l => l.Second.X < l.First.X && l.Second.Y > l.First.Y);
        }

        [Fact]
        public void ChromatogramDrawsToHtmlCanvas()
        {
            string html = Chromatogram().RenderHtmlString(400, 300);

            Assert.Contains("<canvas", html);
            Assert.Contains("fillText(\"RT(min)\"", html);
            Assert.Contains("fillText(\"2.00\"", html);

            // A culture with a decimal comma writes the same page, with points as decimal separators.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(html, Chromatogram().RenderHtmlString(400, 300));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AnSvgImageSerializesItsHeightUnderTheShortCodeForHeight()
        {
            var render = new SvgRender(100, 100, Metrics);
            render.DrawPng(new byte[] { 1, 2, 3 }, new PlotRectangle(5, 6, 30, 40));
            var image = render.GetSvgData().RootGroup.Children.Single(c => c.ElementTypeCode == "Png");
            var stream = new MemoryStream();
            new System.Runtime.Serialization.Json.DataContractJsonSerializer(image.GetType()).WriteObject(stream, image);
            string json = System.Text.Encoding.UTF8.GetString(stream.ToArray());

            // Like a rectangle, "w" is the width and "h" the height.
            Assert.Contains("\"w\":30,\"h\":40", json);
        }

        [Fact]
        public void AnSvgHalfTransparentFillWritesItsAlphaAsAFraction()
        {
            var render = new SvgRender(100, 100, Metrics);
            render.DrawFilledRectangle(PlotColor.FromArgb(128, 255, 0, 0), new PlotRectangle(5, 6, 30, 40));

            // CSS rgba takes alpha from 0 to 1, so 128 of 255 is about a half.
            Assert.Contains("fill=\"rgba(255,0,0,0.502)\"", render.GetSvgData().CreateSvgDocument().ToString());
        }

        [Fact]
        public void SpectrumDrawsSticksInProportionAndLabelsThem()
        {
            var points = PeaksPointArray.FromArrays(new double[] { 50000, 100000 }, new double[] { 300.0, 500.0 });
            var scan = new GraphicsScan(1) { IsCentroid = true };
            scan.SetReadings(points, points.Length, 0);
            scan.SetSegmentMassRange(200, 600, 0);
            var plotter = new SpectrumPlotter();
            plotter.CreateSpectrum(scan);

            string svg = plotter.RenderSvgString(400, 300, Metrics);

            Assert.Contains(">m/z</text>", svg);
            Assert.Contains(">300.00</text>", svg);
            Assert.Contains(">500.00</text>", svg);
            // Two sticks from the base: the 50% one is half as tall as the 100% one.
            Match sticks = Regex.Match(svg, @"<path d=""M([\d.]+),([\d.]+)L\1,([\d.]+)M([\d.]+),\2L\4,([\d.]+)""");
            Assert.True(sticks.Success, svg);
            double baseY = double.Parse(sticks.Groups[2].Value);
            double half = baseY - double.Parse(sticks.Groups[3].Value);
            double full = baseY - double.Parse(sticks.Groups[5].Value);
            Assert.Equal(full / 2, half, 0);

            // A hit on a drawn label finds the region of its peak's mass; the empty plot area holds none.
            var recorder = new RenderRecorder(400, 300, Metrics);
            plotter.Draw(recorder, 400, 300);
            foreach (RenderText label in recorder.RenderList.OfType<RenderText>())
            {
                CursorRegion region = plotter.HitTest(new PlotPoint(label.X, label.Y));
                Assert.Equal(double.Parse(label.Text), region.XdataValue((int)label.X, (int)label.Y));
            }

            Assert.Equal(2, recorder.RenderList.OfType<RenderText>().Count());
            Assert.Null(plotter.HitTest(new PlotPoint(100, 200)));

            // The same readings as a profile scan are one line joining the stick tops.
            scan.IsCentroid = false;
            plotter.CreateSpectrum(scan);
            Assert.Matches($@"<path d=""M{sticks.Groups[1]},[\d.]+L{sticks.Groups[4]},{sticks.Groups[5]}""", plotter.RenderSvgString(400, 300, Metrics));
        }

        [Fact]
        public void SpectrumWhoseFirstScanIsMissingDrawsTheOthers()
        {
            var plotter = new SpectrumPlotter();
            plotter.CreateSpectrum(new[] { null, CentroidScan(300), CentroidScan(500) });

            // Each of the two scans is drawn with its own intensity axis and scale.
            string svg = plotter.RenderSvgString(400, 300, Metrics);
            Assert.Equal(2, Regex.Matches(svg, ">NL: 1.00E3</text>").Count);
        }

        [Fact]
        public void AClonedSpectrumOfRelatedScansDrawsLikeItsSource()
        {
            string Svg(SpectrumGraph graph)
            {
                var render = new SvgRender(400, 300, Metrics);
                graph.Draw(render);
                return Regex.Replace(render.GetSvgData().CreateSvgDocument().ToString(), @"U-\w+", "");
            }

            var graph = new SpectrumGraph { RectangleRegion = new PlotRectangle(0, 0, 400, 300) };
            graph.SetScans(new[] { CentroidScan(300), CentroidScan(500) }, 10, 11, true, 0, null, (PlotColor[])null, (string[])null);
            string svg = Svg(graph);

            // Scans 10 and 11 are marked on the scan axis, and the clone pads its mass range the same way.
            Assert.Contains(">10</text>", svg);
            Assert.Contains(">11</text>", svg);
            Assert.Equal(svg, Svg((SpectrumGraph)graph.Clone()));
        }

        [Fact]
        public void ProfileSpectrumColouredByABioPeakIsOneUnbrokenLine()
        {
            var masses = Enumerable.Range(0, 41).Select(i => 300.0 + i * 5).ToArray();
            var points = PeaksPointArray.FromArrays(masses.Select(m => 1000 * Math.Exp(-Math.Pow((m - 400) / 30, 2))).ToArray(), masses);
            var scan = new GraphicsScan(1);
            scan.SetReadings(points, points.Length, 0);
            scan.SetSegmentMassRange(300, 500, 0);
            var peak = new BioPeak(380, 640, 0, 400, 1000, 0, 420, 640, 0) { ShowColor = true };
            var plotter = new SpectrumPlotter();
            plotter.CreateSpectrumWithBioPeakData(new[] { scan }, new[] { new BioPeakData { PeakInformation = new[] { peak }, PeakColors = new[] { PlotColor.Red } } }, null, null);
            var recorder = new RenderRecorder(400, 300, Metrics);
            plotter.Draw(recorder, 400, 300);

            // The coloured part is drawn with its own pen; each part starts where the one before ended.
            FastFigureRender[] parts = recorder.RenderList.OfType<FastFigureRender>().ToArray();
            Assert.True(parts.Length > 1);
            for (var i = 1; i < parts.Length; i++)
            {
                Assert.Equal(parts[i - 1].Points[^1], parts[i].Points[0]);
            }

            // With an empty list of bio peaks the spectrum is drawn in one plain figure.
            plotter.CreateSpectrumWithBioPeakData(new[] { scan }, new[] { new BioPeakData { PeakInformation = new BioPeak[0], PeakColors = new PlotColor[0] } }, null, null);
            recorder = new RenderRecorder(400, 300, Metrics);
            plotter.Draw(recorder, 400, 300);
            Assert.Single(recorder.RenderList.OfType<FastFigureRender>());
        }

        [Fact]
        public void EachSegmentOfAProfileScanIsThinnedByItsOwnPoints()
        {
            // The first segment opens with a run of zeros, of which only the first and last are kept;
            // the second segment has no zeros, so all its points are kept.
            var data = new SegmentedScan
            {
                Positions = new[] { 100.0, 101, 102, 103, 200, 201, 202, 203 },
                Intensities = new[] { 0.0, 0, 0, 5, 1, 2, 3, 4 },
                Flags = new PeakOptions[8],
                SegmentLengths = new[] { 4, 4 },
                MassRanges = new[] { new Data.Business.Range(100, 103), new Data.Business.Range(200, 203) },
            };
            var scan = new GraphicsScan(2);
            scan.AttachSegmentedScanData(data);

            Assert.Equal(3, scan.GetNumberOfReadings(0));
            Assert.Equal(4, scan.GetNumberOfReadings(1));
        }

        [Fact]
        public void SpectrumLabelsOnlyTheTallerOfTwoClashingPeaks()
        {
            var points = PeaksPointArray.FromArrays(new double[] { 100000, 60000 }, new double[] { 400.00, 400.05 });
            var scan = new GraphicsScan(1) { IsCentroid = true };
            scan.SetReadings(points, points.Length, 0);
            scan.SetSegmentMassRange(200, 600, 0);
            var plotter = new SpectrumPlotter();
            plotter.CreateSpectrum(scan);

            string svg = plotter.RenderSvgString(400, 300, Metrics);

            Assert.Contains(">400.00</text>", svg);
            Assert.DoesNotContain(">400.05</text>", svg);
        }

        [Fact]
        public void StackedSpectraLabelEachScanFromItsOwnCentroids()
        {
            static Scan Centroid(double mass) => new Scan
            {
                CentroidScan = new CentroidStream { Masses = new[] { mass }, Intensities = new[] { 1000.0 }, Resolutions = new[] { 60000.0 } },
                SegmentedScan = SegmentedScan.FromPoints(new[] { mass }, new[] { 1000.0 }, 200, 600),
            };
            var plotter = new SpectrumPlotter();
            plotter.CentroidStreamLabelBuilder.LabelSettings.LabelResolution = true;
            plotter.CreatePlots(new IScanAccess[] { Centroid(300), Centroid(500) }, new[] { "a", "b" });

            // Each scan, not only the last, has its peak labelled with the resolution of its centroid.
            Assert.Equal(2, Regex.Matches(plotter.RenderSvgString(400, 400, Metrics), ">R=60000</text>").Count);
        }

        [Fact]
        public void XyPlotterDrawsItsPointsToRecordedCalls()
        {
            var plotter = new XyPlotter();
            plotter.AddTraces(new[] { new double[] { 1, 2, 3, 4 } }, new[] { new double[] { 10, 40, 20, 30 } }, 1);
            var recorder = new RenderRecorder(400, 300, Metrics);
            plotter.Draw(recorder, 400, 300);

            PlotPoint[] points = TracePoints(recorder);

            Assert.Equal(4, points.Length);
            // On a scale from zero, 40 lies twice as far above 20 as 20 lies above 10.
            Assert.True(points[1].Y < points[3].Y && points[3].Y < points[2].Y && points[2].Y < points[0].Y);
            Assert.InRange(points[2].Y - points[1].Y, 2 * (points[0].Y - points[2].Y) - 1, 2 * (points[0].Y - points[2].Y) + 1);
        }

        [Fact]
        public void XyPlotterAxisSpansEverySymbolTrace()
        {
            static XYTraceData Points(params double[] x)
            {
                var data = new XYTraceData();
                data.PointsArray(x.Select(v => new XYPoint { X = v, Y = 10 * v }).ToArray());
                return data;
            }
            var plotter = new XyPlotter();
            plotter.XYPlot.AddSymbolTrace(Points(1, 2), 0, false, "a", new Symbol(Symbol.SymbolType.Caret), PlotColor.Red, PlotColor.Red, 0.1);
            plotter.XYPlot.AddSymbolTrace(Points(5, 6), 1, false, "b", new Symbol(Symbol.SymbolType.Caret), PlotColor.Blue, PlotColor.Blue, 0.1);

            // The X axis runs on to the second trace's last point.
            Assert.Contains(">6</text>", plotter.RenderSvgString(400, 300, Metrics));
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

        [Fact]
        public void XyPlotterDrawsATraceWhosePointsWereAllAppended()
        {
            var data = new XYTraceData();
            data.Append(new[] { new XYPoint { X = 1, Y = 10 }, new XYPoint { X = 2, Y = 40 }, new XYPoint { X = 3, Y = 20 } });
            var plotter = new XyPlotter();
            plotter.XYPlot.AddTrace(data, false, string.Empty);
            plotter.DataUpdateComplete();
            var recorder = new RenderRecorder(400, 300, Metrics);
            plotter.Draw(recorder, 400, 300);

            // The line runs through all three points, from the first one.
            Assert.Equal(3, recorder.RenderList.OfType<FastFigureRender>().Max(f => f.Points.Length));
        }

        [Fact]
        public void XyPlotterZoomsAboutTheCentrePansAndResets()
        {
            var plotter = new XyPlotter();
            plotter.AddTraces(new[] { new double[] { 1, 2, 3, 4 } }, new[] { new double[] { 10, 40, 20, 30 } }, 1);
            PlotPoint[] Drawn()
            {
                var recorder = new RenderRecorder(400, 300, Metrics);
                plotter.Draw(recorder, 400, 300);
                return TracePoints(recorder);
            }

            // The axis runs from the first drawn point to the last; the tallest point (40) is x = 2.
            static double Across(PlotPoint[] points, PlotPoint point) => (point.X - points[0].X) / (points[^1].X - points[0].X);

            // Zoom in: 1..4 halves about its centre to 1.75..3.25, where x = 2 lies 1/6 across.
            Assert.True(plotter.ZoomInX());
            PlotPoint[] points = Drawn();
            Assert.Equal(1 / 6.0, Across(points, points.OrderBy(p => p.Y).First()), 0.01);

            // Pan to start at 1 keeps the width: 1..2.5, where x = 1 is the left edge and x = 2 lies 2/3 across.
            plotter.Pan(1.0, 2.5);
            points = Drawn();
            Assert.Equal(2 / 3.0, Across(points, points.OrderBy(p => p.Y).First()), 0.01);

            plotter.ResetZoom();
            Assert.Equal(4, Drawn().Length);
        }

        [Fact]
        public void CalibrationCurveDrawsTitlesAndHitTestsItsPoints()
        {
            var plotter = new CalibrationCurvePlotter();
            plotter.CreateCalibrationCurve(new Curve(), "ng/mL", "Caffeine", RegressionMethod.FirstOrder, Weighting.Equal, true, false);

            string svg = plotter.RenderSvgString(600, 400, Metrics);

            Assert.Contains(">Area</text>", svg);
            Assert.Contains("Caffeine", svg);
            Assert.Contains("0.9990", svg);

            // The middle included point (5, 50) lies on the centre of the fitted line from (0, 0) to (10, 100).
            Match line = Regex.Match(svg, @"<path d=""M([\d.]+),([\d.]+)L([\d.]+),([\d.]+)"" class=""s\d+"" />\s*</g>");
            Assert.True(line.Success, svg);
            double x = (double.Parse(line.Groups[1].Value) + double.Parse(line.Groups[3].Value)) / 2;
            double y = (double.Parse(line.Groups[2].Value) + double.Parse(line.Groups[4].Value)) / 2;
            var hit = plotter.HitTest(new PlotPoint(x, y));
            Assert.True(hit.Hit);
            Assert.Equal("L2", hit.Key);
            Assert.Equal(5, hit.Amount);
            Assert.Equal(50, hit.Response);

            // Half way between two points there is nothing to hit.
            Assert.False(plotter.HitTest(new PlotPoint(x - (x - double.Parse(line.Groups[1].Value)) * 0.3, y)).Hit);

            // Too narrow for one line, the heading wraps and its last entry is still drawn.
            Assert.Contains(">Weighting</text>", plotter.RenderSvgString(200, 400, Metrics));
        }

        [Fact]
        public void CalibrationCurveWithoutExternalStandardsKeepsNoneOfTheCurveBefore()
        {
            var plotter = new CalibrationCurvePlotter();
            var external = new ReadOnlyCollection<ICalibrationCurvePointAccess>(new ICalibrationCurvePointAccess[] { new Point { Amount = 10, Response = 100, Key = "E1" } });
            plotter.CreateCalibrationCurve(new Curve { ExternalIncludedPoints = external }, "ng/mL", "Caffeine", RegressionMethod.FirstOrder, Weighting.Equal, true, false);
            Match line = Regex.Match(plotter.RenderSvgString(600, 400, Metrics), @"<path d=""M([\d.]+),([\d.]+)L([\d.]+),([\d.]+)"" class=""s\d+"" />\s*</g>");
            var end = new PlotPoint(double.Parse(line.Groups[3].Value), double.Parse(line.Groups[4].Value));
            Assert.Equal("E1", plotter.HitTest(end).Key);

            // A curve whose external collections are missing is drawn, and the external point of the one before is gone.
            plotter.CreateCalibrationCurve(new Curve { ExternalIncludedPoints = null, ExternalExcludedPoints = null }, "ng/mL", "Caffeine", RegressionMethod.FirstOrder, Weighting.Equal, true, false);
            Assert.Contains("Caffeine", plotter.RenderSvgString(600, 400, Metrics));
            Assert.False(plotter.HitTest(end).Hit);
        }

        [Fact]
        public void CalibrationCurvePointReplacedAfterAddingDataIsDrawn()
        {
            var plotter = new CalibrationCurvePlotter();
            plotter.AddData(new[] { new XYPoint { X = 0, Y = 0 }, new XYPoint { X = 10, Y = 100 } }, new[] { new NamedPoint { X = 5, Y = 50, Key = "L1" } }, new NamedPoint[0]);
            plotter.PlotBase.InitializeDataRange();
            double[] Line() => Regex.Match(plotter.RenderSvgString(600, 400, Metrics), @"<path d=""M([\d.]+),([\d.]+)L([\d.]+),([\d.]+)"" class=""s\d+"" />\s*</g>")
                .Groups.Values.Skip(1).Select(g => double.Parse(g.Value)).ToArray();
            double[] before = Line();

            // The end of the curve moves from 100 to 50: half way down on the same scale.
            plotter.ReplaceCurveData(1, 10, 50);
            Assert.Equal((before[1] + before[3]) / 2, Line()[3], 0);
        }

        private sealed class Point : ICalibrationCurvePointAccess
        {
            public double Amount { get; init; }
            public double Response { get; init; }
            public string Key { get; init; }
            public string PeakKey { get; init; }
        }

        private sealed class Curve : ICalibrationCurveDataAccess
        {
            private static ReadOnlyCollection<ICalibrationCurvePointAccess> Points(params Point[] points) => new ReadOnlyCollection<ICalibrationCurvePointAccess>(points);

            public string Equation => "Y = 10X";
            public double RSquared => 0.999;
            public bool IsInternalStandard => false;
            public ReadOnlyCollection<ICalibrationCurvePointAccess> FittedLinePoints => Points(new Point { Amount = 0, Response = 0 }, new Point { Amount = 10, Response = 100 });
            public ReadOnlyCollection<ICalibrationCurvePointAccess> IncludedPoints => Points(new Point { Amount = 2, Response = 20, Key = "L1" }, new Point { Amount = 5, Response = 50, Key = "L2" }, new Point { Amount = 8, Response = 80, Key = "L3" });
            public ReadOnlyCollection<ICalibrationCurvePointAccess> ExcludedPoints => Points(new Point { Amount = 6, Response = 30, Key = "X1" });
            public ReadOnlyCollection<ICalibrationCurvePointAccess> ExternalIncludedPoints { get; init; } = Points();
            public ReadOnlyCollection<ICalibrationCurvePointAccess> ExternalExcludedPoints { get; init; } = Points();
        }

        private sealed class TraceData : IChromatogramTraceData
        {
            public IChromatogramSignalAccess Points { get; set; }
            public IPeakAccess[] Peaks { get; set; }
            public string TitleAboveTrace { get; set; }
            public string TitleToRight { get; set; }
            public int MassPrecision { get; set; }
            public ChromatogramTraceLabelOptions LabelOptions { get; set; }
        }
    }
}
