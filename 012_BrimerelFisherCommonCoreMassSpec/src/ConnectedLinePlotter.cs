/*
 * Draws an XY series inside the inherited RectangleRegion, either as connected lines or as filled
 * circles. Consecutive points that land on the same pixel column are merged by GetTallestAtPixel,
 * which tracks the tallest point's index and the largest and smallest intensities, optionally
 * amplified. A column holding one point is drawn as a segment clipped against the rectangle edges,
 * and a column holding several as a vertical stroke between its extremes. The last-plotted
 * position and a pending left-edge clip carry state from column to column and are reset at the
 * start of each plot call. After each column the labeller receives the tallest index, and the
 * buffered line is flushed at the end.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Encapsulates the drawing of connected line plots or symbols complete with clipping.
    /// </summary>
    internal class ConnectedLinePlotter : DrawnRectangle
    {
        private readonly Amplify _amplifier;
        /// <summary>
        /// Refilled with the plot rectangle by PlotLines; its TestLine result decides whether a
        /// segment starting from a clipped point is drawn.
        /// </summary>
        private readonly ClashBox _clipBox = new ClashBox();
        /// <summary>
        /// Set when the first column lies at or left of the left edge. The next drawn segment then
        /// starts from the interpolated left-edge crossing rather than from (_clipFirstX,
        /// _clipFirstY).
        /// </summary>
        private bool _clipFirstPoint;
	    private int _peaksPlotted;
        private int _clipFirstX;
        /// <summary>
        /// Pen position after the previous column, used as the start of the next segment and in
        /// clipping interpolation. _lastApexY is that column's top, which differs from
        /// _lastPlottedY after a downward vertical stroke.
        /// </summary>
        private int _lastPlottedX;
        private int _lastPlottedY;
        private int _clipFirstY;
        private int _lastApexY;
        private readonly bool _useAmplifier;
        private readonly double _intensityToPixel;
        private readonly double _startIntensity;
        private readonly double _dataToPixel;
        private readonly Graphics _graphics;
        private readonly IBufferedLine _line;
        private readonly PeakColorTable _peakColorTable;
        private readonly IXYData _data;
        private readonly ConnetedLineLabeller _labeller;

        public DoubleRange XRange { get; set; }
        public bool ShowSymbols { get; set; }
	    public int SymbolDiameter { get; set; }
        
        public ConnectedLinePlotter(IXYData data,Graphics graphics, BufferedLine line, bool useAmplifier, Amplify amplifier, double startIntensity, double dataToPixel, double intensityToPixel, PeakColorTable peakColorTable,ConnetedLineLabeller labeller)
        {
            _amplifier = amplifier;
            _useAmplifier = useAmplifier;
            _startIntensity = startIntensity;
            _dataToPixel = dataToPixel;
            _intensityToPixel = intensityToPixel;
            _graphics = graphics;
            _line = line;
            _peakColorTable = peakColorTable;
            _data = data;
            _labeller = labeller;
        }

        /// <summary>
        /// currentPen is passed by reference so a pen chosen from the peak color table is handed
        /// back to the caller. Indices run from first up to, but excluding, endPeakCounter;
        /// lastPeak bounds how far a column may merge ahead.
        /// </summary>
        public void PlotConnectedLines(int lastPeak, int first, ref Pen currentPen, int endPeakCounter, bool smooth)
        {
			currentPen = ShowSymbols ? PlotSymbols(first, endPeakCounter, currentPen, lastPeak) 
                : PlotLines(first, endPeakCounter, currentPen, lastPeak, smooth);
        }

        private Pen PlotLines(int first, int endPeakCounter, Pen currentPen, int lastPeak, bool smooth)
        {
            _clipBox.Clear();
            _clipBox.Add(RectangleRegion.Left, RectangleRegion.Right, RectangleRegion.Top, RectangleRegion.Bottom, this);
            _clipFirstY = 0;
            _clipFirstPoint = false;
            _clipFirstX = 0;
            _lastPlottedX = 0;
            _lastPlottedY = 0;
            _lastApexY = 0;
            _peaksPlotted = 0;
            // The graphics modes are saved so the antialiasing applied for smooth drawing is
            // undone afterwards.
            var compositingMode = _graphics.CompositingMode;
            var compositingQuality = _graphics.CompositingQuality;
            var smoothingMode = _graphics.SmoothingMode;
            if (smooth)
            {
                _graphics.CompositingMode = CompositingMode.SourceOver;
                _graphics.CompositingQuality = CompositingQuality.HighQuality;
                _graphics.SmoothingMode = SmoothingMode.AntiAlias;
            }

            // j goes by reference into PlotOnePoint, which moves it to the last point merged into
            // the column; the loop increment then starts the next column.
            for (var j = first; j < endPeakCounter; j++)
            {
                var lastPlottedY = PlotOnePoint(ref j, ref currentPen, lastPeak, out var tallest, out var lastPlottedX, out var lastApexY);
                _peaksPlotted++;
                // The labeller runs before the position fields are updated, so it receives the
                // coordinates of the previous column, the one whose index it may label.
                _labeller.ConsiderAutomatedLabel(tallest, _lastPlottedX, _lastPlottedY, ref _lastApexY);

                _lastPlottedY = lastPlottedY;
                _lastPlottedX = lastPlottedX;
                _lastApexY = lastApexY;
            }

            // Flushing before the modes are restored keeps the final buffered segments drawn with
            // the smooth settings.
            _line.FlushLine();
            if (smooth)
            {
                _graphics.CompositingMode = compositingMode;
                _graphics.CompositingQuality = compositingQuality;
                _graphics.SmoothingMode = smoothingMode;
            }

            return currentPen;
        }

        private Pen PlotSymbols(int first, int endPeakCounter, Pen currentPen, int lastPeak)
        {
            _clipFirstY = 0;
            _clipFirstPoint = false;
            _clipFirstX = 0;
            _lastPlottedX = 0;
            _lastPlottedY = 0;
            _lastApexY = 0;
            _peaksPlotted = 0;

            // One filled circle of SymbolDiameter is reused for every point.
            var symbolToDraw = new Symbol(Symbol.SymbolType.Circle) {Diameter = SymbolDiameter, FillSymbol = true};

            Collision c = null;
            // Only a BufferedLine supplies a Collision; for any other line no heights are traced.
            if (_line is BufferedLine b)
            {
                c = b.Collision; 
            }

            for (var j = first; j < endPeakCounter; j++)
            {
                var p = PlotOneSymbol(ref j, ref currentPen, lastPeak, out var x, out var maxY, symbolToDraw);
                _peaksPlotted += 1;
                // TraceHeight needs a previous symbol position, so it starts with the second
                // symbol and joins the previous centre to the current one.
                if (_peaksPlotted > 1)
                {
                    c?.TraceHeight(new Point(_lastPlottedX, _lastPlottedY), new Point(x, maxY));
                }

                _labeller.ConsiderAutomatedLabel(p, _lastPlottedX, _lastPlottedY, ref _lastApexY);
                _lastPlottedY = maxY;
                _lastPlottedX = x;
                _lastApexY = maxY;
            }

            return currentPen;
        }

        /// <summary>
        /// Returns the y where the pen ends; x and maxY give the column and its tallest point. With
        /// XRange.Low 100 and _dataToPixel 2, X values 100.2 and 100.4 both map to offset 0 and
        /// share one column, while 100.6 maps to 1 and starts the next.
        /// </summary>
        private int PlotOnePoint(ref int currentPeak, ref Pen currentPen, int lastPeak, out int tallest, out int x, out int maxY)
        {
            var firstIntensity = _data.Y(currentPeak);
            var largestIntensity = firstIntensity;
            var currentIntensity = firstIntensity;
            tallest = GetTallestAtPixel(ref currentPeak, ref largestIntensity, lastPeak, out int firstXFromLeft, ref currentIntensity, out double smallestIntensity, out int firstAtPixel);
            if (_peakColorTable != null && _peakColorTable.IsInitialized)
            {
                currentPen = _peakColorTable.GetPen(_data.X(currentPeak));
            }
            x = firstXFromLeft + RectangleRegion.Left;
            maxY = (int)((largestIntensity - _startIntensity) * _intensityToPixel) + RectangleRegion.Bottom;
            // The gap-fill start point uses the first intensity with the same amplification as the
            // stroke.
            var firstPlotIntensity = _useAmplifier && _amplifier != null ? firstIntensity * _amplifier.Factor(_data.X(firstAtPixel)) : firstIntensity;
            var lastPlottedY = (int)((firstPlotIntensity - _startIntensity) * _intensityToPixel) + RectangleRegion.Bottom;
            // If nothing merged, currentPeak still equals firstAtPixel and a clipped segment is
            // drawn; otherwise a vertical stroke covers the column's range.
            return currentPeak == firstAtPixel ? PlotSimpleLine(currentPen, ref x, ref maxY) : PlotCompressedLine(currentPen, x, maxY, firstIntensity, currentIntensity, smallestIntensity, lastPlottedY);
        }

        /// <summary>
        /// Places the circle using the column's tallest intensity and the X of the last merged
        /// point. It draws the circle only when the centre lies inside the rectangle, edges
        /// included.
        /// </summary>
        private int PlotOneSymbol(ref int currentPeak, ref Pen currentPen, int lastPeak, out int x, out int maxY, Symbol symbolToDraw)
        {
            var firstIntensity = _data.Y(currentPeak);
            var largestIntensity = firstIntensity;
            var smallestIntensity = firstIntensity;
            var p = GetTallestAtPixel(ref currentPeak, ref largestIntensity, lastPeak, out int firstX, ref smallestIntensity, out double currentIntensity, out int firstAtPixel);
            if (_peakColorTable != null && _peakColorTable.IsInitialized)
            {
                currentPen = _peakColorTable.GetPen(_data.X(currentPeak));
            }
            var trueX = _data.X(currentPeak);
            // GetTallestAtPixel has already amplified largestIntensity.
            var xFromLeft = (int)((trueX - XRange.Low) * _dataToPixel);
            x = xFromLeft + RectangleRegion.Left;
            maxY = (int)((largestIntensity - _startIntensity) * _intensityToPixel) + RectangleRegion.Bottom;
            
            if (x >= RectangleRegion.Left && x <= RectangleRegion.Right && maxY >= RectangleRegion.Top && maxY <= RectangleRegion.Bottom)
            {
                symbolToDraw.Draw(_graphics, currentPen, currentPen.Brush, x, maxY);
            }

            return p;
        }

        /// <summary>
        /// Stroke direction follows the raw intensities. If the column's last point is higher than
        /// its first, the stroke runs from minimum to maximum, so the next column connects from the
        /// top; otherwise it runs from maximum to minimum. The first column only moves to its
        /// start. Returns the y where the stroke ends.
        /// </summary>
        private int PlotCompressedLine(Pen currentPen, int x, int maxY, double firstIntensity, double currentIntensity, double smallestIntensity, int firstY)
        {
            int y1, y2;
            var minimumY = (int)((smallestIntensity - _startIntensity) * _intensityToPixel) + RectangleRegion.Bottom;
            if (currentIntensity > firstIntensity)
            {
                y1 = minimumY;
                y2 = maxY;
            }
            else
            {
                y1 = maxY;
                y2 = minimumY;
            }
            if (_peaksPlotted != 0)
            {
                // A gap of more than one pixel since the previous column is bridged with a line to
                // this column's first point before the stroke.
                if (x - _lastPlottedX > 1)
                {
                    FillGapInPlot(currentPen, x, firstY);
                }

                _line.LineTo(_graphics, currentPen, x, y1);
                _clipFirstPoint = false;
            }
            else
            {
                _line.MoveTo(x, y1);
            }

            _line.LineTo(_graphics, currentPen, x, y2);
            return y2;
        }

        /// <summary>
        /// With a pending left clip, the bridge starts where the line from the clipped point to (x,
        /// firstPointY) crosses the left edge. That start is moved along the line to the top or
        /// bottom edge when it falls outside. A clipped point (-10, 50), a current point (10, 70)
        /// and Left 0 give y = 50 + 0.5 * 20 = 60.
        /// </summary>
        private void FillGapInPlot(Pen currentPen, int x, int firstPointY)
        {
            if (_clipFirstPoint)
            {
                var y = (int)(0.5 + _clipFirstY + (RectangleRegion.Left - _clipFirstX) / (double)(x - _clipFirstX) * (firstPointY - _clipFirstY));
                _lastPlottedX = RectangleRegion.Left;
                _lastApexY = _lastPlottedY = y;
                if (_lastPlottedY < RectangleRegion.Top)
                {
                    if (firstPointY != _lastPlottedY)
                    {
                        _lastPlottedX = (int)(0.5 + _lastPlottedX + (RectangleRegion.Top - _lastPlottedY) / (double)(firstPointY - _lastPlottedY) * (x - _lastPlottedX));
                        _lastApexY = _lastPlottedY = RectangleRegion.Top;
                    }
                }
                else if (_lastPlottedY > RectangleRegion.Bottom)
                {
                    if (firstPointY != _lastPlottedY)
                    {
                        _lastPlottedX = (int)(0.5 + _lastPlottedX + (RectangleRegion.Bottom - _lastPlottedY) / (double)(firstPointY - _lastPlottedY) * (x - _lastPlottedX));
                        _lastApexY = _lastPlottedY = RectangleRegion.Bottom;
                    }
                }

                _line.MoveTo(_lastPlottedX, _lastPlottedY);
            }

            _line.LineTo(_graphics, currentPen, x, firstPointY);
        }


        /// <summary>
        /// The first point only records a possible left clip and moves there. Later points first
        /// resolve a pending clip: a segment failing TestLine moves the clip start to this point
        /// and draws nothing, while one that passes starts from its left-edge crossing. Points at
        /// or past the right edge are pulled back to it. The returned y becomes the next start.
        /// </summary>
        private int PlotSimpleLine(Pen currentPen, ref int x, ref int maxY)
        {
            if (_peaksPlotted != 0)
            {
                if (_clipFirstPoint)
                {
                    var lineIsVisible = _clipBox.TestLine(_clipFirstX, _clipFirstY, x, maxY);

                    if (!lineIsVisible)
                    {
                        _clipFirstX = x;
                        _clipFirstY = maxY;
                        return maxY;
                    }
                    
                    _clipFirstPoint = false;
                    if (x != _clipFirstX)
                    {
                        var y = (int)(0.5 + _clipFirstY + (RectangleRegion.Left - _clipFirstX) / (double)(x - _clipFirstX) * (maxY - _clipFirstY));
                        _lastPlottedX = RectangleRegion.Left;
                        _lastApexY = _lastPlottedY = y;
                        // ClipAtTopOfPlot returns true whenever the start lies above the top edge,
                        // so the bottom check runs only otherwise.
                        if (!ClipAtTopOfPlot(x, maxY))
                        {
                            ClipAtBottomOfPlot(x, maxY);
                        }
                        _line.MoveTo(_lastPlottedX, _lastPlottedY);
                    }
                }
                else if (x >= RectangleRegion.Right)
                {
                    var lineVisible = _clipBox.TestLine(_lastPlottedX, _lastPlottedY, x, maxY);
                    if (!lineVisible)
                    {
                        return maxY;
                    }
                    x = ClipAtRightOfPlot(x, ref maxY);
                }
                _line.LineTo(_graphics, currentPen, x, maxY);
            }
            else
            {
                ClipAtLeftOfPlot(x, maxY);
                _line.MoveTo(x, maxY);
            }
            return maxY;
        }


        /// <summary>
        /// Merges the points after currentPeak while they map to the same pixel offset, stay within
        /// XRange.High and remain below lastPeak, leaving currentPeak on the last one merged.
        /// Largest and smallest are compared after amplification by the factor at each X, while
        /// currentIntensity ends as the raw Y of the last merged point. On ties the earliest index
        /// stays tallest.
        /// </summary>
        private int GetTallestAtPixel(ref int currentPeak, ref double largestIntensity, int lastPeak, out int firstXFromLeft, ref double currentIntensity, out double smallestIntensity, out int firstAtPixel)
        {
            var firstX = _data.X(currentPeak);
            firstAtPixel = currentPeak;
            if (_useAmplifier && _amplifier != null)
            {
                largestIntensity *= _amplifier.Factor(firstX);
            }
            smallestIntensity = largestIntensity;
            var tallest = currentPeak;

            firstXFromLeft = (int)((firstX - XRange.Low) * _dataToPixel);


            while (currentPeak + 1 < lastPeak)
            {
                var x = _data.X(currentPeak + 1);

                var xFromLeft = (int)((x - XRange.Low) * _dataToPixel);
                if (x > XRange.High || xFromLeft != firstXFromLeft)
                {
                    break;
                }

                currentPeak += 1;
                currentIntensity = _data.Y(currentPeak);
                var useIntensity = currentIntensity;
                if (_useAmplifier && _amplifier != null)
                {
                    useIntensity *= _amplifier.Factor(x);
                }
                if (useIntensity > largestIntensity)
                {
                    tallest = currentPeak;
                    largestIntensity = useIntensity;
                }
                if (useIntensity < smallestIntensity)
                {
                    smallestIntensity = useIntensity;
                }
            }
            return tallest;
        }

        /// <summary>
        /// A first point at or left of the left edge is remembered so PlotSimpleLine can start the
        /// line at the edge crossing.
        /// </summary>
        private void ClipAtLeftOfPlot(int x, int maxY)
        {
            if (x > RectangleRegion.Left)
            {
                return;
            }

            _clipFirstPoint = true;
            _clipFirstX = x;
            _clipFirstY = maxY;
        }

        /// <summary>
        /// Moves the end point back along the segment to the right edge. If that point is beyond
        /// the top or bottom, it moves it instead to where the segment meets that edge. Returns the
        /// new x and updates maxY. A previous point (90, 40), a current point (110, 60) and Right
        /// 100 give y = 60 + (10 / 20) * -20 = 50.
        /// </summary>
        private int ClipAtRightOfPlot(int x, ref int maxY)
        {
            int y;
            if (x != _lastPlottedX)
            {
                y = (int)(0.5 + maxY + (x - RectangleRegion.Right) / (double)(x - _lastPlottedX) * (_lastPlottedY - maxY));
                x = RectangleRegion.Right;
                maxY = y;
            }
            
            if (maxY < RectangleRegion.Top)
            {
                if (maxY != _lastPlottedY)
                {
                    // y holds an x coordinate here: where the segment reaches the top edge.
                    y = (int)(0.5 + _lastPlottedX + (RectangleRegion.Top - _lastPlottedY) / (double)(maxY - _lastPlottedY) * (x - _lastPlottedX));
                    x = y;
                    maxY = RectangleRegion.Top;
                }
            }
            else if (maxY > RectangleRegion.Bottom && maxY != _lastPlottedY)
            {
                y = (int)(0.5 + _lastPlottedX + (RectangleRegion.Bottom - _lastPlottedY) / (double)(maxY - _lastPlottedY) * (x - _lastPlottedX));
                x = y;
                maxY = RectangleRegion.Bottom;
            }
            
            return x;
        }

        /// <summary>
        /// Applies the same interpolation to the segment's start, moving a start above the top edge
        /// to where the segment meets that edge.
        /// </summary>
        private bool ClipAtTopOfPlot(int x, int maxY)
        {
            if (_lastPlottedY >= RectangleRegion.Top)
            {
                return false;
            }

            if (maxY != _lastPlottedY)
            {
                var p = (int)(0.5 + _lastPlottedX + (RectangleRegion.Top - _lastPlottedY) / (double)(maxY - _lastPlottedY) * (x - _lastPlottedX));
                _lastPlottedX = p;
                _lastApexY = _lastPlottedY = RectangleRegion.Top;
            }
            return true;
        }

        private void ClipAtBottomOfPlot(int x, int maxY)
        {
            if (_lastPlottedY <= RectangleRegion.Bottom || maxY == _lastPlottedY)
            {
                return;
            }

            var p = (int)(0.5 + _lastPlottedX + (RectangleRegion.Bottom - _lastPlottedY) / (double)(maxY - _lastPlottedY) * (x - _lastPlottedX));
            _lastPlottedX = p;
            _lastApexY = _lastPlottedY = RectangleRegion.Bottom;
        }
    }
}
