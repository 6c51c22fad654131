using System;
using System.Collections.Generic;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A data plot of X, Y data for instance where X is retention time and Y is intensity.
    /// </summary>
    public class ChromatogramPlot : XYGraphBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether to label scan numbers
        /// </summary>
        public bool LabelScan { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to label retention time
        /// </summary>
        public bool LabelTime
        {
            // Retention time is the X value of a chromatogram, so this is an alias for the base X
            // labelling flag.
            get { return LabelX; }
            set { LabelX = value; }
        }

        /// <summary>
        /// Gets or sets the X, Y chromatogram plot style.
        /// </summary>
        public Style ChromatogramPlotStyle
        {
            get { return XYPlotStyle; }
            set { XYPlotStyle = value; }
        }

        /// <summary>
        /// Initializes a new instance of the ChromatogramPlot class
        /// </summary>
        public ChromatogramPlot()
        {
            ConnectedLineSymbolDiameter = 5;
        }

        /// <summary>
        /// Initializes a new instance of the ChromatogramPlot class by copying another chromatogram plot
        /// </summary>
        /// <param name="chromatogramToCopy">The chromatogram to copy</param>
        public ChromatogramPlot(ChromatogramPlot chromatogramToCopy) : base(chromatogramToCopy)
        {
        }

        /// <summary>
        /// Returns null for an out-of-range index; a negative index is not checked here. The cast
        /// assumes every trace in the list is a ChromatogramTrace.
        /// </summary>
        private ChromatogramTrace GetTrace(int trace)
        {
            if (TraceList == null || trace >= TraceList.Count)
                return null;

            return (ChromatogramTrace)TraceList[trace];
        }

        /// <summary>
        /// This protected method clones the object
        /// </summary>
        /// <returns>a copy of the instance</returns>
        public override object Clone()
        {
            return new ChromatogramPlot(this);
        }

        /// <summary>
        /// Copies the plot-wide options onto every trace. Draw runs it each time, so options
        /// changed after AddTrace still take effect.
        /// </summary>
        private void BindOptionsToTraces()
        {
            // Set things like colors for our traces
            if (TraceList == null)
                return;

            // It is conceivable that a graph might have more traces to plot than
            // we have in our color table, so check and do something sensible if
            // this happens.
            if (TraceList.Count > TraceColors.Count)
                IncreaseTraceListCapacity(TraceList.Count);

            // The color table has already been grown so that every index has a color.
            for (int firstColor = 0; firstColor < TraceList.Count; firstColor++)
                BindOptionsToTrace(firstColor);
        }

        private void BindOptionsToTrace(int traceIndex)
        {
            TraceBase traceBase = TraceList[traceIndex];

            switch (traceBase)
            {
                case ChromatogramTrace chromatogramTrace:
                    BindOptionsToChromatogramTrace(traceIndex, chromatogramTrace);
                    break;

                case SymbolTrace symbolTrace:
                    BindOptionsToSymbolTrace(traceIndex, symbolTrace);
                    break;

                default:
                    break;
            }
        }

        private void BindOptionsToChromatogramTrace(int traceIndex, ChromatogramTrace trace)
        {
            trace.BackgroundColor = PlotBackgroundColor;
            trace.HighlightShade = SelectedTraceHighlightShade;
            // The label threshold is a percentage of this trace's own maximum. For example, a max
            // of 2000 and a threshold of 5 gives 100.
            double percentOfMax = GetMaxForTrace(traceIndex) * LabelThreshold / 100.0;
            trace.SetLabelling(LabelTime, LabelDecimals, false, LabelMarkers, LabelBasePeak,
                LabelOffset ? GraphLabelOffsetAmount : 0.0, Rotate, Boxed, percentOfMax);
            trace.LabelIndex = LabelScan;
            // A new marker list replaces the one built in AddTrace, so markers do not pile up over
            // repeated draws.
            trace.ChromatogramMarker = new GraphicMarkerList();
            if (PPDEnvelopeMarkerList.MarkerList != null && PPDEnvelopeMarkerList.MarkerList.Count > 0)
                trace.ChromatogramMarker.Add(PPDEnvelopeMarkerList, trace.TraceId);
            trace.ChromatogramMarker.Add(AnnotationMarkerList);

            // Clearing first keeps repeated draws from adding the same annotations twice.
            trace.ClearAnnotation();
            foreach (TextLabel t in AnnotationList)
                trace.AddAnnotation(t);
            trace.DrawFont = GraphFont;
            trace.ChromatogramTraceColor = GetTraceColor(traceIndex);
            trace.Thickness = GetTraceThickness(traceIndex);
            trace.TraceDashStyle = GetTraceDashStyle(traceIndex);
            trace.TraceStyle = XYPlotStyle == Style.PointToPoint ?
                ChromatogramTrace.Style.PointToPoint : ChromatogramTrace.Style.Stick;
            trace.ApexLabelColor = ApexLabelColor;
            trace.ApexLabelLineColor = ApexLabelLineColor;
            trace.ApexLabelLineThickness = ApexLabelLineThickness;
            trace.ApexLabelSmoothJoiningLine = ApexLabelSmoothJoiningLine;
            trace.SmoothConnectedLines = SmoothConnectedLines;
            trace.IncludeMarkersInScaling = IncludeMarkersInScaling;
            trace.ConnectedLineDrawSymbols = ConnectedLineDrawSymbols;
            trace.ConnectedLineSymbolDiameter = ConnectedLineSymbolDiameter;
        }

        /// <summary>
        /// Draws the chromatogram
        /// </summary>
        /// <param name="graphics">The Graphics object to draw on</param>
        public override void Draw(Graphics graphics)
        {
            // The order matters: range limits, then base, fixed-scale and normalization modes,
            // must all be set before the traces are bound and the label gaps measured.
            UpdateRangePlotLimits();

            SetTraceBaseModes();

            // If it is listed as a fixed scaling trace, set the scale
            SetTracesFixScale();

            SetTraceNormalModes();
            RestoreNormalization();

            BindOptionsToTraces();
            // Gaps are measured with the real Graphics so that label text sizes match the output
            // device.
            CalculateLabelingGaps(graphics);

            if (ShowScalingRight)
                SetRightOfTrace(GraphEnums.RightOfTrace.Scaling, SpaceAtRight, 1.5);
            else
            {
                if (TitleAtRight)
                    SetRightOfTrace(GraphEnums.RightOfTrace.TraceTitle, SpaceAtRight, 1.5);
                else
                    SetRightOfTrace(GraphEnums.RightOfTrace.Blank, 3.0, 0.0);
            }

            SetRightTitleSplit(" +-", 0);
            SetYAxisWidth(SpaceAtLeft);
            SetOverlay(Overlay, Elevation, Skew);
            SetBackdrop(Backdrop, BackColor);
            SetStackUp(false);
            GraphPlotBaseDraw(graphics);
            // Undoes the fixed scaling applied by SetTracesFixScale for this draw only.
            ResetTracesFixScale();
        }

        /// <summary>
        /// Gets the peaks array for the specified trace number.
        /// </summary>
        /// <param name="traceNumber">The trace number.</param>
        /// <returns>
        /// The peaks array, or null if there is no such trace
        /// </returns>
        public PeaksPointArray GetPeaks(int traceNumber)
        {
            return GetTrace(traceNumber)?.DataToPlot;
        }

        /// <summary>
        /// Gets the peaks array for the specified trace id.
        /// </summary>
        /// <param name="traceId">The trace id.</param>
        /// <returns>
        /// The peaks array, or null if there is no such trace
        /// </returns>
        public PeaksPointArray GetPeaksForTraceId(int traceId)
        {
            // A result of -1 means no trace has this id.
            int ntrace = TraceNumberForSelectedTrace(traceId);
            if (ntrace != -1)
            {
                ChromatogramTrace traceToReadPeaks = GetTrace(ntrace);
                if (traceToReadPeaks != null)
                    return traceToReadPeaks.DataToPlot;
            }

            return null;
        }

        /// <summary>
        /// Added a trace to the chromatogram plot
        /// </summary>
        /// <param name="dataPeaks">data reference to draw = IPeaksCentroids</param>
        /// <param name="traceId">trace id</param>
        /// <param name="isSelected">select the trace</param>
        /// <param name="title">trace title</param>
        public void AddTrace(PeaksPointArray dataPeaks, int traceId, bool isSelected, string title)
        {
            AddTrace(dataPeaks, traceId, isSelected, title, string.Empty);
        }

        /// <summary>
        /// Added a trace to the chromatogram plot
        /// </summary>
        /// <param name="dataPeaks">data reference to draw = IPeaksCentroids</param>
        /// <param name="traceId">trace id</param>
        /// <param name="isSelected">select the trace</param>
        /// <param name="rightTitle">trace title</param>
        /// <param name="topTitle">trace top title</param>
        public void AddTrace(PeaksPointArray dataPeaks, int traceId, bool isSelected, string rightTitle, string topTitle)
        {
            // A null peak array is ignored silently, with no trace added.
            if (dataPeaks == null) return;
            var chromatogramTrace = new ChromatogramTrace
            {
                Highlight = isSelected,
                HighlightShade = SelectedTraceHighlightShade,
                BackgroundColor = PlotBackgroundColor
            };

            chromatogramTrace.SetPeaks(dataPeaks);
            chromatogramTrace.DrawFont = GraphFont;
            var markerList = new GraphicMarkerList();

            if (PPDEnvelopeMarkerList.MarkerList != null)
                markerList.Add(PPDEnvelopeMarkerList, traceId);
            markerList.Add(AnnotationMarkerList);
            chromatogramTrace.ChromatogramMarker = markerList;
            chromatogramTrace.TraceId = traceId;

            chromatogramTrace.ClearAnnotation();
            foreach (TextLabel t in AnnotationList)
                chromatogramTrace.AddAnnotation(t);
            chromatogramTrace.Title = rightTitle;
            chromatogramTrace.TopTitle = (topTitle != null) ? topTitle : string.Empty;
            // Created lazily so that a plot built through the copy constructor or without traces
            // keeps null lists until first use.
            ScaleValueList ??= new List<double>(10);
            TraceList ??= new List<TraceBase>(10);

            chromatogramTrace.TraceId = traceId;
            TraceList.Add(chromatogramTrace);
            // The graph is rebuilt from the full trace list on every add.
            CreateGraph(TraceList.AsReadOnly());
            if (dataPeaks.Length > 0)
            {
                // Assumes the peaks are sorted by position, so the first and last give the X
                // extent. Empty arrays leave the range unchanged.
                XAxisDataStart = dataPeaks[0].Position;
                XAxisDataEnd = dataPeaks[dataPeaks.Length - 1].Position;
                if (TraceList != null)
                    SetXRange(TraceList.Count - 1, XAxisDataStart, XAxisDataEnd, AlternateRangeStart, AlternateRangeEnd);
                // The overall X extent only ever grows across added traces.
                XAxisDataMin = System.Math.Min(XAxisDataMin, XAxisDataStart);
                XAxisDataMax = System.Math.Max(XAxisDataMax, XAxisDataEnd);
            }

            // This differs from Draw, which chooses the right-of-trace mode again, so these
            // settings hold only until the next draw.
            if (TitleAtRight)
                SetRightOfTrace(GraphEnums.RightOfTrace.Scaling, SpaceAtRight, 1.5);
            else
                SetRightOfTrace(GraphEnums.RightOfTrace.Blank, SpaceAtRight, 0.0);
        }

        /// <summary>
        /// Add labels to points
        /// </summary>
        /// <param name="annotation">a list of TextLabel objects</param>
        public void AddAnnotation(List<TextLabel> annotation)
        {
            if (annotation == null)
                throw new ArgumentNullException(nameof(annotation));

            foreach (TextLabel t in annotation)
                AddAnnotation(t);
        }
    }
}
