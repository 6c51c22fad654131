using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A trace of XY data, drawn as connected points, sticks or bars, with optional peak position
    /// labels.
    /// </summary>
    public class XyTrace : XyTraceBase
    {
        /// <summary>
        /// Constants that are not changeable
        /// </summary>
        private const int PeakLabelMaximumDecimalPlaces = 10;
        private const XAnchor LabelXAnchor = XAnchor.CenterX;
        private const YAnchor LabelYAnchor = YAnchor.BottomY;
        private const TextLabel.TextAlign TextAlignment = TextLabel.TextAlign.AlignCentre;

        /// <summary>
        /// If the XyTrace can draw its traces as line segments or as sticks, or can draw bars
        /// </summary>
        public enum Style
        {
            /// <summary>
            /// PointToPoint is 0, so it is also the default value of the enum.
            /// </summary>
            PointToPoint = 0, Stick, Bar
        }

        /// <summary>
        /// Satellite information for label generation
        /// </summary>
        private bool _labelBoxed;
        private bool _labelPosition;
        private Style _traceStyle;
        public bool LabelBarsWithCount { get; set; } = true;
        /// <summary>
        /// XYGraphPlot overwrites this with BarGapWidth / 100 when it binds bar style.
        /// </summary>
        public double BarSpacing { get; set; } = 1.8; // White space = 80% of bar
        public int MaxBarWidth { get; set; } = 1000; // Maximum bar with

        /// <summary>
        /// Constructor
        /// </summary>
        public XyTrace()
        {
            EndRange = 1000;
            InitPeakColors(); // for peak changes
            TraceColor = PlotColor.Black; //defaults....
            _traceStyle = Style.PointToPoint;
            ApexLabelColor = PlotColor.Black;
        }

        /// <summary>
        /// Utility to set up peak detection and peak auto label features
        /// </summary>
        /// <param name="labelPosition">Should peak positions be labelled?</param>
        /// <param name="decimals">How many significant figures to label</param>
        /// <param name="maximumLabelOffset">The maximum gap to leave between the peak top and the bottom of the label</param>
        /// <param name="rotateLabels">Should the labels be rotated 45 degrees</param>
        /// <param name="boxLabels">Should the labels be drawn in a box?</param>
        /// <param name="minimumLabelIntensity">The minimum intensity level that should induce a label</param>
        public virtual void SetLabelling(bool labelPosition, int decimals, double maximumLabelOffset, bool rotateLabels, bool boxLabels, double minimumLabelIntensity)
        {
            _labelPosition = labelPosition;
            // Decimals are clamped to the range 0 to 10; for example, -3 becomes 0 and 15 becomes
            // 10.
            DecimalPlaces = Math.Max(0, decimals);
            DecimalPlaces = Math.Min(DecimalPlaces, PeakLabelMaximumDecimalPlaces);
            // A negative offset is treated as 0.
            LabelOffset = Math.Max(0.0, maximumLabelOffset);
            RotateLabels = rotateLabels;
            _labelBoxed = boxLabels;
            MinimumLabelIntensity = minimumLabelIntensity;
        }

        /// <summary>
        /// Measures the formatted value 2, a one-digit integer part. The out value 10 is the first
        /// position that needs one more integer digit.
        /// </summary>
        private int InitialLabelWidth(IPlotRender graphics, string format, out double next)
        {
            next = 10.0;
            const double initialValue = 2;

            return (int)EnhancedStringDisplay.MeasureStringExact(graphics, initialValue.ToString(format, CultureInfo.CurrentCulture), DrawFont).Width;
        }

        protected override void MakeApexLabelList(IPlotRender render, TextLabel labelList, ApexLabelCandidate[] labelTable, int endLabelIndex, string labelFormat, PlotSize singleCharSize, bool noFormulae, bool replaceCustomLabels, bool compact, bool specificDataCustomLabeled)
        {
            var idx = 0;
            var bigLabelNumber = 0.0;
            var Above = false;
            var labelWidth = 0;
            var labelCount = endLabelIndex;

            if (_labelPosition)
            {
                labelWidth = InitialLabelWidth(render, labelFormat, out bigLabelNumber);
            }

            // compact the label list depending on local rules
            LabelCompactor.CompactLabels(ref labelTable, endLabelIndex, compact);
 
            // Compaction may replace the table with a shorter one, so the count is clamped to keep
            // indexing inside it.
            if (labelCount > labelTable.Length)
            {
                labelCount = labelTable.Length;
            }

            for (idx = 0; idx < labelCount; idx++)
            {
                // ClientData carries the peak's data position and priority, narrowed to float.
                var point = new PlotPoint((float)labelTable[idx].Position, (float)labelTable[idx].Priority);

                var currentLabel = labelTable[idx];

                if (_labelPosition)
                {
                    // Adds one character width per extra integer digit. For example, position
                    // 123.4 passes 10 and 100, adding two character widths and leaving the
                    // threshold at 1000. Width and threshold carry over between labels, so each
                    // label uses the width for the largest position seen so far.
                    while (currentLabel.Position >= bigLabelNumber)
                    {
                        labelWidth += (int)singleCharSize.Width;
                        bigLabelNumber *= 10.0;
                    }
                }

                var usableLabelWidth = Math.Max(labelWidth, 0);
                // Half the width, because labels are centred on the peak's X.
                usableLabelWidth = Math.Max(usableLabelWidth, 0) / 2;

                var x = currentLabel.X;
                var y = currentLabel.Y;

                if (LabelOffset != 0)
                {
                    if (Collision.Collides(x - usableLabelWidth, x, y) && Collision.Collides(x, x + usableLabelWidth, y))
                    {
                    }
                }
                else
                {
                    Collision.Collides(x - usableLabelWidth, x + usableLabelWidth, y);
                }

                ReadOnlyCollection<TextLabelData> customSubLabelData = null;
                if (PeakLabelBuilderInterface != null)
                {
                    customSubLabelData = PeakLabelBuilderInterface.AddCustomLabels(TraceId, currentLabel.Position, noFormulae);
                    Above = PeakLabelBuilderInterface.LabelAboveGraph();
                }
 
                var tlocal = new PeakLabel
                {
                    Priority = currentLabel.Priority,
                    X = x,
                    Y = y,
                    XAnchor = LabelXAnchor,
                    YAnchor = LabelYAnchor,
                    TextAlign = TextAlignment,
                    AboveGraph = Above,
                    Boxed = _labelBoxed,
                    Rotated = RotateLabels,
                    CanDraw = true,
                    ClientData = point,
                    HasNegatives = currentLabel.IsNegative
                };

                ReadOnlyCollection<TextLabelData> textLabelData;
                // An empty custom list is treated like no custom list and falls back to the
                // automatic label.
                if (customSubLabelData != null && customSubLabelData.Count > 0)
                {
                    textLabelData = new ReadOnlyCollection<TextLabelData>(customSubLabelData);
                }
                else
                {
                    // Create the label data for the default auto text label
                    var strings = new List<TextLabelData>();
                    CreateAutoLabel(currentLabel, labelFormat, strings);
                    textLabelData = new ReadOnlyCollection<TextLabelData>(strings);
                }

                tlocal.FillLabel(textLabelData);

                // Add the current label to the list
                labelList.Insert(tlocal, currentLabel.Priority);
            }
        }

        private void CreateAutoLabel(ApexLabelCandidate currentLabel, string labelFormat, List<TextLabelData> textLabelData)
        {
            // With position labelling off, the label receives no text entries.
            if (_labelPosition)
            {
                // To get here the user has turned on _labelPosition AND there is not a custom label builder
                // set which suggests value labels. Value labels are not shown if the user selects the option to
                // hide values in the right click menu.

                var label = new TextLabelData(currentLabel.Position.ToString(labelFormat, FormatProvider));
                textLabelData.Add(label);
            }
        }

        /// <summary>
        /// The type of data found in the traces
        /// </summary>
        public override CursorRegion.CursorInputType TraceYValueType()
        {
            return CursorRegion.CursorInputType.CursorIntensity;
        }

        /// <summary>
        /// All the options are in, update the plot members.
        /// </summary>
        public virtual void SetPeaks(IXYData peakData)
        {
            // Clears cached normalization so it is recomputed for the new data.
            XyData = peakData;
            InvalidateNormalization();
        }

        /// <summary>
        /// Create the helper which fills the automatic label table for this trace
        /// </summary>
        protected override IConnectedPlotAutoLabelSupport GetLabelSupport(PlotSize bigO, bool labelPeaks, ApexLabelCandidate[] labelTable, TextLabel textLabelMarkers)
        {
            // A new helper is built on each call, so it always reads the current XyData.
            return new XyTraceAutoLabelSupport(labelPeaks, labelTable, XyData);
        }

        /// <summary>
        /// Draw the trace as connected points, labelling peaks when labels are needed
        /// </summary>
        public void DrawConnected(IPlotRender graphics, PlotColor traceColor)
        {
            // A label pass is needed if any of these three sources could produce labels.
            var Labelpeaks = _labelPosition || PeakLabelBuilderInterface != null || LabelMarkers;
            DrawConnected(graphics, traceColor, Labelpeaks);
        }

        /// <summary>
        /// Draw a trace as individual strokes from the X axis up to the value
        /// plus a null Y value at the right hand end of the trace
        /// </summary>
        public void DrawLines(IPlotRender graphics, PlotColor regularColor)
        {
            // With no data, nothing is drawn.
            if (XyData == null)
            {
                return;
            }

            var flagger = new DefaultPeakFlagger(regularColor);
            // Unlike DrawConnected, detected annotations here also turn on the label pass.
            var Labelpeaks = _labelPosition || PeakLabelBuilderInterface != null || LabelMarkers || (DetectedAnnotationList != null && DetectedAnnotationList.Count > 0);
            DrawAsLines(flagger, graphics, Labelpeaks);
        }

        /// <summary>
        /// Draw with a bar graph style
        /// </summary>
        public void DrawBars(IPlotRender graphics, PlotColor regularColor)
        {
            if (XyData == null)
            {
                return;
            }

            DrawAsBars(graphics, regularColor, BarSpacing, MaxBarWidth, LabelBarsWithCount);
        }

        /// <summary>
        /// XY traces cannot have negative peaks
        /// </summary>
        public override bool CanHaveNegativePeaks => false;

        /// <summary>
        /// XYTrace returns the kind of data found in the X trace
        /// </summary>
        public override CursorRegion.CursorInputType TraceXValueType()
        {
            return CursorRegion.CursorInputType.CursorNone;
        }

        /// <summary>
        /// Accessor to just get around a naming collision.
        /// </summary>
        public PlotColor XyTraceColor { set => TraceColor = value; }

        /// <summary>
        /// Accessor for the style flag for the trace
        /// </summary>
        internal Style TraceStyle { set => _traceStyle = value; }

        /// <summary>
        /// Accessor for the marker style.  This is just to avoid
        /// name ambiguity with the XyData Markers attribute.
        /// </summary>
        public GraphicMarkerList XyTraceMarker { set => TraceMarker = value; }

        /// <summary>
        /// Draw the trace, based on the style settings
        /// </summary>
        public override void Draw(IPlotRender graphics)
        {
            var traceColor = TraceColor;
            // Stick style, null data and single-point data in point-to-point style all go to
            // DrawLines. A single point forms no segment, so it is drawn as a stick.
            if (_traceStyle == Style.Bar)
            {
                DrawBars(graphics, traceColor);
            }
            else if (_traceStyle == Style.PointToPoint && XyData != null && XyData.Length != 1)
            {
                DrawConnected(graphics, traceColor);
            }
            else
            {
                DrawLines(graphics, traceColor);
            }
        }
    }
}
