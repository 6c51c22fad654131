using System;
using System.Collections.Generic;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers;

/// <summary>
/// Records drawing commands rather than executing them
/// </summary>
public class RenderRecorder : IPlotRender, ITileRender, IDisposable
{
    /// <summary>
    /// Records Plot operations
    /// </summary>
    public RenderRecorder(int width, int height, ITextMetricProvider textMetricProvider)
    {
        Width = width;
        Height = height;
        TextMetricProvider = textMetricProvider;
        RenderList = new List<RenderItem>();
    }

    private ITextMetricProvider TextMetricProvider { get; }

    /// <summary>
    /// Whether or not to apply WPF render fixes
    /// </summary>
    public bool ApplyWpfRenderFixes=>false;
    
    /// <summary>
    /// Width of the recording area
    /// </summary>
    public int Width { get; }

    /// <summary>
    /// Height of the recording area
    /// </summary>
    public int Height { get; }

    /// <summary>
    /// List of all commands sent to the renderer
    /// </summary>
    public List<RenderItem> RenderList { get; } 

    /// <summary>
    /// Draws a horizontal gradient rectangle to the bitmap
    /// </summary>
    /// <param name="startColor">Start color</param>
    /// <param name="endColor">End color</param>
    /// <param name="gradientMode">Gradient mode</param>
    /// <param name="rectangle">Rectangle defining the 2 gradient color edges and the size of the rectangle to draw</param>
    public void DrawGradientRectangle(PlotColor startColor, PlotColor endColor, 
        PlotLinearGradientMode gradientMode, PlotRectangle rectangle)
    {
        RenderList.Add(new RenderGradientRectangle
        {
            StartColor = startColor,
            EndColor = endColor,
            Mode = gradientMode,
            Rectangle = rectangle,
            Category = RenderCategory.GradientRectangle
        });
    }
    
    /// <summary>
    /// Draws a solid colored filled rectangle to the bitmap
    /// </summary>
    /// <param name="fillColor"></param>
    /// <param name="rectangle">Size of the rectangle to draw</param>
    public void DrawFilledRectangle(PlotColor fillColor, PlotRectangle rectangle)
    {
        RenderList.Add(new RenderFilledRectangle
        {
            FillColor = fillColor,
            Rectangle = rectangle,
            Category = RenderCategory.FilledRectangle
        });
    }

    /// <summary>
    /// Measures the size of a rotated text string
    /// This does not require accurate measurement, anything close enough to fit properly
    /// </summary>
    /// <param name="text">Text to draw</param>
    /// <param name="font">Font to use</param>
    /// <param name="angle">Angle to rotate the string</param>
    public PlotSize MeasureRotatedString(string text, PlotFont font, float angle, PlotStringFormat format)
    {
        // Measured through the provider without recording; the format argument is not used, and
        // false asks for an approximate size, as the summary allows.
        return TextMetricProvider.MeasureString(text, font, angle, false);
    }
        
    /// <summary>
    /// Draw a line. This function is used for every kind of line defined using pens of various colors and sizes.
    /// </summary>
    /// <param name="pen">The pen describing the color and width of the line</param>
    /// <param name="first">Starting point for the line</param>
    /// <param name="second">End point for the line</param>
    public void DrawLine(IPlotPen pen, PlotPoint first, PlotPoint second)
    {
        RenderList.Add(new RenderSimpleLine
        {
            Pen = pen,
            First = first,
            Second = second,
            Category = RenderCategory.SimpleLine
        });
    }

    /// <summary>
    /// Draw a more complex geometry. Only line, bezier and arc segments are supported with this call.
    /// All polar line styles are drawn using this call.
    /// </summary>
    /// <param name="brush">Color to use for drawing the interior of the geometry</param>
    /// <param name="pen">Pen to use for drawing the outline</param>
    /// <param name="path">A PlotPath instance representing the geometry to draw.</param>
    public void DrawPathGeometry(PlotBrush brush, IPlotPen pen, PlotPathGeometry path)
    {
        RenderList.Add(new RenderPathGeometry
        {
            Brush = brush,
            Pen = pen,
            Geometry = path,
            Category = RenderCategory.PathGeometry
        });
    }

