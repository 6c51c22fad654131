/*
 * Draws a peaks trace whose x values are treated as times and which never has negative peaks.
 * Points are joined with DrawConnected in point-to-point style, or drawn with DrawLines otherwise,
 * and all output is framed by trace start and end section markers.
 */
using BrimerelFisher.CommonCore.PlotCore.Interfaces;
using CursorInputType = BrimerelFisher.CommonCore.PlotCore.CursorRegion.CursorInputType;

namespace BrimerelFisher.CommonCore.PlotCore
{
    public class ChromatogramTrace : PeaksTrace
    {
        private Style _traceStyle;

        public PlotColor ChromatogramTraceColor { set => TraceColor = value; }

        internal Style TraceStyle { set => _traceStyle = value; }

        public GraphicMarkerList ChromatogramMarker { get => TraceMarker; set => TraceMarker = value; }
        public override bool CanHaveNegativePeaks => false;

        public enum Style
        {
            PointToPoint,
            Stick
        }

        public override CursorInputType TraceXValueType()
        {
            return CursorInputType.CursorTime;
        }

        public ChromatogramTrace()
        {
            TraceColor = PlotColor.Black;
            _traceStyle = Style.PointToPoint;
        }

        public override void Draw(IPlotRender graphics)
        {
            graphics.AddSectionMarker(RenderSection.TraceStart);

            PlotColor DataColor = TraceColor;

            // A lone point has nothing to join to, so it goes through DrawLines even in
            // point-to-point style; an empty array still takes the connected path.
            if (_traceStyle == Style.PointToPoint && DataToPlot.Length != 1)
            {
                DrawConnected(graphics, DataColor);
            }
            else
            {
                DrawLines(graphics, DataColor, DataColor, DataColor, DataColor);
            }

            graphics.AddSectionMarker(RenderSection.TraceEnd);
        }
    }
}
