using BrimerelFisher.CommonCore.PlotCore;
using BrimerelFisher.CommonCore.PlotCore.Renderers;
using Xunit;

namespace BrimerelFisher.CommonCore.PlotCore.Tests
{
    public class LabelRuleTests
    {
        [Fact]
        public void TextBlockPlacesFixedRightAlignedAndFollowingItems()
        {
            // Arial 14 in the crude metrics: "O" is 14 x 21, other text 10 pixels a character.
            var block = new TextBlock(40, 2, new PlotFont("Arial", 14)) { RectangleRegion = new PlotRectangle(0, 0, 400, 42) };
            block.Add("Left", 2, 0, PlotColor.Black);
            block.Add("Right", TextBlock.RightAlign, 0, PlotColor.Black);
            block.Append("Next", 1, PlotColor.Black);
            block.Add("Below", 0, 1, PlotColor.Black);
            var recorder = new RenderRecorder(400, 42, new CrudeTextMetricProvider());

            block.Draw(recorder);

            var texts = recorder.RenderList.OfType<RotatedStringRender>().ToDictionary(t => t.Text);
            // Column 2 is 2 x 14 pixels in.
            Assert.Equal(28, texts["Left"].X);
            // "Right" (50) + gap of one character (14) + "Next" (40) end at the right edge, 400.
            Assert.Equal(296, texts["Right"].X);
            Assert.Equal(360, texts["Next"].X);
            Assert.Equal(texts["Right"].Y, texts["Next"].Y);
            // Line 1 is one character height (21) down.
            Assert.Equal(0, texts["Below"].X);
            Assert.Equal(texts["Left"].Y + 21, texts["Below"].Y);
        }

        [Fact]
        public void LabelsAreKeptByPriorityAndRemovedByRangeOrClientData()
        {
            var labels = new TextLabel();
            labels.AddNewLabel(new PeakLabel { Priority = 1, Position = 100, Trace = 0, LineList = new[] { "a" }, Lines = 1 });
            labels.AddNewLabel(new PeakLabel { Priority = 3, Position = 200, Trace = 0, LineList = new[] { "b" }, Lines = 1, ClientData = new PlotPoint(200, 3) });
            labels.AddNewLabel(new PeakLabel { Priority = 2, Position = 300, Trace = 1, LineList = new[] { "c" }, Lines = 1 });

            Assert.Equal(new[] { "b", "c", "a" }, Texts(labels));

            // Only trace 0 within 50..250: "a" and "b" go, "c" (trace 1) stays.
            labels.DeleteLabelsInXRange(50, 250, 0);
            Assert.Equal(new[] { "c" }, Texts(labels));

            labels.AddNewLabel(new PeakLabel { Priority = 3, Position = 200, LineList = new[] { "b" }, Lines = 1, ClientData = new PlotPoint(200, 3) });
            // A point client data is matched by value, not by reference.
            Assert.True(labels.Remove(new PlotPoint(200, 3)));
            Assert.False(labels.Remove(new PlotPoint(200, 3)));
            Assert.Equal(new[] { "c" }, Texts(labels));
        }

        [Fact]
        public void CopiedLabelsKeepTheirSmallTextLines()
        {
            var labels = new TextLabel();
            labels.AddNewLabel(new PeakLabel { Lines = 1, LineList = new[] { "b5" }, SmallText = new[] { true } });
            Assert.Equal(new[] { "<b5>" }, Texts(new TextLabel(labels)));
        }

        [Fact]
        public void FormulaWithASuperscriptMarkerButNoLowMarkerIsMeasuredInPixels()
        {
            var labels = new TextLabel { DrawFont = new PlotFont("Arial", 14) };
            labels.AddNewLabel(new PeakLabel { Lines = 1, LineList = new[] { "CO2<<<2/<" }, Formula = new[] { true } });
            // With no ">>>" the whole text is drawn as normal script: wider than "CO2" alone (30 pixels).
            Assert.True(labels.CalculateExactBoundingBox(new RenderRecorder(400, 300, new CrudeTextMetricProvider())).Width > 30);
        }

        [Fact]
        public void AnEmptyLabelListMeasuresZero()
        {
            var labels = new TextLabel { DrawFont = new PlotFont("Arial", 14) };
            Assert.Equal(0, labels.CalculateExactBoundingBox(new RenderRecorder(400, 300, new CrudeTextMetricProvider())).Width);
        }

        [Fact]
        public void OnlyALineThatCrossesALabelBoxClashesWithIt()
        {
            var boxes = new ClashBox();
            boxes.Add(10, 20, 0, 5, null);
            // y = 40 - x passes below the box (y 30..20 across it), though its bounding rectangle covers the box.
            Assert.False(boxes.TestLine(0, 40, 40, 0));
            Assert.True(boxes.TestLine(15, 20, 16, -10));
        }

        [Fact]
        public void ExponentialTextKeepsFifteenDigitsOfASmallNegativeValue()
        {
            Assert.Equal("-1.234567890123457E-5", new BaseFormat(-1.23456789012345678e-5, 15).ValueAsString());
        }

        [Fact]
        public void OnlyALabelEdgeBelowTheTraceTopCollidesWithIt()
        {
            // A peak rising to y = 40 in column 5 of a graph whose base is y = 100 (screen y grows downward).
            var collision = new Collision(0, 9, 100);
            collision.TraceHeight(5, 40);
            Assert.False(collision.Collides(0, 9, 30));
            Assert.True(collision.Collides(0, 9, 60));
        }

        private static string[] Texts(TextLabel labels)
        {
            var texts = new List<string>();
            for (var node = labels.Labels; node != null; node = node.Next)
            {
                texts.Add(node.Label.LineList[0]);
            }

            return texts.ToArray();
        }
    }
}
