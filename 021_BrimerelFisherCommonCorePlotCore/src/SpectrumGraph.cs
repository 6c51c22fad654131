using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    ///     The spectrum graph.
    /// </summary>
    public class SpectrumGraph : XYGraphBase
    {
        private Collection<PlotColor> _profilePerTraceColor;
        private Collection<PlotColor> _regularPerTraceColor;

        private int _endScanNumber;

        /// <summary>
        ///     The graphic scans.
        /// </summary>
        private GraphicsScan[] _graphicScans;

        /// <summary>
        ///     The number of scans.
        /// </summary>
        private int _numberOfScans;

        private bool _segmentedScansTheSame;

        private int _startScanNumber;

        /// <summary>
        ///     Initializes a new instance of the <see cref="SpectrumGraph" /> class.
        /// </summary>
        public SpectrumGraph()
		{
            PeakLabelCursorInput = new CursorInput();

            ShowScalingPerTrace = true;
            BackColor = PlotColor.White;
            ApplyLabelsToProfile = true;

            LabelMass = true;
            LabelDecimals = 1;
            GraphLabelOffsetAmount = 2;
            SpectrumStyleType = SpectrumStyle.AutoStyle;
            MaxStackedSpectra = 50;
            SetTileSize(65, 25);

            ProfileColor = PlotColor.Black;

            ColorAtZeroPercent = PlotColor.FromRgb(192, 192, 192);
            ColorAt20Percent = PlotColor.FromRgb(192, 192, 0);
            ColorAt40Percent = PlotColor.FromRgb(164, 0, 164);
            ColorAt60Percent = PlotColor.FromRgb(0, 127, 127);
            ColorAt80Percent = PlotColor.FromRgb(92, 0, 0);
            ColorAt100Percent = PlotColor.FromRgb(0, 64, 0);
            RegularColor = PlotColor.FromRgb(0, 0, 0);
            SaturatedColor = PlotColor.FromRgb(0, 0, 128);
            ReferenceColor = PlotColor.FromRgb(150, 50, 110);
            ExceptionColor = PlotColor.FromRgb(210, 120, 30);

            _regularPerTraceColor = new Collection<PlotColor>
                                        {
                                            PlotColor.Black,
                                            PlotColor.DarkRed,
                                            PlotColor.DarkGreen,
                                            PlotColor.DarkBlue,
                                            PlotColor.DarkGoldenRod,
                                            PlotColor.DarkMagenta,
                                            PlotColor.DarkCyan,
                                            PlotColor.DarkGray
                                        };

            _profilePerTraceColor = new Collection<PlotColor>
                                        {
                                            PlotColor.Black,
                                            PlotColor.DarkRed,
                                            PlotColor.DarkGreen,
                                            PlotColor.DarkBlue,
                                            PlotColor.DarkGoldenRod,
                                            PlotColor.DarkMagenta,
                                            PlotColor.DarkCyan,
                                            PlotColor.DarkGray
                                        };

            TopFixedScaleValue = 1000000.0;
            RelatedScans = true;

            PercentAdjust = 0.6;
            RangeExtension = 1.0;
		}

        /// <summary>
        ///     Initializes a new instance of the <see cref="SpectrumGraph" /> class.
        /// </summary>
        /// <param name="plotToCopy">
        ///     The plot to copy.
        /// </param>
        public SpectrumGraph(SpectrumGraph plotToCopy)
			: base(plotToCopy)
        {
            PeakLabelCursorInput = new CursorInput();

            if (plotToCopy != null)
            {
                CopyFrom(plotToCopy);
            }
		}

        /// <summary>
        ///     Gets or sets a value indicating whether or not to apply labeling to a profile.
        /// </summary>
        public bool ApplyLabelsToProfile { get; set; }

        /// <summary>
        ///     Gets or sets the color at one hundred percent.
        /// </summary>
        public PlotColor ColorAt100Percent { get; set; }

        /// <summary>
        ///     Gets or sets the color at twenty percent.
        /// </summary>
        public PlotColor ColorAt20Percent { get; set; }

        /// <summary>
        ///     Gets or sets the color at forty percent.
        /// </summary>
        public PlotColor ColorAt40Percent { get; set; }

        /// <summary>
        ///     Gets or sets the color at sixty percent.
        /// </summary>
        public PlotColor ColorAt60Percent { get; set; }

        /// <summary>
        ///     Gets or sets the color at eighty percent.
        /// </summary>
        public PlotColor ColorAt80Percent { get; set; }

        /// <summary>
        ///     Gets or sets the color at zero percent.
        /// </summary>
        public PlotColor ColorAtZeroPercent { get; set; }

        /// <summary>
        ///     Gets or sets the exception color.
        /// </summary>
        public PlotColor ExceptionColor { get; set; }

        /// <summary>
        ///     Gets or sets the extra mass label value.
        /// </summary>
        public double ExtraMassLabelValue { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether or not to format a single trace the same as multiple traces.
        /// </summary>
        public bool FormatSingleTraceSameAsMultiple { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether is extra mass labeled.
        /// </summary>
        public bool IsExtraMassLabeled { get; set; }

        /// <summary>
        ///     Gets or sets the label extra position.
        /// </summary>
        public int LabelExtraPosition { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether to label. the masses on the plot.
        /// </summary>
        public bool LabelMass { get; set; }

        /// <summary>
        ///     Gets or sets the label offset value.
        /// </summary>
        public double LabelOffsetValue
        {
            get
            {
                return GraphLabelOffsetAmount;
            }

            set
            {
                GraphLabelOffsetAmount = value;
            }
        }

        /// <summary>
        ///     Gets or sets the mass offset amount for the label to be shifted in.
        /// </summary>
        public double MassOffset { get; set; }

        /// <summary>
        ///     Gets or sets the max stacked spectra.
        /// </summary>
        public int MaxStackedSpectra { get; set; }

        /// <summary>
        ///     Gets or sets the peak label cursor input.
        /// </summary>
        public CursorInput PeakLabelCursorInput { get; private set;  }

        /// <summary>
        ///     Gets or sets the percentage adjust.
        /// </summary>
        public double PercentAdjust { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether to permit elbows.
        /// </summary>
        public bool PermitElbows { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether permit labels below peak.
        /// </summary>
        public bool PermitLabelsBelowPeak { get; set; }

        /// <summary>
        ///     Gets or sets the profile color.
        /// </summary>
        public PlotColor ProfileColor { get; set; }

        /// <summary>
        ///     Gets or sets the profile colors.
        /// </summary>
        public Collection<PlotColor> ProfileColors
        {       
            get
            {
                return _profilePerTraceColor;
            }

            // A null value is ignored, so the palette is never null through this setter.
            set
            {
                if (value != null)
                {
                    _profilePerTraceColor = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Range that is available for zooming.
        /// </summary>
        public override DoubleRange Range
        {
            set
            {
                XAxisDataStart = value.Low;
                XAxisDataEnd = value.High;

                SetXRange(XAxisDataStart, XAxisDataEnd);

                CheckForRangeLimits();

                RangeChanged?.Invoke(value);
            }       
        }

        /// <summary>The range has changed - when zooming or unzooming, etc.</summary>
        public Func<DoubleRange, bool> RangeChanged { get; set; }

        /// <summary>
        ///     Gets or sets the extension of the current value in the range.
        /// </summary>
        public double RangeExtension { get; set; }

        /// <summary>
        ///     Gets or sets the reference color.
        /// </summary>
        public PlotColor ReferenceColor { get; set; }

        /// <summary>
        ///     Gets or sets the regular color.
        /// </summary>
        public PlotColor RegularColor { get; set; }

        /// <summary>
        ///     Gets or sets the regular colors.
        /// </summary>
        public Collection<PlotColor> RegularColors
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

        /// <summary>
        ///     Gets or sets a value indicating whether related scans.
        /// </summary>
        public bool RelatedScans { get; set; }

        /// <summary>
        ///     Gets or sets the saturated color.
        /// </summary>
        public PlotColor SaturatedColor { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether show scaling per trace.
        /// </summary>
        public bool ShowScalingPerTrace { get; set; }

        /// <summary>
        ///     Gets or sets the spectrum style type.
        /// </summary>
        public SpectrumStyle SpectrumStyleType { get; set; }

        /// <summary>
        ///     Gets or sets the top fixed scale value.
        /// </summary>
        public double TopFixedScaleValue { get; set; }

        /// <summary>
        /// Appends live peaks to the end of the only trace; any other trace count, or an
        /// out-of-range traceId, leaves the graph unchanged and returns an empty rectangle.
        /// </summary>
        public PlotRectangle AddPeaksToCurveDataEnd(int traceId, PeaksPoint[] dataPeaks)
        {
            PlotRectangle revisedPlotRectangle = new PlotRectangle();
            if (traceId >= 0 && traceId < TraceList.Count && TraceList.Count == 1)
            {
                if (TraceList[traceId] is SpectrumTrace spectrumTrace)
                {
                    // The X maximum from before the append is kept so AxisUpdateNeeded can compare
                    // the old extent with the new last peak position.
                    double currentMax = XAxisDataMax;
                    double maxOfTraceYdata = spectrumTrace.MaximumYdataValue();

                    spectrumTrace.AddPointsToPeaksPointArray(dataPeaks);
                    spectrumTrace.PercentYScale = PercentYScale;

                    // The last element of dataPeaks becomes the new X maximum, so the peaks must
                    // be in ascending position order and the array must not be empty.
                    XAxisDataMax = dataPeaks[dataPeaks.Length - 1].Position;

                    
                   
                    // The label threshold is a percentage of the trace maximum; for example, a
                    // maximum of 2000 with LabelThreshold 5 labels only peaks at or above 100.
                    double minimumLabel = GetMaxForTrace(traceId) * LabelThreshold / 100.0;
                    bool isProfile = spectrumTrace.SpectrumStyle == SpectrumTrace.Style.Profile;

                    SetTraceLabeling(spectrumTrace, isProfile, minimumLabel);

                    bool isNewAxesRectangle = false;
                    // if the newly added data changes the maxY or max X we need to refresh not update. 
                    if (maxOfTraceYdata == spectrumTrace.MaximumYdataValue())
                    {
                        revisedPlotRectangle = AxisUpdateNeeded(currentMax, dataPeaks[dataPeaks.Length - 1].Position);
                        if (revisedPlotRectangle.Equals(this.PlotRectangle))
                        {
                            // this means that the fixed values used to calculate the AxisRectangle and label gaps
                            // do not need that update since it fits in the current space. thus we can update.
                            isNewAxesRectangle = true;
                        }
                    }
                    else
                    {
                        revisedPlotRectangle = this.PlotRectangle;
                        isNewAxesRectangle = true;
                    }

                    // only need to recreate if the AxesRectangle is different, otherwise recreating will kill
                    // the last point added
                    if (isNewAxesRectangle)
                    {
                        // The X range is widened by 10% of the maximum to leave room for incoming
                        // data; for example, a maximum of 800 gives an end of 880.
                        UpdateXRange(new DoubleRange(XAxisDataMin, XAxisDataMax + (XAxisDataMax * 0.1))); // show where extra data will display
                        // Resetting the additional-point count makes the next draw redraw the
                        // whole trace instead of only the appended points.
                        spectrumTrace.DataToPlot.CountAdditionalPoints = 0;
                    }

                    // the spectrumTrace has been modified outside the plotting - this makes sure the changes are in the
                    // plot if anything plots THE trace at the traceId place.
                    TraceList.RemoveAt(traceId);
                    TraceList.Insert(traceId, spectrumTrace);
                    SetTraces((new ReadOnlyCollection<TraceBase>(TraceList)));
                }
            }
            return revisedPlotRectangle;
        }

        /// <summary>
        ///     clear the current list of traces.
        /// </summary>
        public void ClearTraceList()
        {
            TraceList.Clear();
        }

        public override object Clone()
        {
            return new SpectrumGraph(this);
        }

        /// <summary>
        /// Copies current Graph to spectrum Graph
        /// </summary>
        /// <param name="spectrum">The spectrum object to copy to.</param>
        public void CopyTo(SpectrumGraph spectrum)
        {
            spectrum.CopyFrom(this);
        }

        /// <summary>
        ///     The draw.
        /// </summary>
        /// <param name="graphics">
        ///     The graphics.
        /// </param>
        public override void Draw(IPlotRender graphics)
        {
            int yAxisNameIndex = GetAxisNameIndex();

            UpdateRangePlotLimits();

            PeakLabelCursorInput.Clear();

            string localYAxisName = ZAxisName[yAxisNameIndex];
            bool yAxisOffset = OffsetYAxis;
            double yAxisOffsetInChars = YAxisOffsetInCharacters;

            if (TraceList.Count == 0)
            {
                return;
            }

            // The right axis spans scan numbers, widened by 0.49 on each side so the first and
            // last scan ticks are not drawn on the axis edges while staying within half a scan.
            Axis rightAxis = new Axis
                                 {
                                     XStart = 0,
                                     YStart = 0,
                                     XEnd = 1,
                                     YEnd = 1,
                                     MinDataValue = _startScanNumber - 0.49,
                                     MaxDataValue = _endScanNumber + 0.49,
                                     Decimals = 0,
                                     DecimalMinor = false,
                                     TickLeft = false,
                                     MinimumHorizontalLabelGap = 3,
                                     MinimumLabelVerticalGap = 1,
                                     Name = localYAxisName,
                                     NameXShift = 4.5,
                                     DrawFont = GraphFont,
                                     MinTickGapInInches = 0.1
                                 };

            // set local style and if style is auto, choose shade when there are too many scans to stack.
            SpectrumStyle localStyle = SpectrumStyleType;
            // Auto style switches to shade when more scans are loaded than MaxStackedSpectra; it
            // defaults to 50.
            if (localStyle == SpectrumStyle.AutoStyle && _numberOfScans > MaxStackedSpectra)
            {
                localStyle = SpectrumStyle.ShadeStyle;
            }

            if (localStyle == SpectrumStyle.ShadeStyle)
            {
                var nominalMap = new NominalMap();
                SetSuperTrace(nominalMap, Graph.TraceGrouping.Batch, 0);
            }
            else
            {
                SetSuperTrace(null, Graph.TraceGrouping.All, 1);
            }

            // Labelling gaps, axes, joining and the extra X axes follow the configured
            // SpectrumStyleType rather than the resolved localStyle, so an auto style that
            // resolved to shade still uses the non-shade layout for these.
            CalculateLabellingGaps(SpectrumStyleType, graphics);

            SetAnnotation();

            // set trace BaseModes for normalization.
            SetTraceBaseModes();

            // set the traces fixed scale
            SetTracesFixScale();

            // set attributes of traces

            AssignTraceAttributes();
            
            // set to normalization before preparation since preparation changes to true too.
            RestoreNormalization();

            SetAxes(true, !(SpectrumStyleType == SpectrumStyle.ShadeStyle));
            SetTracesMustJoin(SpectrumStyleType == SpectrumStyle.ShadeStyle);

            // no extra x axis unless empty scan or profile
            SetExtraXAxes(!(SpectrumStyleType == SpectrumStyle.ShadeStyle));

            ConfigureRightOfTrace(rightAxis);

            SetScanAttributes(localStyle);

            if (localStyle != SpectrumStyle.ShadeStyle)
            {
                SetGraphOverlay(Overlay, Elevation, Skew);
            }

            SetBackdrop(Backdrop, BackColor);

            // Draw it now 
            GraphPlotBaseDraw(graphics, true);

            // The fixed scale is locked only for the duration of this draw.
            ResetTracesFixScale();

            // SetScanAttributes may turn OffsetYAxis on for shade; the caller's settings are put
            // back here.
            OffsetYAxis = yAxisOffset;
            YAxisOffsetInCharacters = yAxisOffsetInChars;
        }

        /// <summary>
        /// Assigns the format provider, markers and label regions to the spectrum traces and their segments.
        /// </summary>
        private void AssignTraceAttributes()
        {
            foreach (TraceBase traceItem in TraceList)
            {
                if (traceItem is SpectrumTrace spectrumTrace)
                {
                    spectrumTrace.FormatProvider = FormatProvider;
                    AssignTraceMarkers(spectrumTrace);
                    spectrumTrace.LabelRegions = PeakLabelCursorInput;
                    for (int segmentIndex = 0; segmentIndex < traceItem.NumberOfSegments; segmentIndex++)
                    {
                        var peaksTrace = spectrumTrace[segmentIndex] as PeaksTrace;
                        peaksTrace.FormatProvider = FormatProvider;
                        peaksTrace.LabelRegions = PeakLabelCursorInput;
                    }
                }
            }
        }

        public bool EnhanceDensityShadeSetting(int trace)
        {
            SpectrumTrace traceToSet = GetTrace(trace);
            bool returnValue = false;
            if (traceToSet != null)
            {
                returnValue = traceToSet.EnhanceDensity;
            }
            return returnValue;
        }

        public double EnhanceFactorShadeSetting(int trace)
        {
            SpectrumTrace traceToSet = GetTrace(trace);
            double returnValue = 1.0;
            if (traceToSet != null)
            {
                returnValue = traceToSet.EnhanceFactor;
            }
            return returnValue;
        }

        /// <summary>
        /// Each trace's display mode is set from the same flag, which is true only when segment
        /// layouts match, scans[0] has more than one segment and the data extent lies within the
        /// current start and end.
        /// </summary>
        public void FixSegmentMassRanges(GraphicsScan[] scans)
        {
            for (int index = 0; index < _numberOfScans; index++)
            {
                // The guards skip null scans and indices beyond either the scans array or
                // TraceList, so mismatched lengths do not throw here.
                if (index < scans.Length && scans[index] != null && index < TraceList.Count)
                {
                    // if related, and the same number of segments in each scan, and if the range is currently greater than what we
                    // have then there is no reason to fix the ranges.  Also the ranges were previously defined by the data, so
                    // fixing has no point anyway.
                    bool displayMode = _segmentedScansTheSame && scans[0] != null && scans[0].Segments > 1
                                                              && XAxisDataMin >= XAxisDataStart
                                                              && XAxisDataMax <= XAxisDataEnd;

                    if (TraceList[index] is SpectrumTrace trace)
                    {
                        // since we are doing this ourselves, cannot get plot graph to set, therefore force them
                        trace.SetDisplayMode(displayMode);

                        // Segment ranges are forced to each scan's own segment mass ranges only in
                        // display mode.
                        if (displayMode)
                        {
                            SetSegmentRangeLimits(scans[index], trace);
                        }
                    }
                }
            }
        }

        public PlotColor GetProfileColor(int trace)
        {
            if (_profilePerTraceColor != null && _profilePerTraceColor.Count > 0)
            {
                // The modulo cycles the palette, so a trace index beyond its count wraps; for
                // example, trace 9 with 8 colors uses entry 1.
                return _profilePerTraceColor[trace % _profilePerTraceColor.Count];
            }
            else
            {
                return PlotColor.Black;
            }
        }

        public PlotColor GetRegularColor(int trace)
        {
            if (_regularPerTraceColor != null && _regularPerTraceColor.Count > 0)
            {
                return _regularPerTraceColor[trace % _regularPerTraceColor.Count];
            }
            else
            {
                return PlotColor.Black;
            }

        }

        public GraphicsScan[] GetScans()
        {
            return _graphicScans;
        }

        public IPeaksTraceData GetTraceData(int trace)
        {
            SpectrumTrace traceWanted = GetTrace(trace);
            if (traceWanted != null)
            {
                return traceWanted.DataToPlot;
            }
            return null;
        }

        public IPeaksTraceData GetTraceDataForScanIndex(int scanIndex)
        {
            IPeaksTraceData traceWanted = null;
            foreach (var trace in TraceList)
            {
                if (trace is SpectrumTrace spectrumTrace && spectrumTrace.SpectrumScanIndex == scanIndex)
                {
                    traceWanted = spectrumTrace.DataToPlot;
                }
            }
            return traceWanted;
        }

        public bool GrayscaleShadeSetting(int trace)
        {
            SpectrumTrace traceToSet = GetTrace(trace);
            bool returnValue = false;
            if (traceToSet != null)
            {
                returnValue = traceToSet.UseGrayScale;
            }
            return returnValue;
        }

        public PlotColor[] ProfilePerTraceColor()
        {
            return _profilePerTraceColor.ToArray();
        }

        public PlotColor[] RegularPerTraceColor()
        {
            return _regularPerTraceColor.ToArray();
        }

        /// <summary>
        ///     The set annotation.
        /// </summary>
        public void SetAnnotation()
        {
            if (TraceList != null)
            {
                foreach (var curve in TraceList)
                {
                    curve.ClearAnnotation();
                    foreach (var annotation in AnnotationList)
                    {
                        curve.AddAnnotation(annotation);
                    }
                }
            }
        }

        public void SetExtraLabelSettings(int labelExtraPosition, double labelExtraValue, bool labelWithExtraLabelMass)
        {
            LabelExtraPosition = labelExtraPosition;
            ExtraMassLabelValue = labelExtraValue;
            IsExtraMassLabeled = labelWithExtraLabelMass;
        }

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

        public void SetPerTraceColors(int traceIndex, PlotColor regularColor, PlotColor profileColor)
        {
            // Indices outside the palette are ignored, so this never grows the collection.
            if (_regularPerTraceColor != null && _regularPerTraceColor.Count > traceIndex)
            {
                _regularPerTraceColor[traceIndex] = regularColor;
            }
            if (_profilePerTraceColor != null && _profilePerTraceColor.Count > traceIndex)
            {
                _profilePerTraceColor[traceIndex] = profileColor;
            }
        }

        public void SetPerTraceColorToSingleColor(int traceIndex)
        {
            if (_regularPerTraceColor != null && _regularPerTraceColor.Count > traceIndex)
            {
                _regularPerTraceColor[traceIndex] = RegularColor;
            }
            if (_profilePerTraceColor != null && _profilePerTraceColor.Count > traceIndex)
            {
                _profilePerTraceColor[traceIndex] = ProfileColor;
            }
        }

        public void SetScans(GraphicsScan[] scans, int startScan, int endScan, bool inRelatedScans, int highlightIndex, BioPeak[] bioPeakInformation, PlotColor[] bioPeakColors)
        {
            SetScans(scans, startScan, endScan, inRelatedScans, highlightIndex, bioPeakInformation, bioPeakColors, (string[])null);
        }

        public void SetScans(GraphicsScan[] scans, int startScan, int endScan, bool inRelatedScans, int highlightIndex, BioPeak[] bioPeakInformation, BioPeak[] bioPeakInformation2, PlotColor[] bioPeakColors)
        {
            SetScans(scans, startScan, endScan, inRelatedScans, highlightIndex, bioPeakInformation, bioPeakColors, title: null, bioPeakInformation2);
        }
        
        /// <summary>
        /// Rebuilds all spectrum traces from scans; a two-element scans array with
        /// bioPeakInformation2 gives each scan its own bio peak set.
        /// </summary>
        public void SetScans(GraphicsScan[] scans, int startScan, int endScan, bool inRelatedScans, int highlightIndex, BioPeak[] bioPeakInformation, PlotColor[] bioPeakColors, string[] title, BioPeak[] bioPeakInformation2 = null)
        {
            if (scans == null)
            {
                return;
            }

            int scanLength = scans.Length;

            // The minimum starts very high and the maximum at zero so that the first segment or
            // scan mass range sets both.
            XAxisDataMin = 10000000000.0; // a detector could be this sensitive so use a really big number
            XAxisDataMax = 0;

            RelatedScans = inRelatedScans;

            // Only spectrum traces are removed, and other trace kinds in TraceList stay in place.
            ClearSpectrumTraces();

            // will be lost with our call to clear traces.

            _numberOfScans = scanLength == -1 ? _numberOfScans : scanLength;

            _startScanNumber = startScan;
            _endScanNumber = endScan;

            if (_numberOfScans == 0)
            {
                return;
            }

            // A shallow copy of the array, so later changes to the caller's array do not alter the
            // stored order, but the scan objects are shared.
            _graphicScans = scans.Clone() as GraphicsScan[];
            if (bioPeakInformation2 != null && scans.Length == 2)
            {
                AddScan(scans, 0, highlightIndex, bioPeakColors, bioPeakInformation, title, topTitle: null);
                AddScan(scans, 1, highlightIndex, bioPeakColors, bioPeakInformation2, title, topTitle: null);
            }
            else
            {
                AddAllScans(scans, highlightIndex, bioPeakInformation, bioPeakColors, title);
            }
            UpdateRangePlotLimits();

            TestIfSegmentedScansTheSame(scans);
            FixSegmentMassRanges(scans);

            CreateGraph(new ReadOnlyCollection<TraceBase>(TraceList));
            SetXRange(XAxisDataStart, XAxisDataEnd);
        }

        public void SetScans(GraphicsScan[] scans, int startScan, int endScan, bool inRelatedScans, int highlightIndex, BioPeak[] bioPeakInformation, PlotColor[] bioPeakColors, string[] title)
        {
            if (scans == null)
            {
                return;
            }

            int scanLength = scans.Length;

            XAxisDataMin = 10000000000.0; // a detector could be this sensitive so use a really big number
            XAxisDataMax = 0;

            RelatedScans = inRelatedScans;

            ClearSpectrumTraces();

            // will be lost with our call to clear traces.

            _numberOfScans = scanLength == -1 ? _numberOfScans : scanLength;

            _startScanNumber = startScan;
            _endScanNumber = endScan;

            if (_numberOfScans == 0)
            {
                return;
            }

            _graphicScans = scans.Clone() as GraphicsScan[];

            AddAllScans(scans, highlightIndex, bioPeakInformation, bioPeakColors, title);


            CompleteGraphCreate(scans);
        }

        public void SetScansWithBioPeaks(GraphicsScan[] scans, int startScan, int endScan, bool inRelatedScans, int highlightIndex, BioPeakData[] bioPeakInformation, string[] title, string[] topTitle = null)
        {
            if (scans == null)
            {
                return;
            }

            int scanLength = scans.Length;

            XAxisDataMin = 10000000000.0; // a detector could be this sensitive so use a really big number
            XAxisDataMax = 0;

            RelatedScans = inRelatedScans;

            ClearSpectrumTraces();

            // will be lost with our call to clear traces.

            _numberOfScans = scanLength == -1 ? _numberOfScans : scanLength;

            _startScanNumber = startScan;
            _endScanNumber = endScan;

            if (_numberOfScans == 0)
            {
                return;
            }

            _graphicScans = scans.Clone() as GraphicsScan[];

            AddAllScans(scans, highlightIndex, bioPeakInformation, title, topTitle);
            
            UpdateRangePlotLimits();

            TestIfSegmentedScansTheSame(scans);
            FixSegmentMassRanges(scans);

            CreateGraph(new ReadOnlyCollection<TraceBase>(TraceList));
            SetXRange(XAxisDataStart, XAxisDataEnd);
        }

        public void SetScansWithTopTitles(GraphicsScan[] scans, int startScan, int endScan, bool inRelatedScans, int highlightIndex, BioPeak[] bioPeakInformation, PlotColor[] bioPeakColors, string[] title, string[] topTitle)
        {
            if (scans == null)
            {
                return;
            }

            int scanLength = scans.Length;

            XAxisDataMin = 10000000000.0; // a detector could be this sensitive so use a really big number
            XAxisDataMax = 0;

            RelatedScans = inRelatedScans;

            ClearSpectrumTraces();

            // will be lost with our call to clear traces.

            _numberOfScans = scanLength == -1 ? _numberOfScans : scanLength;

            _startScanNumber = startScan;
            _endScanNumber = endScan;

            if (_numberOfScans == 0)
            {
                return;
            }

            _graphicScans = scans.Clone() as GraphicsScan[];

            AddAllScans(scans, highlightIndex, bioPeakInformation, bioPeakColors, title, topTitle);
            
            CompleteGraphCreate(scans);
        }

        public void SetTracesFixScale()
        {
            if (FixScale)
            {
                foreach (TraceBase curveItem in TraceList)
                {
                    curveItem.LockBase(TopFixedScaleValue);
                }
            }
        }

        public void ShadeSettings(int trace, bool useGrayScale, bool enhanceDensity, double enhanceFactor)
        {
            SpectrumTrace traceToSet = GetTrace(trace);
            if (traceToSet != null)
            {
                traceToSet.UseGrayScale = useGrayScale;
                traceToSet.EnhanceDensity = enhanceDensity;
                traceToSet.EnhanceFactor = enhanceFactor;
            }
        }

        /// <summary>
        /// Copies an object to another instance
        /// </summary>
        /// <param name="plotToCopy">The object to copy make a copy from</param>
        protected void CopyFrom(SpectrumGraph plotToCopy)
        {
            base.CopyFrom(plotToCopy);

            // The scan array is shared with the source graph, while the color palettes are copied
            // into new collections.
            _graphicScans = plotToCopy._graphicScans;
            _numberOfScans = plotToCopy._numberOfScans;
            _startScanNumber = plotToCopy._startScanNumber;
            _endScanNumber = plotToCopy._endScanNumber;

            Collection<PlotColor> colorItems = plotToCopy._regularPerTraceColor;
            _regularPerTraceColor = new Collection<PlotColor>();
            foreach (PlotColor item in colorItems)
            {
                _regularPerTraceColor.Add(item);
            }

            colorItems = plotToCopy._profilePerTraceColor;
            _profilePerTraceColor = new Collection<PlotColor>();
            foreach (PlotColor item in colorItems)
            {
                _profilePerTraceColor.Add(item);
            }

            ColorAtZeroPercent = plotToCopy.ColorAtZeroPercent;
            ColorAt20Percent = plotToCopy.ColorAt20Percent;
            ColorAt40Percent = plotToCopy.ColorAt40Percent;
            ColorAt60Percent = plotToCopy.ColorAt60Percent;
            ColorAt80Percent = plotToCopy.ColorAt80Percent;
            ColorAt100Percent = plotToCopy.ColorAt100Percent;

            ProfileColor = plotToCopy.ProfileColor;
            ReferenceColor = plotToCopy.ReferenceColor;
            RegularColor = plotToCopy.RegularColor;
            SaturatedColor = plotToCopy.SaturatedColor;
            ExceptionColor = plotToCopy.ExceptionColor;

            ApplyLabelsToProfile = plotToCopy.ApplyLabelsToProfile;
            LabelMass = plotToCopy.LabelMass;
            MassOffset = plotToCopy.MassOffset;

            PercentAdjust = plotToCopy.PercentAdjust;
            PermitElbows = plotToCopy.PermitElbows;
            PermitLabelsBelowPeak = plotToCopy.PermitLabelsBelowPeak;

            IsExtraMassLabeled = plotToCopy.IsExtraMassLabeled;
            LabelExtraPosition = plotToCopy.LabelExtraPosition;
            ExtraMassLabelValue = plotToCopy.ExtraMassLabelValue;

            RangeExtension = plotToCopy.RangeExtension;
            RelatedScans = plotToCopy.RelatedScans;

            TopFixedScaleValue = plotToCopy.TopFixedScaleValue;
            ShowScalingPerTrace = plotToCopy.ShowScalingPerTrace;

            SpectrumStyleType = plotToCopy.SpectrumStyleType;
            MaxStackedSpectra = plotToCopy.MaxStackedSpectra;
            FormatSingleTraceSameAsMultiple = plotToCopy.FormatSingleTraceSameAsMultiple;
        }

        /// <summary>
		/// Updates the axes limits from the mass ranges if out of range.
		/// </summary>
        protected override void UpdateRangePlotLimits()
        {
            double range = XAxisDataMax - XAxisDataMin;

            // A zero range means a single mass, so RangeExtension is added on each side; for
            // example, a peak at 500 with extension 1.0 gives 499 to 501.
            if (range == 0)
            {
                // since we are displaying one peak, we should make the minimum and max the peak mass less and more than the peak
                if (IsPlotFromStart)
                {
                    double value = XAxisDataMin - RangeExtension;
                    XAxisDataStart = value < 0 ? 0 : value;
                }

                if (IsPlotToEnd)
                {
                    XAxisDataEnd = XAxisDataMax + RangeExtension;
                }
              }
            else
            {
                // For related scans the padding is PercentAdjust percent of the range; for
                // example, 100 to 1100 with 0.6 pads by 6 on each side. Unrelated scans get no
                // padding.
                double percent = RelatedScans ? (PercentAdjust / 100) * range : 0;

                // Start and end are changed only when the plot follows the data start or end, so a
                // user-fixed side keeps its value.
                if (IsPlotFromStart)
                {
                    double value = XAxisDataMin - percent;
                    XAxisDataStart = value < 0 ? 0 : value;
                }

                if (IsPlotToEnd)
                {
                    XAxisDataEnd = XAxisDataMax + percent;
                }
            }

            SetXRange(XAxisDataStart, XAxisDataEnd);
        }

        /// <summary>
        /// Assumes the trace has at least scan.Segments segments, as AddScan creates them from the
        /// same scan.
        /// </summary>
        private static void SetSegmentRangeLimits(GraphicsScan scan, SpectrumTrace trace)
        {
            for (int index = 0; index < scan.Segments; index++)
            {
                DoubleRange mr = scan.GetSegmentMassRange(index);
                trace[index].SetRange(mr.Low, mr.High);
            }
        }

        /// <summary>
        /// Adds all the scans to the traces.
        /// </summary>
        /// <param name="scans">The scans passed in.</param>
        /// <param name="highlightIndex">The highlighting index.</param>
        /// <param name="bioPeakInformation">The bio peak information.</param>
        /// <param name="bioPeakColors">The bio peak colors.</param>
        /// <param name="title">The traces titles.</param>
        /// <param name="topTitle">The top traces titles.</param>
        private void AddAllScans(GraphicsScan[] scans, int highlightIndex, BioPeak[] bioPeakInformation, PlotColor[] bioPeakColors, string[] title, string[] topTitle = null)
        {
            for (int index = 0; index < _numberOfScans; index++)
            {
                AddScan(scans, index, highlightIndex, bioPeakColors, bioPeakInformation, title, topTitle);
            }
        }

        /// <summary>
        /// Adds all the scans to the traces.
        /// </summary>
        /// <param name="scans">The scans passed in.</param>
        /// <param name="highlightIndex">The highlighting index.</param>
        /// <param name="bioPeakInformation">The bio peak information.</param>
        /// <param name="title">The traces titles.</param>
        /// <param name="topTitles">the top traces titles.</param>
        private void AddAllScans(GraphicsScan[] scans, int highlightIndex, BioPeakData[] bioPeakInformation, string[] title, string[] topTitles)
        {
            for (int index = 0; index < _numberOfScans; index++)
            {
                BioPeakData peakData = bioPeakInformation[index];
                if (peakData != null)
                {
                    AddScan(scans, index, highlightIndex, peakData.PeakColors, peakData.PeakInformation, title, topTitles);
                }
                else
                {
                    AddScan(scans, index, highlightIndex, null, null, title, topTitles);
                }
            }
        }

        /// <summary>
        /// A null scan adds no trace, so TraceList then has fewer entries than scans and a later
        /// trace whose scan index lies past the end of the list is added at the end.
        /// </summary>
        private void AddScan(GraphicsScan[] scans, int scanIndex, int highlightIndex, PlotColor[] bioPeakColors, BioPeak[] bioPeakInformation, string[] title, string[] topTitle = null)
        {
            bool topTitleAvaliable = topTitle != null;
            GraphicsScan scan = scans[scanIndex];
            if (scan == null)
            {
                return;
            }

            // Highlighting applies only when more than one scan is shown.
            bool highlighting = (scanIndex == highlightIndex) && (_numberOfScans > 1);
            var trace = new SpectrumTrace
                                        {
                                            BackgroundColor = PlotBackgroundColor,
                                            HighlightShade = SelectedTraceHighlightShade,
                                            Highlight = highlighting
                                        };
            for (int segmentIndex = 0; segmentIndex < scan.Segments; segmentIndex++)
            {
                PeaksPointArray peaksPointArray = scan.GetReadings(segmentIndex);

                if (peaksPointArray is ColoredPeakArray)
                {
                    var penFromColorCreator = new PenFromColorCreator();
                    // Peak colors are attached only when the segment is itself a SpectrumTrace.
                    if (trace[segmentIndex] is SpectrumTrace spectrumTrace)
                    {
                        spectrumTrace.PeakColors = penFromColorCreator.ColorSupplier;
                    }
                }

                trace.SetPeaks(peaksPointArray);
                AssignTraceMarkers(trace);
                trace.SpectrumTraceIonMarker = TraceIonMarkerList;
                trace[segmentIndex].ClearAnnotation();
                foreach (IAnnotations annotation in AnnotationList)
                {
                    trace[segmentIndex].AddAnnotation(annotation);
                }

                ((PeaksTrace)trace[segmentIndex]).LabelRegions = PeakLabelCursorInput;

                if (bioPeakColors != null)
                {
                    for (int i = 0; i < bioPeakColors.Length; i++)
                    {
                        ((SpectrumTrace)trace[segmentIndex]).BioPeakColor(i, bioPeakColors[i]);
                    }
                }

                ((PeaksTrace)trace[segmentIndex]).DecimalPlaces = LabelDecimals;

                ((PeaksTrace)trace[segmentIndex]).BioPeaks = bioPeakInformation;

                DoubleRange segmentMassRange = scan.GetSegmentMassRange(segmentIndex);
                double segmentLowMass = segmentMassRange.Low;
                double segmentHighMass = segmentMassRange.High;

                XAxisDataMin = Math.Min(XAxisDataMin, segmentLowMass);
                XAxisDataMax = Math.Max(XAxisDataMax, segmentHighMass);
            }

            // The whole-scan mass range also widens the extent, and the final Max keeps the
            // maximum from falling below the minimum when every scan reports zero masses.
            XAxisDataMin = Math.Min(XAxisDataMin, scan.LowMass);
            XAxisDataMax = Math.Max(XAxisDataMax, scan.HighMass);
            XAxisDataMax = Math.Max(XAxisDataMax, XAxisDataMin);

            // SpectrumScanIndex holds the scan number, not the array index;
            // GetTraceDataForScanIndex matches on it.
            trace.SpectrumScanIndex = scan.ScanNumber;

            trace.SetExtraLabeling(LabelExtraPosition, ExtraMassLabelValue);

            // When topTitle is given it must have an entry for every scanIndex, because unlike
            // title its length is not checked.
            if (topTitleAvaliable)
            {
                trace.TopTitle = topTitle[scanIndex];
            }

            if (title != null && title.Length > scanIndex)
            {
                trace.Title = title[scanIndex];
            }
            else
            {
                trace.Title = string.Empty;
            }

            if (GraphPeakLabelBuilderInterface != null)
            {
                for (int segmentIndex = 0; segmentIndex < trace.NumberOfSegments; segmentIndex++)
                {
                    trace[segmentIndex].PeakLabelBuilderInterface = GraphPeakLabelBuilderInterface;
                }
            }
            trace.SetMassLabelOffset(MassOffset);

            // TraceId holds the position in the scans array.
            trace.TraceId = scanIndex; // helps match it up later.

            // Insert at scanIndex when TraceList already holds that many entries; skipped null
            // scans reduce that count, and then the trace goes at the end.
            TraceList.Insert(Math.Min(scanIndex, TraceList.Count), trace);
        }

        /// <summary>
        /// The PPD envelope markers are combined with the annotation markers only when any exist;
        /// otherwise the annotation list is shared directly.
        /// </summary>
        internal void AssignTraceMarkers(SpectrumTrace spectrumTrace)
        {
            if (PPDEnvelopeMarkerList.MarkerList != null && PPDEnvelopeMarkerList.MarkerList.Count > 0)
            {
                var gmList = new GraphicMarkerList();
                gmList.Add(AnnotationMarkerList);
                gmList.Add(PPDEnvelopeMarkerList);
                spectrumTrace.SpectrumTraceMarker = gmList;
            }
            else
            {
                spectrumTrace.SpectrumTraceMarker = AnnotationMarkerList;
            }
        }

        /// <summary>
        /// Calculates extra space taken up by the labels.
        /// </summary>
        /// <param name="style">The spectrum style.</param>
        /// <param name="graphics">The graphics class to use for measuring strings.</param>
        private void CalculateLabellingGaps(SpectrumStyle style, IPlotRender graphics)
        {
            int heightInChars = 0;
            int widthInChars = 0;

            bool labelAboveGraph = false;
            bool containsSubscript = false;
            if (GraphPeakLabelBuilderInterface != null)
            {
                var plotSize = new PlotSize();
                plotSize = GraphPeakLabelBuilderInterface.GetLabelSizeInChars(plotSize);
                heightInChars = (int)plotSize.Height;
                widthInChars = (int)plotSize.Width;
                labelAboveGraph = GraphPeakLabelBuilderInterface.LabelAboveGraph();
                containsSubscript = GraphPeakLabelBuilderInterface.ContainsSubscript();
            }

            // The fallback width allows the decimals plus six characters for the integer part and
            // the point; for example, one decimal reserves 7 characters.
            if (LabelMass && heightInChars == 0)
            {
                heightInChars = 1; // as a minimum
                widthInChars += LabelDecimals + 6;
            }

            if (IsExtraMassLabeled)
            {
                heightInChars++;
            }

            // Shade style reserves no extra label width, and the stick and profile styles reserve
            // 2.
            double extraWidth = style == SpectrumStyle.ShadeStyle ? 0 : 2;
            CalculateLabelGaps(graphics, heightInChars, widthInChars, labelAboveGraph, extraWidth, Boxed, Rotate, containsSubscript);
        }

        /// <summary>
        /// The clear traces.
        /// </summary>
        private void ClearSpectrumTraces()
        {
            var removalTraces = new ArrayList();
            foreach (var trace in TraceList)
            {
                if (trace is SpectrumTrace spectrumTraceItem)
                {
                    removalTraces.Add(spectrumTraceItem);
                }
            }

            foreach (var trace in removalTraces)
            {
                TraceList.Remove((TraceBase)trace);
            }
        }

        private void CompleteGraphCreate(GraphicsScan[] scans)
        {
            UpdateRangePlotLimits();

            TestIfSegmentedScansTheSame(scans);
            FixSegmentMassRanges(scans);

            CreateGraph(new ReadOnlyCollection<TraceBase>(TraceList));
            SetXRange(XAxisDataStart, XAxisDataEnd);
        }

        /// <summary>
        /// Configures the right side of the trace.
        /// </summary>
        /// <param name="rightAxis">The right axis to configure.</param>
        private void ConfigureRightOfTrace(Axis rightAxis)
        {
            if (RelatedScans)
            {
                if (_numberOfScans > 1 || SpectrumStyleType == SpectrumStyle.ShadeStyle)
                {
                    SetRightOfTrace(RightOfTrace.Axis, SpaceAtRight, 0, rightAxis, CursorRegion.CursorInputType.CursorScan, true);
                }
                else
                {
                    SetRightOfTrace(RightOfTrace.Blank, 2.5, 0.1, null, CursorRegion.CursorInputType.CursorIntensity);
                }
            }
            else if (ShowNormalizeValue)
            {
                // Per-trace scaling text appears only for unrelated scans when normalize values
                // are shown and there are several traces, or when single traces use the
                // multi-trace format.
                if (_numberOfScans > 1 || FormatSingleTraceSameAsMultiple)
                {
                    if (ShowScalingPerTrace)
                    {
                        SetRightOfTrace(RightOfTrace.Scaling, SpaceAtRight, 0.5, null, CursorRegion.CursorInputType.CursorIntensity);
                        SetRightTitleSplit(" +-", 0);
                    }
                    else
                    {
                        SetRightOfTrace(RightOfTrace.Blank, 2.5, 0.0, null, CursorRegion.CursorInputType.CursorIntensity);
                    }
                }
                else
                {
                    SetRightOfTrace(RightOfTrace.Blank, 2.5, 0.0, null, CursorRegion.CursorInputType.CursorIntensity);
                }
            }
            else
            {
                SetRightOfTrace(RightOfTrace.Blank, 2.5, 0.0, null, CursorRegion.CursorInputType.CursorIntensity);
            }
        }

        /// <summary>
        /// Absolute mode uses the second axis name, and every other mode uses the first.
        /// </summary>
        private int GetAxisNameIndex()
        {
            int yAxisNameIndex = 0;
            switch (NormalMode)
            {
                case NormalMode.PercentBase:
                    yAxisNameIndex = 0;
                    break;
                case NormalMode.Absolute:
                    yAxisNameIndex = 1;
                    break;
                case NormalMode.AutoZero:
                    yAxisNameIndex = 0;
                    break;
            }

            return yAxisNameIndex;
        }

        /// <summary>
        /// Returns null when the index is too large or the trace is not a SpectrumTrace; a negative
        /// index is not checked and would throw.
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
        /// Sets the scan attributes.
        /// </summary>
        /// <param name="localStyle">The local style.</param>
        private void SetScanAttributes(SpectrumStyle localStyle)
        {
            int traceIndex = 0;
            int scanIndex = 0;

            // Traces and scans are matched by position, so TraceList order must equal the order of
            // _graphicScans; both indices advance even for non-spectrum traces.
            foreach (var traceItem in TraceList)
            {
                if (traceItem is SpectrumTrace spectrumTrace)
                {
                    spectrumTrace.ApexLabelColor = ApexLabelColor;
                    spectrumTrace.ApexLabelLineColor = ApexLabelLineColor;
                    spectrumTrace.BackgroundColor = PlotBackgroundColor;
                    spectrumTrace.ApexLabelLineThickness = ApexLabelLineThickness;
                    spectrumTrace.ApexLabelSmoothJoiningLine = ApexLabelSmoothJoiningLine;
                    spectrumTrace.ApexLabelBlendLines = ApexLabelBlendLines;
                    spectrumTrace.SmoothConnectedLines = SmoothConnectedLines;
                    spectrumTrace.IncludeMarkersInScaling = IncludeMarkersInScaling;
                    spectrumTrace.HighlightShade = SelectedTraceHighlightShade;

                    // Returning here stops styling the remaining traces when TraceList holds more
                    // spectrum traces than the scan snapshot has entries.
                    if (scanIndex >= _graphicScans.Length)
                    {
                        return;
                    }

                    GraphicsScan scan = _graphicScans[scanIndex];
                    // A null scan still consumes a trace slot, which keeps later traces aligned
                    // with their scans and per-trace colors.
                    if (scan == null)
                    {
                        // we should have a null place holder in the list where we are missing information
                        scanIndex++;
                        traceIndex++; // don't skip.
                        continue;
                    }

                    // Under AutoStyle a centroid scan selects StickStyle and a profile scan
                    // ProfileStyle.
                    bool isCentroid = scan.IsCentroid;
                    double minimumLabel = GetMaxForTrace(scanIndex) * LabelThreshold / 100.0;

                    // Once AutoStyle has picked a style for one trace, localStyle keeps that value
                    // for later traces, but each trace re-evaluates it here because the condition
                    // still holds while the style is not shade.
                    if (SpectrumStyleType == SpectrumStyle.AutoStyle && localStyle != SpectrumStyle.ShadeStyle)
                    {
                        // double check that trace was Profile
                        localStyle = isCentroid ? SpectrumStyle.StickStyle : SpectrumStyle.ProfileStyle;
                    }

                    SetTraceLabeling(spectrumTrace, localStyle == SpectrumStyle.ProfileStyle, minimumLabel);

                    switch (localStyle)
                    {
                        case SpectrumStyle.ProfileStyle:
                            spectrumTrace.Thickness = GetTraceThickness(traceIndex);
                            spectrumTrace.TraceDashStyle = GetTraceDashStyle(traceIndex);
                            spectrumTrace.SpectrumStyle = SpectrumTrace.Style.Profile;
                            spectrumTrace.TraceColor = GetProfileColor(traceIndex);
                            spectrumTrace.SetProfileColor(spectrumTrace.TraceColor);
                            break;
                        case SpectrumStyle.StickStyle:
                            spectrumTrace.Thickness = GetTraceThickness(traceIndex);
                            spectrumTrace.TraceDashStyle = GetTraceDashStyle(traceIndex);
                            spectrumTrace.SpectrumStyle = SpectrumTrace.Style.Stick;
                            spectrumTrace.TraceColor = GetRegularColor(traceIndex);
                            spectrumTrace.SetStickColors(spectrumTrace.TraceColor, SaturatedColor, ReferenceColor, ExceptionColor);
                            break;
                        case SpectrumStyle.ShadeStyle:
                            var trace = traceItem as SpectrumTrace;
                            trace.TraceColor = GetRegularColor(traceIndex);
                            // Shade rendering needs the Y axis offset; Draw restores the caller's
                            // OffsetYAxis and YAxisOffsetInCharacters after drawing.
                            OffsetYAxis = true; // needed to display the shades.
                            spectrumTrace.SpectrumStyle = SpectrumTrace.Style.Shade;
                            spectrumTrace.SetShadeColors(ColorAtZeroPercent, ColorAt20Percent, ColorAt40Percent, ColorAt60Percent, ColorAt80Percent, ColorAt100Percent, false, false, 1.0);
                            break;
                    }

                    spectrumTrace.SetMassLabelOffset(MassOffset);
                    spectrumTrace.SetExtraLabeling(LabelExtraPosition, ExtraMassLabelValue);
                }
                // Both counters advance for every trace item, spectrum or not, so the indices stay
                // positional.
                scanIndex++;
                traceIndex++;
            }
        }

        /// <summary>
        /// Profile traces are labelled only when ApplyLabelsToProfile is set; otherwise labelling
        /// is switched off, and the offset, rotation and box settings still apply.
        /// </summary>
        private void SetTraceLabeling(SpectrumTrace spectrumTrace, bool isProfile, double minimumLabel)
        {
            if (ApplyLabelsToProfile || !isProfile)
            {
                spectrumTrace.SetLabeling(LabelMass, LabelDecimals, IsExtraMassLabeled, LabelMarkers, LabelBasePeak, LabelOffset ? GraphLabelOffsetAmount : 0, Rotate, Boxed, minimumLabel);

                spectrumTrace.ApexLabelPermitElbows = PermitElbows;
                spectrumTrace.ApexLabelAllowBelowPeakApex = PermitLabelsBelowPeak;
            }
            else
            {
                // don't pass min for display it is not used.
                spectrumTrace.SetLabeling(false, LabelDecimals, false, false, false, LabelOffset ? GraphLabelOffsetAmount : 0, Rotate, Boxed, minimumLabel);
            }
        }

        /// <summary>
        /// Sets _segmentedScansTheSame to true only when every non-null scan has the same segment
        /// count as scans[0] and each segment's low and high mass matches scans[0] within 1e-10.
        /// </summary>
        private void TestIfSegmentedScansTheSame(GraphicsScan[] scans)
        {
            // The flag starts true, so a null first scan leaves it true and the segment checks are
            // skipped.
            _segmentedScansTheSame = true;

            int trace = 0;
            // Reads scans[0] without a length check, so callers must pass a non-empty array; the
            // SetScans paths return before this when there are zero scans.
            GraphicsScan scan = scans[trace];
            if (scan == null)
            {
                return;
            }

            int segmentTest = scan.Segments;

            trace++;

            // Null scans after the first are ignored by both comparisons.
            for (; trace < _numberOfScans; trace++)
            {
                if (scans[trace] != null)
                {
                    _segmentedScansTheSame = (segmentTest == scans[trace].Segments);

                    if (!_segmentedScansTheSame)
                    {
                        return;
                    }
                }
            }

            trace = 0;

            int segments = scan.Segments;
            double[] startMasses = new double[segments];
            double[] stopMasses = new double[segments];
            for (int i = 0; i < segments; i++)
            {
                DoubleRange mr = scan.GetSegmentMassRange(i);
                startMasses[i] = mr.Low;
                stopMasses[i] = mr.High;
            }

            trace++;

            for (; trace < _numberOfScans; trace++)
            {
                if (scans[trace] != null)
                {
                    for (int segment = 0; segment < scans[trace].Segments; segment++)
                    {
                        DoubleRange mr = scans[trace].GetSegmentMassRange(segment);

                        // A tolerance of 1e-10 treats masses as equal despite floating-point
                        // noise; for example 400.00000000001 and 400.0 compare equal.
                        if (Math.Abs(mr.Low - startMasses[segment]) > 0.0000000001
                            || Math.Abs(mr.High - stopMasses[segment]) > 0.0000000001)
                        {
                            _segmentedScansTheSame = false;
                            return;
                        }
                    }
                }
            }
        }
    }
}
