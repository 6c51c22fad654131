/*
 * Draws one data series into the plot rectangle, either as a connected line or as a row of filled
 * circles, and collapses all samples that fall in the same pixel column into one drawing step.
 * PlotConnectedLines picks the mode. Each loop iteration calls GetBoundsAtPixel to move the index
 * past every sample in the current column and find its extreme intensities, then draws a single
 * point, a vertical stroke or a symbol for that column. Running fields hold the previous column's
 * plotted position, y range and apex, so that gaps can be bridged, segments clipped at the left,
 * right, top and bottom edges, and the labeler told about the column before the current one. These
 * running fields are reset at the start of PlotLines and PlotSymbols, so every pass must go
 * through one of them.
 */
using System;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Contains methods to draw a connected line or WideHistogram plot
    /// </summary>
    class ConnectedLinePlotter : DrawnRectangle
    {
        /// <summary>
        /// Gets or sets a value indicating whether to draw symbols or lines (default is lines)
        /// </summary>
        /// <value><c>true</c> if show symbols; otherwise, <c>false</c>.</value>
        public bool ShowSymbols { get; set; }

        /// <summary>
        /// Gets or sets the diameter of drawn symbols in pixels
        /// </summary>
        /// <value>The diameter of the symbol.</value>
        public int SymbolDiameter { get; set; }

        /// <summary>
        /// Gets or sets the X range to plot (if done within a cursor region this is a subset of the full X range)
        /// </summary>
        /// <value>X range.</value>
        public DoubleRange XRange { get; set; }

        /// <summary>
        /// When _useAmplifier is set, every intensity read in GetBoundsAtPixel is multiplied by the
        /// amplifier's factor at that sample's x position.
        /// </summary>
        readonly Amplify _amplifier;
        readonly bool _useAmplifier;
        /// <summary>
        /// Pixel y is (intensity - _startIntensity) * _intensityToPixel + RectangleRegion.Bottom,
        /// and the pixel column is (x - XRange.Low) * _dataToPixel truncated to an int.
        /// </summary>
        readonly double _intensityToPixel;
        readonly double _startIntensity;
        readonly double _dataToPixel;
        readonly IPlotRender _graphics;
        readonly IBufferedLine _line;
        readonly IPeakColorSelector _peakColorTable;
        readonly IXYData _data;
        readonly ConnectedLineLabeler _labeler;
        /// <summary>
        /// Holds the plot rectangle for the current line pass; PlotSimpleLine tests held or
        /// off-edge segments against it before drawing them.
        /// </summary>
        private readonly ClashBox _clipBox = new ClashBox();
        /// <summary>
        /// Set when the first column lies at or left of the left edge. That start point is then
        /// kept in _clipFirstX and _clipFirstY instead of being drawn from, until a later segment
        /// reaches the plot and can be cut at the edge.
        /// </summary>
        private bool _clipFirstPoint;
        /// <summary>
        /// Counts the columns handled in this pass; zero means the next column starts the path with
        /// MoveTo instead of LineTo.
        /// </summary>
        private int _peaksPlotted;
        private double _clipFirstX;
        private double _lastPlottedX;
        private double _lastPlottedY;
        private double _clipFirstY;
        /// <summary>
        /// The previous column's apex y and y range, handed to the labeler one iteration late
        /// together with _lastPlottedX.
        /// </summary>
        private double _lastApexY;
        private Tuple<double, double> _lastLineRangeOfY;
        /// <summary>
        /// Pixel tolerance below which two coordinates count as equal; the clipping code then skips
        /// its interpolation and so never divides by a near-zero difference.
        /// </summary>
        private const double SamePixel = 0.001;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectedLinePlotter"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="graphics">The graphics.</param>
        /// <param name="line">The line plotter.</param>
        /// <param name="useAmplifier">if set to <c>true</c> [use amplifier].</param>
        /// <param name="amplifier">The amplifier.</param>
        /// <param name="startIntensity">The start intensity.</param>
        /// <param name="dataToPixel">The data to pixel.</param>
        /// <param name="intensityToPixel">The intensity to pixel.</param>
        /// <param name="peakColorTable">The peak color table.</param>
        /// <param name="labeler"><see cref="ConnectedLineLabeler"/>Labeler that needs to be notified of each location.</param>
        public ConnectedLinePlotter(IXYData data, IPlotRender graphics, BufferedLine line,
            bool useAmplifier, Amplify amplifier, double startIntensity, double dataToPixel, double intensityToPixel, IPeakColorSelector peakColorTable, ConnectedLineLabeler labeler)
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
            _labeler = labeler;
        }

        /// <summary>
        /// This routine takes a set of peaks sorted by their x coordinate and a set of parameters reflecting their
        /// x coordinate (in terms of physical window coordinates)
        /// and used the parameters to plot the set of peaks to the window.
        /// </summary>
        /// <param name="lastPeak"></param>
        /// <param name="first"></param>
        /// <param name="currentPen"></param>
        /// <param name="endPeakCounter"></param>
        /// <param name="smooth">should we smooth the drawn lines.</param>
        public void PlotConnectedLines(int lastPeak, int first, ref PlotPen currentPen, int endPeakCounter, bool smooth)
        {
            if (ShowSymbols)
            {
                // currentPen is passed by reference, so the pen last chosen by the peak color
                // table goes back to the caller.
                currentPen = PlotSymbols(first, endPeakCounter, currentPen, lastPeak);
            }
            else
            {
                currentPen = PlotLines(first, endPeakCounter, currentPen, lastPeak, smooth);
            }
        }

        private PlotPen PlotLines(int first, int endPeakCounter, PlotPen currentPen, int lastPeak, bool smooth)
        {
            // The clip box is rebuilt from the current RectangleRegion on every line pass.
            _clipBox.Clear();
            _clipBox.Add(RectangleRegion.Left, RectangleRegion.Right, RectangleRegion.Top, RectangleRegion.Bottom, this);
            // Clear all running state left by any earlier pass; the first column must see
            // _peaksPlotted == 0 so that it starts the path with MoveTo.
            _clipFirstY = 0;
            _clipFirstPoint = false;
            _clipFirstX = 0;
            _lastPlottedX = 0;
            _lastPlottedY = 0;
            _lastApexY = 0;
            _lastLineRangeOfY = new Tuple<double, double>(0, 0);
            _peaksPlotted = 0;
            // PushSmooth here is matched by PopSmooth after the flush, so the two must stay paired
            // around the loop.
            if (smooth)
            {
                _graphics.PushSmooth();
            }
            // previousIntensity carries the last sample value of the previous column, and
            // lastLineCompressed records whether that column held more than one sample; both feed
            // the gap filling and right-edge clipping of the next column.
            double previousIntensity = 0;
            bool lastLineCompressed = false;
            for (int currentPeak = first; currentPeak < endPeakCounter; currentPeak++)
            {
                Tuple<int, int> indexRange;
                double plottedX;
                double apexY;
                // PlotOnePoint leaves currentPeak on the last sample of the column, so the for
                // loop's increment starts the next column. With two pixels per x unit and
                // XRange.Low at 0, samples at x 0.1, 0.3 and 0.6 fall in columns 0, 0 and 1: the
                // first call consumes indices 0 and 1, and the next iteration begins at index 2.
                Tuple<double, double> yRange = PlotOnePoint(ref currentPeak, ref currentPen, lastPeak, out indexRange, out plottedX, out apexY, ref previousIntensity, ref lastLineCompressed);
                _peaksPlotted++;
                // The labeler gets the previous column's position, y range and apex, not this
                // column's. ConsiderAutomatedLabel reports an apex only once the following column
                // stops rising, and by then the apex is the column drawn before.
                _labeler.ConsiderAutomatedLabel(indexRange, (int)_lastPlottedX, new Tuple<int, int>((int)_lastLineRangeOfY.Item1, (int)_lastLineRangeOfY.Item2), (int)_lastApexY);                               
                _lastLineRangeOfY = yRange;
                _lastPlottedY = yRange.Item2;
                // plottedX comes back through a ref that right-edge clipping can move, so the next
                // column continues from where the line actually ended.
                _lastPlottedX = plottedX;
                _lastApexY = apexY;
            }
            // Buffered segments are written out only here, after the last column.
            _line.FlushLine();
            if (smooth)
            {
                _graphics.PopSmooth();
            }
            return currentPen;
        }

        private PlotPen PlotSymbols(int first, int endPeakCounter, PlotPen currentPen, int lastPeak)
        {

            _clipFirstY = 0;
            _clipFirstPoint = false;
            _clipFirstX = 0;
            _lastPlottedX = 0;
            _lastPlottedY = 0;
            _lastApexY = 0;
            _peaksPlotted = 0;
            Symbol symbolToDraw = new Symbol(Symbol.SymbolType.Circle) { Diameter = SymbolDiameter, FillSymbol = true };
            Collision traceHeight = null;
            // Trace heights are recorded only when the line object is a BufferedLine; otherwise
            // symbols are drawn without them.
            BufferedLine bufLine = _line as BufferedLine;
            if (bufLine !=null)
            {
                traceHeight =bufLine.Collision;
            }
            for (int currentPeak = first; currentPeak < endPeakCounter; currentPeak++)
            {
                int plottedX;
                int plottedY;
                Tuple<int, int> indexRange = PlotOneSymbol(ref currentPeak, ref currentPen, lastPeak, out plottedX, out plottedY, symbolToDraw);
                _peaksPlotted++;
                // From the second symbol on, the segment between consecutive symbol centres is
                // recorded, so the trace-height data spans the space between symbols even though
                // no line is drawn.
                if ((_peaksPlotted > 1) && traceHeight != null)
                {
                    traceHeight.TraceHeight(new PlotPoint(_lastPlottedX, _lastPlottedY), new PlotPoint(plottedX, plottedY), false);
                }
                // As in PlotLines, the labeler sees the previous symbol; here its y range is a
                // single value, because a symbol has no vertical stroke.
                _labeler.ConsiderAutomatedLabel(indexRange, (int)_lastPlottedX, new Tuple<int, int>((int)_lastPlottedY, (int)_lastPlottedY), (int)_lastApexY);
                _lastPlottedY = plottedY;
                _lastPlottedX = plottedX;
                _lastApexY = plottedY;
            }
            return currentPen;
        }


        private Tuple<double, double> PlotOnePoint(ref int currentPeak, ref PlotPen currentPen,
            int lastPeak, out Tuple<int, int> indexRange, out double plottedX, out double largestDataPointY, ref double previousIntensity, ref bool lastLineCompressed)
        {
            double currentIntensity = _data.Y(currentPeak);
            double smallestIntensity;
            double largestIntensity = currentIntensity;
            double startIntensity = currentIntensity;
            int firstXFromLeft;
            int firstAtPixel;
            // Afterwards largestIntensity and smallestIntensity hold the column's extremes, and
            // startIntensity holds the value of its last sample, all amplified when the amplifier
            // is on. currentIntensity keeps the raw value of the first sample and sets
            // firstDataPointY.
            var range = GetBoundsAtPixel(ref currentPeak, ref largestIntensity, lastPeak, out firstXFromLeft, ref startIntensity,
                out smallestIntensity, out firstAtPixel);
            if (_peakColorTable != null)
            {
                // The pen is chosen from the x of the column's last sample, because currentPeak
                // has already advanced.
                currentPen = _peakColorTable.GetPen(_data.X(currentPeak));
            }
            plottedX = firstXFromLeft + RectangleRegion.Left;
            largestDataPointY = ((largestIntensity - _startIntensity) * _intensityToPixel) +
                                     RectangleRegion.Bottom;
            var firstDataPointY = ((currentIntensity - _startIntensity) * _intensityToPixel) + RectangleRegion.Bottom;
            Tuple<double, double> yRange;
            // A column with a single sample is drawn as a plain segment to its point; a column
            // with several samples becomes a vertical stroke between its smallest and largest
            // values.
            if (currentPeak == firstAtPixel)
            {
                PlotSimpleLine(currentPen, lastLineCompressed, previousIntensity, ref plottedX, ref largestDataPointY);
                yRange = new Tuple<double, double>(largestDataPointY, largestDataPointY);
                lastLineCompressed = false;
            }
            else
            {
                yRange = PlotCompressedLine(currentPen, plottedX, largestDataPointY, currentIntensity,  previousIntensity,
                    startIntensity, smallestIntensity, firstDataPointY);
                lastLineCompressed = true;
            }
            indexRange = range;
            // The next column connects from this column's last value, not from its largest one.
            previousIntensity = startIntensity;
            return yRange;
        }

        private Tuple<int, int> PlotOneSymbol(ref int currentPeak, ref PlotPen currentPen, int lastPeak, out int toPlotX, out int maximumToPlotY, Symbol symbolToDraw)
        {
            double smallestIntensity;
            double currentIntensity = smallestIntensity = _data.Y(currentPeak);
            double startIntensity = currentIntensity;
            int firstXFromLeft;
            int firstAtPixel;
            var range = GetBoundsAtPixel(ref currentPeak, ref currentIntensity, lastPeak, out firstXFromLeft, ref startIntensity,
                out smallestIntensity, out firstAtPixel);
            if (_peakColorTable != null)
            {
                currentPen = _peakColorTable.GetPen(_data.X(currentPeak));
            }
            // Unlike the line path, the symbol is placed at the exact pixel of the column's last
            // sample rather than at the column start, and at the column's largest value.
            double plottedX = _data.X(currentPeak);
            firstXFromLeft = (int)((plottedX - XRange.Low) * _dataToPixel);
            toPlotX = firstXFromLeft + RectangleRegion.Left;
            maximumToPlotY = (int)((currentIntensity - _startIntensity) * _intensityToPixel) + RectangleRegion.Bottom;
            // The symbol is skipped unless its centre lies inside the rectangle; Top is treated as
            // the smaller y bound and Bottom as the larger one.
            if (toPlotX >= RectangleRegion.Left && toPlotX <= RectangleRegion.Right && maximumToPlotY >= RectangleRegion.Top && maximumToPlotY <= RectangleRegion.Bottom)
            {
                // A pen is created and disposed for each symbol drawn.
                using (var pen = _graphics.CreatePen(currentPen))
                {
                    symbolToDraw.Draw(_graphics, pen, currentPen.Brush, toPlotX, maximumToPlotY);
                }
            }
            return range;
        }

        private Tuple<double, double> PlotCompressedLine(PlotPen currentPen, double plottedX, double largestDataPointY, double firstIntensity, double previousIntensity, double currentIntensity, double smallestIntensity, double firstDataPointY)
        {
            double firstPoint, secondPoint;
            int smallestDataPointY = (int)((smallestIntensity - _startIntensity) * _intensityToPixel) + RectangleRegion.Bottom;
            // The stroke's direction follows the column's trend. If the last sample is above the
            // first, the stroke runs from the smallest value to the largest, otherwise from the
            // largest to the smallest. For example, first 5, last 8 and range 3 to 9 give a stroke
            // from the y of 3 to the y of 9.
            if (currentIntensity > firstIntensity)
            {
                firstPoint = smallestDataPointY;
                secondPoint = largestDataPointY;
            }
            else
            {
                firstPoint = largestDataPointY;
                secondPoint = smallestDataPointY;
            }
            if (_peaksPlotted != 0)
            {
                // A gap of more than one pixel since the previous column is bridged first by
                // FillGapInPlot.
                if (plottedX - _lastPlottedX > 1)
                {
                    FillGapInPlot(currentPen, previousIntensity, plottedX, firstDataPointY);
                }
                _line.LineTo(_graphics, currentPen, plottedX, firstPoint);
                // A held left-edge start is dropped once a compressed column has been joined,
                // whether or not FillGapInPlot used it.
                _clipFirstPoint = false;
            }
            else
            {
                _line.MoveTo(plottedX, firstPoint);
            }
            _line.LineTo(_graphics, currentPen, plottedX, secondPoint);
            // The pair is the stroke's start and end y in drawing order, later passed to the
            // labeler as this column's y range.
            return new Tuple<double, double>(firstPoint, secondPoint);
        }

        private void FillGapInPlot(PlotPen currentPen, double previousIntensity, double plottedX, double firstDataPointY)
        {
            // With a held left-edge start, the path restarts where the line from that start to
            // this column's first value crosses the left edge, instead of continuing from the
            // previous column.
            if (_clipFirstPoint)
            {
                double clippedFirstPoint = 0.5 + _clipFirstY;
                // Linear interpolation at x = Left, y = clipY + (Left - clipX) / (x - clipX) * (y1
                // - clipY), rounded by adding 0.5 before truncation; clippedPointX holds a y.
                // Example: a held start of (-10, 40), a current point of (10, 60) and Left 0 give
                // 40.5 + 10, which truncates to 50.
                int clippedPointX = (int)(clippedFirstPoint + ((RectangleRegion.Left - _clipFirstX) / (plottedX - _clipFirstX)) * (firstDataPointY - _clipFirstY));
                _lastPlottedX = RectangleRegion.Left;
                _lastApexY = _lastPlottedY = clippedPointX;
                // If the crossing lies above the top or below the bottom, the start moves along
                // the same line to where it meets that edge instead.
                if (_lastPlottedY < RectangleRegion.Top)
                {
                    if (Math.Abs(firstDataPointY - _lastPlottedY) > SamePixel)
                    {
                        double clippedDataPoint = .5 + _lastPlottedX;
                         int clippedPlottedX = (int)(clippedDataPoint+ ((RectangleRegion.Top   - _lastPlottedY) / (firstDataPointY - _lastPlottedY)) *
                             (plottedX - _lastPlottedX));
                        _lastPlottedX = clippedPlottedX;
                        _lastApexY = _lastPlottedY = RectangleRegion.Top;
                    }
                    
                }
                else if (_lastPlottedY > RectangleRegion.Bottom)
                {
                    if (Math.Abs(firstDataPointY - _lastPlottedY) > SamePixel)
                    {
                        double clippedDataPoint = .5 + _lastPlottedX;
                        int clippedPlottedX = (int)(clippedDataPoint + ((RectangleRegion.Bottom - _lastPlottedY) / (firstDataPointY - _lastPlottedY)) *
                            (plottedX - _lastPlottedX));
                        _lastPlottedX = clippedPlottedX;
                        _lastApexY = _lastPlottedY = RectangleRegion.Bottom;
                    }
                }
                _line.MoveTo(_lastPlottedX, _lastPlottedY);
            }
            else
            {
                // Without a held start, a vertical step is drawn first, at the previous column's
                // x, to that column's last value; then a line runs across to this column's first
                // value.
                int previousPointY = (int) ((previousIntensity - _startIntensity)* _intensityToPixel) +
                                     RectangleRegion.Bottom;
                _line.LineTo(_graphics, currentPen, _lastPlottedX, previousPointY);
            }
            _line.LineTo(_graphics, currentPen, plottedX, firstDataPointY);
        }

        private void PlotSimpleLine(PlotPen currentPen, bool lastLineCompressed, double previousIntensity, ref double plottedX,
            ref double largestDataPointY)
        {
            // Only the first column in a pass moves the pen; every later column draws to its
            // point, possibly after clipping.
            if (_peaksPlotted != 0)
            {
                if (_clipFirstPoint)
                {
                    // The held start and the current point, rounded to whole pixels, are tested
                    // against the plot rectangle. When TestLine returns false, the current point
                    // becomes the new held start and nothing is drawn.
                    if (_clipBox.TestLine((int)(_clipFirstX + 0.5), (int)(_clipFirstY + 0.5), (int)(plottedX + 0.5), (int)(largestDataPointY + 0.5)))
                    {
                        _clipFirstPoint = false;
                        if (Math.Abs(plottedX - _clipFirstX) > SamePixel)
                        {
                            // Same left-edge interpolation as in FillGapInPlot; then
                            // ClipAtTopOfPlot or ClipAtBottomOfPlot slides the start along the
                            // line if it lies off the top or bottom.
                            int clippedPointX = (int)(0.5 + _clipFirstY + (RectangleRegion.Left - _clipFirstX) /
                                          (plottedX - _clipFirstX)*
                                          (largestDataPointY - _clipFirstY));
                            _lastPlottedX =  RectangleRegion.Left;
                            _lastApexY = _lastPlottedY = clippedPointX;
                            if (!ClipAtTopOfPlot((int)plottedX, (int)largestDataPointY))
                            {
                                ClipAtBottomOfPlot((int)plottedX, (int)largestDataPointY);
                            }
                            _line.MoveTo(_lastPlottedX, _lastPlottedY);
                        }
                    }
                    else
                    {
                        _clipFirstX =  (int)plottedX;
                        _clipFirstY = (int)largestDataPointY;
                        return;
                    }
                }
                else
                {
                    // Columns at or past the right edge are cut there. The segment starts from the
                    // previous column's last value if that column was compressed, otherwise from
                    // the previous plotted y. If TestLine returns false, the column is not drawn.
                    if (plottedX >= RectangleRegion.Right)
                    {
                        double intensity;
                        if (lastLineCompressed)
                        {
                            intensity = ((previousIntensity - _startIntensity) * _intensityToPixel) +
                                                RectangleRegion.Bottom;
                        }
                        else
                        {
                            intensity = _lastPlottedY;
                        }
                        if (_clipBox.TestLine((int)_lastPlottedX, (int)intensity, (int)plottedX, (int)largestDataPointY))
                        {
                            plottedX = ClipAtRightOfPlot(plottedX, intensity, ref largestDataPointY);
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                // The gap is bridged only after a compressed column; after a simple point, the
                // LineTo below already joins the two points directly.
                if (lastLineCompressed && ((plottedX - _lastPlottedX) > 1))
                {
                    FillGapInPlot(currentPen, previousIntensity, plottedX, largestDataPointY);
                }
                _line.LineTo(_graphics, currentPen, plottedX, largestDataPointY);
            }
            else
            {
                // The first column starts the path even when it lies off the left edge;
                // ClipAtLeftOfPlot then records it as a held start.
                ClipAtLeftOfPlot(plottedX, largestDataPointY);
                _line.MoveTo(plottedX, largestDataPointY);
            }
        }

        private Tuple<int, int> GetBoundsAtPixel(ref int currentPeakRef, ref double largestIntensity, int lastPeak,
            out int firstXFromLeft, ref double currentIntensity,
            out double smallestIntensity, out int firstAtPixel)
        {
            double xHigh = XRange.High;
            double xLow = XRange.Low;
            double dataToPixel = _dataToPixel;
            Func<int, double> positionAtIndex = _data.X;
            int currentPeak = currentPeakRef;
            firstAtPixel = currentPeak;
            double positionOfFirstValue = positionAtIndex(currentPeak);
            int lowestIndex = currentPeak;
            int highestIndex = currentPeak;
            Func<double,double>  amplify;
            Func<int, double> pixelEval;
            // firstXFromLeft is the column offset from the rectangle's left edge, truncated toward
            // zero.
            firstXFromLeft = (int) ((positionOfFirstValue - xLow)*dataToPixel);
            // With the amplifier on, each sample's value is scaled by the factor at its own x;
            // otherwise the factor is 1 and Y is read directly.
            if (_useAmplifier)
            {
                amplify = _amplifier.Factor;
                pixelEval = index =>
                {
                    var value = _data.Y(index);
                    var position = positionAtIndex(index);
                    return value * amplify(position);

                };
            }
            else
            {
                amplify = value => 1;
                pixelEval = _data.Y;
            }
            // The first sample, already read by the caller, is scaled here so that it compares
            // like the later samples; it seeds both extremes.
            largestIntensity *= amplify(positionOfFirstValue);
            smallestIntensity = largestIntensity;
            // nextXForNewPixel is the data x at which the next column begins, capped at
            // XRange.High.
            double nextXForNewPixel = Math.Min((firstXFromLeft + 1)/dataToPixel + xLow, xHigh);
            // The scan never reads lastPeak itself. It stops at the first sample that is at or
            // past the next column's start and that is either in a different truncated column or
            // beyond XRange.High; a sample past the boundary that still truncates to the same
            // column and lies within the range stays in this column.
            while (currentPeak + 1 < lastPeak)
            {
                double position = positionAtIndex(currentPeak + 1);
                if (position >= nextXForNewPixel && ((int) ((position - xLow)*dataToPixel) != firstXFromLeft || position > xHigh))
                {
                    break;
                }
                // currentIntensity ends as the value of the last consumed sample; because the
                // comparisons are strict, ties keep the earliest index for both extremes.
                currentIntensity = pixelEval(++currentPeak);
                if (currentIntensity > largestIntensity)
                {
                    highestIndex = currentPeak;
                    largestIntensity = currentIntensity;
                }
                if (currentIntensity < smallestIntensity)
                {
                    lowestIndex = currentPeak;
                    smallestIntensity = currentIntensity;
                }
            }
            // The caller's index is left on the column's last sample; the returned pair holds the
            // indices of the smallest and largest values, which the labeler reads.
            currentPeakRef = currentPeak;
            return new Tuple<int, int>(lowestIndex, highestIndex);
        }

        private void ClipAtLeftOfPlot(double plottedX, double largestDataPointY)
        {
            if (plottedX <= RectangleRegion.Left)
            {
                _clipFirstPoint = true;
                _clipFirstX = plottedX;
                _clipFirstY = largestDataPointY;
            }
        }

        private double ClipAtRightOfPlot(double plottedX, double previousPointY, ref double largestDataPointY)
        {
            if (Math.Abs(plottedX - _lastPlottedX) > SamePixel)
            {
                // The y at the right edge is interpolated between the previous point and this one:
                // y = y1 + (x1 - Right) / (x1 - x0) * (y0 - y1). Example: previous (90, 50),
                // current (110, 70) and Right 100 give 70.5 - 10, which truncates to 60.
                int clippedPoint = (int)(0.5 + largestDataPointY + ((plottedX - RectangleRegion.Right) / (plottedX - _lastPlottedX ) * (previousPointY - largestDataPointY)));
                plottedX = RectangleRegion.Right;
                largestDataPointY = clippedPoint;
            }
            // If that y still lies outside the rectangle, x is instead moved to where the line
            // from the previous point crosses the top or bottom edge.
            if (largestDataPointY < RectangleRegion.Top)
            {
                if (Math.Abs(largestDataPointY - previousPointY) > SamePixel)
                {
                    plottedX = (int) ((0.5 + _lastPlottedX + (RectangleRegion.Top - previousPointY) /(largestDataPointY - previousPointY)*(plottedX - _lastPlottedX)));
                    largestDataPointY = RectangleRegion.Top;
                }
            }
            else if (largestDataPointY > RectangleRegion.Bottom)
            {
                if (Math.Abs(largestDataPointY - previousPointY) > SamePixel)
                {
                    plottedX = (int)((0.5 + _lastPlottedX + (RectangleRegion.Bottom - previousPointY) /(largestDataPointY - previousPointY)*(plottedX - _lastPlottedX)));
                    largestDataPointY = RectangleRegion.Bottom;
                }
            }
            return plottedX;
        }

        private bool ClipAtTopOfPlot(int plottedX, int largestDataPointY)
        {
            // Returns true whenever the last point lies above the top edge, even when the two y
            // values are too close to move it, so that the bottom check is skipped.
            if (_lastPlottedY < RectangleRegion.Top)
            {
                if (Math.Abs(largestDataPointY - _lastPlottedY) > SamePixel)
                {
                    _lastPlottedX = (int)(0.5 + _lastPlottedX + (RectangleRegion.Top - _lastPlottedY) / (largestDataPointY - _lastPlottedY) * (plottedX - _lastPlottedX));
                    _lastApexY = _lastPlottedY =  RectangleRegion.Top;
                }
                return true;
            }
            return false;
        }

        private void ClipAtBottomOfPlot(int plottedX, int largestDataPointY)
        {
            // Moves the last point along the line up to the bottom edge when it lies below it and
            // the two y values differ by more than SamePixel.
            if (_lastPlottedY > RectangleRegion.Bottom)
            {
                if (Math.Abs(largestDataPointY - _lastPlottedY) > SamePixel)
                {
                    _lastPlottedX = (int)(0.5 + _lastPlottedX + (RectangleRegion.Bottom - _lastPlottedY) / (largestDataPointY - _lastPlottedY) * (plottedX - _lastPlottedX));
                    _lastApexY = _lastPlottedY =  RectangleRegion.Bottom;
                }
            }
        }
    }
}
