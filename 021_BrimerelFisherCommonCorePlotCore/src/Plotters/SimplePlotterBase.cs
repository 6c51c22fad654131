using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.PlotCore.Renderers;
using System.Collections.ObjectModel;
using System.Xml.Linq;


namespace BrimerelFisher.CommonCore.PlotCore.Plotters
{

    /// <summary>
    /// Class abstract base class for all 2D plotters
    /// </summary>
    public abstract class SimplePlotterBase<T> : Interfaces.IAnnotatable
        where T : GraphPlotBase, new()
    {
        #region Properties

        /// <summary>
        /// Property: Image render interface for PNG, JPEG and TIFF.
        /// </summary>
        protected Interfaces.IRenderImage ImageRender
        {
            // Optional; when null, every bitmap render method returns without writing anything to
            // the stream.
            get;
            set;
        }

        /// <summary>
        /// Property: Graph plot control (derived class).
        /// </summary>
        protected T Plot
        {
            get;
        }

        /// <summary>
        /// Property: HeaderManager object.
        /// </summary>
        protected HeadingManager HeaderManager
        {
            get;
            private set;
        }
        /// <summary>
        /// Property: Annotation Manager.
        /// </summary>
        protected AnnotationManager AnnotationManager
        {
            get;
        }
        /// <summary>
        /// Property: Graphic Marker Manager object.
        /// </summary>
        protected GraphicMarkerManager MarkerManager
        {
            get;
        }

        /// <summary>
        /// Property: Cursor translator object.
        /// </summary>
        [Browsable(false)]
        public CursorInput CursorTranslator
        {
            get;
            protected set;
        }

        /// <summary>
        /// Property: Color of the background.
        /// </summary>
        [Category("Graph-Properties"),
         Description("Background brush for the plot.")]
        public PlotBrush Background
        {
            get;
            set;
        }

        /// <summary>
        /// Font family name.
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue("Arial"),
         Description("Font Family Name")]
        public string FontFamilyName
        {
            get;
            set;
        }

