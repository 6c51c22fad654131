using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
	/// <summary>
	/// Examines markers that are provided during construction, and fills any custom peaks above baseline and 
	/// any PPD peaks.
	/// </summary>
	internal class PeakFiller
	{
		private const double MinFillablePeakWidth = 0.25;
		private readonly IPlotRender _graphics;
		private readonly Amplify _amplify;
		private readonly PlotRectangle _rect;
		private readonly Collision _collision;
		private readonly IXYData _points;
		private readonly double _startRange;
		private readonly double _endRange;
		private readonly int _traceNumber;
		private readonly double _startIntensity;
		private readonly double _endIntensity;
		private readonly bool _createFillColorFromTraceColor;
		private readonly PlotColor _traceColor;
		private readonly ColorBrightnessOptions _brightness;
		private PlotBrush _brush;

		/// <summary>
		/// Blends the channel toward white using weights: the result is (value + 255·level) / (1 +
		/// level). Example: value 100 with level 1 gives 177. SaturationEnhance adds more level as
		/// the channel gets brighter.
		/// </summary>
		private byte Brighter(byte value)
		{
			var level = _brightness.Level;
			var saturationEnhance = _brightness.SaturationEnhance;
			if (saturationEnhance > 0)
			{
				double tmp = value;
				tmp /= 255.0;
				tmp *= saturationEnhance;
				level += (int)(tmp + 0.5);
			}
			return (byte)((value + 255 * level) / (1 + level));
		}

		/// <summary>
		/// initializes the peak filler
		/// </summary>
		/// <param name="graphics">a graphics context</param>
		/// <param name="amplify">logic that amplifies the intensities of the peaks</param>
		/// <param name="rect">where to draw the peaks</param>
		/// <param name="collision">non-overlap logic detector</param>
		/// <param name="points">the points to base the peaks on</param>
		/// <param name="startRange">left X extremity</param>
		/// <param name="endRange">right X extremity</param>
		/// <param name="startIntensity">bottom Y extremity</param>
		/// <param name="endIntensity">top Y extremity</param>
		/// <param name="traceNumber">the index in the supertrace of the trace the points belong to</param>
		/// <param name="createFillColorFromTraceColor">generate a new fill color based on the trace color</param>
		/// <param name="traceColor">color to base the fill color on</param>
		/// <param name="brightness">percentage lift</param>
		public PeakFiller(IPlotRender graphics, Amplify amplify, PlotRectangle rect, Collision collision,
		                  IXYData points, double startRange, double endRange, double startIntensity,
		                  double endIntensity, int traceNumber,
		                  bool createFillColorFromTraceColor, PlotColor traceColor, ColorBrightnessOptions brightness)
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
			_createFillColorFromTraceColor = createFillColorFromTraceColor;
			_brightness = brightness;
			if (createFillColorFromTraceColor)
			{
				_traceColor = PlotColor.FromArgb(brightness.Alpha, Brighter(traceColor.R), Brighter(traceColor.G), Brighter(traceColor.B));
			}
		}
		/// <summary>
		/// Go through the markers, and when finding one that is a baseline or PPD marker
		/// and also is on the current trace (trace number as constructor argument),
		/// fill in the corresponding peak.
		/// </summary>
		/// <param name="markers">List of all markers, maintained by a scan view</param>
		public void FillPeaks(ReadOnlyCollection<GraphicMarkerBase> markers)
		{
			if (markers.Count == 0)
			{
				return;
			}
			// Pixels per X unit. This divides by zero when startRange equals endRange.
			var dataToPixel = (_rect.Right - _rect.Left) / (_endRange - _startRange);
			// Top minus Bottom is taken so that higher intensity maps toward the top of the
			// rectangle.
			var intensityToPixel = (_rect.Top - _rect.Bottom) / (_endIntensity - _startIntensity);
			var line = new BufferedLine(_collision);
			foreach (var marker in markers)
			{
				if (marker == null || marker.TraceMarkerDrawnOn != _traceNumber)
				{
					continue;
				}
				if (marker.GroupName == "BaselineMarker")
				{
					FillPeakAboveBaseline(marker);
				}
				else if (marker.GroupName == "PPD")
				{
					FillPpdPeak(dataToPixel, intensityToPixel, line, marker);
				}
			}
		}
		/// <summary>
		/// Fills the marker's outlined polygon, but only when at least one vertex has an X inside
		/// the visible range.
		/// </summary>
		private void FillPpdPeak(double dataToPixel, double intensityToPixel, BufferedLine line,
		                         GraphicMarkerBase markerItem)
		{
			if (!(markerItem is GraphicMarker marker))
			{
				return;
			}
			var originalPoints = marker.PathPoints;
			int count;
			if (originalPoints == null || (count = originalPoints.Length) <= 1)
			{
				return;
			}
			var inRange = false;
			foreach (var point in originalPoints)
			{
				if (!(point.X >= _startRange) || !(point.X <= _endRange))
				{
					continue;
				}
				inRange = true;
				break;
			}
			if (!inRange)
			{
				return;
			}
			var pixelPoints = new PlotPoint[count];
			for (var i = 0; i < originalPoints.Length; i++)
			{
				var point = originalPoints[i];
				pixelPoints[i] = new PlotPoint(PositionToPixel(point.X, dataToPixel), IntensityToPixel(point.Y, intensityToPixel));
			}
			var brush = new PlotSolidColorBrush(marker.FillColor);
			_graphics.DrawFastFigure(brush, null, pixelPoints, count, true, false);
		}
		private double PositionToPixel(double position, double dataToPixel)
		{
			return ((position - _startRange) * dataToPixel) + _rect.Left;
		}
		private double IntensityToPixel(double intensity, double intensityToPixel)
		{
			return ((intensity - _startIntensity) * intensityToPixel) + _rect.Bottom;
		}
		/// <summary>
		/// This method shades the peak area between the data and the baseline marker with the chosen
		/// fill color. That shading starts at the left edge of the peak, which is defined by the marker's
		/// start position. The end of the shaded area is described by the marker's end position.
		/// </summary>
		/// <param name="baselineMarker">marker describing the baseline under the peak</param>
		private void FillPeakAboveBaseline(GraphicMarkerBase baselineMarker)
		{
			if (baselineMarker.TraceMarkerDrawnOn != _traceNumber)
			{
				return;
			}
			if (!(baselineMarker is GraphicMarker marker))
			{
				return;
			}
			var dataToPixel = (_rect.Right - _rect.Left) / (_endRange - _startRange);
			var left = ((baselineMarker.StartPosition - _startRange) * dataToPixel);
			var width = Math.Abs(((baselineMarker.EndPosition - _startRange) * dataToPixel) - left);
			// A peak narrower than a quarter pixel is skipped.
			if (width < MinFillablePeakWidth)
			{
				return;
			}
			var peakStart = _points.FindPoint(baselineMarker.StartPosition);
			var peakEnd = _points.FindPoint(baselineMarker.EndPosition);
			// peakEnd must be above 0. A peak that ends at index 0 has no width to fill.
			if (peakStart >= 0 && peakEnd > 0)
			{
				FillDetectedPeak(peakStart, peakEnd, marker);
			}
		}
		// Code to finish fill of a peak
		private void FillDetectedPeak(int first, int endPeaks, GraphicMarker baselineMarker)
		{
			var markerYStart = baselineMarker.StartIntensity;
			var markerYEnd = baselineMarker.EndIntensity;
			var fillDirection = baselineMarker.FillDirection;
			PlotColor fillColor;
			if (_createFillColorFromTraceColor)
			{
				fillColor = _traceColor;
			}
			else
			{
				fillColor = baselineMarker.FillColor;
			}
			var fillLine = new BufferedLine(_collision);
			if (_amplify != null && _amplify.Filled())
			{
				_amplify.BeginPlot();
			}
			var dataToPixel = (_rect.Right - _rect.Left) / (_endRange - _startRange);
			var intensityToPixel = (_rect.Top - _rect.Bottom) / (_endIntensity - _startIntensity);
			var pathShouldBeDrawn = false;
			// Nothing is drawn when the peak lies wholly outside the visible X range.
			if (_points.X(first) > _endRange || _points.X(endPeaks) < _startRange)
			{
				return;
			}
			var markerYStartPixel = ((markerYStart - _startIntensity) * intensityToPixel) + _rect.Bottom;
			var markerXStartPixel = ((_points.X(first) - _startRange) * dataToPixel) + _rect.Left;
			var markerYEndPixel = ((markerYEnd - _startIntensity) * intensityToPixel) + _rect.Bottom;
			var markerXEndPixel = ((_points.X(endPeaks) - _startRange) * dataToPixel) + _rect.Left;
			// Don't fill trivial trace.
			if (markerXEndPixel - markerXStartPixel <= MinFillablePeakWidth)
			{
				return;
			}
			var firstMarkerY = markerYStartPixel;
			_brush = new PlotSolidColorBrush(fillColor);
			fillLine.BeginPath();
			fillLine.MoveTo(markerXStartPixel, markerYStartPixel);
			// The baseline is the straight line y = slope·x + intercept in pixel space, through
			// the marker's two end points.
			var slopeMarker = (markerYEndPixel - markerYStartPixel) / (markerXEndPixel - markerXStartPixel);
			var markerIntercept = markerYStartPixel - (slopeMarker * markerXStartPixel);
			var aboveBaseline = false;
			var firstPeak = true;
			for (var cnt = first;
				// and as long as we haven't gone past the allowed zoom area, so graphics code doesn't crash
				cnt <= endPeaks && _points.X(Math.Max(0, cnt - 1)) <= _endRange; cnt++)
			{
				var yValue = _points.Y(cnt);
				var xValue = _points.X(cnt);
				// iterate thru any additional NamedPoint value at the same x pixel, keep just the largest
				var currentPeakCandidate = cnt;
				// Adjust for amplification
				if (_amplify != null && _amplify.Filled())
				{
					yValue *= _amplify.Factor(xValue);
				}
				var largestIntensity = yValue;
				var xCalcPix = (xValue - _startRange) * dataToPixel;
				var firstXCalculated = (int)xCalcPix; // round towards zero for our pixels
				// Points that fall in the same whole pixel column are merged. Only the largest and
				// smallest intensities are kept, and they are drawn as a vertical segment.
				if (cnt + 1 < endPeaks)
				{
					CompactPeaksAtSamePixel(endPeaks, dataToPixel, ref cnt, ref yValue, firstXCalculated,
											ref largestIntensity);
				}
				var yCalcPix = (yValue - _startIntensity) * intensityToPixel;
				var yToPlot = yCalcPix + _rect.Bottom;
				if (cnt == currentPeakCandidate)
				{
					//no points bunched at x pixel.
					var xcalc = xCalcPix;
					var xToPlot = xcalc + _rect.Left;
					fillLine = AddPointToFillLine(fillLine, firstMarkerY, slopeMarker, ref firstPeak, yToPlot, xToPlot,
												  markerIntercept, ref aboveBaseline, fillDirection, out pathShouldBeDrawn);
				}
				else
				{
					var xToPlot = firstXCalculated + _rect.Left;
					// if there is at least 1 more pixel 
					// draw line from best intensity to lowest intensity
					double yToBaseLine;
					double yPosition;
					// Decides which end of the merged vertical segment is drawn first, by
					// comparing the last merged point with the first.
					if (_points.Y(cnt) > _points.Y(currentPeakCandidate))
					{
						var yCalcPix1 = (largestIntensity - _startIntensity) * intensityToPixel;
						yToBaseLine = yCalcPix1 + _rect.Bottom;
						yPosition = yToPlot;
					}
					else
					{
						yToBaseLine = yToPlot;
						var yCalcPix2 = (largestIntensity - _startIntensity) * intensityToPixel;
						yPosition = yCalcPix2 + _rect.Bottom;
					}
					if (firstPeak)
					{
						// Determine if first marker position is above baseline
						if (firstMarkerY >= yToBaseLine)
						{
							aboveBaseline = true;
						}
						firstPeak = false;
					}
					var markerYPixel = (slopeMarker * xToPlot) + markerIntercept;
					DrawCompressLineSegment(fillDirection, ref fillLine, out pathShouldBeDrawn, slopeMarker,
											markerIntercept, ref aboveBaseline, xToPlot, markerYPixel, yToBaseLine);
					// add point to mark the peak extreme
					DrawCompressLineSegment(fillDirection, ref fillLine, out pathShouldBeDrawn, slopeMarker,
											markerIntercept, ref aboveBaseline, xToPlot, markerYPixel, yPosition);
				}
			}
			// finish path
			fillLine.PathTo(markerXEndPixel, markerYEndPixel);
			// The last shape is closed only when its side matches the fill direction. The flag is
			// set by the most recent segment.
			if (pathShouldBeDrawn)
			{
				fillLine.ClosePath(_graphics, null, _brush);
			}
			if (_amplify != null && _amplify.Filled())
			{
				_amplify.BeginPlot();
			}
		}
		/// <summary>
		/// Extends the fill path when the point stays on the same side of the baseline. When it
		/// crosses, the path is split at the crossing.
		/// </summary>
		private void DrawCompressLineSegment(GraphicMarker.FillDirectionType fillDirection,
                                             ref BufferedLine line, out bool pathShouldBeDrawn,
			                                 double markerSlope, double markerIntercept,
                                             ref bool aboveBaseline,
                                             int xToPlot, double yToBaseline, double yPosition)
		{
			if (aboveBaseline)
			{
				pathShouldBeDrawn = fillDirection == GraphicMarker.FillDirectionType.FillUp;
				if (fillDirection == GraphicMarker.FillDirectionType.FillUp ? yPosition <= yToBaseline : yPosition >= yToBaseline)
				{
					line.PathTo(xToPlot, yPosition);
				}
				else
				{
					MoveFillBelowBaseline(ref line, markerSlope, yPosition, xToPlot, yToBaseline, markerIntercept, ref pathShouldBeDrawn);
					aboveBaseline = false;
				}
			}
			else
			{
				pathShouldBeDrawn = fillDirection == GraphicMarker.FillDirectionType.FillDown;
				if (fillDirection == GraphicMarker.FillDirectionType.FillUp ? yPosition >= yToBaseline : yPosition <= yToBaseline)
				{
					line.MoveTo(xToPlot, yPosition);
				}
				else
				{
					MoveFillAboveBaseline(ref line, markerSlope, yPosition, xToPlot, yToBaseline, markerIntercept, ref pathShouldBeDrawn);
					aboveBaseline = true;
				}
			}
		}
		private BufferedLine AddPointToFillLine(BufferedLine line, double firstMarkerY, double markerSlope,
												ref bool firstPeak, double yToPlot, double xToPlot,
												double markerIntercept, ref bool aboveBaseline,
												GraphicMarker.FillDirectionType fillDirection, out bool pathShouldBeDrawn)
		{
			if (firstPeak)
			{
				if (firstMarkerY >= yToPlot)
				{
					aboveBaseline = true;
				}
				firstPeak = false;
			}
			// Determine where marker and line cross
			var intercept = (int)((markerSlope * xToPlot) + markerIntercept);
			if (aboveBaseline)
			{
				pathShouldBeDrawn = fillDirection == GraphicMarker.FillDirectionType.FillUp;
				if (pathShouldBeDrawn ? yToPlot <= intercept : yToPlot >= intercept)
				{
					line.PathTo(xToPlot, yToPlot);
				}
				else
				{
					MoveFillBelowBaseline(ref line, markerSlope, yToPlot, xToPlot, yToPlot, markerIntercept, ref pathShouldBeDrawn);
					aboveBaseline = false;
				}
			}
			else
			{
				pathShouldBeDrawn = fillDirection == GraphicMarker.FillDirectionType.FillDown;
				if (fillDirection == GraphicMarker.FillDirectionType.FillUp ? yToPlot >= intercept : yToPlot <= intercept)
				{
					line.MoveTo(xToPlot, yToPlot);
				}
				else // Cross baseline
				{
					MoveFillAboveBaseline(ref line, markerSlope, yToPlot, xToPlot, yToPlot, markerIntercept, ref pathShouldBeDrawn);
					aboveBaseline = true;
				}
			}
			return line;
		}
		/// <summary>
		/// Ends the current shape at the point where the trace crosses the baseline, closing it if
		/// it was being filled. A new shape then starts from the crossing.
		/// </summary>
		private void MoveFillAboveBaseline(ref BufferedLine line, double markerSlope, double yToPlot, double xToPlot,
										   double intersectY, double markerIntercept, ref bool pathShouldBeDrawn)
		{
			// Create variables to store coordinates
			var current = line.GetCurrentPosition();
			var xIntersect = xToPlot;
			// Ensure line is not vertical (divide by zero)
			if (Math.Abs(xToPlot - current.X) > 0.001)
			{
				var slopeTrace = (yToPlot - current.Y) / (xToPlot - current.X);
				var traceIntercept = yToPlot - (slopeTrace * xToPlot);
				// Determine X Value (the plot method takes doubles for X).
				xIntersect = (traceIntercept - markerIntercept) / (markerSlope - slopeTrace);
				intersectY = (slopeTrace * xIntersect) + traceIntercept;
			}
			line.MoveTo(xIntersect, intersectY);
			// Reset path
			if (pathShouldBeDrawn)
			{
				line.ClosePath(_graphics, _brush);
				pathShouldBeDrawn = false;
			}
			line = new BufferedLine(_collision);
			line.BeginPath();
			line.MoveTo(xIntersect, intersectY);
			line.PathTo(xToPlot, yToPlot);
		}
		private void MoveFillBelowBaseline(ref BufferedLine line, double markerSlope, double yToPlot, double xToPlot,
										   double intersectY, double markerIntercept, ref bool pathShouldBeDrawn)
		{
			var current = line.GetCurrentPosition();
			// Unlike the upward crossing, this rounds the crossing to whole pixels.
			var xIntersectRounded = (int)xToPlot;
			if (Math.Abs(xToPlot - current.X) > 0.001)
			{
				var slopeTrace = (yToPlot - current.Y) / (xToPlot - current.X);
				var traceIntercept = yToPlot - (slopeTrace * xToPlot);
				var xIntersect = (traceIntercept - markerIntercept) / (markerSlope - slopeTrace);
				xIntersectRounded = (int)(xIntersect + 0.5);
				intersectY = (int)((slopeTrace * xIntersect) + traceIntercept + 0.5);
			}
			line.PathTo(xIntersectRounded, intersectY);
			// Reset path
			if (pathShouldBeDrawn)
			{
				line.ClosePath(_graphics, null, _brush);
				pathShouldBeDrawn = false;
			}
			line = new BufferedLine(_collision);
			line.BeginPath();
			line.MoveTo(xIntersectRounded, intersectY);
			line.PathTo(xToPlot, yToPlot);
		}
		/// <summary>
		/// Moves peak forward past every following point in the same pixel column, updating the
		/// largest and smallest values. It stops before endPeaks or past endRange.
		/// </summary>
		private void CompactPeaksAtSamePixel(int endPeaks, double dataToPixel, ref int peak,
											 ref double largestIntensity, int firstXFromLeft,
											 ref double smallestIntensity)
		{
			// if it is the same, get the largest
			var nextXValue = _points.X(peak + 1);
			var nextXCaculated = (int)((nextXValue - _startRange) * dataToPixel);
			while (peak + 1 < endPeaks && nextXValue <= _endRange && nextXCaculated == firstXFromLeft)
			{
				peak = peak + 1;
				var candidateValue = _points.Y(peak);
				if (_amplify != null && _amplify.Filled())
				{
					candidateValue *= _amplify.Factor(nextXValue);
				}
				if (candidateValue > largestIntensity)
				{
					largestIntensity = candidateValue;
				}
				if (candidateValue < smallestIntensity)
				{
					smallestIntensity = candidateValue;
				}
				nextXValue = _points.X(peak + 1);
				nextXCaculated = (int)((nextXValue - _startRange) * dataToPixel);
			}
		}
	}
}
