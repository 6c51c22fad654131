/*
 * Builds and draws a mass map: each row of per-scan intensities is one mass band and becomes one
 * trace, and a single shared mapping turns scan indexes into times. SetTraces counts bands with
 * NumberOfTraces and picks the first row to show. InitTraceList then stores the mass range and
 * band count, and CreateTracesFromData builds the traces and hands them to the base plot.
 * NumberOfTraces also leaves the bounds of the range it counted in _lowMass and _highMass, which
 * Draw uses for the mass axis. Draw pushes the current settings into the Map3DTrace renderer, sets
 * the view for the chosen layout, and locks trace bases for fixed scaling only around the base
 * draw.
 */
using System;
using System.Collections.Generic;

using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
  /// <summary>
  /// This is the Map Plot widget, basically derived from GraphPlotBase
  /// </summary>
  public class MapGraph : GraphPlotBase
  {
    /// <summary>
    /// 2D or 3D modes
    /// </summary>
    public enum MapLayout
    {
      /// <summary>
      /// Plot in 3-D Stack.
      /// </summary>
      Stack,

      /// <summary>
      /// 3-D (not always in stack positions)
      /// </summary>
      Overlay,

      /// <summary>
      /// 2-D just horizontal lines from left to right.
      /// </summary>
      Density
    }

    private double _elevation;
    private double _skew;
    private bool _backdrop;
    private MapLayout _layout;
    private MapDrawingStyle _style;
    private PlotColor _backColor;
    private PlotColor _lineColor;
    private PlotColor _solidColor;
    private bool _drawGrid;
    private bool _useLogColorScale;
    private double _logScaleFactor;
    private bool _enhanceSize;
    internal Map3DTrace _plot3d;
    /// <summary>
    /// Number of traces to build and draw; Draw shows a text message instead of the plot when it is
    /// zero.
    /// </summary>
    private int _nTraces;
    private List<TraceBase> _traces;
    /// <summary>
    /// One scan-index-to-time mapping, shared by the plot, by every trace it builds and by any plot
    /// copied from it.
    /// </summary>
    private readonly IndexToTime _indexToTime;
    /// <summary>
    /// Bounds of the mass range last counted by NumberOfTraces; for whole band widths they lie half
    /// a band outside the outer band centres.
    /// </summary>
    internal double _lowMass;
    internal double _highMass;
    internal double _startMass;
    internal double _endMass;
    /// <summary>
    /// Width of one mass band; NumberOfTraces may replace it with a refitted width for fractional
    /// widths.
    /// </summary>
    private double _massStep;
    /// <summary>
    /// Divisor applied to the fixed scale value in FixedScaleSettings; at 1 the value passes
    /// through unchanged.
    /// </summary>
    private const int m_iExpandFixed = 1;

    /// <summary>
    /// Defaults to the density layout with wireframe style, 30 degree elevation and skew, one-unit
    /// mass bands and a colour scale factor of 2.
    /// </summary>
    public MapGraph()
    {
      this.XAxisName = "Time (min)";
      this.SetYAxis(true, "Relative Abundance", GraphPlotBase.Named.Always, GraphPlotBase.NameIndex.RelativeNameIndex);
      this.SetZAxis(true, "m/z", GraphPlotBase.Named.Always, GraphPlotBase.NameIndex.RelativeNameIndex);

      _layout = MapLayout.Density;
      _style = MapDrawingStyle.Wireframe;
      _elevation = 30.0;
      _skew = 30.0;
      _backdrop = true;
      this.BackdropColor = PlotColor.FromRgb(192, 192, 192);
      this.LineColor = PlotColor.FromRgb(128, 0, 0);

      // Six shade colours, handed to the renderer through SetShadeColors in the overlay and
      // density layouts.
      _heatMapColors[0] = PlotColor.FromRgb(255, 255, 255);
      _heatMapColors[1] = PlotColor.FromRgb(255, 255, 64);
      _heatMapColors[2] = PlotColor.FromRgb(210, 0, 210);
      _heatMapColors[3] = PlotColor.FromRgb(32, 192, 32);
      _heatMapColors[4] = PlotColor.FromRgb(192, 0, 0);
      _heatMapColors[5] = PlotColor.FromRgb(0, 0, 0);

      this.SolidColor = PlotColor.FromRgb(0x5F, 0x9E, 0xA0);
      this.ScaleAllSame = true;
      _massStep = 1.0;

      _logScaleFactor = 2.0;

      _indexToTime = new IndexToTime();
      _plot3d = new Map3DTrace();
    }

    public MapGraph(MapGraph mapPlotToCopy) : base(mapPlotToCopy)
    {
      // With a null source only the base copy, renderer and time mapping are made; the other
      // fields keep type defaults, so the layout is Stack and the band width 0, not the default
      // constructor's values.
      if (mapPlotToCopy != null)
      {
        _layout = mapPlotToCopy._layout;
        _style = mapPlotToCopy._style;
        _elevation = mapPlotToCopy._elevation;
        _skew = mapPlotToCopy._skew;
        _backdrop = mapPlotToCopy._backdrop;
        this.BackdropColor = mapPlotToCopy.BackdropColor;
        this.LineColor = mapPlotToCopy.LineColor;
        // Clone copies the color array, but the traces and time mapping below are shared with the
        // copied plot.
        _heatMapColors = mapPlotToCopy._heatMapColors.Clone() as PlotColor[] ?? new PlotColor[6];

        this.SolidColor = mapPlotToCopy.SolidColor;
        this.ScaleAllSame = mapPlotToCopy.ScaleAllSame;
        _massStep = mapPlotToCopy._massStep;
        _useLogColorScale = mapPlotToCopy._useLogColorScale;
        _logScaleFactor = mapPlotToCopy._logScaleFactor;
        _drawGrid = mapPlotToCopy._drawGrid;
        _massStep = mapPlotToCopy._massStep;

        _nTraces = mapPlotToCopy._nTraces;
        _indexToTime = mapPlotToCopy._indexToTime;
        // When either plot later calls CreateTracesFromData, that plot gets a new list of its own
        // and the other keeps the old one.
        _traces = mapPlotToCopy._traces;
        _enhanceSize = mapPlotToCopy._enhanceSize;

        // The copy draws with a renderer of its own, given the source renderer's settings.
        _plot3d = new Map3DTrace();
        _plot3d.IsGrayScale = mapPlotToCopy._plot3d.IsGrayScale;
        _plot3d.SmoothDensity = mapPlotToCopy._plot3d.SmoothDensity;
        _plot3d.EnhaceFactor = mapPlotToCopy._plot3d.EnhaceFactor;
        _plot3d.EnhanceSize = mapPlotToCopy._plot3d.EnhanceSize;
        _plot3d.MaxEnlargement = mapPlotToCopy._plot3d.MaxEnlargement;
        _plot3d.FillEdges = mapPlotToCopy._plot3d.FillEdges;
        _plot3d.ImageCreator = mapPlotToCopy._plot3d.ImageCreator;
        return;
      }
      _plot3d = new Map3DTrace();
      _indexToTime = new IndexToTime();
    }

    /// <summary>
    /// Gets or sets the factory of the image the density layout is drawn into.
    /// </summary>
    public IImageFactory ImageCreator
    {
      get => _plot3d.ImageCreator;
      set => _plot3d.ImageCreator = value;
    }

    /// <summary>
    /// Enlarge points around strong ones.
    /// </summary>
    public bool EnhanceSize
    {
      get
      {
        return _enhanceSize;
      }
      set
      {
        _enhanceSize = value;
      }
    }

    /// <summary>
    /// Amount of scan intensity to normalize at
    /// </summary>
    public double NormalizeTo { get; set; }

    public bool BaseOfFile { get; set; }

    /// <summary>
    /// If fixed scale, it fixes at a base value
    /// </summary>
    public bool FixedScale { get; set; }

    public bool BasePeakPlot { get; set; }

    internal List<TraceBase> TraceList
    {
      get
      {
        return _traces;
      }
    }

    protected double MassBandwidth
    {
      get
      {
        return _massStep;
      }
      set
      {
        // Widths of zero or less are ignored and the previous width is kept.
        if (value > 0)
        {
          _massStep = value;
        }
      }
    }

    public PlotColor BackdropColor {
      get
      {
        return _backColor;
      }
      set
      {
        _backColor = value;
      }
    }

    public PlotColor LineColor {
      get
      {
        return _lineColor;
      }
      set
      {
        _lineColor = value;
      }
    }

    public PlotColor SolidColor {
      get
      {
        return _solidColor;
      }
      set
      {
        _solidColor = value;
      }
    }

    protected int NumberOfTraces(DoubleRange range)
    {
      // A step within 0.0001 of a whole number counts as whole: 2.00005 rounds to gap 2 and is
      // whole, while 0.5 rounds to 1 and is not.
      int iGap = (int)(_massStep + 0.5);
      bool isWhole = Math.Abs(iGap - _massStep) <= 0.0001;

      // Whole steps centre bands on whole masses and leave _massStep unchanged: step 1 over 100.3
      // to 110.6 gives ends 100 and 111, 12 bands and bounds 99.5 to 111.5; step 2 over 100 to 110
      // moves the ends in to 101 and 109, giving 5 bands and bounds 100 to 110.
      if (_massStep >= 1 && isWhole)
      {
        int iStart = (int)(range.Low + 0.5);
        iStart = iStart + iGap / 2;

        int iEnd = (int)(range.High + 0.5);
        iEnd = iEnd - iGap / 2;

        _lowMass = iStart - (_massStep / 2);
        _highMass = iEnd + (_massStep / 2);

        return (iEnd - iStart) / iGap + 1;
      }

      _lowMass = range.Low;
      _highMass = range.High;

      // Otherwise the span over the step, plus one and truncated, gives the band count, and the
      // step shrinks so that many bands split the span evenly: span 3.2 at step 0.5 gives 7 bands
      // of about 0.457.
      var gapsFromStart = (int)(range.Span / _massStep + 1);
      _massStep = range.Span / gapsFromStart;
      return gapsFromStart;
    }

    protected void SetTraces(int scanCount, double startMassValue, double endMassValue, double lowestMass,
      float[][] dataForEachScan, double[] scanTime, CursorRegion.TraceType traceType, CursorRegion.CursorInputType xtype)
    {
      if (dataForEachScan == null)
      {
        return;
      }

      if (scanTime == null)
      {
        return;
      }

      // Counts the bands from the lowest mass up to the start mass to find which data row is the
      // first one shown, the band that holds the start. The count takes the bands whose middles lie
      // in the range; at a whole bandwidth of 2 or more the middle of the start's band lies above
      // the start, so the range reaches one band further.
      bool wholeStep = MassBandwidth >= 2 && Math.Abs((int)(MassBandwidth + 0.5) - MassBandwidth) <= 0.0001;
      // NumberOfTraces refits a fractional step to the span it counts, so both counts start from
      // the step the data rows were built with and it is put back after each.
      double rowStep = _massStep;
      // The count minus one is the zero-based first row: lowest mass 100, start 105 and step 1
      // count 6 bands, so row 5 is shown first; Max turns a count of 0 into row 0.
      int firstDisplayed = Math.Max(0, NumberOfTraces(new DoubleRange(lowestMass, wholeStep ? _startMass + MassBandwidth : _startMass)) - 1);
      _massStep = rowStep;

      // Counted after the first-row count so that _lowMass and _highMass describe the displayed
      // range rather than the range from the lowest mass.
      int nTraces = NumberOfTraces(new DoubleRange(startMassValue, endMassValue));
      _massStep = rowStep;
      // Never asks for more rows than remain in the data after the first displayed row.
      nTraces = Math.Min(nTraces, dataForEachScan.Length - firstDisplayed);
      InitTraceList(scanCount, nTraces, startMassValue, endMassValue, scanTime);

      // Widens the stored data time range to take in the first and last scan times, never
      // narrowing it.
      XAxisDataMin = Math.Min(XAxisDataMin, scanTime[0]);
      XAxisDataMax = Math.Max(XAxisDataMax, scanTime[scanTime.Length - 1]);

      CreateTracesFromData(scanCount, dataForEachScan, traceType, xtype, firstDisplayed);
    }

    /// <summary>
    /// Must run before CreateTracesFromData, which reads the trace count and time mapping set here.
    /// </summary>
    internal void InitTraceList(int nScans, int nTraces, double dStartMass, double dEndMass, double[] pScanTime)
    {
      InitIndexToTime(nScans, pScanTime);
      _startMass = dStartMass;
      _endMass = dEndMass;
      _nTraces = nTraces;
    }

    internal void CreateTracesFromData(int nScans, float[][] pData, CursorRegion.TraceType eTraceType, CursorRegion.CursorInputType xType, int firstDisplayed)
    {
      // Each call replaces the list, so traces from earlier data are dropped from this plot.
      _traces = new List<TraceBase>();

      // The read-only wrapper views _traces itself, so traces added below are seen through it.
      CreateGraph(new System.Collections.ObjectModel.ReadOnlyCollection<TraceBase>(_traces));

      // Traces are built only when every requested row exists, otherwise the plot gets an empty
      // list; row iTrace + firstDisplayed becomes trace iTrace.
      if (firstDisplayed >= 0 && firstDisplayed + _nTraces <= pData.Length)
      {
        for (var iTrace = 0; iTrace < _nTraces; iTrace++)
        {
          var trace = new MapTrace();
          _traces.Add(trace);
          // Each trace gets the same mapping object, so all of them read times from one scan time
          // array.
          trace.SetIndexToData(_indexToTime);
          trace.XData = _indexToTime;
          trace.SetData(pData[iTrace + firstDisplayed], nScans);
          trace.DrawFont = GraphFont;
          trace.TraceType = eTraceType;
          trace.SetXType(xType);
        }
      }

      SetTraces(new System.Collections.ObjectModel.ReadOnlyCollection<TraceBase>(_traces));
      SetIndexToData(_indexToTime);
      SetXRange(XAxisDataStart, XAxisDataEnd, AlternateRangeStart, AlternateRangeEnd);
    }


    /// <summary>
    /// Valid scan indexes run from 0 to nScans - 1; the time array is kept by reference.
    /// </summary>
    private void InitIndexToTime(int nScans, double[] pScanTime)
    {
      _indexToTime.SetTimeAtScan(pScanTime);
      _indexToTime.SetLimits(0, nScans - 1);
    }

    /// <summary>
    /// Locks only the first _nTraces traces, and only when FixedScale or BaseOfFile is set.
    /// </summary>
    private void SetTracesFixScale(double dScale)
    {
      if (_traces != null)
      {
        if (this.FixedScale || this.BaseOfFile)
        {
          for (int iTrace = 0; iTrace < _nTraces; iTrace++)
          {
            _traces[iTrace].LockBase(dScale);
          }
        }
      }
    }

    public override object Clone()
    {
      return new MapGraph(this);
    }

    public override void ResetScaling()
    {
    }

    /// <summary>
    /// Unlocks every trace in the list whether or not it was locked, undoing SetTracesFixScale
    /// after a draw.
    /// </summary>
    protected void ResetTracesFixScale()
    {
      if (_traces != null)
      {
        foreach (TraceBase trace in _traces)
        {
          trace.UnlockBase();
        }
      }
    }

    public override void Draw(IPlotRender graphics)
    {
      if (graphics == null)
      {
        return;
      }

      // Limits are refreshed before the empty check, so they update even when only the message is
      // drawn.
      this.UpdateRangePlotLimits();

      string zName = this.ZAxisName[0];

      if (_nTraces == 0)
      {
        // Without a font nothing at all is drawn for an empty plot.
        if (this.GraphFont != null)
        {
          graphics.DrawText("No data to draw", this.GraphFont, PlotBrush.Black, 10.0, 10.0);
        }
        return;
      }

      // Right-hand mass axis spanning the bounds left by the last NumberOfTraces call and named
      // after the first Z axis name.
      Axis SuperAxis = new Axis
      {
        XStart = 0,
        YStart = 0,
        XEnd = 1,
        YEnd = 1,
        MinDataValue = _lowMass,
        MaxDataValue = _highMass,
        Decimals = 2,
        DecimalMinor = true,
        TickLeft = false,
        MinimumHorizontalLabelGap = 3,
        MinimumLabelVerticalGap = 1,
        Name = zName,
        NameXShift = 7.4,
        DrawFont = this.GraphFont,
        MinTickGapInInches = 0.04,
      };

      double overlayXHeight;
      double overlayYHeight = 0.6;

      // The mass axis appears only for more than one trace; a single trace gets a blank area and a
      // horizontal label gap of 2.0 instead.
      if (_nTraces > 1)
      {
        overlayXHeight = 0.0;
        this.SetRightOfTrace(RightOfTrace.Axis, 7, 0, SuperAxis, CursorRegion.CursorInputType.CursorMass, false);
      }
      else
      {
        overlayXHeight = 2.0;
        this.SetRightOfTrace(RightOfTrace.Blank, 0, 0, null, CursorRegion.CursorInputType.CursorNone, false);
      }

      // Renderer settings are copied from this plot on every draw, so property changes take effect
      // at the next draw.
      _plot3d.LogScaling = _useLogColorScale;
      _plot3d.EnhaceFactor = _logScaleFactor;
      _plot3d.GridLines = _drawGrid;
      _plot3d.EnhanceSize = _enhanceSize;
      _plot3d.MaxEnlargement = _maxEnlargement;

      switch (_layout)
      {
        // Stack passes no renderer to the base plot and turns overlay off.
        case MapLayout.Stack:
          SetGraphOverlay(false, _elevation, _skew);
          SetSuperTrace(null, Graph.TraceGrouping.All, 5);
          break;
        // Overlay draws through the renderer with the chosen style, using the backdrop colour for
        // edges, at the stored elevation and skew.
        case MapLayout.Overlay:
          _plot3d.LineColor = this.LineColor;
          _plot3d.SetShadeColors(_heatMapColors);
          _plot3d.EdgeColor = this.BackdropColor;
          _plot3d.RenderingStyle = _style;
          _plot3d.SolidColor = this.SolidColor;
          this.SetBackdrop(_backdrop, this.BackdropColor);
          SetSuperTrace(_plot3d, Graph.TraceGrouping.All, 5);
          SetGraphOverlay(true, _elevation, _skew);
          break;
        // Density forces the density style, turns the backdrop off and views straight down at
        // elevation 90 with no skew, with a smaller vertical label gap.
        case MapLayout.Density:
          _plot3d.LineColor = this.LineColor;
          _plot3d.SetShadeColors(_heatMapColors);
          _plot3d.RenderingStyle = MapDrawingStyle.Density;
          this.SetBackdrop(false, PlotColor.Black);
          SetSuperTrace(_plot3d, Graph.TraceGrouping.All, 5);
          SetGraphOverlay(true, 90, 0);
          overlayYHeight = 0.3;
          break;
      }

      this.SetTraceBaseModes();

      // Trace base locks set here are released by ResetTracesFixScale right after base.Draw, so
      // they hold for this draw only.
      if (this.FixedScale || this.BaseOfFile)
      {
        FixedScaleSettings(NormalizeTo);
      }

      SetLabelGaps(overlayXHeight, overlayYHeight);
      base.Draw(graphics);

      ResetTracesFixScale();
    }


    /// <summary>
    /// Sets the fixed scaling value.
    /// </summary>
    /// <param name="scaleFixValue">The new scaling value.</param>
    protected void FixedScaleSettings(double scaleFixValue)
    {
      // NormalizeTo of 5000 fixes the Y axis at 0 to 5000 in absolute mode, since m_iExpandFixed
      // is 1.
      double FixValue = scaleFixValue / m_iExpandFixed;

      this.NormalMode = NormalMode.Absolute;
      this.YAxisMaximum = FixValue;
      this.YAxisMinimum = 0d;
      SetTracesFixScale(FixValue);
    }

    private readonly PlotColor[] _heatMapColors = new PlotColor[6];
    private int _maxEnlargement = 10;
    /// <summary>
    /// Maps a scan index to its time by reading the held time array; without an array every index
    /// maps to 0.
    /// </summary>
    private class IndexToTime : IndexToData
    {
      private double[] _timeAtScan;
      public void SetTimeAtScan(double[] timeAtScan)
      {
        _timeAtScan = timeAtScan;
      }

      public override double Convert(int scanIndex)
      {
        if (_timeAtScan != null)
        {
          return _timeAtScan[scanIndex];
        }
        return 0.0;
      }
    }
  }
}