    /// <summary>
    /// Draws a string in any rotation. The X,Y coordinates can specify a specific alignment
    /// rule.
    /// </summary>
    /// <param name="text">The text to draw</param>
    /// <param name="font">Font to use</param>
    /// <param name="angle">Angle to rotate the string</param>
    /// <param name="x">X coordinate to place text relative to (see 'xAlignment')</param>
    /// <param name="y">Y coordinate to place text relative to (see 'yAlignment')</param>
    /// <param name="brush">Color to use to draw the text</param>
    public void DrawRotatedString(string text, PlotFont font, float angle, float x, float y,
        PlotBrush brush, PlotStringFormat format)
    {
        RenderList.Add(new RotatedStringRender
        {
            Text = text,
            Angle = angle,
            Font = font,
            X = x,
            Y = y,
            Brush = brush,
            Format = format,
            Category = RenderCategory.RotatedString
        });
    }

    /// <summary>
    /// Methods used for tile plots
    /// </summary>
    /// <param name="brush">Brush for filling</param>
    /// <param name="pen">Pen for borders</param>
    /// <param name="points">Points defining the tile (4 points, represented in to order in clockwise direction)</param>
    public void DrawFirstTile(PlotSolidColorBrush brush, PlotPen pen, PlotPoint[] points)
    {
        // FirstTile and NextTile differ only in Category, so replay can tell where a run of tiles
        // starts. The points array is stored as given, not copied.
        RenderList.Add(new TileRender()
        {
            Brush = brush, Pen = pen, Points = points, Category = RenderCategory.FirstTile
        });
    }
        
    /// <summary>
    /// Methods used for tile plots
    /// </summary>
    /// <param name="brush">Brush for filling</param>
    /// <param name="pen">Pen for borders</param>
    /// <param name="points">Points defining the tile (4 points, represented in to order in clockwise direction)</param>
    public void DrawNextTile(PlotSolidColorBrush brush, PlotPen pen, PlotPoint[] points)
    {
        RenderList.Add(new TileRender()
        {
            Brush = brush, Pen = pen, Points = points, Category = RenderCategory.NextTile
        });
    }
        
    /// <summary>
    /// Draws a simple, closed figure with configurable pen/brush and points
    /// </summary>
    /// <param name="brush">Brush for filling</param>
    /// <param name="pen">Pen for borders</param>
    /// <param name="points">Points of the poly gon</param>
    /// <param name="validPoints">Number of valid points within the points array</param>
    /// <param name="strokeAsBrush">Indicates the stroke should be the brush color, not the pen color</param>
    /// <param name="closeFigure">The indicates whether to close the figure.</param>
    public void DrawFastFigure(PlotBrush brush, IPlotPen pen, PlotPoint[] points, int validPoints,
        bool strokeAsBrush, bool closeFigure = false)
    {
        // Only the first validPoints entries are recorded. A shorter count copies them into a new
        // array; an equal or larger count stores the caller's array itself, so later changes the
        // caller makes to that array also change the recorded item. A negative count makes the
        // array allocation throw.
        PlotPoint[] actualPoints;
        if (validPoints < points.Length)
        {
            actualPoints = new PlotPoint[validPoints];
            Array.Copy(points, actualPoints, validPoints);
        }
        else
        {
            actualPoints = points;
        }
            
        RenderList.Add(new FastFigureRender
        {
            Brush = brush, Pen = pen, Points = actualPoints,
            StrokeAsBrush = strokeAsBrush, CloseFigure = closeFigure,
            Category = RenderCategory.FastFigure
        });
    }
    /// <summary>
    /// Draws a simple, closed figure with configurable pen/brush and points
    /// </summary>
    /// <param name="brush">Brush for filling</param>
    /// <param name="pen">Pen for borders</param>
    /// <param name="points">Points of the poly gon</param>
    /// <param name="validPoints">Number of valid points within the points array</param>
    /// <param name="strokeAsBrush">Indicates the stroke should be the brush color, not the pen color</param>
    /// <param name="closeFigure">The indicates whether to close the figure.</param>
    public void DrawFastFigure(PlotBrush brush, IRenderPen pen, PlotPoint[] points, int validPoints, 
        bool strokeAsBrush, bool closeFigure = false)
    {
        // Same rule as the IPlotPen overload: a copy is made only when validPoints is below the
        // array length, otherwise the caller's array is shared with the recorded item.
        PlotPoint[] actualPoints;
        if (validPoints < points.Length)
        {
            actualPoints = new PlotPoint[validPoints];
            Array.Copy(points, actualPoints, validPoints);
        }
        else
        {
            actualPoints = points;
        }
            
        RenderList.Add(new FastFigureRender
        {
            Brush = brush, Pen = pen, Points = actualPoints, StrokeAsBrush = strokeAsBrush, CloseFigure = closeFigure,
            Category = RenderCategory.FastFigure
        });
    }

