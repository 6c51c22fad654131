namespace BrimerelFisher.CommonCore.PlotCore;

/// <summary>
/// Works out the vertical pixel layout of several traces, either stacked or overlaid with a
/// per-trace offset.
/// </summary>
internal class TraceVerticalArrangement
{
    public int TraceHeightInPixels { get; set; }

    public double OffsetBetweenTraces { get; set; } = 0.0;

    public int TraceOffsetHeight { get; set; }

    public double StaggerPerTrace { get; set; } = 0.0;

    public int TotalStagger { get; set; }

    public int TracePlotHeight { get; set; }

    public bool AreTracesOverlaid { get; set; }

    public int PixelSpaceAbove { get; set; }

    public int PixelSpaceBelow { get; set; }

    public int TraceAreaBottomY { get; set; }

    public int TraceAreaTopY { get; set; }

    public bool TracesAreGrouped { get; set; }

    /// <summary>
    /// Lays out the traces, then shrinks the label margins and moves or hides the X axis until each
    /// trace is at least half a character tall. Returns false if the final trace height is
    /// negative. isXAxisEnabled and xaxisYValue may be changed for the caller.
    /// </summary>
    public bool FitVertical(PlotSize singleCharacterSize, ref bool isXAxisEnabled, ref int xaxisYValue, bool tracesMustJoin, int traceCount, int bottomOfGraph, double elevation)
    {
        var retryFit = false;
        var hideXAxis = false;
        var tracePlotHeight = 0;
        // TraceAreaBottomY can equal TraceAreaTopY, in this case we should observe safeguards.
        var totalTracePixels = TraceAreaBottomY - TraceAreaTopY + 1;

        // Each pass only gives up space: the top margin goes to half a character and then to zero,
        // the bottom margin goes to zero, the axis moves and then is hidden. So the loop ends at
        // the latest after the axis is hidden.
        while (true)
        {
            // If anything can't fit, then we need to make sure the full height of the height doesn't exceed the height potentially of the text
            // even if it means we have to make a little bit awkward box. Also, we need to make sure the box doesn't exceed the total graph area.
            if (retryFit && ((tracePlotHeight < (singleCharacterSize.Height / 2.0)) && (PixelSpaceAbove > (singleCharacterSize.Height / 2.0))))
            {
                retryFit = false;
                PixelSpaceAbove = (int)(singleCharacterSize.Height / 2.0);
            }

            if (retryFit && ((tracePlotHeight < (singleCharacterSize.Height / 2.0)) && (PixelSpaceAbove != 0)))
            {
                retryFit = false;
                PixelSpaceAbove = 0;
            }

            if (retryFit && (tracePlotHeight < singleCharacterSize.Height) && (PixelSpaceBelow != 0))
            {
                PixelSpaceBelow = 0;
            }

            // We're going to try and scoot the axis labels off the point
            if (retryFit && (tracePlotHeight < (singleCharacterSize.Height / 2.0)))
            {
                if (isXAxisEnabled)
                {
                    isXAxisEnabled = false;
                    xaxisYValue = (int)(bottomOfGraph - (singleCharacterSize.Height / 2.0));
                }
                else
                {
                    hideXAxis = true;
                }
            }

            // Start with the new x axis height when we retry.
            // This xaxisYValue includes the tick marks inside, but not space for axis labels, if any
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


            retryFit = true;

            // Joined or grouped-overlaid traces share one plot area, so their height is the whole
            // area minus the margins, not one trace's height.
            if (tracesMustJoin || (TracesAreGrouped && AreTracesOverlaid))
            {
                tracePlotHeight = totalTracePixels - PixelSpaceAbove - PixelSpaceBelow;
            }
            else
            {
                tracePlotHeight = TracePlotHeight;
            }

            if ((tracePlotHeight >= (singleCharacterSize.Height / 2.0)) || hideXAxis)
            {
                break;
            }
        }

        return TracePlotHeight >= 0;
    }

    private void CalculateArrangementOfNonOverlaidPlots(int totalTracePixels, bool tracesMustJoin, int traceCount)
    {
        // If the traces must join, the TracePlotHeight corresponds to the nominal trace height.
        if (tracesMustJoin)
        {
            // Joined traces split the space left after the margins, so the margins appear once,
            // not once per trace.
            OffsetBetweenTraces = (totalTracePixels - PixelSpaceAbove - PixelSpaceBelow) / (double)traceCount;
            TraceHeightInPixels = (int)OffsetBetweenTraces;
            TracePlotHeight = TraceHeightInPixels;
        }
        else
        {
            // Each trace gets an equal slot, and each slot includes its own margins.
            OffsetBetweenTraces = totalTracePixels / (double)traceCount;
            TraceHeightInPixels = (int)OffsetBetweenTraces;
            // Ensure tracePlotHeight and PixelSpaceAbove total less than spacing between traces
            TracePlotHeight = TraceHeightInPixels - PixelSpaceAbove - PixelSpaceBelow;
        }

        // Distance from the first trace to the last trace, truncated to whole pixels.
        TraceOffsetHeight = (int)(OffsetBetweenTraces * (traceCount - 1));
    }

    /// <summary>
    /// Overlaid traces climb at the elevation angle. For example, 200 free pixels at 30 degrees
    /// gives a 100-pixel total offset and a 100-pixel plot height; with 5 traces that is 25 pixels
    /// per step.
    /// </summary>
    private void CalulateArrangementOfOverlaidPlots(int totalTracePixels, int traceCount, double elevation)
    {
        var spaceFreeToDraw = totalTracePixels - PixelSpaceAbove - PixelSpaceBelow;

        if (traceCount > 1)
        {
            // Elevation tells us the elevation angle between two consecutive traces, so if (length of the
            // major axis) * cos (elevation angle) is the horizontal length, available its offset will be
            // length * sin(elevation angle).
            TraceOffsetHeight = (int)(spaceFreeToDraw * Math.Sin(elevation * (Math.PI / 180.0)));
            TracePlotHeight = spaceFreeToDraw - TraceOffsetHeight;
            OffsetBetweenTraces = (double)TraceOffsetHeight / (traceCount - 1);
        }
        else
        {
            TracePlotHeight = spaceFreeToDraw;
            OffsetBetweenTraces = 0;
        }

        TraceHeightInPixels = TracePlotHeight + PixelSpaceAbove + PixelSpaceBelow;
    }
}
