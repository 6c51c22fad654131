/*
 * Builds chromatogram plots on a ChromatogramGraph from signals, trace data or jagged arrays. Each
 * chromatogram becomes an array of points added as a numbered trace, with per-trace peak labels
 * and envelope markers for fitted peaks. The public Create... methods either forward to another
 * overload or clear the plot through InitializeChromatogram. They then handle one trace at a time:
 * refill the shared Peaks collection, add envelopes to the _envelope list the plot holds, add the
 * trace and build its labels through Labeller, and finally build the heading and call
 * DataUpdateComplete. AddCountedTrace tracks the trace with the highest intensity, which
 * DataUpdateComplete selects. The retention time marker is not built with the data but rebuilt on
 * every draw from the current time and selected trace.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;
using BrimerelFisher.CommonCore.PeakDetect;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;
using BrimerelFisher.CommonCore.PlotCore.Models;
using BrimerelFisher.CommonCore.PlotCore.Properties;
using IChromatogramSignalAccess = BrimerelFisher.CommonCore.Data.Interfaces.IChromatogramSignalAccess;
using IRangeAccess = BrimerelFisher.CommonCore.Data.Interfaces.IRangeAccess;

namespace BrimerelFisher.CommonCore.PlotCore.Plotters
{
    /// <summary>
    /// Besides plotting, the class is the ICompositeLabelsAndMarkers host handed to
    /// Labeller.SetPeakLabelsAndMarkers, so the labeller reaches the plot, trace selection and
    /// annotation list through the members at the end of the class.
    /// </summary>
    public class ChromatogramPlotter : PlotterBase<ChromatogramGraph>, ICompositeLabelsAndMarkers
    {
        /// <summary>
        /// Group name of the retention time marker; AddRetentionTimeMarker removes markers under
        /// this name before adding a new one, so redraws replace the marker rather than stacking
        /// copies.
        /// </summary>
        protected const string RetentionTimeMarkerName = "RetentionTimeMarker";

        /// <summary>
        /// Envelope markers for fitted peaks. The same list instance is assigned to
        /// Plot.PPDEnvelopeMarkerList, so clearing or adding here changes what the plot draws
        /// without reassigning the property.
        /// </summary>
        private readonly GraphicMarkerList _envelope = new GraphicMarkerList();

        /// <summary>
        /// Backing list for detected peak annotations; DetectedPeakAnnotation exposes only the
        /// first entry, while SetAnnotation and AddDetectedPeakAnnotation append further entries.
        /// </summary>
        private readonly List<TextLabel> _detectedPeakAnnotation = new List<TextLabel>();

        /// <summary>
        /// Running maximum of per-trace intensities. It starts far below any ordinary intensity so
        /// the first trace added takes it, and RemoveAllTraces puts it back to this value.
        /// </summary>
        private double _maxIntensity = -1e+50;
        /// <summary>
        /// Range reported by ChroFullRange; only the single-signal
        /// CreateChromatogramFromSignalAndPeaks overload replaces this initial 1 to 2 range with
        /// the caller's full time range.
        /// </summary>
        private IRangeAccess _chroFullRange = new DoubleRange(1, 2);
        /// <summary>
        /// Negative start value keeps the retention time marker hidden until a time of zero or more
        /// is set through RetentionTimeMarkerRetentionTime.
        /// </summary>
        private double _retentionTimeMarkerRetentionTime = -1000;
        /// <summary>
        /// Trace number recorded by AddCountedTrace for the largest maximum intensity seen; on
        /// equal maxima the earlier trace is kept.
        /// </summary>
        private int _traceIdForMaxIntensity;
        /// <summary>
        /// Trace the retention time marker is drawn on. DataUpdateComplete sets it to the
        /// maximum-intensity trace and UpdateSelectedTrace changes it afterwards.
        /// </summary>
        private int _selectedTrace;

        /// <summary>
        ///     Gets or sets a value indicating whether [multi trace style].
        /// </summary>
        /// <value><c>true</c> if [multi trace style]; otherwise, <c>false</c>.</value>
        public bool MultiTraceStyle { get; set; }

        /// <summary>
        /// A class for naming newly selected peaks
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Labeling for detected peaks")]
        public ChromatogramPeakLabelBuilder Labeller { get; set; }

        /// <summary>
        /// KeyString for retrieval from dictionary of NameFormatter
        /// </summary>
        public IFormatProvider FormatProvider
        {
            get => Plot.FormatProvider;
            // Setting the provider also pushes it to Labeller, so peak labels and plot text format
            // numbers the same way; a null Labeller is skipped.
            set
            {
                Plot.FormatProvider = value;
                if (Labeller != null)
                {
                    Labeller.FormatProvider = value;
                }
            }
        }

        public ChromatogramPlotter(IRenderImage imagePlugin = null)
        {
            // The labeller takes the provider the plot already has, read through the
            // FormatProvider getter; later changes reach it through the setter.
            Labeller = new ChromatogramPeakLabelBuilder {FormatProvider = FormatProvider};
            ImageRender = imagePlugin;
            RetentionTimeMarkerColor = PlotColor.Red;
            RetentionTimeMarkerThickness = 1;
            Plot.SetAxesLabels("RT(min)", "Intensity", "Relative Intensity", "Abundance", "Relative Abundance");
            ScaleAllSame = false;
        }

        /// <summary>
        /// Resets everything the Create methods rebuild: markers, envelopes, annotations, cursor
        /// translator, traces with their maximum-intensity tracking, and zoom. Each Create method
        /// that builds a new plot calls this first so nothing from the previous chromatogram
        /// remains.
        /// </summary>
        public void InitializeChromatogram()
        {
            Plot.ClearMarkers();
            ClearEnvelopes();
            ClearDetectedPeakAnnotation();
            CursorTranslator.Clear();
            RemoveAllTraces();
            ResetZoom();
        }

        public void ClearEnvelopes()
        {
            _envelope.Clear();
        }

        /// <summary>
        /// Runs after every batch of traces is added, including the AddChromatogramTraces helpers
        /// and a private add that added nothing.
        /// </summary>
        private void DataUpdateComplete()
        {
            // The marker target follows the maximum-intensity trace even with a single trace,
            // where no explicit SelectTrace call is made.
            _selectedTrace = _traceIdForMaxIntensity;

            if (Plot.TraceList.Count > 1)
            {
                Plot.SelectTrace(_selectedTrace);
            }

            // Font settings are reapplied after each data update so newly added traces use the
            // current font family and size limits.
            Plot.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
        }

        /// <summary>
        ///     Gets or sets a value indicating whether [display retention time marker].
        /// </summary>
        /// <value><c>true</c> if [display retention time marker]; otherwise, <c>false</c>.</value>
        public bool DisplayRetentionTimeMarker { get; set; }

        /// <summary>
        ///     Gets or sets the retention time marker retention time.  Once this is changed, the <see cref="DisplayRetentionTimeMarker" /> is forced
        ///     On or Off, dependent on time value.
        /// </summary>
        /// <value>The retention time marker retention time.</value>
        public double RetentionTimeMarkerRetentionTime
        {
            get => _retentionTimeMarkerRetentionTime;
            set
            {
                // Only a changed value touches the display flag, so setting the same time again
                // leaves a manual DisplayRetentionTimeMarker choice in place. Example: setting 2.5
                // turns the marker on; setting -1 afterwards turns it off.
                if (value != _retentionTimeMarkerRetentionTime)
                {
                    _retentionTimeMarkerRetentionTime = value;
                    DisplayRetentionTimeMarker = value >= 0;
                }
            }
        }

        [Category("Graph-Properties")]
        [Description("Number of Decimal places for base peak.")]
        [DefaultValue(2)]
        public int BasePeakDecimals
        {
            get => Plot.BasePeakDecimals;
            set => Plot.BasePeakDecimals = value;
        }

        /// <summary>
        ///     Define the RT range of the current chromatogram(s)
        /// </summary>
        /// <value>The retention time range.</value>
        public DoubleRange RetentionTimeRange
        {
            get => Plot.Range;
            set => Plot.Range = value;
        }

        /// <summary>
        ///     An intensity range which if greater than maximum intensity will clip the Y axis in
        /// </summary>
        /// <value>The intensity range.</value>
        public DoubleRange IntensityRange
        {
            // The getter reports the plot's current Y axis limits rather than a stored value; the
            // setter hands the range to the plot together with the current NormalMode.
            get => new DoubleRange(Plot.YAxisMinimum, Plot.YAxisMaximum);
            set => Plot.SetIntensityRange(value, NormalMode);
        }

        /// <summary>
        ///     Gets or sets a value indicating whether [hide automatic labels when peaks are detected].
        /// </summary>
        /// <value><c>true</c> if [hide automatic labels when peaks are detected]; otherwise, <c>false</c>.</value>
        public bool HideAutoLabelsWhenPeaksAreDetected { get; set; }

        /// <summary>
        ///     Gets or sets the detected peak annotation.
        /// </summary>
        /// <value>The detected peak annotation.</value>
        [Browsable(false)]
        public TextLabel DetectedPeakAnnotation
        {
            get
            {
                // Reading the property on an empty list adds a blank TextLabel, so the getter
                // never returns null but does change the list.
                if (_detectedPeakAnnotation.Count == 0)
                {
                    _detectedPeakAnnotation.Add(new TextLabel());
                }

                return _detectedPeakAnnotation[0];
            }

            set
            {
                // A null assignment is ignored; any other value replaces every stored annotation
                // with this single label.
                if (value != null)
                {
                    _detectedPeakAnnotation.Clear();
                    _detectedPeakAnnotation.Add(value);
                }
            }
        }

        /// <summary>
        ///     Creates the trace array.
        /// </summary>
        /// <param name="traceSignal">The trace signal.</param>
        /// <returns>PeaksTraceData.</returns>
        private static IPeaksTraceData CreateTraceArray(IChromatogramSignalAccess traceSignal)
        {
            // Picks the trace wrapper from the optional arrays present. With scans and base peak
            // masses it uses four arrays, with scans only three, and without scans two. Base peak
            // masses are ignored when scans are missing. The type patterns also fail on null.
            IList<double> intensities = traceSignal.Intensities;
            IList<double> rTs = traceSignal.Times;

            if (traceSignal.Scans is IList<int> scans)
            {
                if (traceSignal.BasePeakMasses is IList<double> basePeakMasses)
                {
                    return new TraceWithFourArrays(intensities, rTs, scans, basePeakMasses);
                }
                return new TraceWithThreeArrays(intensities, rTs, scans);
            }

            return new TraceWithTwoArrays(intensities, rTs);
        }

        /// <summary>
        ///     Clears the detected peak annotation.
        /// </summary>
        public void ClearDetectedPeakAnnotation()
        {
            _detectedPeakAnnotation.Clear();
        }

        /// <summary>
        ///     Adds the detected peak annotation.
        /// </summary>
        /// <param name="annotation">The annotation to add.</param>
        public void AddDetectedPeakAnnotation(TextLabel annotation)
        {
            _detectedPeakAnnotation.Add(annotation);
        }

        /// <summary>
        ///     Gets or sets the heading file name.
        /// </summary>
        /// <value>The heading file name.</value>
        [Browsable(false)]
        public string HeadingFileName { get; set; }

        /// <summary>
        ///     Gets or sets the heading peak name.
        /// </summary>
        /// <value>The heading peak name.</value>
        [Browsable(false)]
        public string HeadingPeakName { get; set; }

        /// <summary>
        ///     Gets or sets the heading filter text.
        /// </summary>
        /// <value>The heading filter text.</value>
        [Browsable(false)]
        public string HeadingFilterText { get; set; }

        /// <summary>
        ///     Contains the min max over all chros in plotter
        /// </summary>
        /// <value>The chro full range.</value>
        [Browsable(false)]
        public DoubleRange ChroFullRange => new DoubleRange(_chroFullRange);

        /// <summary>
        /// Read only by CreateHeading in single-trace style; in multi-trace style the heading shows
        /// just the file name and this flag has no effect.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Color used for scan filter in the plot heading")]
        public bool ScaleFactorRight { get; set; }

        /// <summary>
        /// Color and thickness are read each time AddRetentionTimeMarker rebuilds the marker, so
        /// changes take effect at the next draw.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Color of selected retention time marker")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public PlotColor RetentionTimeMarkerColor { get; set; }

        [Category("Graph-Properties")]
        [Description("Thickness of selected retention time marker")]
        public int RetentionTimeMarkerThickness { get; set; }

        [Category("Graph-Properties")]
        [Description("Handling of auto scale Y axis, with no data range")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public EmptyScaleMode EmptyScaleHandling
        {
            get => Plot.EmptyScaleHandling;
            set => Plot.EmptyScaleHandling = value;
        }

        [Category("Graph-Properties")]
        [Description("Percent of highlighting of selected trace. Zero disables highlights")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int SelectedTracePercentHighlight
        {
            get => Plot.SelectedTraceHighlightShade;
            set => Plot.SelectedTraceHighlightShade = value;
        }

        [Category("Graph-Properties")]
        [Description("Chro Line drawing style")]
        [DefaultValue(XYGraphBase.Style.PointToPoint)]
        public XYGraphBase.Style ChromatogramPlotStyle
        {
            get => Plot.XYPlotStyle;
            set => Plot.XYPlotStyle = value;
        }

        [Category("Graph-Properties")]
        [Description("Label plot with RT")]
        [DefaultValue(true)]
        public bool LabelRetentionTime
        {
            get => Plot.LabelTime;
            set => Plot.LabelTime = value;
        }

        [Category("Graph-Properties")]
        [Description("Label plot with Scan Number")]
        [DefaultValue(false)]
        public bool LabelScanNumber
        {
            get => Plot.LabelScan;
            set => Plot.LabelScan = value;
        }

        [Category("Graph-Properties")]
        [Description("Label plot with Base Peak Mass")]
        [DefaultValue(false)]
        public bool LabelBasePeak
        {
            get => Plot.LabelBasePeak;
            set => Plot.LabelBasePeak = value;
        }

        [Category("Graph-Properties")]
        [Description("LabelRetentionTime(RT) format")]
        [DefaultValue(TimeFormat.DecimalMinutes)]
        public TimeFormat RetentionTimeFormat
        {
            get => Plot.RetentionTimeFormat;
            set => Plot.RetentionTimeFormat = value;
        }

        public void CreateChromatogramFromSignalAndPeak(IChromatogramSignalAccess signal,
            DoubleRange fullTimeRange,
            IPeakAccess peak,
            string fileNameWithPath, string name, string filterText)
        {
            // Wraps the one peak in a single-element array and fixes oversampling at 10, so the
            // call lands on the single-signal overload taking IEnumerable<IPeakAccess>.
            CreateChromatogramFromSignalAndPeaks(signal, fullTimeRange,
                new[] {peak},
                fileNameWithPath, name, filterText, 10);
        }

        public void CreateChromatogramFromSignalAndPeaks(IList<IChromatogramSignalAccess> signal, IRangeAccess fullTimeRange,
            ItemCollection<Peak>[] peaks,
            string fileNameWithPath,
            string[] titlesAboveTrace, string[] tittlesToRight, bool showTitlesAbove, int overSample = 10)
        {
            // Clearing happens before the argument check, so invalid input leaves an empty plot.
            InitializeChromatogram();
            MultiTraceStyle = true;
            // Signals and peak arrays must pair one-to-one; when either is null or the counts
            // differ, no trace is added and the heading and selection are not rebuilt.
            if (signal != null && peaks != null && signal.Count == peaks.Length)
            {
                var traceCounter = 0;
                var numChros = signal.Count;
                // The right-hand titles are passed first and the titles above each trace second,
                // matching AddChroTraces' titles and compounds parameters.
                AddChroTraces(tittlesToRight, titlesAboveTrace, signal, numChros, peaks, ref traceCounter, showTitlesAbove,
                    overSample);
                HeadingFileName = fileNameWithPath;
                ConstructHeading();
                DataUpdateComplete();
            }
        }

        /// <summary>
        /// Creates the chromatogram from trace data.
        /// </summary>
        /// <param name="traces">The traces.</param>
        /// <param name="fullTimeRange">The full time range.</param>
        /// <param name="fileNameWithPath">Full name of the file.</param>
        /// <param name="showTitlesAbove">if set to <c>true</c> [show titles above].</param>
        /// <param name="showRightTitles">if set to <c>true</c> [show right titles].</param>
        /// <param name="showScalingRight">if set to <c>true</c> [show scaling right].</param>
        /// <param name="defaultSpaceRight">The spacing of the right titles.</param>
        /// <param name="multiTraceStyle">if set to <c>true</c> [multi trace style].</param>
        /// <param name="overSample">The over sampling number</param>
        public void CreateChromatogramFromTraceData(IList<IChromatogramTraceData> traces,
            DoubleRange fullTimeRange,
            string fileNameWithPath,
            bool showTitlesAbove, bool showRightTitles, bool showScalingRight, int defaultSpaceRight,
            bool multiTraceStyle = true,
            int overSample = 10)
        {
            // Every call starts from an empty plot; trace numbers run from zero in list order.
            InitializeChromatogram();
            MultiTraceStyle = multiTraceStyle;
            var traceCounter = 0;
            var numChros = traces.Count;
            Plot.TitleAtRight = showRightTitles;
            Plot.ShowScalingRight = showScalingRight;
            // The non-short-circuit | on two plain bools gives the same result as ||. The right
            // spacing is set to the same -9.0 that AddChroTraces uses whenever right titles or
            // right scaling are shown, otherwise to the caller's value.
            if (showRightTitles | showScalingRight)
            {
                Plot.SpaceAtRight = -9.0;
            }
            else
            {
                Plot.SpaceAtRight = defaultSpaceRight;
            }

            Plot.SetRightTitleSplit(Resources.FilterSplit, 4);
            // One title line above each trace is reserved only when titles above are shown.
            Plot.TraceTopTitleLines = showTitlesAbove ? 1 : 0;
            Plot.CenterTraceTopTitle = false;

            // The envelope list is attached before the loop so envelopes created while peaks are
            // appended belong to the plot immediately.
            Plot.PPDEnvelopeMarkerList = _envelope;
            Plot.ClearAnnotation();

            // One label option set per trace is gathered here and published to the plot only after
            // the loop.
            var options = new ChromatogramTraceLabelOptions[numChros];
            for (var chro = 0; chro < numChros; chro++)
            {
                var textLabel = new TextLabel();
                var trace = traces[chro];
                options[chro] = trace.LabelOptions;
                var points = trace.Points;

                var traceDescription = CreateTraceArray(points);

                var rightPadding = trace.TitleToRight ?? "        "; // 8 spaces minimum
                var topText = trace.TitleAboveTrace ?? string.Empty;

                // Peaks is cleared per trace so the envelope code and the labeller see only this
                // trace's peaks; chro is also the trace index the envelopes are drawn on.
                Peaks.Clear();
                var detectedPeaks = trace.Peaks;
                var hasPeaks = AppendTracePeakCollection(overSample, detectedPeaks, points, chro);
                // Labels for this trace are built and added as an annotation.
                Labeller.SetPeakLabelsAndMarkers(this, textLabel, chro, Peaks, trace.LabelOptions.BasePeakDecimals);
                Plot.AddAnnotation(textLabel);

                // traceCounter equals chro in this loop because it starts at zero and rises once
                // per iteration.
                var traceX = Plot.AddChromatogramTrace(traceDescription, traceCounter, false, rightPadding,
                    showTitlesAbove ? topText : string.Empty);
                // & binds tighter than &&, so this reads: the trace exists and both flags are set.
                // Apex labels are suppressed only for traces that had at least one peak.
                if (traceX != null && HideAutoLabelsWhenPeaksAreDetected & hasPeaks)
                {
                    traceX.InhibitApexLabels = true;
                }

                traceCounter++;
            }

            // The options array is wrapped in a read-only collection so the plot receives one
            // entry per trace in trace order.
            Plot.LabelOptionsPerTrace = new ReadOnlyCollection<ChromatogramTraceLabelOptions>(options);
            HeadingFileName = fileNameWithPath;
            ConstructHeading();
            DataUpdateComplete();
        }

        /// <summary>
        ///     Next synthesizes peaks into lumped chromatograms
        /// </summary>
        /// <param name="signal">The signal.</param>
        /// <param name="fullTimeRange">The full time range.</param>
        /// <param name="peaks">The peaks.</param>
        /// <param name="fileNameWithPath">Full name of the file.</param>
        /// <param name="titlesAboveTrace">The titles above trace.</param>
        /// <param name="tittlesToRight">The tittles to right.</param>
        /// <param name="showTitlesAbove">if set to <c>true</c> show titles above plot.</param>
        /// <param name="overSample">The overSample.</param>
        public void CreateChromatogramFromSignalAndPeaks(IList<IChromatogramSignalAccess> signal,
            IRangeAccess fullTimeRange,
            IEnumerable<IPeakAccess>[] peaks,
            string fileNameWithPath,
            string[] titlesAboveTrace, string[] tittlesToRight,
            bool showTitlesAbove, int overSample = 10)
        {
            InitializeChromatogram();
            MultiTraceStyle = true;
            // Same pairing rule as the ItemCollection overload: null input or unequal counts add
            // nothing after the plot has been cleared.
            if (signal != null && peaks != null && signal.Count == peaks.Length)
            {
                var traceCounter = 0;
                var numChros = signal.Count;
                AddChroTraces(tittlesToRight, titlesAboveTrace, signal, numChros, peaks, ref traceCounter, showTitlesAbove,
                    overSample);
                HeadingFileName = fileNameWithPath;
                ConstructHeading();
                DataUpdateComplete();
            }
        }

        /// <summary>
        ///     This overload expects a collection of peaks (as binding demands ItemCollection..)
        /// </summary>
        /// <param name="signal">The signal.</param>
        /// <param name="fullTimeRange">The full time range.</param>
        /// <param name="peaks">The peaks.</param>
        /// <param name="fileNameWithPath">Full name of the file.</param>
        /// <param name="name">The name.</param>
        /// <param name="filterText">The filterText.</param>
        public void CreateChromatogramFromSignalAndPeaks(IChromatogramSignalAccess signal,
            IRangeAccess fullTimeRange,
            IEnumerable<Peak> peaks, string fileNameWithPath, string name, string filterText)
        {
            // Copying into a Collection<IPeakAccess> makes the call resolve to the
            // IEnumerable<IPeakAccess> overload; null peaks give an empty collection, so the trace
            // is drawn without peak labels.
            var peakCollection = new Collection<IPeakAccess>();
            if (peaks != null)
            {
                foreach (var peak in peaks)
                {
                    peakCollection.Add(peak);
                }
            }


            CreateChromatogramFromSignalAndPeaks(signal, fullTimeRange,
                peakCollection,
                fileNameWithPath, name, filterText, 10);
        }

        public void CreateChromatogramFromSignalAndPeaks(IChromatogramSignalAccess signal, IRangeAccess fullTimeRange,
            IEnumerable<IPeakAccess> peaks,
            string fileNameWithPath, string name, string filterText, int overSample = 10)
        {
            // Single-trace layout: no right titles, no right scaling, a fixed 4.5 right spacing
            // and no title lines above the trace.
            MultiTraceStyle = false;
            InitializeChromatogram();
            Plot.TitleAtRight = false;
            Plot.ShowScalingRight = false;
            Plot.SpaceAtRight = 4.5;
            Plot.TraceTopTitleLines = 0;

            // A null signal returns with the plot cleared; the heading and selection are not
            // rebuilt.
            if (signal == null)
            {
                return;
            }

            var traceCounter = 0;
            // The caller's range is stored and the plot's X range is set from a new DoubleRange
            // built from it.
            _chroFullRange = fullTimeRange;
            Plot.Range = ChroFullRange;
            Peaks.Clear();
            // Peaks and their envelopes are collected before the trace is added, all on trace
            // index 0.
            var hasPeaks = AppendTracePeakCollection(overSample, peaks, signal, 0);
            var labels = new TextLabel();

            Plot.PPDEnvelopeMarkerList = _envelope;
            ChromatogramTrace traceX;
            // The AddChromatogramTrace call is chosen by which optional arrays exist; base peak
            // masses are used only when scans are present too.
            if (signal.Scans == null)
            {
                traceX = AddChromatogramTrace(ref traceCounter, signal.Times, signal.Intensities);
            }
            else if (signal.BasePeakMasses == null)
            {
                traceX = AddChromatogramTrace(ref traceCounter, signal.Times, signal.Intensities, signal.Scans);
            }
            else
            {
                traceX = AddChromatogramTrace(ref traceCounter, signal.Times, signal.Intensities, signal.Scans,
                    signal.BasePeakMasses);
            }

            // Same test as in the multi-trace paths: apex labels are hidden only when the option
            // is on and the signal had peaks.
            if (traceX != null && HideAutoLabelsWhenPeaksAreDetected & hasPeaks)
            {
                traceX.InhibitApexLabels = true;
            }

            // Labels use Labeller.MassPrecision for decimals rather than the per-trace options
            // used by CreateChromatogramFromTraceData.
            Labeller.SetPeakLabelsAndMarkers(this, labels, 0, Peaks, Labeller.MassPrecision);
            // Annotations are cleared right before this trace's labels are added, so only one
            // label set remains.
            Plot.ClearAnnotation();
            Plot.AddAnnotation(labels);
            HeadingFileName = fileNameWithPath;
            HeadingPeakName = name;
            HeadingFilterText = filterText;
            ConstructHeading();
            DataUpdateComplete();
        }

        /// <summary>
        /// Adds the chromatogram trace and returns the trace.  
        /// </summary>
        /// <param name="traceCounter">The trace ID.</param>
        /// <param name="chromatogramTimes">The chromatogram times.</param>
        /// <param name="chromatogramIntensities">The chromatogram intensities.</param>
        /// <param name="scans">The scans.</param>
        /// <param name="basePeakMasses">The base peak masses.</param>
        /// <returns></returns>
        public int AddChromatogramTrace(int traceCounter, IList<double> chromatogramTimes, IList<double> chromatogramIntensities, IList<int> scans = null, IList<double> basePeakMasses = null)
        {
            // Returns the counter after the add, which is the next free trace number: passing 3
            // returns 4 when a trace was added and 3 when times or intensities were null.
            AddChromatogramTrace(ref traceCounter, chromatogramTimes, chromatogramIntensities, scans, basePeakMasses);
            return traceCounter;
        }

        private ChromatogramTrace AddChromatogramTrace(ref int traceCounter, IList<double> chromatogramTimes, IList<double> chromatogramIntensities, IList<int> scans = null, IList<double> basePeakMasses = null)
        {
            ChromatogramTrace traceX = null;
            // With either list null no trace is built, though DataUpdateComplete below still runs.
            if (chromatogramIntensities != null && chromatogramTimes != null)
            {
                // The point count comes from the times list; intensities are read at the same
                // indices.
                var numberPoints = chromatogramTimes.Count;
                var tracePoints = new PeaksPoint[numberPoints];

                // In the sequential path scans and base peak masses are copied only when their
                // counts equal the times count.
                var useScans = scans != null && scans.Count == numberPoints;
                var useBasePeak = basePeakMasses != null && basePeakMasses.Count == numberPoints;

                // Traces under 2000 points are filled on the calling thread.
                if (numberPoints < 2000)
                {
                    for (var point = 0; point < numberPoints; point++)
                    {
                        tracePoints[point].Intensity = chromatogramIntensities[point];
                        tracePoints[point].Position = chromatogramTimes[point];
                        if (useScans)
                        {
                            tracePoints[point].ScanPosition = scans[point];
                        }

                        if (useBasePeak)
                        {
                            tracePoints[point].BasePeakMass = basePeakMasses[point];
                        }
                    }
                }
                else
                {
                    // For larger trace points prevent serial on a single thread.
                    var desiredBatches = numberPoints / 1000;
                    // Example: 2500 points give 2 desired batches and a batch size of 1251, so the
                    // slices are 0 to 1250 and 1251 to 2499; 5000 points give a size of 1001 and
                    // five slices.
                    var batchSize = numberPoints / desiredBatches + 1;
                    var batchList = new List<BatchSummer>();
                    var i = 0;
                    while (i < numberPoints)
                    {
                        // The batch end index is inclusive and is clamped to the last point so the
                        // final slice may be shorter.
                        var batchEnd = i + batchSize - 1;
                        if (batchEnd > (numberPoints - 1))
                            batchEnd = numberPoints - 1;
                        var newBatch = new BatchSummer(tracePoints, i, batchEnd, chromatogramIntensities,
                            chromatogramTimes, scans, basePeakMasses);
                        batchList.Add(newBatch);
                        i = batchEnd + 1;
                    }

                    // Each BatchSummer writes its own inclusive slice of the shared tracePoints
                    // array, and the slices built above do not overlap.
                    var parallelSmallTasks = new ParallelSmallTasks();
                    parallelSmallTasks.RunInParallel(batchList.ToArray());
                }

                // An empty intensity list yields a maximum of 0, which still competes in
                // AddCountedTrace's maximum tracking.
                var maxIntensity = 0.0;
                if (chromatogramIntensities.Count > 0)
                {
                    maxIntensity = chromatogramIntensities.Max();
                }

                traceX = AddCountedTrace(ref traceCounter, maxIntensity, tracePoints);
            }

            DataUpdateComplete();

            return traceX;
        }

        /// <summary>
        /// Work item that fills one inclusive slice of a shared PeaksPoint array from the source
        /// lists when run by ParallelSmallTasks.
        /// </summary>
        private class BatchSummer : IExecute
        {
            private readonly PeaksPoint[] _tracePoints;
            private readonly int _start;
            /// <summary>
            /// Inclusive last index of the slice.
            /// </summary>
            private readonly int _batchEEnd;
            private readonly IList<double> _chromatogramIntensities;
            private readonly IList<double> _chromatogramTimes;
            private readonly IList<int> _scans;
            private readonly IList<double> _basePeakMasses;

            public void Execute()
            {
                ExecuteInternal(_start, _batchEEnd, _tracePoints, _chromatogramIntensities, _chromatogramTimes, _scans,
                    _basePeakMasses);
            }

            public BatchSummer(PeaksPoint[] tracePoints, int start, int batchEnd, IList<double> chromatogramIntensities,
                IList<double> chromatogramTimes,
                IList<int> scans, IList<double> basePeakMasses)
            {
                _tracePoints = tracePoints;
                _start = start;
                _batchEEnd = batchEnd;
                _chromatogramIntensities = chromatogramIntensities;
                _chromatogramTimes = chromatogramTimes;
                _scans = scans;
                _basePeakMasses = basePeakMasses;
            }

            private void ExecuteInternal(int start, int batchEEnd, PeaksPoint[] tracePoints,
                IList<double> chromatogramIntensities,
                IList<double> chromatogramTimes, IList<int> scans, IList<double> basePeakMasses)
            {
                // In this path the optional lists are checked only for null, not for length.
                var useScans = scans != null;
                var useBasePeak = basePeakMasses != null;

                // With both optional lists present each element is replaced by a new PeaksPoint;
                // otherwise fields are assigned in place and unset ones keep their default values.
                if (useBasePeak && useScans)
                {
                    for (var point = start; point <= batchEEnd; point++)
                    {
                        tracePoints[point] = new PeaksPoint
                        {
                            Intensity = chromatogramIntensities[point],
                            Position = chromatogramTimes[point],
                            ScanPosition = scans[point],
                            BasePeakMass = basePeakMasses[point]
                        };
                    }
                }
                else
                {
                    for (var point = start; point <= batchEEnd; point++)
                    {
                        tracePoints[point].Intensity = chromatogramIntensities[point];
                        tracePoints[point].Position = chromatogramTimes[point];
                        if (useScans)
                        {
                            tracePoints[point].ScanPosition = scans[point];
                        }

                        if (useBasePeak)
                        {
                            tracePoints[point].BasePeakMass = basePeakMasses[point];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one trace per chromatogram from parallel jagged arrays indexed by chromatogram then
        /// point. Times, intensities and scans must all be non-null or nothing is added;
        /// DataUpdateComplete runs either way.
        /// </summary>
        public void AddChromatogramTraces(double[][] chromatogramTimes,
            double[][] chromatogramIntensities,
            int[][] scans,
            int numberChromatograms, ref int traceCounter)
        {
            if (chromatogramIntensities != null && chromatogramTimes != null && scans != null)
            {
                for (var chro = 0; chro < numberChromatograms; chro++)
                {
                    var intensities = chromatogramIntensities[chro];
                    var times = chromatogramTimes[chro];
                    var tscans = scans[chro];

                    // Each chromatogram's point count comes from its times array; intensities and
                    // scans are read at the same indices.
                    var numberPoints = times.Length;
                    var tracePoints = new PeaksPoint[numberPoints];

                    for (var point = 0; point < numberPoints; point++)
                    {
                        tracePoints[point].Intensity = intensities[point];
                        tracePoints[point].Position = times[point];
                        tracePoints[point].ScanPosition = tscans[point];
                    }

                    // An empty intensity array counts as a maximum of 0.
                    var maxIntensity = 0.0;
                    if (intensities.Length > 0)
                    {
                        maxIntensity = intensities.Max();
                    }

                    // traceCounter is advanced by reference, so a caller can chain several calls
                    // and keep trace numbers unique.
                    AddCountedTrace(ref traceCounter, maxIntensity, tracePoints);
                }
            }

            DataUpdateComplete();
        }

        /// <summary>
        /// Same as the scans overload, with a base peak mass stored per point from the matching
        /// jagged array.
        /// </summary>
        public void AddChromatogramTraces(double[][] chromatogramTimes,
            double[][] chromatogramIntensities,
            int[][] scans,
            double[][] basePeakMasses,
            int numberChromatograms, ref int traceCounter)
        {
            if (chromatogramIntensities != null && chromatogramTimes != null && scans != null)
            {
                for (var chro = 0; chro < numberChromatograms; chro++)
                {
                    var intensities = chromatogramIntensities[chro];
                    var times = chromatogramTimes[chro];
                    var tscans = scans[chro];
                    var baseMass = basePeakMasses[chro];

                    var numberPoints = times.Length;
                    var tracePoints = new PeaksPoint[numberPoints];

                    for (var point = 0; point < numberPoints; point++)
                    {
                        tracePoints[point].Intensity = intensities[point];
                        tracePoints[point].Position = times[point];
                        tracePoints[point].ScanPosition = tscans[point];
                        tracePoints[point].BasePeakMass = baseMass[point];
                    }

                    var maxIntensity = 0.0;
                    if (intensities.Length > 0)
                    {
                        maxIntensity = intensities.Max();
                    }

                    AddCountedTrace(ref traceCounter, maxIntensity, tracePoints);
                }
            }

            DataUpdateComplete();
        }

        /// <summary>
        /// Overload without scan data; each point receives a generated scan number.
        /// </summary>
        public void AddChromatogramTraces(double[][] chromatogramTimes,
            double[][] chromatogramIntensities,
            int numberChromatograms, ref int traceCounter)
        {
            if (chromatogramIntensities != null && chromatogramTimes != null)
            {
                for (var chro = 0; chro < numberChromatograms; chro++)
                {
                    var intensities = chromatogramIntensities[chro];
                    var times = chromatogramTimes[chro];

                    var numberPoints = times.Length;
                    var tracePoints = new PeaksPoint[numberPoints];

                    for (var point = 0; point < numberPoints; point++)
                    {
                        tracePoints[point].Intensity = intensities[point];
                        tracePoints[point].Position = times[point];
                        // Scan numbers are synthesized as 1-based positions: a 3-point
                        // chromatogram gets scans 1, 2 and 3.
                        tracePoints[point].ScanPosition = point + 1;
                    }

                    AddCountedTrace(ref traceCounter, intensities.Length > 0 ? intensities.Max() : 0.0, tracePoints);
                }
            }

            DataUpdateComplete();
        }

        /// <summary>
        ///     Next synthesizes peaks into lumped chromatograms (old API for signal and chromatograms)
        /// </summary>
        /// <param name="signal">The signal.</param>
        /// <param name="fullTimeRange">The full time range.</param>
        /// <param name="peaks">The peaks.</param>
        /// <param name="fileNameWithPath">Full name of the file.</param>
        /// <param name="titlesAboveTrace">The titles above trace.</param>
        /// <param name="tittlesToRight">The tittles to right.</param>
        /// <param name="showTitlesAbove">if set to <c>true</c> [show titles above].</param>
        public void CreateChromatogramFromSignalAndPeaks(IChromatogramData signal,
            IRangeAccess fullTimeRange,
            ItemCollection<Peak>[] peaks,
            string fileNameWithPath, string[] titlesAboveTrace,
            string[] tittlesToRight, bool showTitlesAbove)
        {
            // Converts the IChromatogramData into a signal list and forwards to the ItemCollection
            // overload, which applies the default oversampling of 10.
            CreateChromatogramFromSignalAndPeaks(ChromatogramSignal.FromChromatogramData(signal), fullTimeRange,
                peaks, fileNameWithPath, titlesAboveTrace,
                tittlesToRight, showTitlesAbove);
        }

        /// <summary>
        ///     Next synthesizes peaks into lumped chromatograms
        /// </summary>
        /// <param name="signals">The signals.</param>
        /// <param name="fullTimeRange">The full time range.</param>
        /// <param name="peaks">The peaks.</param>
        /// <param name="fileNameWithPath">Full name of the file.</param>
        /// <param name="titlesAboveTrace">The titles above trace.</param>
        /// <param name="tittlesToRight">The tittles to right.</param>
        /// <param name="showTitlesAbove">if set to <c>true</c> [show titles above].</param>
        public void CreateChromatogramFromSignalAndPeaks(ChromatogramSignal[] signals,
            IRangeAccess fullTimeRange,
            ItemCollection<Peak>[] peaks,
            string fileNameWithPath, string[] titlesAboveTrace,
            string[] tittlesToRight, bool showTitlesAbove)
        {
            // Converts the signal array into a signal list and forwards to the ItemCollection
            // overload with oversampling 10.
            CreateChromatogramFromSignalAndPeaks(Signal.FromChromatogramSignals(signals), fullTimeRange, peaks,
                fileNameWithPath, titlesAboveTrace,
                tittlesToRight, showTitlesAbove, 10);
        }

        public void RemoveAllTraces()
        {
            Plot.ClearTraceList();
            // Resetting the running maximum lets the next set of traces choose its own
            // maximum-intensity trace.
            _maxIntensity = -1e+50;
        }

        /// <summary>
        ///     Ensures that anything which needs to be updated before draw can occur.  In particularly the
        ///     frames of envelopes and RT markers
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        protected override void PrepareForDraw(int width, int height)
        {
            // After the base preparation the marker is rebuilt for each draw, so it reflects the
            // current time, color, thickness and selected trace.
            base.PrepareForDraw(width, height);
            if (DisplayRetentionTimeMarker)
            {
                AddRetentionTimeMarker();
            }
        }

        /// <summary>
        ///     Called when [trace counter].
        /// </summary>
        /// <param name="titles">The titles.</param>
        /// <param name="compounds">The compounds.</param>
        /// <param name="signals">The signals.</param>
        /// <param name="numChros">The number chros.</param>
        /// <param name="peaks">The peaks.</param>
        /// <param name="traceCounter">The trace counter.</param>
        /// <param name="showTitlesAbove">if set to <c>true</c> [show titles above].</param>
        /// <param name="overSample">The over sampling number</param>
        private void AddChroTraces(string[] titles, string[] compounds, IList<IChromatogramSignalAccess> signals,
            int numChros, IEnumerable<IPeakAccess>[] peaks, ref int traceCounter, bool showTitlesAbove, int overSample)
        {
            // Argument checks: a null signal list throws ArgumentNullException, and a numChros
            // larger than the signal count or the peak array count throws ArgumentException.
            if (signals == null)
            {
                throw new ArgumentNullException(nameof(signals));
            }
            if (numChros > signals.Count)
            {
                throw new ArgumentException(
                    "Number of chromatograms to add (numChros) must be less than or equal to the count of signals (signals.Count)");
            }
            if (numChros > peaks.Length)
            {
                throw new ArgumentException(
                    "Number of chromatograms to add (numChros) must be less than or equal to the count of peak arrays (peaks.Length)");
            }

            // Markers, envelopes and annotations are cleared here, but the traces themselves are
            // not removed.
            Plot.ClearMarkers();
            _envelope.Clear();
            ClearDetectedPeakAnnotation();
            Plot.ClearAnnotation();

            // Multi-trace layout always shows right titles and right scaling with the -9.0 right
            // spacing and the filter split for right titles.
            Plot.TitleAtRight = true;
            Plot.ShowScalingRight = true;
            Plot.SpaceAtRight = -9.0;
            Plot.SetRightTitleSplit(Resources.FilterSplit, 4);
            Plot.TraceTopTitleLines = showTitlesAbove ? 1 : 0;
            Plot.CenterTraceTopTitle = false;

            Plot.PPDEnvelopeMarkerList = _envelope;
            for (var chro = 0; chro < numChros; chro++)
            {
                var labels = new TextLabel();
                var signal = signals[chro];
                var traceDescription = CreateTraceArray(signal);

                // A missing titles array, an index past its end or a null entry all fall back to
                // eight spaces.
                var rightPadding = titles == null || chro >= titles.Length
                    ? "        " // 8 spaces
                    : titles[chro] ?? "        ";

                Peaks.Clear();
                // The same chro index selects the signal, its peak set, its right title and its
                // compound title.
                var detectedPeaks = peaks[chro];
                var hasPeaks = AppendTracePeakCollection(overSample, detectedPeaks, signal, chro);

                // Without a matching compound entry the title above the trace is empty.
                var compound = string.Empty;
                if (compounds != null && compounds.Length > chro)
                {
                    compound = compounds[chro];
                }

                // Here the trace is added before its labels are built, using
                // Labeller.MassPrecision for decimals.
                var trace = Plot.AddChromatogramTrace(traceDescription, traceCounter, false, rightPadding,
                    showTitlesAbove ? compound : string.Empty);
                Labeller.SetPeakLabelsAndMarkers(this, labels, chro, Peaks, Labeller.MassPrecision);
                if (trace != null && HideAutoLabelsWhenPeaksAreDetected & hasPeaks)
                {
                    trace.InhibitApexLabels = true;
                }

                Plot.AddAnnotation(labels);
                traceCounter++;
            }
        }

        private bool AppendTracePeakCollection(int overSample,
            IEnumerable<IPeakAccess> peakCollection, IChromatogramSignalAccess traceSignal,
            int trace)
        {
            // peakIndex counts only peaks that get an envelope. Example: peaks A without a fit, B
            // and C with fits give envelope ids 0 for B and 1 for C, while all three are added to
            // Peaks.
            var peakIndex = 0;
            var leastOneDetected = false;
            if (peakCollection != null)
            {
                foreach (var peak in peakCollection)
                {
                    // Any peak, fitted or not, makes the method return true; an empty or null
                    // collection returns false.
                    leastOneDetected = true;
                    Peaks.Add(peak);
                    if (PeakHasEnvelope(peak))
                    {
                        CreatePeakEnvelopeShape(peak, traceSignal, peakIndex++, trace, overSample);
                    }
                }
            }

            return leastOneDetected;
        }

        private bool PeakHasEnvelope(IPeakAccess peak)
        {
            // An envelope needs at least one fitted point and a fitted function other than 3.
            return peak.FittedPoints > 0 && peak.FittedFunction != 3;
        }

        /// <summary>
        ///     Creates the peak envelope shape.
        /// </summary>
        /// <param name="peak">The peak.</param>
        /// <param name="signal">The signal.</param>
        /// <param name="peakNumber">The peak number.</param>
        /// <param name="trace">The trace.</param>
        /// <param name="overSample">The over sample.</param>
        private void CreatePeakEnvelopeShape(IPeakAccess peak, IChromatogramSignalAccess signal, int peakNumber,
            int trace, int overSample)
        {
            // The generator builds the envelope segments from the peak and the signal at the
            // requested oversampling.
            var generator = new PeakEnvelopeGenerator();
            generator.OverSample = overSample;

            generator.CreatePeakEnvelopeShape(peak, signal);
            var pxs = generator.PeakEnvelope;

            PlotColor newEnvelopeColor;
            var labeller = Labeller;

            // The fill color comes either from the labeller's peak fill color or from a tint
            // derived from the fitted retention time.
            if (Labeller.UsePeakFillColorForPpd)
            {
                newEnvelopeColor = labeller.PeakFillColor;
            }
            else
            {
                // Cheap hash on RT.
                var hash = (ushort)((ushort)(peak.FittedRT * 200) & 63);
                // The hash keeps the low six bits of FittedRT times 200, so it lies in 0 to 63.
                // Red then runs from 192 to 255 and green from 192 down to 129, with alpha and
                // blue fixed at 192. Example: FittedRT 2.5 gives 500, 500 and 63 gives 52, so red
                // is 244 and green 140.
                var red = (byte)(192 + hash);
                var green = (byte)(192 - hash);

                newEnvelopeColor = PlotColor.FromArgb(192, red, green, 192);
            }

            // Create PPD segments
            var i = 0;
            // n segments produce n plus 1 path points: the start of each segment, plus the end of
            // the last one written when the final segment is reached.
            var segments = new PlotPoint[pxs.Count + 1];
            foreach (var pxSegment in pxs)
            {
                segments[i++] = new PlotPoint(pxSegment.StartPosition, pxSegment.StartIntensity);
                if (i == pxs.Count)
                {
                    segments[i] = new PlotPoint(pxSegment.EndPosition, pxSegment.EndIntensity);
                }
            }

            // IdValue is the envelope index within the trace, and TraceMarkerDrawnOn ties the
            // marker to its trace. Both scales are absolute, and the marker is grouped under
            // "PPD".
            var marker = new GraphicMarker
            {
                IdValue = peakNumber,
                FillColor = newEnvelopeColor,
                LineColor = newEnvelopeColor,
                Scale = GraphicMarker.ScaleType.Absolute,
                IntensityScale = GraphicMarker.ScaleType.Absolute,
                Behind = false,
                DrawDrop = false,
                MarkerStyle = GraphicMarker.Style.PolyLine,
                GroupName = "PPD",
                PathPoints = segments,
                TraceMarkerDrawnOn = trace
            };
            _envelope.Add(marker);
        }

        private void ConstructHeading()
        {
            // The heading uses one line in multi-trace style and two otherwise. LateCreate runs
            // when the block is created, so it reads the Heading properties at that time rather
            // than now.
            var heading = new TextBlock(60, MultiTraceStyle ? 1 : 2, new PlotFont(FontFamilyName, 1.0))
            {
                LateCreate = delegate(TextBlock tb)
                {
                    CreateHeading(tb, HeadingFileName, HeadingPeakName, HeadingFilterText);
                }
            };

            // The heading is placed at the top position through the base class heading manager.
            SetHeading(HeadingManager.HeaderPosition.Top, heading, false, false);
        }

        private void CreateHeading(TextBlock heading, string fileNameWithPath, string name, string filterText)
        {
            heading.ClearMessages();
            // Only the bare file name is shown: a path ending in run1.raw displays as run1.
            var fileName = Path.GetFileNameWithoutExtension(fileNameWithPath);
            heading.Append(fileName, 0, HeadingValueColor, true);
            // Multi-trace headings stop after the file name; the single-trace heading adds the
            // peak name, normalize title, base value and filter.
            if (!MultiTraceStyle)
            {
                heading.Append(name ?? string.Empty, 1, HeadingValueColor, true);
                var normalizeTitle = Resources.NormalizeTitle;
                if (ScaleFactorRight)
                {
                    // With ScaleFactorRight set, the normalize title is right-aligned instead of
                    // being appended after the name.
                    heading.Add(normalizeTitle, TextBlock.RightAlign, 0, HeadingLabelColor, true);
                }
                else
                {
                    heading.Append(normalizeTitle, 1, HeadingLabelColor, true);
                }

                // The base value shown is the plot's base for trace 0, the only trace in
                // single-trace style.
                var formatter = new BaseFormat(Plot.BaseForTrace(0), null);
                heading.Append(formatter.ValueAsString(), 0.5, HeadingValueColor, true);
                heading.Add(Resources.FilterTitle, 0, 1, HeadingLabelColor, true);
                heading.Append(filterText, 0.5, HeadingFilterColor, true);
            }
        }

        private ChromatogramTrace AddCountedTrace(ref int traceCounter, double maxIntensity, PeaksPoint[] tracePoints)
        {
            // The points are wrapped in a PeaksPointArray and added with empty right and top
            // titles.
            var peaksArray = new PeaksPointArray();
            peaksArray.PointsArray(tracePoints);
            var trace = Plot.AddChromatogramTrace(peaksArray, traceCounter, false, string.Empty, string.Empty);

            // A strictly greater maximum is required, so on ties the earlier trace stays the
            // maximum-intensity trace.
            if (maxIntensity > _maxIntensity)
            {
                _maxIntensity = maxIntensity;
                _traceIdForMaxIntensity = traceCounter;
            }

            // The counter advances even when the plot returns no trace object, keeping numbering
            // aligned with calls.
            traceCounter++;
            return trace;
        }

        private void AddRetentionTimeMarker()
        {
            // The old marker is removed first, so a call with the display off or a negative time
            // leaves no marker.
            Plot.RemoveMarker(RetentionTimeMarkerName);
            if (!DisplayRetentionTimeMarker || RetentionTimeMarkerRetentionTime < 0)
            {
                return;
            }

            // If the selected trace exists the marker uses absolute intensity on that trace;
            // otherwise it spans the full trace scale and is excluded from scaling.
            var scaleType = _selectedTrace < Plot.TraceList.Count
                ? GraphicMarker.ScaleType.Absolute
                : GraphicMarker.ScaleType.FullTrace;

            var symbol = new Symbol(Symbol.SymbolType.None);
            // Start and end positions share one retention time, giving a vertical line from
            // intensity 0 to 100 that is clipped to the trace, with no end symbol.
            var marker = new GraphicMarker
            {
                MarkerStyle = GraphicMarker.Style.SingleArrowLine,
                IntensityScale = scaleType,
                ExcludeFromScaling = scaleType == GraphicMarker.ScaleType.FullTrace,
                StartIntensity = 0,
                EndIntensity = 100.0,
                StartPosition = _retentionTimeMarkerRetentionTime,
                EndPosition = _retentionTimeMarkerRetentionTime,
                TraceMarkerDrawnOn = _selectedTrace,
                Outline = true,
                Fill = true,
                LineColor = RetentionTimeMarkerColor,
                FillColor = PlotColor.White,
                Thickness = RetentionTimeMarkerThickness,
                SymbolAtMarkerEnds = symbol,
                FillDirection = GraphicMarker.FillDirectionType.FillUp,
                GroupName = RetentionTimeMarkerName,
                ClipIntensityToTrace = true
            };
            Plot.AddMarker(marker);
        }

        /// <summary>
        ///     ICompositeLabelsAndMarkers::UpdateSelectedTrace
        /// </summary>
        /// <param name="traceId">New trace number.</param>
        public void UpdateSelectedTrace(int traceId)
        {
            // Selecting the already selected trace does nothing, so the plot is not reselected
            // needlessly.
            if (traceId != _selectedTrace)
            {
                _selectedTrace = traceId;
                Plot.SelectTrace(_selectedTrace);
            }
        }

        /// <summary>
        ///     ICompositeLabelsAndMarkers::SetPeakLabelBuilder
        /// </summary>
        /// <param name="peakLabelBuilder">Convention for labeling found peaks</param>
        public void SetPeakLabelBuilder(IPeakLabelBuilder peakLabelBuilder)
        {
            Plot.SetPeakLabelBuilder(peakLabelBuilder);
        }

        /// <summary>
        ///     ICompositeLabelsAndMarkers::SetAnnotation
        /// </summary>
        /// <param name="detectedAnnotation">TextLabel for notes to the user who is using the application</param>
        public void SetAnnotation(TextLabel detectedAnnotation)
        {
            // Key and character shift are set before the label is appended; earlier annotations
            // stay in the list.
            detectedAnnotation.Key = "Detected Annotations";
            detectedAnnotation.MaxCharacterShift = Plot.LabelOffsetAmount;
            AddDetectedPeakAnnotation(detectedAnnotation);
        }

        /// <summary>
        ///     ICompositeLabelsAndMarkers:PlotBase
        /// </summary>
        public GraphPlotBase PlotBase => Plot;

        /// <summary>
        ///     For the last trace in the list resets its normal mode, fixes it and set its trace max Y as the overall max Y in the
        ///     window.
        ///     Making subsequent changes to the scaling type causes an unfix.
        /// </summary>
        public void SetTraceNormalModes(NormalMode[] normalModes = null)
        {
            // A null or empty array falls back to the plot's parameterless overload; otherwise the
            // given modes are passed on.
            if (normalModes == null || !normalModes.Any())
            {
                Plot.SetTraceNormalModes();
            }
            else
            {
                Plot.SetTraceNormalModes(normalModes);
            }
        }

        /// <summary>
        ///     Specifies whether view should be axonometric
        /// </summary>
        /// <param name="overlay">if set to <c>true</c> set [overlay].</param>
        /// <param name="elevation">Elevation angle between x and z axes in degrees</param>
        /// <param name="skew">Angle between view y axis and xz plane in degrees</param>
        public void SetOverlay(bool overlay, double elevation, double skew)
        {
            Plot.SetOverlay(overlay, elevation, skew);
        }

        /// <summary>
        ///     Forces the scaling to match the mode at the time this is called
        /// </summary>
        /// <param name="trace">The trace.</param>
        /// <param name="scaleIsFixed">if set to <c>true</c> last zoom in will affect last trace as well.</param>
        /// <param name="range">The range.</param>
        public void SetScaleFixed(int trace, bool scaleIsFixed, DoubleRange range)
        {
            Plot.SetScaleFixed(trace, scaleIsFixed, range);
        }
    }
}