    /// <summary>
    /// Draws a solid/line color 'rectangle' which has points instead of width/height
    /// </summary>
    /// <param name="brush">Brush for filling</param>
    /// <param name="pen">Pen for lines (null means no lines)</param>
    /// <param name="rect">Points defining the figure</param>
    public void DrawRectangle(PlotBrush brush, IPlotPen pen, PlotRectangle rect)
    {
        RenderList.Add(new RenderRectangle { Brush = brush, Pen = pen, Rectangle = rect, Category = RenderCategory.OutlineRectangle });
    }
    
    /// <summary>
    /// Draws a solid/line color 'rectangle' which has points instead of width/height
    /// </summary>
    /// <param name="brush">Brush for filling</param>
    /// <param name="pen">Pen for lines (null means no lines)</param>
    /// <param name="rect">Points defining the figure</param>
    public void DrawRectangleExact(PlotBrush brush, IPlotPen pen, PlotRectangleExact rect)
    {
        RenderList.Add(new RenderRectangleExact { Brush = brush, Pen = pen, Rectangle = rect, Category = RenderCategory.RectangleExact });
    }

    /// <summary>
    /// Draws an elipse 
    /// </summary>
    public void DrawEllipse(PlotBrush brush, IRenderPen pen, PlotPoint point, double horizontalAxis, double verticalAxis)
    {
        RenderList.Add(new RenderEllipse
        {
            Category = RenderCategory.Ellipse,
            Brush = brush, Pen = pen, Point = point, HorizontalAxis = horizontalAxis, 
            VerticalAxis = verticalAxis
        });
    }

    /// <summary>
    /// Draws text to any location, default alignment is TopLeft
    /// Uses the acutal size of the characters when measuring the text
    /// </summary>
    /// <param name="text">Text to draw</param>
    /// <param name="font">Font to use</param>
    /// <param name="textBrush">Brush to use for the text</param>
    /// <param name="x">X coordinate of where to start the text</param>
    /// <param name="y">Y coordinate of where to start the text</param>
    public void DrawText(string text, PlotFont font, PlotBrush textBrush, double x, double y)
    {
        RenderList.Add(new StringRender()
        {
            Category = RenderCategory.RotatedString,
            Text = text, Font = font, Brush = textBrush, X = x, Y = y
        });
    }

    /// <summary>
    /// Pushes a clipping boundary onto the render clip stack.
    /// All rendering operations are clipped to the boundaries of this rectangle.
    /// </summary>
    /// <param name="clipGeometry">The boundaries which define the clip operations</param>
    public void PushClip(PlotRectangle clipGeometry)
    {
        // The clip push is stored as a plain item; whoever replays the list keeps the stack, so
        // each PushClip needs a later PopClip.
        RenderList.Add(new ClipRegion { Region = clipGeometry, Category = RenderCategory.Clip });
    }

    /// <summary>
    /// Pops the top clip region from the render clip stack.
    /// </summary>
    public void PopClip()
    {
        RenderList.Add(new PopClip() { Category = RenderCategory.Clip });
    }

    /// <summary>
    /// Measures the exact width/height of a string
    /// </summary>
    public PlotSize MeasureStringExact(string text, PlotFont font)
    {
        // Angle 0 with true asks the provider for an exact, unrotated measurement.
        return TextMetricProvider.MeasureString(text, font, 0, true);
    }

