/*
 * Keeps a list of data spans, each scaled by a factor, and draws a labelled bracket over each
 * visible span. The spans sit in a singly linked list ordered by Start. Add clears the target
 * span, splices the new span in and merges equal neighbours. During plotting, BeginPlot resets a
 * cursor, and Factor must then be asked for values in ascending order because the cursor only
 * moves forward. Draw uses the range from SetRange to map data to pixels.
 */
using System;
using System.Drawing;
using System.Text;
using BrimerelFisher.CommonCore.MassSpecPlot;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    public class Amplify : DrawnRectangle
    {
        /// <summary>
        /// One list node: a factor applied from Start to End, linked to the following span.
        /// </summary>
        private class Amplifier
        {
            public double Start { get; set; }
            public double End { get; set; }
            public double Factor { get; set; }
            public Amplifier Next { get; set; }

            /// <summary>
            /// Copies range and factor only; the caller sets Next itself.
            /// </summary>
            public void CopyFieldsFrom(Amplifier amplifier)
            {
                Factor = amplifier.Factor;
                Start = amplifier.Start;
                End = amplifier.End;
            }
        }

        /// <summary>
        /// Read cursor for Factor, reset by BeginPlot and only advanced afterwards.
        /// </summary>
        private Amplifier _current;
        /// <summary>
        /// Head of the span list, kept in Start order; null when the list is empty.
        /// </summary>
        private Amplifier _first;
        private double _plotRangeEnd;
        private double _plotRangeStart;

        public Amplify()
        {
        }

        /// <summary>
        /// Copies the other instance's list node by node, so later edits to one list leave the
        /// other alone. The cursor, plot range, pens and skew are not copied. A null argument gives
        /// an empty list.
        /// </summary>
        public Amplify(Amplify amplify)
        {
            if (amplify == null)
            {
                return;
            }

            Amplifier amplifier = amplify._first;
            Amplifier previous = null;
            while (amplifier != null)
            {
                Amplifier copy = new Amplifier();
                copy.CopyFieldsFrom(amplifier);
                copy.Next = null;
                if (previous == null)
                {
                    _first = copy;
                }
                else
                {
                    previous.Next = copy;
                }
                previous = copy;
                amplifier = amplifier.Next;
            }
        }

        public Pen LinePen { get; set; }

        public double Skew { get; set; }

        public Brush TextBrush { get; set; }

        /// <summary>
        /// Clear runs first, so the new span replaces anything it overlaps. The walk stops at the
        /// first node starting at or after regionStart. Example: with [10,20) x2 present, Add(2,
        /// 20, 30) goes after it, and Tidy merges the two into [10,30) x2.
        /// </summary>
        public void Add(double factor, double regionStart, double regionEnd)
        {
            Amplifier before = null;
            Clear(regionStart, regionEnd);
            Amplifier after = _first;
            while (after != null && regionStart > after.Start)
            {
                before = after;
                after = after.Next;
            }
            Amplifier item = new Amplifier {Start = regionStart, End = regionEnd, Factor = factor};
            if (before == null)
            {
                _first = item;
            }
            else
            {
                before.Next = item;
            }
            item.Next = after;
            Tidy();
        }

        public void BeginPlot()
        {
            _current = _first;
        }

        public void Clear(double rangeStart, double rangeEnd)
        {
            Amplifier linkPoint = null;
            Amplifier next;
            // Because the list is sorted, the loop stops at the first node starting at or beyond
            // rangeEnd. linkPoint trails one node behind, so removals and splits can relink the
            // list.
            for (Amplifier current = _first; current != null && current.Start < rangeEnd; current = next)
            {
                next = current.Next;
                if (current.End > rangeStart)
                {
                    linkPoint = ClearRegion(rangeStart, rangeEnd, linkPoint, current, next);
                }
                else
                {
                    linkPoint = current;
                }
            }
        }

        public void ClearAll()
        {
            _first = null;
        }

        public override void Draw(Graphics graphics)
        {
            if (graphics == null || DrawFont == null)
            {
                return;
            }
            // A missing pen or brush is set to black, and it stays set for later calls.
            if (LinePen == null)
            {
                LinePen = Pens.Black;
            }
            if (TextBrush == null)
            {
                TextBrush = Brushes.Black;
            }
            Amplifier current;
            for (current = _first; current != null && current.End <= _plotRangeStart; current = current.Next)
            {
            }
            SizeF charSize = graphics.MeasureString(Resource1.TestCharacter, DrawFont);
            // Pixels per data unit: a 500-pixel rectangle showing 100 to 600 gives 1.0.
            double dataToPixel = (RectangleRegion.Right - RectangleRegion.Left) / (_plotRangeEnd - _plotRangeStart);
            int charCenter = (int)(charSize.Height * 2f / 5f);
            int arrowLength = (int)(charSize.Height / 2f);
            StringBuilder stringBuilder = new StringBuilder(50);
            int textArrowMargin = (int)(charSize.Width / 5f);
            while (current != null && current.Start < _plotRangeEnd)
            {
                DrawOneAmplifier(graphics, current, dataToPixel, charCenter, arrowLength, stringBuilder, textArrowMargin);
                current = current.Next;
            }
        }

        /// <summary>
        /// Regions ending below value are passed over for good. A value equal to End still gets
        /// that span's factor. Gaps, and any call made before BeginPlot, give 1.0. Example: with
        /// spans 10–20 x2 and 30–40 x5, Factor(15) is 2. Factor(25) is 1.0 and moves the cursor on,
        /// so a later Factor(12) is also 1.0.
        /// </summary>
        public double Factor(double value)
        {
            while (_current != null && value > _current.End)
            {
                _current = _current.Next;
            }
            if (_current != null && value >= _current.Start)
            {
                return _current.Factor;
            }
            return 1.0;
        }

        public bool Filled()
        {
            return _first != null;
        }

        public void SetRange(double start, double end)
        {
            _plotRangeStart = start;
            _plotRangeEnd = end;
        }

        private static void CreateAmplifierText(Amplifier list, StringBuilder text)
        {
            // A factor within 1e-10 of its truncated integer prints as, say, x3; any other factor
            // prints with one decimal, as in x2.5.
            if (Math.Abs(list.Factor - (int)list.Factor) < 1E-10)
            {
                text.Length = 0;
                text.AppendFormat("x{0:d}", (int)list.Factor);
                return;
            }
            text.Length = 0;
            text.AppendFormat("x{0:f1}", list.Factor);
        }

        /// <summary>
        /// Handles one span that overlaps the cleared range and returns the node that later nodes
        /// follow. A span starting inside the range has its start moved to rangeEnd, and it is
        /// unlinked if nothing remains. A span starting before the range and ending inside it is
        /// cut back to rangeStart. Otherwise the span covers the whole range and is split.
        /// </summary>
        private Amplifier ClearRegion(double rangeStart, double rangeEnd, Amplifier linkPoint, Amplifier current, Amplifier next)
        {
            if (current.Start >= rangeStart)
            {
                current.Start = rangeEnd;
                if (current.Start >= current.End)
                {
                    if (linkPoint == null)
                    {
                        _first = next;
                    }
                    else
                    {
                        linkPoint.Next = next;
                    }
                }
            }
            else if (current.End < rangeEnd)
            {
                current.End = rangeStart;
                linkPoint = current;
            }
            else
            {
                linkPoint = CutRegionFromAmplifier(rangeStart, rangeEnd, linkPoint, current);
            }
            return linkPoint;
        }

        /// <summary>
        /// A new node keeps the part before rangeStart and is linked ahead of toSplit, whose start
        /// moves to rangeEnd. Example: [10,50) x2 cleared from 20 to 30 becomes [10,20) x2 and
        /// [30,50) x2.
        /// </summary>
        private Amplifier CutRegionFromAmplifier(double rangeStart, double rangeEnd, Amplifier linkPoint, Amplifier toSplit)
        {
            Amplifier item = new Amplifier
            {
                Start = toSplit.Start,
                End = rangeStart,
                Factor = toSplit.Factor
            };
            if (linkPoint == null)
            {
                _first = item;
            }
            else
            {
                linkPoint.Next = item;
            }
            item.Next = toSplit;
            linkPoint = item;
            toSplit.Start = rangeEnd;
            return linkPoint;
        }

        private void DrawOneAmplifier(Graphics graphics, Amplifier list, double dataToPixel, int charCenter, int arrowLength, StringBuilder text, int textArrowMargin)
        {
            // Clamps the span to the plotted range, so a partly visible span ends at the rectangle
            // edges.
            double start = Math.Max(_plotRangeStart, list.Start);
            double end = Math.Min(_plotRangeEnd, list.End);
            int leftX = (int)(dataToPixel * (start - _plotRangeStart)) + RectangleRegion.Left;
            int rightX = (int)(dataToPixel * (end - _plotRangeStart)) + RectangleRegion.Left;
            int width = rightX - leftX;
            int top, lineY, arrowY, topLeftX, topRightX, centreX;
            // With a skew, the bar stays near the top, and two legs slant down to just above the
            // bottom. The legs are shifted sideways by their height times the tangent of the skew
            // angle. With no skew, the ticks hang straight from the bar.
            if (Math.Abs(Skew) > 1E-10)
            {
                top = RectangleRegion.Top;
                lineY = top + charCenter;
                arrowY = RectangleRegion.Bottom - arrowLength;
                int skewOffset = (int)((arrowY - lineY) * Math.Tan(Skew * Constants.DegreesToRadians));
                topLeftX = leftX + skewOffset;
                topRightX = rightX + skewOffset;
                graphics.DrawLine(LinePen, topLeftX, lineY, leftX, arrowY);
                graphics.DrawLine(LinePen, topRightX, lineY, rightX, arrowY);
            }
            else
            {
                top = RectangleRegion.Top;
                lineY = top + charCenter;
                arrowY = lineY;
                topLeftX = leftX;
                topRightX = rightX;
            }
            centreX = (topLeftX + topRightX) / 2;
            graphics.DrawLine(LinePen, leftX, arrowY, leftX, arrowY + arrowLength);
            graphics.DrawLine(LinePen, rightX, arrowY, rightX, arrowY + arrowLength);
            CreateAmplifierText(list, text);
            SizeF textSize = graphics.MeasureString(text.ToString(), DrawFont);
            // The label is drawn only if it fits with a margin on each side, and the bar is then
            // broken around it. Example: text 20 wide, margin 2 and centre 100 leave a gap from 88
            // to 112.
            if (textSize.Width + textArrowMargin * 2 < width)
            {
                using (StringFormat format = new StringFormat())
                {
                    format.Alignment = StringAlignment.Center;
                    graphics.DrawString(text.ToString(), DrawFont, TextBrush, new PointF(centreX, top), format);
                }
                int textLeft = centreX - textArrowMargin - (int)textSize.Width / 2;
                int textRight = centreX + textArrowMargin + (int)textSize.Width / 2;
                graphics.DrawLine(LinePen, topLeftX, lineY, textLeft, lineY);
                graphics.DrawLine(LinePen, topRightX, lineY, textRight, lineY);
                return;
            }
            graphics.DrawLine(LinePen, topLeftX, lineY, topRightX, lineY);
        }

        /// <summary>
        /// Merges a node into the next one when the factors match and the end meets the next start,
        /// both within 1e-10. After a merge the same node is checked again, so a chain of matching
        /// spans collapses into one.
        /// </summary>
        private void Tidy()
        {
            Amplifier current = _first;
            while (current != null)
            {
                Amplifier next = current.Next;
                if (next != null)
                {
                    if (Math.Abs(current.Factor - next.Factor) < 1E-10 && Math.Abs(current.End - next.Start) < 1E-10)
                    {
                        current.End = next.End;
                        current.Next = next.Next;
                    }
                    else
                    {
                        current = next;
                    }
                }
                else
                {
                    current = next;
                }
            }
        }
    }
}
