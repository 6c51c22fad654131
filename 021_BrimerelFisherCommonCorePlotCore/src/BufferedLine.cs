using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Buffers the points of a polyline (or of a path to fill) and draws them through an IPlotRender in
    /// one call per run; each segment is also entered in the trace height record of the Collision.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "StyleCop made me do it!")]
    internal class BufferedLine : IBufferedLine
    {
        private enum PathPointType : byte
        {
            Start = 0,
            Line = 1
        }

        /// <summary>
        /// May be null; when set, every line segment is also passed to TraceHeight.
        /// </summary>
        private readonly Collision _collision;
        private int _bufferedCount;
        /// <summary>
        /// The initial capacity; path mode grows it by 50 at a time, but plain line mode flushes
        /// when it is reached.
        /// </summary>
        private int _bufferPoints = 1000;
        private PlotPoint[] _bufferedLine;
        private byte[] _bufferedLineTypes;
        private IPlotRender _bufferGraphics;
        private PlotPen _bufferPen;
        private bool _inPath;

        /// <summary>
        /// Initializes a new instance of the BufferedLine class.
        /// </summary>
        /// <param name="collision">The collision used by these buffered lines</param>
        public BufferedLine(Collision collision)
        {
            this._collision = collision;
        }

        /// <summary>
        /// Gets the collision.
        /// </summary>
        /// <summary>
        /// Gets or sets whether the trace goes below its base, so the collision record keeps the lowest points.
        /// </summary>
        public bool TraceIsNegative { get; set; }

        /// <summary>
        /// Moves a whole-pixel coordinate to the pixel centre (adds 0.5), so a one pixel line covers one pixel.
        /// </summary>
        public static double MakeNotAnInteger(double value)
        {
            return value == Math.Floor(value) ? value + 0.5 : value;
        }

        public static PlotPoint MakeNotAnInteger(PlotPoint point)
        {
            return new PlotPoint(MakeNotAnInteger(point.X), MakeNotAnInteger(point.Y));
        }

        /// <summary>
        /// Draws the points as one polyline with the pen.
        /// </summary>
        public static void DrawLines(IPlotRender graphics, PlotPen pen, PlotPoint[] points)
        {
            DrawLines(graphics, pen, points, null);
        }

        /// <summary>
        /// Draws the points as a polyline with the pen; with a brush, as a filled closed polygon.
        /// </summary>
        public static void DrawLines(IPlotRender graphics, PlotPen pen, PlotPoint[] points, PlotBrush brush)
        {
            if (graphics != null && points != null && points.Length > 0)
            {
                graphics.DrawFastFigure(brush, pen, points, points.Length, false, brush != null);
            }
        }

        public Collision Collision 
        { 
            get 
            {
                return this._collision;
            }
        }

        /// <summary>
        /// Sets us into path mode. The next command should be a MoveTo().
        /// </summary>
        public void BeginPath()
        {
            this.FlushLine();
            this._inPath = true;
        }

        /// <summary>
        /// This closes a path and fills it with the given brush.
        /// </summary>
        /// <param name="graphics">Data to draw this line on</param>
        /// <param name="brush">PlotBrush to paint this with</param>
        public void ClosePath(IPlotRender graphics, PlotBrush brush)
        {
            ClosePath(graphics, null, brush);
        }

        /// <summary>
        /// Fills (and, with a pen, outlines) the buffered path as one closed figure, then leaves path mode.
        /// </summary>
        public void ClosePath(IPlotRender graphics, PlotPen pen, PlotBrush brush)
        {
            // The first point starts the figure; every later point is joined to it by a line.
            if (this._bufferedCount > 0 && this._bufferedLine != null)
            {
                var segments = new List<PlotPathSegment>(this._bufferedCount - 1);
                for (var i = 1; i < this._bufferedCount; i++)
                {
                    segments.Add(new PlotLineSegment(this._bufferedLine[i], true));
                }

                var figure = new PlotPathFigure(this._bufferedLine[0], segments, true, true);
                graphics.DrawPathGeometry(brush, pen, new PlotPathGeometry(new[] { figure }));
            }

            // The buffer and path mode are reset even when there was nothing to fill.
            this._bufferedCount = 0;
            this._inPath = false;
        }

        /// <summary>
        /// Will flush any unpainted data to the screen that is being buffered.
        /// </summary>
        public void FlushLine()        
        {
            // A single point makes no line, so it is just discarded.
            if (this._bufferedCount > 1 && this._bufferedLine != null)
            {
                // Full buffer
                if (this._bufferedCount == this._bufferedLine.Length)
                {
                    // Fast path - all data is good to go
                    this.SafeDrawLines(this._bufferedLine);
                    // The last point is kept as the new first point so the next segment carries on
                    // from where the drawn part ended.
                    this._bufferedLine[0] = this._bufferedLine[this._bufferedCount - 1];
                    this._bufferedCount = 1;
                    return;
                }

                // With no pen remembered the points are dropped without drawing.
                if (this._bufferPen != null)
                {
                    // Some of the points are invalid - create a valid only array
                    var validLine = this.GetValidPoints();

                    this.SafeDrawLines(validLine);
                }

                this._bufferedCount = 0;
            }
            else
            {
                this._bufferedCount = 0;
            }
        }

        /// <summary>
        /// Gets the last buffered point.
        /// </summary>
        /// <returns>A point with just the X and Y axis coordinates</returns>
        public PlotPoint GetCurrentPosition()
        {
            // Returns (0,0) when nothing is buffered.
            return this._bufferedCount != 0 && this._bufferedLine != null
                ? this._bufferedLine[this._bufferedCount - 1]
                : new PlotPoint(0, 0);
        }

        /// <summary>
        /// Place a logical line in - with knowledge of the device context that is drawing this line.
        /// </summary>
        /// <param name="graphics">IPlotRender object being used to draw this</param>
        /// <param name="pen">PlotPen object being used to draw this TIP: (Since there are so few pens in the panel, your pens can be cached!)</param>
        /// <param name="endX">Logical screen X coordinate of the end of this line.</param>
        /// <param name="endY">Logical screen Y coordinate of the end of this line.</param>
        public void LineTo(IPlotRender graphics, PlotPen pen, double endX, double endY)
        {
            if (this._inPath)
            {
                this.PathAppend(endX, endY, PathPointType.Line);
                return;
            }
            
            if (this._bufferedLine != null && this._bufferedLineTypes != null)
            {
                if (this._bufferedCount > 1)
                {
                    // A different canvas or pen ends the current run, because one DrawLines call
                    // uses a single pen.
                    if (graphics != this._bufferGraphics || pen != this._bufferPen)
                    {
                        // We're using another, new canvas - flush the in-progress buffered line
                        // and start the new run from its last point.
                        var lastPoint = this._bufferedLine[this._bufferedCount - 1];
                        this.FlushLine();
                        this._bufferedLine[0] = lastPoint;
                        this._bufferedCount = 1;
                        this._bufferGraphics = graphics;
                        this._bufferPen = pen;

                        if (this._collision != null)
                        {
                            this._collision.TraceHeight(lastPoint, new PlotPoint(endX, endY), TraceIsNegative);
                        }
                    }
                    else
                    {
                        // I got this case from the delphi plot - check for a line already being painted at this point
                        if (endX == this._bufferedLine[this._bufferedCount - 1].X &&
                            endY == this._bufferedLine[this._bufferedCount - 1].Y && 
                            this._bufferedLineTypes[this._bufferedCount - 1] == (byte)PathPointType.Line)
                        {
                            return;
                        }

                        if (this._collision != null)
                        {
                            this._collision.TraceHeight(this._bufferedLine[this._bufferedCount - 1], new PlotPoint(endX, endY), TraceIsNegative);
                        }
                    }
                }
                else
                {
                    // The first segment of a run records the canvas and pen that the whole run
                    // will be drawn with.
                    this._bufferGraphics = graphics;
                    this._bufferPen = pen;

                    if (this._collision != null && this._bufferedCount == 1)
                    {
                        this._collision.TraceHeight(this._bufferedLine[0], new PlotPoint(endX, endY), TraceIsNegative);
                    }
                }

                this._bufferedLine[this._bufferedCount].X = endX;
                this._bufferedLine[this._bufferedCount].Y = endY;
                this._bufferedLineTypes[this._bufferedCount] = (byte)PathPointType.Line;

                this._bufferedCount++;

                // A full buffer is drawn at once, and its last point is carried over so the line
                // stays unbroken.
                if (this._bufferedCount >= this._bufferPoints)
                {
                    this.FlushLine();
                }
            }
        }

        /// <summary>
        /// Moves the cursor to a point without drawing a line.
        /// </summary>
        /// <param name="startX">New X coordinate of the cursor</param>
        /// <param name="startY">New Y coordinate of the cursor</param>
        public void MoveTo(double startX, double startY)
        {
            if (this._bufferedLine == null)
            {
                // The buffers are allocated lazily on the first MoveTo; LineTo and PathAppend do
                // nothing until then.
                this._bufferedLine = new PlotPoint[this._bufferPoints];
                this._bufferedLineTypes = new byte[this._bufferPoints];
            }

            if (this._inPath)
            {
                this.PathAppend(startX, startY, PathPointType.Start);
            }
            else
            {
                // Any pending line is drawn first, so a MoveTo starts a separate polyline instead
                // of joining onto the old one.
                this.FlushLine();

                this._bufferedLine[0].X = startX;
                this._bufferedLine[0].Y = startY;

                this._bufferedCount = 1;
            }
        }

        /// <summary>
        /// Adds a point to the end of the current path.
        /// </summary>
        /// <param name="x">X coordinate of the new point</param>
        /// <param name="y">Y coordinate of the new point</param>
        public void PathTo(double x, double y)
        {
            this.PathAppend(x, y, PathPointType.Line);
        }

        /// <summary>
        /// Assembles an array of all of the points that are valid currently in the buffered line.
        /// </summary>
        /// <returns>a PlotPoint array with all of the currently buffered points ready to draw.</returns>
        private PlotPoint[] GetValidPoints()
        {
            // The result holds exactly the buffered count, never the spare capacity, so DrawLines
            // gets no trailing (0,0) points.
            var validLine = new PlotPoint[this._bufferedCount];

            // Copy only valid points
            if (this._bufferedLine != null)
            {
                for (var i = 0; i < this._bufferedCount; i++)
                {
                    validLine[i] = this._bufferedLine[i];
                }
            }

            return validLine;
        }

        /// <summary>
        /// Append a certain point with a certain type to the path.
        /// </summary>
        /// <param name="x">new point X axis coordinate</param>
        /// <param name="y">new point Y axis coordinate</param>
        /// <param name="type">new point path point type</param>
        private void PathAppend(double x, double y, PathPointType type)
        {
            // Nothing is recorded if MoveTo has not yet allocated the buffers.
            if (this._bufferedLine != null && this._bufferedLineTypes != null)
            {
                this._bufferedLine[this._bufferedCount].X = x;
                this._bufferedLine[this._bufferedCount].Y = y;
                this._bufferedLineTypes[this._bufferedCount] = (byte)type;

                // Move into the collision detection system if this is a line
                if (this._collision != null && this._bufferedCount > 0 && type == PathPointType.Line)
                {
                    this._collision.TraceHeight(this._bufferedLine[this._bufferedCount - 1],
                        this._bufferedLine[this._bufferedCount], TraceIsNegative);
                }

                this._bufferedCount++;

                if (this._bufferedCount >= this._bufferPoints)
                {
                    // A path cannot be drawn in parts before ClosePath, so the buffer grows
                    // instead of flushing.
                    this.ReBufferLine(50);
                }
            }
        }

        /// <summary>
        /// Increases the size of the buffer to the given size.
        /// </summary>
        /// <param name="extend">Number to increase the buffer by.</param>
        private void ReBufferLine(int extend)
        {
            if (this._bufferedLine != null && this._bufferedLineTypes != null)
            {
                this._bufferPoints += extend;

                var bl = new PlotPoint[this._bufferPoints];
                var blt = new byte[this._bufferPoints];

                // Only the points in use are copied; the types are kept alongside them so the two
                // arrays stay the same length.
                for (var i = 0; i < this._bufferedCount; i++)
                {
                    bl[i] = this._bufferedLine[i];
                    blt[i] = this._bufferedLineTypes[i];
                }

                this._bufferedLine = bl;
                this._bufferedLineTypes = blt;
            }
        }

        /// <summary>
        /// Draws this bundle of Points safely - in case the rendering system barfs on some points.
        /// </summary>
        /// <param name="line">The array of points to draw to the screen</param>
        private void SafeDrawLines(PlotPoint[] line)
        {
            // Does nothing when no canvas has been recorded.
            this._bufferGraphics?.DrawFastFigure(null, this._bufferPen, line, line.Length, false);
        }
    }
}
