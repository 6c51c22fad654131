/*
 * Provides the shared XY-trace machinery that derived trace types use to compute Y scaling limits,
 * map data coordinates to pixels, and draw a trace as vertical lines, bars or connected lines.
 * SetRange stores the displayed X window and an optional alternate window, and clears the cached
 * maxima and minima. MaximumYdataValue, MinimumYdataValue and LimitsOfY then refill those caches
 * lazily according to BaseModeForTrace. Each draw method follows the same order: compute intensity
 * scaling, reset the collision profile, draw back markers, plot the data, cache trace heights,
 * then draw annotations, peak labels, front markers and late annotations. Peak labels are gathered
 * into an ApexLabelCandidate table, which builder points can replace, and passed to the derived
 * MakeApexLabelList; each drawn label box becomes a cursor region in the shared CursorInput.
 * Assigning BioPeaks rebuilds the detected annotation list using the peak color slots.
 */
namespace BrimerelFisher.CommonCore.PlotCore
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    using BrimerelFisher.CommonCore.PlotCore.Interfaces;

    /// <summary>
    /// A class providing trace display functionality for all hierarchy requiring XY data.
    /// </summary>
    public abstract class XyTraceBase : TraceBase
    {
        #region private member variables and constants
        /// <summary>
        /// Set by SetRange when either alternate bound is non-zero. When it is false, GetAltRange
        /// falls back to StartRange and EndRange, so LargestAltRange scaling behaves like the
        /// displayed range.
        /// </summary>
        private bool _alternateRangeSet;
        private double _alternateRangeStart;
        private double _alternateRangeEnd;

        /// <summary>
        /// Measured in character widths, not pixels. GeneratePeakLabels multiplies it by the width
        /// of "O" in the trace font to get the label list's MaxShift in pixels. The constructor
        /// sets it to 2.
        /// </summary>
        private double _labelOffset;
        /// <summary>
        /// Copied to the label list's Rotate flag in GeneratePeakLabels; flags drawn by DrawFlags
        /// ignore it and are never rotated.
        /// </summary>
        private bool _rotateLabels;

        /// <summary>
        /// Reference to label input.   Set on first call to render of a trace.   Expected not null thereafter.
        /// </summary>
        private CursorInput _labelRegions;

        /// <summary>
        /// One color per peak color index, sized to BioPeak.MaxMassColors. InitPeakColors or
        /// BioPeakColor fill it, and it is passed both to PeakColorTable and to
        /// BioPeak.CreateLabel.
        /// </summary>
        private readonly PlotColor[] _peakColors = new PlotColor[BioPeak.MaxMassColors];
        /// <summary>
        /// Parallel to _peakColors. It records only the slots set through BioPeakColor;
        /// InitPeakColors leaves these flags untouched.
        /// </summary>
        private readonly bool[] _peakColorsAssigned = new bool[BioPeak.MaxMassColors];
        /// <summary>
        /// Backing field for BioPeaks. While it is null, GenerateDetectedLabels does nothing and
        /// the previous detected labels are kept.
        /// </summary>
        private BioPeak[] _bioPeaks;

        /// <summary>
        /// List of annotations (ie, TextLabel objects) detected in the BioPeaks collection
        /// </summary>
        private List<TextLabel> _detectedAnnotationList = new List<TextLabel>();
        #endregion

        /// <summary>
        /// Builds the list of apex labels to draw.
        /// </summary>
        protected abstract void MakeApexLabelList(IPlotRender render, TextLabel list, ApexLabelCandidate[] table, int label, string labelFormat, PlotSize pixels, bool noFormulae, bool replaceCustomLabels, bool compact, bool specificDataCustomLabeled);

        /// <summary>
        /// Gets the automatic label support used when drawing connected lines.
        /// </summary>
        protected abstract IConnectedPlotAutoLabelSupport GetLabelSupport(PlotSize bigO, bool peaks, ApexLabelCandidate[] table, TextLabel markers);

        /// <summary>
        /// Gets or sets the bar label position, Top, Middle or Bottom
        /// </summary>
        /// <remarks>Only supported for bar chart. Use to override the default.
        /// Default is Mid - with text mid-bar in default font color.
        /// Override use cases:
        /// Bar charts where the bar is too short because
        /// - value of bar is small
        /// - many bars in small window a cannot be wide enough to label with the default.
        /// </remarks>
        public LabelLocation BarLabelLocation { get; set; }

        /// <summary>
        /// Gets or sets a convenient default to avoid messages with automatic scientific notation processing in labels and legends.
        /// This makes decimal numbers Invariant, but almost always that is compatible. Languages in some regions require CurrentCulture
        /// or the number display will not be in symbols native to the region. Note there are native number displays that mix
        /// MS Windows SDK supplied symbols. This is just a default.
        /// </summary>
        public IFormatProvider FormatProvider { get; set; } = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// Passed by DrawAsBars to VerticalLinePlotter for bar value text, one brush for text drawn
        /// inside a bar and one for text drawn above it.
        /// </summary>
        public PlotBrush BarValueInBarBrush { get; set; } = PlotBrush.White;
        public PlotBrush BarValueAboveBarBrush { get; set; } = PlotBrush.DimGray;

        #region Constructor and Property
        /// <summary>
        /// Defaults: labels show one decimal place, labels may shift up to two character widths,
        /// and apex label text and joining lines get fixed colors.
        /// </summary>
        protected XyTraceBase()
        {
            DecimalPlaces = 1;
            _labelOffset = 2d;
            ApexLabelColor = PlotColor.Black;
            ApexLabelLineColor = PlotColor.DarkOliveGreen;
        }
        #endregion Constructor and Property

        #region Internal Properties

        /// <summary>
        /// These apex label settings are copied onto the TextLabel list in GeneratePeakLabels
        /// before MakeApexLabelList fills it, so changes take effect on the next render.
        /// </summary>
        internal PlotColor ApexLabelColor { get; set; }
        internal PlotColor ApexLabelLineColor { get; set; }
        internal float ApexLabelLineThickness { get; set; }
        internal bool ApexLabelSmoothJoiningLine { get; set; }
        internal bool ApexLabelPermitElbows { get; set; }
        internal bool ApexLabelBlendLines { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether apex labels are permitted above below peaks. Default is False to reduce downward going peak labels.
        /// This is used when the peaks are drawn inverted, as with an IR or Impedance spectrum.
        /// </summary>
        internal bool ApexLabelAllowBelowPeakApex { get; set; }

        /// <summary>
        /// Gets or sets a value that turns off generating automatic peak labels. Default is false, to label peaks.
        /// </summary>
        public bool InhibitApexLabels { get; set; }

        /// <summary>
        /// Passed straight to ConnectedLinePlotter.PlotConnectedLines by DrawConnected; the
        /// vertical line and bar paths do not read it.
        /// </summary>
        internal bool SmoothConnectedLines { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether markers should be included in data scaling factors.  Default is true.
        /// </summary>  
        internal bool IncludeMarkersInScaling { get; set; }

        /// <summary>
        /// Threshold for labelling. FindDataAboveThreshold compares builder intensities against its
        /// absolute value. It is also passed to both plotters and to ConnectedLineLabeler.
        /// </summary>
        protected double MinimumLabelIntensity { get; set; }

        /// <summary>
        /// Holds the labels built from BioPeaks. They are prepared and drawn alongside the user
        /// annotations. In DrawConnected a non-empty list makes the method create a temporary
        /// Collision.
        /// </summary>
        protected List<TextLabel> DetectedAnnotationList
        {
            get { return this._detectedAnnotationList; }
            set { this._detectedAnnotationList = value; }
        }

        /// <summary>
        /// When true, the flags collected into the text label markers during plotting are drawn by
        /// DrawFlags. In DrawConnected it also enables the labeler when peaks are not labelled.
        /// </summary>
        protected bool LabelMarkers { get; set; }

        /// <summary>
        /// Passed with TraceColor and BrightnessOptions to PeakFiller in FillAllPeaks.
        /// </summary>
        public bool CreateFillColorFromTraceColor { get; set; }

        public ColorBrightnessOptions BrightnessOptions { get; set; }

        /// <summary>
        /// Data source for every range search, scaling step and drawing step. The Y limit and X
        /// extent methods return zero or an empty range when it is null. The draw methods and range
        /// finders read it directly.
        /// </summary>
        internal IXYData XyData { get; set; }

        public PlotDashStyle TraceDashStyle { get; set; }

        /// <summary>
        /// In DrawConnected, zero selects the renderer's default pen width; any other value is
        /// converted through DrawnRectangle.GetPenWidth.
        /// </summary>
        public float Thickness { get; set; }

        /// <summary>
        /// The data start of the x-axis. This may extend outside the graph boundary.
        /// </summary>
        internal double StartRange { get; set; }

        /// <summary>
        /// The data end of the x-axis. This may extend outside the graph boundary.
        /// </summary>
        internal double EndRange { get; set; }

        /// <summary>
        /// Gets or sets the number of decimal places for peak labels.
        /// </summary>
        public int DecimalPlaces { get; set; }

        /// <summary>
        /// Gets or sets the label offset from the peak apex.
        /// </summary>
        protected double LabelOffset
        {
            get { return _labelOffset; }
            set { _labelOffset = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether peak labels are to be rotated.
        /// </summary>
        protected bool RotateLabels
        {
            get { return _rotateLabels; }
            set { _rotateLabels = value; }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns pixels per data unit, and 0 instead of an infinite factor when the data range is
        /// zero. E.g. 500 pixels across a window of 100..350 (a range of 250) give 2 pixels per
        /// unit.
        /// </summary>
        internal static double ScaleFactorDataToPixels(double dataRange, int pixelRange)
        {
            double result;
            if (dataRange != 0)
            {
                result = pixelRange / dataRange;
            }
            else
            {
                result = 0;
            }
            return result;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the window as last stored by SetRange, after its end clamp has been applied.
        /// </summary>
        public void GetRange(out double start, out double end)
        {
            start = StartRange;
            end = EndRange;
        }

        /// <summary>
        /// Sets the range of the mass spectrum to display
        /// </summary>
        /// <param name="startRange">
        /// The start of the range to set
        /// </param>
        /// <param name="endRange">
        /// The end of the range to set
        /// </param>
        /// <param name="altRangeStart">The start of the alternative range used to determine the scale of the Y axis</param>
        /// <param name="altRangeEnd">The end of the alternative range used to determine the scale of the Y axis</param>
        public override void SetRange(double startRange, double endRange, double altRangeStart, double altRangeEnd)
        {
            // Both bounds zero means no alternate range, so LargestAltRange scaling falls back to
            // the display range.
            if (altRangeStart == 0 && altRangeEnd == 0)
            {
                _alternateRangeSet = false;
            }
            else
            {
                _alternateRangeSet = true;
                _alternateRangeStart = altRangeStart;
                _alternateRangeEnd = altRangeEnd;
            }
            StartRange = startRange;
            EndRange = endRange;
            // A reversed window collapses to zero width at its start: SetRange(500, 100, ...)
            // stores 500..500. The scale factors then come out 0 in DrawAsLines and DrawAsBars,
            // and DrawConnected returns early.
            if (EndRange < StartRange)
            {
                EndRange = StartRange;
            }
            // Display-range caches are invalidated because they depend on StartRange and EndRange.
            // The alternate range caches are reset too, as the alternate range may have changed or
            // may fall back to the display range.
            NormalizeToDisplayRangeValid = false;
            // The full-data caches are not cleared here, since their values do not depend on
            // either range.
            NormalizeToDisplayRangeMinValid = false;
            NormalizeToAltRangeValid = false;
            NormalizeToAltRangeMinValid = false;
        }

        /// <summary>
        /// Returns the largest Y used for scaling, chosen by BaseModeForTrace: the whole data, the
        /// displayed window or the alternate window. Trace marker maxima are included when
        /// IncludeMarkersInScaling is set. Each mode's result is cached in the base class's
        /// Normalize fields until SetRange clears the range-dependent flags.
        /// </summary>
        public override double MaximumYdataValue()
        {
            // Sentinel lower than any real value. If no switch case assigns max, the check at the
            // end turns it into 0.
            var max = -1e+50d;
            IXYData data = XyData;

            if (data == null)
            {
                return 0;
            }

            if (XyData.Length == 0)
            {
                return 0;
            }

            switch (BaseModeForTrace)
            {
                case BaseMode.LargestData:
                    if (NormalizeFullValid)
                    {
                        max = NormalizeFullDataValue;
                    }
                    else
                    {
                        max = data.GetMaximumY();
                        if (IncludeMarkersInScaling)
                        {
                            // Markers for this trace may rise above the data, so the maximum grows
                            // to include them and the axis leaves room for them.
                            max = Math.Max(TraceMarker.GetMaximumY(TraceId), max);
                        }
                        NormalizeFullDataValue = max;
                        NormalizeFullValid = true;
                    }
                    break;
                case BaseMode.LargestDisplayed:
                    // Delegates so this mode shares its cache with
                    // MaximumYdataValueInDisplayedRange.
                    max = MaximumYdataValueInDisplayedRange();
                    break;
                case BaseMode.LargestAltRange:
                    if (NormalizeToAltRangeValid)
                    {
                        max = NormalizeToAltRangeDataValue;
                    }
                    else
                    {
                        double start, end;
                        // Uses the display range when no alternate range was set.
                        GetAltRange(out start, out end);
                        max = data.GetMaximumYOverXRange(start, end);
                        if (IncludeMarkersInScaling)
                        {
                            max = Math.Max(TraceMarker.GetMaximumYOverXRange(TraceId, start, end), max);
                        }
                        NormalizeToAltRangeDataValue = max;
                        NormalizeToAltRangeValid = true;
                    }
                    break;
            }
            if (max == -1e+50d)
            {
                max = 0;
            }
            return max;
        }

        /// <summary>
        /// Ignores BaseModeForTrace and always scans StartRange..EndRange, adding marker maxima
        /// when enabled. The result stays cached in NormalizeToDisplayRangeDataValue until SetRange
        /// clears the flag.
        /// </summary>
        public override double MaximumYdataValueInDisplayedRange()
        {
            IXYData data = XyData;
            if (data == null)
            {
                return 0;
            }

            double max;
            if (NormalizeToDisplayRangeValid)
            {
                max = NormalizeToDisplayRangeDataValue;
            }
            else
            {
                max = data.GetMaximumYOverXRange(StartRange, EndRange);
                if (IncludeMarkersInScaling)
                {
                    max = Math.Max(TraceMarker.GetMaximumYOverXRange(TraceId, StartRange, EndRange), max);
                }
                NormalizeToDisplayRangeDataValue = max;
                NormalizeToDisplayRangeValid = true;
            }
            return max;

        }

        /// <summary>
        /// Mirrors MaximumYdataValue for the lowest Y and uses its own set of min caches. Markers
        /// are not considered in any mode, so they only ever raise the top of the scale.
        /// </summary>
        protected override double MinimumYdataValue()
        {
            double min = 1e+50;
            IXYData data = XyData;
            if (data == null)
            {
                return 0;
            }

            if (XyData.Length == 0)
            {
                return 0;
            }

            switch (BaseModeForTrace)
            {
                case BaseMode.LargestData:
                    if (NormalizeFullMinValid)
                    {
                        min = NormalizeFullDataMinValue;
                    }
                    else
                    {
                        min = data.GetMinimumY();
                        NormalizeFullDataMinValue = min;
                        NormalizeFullMinValid = true;
                    }
                    break;
                case BaseMode.LargestDisplayed:
                    if (NormalizeToDisplayRangeMinValid)
                    {
                        min = NormalizeToDisplayRangeDataMinValue;
                    }
                    else
                    {
                        min = XyData.GetMinimumYOverXRange(StartRange, EndRange);
                        NormalizeToDisplayRangeDataMinValue = min;
                        NormalizeToDisplayRangeMinValid = true;
                    }
                    break;
                case BaseMode.LargestAltRange:
                    if (NormalizeToAltRangeMinValid)
                    {
                        min = NormalizeToAltRangeDataMinValue;
                    }
                    else
                    {
                        double start, end;
                        GetAltRange(out start, out end);
                        // In the alternate mode the minimum is the Low of the Y limits over that
                        // range.
                        min = XyData.GetLimitsOverXRange(start, end).Low;
                        NormalizeToAltRangeDataMinValue = min;
                        NormalizeToAltRangeMinValid = true;
                    }
                    break;
            }

            // Sentinel unchanged means no case assigned a value, so report 0.
            if (min == 1e+50d)
            {
                min = 0;
            }

            return min;
        }

        /// <summary>
        /// Returns low and high Y together for the current mode. Cached values are used only when
        /// both the max and the min cache of that mode are valid; otherwise one limits query
        /// refreshes both. Markers can raise only the high end. Missing or empty data, or no case
        /// run, yields an empty DoubleRange.
        /// </summary>
        public override DoubleRange LimitsOfY()
        {
            double max = -1e+50d;
            double min = 1e+50d;
            IXYData data = XyData;

            if (data == null)
            {
                return new DoubleRange();
            }

            if (XyData.Length == 0)
            {
                return new DoubleRange();
            }

            switch (BaseModeForTrace)
            {
                case BaseMode.LargestData:
                    // If either half is stale, a single GetLimitsOfY call refreshes both halves
                    // and overwrites whichever one was still cached.
                    if (NormalizeFullValid && NormalizeFullMinValid)
                    {
                        max = NormalizeFullDataValue;
                        min = NormalizeFullDataMinValue;
                    }
                    else
                    {
                        DoubleRange range = data.GetLimitsOfY();
                        max = range.High;
                        min = range.Low;
                        if (IncludeMarkersInScaling)
                        {
                            max = Math.Max(TraceMarker.GetMaximumY(TraceId), max);
                        }
                        NormalizeFullDataValue = max;
                        NormalizeFullDataMinValue = min;
                        NormalizeFullValid = true;
                        NormalizeFullMinValid = true;
                    }
                    break;
                case BaseMode.LargestDisplayed:
                    if (NormalizeToDisplayRangeValid && NormalizeToDisplayRangeMinValid)
                    {
                        max = NormalizeToDisplayRangeDataValue;
                        min = NormalizeToDisplayRangeDataMinValue;
                    }
                    else
                    {
                        DoubleRange range = XyData.GetLimitsOverXRange(StartRange, EndRange);
                        max = range.High;
                        min = range.Low;
                        if (IncludeMarkersInScaling)
                        {
                            max = Math.Max(TraceMarker.GetMaximumYOverXRange(TraceId, StartRange, EndRange), max);
                        }
                        NormalizeToDisplayRangeDataValue = max;
                        NormalizeToDisplayRangeValid = true;
                        NormalizeToDisplayRangeDataMinValue = min;
                        NormalizeToDisplayRangeMinValid = true;
                    }
                    break;
                case BaseMode.LargestAltRange:
                    if (NormalizeToAltRangeValid && NormalizeToAltRangeMinValid)
                    {
                        max = NormalizeToAltRangeDataValue;
                        min = NormalizeToAltRangeDataMinValue;
                    }
                    else
                    {
                        double start, end;
                        GetAltRange(out start, out end);
                        DoubleRange range = data.GetLimitsOverXRange(start, end);
                        max = range.High;
                        min = range.Low;
                        if (IncludeMarkersInScaling)
                        {
                            max = Math.Max(TraceMarker.GetMaximumYOverXRange(TraceId, start, end), max);
                        }
                        NormalizeToAltRangeDataValue = max;
                        NormalizeToAltRangeValid = true;
                        NormalizeToAltRangeDataMinValue = min;
                        NormalizeToAltRangeMinValid = true;
                    }
                    break;
            }

            if (max == -1e+50d)
            {
                return new DoubleRange();
            }

            return new DoubleRange(min, max);
        }

        /// <summary>
        /// Returns the alternate window when SetRange recorded one, otherwise the display window.
        /// </summary>
        private void GetAltRange(out double startRange, out double endRange)
        {
            if (_alternateRangeSet)
            {
                startRange = _alternateRangeStart;
                endRange = _alternateRangeEnd;
            }
            else
            {
                startRange = StartRange;
                endRange = EndRange;
            }
        }
        /// <summary>
        /// Finds the range of the xydata required to display the trace in the given range.  
        /// </summary>
        /// <returns>A tuple, with the first item in the result being the XYData index of the point offscreen start range inclusive, the second being to  the XYData index of the offscreen point end range exclusive </returns>
        private Tuple<int, int> FindRangeOfDataPoints()
        {
            // Steps back one point so a connected line begins at the last point left of the window
            // and runs in from the edge. E.g. a first in-range index of 40 becomes 39. Index 0 and
            // negative results are left as they are.
            int start = XyData.FindFirstPointAfterStart(StartRange, EndRange);
            if (start > 0)
            {
                start--;
            }
            // If the found end point lies inside the window and a later point exists, step forward
            // one point so the line reaches past the right edge.
            int end = XyData.FindPoint(EndRange);
            if (end >= 0 && end < XyData.Length - 1 && XyData.X(end) < EndRange)
            {
                // Extend last point past offscreen edge.
                end++;
            }

            return new Tuple<int, int>(start, end);
        }

        /// <summary>
        /// Maps a data index to its fraction across the display window, clamped to 0..1. E.g. with
        /// StartRange 100, EndRange 300 and an X of 150, the result is (150 - 100) / 200 = 0.25.
        /// Empty data gives 0; indices past the end and points at or beyond EndRange give 1.
        /// </summary>
        internal double FindRelativePosition(int dataIndex)
        {
            if (XyData.Length==0)
            {
                return 0;
            }
            if (dataIndex >= XyData.Length)
            {
                return 1;
            }
            double pos = XyData.X(dataIndex);
            if (pos >= EndRange)
            {
                return 1;
            }
            if (pos <= StartRange)
            {
                return 0;
            }
            double dataRange = EndRange - StartRange;
            // Guards the division against a zero-width window.
            if (dataRange <= 0)
            {
                return 0;
            }
            return (pos - StartRange) / dataRange;
        }

        /// <summary>
        /// Finds the range of the xydata required to display the trace in the given range.  
        /// </summary>
        /// <returns>A tuple, with the first item in the result being the XYData index of the start of the range, the second being to  the XYData index of the last point of the range</returns>
        internal Tuple<int, int> FindIncludedDataPoints()
        {
            // Unlike FindRangeOfDataPoints, this keeps only points inside the window and does not
            // extend past either edge.
            int start = XyData.FindFirstPointAfterStart(StartRange, EndRange);
            if (start < 0)
            {
                // Find no data in range, and no reason here to handle partial data.  
                return new Tuple<int, int>(-1, -1);
            }
            int end = XyData.FindPoint(EndRange);
            // When FindPoint lands past EndRange on an interior point, step back to the last point
            // inside the window.
            if (end > 0 && end < XyData.Length - 1 && XyData.X(end) > EndRange)
            {
                // Back off the end point if it is over the edge.  
                end--;
            }

            // Guards the case where backing off leaves the end before the start, which happens
            // when the window holds no point.
            if (end < start)
            {
                // Find no data in range, and no reason here to handle partial data.  
                return new Tuple<int, int>(-1, -1);
            }

            return new Tuple<int, int>(start, end);
        }

        /// <summary>
        /// Hands the trace marker list and the current scaling to a PeakFiller, which fills the
        /// marked peaks. Nothing is filled when the marker list is null. Missing BrightnessOptions
        /// are replaced by a default instance.
        /// </summary>
        protected void FillAllPeaks(double startIntensity, double endIntensity, IPlotRender graphics)
        {
            ReadOnlyCollection<GraphicMarkerBase> list = TraceMarker.MarkerList;

            if (list != null)
            {
                var peakFiller = new PeakFiller(graphics, Amplifier, RectangleRegion, Collision, XyData, StartRange, EndRange,
                    startIntensity, endIntensity, TraceNumber, CreateFillColorFromTraceColor, TraceColor,
                    BrightnessOptions ?? new ColorBrightnessOptions());

                peakFiller.FillPeaks(list);
            }
        }

        /// <summary>
        /// Readies one annotation for drawing. It converts the annotation's data coordinates to
        /// pixels, attaches the label area and font, and attaches clash and collision checks only
        /// when the annotation asks for them. It then sets LabelDrawn as the callback, so each
        /// drawn annotation becomes a cursor region.
        /// </summary>
        private void PrepareAnnotation(IAnnotations annotation, double dataToPixel, double intensityToPixel,
            double startIntensity, PlotSize bigO)
        {
            // Converts a percentage threshold into an absolute one, relative to TraceAbsoluteBase.
            // E.g. a base of 2000 and 5 percent give 100. Zero or negative percentages give 0.
            annotation.Threshold = annotation.PercentageThreshold > 0
                ? TraceAbsoluteBase() * annotation.PercentageThreshold / 100
                : 0;
            annotation.Convert(intensityToPixel, startIntensity, RectangleRegion.Bottom,
                dataToPixel, StartRange, RectangleRegion.Left, Amplifier);
            annotation.RectangleRegion = LabelRectangleRegion;
            annotation.DrawFont = DrawFont;
            annotation.ClashBox = annotation.TestClashBox ? ClashBox : null;
            annotation.Collision = annotation.TestCollision ? Collision : null;
            // Shift is stored in character widths. E.g. 1.5 characters with an "O" 8 pixels wide
            // allow a 12 pixel shift. Without PermitShift, MaxShift is left unchanged.
            if (annotation.PermitShift && annotation.MaxCharacterShift > 0)
            {
                annotation.MaxShift = (int)(annotation.MaxCharacterShift * bigO.Width);
            }

            annotation.Drawn = LabelDrawn;
        }

        /// <summary>
        /// Callback run with the box of each drawn label. It builds a cursor region whose inner and
        /// outer rectangles are that box and whose point is the label's position and intensity,
        /// then adds it to the label regions. LabelRegions must be assigned before any annotation
        /// is drawn.
        /// </summary>
        public void LabelDrawn(ILabel label, IBox box)
        {
            // Converts the box edges into a rectangle, with Y taken from the top edge and height
            // from top to bottom.
            PlotRectangle r = new PlotRectangle();
            r.X = box.Left;
            r.Width = box.Right - box.Left;
            r.Y = box.Top;
            r.Height = box.Bottom - box.Top;

            double x = label.Position;
            double y = label.Intensity;


            CursorRegion region = new CursorRegion(CursorRegion.CursorInputType.CursorMass,
                CursorRegion.CursorInputType.CursorIntensity, x, x, y, y,
                CursorRegion.TraceType.DefaultTrace, 1.0, "", -1)
            {
                Outer = r,
                Inner = r,
                TraceId = 0,
                Label = label
            };

            _labelRegions.Add(region);
        }

        /// <summary>
        /// Write-only. The assigned CursorInput receives every cursor region this trace creates,
        /// from both LabelDrawn and CreateCursorRegionsForPeakLabels.
        /// </summary>
        internal CursorInput LabelRegions
        {
            set { _labelRegions = value; }
        }

        /// <summary>
        /// Creates cursor regions for labels drawn on this grah.
        /// </summary>
        protected void CreateCursorRegionsForPeakLabels()
        {
            // With no region sink there is nothing to record.
            if (_labelRegions == null)
            {
                return;
            }

            // A region is made only for a box that carries client data and overlaps the trace
            // area. If the data is a PlotPoint, its coordinates become the region's point;
            // otherwise the point stays at 0,0.
            foreach (BoundingBox box in ClashBox.Boxes)
            {
                PlotRectangle r = new PlotRectangle();

                double x = 0;
                double y = 0;
                Object o = box.ClientData;
                if (o != null)
                {
                    r.X = box.Left;
                    r.Width = box.Right - box.Left;
                    r.Y = box.Top;
                    r.Height = box.Bottom - box.Top;
                    if (RectangleRegion.IntersectsWith(r))
                    {
                        if (o is PlotPoint plotPoint)
                        {
                            x = plotPoint.X;
                            y = plotPoint.Y;
                        }
                        CursorRegion region = new CursorRegion(
                            CursorRegion.CursorInputType.CursorMass,
                            CursorRegion.CursorInputType.CursorIntensity, x, x, y, y,
                            CursorRegion.TraceType.DefaultTrace, 1.0, "", -1)
                        {
                            Outer = r,
                            Inner = r,
                            TraceId = 0
                        };

                        _labelRegions.Add(region);
                    }
                }
            }
        }

        /// <summary>
        /// Overrides one peak color slot and marks it as assigned. For an index outside
        /// 0..MaxMassColors-1 it changes nothing and returns false.
        /// </summary>
        public bool BioPeakColor(int index, PlotColor color)
        {
            bool status = false;
            if (index >= 0 && index < BioPeak.MaxMassColors)
            {
                _peakColors[index] = color;
                _peakColorsAssigned[index] = true;
                status = true;
            }

            return status;
        }

        /// <summary>
        /// Initializes the peak color for the XyTraceBase
        /// </summary>
        protected void InitPeakColors()
        {
            // The first nine slots get fixed RGB colors and any further slots become black. The
            // assigned flags are left as they are, so these defaults do not count as explicit
            // assignments.
            _peakColors[0] = PlotColor.FromRgb(0, 0, 255);
            _peakColors[1] = PlotColor.FromRgb(0, 255, 0);
            _peakColors[2] = PlotColor.FromRgb(255, 0, 0);
            _peakColors[3] = PlotColor.FromRgb(0, 255, 255);
            _peakColors[4] = PlotColor.FromRgb(255, 255, 0);
            _peakColors[5] = PlotColor.FromRgb(255, 0, 255);
            _peakColors[6] = PlotColor.FromRgb(128, 128, 0);
            _peakColors[7] = PlotColor.FromRgb(128, 0, 128);
            _peakColors[8] = PlotColor.FromRgb(0, 128, 128);
            for (int i = 9; i < BioPeak.MaxMassColors; i++)
            {
                _peakColors[i] = PlotColor.Black;
            }
        }

        /// <summary>
        /// Built from the current slot colors and assigned flags. The width argument is passed
        /// through unchanged; callers in this class pass 10.
        /// </summary>
        protected PeakColorTable CreatePeakColorTable(BioPeak[] peaks, int width, PlotPen pen)
        {
            return new PeakColorTable(_peakColorsAssigned, _peakColors, peaks, width, pen);
        }

        /// <summary>
        /// Draws the flags collected during plotting in a font three quarters the size of the trace
        /// font, unrotated and unboxed. The flags are checked against the same collision profile
        /// and clash box as the peak labels.
        /// </summary>
        protected void DrawFlags(IPlotRender graphics, TextLabel textLabelMarkers)
        {
            var smallFont = new PlotFont(DrawFont.Face, DrawFont.Size * 0.75);
            textLabelMarkers.RectangleRegion = LabelRectangleRegion;
            textLabelMarkers.Collision = Collision;
            textLabelMarkers.ClashBox = ClashBox;
            textLabelMarkers.Rotate = false;
            textLabelMarkers.DrawFont = smallFont;
            textLabelMarkers.SetProtection(true, true);
            textLabelMarkers.Boxed = false;
            textLabelMarkers.Draw(graphics);
        }

        /// <summary>
        /// Gets or sets an array of bio peaks to draw. The peaks are used to create a list of labels for those peaks
        /// in the _detectedAnnotationList
        /// </summary>
        public BioPeak[] BioPeaks
        {
            get { return _bioPeaks; }

            // Assigning rebuilds the detected labels immediately, using DecimalPlaces,
            // FormatProvider and the peak colors as they are at that moment.
            set
            {
                _bioPeaks = value;
                GenerateDetectedLabels();
            }
        }

        /// <summary>
        /// Assigning null keeps the previous detected labels, because the list is cleared only when
        /// peaks are present.
        /// </summary>
        private void GenerateDetectedLabels()
        {
            if (_bioPeaks == null)
            {
                return;
            }

            _detectedAnnotationList.Clear();

            string[] display = new string[2];
            var building = new StringBuilder();
            var labelInfo = new StringBuilder();

            // Builds a composite format such as "{0:f1}" for one decimal place or "{0:f3}" for
            // three.
            labelInfo.Append("{0:f");
            labelInfo.AppendFormat("{0:d}", DecimalPlaces);
            labelInfo.Append("}");

            foreach (BioPeak peak in _bioPeaks)
            {
                // Each peak gets the trace's format provider before its label text is built.
                peak.FormatProvider = FormatProvider;
                // The first conversion flag follows the peak's formula setting; the second is
                // always false.
                bool[] convert = { peak.UseFormulaFormat, false };
                TextLabel textLabel = peak.CreateLabel(display, building, labelInfo, convert, DecimalPlaces, _peakColors);
                // Each detected label is tagged with this trace's id.
                textLabel.Trace = TraceId;
                _detectedAnnotationList.Add(textLabel);
            }
        }

        /// <summary>
        /// Builds and draws the automatic apex labels. When the peak label builder has custom
        /// labels for this trace, its points that pass the intensity threshold replace the
        /// candidate table and the ref count. A styled TextLabel list is then filled by
        /// MakeApexLabelList and drawn, and cursor regions are recorded for the placed labels.
        /// </summary>
        protected void GeneratePeakLabels(IPlotRender graphics, double dataToPixel, ref ApexLabelCandidate[] returnLabelTable, ref int returnLabel, ref PlotSize bigO, ref PlotSize bigOPixels)
        {
            ApexLabelCandidate[] labelTable;
            DoubleRange[] dataAboveThreshold;
            var labelFormat = new StringBuilder(20);
            labelFormat.Length = 0;
            // Numeric format such as "F2" for two decimal places, later passed to
            // MakeApexLabelList as a string.
            labelFormat.Append("F");
            labelFormat.AppendFormat("{0:d}", DecimalPlaces);

            // Maps each candidate's X position, held as a float, to its table index.
            // CreateCustomPeakLabels uses it to find the candidate behind a drawn box.
            var labelsByPosition = new ConcurrentDictionary<float, int>();
            bool peaksNeedMakingFromDataPoints = false;
            if (CustomLabelsAvailable())
            {
                var initialXyPairs = PeakLabelBuilderInterface.GetReplacementLabelPoints(TraceId, StartRange, EndRange);
                // A null point set sends CreateCustomPeakLabels down its all-data custom path,
                // while the table passed in stays as it was.
                if (initialXyPairs == null)
                {
                    peaksNeedMakingFromDataPoints = true;
                }
                else
                {
                    dataAboveThreshold = FindDataAboveThreshold(initialXyPairs);
                    if (dataAboveThreshold.Length != 0)
                    {
                        int xyPairLength = dataAboveThreshold.Length;
                        labelTable = returnLabelTable = new ApexLabelCandidate[xyPairLength];
                        labelsByPosition = new ConcurrentDictionary<float, int>(8, xyPairLength);
                        // Chunks hold at least 2000 points. E.g. 40000 points give chunks of 5000,
                        // so eight parallel ranges; 500 points give a single chunk.
                        int rangeSize = Math.Max(2000, xyPairLength / 8);
                        returnLabel = xyPairLength;
                        // Each index is written by exactly one range, so writes to the table never
                        // overlap. The dictionary is concurrent because all ranges add to it.
                        Parallel.ForEach(Partitioner.Create(0, xyPairLength, rangeSize), range =>
                        {
                            for (int i = range.Item1; i < range.Item2; ++i)
                            {
                                // In the builder's pairs, Low is the X position and High is the
                                // intensity, which becomes the label priority.
                                double height = dataAboveThreshold[i].Low;
                                double intensity = dataAboveThreshold[i].High;
                                labelTable[i].Priority = intensity;
                                labelTable[i].Position = height;
                                // Pixel X is the offset from StartRange scaled to pixels and
                                // shifted to the left edge. E.g. position 250, StartRange 200, 2
                                // pixels per unit and a left edge of 40 give 140.
                                labelTable[i].X = ((int)((height - StartRange) * dataToPixel)) + RectangleRegion.Left;
                                // Y is read from the collision profile at that column, so it
                                // reflects the trace already drawn there.
                                labelTable[i].Y = Collision.Above(labelTable[i].X);
                                // TryAdd keeps the first index when two positions round to the
                                // same float.
                                labelsByPosition.TryAdd((float)labelTable[i].Position, i);
                            }
                        });
                    }
                }
            }

            var labelList = new TextLabel
            {
                RectangleRegion = LabelRectangleRegion,
                Collision = Collision,
                ClashBox = ClashBox
            };
            labelList.SetProtection(true, true);
            labelList.MaxCharacterShift = _labelOffset;
            // Converts the offset to pixels. E.g. 2 characters with an "O" 7.5 pixels wide give
            // 15.
            labelList.MaxShift = (int)(labelList.MaxCharacterShift * bigO.Width);
            labelList.Rotate = _rotateLabels;
            labelList.DrawFont = DrawFont;
            labelList.TextColor = ApexLabelColor;
            labelList.LineColor = ApexLabelLineColor;

            labelList.LineThickness = ApexLabelLineThickness;
            labelList.SmoothJoiningLine = ApexLabelSmoothJoiningLine;
            labelList.ElbowMarkersPermitted = ApexLabelPermitElbows;
            if (ApexLabelBlendLines)
            {
                // Blended lines fade to a copy of the line color at a quarter of its alpha. E.g.
                // alpha 255 becomes 63.
                PlotColor alphaColor = PlotColor.FromArgb((byte)(ApexLabelLineColor.A / 4), ApexLabelLineColor.R, ApexLabelLineColor.G, ApexLabelLineColor.B);
                labelList.ElbowBrush = new PlotLinearGradientBrush(ApexLabelLineColor, alphaColor, 90);
                labelList.ElbowDownBrush = new PlotLinearGradientBrush(alphaColor, ApexLabelLineColor, 90);
                labelList.LineBrush = new PlotLinearGradientBrush(ApexLabelLineColor, alphaColor, 90);
                labelList.LineDownBrush = new PlotLinearGradientBrush(alphaColor, alphaColor, 90);
            }
            labelList.ElbowMarkerShapes = 5;

            labelList.AllowLabelsBelowPeakApex = ApexLabelAllowBelowPeakApex;


            // The custom path draws in two passes so it can learn label placement first; the plain
            // path fills the list once with noFormulae set and draws it.
            if (CustomLabelsAvailable())
            {
                CreateCustomPeakLabels(graphics, returnLabelTable, returnLabel, bigOPixels, labelFormat, labelsByPosition, peaksNeedMakingFromDataPoints, labelList);
            }
            else
            {
                MakeApexLabelList(graphics, labelList, returnLabelTable, returnLabel, labelFormat.ToString(), bigOPixels, true, false, false, false);
                labelList.Draw(graphics);
                CreateCursorRegionsForPeakLabels();
            }
        }

        private DoubleRange[] FindDataAboveThreshold(DoubleRange[] initialXyPairs)
        {//label level filter
            // The threshold is taken as an absolute value, so a negative MinimumLabelIntensity
            // works the same as its positive counterpart.
            double minimumPeakHeight = Math.Abs(MinimumLabelIntensity);
            int numberOfPeaksAboveThreshold = 0;
            // First pass counts the survivors so the result can be sized exactly. E.g. a threshold
            // of 50 with Highs of 20, 80 and 50 keeps the last two, in their original order.
            for (int i = 0; i < initialXyPairs.Length; i++)
            {
                if (initialXyPairs[i].High >= minimumPeakHeight)
                {
                    ++numberOfPeaksAboveThreshold;
                }
            }
            DoubleRange[] dataAboveThreshold;
            // When every pair passes, the input array itself is returned without copying.
            if (numberOfPeaksAboveThreshold == initialXyPairs.Length)
            {
                dataAboveThreshold = initialXyPairs;
            }
            else
            {
                dataAboveThreshold = new DoubleRange[numberOfPeaksAboveThreshold];
                numberOfPeaksAboveThreshold = 0;
                for (int i = 0; i < initialXyPairs.Length; i++)
                {
                    if (initialXyPairs[i].High >= minimumPeakHeight)
                    { //removes any y values below given threshold
                        dataAboveThreshold[numberOfPeaksAboveThreshold++] = initialXyPairs[i];
                    }
                }
            }
            return dataAboveThreshold;
        }

        /// <summary>
        /// Requires both a builder and custom labels registered for this trace id.
        /// </summary>
        private bool CustomLabelsAvailable()
        {
            return PeakLabelBuilderInterface != null && PeakLabelBuilderInterface.HasCustomLabels(TraceId);
        }

        /// <summary>
        /// Runs two label passes. The first pass draws into a copy of the clash box with TestDraw,
        /// only to learn where labels would land. The real clash box is then restored and a second
        /// MakeApexLabelList pass draws for real and records cursor regions. allDataCustomLabelled
        /// chooses which pair of flag sets the passes use.
        /// </summary>
        private void CreateCustomPeakLabels(IPlotRender graphics, ApexLabelCandidate[] labelTable, int label, PlotSize bigOPixels, StringBuilder labelFormat,
            ConcurrentDictionary<float, int> labelsByPosition, bool allDataCustomLabelled, TextLabel labelList)
        {
            if (allDataCustomLabelled)
            {
                // In this case we must draw the custom labels, but not the automatic labels.  In order to make a valid clash box for both custom and vertical line 
                // labels, we must draw them once and remove them for the next render.  We perform this from here so that both calls use the same parameters, and this part of the
                // label builder processing is in one place.  
                var saveClashBox = ClashBox;
                // The test pass works on a copy so the real clash box is unaffected.
                ClashBox = new ClashBox(saveClashBox);
                labelList.ClashBox = ClashBox;
                var formattedLabels = labelFormat.ToString();
                MakeApexLabelList(graphics, labelList, labelTable, label, formattedLabels, bigOPixels, true, false, true, false);
                labelList.TestDraw(graphics);
                // Both the list's box and the copy are cleared before the real box is restored.
                labelList.ClashBox.Clear();
                ClashBox?.Clear();
                ClashBox = saveClashBox;
                labelList.ClashBox = ClashBox;
                // The second pass differs from the first only in noFormulae being off and
                // replaceCustomLabels being on.
                MakeApexLabelList(graphics, labelList, labelTable, label, formattedLabels, bigOPixels, false, true, true, false);
                labelList.Draw(graphics);
                CreateCursorRegionsForPeakLabels();
            }
            else
            {
                // In this case the automatic labels are drawn, but may be replaced by custom labels.   

                // Draw the default label list, for the purposes of creating an appropriate clash box with the default automatic labels.
                var savedClashBox = ClashBox;
                // The test pass works on a copy so placement can be inspected without changing the
                // real clash box.
                ClashBox = new ClashBox(savedClashBox);
                labelList.ClashBox = ClashBox;
                MakeApexLabelList(graphics, labelList, labelTable, label, labelFormat.ToString(), bigOPixels, true, false, false, false);
                labelList.TestDraw(graphics);

                // Each box placed in the test pass is traced back to its candidate through its X
                // position, and that candidate is marked CustomLabel. The lookup assumes the
                // client data is a PlotPoint whose X matches a float key in labelsByPosition.
                foreach (var boundingBox in ClashBox.Boxes)
                {
                    if (boundingBox.ClientData != null)
                    {
                        var position = (float)((PlotPoint)boundingBox.ClientData).X;
                        var index = labelsByPosition.ContainsKey(position) ? labelsByPosition[position] : -1;
                        if (index > -1)
                        {
                            labelTable[index].CustomLabel = true;
                        }
                    }
                }

                labelList.ClashBox.Clear();
                // The list itself is emptied as well, so the final pass starts without the test
                // labels.
                labelList.Clear();
                ClashBox?.Clear();
                ClashBox = savedClashBox;
                labelList.ClashBox = ClashBox;
                // The final pass gets the table with its CustomLabel marks and sets
                // specificDataCustomLabeled, with noFormulae off.
                MakeApexLabelList(graphics, labelList, labelTable, label, labelFormat.ToString(), bigOPixels, false, false, false, true);
                labelList.Draw(graphics);
                CreateCursorRegionsForPeakLabels();
            }
        }

        /// <summary>
        /// Prepares user annotations first, then the labels detected from BioPeaks, all with the
        /// same scaling.
        /// </summary>
        private void PrepareAnnotations(double dataToPixel, double intensityToPixel, double startIntensity, PlotSize bigO)
        {
            foreach (IAnnotations annotation in AnnotationList)
            {
                PrepareAnnotation(annotation, dataToPixel, intensityToPixel, startIntensity, bigO);
            }

            foreach (TextLabel detectedAnnotation in _detectedAnnotationList)
            {
                PrepareAnnotation(detectedAnnotation, dataToPixel, intensityToPixel, startIntensity, bigO);
            }
        }

        /// <summary>
        /// Draws the annotations whose DrawAfterPeakLabels matches the pass; draw methods call it
        /// once before and once after peak labels. From AnnotationList only DrawnRectangle
        /// instances are drawn here, while every matching detected label is drawn.
        /// </summary>
        private void RenderAnnotations(IPlotRender render, bool afterAutoLabels)
        {
            render.AddSectionMarker(RenderSection.MarkersStart);
            foreach (IAnnotations annotation in AnnotationList)
            {
                if (annotation.DrawAfterPeakLabels == afterAutoLabels)
                {
                    if (annotation is DrawnRectangle)
                    {
                        ((DrawnRectangle)annotation).Draw(render);
                    }
                }
            }

            foreach (TextLabel detectedAnnotation in _detectedAnnotationList)
            {
                if (detectedAnnotation.DrawAfterPeakLabels == afterAutoLabels)
                {
                    detectedAnnotation.Draw(render);
                }
            }

            render.AddSectionMarker(RenderSection.MarkersEnd);
        }

        /// <summary>
        /// When builder points exist, replaces the table with one candidate per point, in builder
        /// order and without the threshold filter, and returns the point count. E.g. 12 points
        /// return 12. Otherwise the incoming index is returned unchanged.
        /// </summary>
        protected int GetLabelsFromBuilder(int labelIndex, ref ApexLabelCandidate[] labelTable, double massToPixel)
        {
            if (CustomLabelsAvailable())
            {
                DoubleRange[] initialXyPairs = PeakLabelBuilderInterface.GetReplacementLabelPoints(TraceId, StartRange, EndRange);
                if (initialXyPairs != null && initialXyPairs.Length != 0)
                {
                    labelTable = new ApexLabelCandidate[initialXyPairs.Length];

                    for (labelIndex = 0; labelIndex < initialXyPairs.Length; labelIndex++)
                    {
                        labelTable[labelIndex].Priority = initialXyPairs[labelIndex].High;
                        labelTable[labelIndex].Position = initialXyPairs[labelIndex].Low;
                        labelTable[labelIndex].X = ((int)((initialXyPairs[labelIndex].Low - StartRange) * massToPixel)) + RectangleRegion.Left;
                        // Here the collision lookup is given the same column as both arguments.
                        labelTable[labelIndex].Y = Collision.Above(labelTable[labelIndex].X, labelTable[labelIndex].X);
                    }
                }
            }

            return labelIndex;
        }

        /// <summary>
        /// When null, DrawAsLines colors peaks from a table built from BioPeaks; otherwise this
        /// delegate supplies the pen chooser for the data.
        /// </summary>
        public PeakColorSupplier PeakColors { get; set; }

        /// <summary>
        /// Draws the trace as a vertical line trace
        /// </summary>
        /// <param name="flagger">The flagger to use when drawing magic flags</param>
        /// <param name="graphics">The graphics to draw the trace with</param>
        /// <param name="labelPeaks">A value indicating whether to label peaks</param>
        protected void DrawAsLines(IPeakFlagger flagger, IPlotRender graphics, bool labelPeaks)
        {

            int pixelsAcrossTrace = RectangleRegion.Right - RectangleRegion.Left;
            int pixelsInTraceY = RectangleRegion.Top - RectangleRegion.Bottom;
            int xydataLength = XyData.Length;
            int peaksToPlot;
            int label = 0;
            var labelFormat = new StringBuilder(20);

            PlotPen regularPen = flagger.RegularPen;
            var textLabelMarkers = new TextLabel();
            // The width of "O" in the trace font serves as the character unit for label shifts.
            PlotSize bigO = EnhancedStringDisplay.MeasureStringExact(graphics, "O", DrawFont);
            var bigO_Pixels = new PlotSize((int)bigO.Width, (int)bigO.Height);

            // find first peak, note may be offscreen to the left.
            int endPeakCounter = XyData.FindFirstPeak(StartRange);
            // find first peak may return negative number if no peaks in data
            if (endPeakCounter < 0)
            {
                return;
            }

            // Chooses where the per-peak pens come from.
            IPeakPen peakPen;
            if (PeakColors == null)
            {
                peakPen = new ColorForPeak(
                    CreatePeakColorTable(BioPeaks, 10, flagger.RegularPen),
                    XyData);
            }
            else
            {
                peakPen = PeakColors(XyData);
            }

            TraceBase.ScalingInfo scalingInfo = GetScalingMode();
            double startIntensity = scalingInfo.ScaleFrom;
            double endIntensity = scalingInfo.ScaleTo;

            // An end below zero means the whole scale is negative. A negative start with a
            // non-negative end means zero lies inside the scale and becomes the baseline.
            bool baseForTraceIsGtZero = endIntensity < 0;
            bool baseForTraceIsZero = startIntensity < 0 && !baseForTraceIsGtZero;

            // count trace points that will be displayed.  Note here we rely on the fact these are vertical lines.
            int pixelsToPlot = 0;
            // Counts from the first peak up to the last X that is not beyond EndRange. E.g. a
            // first peak at index 5 with X values in range through index 24 gives 20.
            for (peaksToPlot = endPeakCounter; peaksToPlot < xydataLength && XyData.X(peaksToPlot) <= EndRange; peaksToPlot++)
            {
                pixelsToPlot++;
            }

            var intensityRange = scalingInfo.IntensityRange;
            // Nothing is drawn when no point lies in the window or the intensity range is zero or
            // negative.
            if (pixelsToPlot == 0 || intensityRange <= 0)
            {
                return;
            }
            double dataToPixel = ScaleFactorDataToPixels((EndRange - StartRange), pixelsAcrossTrace);
            double intensityToPixel = ScaleFactorDataToPixels(intensityRange, pixelsInTraceY);


            bool isPositive = true;
            // isPositive is cleared when the minimum percent is above zero, and also when both
            // percents are negative, in which case the baseline moves to the top edge.
            if (scalingInfo.MinPercent > 0)
            {
                isPositive = false;
            }

            int heightFootprint = RectangleRegion.Bottom;

            if (scalingInfo.MinPercent < 0 && scalingInfo.MaxPercent < 0)
            { // trace goes down from the top of the flagger.
                heightFootprint = RectangleRegion.Top;
                isPositive = false;
            }

            // With zero inside the scale, the baseline sits at zero's pixel row. E.g. a scale of
            // -200..800 and a Y extent of 500 give 0.5 per unit and a baseline offset of 100 from
            // Bottom.
            if (baseForTraceIsZero)
            {
                heightFootprint = (int)((-startIntensity) * intensityToPixel) + RectangleRegion.Bottom;
            }

            // The collision profile is reset for this trace's area before any drawing reads or
            // fills it.
            Collision.Create(RectangleRegion.Left, RectangleRegion.Right, RectangleRegion.Bottom);

            DrawIonMarkersIfEnabled(graphics, dataToPixel);

            // Candidate table holds the smaller of the point count and the pixel width, with at
            // least 10 slots; it is null when peaks are not labelled.
            ApexLabelCandidate[] labelTable = InitializeLabelTable(pixelsToPlot, pixelsAcrossTrace, labelPeaks, labelFormat);

            bool locallyAmplifiedTrace = Amplifier != null && Amplifier.Filled();

            bool aboveMarkerLine = true;
            // First marker pass draws the markers that belong behind the plot.
            RenderMarkers(graphics, startIntensity, endIntensity, dataToPixel, intensityToPixel, aboveMarkerLine);


            // The amplifier is started only when it has content.
            if (locallyAmplifiedTrace)
            {
                Amplifier.BeginPlot();
            }


            var plotter = new VerticalLinePlotter
            {
                Data = XyData,
                EndPeakIndex = xydataLength,
                LineDraw = new BufferedLineEx(graphics, Collision),
                UseAmplifier = locallyAmplifiedTrace,
                Amplifier = Amplifier,
                StartRange = StartRange,
                EndRange = EndRange,
                StartIntensity = startIntensity,
                DataToPixel = dataToPixel,
                IntensityToPixel = intensityToPixel,
                PeakPen = peakPen,
                MinimumLabelIntensity = MinimumLabelIntensity,
                RectangleRegion = RectangleRegion
            };

            // Plotting fills the label table and the flag markers and returns the label count that
            // the later label steps continue from.
            label = plotter.PlotAllLines(flagger, bigO, endPeakCounter, baseForTraceIsZero, labelPeaks,
                isPositive, heightFootprint, regularPen, textLabelMarkers, label, labelTable);

            // Trace heights are cached after the lines are in the profile and before annotations
            // and labels are placed.
            Collision?.CreateTraceHeightCache();

            bool afterLabels = false;
            PrepareAnnotations(dataToPixel, intensityToPixel, startIntensity, bigO);
            RenderAnnotations(graphics, afterLabels);

            if (labelPeaks && !InhibitApexLabels)
            {
                // Old client data is cleared so cursor regions and custom-label matching see only
                // boxes from this label pass.
                ClashBox.ClearClientData();
                // Builder points, if any, replace the table before labels are generated.
                label = GetLabelsFromBuilder(label, ref labelTable, dataToPixel);
                GeneratePeakLabels(graphics, dataToPixel, ref labelTable, ref label, ref bigO, ref bigO_Pixels);
            }

            aboveMarkerLine = false;
            // Second marker pass draws the markers in front of the plot.
            RenderMarkers(graphics, startIntensity, endIntensity, dataToPixel, intensityToPixel, aboveMarkerLine);

            if (LabelMarkers)
            {
                DrawFlags(graphics, textLabelMarkers);
            }

            CreateCursorRegionsForPeakLabels();

            afterLabels = true;
            RenderAnnotations(graphics, afterLabels);
        }

        /// <summary>
        /// Draws each point in the window as a bar. It uses the same scaling and marker order as
        /// DrawAsLines, but generates no apex labels. Bar width comes from the data's X spacing and
        /// the spacing argument, then is clamped to 1..maxBarWidth.
        /// </summary>
        protected void DrawAsBars(IPlotRender graphics, PlotColor barColor,
            double barSpacing, int maxBarWidth, bool labelBarsWithCount)
        {

            int pixelsAcrossTrace = RectangleRegion.Right - RectangleRegion.Left;
            int pixelsInTraceY = RectangleRegion.Top - RectangleRegion.Bottom;
            int xydataLength = XyData.Length;
            int peaksToPlot;
            PlotSize bigO = EnhancedStringDisplay.MeasureStringExact(graphics, "O", DrawFont);

            // find first peak, note may be offscreen to the left.
            int endPeakCounter = XyData.FindFirstPeak(StartRange);
            // find first peak may return negative number if no peaks in data
            if (endPeakCounter < 0)
            {
                return;
            }

            TraceBase.ScalingInfo scalingInfo = GetScalingMode();
            double startIntensity = scalingInfo.ScaleFrom;
            double endIntensity = scalingInfo.ScaleTo;

            bool baseForTraceIsGtZero = endIntensity < 0;
            bool baseForTraceIsZero = startIntensity < 0 && !baseForTraceIsGtZero;

            // count trace points that will be displayed.  Note here we rely on the fact these are vertical lines.
            int pixelsToPlot = 0;
            for (peaksToPlot = endPeakCounter; peaksToPlot < xydataLength && XyData.X(peaksToPlot) <= EndRange; peaksToPlot++)
            {
                pixelsToPlot++;
            }

            var intensityRange = scalingInfo.IntensityRange;
            if (pixelsToPlot == 0 || intensityRange <= 0)
            {
                return;
            }

            // Spacing is clamped to 0..10 bar widths. The factor divides each slot, so a spacing
            // of 1 halves the width.
            if (barSpacing < 0)
            {
                barSpacing = 0;
            }
            if (barSpacing > 10)
            {
                barSpacing = 10;
            }
            double barSpacingFactor = barSpacing + 1;

            // compress each bar by this much.  Bar spacing is in barWidth counts.
            double pixelsPerPeak;
            double pixelsPerPeakAfterSpacing;
            double unspacedBarWidth = 0;

            // The default width spreads the trace evenly over the counted points.
            pixelsPerPeak = (float)pixelsAcrossTrace / (float)pixelsToPlot;
            pixelsPerPeakAfterSpacing = pixelsPerPeak / barSpacingFactor;
            const int dotsPerPeak = 1;

            // With three or more points the first two gaps are compared; if they agree within 1
            // percent, the slot width comes from the first gap. E.g. a gap of 2 in a 100 unit
            // window over 800 pixels gives 50 divisions, 16 pixels per slot, 8 after a spacing of
            // 1, and 4 each for two traces.
            if (pixelsToPlot >= 3)
            {
                double dataRange1 = XyData.X(endPeakCounter + 1) - XyData.X(endPeakCounter);
                double dataRange2 = XyData.X(endPeakCounter + 2) - XyData.X(endPeakCounter + 1);
                if (dataRange2 <= (dataRange1 * 1.01) && dataRange2 >= (dataRange1 * 0.99))
                {
                    double divisions = (EndRange - StartRange) / dataRange1;
                    pixelsPerPeak = pixelsAcrossTrace / divisions;
                    pixelsPerPeakAfterSpacing = pixelsPerPeak / barSpacingFactor;
                    unspacedBarWidth = pixelsPerPeakAfterSpacing;
                    // Several traces share one slot, so each gets an equal part of it.
                    if (TotalTraces > 1)
                    {
                        pixelsPerPeakAfterSpacing /= TotalTraces;
                    }
                }
            }
            else if (pixelsToPlot == 2)
            {
                // With two points the slot comes from their single gap, without the evenness
                // check.
                double dataRange1 = XyData.X(endPeakCounter + 1) - XyData.X(endPeakCounter);
                double divisions = (EndRange - StartRange) / dataRange1;
                pixelsPerPeak = pixelsAcrossTrace / divisions;
                pixelsPerPeakAfterSpacing = pixelsPerPeak / barSpacingFactor;
                unspacedBarWidth = pixelsPerPeakAfterSpacing;
                if (TotalTraces > 1)
                {
                    pixelsPerPeakAfterSpacing /= TotalTraces;
                }

            }
            else if (pixelsToPlot == 1)
            {
                // With one point, the slot comes from the gap to a neighbor, preferring the
                // previous point. The width is not divided between traces here, and the unspaced
                // width stays 0.
                double dataRange = 0;
                bool setRange = false;
                if (endPeakCounter > 0)
                {
                    dataRange = XyData.X(endPeakCounter) - XyData.X(endPeakCounter - 1);
                    setRange = true;
                }
                else if (endPeakCounter < xydataLength - 1)
                {
                    dataRange = XyData.X(endPeakCounter + 1) - XyData.X(endPeakCounter);
                    setRange = true;
                }

                if (setRange)
                {
                    double divisions = (EndRange - StartRange) / dataRange;
                    pixelsPerPeak = pixelsAcrossTrace / divisions;
                    pixelsPerPeakAfterSpacing = pixelsPerPeak / barSpacingFactor;
                }
            }

            // Clamps the width to at least one pixel and at most maxBarWidth.
            if (pixelsPerPeakAfterSpacing < dotsPerPeak)
            {
                pixelsPerPeakAfterSpacing = dotsPerPeak;
            }
            if (pixelsPerPeakAfterSpacing > maxBarWidth)
            {
                pixelsPerPeakAfterSpacing = maxBarWidth;
            }
            // The bar width is the width of the pen used to draw it.
            var barPen = new PlotPen(new PlotSolidColorBrush(barColor), pixelsPerPeakAfterSpacing);

            double dataToPixel = ScaleFactorDataToPixels(EndRange - StartRange, pixelsAcrossTrace);
            double intensityToPixel = ScaleFactorDataToPixels(intensityRange, pixelsInTraceY);

            int heightFootprint = RectangleRegion.Bottom;

            // When both percents are negative, the bars hang from the top edge.
            if (scalingInfo.MinPercent < 0 && scalingInfo.MaxPercent < 0)
            {
                heightFootprint = RectangleRegion.Top;
            }

            if (baseForTraceIsZero)
            {
                heightFootprint = (int)((-startIntensity) * intensityToPixel) + RectangleRegion.Bottom;
            }

            Collision.Create(RectangleRegion.Left, RectangleRegion.Right, RectangleRegion.Bottom);

            bool locallyAmplifiedTrace = Amplifier != null && Amplifier.Filled();

            bool aboveMarkerLine = true;
            RenderMarkers(graphics, startIntensity, endIntensity, dataToPixel, intensityToPixel, aboveMarkerLine);


            if (locallyAmplifiedTrace)
            {
                Amplifier.BeginPlot();
            }


            var plotter = new VerticalLinePlotter
            {
                Data = XyData,
                EndPeakIndex = xydataLength,
                LineDraw = new BufferedLineEx(graphics, Collision),
                UseAmplifier = locallyAmplifiedTrace,
                Amplifier = Amplifier,
                StartRange = StartRange,
                EndRange = EndRange,
                StartIntensity = startIntensity,
                DataToPixel = dataToPixel,
                IntensityToPixel = intensityToPixel,
                DrawFont = DrawFont,
                MinimumLabelIntensity = MinimumLabelIntensity,
                RectangleRegion = RectangleRegion,
                BarValueAboveBarBrush = BarValueAboveBarBrush,
                BarValueInBarBrush = BarValueInBarBrush
            };


            // The slot width and the unspaced width are passed to the plotter along with the trace
            // number and the trace count.
            plotter.PlotAllBars(endPeakCounter, heightFootprint,
                barPen, bigO, labelBarsWithCount,
                BarLabelLocation, LabelRectangleRegion, (float)pixelsPerPeak,
                 unspacedBarWidth , TraceNumber, TotalTraces);

            Collision?.CreateTraceHeightCache();

            bool afterLabels = false;
            PrepareAnnotations(dataToPixel, intensityToPixel, startIntensity, bigO);
            RenderAnnotations(graphics, afterLabels);

            aboveMarkerLine = false;
            RenderMarkers(graphics, startIntensity, endIntensity, dataToPixel, intensityToPixel, aboveMarkerLine);

            CreateCursorRegionsForPeakLabels();

            afterLabels = true;
            RenderAnnotations(graphics, afterLabels);
        }

        /// <summary>
        /// Draws one layer of trace markers, with behindPlot choosing whether they go behind or in
        /// front of the data. Drawing is clipped to the trace area and wrapped in section markers.
        /// The scalers map X from StartRange at the left edge and Y from startIntensity at the
        /// bottom edge.
        /// </summary>
        private void RenderMarkers(IPlotRender render, double startIntensity, double endIntensity, double dataToPixel, double intensityToPixel, bool behindPlot)
        {
            if (TraceMarker != null)
            {
                render.AddSectionMarker(RenderSection.MarkersStart);
                var scalerX = new DataScaler
                {
                    DataLow = StartRange,
                    DataHigh = EndRange,
                    LowDataPixel = RectangleRegion.Left,
                    ScaleFactor = dataToPixel,
                };
                var scalerY = new DataScaler
                {
                    DataLow = startIntensity,
                    DataHigh = endIntensity,
                    LowDataPixel = RectangleRegion.Bottom,
                    ScaleFactor = intensityToPixel,
                };

                BeginClipping(render);

                TraceMarker.Draw(render, behindPlot, scalerX, scalerY, Amplifier, RenderedMarkers, TraceNumber);

                // Pops the clip pushed by BeginClipping; the two calls must stay paired.
                render.PopClip();  //BeginClipping
                render.AddSectionMarker(RenderSection.MarkersEnd);
            }
        }

        private ApexLabelCandidate[] InitializeLabelTable(int peaksToPlot, int pixelsAcrossTrace, bool labelPeaks, StringBuilder labelFormat)
        {
            ApexLabelCandidate[] labelTable = null;
            if (labelPeaks)
            {
                // E.g. 4 points give 10 slots, and 3000 points over 800 pixels give 800.
                int labelCount = Math.Min(peaksToPlot, pixelsAcrossTrace);

                if (labelCount < 10)
                {
                    labelCount = 10;
                }

                // Also resets the caller's format to "F" plus DecimalPlaces, e.g. "F1".
                labelFormat.Length = 0;
                labelFormat.Append("F");
                labelFormat.AppendFormat("{0:d}", DecimalPlaces);
                labelTable = new ApexLabelCandidate[labelCount];
            }
            return labelTable;
        }

        private void DrawIonMarkersIfEnabled(IPlotRender graphics, double massToPixel)
        {
            // Ion markers are drawn only when an ion marker list exists.
            if (TraceIonMarker?.AllIonMarkerList != null)
            {
                graphics.AddSectionMarker(RenderSection.MarkersStart);
                DrawTraceIonMarkers(graphics, massToPixel);
                graphics.AddSectionMarker(RenderSection.MarkersEnd);
            }
        }

        /// <summary>
        /// Draws the trace as a polyline through the points spanning the window, including one
        /// point past each edge. Order: clipping, back markers, filled peaks, line plotting with
        /// label collection, front markers, unclipped annotations, flags, apex labels, then late
        /// annotations. A Collision created here for annotations is discarded at the end.
        /// </summary>
        protected void DrawConnected(IPlotRender graphics, PlotColor traceColor, bool labelPeaks)
        {
            // Reset first, so any early return leaves the flag false; the final value is set only
            // after a full draw.
            DrawDetails.HasOnlyNegativeGoingPeakLabels = false;
            double range = EndRange - StartRange;

            int pixelsAcrossTrace = RectangleRegion.Right - RectangleRegion.Left;
            int pixelsInTraceY = RectangleRegion.Top - RectangleRegion.Bottom;
            int xydataLength = XyData.Length;

            // Zero thickness uses the renderer's default width.
            PlotPen pen = Thickness == 0 ?
                new PlotPen(new PlotSolidColorBrush(traceColor), DrawnRectangle.GetPenWidth(graphics)) :
                new PlotPen(new PlotSolidColorBrush(traceColor), DrawnRectangle.GetPenWidth(graphics, Thickness));
            pen.DashStyle = TraceDashStyle;
            bool createdClashbox = false;

            ApexLabelCandidate[] labelTable = null;
            int label = 0;
            var textLabelMarkers = new TextLabel();
            var nonHighlightPeakColorTable = CreatePeakColorTable(BioPeaks, 10, pen);
            PlotPen nonHighlightingPen = pen;
            PlotSize bigO = EnhancedStringDisplay.MeasureStringExact(graphics, "O", DrawFont);
            var bigO_Pixels = new PlotSize((int)bigO.Width, (int)bigO.Height);

            // find first peak, note may be offscreen to the left.
            Tuple<int, int> dataRange = FindRangeOfDataPoints();
            int endPeakCounter = dataRange.Item1;
            // find first peak may return negative number if no peaks in data
            if (endPeakCounter < 0 || range <= 0)
            {
                return;
            }
            int endDataCounter = dataRange.Item2;
            // A missing or reversed end index means there is nothing to connect.
            if (endDataCounter < 0 || endDataCounter < endPeakCounter)
            {
                return;
            }
            double startXValue = XyData.X(endPeakCounter);
            // Stops when the chosen points lie entirely left or right of the window.
            if (XyData.X(endDataCounter) < StartRange || startXValue > EndRange)
            {
                return;
            }

            TraceBase.ScalingInfo scalingInfo = GetScalingMode();
            double startIntensity = scalingInfo.ScaleFrom;
            double endIntensity = scalingInfo.ScaleTo;

            // The trace is treated as negative-going when the whole scale is at or below zero, or
            // when the trace base is at or below zero and the data minimum is negative. E.g. a
            // scale of -500..0 qualifies; a scale of -100..900 qualifies only through the second
            // test.
            bool baseForTraceIsGtZero = startIntensity <= 0;
            bool baseForTraceIsPosNegZ = endIntensity <= 0;
            bool baseForTraceIsZero = ((baseForTraceIsGtZero && baseForTraceIsPosNegZ) || (TraceBaseValue() <= 0 && GetMinimum() < 0));

            // Includes both edge points. E.g. indices 39..121 give 83 points.
            int pointsToPlot = endDataCounter - endPeakCounter + 1;

            if (labelPeaks)
            {
                label = Math.Min(pointsToPlot, pixelsAcrossTrace);
                if (label < 10)
                {
                    label = 10;
                }
                labelTable = new ApexLabelCandidate[label];
            }

            // The same zero guards as ScaleFactorDataToPixels, written inline.
            double dataToPixel = range != 0 ? (pixelsAcrossTrace / range) : 0;
            double intensityRange = (endIntensity - startIntensity);
            double intensityToPixel = intensityRange != 0 ? (pixelsInTraceY / intensityRange) : 0;

            // Annotations and detected labels need a collision profile. One created here is
            // flagged so it is dropped at the end.
            if (AnnotationList.Count != 0 && Collision == null)
            {
                Collision = new Collision();
                createdClashbox = true;
            }

            if (DetectedAnnotationList.Count != 0 && Collision == null)
            {
                Collision = new Collision();
                createdClashbox = true;
            }

            if (Collision != null)
            {
                // The profile is rebuilt only when the trace area has moved.
                if (!Collision.SamePoistion(RectangleRegion.Left, RectangleRegion.Right, RectangleRegion.Bottom))
                {
                    Collision.Create(RectangleRegion.Left, RectangleRegion.Right, RectangleRegion.Bottom);
                }
                DrawIonMarkersIfEnabled(graphics, dataToPixel);
            }


            var scalerX = new DataScaler
            {
                DataLow = StartRange,
                DataHigh = EndRange,
                LowDataPixel = RectangleRegion.Left,
                ScaleFactor = dataToPixel,
            };
            var scalerY = new DataScaler
            {
                DataLow = startIntensity,
                DataHigh = endIntensity,
                LowDataPixel = RectangleRegion.Bottom,
                ScaleFactor = intensityToPixel,
            };
            // The clip rectangle is kept so it can be pushed again after symbols are drawn
            // unclipped.
            PlotRectangle clipRectangle = BeginClipping(graphics);
            if (TraceMarker != null)
            {
                graphics.AddSectionMarker(RenderSection.MarkersStart);

                TraceMarker.Draw(graphics, true, scalerX, scalerY, Amplifier, RenderedMarkers, TraceNumber);

                graphics.AddSectionMarker(RenderSection.MarkersEnd);
            }

            bool locallyAmplifiedTrace = Amplifier != null && Amplifier.Filled();

            if (locallyAmplifiedTrace)
            {
                Amplifier.BeginPlot();
            }

            // The line buffer works with the collision profile and is told whether the trace is
            // negative-going.
            var lineDrawable = new BufferedLine(Collision)
            {
                TraceIsNegative = baseForTraceIsZero
            };

            // Draw Filled Peaks representing the peaks from ConnectedLineMarker
            if (TraceMarker != null)
            {
                graphics.AddSectionMarker(RenderSection.MarkersStart);


                FillAllPeaks(startIntensity, endIntensity, graphics);


                graphics.AddSectionMarker(RenderSection.MarkersEnd);
            }


            IConnectedPlotAutoLabelSupport labelSupport = GetLabelSupport(
                bigO, labelPeaks,labelTable, textLabelMarkers);

            // Upper bound is one past the last point, capped at the data length.
            int highEndPeakCounter = Math.Min(endPeakCounter + pointsToPlot, xydataLength);
            // When the data reports extra offscreen points, plotting may start earlier to include
            // them.
            endPeakCounter = SupportExtraPoints(highEndPeakCounter, endPeakCounter);

            var labeler = new ConnectedLineLabeler(labelPeaks || LabelMarkers, labelSupport,
                MinimumLabelIntensity, label, XyData);
            labeler.AllDataNegative = baseForTraceIsZero;
            // The peak color table is used only when it is initialized; otherwise null is passed.
            IPeakColorSelector nonHighlightingPeakColorTable = (nonHighlightPeakColorTable != null && nonHighlightPeakColorTable.IsInitialized)
                ? nonHighlightPeakColorTable
                : null;
            var plotter = new ConnectedLinePlotter(XyData, graphics, lineDrawable, locallyAmplifiedTrace, Amplifier, startIntensity, dataToPixel, intensityToPixel,
                nonHighlightingPeakColorTable, labeler)
            {
                RectangleRegion = RectangleRegion,
                XRange = new DoubleRange(StartRange, EndRange),
                ShowSymbols = ConnectedLineDrawSymbols,
                SymbolDiameter = ConnectedLineSymbolDiameter
            };


            // When symbols are shown, the trace clip is popped for plotting and pushed back
            // afterwards.
            if (ConnectedLineDrawSymbols)
            {
                graphics.PopClip();
            }
            plotter.PlotConnectedLines(xydataLength, endPeakCounter, ref nonHighlightingPen, highEndPeakCounter,
                SmoothConnectedLines);
            if (ConnectedLineDrawSymbols)
            {
                graphics.PushClip(clipRectangle);
            }

            if (Collision != null)
            {
                Collision.CreateTraceHeightCache();
            }

            if (TraceMarker != null)
            {
                graphics.AddSectionMarker(RenderSection.MarkersStart);
                TraceMarker.Draw(graphics, false, scalerX, scalerY, Amplifier, RenderedMarkers, TraceNumber);
                graphics.AddSectionMarker(RenderSection.MarkersEnd);
            }

            // Ends the clip from BeginClipping, so annotations, flags and labels are drawn
            // unclipped.
            graphics.PopClip(); // begin clipping
            bool afterLabels;
            PrepareAnnotations(dataToPixel, intensityToPixel, startIntensity, bigO);
            afterLabels = false;
            RenderAnnotations(graphics, afterLabels);

            if (LabelMarkers)
            { // flags.
                graphics.AddSectionMarker(RenderSection.MarkersStart);
                DrawFlags(graphics, textLabelMarkers);
                graphics.AddSectionMarker(RenderSection.MarkersEnd);
            }

            if (labelPeaks && !InhibitApexLabels)
            {
                graphics.AddSectionMarker(RenderSection.MarkersStart);
                // The label count continues from what the labeler collected and is written back
                // after generation.
                int traceLabelCounter = labeler.LabelsPlotted;
                GeneratePeakLabels(graphics, dataToPixel, ref labelTable, ref traceLabelCounter, ref bigO, ref bigO_Pixels);
                labeler.LabelsPlotted = traceLabelCounter;
            }
            afterLabels = true;
            RenderAnnotations(graphics, afterLabels);

            // Drops the Collision that was created only for this call.
            if (createdClashbox)
            {
                Collision = null;
            }

            // Set at the end so it describes the trace that was just drawn.
            DrawDetails.HasOnlyNegativeGoingPeakLabels = baseForTraceIsZero;
        }

        /// <summary>
        /// Pushes a clip that starts one pixel in from the left edge, is one pixel taller than the
        /// trace area, and carries its DPI. It returns the rectangle; callers must pop the clip.
        /// </summary>
        private PlotRectangle BeginClipping(IPlotRender graphics)
        {
            var outerBox = new PlotRectangle(
                RectangleRegion.Left + 1,
                RectangleRegion.Top,
                RectangleRegion.Right - RectangleRegion.Left,
                RectangleRegion.Bottom - RectangleRegion.Top + 1)
            {
                CustomDpi = RectangleRegion.CustomDpi
            };
            graphics.PushClip(outerBox);
            return outerBox;
        }

        public bool ConnectedLineDrawSymbols { get; set; }

        public int ConnectedLineSymbolDiameter { get; set; }

        /// <summary>
        /// X of the first stored point, or 0 when there is no data.
        /// </summary>
        public override double TraceMinimumXdata()
        {
            if ((XyData == null) || (XyData.Length <= 0))
            {
                return 0.0;
            }
            return XyData.X(0);
        }
        /// <summary>
        /// X of the last stored point, or 0 when there is no data.
        /// </summary>
        public override double TraceMaximumXdata()
        {
            if ((XyData == null) || (XyData.Length <= 0))
            {
                return 0.0;
            }
            return XyData.X(XyData.Length - 1);
        }

        /// <summary>
        /// If the data reports N extra offscreen points and the upper index allows it, the start
        /// becomes the upper index minus N minus 1, floored at 0. E.g. an upper index of 120 and 30
        /// extra points give 89. The data's count is then reset to 0, so the shift applies once;
        /// otherwise first is returned unchanged.
        /// </summary>
        private int SupportExtraPoints(int endPeakCounter, int first)
        {
            int additionalOffscreenPoints = XyData.CountAdditionalPoints;
            if ((additionalOffscreenPoints > 0) && (endPeakCounter - additionalOffscreenPoints >= 0))
            {
                first = Math.Max(endPeakCounter - additionalOffscreenPoints - 1, 0);
                XyData.CountAdditionalPoints = 0;
            }
            return first;
        }

        /// <summary>
        /// Draws all of the trace ion markers, when a graphics object is supplied.
        /// </summary>
        /// <param name="graphics">The graphics object for drawing.  Can be null.</param>
        /// <param name="massToPixel">Amount of pixels to scale each mass by</param>
        protected void DrawTraceIonMarkers(IPlotRender graphics, double massToPixel)
        {
            // Passes the font, clash box and collision to the ion marker before it draws over the
            // window; nothing happens without a graphics object.
            if (graphics != null)
            {
                graphics.AddSectionMarker(RenderSection.MarkersStart);
                TraceIonMarker.DrawFont = DrawFont;
                TraceIonMarker.ClashBox = ClashBox;
                TraceIonMarker.Collision = Collision;
                TraceIonMarker.DrawIonMarker(graphics, StartRange, EndRange, RectangleRegion, massToPixel);
                graphics.AddSectionMarker(RenderSection.MarkersEnd);
            }
        }
        /// <summary>
        /// Supplies the pen chooser for a data set; see PeakColors.
        /// </summary>
        public delegate IPeakPen PeakColorSupplier(IXYData data);

        #endregion
    }

}