    /// <summary>
    /// Draws text to any location, with a specific alignment method
    /// Measures the textalignment to align it correctly
    /// </summary>
    public void DrawText(string text, PlotFont font, PlotBrush textBrush, int x, int y, PlotTextAlignment alignment)
    {
        RenderList.Add(new RenderText
        {
            Category = RenderCategory.Text,
            Text = text,
            Font = font,
            Brush = textBrush,
            X = x,
            Y = y,
            Alignment = alignment
        });
    }

    /// <summary>
    /// Pushes on smooth lines
    /// </summary>
    public void PushSmooth()
    {
    }

    /// <summary>
    /// Pops off smooth lines
    /// </summary>
    public void PopSmooth()
    {
    }

    /// <summary>
    /// Pushes turning off the interpolation effect
    /// </summary>
    public void PushInterpolation(bool smooth)
    {
    }

    /// <summary>
    /// Pops off the interpolation effect
    /// </summary>
    public void PopInterpolation()
    {
    }

    /// <summary>
    /// Creates a fast pen recorder, where line drawing is done faster at the loss of 
    ///   custom dash styles, arrow heads and miter joints
    /// </summary>
    public IRenderPen CreatePen(IPlotPen pen)
    {
        // The returned pen wraps the given pen instead of copying it, so it reports that pen's
        // current values when read.
        return new VectorRenderPen(pen);
    }

    /// <summary>
    /// Draw a line. This function is used for every kind of line defined using pens of various colors and sizes.
    /// </summary>
    /// <param name="pen">The pen describing the color and width of the line</param>
    /// <param name="first">Starting point for the line</param>
    /// <param name="second">End point for the line</param>
    public void DrawLine(IRenderPen pen, PlotPoint first, PlotPoint second)
    {
        RenderList.Add(new RenderSimpleLine
        {
            Category = RenderCategory.SimpleLine,
            Pen = pen,
            First = first,
            Second = second
        });
    }

    /// <summary>
    /// Multiple simple line segments
    /// </summary>
    public void DrawLines(IPlotPen pen, PlotLine[] lines)
    {
        RenderList.Add(new RenderLines
        {
            Category = RenderCategory.Lines,
            Pen = pen,
            Lines = lines
        });
    }

    /// <summary>
    /// Draws a solid/line color 'rectangle' which has points instead of width/height
    /// </summary>
    /// <param name="brush">Brush for filling</param>
    /// <param name="pen">Pen for lines (null means no lines)</param>
    /// <param name="rect">Points defining the figure</param>
    public void DrawRectangle(PlotBrush brush, IRenderPen pen, PlotRectangle rect)
    {
        RenderList.Add(new RenderRectangle { Brush = brush, Pen = pen, Rectangle = rect, Category = RenderCategory.OutlineRectangle });
    }

    /// <summary>
    /// Reads Brush, Width and DashStyle from the wrapped pen each time it is asked for them.
    /// </summary>
    private class VectorRenderPen : IRenderPen
    {
        private IPlotPen _pen;

        public VectorRenderPen(IPlotPen pen)
        {
            _pen = pen;
        }

        public PlotBrush Brush => this._pen.Brush;
        public double Width => this._pen.Width;
        public PlotDashStyle DashStyle => this._pen.DashStyle;

        /// <summary>
        /// Does nothing, so disposing this wrapper never disposes the wrapped pen.
        /// </summary>
        public void Dispose(){}
    }
        
    /// <summary>
    /// For disposal
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
    }

    /// <summary>
    /// Pushes on the ability to apply a WPF render fix for sharp lines
    /// </summary>
    public void PushSharpLineFix()
    {
    }

    /// <summary>
    /// Turns off the ability to apply the WPF sharp line fix
    /// </summary>
    public void PopSharpLineFix()
    {
    }

    /// <summary>
    /// Adds a section marker to the renderering
    /// </summary>
    public void AddSectionMarker(RenderSection section)
    {
        // Section markers go into the same list, so their position among the draw items shows
        // where each section starts.
        RenderList.Add(new SectionMarkerRender
        {
            Section = section, 
            Category = RenderCategory.Section
        });
    }

    /// <summary>
    /// Draws the given Png data at the provided rectangle position
    /// </summary>
    public void DrawPng(byte[] imageData, PlotRectangle lastRect)
    {
    }
}
