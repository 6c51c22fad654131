/*
 * Splits the vertical span between TraceAreaTopY and the X axis among traces, either stacked one
 * under another or overlaid with an elevation offset. The caller sets TraceAreaTopY, the spacing
 * above and below each trace and the overlay and grouping flags, then calls FitVertical.
 * FitVertical repeats the arrangement, shrinking spacing and, as a last step, hiding the X axis,
 * until the plot height reaches half a character. Results are left in the height and offset
 * properties.
 */
using System;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    internal class TraceVerticalArrangement
    {
        public int TraceHeightInPixels { get; set; }
        public double OffsetBetweenTraces { get; set; }
        public int TraceOffsetHeight { get; set; }
        public double StaggerPerTrace { get; set; }
        public int TotalStagger { get; set; }
        public int TracePlotHeight { get; set; }
        public bool AreTracesOverlaid { get; set; }
        public int PixelSpaceAbove { get; set; }
        public int PixelSpaceBelow { get; set; }
        public int TraceAreaBottomY { get; set; }
        public int TraceAreaTopY { get; set; }
        public bool TracesAreGrouped { get; set; }

        public bool FitVertical(Size singleCharacterSize, 
            ref bool isXAxisEnabled, 
            ref int xaxisYValue, 
            bool tracesMustJoin, 
            int traceCount, 
            int bottomOfGraph, 
            double elevation)
        {
            bool spacingShortened = false;
            bool traceAreaTooShort = false;
            int traceAreaPlotHeight = 0;
            int totalTracePixels = TraceAreaBottomY - TraceAreaTopY + 1;

            // The first pass arranges with the given spacing, and each later pass gives up one
            // more thing. Space above shrinks to half a character, then to zero. Next, space below
            // goes and the axis is hidden, with its Y moved to half a character above the graph
            // bottom. After that the area is marked too short.
            do
            {
                if (spacingShortened && traceAreaPlotHeight < singleCharacterSize.Height / 2 && PixelSpaceAbove > singleCharacterSize.Height / 2)
                {
                    spacingShortened = false;
                    PixelSpaceAbove = singleCharacterSize.Height / 2;
                }

                if (spacingShortened && traceAreaPlotHeight < singleCharacterSize.Height / 2 && PixelSpaceAbove != 0)
                {
                    spacingShortened = false;
                    PixelSpaceAbove = 0;
                }

                if (spacingShortened && traceAreaPlotHeight < singleCharacterSize.Height && PixelSpaceBelow != 0)
                {
                    PixelSpaceBelow = 0;
                }

                if (spacingShortened && traceAreaPlotHeight < singleCharacterSize.Height / 2)
                {
                    if (isXAxisEnabled)
                    {
                        isXAxisEnabled = false;
                        xaxisYValue = bottomOfGraph - singleCharacterSize.Height / 2;
                    }
                    else
                    {
                        traceAreaTooShort = true;
                    }
                }

                // Recomputed on each pass so that a moved axis enlarges the area.
                TraceAreaBottomY = xaxisYValue - 1;
                totalTracePixels = TraceAreaBottomY - TraceAreaTopY + 1;
                
                if (AreTracesOverlaid) 
                {
                    CalulateArrangementOfOverlaidPlots(totalTracePixels, traceCount, elevation);
                }
                else
                {
                    CalculateArrangementOfNonOverlaidPlots(totalTracePixels, tracesMustJoin, traceCount);
                }
                spacingShortened = true;

                // Joined traces and grouped overlays are measured over the whole area less one set
                // of spacing; otherwise the height of a single trace is tested.
                if (tracesMustJoin || (TracesAreGrouped && AreTracesOverlaid))
                {
                    traceAreaPlotHeight = totalTracePixels - PixelSpaceAbove - PixelSpaceBelow;
                }
                else
                {
                    traceAreaPlotHeight = TracePlotHeight;
                }
            } while ((traceAreaPlotHeight < singleCharacterSize.Height / 2) && !traceAreaTooShort);

            // Success depends only on TracePlotHeight not being negative, not on reaching half a
            // character.
            return TracePlotHeight >= 0;
        }

        /// <summary>
        /// Example with 300 pixels, 3 traces, 10 above and 20 below. Joined traces share 270, so
        /// each gets 90, and the last starts 180 below the first. Separate traces each get 100
        /// pixels including their own spacing, leaving 70 to plot, with an offset of 200.
        /// </summary>
        private void CalculateArrangementOfNonOverlaidPlots(int totalTracePixels, bool tracesMustJoin, int traceCount)
        {
            if (tracesMustJoin)
            {
                OffsetBetweenTraces = (double) (totalTracePixels - PixelSpaceAbove - PixelSpaceBelow) / traceCount;
                TraceHeightInPixels = (int) OffsetBetweenTraces;
                TracePlotHeight = TraceHeightInPixels;
            }
            else
            {
                OffsetBetweenTraces = (double) totalTracePixels / traceCount;
                TraceHeightInPixels = (int) OffsetBetweenTraces;
                TracePlotHeight = TraceHeightInPixels - PixelSpaceAbove - PixelSpaceBelow;
            }
            TraceOffsetHeight = (int)(OffsetBetweenTraces * (traceCount - 1));
        }

        /// <summary>
        /// Overlaid traces share one plot height, and the stagger takes part of the area. If the
        /// sine of the elevation is 0.5, 300 pixels give a 150 offset and a 150 plot height, and 4
        /// traces sit 50 pixels apart. A single trace has no stagger.
        /// </summary>
        private void CalulateArrangementOfOverlaidPlots(int totalTracePixels, int traceCount, double elevation)
        {
            int traceHeights = totalTracePixels - PixelSpaceAbove - PixelSpaceBelow;
            if (traceCount > 1)
            {
                TraceOffsetHeight = (int) (traceHeights * Math.Sin(elevation * Constants.DegreesToRadians));
                TracePlotHeight = traceHeights - TraceOffsetHeight;
                OffsetBetweenTraces = (double) TraceOffsetHeight / (traceCount - 1);
            }
            else
            {
                TracePlotHeight = traceHeights;
                OffsetBetweenTraces = 0d;
            }
            // The trace height includes the spacing above and below.
            TraceHeightInPixels = TracePlotHeight + PixelSpaceAbove + PixelSpaceBelow;
        }
    }
}
