/*
 * Builds and draws a mass spectrum graph from one or more scans, as stacked or overlaid traces, or
 * as a shaded map when there are many scans. SetScans takes in the data. It clears the earlier
 * spectrum traces and turns each non-null scan into a SpectrumTrace whose segments carry peaks,
 * annotations, markers and bio-peak details. It also widens the m/z data limits to cover every
 * scan, and decides whether all scans share identical segment ranges. Draw then settles the style
 * to use, sets up the scan-number axis and the area right of the traces, and applies colours and
 * labelling per trace before the base drawing routine runs. Colour lists, shade gradient colours
 * and label options are plot-level state read during SetScans and Draw, so changes appear on the
 * next draw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Keeps the scan array and scan-number range from the last SetScans call alongside plot-wide
    /// style, colour and label settings. Most of those settings reach the traces only in Draw, not
    /// when they are set.
    /// </summary>
    public class SpectrumPlot : XYGraphBase
    {
        // AutoStyle when used in a SetScans call determines how the spectrum plot renders
        // but the plot settings don't change.

        public enum Style
        {
            AutoStyle,
            ProfileStyle,
            StickStyle,
            /// <summary>
            /// Draw also uses this style when AutoStyle is set and 20 or more scans are loaded.
            /// </summary>
            ShadeStyle
        }

        /// <summary>
        /// First and last scan numbers given to SetScans; Draw turns them into the limits of the
        /// scan axis drawn right of the traces.
        /// </summary>
        private int _startScanNumber;

        private int _endScanNumber;

        /// <summary>
        /// Scan count from the last SetScans call. It bounds the loops that build traces and
        /// compare segments, and 20 or more switches AutoStyle to shading in Draw.
        /// </summary>
        private int _numberOfScans;

        /// <summary>
        /// Shallow copy of the array given to SetScans; SetScanAttributes pairs its n-th entry with
        /// the n-th trace to choose profile or stick drawing.
        /// </summary>
        private GraphicsScan[] _graphicScans;

        // the color is a background (not always profile) color
        private Collection<Color> _regularPerTraceColor;

        // the color is a profile/FTMS color
        private Collection<Color> _profilePerTraceColor;

        /// <summary>
        /// Written by TestIfSegmentedScansTheSame and read by FixSegmentMassRanges, so the test has
        /// to run first on each SetScans call.
        /// </summary>
        private bool _segmentedScansTheSame;

        public SpectrumPlot()
        {
            PeakLabelCursorInput = new CursorInput();
            ShowScalingPerTrace = true;
            BackColor = Color.White;
            ApplyLabelsToProfile = true;
            LabelMass = true;
            LabelDecimals = 1;
            GraphLabelOffsetAmount = 2;
            SpectrumStyleType = Style.AutoStyle;
            SetTileSize(65, 25);
            ProfileColor = Color.Black;
            ColorAtZeroPercent = Color.FromArgb(192, 192, 192);
            ColorAt20Percent = Color.FromArgb(192, 192, 0);
            ColorAt40Percent = Color.FromArgb(164, 0, 164);
            ColorAt60Percent = Color.FromArgb(0, 127, 127);
            ColorAt80Percent = Color.FromArgb(92, 0, 0);
            ColorAt100Percent = Color.FromArgb(0, 64, 0);
            RegularColor = Color.FromArgb(0, 0, 0);
            SaturatedColor = Color.FromArgb(0, 0, 128);
            ReferenceColor = Color.FromArgb(150, 50, 110);
            ExceptionColor = Color.FromArgb(210, 120, 30);
            // Eight default overlay colours. GetRegularColor cycles through them by trace index,
            // so a ninth trace reuses black.
            _regularPerTraceColor = new Collection<Color>
                                        {
                                            Color.Black, Color.DarkRed, Color.DarkGreen, Color.DarkBlue,
                                            Color.DarkGoldenrod, Color.DarkMagenta, Color.DarkCyan, Color.DarkGray
                                        };
            _profilePerTraceColor = new Collection<Color>
                                        {
                                            Color.Black, Color.DarkRed, Color.DarkGreen, Color.DarkBlue,
                                            Color.DarkGoldenrod, Color.DarkMagenta, Color.DarkCyan, Color.DarkGray
                                        };
            TopFixedScaleValue = 1000000;
            RelatedScans = true;
            PercentAdjust = 0.6;
            RangeExtension = 1;
        }

        /// <summary>
        /// Starts from fresh default colour lists so the new plot never shares them, then, when a
        /// source is given, CopyFrom replaces them with element-by-element copies.
        /// </summary>
        public SpectrumPlot(SpectrumPlot plotToCopy)
        : base(plotToCopy)
        {
            PeakLabelCursorInput = new CursorInput();
            _regularPerTraceColor = new Collection<Color>
                                        {
                                            Color.Black, Color.DarkRed, Color.DarkGreen, Color.DarkBlue,
                                            Color.DarkGoldenrod, Color.DarkMagenta, Color.DarkCyan, Color.DarkGray
                                        };
            _profilePerTraceColor = new Collection<Color>
                                        {
                                            Color.Black, Color.DarkRed, Color.DarkGreen, Color.DarkBlue,
                                            Color.DarkGoldenrod, Color.DarkMagenta, Color.DarkCyan, Color.DarkGray
                                        };
            if (plotToCopy != null)
            {
                CopyFrom(plotToCopy);
            }
        }

        /// <summary>
        /// Copies base settings first, then this class's scan state, colours and label options, so
        /// a copy draws the same data the same way.
        /// </summary>
        protected void CopyFrom(SpectrumPlot plotToCopy)
        {
            base.CopyFrom(plotToCopy);

            // Both plots then hold the same array object and the same scan objects.
            _graphicScans = plotToCopy._graphicScans; // will not change

            _numberOfScans = plotToCopy._numberOfScans; // int - will not change
            _startScanNumber = plotToCopy._startScanNumber;
            _endScanNumber = plotToCopy._endScanNumber;

            // color profile for Spectrum Overlay Plot (collections of Colors)
            Collection<Color> regularPerTraceColor = plotToCopy._regularPerTraceColor;
            // New collections filled colour by colour, so a later SetPerTraceColors call on either
            // plot leaves the other unchanged.
            _regularPerTraceColor = new Collection<Color>();

            foreach (Color color in regularPerTraceColor)
            {
                _regularPerTraceColor.Add(color);
            }

            Collection<Color> profilePerTraceColor = plotToCopy._profilePerTraceColor;
            _profilePerTraceColor = new Collection<Color>();

            foreach (Color color in profilePerTraceColor)
            {
                _profilePerTraceColor.Add(color);
            }

            ColorAtZeroPercent = plotToCopy.ColorAtZeroPercent; // Color
            ColorAt20Percent = plotToCopy.ColorAt20Percent;
            ColorAt40Percent = plotToCopy.ColorAt40Percent;
            ColorAt60Percent = plotToCopy.ColorAt60Percent;
            ColorAt80Percent = plotToCopy.ColorAt80Percent;
            ColorAt100Percent = plotToCopy.ColorAt100Percent;

            ProfileColor = plotToCopy.ProfileColor; // Color
            ReferenceColor = plotToCopy.ReferenceColor; // Color
            RegularColor = plotToCopy.RegularColor; // Color
            SaturatedColor = plotToCopy.SaturatedColor; // Color
            ExceptionColor = plotToCopy.ExceptionColor;

            ApplyLabelsToProfile = plotToCopy.ApplyLabelsToProfile; // bool
            LabelMass = plotToCopy.LabelMass; // bool
            PercentAdjust = plotToCopy.PercentAdjust; // double
            RangeExtension = plotToCopy.RangeExtension; // double
            RelatedScans = plotToCopy.RelatedScans;
            TopFixedScaleValue = plotToCopy.TopFixedScaleValue; // double
            ShowScalingPerTrace = plotToCopy.ShowScalingPerTrace; // bool
        }

        /// <summary>
        /// Stores label options that take effect on the next Draw through SetTraceLabelling.
        /// maximumLabelOffset is kept even when permitOffsetLabels is false, but an offset of 0 is
        /// then passed to the traces. SetExtraLabelSettings also writes IsExtraMassLabeled, so
        /// whichever runs last decides it.
        /// </summary>
        public void SetLabelSettings(bool mass, int decimals, bool extraMass, bool rotated, bool box, bool permitOffsetLabels, double maximumLabelOffset, bool markers, double threshold)
        {
            LabelMass = mass;
            LabelDecimals = decimals;
            IsExtraMassLabeled = extraMass;
            Rotate = rotated;
            Boxed = box;
            LabelMarkers = markers;
            LabelOffset = permitOffsetLabels;
            GraphLabelOffsetAmount = maximumLabelOffset;
            LabelThreshold = threshold;
        }

        public void SetExtraLabelSettings(int labelExtraPosition, double labelExtraValue, bool labelWithExtraLabelMass)
        {
            LabelExtraPosition = labelExtraPosition;
            ExtraMassLabelValue = labelExtraValue;
            IsExtraMassLabeled = labelWithExtraLabelMass;
        }

        /// <summary>
        /// Given to every trace segment as its LabelRegions when traces are built, and cleared at
        /// the start of each Draw.
        /// </summary>
        public CursorInput PeakLabelCursorInput { get; private set; }

        /// <summary>
        /// Setting a range acts as an explicit zoom: IsPlotFromStart and IsPlotToEnd are cleared,
        /// so UpdateRangePlotLimits no longer moves the start and end to follow the data.
        /// </summary>
        public override DoubleRange Range
        {
            set
            {
                XAxisDataStart = value.Low;
                XAxisDataEnd = value.High;
                SetXRange(XAxisDataStart, XAxisDataEnd, 0, 0);
                IsPlotFromStart = false;
                IsPlotToEnd = false;
            }
        }

        public bool ApplyLabelsToProfile { get; set; }

        public bool LabelMass { get; set; }

        /// <summary>
        /// Another name for GraphLabelOffsetAmount, the value SetLabelSettings stores as
        /// maximumLabelOffset.
        /// </summary>
        public double LabelOffsetValue
        {
            get { return GraphLabelOffsetAmount; }
            set { GraphLabelOffsetAmount = value; }
        }

        public Style SpectrumStyleType { get; set; }

        public Color ProfileColor { get; set; }

        /// <summary>
        /// Returns a snapshot array. Changing it does not change the plot, unlike the live
        /// collection from RegularColors.
        /// </summary>
        public Color[] RegularPerTraceColor()
        {
            return _regularPerTraceColor.ToArray();
        }

        /// <summary>
        /// Hands out and takes the live collection by reference, so outside edits show on the next
        /// Draw. A null value is ignored and the current list stays. An empty list makes
        /// GetRegularColor fall back to black.
        /// </summary>
        public Collection<Color> RegularColors
        {
            get
            {
                return _regularPerTraceColor;
            }

            set
            {
                if (value != null)
                {
                    _regularPerTraceColor = value;
                }
            }
        }

        public Color RegularColor { get; set; }

        public Color SaturatedColor { get; set; }

        public Color ReferenceColor { get; set; }

        public Color ExceptionColor { get; set; }

        public Color ColorAtZeroPercent { get; set; }

        public Color ColorAt20Percent { get; set; }

        public Color ColorAt40Percent { get; set; }

        public Color ColorAt60Percent { get; set; }

        public Color ColorAt80Percent { get; set; }

        public Color ColorAt100Percent { get; set; }

        /// <summary>
        /// Base value passed to each trace's LockBase when FixScale is on during Draw.
        /// </summary>
        public double TopFixedScaleValue { get; set; }
        public bool RelatedScans{ get; set; }

        /// <summary>
        /// Percentage of the m/z data span added at each end of the x range when RelatedScans is
        /// true; 0.6 on a span of 1000 gives 6 on each side.
        /// </summary>
        public double PercentAdjust { get; set; }

        /// <summary>
        /// Absolute m/z margin used instead when all data sit at one m/z; a single mass of 500 with
        /// a margin of 1 gives 499 to 501.
        /// </summary>
        public double RangeExtension { get; set; }

        public bool IsExtraMassLabeled { get; set; }

        public int LabelExtraPosition { get; set; }

        public double ExtraMassLabelValue { get; set; }

        /// <summary>
        /// Passed to each trace's SetMassLabelOffset when traces are built, and again in
        /// SetScanAttributes on every Draw.
        /// </summary>
        public double MassOffset { get; set; }

        /// <summary>
        /// Cycles through the colour list by remainder: with the eight defaults, trace 10 gets
        /// index 2, dark green. A null or empty list gives black. The index has to be non-negative,
        /// because the C# remainder keeps the sign of the dividend.
        /// </summary>
        public Color GetRegularColor(int trace) 
        {
            if (_regularPerTraceColor != null && _regularPerTraceColor.Count > 0)
            {
                return _regularPerTraceColor[trace % _regularPerTraceColor.Count];
            }

            return Color.Black;
        }

        /// <summary>
        /// Snapshot array of the profile colours; editing it leaves the plot unchanged.
        /// </summary>
        public Color[] ProfilePerTraceColor()
        {
            return _profilePerTraceColor.ToArray();
        }

        /// <summary>
        /// Same reference handling as RegularColors, for the colours used by profile-style traces.
        /// </summary>
        public Collection<Color> ProfileColors
        {
            get { return _profilePerTraceColor; }

            set
            {
                if (value != null)
                {
                    _profilePerTraceColor = value;
                }
            }
        }
        
        public bool ShowScalingPerTrace { get; set; }
        /// <summary>
        /// Only read in Draw when RelatedScans is false: a single trace then gets the per-trace
        /// scaling area or blank margin used for several traces.
        /// </summary>
        public bool FormatSingleTraceSameAsMultiple { get; set; }

        public Color GetProfileColor(int trace)
        {
            if (_profilePerTraceColor != null && _profilePerTraceColor.Count > 0)
            {
                return _profilePerTraceColor[trace % _profilePerTraceColor.Count];
            }

            return Color.Black;
        }

        /// <summary>
        /// Overload without titles; every trace then gets an empty title.
        /// </summary>
        public void SetScans(GraphicsScan[] scans, int startScan, int endScan, bool inRelatedScans,
            int highlightIndex, BioPeak[] bioPeakInformation, Color[] bioPeakColors)
        {
            SetScans(scans, startScan, endScan, inRelatedScans, highlightIndex, bioPeakInformation, bioPeakColors, null);
        }

        /// <summary>
        /// Rebuilds all spectrum traces from the scans. highlightIndex marks one trace only when
        /// there is more than one scan, and title supplies per-scan titles by array position. A
        /// null array leaves the plot untouched.
        /// </summary>
        public void SetScans(GraphicsScan[] scans, int startScan, int endScan, bool inRelatedScans, 
            int highlightIndex, BioPeak[]bioPeakInformation, Color[] bioPeakColors, string[] title)
        {
            if (scans == null)
            {
                return;
            }

            int numberOfScans = scans.Length;
            // The limits start inverted so the Min and Max calls in AddScan take the first real
            // m/z values.
            XAxisDataMin = 1e10;
            XAxisDataMax = 0.0;
            RelatedScans = inRelatedScans;

            // Removes only SpectrumTrace items, so other trace types in TraceList survive a new
            // data set.
            ClearSpectrumTraces();

            _numberOfScans = numberOfScans == -1 ? _numberOfScans : numberOfScans;
            _startScanNumber = startScan;
            _endScanNumber = endScan;
            
            // With no scans the method stops here, after the old spectrum traces have been
            // removed.
            if (_numberOfScans == 0)
            {
                return;
            }

            // Array.Clone is a shallow copy: later swaps of entries in the caller's array do not
            // reach the plot, but the scan objects are shared.
            _graphicScans = scans.Clone() as GraphicsScan[];

            // Order matters here. AddAllScans fills the traces and the m/z data limits.
            // UpdateRangePlotLimits pads those limits. The segment test sets the flag that
            // FixSegmentMassRanges reads. The graph is created only once every trace is in
            // TraceList.
            AddAllScans(scans, highlightIndex, bioPeakInformation, bioPeakColors, title);
            UpdateRangePlotLimits();
            
            TestIfSegmentedScansTheSame(scans);
            FixSegmentMassRanges(scans);
            CreateGraph(new ReadOnlyCollection<TraceBase>(TraceList));
            SetXRange(XAxisDataStart, XAxisDataEnd, 0, 0);
        }

        /// <summary>
        /// Pairs scans[q] with TraceList[q] by position. Fixed per-segment ranges apply only when
        /// all scans share identical segments, the first scan has more than one segment, and the
        /// whole data range lies inside the displayed start and end. That test does not depend on
        /// q, so every trace gets the same display mode.
        /// </summary>
        internal void FixSegmentMassRanges(GraphicsScan[] scans)
        {
            if (scans == null)
            {
                return;
            }

            for (int q = 0; q < _numberOfScans; q++)
            {
                if (q < scans.Length && scans[q] != null && q < TraceList.Count)
                {
                    // fixed m/z scaling if segsegs is the same (use segments in range), there are two sets of segments
                    // and the m/z range matches that of the MassPlotData.  The segment values belong to the trace
                    bool setFixedRange = _segmentedScansTheSame && scans[0] != null && scans[0].Segments > 1
                                         && XAxisDataMin >= XAxisDataStart && XAxisDataMax <= XAxisDataEnd;
                    var tempTrace = TraceList[q] as SpectrumTrace;
                    if (tempTrace != null)
                    {
                        tempTrace.SetDisplayMode(setFixedRange);
                        if (setFixedRange)
                        {
                            SetSegmentRangeLimits(scans[q], tempTrace);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies each segment's m/z range from the scan onto the matching segment of the trace
        /// through its indexer.
        /// </summary>
        private static void SetSegmentRangeLimits(GraphicsScan scan, SpectrumTrace trace)
        {
            for (int seg = 0; seg < scan.Segments; seg++)
            {
                DoubleRange range = scan.GetSegmentMassRange(seg);
                trace[seg].SetRange(range.Low, range.High);
            }
        }

        // note _numberOfScans <= scans.Length
        private void TestIfSegmentedScansTheSame(GraphicsScan[] scans)
        {
            // Needs at least one scan, which SetScans ensures by returning when the count is zero.
            // The flag starts true and turns false at the first non-null scan whose segment count,
            // or any segment low or high, differs from the first scan. Null scans are skipped, and
            // a null first scan leaves the flag true. A first scan of 100–500 and 500–1000 against
            // a second of 100–500 and 500–1200 gives false.
            _segmentedScansTheSame = true;
            int index = 0;

            GraphicsScan firstScan = scans[index];
            if (firstScan == null)
            {
                return;
            }

            int segmentsInFirst = firstScan.Segments;

            index++;

            for (; index < _numberOfScans; index++)
            {
                if (scans[index] != null)
                {
                    _segmentedScansTheSame = (segmentsInFirst == scans[index].Segments);
                    if (!_segmentedScansTheSame)
                    {
                        return;
                    }
                }
            }

            // This second pass runs only when every segment count matched, so lowArray and
            // highArray are long enough for each seg index below.
            index = 0;

            int segs = firstScan.Segments;
            double[] lowArray = new double[segs];
            double[] highArray = new double[segs];

            for (int seg = 0; seg < segs; seg++)
            {
                DoubleRange range = firstScan.GetSegmentMassRange(seg);
                lowArray[seg] = range.Low;
                highArray[seg] = range.High;
            }

            index++;

            for (; index < _numberOfScans; index++)
            {
                if (scans[index] != null)
                {
                    for (int seg = 0; seg < scans[index].Segments; seg++)
                    {
                        DoubleRange range = scans[index].GetSegmentMassRange(seg);

                        // Exact floating-point comparison: the ranges must be identical, not
                        // merely close.
                        if ((range.Low != lowArray[seg]) || (range.High != highArray[seg]))
                        {
                            _segmentedScansTheSame = false;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one trace per non-null scan, in scan order.
        /// </summary>
        private void AddAllScans(GraphicsScan[] scans, int highlightIndex, BioPeak[] bioPeakInformation, Color[] bioPeakColors, string[] title)
        {
            for (int scanIndex = 0; scanIndex < _numberOfScans; scanIndex++)
            {
                AddScan(scans, scanIndex, highlightIndex, bioPeakColors, bioPeakInformation, title);
            }
        }

        private void AddScan(GraphicsScan[] scans, int scanIndex, int highlightIndex, Color[] bioPeakColors, BioPeak[] bioPeakInformation, string[] title)
        {
            GraphicsScan scan = scans[scanIndex];
            if (scan == null)
            {
                return;
            }

            // Highlighting applies only when several scans are shown, so a single scan is never
            // highlighted even if highlightIndex is 0.
            bool highlightScan = scanIndex == highlightIndex && _numberOfScans > 1;
            var trace = new SpectrumTrace
                            {
                                BackgroundColor = PlotBackgroundColor,
                                HighlightShade = SelectedTraceHighlightShade,
                                Highlight = highlightScan,
                            };

            // sets the scans
            for (int seg = 0; seg < scan.Segments; seg++)
            {
                PeaksPointArray points = scan.GetReadings(seg);

                // Segments whose readings carry per-peak colours get the factory's colour
                // supplier.
                if (points is ColoredPeakArray)
                {
                    var st = trace[seg] as SpectrumTrace;
                    if (st != null)
                    {
                        st.PeakColors = PenFromColorCreatorFactory.ColorSupplier;
                    }
                }

                if (points != null)
                {
                    trace.SetPeaks(points);
                }

                // When envelope markers exist, the trace gets a combined list of annotation and
                // envelope markers; otherwise it gets the annotation markers alone. Each segment
                // pass sets this again with the same result.
                if (PPDEnvelopeMarkerList.MarkerList != null && PPDEnvelopeMarkerList.MarkerList.Count > 0)
                {
                    var list = new GraphicMarkerList();
                    list.Add(AnnotationMarkerList);
                    list.Add(PPDEnvelopeMarkerList);
                    trace.SpectrumTraceMarker = list;
                }
                else
                {
                    trace.SpectrumTraceMarker = AnnotationMarkerList;
                }

                trace.SpectrumTraceIonMarker = TraceIonMarkerList;

                // Clearing first keeps the segment's annotations equal to AnnotationList instead
                // of piling up duplicates.
                trace[seg].ClearAnnotation();
                foreach (TextLabel label in AnnotationList)
                {
                    trace[seg].AddAnnotation(label);
                }

                ((PeaksTrace)trace[seg]).LabelRegions = PeakLabelCursorInput;
                // Each bio-peak colour is passed with its array position. The same bio-peak
                // details are then given to every segment.
                if (bioPeakColors != null)
                {
                    for (int i = 0; i < bioPeakColors.Length; i++)
                    {
                        ((SpectrumTrace)trace[seg]).BioPeakColor(i, bioPeakColors[i]);
                    }
                }

                ((PeaksTrace)trace[seg]).BioPeaks = bioPeakInformation;

                // The m/z data limits grow to cover every segment of every scan.
                DoubleRange range = scan.GetSegmentMassRange(seg);
                double low = range.Low;
                double high = range.High;

                XAxisDataMin = Math.Min(XAxisDataMin, low);
                XAxisDataMax = Math.Max(XAxisDataMax, high);
            }

            // The scan's own low and high mass widen the limits further. Segments 100–500 and
            // 500–1000 with LowMass 50 and HighMass 1200 give 50 to 1200. The last Max keeps the
            // maximum no lower than the minimum.
            XAxisDataMin = Math.Min(XAxisDataMin, scan.LowMass);
            XAxisDataMax = Math.Max(XAxisDataMax, scan.HighMass);
            XAxisDataMax = Math.Max(XAxisDataMax, XAxisDataMin);
            // Holds the scan number, which GetPeaksForScanIndex matches on; TraceId below holds
            // the array position instead.
            trace.SpectrumScanIndex = scan.ScanNumber;

            trace.SetExtraLabelling(LabelExtraPosition, ExtraMassLabelValue);
            // Missing or too-short title arrays give an empty title rather than an index error.
            if (title != null && (title.Length > scanIndex))
            {
                trace.Title = title[scanIndex];
            }
            else
            {
                trace.Title = string.Empty;
            }

            if (GraphPeakLabelBuilderInterface != null)
            {
                trace.PeakLabelBuilderInterface = GraphPeakLabelBuilderInterface;
            }

            trace.SetMassLabelOffset(MassOffset);
            trace.TraceId = scanIndex;
            // Insert rather than Add keeps the trace at the scan's index when earlier positions
            // exist, otherwise it goes at the end; TraceId records that index.
            TraceList.Insert(Math.Min(scanIndex, TraceList.Count), trace);
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, so callers share it with SetScanAttributes.
        /// </summary>
        public GraphicsScan[] GetScans()
        {
            return _graphicScans;
        }

        /// <summary>
        /// Removes every trace whatever its type, unlike ClearSpectrumTraces, which keeps
        /// non-spectrum traces.
        /// </summary>
        public void ClearTraceList()
        {
            TraceList.Clear();
        }

        /// <summary>
        /// Collects first and removes afterwards, so TraceList is not changed while it is being
        /// enumerated.
        /// </summary>
        private void ClearSpectrumTraces()
        {
            var remove = new List<TraceBase>();

            foreach (TraceBase t in TraceList)
            {
                var b = t as SpectrumTrace;
                if (b != null)
                {
                    remove.Add(b);
                }
            }

            foreach (SpectrumTrace b in remove)
            {
                TraceList.Remove(b);
            }
        }

        /// <summary>
        /// Locks every trace, not only spectrum traces, to TopFixedScaleValue. Draw calls this
        /// before drawing and ResetTracesFixScale afterwards.
        /// </summary>
        public void SetTracesFixScale()
        {
            if (FixScale)
            {
                foreach (TraceBase traceBase in TraceList)
                {
                    traceBase.LockBase(TopFixedScaleValue);
                }
            }
        }

        /// <summary>
        /// Replaces each trace's annotations with the plot's AnnotationList. Draw calls this every
        /// time, so edits to the list appear without a new SetScans.
        /// </summary>
        public void SetAnnotation()
        {
            if (TraceList != null)
            {
                foreach (TraceBase traceBase in TraceList)
                {
                    traceBase.ClearAnnotation();
                    foreach (TextLabel label in AnnotationList)
                    {
                        traceBase.AddAnnotation(label);
                    }
                }
            }
        }

        /// <summary>
        /// Indexes past the end of a list are ignored and the lists never grow here, so with the
        /// defaults only the first eight traces can be recoloured.
        /// </summary>
        public void SetPerTraceColors(int traceIndex, Color regularColor, Color profileColor)
        {
            if ((_regularPerTraceColor != null) && (_regularPerTraceColor.Count > traceIndex))
            {
                _regularPerTraceColor[traceIndex] = regularColor;
            }

            if ((_profilePerTraceColor != null) && (_profilePerTraceColor.Count > traceIndex))
            {
                _profilePerTraceColor[traceIndex] = profileColor;
            }
        }

        /// <summary>
        /// Resets one slot to the plot-wide RegularColor and ProfileColor, so that trace matches a
        /// single-colour plot.
        /// </summary>
        public void SetPerTraceColorToSingleColor(int traceIndex)
        {
            if ((_regularPerTraceColor != null) && (_regularPerTraceColor.Count > traceIndex))
            {
                _regularPerTraceColor[traceIndex] = RegularColor;
            }

            if ((_profilePerTraceColor != null) && (_profilePerTraceColor.Count > traceIndex))
            {
                _profilePerTraceColor[traceIndex] = ProfileColor;
            }
        }

        /// <summary>
        /// Looks up by position in TraceList. Returns null when the index is past the end or the
        /// entry is not a spectrum trace.
        /// </summary>
        public PeaksPointArray GetPeaks(int trace)
        {
            SpectrumTrace tempTrace = GetTrace(trace);
            if (tempTrace != null)
            {
                return tempTrace.DataToPlot;
            }

            return null;
        }

        /// <summary>
        /// Matches on SpectrumScanIndex, which AddScan fills with the scan number, not the array
        /// position. When several traces share that number the last one wins; null means none
        /// matched.
        /// </summary>
        public PeaksPointArray GetPeaksForScanIndex(int scanIndex)
        {
            PeaksPointArray result = null;
            foreach (TraceBase t in TraceList)
            {
                var trace = t as SpectrumTrace;
                if ((trace != null) && (trace.SpectrumScanIndex == scanIndex))
                {
                    result = trace.DataToPlot;
                }
            }

            return result;
        }

        /// <summary>
        /// These shade getters read the trace at a TraceList position and fall back to false, 1.0
        /// and false when no spectrum trace is there.
        /// </summary>
        public bool GrayscaleShadeSetting(int trace)
        {
            SpectrumTrace tempTrace = GetTrace(trace);
            bool result = false;
            if (tempTrace != null)
            {
                result = tempTrace.UseGrayScale;
            }

            return result;
        }

        public double EnhanceFactorShadeSetting(int trace)
        {
            SpectrumTrace tempTrace = GetTrace(trace);
            double result = 1.0;
            if (tempTrace != null)
            {
                result = tempTrace.EnhanceFactor;
            }

            return result;
        }

        public bool EnhanceDensityShadeSetting(int trace)
        {
            SpectrumTrace tempTrace = GetTrace(trace);
            bool result = false;
            if (tempTrace != null)
            {
                result = tempTrace.EnhanceDensity;
            }

            return result;
        }

        /// <summary>
        /// Writes all three settings at once and does nothing for a missing trace. They live on the
        /// trace, so a later SetScans, which builds new trace objects, starts from the trace
        /// defaults again.
        /// </summary>
        public void ShadeSettings(int trace, bool useGrayScale, bool enhanceDensity, double enhanceFactor)
        {
            SpectrumTrace tempTrace = GetTrace(trace);
            if (tempTrace != null)
            {
                tempTrace.UseGrayScale = useGrayScale;
                tempTrace.EnhanceDensity = enhanceDensity;
                tempTrace.EnhanceFactor = enhanceFactor;
            }
        }

        /// <summary>
        /// Appends points to the end of a single-trace plot and returns the area that needs
        /// repainting. It acts only when TraceList holds exactly one trace and traceId is 0;
        /// otherwise an empty rectangle comes back. dataPeaks must be non-empty with its last point
        /// at the highest m/z, since that position becomes the new data maximum.
        /// </summary>
        public Rectangle AddPeaksToCurveDataEnd(int traceId, PeaksPoint[] dataPeaks)
        {
            Rectangle modifiedArea = new Rectangle();
            if ((traceId >= 0) && (traceId < TraceList.Count) && (TraceList.Count == 1))
            {
                var originalTrace = TraceList[traceId] as SpectrumTrace;
                if (originalTrace != null)
                {
                    double originalXMax = XAxisDataMax;
                    double originalMaximumY = originalTrace.MaximumYdataValue();
                    originalTrace.AddPointsToPeaksPointArray(dataPeaks);
                    originalTrace.PercentYScale = PercentYScale;
                    XAxisDataMax = dataPeaks[dataPeaks.Length - 1].Position;
                    // Label threshold in intensity units: a trace maximum of 5000 with
                    // LabelThreshold 5 gives 250.
                    double min4Determinations = GetMaxForTrace(traceId) * LabelThreshold / 100.0;
                    bool isProfileStyle = originalTrace.SpectrumStyle == SpectrumTrace.Style.Profile;
                    SetTraceLabelling(originalTrace, isProfileStyle, min4Determinations);
                    bool recreateTraces = false;
                    // If the tallest peak is unchanged, only the axis may need updating, and
                    // AxisUpdateNeeded reports which area; getting the whole plot rectangle back
                    // means a full redraw. A new maximum rescales everything, so the whole plot is
                    // returned.
                    if (originalMaximumY == originalTrace.MaximumYdataValue())
                    {
                        modifiedArea = AxisUpdateNeeded(originalXMax, dataPeaks[dataPeaks.Length - 1].Position);
                        if (modifiedArea.Equals(PlotRectangle))
                        {
                            recreateTraces = true;
                        }
                    }
                    else
                    {
                        modifiedArea = PlotRectangle;
                        recreateTraces = true;
                    }

                    if (recreateTraces)
                    {
                        // Leaves 10 % room past the new maximum, so 100–1000 becomes 100–1100. The
                        // trace's count of additional points is reset after this rescale.
                        UpdateXRange(new DoubleRange(XAxisDataMin, XAxisDataMax + (XAxisDataMax * 0.1)));
                        originalTrace._dataToPlot.CountAdditionalPoints = 0;
                    }

                    // The same trace object is removed and put back at its position before
                    // SetTraces receives a read-only view of the list.
                    TraceList.RemoveAt(traceId);
                    TraceList.Insert(traceId, originalTrace);
                    SetTraces(new ReadOnlyCollection<TraceBase>(TraceList));
                }
            }

            return modifiedArea;
        }

        /// <summary>
        /// Uses the copy constructor, so colour lists are copied but the scan array is shared.
        /// </summary>
        public override object Clone()
        {
            return new SpectrumPlot(this);
        }

        /// <summary>
        /// Sets up traces and layout for the current settings on every call, then draws through
        /// GraphPlotBaseDraw. The x limits are updated and the label regions cleared even when
        /// there are no traces to draw.
        /// </summary>
        public override void Draw(Graphics graphics)
        {
            int axisNameIndex = GetAxisNameIndex();
            UpdateRangePlotLimits();
            PeakLabelCursorInput.Clear();
            string zAxisName = ZAxisName[axisNameIndex];
            // Shade style in SetScanAttributes sets OffsetYAxis, so both offset settings are saved
            // here and restored after drawing.
            bool storedYAxisOffset = OffsetYAxis;
            double storedYAxisOffsetAmount = YAxisOffsetInCharacters;

            if (TraceList.Count == 0)
            {
                return;
            }

            using (var axis = new Axis())
            {
                axis.XStart = 0;
                axis.YStart = 0;
                axis.XEnd = 1;
                axis.YEnd = 1;
                // Half-scan margins centre each scan number in its own slot; scans 10 to 20 give
                // an axis from 9.51 to 20.49.
                axis.MinDataValue = _startScanNumber - 0.49;
                axis.MaxDataValue = _endScanNumber + 0.49;
                axis.Decimals = 0;
                axis.DecimalMinor = false;
                axis.TickLeft = false;
                axis.MinimumHorizontalLabelGap = 3;
                axis.MinimumLabelVerticalGap = 1;
                axis.Name = zAxisName;
                axis.NameXShift = 4.5;
                axis.DrawFont = GraphFont;
                axis.MinTickGapInInches = 0.1;
                var colorMap = new NominalMap();

                Style localStyle = SpectrumStyleType;

                if ((localStyle == Style.AutoStyle) && (_numberOfScans >= 20))
                {
                    localStyle = Style.ShadeStyle;
                }

                // Shade style groups traces by batch with a nominal colour map; the other styles
                // group all traces without a map.
                if (localStyle == Style.ShadeStyle)
                {
                    SetSuperTrace(colorMap, Graph.TraceGrouping.Batch, 0);
                }
                else
                {
                    SetSuperTrace(null, Graph.TraceGrouping.All, 1);
                }

                // These calls test the configured SpectrumStyleType, not localStyle, so a shade
                // chosen automatically from AutoStyle leaves them in their non-shade settings.
                CalculateLabellingGaps(SpectrumStyleType, graphics);

                SetAnnotation();
                SetTraceBaseModes();
                SetTracesFixScale();
                RestoreNormalization();
                SetAxes(true, !(SpectrumStyleType == Style.ShadeStyle));
                SetTracesMustJoin(SpectrumStyleType == Style.ShadeStyle);
                SetExtraXAxes(!(SpectrumStyleType == Style.ShadeStyle));

                // Related scans with several traces, or shading, get a scan-number axis on the
                // right with scan cursors; a single related scan gets a blank margin with
                // intensity cursors. Unrelated scans get per-trace scaling or a blank margin.
                if (RelatedScans)
                {
                    if ((_numberOfScans > 1) || (SpectrumStyleType == Style.ShadeStyle))
                    {
                        SetRightOfTrace(GraphEnums.RightOfTrace.Axis, SpaceAtRight, 0, axis, CursorRegion.CursorInputType.CursorScan, true);
                    }
                    else
                    {
                        SetRightOfTrace(GraphEnums.RightOfTrace.Blank, 2.5, 0.1, null, CursorRegion.CursorInputType.CursorIntensity, false);
                    }
                }
                else if ((_numberOfScans > 1) || FormatSingleTraceSameAsMultiple)
                {
                    if (ShowScalingPerTrace)
                    {
                        SetRightOfTrace(GraphEnums.RightOfTrace.Scaling, 0, 0.5, null, CursorRegion.CursorInputType.CursorIntensity, false);
                        SetRightTitleSplit(" +-", 0);
                    }
                    else
                    {
                        SetRightOfTrace(GraphEnums.RightOfTrace.Blank, 2.5, 0.0, null, CursorRegion.CursorInputType.CursorIntensity, false);
                    }
                }
                else
                {
                    SetRightOfTrace(GraphEnums.RightOfTrace.Blank, 2.5, 0.0, null, CursorRegion.CursorInputType.CursorIntensity, false);
                }

                // Applies colours, style and labelling per trace using localStyle, which for
                // AutoStyle may still be decided per scan.
                SetScanAttributes(localStyle);

                // The overlay with elevation and skew applies only to non-shade styles.
                if (localStyle != Style.ShadeStyle)
                {
                    SetGraphOverlay(Overlay, Elevation, Skew);
                }

                SetBackdrop(Backdrop, BackColor);

                GraphPlotBaseDraw(graphics);
                // Undoes the fixed-scale lock and the offset settings so they last only for this
                // draw.
                ResetTracesFixScale();
                OffsetYAxis = storedYAxisOffset;
                YAxisOffsetInCharacters = storedYAxisOffsetAmount;
            }
        }

        /// <summary>
        /// Pads the m/z data limits into the displayed start and end, but only for the ends still
        /// set to follow the data; after an explicit Range both stay put. The start is clamped at
        /// 0.
        /// </summary>
        protected override void UpdateRangePlotLimits()
        {
            double diff = XAxisDataMax - XAxisDataMin;

            // All data sit at one m/z, so the absolute RangeExtension is used: 500 with 1 gives
            // 499 to 501.
            if (diff == 0)
            {
                if (IsPlotFromStart)
                {
                    double xMin = XAxisDataMin - RangeExtension;
                    XAxisDataStart = xMin < 0 ? 0 : xMin;
                }

                if (IsPlotToEnd)
                {
                    XAxisDataEnd = XAxisDataMax + RangeExtension;
                }
            }
            else
            {
                double offset;
                // Percentage padding applies only to related scans; unrelated scans use the exact
                // data limits. With PercentAdjust 0.6 and limits 100 to 1100 the offset is 6,
                // giving 94 to 1106.
                if (RelatedScans)
                {
                    offset = ((PercentAdjust / 100.0) * diff);
                }
                else
                {
                    offset = 0;
                }

                if (IsPlotFromStart)
                {
                    double xMin = XAxisDataMin - offset;
                    XAxisDataStart = xMin < 0 ? 0 : xMin;
                }

                if (IsPlotToEnd)
                {
                    XAxisDataEnd = XAxisDataMax + offset;
                }
            }

            SetXRange(XAxisDataStart, XAxisDataEnd, 0, 0);
        }
        
        // The index is for xAxisName[] to determine what the yAxisTitle should be.
        private int GetAxisNameIndex()
        {
            // PercentBase and AutoZero share entry 0 and Absolute uses entry 1; any other mode
            // also gives 0. Draw uses the index into ZAxisName.
            int axisNameIndex = 0;
            switch (NormalMode)
            {
                case NormalMode.PercentBase:
                    axisNameIndex = 0;
                    break;
                case NormalMode.Absolute:
                    axisNameIndex = 1;
                    break;
                case NormalMode.AutoZero:
                    axisNameIndex = 0;
                    break;
            }

            return axisNameIndex;
        }

        /// <summary>
        /// Pairs the n-th trace with the n-th stored scan and stops once the scan array runs out.
        /// Apex label, background, smoothing and marker-scaling settings are copied onto each
        /// spectrum trace before that check. A null scan leaves its trace with those settings only.
        /// </summary>
        private void SetScanAttributes(Style localStyle)
        {
            if (_graphicScans == null)
            {
                return;
            }

            int traceIndex = 0;
            int scanNumber = 0;

            foreach (TraceBase tb in TraceList)
            {
                var trace = tb as SpectrumTrace;
                if (trace != null)
                {
                    trace.ApexLabelColor = ApexLabelColor;
                    trace.ApexLabelLineColor = ApexLabelLineColor;
                    trace.BackgroundColor = PlotBackgroundColor;
                    trace.ApexLabelLineThickness = ApexLabelLineThickness;
                    trace.ApexLabelSmoothJoiningLine = ApexLabelSmoothJoiningLine;
                    trace.SmoothConnectedLines = SmoothConnectedLines;
                    trace.IncludeMarkersInScaling = IncludeMarkersInScaling;
                    if (scanNumber >= _graphicScans.Length)
                    {
                        return;
                    }

                    GraphicsScan scan = _graphicScans[scanNumber];
                    if (scan == null)
                    {
                        scanNumber++;
                        traceIndex++;
                        continue;
                    }

                    bool isProfile = !scan.IsCentroid; // set out of the if for debugging

                    double min4Determinations = GetMaxForTrace(scanNumber) * LabelThreshold / 100.0;
                    // Under AutoStyle without automatic shading, each scan chooses its own style:
                    // centroid data draw as sticks and everything else as profile. localStyle is
                    // reassigned per scan, so mixed data get mixed styles.
                    if (SpectrumStyleType == Style.AutoStyle && localStyle != Style.ShadeStyle)
                    {
                        localStyle = isProfile ? Style.ProfileStyle : Style.StickStyle;
                    }

                    SetTraceLabelling(trace, localStyle == Style.ProfileStyle, min4Determinations);

                    // Profile traces use the profile colour list. Sticks use the regular list plus
                    // the saturated, reference and exception colours. Shade traces use the six
                    // gradient colours, and only shading sets OffsetYAxis, which Draw restores
                    // afterwards.
                    switch (localStyle)
                    {
                        case Style.ProfileStyle:
                            trace.Thickness = GetTraceThickness(traceIndex);
                            trace.TraceDashStyle = GetTraceDashStyle(traceIndex);
                            trace.SpectrumStyle = SpectrumTrace.Style.Profile;
                            trace.TraceColor = GetProfileColor(traceIndex);
                            trace.SetProfileColor(trace.TraceColor);
                            break;
                        case Style.StickStyle:
                            trace.Thickness = GetTraceThickness(traceIndex);
                            trace.TraceDashStyle = GetTraceDashStyle(traceIndex);
                            trace.SpectrumStyle = SpectrumTrace.Style.Stick;
                            trace.TraceColor = GetRegularColor(traceIndex);
                            trace.SetStickColors(trace.TraceColor, SaturatedColor, ReferenceColor, ExceptionColor);
                            break;
                        case Style.ShadeStyle:
                            trace.TraceColor = GetRegularColor(traceIndex);
                            OffsetYAxis = true;
                            trace.SpectrumStyle = SpectrumTrace.Style.Shade;
                            trace.SetShadeColors(ColorAtZeroPercent, ColorAt20Percent, ColorAt40Percent, ColorAt60Percent, ColorAt80Percent, ColorAt100Percent, false, false, 1.0);
                            break;
                    }

                    trace.SetMassLabelOffset(MassOffset);
                    trace.SetExtraLabelling(LabelExtraPosition, ExtraMassLabelValue);
                }

                scanNumber++;
                traceIndex++;
            }
        }

        /// <summary>
        /// Profile traces are labelled only when ApplyLabelsToProfile is set. Otherwise mass,
        /// extra-mass, marker and base-peak labels are off, while offset, rotation, box and
        /// threshold still pass through. The offset is 0 unless LabelOffset is set.
        /// </summary>
        private void SetTraceLabelling(SpectrumTrace spectrumTrace, bool isProfile, double minimumLabel)
        {
            if (ApplyLabelsToProfile || (!isProfile))
            {
                spectrumTrace.SetLabelling(
                        LabelMass, LabelDecimals, IsExtraMassLabeled, LabelMarkers, LabelBasePeak,
                        LabelOffset ? GraphLabelOffsetAmount : 0.0, Rotate, Boxed, minimumLabel);
            }
            else
            {
                spectrumTrace.SetLabelling(false, LabelDecimals, false, false, false,
                    LabelOffset ? GraphLabelOffsetAmount : 0.0, Rotate, Boxed, minimumLabel);
            }
        }

        /// <summary>
        /// Works out the label height and width in characters for the gap above the peaks. Without
        /// a label builder, mass labels count as one line of LabelDecimals + 6 characters, so one
        /// decimal gives 7. A builder that reports zero height gets that width added to its own. An
        /// extra mass label adds one line, and shading drops the default shift of 2.
        /// </summary>
        private void CalculateLabellingGaps(Style style, Graphics graphics)
        {
            int labelHeight = 0;
            int labelWidth = 0;
            bool labelAbove = false;
            bool subscriptSuperscript = false;

            if (GraphPeakLabelBuilderInterface != null)
            {
                Size s = new Size();
                s = GraphPeakLabelBuilderInterface.GetLabelSizeInChars(s);
                labelHeight = s.Height;
                labelWidth = s.Width;
                labelAbove = GraphPeakLabelBuilderInterface.LabelAboveGraph();
                subscriptSuperscript = GraphPeakLabelBuilderInterface.ContainsSubscript();
            }

            if (LabelMass)
            {
                if (labelHeight == 0)
                {
                    labelHeight = 1;
                    labelWidth += LabelDecimals + 6;
                }
            }

            if (IsExtraMassLabeled)
            {
                labelHeight++;
            }

            double defaultShift = style == Style.ShadeStyle ? 0 : 2.0;
            CalculateLabelGaps(
                graphics, labelHeight, labelWidth, labelAbove, defaultShift, Boxed, Rotate, subscriptSuperscript);
        }

        /// <summary>
        /// Returns null for a missing TraceList, an index at or past the end, or an entry that is
        /// not a spectrum trace.
        /// </summary>
        private SpectrumTrace GetTrace(int trace)
        {
            if (TraceList != null)
            {
                if (trace >= TraceList.Count)
                {
                    return null;
                }

                return TraceList[trace] as SpectrumTrace;
            }

            return null;
        }

        /// <summary>
        /// Copies this plot's settings, colours and scan references into an existing plot, the
        /// reverse direction of the copy constructor.
        /// </summary>
        public void CopyTo(SpectrumPlot spectrum)
        {
            spectrum.CopyFrom(this);
        }
    }
}
