using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;
using BrimerelFisher.CommonCore.PlotCore.Properties;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Handle the display of the labels, markers
    ///  for peaks on a chromatogram
    /// </summary>
    ///
    public class ChromatogramPeakLabelBuilder : IPeakLabelBuilder, ICloneable
    {
        /// <summary>
        /// Key used for the detected annotations
        /// </summary>
        public const string DetectedAnnotationKey = "Detected Annotations";

        #region private fields
        private int _linesPerLabel;

        #endregion

        #region public properties
        ///<summary>
        ///The color of the text to use on the labels
        ///</summary>
        public PlotColor TextColor { get; set; }

        ///<summary>
        ///The color of the lines attaching the labels to the trace
        ///</summary>
        public PlotColor LineColor { get; set; }

        ///<summary>
        ///The thickness of the lines attaching the labels to the trace
        ///</summary>
        public int LineThickness { get; set; }

        ///<summary>
        ///True if a smooth join should be used between the line and the baseline
        ///</summary >
        public bool SmoothJoiningLine { get; set; }

        /// <summary>
        /// True if the joining line and an annotation label should be blended
        /// </summary>
        public bool BlendJoiningLine { get; set; }

        ///<summary>
        ///The precision to use for the display of the text labels that show
        ///the values without suitability notations.
        ///</summary>
        public int Precision { get; set; }

        ///<summary>
        ///True if the retention time should be part of the label
        ///</summary>
        public bool LabelRT { get; set; }

        ///<summary>
        ///Format settings for the RT label.
        ///</summary>
        public TimeFormat RetentionTimeFormat { get; set; }

        ///<summary>
        ///True if the area at the peak apex (or manual integration if used)
        /// should be part of the label.
        ///</summary>
        public bool LabelArea { get; set; }

        /// <summary>
        /// True if the area should be displayed in exponential format
        /// </summary>
        public bool ExponentialArea { get; set; }

        /// <summary>
        /// True if exponential display only applies when the value exceeds a threshold
        /// </summary>
        public bool ApplyThresholdToExponentialValues { get; set; }

        /// <summary>
        /// Number of decimal places used for displaying the value as an exponential.
        /// </summary>
        public int ExponentialAreaPrecision { get; set; }

        ///<summary>
        ///True if the scan number at peak apex should be part of the label.
        ///</summary>
        public bool LabelScanNumber { get; set; }

        ///<summary>
        ///True if the peak intensity at peak apex (or manual integration if used)
        ///should be part of the label.
        ///</summary>
        public bool LabelHeight { get; set; }

        /// <summary>
        /// True if the height should be display as an exponential
        /// </summary>
        [DefaultValue(false)]
        public bool ExponentialHeight { get; set; }

        /// <summary>
        /// Number of decimal places used for displaying the value as an exponential.
        /// </summary>
        public int ExponentialHeightPrecision { get; set; }

        /// <summary>
        /// True if signal-to-noise should be part of the label
        ///</summary>
        public bool LabelSignalToNoise { get; set; }

        /// <summary>
        /// True if the signal-to-noise should be display as an exponential
        /// </summary>
        public bool ExponentialSignalToNoise { get; set; }

        /// <summary>
        /// Number of decimal places used for displaying the value as an exponential.
        /// </summary>
        public int ExponentialSignalToNoisePrecision { get; set; }

        ///<summary>
        ///True if the name should be part of the label
        ///</summary>
        public bool LabelName { get; set; }

        ///<summary>
        ///True if the peak labels on the chromatogram should be boxed
        ///</summary>
        public bool BoxLabels { get; set; }

        ///<summary>
        ///True if elbow markers are allowed to be drawn  (requires BoxLabels to be true)
        ///</summary>
        public bool ElbowMarkersPermitted { get; set; }

        ///<summary>
        ///Specifies the type of elbow markers to draw (requires BoxLabels to be true)
        ///</summary>
        public int ElbowMarkerShapes { get; set; }

        ///<summary>
        ///Value to protect the diagonal line of the elbow (requires BoxLabels to be true)
        ///</summary>
        public int ProtectElbowDiagonal { get; set; }

        ///<summary>
        ///True iff a label can be drawn below the apex of a peak.
        ///</summary>
        public bool AllowLabelsBelowPeakApex { get; set; }

        ///<summary>
        ///True to rotate chromatography peak labels to 45 degree positive angle (default must be false)
        ///</summary >
        public bool RotateLabels { get; set; }

        /// <summary>
        /// Color of the baseline for peaks
        /// </summary>
        public PlotColor PeakBaselineColor { get; set; }
        /// <summary>
        /// Color of the outline of the plot for peaks
        /// </summary>
        public PlotColor PeakOutlineColor { get; set; }
        /// <summary>
        /// Color to fill the peaks
        /// </summary>
        public PlotColor PeakFillColor { get; set; }
        /// <summary>
        /// Symbol to draw at the ends of the peak baselines
        /// </summary>
        public Symbol PeakBaselineSymbol { get; set; }

        /// <summary>
        /// Add the base peak to the peak label
        /// </summary >
        public bool LabelBasePeak { get; set; }

        /// <summary>
        /// Add mass values to the peak labels
        /// </summary >
        public bool LabelMassToCharge { get; set; }

        ///<summary>
        ///The precision to use for text labels that show the mass
        ///</summary>
        public int MassPrecision { get; set; }

        ///<summary>
        ///The precision to use for text labels that show the time
        ///</summary>
        public int TimePrecision { get; set; }
        ///<summary>
        ///Prefix for the RMS Units text in the Signal to Noise Label
        ///</summary>
        public string PeakLabelRmsUnits { get; set; }

        ///<summary>
        ///Prefix for the Signal to Noise text in the Signal to Noise Label
        ///</summary>
        public string PeakLabelSignalToNoisePrefix { get; set; }

        ///<summary>
        ///Prefix for the Suitability text in the Flags Labels
        ///</summary>
        public string PeakLabelSuitabilityPrefix { get; set; }

        ///<summary>
        /// Display text when signal is too small to be measurable.  Correct 
        /// spelling of "infinite".
        ///</summary>
        public string PeakLabelSignalToNoiseInfinite { get; set; }
        ///<summary>
        /// Display text when the signal-to-noise could not be calculated.
        ///</summary>
        public string PeakLabelSignalToNoiseNotApplicable { get; set; }

        ///<summary>
        ///Prefix for the Retention Time text in peak labels
        ///</summary>
        public string PeakLabelPrefixRt { get; set; }

        ///<summary>
        ///Prefix for the Scan number text in peak labels
        ///</summary>
        public string PeakLabelPrefixScanNumber { get; set; }

        ///<summary>
        ///Prefix for the Area text in peak labels, for automatic integration
        ///</summary>
        public string PealLabelPrefixAutomaticArea { get; set; }

        ///<summary>
        ///Prefix for the Area text in peak labels, for manual integration
        ///</summary>
        public string PeakLabelPrefixManualArea { get; set; }

        ///<summary>
        ///Prefix for the Height text in peak labels, for automatic integration
        ///</summary>
        public string PealLabelPrefixAutomaticHeight { get; set; }

        ///<summary>
        ///Prefix for the Height text in peak labels, for manual integration
        ///</summary>
        public string PeakLabelPrefixManualHeight { get; set; }

        ///<summary>
        /// Prefix for the base peak value in peak labels
        ///</summary>
        public string PeakLabelBasePeakPrefix { get; set; }

        ///<summary>
        /// Prefix for the peak width at half height in peak labels
        ///</summary>
        public string PeakLabelWidthHalfHeightPrefix { get; set; }

        ///<summary>
        ///Prefix for the Pharmacopeia Signal to Noise text in the Peak label
        ///</summary>
        public string PeakLabelPhamacopiaSignalToNoisePrefix { get; set; }

        ///<summary>
        ///Prefix for the center mass value in the peak labels
        ///</summary>
        public string PeakLabelMassToChargePrefix { get; set; }

        ///<summary>
        ///Value to use when a peak has baseline clipped.
        ///</summary>
        public string SuitabilityBaselineClipped { get; set; }

        ///<summary>
        ///Value to use when a peak has column overload.
        ///</summary>
        public string SuitabilityColumnOverload { get; set; }

        ///<summary>
        ///Value to use when a peak has concave shape.
        ///</summary>
        public string SuitabilityConcave { get; set; }

        ///<summary>
        ///Value to use when a peak has a low signal to noise ratio.
        ///</summary>
        public string SuitabilitySignalToNoise { get; set; }

        ///<summary>
        ///Value to use when a peak has an unusually large or small width.
        ///</summary>
        public string SuitabilityPeakWidth { get; set; }

        ///<summary>
        ///Value to use when a peak has a low resolution with another peak.
        ///</summary>
        public string SuitabilityResolution { get; set; }

        ///<summary>
        ///Value to use when a peak has a saturated trace.
        ///</summary>
        public string SuitabilitySaturated { get; set; }

        ///<summary>
        ///Value to use when a peak is not symmetric.
        ///</summary>
        public string SuitabilitySymmetry { get; set; }

        ///<summary>
        ///Value to use when a peak is tailing.
        ///</summary>
        public string SuitabilityTailing { get; set; }
        #endregion

        #region private methods
        ///<summary>
        /// Creates the suitability flag label
        ///</summary>
        ///<param name="suitabilityResults">peak to get the suitability from</param>
        private StringBuilder CreateSuitabilityLabel(ISystemSuitabilityResultsAccess suitabilityResults)
        {
            var resultsText = new StringBuilder();

            resultsText.Append(PeakLabelSuitabilityPrefix);
            if (suitabilityResults.BaselineClippedStatus == ResultStatus.BadResult)
                resultsText.Append(SuitabilityBaselineClipped);
            if (suitabilityResults.ColumnOverloadStatus == ResultStatus.BadResult)
                resultsText.Append(SuitabilityColumnOverload);
            if (suitabilityResults.ConcaveStatus == ResultStatus.BadResult)
                resultsText.Append(SuitabilityConcave);
            if (suitabilityResults.NoiseStatus == ResultStatus.BadResult)
                resultsText.Append(SuitabilitySignalToNoise);
            if (suitabilityResults.PeakWidthStatus == ResultStatus.BadResult)
                resultsText.Append(SuitabilityPeakWidth);
            if (suitabilityResults.ResolutionCheckStatus == ResultStatus.BadResult)
                resultsText.Append(SuitabilityResolution);
            if (suitabilityResults.SaturatedStatus == ResultStatus.BadResult)
                resultsText.Append(SuitabilitySaturated);
            if (suitabilityResults.SymmetryCheckStatus == ResultStatus.BadResult)
                resultsText.Append(SuitabilitySymmetry);
            if (suitabilityResults.TailingStatus == ResultStatus.BadResult)
                resultsText.Append(SuitabilityTailing);
            return resultsText;
        }

        ///<summary>
        /// Add extra markers to indicate the extents of peaks in peak labeling.
        ///</summary>
        ///<param name="plot">Plot from control</param>
        ///<param name="trace">trace to attach to</param>
        ///<param name="detectedPeaks">Enumerable list of peaks to be displayed</param>
        private void AddPeakMarkersToPlot(GraphPlotBase plot, int trace, IEnumerable<IPeakAccess> detectedPeaks)
        {
            foreach (IPeakAccess peak in detectedPeaks)
            {
                // Baseline markers are drawn only for peaks with no fitted points or a fitted
                // function of 3. Other peaks get a label but no baseline marker.
                if (peak.FittedPoints == 0 || peak.FittedFunction == 3)
                {
                    var marker = new GraphicMarker
                    {
                        RemoveWhenMinimal = true,
                        MarkerStyle = GraphicMarker.Style.Line,
                        IntensityScale = GraphicMarker.ScaleType.Absolute,
                        Behind = false,

                        StartIntensity = peak.Left.BaselineHeight,
                        EndIntensity = peak.Right.BaselineHeight,
                        StartPosition = peak.Left.RetentionTime,
                        EndPosition = peak.Right.RetentionTime,
                        TraceMarkerDrawnOn = trace,
                        Outline = true,
                        Fill = true,
                        LineColor = PeakBaselineColor,
                        FillColor = PeakFillColor,
                        SymbolAtMarkerEnds = PeakBaselineSymbol,
                        DrawDrop = true,
                        DropStartIntensity = peak.Left.HeightAboveBaseline + peak.Left.BaselineHeight,
                        DropEndIntensity = peak.Right.HeightAboveBaseline + peak.Right.BaselineHeight,
                        FillDirection = GraphicMarker.FillDirectionType.FillUp,
                        GroupName = "BaselineMarker"
                    };

                    plot.AddMarker(marker);
                }
            }
        }

        ///<summary>
        ///creates peak labels with display options added
        ///</summary>
        ///<param name="detectedAnnotation">TextLabel object for the current plot</param>
        ///<param name="traceId">the trace to display the labels on</param>
        ///<param name="peakAccessList">list of peaks to list</param>
        ///<param name="massPrecision">give it an extra digit for accuracy</param>
        private void AddPeakLabelsToPlot(TextLabel detectedAnnotation, int traceId,
            IList<IPeakAccess> peakAccessList, int massPrecision)
        {
            // An empty list returns before SortPeaks, so the [0] index below never throws, and no
            // annotation properties are set for an empty peak list.
            if (peakAccessList.Count == 0)
                return;

            var arraySortedPeaks = SortPeaks(peakAccessList);

            // Only the first entry of the sorted array is tested, which is the peak with the
            // smallest apex height; one PDA-looking peak elsewhere in the list does not change the
            // margin.
            var isPda = arraySortedPeaks[0].FittedWidth > 0;
            var numberOfLabels = GetNumberOfLabels();
            // One buffer is sized for every enabled line and shared by all peaks. Each PeakLabel
            // is given this same array, so a later peak overwrites the text of earlier ones; only
            // the first Lines entries of each label are meaningful at the time it is built.
            var lines = new string[numberOfLabels];

            // The formula flags are also shared across every peak. A flag set by one peak's RMS
            // signal-to-noise line stays true for later peaks, because nothing resets it.
            var formula = new bool[numberOfLabels];
            formula.Initialize();

            // build up a nice format string
            StringBuilder labelFormat = new StringBuilder(10);
            // Builds a composite format item such as "{0:F2}" when Precision is 2. The prefix text
            // is later concatenated in front of it, so a prefix containing '{' or '}' would break
            // String.Format.
            labelFormat.Append("{0:F");
            labelFormat.AppendFormat("{0:d}", Precision);
            labelFormat.Append("}");

            // build up a nice format string for the mass labels
            StringBuilder massLabelFormat = new StringBuilder(10);
            massLabelFormat.Append("{0:F");
            // This uses the massPrecision argument, not the MassPrecision property, so callers can
            // ask for a different digit count for one call.
            massLabelFormat.AppendFormat("{0:d}", massPrecision);
            massLabelFormat.Append("}");

            StringBuilder timeLabelFormat = new StringBuilder(10);
            timeLabelFormat.Append("{0:F");
            timeLabelFormat.AppendFormat("{0:d}", TimePrecision);
            timeLabelFormat.Append("}");

            // Peaks are visited in ascending apex height, so the tallest peaks are added to the
            // annotation last.
            foreach (var thisPeak in arraySortedPeaks)
            {
                AddOnePeakLabel(formula, labelFormat, massLabelFormat, timeLabelFormat, thisPeak, lines,
                    detectedAnnotation, traceId);
            }

            detectedAnnotation.SmoothJoiningLine = SmoothJoiningLine;
            detectedAnnotation.LineThickness = LineThickness;
            detectedAnnotation.LineColor = LineColor;
            detectedAnnotation.TextColor = TextColor;
            detectedAnnotation.VerticalPointerLinePermitted = true;
            detectedAnnotation.AllowLabelsBelowPeakApex = AllowLabelsBelowPeakApex;
            detectedAnnotation.ElbowMarkersPermitted = ElbowMarkersPermitted;
            detectedAnnotation.AutoSpaceForRotatedLabels = BoxLabels;
            detectedAnnotation.ElbowMarkerShapes = ElbowMarkerShapes;
            detectedAnnotation.ProtectElbowDiagonal = ProtectElbowDiagonal;
            // This is a margin of 1 when the smallest peak has a fitted width, and 3 otherwise.
            detectedAnnotation.VerticalMarkerMargin = isPda ? 1 : 3;

            detectedAnnotation.Boxed = BoxLabels;
            detectedAnnotation.Rotate = RotateLabels;
            detectedAnnotation.RotatedLabelSpace = 3;
            detectedAnnotation.SetProtection(true, true); //protect IS vs default graph
            detectedAnnotation.Trace = traceId;
            if (BlendJoiningLine)
            {
                // The alpha is quartered with integer division, for example 255 gives 63 and 3
                // gives 0, to make the faded end of the gradient.
                var downColor = PlotColor.FromArgb((byte)(LineColor.A / 4), LineColor.R, LineColor.G, LineColor.B);
                detectedAnnotation.ElbowBrush = new PlotLinearGradientBrush(LineColor, downColor, 90);
                detectedAnnotation.ElbowDownBrush = new PlotLinearGradientBrush(downColor, LineColor, 90);
                detectedAnnotation.LineBrush = new PlotLinearGradientBrush(LineColor, downColor, 90);
                // LineDownBrush uses the faded colour at both ends, so the downward line is drawn
                // uniformly faded rather than as a gradient.
                detectedAnnotation.LineDownBrush = new PlotLinearGradientBrush(downColor, downColor, 90);
            }
        }

        private IList<IPeakAccess> SortPeaks(IList<IPeakAccess> peakAccessList)
        {
            var arraySortedPeaks = peakAccessList.ToArray();
            Array.Sort(arraySortedPeaks, PeakComparer);

            return arraySortedPeaks;
        }

        /// <summary>
        /// Orders peaks by apex height above baseline, smallest first. NaN heights compare as equal
        /// to everything, which can make the sort inconsistent.
        /// </summary>
        private int PeakComparer(IPeakAccess x, IPeakAccess y)
        {
            if (x.Apex.HeightAboveBaseline > y.Apex.HeightAboveBaseline)
                return 1;
            else if (x.Apex.HeightAboveBaseline < y.Apex.HeightAboveBaseline)
                return -1;
            else
                return 0;
        }

        /// <summary>
        /// This writes one peak's lines into lineList and advances whichLabelLine once per line
        /// written. The order here (RT, scan, name, area, height, S/N, base peak, m/z, width,
        /// flags) is the display order, and GetNumberOfLabels counts the same options so the buffer
        /// is big enough.
        /// </summary>
        private void AddOnePeakLabel(bool[] formula, StringBuilder labelFormat, StringBuilder massLabelFormat,
            StringBuilder timeLabelFormat, IPeakAccess thisPeak, string[] lineList, TextLabel detectedAnnotation, int traceId)
        {
            // if we need to record information for the label,
            // it goes into this array, in LabelLocations order.
            var whichLabelLine = 0;
            ISignalToNoiseResultsAccess newPeak = null;
            if (thisPeak is ISignalToNoiseResultsAccess)
                newPeak = (ISignalToNoiseResultsAccess)thisPeak;
            var manualIntegration = thisPeak.RightEdge == EdgeType.ManuallyDrawnEdge ||
                                    thisPeak.LeftEdge == EdgeType.ManuallyDrawnEdge;
            // the list entries have to be in the order
            // required by the labels
            if (LabelRT)
            {
                lineList[whichLabelLine++] = GetRetentionTimeLabel(thisPeak, timeLabelFormat);
            }
            if (LabelScanNumber)
            {
                lineList[whichLabelLine++] = GetScanLabel(thisPeak);
            }
            if (LabelName)
            {
                // A null name adds no line, so later lines move up one slot and the label has
                // fewer lines than LinesPerLabel.
                if (thisPeak.Name != null)
                {
                    lineList[whichLabelLine++] = thisPeak.Name;
                }
            }
            if (LabelArea)
            {
                lineList[whichLabelLine++] = GetAreaLabel(thisPeak, manualIntegration, labelFormat);
            }
            if (LabelHeight)
            {
                lineList[whichLabelLine++] = GetHeightLabel(thisPeak, manualIntegration, labelFormat);
            }
            if (LabelSignalToNoise)
            {
                // Add Signal to Noise Values for ChromatogramPeakAccess
                if (newPeak != null)
                {
                    // The index is passed on so that the overload for plain peaks can mark this
                    // same slot in the formula array.
                    lineList[whichLabelLine] = GetSignalToNoiseLabel(newPeak, whichLabelLine, labelFormat);
                }
                else
                {
                    lineList[whichLabelLine] = GetSignalToNoiseLabel(thisPeak, whichLabelLine, labelFormat, formula);
                }
                // The index is advanced outside the branch because both overloads fill exactly one
                // slot.
                ++whichLabelLine;
            }
            // Masses within 1e-6 of zero are treated as absent, so no base peak line is added for
            // them.
            if (LabelBasePeak && (Math.Abs(thisPeak.BasePeakMass) > 0.000001))
            {
                lineList[whichLabelLine++] = GetBasePeakLabel(thisPeak, massLabelFormat);
            }
            if (LabelMassToCharge && (Math.Abs(thisPeak.MassToCharge) > 0.000001))
            {
                lineList[whichLabelLine++] = GetMassToChargeLabel(thisPeak, massLabelFormat);
            }
            if (ShowPeakWidthHalfHeight)
            {
                // PDA peaks store width at half height in the FittedWidth property.
                var addedLabel = false;
                // A peak with no fitted intensity and a positive fitted width is treated as PDA
                // and takes its width from FittedWidth. It gets at most one width line, because
                // addedLabel blocks the second branch.
                if (thisPeak.FittedIntensity <= 0 && thisPeak.FittedWidth > 0)
                {
                    // PDA peaks should not have suitability, the mass spec args labels, and width at half height simultaneously
                    addedLabel = true;
                    var peakWidth = GetPeakWidthLabel(thisPeak.FittedWidth, timeLabelFormat);
                    lineList[whichLabelLine++] = peakWidth.ToString();
                }
                // When ShowPeakWidthHalfHeight is set but the peak is neither PDA nor
                // signal-to-noise aware, no line is written even though a slot was reserved for
                // it.
                if (!addedLabel && newPeak != null)
                {
                    var peakWidth = GetPeakWidthLabel(newPeak.PeakWidthHalfHeight, timeLabelFormat);
                    lineList[whichLabelLine++] = peakWidth.ToString();
                }

            }

            // The flags line is added whenever the peak supports suitability results, even when no
            // check failed; in that case it shows only the prefix.
            if ((ShowSuitabilityFlags) && (thisPeak is ISystemSuitabilityResultsAccess))
            {
                var suitabilityResults = CreateSuitabilityLabel(thisPeak as ISystemSuitabilityResultsAccess);
                lineList[whichLabelLine++] = suitabilityResults.ToString();
            }

            // if there is nothing to put in the label,
            // don't bother to point to it, either
            if (whichLabelLine > 0)
            {
                // The label is anchored at the absolute apex intensity, which is the baseline plus
                // the height above it.
                var y = thisPeak.Apex.HeightAboveBaseline + thisPeak.Apex.BaselineHeight;
                var newPeakLabel = new PeakLabel
                {
                    LineList = lineList,
                    Lines = whichLabelLine,
                    Priority = (int)thisPeak.Apex.HeightAboveBaseline,
                    XAnchor = XAnchor.CenterX,
                    YAnchor = YAnchor.BottomY,
                    TextAlign = TextLabel.TextAlign.AlignLeft,
                    AboveGraph = true,
                    Position = thisPeak.Apex.RetentionTime,
                    Intensity = y,
                    EndPosition = thisPeak.Apex.RetentionTime,
                    EndIntensity = y,
                    Trace = traceId,
                    Formula = formula
                };

                detectedAnnotation.AddNewLabel(newPeakLabel);
            }
        }

        private string GetPeakWidthLabel(double width, StringBuilder labelFormat)
        {
            // Width is always shown in seconds with units, whatever RetentionTimeFormat is set to;
            // the input is in minutes and is multiplied by 60.
            return FormatTime(labelFormat, width, TimeFormat.SecondsWithUnits, PeakLabelWidthHalfHeightPrefix, FormatProvider);
        }

        ///<summary>
        /// Display FLAGS if there is any suitability checks
        ///</summary>
        public bool ShowSuitabilityFlags { get; set; }

        /// <summary>
        /// True iff we want to show the peak width at half height
        /// </summary>
        public bool ShowPeakWidthHalfHeight { get; set; }

        private string GetMassToChargeLabel(IPeakAccess thisPeak, StringBuilder massLabelFormat)
        {
            var buffer = new StringBuilder(30);

            // Concatenating the prefix with the builder yields a string such as "prefix{0:F2}",
            // which is then used as the format.
            buffer.AppendFormat(FormatProvider, PeakLabelMassToChargePrefix + massLabelFormat, thisPeak.MassToCharge);

            return buffer.ToString();
        }

        private string GetBasePeakLabel(IPeakAccess thisPeak, StringBuilder massLabelFormat)
        {
            var buffer = new StringBuilder(30);

            buffer.AppendFormat(FormatProvider, PeakLabelBasePeakPrefix + massLabelFormat, thisPeak.BasePeakMass);

            return buffer.ToString();
        }

        private string GetHeightLabel(IPeakAccess thisPeak, Boolean isManual, StringBuilder labelFormat)
        {
            var buffer = new StringBuilder();

            var height = thisPeak.Apex.HeightAboveBaseline;
            // Exponential form is used when it is enabled and either there is no threshold or the
            // value is at least ExponentialValueThreshold. For example, with a threshold of 1000,
            // a height of 999.5 stays decimal and 1000 becomes exponential.
            var showExponential = ExponentialHeight && (!ApplyThresholdToExponentialValues || height >= ExponentialValueThreshold);
            if (isManual)
            {
                if (showExponential)
                {
                    buffer.Append(PeakLabelPrefixManualHeight);
                    buffer.Append(ExponentialFormattedLabel(height, ExponentialHeightPrecision));
                }
                else
                {
                    buffer.AppendFormat(FormatProvider, PeakLabelPrefixManualHeight + labelFormat, height);
                }
            }
            else
            {
                if (showExponential)
                {
                    buffer.Append(PealLabelPrefixAutomaticHeight);
                    buffer.Append(ExponentialFormattedLabel(height, ExponentialHeightPrecision));
                }
                else
                {
                    buffer.AppendFormat(FormatProvider, PealLabelPrefixAutomaticHeight + labelFormat, height);
                }
            }

            return buffer.ToString();
        }

        private string GetAreaLabel(IPeakAccess thisPeak, Boolean isManual, StringBuilder labelFormat)
        {
            var buffer = new StringBuilder();

            var showExponential = ExponentialArea && (!ApplyThresholdToExponentialValues || thisPeak.Area >= ExponentialValueThreshold);
            if (isManual)
            {
                if (showExponential)
                {
                    buffer.Append(PeakLabelPrefixManualArea);
                    buffer.Append(ExponentialFormattedLabel(thisPeak.Area, ExponentialAreaPrecision));
                }
                else
                {
                    buffer.AppendFormat(FormatProvider, PeakLabelPrefixManualArea + labelFormat, thisPeak.Area);
                }
            }
            else
            {
                if (showExponential)
                {
                    buffer.Append(PealLabelPrefixAutomaticArea);
                    buffer.Append(ExponentialFormattedLabel(thisPeak.Area, ExponentialAreaPrecision));
                }
                else
                {
                    buffer.AppendFormat(FormatProvider, PealLabelPrefixAutomaticArea + labelFormat, thisPeak.Area);
                }
            }

            return buffer.ToString();
        }

        private string ExponentialFormattedLabel(double value, int precision)
        {
            // Setting TrailingZeros to 0 on BaseFormat trims the trailing zeros from the
            // exponential text.
            var bf = new BaseFormat(value, precision, FormatProvider)
            {
                TrailingZeros = 0
            }; // a little hack to remove any following zeros
            return bf.ValueAsString();
        }

        private string GetScanLabel(IPeakAccess thisPeak)
        {
            var buffer = new StringBuilder(30);

            // The scan number is concatenated into the format string itself and no arguments are
            // given, so a prefix containing braces would throw a FormatException.
            buffer.AppendFormat(PeakLabelPrefixScanNumber + thisPeak.ScanAtApex, Array.Empty<object>());

            return buffer.ToString();
        }

        private string GetRetentionTimeLabel(IPeakAccess thisPeak, StringBuilder timeLabelFormat)
        {
            var time = thisPeak.Apex.RetentionTime;
            return FormatTime(timeLabelFormat, time, RetentionTimeFormat, PeakLabelPrefixRt, FormatProvider);
        }

        /// <summary>
        /// The time is in minutes. Any TimeFormat value not listed here produces an empty string,
        /// so not even the prefix is shown.
        /// </summary>
        private static string FormatTime(StringBuilder timeLabelFormat, double time, TimeFormat timeFormat, string prefix, IFormatProvider formatProvider)
        {
            var buffer = new StringBuilder(30);

            switch (timeFormat)
            {
                case TimeFormat.DecimalMinutes:
                    buffer.AppendFormat(formatProvider, prefix + timeLabelFormat, time);
                    break;

                case TimeFormat.DecimalMinutesWithUnits:
                    buffer.AppendFormat(formatProvider, prefix + timeLabelFormat, time);
                    buffer.Append(" min");
                    break;

                case TimeFormat.MinutesAndSeconds:
                    // For example, 2.5 minutes gives "2:30.00" when TimePrecision is 2. A value
                    // such as 2.99999 can round the seconds up to "60.00".
                    ConvertToMinutesAndSeconds(time, out var minutes, out var seconds);
                    buffer.Append(prefix);
                    buffer.Append(minutes.ToString(formatProvider));
                    buffer.Append(':');
                    buffer.AppendFormat(formatProvider, timeLabelFormat.ToString(), seconds);
                    break;

                case TimeFormat.Seconds:
                    var timeSeconds = time * 60;
                    buffer.AppendFormat(formatProvider, prefix + timeLabelFormat, timeSeconds);
                    break;

                case TimeFormat.SecondsWithUnits:
                    timeSeconds = time * 60;
                    buffer.AppendFormat(formatProvider, prefix + timeLabelFormat, timeSeconds);
                    buffer.Append(" s");
                    break;
            }

            return buffer.ToString();
        }

        internal static void ConvertToMinutesAndSeconds(double time, out int minutes, out double seconds)
        {
            // The cast truncates toward zero, so -1.5 gives -1 minutes and -30 seconds.
            minutes = (int)time;
            seconds = 60 * (time - minutes);
        }

        /// <summary>
        /// This formats S/N for peaks that do not expose ISignalToNoiseResultsAccess. When the
        /// noise is RMS, the units are wrapped in angle brackets and the line is flagged as a
        /// formula, which presumably matches the subscript reported by ContainsSubscript.
        /// </summary>
        private string GetSignalToNoiseLabel(IPeakAccess thisPeak, int labelLine, StringBuilder labelFormat, Boolean[] formatAsFormula)
        {
            var signalToNoiseResult = new StringBuilder();

            // Classifications not listed here produce an empty line that still takes up its slot.
            switch (thisPeak.NoiseResult)
            {
                case NoiseClassification.NotApplicable:
                    signalToNoiseResult.Append(PeakLabelSignalToNoiseNotApplicable);
                    break;
                case NoiseClassification.Infinite:
                    signalToNoiseResult.Append(PeakLabelSignalToNoiseInfinite);
                    break;
                case NoiseClassification.CalculatedRatio:
                    var snValue = thisPeak.SignalToNoise;
                    if (ExponentialSignalToNoise && (!ApplyThresholdToExponentialValues || snValue >= ExponentialValueThreshold))
                    {
                        signalToNoiseResult.Append(PeakLabelSignalToNoisePrefix);
                        signalToNoiseResult.Append(ExponentialFormattedLabel(snValue, ExponentialSignalToNoisePrecision));
                    }
                    else
                    {
                        signalToNoiseResult.AppendFormat(FormatProvider, PeakLabelSignalToNoisePrefix + labelFormat, snValue);
                    }
                    if (thisPeak.RmsNoise)
                    {
                        signalToNoiseResult.Append("<" + PeakLabelRmsUnits + ">");
                        formatAsFormula[labelLine] = true;
                    }

                    break;
            }
            return signalToNoiseResult.ToString();
        }

        /// <summary>
        /// This is the pharmacopeia variant. NotApplicable shows the pharmacopeia prefix followed
        /// by a fixed "NA" instead of PeakLabelSignalToNoiseNotApplicable, and no RMS units are
        /// added.
        /// </summary>
        private string GetSignalToNoiseLabel(ISignalToNoiseResultsAccess thisPeak, int labelLine, StringBuilder labelFormat)
        {
            var signalToNoiseResult = new StringBuilder();
            switch (thisPeak.NoiseClassification)
            {
                case NoiseClassification.NotApplicable:
                    signalToNoiseResult.Append(PeakLabelPhamacopiaSignalToNoisePrefix + "NA");
                    break;
                case NoiseClassification.Infinite:
                    signalToNoiseResult.Append(PeakLabelSignalToNoiseInfinite);
                    break;
                case NoiseClassification.CalculatedRatio:
                    var snValue = thisPeak.SignalToNoiseRatio;
                    if (ExponentialSignalToNoise && (!ApplyThresholdToExponentialValues || snValue >= ExponentialValueThreshold))
                    {
                        signalToNoiseResult.Append(PeakLabelPhamacopiaSignalToNoisePrefix);
                        signalToNoiseResult.Append(ExponentialFormattedLabel(snValue, ExponentialSignalToNoisePrecision));
                    }
                    else
                    {
                        signalToNoiseResult.AppendFormat(FormatProvider, PeakLabelPhamacopiaSignalToNoisePrefix + labelFormat, snValue);
                    }
                    break;
            }
            return signalToNoiseResult.ToString();
        }

        #endregion

        #region public methods
        /// <summary>
        /// Use this plot peak label plot in an integrated plot
        /// </summary>
        /// <param name="control">integrated plot</param>
        /// <param name="detectedAnnotation">TextLabel object for the current plot</param>
        /// <param name="traceId">The trace to display the labels on</param>
        /// <param name="detected">The list of peak objects to display</param>
        public void SetPeakLabelsAndMarkers(ICompositeLabelsAndMarkers control, TextLabel detectedAnnotation, int traceId,
            ItemCollection<Peak> detected)
        {
            // A null detected collection becomes an empty list, so the overloads below run without
            // labels instead of throwing.
            var coll = new System.Collections.ObjectModel.Collection<IPeakAccess>();
            if (detected != null)
            {
                foreach (var v in detected)
                {
                    coll.Add(v);
                }
            }
            SetPeakLabelsAndMarkers(control, detectedAnnotation, traceId, coll, MassPrecision);
        }

        /// <summary>
        /// Use this plot peak label plot in an integrated plot
        /// </summary>
        /// <param name="control">integrated plot</param>
        /// <param name="detectedAnnotation">TextLabel object for the current plot</param>
        /// <param name="traceId">The trace to display the labels on</param>
        /// <param name="detected">The collection of peak objects to display</param>
        public void SetPeakLabelsAndMarkers(ICompositeLabelsAndMarkers control, TextLabel detectedAnnotation, int traceId,
            IList<IPeakAccess> detected)
        {
            SetPeakLabelsAndMarkers(control, detectedAnnotation, traceId, detected, MassPrecision);
        }

        /// <summary>
        /// Use this plot peak label plot in an integrated plot
        /// </summary>
        /// <param name="control">integrated plot</param>
        /// <param name="detectedAnnotation">TextLabel object for the current plot</param>
        /// <param name="traceId">The trace to display the labels on</param>
        /// <param name="detected">The collection of peak objects to display</param>
        /// <param name="massPrecision">The precision for the mass labels</param>
        public void SetPeakLabelsAndMarkers(ICompositeLabelsAndMarkers control, TextLabel detectedAnnotation, int traceId,
            IList<IPeakAccess> detected, int massPrecision)
        {
            // This must be set before SetPeakLabelBuilder hands this builder to the control,
            // because GetLabelSizeInChars reads it.
            LinesPerLabel = GetNumberOfLabels();

            // The label width is always reset to 10 characters here, overriding any value copied
            // in by CopyFrom.
            CharsPerLabel = 10;

            control.SetPeakLabelBuilder(this);

            // AddPeakLabelsToPlot dereferences detectedAnnotation when there are peaks, so the
            // null check below only protects the case of an empty list.
            AddPeakLabelsToPlot(detectedAnnotation, traceId, detected, massPrecision);

            if (detectedAnnotation != null)
            {
                control.SetAnnotation(detectedAnnotation);
            }
            // The baseline markers are added independently of the label options, so they appear
            // even when no label lines are enabled.
            AddPeakMarkersToPlot(control.PlotBase, traceId, detected);
        }

        /// <summary>
        /// Counts every enabled line option. This is the most lines a label can have; a particular
        /// peak may fill fewer.
        /// </summary>
        private int GetNumberOfLabels()
        {
            var numberOfLabels = 0;
            if (LabelArea)
            {
                ++numberOfLabels;
            }
            if (LabelHeight)
            {
                ++numberOfLabels;
            }
            if (LabelRT)
            {
                ++numberOfLabels;
            }
            if (LabelSignalToNoise)
            {
                ++numberOfLabels;
            }
            if (LabelScanNumber)
            {
                ++numberOfLabels;
            }
            if (LabelName)
            {
                ++numberOfLabels;
            }
            if (LabelBasePeak)
            {
                ++numberOfLabels;
            }
            if (LabelMassToCharge)
            {
                ++numberOfLabels;
            }
            if (ShowSuitabilityFlags)
            {
                ++numberOfLabels;
            }
            if (ShowPeakWidthHalfHeight)
            {
                ++numberOfLabels;
            }

            return numberOfLabels;
        }
        /// <summary>
        /// The number of lines per label
        /// </summary>
        public int LinesPerLabel { get => _linesPerLabel; set => _linesPerLabel = value; }

        /// <summary>
        /// values less than the threshold are represented by decimals when ApplyThresholdToExponentialValues is TRUE
        /// </summary>
        public double ExponentialValueThreshold { get; set; } = 1000;

        /// <summary>
        /// Culture provider for formatting operations on peak labels
        /// </summary >
        public IFormatProvider FormatProvider { get; set; } = CultureInfo.InvariantCulture; // don't use CultureInfo.CurrentCulture as this is not invariant.

        /// Creates a default label builder
        public ChromatogramPeakLabelBuilder()
        {
            Precision = 2;
            LabelRT = true;
            LabelArea = true;
            LabelHeight = true;
            MassPrecision = 2;
            TimePrecision = 2;
            ExponentialAreaPrecision = 2;
            ExponentialHeightPrecision = 2;
            ExponentialSignalToNoisePrecision = 2;
            PeakBaselineSymbol = new Symbol(Symbol.SymbolType.Box);

            PeakFillColor = PlotColor.FromArgb(0xFF, 0x00, 0x00, 0xC8);
            PeakBaselineColor = PlotColor.SteelBlue;
            PeakOutlineColor = PlotColor.SteelBlue;
            LineColor = PlotColor.SteelBlue;
            TextColor = PlotColor.Black;

            ElbowMarkersPermitted = true;
            AllowLabelsBelowPeakApex = true;
            ElbowMarkerShapes = 3;
            ProtectElbowDiagonal = 100;

            PeakLabelMassToChargePrefix = Resources.PeakLabelMassToChargePrefix;
            PeakLabelBasePeakPrefix = Resources.PeakLabelBasePeakPrefix;
            PeakLabelWidthHalfHeightPrefix = Resources.PeakLabelWidthHalfHeightPrefix;
            PeakLabelPrefixManualHeight = Resources.PeakLabelPrefixManualHeight;
            PealLabelPrefixAutomaticHeight = Resources.PealLabelPrefixAutomaticHeight;
            PeakLabelPrefixManualArea = Resources.PeakLabelPrefixManualArea;
            PealLabelPrefixAutomaticArea = Resources.PealLabelPrefixAutomaticArea;
            PeakLabelPrefixScanNumber = Resources.PeakLabelPrefixScanNumber;
            PeakLabelPrefixRt = Resources.PeakLabelPrefixRt;
            PeakLabelSignalToNoisePrefix = Resources.PeakLabelSignalToNoisePrefix;
            PeakLabelSuitabilityPrefix = Resources.PeakLabelSuitabilityPrefix;
            PeakLabelPhamacopiaSignalToNoisePrefix = Resources.PeakLabelPharmacopoeiaSignalToNoisePrefix;

            SuitabilityBaselineClipped = Resources.SuitabilityBaselineClipped;
            SuitabilityColumnOverload = Resources.SuitabilityColumnOverload;
            SuitabilitySignalToNoise = Resources.SuitabilitySignalToNoise;
            SuitabilityResolution = Resources.SuitabilityResolution;
            SuitabilityPeakWidth = Resources.SuitabilityPeakWidth;
            SuitabilitySaturated = Resources.SuitabilitySaturated;
            SuitabilitySymmetry = Resources.SuitabilitySymmetry;
            SuitabilityTailing = Resources.SuitabilityTailing;
            SuitabilityConcave = Resources.SuitabilityConcave;
            PeakLabelSignalToNoiseNotApplicable = Resources.PeakLabelSignalToNoiseNotApplicable;
            PeakLabelSignalToNoiseInfinite = Resources.PeakLabelSignalToNoiseInfinite;
            PeakLabelRmsUnits = Resources.PeakLabelRmsUnits;
        }

        /// <summary>
        /// Returns true if the windows peak fill color is to be used for the PPD marker fill
        /// </summary >
        public bool UsePeakFillColorForPpd { get; set; }

        /// <summary>
        /// Copies display properties from a specified label builder.
        ///</summary>
        ///<param name="from">peak label builder that contains the attributes to copy from</param>
        public void CopyFrom(ChromatogramPeakLabelBuilder from)
        {
            Precision = from.Precision;
            LabelRT = from.LabelRT;
            LabelArea = from.LabelArea;
            LabelHeight = from.LabelHeight;
            LabelBasePeak = from.LabelBasePeak;
            LabelMassToCharge = from.LabelMassToCharge;
            LabelName = from.LabelName;
            LabelScanNumber = from.LabelScanNumber;
            LabelSignalToNoise = from.LabelSignalToNoise;
            ExponentialArea = from.ExponentialArea;
            ExponentialAreaPrecision = from.ExponentialAreaPrecision;
            ApplyThresholdToExponentialValues = from.ApplyThresholdToExponentialValues;
            ExponentialValueThreshold = from.ExponentialValueThreshold;
            ExponentialHeight = from.ExponentialHeight;
            ExponentialHeightPrecision = from.ExponentialHeightPrecision;
            ExponentialSignalToNoise = from.ExponentialSignalToNoise;
            ExponentialSignalToNoisePrecision = from.ExponentialSignalToNoisePrecision;
            MassPrecision = from.MassPrecision;
            TimePrecision = from.TimePrecision;
            // Clone is called on the symbol, so the two builders do not share the same Symbol
            // instance; this throws if the source symbol is null.
            PeakBaselineSymbol = from.PeakBaselineSymbol.Clone() as Symbol;
            PeakFillColor = from.PeakFillColor;
            PeakBaselineColor = from.PeakBaselineColor;
            PeakOutlineColor = from.PeakOutlineColor;
            UsePeakFillColorForPpd = from.UsePeakFillColorForPpd;
            LineColor = from.LineColor;
            TextColor = from.TextColor;
            ElbowMarkersPermitted = from.ElbowMarkersPermitted;
            ElbowMarkerShapes = from.ElbowMarkerShapes;
            AllowLabelsBelowPeakApex = from.AllowLabelsBelowPeakApex;
            BoxLabels = from.BoxLabels;

            ShowSuitabilityFlags = from.ShowSuitabilityFlags;
            ShowPeakWidthHalfHeight = from.ShowPeakWidthHalfHeight;
            RetentionTimeFormat = from.RetentionTimeFormat;

            // CopyFrom does not copy the text prefixes, suitability strings, BlendJoiningLine or
            // the elbow diagonal setting; those keep the target's own values.
            CharsPerLabel = from.CharsPerLabel;
            LinesPerLabel = from.LinesPerLabel;
            LineThickness = from.LineThickness;
            RotateLabels = from.RotateLabels;
            SmoothJoiningLine = from.SmoothJoiningLine;
        }

        #endregion

        #region ILabelBuilder implementation

        /// <summary>
        /// The number of characters in each label.
        ///</summary >
        public int CharsPerLabel { get; set; }

        /// <summary>
        /// Returns the size of the label in units of characters
        /// </summary >
        /// <param name="size">the size of the label</param>
        /// <returns>the size of the label in units of number of characters</returns>
        public PlotSize GetLabelSizeInChars(PlotSize size)
        {
            // This adds to the incoming height rather than replacing it, while the width is
            // replaced outright.
            size.Height += _linesPerLabel;
            size.Width = CharsPerLabel;
            return size;
        }

        ///<summary>
        ///Check if there are custom labels to add on this trace
        ///</summary>
        ///<param name="traceId">the trace where we want to check for custom labels</param>
        public bool HasCustomLabels(int traceId)
        {
            return true;
        }

        ///<summary>
        ///Allow the label builder to add some custom label data just before they are added
        ///</summary>
        ///<param name="traceId">the trace where we want to add labels</param>
        ///<param name="position">the X coordinate where we want to add labels</param>
        ///<param name="testDraw">allow a test draw of the labels to see they will fit</param>
        public ReadOnlyCollection<TextLabelData> AddCustomLabels(int traceId, double position, bool testDraw)
        {
            return null;
        }

        /// <summary>
        /// Used to determine if we should display custom labels as a line above
        /// </summary >
        public bool LabelAboveGraph()
        {
            return false;
        }

        ///<summary>
        /// Used to determine if any labels contain subscripts
        ///</summary>
        public bool ContainsSubscript()
        {
            return LabelSignalToNoise;
        }

        /// <summary>
        /// Used to determine if any we can reuse labels and move them to better X positions.
        /// </summary>
        /// <param name="traceId">the trace we want to get label points for</param>
        /// <param name="startXRange">The X position from which replacement labels can be allowed.</param>
        /// <param name="endXRange">The X position to which labels cannot be moved.</param>
        public DoubleRange[] GetReplacementLabelPoints(int traceId, double startXRange, double endXRange)
        {
            return null;
        }

        /// <summary>
        /// Creates a copy of this label builder
        /// </summary>
        public object Clone()
        {
            // FormatProvider is set here because CopyFrom does not copy it.
            var newLabelBuilder = new ChromatogramPeakLabelBuilder { FormatProvider = FormatProvider };
            newLabelBuilder.CopyFrom(this);
            return newLabelBuilder;
        }

        #endregion
    }
}
