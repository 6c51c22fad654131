using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using BrimerelFisher.CommonCore.Data.Interfaces;
using BrimerelFisher.CommonCore.PlotCore.Properties;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore.Plotters
{
    /// <summary>
    /// Draws all the necessary symbols for spectrum drawing, including PeakLabels.
    /// </summary>
    public class SpectrumPlotter : PlotterBase<SpectrumGraph>
    {
        private readonly TextBlock _heading;
        private string _headingPath;
        private int _headingScanNumber;
        private double _headingScanTime;
        private string _headingFilter;
        private readonly List<string> _scanTitle = new List<string>();
        private readonly GraphicMarkerList _envelope = new GraphicMarkerList();

        /// <summary>
        /// Constructs a new instance of the <see cref="SpectrumPlotter"/> class.
        /// </summary>
        /// <param name="imagePlugin">Plugin that gnerates the image bit map. (Not used in console applications.)</param>
        public SpectrumPlotter(IRenderImage imagePlugin = null)
        {
            ImageRender = imagePlugin;

            CursorTranslator = new CursorInput();
            CentroidStreamLabelBuilder = new SpectrumPeakLabelBuilder();
            PeakLabelBuilder = CentroidStreamLabelBuilder;

            // The heading block is created once and reused for every plot; only its LateCreate
            // delegate and the heading fields change between plots.
            _heading = new TextBlock(60, 2, new PlotFont("Arial", 1));
            // These Arial sizes are overwritten by the later call that uses FontFamilyName and the
            // size limits, and that later call wins.
            Plot.SetFontAttributes("Arial", 0.13, 0.16);
            Plot.SetAxesLabels("m/z", "Intensity", "Relative Intensity", "Abundance", "Relative Abundance");
            Plot.SetBorderAttributes(false, PlotColor.Transparent, false);
            // The default drawing region is 640 by 480 until the caller changes it.
            Plot.RectangleRegion = new PlotRectangle(0, 0, 640, 480);
            Plot.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
            Plot.SpectrumStyleType = SpectrumStyle.AutoStyle;
			// The cursor input is assigned again on every plot so that hit-testing follows the
			// current traces.
			Plot.AssignCursorInput(CursorTranslator);
	   }

        /// <summary>
        /// Converts a scan into a graphics scan for plotting.
        /// </summary>
        /// <param name="scan">The scan to convert.</param>
        /// <returns>The converted scan.</returns>
        public delegate GraphicsScan ScanConverter(IScanAccess scan);

        /// <summary>
        /// Gets the underlying spectrum graph.
        /// </summary>
        public SpectrumGraph PlotBase
        {
            get
            {
                return Plot;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to permit elbows in peak symbols in centroid streams.
        /// </summary>
        public bool PermitElbows
        {
            get
            {
                return Plot.PermitElbows;
            }

            set
            {
                Plot.PermitElbows = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to permit labels below peak tops in labelled plots. 
        /// </summary>
        public bool PermitLabelsBelowPeak
        {
            get
            {
                return Plot.PermitLabelsBelowPeak;
            }

            set
            {
                Plot.PermitLabelsBelowPeak = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to permit the labels at the top to 'reflow'. Their purpose 
        /// is to allow the elements to take several lines if they won't all fit on one line.
        /// </summary>
        public bool PermitHeadingReflow { get; set; }

        /// <summary>
        /// Gets the returned PeakLabelBuilder pre-casted as a CentroidStreamLabelBuilder.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Centroid Stream Peak Labelling Options")]

        public SpectrumPeakLabelBuilder CentroidStreamLabelBuilder { get; private set; }

        /// <summary>
        /// Gets the returned PeakLabelBuilder. If recasting is allowed, they can cast this to an appropriate derivative and update properties for the labels if necessary. EG for
        /// updating CentroidStream Peak label building properties use:
        /// ((CentroidStreamPeakLabelBuilder)SpectrumPlotter.PeakLabelBuilder).PropertyName = PropertyValue;
        /// This builder is continuously used for every current trace. There is only one active builder at one time.
        /// </summary>
        [Browsable(false)]
        public IPeakLabelBuilder PeakLabelBuilder 
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets an array of scans. Every time a plot is made, this is set to the scan(s) used.
        /// </summary>
        protected GraphicsScan[] SpectrumData { get; set; }

        /// <summary>
        /// Gets or sets the percentage of highlighting to apply to a trace when it is selected. Value is 0-100. 
        /// A value of 0 disables any highlighting. Not all plots support highlighting, but those that do can highlight
        /// the trace based on this value, if it is non-zero.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Percent of highlighting of selected trace. Zero disables highlights")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int SelectedTracePercentHighlight
        {
            get
            {
                return Plot.SelectedTraceHighlightShade;
            }

            set
            {
                Plot.SelectedTraceHighlightShade = value;
            }
        }

        /// <summary>
        /// Gets or sets the PlotColors for this spectrum plot when displaying in stick mode.
        /// </summary>
        /// <value>
        /// The PlotColors for this standard trace.
        /// </value>
        [Category("Graph - Trace Colors")]
        [Description("Color of Trace when in Stick mode")]
        public Collection<PlotColor> StickTraceColors
        {
            get
            {
                return Plot.RegularColors;
            }

            set
            {
                // A null value is ignored, and the existing colours stay in place.
                if (value != null)
                {
                    Plot.RegularColors = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the PlotColors for this spectrum plot when displaying in profile mode.
        /// </summary>
        /// <value>
        /// The PlotColors for this standard trace.
        /// </value>
        [Category("Graph - Trace Colors")]
        [Description("Color of Trace when in Profile mode")]
        public Collection<PlotColor> ProfileTraceColors
        {
            get
            {
                return Plot.ProfileColors;
            }

            set
            {
                // A null value is ignored, and the existing colours stay in place.
                if (value != null)
                {
                    Plot.ProfileColors = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the PlotColors for this spectrum plot when displaying saturated peaks in Stick mode only.
        /// </summary>
        /// <value>
        /// The PlotColors for this standard trace.
        /// </value>
        [Category("Graph - Trace Colors")]
        [Description("Color for sticks of saturated-flagged peaks")]
        public PlotColor SaturatedColor
        {
            get
            {
                return Plot.SaturatedColor;
            }

            set
            {
                Plot.SaturatedColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the PlotColors for this spectrum plot when displaying reference peaks in Stick mode only.
        /// </summary>
        /// <value>
        /// The PlotColors for this standard trace.
        /// </value>
        [Category("Graph - Trace Colors")]
        [Description("Color for sticks of reference-flagged peaks")]
        public PlotColor ReferenceColor
        {
            get
            {
                return Plot.ReferenceColor;
            }

            set
            {
                Plot.ReferenceColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the PlotColors for this spectrum plot when displaying exception peaks in Stick mode only.
        /// </summary>
        /// <value>
        /// The PlotColors for this standard trace.
        /// </value>
        [Category("Graph - Trace Colors")]
        [Description("Color for sticks of exception-flagged peaks")]
        public PlotColor ExceptionColor
        {
            get
            {
                return Plot.ExceptionColor;
            }

            set
            {
                Plot.ExceptionColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the SpectrumStyle that will determine stick or profile mode.
        /// </summary>
        /// <value>
        /// The SpectrumStyle for this spectrum trace.
        /// </value>
        [Category("Graph-Properties")]
        [Description("Spec Line drawing style")]
        [DefaultValue(SpectrumStyle.AutoStyle)]
        public SpectrumStyle SpectrumPlotStyle
        {
            get
            {
                return Plot.SpectrumStyleType;
            }

            set
            {
                Plot.SpectrumStyleType = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether peak label controls apply to profile plots (or not).
        /// </summary>
        /// <value>
        /// A Boolean value where true indicates label controls apply to profile plots as well.
        /// </value>
        [Category("Graph-Properties")]
        [Description("When this is set (default) apex labels are drawn on profile plots. When this is not set, the labelling choices (such as LabelMass) only apply to stick plots.")]
        [DefaultValue(true)]
        public bool ApplyLabelsToProfile
        {
            get
            {
                return Plot.ApplyLabelsToProfile;
            }

            set
            {
                Plot.ApplyLabelsToProfile = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether peaks are labelled with their mass.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("PeakLabel plot with mass")]
        public bool LabelMass
        {
            get
            {
                return Plot.LabelMass;
            }

            set
            {
                Plot.LabelMass = value;
            }
        }

        /// <summary>
        /// Gets or sets the mass offset used for labelling peaks relative to a mass.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("PeakLabel Relative to Mass")]
        public double LabelRelativeToMass
        {
            get
            {
                return Plot.MassOffset;
            }

            set
            {
                Plot.MassOffset = value;
            }
        }
    
        /// <summary>
        /// Gets or sets a value indicating whether this trace, when shown in stick mode, will flip to be an upside-down graph
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Determines the Negatives Peaks for the Spectrum")]
        public bool HasNegativePeaks
        {
            get
            {
                return Plot.HasNegativePeaks;
            }

            set
            {
                Plot.HasNegativePeaks = value;
            }
        }

        /// <summary>
        /// Gets or sets the mass range for the spectrum.
        /// </summary>
        /// <value>
        /// The mass range for the spectrum.
        /// </value>
        public DoubleRange MassRange
        {
            get
            {
                return Plot.Range;
            }

            set
            {
                // The range is applied and the segments are refitted only when the value actually
                // changes, which avoids needless work on repeated assignments.
                if (value != Plot.Range)
                {
                    Plot.Range = value;
                    // Segment ranges depend on both the new range and the scans last plotted;
                    // SpectrumData may be null before the first plot.
                    Plot.FixSegmentMassRanges(SpectrumData);
                }
            }
        }

        /// <summary>
        /// Gets or sets the intensity range for the spectrum.
        /// </summary>
        /// <value>
        /// The intensity range for the spectrum.
        /// </value>
        public DoubleRange IntensityRange
        {
            get
            {
                return new DoubleRange(Plot.YAxisMinimum, Plot.YAxisMaximum);
            }

            set
            {
                // The intensity range is interpreted according to the current normalization mode,
                // so the same values can mean different things in different modes.
                Plot.SetIntensityRange(value, NormalMode);
            }
        }
        /// <summary>
        /// Gets or sets Fixed normalization intensity factor (percentage).
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Fixed scaling value (100%), when FixedNormalization is set")]
        public double FixedNormalizationValue
        {
            get
            {
                return Plot.TopFixedScaleValue;
            }

            set
            {
                Plot.TopFixedScaleValue = value;
            }
        }

        /// <summary>
        /// Plots a single scan using the current peak label builder and resets the zoom.
        /// </summary>
        /// <param name="spectrumData">The scan to plot.</param>
        private void InternalCreateSpectrum(GraphicsScan spectrumData)
        {
            InternalCreateSpectrum(new GraphicsScan[] { spectrumData }, null, null, true, false);
            ResetZoom();
        }

        /// <summary>
        /// Plots a single scan with its labels and sets up the heading information.
        /// </summary>
        /// <param name="labels">Centroid data used for labels.</param>
        /// <param name="fileNameWithPath">File name shown in the heading.</param>
        /// <param name="filter">Scan filter shown in the heading.</param>
        /// <param name="scanTime">Retention time shown in the heading.</param>
        /// <param name="scanItem">The scan to plot.</param>
        /// <param name="createHeading">Delegate that fills the heading.</param>
        private void SetScan(ICentroidStreamAccess labels, string fileNameWithPath, string filter, double scanTime, GraphicsScan scanItem, Create createHeading)
        {
            // Labels are cleared before new data is set so that labels from a previously plotted
            // scan or trace never mix with this scan; the single scan is always trace 0.
            CentroidStreamLabelBuilder.ClearLabels();
            CentroidStreamLabelBuilder.SetLabelData(0, labels);
            // The builder is reassigned here because PeakLabelBuilder is publicly settable and may
            // have been replaced since the last plot; InternalCreateSpectrum hands this builder to
            // the plot.
            PeakLabelBuilder = CentroidStreamLabelBuilder;
            _envelope.Clear();
            // The spectrum is plotted before the heading fields are filled. The heading delegate
            // is stored as LateCreate, so it reads these fields when the heading is built, not at
            // this point.
            InternalCreateSpectrum(scanItem);

            // Only the bare file name is shown. For example, a path ending in "run01.raw" gives
            // "run01". A null path gives null, which the heading then appends as it stands.
            _headingPath = Path.GetFileNameWithoutExtension(fileNameWithPath);
            _headingScanNumber = scanItem.ScanNumber;
            _headingScanTime = scanTime;
            _headingFilter = filter;

            // The heading is built lazily through LateCreate, so a custom delegate sees whatever
            // state exists when the heading is rendered.
            _heading.LateCreate = createHeading;
            SetHeading(HeadingManager.HeaderPosition.Top, _heading);
        }

        /// <summary>
        /// Sets the label data for a trace.
        /// </summary>
        /// <param name="labels">Centroid data used for labels.</param>
        /// <param name="traceId">The trace the labels belong to.</param>
        private void AddLabels(ICentroidStreamAccess labels, int traceId)
        {
            // ClearLabels runs only for the first trace, so in a loop over traces the label data
            // for every trace id is kept after the loop.
            if (traceId == 0)
            {
                CentroidStreamLabelBuilder.ClearLabels();
            }

            CentroidStreamLabelBuilder.SetLabelData(traceId, labels);
            PeakLabelBuilder = CentroidStreamLabelBuilder;
        }

        /// <summary>
        /// Fills the default heading.
        /// </summary>
        /// <param name="block">The block to populate.</param>
        private void MakeHeading(TextBlock block)
        {
            // Reflow is copied at build time, so a change to PermitHeadingReflow takes effect the
            // next time the heading is created.
            block.PermitReflow = PermitHeadingReflow;
            // Messages are cleared first because this delegate can run more than once on the same
            // block; without this the text would repeat.
            block.ClearMessages();
            block.Append(_headingPath, 0, HeadingValueColor);
            block.Append("#", 0.5, HeadingLabelColor);
            // The numbers in the second argument of Append and Add appear to be spacing in front
            // of each element, for example 0.5 before "#" and 0.1 between "#" and the scan number.
            // This holds only if Append treats that argument as spacing.
            block.Append(_headingScanNumber.ToString(FormatProvider), 0.1, HeadingValueColor);
            block.Append(Resources.RTTitle, 1, HeadingLabelColor);
            // Retention time is shown with two decimals. For example, 12.3456 is shown as "12.35"
            // in the culture of FormatProvider.
            block.Append(_headingScanTime.ToString("F2", FormatProvider), 0.5, HeadingValueColor);
            block.Append(Resources.NormalizeTitle, 1, HeadingLabelColor);
            // The normalization value shown is the base of trace 0 only, even when several traces
            // are stacked.
            BaseFormat format = new BaseFormat(Plot.BaseForTrace(0), FormatProvider);
            block.Append(format.ValueAsString(), 0.5, HeadingValueColor);
            // The filter line is added only when a filter is present; a null or empty filter
            // leaves out both the label and the value.
            if (!string.IsNullOrEmpty(_headingFilter))
            {
                // Add is used here instead of Append, which appears to start the filter on a new
                // line.
                block.Add(Resources.FilterTitle, 0, 1, HeadingLabelColor);
                block.Append(_headingFilter, 0.5, HeadingFilterColor);
            }
        }

        /// <summary>
        /// Creates a spectrum plot image.
        /// </summary>
        /// <param name="spectrumData">The spectrum data.</param>
        public void CreateSpectrum(GraphicsScan spectrumData)
        {
            // ResetZoom runs after the scans are set because it also fixes segment mass ranges
            // from SpectrumData, which must already hold the new scan.
            CreateSpectrum(new GraphicsScan[] { spectrumData });
            ResetZoom();
        }

        /// <summary>
        /// Creates a plot - small spectrum plot image.
        /// </summary>
        /// <param name="spectrumData">The spectrum data.</param>
        public void CreateSpectrum(GraphicsScan[] spectrumData)
        {
            // This overload passes a null titles array and uses standard labels, with the first
            // trace on top.
            CreateSpectrum(spectrumData, null, true, true);
        }

        /// <summary>
        /// Creates a spectrum plot image where the specified trace may be on top or bottom of the spectrum.
        /// </summary>
        /// <param name="spectrumData">The spectrum data.</param>
        /// <param name="firstTraceOnTop">True to have it first, false to have it last.</param>
        public void CreateSpectrum(GraphicsScan[] spectrumData, bool firstTraceOnTop)
        {
            CreateSpectrum(spectrumData, null, firstTraceOnTop, true);
        }

        /// <summary>
        /// Creates a plot image based on raw file data.
        /// </summary>
        /// <param name="scanData">Scan</param>
        /// <param name="rawFileNameWithPath">File name (prepended to the caption)</param>
        /// <param name="plotCentroidDataOnly">If true, only the centroid data for the scan will be used</param>
        /// <param name="createHeading">Delegate to create a custom heading</param>
        public void CreatePlot(IScanAccess scanData, string rawFileNameWithPath, bool plotCentroidDataOnly, Create createHeading = null)
        {
            if (scanData == null)
            {
                throw new ArgumentNullException(nameof(scanData));
            }

            // When a scan has no centroid stream, null label data is passed, so no centroid labels
            // are drawn for it.
            ICentroidStreamAccess cs = scanData.HasCentroidStream ? scanData.CentroidStreamAccess : null;
            FlexibleScanConverter fsc = new FlexibleScanConverter { PlotCentroidDataOnly = plotCentroidDataOnly };
            if (createHeading == null)
            {
                createHeading = MakeHeading;
            }

            // ScanType is used as the heading filter text. Only the start time from the scan
            // statistics is shown as the retention time.
            SetScan(cs, rawFileNameWithPath, scanData.ScanType, scanData.ScanStatisticsAccess.StartTime, fsc.DefaultConverter(scanData), createHeading);
        }

        /// <summary>
        /// Creates a plot from an array of scans. One plot is generated from each of the scans that
        /// are passed in. The scans are stacked. Each scan is annotated using the bio peak data supplied for it.
        /// </summary>
        /// <param name="scans">scans to plot</param>
        /// <param name="bioPeakInformation">label information, one entry per scan</param>
        /// <param name="rightTitles">titles shown at the right of each trace</param>
        /// <param name="topTitles">Multiple topTitles are supported. Embedded '\n' carriage returns cause the printed
        /// name to be shown on separate (vertical) lines</param>
        /// <param name="useStandardLabels">determines whether to plot normal spectrum labels plus custom labels. If false, only the custom labels are eligible to be drawn.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="scans" /> and <paramref name="bioPeakInformation" /> are not permitted to be null. Further, it is required that <paramref name="bioPeakInformation" /> have the exact same length as <paramref name="scans" />.</exception>
        public void CreateSpectrumWithBioPeakData(GraphicsScan[] scans, BioPeakData[] bioPeakInformation, string[] rightTitles, string[] topTitles, bool useStandardLabels = true)
        {
            if (scans == null)
            {
                throw new ArgumentNullException(nameof(scans));
            }

            if (bioPeakInformation == null)
            {
                throw new ArgumentNullException(nameof(bioPeakInformation));
            }

            // Each scan needs exactly one bio peak entry; the entries are matched to scans by
            // index.
            if (bioPeakInformation.Length != scans.Length)
            {
                throw new ArgumentException("bioPeakInformation must be same length as scans", nameof(bioPeakInformation));
            }

            string[] rtl = null;
            List<string> rights = new List<string>();

            // When rightTitles is null, rtl stays null rather than becoming an empty array, so the
            // plot receives null for the right titles.
            if (rightTitles != null)
            {
                rights.AddRange(rightTitles);
                rtl = rights.ToArray();
            }

            SpectrumData = scans;
            // The cursor input is reassigned on every plot so that hit-testing follows the traces
            // that were just set.
            Plot.AssignCursorInput(CursorTranslator);

            bool hasTopTitles = topTitles != null;
            // The top title area needs as many lines as the tallest title has; with no top titles
            // it uses zero lines.
            Plot.TraceTopTitleLines = hasTopTitles ? CountTitleLines(topTitles) : 0;
            // A null builder makes the plot use its standard labels. When useStandardLabels is
            // false, the current custom builder is passed instead.
            Plot.SetPeakLabelBuilder(useStandardLabels ? null : PeakLabelBuilder);
            Plot.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
            Plot.SetScansWithBioPeaks(scans, 0, 0, false, 0, bioPeakInformation, rtl, topTitles);
            // Bio peak plots always put the first trace on top.
            Plot.SetStackUp(false);
        }

        /// <summary>
        /// Creates a plot image from segmented scan data.
        /// </summary>
        /// <param name="scanData">Segmented scan data</param>
        /// <param name="scanStats">Scan statistics</param>
        /// <param name="filter">Scan filter shown in the heading</param>
        /// <param name="rawFileNameWithPath">File name (prepended to the caption)</param>
        /// <param name="centroidStream">Centroid data, used for labels</param>
        /// <param name="plotCentroidDataOnly">If true, only the centroid data for the scan will be used</param>
        /// <param name="createHeading">Delegate to create a custom heading</param>
        public void CreatePlot(ISegmentedScanAccess scanData, IScanStatisticsAccess scanStats, string filter, string rawFileNameWithPath, ICentroidStreamAccess centroidStream, bool plotCentroidDataOnly, Create createHeading = null)
        {
            if (scanData == null)
            {
                throw new ArgumentNullException(nameof(scanData));
            }

            if (scanStats == null)
            {
                throw new ArgumentNullException(nameof(scanStats));
            }

            if (createHeading == null)
            {
                createHeading = MakeHeading;
            }

            // The centroid stream may be null; it is passed on both for plotting and for labels.
            GraphicsScan scan = SpectrumConverters.SegmentedScanToGraphicsScan(scanData, scanStats, centroidStream, plotCentroidDataOnly, null);
            SetScan(centroidStream, rawFileNameWithPath, filter, scanStats.StartTime, scan, createHeading);
        }

        /// <summary>
        /// Creates a plot image based on raw file data, with the default heading.
        /// </summary>
        /// <param name="scanData">Scan</param>
        /// <param name="rawFileNameWithPath">File name (prepended to the caption)</param>
        public void CreatePlot(IScanAccess scanData, string rawFileNameWithPath)
        {
            if (scanData == null)
            {
                throw new ArgumentNullException(nameof(scanData));
            }

            // This overload always plots full data rather than centroids only, and uses the
            // default heading because null is replaced with MakeHeading.
            CreatePlot(scanData.SegmentedScanAccess, scanData.ScanStatisticsAccess, scanData.ScanType, rawFileNameWithPath, scanData.CentroidStreamAccess, false, null);
        }

        /// <summary>
        /// Creates a plot image from a scan, using a custom converter.
        /// </summary>
        /// <param name="scanData">Scan</param>
        /// <param name="converter">Converts the scan into plot data</param>
        /// <param name="createHeading">Delegate to create a custom heading</param>
        public void CreatePlot(IScanAccess scanData, ScanConverter converter, Create createHeading = null)
        {
            if (scanData == null)
            {
                throw new ArgumentNullException(nameof(scanData));
            }

            // The converter is called without a null check; a null converter throws a
            // NullReferenceException.
            GraphicsScan scan = converter(scanData);
            CentroidStreamLabelBuilder.ClearLabels();
            CentroidStreamLabelBuilder.SetLabelData(0, scanData.CentroidStreamAccess);
            PeakLabelBuilder = CentroidStreamLabelBuilder;
            _envelope.Clear();
            InternalCreateSpectrum(scan);
            // Unlike the other CreatePlot overloads, a null createHeading is stored as it stands
            // here and is not replaced with MakeHeading. The heading fields are also not updated
            // in this overload.
            _heading.LateCreate = createHeading;
            SetHeading(HeadingManager.HeaderPosition.Top, _heading);
        }

        /// <summary>
        /// Creates a stacked plot of several scans with an empty heading.
        /// </summary>
        /// <param name="scanData">Scans to plot</param>
        /// <param name="titles">Titles for each trace</param>
        public void CreatePlots(IList<IScanAccess> scanData, string[] titles)
        {
            // The delegate clears the block so the heading stays empty.
            CreatePlots(scanData, titles, block => block.ClearMessages(), false);
        }

        /// <summary>
        /// Creates a stacked plot of several scans.
        /// </summary>
        /// <param name="scanData">Scans to plot</param>
        /// <param name="titles">Titles for each trace</param>
        /// <param name="createHeading">Delegate to create a custom heading</param>
        /// <param name="plotCentroidDataOnly">If true, only the centroid data for the scans will be used</param>
        public void CreatePlots(IList<IScanAccess> scanData, string[] titles, Create createHeading, bool plotCentroidDataOnly = false)
        {
            FlexibleScanConverter fsc = new FlexibleScanConverter { PlotCentroidDataOnly = plotCentroidDataOnly };
            CreatePlots(scanData, titles, createHeading, fsc.DefaultConverter);
        }

        /// <summary>
        /// Creates a stacked plot of several scans, with right and top titles.
        /// </summary>
        /// <param name="scanData">Scans to plot</param>
        /// <param name="rightTitles">Titles shown at the right of each trace</param>
        /// <param name="topTitles">Titles shown at the top of each trace</param>
        /// <param name="createHeading">Delegate to create a custom heading. When null, the heading is empty</param>
        /// <param name="plotCentroidDataOnly">If true, only the centroid data for the scans will be used</param>
        public void CreatePlots(IList<IScanAccess> scanData, string[] rightTitles, string[] topTitles, Create createHeading = null, bool plotCentroidDataOnly = false)
        {
            FlexibleScanConverter fsc = new FlexibleScanConverter { PlotCentroidDataOnly = plotCentroidDataOnly };
            Create heading = createHeading;
            if (createHeading == null)
            {
                // A null heading delegate becomes one that only clears the block, which gives an
                // empty heading instead of the default one.
                heading = block => block.ClearMessages();
            }

            CreatePlots(scanData, rightTitles, topTitles, heading, fsc.DefaultConverter);
        }

        /// <summary>
        /// Creates a stacked plot of several scans, using a custom converter.
        /// </summary>
        /// <param name="scanData">Scans to plot</param>
        /// <param name="titles">Titles for each trace</param>
        /// <param name="createHeading">Delegate to create a custom heading</param>
        /// <param name="converter">Converts each scan into plot data</param>
        public void CreatePlots(IList<IScanAccess> scanData, string[] titles, Create createHeading, ScanConverter converter)
        {
            if (scanData == null)
            {
                throw new ArgumentNullException(nameof(scanData));
            }

            CreatePlots(scanData, titles, null, createHeading, converter);
        }

        private void CreatePlots(IList<IScanAccess> scanData, string[] titles, string[] topTitles, Create createHeading, ScanConverter converter)
        {
            // The heading is set before the scans are converted, so if a null scan makes this
            // method throw, the new heading is already in place.
            _envelope.Clear();
            _heading.LateCreate = createHeading;
            SetHeading(HeadingManager.HeaderPosition.Top, _heading);
            int index = 0;
            // The array size comes from Count, and index follows the enumeration order, so
            // scans[i] lines up with label trace id i and with titles[i].
            GraphicsScan[] scans = new GraphicsScan[scanData.Count];
            CentroidStreamLabelBuilder.ClearLabels();
            foreach (IScanAccess scan in scanData)
            {
                if (scan == null)
                {
                    // A null entry stops the whole plot. The scans converted before it are
                    // dropped, and the plot data is left unchanged.
                    throw new ArgumentNullException(nameof(scanData), Resources.WpfSpectrumPlotControl_CreatePlots_Null_Scan_reference_in_scanData_array);
                }

                scans[index] = converter(scan);
                AddLabels(scan.CentroidStreamAccess, index);
                index++;
            }

            // Multi-scan plots always use the label builder rather than standard labels, with the
            // first trace on top. The zoom is not reset here.
            InternalCreateSpectrum(scans, titles, topTitles, true, false);
        }

        private void InternalCreateSpectrum(GraphicsScan[] spectrumData, string[] titles, string[] topTitles, bool firstTraceOnTop, bool standardLabels)
        {
            bool hasTopTitles = topTitles != null;
            Plot.TraceTopTitleLines = hasTopTitles ? CountTitleLines(topTitles) : 0;
            // A value of true for standardLabels passes a null builder, which selects the plot's
            // own labelling.
            Plot.SetPeakLabelBuilder(standardLabels ? null : PeakLabelBuilder);
            Plot.AssignCursorInput(CursorTranslator);
            SpectrumData = spectrumData;
            // Titles are copied into a reused list, so a caller changing its array afterwards does
            // not affect the titles stored here.
            _scanTitle.Clear();
            if (titles != null)
            {
                _scanTitle.AddRange(titles);
            }

            Plot.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
            string[] scanTitles = _scanTitle.ToArray();
            if (topTitles != null)
            {
                // Top titles go through a separate call. The right titles are passed as
                // scanTitles, and there are no bio peaks or colours.
                Plot.SetScansWithTopTitles(SpectrumData, 0, 0, false, 0, null, null, scanTitles, topTitles.ToArray());
            }
            else
            {
                // The casts choose the SetScans overload with bio peaks and colours when both
                // arguments are null.
                Plot.SetScans(SpectrumData, 0, 0, false, 0, (BioPeak[])null, (PlotColor[])null, scanTitles);
            }

            // The SetStackUp flag is the inverse of firstTraceOnTop. For example, firstTraceOnTop
            // = true gives SetStackUp(false).
            Plot.SetStackUp(!firstTraceOnTop);
        }

        private int CountTitleLines(IEnumerable<string> topTitles)
        {
            // The count starts at 1, so top titles that are all empty or null still reserve one
            // line.
            int lines = 1;
            foreach (string title in topTitles)
            {
                if (!string.IsNullOrEmpty(title))
                {
                    // A title with k newline characters needs k + 1 lines. For example, "A\nB\nC"
                    // needs 3 lines.
                    lines = Math.Max(lines, 1 + title.Count(c => c == '\n'));
                }
            }

            return lines;
        }

        /// <summary>
        /// Creates a spectrum plot image with titles for each trace.
        /// </summary>
        /// <param name="spectrumData">The spectrum data.</param>
        /// <param name="titles">Titles for each trace.</param>
        /// <param name="firstTraceOnTop">True to have the first trace on top.</param>
        /// <param name="useStandardLabels">True to use the standard labels, false to use the peak label builder.</param>
        public void CreateSpectrum(GraphicsScan[] spectrumData, string[] titles, bool firstTraceOnTop = true, bool useStandardLabels = true)
        {
            InternalCreateSpectrum(spectrumData, titles, null, firstTraceOnTop, useStandardLabels);
        }

        /// <summary>
        /// Adds peaks to the end of a trace.
        /// </summary>
        /// <param name="traceId">The trace to extend.</param>
        /// <param name="curveData">The peaks to add.</param>
        public void AddPeaksToTrace(int traceId, PeaksPoint[] curveData)
        {
            // Peaks are appended to the end of the trace's existing curve data; the range is not
            // recomputed here.
            Plot.AddPeaksToCurveDataEnd(traceId, curveData);
        }

        /// <summary>
        /// Removes all traces from the plot.
        /// </summary>
        public void RemoveAllTraces()
        {
            Plot.ClearTraceList();
        }

        /// <summary>
        /// Finds the peak label region at a point.
        /// </summary>
        /// <param name="point">The point to test.</param>
        /// <returns>The region found, or null.</returns>
        public CursorRegion HitTest(PlotPoint point)
        {
            CursorRegion region = null;
            // This returns null when there is no plot, no label cursor input, or no region at the
            // point.
            if (Plot != null)
            {
                CursorInput input = Plot.PeakLabelCursorInput;
                if (input != null)
                {
                    // MatchAll requires a region to match every property before it is returned.
                    region = input.Find(point, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                }
            }

            return region;
        }

        /// <summary>
        /// Resets the zoom and fixes the segment mass ranges.
        /// </summary>
        public override void ResetZoom()
        {
            base.ResetZoom();
            // The base reset may change the mass range, so segment ranges are refitted to the
            // current SpectrumData afterwards.
            Plot.FixSegmentMassRanges(SpectrumData);
        }

        /// <summary>
        /// Converts scans into graphics scans, optionally using only centroid data.
        /// </summary>
        public class FlexibleScanConverter
        {
            /// <summary>
            /// Gets colors for a scan.
            /// </summary>
            /// <param name="scan">The scan.</param>
            /// <returns>The colors.</returns>
            public delegate PlotColor[] ScanToColors(IScanAccess scan);

            /// <summary>
            /// Gets or sets a value indicating whether only the centroid data is plotted.
            /// </summary>
            public bool PlotCentroidDataOnly { get; set; }

            /// <summary>
            /// Converts a scan, using its colors when it has them.
            /// </summary>
            /// <param name="scan">The scan to convert.</param>
            /// <returns>The converted scan.</returns>
            public GraphicsScan DefaultConverter(IScanAccess scan)
            {
                // Colours are used only when the scan is a ScanWithColors; any other scan gets
                // null colours, which leaves the colour choice to the converter.
                ScanWithColors withColors = scan as ScanWithColors;
                // Scans without a centroid stream pass null centroids.
                ICentroidStreamAccess centroids = scan.HasCentroidStream ? scan.CentroidStreamAccess : null;
                if (withColors != null)
                {
                    return SpectrumConverters.SegmentedScanToGraphicsScan(scan.SegmentedScanAccess, scan.ScanStatisticsAccess, centroids, PlotCentroidDataOnly, withColors.Colors);
                }

                return SpectrumConverters.SegmentedScanToGraphicsScan(scan.SegmentedScanAccess, scan.ScanStatisticsAccess, centroids, PlotCentroidDataOnly, null);
            }
        }
    }
}
