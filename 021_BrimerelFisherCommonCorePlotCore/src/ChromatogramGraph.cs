using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;
using BrimerelFisher.CommonCore.PlotCore.Properties;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A chromatogram graph is an XY style plot. Peak or RawData is required to draw it completely.
    /// </summary>
    /// <remarks>
    /// <para>The base peak labeling is only setting if the BasePeakDecimals property is non-negative, and either
    /// the LabelScan is set or the Trace passed is of type ChromatogramTrace and has a non-negative BasePeakDecimals property value</para>
    /// <para>
    /// The time labeling is used if the LabelAxisX is set.
    /// </para>
    /// </remarks>
    public class ChromatogramGraph : XYGraphBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether to label with the scan number
        /// </summary>
        public bool LabelScan { get; set; }

        #region ITraceLabellingStyle Members

        /// <summary>
        /// Sets the number of decimal places shown in the labeling of the intensity 
        /// </summary>
        public int BasePeakDecimals
        {
            // With BasePeakDecimalsPerTrace set, this returns only the first trace's value.
            get { return _basePeakDecimals[0]; }
            // Setting a single value drops any per trace values.
            set { _basePeakDecimals = new int[] { value }; }
        }

        /// <summary>
        /// gets or sets the number of decimals to show on peak labels for each trace
        /// </summary>
        public ReadOnlyCollection<int> BasePeakDecimalsPerTrace
        {
            get { return new ReadOnlyCollection<int>(_basePeakDecimals); }
            // Null or empty resets to a single entry of 2, so the array is never empty and index 0
            // is always readable.
            set { _basePeakDecimals = value == null || value.Count == 0 ? new int[] { 2 } : value.ToArray(); }
        }

        /// <summary>
        /// gets or sets a value describing the options per trace
        /// </summary>
        public ReadOnlyCollection<ChromatogramTraceLabelOptions> LabelOptionsPerTrace
        {
            // The collection wraps the live array, so it is read only but shows later element
            // changes made by the setter only if the array is not replaced.
            get { return new ReadOnlyCollection<ChromatogramTraceLabelOptions>(_traceLabelOptions); }
            set
            {
                // Null or empty clears the per trace options; the graph level options are then
                // left as they were, and traces fall back to them when bound.
                _traceLabelOptions = value == null || value.Count == 0 ? new ChromatogramTraceLabelOptions[0] : value.ToArray();
                if (_traceLabelOptions.Length > 0)
                {
                    SetGraphLabelOptions();
                }
            }
        }

        /// <summary>
        /// This looks through all of the trace options and configures the Graph level options to match - the traces will then be configured from the Graph level
        /// instead of from the per trace level.
        /// </summary>
        private void SetGraphLabelOptions()
        {
            // Every graph level option is reset first, so the result depends only on the current
            // per trace options. Flags become true if any trace sets them, and decimals and
            // threshold take the largest value, e.g. thresholds of 5 and 10 give 10.
            LabelBasePeak = false;
            Boxed = false;
            LabelDecimals = 0;
            LabelThreshold = 0;
            LabelMarkers = false;
            LabelTime = false;
            Rotate = false;
            foreach (ChromatogramTraceLabelOptions cto in _traceLabelOptions)
            {
                if (cto.LabelBasePeakValue)
                {
                    LabelBasePeak = true;
                }
                if (cto.BoxLabels)
                {
                    Boxed = true;
                }
                LabelDecimals = Math.Max(LabelDecimals, cto.DecimalPlaces);
                LabelThreshold = Math.Max(LabelThreshold, cto.LabelThreshold);
                if (cto.LabelWithMarkers)
                {
                    LabelMarkers = true;
                }
                if (cto.LabelWithTime)
                {
                    LabelTime = true;
                }
                // No maximum applies here; the last trace's format wins.
                RetentionTimeFormat = cto.RetentionTimeFormat;
                if (cto.RotateLabels)
                {
                    Rotate = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether to label with retention time
        /// </summary>
        public bool LabelTime
        {
            get { return LabelX; }
            set { LabelX = value; }
        }

        /// <summary>
        /// Set or gets the string used in base peak labels in the APEX label form (e.g. base = 50822985)
        /// </summary>
        public string ApexLabelBasePeakPrefix
        {
            get { return _apexLabelBasePeakPrefix; }
            set { _apexLabelBasePeakPrefix = value; }
        }

        private string _apexLabelBasePeakPrefix = Resources.ApexLabelBasePeakPrefix;

        /// <summary>
        /// gets or sets a value describing the way the graph is plotted 
        /// </summary>
        public XYGraphBase.Style ChromatogramPlotStyle
        {
            get { return XYPlotStyle; }
            set
            {
                XYPlotStyle = value;
            }
        }

        /// <summary>
        /// Gets a common cursor input shared by all traces in the graph.
        /// </summary>
        public CursorInput PeakLabelCursorInput { get; private set; }

        private int[] _basePeakDecimals = new int[] { 2 };
        private ChromatogramTraceLabelOptions[] _traceLabelOptions = new ChromatogramTraceLabelOptions[0];

        /// <summary>
        /// Initializes a new instance of the ChromatogramGraph class.
        /// </summary>
        public ChromatogramGraph()
            : base()
        {
            PeakLabelCursorInput = new CursorInput();
            BrightnessOptions = new ColorBrightnessOptions();
            // A larger symbol diameter keeps labels from overlapping the points.
            ConnectedLineSymbolDiameter = 5;     // so the labels don't overlap the points
        }
        /// <summary>
        /// Cloning constructor
        /// </summary>
        /// <param name="chromatogramToCopy"></param>
        public ChromatogramGraph(ChromatogramGraph chromatogramToCopy) : base(chromatogramToCopy)
        {
            // The clone gets its own cursor input and brightness options rather than sharing the
            // source's.
            PeakLabelCursorInput = new CursorInput();
            BrightnessOptions = new ColorBrightnessOptions();

            LabelScan = chromatogramToCopy.LabelScan;
            ApexLabelBasePeakPrefix = chromatogramToCopy.ApexLabelBasePeakPrefix;
            // The arrays are copied so the clone and the source do not share per trace settings.
            var arr = chromatogramToCopy._basePeakDecimals;
            if (arr != null)
            {
                _basePeakDecimals = (int[])arr.Clone();
            }
            var tlo = chromatogramToCopy._traceLabelOptions;
            if (tlo != null)
            {
                var optionCount = tlo.Length;
                _traceLabelOptions = new ChromatogramTraceLabelOptions[optionCount];
                for (int i = 0; i < optionCount; i++)
                {
                    // Each option is cloned so edits to one graph's options do not reach the
                    // other.
                    _traceLabelOptions[i] = tlo[i].TypeSafeClone();
                }
            }
        }

        /// <summary>
        /// Get a <see cref="ChromatogramTrace"/> out of this list.  If the index is past the end of the list, or the trace
        /// is not of the class ChromatogramTrace, null is returned.
        /// </summary>
        /// <param name="trace"></param>
        /// <returns>The trace, or null if there is no such trace or the trace isn't of the class ChromatogramTrace</returns>
        /// <exception cref="ArgumentOutOfRangeException">if a negative value is passed.</exception>
        private ChromatogramTrace GetTrace(int trace)
        {
            if (TraceList == null)
            {
                return null;
            }
            // A negative index is not checked and throws from the list indexer.
            if (trace >= TraceList.Count)
            {
                return null;
            }
            // Returns null when the entry is a different trace type.
            return TraceList[trace] as ChromatogramTrace;
        }

        /// <summary>
        /// Clone this graph
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            return new ChromatogramGraph(this);
        }

        private void BindOptionsToTraces()
        {
            //  this is a cross-over method that allows consumers to set the absolute descendant-specific properties
            //  and then pushes the results down to the traces.
            if (TraceList == null)
            {
                return;
            }
            // Trace colors are grown first because binding reads a color for every trace index.
            if (TraceList.Count > TraceColors.Count)
            {
                IncreaseTraceListCapacity(TraceList.Count);
            }
            for (int i = 0; i < TraceList.Count; i++)
            {
                BindOptionsToTrace(i);
            }
        }

        /// <summary>
        /// Bind the local options to the specified trace
        /// </summary>
        /// <param name="traceIndex"></param>
        private void BindOptionsToTrace(int traceIndex)
        {
            var trace = TraceList[traceIndex] as ChromatogramTrace;
            if (trace != null)
            {
                // A trace with no matching entry in the per trace options falls back to the graph
                // level options, so a shorter list still covers all traces.
                if (_traceLabelOptions != null && _traceLabelOptions.Length > traceIndex)
                {
                    BindOptionsToChromatogramTrace(traceIndex, trace, _traceLabelOptions[traceIndex]);
                }
                else
                {
                    BindOptionsToChromatogramTrace(traceIndex, trace);
                }
                // All chromatogram traces share the graph's cursor input for label regions.
                trace.LabelRegions = PeakLabelCursorInput;
            }

            // Checked separately, so a trace type that is both kinds gets both bindings.
            var symTrace = TraceList[traceIndex] as SymbolTrace;
            if (symTrace != null)
            {
                BindOptionsToSymbolTrace(traceIndex, symTrace);
            }
        }

        /// <summary>
        /// Set trace properties which would typically have to be set multiple times
        /// </summary>
        /// <param name="traceIndex"></param>
        /// <param name="trace"></param>
        private void BindOptionsToChromatogramTrace(int traceIndex, ChromatogramTrace trace, ChromatogramTraceLabelOptions options)
        {
            //  it's a multiple try set of properties, it should be ok.
            trace.BackgroundColor = PlotBackgroundColor;
            trace.HighlightShade = SelectedTraceHighlightShade;

            // LabelThreshold is a percentage of the trace maximum, e.g. a maximum of 2,000,000 and
            // a threshold of 5 give an absolute threshold of 100,000.
            var threshold = GetMaxForTrace(traceIndex) * options.LabelThreshold / 100.0;
            // The third argument is always false from this graph, whatever the options hold.
            trace.SetLabeling(options.LabelWithTime,
                              options.DecimalPlaces,
                              false,
                              options.LabelWithMarkers,
                              options.LabelBasePeakValue,
                              options.MaximumOffset,
                              options.RotateLabels,
                              options.BoxLabels,
                              threshold,
                              options.BasePeakDecimals);
            trace.RetentionTimeFormat = options.RetentionTimeFormat;
            trace.LabelIndex = LabelScan;
            trace.ApexLabelBasePeakPrefix = ApexLabelBasePeakPrefix;
            // A fresh marker list is built on every bind so markers from an earlier bind are not
            // added twice.
            trace.ChromatogramMarker = new GraphicMarkerList();
            // Unlike CreateGraphicMarkerList, an empty envelope list is skipped here as well as a
            // null one.
            if (PPDEnvelopeMarkerList.MarkerList != null && PPDEnvelopeMarkerList.MarkerList.Count > 0)
            {
                trace.ChromatogramMarker.Add(PPDEnvelopeMarkerList, trace.TraceId);
            }
            trace.ChromatogramMarker.Add(AnnotationMarkerList);
            // Annotations are cleared and re-added from the graph list on each bind, so the graph
            // list is the only source of a trace's annotations.
            trace.ClearAnnotation();
            foreach (IAnnotations a in AnnotationList)
            {
                trace.AddAnnotation(a);
            }
            trace.DrawFont = GraphFont;

            trace.ChromatogramTraceColor = GetTraceColor(traceIndex);
            trace.Thickness = GetTraceThickness(traceIndex);
            trace.TraceDashStyle = GetTraceDashStyle(traceIndex);

            trace.TraceStyle = (XYPlotStyle == XYGraphBase.Style.Stick) ? ChromatogramTrace.Style.Stick : ChromatogramTrace.Style.PointToPoint;

            trace.ApexLabelColor = ApexLabelColor;
            trace.ApexLabelLineColor = ApexLabelLineColor;
            trace.ApexLabelLineThickness = ApexLabelLineThickness;
            trace.ApexLabelSmoothJoiningLine = ApexLabelSmoothJoiningLine;
            trace.ApexLabelBlendLines = ApexLabelBlendLines;
            trace.SmoothConnectedLines = SmoothConnectedLines;
            trace.IncludeMarkersInScaling = IncludeMarkersInScaling;
            trace.ConnectedLineDrawSymbols = ConnectedLineDrawSymbols;
            trace.ConnectedLineSymbolDiameter = ConnectedLineSymbolDiameter;
            trace.CreateFillColorFromTraceColor = CreateFillColorFromTraceColor;
            trace.BrightnessOptions = BrightnessOptions;
            trace.FormatProvider = FormatProvider;
        }

        /// <summary>
        /// If true, CreateFillColorFromTraceColor and set the FillColor property to a value based off of the trace color
        /// </summary>
        public bool CreateFillColorFromTraceColor { get; set; }

        /// <summary>
        /// Gets or sets the options for creating FillColor and ApexLabelColor properties when CreateFillColorsFromTraceColor and
        /// CreateApexLabelColorFromTraceColor are true
        /// </summary>
        public ColorBrightnessOptions BrightnessOptions { get; set; }
        private void BindOptionsToChromatogramTrace(int traceIndex, ChromatogramTrace trace)
        {
            // Falls back to the first value when the per trace list is shorter than the trace
            // count, e.g. with one entry every trace uses it.
            var bpd = BasePeakDecimals;
            if (traceIndex < _basePeakDecimals.Length)
            {
                bpd = _basePeakDecimals[traceIndex];
            }
            var options = new ChromatogramTraceLabelOptions()
                              {
                                  BasePeakDecimals = bpd,
                                  LabelBasePeakValue = LabelBasePeak,
                                  BoxLabels = Boxed,
                                  RetentionTimeFormat = RetentionTimeFormat,
                                  DecimalPlaces = LabelDecimals,
                                  LabelThreshold = LabelThreshold,
                                  LabelWithMarkers = LabelMarkers,
                                  LabelWithTime = LabelTime,
                                  RotateLabels = Rotate,
                                  MaximumOffset = (LabelOffset) ? GraphLabelOffsetAmount : 0,
                              };
            BindOptionsToChromatogramTrace(traceIndex, trace, options);
        }

        /// <summary>
        /// gets or sets an internal flag which when true will cause a draw call twice to resolve the bug that on restoring a report
        /// from XML, the first draw call fails after the FixScales and RestoreScales call get called.
        /// </summary>
        protected bool ResetScaleWorkaround { get; set; }

        /// <summary>
        /// Draw a chromatogram graph
        /// </summary>
        /// <param name="graphics"></param>
        public override void Draw(IPlotRender graphics)
        {
            // The flag is cleared before the extra pass, so the double prepare and draw happens at
            // most once per time it is set.
            if (ResetScaleWorkaround)
            {
                ResetScaleWorkaround = false;
                PrepareToDraw(graphics);
                GraphPlotBaseDraw(graphics, false);
            }
            // The second pass always runs with the final flag true, so the earlier pass only
            // primes scale state and its output is drawn over.
            PrepareToDraw(graphics);
            GraphPlotBaseDraw(graphics, true);
            ResetTracesFixScale();
        }

        /// <summary>
        /// Prepare to draw this graph
        /// </summary>
        /// <param name="graphics"></param>
        internal void PrepareToDraw(IPlotRender graphics)
        {
            // Order matters here: base and normal modes, fixed scales and normalization must be
            // settled before options are bound, because binding reads GetMaxForTrace to turn the
            // percentage threshold into an absolute one.
            UpdateRangePlotLimits();
            SetTraceBaseModes();
            // fix scales and restore them to the original values
            SetTracesFixScale();
            SetTraceNormalModes();
            RestoreNormalization();
            BindOptionsToTraces();
            // Cleared before labeling gaps are computed so regions from the previous draw do not
            // carry over; every chromatogram trace shares this one cursor input.
            PeakLabelCursorInput.Clear();
            int minLabelLines = CalculateMinLabelLines();
            CalculateLabelingGaps(graphics, minLabelLines);
            ConfigureRightOfTrace();
            SetYAxisWidth(SpaceAtLeft);
            SetOverlay(Overlay, Elevation, Skew);
            SetBackdrop(Backdrop, BackColor);
            SetStackUp(false);
        }

        /// <summary>
        /// Setup the vertical scaling region at the right of the graph
        /// </summary>
        private void ConfigureRightOfTrace()
        {
            // add scaling to the right of the first trace only 
            if (ShowScalingRight)
            {
                // 1.5 is passed as the third argument when scaling or a title is shown, and 0 for
                // the blank region.
                SetRightOfTrace(RightOfTrace.Scaling, SpaceAtRight, 1.5, null, CursorRegion.CursorInputType.CursorMass, false);
            }
            else if (TitleAtRight) // if no scaling - but with a trace title, set up with at least 25 units width for title
            {
                SetRightOfTrace(RightOfTrace.TraceTitle, SpaceAtRight, 1.5, null, CursorRegion.CursorInputType.CursorMass, false);
            }
            else
            {
                // A fixed width of 3 is used when neither scaling nor a title is shown, instead of
                // SpaceAtRight.
                SetRightOfTrace(RightOfTrace.Blank, 3, 0, null, CursorRegion.CursorInputType.CursorMass, false);
            }

            // specific split string ordering for mass spec titles
            SetRightTitleSplit(" +-", 0);
        }

        /// <summary>
        /// Calculate the minimum lines needed for labeling
        /// </summary>
        /// <returns></returns>
        private int CalculateMinLabelLines()
        {
            // One line each for base peak, time and scan labels, so the result ranges from 0 to 3.
            int minLabelLines = 0;
            if (LabelBasePeak)
            {
                minLabelLines++;
            }
            if (LabelTime)
            {
                minLabelLines++;
            }
            if (LabelScan)
            {
                minLabelLines++;
            }
            return minLabelLines;
        }

        /// <summary>
        /// Gets the list of points for a specific trace - the peaks for the trace represented by the trace number.
        /// </summary>
        /// <param name="traceNumber">the trace_index (0 based)</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">if a negative value is passed.</exception>
        [Obsolete("Use GetTraceData")]
        public PeaksPointArray GetPeaks(int traceNumber)
        {
            var trace = GetTrace(traceNumber);
            if (trace != null)
            {
                return PeaksPointArray.FromTraceData(trace.DataToPlot);
            }
            return null;
        }

        /// <summary>
        /// Gets the trace data for a specific trace - the peaks for the trace represented by the trace number.
        /// </summary>
        /// <param name="traceNumber">the trace_index (0 based)</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">if a negative value is passed.</exception>
        public IPeaksTraceData GetTraceData(int traceNumber)
        {
            var trace = GetTrace(traceNumber);
            if (trace != null)
            {
                return trace.DataToPlot;
            }
            return null;
        }

        /// <summary>
        /// Gets the trace data for a specific trace - the trace is represented by the TraceId parameter rather than by index.
        /// </summary>
        /// <param name="traceId">the trace id that was associated with the trace</param>
        /// <returns>the data for this trace</returns>
        public IPeaksTraceData GetTraceDataForTraceId(int traceId)
        {
            // TraceNumberForSelectedTrace returns -1 when no trace has this id.
            int index = TraceNumberForSelectedTrace(traceId);
            if (index != -1)
            {
                var trace = GetTrace(index);
                if (trace != null)
                {
                    return trace.DataToPlot;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the Chromatogram to the graph with a PeaksPointArray array - this allows for a xy tuple with an alternate label near each xy
        /// </summary>
        /// <param name="dataPeaks">list of x and y plus label</param>
        /// <param name="traceId">the id for this trace</param>
        /// <param name="isSelected">if true is selected</param>
        /// <param name="title">a title for column display</param>
        public void AddTrace(PeaksPointArray dataPeaks, int traceId, bool isSelected, string title)
        {
            AddTrace(dataPeaks, traceId, isSelected, title, string.Empty);
        }

        /// <summary>
        /// Adds the Chromatogram to the graph with a Peaks array - this allows for a xy tuple with an alternate label near each xy
        /// </summary>
        /// <param name="dataPeaks">list of x and y plus label</param>
        /// <param name="traceId">the id for this trace</param>
        /// <param name="isSelected">if true is selected</param>
        /// <param name="rightTitle">a title for the below label</param>
        /// <param name="topTitle">a title for the above label</param>
        public void AddTrace(PeaksPointArray dataPeaks, int traceId, bool isSelected, string rightTitle, string topTitle)
        {
            AddChromatogramTrace(dataPeaks, traceId, isSelected, rightTitle, topTitle);
        }

        /// <summary>
        /// Adds the Chromatogram to the graph with a Peaks array - this allows for a xy tuple with an alternate label near each xy
        /// </summary>
        /// <param name="dataPeaks">list of x and y plus label</param>
        /// <param name="traceId">the id for this trace</param>
        /// <param name="isSelected">if true is selected</param>
        /// <param name="rightTitle">a title for column display</param>
        /// <param name="topTitle">a title for the above label</param>
        /// <returns>the ChromatogramTrace that is created, or null if dataPeaks is null</returns>
        public ChromatogramTrace AddChromatogramTrace(IPeaksTraceData dataPeaks, int traceId, bool isSelected, string rightTitle, string topTitle)
        {
            // Null data adds nothing and leaves the trace list unchanged.
            if (dataPeaks == null)
            {
                return null;
            }

            var cgm = CreateGraphicMarkerList(traceId);
            var p3dTrace = new ChromatogramTrace()
                               {
                                   Highlight = isSelected,
                                   HighlightShade = SelectedTraceHighlightShade,
                                   BackgroundColor = PlotBackgroundColor,
                                   TraceId = traceId,
                                   DrawFont = GraphFont,
                                   ChromatogramMarker = cgm,
                                   Title = rightTitle,
                                   TopTitle = topTitle ?? string.Empty 
                               };
            p3dTrace.SetPeaks(dataPeaks);

            p3dTrace.ClearAnnotation();
            foreach (IAnnotations a in AnnotationList)
            {
                p3dTrace.AddAnnotation(a);
            }

            // The lists are created on first use, so a new graph can take traces before anything
            // else sets them.
            if (ScaleValueList == null)
            {
                ScaleValueList = new List<double>(10);
            }
            if (TraceList == null)
            {
                TraceList = new List<TraceBase>(10);
            }

            // Add trace to trace list
            TraceList.Add(p3dTrace);

            // Create graph if the first time Add's are used.
            CreateGraph(new ReadOnlyCollection<TraceBase>(TraceList));

            // Empty data adds the trace but leaves the x extents unchanged.
            if (dataPeaks.Length > 0)
            {
                // Adjust data x axis extents
                XAxisDataStart = dataPeaks[0].Position;
                XAxisDataEnd = dataPeaks[dataPeaks.Length - 1].Position;

                // now depending on the alternate range - maybe re-adjust start and end
                if (TraceList != null)
                {
                    // The index of the trace just added is Count - 1.
                    SetXRange(TraceList.Count - 1, XAxisDataStart, XAxisDataEnd, AlternateRangeStart, AlternateRangeEnd);
                }

                // Compute starting and ending axis scalings
                XAxisDataMin = Math.Min(XAxisDataMin, XAxisDataStart);
                XAxisDataMax = Math.Max(XAxisDataMax, XAxisDataEnd);
            }
            // This layout differs from ConfigureRightOfTrace, which runs again on each draw and
            // replaces it.
            if (TitleAtRight)
            {
                SetRightOfTrace(RightOfTrace.Scaling, SpaceAtRight, 1.5, null, CursorRegion.CursorInputType.CursorMass, false);
            }
            else
            {
                SetRightOfTrace(RightOfTrace.Blank, SpaceAtRight, 0, null, CursorRegion.CursorInputType.CursorMass, false);
            }
            return p3dTrace;
        }

        /// <summary>
        /// Create a graphic marker list based off of the required Overlay markers
        /// </summary>
        /// <param name="traceId"></param>
        /// <returns></returns>
        private GraphicMarkerList CreateGraphicMarkerList(int traceId)
        {
            GraphicMarkerList cgm = new GraphicMarkerList();
            // A non-null envelope list is added even when empty, unlike the check used when
            // binding.
            if (PPDEnvelopeMarkerList.MarkerList != null)
            {
                cgm.Add(PPDEnvelopeMarkerList, traceId);
            }
            cgm.Add(AnnotationMarkerList);
            return cgm;
        }

        #region IAnnotations Members

        /// <summary>
        /// Add Annotation to the graph
        /// </summary>
        /// <param name="annotation"></param>
        /// <exception cref="ArgumentNullException">if annotation is null</exception>
        public void AddAnnotation(List<TextLabel> annotation)
        {
            if (annotation == null)
            {
                // Each label is added through the single label overload; a null list throws before
                // any are added.
                throw new ArgumentNullException("annotation");
            }
            foreach (TextLabel an in annotation)
            {
                AddAnnotation(an);
            }
        }

        /// <summary>
        /// Add Annotation to the graph using the default threshold
        /// </summary>
        /// <param name="annotation"></param>
        /// <param name="threshold"></param>
        /// <exception cref="ArgumentNullException">if annotation is null</exception>
        public void AddAnnotation(List<TextLabel> annotation, double threshold)
        {
            if (annotation == null)
            {
                throw new ArgumentNullException("annotation");
            }
            foreach (TextLabel an in annotation)
            {
                // The threshold is written to each label object passed in, so the caller's labels
                // are changed.
                an.PercentageThreshold = threshold;
                AddAnnotation(an);
            }
        }

        #endregion
    }
}
