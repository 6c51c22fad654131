using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BrimerelFisher.CommonCore.MassSpecPlot {

  /// <summary>
  /// Defines an abstract XY Graph with series and X axis.
  /// </summary>
  public abstract class XYGraphBase : GraphPlotBase {
    #region public enums

    /// <summary>
    /// Graph display points as vertices; or as sticks (vertical lines).
    /// </summary>
    public enum Style {
      /// <summary>
      /// Plot trace as a line
      /// </summary>
      PointToPoint,
      /// <summary>
      /// Draw the trace as vertical lines
      /// </summary>
      Stick
    }

    #endregion

    /// <summary>
    /// Backing field for LabelX; the copy constructor and SetLabelSettings write it directly.
    /// </summary>
    private bool _labelX;
    private List<double> _scaleValueList;
    private List<NormalMode> _normalModeList;
    /// <summary>
    /// Trace order in this list is the trace number. The per-trace style lists, scale values and
    /// normal modes are matched to traces by this position.
    /// </summary>
    private List<TraceBase> _traceList = new List<TraceBase>(10);

    /// <summary>
    /// Gets or sets the plot style.
    /// </summary>
    /// <value>The plot style.</value>
    public Style XYPlotStyle { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether traces are overlaid.
    /// </summary>
    /// <value><c>true</c> if overlaid; otherwise, <c>false</c>.</value>
    public bool Overlay { get; set; }

    /// <summary>
    /// Gets or sets the elevation.
    /// </summary>
    /// <value>The elevation.</value>
    public double Elevation { get; set; }

    /// <summary>
    /// Gets or sets the skew.
    /// </summary>
    /// <value>The skew.</value>
    public double Skew { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a backdrop is drawn.
    /// </summary>
    /// <value><c>true</c> if backdrop; otherwise, <c>false</c>.</value>
    public bool Backdrop { get; set; }

    /// <summary>
    /// Gets or sets the color of the backdrop.
    /// </summary>
    /// <value>The color of the backdrop.</value>
    public Color BackColor { get; set; }

    /// <summary>
    /// Gets or sets the color of the trace.
    /// </summary>
    /// <value>The color of the trace.</value>
    public Color TraceColor { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether peaks are labelled with their x value.
    /// </summary>
    /// <value><c>true</c> if label x; otherwise, <c>false</c>.</value>
    public bool LabelX {
      get {
        return _labelX;
      }
      set {
        _labelX = value;
      }
    }

    /// <summary>
    /// Gets or sets the label decimals.
    /// </summary>
    /// <value>The label decimals.</value>
    public int LabelDecimals { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether labels are rotated.
    /// </summary>
    /// <value><c>true</c> if rotate; otherwise, <c>false</c>.</value>
    public bool Rotate { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether labels are boxed.
    /// </summary>
    /// <value><c>true</c> if boxed; otherwise, <c>false</c>.</value>
    public bool Boxed { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether labels can be offset.
    /// </summary>
    /// <value><c>true</c> if label offset; otherwise, <c>false</c>.</value>
    public bool LabelOffset { get; set; }

    /// <summary>
    /// Gets or sets the label offset amount.
    /// </summary>
    /// <value>The label offset amount.</value>
    public double LabelOffsetAmount {
      get {
        return GraphLabelOffsetAmount;
      }
      set {
        GraphLabelOffsetAmount = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether markers are labelled.
    /// </summary>
    /// <value><c>true</c> if label markers; otherwise, <c>false</c>.</value>
    public bool LabelMarkers { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the base peak is labelled.
    /// </summary>
    /// <value><c>true</c> if label base peak; otherwise, <c>false</c>.</value>
    public bool LabelBasePeak { get; set; }

    /// <summary>
    /// Gets or sets the label threshold.
    /// </summary>
    /// <value>The label threshold.</value>
    public double LabelThreshold { get; set; }

    /// <summary>
    /// Gets or sets the trace colors.
    /// </summary>
    /// <value>The trace colors.</value>
    internal List<Color> TraceColors { get; set; }

    /// <summary>
    /// Gets the color of the trace, cycling through the trace colors.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns>The color.</returns>
    internal Color GetTraceColor(int index) {
      // Wraps the index so a short palette repeats. With the eight default colours, index 10
      // becomes 2 and gets DarkRed. The index must be zero or more.
      if (TraceColors.Count > 0) {
        index %= TraceColors.Count;
      }
      // Reached only when the list is empty, because after the wrap any non-negative index is in
      // range. An empty list gives black.
      if (index < TraceColors.Count) {
        return TraceColors[index];
      }
      return Color.Black;
    }

    /// <summary>
    /// Gets or sets the trace thickness.
    /// </summary>
    /// <value>The trace thickness.</value>
    internal List<int> TraceThickness { get; set; }

    /// <summary>
    /// Gets the thickness of the trace, cycling through the trace thicknesses.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns>The thickness.</returns>
    internal int GetTraceThickness(int index) {
      // Wraps like GetTraceColor. An empty list gives 0, which is a hairline.
      if (TraceThickness.Count > 0) {
        index %= TraceThickness.Count;
      }
      if (index < TraceThickness.Count) {
        return TraceThickness[index];
      }
      return 0;
    }

    /// <summary>
    /// Gets or sets the trace dash style.
    /// </summary>
    /// <value>The trace dash style.</value>
    internal List<DashStyle> TraceDashStyle { get; set; }

    /// <summary>
    /// Gets the dash style of the trace, cycling through the trace dash styles.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns>The dash style.</returns>
    internal DashStyle GetTraceDashStyle(int index) {
      // Wraps like GetTraceColor. An empty list gives a solid line.
      if (TraceDashStyle.Count > 0) {
        index %= TraceDashStyle.Count;
      }
      if (index < TraceDashStyle.Count) {
        return TraceDashStyle[index];
      }
      return DashStyle.Solid;
    }

    /// <summary>
    /// Initializes a new instance of the XYGraphBase class.
    /// </summary>
    protected XYGraphBase()
      : base() {
      _labelX = true;
      LabelDecimals = 2;
      LabelOffset = true;
      // Writes the offset amount through the base member, which LabelOffsetAmount wraps.
      GraphLabelOffsetAmount = 3.5;
      ApexLabelColor = Color.Black;
      ApexLabelLineColor = Color.DarkOliveGreen;
      ApexLabelLineThickness = 0;
      XYPlotStyle = Style.PointToPoint;
      Elevation = 30.0; /* 30 degrees */
      Backdrop = true;
      TopGap = 1.0;
      SetTileSize(65, 25);
      // The top label gap is one more than TopGap, so it must follow the TopGap assignment.
      SetLabelGaps(2.0, TopGap + 1);
      Color[] colors = {
        Color.Black,
        Color.DarkRed,
        Color.DarkGreen,
        Color.DarkBlue,
        Color.DarkGoldenrod,
        Color.DarkMagenta,
        Color.DarkCyan,
        Color.DarkGray
      };
      BackColor = Color.White;
      TraceColors = new List<Color>(colors);
      // A single entry, so every trace gets a hairline until SetTraceThickness changes it.
      TraceThickness = new List<int> { 0 };
      TraceDashStyle = new List<DashStyle> { DashStyle.Solid };
      PercentYScale = true;
      SpaceAtRight = 4.5;
    }

    /// <summary>
    /// Gets or sets the color of the annotation peak apex label text.
    /// </summary>
    /// <value>The color must be not colorless.</value>
    public Color ApexLabelColor { get; set; }

    /// <summary>
    /// Gets or sets the color of the annotation peak apex connecting lines.
    /// </summary>
    /// <value>The color must be not colorless.</value>
    public Color ApexLabelLineColor { get; set; }

    /// <summary>
    /// Gets or sets the thickness of the annotation peak apex label connecting lines.
    /// </summary>
    /// <value>The thickness must be between 0 (hairline) and 4. 
    /// Thickness zero is always a hairline, 
    /// unity scaled thickness strokes are brushed at a nominal unit thickness of 0.004 inches.</value>
    public int ApexLabelLineThickness { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether top  bottom annotation peak apex labels 
    ///  should join peaks with a single non intersecting line each.
    /// </summary>
    /// <value><c>true</c> if connect peaks  otherwise, <c>false</c>.</value>
    public bool ApexLabelSmoothJoiningLine { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to whether consecutive points are joined by 
    /// straight lines. 
    /// </summary>
    /// <value><c>true</c> if smooth the line; otherwise, <c>false</c>.</value>
    public bool SmoothConnectedLines { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to whether symbols are to be drawn at the 
    /// positions where the line meets a point.
    /// </summary>
    /// <value><c>true</c> if draw symbols; otherwise, <c>false</c>.</value>
    public bool ConnectedLineDrawSymbols { get; set; }

    /// <summary>
    /// Gets or sets the size of the symbol drawn as a join point symbol of a connected line.
    /// </summary>
    /// <value>The size (in pixels).</value>
    public int ConnectedLineSymbolDiameter { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether trace titles should be shown at the right of the graph.
    /// </summary>
    /// <value><c>true</c> if title at right; otherwise, <c>false</c>.</value>
    public bool TitleAtRight { get; set; }

    /// <summary>
    /// Gets or sets the top gap.
    /// </summary>
    /// <value>The top gap.</value>
    public double TopGap { get; set; }

    /// <summary>
    /// Gets or sets the space at right.
    /// </summary>
    /// <value>The space at right.</value>
    public double SpaceAtRight { get; set; }

    /// <summary>
    /// Gets or sets the space at left.
    /// </summary>
    /// <value>The space at left.</value>
    public double SpaceAtLeft { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether show scaling at right.
    /// </summary>
    /// <value><c>true</c> if show scaling at right; otherwise, <c>false</c>.</value>
    public bool ShowScalingRight { get; set; }

    /// <summary>
    /// Gets or sets the scale value list.
    /// </summary>
    /// <value>The scale value list.</value>
    internal List<double> ScaleValueList        {
      get {
        return _scaleValueList;
      }
      set {
        _scaleValueList = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to fix scale.
    /// </summary>
    /// <value><c>true</c> if fix the scale; otherwise, <c>false</c>.</value>
    public bool FixScale { get; set; }

    /// <summary>
    /// Gets or sets the trace scale value.
    /// </summary>
    /// <value>The trace scale value.</value>
    public double TraceScaleValue {     
        get {
          // Only the first entry is reported, even when traces have different scale values. With
          // no list or an empty list the result is 0.
          if (_scaleValueList != null && _scaleValueList.Count > 0) {
            return _scaleValueList[0];
          }
          return 0.0;
        }
      set {
          // Replaces every entry with one value per current trace, or one entry when there are no
          // traces. With 3 traces, setting 2.5 gives [2.5, 2.5, 2.5].
          if (_scaleValueList == null) {
            _scaleValueList = new List<double>();
          } else {
            _scaleValueList.Clear();
          }
          if (_traceList != null && _traceList.Count >= 1) {
            for (int i = 0; i < _traceList.Count; i++) {
              _scaleValueList.Add(value);
            }
          }  else {
            _scaleValueList.Add(value);
          }
      }
    }

    /// <summary>
    /// Sets the trace scale values.
    /// </summary>
    /// <remarks>Must be the same length as the number of traces set</remarks>
    /// <exception cref="System.ArgumentException">Thrown if the <paramref name="scaleValues"/> is null or the wrong length</exception>
    /// <param name="scaleValues">The scale values to set in the corresponding order of traces</param>
    public void SetTraceScaleValues(double[] scaleValues) {
      // The array length must equal the trace count, so call this after all traces are added. A
      // null array throws ArgumentException, not ArgumentNullException. The values are copied, so
      // later edits to the array have no effect.
      if (scaleValues != null && scaleValues.Length == TraceList.Count) {
        _scaleValueList = new List<double>();
        for (int i = 0; i < _traceList.Count; i++) {
          _scaleValueList.Add(scaleValues[i]);
        }
      } else {
        throw new ArgumentException("scaleValues must be same length as added traces", "scaleValues");
      }
    }

    /// <summary>
    /// Sets the trace normal modes
    /// </summary>
    /// <exception cref="System.ArgumentException">Thrown if the <paramref name="normalModes"/> is null or the wrong length</exception>
    /// <param name="normalModes">The normalization modes to set in the corresponding order of traces</param>
    public void SetTraceNormalModes(NormalMode[] normalModes) {
      // Same length rule as SetTraceScaleValues. The values are copied into a new list.
      if (normalModes != null && normalModes.Length == TraceList.Count) {
        _normalModeList = new List<NormalMode>();
        for (int i = 0; i < _traceList.Count; i++) {
          _normalModeList.Add(normalModes[i]);
        }
      } else {
        throw new ArgumentException("normalModes must be same length as added traces", "normalModes");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [include markers in scaling].
    /// </summary>
    /// <value>
    /// <c>true</c> if [include markers in scaling]; otherwise, <c>false</c>.
    /// </value>
    public bool IncludeMarkersInScaling { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="XYGraphBase"/> class.
    /// </summary>
    /// <param name="plotToCopy">The plot to copy.</param>
    protected XYGraphBase(XYGraphBase plotToCopy)
      : base(plotToCopy) {
      // Style lists start empty. A copy made from null therefore draws every trace black, hairline
      // and solid.
      TraceColors = new List<Color>();
      TraceThickness = new List<int>();
      TraceDashStyle = new List<DashStyle>();
      if (plotToCopy != null) {      
        CopyFrom(plotToCopy);
      }
    }

    /// <summary>
    /// Copies from.
    /// </summary>
    /// <param name="plotToCopy">The plot to copy.</param>
    /// <exception cref="System.ArgumentNullException">Thrown when the plot to copy is null.</exception>
    protected void CopyFrom(XYGraphBase plotToCopy) {
      if (plotToCopy == null) {
        throw new ArgumentNullException("plotToCopy");
      }
      // Base state is copied first, so the assignments below take precedence over anything it
      // sets.
      base.CopyFrom(plotToCopy);

      Overlay = plotToCopy.Overlay;
      Elevation = plotToCopy.Elevation;
      Skew = plotToCopy.Skew;
      Backdrop = plotToCopy.Backdrop;
      BackColor = plotToCopy.BackColor;
      TraceColor = plotToCopy.TraceColor;
      _labelX = plotToCopy._labelX;
      LabelDecimals = plotToCopy.LabelDecimals;
      Rotate = plotToCopy.Rotate;
      Boxed = plotToCopy.Boxed;
      LabelOffset = plotToCopy.LabelOffset;
      GraphLabelOffsetAmount = plotToCopy.GraphLabelOffsetAmount;
      LabelMarkers = plotToCopy.LabelMarkers;
      LabelThreshold = plotToCopy.LabelThreshold;
      XYPlotStyle = plotToCopy.XYPlotStyle;
      // New lists are made, so changing the copy's colours, thicknesses or dash styles leaves the
      // source unchanged.
      TraceColors = new List<Color>(plotToCopy.TraceColors);
      TraceThickness = new List<int>(plotToCopy.TraceThickness);
      TraceDashStyle = new List<DashStyle>(plotToCopy.TraceDashStyle);
      ShowScalingRight = plotToCopy.ShowScalingRight;
      TopGap = plotToCopy.TopGap;
      if (plotToCopy.ScaleValueList != null) {
        _scaleValueList = new List<double>(plotToCopy.ScaleValueList);
      } else {
        _scaleValueList = null;
      }
      if (plotToCopy._normalModeList != null) {
        _normalModeList = new List<NormalMode>(plotToCopy._normalModeList);
      }
      else
      {
        _normalModeList = null;
      }
      SpaceAtRight = plotToCopy.SpaceAtRight;
      // The trace list is shared by reference, not copied. Traces added, removed or highlighted
      // through either plot appear in both.
      _traceList = plotToCopy.TraceList;
      PlotBackgroundColor = plotToCopy.PlotBackgroundColor;
      PlotBackgroundGradientFill = plotToCopy.PlotBackgroundGradientFill;
      PlotBackgroundGradientColor = plotToCopy.PlotBackgroundGradientColor;
      PlotBackgroundGradientMode = plotToCopy.PlotBackgroundGradientMode;
      ApexLabelColor = plotToCopy.ApexLabelColor;
      ApexLabelLineColor = plotToCopy.ApexLabelLineColor;
      ApexLabelLineThickness = plotToCopy.ApexLabelLineThickness;
      ApexLabelSmoothJoiningLine = plotToCopy.ApexLabelSmoothJoiningLine;
      ConnectedLineDrawSymbols = plotToCopy.ConnectedLineDrawSymbols;
      ConnectedLineSymbolDiameter = plotToCopy.ConnectedLineSymbolDiameter;
    }

    /// <summary>
    /// Gets the trace list.
    /// </summary>
    /// <returns>List&lt;TraceBase&gt;.</returns>
    internal List<TraceBase> TraceList {
      get {
        return _traceList;
      }
      set {
        _traceList = value;
      }
    }

    /// <summary>
    /// Sets the color of the trace.
    /// </summary>
    /// <param name="traceId">The trace identifier.</param>
    /// <param name="color">The color.</param>
    public void SetTraceColor(int traceId, Color color) {
      // Growing the list fills the new slots by repeating the existing palette from its start.
      // Without this, the indexer would throw for an id past the end.
      if (traceId >= TraceColors.Count) {
        IncreaseTraceListCapacity(traceId + 1);
      }
      TraceColors[traceId] = color;
    }

    /// <summary>
    /// Gets or sets the selected trace highlight shade.
    /// </summary>
    public int SelectedTraceHighlightShade { get; set; }

    /// <summary>
    /// Sets the thickness of the trace.
    /// </summary>
    /// <param name="traceId">The trace identifier.</param>
    /// <param name="thickness">The thickness.</param>
    /// <remarks>
    /// Thickness zero is always a hairline, 
    /// unity scaled thickness strokes are brushed at a nominal unit thickness of 0.004 inches.
    /// </remarks>
    public void SetTraceThickness(int traceId, int thickness) {
      if (traceId >= TraceThickness.Count) {
        // Setting Capacity only reserves space. The entries the indexer needs are added by
        // IncreaseTraceThicknessCapacity.
        TraceThickness.Capacity = traceId + 1;
        IncreaseTraceThicknessCapacity(traceId + 1);
      }
      TraceThickness[traceId] = thickness;
    }

    /// <summary>
    /// Sets the trace dash style.
    /// </summary>
    /// <param name="traceId">The trace identifier.</param>
    /// <param name="style">The style.</param>
    /// <remarks>
    /// Thickness zero is always a hairline, 
    /// unity scaled thickness strokes are brushed at a nominal unit thickness of 0.004 inches.
    /// </remarks>
    public void SetTraceDashStyle(int traceId, DashStyle style) {
      if (traceId >= TraceDashStyle.Count) {
        // Setting Capacity only reserves space. The entries are added by
        // IncreaseTraceDashStyleCapacity.
        TraceDashStyle.Capacity = traceId + 1;
        IncreaseTraceDashStyleCapacity(traceId + 1);
      }
      TraceDashStyle[traceId] = style;
    }

    /// <summary>
    /// Sets the styles.
    /// </summary>
    /// <param name="style">The style.</param>
    /// <param name="overlay">if set to <c>true</c> [overlay].</param>
    /// <param name="elevation">The elevation.</param>
    /// <param name="skew">The skew.</param>
    /// <param name="backdrop">if set to <c>true</c> [backdrop].</param>
    public void SetStyles(Style style, bool overlay, double elevation, double skew, bool backdrop) {
      XYPlotStyle = style;
      Overlay = overlay;
      Elevation = elevation;
      Skew = skew;
      Backdrop = backdrop;
    }

    /// <summary>
    /// Sets the label settings.
    /// </summary>
    /// <param name="labelX">if set to <c>true</c> [label x].</param>
    /// <param name="labelDecimals">The label decimals.</param>
    /// <param name="rotate">if set to <c>true</c> [rotate].</param>
    /// <param name="boxed">if set to <c>true</c> [boxed].</param>
    /// <param name="labelCanBeOffset">if set to <c>true</c> [label can be offset].</param>
    /// <param name="maximumLabelOffset">The maximum label offset.</param>
    /// <param name="labelMarkers">if set to <c>true</c> [label markers].</param>
    /// <param name="labelThreshold">The label threshold.</param>
    public void SetLabelSettings(bool labelX, int labelDecimals, bool rotate, bool boxed, bool labelCanBeOffset,
     double maximumLabelOffset, bool labelMarkers, double labelThreshold) {
      _labelX = labelX;
      LabelDecimals = labelDecimals;
      Rotate = rotate;
      Boxed = boxed;
      LabelOffset = labelCanBeOffset;
      GraphLabelOffsetAmount = maximumLabelOffset;
      LabelMarkers = labelMarkers;
      LabelThreshold = labelThreshold;
    }

    /// <summary>
    /// Sets the normalization.
    /// </summary>
    /// <param name="inBaseMode">The base mode.</param>
    /// <param name="minimumPercent">The minimum percent.</param>
    /// <param name="maximumPercent">The maximum percent.</param>
    /// <param name="useAutoZero">if set to <c>true</c> [use auto zero].</param>
    public void SetNormalization(BaseMode inBaseMode,
      double minimumPercent, double maximumPercent, bool useAutoZero) {
      BaseMode = inBaseMode;
      // Only two modes are reachable here: AutoZero when useAutoZero is set, otherwise
      // PercentBase.
      NormalMode mode = useAutoZero ? NormalMode.AutoZero : NormalMode.PercentBase;
      SetNormalization(mode, minimumPercent, maximumPercent);
    }

    /// <summary>
    /// Sets the colors.
    /// </summary>
    /// <param name="backdropColor">Color of the backdrop.</param>
    /// <param name="trace">The trace.</param>
    public void SetColors(Color backdropColor, Color trace) {
      BackColor = backdropColor;
      TraceColor = trace;
    }

    /// <summary>
    /// Clears the trace list.
    /// </summary>
    public void ClearTraceList() {
      _traceList.Clear();
      // Scale values and normal modes are indexed by trace position, so they are dropped together
      // with the traces.
      _scaleValueList = null;
      _normalModeList = null;
      // Min starts high and max starts at zero, so the first trace's Math.Min and Math.Max replace
      // both. A max of zero assumes x values are not negative.
      XAxisDataMin = 1e+50;
      XAxisDataMax = 0.0;
    }

    /// <summary>
    /// Sets the traces fix scale.
    /// </summary>
    public void SetTracesFixScale() {
      // Locks each trace's base at its own scale value so normalisation uses a fixed base. Traces
      // past the end of the list reuse the last value read, or YAxisMaximum if none was read.
      // ResetTracesFixScale must follow once drawing is done.
      if (FixScale) {
        int index = 0;
        double scaleValue = YAxisMaximum;
        foreach (TraceBase traceBase in TraceList) {
          if (_scaleValueList != null && index < _scaleValueList.Count) {
            scaleValue = _scaleValueList[index];
          }
          traceBase.LockBase(scaleValue);
          index++;
        }
      }
    }

    /// <summary>
    /// Sets the trace normal modes
    /// </summary>
    public void SetTraceNormalModes()
    {
      // With a shared mode nothing is set per trace. Otherwise traces past the end of the mode
      // list reuse the last mode read, starting from the graph's NormalMode. The range is always 0
      // to 100.
      if (!SharedNormalMode)
      {
        int index = 0;
        var normalMode = NormalMode; 
        foreach (TraceBase traceBase in TraceList)
        {
          if (_normalModeList != null && index < _normalModeList.Count)
          {
            normalMode = _normalModeList[index];
          }
          traceBase.SetScalingMode(normalMode, 0.0, 100.0);
          index++;
        }
      }
    }

    /// <summary>
    /// Resets the traces fix scale.
    /// </summary>
    public void ResetTracesFixScale() {
      // Undoes SetTracesFixScale. It is guarded by the same flag, so FixScale must not change
      // between the two calls.
      if (FixScale) {
        foreach (TraceBase traceBase in _traceList) {
          traceBase.UnlockBase();
        }
      }
    }

    /// <summary>
    /// Restores the normalization.
    /// </summary>
    internal void RestoreNormalization() {
        if (NormalModeChanged) 
        {
            // Only a reset to PercentBase rescales the axis. Any other mode returned leaves the
            // axis as it is.
            switch (NormalModeReset(NormalMode)) 
            {
                case NormalMode.PercentBase:
                    ConvertGraphAbsScaling(NormalMode.PercentBase);
                    break;
            }
        }
    }

    /// <summary>
    /// Converts the graph absolute scaling.
    /// </summary>
    /// <param name="mode">The mode.</param>
    protected void ConvertGraphAbsScaling(NormalMode mode) {
      // Acts only when the graph is in absolute mode. Unless all traces share one scale, the base
      // comes from the first highlighted trace, so the percent axis follows the selected trace.
      if (NormalMode == NormalMode.Absolute) {
        double jBase = 0.0;
        bool highlightFound = false;
        if (!ScaleAllSame && TraceList != null) {
          for (int i = 0; i < TraceList.Count; i++) {
            TraceBase trace = TraceList[i];
            if (trace != null) {
              if (trace.Highlight) {
                jBase = BaseForTrace(i);
                highlightFound = true;
                break;
              }
            }
          }
        }
        // Used when there is no highlighted trace, or when all traces share one scale.
        if (!highlightFound) {
          jBase = BaseForTrace();
        }

        ApplyScaling(jBase, mode);
      }
    }

    /// <summary>
    /// Applies the scaling.
    /// </summary>
    /// <param name="baseValue">The j base.</param>
    /// <param name="newMode">The new mode.</param>
    private void ApplyScaling(double baseValue, NormalMode newMode) {
      // A zero base is skipped to avoid dividing by zero. In that case the mode stays unchanged.
      if (baseValue != 0.0) {
        // Maps the base to 100 percent. For example, a base of 5000 gives a factor of 0.02, so an
        // axis from 0 to 5000 becomes 0 to 100. Abs keeps the factor positive, so a negative base
        // does not flip the axis.
        double scaleFactor = Math.Abs(100.0 / baseValue);
        NormalMode = newMode;
        YAxisMinimum *= scaleFactor;
        YAxisMaximum *= scaleFactor;
      }
    }

    /// <summary>
    /// Increases the trace list capacity.
    /// </summary>
    /// <param name="newSize">The new size for trace list (and other lists).</param>
    internal void IncreaseTraceListCapacity(int newSize) {
      // Appends entries by cycling the existing ones from index 0. With [A, B] grown to 5, the
      // result is [A, B, A, B, A]. The list must hold at least one entry when it has to grow.
      if (newSize > TraceColors.Count) {
        int oldSize = TraceColors.Count;
        int writeIndex = 0;
        for (int i = oldSize; i < newSize; ++i) {
          if (writeIndex >= oldSize) {
            writeIndex = 0;
          }
          TraceColors.Add(TraceColors[writeIndex]);
          ++writeIndex;
        }
      }
    }

    /// <summary>
    /// Increases the trace thickness capacity.
    /// </summary>
    /// <param name="newSize">The new size.</param>
    internal void IncreaseTraceThicknessCapacity(int newSize) {
      // Cycles the existing thicknesses the same way as IncreaseTraceListCapacity.
      if (newSize > TraceThickness.Count) {
        int oldSize = TraceThickness.Count;
        int writeIndex = 0;
        for (int i = oldSize; i < newSize; ++i) {
          if (writeIndex >= oldSize) {
            writeIndex = 0;
          }
          TraceThickness.Add(TraceThickness[writeIndex]);
          ++writeIndex;
        }
      }
    }

    /// <summary>
    /// Increases the trace dash style capacity.
    /// </summary>
    /// <param name="newSize">The new size.</param>
    internal void IncreaseTraceDashStyleCapacity(int newSize) {
      // Cycles the existing dash styles the same way as IncreaseTraceListCapacity.
      if (newSize > TraceDashStyle.Count) {
        int oldSize = TraceDashStyle.Count;
        int writeIndex = 0;
        for (int i = oldSize; i < newSize; ++i) {
          if (writeIndex >= oldSize) {
            writeIndex = 0;
          }
          TraceDashStyle.Add(TraceDashStyle[writeIndex]);
          ++writeIndex;
        }
      }
    }

    /// <summary>
    /// Adds the amplifier.
    /// </summary>
    /// <param name="amplifyFactor">The amplify factor.</param>
    /// <param name="rangeStart">The range start.</param>
    /// <param name="rangeEnd">The range end.</param>
    public void AddAmplifier(double amplifyFactor, double rangeStart, double rangeEnd) {
      // The amplifier is created lazily, so the clear methods below must tolerate null.
      if (Amplifier == null) {
        Amplifier = new Amplify();
      }
      Amplifier.Add(amplifyFactor, rangeStart, rangeEnd);
    }

    /// <summary>
    /// Clears all amplifiers.
    /// </summary>
    public void ClearAllAmplifiers() {
      if (Amplifier != null) {
        Amplifier.ClearAll();
      }
    }

    /// <summary>
    /// Clears the amplifier.
    /// </summary>
    /// <param name="rangeStart">The range start.</param>
    /// <param name="rangeEnd">The range end.</param>
    public void ClearAmplifier(double rangeStart, double rangeEnd) {
      if (Amplifier != null) {
        Amplifier.Clear(rangeStart, rangeEnd);
      }
    }

    /// <summary>
    /// Adds the ion markers.
    /// </summary>
    /// <param name="aminoAcid">The amino acid.</param>
    /// <param name="rangeStart">The range start.</param>
    /// <param name="rangeEnd">The range end.</param>
    /// <param name="newRow">if set to <c>true</c> [new row].</param>
    public void AddIonMarkers(string aminoAcid, double rangeStart, double rangeEnd, bool newRow) {
      // A new row replaces the current marker set. The previous set is kept only if
      // AddIonMarkersRow has already put it into TraceIonMarkerList, so call that before starting
      // the next row.
      if (IonMarkers == null || newRow) {
        IonMarkers = new IonMarker();
      }

      IonMarkers.Add(aminoAcid, rangeStart, rangeEnd);
    }

    /// <summary>
    /// Adds the immonium.
    /// </summary>
    /// <param name="aminoAcid">Name of the amino acid.</param>
    /// <param name="start">The start.</param>
    /// <param name="intensity">Intensity from bottom of peaks.</param>
    /// <param name="newRow">if set to <c>true</c> [new row].</param>
    public void AddImmonium(string aminoAcid, double start, double intensity, bool newRow) {
      if (IonMarkers == null || newRow) {
        IonMarkers = new IonMarker();
      }

       IonMarkers.AddImmonium(aminoAcid, start, intensity);
    }

    /// <summary>
    /// Adds the ion markers row.
    /// </summary>
    /// <param name="color">The color.</param>
    /// <param name="ionName">Name of the ion.</param>
    /// <param name="isImmonium">if set to <c>true</c> [is immonium].</param>
    /// <param name="tolerance">The tolerance.</param>
    public void AddIonMarkersRow(Color color, string ionName, bool isImmonium, double tolerance) {
      // Styles the current marker set and adds it to the row list. Calling it twice without a new
      // row adds the same object twice.
      if (IonMarkers != null) {
        IonMarkers.TextBrush = new SolidBrush(color);
        IonMarkers.IonName = ionName;
        IonMarkers.LinePen = new Pen(color);
        IonMarkers.IsImmonium = isImmonium;
        IonMarkers.Tolerance = tolerance;
        TraceIonMarkerList.Add(IonMarkers);
      }
    }

    /// <summary>
    /// Clears all ion markers.
    /// </summary>
    public void ClearAllIonMarkers() {
      // The row list is cleared only when a current marker set exists.
      if (IonMarkers != null) {
        IonMarkers.ClearAll();
        TraceIonMarkerList.Clear();
      }
    }

    /// <summary>
    /// Clears the ion marker.
    /// </summary>
    /// <param name="rangeStart">The range start.</param>
    /// <param name="rangeEnd">The range end.</param>
    public void ClearIonMarker(double rangeStart, double rangeEnd) {
      if (IonMarkers != null) {
        IonMarkers.Clear(rangeStart, rangeEnd);
      }
    }

    /// <summary>
    /// Calculates the labeling gaps.
    /// </summary>
    /// <param name="graphics">The graphics.</param>
    protected void CalculateLabelingGaps(Graphics graphics) {
      int heightInChars = 0;
      int longestWidth = 0;
      bool labelAboveGraph = false;
      bool containsSubscript = false;

      // A label builder decides the label size. Without one, the sizes stay zero and only the
      // LabelX rule below can reserve space.
      if (GraphPeakLabelBuilderInterface != null) {
        var size = new Size { Height = heightInChars, Width = longestWidth };
        size = GraphPeakLabelBuilderInterface.GetLabelSizeInChars(size);
        heightInChars = size.Height;
        longestWidth = size.Width;
        labelAboveGraph = GraphPeakLabelBuilderInterface.LabelAboveGraph();
        containsSubscript = GraphPeakLabelBuilderInterface.ContainsSubscript();
      } 

      // Reserves one text line when x labels are on and nothing else sized them. The width is
      // LabelDecimals + 6, so the default of 2 decimals gives 8 characters.
      if (LabelX && heightInChars == 0) {
        heightInChars = 1;
        longestWidth += LabelDecimals + 6;
      }

      CalculateLabelGaps(graphics, heightInChars, longestWidth, labelAboveGraph, initialRightLabelGap: 0.0, 
        boxed: Boxed, rotated: Rotate, labelHasSubscript: containsSubscript);
    }

    /// <summary>
    /// Sets the overlay.
    /// </summary>
    /// <param name="overlay">if set to <c>true</c> [overlay].</param>
    /// <param name="elevation">The elevation.</param>
    /// <param name="skew">The skew.</param>
    public void SetOverlay(bool overlay, double elevation, double skew) {
      Overlay = overlay;
      Elevation = elevation;
      Skew = skew;
      // The properties are stored as well as pushed to the graph, because Draw passes them again
      // on every paint.
      SetGraphOverlay(overlay, elevation, skew);
    }

    #region adds traces

    /// <summary>
    /// Adds the symbol trace.
    /// </summary>
    /// <param name="dataPeaks">The data peaks.</param>
    /// <param name="traceId">The trace identifier.</param>
    /// <param name="isSelected">if set to <c>true</c> [is selected].</param>
    /// <param name="title">The title.</param>
    /// <param name="symbolToDraw">The symbol to draw.</param>
    /// <param name="symbolColor">Color the symbol line is drawn in.</param>
    /// <param name="fillColor">Color of the symbol fill color.</param>
    /// <param name="sizeOfSymbol">The size of symbol, in inches.</param>
    public void AddSymbolTrace(IXYData dataPeaks, int traceId, bool isSelected, string title, ISymbol symbolToDraw, Color symbolColor, Color fillColor, double sizeOfSymbol){
      AddSymbolTrace( dataPeaks, traceId, isSelected, title, symbolToDraw, symbolColor, fillColor, sizeOfSymbol, 0.0);
    }

    /// <summary>
    /// Adds the symbol trace.
    /// </summary>
    /// <param name="dataPeaks">The data peaks.</param>
    /// <param name="traceId">The trace identifier.</param>
    /// <param name="isSelected">if set to <c>true</c> [is selected].</param>
    /// <param name="title">The title.</param>
    /// <param name="symbolToDraw">The symbol to draw.</param>
    /// <param name="symbolColor">Color the symbol line is drawn in.</param>
    /// <param name="fillColor">Color of the symbol fill color.</param>
    /// <param name="sizeOfSymbol">The size of symbol, in inches.</param>
    /// <param name="thickness">The thickness of the symbol draw pen.</param>
    public void AddSymbolTrace(IXYData dataPeaks, int traceId, bool isSelected, string title, ISymbol symbolToDraw, Color symbolColor, Color fillColor,  double sizeOfSymbol, double thickness) {

      // Null or empty data is ignored and no trace is added, so the trace count and ids stay the
      // same.
      if (dataPeaks == null) {
        return; // Ignored
      }

      if (dataPeaks.Length < 1) {
        return; // Ignored
      }

      var symbolTrace = new SymbolTrace();
      symbolTrace.SetPeaks(dataPeaks);
      symbolTrace.SymbolColor = symbolColor;
      symbolTrace.FillColor = fillColor;
      symbolTrace.SymbolToDraw = symbolToDraw;
      symbolTrace.ThicknessInInches = thickness;
      symbolTrace.SizeInInches = sizeOfSymbol;
      symbolTrace.Highlight = isSelected;
      symbolTrace.DrawFont = GraphFont;
      // The id is supplied by the caller and is not checked for uniqueness. The lookups by id
      // below act on the first or every matching trace.
      symbolTrace.TraceId = traceId;

      symbolTrace.ClearAnnotation();
      // Annotations are copied now. Later changes to AnnotationList reach this trace only through
      // BindOptionsToSymbolTrace.
      foreach (TextLabel annotation in AnnotationList) {
        symbolTrace.AddAnnotation(annotation);
      }
      symbolTrace.Title = title;
      if (_scaleValueList == null) {
        _scaleValueList = new List<double>(10);
      }
      _traceList.Add(symbolTrace);

      // The graph receives a read-only view over the live list, not a copy.
      CreateGraph(new System.Collections.ObjectModel.ReadOnlyCollection<TraceBase>(_traceList));

      // Each trace sets its own x range from its first and last points, which assumes x ascends.
      if (_traceList.Count >= 1) {
        XAxisDataStart = dataPeaks.X(0);
        XAxisDataEnd = dataPeaks.X(dataPeaks.Length - 1);
        SetXRange(_traceList.Count - 1, XAxisDataStart, XAxisDataEnd, AlternateRangeStart, AlternateRangeEnd);
      }
      XAxisDataMin = Math.Min(XAxisDataMin, XAxisDataStart);
      XAxisDataMax = Math.Max(XAxisDataMax, XAxisDataEnd);
      if (TitleAtRight) {
        SetRightOfTrace(GraphEnums.RightOfTrace.Scaling, SpaceAtRight, 1.5, null, CursorRegion.CursorInputType.CursorMass, false);
      } else {
        SetRightOfTrace(GraphEnums.RightOfTrace.Blank, SpaceAtRight, 0.0, null, CursorRegion.CursorInputType.CursorMass, false);
      }
    }

    /// <summary>
    /// Returns the trace number for selected trace using the trace Id. TraceNumber goes
    /// from zero to n-1 where n is the number of traces currently set, it takes same numbers
    /// as given by the order traces are added or for that given when TraceList is set in a bespoke manner - this is in addition
    /// to the usual possiblity of removing.
    /// </summary>
    /// <param name="traceId">The trace identifier.</param>
    /// <returns>The trace Number==order in which added</returns>
    public int TraceNumberForSelectedTrace(int traceId) {
      // Returns the first trace with this id, or -1 when none has it.
      foreach (TraceBase traceBase in _traceList) {
        if (traceId == traceBase.TraceId) {
          return (traceBase.TraceNumber); // Found it
        }
      }
      return (-1); // Didn't find it
    }

    /// <summary>
    /// Selects the trace via its Id.
    /// </summary>
    /// <param name="id">The trace identifier.</param>
    /// <returns><c>true</c> if selected.</returns>
    public bool SelectTrace(int id) {
      // Selection is exclusive: every non-matching trace is un-highlighted, even when no trace has
      // the id.
      bool selected = false;
      foreach (TraceBase traceBase in _traceList) {
        if (id == traceBase.TraceId) {
          selected = true;
          traceBase.Highlight = true;
        } else {
          traceBase.Highlight = false;
        }
      }
      return (selected);
    }

    /// <summary>
    /// Determines whether the trace Id for the given string searching
    /// through the traces in no specific order is that of a selected trace.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns><c>true</c> if selected trace id; otherwise, <c>false</c>.</returns>
    public bool IsSelectedTrace(int id) {
      foreach (TraceBase traceBase in _traceList) {
        if (id == traceBase.TraceId) {
          return (traceBase.Highlight); // Found it
        }
      }
      return (false); // Didn't find it
    }

    /// <summary>
    /// Selecteds the trace identifier.
    /// </summary>
    /// <returns>System.Int32.</returns>
    public int SelectedTraceId() {
      // Returns the id of the first highlighted trace, or -1 when none is highlighted.
      foreach (TraceBase traceBase in _traceList) {
        if (traceBase.Highlight) {
          return (traceBase.TraceId);
        }
      }
      return (-1);
    }

    /// <summary>
    /// Removes the trace via its index into the trace list.
    /// </summary>
    /// <param name="traceId">The trace identifier.</param>
    public void RemoveTraceByIndex(int traceId) {
      // The argument is a list position, not a TraceId. The remaining traces keep their ids, so
      // after a removal ids and positions no longer match.
      if (traceId < TraceList.Count && TraceList[traceId] != null) {
        TraceList.RemoveAt(traceId);
        SetTraces(new System.Collections.ObjectModel.ReadOnlyCollection<TraceBase>(TraceList));
      }
    }

    /// <summary>
    /// Sets the peak label builder.
    /// </summary>
    /// <param name="peakLabelBuilder">The peak label builder.</param>
    public void SetPeakLabelBuilder(IPeakLabelBuilder peakLabelBuilder) {
      GraphPeakLabelBuilderInterface = peakLabelBuilder;
      // Traces added later do not receive the builder through this loop.
      foreach (TraceBase traceBase in _traceList) {
        traceBase.PeakLabelBuilderInterface = peakLabelBuilder;
      }
    }

    /// <summary>
    /// Adds the trace.
    /// </summary>
    /// <param name="dataPeaks">The data peaks.</param>
    /// <param name="isSelected">if set to <c>true</c> [is selected].</param>
    /// <param name="title">The title.</param>
    /// <returns>System.Int32.</returns>
    public int AddTrace(IXYData dataPeaks, bool isSelected, string title) {

      if (dataPeaks != null) {
        if (TraceList == null) {
          TraceList = new List<TraceBase>();
        }
        // Styles are chosen by the position the new trace will take, so the n-th trace added gets
        // the n-th entry of each cycled list.
        var xyTrace = new XYTrace {
          Highlight = isSelected,
          Thickness = GetTraceThickness(TraceList.Count),
          TraceDashStyle = GetTraceDashStyle(TraceList.Count),
          TraceColor = GetTraceColor(TraceList.Count),
          SmoothConnectedLines = SmoothConnectedLines
        };
        xyTrace.SetPeaks(dataPeaks);
        xyTrace.DrawFont = GraphFont;
        xyTrace.XYTraceMarker = AnnotationMarkerList;
        xyTrace.ClearAnnotation();
        foreach (TextLabel annotation in AnnotationList) {
          xyTrace.AddAnnotation(annotation);
        }
        xyTrace.Title = title;
        if (ScaleValueList == null) {
          ScaleValueList = new List<double>(10);
        }

        if (TraceList == null) {
          TraceList = new List<TraceBase>(10);
        }
        TraceList.Add(xyTrace);
        // The id is the trace's position at the time it is added.
        xyTrace.TraceId = TraceList.Count - 1;
        if (TraceList != null) {
          CreateGraph(new System.Collections.ObjectModel.ReadOnlyCollection<TraceBase>(TraceList));
        }
        // Empty data still adds a trace, but the x range is left unchanged.
        if (dataPeaks.Length > 0) {
          XAxisDataStart = dataPeaks.X(0);
          XAxisDataEnd = dataPeaks.X(dataPeaks.Length - 1);
          if (TraceList != null) {
            SetXRange(TraceList.Count - 1, XAxisDataStart, XAxisDataEnd, AlternateRangeStart, AlternateRangeEnd);
          }
          XAxisDataMin = Math.Min(XAxisDataMin, XAxisDataStart);
          XAxisDataMax = Math.Max(XAxisDataMax, XAxisDataEnd);
        }
        if (TitleAtRight) {
          SetRightOfTrace(GraphEnums.RightOfTrace.Scaling, SpaceAtRight, 1.5, null, CursorRegion.CursorInputType.CursorMass, false);
        } else {
          SetRightOfTrace(GraphEnums.RightOfTrace.Blank, SpaceAtRight, 0.0, null, CursorRegion.CursorInputType.CursorMass, false);
        }
      }
      return (-1);
    }
    #endregion

    /// <summary>
    /// Binds the options to symbol trace.
    /// </summary>
    /// <param name="traceIndex">Index of the trace.</param>
    /// <param name="symbolTrace">The symbol trace.</param>
    internal void BindOptionsToSymbolTrace(int traceIndex, SymbolTrace symbolTrace) {

      symbolTrace.ClearAnnotation();
      foreach (TextLabel annotation in AnnotationList) {
        symbolTrace.AddAnnotation(annotation);
      }

      symbolTrace.DrawFont = GraphFont;
      // TraceColors must already hold an entry at traceIndex. BindOptionsToTraces grows the list
      // first.
      symbolTrace.SymbolColor = TraceColors[traceIndex];
    }
  }
}
