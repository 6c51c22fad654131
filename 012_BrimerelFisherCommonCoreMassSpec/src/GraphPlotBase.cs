using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Text;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Abstract Base Class for plot traces - essentially these plot data
    /// The data need not be based on a spectrum or ms data.
    /// </summary>
    public abstract partial class GraphPlotBase : TiledGraph, IDisposable, ICloneable
    {
        #region Constructor and Finaliser...

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphPlotBase"/> class.
        /// Constructor:
        /// </summary>
        protected GraphPlotBase()
        {
            TraceTopTitleLines = 0;

            // This font belongs to the instance and is disposed in Dispose(true).
            GraphFont = new Font("Arial", 12);
            _graphSplit = new GraphSplit(null, 1, false, true);

            SetContained(_graphSplit);

            XNameFrequency = Named.Always;
            YNameFrequency = Named.Always;
            ZAxisNameType = Named.Always;
            ShowXAxis = true;
            ShowYAxis = true;
            ShowZAxis = true;
            _xaxisOffsetInCharacters = 0.2;
            _yaxisOffsetInCharacters = 1;
            _xEnd = 1;  // so we don't partition at intial stage
            _isPlotFromStart = true;
            _isPlotToEnd = true;
            // Two splits are preset, but the axis is split only after SetSplits or IsXAxisSplit
            // turns splitting on.
            NumberOfXAxisSplits = 2;
            _topGapChars = 1.0;
            _rightGapChars = 1.0;

            _baseMode = BaseMode.LargestAltRange;

            // We default to a viewport that scales each pane through to the same axis.
            ScaleAllSame = true;
            // Starts in PercentBase mode with a 0..100 percent y range.
            this.ResetNormalization();

            _noProcessBox = true;
            PercentYScale = true;
            GlobalYLabel = true;
        }

        /// <summary>
        /// only want to create new lists for the ions and annotation
        /// so we can maintain seperate lists.
        /// </summary>
        /// <param name="graphReportToCopy"></param>
        protected GraphPlotBase(GraphPlotBase graphReportToCopy)
        {
            CopyFrom(graphReportToCopy);
        }

        /// <summary>
        /// only want to create new lists for the ions and annotation
        /// so we can maintain seperate lists.
        /// </summary>
        /// <param name="graphReportToCopy"></param>
        protected void CopyFrom(GraphPlotBase graphReportToCopy)
        {
            // A null source leaves every field at its initialiser value. The copy constructor does
            // not run the default constructor either, so in that case the font, axis flags and
            // split count are not set up.
            if (graphReportToCopy == null)
            {
                return;
            }
            // The marker and ion lists get fresh containers, so adding or removing markers on the
            // copy leaves the source's lists as they were. The List copy holds the same IonMarker
            // elements, not clones of them.
            _annotationMarkerList = new GraphicMarkerList(graphReportToCopy._annotationMarkerList);
            _pPDEnvelopeMarkerList = new GraphicMarkerList(graphReportToCopy._pPDEnvelopeMarkerList);
            _ionMarkerList = new List<IonMarker>(graphReportToCopy._ionMarkerList);
            _ionMarkers = new IonMarker(graphReportToCopy._ionMarkers);
            _amplifier = new Amplify(graphReportToCopy._amplifier);
            _xAxisName = graphReportToCopy._xAxisName;

            // At this point _graph is still this instance's own field, which is null when reached
            // from the copy constructor. The source's Graph is only taken over further down, so
            // the split is built without a graph, just as in the default constructor.
            _graphSplit = new GraphSplit(this._graph, 1, false, true);
            CopyFrom(graphReportToCopy, _graphSplit);

            XNameFrequency = graphReportToCopy.XNameFrequency;
            YNameFrequency = graphReportToCopy.YNameFrequency;
            ZAxisNameType = graphReportToCopy.ZAxisNameType;
            ShowXAxis = graphReportToCopy.ShowXAxis;
            ShowYAxis = graphReportToCopy.ShowYAxis;
            ShowZAxis = graphReportToCopy.ShowZAxis;
            _offsetXaxis = graphReportToCopy._offsetXaxis;
            _offsetYaxis = graphReportToCopy._offsetYaxis;
            _xaxisOffsetInCharacters = graphReportToCopy._xaxisOffsetInCharacters;
            _yaxisOffsetInCharacters = graphReportToCopy._yaxisOffsetInCharacters;
            _xStart = graphReportToCopy._xStart;
            _xEnd = graphReportToCopy._xEnd;
            _isXaxisSplit = graphReportToCopy._isXaxisSplit;
            this.NumberOfXAxisSplits = graphReportToCopy.NumberOfXAxisSplits;
            _baseMode = graphReportToCopy._baseMode;
            _normalMode = graphReportToCopy._normalMode;
            _sharedNormalMode = graphReportToCopy._sharedNormalMode;
            _sharedPercentYScale = graphReportToCopy._sharedPercentYScale;
            _scaleAllSame = graphReportToCopy._scaleAllSame;
            YAxisMinimum = graphReportToCopy.YAxisMinimum;
            _yAxisMaximum = graphReportToCopy._yAxisMaximum;
            _rightGapChars = graphReportToCopy._rightGapChars;
            _topGapChars = graphReportToCopy._topGapChars;
            _topGapPixelAdjustment = graphReportToCopy._topGapPixelAdjustment;
            _isPlotFromStart = graphReportToCopy._isPlotFromStart;
            _isPlotToEnd = graphReportToCopy._isPlotToEnd;
            // The amplifier font follows this instance's GraphFont, not the font the source's
            // amplifier was using.
            _amplifier.DrawFont = GraphFont;
            // _yAxisName and _zAxisName are readonly arrays, so their entries are copied one by
            // one instead of replacing the arrays.
            _yAxisName[0] = graphReportToCopy._yAxisName[0]; //ugly and specific.
            _yAxisName[1] = graphReportToCopy._yAxisName[1];
            _zAxisName[0] = graphReportToCopy._zAxisName[0];
            _zAxisName[1] = graphReportToCopy._zAxisName[1];
            // A pending process box request is never carried over; the copy needs its own call to
            // ProcessBoxRequired.
            _noProcessBox = true;
            PercentYScale = graphReportToCopy.PercentYScale;
            GlobalYLabel = graphReportToCopy.GlobalYLabel;
            // The Graph is taken by reference, not copied, so the copy and the source draw through
            // the same Graph object and share its traces, cursor and settings. Only the instance
            // that created the Graph disposes it.
            _graph = graphReportToCopy._graph;
            _graphShared = true;

            _xMin = graphReportToCopy._xMin;
            _xMax = graphReportToCopy._xMax;
            CursorTranslator = graphReportToCopy.CursorTranslator;
            GraphPeakLabelBuilderInterface = graphReportToCopy.GraphPeakLabelBuilderInterface;

            TraceTopTitleLines = graphReportToCopy.TraceTopTitleLines;
            AxisValueColor = graphReportToCopy.AxisValueColor;
            AxisLineThickness = graphReportToCopy.AxisLineThickness;
            AxisLineColor = graphReportToCopy.AxisLineColor;
            AxisNameColor = graphReportToCopy.AxisNameColor;
            HorizontalGridlines = graphReportToCopy.HorizontalGridlines;
            VerticalGridlines = graphReportToCopy.VerticalGridlines;
        }
                
        /// <summary>
        /// so that we can support IClonable
        /// with the GraphPlotBase as a base class
        /// for both reports and controls/forms
        /// </summary>
        /// <returns></returns>
        public abstract object Clone();

        /// <summary>
        /// Finalizes an instance of the <see cref="GraphPlotBase"/> class.
        /// Destructor:
        /// </summary>
        ~GraphPlotBase()
        {
            // Runs only when Dispose was never called, and passes false so that no managed objects
            // are touched.
            Dispose(false);
        }
        #endregion

        #region ...

        /// <summary>
        /// SetPercentYScale
        /// </summary>
        /// <param name="hasPercentYScale"></param>
        /// <param name="trace"></param>
        public void SetPercentYScale(bool hasPercentYScale, int trace)
        {
            if (_graph != null)
            {
                List<TraceBase> tracesList = _graph.Traces;
                int count = tracesList.Count;
                // Indices at or beyond the trace count are ignored without error. Calls made
                // before the traces exist therefore have no effect.
                if (trace < count)
                {
                    tracesList[trace].PercentYScale = hasPercentYScale;
                }
            }
        }

        /// <summary>
        /// SetCustomAxisName
        /// </summary>
        /// <param name="trace"></param>
        /// <param name="name"></param>
        public void SetCustomAxisName(int trace, string name)
        {
            if (_graph != null)
            {
                List<TraceBase> tracesList = _graph.Traces;
                int count = tracesList.Count;
                // Indices at or beyond the trace count are ignored. Setting a name also turns on
                // custom units for that trace.
                if (trace < count)
                {
                    tracesList[trace].HasCustomUnits = true;
                    tracesList[trace].CustomUnits = name;
                }
            }
        }

        /// <summary>
        /// GetCustomAxisName
        /// </summary>
        /// <param name="trace"></param>
        /// <returns></returns>
        public string GetCustomAxisName(int trace)
        {
            return CustomAxisName(trace);
        }
        
        /// <summary>
        /// Add a single free standing annotation to this plot.
        /// </summary>
        /// <param name="annotationItem"></param>
        public void AddAnnotation(TextLabel annotationItem)
        {
            _annotationList.Add(annotationItem);
        }

        /// <summary>
        /// Update ion markers etc.
        /// </summary>
        public virtual void ClearAnnotation()
        {
            _annotationList.Clear();
        }

        /// <summary>
        /// allow the addition of 
        /// </summary>
        /// <param name="xAxisOffset"></param>
        /// <param name="x"></param>
        /// <param name="yAxisOffset"></param>
        /// <param name="y"></param>
        public void SetAxisOffsets(bool xAxisOffset, double x, bool yAxisOffset, double y)
        {
            _offsetXaxis = xAxisOffset;
            _xaxisOffsetInCharacters = x;
            _offsetYaxis = yAxisOffset;
            _yaxisOffsetInCharacters = y;
        }

        /// <summary>
        /// SetAxisOffsetsFlags
        /// </summary>
        /// <param name="xAxisOffset"></param>
        /// <param name="yAxisOffset"></param>
        public void SetAxisOffsetsFlags(bool xAxisOffset, bool yAxisOffset)
        {
            _offsetXaxis = xAxisOffset;
            _offsetYaxis = yAxisOffset;
        }

        /// <summary>
        /// To allow us to shunt the x axis (bottom bar and it's child objects) up to preserve a gap between a region
        /// below and the 0 of the plotting area.
        /// </summary>
        /// <returns></returns>
        public bool IsXAxisOffset()
        {
            return _offsetXaxis;
        }

        /// <summary>
        /// To allow us to shunt the y axis over to the right to preserve a gap between a region to the left
        /// and the plotting area this is useful on plotters with second axis (like calibration curves).
        /// </summary>
        /// <returns></returns>
        public bool IsYAxisOffset()
        {
            return _offsetYaxis;
        }

        /// <summary>
        /// SetLabelGaps
        /// Set the width and height right/up of trace plotting area to adjust the
        /// position of the top and and right hand titles to be set off.
        /// </summary>
        /// <param name="rightGap"></param>
        /// <param name="topGap"></param>
        public void SetLabelGaps(double rightGap, double topGap)
        {
            // This form leaves the pixel adjustment at whatever was set before.
            _rightGapChars = rightGap;
            _topGapChars = topGap;
        }

        /// <summary>
        /// SetLabelGaps
        /// Set the width and height right/up of trace plotting area to adjust the
        /// position of the top and and right hand titles to be set off.
        /// also add a margin of pixels, this helps compute the correct
        /// plot area height when there are scientific name sub parts
        /// </summary>
        /// <param name="rightGap"></param>
        /// <param name="topGap"></param>
        /// <param name="marginPixels"></param>        
        public void SetLabelGaps(double rightGap, double topGap, int marginPixels)
        {
            _rightGapChars = rightGap;
            _topGapChars = topGap;
            _topGapPixelAdjustment = marginPixels;
        }

        /// <summary>
        /// Return the maximum range intensity value for the trace of this graph
        /// </summary>
        /// <param name="traceId">the trace</param>
        /// <returns></returns>
        public DoubleRange TraceAbsoluteIntensityRange(int traceId)
        {
            // The result stays 0..0 when there is no graph, when the trace base is zero, or when
            // the mode is neither PercentBase nor Absolute.
            DoubleRange myAbsRange = new DoubleRange(0, 0);

            if (_normalMode == NormalMode.PercentBase)
            {
                if (_graph != null)
                {
                    double myBase = _graph.GetBaseForTrace(traceId);

                    if (myBase != 0)
                    {
                        // Percentages are scaled by the trace's base intensity. Example: a base of
                        // 2,000,000 with 10..50 percent gives 200,000..1,000,000.
                        myAbsRange.Low = YAxisMinimum / 100.0 * myBase;
                        myAbsRange.High = _yAxisMaximum / 100.0 * myBase;
                    }
                }
            }
            else if (_normalMode == NormalMode.Absolute)
            {
                myAbsRange.Low = YAxisMinimum;
                myAbsRange.High = YAxisMaximum;
            }

            return myAbsRange;
        }

        /// <summary>
        /// SetNormalization
        /// </summary>
        /// <param name="inNormalMode"></param>
        /// <param name="baseMinY"></param>
        /// <param name="baseMaxY"></param>
        public void SetNormalization(NormalMode inNormalMode, double baseMinY, double baseMaxY)
        {
            _normalMode = inNormalMode;
            YAxisMinimum = baseMinY;
            _yAxisMaximum = baseMaxY;
        }

        /// <summary>
        /// SetNormalization
        /// </summary>
        /// <param name="inNormalMode"></param>
        /// <param name="inBaseMode"></param>
        /// <param name="inScaleAllSame"></param>
        /// <param name="inBaseMinY"></param>
        /// <param name="inBaseMaxY"></param>
        public void SetNormalization(NormalMode inNormalMode, BaseMode inBaseMode, bool inScaleAllSame, double inBaseMinY, double inBaseMaxY)
        {
            _normalMode = inNormalMode;
            _baseMode = inBaseMode;
            _scaleAllSame = inScaleAllSame;
            YAxisMinimum = inBaseMinY;
            _yAxisMaximum = inBaseMaxY;
        }

        /// <summary>
        /// NormalizationRange
        /// </summary>
        /// <returns></returns>
        public DoubleRange NormalizationRange()
        {
            DoubleRange newRange = new DoubleRange();
            newRange.Low = YAxisMinimum;
            newRange.High = _yAxisMaximum;
            return newRange;
        }

        /// <summary>
        /// ResetScaling
        /// </summary>
        public virtual void ResetScaling()
        {
            // The x range is released first, then normalisation returns to 0..100 percent of base.
            RangeFull();
            ResetNormalization();
        }

        /// <summary>
        /// ResetNormalization
        /// </summary>
        public void ResetNormalization()
        {
            _normalMode = NormalMode.PercentBase;
            YAxisMinimum = 0;
            _yAxisMaximum = 100;
        }

        /// <summary>
        /// SetTraceBaseModes
        /// This is not called from the control, because there you know the existance
        /// of a fully formed set of traces to work with.
        /// </summary>
        public virtual void SetTraceBaseModes()
        {
            if (_graphSplit != null)
            {
                // Only LargestDisplayed lets each split normalise on its own. LargestAltRange and
                // LargestData share one normalisation across splits, and any other mode leaves the
                // split's setting as it was.
                switch (_baseMode)
                {
                case BaseMode.LargestDisplayed:
                    _graphSplit.NormalizeSame = false;
                    break;

                case BaseMode.LargestAltRange:
                    _graphSplit.NormalizeSame = true;
                    break;

                case BaseMode.LargestData:
                    _graphSplit.NormalizeSame = true;
                    break;
                default:
                    // ... ignore other modes
                    break;
                }
            }

            if (_graph != null)
            {
                // The plot-wide percent flag is pushed only when splits share it. Otherwise each
                // trace keeps what SetPercentYScale gave it.
                if (_sharedPercentYScale)
                {
                    _graph.SetPercentYScale(PercentYScale);
                }
                _graph.SetBaseMode(_baseMode);
                _graph.SetExponentialYScale(ExponentialYScale);
            }
        }

        /// <summary>
        /// ConvertGraphAbsScaling - put graph into percentage mode internally
        /// to stop percentage graph mode being displayed in absolute mode.
        /// </summary>
        public virtual void ConvertGraphAbsScaling()
        {
            if (_graph != null)
            {
                if (NormalMode == NormalMode.Absolute)
                {
                    double myBase = _graph.GetBase();

                    if (myBase != 0.0)
                    {
                        // Example: a graph base of 4000 with an absolute range of 1000..2000 gives
                        // a factor of 0.025, so the percent range is 25..50. A zero base leaves
                        // the mode absolute and the range unchanged.
                        double factor = 100.0 / myBase;
                        NormalMode = NormalMode.PercentBase;
                        YAxisMinimum *= factor;
                        _yAxisMaximum *= factor;
                    }
                }
            }
        }

        /// <summary>
        /// do the splitting 
        /// </summary>
        /// <param name="split"></param>
        /// <param name="splits"></param>
        public void SetSplits(bool split, int splits)
        {
            _isXaxisSplit = split;
            NumberOfXAxisSplits = splits;
        }


        /// <summary>
        /// Specify font characteristics
        /// </summary>
        /// <param name="faceName">Font face name</param>
        /// <param name="minFontSize">The Minimum font size</param>
        /// <param name="maxFontSize">The Maximum proposed size</param>
        public void SetFontAttributes(string faceName, double minFontSize, double maxFontSize)
        {
            SetFontLimits(faceName, minFontSize, maxFontSize);
            // GraphFont is reapplied after the limits change so that the graph, the amplifier and
            // the annotations all use it.
            AssignFont(GraphFont);
        }

        /// <summary>
        /// Customize the font being used to draw the report
        /// </summary>
        /// <param name="font"></param>
        public virtual void AssignFont(Font font)
        {
            GraphFont = font;

            if (_graph != null)
            {
                _graph.SetFont(font);
            }
            if (_amplifier != null)
            {
                _amplifier.DrawFont = font;
            }
            // Only annotations already in the list get the font. Labels added later through
            // AddAnnotation keep their own font.
            foreach (TextLabel annotation in _annotationList)
            {
                annotation.DrawFont = font;
            }
        }

        /// <summary>
        /// AtlIndentGraph
        /// Draw graph to the screen or printer
        /// </summary>
        /// <param name="graphics">The drawing surface</param>
        public virtual void Draw(Graphics graphics)
        {
            GraphPlotBaseDraw(graphics);
        }

        /// <summary>
        /// Pushes the plot settings into the graph and draws the tiled graph (headings, border and
        /// the graph inside them).
        /// </summary>
        /// <param name="graphics">The drawing surface</param>
        protected void GraphPlotBaseDraw(Graphics graphics)
        {
            if (graphics == null || _graph == null)
            {
                return;
            }

            int traceCount = _graph.GetTraceCount();

            _graph.TraceTopTitleLines = TraceTopTitleLines;
            _graph.CenterTraceTopTitle = CenterTraceTopTitle;
            _graph.AxisNameColor = _axisNameColor;
            _graph.AxisLineColor = _axisLineColor;
            _graph.AxisValueColor = _axisValueColor;
            _graph.AxisLineThickness = _axisLineThickness;
            _graph.HorizontalGridLines = _horizontalGridlines;
            _graph.VerticalGridLines = _verticalGridlines;
            _graph.AmplifyLineColor = _amplifyLineColor;
            _graph.AmplifyTextColor = _amplifyTextColor;
            _graph.GlobalYAxisLabel = _globalYAxisLabel;
            _graph.RectangleRegion = RectangleRegion;

            _graphSplit.Graph = _graph;

            // Suppressed plots get the layout settings, but nothing is drawn.
            if (IsSuppressed)
            {
                return;
            }

            // Scaling runs first because it reports segmented traces, which have no split X axis.
            bool segmented = false;
            if (SharedNormalMode)
            {
                _graph.SetScalingMode(YAxisMinimum, _yAxisMaximum, _normalMode, out segmented);
            }
            _graph.TracesScaledSame = _scaleAllSame;
            AssignFont(GraphFont);
            _graph.Amplifier = _amplifier;
            _graphSplit.NumberOfSplits = !segmented && _isXaxisSplit ? NumberOfXAxisSplits : 1;

            // At most 1000 traces get axis names.
            for (int trace = 0; trace < Math.Min(1000, traceCount); trace++)
            {
                UpdateAxisNames(trace);
            }

            // Offsets are passed as 0 when their flag is off, so the stored character counts
            // survive toggling.
            _graph.SetSpacing(_offsetXaxis ? _xaxisOffsetInCharacters : 0.0, _offsetYaxis ? _yaxisOffsetInCharacters : 0.0, _topGapChars, _rightGapChars, _topGapPixelAdjustment);
            _graph.SetXRange(_xStart, _xEnd, _alternateStart, _alternateEnd);

            if (!_noProcessBox)
            {
                DrawProcessBox();
            }
            DrawTiledGraph(graphics);
        }

        /// <summary>
        /// Gives the graph the X and Y axis names for one trace: its custom units, else the
        /// relative or absolute Y name as its scale is percent or not.
        /// </summary>
        /// <param name="trace">The trace index.</param>
        private void UpdateAxisNames(int trace)
        {
            NameIndex index = TraceHasPercentYScale(trace) ? NameIndex.RelativeNameIndex : NameIndex.AbsoluteNameIndex;
            string yName = HasCustomAxisName(trace) ? CustomAxisName(trace) : _yAxisName[(int)index];
            _graph.SetAxisNames(AxisNameIfShown(_xAxisName, XNameFrequency), AxisNameIfShown(yName, YNameFrequency), trace);
        }

        /// <summary>
        /// Called after graph has been plotted to draw a box showing what is being
        /// processed...
        /// </summary>        
        public void DrawProcessBox()
        {
            if (_graph != null)
            {
                // The box height runs from zero up to this base, in absolute intensity units.
                double myBase = _graph.GetBase();
                if (_annotationMarkerList == null)
                {
                    return;
                }
                // Removing every marker whose end symbol is None before adding keeps a single
                // process box in the list across repeated draws. Any other marker with no end
                // symbol is removed as well.
                _annotationMarkerList.Remove(Symbol.SymbolType.None);
                // The box is drawn on trace 0 between the x values given to ProcessBoxRequired.
                // Before that call both edges are 0.
                _annotationMarkerList.Add(new GraphicMarker
                {
                    MarkerStyle = GraphicMarker.Style.Rectangle,
                    IntensityScale = GraphicMarker.ScaleType.Absolute,
                    Behind = false,
                    StartIntensity = 0,
                    EndIntensity = myBase,
                    StartPosition = _startBox,
                    EndPosition = _endBox,
                    TraceMarkerDrawnOn = 0,
                    Outline = true,
                    Fill = false,
                    LineColor = Color.Red,
                    FillColor = Color.Red,
                    SymbolAtMarkerEnds = new Symbol(Symbol.SymbolType.None),
                    IdValue = 0,
                    FillDirection = BrimerelFisher.CommonCore.MassSpecPlot.GraphicMarker.FillDirectionType.FillUp,
                    GroupName = string.Empty
                });
            }
        }

        /// <summary>
        /// ProcessBoxRequired
        /// </summary>
        /// <param name="xStartPoint"></param>
        /// <param name="xEndPoint"></param>
        public void ProcessBoxRequired(double xStartPoint, double xEndPoint)
        {
            _noProcessBox = false;
            _startBox = xStartPoint;
            _endBox = xEndPoint;
        }

        /// <summary>
        /// Zoom in to the ranger requested; determined by symbols and tops of lines from symbols.
        /// </summary>
        /// <returns></returns>
        public virtual bool RangeFull()
        {
            bool myReturnFlag = false;


            // Returns true only when a zoomed edge was released. The x values are not changed
            // here; UpdateRangePlotLimits snaps them to the data limits.
            if (!_isPlotFromStart || !_isPlotToEnd)
            {
                _isPlotFromStart = true;
                _isPlotToEnd = true;
                myReturnFlag = true;
            }
            return (myReturnFlag);
        }

        /// <summary>
        /// UpdateXRange
        /// </summary>
        /// <param name="range"></param>
        public void UpdateXRange(DoubleRange range)
        {
            _xStart = range.Low;
            _xEnd = range.High;
            // The graph gets the new range before the flags are recomputed. The alternate range is
            // always passed as 0..0 from here.
            SetXRange(XAxisDataStart, XAxisDataEnd, 0, 0);
            // The full-range flags use exact double equality. A range that stops just short of
            // _xMin or _xMax counts as zoomed, and UpdateRangePlotLimits will then not move that
            // edge when the data limits change.
            this.IsPlotFromStart = (_xStart == _xMin);
            this.IsPlotToEnd = (_xEnd == _xMax);

        }

        /// <summary>
        /// PanXRange
        /// </summary>
        /// <param name="percentage"></param>
        /// <param name="toLowerRange"></param>
        public void PanXRange(double percentage, bool toLowerRange)
        {
            // The default pan limits are the full data range _xMin.._xMax.
            PanXRange(percentage, toLowerRange, new DoubleRange(_xMin,_xMax));
        }

        /// <summary>
        /// PanXRange
        /// </summary>
        /// <param name="percentage"></param>
        /// <param name="toLowerRange"></param>
        /// <param name="limits"></param>
        public void PanXRange(double percentage, bool toLowerRange, DoubleRange limits)
        {
            // The base Range getter returns a new DoubleRange, so panning it changes nothing until
            // UpdateXRange writes it back.
            DoubleRange range = this.Range;
            range.Pan(percentage, toLowerRange, limits);
            this.UpdateXRange(range);
        }

        /// <summary>
        /// PanXRange
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="limits"></param>
        public void PanXRange(double start, double end, DoubleRange limits)
        {
            DoubleRange range = this.Range;
            // The pan distance is start minus the current low edge, so the span keeps its width.
            // Example: 100..200 with start 150 pans by 50 to 150..250, before DoubleRange.Pan
            // applies the limits.
            range.Pan(start - range.Low, limits);
            this.UpdateXRange(range);
        }

        /// <summary>
        /// PanXRange
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public void PanXRange(double start, double end)
        {
            // The default pan limits are the full data range _xMin.._xMax.
            PanXRange(start, end, new DoubleRange(_xMin, _xMax));
        }

        /// <summary>
        /// For allowing control of zooming to range etc.
        /// </summary>
        /// <param name="cursorInput"></param>
        public void AssignCursorInput(CursorInput cursorInput)
        {
            if (_graph != null)
            {
				// Keeps the graph and CursorTranslator pointing at the same cursor input.
				_graph.Cursor = cursorInput;
            }
            CursorTranslator = cursorInput;
        }

        /// <summary>
        /// To clear cursor input pf circults.
        /// </summary>
        public void ClearCursorInput()
        {
            if (_graph != null)
            {
                _graph.ClearCursorInput();
            }
            if (CursorTranslator != null)
            {
                CursorTranslator.Clear();
            }
        }

        /// <summary>
        /// Vertical expansion - +
        /// </summary>
        /// <returns></returns>
        public bool ExpandVertical()
        {
            return ExpandVertical(2.0);
        }

        /// <summary>
        /// Vertical expansion - +
        /// </summary>
        /// <param name="factor"></param>
        /// <returns></returns>
        public bool ExpandVertical(double factor)
        {
            // Zooming works on percentage values, so an absolute range is first reset to 0..100
            // percent before it is divided.
            if (_normalMode != NormalMode.PercentBase)
            {
                this.ResetNormalization();
            }
            double yRange = _yAxisMaximum - YAxisMinimum;

            // A span already at the 0.1 floor, within 0.001, cannot shrink further and reports no
            // change.
            if (yRange >= 0.099 && yRange <= 0.101)
            {
                return false;
            }

            // The minimum stays put and only the maximum moves. Example: 0..100 with factor 2
            // gives 0..50. A span of 20..20.15 gives 0.075, which is raised to 0.1, so the result
            // is 20..20.1.
            yRange /= factor;
            if (yRange < 0.1)
            {
                yRange = 0.1;
            }
            _yAxisMaximum = YAxisMinimum + yRange;
            return true;
        }

        /// <summary>
        /// Vertical contraction 
        /// </summary>
        /// <returns></returns>
        public bool ContractVertical()
        {
            return ContractVertical(2.0);
        }

        /// <summary>
        /// Vertical contraction 
        /// </summary>
        /// <param name="factor"></param>
        /// <returns></returns>
        public bool ContractVertical(double factor)
        {
            // Leaving absolute mode counts as a contraction by itself: the range goes back to
            // 0..100 percent and the factor is not applied.
            if (_normalMode != NormalMode.PercentBase)
            {
                this.ResetNormalization();
                return true;
            }
            double yRange = _yAxisMaximum - YAxisMinimum;

            // The test is on the maximum, not on the span. Once the top is within 0.01 of 100,
            // nothing changes, even when the minimum is above zero.
            if (System.Math.Abs(_yAxisMaximum - 100) < 0.01)
            {
                return false;
            }
            // Only the top moves. Example: 10..40 with factor 2 gives a top of 10 + 60 = 70.
            // Contracting 10..70 again gives 130, which is clamped to 100.
            _yAxisMaximum = YAxisMinimum + (yRange * factor);
            if (_yAxisMaximum > 100)
            {
                _yAxisMaximum = 100;
            }
            return true;
        }


        /// <summary>
        /// Horizontal expansion +
        /// </summary>
        /// <returns></returns>
        public bool ExpandHorizontal()
        {
            return ExpandHorizontal(2.0);
        }

        /// <summary>
        /// Horizontal expansion +
        /// </summary>
        /// <param name="factor"></param>
        /// <returns></returns>
        public bool ExpandHorizontal(double factor)
        {
            // The centre is kept and the width is divided by factor. Example: 100..300 with factor
            // 2 gives an offset of 50 and a centre of 200, so 150..250. Clamping to _xMin and
            // _xMax can leave the result off-centre.
            double offset = (_xEnd - _xStart) / (2.0 * factor);
            double center = (_xEnd + _xStart) / 2.0;

            _xStart = System.Math.Max(_xMin, center - offset);
            _xEnd = System.Math.Min(_xMax, center + offset);
            // The full-range flags come out true only when the clamp landed exactly on a data
            // limit.
            this.IsPlotFromStart = (_xStart == _xMin);
            this.IsPlotToEnd = (_xEnd == _xMax);
            return true;
        }

        /// <summary>
        /// Horizontal contraction 
        /// </summary>
        /// <returns></returns>
        public bool ContractHorizontal()
        {
            // This doubles the width around the centre and takes no factor. Example: 150..250
            // becomes 100..300, which is then clamped to _xMin.._xMax.
            double xRange = _xEnd - _xStart;
            double center = _xStart + (_xEnd - _xStart) / 2.0;

            _xStart = System.Math.Max(_xMin, center - xRange);
            _xEnd = System.Math.Min(_xMax, center + xRange);
            this.IsPlotFromStart = (_xStart == _xMin);
            this.IsPlotToEnd = (_xEnd == _xMax);
            return true;
        }

        /// <summary>
        /// clear all markers
        /// </summary>
        /// <returns></returns>
        public bool ClearMarkers()
        {
            // Only annotation markers are cleared; envelope and ion markers stay. The return value
            // is always false.
            _annotationMarkerList.Clear();
            return false;
        }

        /// <summary>
        /// remove all annotations of a specific type
        /// </summary>
        /// <param name="markerName"></param>
        /// <returns></returns>
        public bool RemoveMarker(string markerName)
        {
            _annotationMarkerList.Remove(markerName);
            return false;
        }

        /// <summary>
        /// RemoveMarker
        /// </summary>
        /// <param name="markerName"></param>
        /// <param name="traceId"></param>
        /// <returns></returns>
        public bool RemoveMarker(string markerName, int traceId)
        {
            _annotationMarkerList.Remove(markerName, traceId);
            return false;
        }

        /// <summary>
        /// AddMarker
        /// </summary>
        /// <param name="marker"></param>
        /// <returns></returns>
        public bool AddMarker(GraphicMarkerBase marker)
        {
            _annotationMarkerList.Add(marker);
            return false;
        }

        /// <summary>
        /// AddMarker
        /// </summary>
        /// <param name="marker"></param>
        /// <returns></returns>
        public bool AddEnvelopeMarker(GraphicMarkerBase marker)
        {
            _pPDEnvelopeMarkerList.Add(marker);
            return false;
        }

        /// <summary>
        /// Doe the test on all of the marker objects underlying this plot.
        /// </summary>
        /// <param name="graphics">The drawing surface</param>
        /// <param name="point"></param>
        /// <param name="region"></param>
        /// <param name="traceId"></param>
        /// <returns></returns>
        public GraphicMarkerBase HitTest(Graphics graphics, Point point, CursorRegion region, int traceId)
        {
            // Only annotation markers are hit-tested, and the amplifier is passed along with the
            // point.
            return _annotationMarkerList.HitTest(graphics, point.X, point.Y, Amplifier, region, traceId);
        }

        /// <summary>
        /// has the normal mode updated since last 
        /// </summary>
        protected bool NormalModeChanged
        {
            get
            {
                return (_normalModeUpdated);
            }
        }

        /// <summary>
        /// one shot flag to return a reset of the normal mode after the last time
        /// 
        /// </summary>
        /// <param name="active"></param>
        /// <returns></returns>
        protected NormalMode NormalModeReset(NormalMode active)
        {
            // This is one-shot. The first call after SetIntensityRange(range, mode) returns the
            // stored previous mode and clears the flag. Every later call returns active until the
            // next such call.
            if (_normalModeUpdated)
            {
                _normalModeUpdated = false;
                return (_previousNormalMode);
            }
            else
            {
                return (active);
            }
        }

        /// <summary>
        /// SetIntensityRange
        /// </summary>
        /// <param name="absRange"></param>
        /// <param name="previousNormalMode"></param>
        public void SetIntensityRange(DoubleRange absRange, NormalMode previousNormalMode)
        {
            // The flag is raised even when the inner call finds that nothing changed.
            _normalModeUpdated = true;
            _previousNormalMode = previousNormalMode;

            SetIntensityRange(absRange.Low, absRange.High);
        }

        /// <summary>
        /// SetIntensityRange
        /// </summary>
        /// <param name="startIntensity"></param>
        /// <param name="endIntensity"></param>
        /// <returns></returns>
        public bool SetIntensityRange(double startIntensity, double endIntensity)
        {
            // Returns true only when the minimum, the maximum or the mode actually changed. Either
            // way the plot ends up in absolute mode.
            bool myReturnFlag = false;

            // Reset the graph to absolute normalization if not already done so:
            if ((YAxisMinimum != startIntensity) || (_yAxisMaximum != endIntensity) || (_normalMode != NormalMode.Absolute))
            {
                YAxisMinimum = startIntensity;
                _yAxisMaximum = endIntensity;
                _normalMode = NormalMode.Absolute;
                myReturnFlag = true;
            }
            return (myReturnFlag);
        }


        /// <summary>
        /// SetScreenPercentageAllowed
        /// </summary>
        /// <param name="labelWidthPercentage"></param>
        public void SetScreenPercentageAllowed(double labelWidthPercentage)
        {
            if (_graph != null)
            {
                _graph.ScreenPercentageAllowed = labelWidthPercentage;
            }
        }

        /// <summary>
        /// BaseForTrace
        /// </summary>
        /// <param name="traceIndex"></param>
        /// <returns></returns>
        public double BaseForTrace(int traceIndex)
        {
            if (_graph != null)
            {
                return _graph.GetBaseForTrace(traceIndex);
            }
            else
            {
                // Zero without a graph. TraceAbsoluteIntensityRange treats a zero base as having
                // no range.
                return 0;
            }
        }

        /// <summary>
        /// SetRightTitleSplit
        /// </summary>
        /// <param name="split"></param>
        /// <param name="numberOfLines"></param>
        public void SetRightTitleSplit(string split, int numberOfLines)
        {
            if (_graph != null)
            {
                _graph.SetRightTitleSplit(split, numberOfLines);
            }
        }

        /// <summary>
        /// SetBackdrop
        /// </summary>
        /// <param name="showBackdrop"></param>
        /// <param name="color"></param>
        public void SetBackdrop(bool showBackdrop, Color color)
        {
            if (_graph != null)
            {
                _graph.SetBackdrop(showBackdrop, color);
            }
        }

        /// <summary>
        /// SetYAxisWidth
        /// </summary>
        /// <param name="yAxisWidth"></param>
        public void SetYAxisWidth(double yAxisWidth)
        {
            if (_graph != null)
            {
                _graph.SetYAxisWidth(yAxisWidth);
            }
        }

        /// <summary>
        /// SetStackUp
        /// </summary>
        /// <param name="stackUp"></param>
        public void SetStackUp(bool stackUp)
        {
            if (_graph != null)
            {
                _graph.StackUp = stackUp;
            }
        }

        /// <summary>
        /// EnableCategroyAxis
        /// </summary>
        /// <param name="firstCategory"></param>
        /// <param name="labels"></param>
        public void EnableCategoryAxis(int firstCategory, string[] labels)
        {
            // With no graph the call returns before the null check, so a null labels array throws
            // only when a graph exists.
            if (_graph == null)
            {
                return;
            }
            // Old category labels are cleared first, so repeated calls replace the labels rather
            // than append to them.
            DisableCategoryAxis();

            if (labels == null)
            {
                throw new ArgumentNullException("labels");
            }

            foreach (string label in labels)
            {
                // Null entries are skipped rather than passed on as labels.
                if (label != null)
                {
                    _graph.SetXTickLabel(true, label);
                }
            }
            _graph.FirstCategory = firstCategory;
        }

        /// <summary>
        /// DisableCategoryAxis
        /// </summary>
        public void DisableCategoryAxis()
        {
            if (_graph != null)
            {
                _graph.SetXTickLabel(false, string.Empty);
            }
        }

        /// <summary>
        /// Find out how much refresh is needed given the two x values
        /// If no cursors found - update all.
        /// </summary>
        /// <param name="lastXValueOld"></param>
        /// <param name="lastXValueNew"></param>
        /// <returns></returns>
        public Rectangle AxisUpdateNeeded(double lastXValueOld, double lastXValueNew)
        {
            Rectangle plotRectangle;
            if (this.CursorTranslator != null)
            {
                // Only a region found at the new x value narrows the repaint. With no translator,
                // or no region at that x, the whole plot rectangle is returned.
                CursorRegion region = this.CursorTranslator.Find(lastXValueNew, CursorPick.Style.WideVertical, CursorRegion.TraceType.DefaultTrace);
                if (region != null)
                {
                    // This is cleared only on the narrowed path; the full-rectangle path leaves
                    // the graph's flag as it was.
                    this.UpdatePlotRectangle = false;
                    var inner = region.Inner;
                    // The strip runs from the old x coordinate to the right edge of the inner
                    // region. The +1 on width and height keeps the edge pixels inside. Example:
                    // old x at 120 and inner right at 400 give a width of 281.
                    return new Rectangle
                    {
                        X = region.XCoordinateAtValue(lastXValueOld),
                        Y = inner.Top,
                        Width = inner.Right - (region.XCoordinateAtValue(lastXValueOld)) + 1,
                        Height = region.Inner.Height + 1,
                    };
                }
            }
            if (this._graph != null)
            {
                plotRectangle = this._graph.PlotRectangle;
            }
            else
            {
                // With no graph the result is an empty rectangle at 0,0.
                plotRectangle = default(Rectangle);
            }
            return plotRectangle;
        }

        /// <summary>
        /// Grab some graph that have been drawn. 
        /// </summary>
        public void CopyToClipboard()
        {
            Rectangle currentRegion = this.RectangleRegion;
            this.CopyToClipboard(currentRegion.Width, currentRegion.Height);
        }

        /// <summary>
        /// CopyToClipboard
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void CopyToClipboard(int width, int height)
        {
            // The clipboard is cleared before anything else. When CursorTranslator is null nothing
            // is drawn, so the call leaves the clipboard empty rather than holding an older image.
            System.Windows.Forms.Clipboard.Clear();
            if (this.CursorTranslator != null)
            {
                // The translator stays locked for the whole off-screen draw. It is unlocked only
                // after the on-screen rectangle has been restored.
                this.CursorTranslator.Lock();
                Rectangle rect = this.RectangleRegion;
                try
                {
                // The Bitmap constructor throws for a zero or negative width or height, for
                // example when RectangleRegion is still empty.
                using (Bitmap myImage = new Bitmap(width, height))
                {
                    using (Graphics gObj = Graphics.FromImage(myImage))
                    {
                        // Draw lays out against RectangleRegion, so the region is pointed at the
                        // bitmap's size for this draw and set back to the saved on-screen
                        // rectangle afterwards. Without the swap the image would be laid out for
                        // the on-screen size.
                        this.RectangleRegion = new Rectangle(0, 0, width, height);
                        // A new Bitmap starts out transparent, so it is filled white to give the
                        // pasted image an opaque background.
                        gObj.Clear(Color.White);
                        this.Draw(gObj);
                        // Windows Forms clipboard calls need to run on an STA thread.
                        System.Windows.Forms.Clipboard.SetImage(myImage);
                    }
                }
                }
                finally
                {
                    this.RectangleRegion = rect;
                    this.CursorTranslator.Unlock();
                }
            }
        }


        #region Interface Implementation

        /// <summary>
        /// Implementing IDisposable Pattern: (to be called by clients)
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// For naming of the axis.
        /// </summary>
        /// <param name="show"></param>
        /// <param name="name"></param>
        /// <param name="named"></param>
        /// <param name="index"></param>
        public void SetYAxis(bool show, string name, Named named, NameIndex index)
        {
            ShowYAxis = show;
            // NameIndex maps onto the two-element name arrays: RelativeNameIndex is 0 and
            // AbsoluteNameIndex is 1. A cast of any other value throws IndexOutOfRangeException.
            _yAxisName[(int)index] = name;
            YNameFrequency = named;
        }

        /// <summary>
        /// For naming of the axis.
        /// </summary>
        /// <param name="show"></param>
        /// <param name="name"></param>
        /// <param name="named"></param>
        /// <param name="index"></param>
        public void SetZAxis(bool show, string name, Named named, NameIndex index)
        {
            ShowZAxis = show;
            _zAxisName[(int)index] = name;
            ZAxisNameType = named;
        }

        /// <summary>
        /// set X axis label
        /// </summary>
        /// <param name="xAxisLabel"></param>
        public void SetXAxisLabels(string xAxisLabel)
        {
            _xAxisName = xAxisLabel;
        }

        /// <summary>
        /// SetYAxisAbsoluteLabels
        /// </summary>
        /// <param name="yAxisAbsoluteLabel"></param>
        public void SetYAxisAbsoluteLabels(string yAxisAbsoluteLabel)
        {
            _yAxisName[(int)NameIndex.AbsoluteNameIndex] = yAxisAbsoluteLabel;
        }

        /// <summary>
        /// SetYAxisRelativeLabels
        /// </summary>
        /// <param name="yAxisRelativeLabel"></param>
        public void SetYAxisRelativeLabels(string yAxisRelativeLabel)
        {
            _yAxisName[(int)NameIndex.RelativeNameIndex] = yAxisRelativeLabel;
        }

        /// <summary>
        /// SetZAxisAbsoluteLabels
        /// </summary>
        /// <param name="zaxisAbsoluteLabel"></param>
        public void SetZAxisAbsoluteLabels(string zaxisAbsoluteLabel)
        {
            _zAxisName[(int)NameIndex.AbsoluteNameIndex] = zaxisAbsoluteLabel;
        }

        /// <summary>
        /// SetZAxisRelativeLabels
        /// </summary>
        /// <param name="zAxisRelativeLabel"></param>
        public void SetZAxisRelativeLabels(string zAxisRelativeLabel)
        {
            _zAxisName[(int)NameIndex.RelativeNameIndex] = zAxisRelativeLabel;
        }

        /// <summary>
        /// SetAxesLabels
        /// </summary>
        /// <param name="xName"></param>
        /// <param name="yNameAbsolute"></param>
        /// <param name="yNameRelative"></param>
        /// <param name="zNameAbsolute"></param>
        /// <param name="zNameRelative"></param>
        public void SetAxesLabels(string xName, string yNameAbsolute, string yNameRelative, string zNameAbsolute, string zNameRelative)
        {
            // A null argument keeps the existing name, while an empty string replaces it.
            if (xName != null)
            {
					_xAxisName = xName;
            }
            if (yNameAbsolute != null)
            {
                _yAxisName[(int)NameIndex.AbsoluteNameIndex] = yNameAbsolute;
            }
            if (yNameRelative != null)
            {
                _yAxisName[(int)NameIndex.RelativeNameIndex] = yNameRelative;
            }
            if (zNameAbsolute != null)
            {
                _zAxisName[(int)NameIndex.AbsoluteNameIndex] = zNameAbsolute;
            }
            if (zNameRelative != null)
            {
                _zAxisName[(int)NameIndex.RelativeNameIndex] = zNameRelative;
            }
        }
        #endregion

        #region Protected Methods for configuring and accessing the plot. ...
        //-----------------------------------------------------------------------------
        /// <summary>
        /// TraceHasPercentYScale
        /// </summary>
        /// <param name="trace"></param>
        /// <returns></returns>
        private bool TraceHasPercentYScale(int trace)
        {
            if (_graph != null)
            {
                List<TraceBase> tracesList = _graph.Traces;
                int count = tracesList.Count;
                if (trace < count)
                {
                    return tracesList[trace].PercentYScale;
                }
            }
            return false;
        }

        /// <summary>
        /// HasCustomAxisName
        /// </summary>
        /// <param name="trace"></param>
        /// <returns></returns>
        private bool HasCustomAxisName(int trace)
        {
            if (_graph != null)
            {
                List<TraceBase> tracesList = _graph.Traces;
                int count = tracesList.Count;
                if (trace < count)
                {
                    return tracesList[trace].HasCustomUnits;
                }
            }
            return false;
        }


        /// <summary>
        /// CustomAxisName
        /// </summary>
        /// <param name="trace"></param>
        /// <returns></returns>
        private string CustomAxisName(int trace)
        {
            if (HasCustomAxisName(trace))
            {
                // Reached only when the trace exists and has custom units. Otherwise the result is
                // an empty string.
                return _graph?.Traces[trace].CustomUnits;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gives the axis name to draw for a frequency setting. A null name becomes empty, OnPrint
        /// shows the name only while IsPrinting is set, and Never always gives empty.
        /// </summary>
        private string AxisNameIfShown(string configuredName, Named nameFrequency)
        {
            switch (nameFrequency)
            {
                case Named.Never:
                    return string.Empty;

                case Named.OnPrint:
                    return IsPrinting ? configuredName ?? string.Empty : string.Empty;
                case Named.Always:
                    return configuredName ?? string.Empty;
            }
            // Reached only for values outside the three Named members.
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Create a graph - to draw into when we draw this report.
        /// </summary>
        /// <param name="traces"></param>
        internal void CreateGraph(ReadOnlyCollection<TraceBase> traces)
        {
            // The graph captures the CursorTranslator and amplifier held at this moment. A later
            // cursor change reaches it only through AssignCursorInput.
            _graph = new Graph(traces, this.CursorTranslator, this._amplifier);
            _graphShared = false;
        }

        /// <summary>
        /// SetTrace
        /// </summary>
        /// <param name="traces"></param>
        internal void SetTraces(ReadOnlyCollection<TraceBase> traces)
        {
            if (_graph != null)
            {
                // The traces are copied into a new list, so later changes to the list behind the
                // collection are not seen by the graph.
                _graph.Traces = new List<TraceBase>(traces);
            }
        }

        /// <summary>
        /// SetIndexToData
        /// </summary>
        /// <param name="indexToData"></param>
        internal void SetIndexToData(IndexToData indexToData)
        {
            if (_graph != null)
            {
                _graph.SetIndexToData(indexToData);
            }
        }

        /// <summary>
        /// SetSuperTrace
        /// </summary>
        /// <param name="super"></param>
        /// <param name="grouping"></param>
        /// <param name="groupHeight"></param>
        internal void SetSuperTrace(SuperTraceBase super, Graph.TraceGrouping grouping, int groupHeight)
        {
            if (_graph != null)
            {
                _graph.SetSuperTrace(super, grouping, groupHeight);
            }
        }

        /// <summary>
        /// UpdateRangePlotLimits
        /// </summary>
        protected virtual void UpdateRangePlotLimits()
        {
            // A flagged edge follows the current data limit. An unflagged edge keeps its zoomed
            // value.
            if (_isPlotFromStart)
            {
                _xStart = _xMin;
            }

            if (_isPlotToEnd)
            {
                _xEnd = _xMax;
            }
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        /// CalculateLabelGaps
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="linesPerLabel"></param>
        /// <param name="charsPerLabel"></param>
        /// <param name="labelAboveGraph"></param>
        /// <param name="initialRightLabelGap"></param>
        /// <param name="boxed"></param>
        /// <param name="rotated"></param>
        /// <param name="labelHasSubscript"></param>
        protected void CalculateLabelGaps(Graphics graphics, int linesPerLabel, int charsPerLabel, bool labelAboveGraph, double initialRightLabelGap, bool boxed, bool rotated, bool labelHasSubscript)
        {
            double labelHeightGap = 0.0;
            double rightLabelGap = initialRightLabelGap;
            int margin = 0;

            // With zero lines nothing is measured. The height gap falls to the 0.5 floor and the
            // pixel margin stays 0.
            if (linesPerLabel != 0)
            {
                string[] lineList = new string[linesPerLabel];
                bool[] subscriptList = new bool[linesPerLabel];
                string referenceString = Resource1.TestCharacter;//"B";

                StringBuilder builder = new StringBuilder();
                //we should really be pulling out a widest character string with a subscript
                for (int index = 0; index < charsPerLabel; index++)
                {
                    // Every line is filled with charsPerLabel copies of the reference character,
                    // so the measured box allows for a full-width label on every line.
                    builder.Append(referenceString);
                }

                for (int foo = 0; foo < linesPerLabel; foo++)
                {
                    // NOTE
                    // Without height wise filler characters test spectra with 3+2 impacts DIDN'T
                    // protrude because half the space on the top line was blank.  We need to add
                    // that space to the string as filler so that the box space allowance of the
                    // traceTopTitle, fits these characters when they appear.
                    lineList[foo] = builder.ToString();

                    // Work out whether the lines have the subscript:
                    if ((foo == 0) && labelHasSubscript)
                    {
                        // Only the first line is measured with a subscript.
                        subscriptList[foo] = true;
                    }
                    else
                    {
                        subscriptList[foo] = false;
                    }
                }

                TextLabel label = new TextLabel();
                var size = EnhancedStringDisplay.MeasureStringExact(graphics, referenceString, GraphFont);
                // MaxShift converts the label offset, given in reference-character widths, into
                // pixels. Example: an offset of 0.5 with a 10 pixel wide character gives 5.
                label.MaxShift = (int)(_labelOffsetAmount * (double)(size.Width));
                label.DrawFont = GraphFont;

                PeakLabel defaultLabel = new PeakLabel
                {
                    LineList = lineList,
                    Lines = linesPerLabel,
                    XAnchor = TextLabel.XAnchor.CentreX,
                    YAnchor = TextLabel.YAnchor.BottomY,
                    TextAlign = TextLabel.TextAlign.AlignCentre,
                    AboveGraph = labelAboveGraph,
                    Boxed = boxed,
                    Rotated = rotated
                };

                label.AddNewLabel(defaultLabel);

                Size labelBoundingBox = label.CalculateExactBoundingBox(graphics);

                margin = label.MarginInPixels(graphics);
                margin += 2; // as margin actually seems to be applied just above bounding box not within it.  Otherwise have to alter all reports.

                // The gap is in character heights. Example: a 60 pixel box with 20 pixel
                // characters gives 3 + 0.15 = 3.15.
                labelHeightGap = labelBoundingBox.Height / size.Height + 0.15; // margin in points                
            }
            labelHeightGap = System.Math.Max(labelHeightGap, 0.5);

            if (TraceTopTitleLines > 0)
            {
                if (_graph != null)
                {
                    // This is set only when top title lines are reserved; otherwise the graph
                    // keeps its current value.
                    _graph.TraceTopTitleGapFromTop = 0.5;
                }
                // Each reserved top title line adds one character height, plus 0.08 overall.
                // Example: 3.15 with two title lines gives 5.23.
                labelHeightGap += (double)TraceTopTitleLines + 0.08;
            }

            // The three-argument SetLabelGaps is used, so the pixel margin is replaced on every
            // call, including with 0.
            SetLabelGaps(rightLabelGap, labelHeightGap, margin);
        }

        /// <summary>
        /// SetGraphOveraly
        /// </summary>
        /// <param name="isOverlay"></param>
        /// <param name="elevation"></param>
        /// <param name="skew"></param>
        protected void SetGraphOverlay(bool isOverlay, double elevation, double skew)
        {
            if (_graph != null)
            {
                _graph.SetOverlay(isOverlay, elevation, skew);
            }
        }

        /// <summary>
        /// Decide whether we draw the full traceAxis border. or not
        /// </summary>
        /// <param name="xAxis"></param>
        /// <param name="yAxis"></param>
        protected void SetAxes(bool xAxis, bool yAxis)
        {
            if (_graph != null)
            {
                _graph.SetAxes(xAxis, yAxis);
            }
        }

        /// <summary>
        /// SetExtraXAxes
        /// </summary>
        /// <param name="drawExtraAxis"></param>
        protected void SetExtraXAxes(bool drawExtraAxis)
        {
            if (_graph != null)
            {
                _graph.SetExtraXAxes(drawExtraAxis);
            }
        }

        /// <summary>
        /// SetTracesMustJoin
        /// </summary>
        /// <param name="joinTraces"></param>
        protected void SetTracesMustJoin(bool joinTraces)
        {
            if (_graph != null)
            {
                _graph.TracesMustJoin = joinTraces;
            }
        }

        /// <summary>
        /// Set the x of the start and
        /// end time of the graph's x axis.
        /// </summary>
        /// <param name="xAxisDataStart"></param>
        /// <param name="xAxisDataEnd"></param>
        /// <param name="alternateDataStart"></param>
        /// <param name="alternateDataEnd"></param>
        protected void SetXRange(double xAxisDataStart, double xAxisDataEnd, double alternateDataStart, double alternateDataEnd)
        {
            if (_graph != null)
            {
                _graph.SetXRange(xAxisDataStart, xAxisDataEnd, alternateDataStart, alternateDataEnd);
            }
        }

        /// <summary>
        /// Override X start and X end with specific trace override
        /// </summary>
        /// <param name="trace"></param>
        /// <param name="xAxisDataStart"></param>
        /// <param name="xAxisDataEnd"></param>
        /// <param name="alternateDataStart"></param>
        /// <param name="alternateDataEnd"></param>
        protected void SetXRange(int trace, double xAxisDataStart, double xAxisDataEnd, double alternateDataStart, double alternateDataEnd)
        {
            if (_graph != null)
            {
                _graph.SetXRange(trace, xAxisDataStart, xAxisDataEnd, alternateDataStart, alternateDataEnd);
            }
        }
        /// <summary>
        /// In actual intensity units.
        /// </summary>
        /// <returns></returns>
        public double BaseForTrace()
        {
            // Zero when there is no graph yet.
            return _graph?.GetBase() ?? 0;
        }

        /// <summary>
        /// GetMaxForTrace
        /// </summary>
        /// <param name="traceIndex"></param>
        /// <returns></returns>
        protected double GetMaxForTrace(int traceIndex)
        {
            return _graph?.GetMaxForTrace(traceIndex) ?? 0;
        }

        /// <summary>
        /// Set the width of a region to the tight of trace.
        /// </summary>
        /// <param name="rightOfTrace"></param>
        /// <param name="width"></param>
        /// <param name="gapFromGraph"></param>
        /// <param name="axis"></param>
        /// <param name="cursorInputType"></param>
        /// <param name="rightAxisToTop"></param>
        protected void SetRightOfTrace(GraphEnums.RightOfTrace rightOfTrace, double width, double gapFromGraph, Axis axis = null, CursorRegion.CursorInputType cursorInputType = CursorRegion.CursorInputType.CursorNone, bool rightAxisToTop = false)
        {
            if (_graph != null)
            {
                _graph.SetRightOfTrace(rightOfTrace, width, gapFromGraph, axis, cursorInputType, rightAxisToTop);
            }
        }
        #endregion

        #region Properties ...

        /// <summary>
        /// For internal showing of drag and drop functionality - because in this class we have never
        /// know of our printing status - the case that allows us to say drag drop is disabled, and therefore
        /// we are printing is covered via this field.
        /// </summary>
        internal bool IsPrinting
        {
            get;
            set;
        }

        /// <summary>
        /// Annotated items for the spectrum
        /// </summary>
        protected ReadOnlyCollection<TextLabel> AnnotationList
        {
            get
            {
                // The wrapper is a live read-only view over the list, not a snapshot.
                return new ReadOnlyCollection<TextLabel>(_annotationList);
            }
        }

        /// <summary>
        /// Support for drawing labels for traces/spectrum on the base DataGraphPlot class.
        /// </summary>
        protected Amplify Amplifier
        {
            get
            {
                return _amplifier;
            }
            set
            {
                _amplifier = value;
            }
        }
                
        /// <summary>
        /// support for _ionList variable
        /// </summary>
        protected ReadOnlyCollection<IonMarker> IonMarkerList
        {
            get
            {
                return new ReadOnlyCollection<IonMarker>(_ionMarkerList);
            }
        }

        /// <summary>
        /// support for _ionMarker variable
        /// </summary>
        protected IonMarker IonMarkers
        {
            get
            {
                return _ionMarkers;
            }
            set
            {
                _ionMarkers = value;
            }
        }
        
        /// <summary>
        /// GlobalYLabel
        /// </summary>
        protected bool GlobalYLabel
        {
            get
            {
                return _globalYLabel;
            }
            set
            {
                _globalYLabel = value;
            }
        }

        /// <summary>
        /// IsPlotFromStart
        /// </summary>
        protected bool IsPlotFromStart
        {
            get
            {
                return _isPlotFromStart;
            }
            set
            {
                _isPlotFromStart = value;
            }
        }

        /// <summary>
        /// IsPlotToEnd
        /// </summary>
        protected bool IsPlotToEnd
        {
            get
            {
                return _isPlotToEnd;
            }
            set
            {
                _isPlotToEnd = value;
            }
        }

        /// <summary>
        /// Currently is the plot full range?
        /// </summary>
        public bool PlotIsFullRange
        {
            get
            {
                return _isPlotToEnd && _isPlotFromStart;
            }
        }

        /// <summary>
        /// AlternateRangeStart
        /// </summary>
        protected double AlternateRangeStart
        {
            get
            {
                return _alternateStart;
            }
            set
            {
                _alternateStart = value;
            }
        }

        /// <summary>
        /// AlternateRangeEnd
        /// </summary>
        protected double AlternateRangeEnd
        {
            get
            {
                return _alternateEnd;
            }
            set
            {
                _alternateEnd = value;
            }
        }

        /// <summary>
        /// A custom subclass instance of IPeakLabelBuilder that allows the
        /// setting of class specific preferences for this graph.
        /// </summary>
        protected IPeakLabelBuilder GraphPeakLabelBuilderInterface
        {
            get
            {
                return _peakLabelBuilderInterface;
            }
            set
            {
                _peakLabelBuilderInterface = value;
            }
        }

        #endregion

        #region Public Properties ...

        /// <summary>
        /// Translates cursor input on the plot into ranges and regions.
        /// </summary>
        public CursorInput CursorTranslator { get; set; } = new CursorInput();

        /// <summary>
        /// UpdatePlotRectangle
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool UpdatePlotRectangle
        {
            get
            {
                return _graph?.UpdatePlotRectangle ?? false;
            }
            set
            {
                if (_graph != null)
                {
                    _graph.UpdatePlotRectangle = value;
                }
            }
        }

        /// <summary>
        /// PlotRectangle
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Rectangle PlotRectangle
        {
            get
            {
                return _graph?.PlotRectangle ?? default(Rectangle);
            }
        }

        /// <summary>
        /// Support for drawing of ion markers for traces on the control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IonMarkerList TraceIonMarkerList
        {
            get
            {
                return _traceIonMarkerList;
            }
            set
            {
                _traceIonMarkerList = value;
            }
        }

        /// <summary>
        /// Support for drawing of labels for traces on the control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GraphicMarkerList PPDEnvelopeMarkerList
        {
            get
            {
                return _pPDEnvelopeMarkerList;
            }
            set
            {
                _pPDEnvelopeMarkerList = value;
            }
        }

        /// <summary>
        /// Annotated items for the spectrum
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GraphicMarkerList AnnotationMarkerList
        {
            get
            {
                return _annotationMarkerList;
            }
            set
            {
                _annotationMarkerList = value;
            }
        }

        /// <summary>
        /// LegendEnabled
        /// </summary>
        public bool LegendEnabled
        {
            get
            {
                return (_graph != null ? _graph.LegendEnabled : false);

            }
            set
            {
                if (_graph != null)
                {
                    _graph.LegendEnabled = value;
                }
            }
        }

        /// <summary>
        /// LegendBorderEnabled
        /// </summary>
        public bool LegendBorderEnabled
        {
            get
            {
                return (_graph != null ? _graph.LegendBorderEnabled : false);

            }
            set
            {
                if (_graph != null)
                {
                    _graph.LegendBorderEnabled = value;
                }
            }
        }

        /// <summary>
        /// Percent YScale
        /// </summary>
        public bool PercentYScale
        {
            get
            {
                return _percentYScale;
            }
            set
            {
                _percentYScale = value;
            }
        }

        /// <summary>
        /// ExponentialYScale
        /// </summary>
        public bool ExponentialYScale
        {
            get;
            set;
        }

        /// <summary>
        /// Y Axis - high intensity marker above peaks
        /// </summary>
        public double GraphLabelOffsetAmount
        {
            get
            {
                return _labelOffsetAmount;
            }
            set
            {
                _labelOffsetAmount = value;
            }
        }

        /// <summary>
        /// BaseMode
        /// </summary>
        public BaseMode BaseMode
        {
            get
            {
                return _baseMode;
            }
            set
            {
                _baseMode = value;
            }
        }

        /// <summary>
        /// NormalMode alalogue to the graph one in the Graph (in tracebase.cs).
        /// </summary>
        public NormalMode NormalMode
        {
            get
            {
                return _normalMode;
            }
            set
            {
                _normalMode = value;
            }
        }

        /// <summary>
        /// Do we want all splits to have the same scaling Modes .. or independent
        /// </summary>
        public bool SharedNormalMode
        {
            get
            {
                return _sharedNormalMode;
            }
            set
            {
                _sharedNormalMode = value;
            }
        }

        /// <summary>
        /// Do we want all splits to have the same percent Y axis.
        /// </summary>
        public bool SharedPercentYScale
        {
            get
            {
                return _sharedPercentYScale;
            }
            set
            {
                _sharedPercentYScale = value;
            }
        }

        /// <summary>
        /// Should all traces be scaled the same and have the markers drawn?
        /// </summary>
        public bool ScaleAllSame
        {
            get
            {
                return _scaleAllSame;
            }
            set
            {
                _scaleAllSame = value;
            }
        }

        /// <summary>
        /// Y Percentage min.
        /// </summary>
        public double YAxisMinimum { get; set; }

        /// <summary>
        /// Y percentage max
        /// </summary>
        public double YAxisMaximum
        {
            get
            {
                return _yAxisMaximum;
            }
            set
            {
                _yAxisMaximum = value;
            }
        }

        /// <summary>
        /// IsSuppressed
        /// </summary>
        public bool IsSuppressed { get; set; }
        /// <summary>
        /// Where all traces in this graph start and end on the X.
        /// </summary>
        public virtual DoubleRange Range
        {
            get
            {
                return new DoubleRange(_xStart, _xEnd);
            }
            set
            {
                // The setter goes through UpdateXRange, so the graph and the full-range flags
                // follow the new range.
                UpdateXRange(value);
            }
        }

        /// <summary>
        /// Where all traces in this graph start and end in intensity
        /// </summary>
        public DoubleRange IntensityRange
        {
            get
            {
                return new DoubleRange(YAxisMinimum, YAxisMaximum);
            }
        }

        /// <summary>
        /// X-Axis Name (customized setting)
        /// </summary>
        public string XAxisName
        {
            get
            {
                return _xAxisName;
            }
            set
            {
                _xAxisName = value;
            }
        }

        /// <summary>
        /// Y-Axis Name (var 0= Relative, var 1 = Absolute)
        /// </summary>
        public ReadOnlyCollection<string> YAxisName
        {
            get
            {
                // The wrapper is a live read-only view: index 0 is the relative name and index 1
                // the absolute name.
                return new ReadOnlyCollection<string>(_yAxisName);
            }
        }

        /// <summary>
        /// Z-Axis Name (var 0= Relative, var 1 = Absolute)
        /// </summary>
        public ReadOnlyCollection<string> ZAxisName
        {
            get
            {
                return new ReadOnlyCollection<string>(_zAxisName);
            }
        }

        /// <summary>
        /// X Axis name frequency
        /// </summary>
        public Named XNameFrequency { get; set; }

        /// <summary>
        /// Y Axis name frequency
        /// </summary>
        public Named YNameFrequency { get; set; }

        /// <summary>
        /// Z Axis name frequency
        /// </summary>
        public Named ZAxisNameType { get; set; }

        /// <summary>
        /// Show the X Axis?
        /// </summary>
        public bool ShowXAxis { get; set; }

        /// <summary>
        /// Show the Y Axis?
        /// </summary>
        public bool ShowYAxis { get; set; }

        /// <summary>
        /// Show the Z Axis?
        /// </summary>
        public bool ShowZAxis { get; set; }

        /// <summary>
        /// Text color in names of axist.
        /// </summary>
        public Color AxisNameColor
        {
            get
            {
                return _axisNameColor;
            }
            set
            {
                _axisNameColor = value;
            }
        }

        /// <summary>
        /// Color of the axis lines.
        /// </summary>
        public Color AxisLineColor
        {
            get
            {
                return _axisLineColor;
            }
            set
            {
                _axisLineColor = value;
            }
        }

        /// <summary>
        /// HorizontalGridlines
        /// </summary>
        public bool HorizontalGridlines
        {
            get
            {
                return _horizontalGridlines;
            }
            set
            {
                _horizontalGridlines = value;
            }
        }

        /// <summary>
        /// VerticalGridlines
        /// </summary>
        public bool VerticalGridlines
        {
            get
            {
                return _verticalGridlines;
            }
            set
            {
                _verticalGridlines = value;
            }
        }
        /// <summary>
        /// Do we want corner dashes rather than continuous horizonal and vertical lines?
        /// </summary>
        public bool SparseGridlines
        {
            get
            {
                return _sparseGridlines;
            }
            set
            {
                _sparseGridlines = value;
            }
        }

        /// <summary>
        /// Should a global y axis label be written.
        /// </summary>
        public bool GlobalYAxisLabel
        {
            get
            {
                return _globalYAxisLabel;
            }
            set
            {
                _globalYAxisLabel = value;
            }
        }

        /// <summary>
        /// Text color in the value labels of the axist.
        /// </summary>
        public Color AxisValueColor
        {
            get
            {
                return _axisValueColor;
            }
            set
            {
                _axisValueColor = value;
            }
        }

        /// <summary>
        /// Thickness of the line bordering the box of the axis of the graph.
        /// </summary>
        public int AxisLineThickness
        {
            get
            {
                return _axisLineThickness;
            }
            set
            {
                _axisLineThickness = value;
            }
        }

        /// <summary>
        /// Where all traces in this graph start
        /// </summary>
        public double XAxisDataStart
        {
            get
            {
                return _xStart;
            }
            set
            {
                // Writes the field only. The graph and the full-range flags are not updated; use
                // Range for that.
                _xStart = value;
            }
        }

        /// <summary>
        /// Absolute min for this graph 
        /// </summary>
        public double XAxisDataMin
        {
            get
            {
                return _xMin;
            }
            set
            {
                _xMin = value;
            }
        }

        /// <summary>
        /// Where all traces in this graph end
        /// </summary>
        public double XAxisDataEnd
        {
            get
            {
                return _xEnd;
            }
            set
            {
                // Writes the field only. The graph and the full-range flags are not updated; use
                // Range for that.
                _xEnd = value;
            }
        }

        /// <summary>
        /// Absolute max for this graph
        /// </summary>
        public double XAxisDataMax
        {
            get
            {
                return _xMax;
            }
            set
            {
                _xMax = value;
            }
        }

        /// <summary>
        /// Are we splitting the x axis
        /// </summary>
        public bool IsXAxisSplit
        {
            get
            {
                return _isXaxisSplit;
            }
            set
            {
                _isXaxisSplit = value;
            }
        }

        /// <summary>
        /// How many splits now..
        /// </summary>
        public int NumberOfXAxisSplits
        {
            get;
            set;
        }

        /// <summary>
        /// The amplifier line color
        /// </summary>
        public Color AmplifierLineColor
        {
            get
            {
                return _amplifyLineColor;
            }
            set
            {
                _amplifyLineColor = value;
            }
        }

        /// <summary>
        /// The amplifier text color
        /// </summary>
        public Color AmplifierTextColor
        {
            get
            {
                return _amplifyTextColor;
            }
            set
            {
                _amplifyTextColor = value;
            }
        }

        /// <summary>
        /// Is the Yaxis offset?
        /// </summary>
        protected bool OffsetYAxis
        {
            get
            {
                return _offsetYaxis;
            }
            set
            {
                _offsetYaxis = value;
            }
        }

        /// <summary>
        /// Leave space ot the top of the tpa e label for extra long titles that might otherwise overflow
        /// this non-null entry can have any of the activestrings [A]-[D] on it.
        /// </summary>
        public int TraceTopTitleLines { get; set; }

        /// <summary>
        /// centre the top title of a trace over the pplot area or the full trace bodybox
        /// </summary>
        public bool CenterTraceTopTitle { get; set; }

        /// <summary>
        /// YAxisOffsetInCharacters
        /// </summary>
        protected double YAxisOffsetInCharacters
        {
            get
            {
                return _yaxisOffsetInCharacters;
            }
            set
            {
                _yaxisOffsetInCharacters = value;
            }
        }

        #endregion
                
        #region Protected Enums for naming of the axis. ...
        /// <summary>
        /// Y Axis naming index
        /// </summary>
        public enum NameIndex
        {
            /// <summary>
            /// Relative name index
            /// </summary>
            RelativeNameIndex,

            /// <summary>
            /// Absolute name index
            /// </summary>
            AbsoluteNameIndex
        }

        /// <summary>
        /// Y Axis - How often used
        /// </summary>
        public enum Named
        {
            /// <summary>
            /// Never
            /// </summary>
            Never,

            /// <summary>
            /// OnPrint
            /// </summary>
            OnPrint,

            /// <summary>
            /// Always
            /// </summary>
            Always
        }

        /// <summary>
        /// YAnchor
        /// </summary>
        public enum YAnchor
        {
            /// <summary>
            /// JustAboveGraph
            /// </summary>
            JustAboveGraph,

            /// <summary>
            /// AboveMarkedPoint
            /// </summary>
            AboveMarkedPoint,

            /// <summary>
            /// BelowMarkedPoint
            /// </summary>
            BelowMarkedPoint
        }
        #endregion

        #region IDisposable Pattern ...
        /// <summary>
        /// Create a finalizer to run when disposing
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // The font and the graph are disposed only through an explicit Dispose. On the
                // finalizer path they may already have been finalised.
                if (disposing)
                {
                    // Dispose managed resources.
                    if (null != GraphFont)
                    {
                        GraphFont.Dispose();
                    }

                    if (_graph != null && !_graphShared)
                    {
                        _graph.Dispose();
                    }
                }
                // Note disposing has been done.
            }
            // This is set outside the check, so repeated calls do nothing more. The finalizer path
            // marks the instance disposed without touching managed objects.
            _disposed = true;
        }

        #endregion

        #region Member Variables ...
        /// <summary>
        /// Gaps are in character units, set through SetLabelGaps or CalculateLabelGaps.
        /// </summary>
        private double _rightGapChars;
        private double _topGapChars;

        /// <summary>
        /// Add a pixel of padding that is worked out at graph draw
        /// for accurate drawing - subclasses can ignore this padding, or set it to take account of sub and superscripts
        /// </summary>
        private double _topGapPixelAdjustment;

        /// <summary>
        /// Null until CreateGraph. Every member that uses it checks for null and then does nothing
        /// or returns a default.
        /// </summary>
        private Graph _graph;

        /// <summary>
        /// True when _graph was taken from another instance and is not disposed here.
        /// </summary>
        private bool _graphShared;

        /// <summary>
        /// Responsible for splitting the graph.
        /// </summary>
        private GraphSplit _graphSplit;

        // we want to annotate some high ions for the beginning and end of the 
        // tranche.
        private double _startBox;
        /// <summary>
        /// Both box edges are set only by ProcessBoxRequired.
        /// </summary>
        private double _endBox;

        /// <summary>
        /// annotate the peaks with ion annotations.
        /// </summary>
        private readonly List<TextLabel> _annotationList = new List<TextLabel>();

        /// <summary>
        /// Monitor disposing state - set to true when disposed
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Monitor the internal state
        /// </summary>
        private bool _noProcessBox = true;

        /// <summary>
        /// Off set for X axis - in characters
        /// </summary>
        private double _xaxisOffsetInCharacters;

        /// <summary>
        /// Amplifier
        /// </summary>
        private Amplify _amplifier;

        /// <summary>
        /// ion markers for the high ions
        /// </summary>
        private List<IonMarker> _ionMarkerList = new List<IonMarker>();

        /// <summary>
        /// our ion marker display inside the reportlist.
        /// </summary>
        private IonMarker _ionMarkers;

        /// <summary>
        /// ion markers drawn for the traces.
        /// </summary>
        private IonMarkerList _traceIonMarkerList = new IonMarkerList();

        /// <summary>
        /// envelope markers drawn for the traces.
        /// </summary>
        private GraphicMarkerList _pPDEnvelopeMarkerList = new GraphicMarkerList();

        /// <summary>
        /// annotation markers drawn for the traces.
        /// </summary>
        private GraphicMarkerList _annotationMarkerList = new GraphicMarkerList();

        /// <summary>
        /// one global y item not one on each plot split.
        /// </summary>
        private bool _globalYLabel;

        /// <summary>
        /// The start of the plot
        /// </summary>
        private double _alternateStart;

        /// <summary>
        /// The end of the plot
        /// </summary>
        private double _alternateEnd;

        /// <summary>
        /// For whole plot..
        /// </summary>
        private IPeakLabelBuilder _peakLabelBuilderInterface;

        /// <summary>
        /// Y axis does it all work in percentage.
        /// </summary>
        private bool _percentYScale;

        /// <summary>
        /// The offset of marker objects from their target peaks in font widths.
        /// </summary>
        private double _labelOffsetAmount;
        // Private Local Member Variables:
        //-------------------------------
        private bool _isPlotFromStart = true;
        /// <summary>
        /// Both flags true means the x range tracks the full data limits.
        /// </summary>
        private bool _isPlotToEnd = true;

        /// <summary>
        /// the way we handle the multiplier one and the 100% relative line for a base peak
        /// </summary>
        private BaseMode _baseMode;

        /// <summary>
        /// How will we scale the boxes?  Absolute or relative - base on (tallest peak or tallest trace peak)
        /// </summary>
        private NormalMode _normalMode;

        /// <summary>
        /// Do all splits share the same scaling mode.
        /// </summary>
        private bool _sharedNormalMode = true;

        /// <summary>
        /// Do all splits share the same percent Y axis.
        /// </summary>
        private bool _sharedPercentYScale = true;

        /// <summary>
        /// Do we want to scale everything the same way, or scale and position decisions
        /// on the matrix within the total spectrum around the highest peak.
        /// </summary>
        private bool _scaleAllSame;

        /// <summary>
        /// X axis name (integer part of x)
        /// </summary>
        private string _xAxisName;

        /// <summary>
        /// Y axis names (integer part of y) (0 = Relative, 1 = Absolute)
        /// </summary>
        private readonly string[] _yAxisName = new string[2];

        /// <summary>
        /// Z axis names (decimal part of y) (0 = Relative, 1 = Absolute)
        /// </summary>
        private readonly string[] _zAxisName = new string[2];

        /// <summary>
        /// Off set X and Y axis - in characters
        /// </summary>
        private bool _offsetXaxis;

        /// <summary>
        /// Do we offset the y axis?
        /// </summary>
        private bool _offsetYaxis;

        /// <summary>
        /// Store working backup value for the graph:
        /// </summary>
        private double _yaxisOffsetInCharacters;

        /// <summary>
        /// Color of the axis label text [name].
        /// </summary>
        private Color _axisNameColor = Color.Black;

        /// <summary>
        /// Boolean to know whether to draw the horizontal lines or not
        /// </summary>
        private bool _horizontalGridlines;

        /// <summary>
        /// Boolean to know whether to draw the vertical lines or not
        /// </summary>
        private bool _verticalGridlines;

        /// <summary>
        /// A boolean variable used to
        /// Do we want continuous lines - or sparse corner only (cross-hair) gridlines.
        /// </summary>
        private bool _sparseGridlines;


        #region Axis Render properties
        /// <summary>
        /// Color of the axis lines etc
        /// </summary>
        private Color _axisLineColor = Color.Black;

        /// <summary>
        /// Should the graph control write a global y axis label - positioned outside the image they are being drawn in.
        /// </summary>
        private bool _globalYAxisLabel = true;

        /// <summary>
        /// Color of the axis number values.
        /// </summary>
        private Color _axisValueColor = Color.Black;

        /// <summary>
        /// The thickness of the differnent axes the large on at the bottom X1 and top X2,
        /// The Y1 on the LHS and Y2 one the RHS.
        /// </summary>
        private int _axisLineThickness;
        #endregion
        /// <summary>
        /// X Axis start point
        /// </summary>
        private double _xStart;

        /// <summary>
        /// X Axis end point
        /// </summary>
        private double _xEnd;

        /// <summary>
        /// X Min
        /// </summary>
        private double _xMin = 1e50;

        /// <summary>
        /// X Max
        /// </summary>
        private double _xMax;

        /// <summary>
        /// Are we a splittable axis..
        /// </summary>
        private bool _isXaxisSplit;

        /// <summary>
        /// - Backup Help for preserving y scale
        /// Y Axis max.
        /// </summary>
        private double _yAxisMaximum = 100.0;

        #region Private Member Variables...
        /// <summary>
        /// Amplifier Line Color
        /// </summary>
        private Color _amplifyLineColor = Color.Black;

        /// <summary>
        /// Amplifier Text Color
        /// </summary>
        private Color _amplifyTextColor = Color.Black;

        /// <summary>
        /// If the previous normal mode is to be returned once to restore state.
        /// </summary>
        private bool _normalModeUpdated = false;
        /// <summary>
        /// Meaningful only while _normalModeUpdated is true.
        /// </summary>
        private NormalMode _previousNormalMode;
        #endregion
        #endregion
    }
}
