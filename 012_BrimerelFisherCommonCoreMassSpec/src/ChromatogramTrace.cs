using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// This class represents what is displayed in a chromatogram plot
    /// </summary>
    internal class ChromatogramTrace : PeaksTrace
    {
        /// <summary>
        /// PointToPoint joins successive points with lines. Stick draws each point as a separate
        /// line.
        /// </summary>
        public enum Style
        {
            PointToPoint,
            Stick
        }

        private Style _traceStyle;

        /// <summary>
        /// Sets the color for the specified trace
        /// </summary>
        public Color ChromatogramTraceColor
        {
            set { TraceColor = value; }
        }

        /// <summary>
        /// Sets the style for traces
        /// </summary>
        internal Style TraceStyle
        {
            set { _traceStyle = value; }
        }

        /// <summary>
        /// Gets or sets the description for chromatogram
        /// </summary>
        public GraphicMarkerList ChromatogramMarker
        {
            get { return TraceMarker; }
            set { TraceMarker = value; }
        }

        /// <summary>
        /// Returns the trace type as XAxisType.
        /// </summary>
        /// <returns>The time cursor input type</returns>
        public override CursorRegion.CursorInputType TraceXValueType()
        {
            return CursorRegion.CursorInputType.CursorTime;
        }

        /// <summary>
        /// Initializes a new instance of the ChromatogramTrace class.
        /// </summary>
        public ChromatogramTrace()
        {
            TraceColor = Color.Black;
            _traceStyle = Style.PointToPoint;
        }

        /// <summary>
        /// Trace drawing method
        /// </summary>
        /// <param name="graphics">Graphics object</param>
        public override void Draw(Graphics graphics)
        {
            if (DataToPlot == null)
            {
                return;
            }

            // A single point cannot be connected, so it is drawn as a stick even in PointToPoint
            // style.
            if (_traceStyle == Style.PointToPoint && DataToPlot.Length != 1)
            {
                DrawConnected(graphics, TraceColor);
            }
            else
            {
                // The same color is passed for every pen role, so all parts of the stick trace
                // share the trace color.
                DrawLines(graphics, TraceColor, TraceColor, TraceColor, TraceColor);
            }
        }
    }
}
