using System;
using System.Collections.Generic;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
	/// <summary>
	/// Plot vertical lines at a certain x location
	/// </summary>
	internal class VerticalLinePlotter : DrawnRectangle
	{
		#region instance
		#region

		private class BarLabel : IComparable<BarLabel>
		{
			public int Count { get; set; }
			public int PeakTop { get; set; }
			public double PeakCenter { get; set; }
			public PlotSize Size { get; set; }
			public int CompareTo(BarLabel other)
			{
				// Reversed subtraction gives a descending order by Count; counts come from rounded
				// positive intensities, so the difference stays within int range for plotted
				// values.
				return other.Count - Count;
			}
		}
		#endregion

		#region fields
		/// <summary>
		/// Amplify the data
		/// </summary>
		public Amplify Amplifier { get; set; }

		/// <summary>
		/// If the data is amplified
		/// </summary>
		public bool UseAmplifier { get; set; }

		/// <summary>
		/// Start of the X-value range
		/// </summary>
		public double StartRange { get; set; }

		/// <summary>
		/// End of the X-value range
		/// </summary>
		public double EndRange { get; set; }

		/// <summary>
		/// Amount to multiply intensities before applying some pixel operations
		/// </summary>
		public double IntensityToPixel { get; set; }

		/// <summary>
		/// Start of the Y-value range
		/// </summary>
		public double StartIntensity { get; set; }

		/// <summary>
		/// Precalculated amount to adjust the data to fit in pixels
		/// </summary>
		public double DataToPixel { get; set; }

		/// <summary>
		/// Draws the lines
		/// </summary>
		public BufferedLineEx LineDraw { get; set; }

		/// <summary>
		/// If the plot uses a peakpen, this gets the peakpen 'data'
		/// </summary>
		public IPeakPen PeakPen { get; set; }

		/// <summary>
		/// The data to plot
		/// </summary>
		public IXYData Data { get; set; }

		/// <summary>
		/// The internal index of one past the last peak to consider
		/// </summary>
		public int EndPeakIndex { get; set; }

		/// <summary>
		/// The height to exceed to post a Y label for the x= position
		/// </summary>
		public double MinimumLabelIntensity { get; set; }

		/// <summary>
		/// The brush to use in the Bar Value in the bar option
		/// </summary>
		public PlotBrush BarValueInBarBrush { get; set; } = PlotBrush.White;

		/// <summary>
		/// The brush to use when the bar value option wants it above the bar
		/// </summary>
		public PlotBrush BarValueAboveBarBrush { get; set; } = PlotBrush.DimGray;
		#endregion

		#region methods

		private void RenderBarLabels(List<BarLabel> barLabels, int offset, PlotRectangle labelRectangleRegion)
		{
			if (barLabels != null && barLabels.Count > 0)
			{
				IPlotRender render = LineDraw.Render;
				foreach (BarLabel barLabel in barLabels)
				{
					int labelTop = barLabel.PeakTop + offset;
					if (labelTop > labelRectangleRegion.Top)
					{
						render.DrawText(barLabel.Count.ToString(), DrawFont,
							BarValueInBarBrush,
							(int)barLabel.PeakCenter, labelTop, PlotTextAlignment.Center);
					}
				}
			}
		}

		private void RenderBarLabelsAbove(List<BarLabel> barLabels, int offset, PlotRectangle labelRectangleRegion)
		{
			if (barLabels != null && barLabels.Count > 0)
			{
				ClashBox resolvedLabels = new ClashBox();
				// Sorting puts the largest counts first (CompareTo orders descending), so when two
				// labels clash the larger count claims the space and the smaller one is dropped.
				barLabels.Sort();
				PlotBrush red = BarValueAboveBarBrush;
				IPlotRender render = LineDraw.Render;
				foreach (BarLabel barLabel in barLabels)
				{
					int labelTop = barLabel.PeakTop + offset;
					if (labelTop > labelRectangleRegion.Top)
					{
						PlotSize labelSize = barLabel.Size;
						double half = (labelSize.Width / 2) + 1;      // +1 adds a sliver of space(one pixel) between this label and other objects
						int PeakCenter = (int)barLabel.PeakCenter;
						int labelLeft = (int)(PeakCenter - half);
						int labelRight = (int)(PeakCenter + half);
						int labelBottom = labelTop;
						int labelLowest = (int)(labelTop + labelSize.Height);
						// does it clash with previously placed labels?
						if (!resolvedLabels.Test(labelLeft, labelRight, labelBottom, labelLowest))
						{
							// can we center the label in the rectangle?
							bool fits = labelLeft >= labelRectangleRegion.Left;
							bool fits2 = labelRight <= labelRectangleRegion.Right;
							bool isOK = fits2 && fits;
							if (!isOK)
							{
                                // A label as wide as the whole region cannot be shifted to fit, so
                                // it is dropped.
                                if (labelSize.Width >= labelRectangleRegion.Width)
                                {
                                    continue;       // nothing we can do
                                }
                                // is it off the left side?
                                if (!fits)
								{
									int leftEdge = labelRectangleRegion.Left;
									int rightEdge = (int)(leftEdge + labelSize.Width);
									// Shifting the label flush with the left edge moves it off its
									// bar center; it is used only if the new spot does not clash
									// with placed labels.
									isOK = !resolvedLabels.Test(leftEdge, rightEdge, labelBottom, labelLowest);
									if (isOK)
									{
										labelLeft = leftEdge;
										labelRight = rightEdge;
										PeakCenter = (labelLeft + labelRight) / 2;
									}
								}
								// is it off the right side?
								if (!isOK && !fits2)
								{
									int rightEdge = labelRectangleRegion.Right;
									int leftEdge = (int)(rightEdge - labelSize.Width);
									isOK = !resolvedLabels.Test(leftEdge, rightEdge, labelBottom, labelLowest);
									if (isOK)
									{
										labelLeft = leftEdge;
										labelRight = rightEdge;
										PeakCenter = (labelLeft + labelRight) / 2;
									}
								}
							}
							if (isOK)
							{
								// Are we still in the drawing area and clear of drawing items
								if (!LineDraw.Collision.Collides(labelLeft, labelRight, labelLowest, false))
								{
									render.DrawText(barLabel.Count.ToString(), DrawFont, 
										red,
										PeakCenter, labelTop, PlotTextAlignment.Center);
									BoundingBox labelArea = new BoundingBox { Bottom = labelLowest, Top = labelBottom, Left = labelLeft, Right = labelRight };
									resolvedLabels.Add(labelArea);
								}
							}
						}
					}
				}
			}
		}

		private int AddToLabelCandidateList(double largestIntensity, int plotY, int plotX, int indexOfTallest,
			int labelIndex, ApexLabelCandidate[] labelTable)
		{
			// Priority holds the signed intensity; its sign marks a candidate as negative below.
			labelTable[labelIndex].Priority = largestIntensity;		// make sure it gets the top labels
			labelTable[labelIndex].Position = Data.X(indexOfTallest);
			labelTable[labelIndex].X = plotX;
			IPeaksTraceData peaksTrace = Data as IPeaksTraceData;
			if (peaksTrace != null)
			{
				labelTable[labelIndex].Index = peaksTrace[indexOfTallest].ScanPosition;
				labelTable[labelIndex].BasePeak = peaksTrace[indexOfTallest].BasePeakMass;
			}
			bool isNegative = labelTable[labelIndex].Priority < 0;
			int realY;
			if (isNegative)
			{
				// Negative candidates move one pixel down, away from the line tip; positive ones
				// move one pixel up, so the label sits just beyond the line end.
				realY = plotY + 1;
			}
			else
			{
				realY = plotY - 1;
			}
			labelTable[labelIndex].Y = realY;
			labelTable[labelIndex].IsNegative = isNegative;
			
			++labelIndex;
			return labelIndex;
		}

		/// <summary>
		/// Advances peakIndex over following points that map to the same pixel column and returns
		/// the last index merged; the ref values keep the extremes and their indexes. EndPeakIndex
		/// - 1 bounds the loop because it reads index + 1.
		/// </summary>
		private int FindPeaksAtSamePixel(int peakIndex, ref double largestIntensity, ref double smallestIntensity, ref int indexOfTallest, ref int indexOfLowest, int firstXFromLeft)
		{
			Func<int, double> positionAtIndex = Data.X;
			Func<int, double> intensityAtIndex;
			double maxIntensity = largestIntensity;
			double minIntensity = smallestIntensity;
			if (UseAmplifier)
			{
				Func<double, double> getAmplifierValue = Amplifier.Factor;
				intensityAtIndex =
					(index) => Data.Y(index) * getAmplifierValue(positionAtIndex(index));
			}
			else
			{
				intensityAtIndex = Data.Y;
			}
			int endIndex = EndPeakIndex - 1;
			// The data value where the next pixel column starts, capped at EndRange. Points before
			// it surely share the pixel, so only later points need the exact pixel test. Example:
			// StartRange 100, DataToPixel 2, column 10 gives 105.5.
			double pertinenceTest = Math.Min((firstXFromLeft + 1) / DataToPixel + StartRange, EndRange);
			while (peakIndex < endIndex)
			{
				double pivotX = positionAtIndex(peakIndex + 1);
				if (pivotX >= pertinenceTest)
				{
					// Recomputes the pixel with the same truncation as the caller so merging
					// agrees exactly with the caller's firstXFromLeft.
					if (((int)((pivotX - StartRange) * DataToPixel + 0.0) != firstXFromLeft) 
						|| pivotX > EndRange)		// same value at right edge half pixel?
					{           
						break;
					}
				}
				double intensityAtPivot = intensityAtIndex(++peakIndex);
				double preIntensity = intensityAtPivot;
				// Positive and negative values are tracked apart, so one pixel can draw both a
				// peak above zero and a valley below it.
				if (preIntensity >= 0)
				{
					if (preIntensity > maxIntensity)
					{
						maxIntensity = preIntensity;
						indexOfTallest = peakIndex;
					}
				}
				else
				{
					if (preIntensity < minIntensity)
					{
						minIntensity = preIntensity;
						indexOfLowest = peakIndex;
					}
				}
			}
			smallestIntensity = minIntensity;
			largestIntensity = maxIntensity;
			return peakIndex;
		}

		private void DrawOneLine(PlotPen drawPen, bool zeroPointIncluded, int linesZeroPoint, int plotX, int plotY, int thisLineBottomY)
		{
			if (zeroPointIncluded)
			{
				// With zero in range, a bottom below zero means a negative valley; the line spans
				// from the valley to the peak if the peak is above zero, otherwise from zero to
				// the valley.
				if (thisLineBottomY > linesZeroPoint)
				{
					if (plotY < linesZeroPoint)
					{
						LineDraw.MoveTo(plotX, thisLineBottomY);
						LineDraw.LineTo(drawPen, plotX, plotY);
					}
					else
					{
						LineDraw.MoveTo(plotX, linesZeroPoint);
						LineDraw.LineTo(drawPen, plotX, thisLineBottomY);
					}
				}
				else
				{
					// When the point sits on the zero line, it is drawn one pixel up so a
					// zero-height line still shows.
					if (plotY == linesZeroPoint)
					{
						LineDraw.MoveTo(plotX, linesZeroPoint);
						LineDraw.LineTo(drawPen, plotX, plotY - 1);
					}
					else
					{
						LineDraw.MoveTo(plotX, linesZeroPoint);
						LineDraw.LineTo(drawPen, plotX, plotY);
					}
				}
			}
			else
			{
				LineDraw.MoveTo(plotX, thisLineBottomY);
				LineDraw.LineTo(drawPen, plotX, plotY);
			}
		}

		private void DrawOneLine2(PlotPen drawPen, int linesZeroPoint, double plotX, int plotY, int thisLineBottomY)
		{
			if (thisLineBottomY > linesZeroPoint)
			{
				if (plotY < linesZeroPoint)
				{
					LineDraw.MoveTo(plotX, thisLineBottomY);
					LineDraw.LineToExact(drawPen, plotX, plotY);
				}
				else
				{
					LineDraw.MoveTo(plotX, linesZeroPoint);
					LineDraw.LineToExact(drawPen, plotX, thisLineBottomY);
				}
			}
			else
			{
				if (plotY == linesZeroPoint)
				{
					LineDraw.MoveTo(plotX, linesZeroPoint);
					LineDraw.LineToExact(drawPen, plotX, plotY - 1);
				}
				else
				{
					LineDraw.MoveTo(plotX, linesZeroPoint);
					LineDraw.LineToExact(drawPen, plotX, plotY);
				}
			}
		}

		private void DrawBar(PlotPen drawPen, int linesZeroPoint, double plotX, int plotY, int thisLineBottomY)
		{
			// The bar is centered on plotX: with a 6 pixel pen it spans plotX - 3 to plotX + 3.
			double halfWidth = drawPen.Width / 2.0;
			PlotRectangleExact region = new PlotRectangleExact
			{
				X = plotX - halfWidth,
				Width = drawPen.Width
			};
			double bottom;
			double top;
			if (thisLineBottomY > linesZeroPoint)
			{
				if (plotY < linesZeroPoint)
				{
					bottom = thisLineBottomY;
					top = plotY;
				}
				else
				{
					bottom = thisLineBottomY;
					top = linesZeroPoint;
				}
			}
			else
			{
				if (plotY == linesZeroPoint)
				{
					bottom = linesZeroPoint;
					top = plotY - 1;
				}
				else
				{
					bottom = linesZeroPoint;
					top = plotY;
				}
			}
			region.Y = top;
			region.Height = bottom - top;
			LineDraw.Render.DrawRectangleExact(drawPen.Brush, null, region);
		}

		/// <summary>
		/// Plot a sequence of vertical lines where the location of the lines are determined by Position,
		/// while the height of the vertical line is given by its value 
		/// Scale Log and Real Scale can be used
		/// </summary>
		/// <param name="flagger">Handles some  unknowns, messages not yet converted to a string here</param>
		/// <param name="bigO">Reusable instance to avoid allocating one for each use</param>
		/// <param name="first">Starting point to plot</param>
		/// <param name="hasNegativeLines">Driven by external data extremes? or negative centroids?</param>
		/// <param name="labelPeaks">Post the label that may be used next</param>
		/// <param name="zeroPointAtZero">Adjust scats down one, even if negative</param>
		/// <param name="linesZeroPoint">Usually RectangleRegion.Bottom, when HasNegativeLinesOrValues == true.</param>
		/// <param name="drawPen">Pen used to draw the data representation</param>
		/// <param name="textLabelMarkers">just made one to pass in rather than create dynamically</param>
		/// <param name="labelIndex">Our current position in the LabelTable</param>
		/// <param name="labelTable">The set of labels added so far(pass in and return)</param>
		/// <returns>Returns the number of labels in the label table, pass it back in next round</returns>
		public int PlotAllLines(IPeakFlagger flagger, PlotSize bigO, int first, bool hasNegativeLines, 
			bool labelPeaks, bool zeroPointAtZero, int linesZeroPoint, PlotPen drawPen, TextLabel textLabelMarkers, int labelIndex,
			ApexLabelCandidate[] labelTable)
		{
			for (int peakIndex = first; peakIndex < EndPeakIndex; ++peakIndex)
			{
				double positionAtIndex = Data.X(peakIndex);
				if (positionAtIndex > EndRange)
				{
					break;
				}
				double intensityAtIndex = Data.Y(peakIndex);
				// Make sure there's actually something there to display.  normally, this test is always true,
				// and the outer loop usually goes on to complete.
				if (intensityAtIndex != 0)
				{
					int indexOfTallest = peakIndex;
					int indexOfLowest = peakIndex;
					//draw all peak and valley line for all points that fall between
					//the current pixel and the next pixel
					//data points so they all use the same pixel
					//note that all peaks are already PeakCentered
					if (UseAmplifier)
					{
                        intensityAtIndex *= Amplifier.Factor(positionAtIndex);
					}
					double smallestIntensity = intensityAtIndex;
					int firstXFromLeft = (int)((positionAtIndex - StartRange) * DataToPixel + 0.0);
					peakIndex = FindPeaksAtSamePixel(peakIndex, ref intensityAtIndex, ref smallestIntensity, ref indexOfTallest, ref indexOfLowest, firstXFromLeft);

					//translate the intensity (scaled as the real world value) 
					//into pixels
					int plotX = firstXFromLeft + RectangleRegion.Left;
					int plotY;
					int thisLineBottomY;
					if (zeroPointAtZero)
					{
						//always move to zero for gc/ms data and positive numbers for other data
						plotY = (int)(intensityAtIndex * IntensityToPixel) + linesZeroPoint;
						thisLineBottomY = linesZeroPoint;
					}
					else
					{
						plotY = (int)((intensityAtIndex - StartIntensity) * IntensityToPixel) + RectangleRegion.Bottom;
						thisLineBottomY = linesZeroPoint;
					}
					bool zeroPointIncluded = smallestIntensity < 0;
					if (zeroPointIncluded)
					{
						// The line bottom follows the most negative merged value, so one stroke
						// covers both the valley and the peak.
						thisLineBottomY = (int)((smallestIntensity - StartIntensity) * IntensityToPixel) + RectangleRegion.Bottom;
					}
					// Tall values are clipped to the top. Positive values below the region are
					// skipped; they cannot be clipped, or a stub would appear.
					if (plotY < RectangleRegion.Top)
					{
						plotY = RectangleRegion.Top;
					}
					if (zeroPointIncluded)
					{
						if (plotY > RectangleRegion.Bottom)
						{
							plotY = RectangleRegion.Bottom;
						}
					}
					else
					{
						if (plotY > RectangleRegion.Bottom)
						{
							continue;
						}
					}
					if (thisLineBottomY > RectangleRegion.Bottom)
					{
						thisLineBottomY = RectangleRegion.Bottom;
					}
					if (zeroPointIncluded)
					{
						LineDraw.Collision.TraceHeight(plotX, thisLineBottomY, true);
					}
					LineDraw.Collision.TraceHeight(plotX, plotY);

					// The flagger writes marker characters here and advances writeIndex; a nonzero
					// writeIndex afterwards means markers were added, and the text is
					// null-terminated before use.
					char[] attributeTable = new char[50];
					int writeIndex = 0;
					drawPen = flagger.GetDrawPen(drawPen, attributeTable, ref writeIndex, indexOfTallest, false);
					if (PeakPen.IsInitialized)
					{
						drawPen = PeakPen.GetPen(indexOfTallest);
					}
					DrawOneLine(drawPen, (zeroPointAtZero || zeroPointIncluded), linesZeroPoint, plotX, plotY,
						thisLineBottomY);
					// Resets the pen so a flagged or peak pen does not carry over to the next
					// point.
					drawPen = flagger.RegularPen;

					if (writeIndex != 0)
					{
						attributeTable[writeIndex] = '\0';
						char[][] attributeTables = { attributeTable };
						textLabelMarkers.Add(attributeTables, 1, plotX, plotY - 1, intensityAtIndex);
						// Raising plotY by 1.5 text heights keeps the peak label candidate clear
						// of the marker text just posted.
						plotY -= (int)(bigO.Height * 1.5);
					}
					if (labelPeaks && labelIndex < labelTable.Length)
					{
						bool addMaxToLabelList = intensityAtIndex >= MinimumLabelIntensity;
						bool addMinToLabel = zeroPointIncluded && Math.Abs(smallestIntensity) >= MinimumLabelIntensity;
						if (addMaxToLabelList || addMinToLabel)
						{
							bool addPeakMarker = addMaxToLabelList;
							if (zeroPointIncluded)
							{
								// A valley candidate is added only when the bottom was not clipped
								// to the zero line; then the peak gets a candidate only if it is
								// above zero.
								if (thisLineBottomY != linesZeroPoint)
								{
									labelIndex = AddToLabelCandidateList(smallestIntensity, thisLineBottomY,
										plotX, indexOfLowest, labelIndex, labelTable);
									addPeakMarker = addMaxToLabelList && intensityAtIndex > 0;
								}
							}
							// The valley may have filled the last slot, so capacity is checked
							// again.
							if (labelIndex < labelTable.Length && addPeakMarker)
							{
								labelIndex = AddToLabelCandidateList(intensityAtIndex, plotY, plotX, indexOfTallest,
									labelIndex, labelTable);
							}
						}
					}
				}
			}
			LineDraw.FlushLine();
			return labelIndex;
		}

		public void PlotAllBars(int first, int linesZeroPoint, PlotPen drawPen, PlotSize bigO,
			bool labelBarsWithCount, LabelLocation labelLocation, PlotRectangle labelRectangleRegion,
			float barCenterSpacing, double barSetSpace, int trace, int totalTraces)
		{
            List<BarLabel> labelsAbove = new List<BarLabel>();
			List<BarLabel> labelsInside = new List<BarLabel>();
			int peakIndex;
			double barWidth = drawPen.Width;
			double halfWidth = barWidth / 2;
			bool okToSpread = barCenterSpacing > 1;
			IPlotRender render = LineDraw.Render;
			bool labelIsAbove = labelLocation == LabelLocation.Above;
			double desiredLabelWidth = labelIsAbove ? barCenterSpacing : barWidth;
            int peakLabelTopOffset = (int)(bigO.Height * 1.2);
			for (peakIndex = first; peakIndex < EndPeakIndex; ++peakIndex)
			{
				double positionAtIndex = Data.X(peakIndex);
				if (positionAtIndex > EndRange)
				{
					break;
				}
				double intensityAtIndex = Data.Y(peakIndex);
				// Make sure there's actually something there to display.  normally, this test is always true,
				// and the outer loop usually goes on to complete.
				if (intensityAtIndex != 0)
				{
					int indexOfTallest = peakIndex;
					int indexOfLowest = peakIndex;
					if (UseAmplifier)
					{
						intensityAtIndex *= Amplifier.Factor(positionAtIndex);
					}
					double smallestIntensity = intensityAtIndex;
					int firstXFromLeft = (int)((positionAtIndex - StartRange) * DataToPixel);
					int newIndex = FindPeaksAtSamePixel(peakIndex, ref intensityAtIndex, ref smallestIntensity, ref indexOfTallest, ref indexOfLowest, firstXFromLeft);

					int plotX = firstXFromLeft + RectangleRegion.Left;
					int plotY = (int)(intensityAtIndex * IntensityToPixel) + linesZeroPoint;

					double labelX;
					if (okToSpread)
					{
						labelX = (positionAtIndex - StartRange) * DataToPixel + RectangleRegion.Left;
						if (totalTraces > 1)
						{
							// Offsets each trace's bar within the set, centered on the data
							// position. Example: 3 traces, spacing 30: traces 0,1,2 move by -10,
							// 0, +10.
							labelX += (trace - ((totalTraces - 1) / 2.0)) * barSetSpace / totalTraces;
						}
					}
					else
					{
						labelX = plotX;
					}

					bool checkLabel;
					// When several points merged into one pixel the bar shows the tallest of them,
					// so a single count would be misleading; merged bars are never labelled.
					if (newIndex != peakIndex)
					{
						peakIndex = newIndex;
						checkLabel = false;
					}
					else
					{
						checkLabel = labelBarsWithCount;
					}
					int lowestY = linesZeroPoint;
					bool zeroPointIncluded = smallestIntensity < 0;
					if (zeroPointIncluded)
					{
						lowestY = (int)((smallestIntensity - StartIntensity) * IntensityToPixel) + RectangleRegion.Bottom;
					}
					if (plotY < RectangleRegion.Top)
					{
						plotY = RectangleRegion.Top;
					}
					if (zeroPointIncluded)
					{
						if (plotY > RectangleRegion.Bottom)
						{
							plotY = RectangleRegion.Bottom;
						}
					}
					else
					{
						if (plotY > RectangleRegion.Bottom)
						{
							continue;
						}
					}
					if (lowestY > RectangleRegion.Bottom)
					{
						lowestY = RectangleRegion.Bottom;
					}

					// Bars whose half width would cross the left or right edge are skipped, not
					// clipped.
					if (plotX - RectangleRegion.Left <= halfWidth)
					{
						continue;
					}
					if (RectangleRegion.Right - plotX <= halfWidth)
					{
						continue;
					}
					if (zeroPointIncluded)
					{
						LineDraw.Collision.TraceHeight(plotX, lowestY, true);
					}
					LineDraw.Collision.TraceHeight((int)(labelX - halfWidth), (int)(labelX + halfWidth), plotY);
					if (okToSpread)
					{
						DrawBar(drawPen, linesZeroPoint, labelX, plotY, lowestY);
					}
					else
					{
						DrawOneLine2(drawPen, linesZeroPoint, labelX, plotY, lowestY);
					}

					if (checkLabel && intensityAtIndex > 0)
					{
						// The count label rounds the plotted intensity to the nearest whole
						// number, e.g. 41.6 shows as 42.
						int count = (int)(intensityAtIndex + 0.5);
						int offset;
						int okStage;
						PlotSize labelSize = EnhancedStringDisplay.MeasureStringExact(render, count.ToString(), DrawFont);
						// The label must be at least 3 pixels narrower than the bar (or the bar
						// spacing when placed above) to count as fitting. Example: a 14 pixel bar
						// accepts a label up to 10 pixels wide.
						bool okStage1 = labelSize.Width < desiredLabelWidth - 3;
						// True when the bar is shorter than 1.2 text heights, too short to hold a
						// label inside its top.
						bool okStage2 = linesZeroPoint - plotY <= bigO.Height * 1.2;
						// A label goes inside the bar only when inside placement is wanted, the
						// bar is tall enough and the text fits its width; every other case falls
						// back to above-bar placement.
						if (!labelIsAbove && !okStage2 && okStage1)
						{
							offset = 0;
							okStage = 0;
						}
						else
						{
							offset = peakLabelTopOffset;
							okStage = 1;
						}
						// Above-bar labels are kept even when wider than the bar, since
						// RenderBarLabelsAbove resolves overlaps and edges itself.
						if (okStage1 || okStage == 1)
						{
							BarLabel barLabel = new BarLabel { Count = count, PeakCenter = labelX, 
								PeakTop = plotY - offset, Size = labelSize };
							if (okStage == 1)
							{
								labelsInside.Add(barLabel);
							}
							else
							{
								labelsAbove.Add(barLabel);
							}
						}
					}
				}
			}
			LineDraw.FlushLine();
			if (labelLocation != LabelLocation.StrictlyWithinBarTop)
			{
				RenderBarLabelsAbove(labelsInside, (int)(bigO.Height / 10.0 + 0.5), labelRectangleRegion);
			}
			// Labels in labelsAbove were given offset 0, so they sit inside the bar top in
			// BarValueInBarBrush; they are drawn without clash testing because each fits within
			// its own bar width.
			RenderBarLabels(labelsAbove, (int)(bigO.Height / 10.0 + 0.5), labelRectangleRegion);
		}

	}
	#endregion
	#endregion
}
