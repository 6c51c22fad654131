/*
 * Renders a stack of traces as a pseudo-3D map, drawing from the back trace to the front so nearer
 * traces overlay farther ones. PlotAllTraces amplifies, scales and converts each trace into screen
 * points, then dispatches on Style to plain vertical lines, colour-scaled vertical lines, or
 * quadrilateral shading between each trace and the one drawn just before it. Two alternating
 * buffers in pointsList and amplified hold the current and previous trace, so shading depends on
 * the back-to-front order. The front trace can also get a filled edge down to its rectangle's
 * bottom.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BrimerelFisher.CommonCore.PlotCore.Interfaces;
using BrimerelFisher.CommonCore.PlotCore.Renderers;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Holds drawing settings that callers assign before calling PlotAllTraces; these properties
    /// are the only state kept between calls.
    /// </summary>
    internal class MapTraceRender
    {
        /// <summary>
        /// Render target; when it also implements ITileRender, PlotShades uses the incremental tile
        /// path instead of drawing each quadrilateral in full.
        /// </summary>
        public IPlotRender DrawOn { get; set; }

        public PlotPen DrawPen { get; set; }

        /// <summary>
        /// Fill brush for shading when the colour scale is not used; PlotShades replaces it with
        /// null when fill is false.
        /// </summary>
        public PlotBrush DrawBrush { get; set; }

        /// <summary>
        /// Every entry must be a FloatTrace or the cast in PlotAllTraces throws; index 0 is the
        /// front trace and the last index the back one.
        /// </summary>
        public List<TraceBase> Traces { get; set; }

        public MapDrawingStyle Style { get; set; }

        public ColorScaler ColorScaler { get; set; }

        /// <summary>
        /// Fill colour for the front-edge polygon, used only when FillEdges is true.
        /// </summary>
        public PlotColor EdgeColor { get; set; }

        /// <summary>
        /// Base colour for the short stubs drawn along the bottom in Separate style, shifted
        /// towards green by MoreGreen.
        /// </summary>
        public PlotColor LineColor { get; set; }

        public bool FillEdges { get; set; }

        /// <summary>
        /// Preconditions: pointsList and amplified each hold two buffers, rightSide has at least
        /// nTraces + 2 entries, and finalPoint indexes into each point buffer. scaledY is
        /// overwritten by every trace, so afterwards it holds only the front trace's values.
        /// </summary>
        public void PlotAllTraces(int pointsPlotted, int nTraces, int[] scaledX, bool compressXScale, PlotPoint[][] pointsList, float[][] amplified, int finalPoint,
            int[] compressAtX, float[] scaledY, PlotPoint[] rightSide)
        {
            for (int t = nTraces - 1; t >= 0; t--)                // always plot from the back so as to overlay each one
            {
                FloatTrace currentTrace = (FloatTrace)Traces[t];
                PlotRectangle currentRect = currentTrace.RectangleRegion;
                // Buffers alternate by trace parity: trace 4 writes buffer 0 while buffer 1 still
                // holds trace 5 from the previous iteration, which is how previousPoints and
                // amplified[other] refer to the neighbour behind.
                int buffer = t & 1;
                int other = 1 - buffer;
                PlotPoint[] currentPoints = pointsList[buffer];
                PlotPoint[] previousPoints = pointsList[other];
                // With X compression the amplification is given the compressAtX positions; either
                // way the result lands in amplified[buffer], which ScaleY and the drawing methods
                // then read.
                if (compressXScale)
                    currentTrace.AmplifyIntensity(amplified[buffer], compressAtX);
                else
                    currentTrace.AmplifyIntensity(amplified[buffer]);
                currentTrace.ScaleY(amplified[buffer], scaledY);
                currentTrace.MakePoints(scaledX, scaledY, currentPoints);
                rightSide[t] = currentPoints[finalPoint];               // note the right-most end of the trace - will eventually join the base line
                // Slots past the per-trace entries hold two base corners: nTraces gets the back
                // trace's right end at its rectangle bottom, nTraces + 1 the front trace's. With a
                // single trace only the t == 0 branch runs, so slot nTraces is not written.
                if (t == 0)
                {
                    rightSide[nTraces + 1].X = rightSide[t].X;          // ... by drawing a side to side line
                    rightSide[nTraces + 1].Y = currentRect.Bottom;
                }
                else if (t == nTraces - 1)
                {
                    rightSide[nTraces].X = rightSide[t].X;              // bottom left of fill shape is at position nTraces
                    rightSide[nTraces].Y = currentRect.Bottom;
                }
                // Styles not listed draw nothing. Wireframe passes a null brush with DrawPen,
                // HiddenLine fills with DrawBrush, and Shaded and ShadedLined fill by colour
                // scale.
                switch (Style)
                {
                    case MapDrawingStyle.Separate:
                        PlotPlainLines(currentPoints, amplified[buffer], currentRect.Bottom);
                        break;
                    case MapDrawingStyle.ColoredSeparate:
                        PlotColouredLines(currentPoints, amplified[buffer], t, currentRect.Bottom);
                        break;
                    case MapDrawingStyle.Wireframe:
                        PlotShadedLined(currentPoints, amplified, buffer, nTraces, other, currentRect, pointsPlotted, previousPoints, t, false, false);
                        break;
                    case MapDrawingStyle.HiddenLine:
                        PlotShadedLined(currentPoints, amplified, buffer, nTraces, other, currentRect, pointsPlotted, previousPoints, t, false, true);
                        break;
                    case MapDrawingStyle.Shaded:       // handled in same way as ShadedLined
                    case MapDrawingStyle.ShadedLined:  // handled in ShadedLined method call
                        PlotShadedLined(currentPoints, amplified, buffer, nTraces, other, currentRect, pointsPlotted, previousPoints, t, true, true);
                        break;
                }
            }
        }

        /// <summary>
        /// Draws a vertical line with DrawPen from each visible point down to bottom, plus a
        /// 0.6-pixel stub at the base in a greener LineColor.
        /// </summary>
        private void PlotPlainLines(PlotPoint[] currentPoints, float[] currentData, int bottom)
        {
            PlotBrush brush = new PlotSolidColorBrush(MoreGreen(LineColor));
            PlotPen BottomPen = new PlotPen(brush, DrawnRectangle.GetPenWidth(DrawOn));
            int maxPix = currentData.Length;
            bool[] isLineUsed = new bool[maxPix];                           //all false initially
            int validLineCount = 0;
            // A point counts only if it sits at least half a pixel above bottom: with bottom 100,
            // Y 99.4 gives 0.6 and is drawn, Y 99.6 gives 0.4 and is skipped. currentPoints must
            // have at least currentData.Length entries.
            for (int x = 0; x < maxPix; x++)                                // look for any regions without signal
            {
                if (bottom - currentPoints[x].Y >= 0.5)             // not all zero (most of drawn quite dark)
                {
                    validLineCount++;
                    isLineUsed[x] = true;
                }
            }
            if (validLineCount != 0)                                        // only draw if there are some features
            {
                // Each used column adds exactly two segments, one built with false at the start
                // point and one built with true at the bottom, so arrays of twice the count are
                // full after the loop.
                PlotLineSegment[] lineSegments = new PlotLineSegment[validLineCount * 2];
                PlotLineSegment[] bottomSegments = new PlotLineSegment[validLineCount * 2];
                int ix = 0;
                for (int p = 0; p < maxPix; p++)                            // walk through the trace and pick out the line parts
                {
                    if (isLineUsed[p])
                    {
                        lineSegments[ix] = new PlotLineSegment(currentPoints[p], false);
                        bottomSegments[ix] = new PlotLineSegment(new PlotPoint(currentPoints[p].X, bottom - 0.6), false);
                        // Both paths share the same segment object ending at the bottom of the
                        // column.
                        bottomSegments[ix + 1] = lineSegments[ix + 1] = new PlotLineSegment(new PlotPoint(currentPoints[p].X, bottom), true);
                        ix += 2;
                    }
                }
                PlotPathFigure[] linesToPlot = { new PlotPathFigure(new PlotPoint(0.0, 0.0), lineSegments, false, false) };
                PlotPathGeometry geometry = new PlotPathGeometry(linesToPlot);
                DrawOn.DrawPathGeometry(null, DrawPen, geometry);
                PlotPathFigure[] bottomLinesToPlot = { new PlotPathFigure(new PlotPoint(0.0, 0.0), bottomSegments, false, false) };
                PlotPathGeometry bottomGeometry = new PlotPathGeometry(bottomLinesToPlot);
                DrawOn.DrawPathGeometry(null, BottomPen, bottomGeometry);
            }
        }

        /// <summary>
        /// Divides red by three and blue by two and pulls green two thirds of the way to 255: (90,
        /// 30, 60) becomes (30, 180, 30). Green stays within a byte since (255 + 510) / 3 is 255.
        /// </summary>
        private PlotColor MoreGreen(PlotColor lineColor) =>
            new PlotColor { A = 255, R = (byte)(lineColor.R / 3), G = (byte)((lineColor.G + 2 * 255) / 3), B = (byte)(lineColor.B / 2) };

        // shading fill happens only if useColorScale
        // bottom line happens whether or not useColorScale - unless no brush to use (may not want just an outline if drawn last)

        private void PlotShades(PlotPoint[] currentPoints, PlotPoint[] previousPoints, int numberOfPoints, float[] currentData, float[] previousData, TraceBase.ScalingInfo currentScale,
            TraceBase.ScalingInfo previousScale, bool drawIfZero, bool useColorScale, bool fill)
        {
            // Draws one quadrilateral per pair of adjacent columns, joining the previous (farther)
            // trace to the current one, and colours it by the largest of its four data values.
            PlotPoint[] quadrilateral = new PlotPoint[4];
            double topOfScale = Math.Max(currentScale.ScaleTo, previousScale.ScaleTo);
            // Both traces' scales are merged so colours are comparable between them: scales 0 to
            // 100 and 10 to 200 give 0 to 200, so a maximum of 50 maps to 0.25.
            double bottomOfScale = Math.Min(currentScale.ScaleFrom, previousScale.ScaleFrom);            // allow for log and non-log
            double scaleRange = topOfScale - bottomOfScale;
            // These cached components decide when a new solid brush is needed, so consecutive
            // quadrilaterals of one colour share a brush.
            int currentR = -1;                                      // different to any possible
            int currentG = -1;                                      // value of valid colour
            int currentB = -1;                                      // components
            PlotBrush brush = this.DrawBrush;
            if (!fill)
                brush = null;
            PlotSolidColorBrush solid = null;
            ITileRender tileRender = this.DrawOn as ITileRender;
            bool canRunOptimisedVersion = (tileRender != null);
            PlotPoint[] optimizedSegment = new PlotPoint[2];
            // Set whenever a quadrilateral is skipped, so the next drawn one starts a fresh tile
            // instead of extending the strip across the gap.
            bool noPriorColor = false;
            using IRenderPen newPen = DrawOn.CreatePen(DrawPen);
            for (int p = 0; p < numberOfPoints - 1; p++)
            {
                // Corners go previous p, current p, current p+1, previous p+1, tracing around the
                // quadrilateral's edge.
                quadrilateral[0] = previousPoints[p];
                quadrilateral[1] = currentPoints[p];
                quadrilateral[2] = currentPoints[p + 1];
                quadrilateral[3] = previousPoints[p + 1];
                double maxCurrent = (currentData[p] > currentData[p + 1]) ? (double)currentData[p] : (double)currentData[p + 1];
                double maxPrevious = (previousData[p] > previousData[p + 1]) ? (double)previousData[p] : (double)previousData[p + 1];
                double max = (maxCurrent > maxPrevious) ? maxCurrent : maxPrevious;
                PlotColor zeroColour = this.ColorScaler.ColorZero;
                // Areas whose maximum is zero, or whose colour equals the scaler's zero colour,
                // are skipped unless drawIfZero is set.
                if ((max != 0) || drawIfZero)
                {
                    ColorScaler.ConvertToColor((max - bottomOfScale) / scaleRange, out int r, out int g, out int b, true);
                    if ((r == zeroColour.R) && (g == zeroColour.G) && (b == zeroColour.B) && !drawIfZero)
                        noPriorColor = true;
                    else
                    {
                        if (useColorScale)
                        {
                            if ((solid == null) || (currentR != r) || (currentG != g) || (currentB != b))
                            {
                                currentR = r; currentG = g; currentB = b;               // new set of colours
                                solid = new PlotSolidColorBrush(PlotColor.FromRgb((byte)r, (byte)g, (byte)b));
                            }
                        }
                        if (canRunOptimisedVersion)
                        {
                            if ((p == 0) || noPriorColor)
                            {
                                // Without the colour scale the fill brush goes through "as
                                // PlotSolidColorBrush", so a brush of another type, or the null
                                // used when fill is false, arrives as null.
                                tileRender.DrawFirstTile(useColorScale ? solid : brush as PlotSolidColorBrush, DrawPen, quadrilateral);
                                noPriorColor = false;
                            }
                            else
                            {
                                // Later tiles pass only the new right edge, current p+1 and
                                // previous p+1; their left edge is the right edge of the tile
                                // drawn just before.
                                optimizedSegment[0] = quadrilateral[2];
                                optimizedSegment[1] = quadrilateral[3];
                                tileRender.DrawNextTile(useColorScale ? solid : brush as PlotSolidColorBrush, DrawPen, optimizedSegment);
                            }
                        }
                        else
                        {
                            DrawOn.DrawFastFigure(useColorScale ? solid : brush, newPen, quadrilateral, quadrilateral.Length, true, true);
                        }
                    }
                }
                else
                    noPriorColor = true;
            } // end of for loop
        }

        /// <summary>
        /// Draws a vertical line from each nonzero point down to bottom, coloured by this trace's
        /// own scale; points mapping to the scaler's minimum colour are left out.
        /// </summary>
        private void PlotColouredLines(PlotPoint[] currentPoints, float[] currentData, int trace, int bottom)
        {
            TraceBase.ScalingInfo scaling = this.Traces[trace].GetScalingMode();
            int maxPix = currentData.Length;
            double scaleRange = scaling.IntensityRange;
            double scaleBottom = scaling.ScaleFrom;
            int currentR = -1;                              // different to any possi valid-value
            int currentG = -1;
            int currentB = -1;
            PlotPen BottomPen = null;
            float penWidth = DrawnRectangle.GetPenWidth(DrawOn);
            for (int p = 0; p < maxPix; p++)                                   // look for any regions without signal
            {
                if (currentData[p] != 0)
                {
                    // Example: ScaleFrom 10 with IntensityRange 40 maps a value of 30 to (30 - 10)
                    // / 40 = 0.5.
                    ColorScaler.ConvertToColor((currentData[p] - scaleBottom) / scaleRange, out int r, out int g, out int b, true);
                    if (!this.ColorScaler.IsMinimum(r, g, b))                  // draw nothing at the absolute bottom of scale
                    {
                        // A pen is built only when the colour changes, so runs of equal colour
                        // reuse one pen.
                        if ((BottomPen == null) || (currentR != r) || (currentG != g) || (currentB != b))
                        {
                            currentR = r; currentG = g; currentB = b;            // new colour required
                            BottomPen = new PlotPen(new PlotSolidColorBrush(PlotColor.FromRgb((byte)r, (byte)g, (byte)b)), penWidth);
                        }
                        // draw vertical line
                        if (currentPoints != null)
                            DrawOn.DrawLine(BottomPen, new PlotPoint(currentPoints[p].X, currentPoints[p].Y), new PlotPoint(currentPoints[p].X, bottom));
                    }
                }
            }
        }

        private void PlotShadedLined(PlotPoint[] currentPoints, float[][] amplified, int buffer, int traces, int other, PlotRectangle plotRect, 
            int pointsPlotted, PlotPoint[] previousPoints, int trace, bool useColorScale, bool fill)
        {
            if (trace < traces - 1)                     // all but front will be handled by an insert
            {
                // Shades between this trace and the one behind it, drawn in the previous
                // iteration, using each one's own scaling; drawIfZero is false so empty areas stay
                // unshaded.
                TraceBase.ScalingInfo scaling = Traces[trace].GetScalingMode();                 // draw shades from bottom scale up (ignore rectangle)
                TraceBase.ScalingInfo right = Traces[trace + 1].GetScalingMode();
                PlotShades(currentPoints, previousPoints, pointsPlotted, amplified[buffer], amplified[other], scaling, right, 
                    false, useColorScale, fill);                                  // doesn't matter that wrapped around
                FillFrontEdge(currentPoints, plotRect, pointsPlotted, trace);
            }
            else    // just draw the outline of the final trace
            {
                // The back trace has no neighbour behind it, so it gets only an outline, and none
                // at all if DrawPen is null.
                if (DrawPen != null) BufferedLine.DrawLines(DrawOn, DrawPen, currentPoints, null);
                FillFrontEdge(currentPoints, plotRect, pointsPlotted, trace);
            }
        }

        /// <summary>
        /// Fills the front trace's outline down to the plot bottom with EdgeColor, only for trace 0
        /// with FillEdges set.
        /// </summary>
        private void FillFrontEdge(PlotPoint[] currentPoints, PlotRectangle plotRect, int pointsPlotted, int trace)
        {
            if ((trace == 0) && FillEdges)
            {
                PlotBrush brush = new PlotSolidColorBrush(this.EdgeColor);
                PlotPoint[] frontPoints = new PlotPoint[pointsPlotted + 2];
                // CopyTo needs currentPoints to have no more than pointsPlotted + 2 entries; the
                // two slots after the plotted points are then overwritten with base corners.
                currentPoints.CopyTo(frontPoints, 0);
                // Example: with three points at x 10, 20 and 30, slots 3 and 4 become (30, Bottom)
                // and (10, Bottom), closing the polygon along the base. pointsPlotted must be at
                // least 1.
                frontPoints[pointsPlotted].X = currentPoints[pointsPlotted - 1].X;          // required point on the x-axis below right-most one
                frontPoints[pointsPlotted].Y = plotRect.Bottom;
                frontPoints[pointsPlotted + 1].X = currentPoints[0].X;                       // required point on the x-axis below left-most one
                frontPoints[pointsPlotted + 1].Y = plotRect.Bottom;
                BufferedLine.DrawLines(DrawOn, null, frontPoints, brush);
            }
        }
    }
}
