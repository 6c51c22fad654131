/*
 * Paints filled areas over one trace of a mass spectrum plot, in pixel space mapped from a data
 * window onto a rectangle. FillPeaks walks a marker list. Each run of consecutive PPD markers
 * becomes polygons joined end to end, with a new polygon starting whenever IdValue changes. Each
 * baseline marker hands its point range to FillDetectedPeak. That method traces the points between
 * the baseline's ends, folds points that share a pixel column, and starts a new polygon wherever
 * the trace crosses the baseline. The shared _brush field carries the fill colour into the
 * crossing helpers.
 */
using System;
using System.Drawing;
using System.Collections.ObjectModel;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    class PeakFiller
    {
        /// <summary>
        /// Horizontal data window; values from _startRange to _endRange map onto _rect.Left to
        /// _rect.Right.
        /// </summary>
        private readonly double _startRange, _endRange;
        private readonly Graphics _graphics;
        /// <summary>
        /// Optional; when it reports Filled, each trace intensity is multiplied by its Factor at
        /// the point's X before plotting.
        /// </summary>
        private readonly Amplify _amplify;
        /// <summary>
        /// Set by FillDetectedPeak to the brush of the peak being filled, so the crossing helpers
        /// close their polygons in that colour; they fall back to black while it is null.
        /// </summary>
        private Brush _brush;
        /// <summary>
        /// Only markers whose TraceMarkerDrawnOn equals this number are filled.
        /// </summary>
        private readonly int _traceNumber;
        /// <summary>
        /// Vertical data window; _startIntensity maps to _rect.Bottom and _endIntensity to
        /// _rect.Top.
        /// </summary>
        private readonly double _startIntensity;
        private readonly double _endIntensity;
        private readonly Rectangle _rect;
        /// <summary>
        /// Handed to every BufferedLine created here.
        /// </summary>
        private readonly Collision _collision;
        /// <summary>
        /// Trace points searched and walked for baseline fills; when null, those fills are skipped.
        /// </summary>
        private readonly IXYData _points;
        /// <summary>
        ///	constructor for PeakFiller - a tedious class that fills markers on the MassSpecPlot
        /// </summary>
        public PeakFiller(Graphics graphics, Amplify amplify, Rectangle rect, Collision collision, IXYData points,
			double startRange, double endRange , double startIntensity, double endIntensity, int traceNumber)
        {
            _graphics = graphics;
			_amplify = amplify;
            _rect = rect;
            _collision = collision;
            _points = points;
            _startRange = startRange;
            _endRange = endRange;
            _traceNumber = traceNumber;
            _startIntensity = startIntensity;
            _endIntensity = endIntensity;
        }

        /// <summary>
        ///	This is a hugely complex routine to fill in certain markers - PPD peaks, detected peaks.
        /// Argh, much resented, this code is a right git.
        /// </summary>
        public void FillPeaks(ReadOnlyCollection<GraphicMarkerBase> markers)
        {
            if (markers.Count == 0)
                return;

            // State of the current PPD run: the IdValue of the polygon being built, the colour
            // used when the marker is not a GraphicMarker, the fill brush (stock Black until a run
            // starts) and whether the next PPD marker opens a new run.
            int ppdId = 0;
            Color oldColor = Color.Salmon;
            Brush ppdFillBrush = Brushes.Black;
            var firstTimeInPpdSection = true;

            // Pixels per data unit across and per intensity unit up; the vertical factor is
            // negative because screen y grows downward. Example: Left 50, Right 450 and range 100
            // to 300 give 2 px per unit; Top 10, Bottom 110 and intensities 0 to 50 give -2, so
            // intensity 25 lands at y 60.
            var dataToPixel = (_rect.Right - _rect.Left) / (_endRange - _startRange);
            var intensityToPixel = ((_rect.Top - _rect.Bottom) / (_endIntensity - _startIntensity));

            // End point of the latest PPD marker, used to finish the polygon when the run ends.
            var lastMarkerY = 0;
            var lastMarkerX = 0;
            var line = new BufferedLine(_collision);
            foreach (var markerItem in markers)
            {
                // Null entries and markers of other traces are skipped without ending an open PPD
                // run.
                if (markerItem == null || markerItem.TraceMarkerDrawnOn != _traceNumber)
                    continue;

                // A baseline marker is filled on its own and, like a skipped marker, leaves an
                // open PPD run untouched.
                if (markerItem.GroupName == "BaselineMarker")
                {
                    FillBaselineMarker(markerItem);
                    continue;
                }

                if (markerItem.GroupName == "PPD")
                {
                    // The first PPD marker of a run picks the run's brush, replacing the previous
                    // run's brush, and starts the path at its start point.
                    if (firstTimeInPpdSection)
                    {
                        firstTimeInPpdSection = false;
                        var graphicMarker = markerItem as GraphicMarker;
                        ppdFillBrush = GetPpdFillBrush(graphicMarker, ppdFillBrush, oldColor);
                        BeginLine(markerItem, intensityToPixel, dataToPixel, line);
                    }
                    var markerStartYpos = IntensityToPixel(markerItem.StartIntensity, intensityToPixel);
                    var markerStartXpos = PositionToPixel(markerItem.StartPosition, dataToPixel);
                    // A change of IdValue closes and fills the polygon so far and starts a new one
                    // at this marker; the same IdValue extends the outline to this marker's start.
                    if (markerItem.IdValue != ppdId)
                    {
                        line.ClosePath(_graphics, ppdFillBrush);
                        line.BeginPath();
                        ppdId = markerItem.IdValue;
                        line.MoveTo(markerStartXpos, markerStartYpos);
                    }else
                        line.PathTo(markerStartXpos, markerStartYpos);
                    // Only the latest end point is kept; it becomes the closing corner when the
                    // run is flushed.
                    lastMarkerY = IntensityToPixel(markerItem.EndIntensity, intensityToPixel);
                    lastMarkerX = PositionToPixel(markerItem.EndPosition, dataToPixel);
                    continue;
                }
                // Any other group ends the PPD run: the open polygon is closed, and the next PPD
                // marker starts a new run with a fresh brush.
                firstTimeInPpdSection = FlushPpdPeaks(firstTimeInPpdSection, ppdFillBrush, line, lastMarkerX, lastMarkerY);
            }

            // Closes a run still open at the end of the list, then disposes the run's brush; the
            // stock Black brush is shared and is left alone.
            FlushPpdPeaks(firstTimeInPpdSection, ppdFillBrush, line, lastMarkerX, lastMarkerY);
            if (!Equals(ppdFillBrush, Brushes.Black))
                ppdFillBrush.Dispose();
        }

        /// <summary>
        /// Passed false while a run is open: draws to the last end point and fills the polygon.
        /// Returns true in every case, so the caller's flag is reset for the next run.
        /// </summary>
        private bool FlushPpdPeaks(bool firstPpdPeak, Brush ppdFillBrush, BufferedLine line, int lastMarkerX, int lastMarkerY)
        {
            if (!firstPpdPeak)
            {
                line.PathTo(lastMarkerX, lastMarkerY);
                line.ClosePath(_graphics, ppdFillBrush);
            }
            firstPpdPeak = true;
            return firstPpdPeak;
        }

        /// <summary>
        /// Opens a new path on line with the pen placed, without drawing, at the marker's start
        /// point in pixels.
        /// </summary>
        private void BeginLine(GraphicMarkerBase markerItem, double intensityToPixel, double dataToPixel, BufferedLine line)
        {
            var markerStartYpos = IntensityToPixel(markerItem.StartIntensity, intensityToPixel);
            var markerStartXpos = PositionToPixel(markerItem.StartPosition, dataToPixel);
            line.BeginPath();
            line.MoveTo(markerStartXpos, markerStartYpos);
        }

        /// <summary>
        /// Uses the marker's FillColor when the marker is a GraphicMarker, and Salmon otherwise.
        /// The brush passed in is disposed before it is replaced, unless it is the stock Black brush.
        /// </summary>
        private Brush GetPpdFillBrush(GraphicMarker graphicMarker, Brush ppdFillBrush, Color oldColor)
        {
            if (graphicMarker != null)
                oldColor = graphicMarker.FillColor;
            if (ppdFillBrush != null && !Equals(ppdFillBrush, Brushes.Black))
                ppdFillBrush.Dispose();
            ppdFillBrush = new SolidBrush(oldColor);
            return ppdFillBrush;
        }

        /// <summary>
        /// The cast truncates toward zero before the left edge is added: with 2 px per unit, range
        /// start 100 and Left 50, position 150.7 gives 101 + 50 = 151.
        /// </summary>
        private int PositionToPixel(double position, double dataToPixel)
        {
            return (int) ((position - _startRange)*dataToPixel) + _rect.Left;
        }

        /// <summary>
        /// Measured from the bottom edge; with the negative factor, higher intensities give smaller
        /// y.
        /// </summary>
        private int IntensityToPixel(double intensity, double intensityToPixel)
        {
            return (int)((intensity - _startIntensity) * intensityToPixel) + _rect.Bottom;
        }

        /// <summary>
        /// Finds point indexes for the marker's start and end positions with FindPoint and fills
        /// the trace between them. A marker that is not a GraphicMarker, a negative start index or
        /// an end index below 1 is skipped, since fill direction and colour come from
        /// GraphicMarker.
        /// </summary>
        private void FillBaselineMarker(GraphicMarkerBase markerItem)
        {
            if (_points == null)
                return;

            if (markerItem.TraceMarkerDrawnOn == _traceNumber)
            {
                var indexOfStart = _points.FindPoint(markerItem.StartPosition);
                var indexOfEnd = _points.FindPoint(markerItem.EndPosition);
                var newMarker = (markerItem as GraphicMarker);
                    // non-critical cast - so use as and then check if new variable is null.
                if (newMarker != null && indexOfStart >= 0 && indexOfEnd > 0)
                {
                    FillDetectedPeak(indexOfStart, indexOfEnd, markerItem.StartIntensity, markerItem.EndIntensity, newMarker.FillDirection, newMarker.FillColor);
                }
            }
        }

        /// <summary>
        /// Fills between the trace and a straight baseline from (X of first, marker start
        /// intensity) to (X of endPeaks, marker end intensity). The outline follows the trace point
        /// by point. At each baseline crossing the current polygon is closed, and filled if it lay
        /// on the fill side, and a new one begins at the crossing.
        /// </summary>
        private void FillDetectedPeak(int first, int endPeaks, double markerStartIntensity, double markerEndIntensity, GraphicMarker.FillDirectionType fillDirection, Color fillColor)
        {
            if (_points == null)
                return;

            var line = new BufferedLine(_collision);

            if (_amplify != null && _amplify.Filled())
                _amplify.BeginPlot();
            var dataToPixel = (_rect.Right - _rect.Left)/(_endRange - _startRange);
            var intensityToPixel = (_rect.Top - _rect.Bottom)/(_endIntensity - _startIntensity);
            var aboveBaseline = false;

            // bail out early if detected peaks are not in this range
            if (_points.X(first) > _endRange || _points.X(endPeaks) < _startRange)
                return;

            // Baseline ends in pixels: (xToPlot, yToPlot) on the left and (intersectX, intersectY)
            // on the right.
            var yToPlot = (int) ((markerStartIntensity - _startIntensity)*intensityToPixel) + _rect.Bottom;
            var xToPlot = (int) ((_points.X(first) - _startRange)*dataToPixel) + _rect.Left;
            var intersectY = (int) ((markerEndIntensity - _startIntensity)*intensityToPixel) + _rect.Bottom;
            var intersectX = (int) ((_points.X(endPeaks) - _startRange)*dataToPixel) + _rect.Left;

            // A baseline spanning one pixel or less is not filled; returning here also keeps the
            // slope division below from dividing by zero.
            if (intersectX - xToPlot <= 1)
                return;

            // The brush is stored in _brush for the crossing helpers and disposed when the block
            // ends.
            using (var specialBrush = _brush = new SolidBrush(fillColor))
            {
                line.BeginPath();
                line.MoveTo(xToPlot, yToPlot);
                // Graphics state is saved so that Restore undoes the narrowed clip after filling.
                var savedState = _graphics.Save();
                // clip to within the plot
                var rectangle = _rect;
                // before [axis drawing code was modified from here] +1 fencepost included axis sticking out of the plot a bit .. . got to try to preserve this because it makes things look 
				// better ... :-|
                rectangle.X += 1;
                // The clip becomes the current clip intersected with the plot rectangle, so fills
                // stay inside the plot.
                Region wouldBeClippingArea = _graphics.Clip;
                wouldBeClippingArea.Intersect(rectangle);
                _graphics.Clip = wouldBeClippingArea;

                // Baseline as y = slope * x + intercept in pixels. Example: ends (100, 80) and
                // (200, 60) give slope -0.2 and intercept 100, so the baseline is at y 70 for x
                // 150.
                var markerSlope = ((double) intersectY - yToPlot)/(intersectX - xToPlot);
                var markerIntercept = yToPlot - markerSlope*xToPlot;

                // drawnPeakBelowBaseline ends up holding whether the final piece lies on the fill
                // side, which decides the last fill; firstPeak lets the first point set
                // aboveBaseline.
                var drawnPeakBelowBaseline = false;
                var firstPeak = true;
                // Stops once the previous point lies past _endRange, so one point beyond the right
                // edge is still drawn and then clipped.
                for (var movingMarkerIndex = first;
					movingMarkerIndex <= endPeaks && _points.X(Math.Max(0, movingMarkerIndex - 1)) <= _endRange ; // doing the max thing to protect BufferedLine termination from being weird; bolting on and trying to keep out of the core logic
					movingMarkerIndex++)
                {
                    var intensityOfPoint = _points.Y(movingMarkerIndex);
                    var xValOfPoint = _points.X(movingMarkerIndex);
                    int pixelOfPoint;

                    var beginIndexOfCompaction = movingMarkerIndex;
                    // The amplified intensity uses the factor at this point's X.
                    if (_amplify != null && _amplify.Filled())
                        intensityOfPoint *= _amplify.Factor(xValOfPoint);
                    var largestIntensity = intensityOfPoint;
                    // Column relative to the left edge; it is compared with the columns of later
                    // points before the edge is added.
                    pixelOfPoint = (int)((xValOfPoint - _startRange) * dataToPixel);
                    // If at least two points remain before endPeaks, later points in the same
                    // column are folded in. Afterwards movingMarkerIndex is the last folded point,
                    // intensityOfPoint is the highest intensity in the column and largestIntensity
                    // is the lowest.
                    if (movingMarkerIndex + 1 < endPeaks)
                        CompactPeaksAtSamePixel(endPeaks, dataToPixel, ref movingMarkerIndex, ref intensityOfPoint,
                            pixelOfPoint, ref largestIntensity);
                    var xToPlotSmallest = pixelOfPoint + _rect.Left;
                    var yToPlotSmallest = (int)((intensityOfPoint - _startIntensity) * intensityToPixel) + _rect.Bottom;
                    // No folding happened, so the point is added as an ordinary vertex.
                    if (movingMarkerIndex == beginIndexOfCompaction)
                    {
						// draw a regular line
                        line = AddPointToFillLine(line, yToPlot, markerSlope, ref firstPeak, yToPlotSmallest, xToPlotSmallest, markerIntercept, ref aboveBaseline, fillDirection,
                            out drawnPeakBelowBaseline);
                    }
                    else
                    {
                        // we are in the funelness case of the regression test, need to do some rather funny line drawing.
                        int yToPlotSmallestOrBiggest, yToPlotSmallestOrSmallest;
                        // Folded column: a vertical stroke joins the column's lowest and highest
                        // intensities. The raw, unamplified Y of the last and first folded points
                        // sets the order: a rising column goes to the lowest first and ends at the
                        // highest, a falling one the reverse, so the outline leaves at the level
                        // the data ends on.
                        if (_points.Y(movingMarkerIndex) > _points.Y(beginIndexOfCompaction))
                        {
                            yToPlotSmallestOrBiggest = (int) ((largestIntensity - _startIntensity)*intensityToPixel) + _rect.Bottom;
                            yToPlotSmallestOrSmallest = yToPlotSmallest;
                        }
                        else
                        {
                            yToPlotSmallestOrBiggest = yToPlotSmallest;
                            yToPlotSmallestOrSmallest = (int) ((largestIntensity - _startIntensity)*intensityToPixel) +
                                                        _rect.Bottom;
                        }
                        // As in AddPointToFillLine, the first drawn point fixes the starting side:
                        // it counts as above when it is not lower on screen than the baseline's
                        // left end.
                        if (firstPeak)
                        {
                            if (yToPlot >= yToPlotSmallestOrBiggest)
                                aboveBaseline = true;
                            firstPeak = false;
                        }
                        // Baseline y under this column; both strokes are tested against it.
                        var baseLineAtX = (int) (markerSlope*xToPlotSmallest + markerIntercept);

                        DrawCompressLineSegment(fillDirection, ref line, ref drawnPeakBelowBaseline, markerSlope, markerIntercept, ref aboveBaseline, xToPlotSmallest, baseLineAtX, yToPlotSmallestOrBiggest);
                        DrawCompressLineSegment(fillDirection, ref line, ref drawnPeakBelowBaseline, markerSlope, markerIntercept, ref aboveBaseline, xToPlotSmallest, baseLineAtX, yToPlotSmallestOrSmallest);
                    } // now that really was tedious..
                } // now that really was very tedious indeed !
                
				// Closes the outline at the baseline's right end; the last piece is filled only if
				// it was on the fill side.
				line.PathTo(intersectX, intersectY);
                if (drawnPeakBelowBaseline)
                    line.ClosePath(_graphics, _brush);
                // Restores the clip saved before filling.
                _graphics.Restore(savedState);
                if (_amplify != null && _amplify.Filled())
                    _amplify.BeginPlot();
            }
        }

        /// <summary>
        /// Adds a vertex at (xToPlot, yPosition), testing it against baseline y yToBaseline. If
        /// aboveBaseline is set and the point stays on that side (FillUp: y at or above the
        /// baseline on screen; FillDown flips the test), the outline is extended; on the other side
        /// the pen only moves. On a crossing a helper ends the polygon and replaces line.
        /// pathShouldBeDrawn is true only for above with FillUp, or not above with FillDown.
        /// </summary>
        private void DrawCompressLineSegment(GraphicMarker.FillDirectionType fillDirection, ref BufferedLine line, ref bool pathShouldBeDrawn, double markerSlope, double markerIntercept, ref bool aboveBaseline, int xToPlot, int yToBaseline, int yPosition )
        {
            if (aboveBaseline)
            {
                pathShouldBeDrawn = (fillDirection == GraphicMarker.FillDirectionType.FillUp);
                if (fillDirection == GraphicMarker.FillDirectionType.FillUp ? yPosition <= yToBaseline : yPosition >= yToBaseline)
                    line.PathTo(xToPlot, yPosition);
                else
                {
                    MoveFillBelowBaseline(ref line, markerSlope, yPosition, xToPlot, yToBaseline, markerIntercept,
                        ref pathShouldBeDrawn);
                    aboveBaseline = false;
                }
            }
            else
            {
                pathShouldBeDrawn = (fillDirection == GraphicMarker.FillDirectionType.FillDown);
                if (fillDirection == GraphicMarker.FillDirectionType.FillUp ? yPosition >= yToBaseline : yPosition <= yToBaseline)
                    line.MoveTo(xToPlot, yPosition);
                else
                {
                    MoveFillAboveBaseline(ref line, markerSlope, yPosition, xToPlot,
                        yToBaseline, markerIntercept, ref pathShouldBeDrawn);
                    aboveBaseline = true;
                }
            }
        }

        /// <summary>
        /// Applies the same side test as DrawCompressLineSegment to a single point and lets the
        /// first point set aboveBaseline. It returns line because a crossing replaces the
        /// BufferedLine and this parameter is not passed by reference. The point's own y serves as
        /// the crossing y when no intersection can be computed.
        /// </summary>
        private BufferedLine AddPointToFillLine(BufferedLine line, int firstMarkerY, double markerSlope, ref bool firstPeak, int yToPlot,
            int xToPlot, double markerIntercept, ref bool aboveBaseline, GraphicMarker.FillDirectionType fillDirection, out bool pathShouldBeDrawn)
        {
            if (firstPeak)
            {
                if (firstMarkerY >= yToPlot)
                    aboveBaseline = true;
                firstPeak = false;
            }

            // Baseline y at this x, truncated to a pixel.
            var baseLineAtX = (int) (markerSlope*xToPlot + markerIntercept);
            if (aboveBaseline)
            {
                pathShouldBeDrawn = (fillDirection == GraphicMarker.FillDirectionType.FillUp);
                if (fillDirection == GraphicMarker.FillDirectionType.FillUp ? yToPlot <= baseLineAtX : yToPlot >= baseLineAtX)
                    line.PathTo(xToPlot, yToPlot);
                else
                {
                    MoveFillBelowBaseline(ref line, markerSlope, yToPlot, xToPlot, yToPlot, markerIntercept, ref pathShouldBeDrawn);
                    aboveBaseline = false;
                }
            }
            else
            {
                pathShouldBeDrawn = (fillDirection == GraphicMarker.FillDirectionType.FillDown);
                if (fillDirection == GraphicMarker.FillDirectionType.FillUp ? yToPlot >= baseLineAtX : yToPlot <= baseLineAtX)
                    line.MoveTo(xToPlot, yToPlot);
                else
                {
                    MoveFillAboveBaseline(ref line, markerSlope, yToPlot, xToPlot, yToPlot, markerIntercept,
                        ref pathShouldBeDrawn);
                    aboveBaseline = true;
                }
            }

            return line;
        }

        /// <summary>
        /// Called when the outline crosses from the not-above side. Finds where the segment from
        /// the pen's current position to (xToPlot, yToPlot) meets the baseline and moves the pen
        /// there without drawing. Fills the finished polygon if pathShouldBeDrawn, then starts a
        /// new BufferedLine at the crossing with an edge to the new point.
        /// </summary>
        private void MoveFillAboveBaseline(ref BufferedLine line, double markerSlope, int yToPlot, int xToPlot, int intersectY,
            double markerIntercept, ref bool pathShouldBeDrawn)
        {
            var currentPosition = line.GetCurrentPosition();
            var xNew = xToPlot;
            if (xToPlot != currentPosition.X)
            {
				// due to rounding the xToPlot can be the same value as the line.currentPosition that is passed into this code - which leads to div by 0.

				// the marker line and the plot line intersect at:
				// markerSlope*xInt + markerIntercept = plotSlope*xInt + plotIntercept
				//  and:
				//   xInt = (markerIntercept - plotIntercept)/(plotSlope-markerSlope)
				//  so the Y value at xInt
				//  is weB'
				//		yInt = plotSlope*xInt + plotIntercept;
				//      yInt = plotSlope * (markerIntercept - plotIntercept)/(plotSlope-markerSlope) 
				//				+ plotIntercept
				//      yInt = (plotSlope * (markerIntercept - plotIntercept) + plotIntercept*(plotSlope - markerSlope))
				//			/ (plotSlope-markerSlope)
				//	.... can it get much uglier ?

                var plotSlope = ((double)yToPlot - currentPosition.Y)/ (xToPlot - currentPosition.X);
                // Example: pen at (100, 90), point (110, 70), baseline slope -0.2 and intercept
                // 100 give plotSlope -2 and plotIntercept 290. The crossing x is 190 / 1.8 =
                // 105.56, which gives (106, 79) after rounding half up.
                var plotIntercept = yToPlot - plotSlope * xToPlot;
                double xIntersectD = (plotIntercept - markerIntercept) / (markerSlope - plotSlope);
                xNew = (int)(xIntersectD + 0.5);
                intersectY = (int)(plotSlope * xIntersectD + plotIntercept + 0.5);
            }

            line.MoveTo(xNew, intersectY);
            if (pathShouldBeDrawn)
            {
                line.ClosePath(_graphics, _brush ?? Brushes.Black);
                pathShouldBeDrawn = false;
            }
            // The closed line is dropped, and a fresh one sharing the collision object continues
            // from the crossing.
            line = new BufferedLine(_collision);
            line.BeginPath();
            line.MoveTo(xNew, intersectY);
            line.PathTo(xToPlot, yToPlot);
        }

        /// <summary>
        /// Counterpart of MoveFillAboveBaseline for leaving the above side: the outline is drawn to
        /// the crossing, rather than moved there, before the polygon is closed, so the filled piece
        /// ends on the baseline.
        /// </summary>
        private void MoveFillBelowBaseline(ref BufferedLine line, double markerSlope, int yToPlot, int xToPlot, int intersectY,
            double markerIntercept, ref bool pathShouldBeDrawn)
        {
            var newLine = line.GetCurrentPosition();
            var xNew = xToPlot;
            // Uses the same intersection as MoveFillAboveBaseline; an equal x falls back to the
            // point's x and the intersectY passed in, avoiding division by zero.
            if (xToPlot != newLine.X)
            {
                var markerSlope2 = ((double)yToPlot - newLine.Y) / (xToPlot - newLine.X);
                var tempVect = yToPlot - markerSlope2 * xToPlot;
                var xIntersectD = (tempVect - markerIntercept) / (markerSlope - markerSlope2);
                xNew = (int)(xIntersectD + 0.5);
                intersectY = (int)(markerSlope2 * xIntersectD + tempVect + 0.5);
            }
            line.PathTo(xNew, intersectY);

            if (pathShouldBeDrawn)
            {
                line.ClosePath(_graphics, _brush ?? Brushes.Black);
                pathShouldBeDrawn = false;
            }
            line = new BufferedLine(_collision);
            line.BeginPath();
            line.MoveTo(xNew, intersectY);
            line.PathTo(xToPlot, yToPlot);
        }

        /// <summary>
        /// Advances movingMarkerIndex over following points whose truncated pixel column equals
        /// firstXFromLeft, stopping before endPeaks or at a point past _endRange. Each point's
        /// amplified intensity raises largestIntensity or lowers smallestIntensity. Example: range
        /// start 100 at 2 px per unit puts X 150.1, 150.3 and 150.4 in column 100, so from 150.1
        /// the index advances twice.
        /// </summary>
        private void CompactPeaksAtSamePixel(int endPeaks, double dataToPixel, ref int movingMarkerIndex, ref double largestIntensity,
            int firstXFromLeft, ref double smallestIntensity)
        {
            if (_points == null)
                return;

			var currentXValue = _points.X(movingMarkerIndex + 1);
			int lastXFromLeft = (int)((currentXValue - _startRange) * dataToPixel);
            // endPeaks itself is never folded in here; it is left for the caller's loop.
            while (movingMarkerIndex + 1 < endPeaks &&
                   currentXValue <= _endRange &&
                   lastXFromLeft == firstXFromLeft)
            {
                movingMarkerIndex++;
                var intensityOfPoint = _points.Y(movingMarkerIndex);

                if (_amplify != null && _amplify.Filled())
                    intensityOfPoint *= _amplify.Factor(currentXValue);

                if (intensityOfPoint > largestIntensity)
                    largestIntensity = intensityOfPoint;

                if (intensityOfPoint < smallestIntensity)
                    smallestIntensity = intensityOfPoint;
				currentXValue = _points.X(movingMarkerIndex + 1);
				lastXFromLeft = (int)((currentXValue - _startRange) * dataToPixel);
            }
        }
    }
}
