using System.Drawing;
using System;

namespace BrimerelFisher.CommonCore.MassSpecPlot {
  /// <summary>
  /// Defines an XY plot of a graph, using <see cref="IXYData"/> containers.
  /// </summary>
  public class XYGraphPlot : XYGraphBase {

    /// <summary>
    /// Initializes a new instance of the XYGraphPlot class.
    /// </summary>
    public XYGraphPlot() {

    }

    public XYGraphPlot(XYGraphPlot plotToCopy) : base(plotToCopy) {
    }



    /// <summary>
    /// Get the trace with a specified number.
    /// </summary>
    /// <param name="trace">The trace.</param>
    /// <returns>XYTrace.</returns>
    private XYTrace GetTrace(int trace) {
      // Returns null for a position past the end, or for a trace that is not an XYTrace, such as a
      // symbol trace.
      if (trace >= TraceList.Count) {
        return null;
      }
      TraceBase traceBase = TraceList[trace];
      var xplot = traceBase as XYTrace;
      if (xplot != null) {
        return (xplot);
      }
      return null;
    }

    /// <summary>
    /// Binds the options to traces.
    /// </summary>
    private void BindOptionsToTraces() {

      // Grows the palette before binding, because the binding indexes TraceColors directly by
      // trace position.
      if (TraceList.Count > TraceColors.Count) {
        IncreaseTraceListCapacity(TraceList.Count);
      }

      // Options
      for (int i = 0; i < TraceList.Count; i++) {
        BindOptionsToTrace(i);
      } 
    }

    /// <summary>
    /// Binds the options to trace.
    /// </summary>
    /// <param name="traceIndex">Index of the trace.</param>
    private void BindOptionsToTrace(int traceIndex) {
      var trace = TraceList[traceIndex] as XYTrace;
      if (trace != null) {
        BindBasicTraceOptions(traceIndex, trace);
      }
      var symbolTrace = TraceList[traceIndex] as SymbolTrace;
      if (symbolTrace != null) {
        BindOptionsToSymbolTrace(traceIndex, symbolTrace);
      }
    }

    /// <summary>
    /// Binds the basic trace options.
    /// </summary>
    /// <param name="traceIndex">Index of the trace.</param>
    /// <param name="trace">The trace.</param>
    private void BindBasicTraceOptions(int traceIndex, XYTrace trace) {
      // The threshold is a percentage of the trace's maximum. For example, a maximum of 20000 with
      // LabelThreshold 5 gives 1000.
      double threshold = GetMaxForTrace(traceIndex) * LabelThreshold / 100.0;

      // The label offset is zero when offsetting is turned off.
      trace.SetLabelling(LabelX, LabelDecimals, LabelOffset ? GraphLabelOffsetAmount : 0.0, Rotate, Boxed, threshold);


      trace.ClearAnnotation();
      foreach (TextLabel annotation in AnnotationList) {
        trace.AddAnnotation(annotation);
      }

      trace.DrawFont = GraphFont;
      trace.XYTraceColor = TraceColors[traceIndex];
      if (XYPlotStyle == Style.PointToPoint) {
        trace.TraceStyle = XYTrace.Style.PointToPoint;
      } else {
        trace.TraceStyle = XYTrace.Style.Stick;
      }

    }
    
    public override object Clone() {
      return new XYGraphPlot(this);
    }

    /// <summary>
    /// Draws the graph.
    /// </summary>
    /// <param name="graphics">The graphics.</param>
    public override void Draw(Graphics graphics) {
      // Scale locks are applied before the base draw and released after it. Options are rebound on
      // every paint, so edits to colours, labels or annotations take effect on the next draw.
      UpdateRangePlotLimits();
      SetTraceBaseModes();
      SetTracesFixScale();
      ConvertGraphAbsScaling();
      BindOptionsToTraces();
      CalculateLabelingGaps(graphics);
      // A scaling column is reserved only when there is more than one trace. This replaces the
      // layout set when traces were added.
      if (ShowScalingRight && TraceList.Count > 1) {
        SetRightOfTrace(GraphEnums.RightOfTrace.Scaling, SpaceAtRight, 1.5, null, CursorRegion.CursorInputType.CursorMass, false);
      } else {
        SetRightOfTrace(GraphEnums.RightOfTrace.Blank, 3.0, 0.0, null, CursorRegion.CursorInputType.CursorMass, false);
      }

      SetRightTitleSplit(" +-", 0);
      SetYAxisWidth(SpaceAtLeft);
      SetOverlay(Overlay, Elevation, Skew);
      SetBackdrop(Backdrop, BackColor);
      SetStackUp(false);
      base.Draw(graphics);
      ResetTracesFixScale();
    }

    /// <summary>
    /// Gets the trace data for the specified trace number in the order the trace was added.
    /// </summary>
    /// <param name="traceNumber">trace number in the order the traces were added</param>
    /// <returns>The IXYData chart data</returns>
    /// <example>Example C#...
    /// <code>
    /// plotObject.GetTraceData(0).Min
    /// </code>
    /// </example>
    public IXYData GetTraceData(int traceNumber) {
      XYTrace xyTrace = GetTrace(traceNumber);
      if (xyTrace != null) {
        return (xyTrace.XYData);
      }
      return null;
    }
    
    /// <summary>
    /// Gets the data for the trace specified using the trace Id not trace number.
    /// </summary>
    /// <param name="traceId">The trace identifier.</param>
    /// <returns>IXYData.</returns>
    public IXYData GetDataForTraceId(int traceId) {
      int traceNumber = TraceNumberForSelectedTrace(traceId);
      if (traceNumber != -1) {
        XYTrace xyTrace = GetTrace(traceNumber);
        if (xyTrace != null) {
          return (xyTrace.XYData);
        }
      }
      return null;
    }
  }
}
