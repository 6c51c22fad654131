using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// One entry of a text block: a text, or a line with an optional symbol, placed in character
    /// units (X columns, Y lines) or after the previous entry.
    /// </summary>
    internal class LegendItem : ICloneable
    {
        private bool _textWidthCalculated;
        private int _textWidth;

        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the column; TextBlock.UpToBefore, RightAlign and CenterAlign select an alignment instead.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
        public double Gap { get; set; }
        public bool IsTextClipped { get; set; }
        public PlotColor Color { get; set; }
        public int Thickness { get; set; }
        public bool IsLine { get; set; }
        public double LineLength { get; set; }
        public PlotDashStyle LineStye { get; set; }
        public Symbol Symbol { get; set; }

        public LegendItemAlignment LegendItemAlignment =>
            X == TextBlock.UpToBefore ? LegendItemAlignment.AfterPrevious
            : X == TextBlock.RightAlign ? LegendItemAlignment.Right
            : X == TextBlock.CenterAlign ? LegendItemAlignment.Center
            : LegendItemAlignment.None;

        public int LinePixels(int singleCharWidth) => (int)(LineLength * singleCharWidth);

        public int GapPixels(int singleCharWidth) => (int)(Gap * singleCharWidth);

        public int XToPixels(int singleCharWidth) => (int)(X * singleCharWidth);

        public int YToPixels(int singleCharHeight) => (int)(Y * singleCharHeight);

        /// <summary>
        /// A line is as wide as its length in characters; a text as wide as it measures, rounded to the nearest pixel.
        /// </summary>
        public int MessageWidth(int singleCharWidth, IPlotRender graphics, PlotFont font, TextRotate textRotate)
        {
            if (IsLine)
            {
                return LinePixels(singleCharWidth);
            }

            if (!_textWidthCalculated)
            {
                PlotSize size = textRotate.MeasureRotatedString(graphics, Text ?? string.Empty, font, 0);
                _textWidth = (int)(size.Width + 0.5);
                _textWidthCalculated = true;
            }

            return _textWidth;
        }

        public void Reset()
        {
            _textWidthCalculated = false;
        }

        public object Clone() => MemberwiseClone();
    }

    /// <summary>
    /// A link of a LegendItemList.
    /// </summary>
    internal class LegendNode
    {
        public LegendItem Item { get; set; }
        public LegendNode Next { get; set; }
    }

    /// <summary>
    /// The entries of a text block in drawing order. A value type: a default instance is an empty list.
    /// </summary>
    internal struct LegendItemList
    {
        private LegendNode _last;

        public LegendNode FirstLegendNode { get; private set; }

        public bool IsEmpty => FirstLegendNode == null;

        public void ClearMessages()
        {
            FirstLegendNode = null;
            _last = null;
        }

        /// <summary>
        /// Drops the measured widths, so the next pass measures again.
        /// </summary>
        public void ResetMessages()
        {
            for (var node = FirstLegendNode; node != null; node = node.Next)
            {
                node.Item.Reset();
            }
        }

        public void LinkAtEndOfList(LegendItem item)
        {
            var node = new LegendNode { Item = item };
            if (_last == null)
            {
                FirstLegendNode = node;
            }
            else
            {
                _last.Next = node;
            }

            _last = node;
        }

        /// <summary>
        /// Adds an item that follows the previous one on its line; the first item of a list goes to column 0, line 0.
        /// </summary>
        public void SetRelativePosition(LegendItem item)
        {
            if (_last != null)
            {
                item.X = TextBlock.UpToBefore;
                item.Y = _last.Item.Y;
            }
            else
            {
                item.X = 0;
                item.Y = 0;
            }

            LinkAtEndOfList(item);
        }

        /// <summary>
        /// Wraps: the item at the node starts a new line with the alignment of its group, and it and every
        /// later item move down one line.
        /// </summary>
        public static void Reflow(LegendNode node, LegendItemAlignment alignment)
        {
            node.Item.X = alignment == LegendItemAlignment.Right ? TextBlock.RightAlign
                : alignment == LegendItemAlignment.Center ? TextBlock.CenterAlign
                : 0;
            for (var next = node; next != null; next = next.Next)
            {
                next.Item.Y += 1;
            }
        }
    }
}