        /// <summary>
        /// Maximum font size (inch).
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(0.16),
         Description("Maximum font size (inch)")]
        public double MaximumFontSize
        {
            get;
            set;
        }

        /// <summary>
        /// Minimum font size (inch).
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(0.13),
         Description("Minimum font size (inch)")]
        public double MinimumFontSize
        {
            get;
            set;
        }

        /// <summary>
        /// Color of labels in the plot heading.
        /// </summary>
        [Category("Graph-Properties"),
         Description("Color used for labels (prefixes) in the plot heading")]
        public PlotColor HeadingLabelColor
        {
            get;
            set;
        }

        /// <summary>
        /// Color of values in the plot heading.
        /// </summary>
        [Category("Graph-Properties"),
         Description("Color used for values in the plot heading")]
        public PlotColor HeadingValueColor
        {
            get;
            set;
        }

        /// <summary>
        /// Color of scan filter in the plot heading.
        /// </summary>
        [Category("Graph-Properties"),
         Description("Color used for scan filter in the plot heading")]

        public PlotColor HeadingFilterColor
        {
            get;
            set;
        }

        /// <summary>
        /// Color of the grid lines
        /// </summary>
        [Category("Graph-Properties"),
         Description("Color of the Axis grid lines")]
        public PlotColor AxisGridLineColor
        {
            get
            {
                return Plot.AxisGridLineColor;
            }
            set
            {
                Plot.AxisGridLineColor = value;
            }
        }
        /// <summary>
        /// Color of the Axis line
        /// </summary>
        [Category("Graph-Properties"),
         DesignerSerializationVisibility (DesignerSerializationVisibility.Visible),
         Description("Color of the Axis line")]
        public PlotColor AxisLineColor
        {
            get
            {
                return Plot.AxisLineColor;
            }
            set
            {
                Plot.AxisLineColor = value;
            }
        }
        /// <summary>
        /// Thickness of the Axis line
        /// </summary>
        [Category("Graph-Properties"),
            DefaultValue(0),
            Description("Thickness of the Axis line")]
        public int AxisLineThickness
        {
            get
            {
                return (int)Plot.AxisLineThickness;
            }
            set
            {
                Plot.AxisLineThickness = value;
            }
        }
        /// <summary>
        /// Color of the Axis name.
        /// </summary>
        [Category("Graph-Properties"),
         Description("Color of the Axis name")]
        public PlotColor AxisNameColor
        {
            get
            {
                return Plot.AxisNameColor;
            }
            set
            {
                Plot.AxisNameColor = value;
            }
        }
        /// <summary>
        /// Color of the Axis numeric values or category labels.
        /// </summary>
        [Category("Graph-Properties"),
         Description("Color of the Axis numeric values or category labels")]
        public PlotColor AxisValueColor
        {
            get
            {
                return Plot.AxisValueColor;
            }
            set
            {
                Plot.AxisValueColor = value;
            }
        }

        /// <summary>
        /// color for amplifier lines >2% of full scale axis
        /// </summary>
        [Category("Graph-Properties"),
         Description("color of lines showing amplified regions.")]
        public PlotColor AmplifierLineColor
        {
            get
            {
                return Plot.AmplifierLineColor;
            }
            set
            {
                Plot.AmplifierLineColor = value;
            }
        }

        /// <summary>
        /// color for scale factor text above amplified regions
        /// </summary>
        [Category("Graph-Properties"),
         Description("Color of scale factor text above amplified regions.")]
        public PlotColor AmplifierTextColor
        {
            get
            {
                return Plot.AmplifierTextColor;
            }
            set
            {
                Plot.AmplifierTextColor = value;
            }
        }

        /// <summary>
        /// Normalization mode
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(NormalMode.PercentBase),
         Description("Method of automatic normalization")]
        public NormalMode NormalMode
        {
            get
            {
                return Plot.NormalMode;
            }
            set
            {
                Plot.NormalMode = value;
            }
        }

        /// <summary>
        /// X axis offset
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(false),
         Description("Flag: X axis is offset from data")]
        public bool XOffset
        {
            get
            {
                return Plot.IsXAxisOffset();
            }
            set
            {
                // Keeps the current Y offset flag and changes only the X flag.
                Plot.SetAxisOffsetsFlags(value, Plot.IsYAxisOffset());
            }
        }

        /// <summary>
        /// Y axis offset
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(false),
         Description("Flag: Y axis is offset from data")]
        public bool YOffset
        {
            get
            {
                return Plot.IsYAxisOffset();
            }
            set
            {
                // Keeps the current X offset flag and changes only the Y flag.
                Plot.SetAxisOffsetsFlags(Plot.IsXAxisOffset(), value);
            }
        }

        /// <summary>
        /// Use percentage Y scale
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(true),
         Description("Use % of base value for Y scale (else use absolute values)")]
        public bool PercentYScale
        {
            get { return Plot.PercentYScale; }
            set { Plot.PercentYScale = value; }
        }

        /// <summary>
        /// Minimum Y value, as a percentage of base value
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(0.0),
         Description("Minimum Y value, as a % of base value")]
        public double PercentBaseMinY
        {
            get { return Plot.YAxisMinimum; }
            set { Plot.YAxisMinimum = value; }
        }
        /// <summary>
        /// Maximum Y value, as a percentage of base value
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(100.0),
         Description("Maximum Y value, as a % of base value")]
        public double PercentBaseMaxY
        {
            get { return Plot.YAxisMaximum; }
            set { Plot.YAxisMaximum = value; }
        }
        /// <summary>
        /// Exponential Y scale
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(false),
         Description("Show values on Y axis in E format, such as 1.0E6")]
        public bool ExponentialYScale
        {
            get { return Plot.ExponentialYScale; }
            set { Plot.ExponentialYScale = value; }
        }

        /// <summary>
        /// X Axis name
        /// </summary>
        [Category("Graph-Properties"),
         Description("Name to show on X Axis")]
        public string XAxisName
        {
            get { return Plot.XAxisName; }
            set { Plot.XAxisName = value; }
        }
        /// <summary>
        /// Y Axis name
        /// </summary>
        [Category("Graph-Properties"),
         Description("Name to show on Y Axis")]
        public string YAxisName
        {
            get { return Plot.YAxisName[0]; }
            set
            {
                // The name is written to both the absolute and the relative name slot, so it shows
                // whichever Y scale is active; the getter returns only slot 0.
                Plot.SetYAxis(Plot.ShowYAxis, value, Plot.YNameFrequency, GraphPlotBase.NameIndex.AbsoluteNameIndex);
                Plot.SetYAxis(Plot.ShowYAxis, value, Plot.YNameFrequency, GraphPlotBase.NameIndex.RelativeNameIndex);
            }
        }

        /// <summary>
        /// m/z baseline method
        /// </summary>
        [Category("Graph-Properties"),
         Description("Method of auto scaling")]
        public BaseMode BaseMode
        {
            get
            {
                return Plot.BaseMode;
            }
            set
            {
                Plot.BaseMode = value;
            }
        }

        /// <summary>
        /// Flag: scale all overlaid or stacked plots the same
        /// </summary>
        [Category("Graph-Properties"),
         Description("If set, apply same scaling to all overlaid or stacked plots")]
        public bool ScaleAllSame
        {
            get
            {
                return Plot.ScaleAllSame;
            }
            set
            {
                Plot.ScaleAllSame = value;
            }
        }

        /// <summary>
        /// Gradient color
        /// </summary>
        [Category("Graph-Properties"),
         Description("The color for gradient fill of the background")]
        public PlotColor BackgroundGradientColor
        {
            get
            {
                return Plot.PlotBackgroundGradientColor;
            }
            set
            {
                Plot.PlotBackgroundGradientColor = value;
            }
        }

        /// <summary>
        /// Flag: gradient fill the background
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(false),
         Description("If set: gradient fill the background")]
        public bool BackgroundGradientFill
        {
            get
            {
                return Plot.PlotBackgroundGradientFill;
            }
            set
            {
                Plot.PlotBackgroundGradientFill = value;
            }
        }

        /// <summary>
        /// Gradient fill mode
        /// </summary>
        [Category("Graph-Properties"),
         Description("Direction of gradient fill for the background")]
        public TiledGraph.LinearGradientMode BackgroundGradientMode
        {
            get
            {
                return Plot.PlotBackgroundGradientMode;
            }
            set
            {
                Plot.PlotBackgroundGradientMode = value;

            }
        }



        /// <summary>
        /// X Axis split flag
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(false),
         Description("Flag: X axis is split, into several equal sub ranges")]
        public bool SplitAxis
        {
            get
            {
                return Plot.IsXAxisSplit;
            }
            set
            {
                Plot.IsXAxisSplit = value;
            }
        }
        /// <summary>
        /// Number of X axis splits, when SplitAxis is set.
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(2),
         Description("Number of divisions of split X Axis")]
        public int Divisions
        {
            get
            {
                return Plot.NumberOfXAxisSplits;
            }
            set
            {
                Plot.NumberOfXAxisSplits = value;
            }
        }
        /// <summary>
        /// Format provider for number formatting.
        /// </summary>
        public IFormatProvider FormatProvider
        {
            get
            {
                return Plot.FormatProvider;
            }
            set
            {
                Plot.FormatProvider = value;
            }
        }
        /// <summary>
        /// Peaks, for labeling.
        /// </summary>
        [Browsable(false)]
        public ItemCollection<IPeakAccess> Peaks
        {
            get;
            private set;
        }
        /// <summary>
        /// Graphic Marker collection.
        /// </summary>
        public ReadOnlyCollection<GraphicMarker> GraphicMarkers
        {
            get
            {
                return MarkerManager.Markers;
            }
        }
        /// <summary>
        /// Text Annotation collection.
        /// </summary>
        public ReadOnlyCollection<TextLabel> TextAnnotations
        {
            get {
                return AnnotationManager.Labels;
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor
        /// </summary>
        protected SimplePlotterBase()
        {
            // Plot must exist before the managers below, because each of them is bound to it.
            Plot = new T();
            HeaderManager = new HeadingManager(Plot);
            AnnotationManager = new AnnotationManager { GraphPlot = Plot };
            MarkerManager = new GraphicMarkerManager { GraphPlot = Plot };
            CursorTranslator = new CursorInput();
            // Ties the cursor translator to the plot; a derived class that replaces
            // CursorTranslator must assign it again.
            Plot.AssignCursorInput(CursorTranslator);
            Peaks = new ItemCollection<IPeakAccess> ();
            Background = new PlotSolidColorBrush(PlotColor.White);
            MinimumFontSize = 0.13;
            MaximumFontSize = 0.16;
            FontFamilyName = "Arial";
            HeadingLabelColor = PlotColor.Black;
            HeadingValueColor = PlotColor.Blue;
            HeadingFilterColor = PlotColor.Red;
            // Sets a minimum drawing size for plot tiles at construction.
            Plot.SetTileMinDrawingSize(50, 5);
        }

        #endregion

        #region Draw

        /// <summary>
        /// Create SVG for a plot
        /// </summary>
        /// <param name="width">width of virtual Cavas to be drawn in pixels</param>
        /// <param name="height">height of virtual canvas to be drawn</param>
        /// <param name="provider">text measurement and formatting provider</param>
        /// <returns>SvgData container object with xml for the SVG render group and dimensions object.</returns>
        public SvgData RenderSvgData(int width,
                                     int height,
                                     ITextMetricProvider provider)
        {
            using (var svgRender = new SvgRender(width, height, provider))
            {
                Draw(svgRender, width, height);
                // Optimization runs after drawing and before the data is read, so the returned
                // SvgData already holds the optimized output.
                svgRender.Optimize(true, true);
                return (svgRender.GetSvgData());
            }
        }

        /// <summary>
        /// Create SVG (Scaleable Vector Graphics) as a stream
        /// </summary>
        /// <param name="stream">Output stream.</param>
        /// <param name="width">width of virtual Cavas to be drawn in pixels</param>
        /// <param name="height">height of virtual canvas to be drawn</param>
        /// <param name="provider">text measurement and formatting provider</param>
        /// <param name="saveOptions">SvgDocument output formatting options (defaults to unformatted)</param>
        public void RenderSvg(Stream stream,
                              int width,
                              int height,
                              ITextMetricProvider provider,
                              SaveOptions saveOptions = SaveOptions.DisableFormatting)
        {
            // Shares the optimized SVG path with RenderSvgString.
            var svgData = RenderSvgData(width, height, provider);
            svgData.CreateSvgDocument().Save(stream, saveOptions);

        }

        /// <summary>
        /// Create SVG (Scaleable Vector Graphics) as an xml string
        /// </summary>
        /// <param name="width">width of virtual Cavas to be drawn in pixels</param>
        /// <param name="height">height of virtual canvas to be drawn</param>
        /// <param name="provider">text measurement and formatting provider</param>
        /// <param name="saveOptions">SvgDocument output formatting options (defaults to unformatted)</param>
        public string RenderSvgString(int width,
                                      int height,
                                      ITextMetricProvider provider,
                                      SaveOptions saveOptions = SaveOptions.DisableFormatting)
        {
            var svgData = RenderSvgData(width, height, provider);
            return (svgData.CreateSvgDocument().ToString(saveOptions));
        }

        /// <summary>
        /// Create HTML canvas markup for a plot
        /// </summary>
        /// <param name="width">width of virtual Cavas to be drawn in pixels</param>
        /// <param name="height">height of virtual canvas to be drawn</param>
        /// <returns>String containing Html code to draw plot</returns>
        public string RenderHtmlString(int width, int height)
        {
            StringBuilder strbuf = new StringBuilder();
            
            using (var htmlRender = new HtmlCanvasRender(strbuf, width, height))
            {
                Draw(htmlRender, width, height);
                // Here the string is read inside the using block, before the renderer is disposed;
                // MapPlotter reads it after disposal.
                return strbuf.ToString();
            }
        }

        /// <summary>
        /// Create PNG image for a plot
        /// </summary>
        /// <param name="stream">Destination stream.</param>
        /// <param name="width">width of image to be generated.</param>
        /// <param name="height">height of image to be generated</param>
        /// <remarks>PNG requires that Carbon be referenced in the main app.</remarks>
        public void RenderPng(Stream stream, int width, int height)
        {
            if (ImageRender != null)
            {
                // Binds the virtual Draw so the image renderer draws through any derived override.
                ImageRender.Draw = Draw;
                ImageRender.RenderPng(stream, width, height);
            }
        }

        /// <summary>
        /// Create JPEG image for a plot
        /// </summary>
        /// <param name="stream">Destination stream.</param>
        /// <param name="width">width of image to be generated.</param>
        /// <param name="height">height of image to be generated</param>
        /// <remarks>JPEG requires that Carbon be referenced in the main app.</remarks>
        public void RenderJpeg(Stream stream, int width, int height)
        {
            if (ImageRender != null)
            {
                ImageRender.Draw = Draw;
                ImageRender.RenderJpeg(stream, width, height);
            }
        }

        /// <summary>
        /// Create BMP image for a plot
        /// </summary>
        /// <param name="stream">Destination stream.</param>
        /// <param name="width">width of image to be generated.</param>
        /// <param name="height">height of image to be generated</param>
        public void RenderBmp(Stream stream, int width, int height)
        {
            // Without an image renderer this writes nothing and gives no error.
            if (ImageRender != null)
            {
                ImageRender.Draw = Draw;
                ImageRender.RenderBmp(stream, width, height);
            }
        }

        /// <summary>
        /// Create TIFF image for a plot
        /// </summary>
        /// <param name="stream">Destination stream.</param>
        /// <param name="width">width of image to be generated.</param>
        /// <param name="height">height of image to be generated</param>
        /// <remarks>TIFF requires that Carbon be referenced in the main app.</remarks>
        public void RenderTiff(Stream stream, int width, int height)
        {
            if (ImageRender != null)
            {
                ImageRender.Draw = Draw;
                ImageRender.RenderTiff(stream, width, height);
            }
        }

        /// <summary>
        /// Method to allow derived plotters to do additional processing before draw.
        /// </summary>
        /// <param name="width">Width of rendering canvas in pixels.</param>
        /// <param name="height">Height of rendering canvas in pixels.</param>
        protected virtual void PrepareForDraw(int width, int height)
        {
        }

        /// <summary>
        /// Apply the background brush to the plot
        /// </summary>
        /// <param name="plotBrush">PlotBrush object.</param>
        private void SetBackground(PlotBrush plotBrush)
        {
            var linearGradientBrush = plotBrush as PlotLinearGradientBrush;
            if (linearGradientBrush != null)
            {
                Plot.PlotBackgroundColor = linearGradientBrush.Color;
                Plot.PlotBackgroundGradientColor = linearGradientBrush.GradientColor;
                Plot.PlotBackgroundGradientMode = TiledGraph.LinearGradientMode.Diagonal;
                Plot.PlotBackgroundGradientFill = true;
            }
            else
            {
                var plotSolid = plotBrush as PlotSolidColorBrush;
                if (plotSolid != null)
                {
                    Plot.PlotBackgroundColor = plotSolid.Color;
                    Plot.PlotBackgroundGradientFill = false;
                }
            }
        }

        /// <summary>
        /// Draw (main path)
        /// </summary>
        /// <param name="plotRender">target</param>
        /// <param name="width">width of device</param>
        /// <param name="height">height of device</param>
        public virtual void Draw(Interfaces.IPlotRender plotRender, int width, int height)
        {
            // Draw the control
            SetBackground(Background);
            // Order matters: the background and fonts are set first, then annotations, markers and
            // the heading, then the derived hook, and the region is assigned just before drawing.
            Plot.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
            SetAnnotation();
            SetMarkers();
            HeaderManager.SetHeader();

            // Runs after the managers are applied, so a derived plotter sees the current
            // annotations and heading.
            PrepareForDraw(width, height);
            Plot.RectangleRegion = new PlotRectangle(0, 0, width, height);
            Plot.Draw(plotRender);

        }

        /// <summary>
        /// Reset zoom scaling
        /// </summary>
        public virtual void ResetZoom()
        {

            Plot.ResetScaling();
        }

        #endregion

        #region Annotation

        /// <summary>
        /// Sets the test of the time and magnitude annotation based on the passed in annotation object
        /// </summary>
        protected virtual void SetAnnotation()
        {
            // Rebinds the manager to Plot before applying annotations.
            AnnotationManager.GraphPlot = Plot;
            AnnotationManager.AnnotationSet();
        }
        #endregion

        #region Graphic Markers

        /// <summary>
        /// Sets the graphic markers based on the set of graphic markers saved in the object
        /// </summary>
        protected virtual void SetMarkers()
        {
            // Rebinds the manager to Plot before applying markers.
            MarkerManager.GraphPlot = Plot;
            MarkerManager.GraphicMarkerSet();
        }

        /// <summary>
        /// Update an annotation.
        /// </summary>
        /// <param name="attribute">Attributes object.</param>
        public void UpdateAnnotation(Interfaces.IAnnotationAttribute attribute)
        {
            // A null attribute is ignored.
            if (attribute != null)
            {
                AnnotationManager.AnnotationUpdate(attribute);
            }
        }

        /// <summary>
        /// Adds an annotation to the list of current text annotations
        /// </summary>
        /// <param name="annotationAttribute">annotation attribute object</param>
        /// <param name="valuesX">Double range of X axis Values</param>
        /// <param name="valuesY">Double range of Y axis Values</param>
        /// <param name="traceId">Track id</param>
        public void AddAnnotation(AnnotationAttribute annotationAttribute, DoubleRange valuesX, DoubleRange valuesY, int traceId)
        {
            // The attribute is applied before the handler runs, so the new annotation uses it.
            this.AnnotationManager.AnnotationUpdate(annotationAttribute);
            this.AnnotationManager.AnnotationHandler(valuesX, valuesY, traceId);
        }

        /// <summary>
        /// Update an graphic marker
        /// </summary>
        /// <param name="attribute">Attributes object</param>
        public void UpdateGraphicMarker(Interfaces.IGraphicMarkerAttribute attribute)
        {
            if (attribute != null)
            {
                MarkerManager.GraphicMarkerUpdate(attribute);
            }
        }
        /// <summary>
        /// Replace all graphic markers with this new set.
        /// </summary>
        /// <param name="markers">Collection of graphic markers to be added.</param>
        public void ReplaceAllGraphicMarkers(IList<GraphicMarker> markers)
        {
            MarkerManager.ReplaceAll(markers);
        }

        /// <summary>
        /// Remove a text annotation.
        /// </summary>
        /// <param name="toRemove">Text label to be removed.</param>
        public void RemoveTextAnnotation(TextLabel toRemove)
        {
            this.AnnotationManager.Remove(toRemove);
        }

        /// <summary>
        /// Replace all text annotations with this new set.
        /// </summary>
        /// <param name="annotations">Collection of annotations to add.</param>
        public void ReplaceAllTextAnnotations(System.Collections.Generic.IList<TextLabel> annotations)
        {
            this.AnnotationManager.ReplaceAll(annotations);
        }

        /// <summary>
        /// Sets a custom heading around the graph.
        /// </summary>
        /// <param name="headerPosition">Position where the text needs to be set.</param>
        /// <param name="textBlock">Object containing the attributes of the text.</param>
        /// <param name="toTop">boolean signifying whether to scale the header to as close top.</param>
        /// <param name="toBottom">boolean signifying whether to scale the header to as close bottom.</param>
        public virtual void SetHeading(HeadingManager.HeaderPosition headerPosition, TextBlock textBlock,
                                        bool toTop = false,
                                        bool toBottom = false)
        {
            if (HeaderManager != null)
            {
                // Rebinds the heading manager to the current plot before the header is set.
                HeaderManager.GraphPlot = Plot;
                HeaderManager.SetHeader(headerPosition, textBlock, toTop, toBottom);
            }
        }
        /// <summary>
        /// Clear all heading text
        /// </summary>
        public void ClearHeaders()
        {
            if (HeaderManager != null)
            {
                // Clears headings by replacing the manager with a fresh one bound to Plot rather
                // than removing entries; the next call sets the empty header.
                HeaderManager = new HeadingManager(Plot);
                HeaderManager.SetHeader();
            }
        }

        #endregion
    }
}
