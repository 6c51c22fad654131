using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using BrimerelFisher.CommonCore.PeakDetect;
using BrimerelFisher.CommonCore.PlotCore;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// This defines types for XYGraphBase class.
    /// </summary>
    public abstract class XYGraphBase : GraphPlotBase
    {
        private bool _labelX;
        private List<ScaleFixMode> _scaleFixedList;
        private List<double> _scaleValueList;
        private List<double> _scaleMinimumValueList;
        private List<NormalMode> _normalModeList;
        /// <summary>
        /// XY graph visual styles.
        /// </summary>
        public enum Style
        {
            /// <summary>
            /// Line graph (default).
            /// </summary>
            PointToPoint,

            /// <summary>
            /// Sticks (vertical lines extending from the base).
            /// </summary>
            Stick,

            /// <summary>
            /// Bars extending from the base.
            /// </summary>
            Bar
        }

        /// <summary>
        /// Gets or sets the visual style of the XY graph.
        /// </summary>
        public Style XYPlotStyle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether two or more traces should not be tiled. Note that 
        /// this property is only valid when multiple traces were added using the <b>AddTrace</b> method.
        /// </summary>
        public bool Overlay { get; set; }

        /// <summary>
        /// Gets or sets the angle in degrees used to create the 3-D visualization of the plot. 0 (zero) is the default value.
        /// </summary>
        public double Elevation { get; set; }

        /// <summary>
        /// Gets or sets the angle in degrees used to create the 3-D visualization of the plot. 0 (zero) is the default value.
        /// </summary>
        public double Skew { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether A backdrop should be applied to the traces prior to
        /// overlaying them.
        /// </summary>
        public bool Backdrop { get; set; }

        /// <summary>
        /// Gets or sets the color used to paint the backdrop.
        /// </summary>
        public PlotColor BackColor { get; set; }

        /// <summary>
        /// Gets or sets the color used to paint the traces
        /// </summary>
        public PlotColor TraceColor { get; set; }

        /// <summary>
        /// Gets or sets the number of tints generated for the the color used to paint the highlighted trace.
        /// @since 1.3
        /// </summary>
        public int SelectedTraceHighlightShade { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether labels should be shown on the X-axis for tile graphs.
        /// </summary>
        public bool LabelX
        {
            get { return _labelX; }
            set { _labelX = value; }
        }

        /// <summary>
        /// Gets or sets the location of the value above or at the top of the bar.
        /// </summary>
        public LabelLocation BarLabelLocation { get; set; }

        /// <summary>
        /// Gets or sets the number of decimals stored to be shown for the X-axis.
        /// </summary>
        public int LabelDecimals { get; set; }

        /// <summary>
        /// Gets or sets the time format for retention time. For use when the X axis values represent retention time.
        /// </summary>
        /// <remarks>If the X axis range is small (less than 1 sec), the format specified will not be used.</remarks>
        public TimeFormat RetentionTimeFormat { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the labels should be rotated vertically to fit in areas that
        /// are too narrow for the normal horizontal labels.
        /// <para>If the Xtolerance is set to zero, all labels will be rotated.</para>
        /// </summary>
        public bool Rotate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether labels should be boxed.
        /// </summary>
        public bool Boxed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether labels should be offset.
        /// </summary>
        public bool LabelOffset { get; set; }

        /// <summary>
        /// Gets or sets amount to offset the label.
        /// </summary>
        public double LabelOffsetAmount
        {
            get { return (GraphLabelOffsetAmount); }
            set { GraphLabelOffsetAmount = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether marked peaks should be labeled.
        /// </summary>
        public bool LabelMarkers { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the base peak should be labeled.
        /// </summary>
        public bool LabelBasePeak { get; set; }

        /// <summary>
        /// Gets or sets the threshold below which all peaks are ignored.
        /// </summary>
        public double LabelThreshold { get; set; }

        /// <summary>
        /// Gets or sets the trace colors.
        /// </summary>
        public List<PlotColor> TraceColors { get; set; }

        /// <summary>
        /// Gets the color to paint the trace with.
        /// </summary>
        /// <param name="index">Based on the order in which the traces were added to the graph,
        /// a number between zero and one less the number of traces added.</param>
        /// <returns>System.Drawing.Color value.</returns>
        public PlotColor GetTraceColor(int index)
        {
            // first wrap the index into a valid range.
            if (TraceColors.Count > 0)
            {
                // Indexes wrap around the palette. Example: with the eight default colours, trace
                // 9 gets colour 1, DarkRed.
                index = index % TraceColors.Count;
            }

            // This test fails only for an empty list; the fallback then applies.
            if (index < TraceColors.Count)
            {
                return (TraceColors[index]);
            }

            // should not get here.
            return (PlotColor.Black);
        }

        /// <summary>
        /// Gets or sets a list of trace thicknesses to be used when painting multiple trances.
        /// </summary>
        public List<float> TraceThickness { get; set; }

        /// <summary>
        /// Gets the trace thickness for the specified trace id.
        /// </summary>
        internal float GetTraceThickness(int index)
        {
            // first wrap the index into a valid range.
            if (TraceThickness.Count > 0)
            {
                // Indexes wrap as for colours; the single default entry of 0 serves every trace.
                index = index%TraceThickness.Count;
            }

            if (index < TraceThickness.Count)
            {
                return (TraceThickness[index]);
            }

            // should not get here.
            return (0);
        }

        /// <summary>
        /// Gets or sets a list of trace dashstyles to be used when painting multiple trances.
        /// </summary>
        public List<PlotDashStyle> TraceDashStyle { get; set; }

        /// <summary>
        /// Gets the trace dashstyle for the specified trace id.
        /// </summary>
        internal PlotDashStyle GetTraceDashStyle(int index)
        {
            // first wrap the index into a valid range.
            if (TraceDashStyle.Count > 0)
            {
                // Indexes wrap as for colours; the single default of Solid serves every trace.
                index = index % TraceDashStyle.Count;
            }

            if (index < TraceDashStyle.Count)
            {
                return (TraceDashStyle[index]);
            }

            // should not get here.
            return (PlotDashStyle.Solid);
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show symbols for the connected line graph.
        /// </summary>
        public bool ConnectedLineDrawSymbols { get; set; }

        /// <summary>
        /// Gets or sets the size of the connected line symbols.
        /// </summary>
        public int ConnectedLineSymbolDiameter { get; set; }

        /// <summary>
        /// Gets or sets the list of traces.
        /// </summary>
        public List<TraceBase> TraceList
        {
            get { return (_traceList); }
            set { _traceList = value; }
        }

        /// <summary>
        /// Gets or sets the trace name located at Right side of graph area.
        /// </summary>
        public bool TitleAtRight { get; set; }


        /// <summary>
        /// Gets or sets the space, in pixels, above the top of the graphed area. This space may be filled in
        /// with the trace name or scaling values, or trace comments. Typically, set the <b>TopGap</b> to 1
        /// when using the title.
        /// </summary>
        public double TopGap { get; set; }

        /// <summary>
        /// Gets or sets the amount of space, in pixels, for each trace on the right side of the graph. This space can
        /// be used for displaying the trace name or scale values. Refer to <b>TitleAtRight</b>.
        /// </summary>
        public double SpaceAtRight{get;set;}

        /// <summary>
        /// Gets or sets the amount of space, in pixels, at far left of the graph. If the graph is tiled,
        /// then this value reflects the space for each individual graph.
        /// </summary>
        public double SpaceAtLeft { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the trace scaling should display on the right side of the trace. Note that
        /// this value is will override the display of the trace name on the right side of the graph.
        /// </summary>
        public bool ShowScalingRight { get; set; }

        /// <summary>
        /// Gets or sets A list of double Values to use for the scaling max value.
        /// </summary>
        internal List<double> ScaleValueList
        {
            get { return _scaleValueList; }
            set { _scaleValueList = value; }
        }

        /// <summary>
        /// Gets or sets a list of double Values to use for the scaling min value.
        /// </summary>
        internal List<double> ScaleMinimumValueList
        {
            get { return (_scaleMinimumValueList); }
            set { _scaleMinimumValueList = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether traces have a fixed Y scale. If <b>true</b>, traces have a fixed
         /// scale as per the <b>TraceScaleValue</b> property. Otherwise, traces will have a normalized scale.
        /// </summary>
        public bool FixScale
        {
            // Only the first trace's mode is reported, so a mix of fixed and unfixed traces shows
            // the first trace's state.
            get { return (_scaleFixedList != null && (_scaleFixedList.Count > 0) && (_scaleFixedList[0] != ScaleFixMode.NotFixed)); }
            set {
                if (_scaleFixedList == null){
                    _scaleFixedList = new List<ScaleFixMode>(1);
                }
                else {
                    _scaleFixedList.Clear();
                }
                // One entry is set per current trace, or a single entry when no traces exist.
                // Traces added later have no entry, so ScaleIsFixed reports false for them.
                var mode = value ? ScaleFixMode.FixAbsolute : ScaleFixMode.NotFixed;
                if (_traceList != null && _traceList.Count >= 1) {
                    for (var counter = 0; counter < _traceList.Count; counter++) {
                        _scaleFixedList.Add(mode);
                    }
                }
                else
                {
                    _scaleFixedList.Add(mode);
                }
            }
        }

        /// <summary>
        /// Gets or sets a double Value to use for the scaling max value. This property should not be used as there
        /// can be multiple traces with varying properties. Instead, use the <see cref="SetTraceScaleValues"/> method.
        /// </summary>
        [Browsable(false)]
        public double TraceScaleValue
        {
            set {
                if (_scaleValueList == null){
                    _scaleValueList = new List<double>();
                }
                else {
                    _scaleValueList.Clear();
                }
                // The value is copied to every trace, so any per-trace maximums set earlier are
                // replaced.
                if (_traceList != null && (_traceList.Count >= 1)) {
                    for (var counter = 0; counter < _traceList.Count; counter++){
                        _scaleValueList.Add(value);
                    }
                }
                else
                {
                    _scaleValueList.Add(value);
                }
            }
            get {
                // Only the first trace's value is returned; with no list, 0 is returned.
                if (_scaleValueList != null && (_scaleValueList.Count > 0)) {
                    return (_scaleValueList[0]);
                }
                return (0);
            }
        }

        /// <summary>
        /// Gets or sets a double Value to use for the scaling minimum value. This property should not be used as there
        /// can be multiple traces with varying properties. Instead, use the <see cref="SetTraceScaleMinimumValues"/> method.
        /// </summary>
        [Browsable(false)]
        public double TraceScaleMinimumValue
        {
            set {
                if (_scaleMinimumValueList == null) {
                    _scaleMinimumValueList = new List<double>();
                }
                else{
                    _scaleMinimumValueList.Clear();
                }
                // The value is copied to every trace, so any per-trace minimums set earlier are
                // replaced.
                if (_traceList != null && (_traceList.Count >= 1)) {
                    for (var counter = 0; counter < _traceList.Count; counter++) {
                        _scaleMinimumValueList.Add(value);
                    }
                }
                else
                {
                    _scaleMinimumValueList.Add(value);
                }
            }
            get {
                if (_scaleMinimumValueList != null && ((_scaleMinimumValueList.Count) > 0)) {
                    return (_scaleMinimumValueList[0]);
                }
                return (0);
            }
        }

        /// <summary>
        /// Sets the trace scale values for each trace in the list. Note that this method must be called after
        /// all the traces have been added to the graph. <b>ScaleValues</b> is an array of double values to use for the
        /// trace max value. Keep in mind that scaling happens after normalization based in part on the trace values.
        /// </summary>
        public void SetTraceScaleValues(double[] scaleValues)
        {
            // The array must match the trace count exactly; null or any mismatch throws, so traces
            // must all be added first.
            if (scaleValues != null && scaleValues.Length == TraceList.Count)
            {
                _scaleValueList = new List<double>();
                for (var counter = 0; counter < _traceList.Count; counter++)
                {
                    _scaleValueList.Add(scaleValues[counter]);
                }
                return;
            }

            throw new ArgumentException(Properties.Resources.XYGraphBase_SetTraceScaleMinimumValues_scaleValues_must_be_same_length_as_added_traces, nameof(scaleValues));
        }

        /// <summary>
        /// Sets the trace scale minimum values for each trace in the list. Note that this method must be called after
        /// all the traces have been added to the graph. <b>ScaleValues</b> is an array of double values to use for the
        /// trace min value. Keep in mind that scaling happens after normalization based in part on the trace values.
        /// </summary>
        public void SetTraceScaleMinimumValues(double[] scaleValues)
        {
            // The same exact-length rule applies as for the maximums; the message resource is
            // shared.
            if (scaleValues != null && scaleValues.Length == TraceList.Count)
            {
                _scaleMinimumValueList = new List<double>();
                for (var counter = 0; counter < _traceList.Count; counter++)
                {
                    _scaleMinimumValueList.Add(scaleValues[counter]);
                }
                return;
            }

            throw new ArgumentException(Properties.Resources.XYGraphBase_SetTraceScaleMinimumValues_scaleValues_must_be_same_length_as_added_traces, nameof(scaleValues));
        }

        /// <summary>
        /// Sets the normal modes of the associated traces.
        /// <para>If <b>ScaleValueList</b> or <b>ScaleMinimumValueList</b> are undefined (self created lists are null) 
        /// when this method is called, <b>Apply</b> or <b>ApplyWithRange</b> must be called. The values from the <b>normaModes</b>
        /// array will not be checked if there were any lists defined prior to calling this method.</para>
        /// </summary>
        public void SetTraceNormalModes(NormalMode[] normalModes)
        {
            // The array length must equal the trace count, or an ArgumentException is thrown.
            if (normalModes != null && normalModes.Length == TraceList.Count)
            {
                NormalModeList = new List<NormalMode>();
                for (var counter = 0; counter < _traceList.Count; counter++)
                {
                    NormalModeList.Add(normalModes[counter]);
                }
                return;
            }

            throw new ArgumentException(Properties.Resources.XYGraphBase_SetTraceNormalModes_normalModes_must_be_same_length_as_added_traces, nameof(normalModes));
        }
        
        // trace info
        private List<TraceBase> _traceList = new List<TraceBase>(10);

        /// <summary>
        /// Initializes a new instance of the XYGraphBase class.
        /// </summary>
        protected XYGraphBase()
        {
            _labelX = true;
            LabelDecimals = 2;
            LabelOffset = true;
            GraphLabelOffsetAmount = 3.5;

            ApexLabelColor = PlotColor.Black;
            ApexLabelLineColor = PlotColor.DarkOliveGreen;
            ApexLabelLineThickness = 0;

            XYPlotStyle = Style.PointToPoint;
            Elevation = 30;
            TopGap = 1;

            // The tile size is set before the label gaps, which depend on TopGap having been
            // assigned just above.
            SetTileSize(65, 25);
            SetLabelGaps(2, TopGap + 1);

            var defaultTraceColors = new PlotColor[] {PlotColor.Black, 
                PlotColor.DarkRed, 
                PlotColor.DarkGreen, 
                PlotColor.DarkBlue, 
                PlotColor.DarkGoldenRod, 
                PlotColor.DarkMagenta, 
                PlotColor.DarkCyan, 
                PlotColor.DarkGray };
            SetColors(PlotColor.White, defaultTraceColors);

            // Single-entry style lists mean every trace uses thickness 0 and a solid line until
            // more entries are set.
            TraceThickness = new List<float>() {0};

            TraceDashStyle = new List<PlotDashStyle>() { PlotDashStyle.Solid };

            PercentYScale = true;
            SpaceAtRight = 4.5;

        }

        /// <summary>
        /// Gets or sets the color of the apex annotation label if used in the trace.
        /// </summary>
        public PlotColor ApexLabelColor { get; set; }

        /// <summary>
        /// Gets or sets the color of the line between the apex trace and apex annotation label 
        /// </summary>
        public PlotColor ApexLabelLineColor { get; set; }

        /// <summary>
        /// Gets or sets the thickness of the line between the apex trace and apex annotation label
        /// </summary> 
        public float ApexLabelLineThickness { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether to smooth joining line between the apex trace and apex annotation label 
        /// </summary>
        public bool ApexLabelSmoothJoiningLine { get; set; }

        /// <summary>
        /// Gets or sets drawing of the apex annotation trace mode to overlay the other traces with blended colors, otherwise
        /// paint with the ApexLabelColor.
        /// </summary>
        public bool ApexLabelBlendLines { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to smooth trace lines.
        /// </summary>
        public bool SmoothConnectedLines { get; set; }
 
        /// <summary>
        /// Gets or sets whether or not to include the marked peak locations in the data scaling
        /// </summary>
        public bool IncludeMarkersInScaling { get; set; }

        internal List<NormalMode> NormalModeList
        {
            get { return _normalModeList; }
            set { _normalModeList = value; }
        }


        /// <summary>
        /// Initializes a new instance of the GraphBase class using the information
        /// from the passed in GraphBase.
        /// </summary>
        /// <param name="plotToCopy">Plot to copy.</param>
        protected XYGraphBase(XYGraphBase plotToCopy)
            :
            base(plotToCopy)
        {
            if (plotToCopy != null)
            {
                CopyFrom(plotToCopy);
            }
        }

        /// copy from function
        protected void CopyFrom(XYGraphBase plotToCopy)
        {
            base.CopyFrom(plotToCopy);

            Overlay = plotToCopy.Overlay;
            Elevation = plotToCopy.Elevation;
            Skew = plotToCopy.Skew;
            Backdrop = plotToCopy.Backdrop;
            BackColor = plotToCopy.BackColor;
            TraceColor = plotToCopy.TraceColor;
            _labelX = plotToCopy._labelX;
            LabelDecimals = plotToCopy.LabelDecimals;
            RetentionTimeFormat = plotToCopy.RetentionTimeFormat;
            Rotate = plotToCopy.Rotate;
            Boxed = plotToCopy.Boxed;
            LabelOffset = plotToCopy.LabelOffset;
            GraphLabelOffsetAmount = plotToCopy.GraphLabelOffsetAmount;
            LabelBasePeak = plotToCopy.LabelBasePeak;
            LabelMarkers = plotToCopy.LabelMarkers;
            LabelThreshold = plotToCopy.LabelThreshold;
            XYPlotStyle = plotToCopy.XYPlotStyle;
            // The style lists are copied so that later Set* calls on one graph do not change the
            // other.
            TraceColors = new List<PlotColor>(plotToCopy.TraceColors);
            TraceThickness = new List<float>(plotToCopy.TraceThickness);
            TraceDashStyle = new List<PlotDashStyle>(plotToCopy.TraceDashStyle);

            ShowScalingRight = plotToCopy.ShowScalingRight;
            TopGap = plotToCopy.TopGap;
            if (plotToCopy.ScaleValueList != null)
            {
                _scaleValueList = new List<double>(plotToCopy.ScaleValueList);
            }
            else
            {
                _scaleValueList = null;
            }
            if (plotToCopy.ScaleMinimumValueList != null)
            {
                _scaleMinimumValueList = new List<double>(plotToCopy.ScaleMinimumValueList);
            }
            else
            {
                _scaleMinimumValueList = null;
            }
            if (plotToCopy.NormalModeList != null)
            {
                NormalModeList = new List<NormalMode>(plotToCopy.NormalModeList);
            }
            else
            {
                NormalModeList = null;
            }

            SpaceAtRight = plotToCopy.SpaceAtRight;
            // The trace list is shared with the source rather than copied, so changes to one
            // graph's traces show in the other.
            _traceList = plotToCopy.TraceList;

            // render info 
            PlotBackgroundColor = plotToCopy.PlotBackgroundColor;
            PlotBackgroundGradientFill = plotToCopy.PlotBackgroundGradientFill;
            PlotBackgroundGradientColor = plotToCopy.PlotBackgroundGradientColor;
            PlotBackgroundGradientMode = plotToCopy.PlotBackgroundGradientMode;

            ApexLabelColor = plotToCopy.ApexLabelColor;
            ApexLabelLineColor = plotToCopy.ApexLabelLineColor;
            ApexLabelLineThickness = plotToCopy.ApexLabelLineThickness;
            ApexLabelSmoothJoiningLine = plotToCopy.ApexLabelSmoothJoiningLine;

            ConnectedLineDrawSymbols = plotToCopy.ConnectedLineDrawSymbols;
            ConnectedLineSymbolDiameter = plotToCopy.ConnectedLineSymbolDiameter;
            BarLabelLocation = plotToCopy.BarLabelLocation;
        }
 
        /// <summary>
        /// Sets the indexed color for the identified trace.
        /// </summary>
        /// <param name="traceId">Trace number</param>
        /// <param name="color">Color for trace</param>
        public void SetTraceColor(int traceId, PlotColor color)
        {
            if (traceId >= TraceColors.Count)
            {
                // The colour list is grown by repeating its existing entries, so indexes below
                // traceId pick up cycled colours rather than defaults.
                IncreaseTraceListCapacity(traceId + 1);
            }
            TraceColors[traceId] = color;
        }

        /// <summary>
        /// Sets the trace thickness for the specified trace id.
        /// </summary>
        /// <param name="traceId">Trace number</param>
        /// <param name="thickness">Thickness for Trace</param>
        public void SetTraceThickness(int traceId, int thickness)
        {
            if (traceId >= TraceThickness.Count)
            {
                // Setting the capacity first only pre-allocates; the entries themselves are added
                // by the Increase call.
                TraceThickness.Capacity = traceId + 1;
                IncreaseTraceThicknessCapacity(traceId + 1);
            }
            TraceThickness[traceId] = thickness;
        }

        /// <summary>
        /// Sets the trace dashstyle for the specified trace id.
        /// </summary>
        /// <param name="traceId">Trace number</param>
        /// <param name="style">Dash style for Trace</param>
        public void SetTraceDashStyle(int traceId, PlotDashStyle style)
        {
            if (traceId >= TraceDashStyle.Count)
            {
                TraceDashStyle.Capacity = traceId + 1;
                IncreaseTraceDashStyleCapacity(traceId + 1);
            }
            TraceDashStyle[traceId] = style;
        }

        /// <summary>
        /// Sets the visual style of the XY graph.
        /// </summary>
        /// <param name="style">Style of graph.</param>
        /// <param name="overlay">Indicates whether the traces should be overlayed.</param>
        /// <param name="elevation">Elevation of the 3D orientation.</param>
        /// <param name="skew">Skew of the 3D orientation.</param>
        /// <param name="backdrop">Indicates whether there is a backdrop </param>
        public void SetStyles(Style style, bool overlay, double elevation, double skew,
            bool backdrop)
        {
            XYPlotStyle = style;
            Overlay = overlay;
            Elevation = elevation;
            Skew = skew;
            Backdrop = backdrop;
        }

        /// <summary>
        /// Sets the label settings.
        /// </summary>
        /// <param name="labelX">Indicates whether to label the X axis.</param>
        /// <param name="labelDecimals">Number of decimals on x axis.</param>
        /// <param name="rotate">Indicates whether to rotate the labels.</param>
        /// <param name="boxed">Indicates whether to draw the labels in a box.</param>
        /// <param name="labelCanBeOffset">Indicates whether the labels may be offset
        /// from the peaks if there is sufficient space.</param>
        /// <param name="maximumLabelOffset">Maximum amount to offset the label.</param>
        /// <param name="labelMarkers">Indicates whether to display the markers.</param>
        /// <param name="labelThreshold">Threshold below which the peaks are ignored.</param>
        public void SetLabelSettings(bool labelX, int labelDecimals,
            bool rotate, bool boxed, bool labelCanBeOffset,
            double maximumLabelOffset, bool labelMarkers, double labelThreshold)
        {
            _labelX = labelX;
            LabelDecimals = labelDecimals;
            Rotate = rotate;
            Boxed = boxed;
            LabelOffset = labelCanBeOffset;
            GraphLabelOffsetAmount = maximumLabelOffset;
            LabelMarkers = labelMarkers;
            LabelThreshold = labelThreshold;
        }

        /// <summary>
        /// Sets the normalization factors.
        /// </summary>
        /// <param name="inBaseMode">Base Mode: base peak, or first peak</param>
        /// <param name="minimumPercent">Minimum value for a peak to be displayed.</param>
        /// <param name="maximumPercent">Maximum Value if constant scaling used.</param>
        /// <param name="useAutoZero">Indicates whether to use autozero.</param>
        public void SetNormalization(BaseMode inBaseMode, double minimumPercent, double maximumPercent, bool useAutoZero)
        {
            BaseMode = inBaseMode;
            NormalMode normalMode = (useAutoZero) ? NormalMode.AutoZero : NormalMode.PercentBase;
            SetNormalization(normalMode, minimumPercent, maximumPercent);
        }

        /// <summary>
        /// Sets the drawing color for the background and trace lines.
        /// </summary>
        /// <param name="backdropColor">Color for the background.</param>
        /// <param name="trace">Color for the trace lines.</param>
        public void SetColors(PlotColor backdropColor, PlotColor trace) 
        {
            BackColor = backdropColor;
            TraceColor = trace;
        }

        /// <summary>
        /// Sets the drawing colors for the graph.
        /// </summary>
        /// <param name="inbackColor">Color for background.</param>
        /// <param name="traceColorTable">List of colors to use for the traces.</param>
        private void SetColors(
            PlotColor inbackColor, IEnumerable<PlotColor> traceColorTable)
        {
            BackColor = inbackColor;
            TraceColors = new List<PlotColor>();
            foreach (var color in traceColorTable)
            {
                TraceColors.Add(color);
            }
        }

        /// <summary>
        /// Clears all traces from the list.
        /// </summary>
        public void ClearTraceList()
        {
            _traceList.Clear(); 
            _scaleValueList = null;
            NormalModeList = null;
            _scaleMinimumValueList = null;

            // Min starts huge and max starts negative so that the first trace's X range replaces
            // both through Math.Min and Math.Max.
            XAxisDataMin = 1e+50;
            XAxisDataMax = -1e+50;
        }

        /// <summary>
        /// Sets the traces fix scale.
        /// </summary>
        public void SetTracesFixScale()
        {
            if (_scaleFixedList != null)
            {
                var scaleCounter = 0;

                foreach (var trace in TraceList)
                {
                    if (ScaleIsFixed(scaleCounter))
                    {
                        FixScaleForTrace(scaleCounter, trace);
                    }
                    scaleCounter += 1;
                }
            }
        }

        /// <summary>
        /// Fixes the scale for trace.
        /// </summary>
        /// <param name="scaleCounter">The scale counter.</param>
        /// <param name="traceBase">The trace base.</param>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        private void FixScaleForTrace(int scaleCounter, TraceBase traceBase) {
            switch (_scaleFixedList[scaleCounter]) {
                case ScaleFixMode.FixAbsolute: {
                        // YAxisMaximum is the fallback when no per-trace maximum was stored.
                        var scaleMax = YAxisMaximum;
                        if (_scaleValueList != null) {
                            if (scaleCounter < _scaleValueList.Count) {
                                scaleMax = _scaleValueList[scaleCounter];
                            }
                        }
                        traceBase.LockBase(scaleMax);
                        if (_scaleMinimumValueList != null) {
                            if (scaleCounter < _scaleMinimumValueList.Count) {
                                double scaleMin = _scaleMinimumValueList[scaleCounter];
                                traceBase.LockMin(scaleMin);
                            }
                        }
                        break;
                    }
                case ScaleFixMode.FixPecent: {
                        // Percent fixing needs both limits for this trace; if either is missing,
                        // the trace keeps its current scaling.
                        if ((_scaleValueList != null && scaleCounter < _scaleValueList.Count) &&
                            (_scaleMinimumValueList != null && scaleCounter < _scaleMinimumValueList.Count)) {
                            traceBase.SetScalingMode(
                                NormalMode.PercentBase,
                                _scaleMinimumValueList[scaleCounter],
                                _scaleValueList[scaleCounter]);
                        }
                        break;
                    }
                case ScaleFixMode.NotFixed:
                    break;
                default:
                    // This is reached only if a new ScaleFixMode member is added without a case
                    // here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns a value indicating whether a trace has a fixed Y scale.
        /// If true, the trace has a fixed scale as per the <b>TraceScaleValue</b> property.
        /// Otherwise, the trace has a normalized scale.
        /// </summary>
        /// <param name="trace">Trace index.</param>
        public bool ScaleIsFixed(int trace)
        {
            // A local copy is used so that a setter replacing the field during the check cannot
            // switch lists mid-test.
            var fixedList = _scaleFixedList; // save this in case something tries to clear the list while enumerating
            return (fixedList != null && (trace >= 0) && (trace < fixedList.Count) && (fixedList[trace] != ScaleFixMode.NotFixed));
        }

        /// <summary>
        /// Sets a value indicating whether the trace has a fixed Y scale. If true, the trace 
        /// has a Fixed scale as per the range. Otherwise, the trace has a normalized scale.
        /// </summary>
        public void SetScaleFixed(int trace, bool scaleIsFixed, DoubleRange range)
        {
            var mode = scaleIsFixed ? ScaleFixMode.FixAbsolute : ScaleFixMode.NotFixed ;
            SetScaleFixed(trace, mode, range);
        }

        /// <summary>
        /// Sets a scale fix mode for the trace.
        /// </summary>
        /// <param name="trace">Trace ID</param>
        /// <param name="mode"><see cref="ScaleFixMode"/> scale mode</param>
        /// <param name="range">Scaling ragne to apply.</param>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        private void SetScaleFixed(int trace, ScaleFixMode mode, DoubleRange range) {
            var low = range.Low;
            var high = range.High;

            // An index outside the trace list replaces the whole fix list with a single entry and,
            // through TraceScaleMinimumValue and TraceScaleValue, writes the range to every trace.
            if ((trace < 0) || trace >= _traceList.Count)
            {
                _scaleFixedList = new List<ScaleFixMode>(1);
                _scaleFixedList.Add(mode);
                if (mode != ScaleFixMode.NotFixed)
                {
                    TraceScaleMinimumValue = low;
                    TraceScaleValue = high;
                }
            }
            else
            {
                // A list whose length does not match the trace count is rebuilt, every entry
                // becomes NotFixed, and all earlier per-trace fix settings are dropped.
                if (_scaleFixedList == null || _scaleFixedList.Count != _traceList.Count) // if counts differ, most likely user message
                {
                    _scaleFixedList = new List<ScaleFixMode>(_traceList.Count);
                    for (int i = 0; i < _traceList.Count; i++)
                    {
                        _scaleFixedList.Add(ScaleFixMode.NotFixed);
                    }
                }
                _scaleFixedList[trace] = mode;
                if (mode != ScaleFixMode.NotFixed)
                {
                    // The per-trace slot is written only when the list already holds one entry per
                    // trace; otherwise the broadcast setter rebuilds the list with this value for
                    // every trace.
                    if (_scaleMinimumValueList != null && (_scaleMinimumValueList.Count == _traceList.Count))
                    {
                        _scaleMinimumValueList[trace] = low;
                    }
                    else
                    {
                        TraceScaleMinimumValue = low;
                    }

                    if (_scaleValueList != null && (_scaleValueList.Count == _traceList.Count))
                    {
                        _scaleValueList[trace] = high;
                    }
                    else
                    {
                        TraceScaleValue = high;
                    }
                    if (_normalModeList != null && (_normalModeList.Count == _traceList.Count))
                    {
                        if (_normalModeList[trace] == NormalMode.PercentBase)
                        {
                            if (mode == ScaleFixMode.FixAbsolute)
                            {
                                var baseValue = _traceList[trace].TraceBaseValue();
                                // A zero base would divide by zero; using 1 leaves the limits
                                // unchanged as percentages.
                                if (baseValue == 0)
                                {
                                    baseValue = 1;
                                }
                                // Fixed absolute limits are turned into percent of the trace base,
                                // and the mode is switched to FixPecent. Example: base 2000, low 0
                                // and high 500 give a factor of 0.05, so the range becomes 0 to 25
                                // percent.
                                var normalizingFactor = 100/baseValue;
                                var minimumValue = low * normalizingFactor;
                                var maximumValue = high * normalizingFactor;
                                _traceList[trace].SetScalingMode(NormalMode.PercentBase, minimumValue, maximumValue);
                                _scaleFixedList[trace] = ScaleFixMode.FixPecent;
                                // The stored limits are overwritten with the percent values only
                                // when both lists reach this index, so later reads of this trace
                                // return percent values rather than absolute ones.
                                if (_scaleMinimumValueList != null && (_scaleValueList != null) && (_scaleMinimumValueList.Count > trace) && (_scaleValueList.Count > trace))
                                {
                                    _scaleMinimumValueList[trace] = minimumValue;
                                    _scaleValueList[trace] = maximumValue;
                                }
                            }
                            else
                            {
                                _traceList[trace].SetScalingMode(NormalMode.PercentBase, low, high);
                            }
                        }
                    }
                    else if (SharedNormalMode && (NormalMode == NormalMode.Absolute))
                    {
                        /* nothing to do because scaling will be the same for all traces */
                    }
                    else
                    {
                        // Here the graph leaves shared normalization. This trace becomes Absolute
                        // with the given range, and every other trace keeps the graph-wide mode it
                        // had before.
                        SharedNormalMode = false;
                        var baseModeNormalMode = NormalMode;
                        _normalModeList = new List<NormalMode>(_traceList.Count);
                        for (var counter = 0; counter < _traceList.Count; counter++)
                        {
                            if (counter == trace)
                            {
                                _normalModeList.Add(NormalMode.Absolute);
                                _traceList[trace].SetScalingMode(NormalMode.Absolute, low, high);
                            }
                            else
                            {
                                _normalModeList.Add(baseModeNormalMode);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expands the trace's vertical scale by a factor of two.
        /// </summary>
        /// <param name="trace">Trace to be expanded</param>
        /// <returns>True if action performed, false if no action taken.</returns>
        /// <remarks>If the active normalization of the selected trace is AutoZero an error is thrown because a trace contraction operation is meaningless with AutoZero normalization.</remarks>
        public bool ExpandTraceVertical(int trace)
        {
            return ExpandTraceVertical(trace, 2, true);
        }


        /// <summary>
        /// Set the X range to data range.
        /// </summary>
        public override bool RangeFull()
        {
            var result = base.RangeFull();
            foreach (var trace in TraceList)
            {
                trace.SetRange(trace.TraceMinimumXdata(), trace.TraceMaximumXdata());
            }

            return (result);
        }

        /// <summary>
        /// Tests whether the trace's vertical scale can be expanded the factor given.
        /// </summary>
        /// <param name="trace">Trace to be expanded.</param>
        /// <param name="factor">Factor to expand the trace.</param>
        /// <returns>True if the factor can be have a real effect, false if no action will
        ///          would take effect.</returns>
        /// <remarks>If the active normalization of the selected trace is AutoZero an error is thrown because a trace contraction operation is meaningless with AutoZero normalization.</remarks>
        public bool CanExpandTraceVertical(int trace, double factor)
        {
            return ExpandTraceVertical(trace, factor, false);
        }

        /// <summary>
        /// Expands the trace's vertical scale by a given factor.
        /// </summary>
        /// <param name="trace">Trace to be expanded.</param>
        /// <param name="factor">Factor to expand the trace.</param>
        /// <param name="performAction">Indication of whether to perform the action or just determine availability.</param>
        /// <returns>True if the factor can be have a real effect or was preformed, false if no action will
        ///          would take effect or was not performed because it would have no real effect.</returns>
        public bool ExpandTraceVertical(int trace, double factor, bool performAction = true)
        {
            // Factors of 1 or less, indexes out of range, and graphs sharing one normal mode are
            // refused without any change, so the Can* queries report false for them.
            if (factor > 1 && trace >= 0 && trace < TraceList.Count &&
                SharedNormalMode == false)
            {
                var scaling = TraceList[trace].GetScalingMode();
                if (scaling.NormalMode == NormalMode.PercentBase)
                {
                    return ExpandTraceVerticalPercentBase(scaling, trace, factor, performAction);
                }
                else
                {
                    if (performAction)
                    {
                        // The range has to be read before SetScaleFixed runs, because that call
                        // overwrites the stored limits this range comes from.
                        var intensityRange = TraceAbsoluteIntensityRange(trace);
                        var currentRange = intensityRange.High - intensityRange.Low;
                        // The absolute window shrinks from its low end. Example: 0 to 1000
                        // expanded by 2 becomes 0 to 500, and the trace switches to fixed absolute
                        // scaling.
                        SetScaleFixed(trace, true, new DoubleRange(intensityRange.Low, intensityRange.Low + currentRange / factor));
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the data range for the trace given the current scaling and normalization.
        /// </summary>
        /// <param name="trace">Trace number of the trace.</param>
        /// <returns>Range of the trace intensity</returns>
        public override DoubleRange TraceAbsoluteIntensityRange(int trace)
        {
            // For fixed traces the stored limits are used. A missing maximum falls back to
            // YAxisMaximum and a missing minimum falls back to 0.
            if (ScaleIsFixed(trace))
            {
                var scaleMax = YAxisMaximum;
                double scaleMin = 0;
                if (_scaleValueList != null)
                {
                    if (trace < _scaleValueList.Count)
                    {
                        scaleMax = _scaleValueList[trace];
                    }
                }
                if (_scaleMinimumValueList != null)
                {
                    if (trace < _scaleMinimumValueList.Count)
                    {
                        scaleMin = _scaleMinimumValueList[trace];
                    }
                }
                return new DoubleRange(scaleMin, scaleMax);
            }
            return base.TraceAbsoluteIntensityRange(trace);
        }

        /// <summary>
        /// Expands the percent base trace's vertical scale by a given factor.
        /// </summary>
        /// <param name="trace">Trace to be expanded.</param>
        /// <param name="factor">Factor to expand the trace.</param>
        /// <param name="performAction">Indication of whether to perform the action or just determine availability.</param>
        /// <returns>True if the factor can be have a real effect or was preformed, false if no action will
        ///          would take effect or was not performed because it would have no real effect.</returns>
        private bool ExpandTraceVerticalPercentBase(TraceBase.ScalingInfo scaling, int trace, double factor, bool performAction)
        {
            var currentRange = scaling.MaxPercent - scaling.MinPercent;
            // A percent range already at its 0.1 floor cannot be expanded further. The 0.001
            // tolerance allows for rounding in earlier divisions.
            if (Math.Abs(currentRange - 0.1) < 0.001)
            {
                return false;
            }
            if (performAction)
            {
                // Example: a 0 to 100 percent range expanded by 2 becomes 0 to 50. Repeated
                // expansion stops at a width of 0.1.
                currentRange /= factor;
                if (currentRange < 0.1)
                {
                    currentRange = 0.1;
                }
                SetScaleFixed(trace, ScaleFixMode.FixPecent, new DoubleRange(scaling.MinPercent, scaling.MinPercent + currentRange));
            }
            return true;
        }

        /// <summary>
        /// Contracts the percent base trace's vertical scale by a given factor.
        /// </summary>
        /// <param name="trace">Trace to be expanded.</param>
        /// <param name="factor">Factor to expand the trace.</param>
        /// <param name="performAction">Indication of whether to perform the action or just determine availability.</param>
        /// <returns>True if the factor can be have a real effect or was preformed, false if no action will
        ///          would take effect or was not performed because it would have no real effect.</returns>
        private bool ContractTraceVerticalPercentBase(TraceBase.ScalingInfo scaling, int trace, double factor, bool performAction)
        {
            var currentRange = scaling.MaxPercent - scaling.MinPercent;
            // A range already spanning 100 percent cannot be contracted further.
            if (Math.Abs(currentRange - 100) < 0.001)
            {
                return false;
            }
            if (performAction)
            {
                // Example: a 0 to 25 percent range contracted by 2 becomes 0 to 50. The width is
                // capped at 100, but the minimum is kept, so the maximum can still go above 100.
                currentRange *= factor;
                if (currentRange > 100)
                {
                    currentRange = 100;
                }
                SetScaleFixed(trace, ScaleFixMode.FixPecent, new DoubleRange(scaling.MinPercent, scaling.MinPercent + currentRange));
            }
            return true;
        }

        /// <summary>
        /// Contracts all of the percent base trace's vertical scale.
        /// </summary>
        /// <param name="trace">Trace to be expanded.</param>
        /// <param name="performAction">Indication of whether to perform the action or just determine availability.</param>
        /// <returns>True if the factor can be have a real effect or was preformed, false if no action will
        ///          would take effect or was not performed because it would have no real effect.</returns>
        private bool ContractAllTraceVerticalPercentBase(TraceBase.ScalingInfo scaling, int trace, bool performAction)
        {
            // Returns false only when both the maximum and the minimum equal 100; a full 0 to 100
            // range still reports true and is applied again.
            if (Math.Abs(scaling.MaxPercent - 100) < 1e-50 && Math.Abs(scaling.MinPercent - 100) < 1e-50)
            {
                return false;
            }
            if (performAction)
            {
                SetScaleFixed(trace, ScaleFixMode.FixPecent, new DoubleRange(0, 100));
            }
            return true;
        }

        /// <summary>
        /// If absolute contracts the trace to the base peak; otherwise contracts the trace to full scale.
        /// </summary>
        /// <param name="trace">Trace to be expanded</param>
        /// <returns>True if action performed, false if no action taken.</returns>
        public bool ContractTraceVertical(int trace)
        {
            return ContractTraceVertical(trace, 2);
        }

        /// <summary>
        /// If absolute contracts the trace to the base peak; otherwise contracts the trace to full scale.
        /// </summary>
        /// <param name="trace">Trace to be expanded</param>
        /// <returns>True if the factor can be have a real effect, false if no action will
        ///          would take effect.</returns>
        public bool CanContractTraceVertical(int trace, double factor)
        {
            return ContractTraceVertical(trace, factor, false);
        }

        /// <summary>
        /// If absolute contracts the trace to the base peak; otherwise contracts the trace to full scale.
        /// </summary>
        /// <param name="trace">Trace to be expanded</param>
        /// <param name="factor">Factor to expand the trace.</param>
        /// <param name="performAction">Indication of whether to perform the action or just determine availability.</param>
        /// <returns>True if action performed, false if no action taken. False is returned if the scaling range mode is not the same for all graphs and the current graph is not one of the highlighted traces.</returns>
        public bool ContractTraceVertical(int trace, double factor, bool performAction = true)
        {
            if (factor > 1 && trace >= 0 && trace < TraceList.Count &&
                SharedNormalMode == false)
            {
                var scaling = TraceList[trace].GetScalingMode();
                if (scaling.NormalMode == NormalMode.PercentBase)
                {
                    return ContractTraceVerticalPercentBase(scaling, trace, factor, performAction);
                }
                else
                {
                    if (performAction)
                    {
                        var intensityRange = TraceAbsoluteIntensityRange(trace);
                        var currentRange = intensityRange.High - intensityRange.Low;
                        // Example: 0 to 500 contracted by 2 becomes 0 to 1000. No upper bound is
                        // applied here.
                        SetScaleFixed(trace, true, new DoubleRange(intensityRange.Low, intensityRange.Low + currentRange * factor));
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// If absolute contracts the trace to the base peak; otherwise contracts the trace to full scale.
        /// </summary>
        /// <param name="trace">Trace to be expanded</param>
        /// <returns>True if the factor can be have a real effect, false if no action will
        ///          would take effect.</returns>
        public bool CanContractAllTraceVertical(int trace)
        {
            return ContractAllTraceVertical(trace, false);
        }

        /// <summary>
        /// If absolute contracts the trace to the base peak; otherwise contracts the trace to full scale.
        /// </summary>
        /// <param name="trace">Trace to be expanded</param>
        /// <param name="performAction">Indication of whether to perform the action or just determine availability.</param>
        /// <returns>True if action performed, false if no action taken. False is returned if the scaling range mode is not the same for all graphs and the current graph is not one of the highlighted traces.</returns>
        public bool ContractAllTraceVertical(int trace, bool performAction = true)
        {
            if (trace >= 0 && trace < TraceList.Count && SharedNormalMode == false)
            {
                var myTrace = TraceList[trace];
                var scaling = myTrace.GetScalingMode();
                if (scaling.NormalMode == NormalMode.PercentBase)
                {
                    return ContractAllTraceVerticalPercentBase(scaling, trace, performAction);
                }
                else
                {
                    if (performAction)
                    {
                        // This resets the trace to its own minimum through its base value.
                        SetScaleFixed(trace, true, new DoubleRange(myTrace.GetMinimum(), myTrace.TraceBaseValue()));
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the normal modes of the associated traces.
        /// </summary>
        /// <remarks>If the <b>Is Highlight Only</b> property is true, only those traces that are currently
        /// selected will use the <b>NormalOnGraph</b> value.</remarks>
        public void SetTraceNormalModes()
        {
            if (!SharedNormalMode)
            {
                var traceCounter = 0;
                var nextNormalMode = NormalMode;
                foreach (var trace in TraceList)
                {
                    // A trace without its own entry inherits the mode of the previous trace, or
                    // the graph mode if none came before it.
                    if ((NormalModeList != null) && (traceCounter < NormalModeList.Count))
                    {
                        nextNormalMode = NormalModeList[traceCounter];
                    }
                    if (nextNormalMode == NormalMode.Absolute)
                    {
                        trace.SetScalingMode(nextNormalMode, ScaleMinimumValue(traceCounter), ScaleMaximumValue(traceCounter));
                    }
                    else if (_scaleFixedList?.Count > traceCounter && _scaleFixedList[traceCounter] == ScaleFixMode.FixPecent)
                    {
                        trace.SetScalingMode(nextNormalMode, ScaleMinimumValue(traceCounter), ScaleMaximumValue(traceCounter));
                    }
                    else
                    {
                        trace.SetScalingMode(nextNormalMode, 0, 100);
                    }
                    traceCounter++;
                }
            }
        }

        /// <summary>
        /// Gets the trace's max scale value.
        /// </summary>
        /// <param name="trace">Trace number.</param>
        private double ScaleMaximumValue(int trace) 
        {
            if (_scaleValueList != null && trace < _scaleValueList.Count)
            {
                return _scaleValueList[trace];
            }
            // The defaults of 100 and 0 match the full percent range used for unfixed traces.
            return 100;
        }

        /// <summary>
        /// Gets the trace's min scale value.
        /// </summary>
        /// <param name="trace">Trace number.</param>
        private double ScaleMinimumValue(int trace)
        {
            if (_scaleMinimumValueList != null && trace < _scaleMinimumValueList.Count)
            {
                return _scaleMinimumValueList[trace];
            }
            return 0;
        }

        /// <summary>
        /// Resets the traces fix scale.
        /// Unlocks all locked bases and mins
        /// </summary>
        public void ResetTracesFixScale()
        {
            var traceCounter = 0;

            foreach (var trace in _traceList)
            {
                // The counter advances for every trace, so it stays aligned with the trace index
                // even when a trace is skipped.
                if (ScaleIsFixed(traceCounter++))
                {
                    trace.UnlockBase();
                    trace.UnlockMin();
                }
            }
        }

        /// <summary>
        /// Restores the normalization.
        /// </summary>
        internal void RestoreNormalization()
        {
            if (NormalModeChanged)
            {
                // Absolute and AutoZero need no conversion; only the percent modes rebuild the
                // scaling from the current absolute Y range.
                switch (NormalModeReset(NormalMode))
                {
                    case NormalMode.Absolute:
                    case NormalMode.AutoZero:
                    break;

                    case NormalMode.PercentBase:
                        ConvertGraphAbsScaling(false);
                        break;

                    case NormalMode.LocalMaximum:
                        ConvertGraphAbsScaling(true);
                        break;
                }
            }
        }

        /// <summary>
        /// Gets XYPlotStyle data.
        /// </summary>
        /// <param name="useLocalMaximum">if set to <c>true</c> [use local maximum].</param>
        private void ConvertGraphAbsScaling(bool useLocalMaximum)
        {
            if (NormalMode == NormalMode.Absolute)
            {
                var baseValue = 0.0;
                var traceFound = false;
                // When traces scale independently, the first highlighted trace supplies the base.
                // Otherwise, or when none is highlighted, the main trace's base is used.
                if (!ScaleAllSame)
                {
                    // find the first highlighted trace or the main trace
                    if (TraceList != null)
                    {
                        for (var counter = 0; counter < TraceList.Count; counter++)
                        {
                            var trace = TraceList[counter];
                            if ((trace != null) && trace.Highlight)
                            {
                                baseValue = BaseForTrace(counter);
                                traceFound = true;
                                break;
                            }
                        }
                    }
                }
                if (!traceFound)
                {
                    baseValue = BaseForTrace();
                }

                ApplyScaling(baseValue, useLocalMaximum);
            }
        }


        /// <summary>
        /// Applies the scaling.
        /// </summary>
        /// <param name="baseValue">The base value.</param>
        /// <param name="useLocalMaximum">if set to <c>true</c> [use local maximum].</param>
        private void ApplyScaling(double baseValue, bool useLocalMaximum)
        {
            // A zero base would make the factor infinite, so normalization is left unchanged.
            if (baseValue != 0)
            {
                NormalMode normalMode;
                if (useLocalMaximum)
                {
                    baseValue = MaxDisplayedInTrace();
                    // A non-positive local maximum is replaced by 1 so the factor stays finite.
                    if (baseValue <= 0)
                    {
                        baseValue = 1;
                    }
                    normalMode = NormalMode.LocalMaximum;
                }
                else
                {
                    normalMode = NormalMode.PercentBase;
                }
                // Example: base 400 with a Y axis of 0 to 200 gives factor 0.25 and a
                // normalization of 0 to 50 percent. Abs keeps the factor positive when the base is
                // negative.
                var normalizingFactor = Math.Abs(100/baseValue);
                SetNormalization(normalMode, YAxisMinimum*normalizingFactor, YAxisMaximum*normalizingFactor);
            }
        }

        /// <summary>
        /// Internals the increase trace range array to have the indicated number element count.
        /// </summary>
        /// <param name="newSize">Number of elements in the trace range array.</param>
        internal void IncreaseTraceListCapacity(int newSize)
        {
            if (newSize > TraceColors.Count)
            {
                var oldSize = TraceColors.Count;
                var copyFrom = 0;
                // New entries repeat the existing ones in cycle. Example: 3 colours grown to 7
                // gives A B C A B C A. An empty list would have nothing to copy.
                for (var counter = oldSize; counter < newSize; counter++)
                {
                    if (copyFrom >= oldSize)
                    {
                        copyFrom = 0;
                    }
                    TraceColors.Add(TraceColors[copyFrom]);
                    copyFrom++;
                }
            }

        }

        /// <summary>
        /// Internals the increase trace thickness array to have the indicated number element count.
        /// </summary>
        /// <param name="newSize">Number of elements in the trace thickness array.</param>
        internal void IncreaseTraceThicknessCapacity(int newSize)
        {
            if (newSize > TraceThickness.Count)
            {
                var oldSize = TraceThickness.Count;
                var copyFrom = 0;
                for (var counter = oldSize; counter < newSize; counter++)
                {
                    if (copyFrom >= oldSize)
                    {
                        copyFrom = 0;
                    }
                    TraceThickness.Add(TraceThickness[copyFrom]);
                    copyFrom++;
                }
            }
        }

        internal void IncreaseTraceDashStyleCapacity(int newSize)
        {
            if (newSize > TraceDashStyle.Count)
            {
                var oldSize = TraceDashStyle.Count;
                var copyFrom = 0;
                for (var counter = oldSize; counter < newSize; counter++)
                {
                    if (copyFrom >= oldSize)
                    {
                        copyFrom = 0;
                    }
                    TraceDashStyle.Add(TraceDashStyle[copyFrom]);
                    copyFrom++;
                }
            }
        }

        /// <summary>
        /// Adds an amplifier that increases (or decreases) the intensity of the peaks
        /// found within the specified range by the specified factor.
        /// </summary>
        /// <param name="amplifyFactor">Amount to scale the peaks.</param>
        /// <param name="rangeStart">Lower end of the range</param>
        /// <param name="rangeEnd">Upper end of the range</param>
        public void AddAmplifier(double amplifyFactor, double rangeStart, double rangeEnd)
        {
            if (Amplifier == null)
            {
                Amplifier = new Amplify();
            }
            Amplifier.Add(amplifyFactor, rangeStart, rangeEnd);
        }

        /// <summary>
        /// Clears all amplifiers.
        /// </summary>
        public void ClearAllAmplifiers()
        {
            Amplifier?.ClearAll();
        }

        /// <summary>
        /// Clears the amplifier for the specified range.
        /// </summary>
        /// <param name="rangeStart">Lower end of the range</param>
        /// <param name="rangeEnd">Upper end of the range</param>
        public void ClearAmplifier(double rangeStart, double rangeEnd)
        {
            if (Amplifier != null)
            {
                Amplifier.Clear(rangeStart, rangeEnd);
            }
        }

        /// <summary>
        /// Adds ion markers.
        /// </summary>
        /// <param name="aminoAcid">The amino acid.</param>
        /// <param name="rangeStart">The range start.</param>
        /// <param name="rangeEnd">The range end.</param>
        /// <param name="newRow">if set to <c>true</c> [new row].</param>
        public void AddIonMarkers(string aminoAcid, double rangeStart, double rangeEnd, bool newRow)
        {
            // The non-short-circuit | still yields true when either operand is true; newRow starts
            // a fresh marker row.
            if ((IonMarkers == null) | newRow)
            {
                IonMarkers = new IonMarker();
            }
            IonMarkers.Add(aminoAcid, rangeStart, rangeEnd);
        }

        /// <summary>
        /// Adds the immonium.
        /// </summary>
        /// <param name="aminoAcid">The amino acid.</param>
        /// <param name="start">The start.</param>
        /// <param name="intensity">The intensity.</param>
        /// <param name="newRow">if set to <c>true</c> [new row].</param>
        public void AddImmonium(string aminoAcid, double start, double intensity, bool newRow)
        {
            if ((IonMarkers == null) || newRow)
            {
                IonMarkers = new IonMarker();
            }
            IonMarkers.AddImmonium(aminoAcid, start, intensity);
        }

        /// <summary>
        /// Adds the ion markers row.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <param name="ionName">Name of the ion.</param>
        /// <param name="isImmonium">if set to <c>true</c> [is immonium].</param>
        /// <param name="tolerance">The tolerance.</param>
        public void AddIonMarkersRow(PlotColor color, string ionName, bool isImmonium, double tolerance)
        {
            if (IonMarkers != null)
            {
                PlotBrush brush = new PlotSolidColorBrush(color);
                IonMarkers.TextBrush = brush;
                IonMarkers.IonName = ionName;
                IonMarkers.IsImmonium = isImmonium;
                IonMarkers.Tolerance = tolerance;
                // The same IonMarker instance is stored, so a row must be finished before the next
                // newRow replaces it.
                TraceIonMarkerList.Add(IonMarkers);
            }
        }
        /// <summary>
        /// Clears all existing ion markers from the list.
        /// </summary>
        public void ClearAllIonMarkers()
        {
            // The stored rows are cleared only when a current marker object exists.
            if (IonMarkers != null)
            {
                IonMarkers.ClearAll();
                TraceIonMarkerList.Clear();
            }
        }

        /// <summary>
        /// Clears the marker for the specified range.
        /// </summary>
        /// <param name="rangeStart">Lower end of the range</param>
        /// <param name="rangeEnd">Upper end of the range</param>
        public void ClearIonMarker(double rangeStart, double rangeEnd)
        {
            if (IonMarkers != null)
            {
                IonMarkers.Clear(rangeStart, rangeEnd);
            }
        }
        /// <summary>
        /// Calculates the labeling gaps between the lines.
        /// </summary>
        /// <param name="graphics">Graphics device.</param>
        /// <param name="minLabelLines">This is probably useless as of this date... using the minLabelLines
        /// argument should have a different effect than setting the TopGap property... The default is zero.</param>
        internal void CalculateLabelingGaps(IPlotRender graphics, int minLabelLines = 0)
        {
            var labelHeight = 0;
            var labelWidth = 0;
            var labelAboveGraph = false;
            var containsSubscript = false;
            if (GraphPeakLabelBuilderInterface != null)
            {
                PlotSize tileSize = new PlotSize(){Height = labelHeight, Width = labelWidth};
                tileSize = GraphPeakLabelBuilderInterface.GetLabelSizeInChars(tileSize);
                labelHeight = (int)tileSize.Height;
                labelWidth = (int)tileSize.Width;
                labelAboveGraph = GraphPeakLabelBuilderInterface.LabelAboveGraph();
                containsSubscript = GraphPeakLabelBuilderInterface.ContainsSubscript();
            }

            if (LabelX)
            {
                // X labels need at least one line, and at least the decimal count plus 6
                // characters.
                minLabelLines = Math.Max(1, minLabelLines);
                labelWidth = Math.Max(labelWidth, LabelDecimals + 6);
            }

            if (XYPlotStyle == Style.Bar && (BarLabelLocation == LabelLocation.Above || BarLabelLocation == LabelLocation.Unset))
            {
                minLabelLines = Math.Max(1, minLabelLines);
            }

            labelHeight = Math.Max(labelHeight, minLabelLines);
            // This doesn't seem to be needed for graphs without annotations
            // but it sometimes pops up for graphing only short x-axis labeling
            // for graphs with tile sizes of 2.  e.g. Mass spec visualizer
            //
            if (labelHeight > 0 && labelWidth == 0)
            {
                labelWidth = 10;
            }

            // Only LabelX, the bar-label location and the label builder feed this call; the fifth
            // argument is always zero and BarLabelLocation only decides whether one extra line is
            // reserved.
            CalculateLabelGaps(
                graphics,
                labelHeight,
                labelWidth,
                labelAboveGraph,
                0,
                Boxed,
                Rotate,
                containsSubscript);
        }

        /// <summary>
        /// Sets the Overlay visual style of the XY graph.
        /// </summary>
        /// <param name="overlay">If true, overlay the traces.</param>
        /// <param name="elevation">Elevation of the 3D orientation.</param>
        /// <param name="skew">Skew of the 3D orientation.</param>
        public void SetOverlay(bool overlay, double elevation, double skew)
        {
            Overlay = overlay;
            Elevation = elevation;
            Skew = skew;
            SetGraphOverlay(overlay, elevation , skew);
        }

        /// <summary>
        /// Adds the specified symbol trace to the list of traces to display.
        /// </summary>
        /// <param name="dataPeaks">Collection of peaks</param>
        /// <param name="traceId">ID of the trace on the graph - usually the first peak's UniqueID</param>
        /// <param name="isSelected">Selected or not</param>
        /// <param name="title">Title for the trace usually the file name</param>
        /// <param name="symbolToDraw">Selected symbol</param>
        /// <param name="symbolColor">Color of the symbol</param>
        /// <param name="fillColor">Color to fill the symbol with.</param>
        /// <param name="sizeOfSymbol">Size of the displayed symbol in inches</param>
        public void AddSymbolTrace(IXYData dataPeaks, int traceId, bool isSelected, string title,
            ISymbol symbolToDraw, PlotColor symbolColor, PlotColor fillColor, double sizeOfSymbol)
        {
            this.AddSymbolTrace(dataPeaks, traceId, isSelected, title, symbolToDraw, symbolColor,
                fillColor, sizeOfSymbol, 0);
        }
        /// <summary>
        /// Adds the specified symbol trace to the list of traces to display.
        /// </summary>
        /// <param name="dataPeaks">Collection of peaks</param>
        /// <param name="traceId">ID of the trace on the graph - usually the first peak's UniqueID</param>
        /// <param name="isSelected">Selected or not</param>
        /// <param name="title">Title for the trace usually the file name</param>
        /// <param name="symbolToDraw">Selected symbol</param>
        /// <param name="symbolColor">Color of the symbol</param>
        /// <param name="fillColor">Color to fill the symbol with.</param>
        /// <param name="sizeOfSymbol">Size of the displayed symbol in inches</param>
        /// <param name="thickness">Thickness of the symbol in inches</param>
        public void AddSymbolTrace(IXYData dataPeaks, int traceId, bool isSelected, string title,
            ISymbol symbolToDraw, PlotColor symbolColor, PlotColor fillColor, double sizeOfSymbol, double thickness)
        {
            if (dataPeaks == null)
            {
                return;
            }

            if (dataPeaks.Length < 1)
            {
                return;
            }
            var symbolTrace = new SymbolTrace();
            symbolTrace.SetPeaks(dataPeaks);
            symbolTrace.SymbolColor = symbolColor;
            symbolTrace.FillColor = fillColor;
            symbolTrace.SymbolToDraw = symbolToDraw;
            symbolTrace.ThicknessInInches = thickness;
            symbolTrace.SizeInInches = sizeOfSymbol;
            symbolTrace.Highlight = isSelected;
            symbolTrace.DrawFont = GraphFont;
            symbolTrace.TraceId = traceId;

            symbolTrace.ClearAnnotation();
            foreach (var annotation in AnnotationList)
            {
                symbolTrace.AddAnnotation(annotation);
            }

            symbolTrace.Title = title;
            // The scale lists are created empty so that later per-trace writes have a list to work
            // with.
            if (_scaleValueList == null)
            {
                _scaleValueList = new List<double>(10);
            }
            if (_scaleMinimumValueList == null)
            {
                _scaleMinimumValueList = new List<double>(10);
            }
            _traceList.Add(symbolTrace);
            // RE-create graph because some trace objects may have exchaned inside _traceList.
            CreateGraph(_traceList.AsReadOnly()); 

            // Each symbol trace sets its own X range and widens the data bounds with its own start
            // and end.
            if (_traceList.Count >= 1)
            {
                XAxisDataStart = dataPeaks.X(0);
                XAxisDataEnd = dataPeaks.X(dataPeaks.Length - 1);
                SetXRange(_traceList.Count - 1, XAxisDataStart, XAxisDataEnd, AlternateRangeStart, AlternateRangeEnd);
            }
            XAxisDataMin = Math.Min(XAxisDataMin, XAxisDataStart);
            XAxisDataMax = Math.Max(XAxisDataMax, XAxisDataEnd);
            if (TitleAtRight)
            {
                SetRightOfTrace(RightOfTrace.Scaling, SpaceAtRight, 1.5);
            }
            else
            {
                SetRightOfTrace(RightOfTrace.Blank, SpaceAtRight, 0);
            }
        }
 
        /// <summary>
        /// Gets the trace number corresponding to the selected trace
        /// </summary>
        /// <param name="traceId">Trace id (unique) to find</param>
        /// <returns>Trace number (zero based)</returns>
        /// <remarks>Returns -1 if not found</remarks>
        public int TraceNumberForSelectedTrace(int traceId)
        {
            foreach (var trace in _traceList)
            {
                if (traceId == trace.TraceId)
                {
                    return trace.TraceNumber;
                }
            }
            return -1;
        }
 
        /// <summary>
        /// Selects the trace with the id given and deselects other traces.
        /// </summary>
        /// <param name="id">Id of trace.</param>
        public bool SelectTrace(int id)
        { 
            var result = false;
            foreach (var trace in _traceList)
            {
                if (id == trace.TraceId)
                {
                    result = true;
                    trace.Highlight = true;
                }
                else
                {
                    trace.Highlight = false;
                }
            }
            return (result);
        }
 
        /// <summary>
        /// Returns whether the specified trace is currently selected.
        /// </summary>
        /// <param name="id">Name of trace.</param>
        public bool IsSelectedTrace(int id)
        { 
            foreach (var trace in _traceList)
            {
                if (id == trace.TraceId)
                {
                    return (trace.Highlight);
                }
            }
            return (false);
        }

        /// <summary>
        /// Gets the id of the selected trace, or -1 if not found
        /// </summary>
        public int SelectedTraceId()
        {
            foreach (var trace in _traceList)
            {
                if (trace.Highlight)
                {
                    return (trace.TraceId);
                }
            }

            return (-1);
        }

        /// <summary>
        /// Removes the tracewith the id given and reindexes other traces.
        /// </summary>
        /// <param name="traceId">Id (index) of trace.</param>
        public void RemoveTraceByIndex(int traceId)
        {
            // A negative index is not rejected here, so RemoveAt would throw.
            if ((traceId < TraceList.Count) && TraceList[traceId] != null)
            {
                TraceList.RemoveAt(traceId);
                SetTraces(TraceList.AsReadOnly());
            }
        }
 
        /// <summary>
        /// Sets the peak label builder.
        /// </summary>
        /// <param name="peakLabelBuilder">The peak label builder.</param>
        public void SetPeakLabelBuilder(IPeakLabelBuilder peakLabelBuilder)
        {
            GraphPeakLabelBuilderInterface = peakLabelBuilder;

            foreach (var trace in _traceList)
            {
                // Each segment carries its own builder reference, so all of them are updated to
                // keep labelling consistent.
                for (var counter = 0; counter < trace.NumberOfSegments; counter++)
                {
                    var tracePeak = trace[counter];
                    tracePeak.PeakLabelBuilderInterface = peakLabelBuilder;
                }
            }
        }

        /// <summary>
        /// Adds a trace to display.
        /// </summary>
        /// <param name="dataPeaks">Collection of peaks</param>
        /// <param name="isSelected">Selected or not</param>
        /// <param name="title">Title for the trace usually the file name</param>
        public int AddTrace(IXYData dataPeaks, bool isSelected, string title)
        {
            if (dataPeaks != null)
            {
                if (TraceList == null)
                {
                    TraceList = new List<TraceBase>();
                }
                var trace = new XyTrace();
                trace.Highlight = isSelected;
                // Style lookups use the index the trace will take, so the Nth trace added gets the
                // Nth (wrapped) style.
                trace.Thickness = GetTraceThickness(TraceList.Count);
                trace.TraceDashStyle = GetTraceDashStyle(TraceList.Count);
                trace.TraceColor = GetTraceColor(TraceList.Count);
                trace.SmoothConnectedLines = SmoothConnectedLines;
                trace.SetPeaks(dataPeaks);

                trace.DrawFont = GraphFont;
                trace.XyTraceMarker = AnnotationMarkerList;

                trace.ClearAnnotation();
                foreach (var annotation in AnnotationList)
                {
                    trace.AddAnnotation(annotation);
                }

                trace.Title = title;
                if (ScaleValueList == null)
                {
                    ScaleValueList = new List<double>(10);
                }
                if (TraceList == null)
                {
                    TraceList = new List<TraceBase>(10);
                }

                TraceList.Add(trace);
                // The trace id is its position at insertion time. RemoveTraceByIndex does not
                // renumber these ids, so after a removal the ids may no longer match positions.
                trace.TraceId = TraceList.Count - 1;

                if (TraceList != null)
                {
                    CreateGraph(TraceList.AsReadOnly());
                }

                // Empty data still adds a trace but leaves the X bounds untouched.
                if (dataPeaks.Length > 0)
                {
                    XAxisDataStart = dataPeaks.X(0);
                    XAxisDataEnd = dataPeaks.X(dataPeaks.Length - 1);
                    if (TraceList != null)
                    {
                        SetXRange(TraceList.Count - 1, XAxisDataStart, XAxisDataEnd, AlternateRangeStart, AlternateRangeEnd);
                    }
                    XAxisDataMin = Math.Min(XAxisDataMin, XAxisDataStart);
                    XAxisDataMax = Math.Max(XAxisDataMax, XAxisDataEnd);
                }
                if (TitleAtRight)
                {
                    SetRightOfTrace(RightOfTrace.Scaling, SpaceAtRight, 1.5);
                }
                else
                {
                    SetRightOfTrace(RightOfTrace.Blank, SpaceAtRight, 0);
                }
            }

            // The method always returns -1; the new trace's id equals its index in TraceList.
            return (-1);
        }

        /// <summary>
        /// Call to keep the trace properties (ie, title, scale and markers) in sync with the symbol trace.
        /// </summary>
        /// <param name="traceIndex"></param>
        /// <param name="symbolTrace"></param>
        internal void BindOptionsToSymbolTrace( int traceIndex, SymbolTrace symbolTrace )
        {
            symbolTrace.ClearAnnotation();
            foreach (var annotation in AnnotationList)
            {
                symbolTrace.AddAnnotation(annotation);
            }

            symbolTrace.DrawFont = GraphFont;
            // traceIndex must be below TraceColors.Count; there is no wrap here, unlike
            // GetTraceColor.
            symbolTrace.SymbolColor = TraceColors[traceIndex];
        }

        /// <summary>
        /// Resets the scaling.
        /// </summary>
        public override void ResetScaling()
        {
            // Fixing is cleared first, and then Absolute traces are moved to a full 0 to 100
            // percent window before the base reset runs.
            FixScale = false;
            if (_normalModeList != null)
            {
                for (var normalCounter = 0; normalCounter < _normalModeList.Count; normalCounter++) {
                    if (_normalModeList[normalCounter] == NormalMode.Absolute){
                        //This picks an arbitrary scale to transition to
                        _normalModeList[normalCounter] = NormalMode.PercentBase;
                        _traceList[normalCounter].SetScalingMode(NormalMode.PercentBase, 0, 100);

                        if (_scaleValueList != null && normalCounter < _scaleValueList.Count){
                            _scaleValueList[normalCounter] = 100;
                        }
                        if (_scaleMinimumValueList != null && normalCounter < _scaleMinimumValueList.Count){
                            _scaleMinimumValueList[normalCounter] = 0;
                        }
                    }
                }
            }
            base.ResetScaling();
        }

        /// <summary>
        /// Modes for setting scaling on individual traces.
        /// </summary>
        private enum ScaleFixMode
        {
            /// <summary>
            /// Scaling is normalized
            /// </summary>
            NotFixed,
            /// <summary>
            /// Scaling is set to absolute
            /// </summary>
            FixAbsolute,
            /// <summary>
            /// Scaling is set to Percent
            /// </summary>
            FixPecent
        }
    }
}
