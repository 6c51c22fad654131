using System;
using System.ComponentModel;
using System.Text;
using System.Xml.Linq;

using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;

namespace BrimerelFisher.CommonCore.PlotCore.Plotters
{
    /// <summary>
    /// Plotter for 2D data maps.
    /// </summary>
    public class MapPlotter : SimplePlotterBase<MapGraph>
    {
        /// <summary>
        /// Holds the map data source that every zoom, pan and draw call in this class works on; the
        /// Map setter rejects null, so it is never null after construction.
        /// </summary>
        private DataSourceMapPlot _mapPlot = new DataSourceMapPlot();

        private PlotColor _retentionTimeMarkerColor = PlotColor.Red;
        private int _retentionTimeMarkerThickness = 0;
        private bool _panEnabled = false;

        /// <summary>
        /// Initializes a new instance of the MapPlotter class.
        /// </summary>
        public MapPlotter()
        {
            // Bitmap output of the map is produced through a PNG image factory attached to the
            // data source.
            Map.ImageCreator = new Renderers.PngImageFactory();
            // Replaces the cursor translator created by the base constructor, and the next line
            // re-assigns it to Plot so that Plot and CursorTranslator share this new instance.
            CursorTranslator = new CursorInput();
            Plot.AssignCursorInput(CursorTranslator);
        }

        /// <summary>
        /// Data Source.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
        public DataSourceMapPlot Map
        {
            get
            {
                return _mapPlot;
            }
            set
            {
                // Rejecting null here keeps _mapPlot non-null, so the zoom methods can call it
                // without a check.
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                _mapPlot = value;
            }
        }

        /// <summary>
        /// Color for retention time marker lines
        /// </summary>
        [Category("Graph-Properties"), Description("Color of selected retention time marker")]
        public PlotColor RetentionTimeMarkerColor
        {
            get { return _retentionTimeMarkerColor; }
            set { _retentionTimeMarkerColor = value; }
        }

        /// <summary>
        /// Thickness of retention time marker lines
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(0),
         DesignerSerializationVisibility (DesignerSerializationVisibility.Visible),
         Description("Thickness of selected retention time marker")]
        public int RetentionTimeMarkerThickness
        {
            get { return _retentionTimeMarkerThickness; }
            set { _retentionTimeMarkerThickness = value; }
        }

        /// <summary>
        /// Flag: If set, scale the size of each data point with intensity.
        /// </summary>
        [Category("Graph"),
         Description("If set, larger points are drawn (eliptical) for higher intensities")]
        public bool EnhancePointSize
        {
            get { return _mapPlot.EnhanceSize; }
            set { _mapPlot.EnhanceSize = value; }
        }

        /// <summary>
        /// Pan range.
        /// </summary>
        /// <param name="percentage">percentage (or -1) to specify range.</param>
        /// <param name="forward">Direction of pan.</param>
        public void Pan(double percentage, bool forward)
        {
            // A percentage of exactly -1 is a command rather than a range: it flips PanEnabled and
            // moves nothing.
            if (percentage == -1.0)
            {
                _panEnabled = !_panEnabled;
                return;
            }
            // Pans within the full data extent, from XAxisDataMin to XAxisDataMax, so the shown
            // range is bounded by the data.
            if (_mapPlot != null)
                _mapPlot.PanXRange(percentage, forward,
                    new DoubleRange(Map.XAxisDataMin, Map.XAxisDataMax)
                    );
        }

        /// <summary>
        /// Pan range.
        /// </summary>
        /// <param name="start">Start of X axis range to be shown.</param>
        /// <param name="end">End of X axis range to be shown.</param>
        public void Pan(double start, double end)
        {
            if (_mapPlot != null)
                _mapPlot.PanXRange(start, end);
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
            
            // The renderer writes into strbuf; the buffer is read only after the using block, once
            // the renderer has been disposed and has had the chance to flush its output.
            using (var htmlRender = new Renderers.HtmlCanvasRender(strbuf, width, height))
            {
                var rectangle = new PlotRectangle(0, 0, width, height);
                Draw(rectangle, htmlRender);
            }
            return strbuf.ToString();
        }

