/*
 * Draws a set of traces onto a Graphics surface as a stacked map, one plotting style at a time,
 * without borders or legend. PlotAllTraces walks the traces from the last index down to zero, so
 * lower-index traces are painted over the ones drawn before them. Two point buffers and two
 * intensity buffers are chosen by trace parity, so the buffer filled for trace iz+1 is still
 * intact as the "previous" data while trace iz is built. For each trace it amplifies, scales,
 * builds screen points and records the right-hand point, then hands the data to one private
 * plotter chosen by Style. The drawing properties are shared state that the caller sets before
 * plotting, and each plotter skips drawing when DrawOn is null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Implemented map plotting algorithms.
    /// </summary>
    /// <remarks>
    /// Border lines and the legend are not rendered by this class.
    /// </remarks>
    internal class MapTraceRender
    {
        #region Public Properties

        /// <summary>
        /// Target surface for every plotter; when null, PlotAllTraces still fills the point buffers
        /// and rightSide but nothing is drawn.
        /// </summary>
        public Graphics DrawOn { get; set; }

        /// <summary>
        /// Outline pen for plain, wireframe, hidden-line and block outlines; the shaded plotters
        /// skip outlines when it is null.
        /// </summary>
        public Pen DrawPen { get; set; }

        /// <summary>
        /// Fill for the hidden-line blocks that cover the traces drawn before them.
        /// </summary>
        public Brush DrawBrush { get; set; }

        /// <summary>
        /// Each entry used by PlotAllTraces must be a FloatTrace, because the loop casts it
        /// directly.
        /// </summary>
        public List<TraceBase> Traces { get; set; }

        public MapStyleEnums.Style Style { get; set; }

        /// <summary>
        /// Turns a normalised intensity into RGB for the coloured and shaded styles; those styles
        /// draw nothing while it is null.
        /// </summary>
        public ColorScaler ColorScaler { get; set; }

        /// <summary>
        /// Fill colour for the area under the trace at index 0, drawn down to its plot bottom.
        /// </summary>
        public Color EdgeColor { get; set; }

        /// <summary>
        /// Read only by the shaded styles; the hidden-line style fills the front area regardless.
        /// </summary>
        public bool FillEdges { get; set; }

        #endregion

        #region Public Methods
        /// <summary>
        /// Render the map.
        /// </summary>
        public void PlotAllTraces(int pointsPlotted, int nTraces,
            int[] scaledX, bool compressXScale,
            Point[][] pointsList, float[][] amplified,
            int finalPoint, int[] compressAtX, int[] scaledY, Point[] rightSide)
        {
            // nTraces drives the loop and must not exceed Traces.Count.
            var traces = Traces;
            if (traces != null)
            {
                // Back-to-front order: trace nTraces-1 is drawn first and trace 0 last, so it ends
                // up on top.
                for (int iz = nTraces - 1; iz >= 0; --iz)
                {
                    var ft = (FloatTrace)traces[iz];
                    var rect = ft.RectangleRegion;

                    // Example: iz = 3 writes buffer 1 and reads buffer 0, which still holds trace
                    // 4's points. For iz = nTraces-1, the other buffer holds no trace from this
                    // call, so the styles that join two traces skip the joining step.
                    int buffer = iz & 1;
                    int other = 1 - buffer;

                    Point[] currentPoints = pointsList[buffer];
                    Point[] previousPoints = pointsList[other];

                    // This produces the amplified baseSpectrum
                    if (compressXScale && compressAtX != null)
                        ft.AmplifyIntensity(amplified[buffer], compressAtX);
                    else
                        ft.AmplifyIntensity(amplified[buffer]);

                    // ScaleY writes screen Y values into scaledY, and MakePoints pairs them with
                    // scaledX into currentPoints.
                    ft.ScaleY(amplified[buffer], scaledY);
                    ft.MakePoints(scaledX, scaledY, currentPoints);

                    // We need to keep track of the right-hand side of our
                    // trace on screen so that we can locate the next trace
                    // from it
                    rightSide[iz] = currentPoints[finalPoint];

                    // For the start of the right-most and end of the left-most trace, store their points
                    // We need these whether we are filling or not
                    if (iz == 0)
                    {
                        // rightSide needs nTraces+2 slots. Slot nTraces+1 takes the front trace's
                        // right X at its rectangle bottom, and slot nTraces takes the back
                        // trace's. With nTraces = 1 only the iz == 0 branch runs, so slot nTraces
                        // is left as it was.
                        rightSide[nTraces + 1].X = rightSide[iz].X;
                        rightSide[nTraces + 1].Y = rect.Bottom;
                    }
                    else if (iz == nTraces - 1)
                    {
                        rightSide[nTraces].X = rightSide[iz].X;
                        rightSide[nTraces].Y = rect.Bottom;
                    }

                    // Styles not listed here draw nothing, but the points and rightSide are still
                    // filled.
                    switch (Style)
                    {
                        case MapStyleEnums.Style.Separate:
                            PlotPlainLines(currentPoints, amplified[buffer], rect.Bottom);
                            break;
                        case MapStyleEnums.Style.ColoredSeparate:
                            PlotColouredLines(currentPoints, amplified[buffer], iz, rect.Bottom);
                            break;
                        case MapStyleEnums.Style.Wireframe:
                            // Joining lines are drawn only when a trace behind exists, because the
                            // back trace's other buffer holds nothing from this call.
                            PlotWire(currentPoints, previousPoints, pointsPlotted, iz < nTraces - 1);
                            break;
                        case MapStyleEnums.Style.HiddenLine:
                            PlotHiddenLine(currentPoints, amplified, buffer, nTraces, other, rect, pointsPlotted, previousPoints, iz);
                            break;
                        case MapStyleEnums.Style.Shaded:
                        case MapStyleEnums.Style.ShadedLined:
                            PlotShadedLined(currentPoints, amplified, buffer, nTraces, other, rect, pointsPlotted, previousPoints, iz);
                            break;
                    }
                }
            }
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Draws a vertical stick from every non-zero point down to bottom as one GraphicsPath.
        /// Type 0 starts a new figure and type 1 adds a line, so each stick is its own two-point
        /// subpath and the sticks are not joined. Example: data {0,5,0,3} gives 2 sticks and 4 path
        /// points.
        /// </summary>
        private void PlotPlainLines(Point[] currentPoints, float[] currentData, int bottom)
        {
            System.Diagnostics.Debug.Assert(currentPoints.Length == currentData.Length);
            // Counting first sizes the arrays exactly; zero-intensity points get no stick.
            int pointCount = currentData.Length;
            int numberOfLines = 0;
            // count number of lines by counting non-zeroes
            for (int pt = 0; pt < pointCount; pt++)
            {
                if (currentData[pt] != 0.0f)
                {
                    numberOfLines++;
                }
            }
            // An all-zero trace builds no path and draws nothing.
            if (numberOfLines != 0)
            {
                var bl = new byte[numberOfLines * 2];
                var plist = new Point[numberOfLines * 2];
                int lineIndex = 0;
                for (int pt = 0; pt < pointCount; pt++)
                {
                    if (currentData[pt] != 0.0f)
                    {
                        bl[lineIndex] = 0;
                        bl[lineIndex + 1] = 1;
                        plist[lineIndex] = currentPoints[pt];
                        plist[lineIndex + 1].X = currentPoints[pt].X;
                        plist[lineIndex + 1].Y = bottom;
                        lineIndex += 2;
                    }
                }

                var g = DrawOn;
                if (g != null)
                {
                    using (var gp = new System.Drawing.Drawing2D.GraphicsPath(plist, bl))
                    {
                        g.DrawPath(DrawPen, gp);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the trace as a polyline, then when connectLines is set adds one segment from each
        /// of its first numberOfPoints points to the matching point of the trace behind. Both
        /// arrays need at least numberOfPoints entries.
        /// </summary>
        private void PlotWire(Point[] currentPoints, Point[] previousPoints, int numberOfPoints, bool connectLines)
        {
            var g = DrawOn;
            if (g != null)
            {
                g.DrawLines(DrawPen, currentPoints);
                if (connectLines)
                {
                    // Start and line types alternate as in PlotPlainLines, so each connector is a
                    // separate subpath.
                    var byting = new byte[numberOfPoints * 2];
                    var ptList = new Point[numberOfPoints * 2];

                    for (int i = 0; i < numberOfPoints; i++)
                    {
                        int ii = i + i;
                        byting[ii] = 0;
                        byting[ii + 1] = 1;
                        ptList[ii] = currentPoints[i];
                        ptList[ii + 1] = previousPoints[i];
                    }
                    using (var gp = new System.Drawing.Drawing2D.GraphicsPath(ptList, byting))
                        g.DrawPath(DrawPen, gp);
                }
            }
        }

        /// <summary>
        /// Paints a filled, outlined quad between each pair of neighbouring points and the matching
        /// pair of the trace behind. This covers earlier lines that fall behind the surface, and
        /// makes numberOfPoints-1 quads.
        /// </summary>
        private void PlotBlocks(Point[] currentPoints, Point[] previousPoints, float[] currentData, float[] previousData, int numberOfPoints)
        {
            var g = DrawOn;
            if (g != null)
            {
                Point[] line = new Point[4];

                for (int pt = 0; pt < numberOfPoints - 1; pt++)
                {
                    int pt1 = pt + 1;

                    // Draw clear areas where no data was given
                    if (currentData[pt] != 0.0f || currentData[pt1] != 0.0f || previousData[pt] != 0.0f || previousData[pt1] != 0.0f)
                    {
                        line[0] = currentPoints[pt];
                        line[1] = currentPoints[pt1];
                        line[2] = previousPoints[pt1];
                        line[3] = previousPoints[pt];
                        g.FillPolygon(DrawBrush, line);
                        g.DrawPolygon(DrawPen, line);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the same quads as PlotBlocks, but each quad is coloured by the largest of its four
        /// corner intensities. That value is normalised over the union of both traces' scale
        /// ranges. Example: ranges 0..100 and 10..200 give 0..200, so a corner maximum of 50 maps
        /// to 0.25.
        /// </summary>
        private void PlotShades(
            Point[] currentPoints,
            Point[] previousPoints,
            int numberOfPoints,
            float[] currentData,
            float[] previousData,
            TraceBase.ScalingInfo currentScale,
            TraceBase.ScalingInfo previousScale,
            bool drawIfZero)
        {
            var g = DrawOn;
            if (g == null || ColorScaler == null)
                return;

            var line = new Point[4];
            // Using the wider range for both traces gives the same intensity the same colour on
            // either side of the quad.
            double scaleTo = Math.Max(currentScale.ScaleTo, previousScale.ScaleTo);
            double scaleFrom = Math.Min(currentScale.ScaleFrom, previousScale.ScaleFrom);

            double scaleSweep = scaleTo - scaleFrom;

            // To avoid creating tens of thousands of solid brushes, pens, points etc.,
            // a check is done to see if a solid brush object is already created and lying
            // in cache which can be used, so as to minimize the need to create a solid brush
            // object everytime we plot a scan.

            int prevR = -1;
            int prevG = -1;
            int prevB = -1;
            SolidBrush sb = null;

            try
            {

                // Start at first full line

                for (int n = 0; n < numberOfPoints - 1; n++)
                {
                    line[0] = currentPoints[n];
                    line[1] = currentPoints[n + 1];
                    line[2] = previousPoints[n + 1];
                    line[3] = previousPoints[n];

                    double ni = currentData[n] > currentData[n + 1] ? currentData[n] : currentData[n + 1];
                    double npi = previousData[n] > previousData[n + 1] ? previousData[n] : previousData[n + 1];
                    double max = ni > npi ? ni : npi;

                    // Its only caller passes drawIfZero false, so all-zero quads are left
                    // unpainted there.
                    if ((max != 0.0) || drawIfZero)
                    {
                        int r, gr, b;

                        ColorScaler.ConvertToColor((max - scaleFrom) / scaleSweep, out r, out gr, out b);

                        // A new brush is made only when the colour changes, so runs of equal
                        // colour share one brush; the old brush is disposed before it is replaced.
                        if (sb == null || prevR != r || prevG != gr || prevB != b)
                        {
                            prevR = r;
                            prevG = gr;
                            prevB = b;

                            // Free the existing object.

                            if (sb != null)
                            {
                                sb.Dispose();
                                sb = null;
                            }
                            sb = new SolidBrush(Color.FromArgb(r, gr, b));
                        }

                        g.FillPolygon(sb, line);
                        // A null DrawPen gives fills with no outlines.
                        if (DrawPen != null)
                            g.DrawPolygon(DrawPen, line);
                    }
                }
            }
            finally
            {
                // Frees up a solid brush object which lies in cache after its
                // resources have been exhausted.
                if (sb != null)
                    sb.Dispose();
            }
        }

        /// <summary>
        /// Draws a stick from each non-zero point down to bottom, coloured by that point's
        /// intensity. The intensity is normalised against this trace's own scaling as (value -
        /// ScaleFrom) / IntensityRange. Pens are reused while the colour stays the same, and the
        /// finally block disposes the last one even if drawing throws.
        /// </summary>
        private void PlotColouredLines(Point[] currentPoints, float[] currentData, int trace, int bottom)
        {
            if (Traces == null || DrawOn == null || ColorScaler == null)
                return;

            TraceBase.ScalingInfo scale = Traces[trace].GetScalingMode();
            int pointCount = currentData.Length;
            double scaleSweep = scale.IntensityRange;
            double scaleLow = scale.ScaleFrom;

            int prevR = -1;
            int prevG = -1;
            int prevB = -1;
            Pen pen = null;
            float penWidth = DrawnRectangle.GetPenWidth(DrawOn);

            // To avoid creating tens of thousands of solid pen objects, points etc.,
            // a check is done to see if a solid pen object is already created and lying
            // in cache which can be used, so as to minimize the need to create a solid pen
            // object everytime plot coloured lines is invoked.

            try
            {

                for (int po = 0; po < pointCount; po++)
                {
                    if (currentData[po] != 0.0f)
                    {
                        int r, g, b;

                        ColorScaler.ConvertToColor((currentData[po] - scaleLow) / scaleSweep, out r, out g, out b);

                        if (pen == null || prevR != r || prevG != g || prevB != b)
                        {
                            prevR = r;
                            prevG = g;
                            prevB = b;

                            // Delete the currently available pen.
                            if (pen != null)
                            {
                                pen.Dispose();
                                pen = null;
                            }

                            pen = new Pen(System.Drawing.Color.FromArgb(r, g, b), penWidth);

                        }
                        {
                            DrawOn.DrawLine(pen, currentPoints[po].X, currentPoints[po].Y, currentPoints[po].X, bottom);
                        }
                    }
                }
            }
            finally
            {
                // Frees up a solid pen object which lies in cache after all the operations
                // that were going to be performed by it have been completed.
                if (pen != null)
                {
                    pen.Dispose();
                    pen = null;
                }
            }
        }

        /// <summary>
        /// Every trace except the back one is drawn as blocks joined to the trace behind, and the
        /// back trace is drawn as a polyline. The front trace also gets a polygon closed down to
        /// the plot bottom and filled with EdgeColor.
        /// </summary>
        private void PlotHiddenLine(Point[] currentPoints, float[][] amplified, int buffer, int nTraces, int other, System.Drawing.Rectangle plotRect, int pointsPlotted, Point[] previousPoints, int trace)
        {
            if (DrawOn != null)
            {
                if (trace < nTraces - 1)
                {
                    // Not last scan
                    PlotBlocks(currentPoints, previousPoints, amplified[buffer], amplified[other], pointsPlotted);

                    // The last youngest scan will not be erased so it must be plotted																	
                    if (trace == 0)
                    {
                        using (Brush br = new SolidBrush(EdgeColor))
                        {
                            // Example: pointsPlotted = 3 builds p0, p1, p2, (p2.X, bottom), (p0.X,
                            // bottom), which closes the curve along the bottom.
                            // currentPoints.Length must not exceed pointsPlotted+2, or Array.Copy
                            // fails.
                            var plist = new Point[pointsPlotted + 2];
                            Array.Copy(currentPoints, plist, currentPoints.Length);
                            plist[pointsPlotted].X = currentPoints[pointsPlotted - 1].X;
                            plist[pointsPlotted].Y = plotRect.Bottom;
                            plist[pointsPlotted + 1].X = currentPoints[0].X;
                            plist[pointsPlotted + 1].Y = plotRect.Bottom;
                            DrawOn.FillPolygon(br, plist);
                        }
                    }
                }
                else
                    DrawOn.DrawLines(DrawPen, currentPoints);
            }
        }

        /// <summary>
        /// Same layout as PlotHiddenLine, but the quads are colour-shaded. The edge fill depends on
        /// FillEdges, and the back trace's polyline needs a non-null DrawPen.
        /// </summary>
        private void PlotShadedLined(Point[] currentPoints, float[][] amplified, int buffer, int nTraces, int other, System.Drawing.Rectangle plotRect, int pointsPlotted, Point[] previousPoints, int trace)
        {
            if (Traces == null || DrawOn == null)
                return;

            if (trace < nTraces - 1)
            {
                // Not last scan
                TraceBase.ScalingInfo scale = Traces[trace].GetScalingMode();
                // previousPoints were built from trace+1, so its scaling is paired with that data
                // when the shade range is formed.
                TraceBase.ScalingInfo nextScale = Traces[trace + 1].GetScalingMode();

                PlotShades(currentPoints, previousPoints, pointsPlotted, amplified[buffer], amplified[other], scale, nextScale, false);

                // The last youngest scan will not be erased so it must be plotted																	
                if (trace == 0 && FillEdges)
                {
                    using (Brush br = new SolidBrush(EdgeColor))
                    {
                        var plist = new Point[pointsPlotted + 2];
                        Array.Copy(currentPoints, plist, currentPoints.Length);
                        plist[pointsPlotted].X = currentPoints[pointsPlotted - 1].X;
                        plist[pointsPlotted].Y = plotRect.Bottom;
                        plist[pointsPlotted + 1].X = currentPoints[0].X;
                        plist[pointsPlotted + 1].Y = plotRect.Bottom;
                        DrawOn.FillPolygon(br, plist);
                    }
                }
            }
            else
            {
                if (DrawPen != null)
                    DrawOn.DrawLines(DrawPen, currentPoints);
            }
        }
        #endregion
    }
}
