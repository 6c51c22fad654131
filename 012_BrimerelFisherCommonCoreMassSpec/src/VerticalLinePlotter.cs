/*
 * Draws a spectrum as vertical lines within the plotting rectangle, one line per pixel column.
 * PlotAllLines walks the data points from a start index. For each non-zero point it folds in every
 * following point that lands in the same pixel column, using one of two scanners:
 * FindPeaksAtSamePixel tracks both the tallest and the lowest intensity when negative values can
 * occur, and FindPeaksAtSamePixelPositive tracks only the tallest. The tallest point then supplies
 * the pen, flag text and label candidate, and DrawOneLine draws between the zero line, the apex
 * and any negative bottom. The constructor assigns only the graphics, data, pen source and
 * collision tracker, so the range, scale and index properties must be set before drawing; until
 * then they hold their zero defaults.
 */
using System;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    internal class VerticalLinePlotter : DrawnRectangle
    {
        public VerticalLinePlotter(IXYData xYData, Graphics graphics, IPeakPen colorForPeak, Collision collision)
        {
            Graphics = graphics;
            Data = xYData;
            PeakPen = colorForPeak;
            Collision = collision;
        }

        public Amplify Amplifier { get; set; }

        public bool UseAmplifier { get; set; }

        /// <summary>
        /// First data position shown; a point's column is (X - StartRange) * DataToPixel, truncated
        /// to int.
        /// </summary>
        public double StartRange { get; set; }

        public double EndRange { get; set; }

        /// <summary>
        /// Pixel scale for intensity, applied as (intensity - StartIntensity) * IntensityToPixel +
        /// RectangleRegion.Bottom.
        /// </summary>
        public double IntensityToPixel { get; set; }

        public double StartIntensity { get; set; }

        public double DataToPixel { get; set; }

        public Graphics Graphics { get; set; }

        public IPeakPen PeakPen { get; set; }

        public IXYData Data { get; set; }

        /// <summary>
        /// Exclusive upper bound on data indexes; the scanners stop one point before it so that
        /// index + 1 stays in range.
        /// </summary>
        public int EndPeakIndex { get; set; }

        public double MinimumLabelIntensity { get; set; }

        /// <summary>
        /// May be null, since it is only called through the null-conditional operator.
        /// </summary>
        public Collision Collision { get; set; }

        /// <summary>
        /// Returns labelIndex advanced by the number of label candidates written, so the caller
        /// knows how many labelTable entries are filled.
        /// </summary>
        public int PlotAllLines(IPeakFlagger flagger, SizeF bigO, int first, bool hasNegativeLines, bool labelPeaks, int linesZeroPoint, Pen drawPen, TextLabel textLabelMarkers, int labelIndex, ApexLabelCandidate[] labelTable)
        {
            int i;
            // Read once, so either every line in this call takes its pen from PeakPen or none
            // does.
            bool usingPenArray = PeakPen.IsInitialized;
            // The loop ends at the first point past EndRange, so later points are never visited.
            for (i = first; i < EndPeakIndex && Data.X(i) <= EndRange; i++)
            {
                double largestIntensity = Data.Y(i);
                // Zero points start no group and draw nothing; a zero that follows a drawn point
                // is absorbed into that point's column instead.
                if (largestIntensity != 0.0)
                {
                    double smallestIntensity = largestIntensity;
                    double largestAxisPosition = Data.X(i);
                    int indexOfTallest = i;
                    if (UseAmplifier && Amplifier != null)
                    {
                        // Both extremes start from the amplified value, matching the amplified
                        // intensities the scanners compare against.
                        largestIntensity *= Amplifier.Factor(largestAxisPosition);
                        smallestIntensity = largestIntensity;
                    }
                    int positionFromLeft = (int)((largestAxisPosition - StartRange) * DataToPixel);
                    int horizontalDrawLinePixelYPosition = linesZeroPoint;
                    if (hasNegativeLines)
                    {
                        // On return, i is the last point absorbed into this column, and the loop's
                        // i++ moves on to the next column's first point.
                        FindPeaksAtSamePixel(ref i, ref largestIntensity, ref smallestIntensity, ref indexOfTallest, positionFromLeft);
                        if (smallestIntensity < 0)
                        {
                            // Only a negative minimum moves the line's bottom below the zero line.
                            horizontalDrawLinePixelYPosition = (int)((smallestIntensity - StartIntensity) * IntensityToPixel) + RectangleRegion.Bottom;
                        }
                    }
                    else
                    {
                        i = FindPeaksAtSamePixelPositive(i, ref largestIntensity, ref indexOfTallest, positionFromLeft);
                    }
                    int X = positionFromLeft + RectangleRegion.Left;
                    int Y = (int)((largestIntensity - StartIntensity) * IntensityToPixel) + RectangleRegion.Bottom;
                    // Apexes above the rectangle are clipped to its top edge; apexes whose Y lies
                    // below Bottom are not drawn at all.
                    if (Y < RectangleRegion.Top)
                    {
                        Y = RectangleRegion.Top;
                    }
                    if (Y <= RectangleRegion.Bottom)
                    {
                        if (horizontalDrawLinePixelYPosition > RectangleRegion.Bottom)
                        {
                            horizontalDrawLinePixelYPosition = RectangleRegion.Bottom;
                        }
                        Collision?.TraceHeight(X, Y);
                        // GetDrawPen may write flag text into this buffer and set its length; the
                        // terminator written later needs that length to stay below 50.
                        char[] flagName = new char[50];
                        int flagNameLength = 0;
                        drawPen = flagger.GetDrawPen(drawPen, flagName, ref flagNameLength, indexOfTallest, false);
                        if (usingPenArray)
                        {
                            // The per-index pen replaces the flagger's pen, but the flagger is
                            // still called so that flag text is still produced.
                            drawPen = PeakPen.GetPen(indexOfTallest);
                        }
                        DrawOneLine(drawPen, linesZeroPoint, X, Y, horizontalDrawLinePixelYPosition);
                        if (usingPenArray && drawPen != null)
                        {
                            PeakPen.FreePen(drawPen);
                        }
                        // Resets the pen so the next GetDrawPen call starts from the regular pen
                        // rather than the previous line's pen.
                        drawPen = flagger.RegularPen;
                        if (flagNameLength != 0)
                        {
                            flagName[flagNameLength] = '\0';
                            var labels = new[] { flagName };
                            textLabelMarkers.Add(labels, 1, X, Y - 1, largestIntensity);
                            // Lifts Y by one and a half text heights, so a label candidate for
                            // this peak sits above the flag text.
                            Y -= (int)(bigO.Height * 1.5);
                        }
                        if (labelPeaks)
                        {
                            if (labelTable != null)
                            {
                                if (largestIntensity >= MinimumLabelIntensity)
                                {
                                    // When the table is full, further peaks are skipped without
                                    // error.
                                    if (labelIndex < labelTable.Length)
                                    {
                                        labelIndex = AddToLabelCandidateList(largestIntensity, Y, X, indexOfTallest, labelIndex, labelTable);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return labelIndex;
        }

        /// <summary>
        /// Position records the data X of the tallest point in the column, while X and Y are pixel
        /// coordinates, with Y one pixel above the apex or the flag text.
        /// </summary>
        private int AddToLabelCandidateList(double largestIntensity, int plotY, int plotX, int indexOfTallest, int labelIndex, ApexLabelCandidate[] labelTable)
        {
            labelTable[labelIndex].Priority = largestIntensity;
            labelTable[labelIndex].Position = Data.X(indexOfTallest);
            labelTable[labelIndex].X = plotX;
            labelTable[labelIndex].Y = plotY - 1;
            labelIndex++;
            return labelIndex;
        }

        /// <summary>
        /// Leaves peakIndex on the last point that shares column firstXFromLeft with the starting
        /// point, and widens largestIntensity, indexOfTallest and smallestIntensity over those
        /// points.
        /// </summary>
        private void FindPeaksAtSamePixel(ref int peakIndex, ref double largestIntensity, ref double smallestIntensity, ref int indexOfTallest, int firstXFromLeft) {
            Func<int, double> positionAtIndex = Data.X;
            Func<int, double> intensityAtIndex;           
            if (UseAmplifier && Amplifier != null)
            {
                Func<double, double> amplify = Amplifier.Factor;
                // Amplifies with each point's own position, the same way PlotAllLines amplified
                // the first point.
                intensityAtIndex = (index) => Data.Y(index) * amplify(positionAtIndex(index));
            }
            else
            {
                intensityAtIndex = Data.Y;
            }
            int lastGoodPointIndex = EndPeakIndex - 1;
            // The data position where the next column begins, capped at EndRange. For example,
            // with StartRange 100 and DataToPixel 2, column 10 gives cutoffX = 11 / 2 + 100 =
            // 105.5.
            double cutoffX = Math.Min(((firstXFromLeft + 1) / DataToPixel) + StartRange, EndRange);
            while (peakIndex < lastGoodPointIndex)
            {
                double leftAxisPos = positionAtIndex(peakIndex + 1);
                double rightAxisPos = leftAxisPos;
                // Points before cutoffX are absorbed without further checks. At or beyond it, a
                // point is still absorbed if it truncates to the same column and is not past
                // EndRange. In the example, 105.3 is absorbed and 105.5 maps to column 11 and
                // stops the scan.
                if(leftAxisPos >= cutoffX && ((int)((rightAxisPos - StartRange) * DataToPixel) != firstXFromLeft || rightAxisPos > EndRange)){
                    break;
                }
                double lineIntensity = intensityAtIndex(++peakIndex);
                if (lineIntensity > largestIntensity)
                {
                    largestIntensity = lineIntensity;
                    indexOfTallest = peakIndex;
                }
                if (lineIntensity < smallestIntensity)
                {
                    smallestIntensity = lineIntensity;
                }
            }
        }

        /// <summary>
        /// Does the same grouping as FindPeaksAtSamePixel, but without the minimum, and returns the
        /// last absorbed index. largestIntensity is updated only on exit, from a local copy.
        /// </summary>
        private int FindPeaksAtSamePixelPositive(int peakIndex, ref double largestIntensity, ref int indexOfTallest, int firstXFromLeft)
        {
            Func<int, double> positionAtIndex = Data.X;
            Func<int, double> intensityAtIndex;
            double largestIntensityHere = largestIntensity;
            if (UseAmplifier && Amplifier != null)
            {
                Func<double, double> amplify = Amplifier.Factor;
                intensityAtIndex = (index) => Data.Y(index) * amplify(positionAtIndex(index));
            }
            else
            {
                intensityAtIndex = Data.Y;
            }
            int totalPoints = EndPeakIndex - 1;
            // The unrolled loop reads up to peakIndex + 3, and this limit keeps that at or below
            // totalPoints.
            int sweepLimitIndex = totalPoints - 2;
            double cutoffX = Math.Min(((firstXFromLeft + 1) / DataToPixel) + StartRange, EndRange);
            double pointPosition;
            while (peakIndex < sweepLimitIndex)
            {
                pointPosition = positionAtIndex(peakIndex + 1);
                if (pointPosition >= cutoffX)
                {
                    if ((int)((pointPosition - StartRange) * DataToPixel) != firstXFromLeft || pointPosition > EndRange)
                    {
                        largestIntensity = largestIntensityHere;
                        // Each exit returns the index just before the point that failed the column
                        // test, so the caller's i++ lands on that point.
                        return peakIndex;
                    }
                }
                double lineIntensity;
                if ((lineIntensity = intensityAtIndex(peakIndex + 1)) > largestIntensityHere)
                {
                    largestIntensityHere = lineIntensity;
                    indexOfTallest = peakIndex + 1;
                }
                pointPosition = positionAtIndex(peakIndex + 2);
                if (pointPosition >= cutoffX)
                {
                    if ((int)((pointPosition - StartRange) * DataToPixel) != firstXFromLeft || pointPosition > EndRange)
                    {
                        largestIntensity = largestIntensityHere;
                        return peakIndex + 1;
                    }
                }
                if ((lineIntensity = intensityAtIndex(peakIndex + 2)) > largestIntensityHere)
                {
                    largestIntensityHere = lineIntensity;
                    indexOfTallest = peakIndex + 2;
                }
                pointPosition = positionAtIndex(peakIndex + 3);
                if (pointPosition >= cutoffX)
                {
                    if ((int)((pointPosition - StartRange) * DataToPixel) != firstXFromLeft || pointPosition > EndRange)
                    {
                        largestIntensity = largestIntensityHere;
                        return peakIndex + 2;
                    }
                }
                if ((lineIntensity = intensityAtIndex(peakIndex += 3)) > largestIntensityHere)
                {
                    largestIntensityHere = lineIntensity;
                    indexOfTallest = peakIndex;
                }
            }
            // Handles the one or two points the unrolled loop could not take three at a time,
            // using the same stop test.
            while (peakIndex < totalPoints)
            {
                double leftAxisPos = positionAtIndex(peakIndex + 1);
                double rightAxisPos = leftAxisPos;
                if (leftAxisPos >= cutoffX && ((int)((rightAxisPos - StartRange) * DataToPixel) != firstXFromLeft || rightAxisPos > EndRange))
                {
                    break;
                }
                if ((pointPosition = intensityAtIndex(++peakIndex)) > largestIntensityHere)
                {
                    largestIntensityHere = pointPosition;
                    indexOfTallest = peakIndex;
                }
            }
            largestIntensity = largestIntensityHere;
            return peakIndex;
        }

        /// <summary>
        /// Draw one line from linesZeroPoint to the pixel point, but be aware that y goes from bottom to top.
        /// </summary>
        private void DrawOneLine(Pen drawPen, int linesZeroPoint, int plotX, int plotY, int thisLineBottomY)
        {
            // A bottom below the zero line, in screen pixels, only happens when the column held a
            // negative value.
            if (thisLineBottomY > linesZeroPoint)
            {
                // If the apex is above the zero line, one line spans from the negative bottom to
                // the apex; otherwise the whole column is at or below zero and is drawn from the
                // zero line down.
                if (plotY < linesZeroPoint)
                {
                    Graphics.DrawLine(drawPen, plotX, thisLineBottomY, plotX, plotY);
                }
                else
                {
                    Graphics.DrawLine(drawPen, plotX, linesZeroPoint, plotX, thisLineBottomY);
                }
            }
            else if (plotY == linesZeroPoint)
            {
                // don't disappear the line if it's small and negative but this is all in pixels values and comparison values - so if they are equal in pixels, make the line at least 1 pixel high
                Graphics.DrawLine(drawPen, plotX, linesZeroPoint, plotX, plotY - 1);
            }
            else
            {
                // Ordinary case: the line runs from the zero line to the apex.
                Graphics.DrawLine(drawPen, plotX, linesZeroPoint, plotX, plotY);
            }
        }
    }
}