        /// <summary>
        /// Create SVG (Scaleable Vector Graphics) markup for a plot
        /// </summary>
        /// <param name="width">width of virtual Cavas to be drawn in pixels</param>
        /// <param name="height">height of virtual canvas to be drawn</param>
        /// <param name="provider">text measurement and formatting provider</param>
        /// <param name="saveOptions">SvgDocument output formatting options (defaults to unformatted)</param>
        /// <returns>String containing SVG code to draw plot</returns>
        public string RenderSvgString(int width,
                                      int height,
                                      Renderers.ITextMetricProvider provider,
                                      SaveOptions saveOptions = SaveOptions.DisableFormatting)
        {
            // Unlike the base RenderSvgData, this path draws through the map-specific Draw and
            // does not call Optimize, so the SVG is emitted unoptimized.
            using (var svgRender = new Renderers.SvgRender(width, height, provider))
            {
                var rectangle = new PlotRectangle(0, 0, width, height);
                Draw(rectangle, svgRender);
                // The document is built inside the using block, before the renderer is disposed.
                return svgRender.GetSvgData().CreateSvgDocument().ToString(saveOptions);
            }
        }

        /// <summary>
        /// Draw
        /// </summary>
        /// <param name="rect">plot Rectangle</param>
        /// <param name="graphics">target</param>
        internal void Draw(PlotRectangle rect, Interfaces.IPlotRender graphics)
        {
            // Draws the map data source directly rather than going through the base Draw, so no
            // background, font, annotation or marker settings from the base class are applied
            // here.
            if (_mapPlot != null)
            {
                // The header is set before the region is assigned, so the heading is in place when
                // the plot lays out within rect.
                HeaderManager.SetHeader();
                _mapPlot.RectangleRegion = rect;
                // The data is marked as changed on every draw, so the map is rebuilt against the
                // new rectangle and current settings.
                _mapPlot.DataChangeNeeded();
                // Re-assigns the cursor translator before each draw, in case CursorTranslator has
                // been replaced since construction.
                _mapPlot.AssignCursorInput(CursorTranslator);
                _mapPlot.Draw(graphics);
            }
        }
        /// <summary>
        /// Zoom in the Y axis range.
        /// </summary>
        /// <returns>Returns true if obeyed, false otherwise.</returns>
        public bool ZoomInY()
        {
            // Zooming happens only when the plot reports it can expand; the result is true only if
            // the expansion itself also succeeds.
            if (_mapPlot.CanExpandVertical())
                if (_mapPlot.ExpandVertical())
                    return true;
            return false;
        }

        /// <summary>
        /// Zoom out the X axis range.
        /// </summary>
        /// <returns>Returns true if obeyed, false otherwise.</returns>
        public bool ZoomOutX()
        {
            // Calls the contraction through the GraphPlotBase type, so the base-class overloads
            // are the ones used.
            GraphPlotBase graphPlot = _mapPlot;
            if (graphPlot.CanContractHorizontal())
                if (graphPlot.ContractHorizontal())
                    return true;
            return false;
        }

        /// <summary>
        /// Zoom in the X axis range.
        /// </summary>
        /// <returns>Returns true if obeyed, false otherwise.</returns>
        public bool ZoomInX()
        {
            // Passes updateRange false to both the check and the action, so they stay consistent
            // with each other.
            if (_mapPlot.CanExpandHorizontal(cropToDataRange: false))
                if (_mapPlot.ExpandHorizontal(cropToDataRange: false))
                    return true;
            return false;
        }

        /// <summary>
        /// Zoom out the Y axis range.
        /// </summary>
        /// <returns>Returns true if obeyed, false otherwise.</returns>
        public bool ZoomOutY()
        {
            if (_mapPlot.CanContractVertical())
                if (_mapPlot.ContractVertical())
                    return true;
            return false;
        }

        /// <summary>
        /// Restore autoscaling models to default.
        /// </summary>
        public void ResetScaling()
        {
            // Scaling is reset first and normalization second.
            _mapPlot.ResetScaling();
            _mapPlot.ResetNormalization();
        }

        /// <summary>
        /// Flag: pan enabled.
        /// </summary>
        public bool PanEnabled
        {
            get
            {
                return _panEnabled;
            }
            set
            {
                _panEnabled = value;
            }
        }

        /// <summary>
        /// Zoom out the full range of the X axis range.
        /// </summary>
        /// <returns>Returns true if obeyed, false otherwise.</returns>
        public bool ZoomAllX()
        {
            // Same pattern as the other zooms: false when the full range is not available or the
            // call fails.
            if (Map.CanRangeFull())
                if (Map.RangeFull())
                    return true;
            return false;

        }

        /// <summary>
        /// Zoom out the full range of the Y axis range.
        /// </summary>
        /// <returns>Returns true if obeyed, false otherwise.</returns>
        public bool ZoomAllY()
        {
            if (Map.CanContractAllVertical())
                if (Map.ContractAllVertical())
                    return true;
            return false;
        }


    }
}
