using System;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// An XY graph which draws its traces as lines, sticks or bars.
    /// </summary>
    public class XYGraphPlot : XYGraphBase
    {
        /// <summary>
        /// If the graph is drawn with bars, the white space between the bars.
        /// </summary>
        public int BarGapWidth { get; set; } = 219;

        /// <summary>
        /// If the graph is drawn with bars, the maximum width in pixels of each bar.
        /// </summary>
        public int MaxBarWidth { get; set; } = 1000;

        /// <summary>
        /// Indicates whether the number of points in each bar will be displayed in the bar.
        /// </summary>
        public bool LabelBarsWithCount { get; set; } = true;

        /// <summary>
        /// The color of the bar label if it can be drawn inside the bar.
        /// </summary>
        public PlotBrush BarValueInBarBrush { get; set; } = PlotBrush.White;

        /// <summary>
        /// The color of the bar label when drawn outside the bar.
        /// </summary>
        public PlotBrush BarValueAboveBarBrush { get; set; } = PlotBrush.DimGray;

        /// <summary>
        /// Constructor
        /// </summary>
        public XYGraphPlot()
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="plotToCopy">XYGraphPlot to be cloned</param>
        public XYGraphPlot(XYGraphPlot plotToCopy) : base(plotToCopy)
        {
            // Only the bar settings declared in this class are copied here; everything inherited
            // comes through the base copy constructor. A new bar property must also be copied
            // here, or clones will revert to its default.
            BarGapWidth = plotToCopy.BarGapWidth;
            BarValueAboveBarBrush = plotToCopy.BarValueAboveBarBrush;
            BarValueInBarBrush = plotToCopy.BarValueInBarBrush;
            MaxBarWidth = plotToCopy.MaxBarWidth;
            LabelBarsWithCount = plotToCopy.LabelBarsWithCount;
        }

        /// <summary>
        /// Get the XYTrace for a particular trace
        /// </summary>
        /// <param name="trace">The trace index</param>
        /// <returns>The XYTraceBase object for an index</returns>
        private XyTrace GetTrace(int trace)
        {
            // An index at or past the end gives null, which GetTraceData and GetDataForTraceId
            // pass on to their callers as null data.
            if (trace >= TraceList.Count) {
                return null;
            }
            // note this cast is *guaranteed* to succeed - the list contains XYTraces only
            return (XyTrace)TraceList[trace];
        }

        /// <summary>
        /// Pass on local resource information to the traces
        /// </summary>
        private void BindOptionsToTraces()
        {
            // TraceColors is indexed by trace number when options are bound, so it needs at least
            // one entry per trace before the loop runs.
            if (TraceList.Count > TraceColors.Count) {
                IncreaseTraceListCapacity(TraceList.Count);
            }

            for (var i = 0; i < TraceList.Count; ++i) {
                // one colour per trace
                BindOptionsToTrace(i);
            }
        }

        /// <summary>
        /// Pass on local resource information to a trace
        /// </summary>
        private void BindOptionsToTrace(int traceIndex)
        {
            // The two type tests are independent, so a trace that matches both gets the basic
            // options and then the symbol options.
            if (TraceList[traceIndex] is XyTrace trace) {
                BindBasicTraceOptions(traceIndex, trace);
            }

            // enhancements for peak traces ...
            if (TraceList[traceIndex] is SymbolTrace peakTrace) {
                BindOptionsToSymbolTrace(traceIndex, peakTrace);
            }
        }

        private void BindBasicTraceOptions(int traceIndex, XyTrace trace)
        {
            // The label threshold is a percentage of this trace's own maximum. For example, a
            // maximum of 5000 with LabelThreshold 10 gives a minimum label intensity of 500.
            var labelThreshold = GetMaxForTrace(traceIndex) * LabelThreshold / 100.0d;

            // give the XyTrace the basic configuration
            trace.FormatProvider = FormatProvider; // internationalization support
            // give the XyTrace peak label information
            trace.SetLabelling(LabelX, LabelDecimals, LabelOffset ? GraphLabelOffsetAmount : 0.0d, Rotate, Boxed, labelThreshold);

            // Binding runs on every Draw, so annotations are cleared first to keep repeated draws
            // from adding duplicates.
            trace.ClearAnnotation();
            foreach (var item in AnnotationList)
            {
                trace.AddAnnotation(item);
            }
            // font support
            trace.DrawFont = GraphFont;

            // plot color support
            trace.XyTraceColor = TraceColors[traceIndex];

            // A style outside these three cases leaves the trace style unchanged.
            switch (XYPlotStyle) {
            case Style.PointToPoint:
                trace.TraceStyle = XyTrace.Style.PointToPoint;
                break;
            case Style.Stick:
                trace.TraceStyle = XyTrace.Style.Stick;
                break;
            case Style.Bar:
                trace.TraceStyle = XyTrace.Style.Bar;
                // BarGapWidth is held as a percentage and the trace takes a ratio, so the default
                // of 219 becomes 2.19. This replaces the trace's own default of 1.8.
                trace.BarSpacing = BarGapWidth / 100.0;
                trace.MaxBarWidth = MaxBarWidth;
                trace.LabelBarsWithCount = LabelBarsWithCount;
                trace.BarLabelLocation = BarLabelLocation;
                trace.BarValueInBarBrush = BarValueInBarBrush;
                trace.BarValueAboveBarBrush = BarValueAboveBarBrush;
                trace.TotalTraces = TraceList.Count;
                break;
            }
        }

        /// <summary>
        /// Cloning goes through the copy constructor, so it copies the same state.
        /// </summary>
        public override object Clone()
        {
            return new XYGraphPlot(this);
        }

        /// <summary>
        /// Render the display
        /// </summary>
        public override void Draw(IPlotRender graphics)
        {
            // This runs on every Draw, so trace options and labels always reflect the current
            // graph properties, not the values at the time traces were added.
            void PrepareToDraw()
            {
                UpdateRangePlotLimits();

                SetTraceBaseModes();

                SetTracesFixScale();

                ConvertGraphAbsScaling();

                BindOptionsToTraces();
                CalculateLabelingGaps(graphics, 0);

                // Scaling at the right is shown only when there are at least two traces. A single
                // trace gets a blank right margin instead.
                if (ShowScalingRight && TraceList.Count > 1)
                {
                    SetRightOfTrace(RightOfTrace.Scaling, SpaceAtRight, 1.5);
                }
                else
                {
                    SetRightOfTrace(RightOfTrace.Blank, 3.0);
                }
                SetRightTitleSplit(" +-", 0);
                SetYAxisWidth(SpaceAtLeft);
                SetOverlay(Overlay, Elevation, Skew);
                SetBackdrop(Backdrop, BackColor);
                SetStackUp(false);
            }
            PrepareToDraw();
            base.Draw(graphics);

            // The fixed scale applied to the traces before drawing is reset afterwards, so it only
            // affects this draw.
            ResetTracesFixScale();
        }

        /// <summary>
        /// Accessor function to get the XYTraces
        /// </summary>
        /// <returns>Data used to draw the traces</returns>
        public IXYData GetTraceData(int traceNumber)
        {
            return GetTrace(traceNumber)?.XyData;
        }

        /// <summary>
        /// Utility to get data for the trace with the given Id
        /// </summary>
        /// <param name="traceId">The Trace()</param>
        /// <returns>The series at that point</returns>
        public IXYData GetDataForTraceId(int traceId)
        {
            // -1 means no trace matches the id, and the method returns null.
            var trace = TraceNumberForSelectedTrace(traceId); // trace, or series
            if (trace != -1) {
                var xyTrace = GetTrace(trace);
                if (xyTrace != null) {
                    return xyTrace.XyData;
                }
            }
            return null;
        }
    }
}
