namespace BrimerelFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// The drawing graphics object.
    /// </summary>
    public interface IPlotRender
    {
        /// <summary>
        /// Handles the drawing of a gradient rectangle.
        /// </summary>
        /// <param name="firstColor">First color of the gradient.</param>
        /// <param name="secondColor">Second color of the gradient.</param>
        /// <param name="gradientMode">Linear gradient mode.</param>
        /// <param name="rectangle">Rectangle area to be drawn.</param>
        void DrawGradientRectangle(PlotColor firstColor, PlotColor secondColor,
            PlotLinearGradientMode gradientMode, PlotRectangle rectangle);

        /// <summary>
        /// Handles the drawing of a filled rectangle.
        /// </summary>
        /// <param name="fillColor">Fill Color of the rectangle.</param>
        /// <param name="rectangle">Object for defining a rectangle referenced in the Plot.</param>
        void DrawFilledRectangle(PlotColor fillColor, PlotRectangle rectangle);

        /// <summary>
        /// Handles the measurement of a text string.
        /// </summary>
        /// <param name="text">Text string.</param>
        /// <param name="font">Plot Font.</param>
        /// <param name="angle">Angle of the text drawing reference axis.</param>
        /// <param name="format">Format of the string.</param>       
        /// <returns>Size of a string for a given font.</returns>
        PlotSize MeasureRotatedString(string text, PlotFont font, float angle, PlotStringFormat format);

        /// <summary>
        /// Handles the drawing of a line.
        /// </summary>
        /// <param name="pen">Line Pen.</param>
        /// <param name="first">First point on the line.</param>
        /// <param name="second">Second point on the line.</param>
        void DrawLine(IPlotPen pen, PlotPoint first, PlotPoint second);

        /// <summary>
        /// Handles the drawing of multiple lines.
        /// </summary>
        /// <param name="pen">Line Pen.</param>
        /// <param name="lines">Collection of Plot Line type.</param>
        void DrawLines(IPlotPen pen, PlotLine[] lines);

        /// <summary>
        /// Handles the drawing of a path.
        /// </summary>
        /// <param name="brush">Graphic brush.</param>
        /// <param name="pen">Line Pen.</param>
        /// <param name="path">Line Path.</param>
        void DrawPathGeometry(PlotBrush brush, IPlotPen pen, PlotPathGeometry path);

        /// <summary>
        /// Handles the drawing a rotated string.
        /// </summary>
        /// <param name="text">Text string.</param>
        /// <param name="font">Plot Font.</param>
        /// <param name="angle">Angle of the text drawing reference axis.</param>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <param name="brush">Graphic brush.</param>
        /// <param name="format">Format of the string.</param>
        void DrawRotatedString(string text, PlotFont font, float angle, float x, float y, PlotBrush brush, PlotStringFormat format);

        /// <summary>
        /// Handles the drawing of a fast figure.
        /// </summary>
        /// <param name="brush">Graphic brush.</param>
        /// <param name="pen">Line Pen.</param>
        /// <param name="points">Collection of Plot Point type.</param>
        /// <param name="validPoints">Number of valid points.</param>
        /// <param name="strokeAsBrush">StrokeAs brush flag.</param>
        /// <param name="closeFigure">flag to close the figure</param>
        void DrawFastFigure(PlotBrush brush, IPlotPen pen, PlotPoint[] points, int validPoints, bool strokeAsBrush, bool closeFigure = false);

        /// <summary>
        /// Handles the drawing of a fast figure.
        /// </summary>
        /// <param name="brush">Graphic brush.</param>
        /// <param name="pen">Line Pen.</param>
        /// <param name="points">Collection of Plot Point type.</param>
        /// <param name="validPoints">Number of valid points.</param>
        /// <param name="strokeAsBrush">StrokeAs brush flag.</param>
        /// <param name="closeFigure">flag to close the figure</param>
        void DrawFastFigure(PlotBrush brush, IRenderPen pen, PlotPoint[] points, int validPoints, bool strokeAsBrush = false, bool closeFigure = false);

        /// <summary>
        /// Handles the drawing of a rectangle.
        /// </summary>
        /// <param name="brush">Graphic brush.</param>
        /// <param name="pen">Line Pen.</param>
        /// <param name="rect">Object for defining a rectangle referenced in the Plot.</param>
        void DrawRectangle(PlotBrush brush, IPlotPen pen, PlotRectangle rect);

        /// <summary>
        /// Handles the drawing of a rectangle.
        /// </summary>
        /// <param name="brush">Graphic brush.</param>
        /// <param name="pen">Line Pen.</param>
        /// <param name="rect">Object for defining a rectangle referenced in the Plot.</param>
        void DrawRectangleExact(PlotBrush brush, IPlotPen pen, PlotRectangleExact rect);

        /// <summary>
        /// Handles the drawing of an ellipse.
        /// </summary>
        /// <param name="brush">Graphic brush.</param>
        /// <param name="pen">Line Pen.</param>
        /// <param name="point">Center of the ellipse.</param>
        /// <param name="horizontalAxis">Horizontal axis distance.</param>
        /// <param name="verticalAxis">Vertical axis distance.</param>
        void DrawEllipse(PlotBrush brush, IRenderPen pen, PlotPoint point, double horizontalAxis, double verticalAxis);

        /// <summary>
        /// Handles the drawing of a text string.
        /// </summary>
        /// <param name="text">Text string.</param>
        /// <param name="font">Plot Font.</param>
        /// <param name="textBrush">Text string graphic brush.</param>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        void DrawText(string text, PlotFont font, PlotBrush textBrush, double x, double y);

        /// <summary>
        /// Handles the pushing of a clipping geometry section of the plot.
        /// </summary>
        /// <param name="clipGeometry">Plot Rectangle.</param>
        void PushClip(PlotRectangle clipGeometry);

        /// <summary>
        /// Handles the popping of a clipping geometry section of the plot.
        /// </summary>
        void PopClip();

        /// <summary>
        /// Handles the measurement of a text string.
        /// </summary>
        /// <param name="text">Text string.</param>
        /// <param name="font">Plot Font.</param>
        /// <returns>Size of a string for a given font.</returns>
        PlotSize MeasureStringExact(string text, PlotFont font);
        /// <summary>
        /// Handles the drawing of a text string.
        /// </summary>
        /// <param name="text">Text string.</param>
        /// <param name="font">Plot Font.</param>
        /// <param name="textBrush">Text string graphic brush.</param>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <param name="alignment">Align the string to the near, center or far of the coordinate value.</param>
        void DrawText(string text, PlotFont font, PlotBrush textBrush, int x, int y, PlotTextAlignment alignment);
        /// <summary>
        /// Handles the pushing of a smoothing mode.
        /// </summary>
        void PushSmooth();
        /// <summary>
        /// Handles the popping of a smoothing mode.
        /// </summary>
        void PopSmooth();
        /// <summary>
        /// Handles the pushing of a interpolation mode.
        /// </summary>
        /// <param name="smooth">Smoothing flag.</param>
        void PushInterpolation(bool smooth);
        /// <summary>
        /// Handles the popping of an interpolation mode.
        /// </summary>
        void PopInterpolation();

        /// <summary>
        /// Handles the creation of a pen.
        /// </summary>
        /// <param name="pen">Interface for a pen.</param>
        /// <returns>Render pen</returns>
        IRenderPen CreatePen(IPlotPen pen);
        
        /// <summary>
        /// Handles the drawing of a line.
        /// </summary>
        /// <param name="pen">Line Pen.</param>
        /// <param name="first">First point on the line.</param>
        /// <param name="second">Second point on the line.</param>
        void DrawLine(IRenderPen pen, PlotPoint first, PlotPoint second);


        /// <summary>
        /// Handles the drawing of a rectangle.
        /// </summary>
        /// <param name="brush">Graphic brush.</param>
        /// <param name="pen">Line Pen.</param>
        /// <param name="rect">Object for defining a rectangle referenced in the Plot.</param>
        void DrawRectangle(PlotBrush brush, IRenderPen pen, PlotRectangle rect);

        /// <summary>
        /// Gets a true when the properties accurately report the text sizes.
        /// </summary>
        bool HasAccurateTextMetrics {get { return true; } }
        /// <summary>
        /// Gets the Id string describing the render object
        /// </summary>
        string Id { get { return "Unknown"; }}
        /// <summary>
        /// Gets a value indicating whether to apply WPF Render Fixes
        /// </summary>
        bool ApplyWpfRenderFixes { get; }
        /// <summary>
        /// Adds a section marker to the output for tracing which items are where
        /// </summary>
        /// <param name="section">name of section to be marked</param>
        void AddSectionMarker(RenderSection section)
        {
            
        }
        /// <summary>
        /// Handles the drawing of an png file using a stored png image.
        /// </summary>
        /// <param name="imageData">Byte array of image data</param>
        /// <param name="lastRect">Plot Rectangle.</param>
        void DrawPng(byte[] imageData, PlotRectangle lastRect)
        {
            
        }
        /// <summary>
        /// Pushes sharp line drawing mode if supported
        /// </summary>
        void PushSharpLineFix();
        /// <summary>
        /// Pops sharp line drawing mode if supported
        /// </summary>
        void PopSharpLineFix();
    }
}
