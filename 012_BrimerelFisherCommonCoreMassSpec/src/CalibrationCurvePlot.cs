using System;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    using System.Collections.Generic;
    using System.Drawing;

    using Point = System.Drawing.Point;

    /// <summary>
    /// Specialised class for drawing calibration curves.
    /// </summary>
    public class CalibrationCurvePlot : GraphPlotBase
    {
        //  Use a font with a size of FontSize
        private int _fontSize = 10;
        /// <summary>
        /// The fitted curve line; the four symbol traces below hold included, excluded and
        /// read-only points.
        /// </summary>
        private readonly XYTrace _trace = new XYTrace();
        private readonly XYTraceData _dataPeaks = new XYTraceData();
        private readonly SymbolTrace _includeSymbolTrace = new SymbolTrace(Symbol.SymbolType.Box, true);
        private readonly NamedPointArray _includeDataPeaks = new NamedPointArray();
        private readonly SymbolTrace _excludeSymbolTrace = new SymbolTrace(Symbol.SymbolType.Box);
        private readonly NamedPointArray _excludeDataPeaks = new NamedPointArray();

        private readonly SymbolTrace _readOnlyIncludeSymbolTrace = new SymbolTrace(Symbol.SymbolType.Circle, true);
        private readonly NamedPointArray _readOnlyIncludeDataPeaks = new NamedPointArray();
        private readonly SymbolTrace _readOnlyExcludeSymbolTrace = new SymbolTrace(Symbol.SymbolType.Circle);
        private readonly NamedPointArray _readOnlyExcludeDataPeaks = new NamedPointArray();
        private readonly TextLabel.XAnchor _xTextAnchor;
        private readonly TextLabel.YAnchor _yTextAnchor;
        private bool _textPointerPresent;
        private double _textLabelEndPosition;
        private double _textLabelEndIntensity;
        private List<TraceBase> _traceList;
        private int _maxCurvePoints;
        private XYPoint[] _curvePoints;
        private Color _markerColor;
        private int _markerThickness;

        /// <summary>
        /// Symbol sizes must lie strictly between these two values; setters ignore anything
        /// outside.
        /// </summary>
        private const double MinSymbolMultiplier = 0.05;
        private const double MaxSymbolMultiplier = 10;
        /// <summary>
        /// Initializes a new instance of the CalibrationCurvePlot class.
        /// </summary>
        public CalibrationCurvePlot()
        {
            this._trace.SetPeaks(this._dataPeaks);
            this._trace.XYTraceMarker = this.AnnotationMarkerList;
            this._trace.PercentYScale = false;

            this._excludeSymbolTrace.SetPeaks(this._excludeDataPeaks);
            this._excludeSymbolTrace.TraceId = 1;
            this._excludeSymbolTrace.PercentYScale = false;
            this.ExcludedSymbolColor = Color.Red;
            this.ExcludedSymbolSize = 0.2;

            this._includeSymbolTrace.SetPeaks(this._includeDataPeaks);
            this._includeSymbolTrace.TraceId = 2;
            this._includeSymbolTrace.PercentYScale = false;
            this.IncludedSymbolColor = Color.Green;
            this.IncludedSymbolSize = 0.2;


            this._readOnlyExcludeSymbolTrace.SetPeaks(this._readOnlyExcludeDataPeaks);
            // The read-only traces share their TraceId values with the editable traces of the same
            // kind.
            this._readOnlyExcludeSymbolTrace.TraceId = 1;
            this._readOnlyExcludeSymbolTrace.PercentYScale = false;
            this.ReadOnlyExcludedSymbolColor = Color.Red;
            this.ReadOnlyExcludedSymbolSize = 0.2;


            this._readOnlyIncludeSymbolTrace.SetPeaks(this._readOnlyIncludeDataPeaks);
            this._readOnlyIncludeSymbolTrace.TraceId = 2;
            this._readOnlyIncludeSymbolTrace.PercentYScale = false;
            this.ReadOnlyIncludedSymbolColor = Color.Green;
            this.ReadOnlyIncludedSymbolSize = 0.2;

            // Must come after the traces are configured, since it hands the same trace instances
            // to the graph.
            this.CreateGraphFromTraceList();

            this.SetGraphOverlay(true, 0d, 0d);

            this.ManualZoomEnabled = true;

            this._xTextAnchor = TextLabel.XAnchor.LeftX;
            this._yTextAnchor = TextLabel.YAnchor.TopY;
            this.TextAlign = TextLabel.TextAlign.AlignLeft;

            this.GraphFont = new Font("Arial", 12);
            this.SetYAxisWidth(1.1);

            this.MarkerColor = Color.Black;
        }

        /// <summary>
        /// Initializes a new instance of the CalibrationCurvePlot class.
        /// </summary>
        /// <param name="plotToCopy">CalibrationCurvePlot instance to copy data from</param>
        public CalibrationCurvePlot(CalibrationCurvePlot plotToCopy)
            : base(plotToCopy)
        {
            // The base constructor has already run with this argument before this check.
            if (plotToCopy == null)
            {
                throw new ArgumentNullException(nameof(plotToCopy));
            }

            this.IsRotated = plotToCopy.IsRotated;
            this.IsBoxed = plotToCopy.IsBoxed;
            this.ResetXAxis = plotToCopy.ResetXAxis;
            this.ResetYAxis = plotToCopy.ResetYAxis;
            this.TextAboveGraph = plotToCopy.TextAboveGraph;
            this.TextAlign = plotToCopy.TextAlign;
            this.TextLabelPriority = plotToCopy.TextLabelPriority;
            this.FontSize = plotToCopy.FontSize;
            this.SymbolSize = plotToCopy.SymbolSize;
            this.ManualZoomEnabled = plotToCopy.ManualZoomEnabled;

            // These are shared references, not copies, so the copy and the source plot draw from
            // the same data objects.
            this._curvePoints = plotToCopy._curvePoints;
            this._dataPeaks = plotToCopy._dataPeaks;
            this._excludeDataPeaks = plotToCopy._excludeDataPeaks;
            this._includeDataPeaks = plotToCopy._includeDataPeaks;
            this._readOnlyIncludeDataPeaks = plotToCopy._readOnlyIncludeDataPeaks;
            this._readOnlyExcludeDataPeaks = plotToCopy._readOnlyExcludeDataPeaks;
            this._maxCurvePoints = plotToCopy._maxCurvePoints;

            this._trace.XYTraceMarker = this.AnnotationMarkerList;
            this._trace.PercentYScale = false;
            SetTraceData(this._trace, this._dataPeaks);
            this._includeSymbolTrace.TraceId = plotToCopy._includeSymbolTrace.TraceId;
            this._includeSymbolTrace.PercentYScale = false;
            SetTraceData(this._includeSymbolTrace, this._includeDataPeaks);
            this._excludeSymbolTrace.TraceId = plotToCopy._excludeSymbolTrace.TraceId;
            this._excludeSymbolTrace.PercentYScale = false;
            SetTraceData(this._excludeSymbolTrace, this._excludeDataPeaks);
            this._readOnlyIncludeSymbolTrace.TraceId = plotToCopy._readOnlyIncludeSymbolTrace.TraceId;
            this._readOnlyIncludeSymbolTrace.PercentYScale = false;
            SetTraceData(this._readOnlyIncludeSymbolTrace, this._readOnlyIncludeDataPeaks);
            this._readOnlyExcludeSymbolTrace.TraceId = plotToCopy._readOnlyExcludeSymbolTrace.TraceId;
            this._readOnlyExcludeSymbolTrace.PercentYScale = false;
            SetTraceData(this._readOnlyExcludeSymbolTrace, this._readOnlyExcludeDataPeaks);

            this.IncludedSymbol = plotToCopy.IncludedSymbol;
            this.ExcludedSymbol = plotToCopy.ExcludedSymbol;
            this.ReadOnlyIncludedSymbol = plotToCopy.ReadOnlyIncludedSymbol;
            this.ReadOnlyExcludedSymbol = plotToCopy.ReadOnlyExcludedSymbol;
            this.IncludedSymbolColor = plotToCopy.IncludedSymbolColor;
            this.ExcludedSymbolColor = plotToCopy.ExcludedSymbolColor;
            this.ReadOnlyIncludedSymbolColor = plotToCopy.ReadOnlyIncludedSymbolColor;
            this.ReadOnlyExcludedSymbolColor = plotToCopy.ReadOnlyExcludedSymbolColor;
            this.IncludedSymbolSize = plotToCopy.IncludedSymbolSize;
            this.ExcludedSymbolSize = plotToCopy.ExcludedSymbolSize;
            this.ReadOnlyIncludedSymbolSize = plotToCopy.ReadOnlyIncludedSymbolSize;
            this.ReadOnlyExcludedSymbolSize = plotToCopy.ReadOnlyExcludedSymbolSize;

            this.CreateGraphFromTraceList();
            this.SetGraphOverlay(true, 0d, 0d);
            this.SetYAxisWidth(1.1);
            this.MarkerColor = plotToCopy.MarkerColor;
            this.MarkerThickness = plotToCopy.MarkerThickness;
            this.FittedCurveTraceColor = plotToCopy.FittedCurveTraceColor;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this plot is to be rotated.
        /// false -> The plots bottom axis be on the bottom of the chart.
        /// true -> The plots bottom axis b on the left hand side or the chart.
        /// </summary>
        public bool IsRotated { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the spectrum plot is boxed in a framed box.
        /// </summary>
        public bool IsBoxed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether manual zoom is enabled
        /// </summary>
        public bool ManualZoomEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the X axislimits are reset to the start and end
        /// points of the x axis data.
        /// </summary>
        public bool ResetXAxis { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the y axis limits are reset to the minimum and
        /// maximum values of the y axis data.
        /// </summary>
        public bool ResetYAxis { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the text is above or below the graph.
        /// </summary>
        public bool TextAboveGraph { get; set; }

        /// <summary>
        /// Gets or sets a flag to indicate which text alignment to use.
        /// </summary>
        public TextLabel.TextAlign TextAlign { get; set; }        

        /// <summary>
        /// Gets or sets the text label priority. 
        /// If this is a negative value then this is a do not clobber: It is only drawn if there is
        /// room left after processing all the other text labels.
        /// </summary>
        public double TextLabelPriority { get; set; }

        /// <summary>
        /// Gets or sets the peak label font.
        /// </summary>
        public int FontSize
        {
            get { return this._fontSize; }
            set { this._fontSize = value; }
        }

        /// <summary>
        /// Gets the fitted curve trace.
        /// </summary>
        internal XYTrace FittedCurveTrace => this._trace;

        /// <summary>
        /// Gets or sets the color of the fitted curve trace.
        /// </summary>
        internal Color FittedCurveTraceColor { get; set; }

        /// <summary>
        /// Gets or sets the color of the drawn marker lines
        /// </summary>
        public Color MarkerColor
        {
            get
            {
                return this._markerColor;
            }

            set
            {
                this._markerColor = value;

                // The colour is still stored while there is no marker list, so markers added later
                // pick it up.
                if (this.AnnotationMarkerList == null)
                {
                    return;
                }

                var annotationMarkers = this.AnnotationMarkerList.MarkerList;
                if (annotationMarkers != null)
                {
                    ApplyLineColorToMarkers(value, annotationMarkers);
                }
            }
        }

        private static void ApplyLineColorToMarkers(Color value, IEnumerable<GraphicMarkerBase> markerList)
        {
            foreach (var marker in markerList)
            {
                if (marker is GraphicMarker graphicMarker)
                {
                    graphicMarker.LineColor = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the marker pen thickness
        /// </summary>
        public int MarkerThickness
        {
            get
            {
                return this._markerThickness;
            }

            set
            {
                this._markerThickness = value;
                var annotationMarkers = this.AnnotationMarkerList?.MarkerList;
                if (annotationMarkers != null)
                {
                    ApplyThicknessToMarkers(value, annotationMarkers);
                }
            }
        }

        private static void ApplyThicknessToMarkers(int value, IEnumerable<GraphicMarkerBase> markerList)
        {
            foreach (var marker in markerList)
            {
                if (marker is GraphicMarker graphicMarker)
                {
                    graphicMarker.Thickness = value;
                }
            }
        }

        /// <summary>
        /// Initializes the arrays of curve data with points
        /// </summary>
        /// <param name="count">number of curve points</param>
        public void InitializeCurveData(int count)
        {
            // A zero or negative count leaves the old array in place but still sets the maximum,
            // so later replacements are limited by it.
            if (count > 0)
            {
                this._curvePoints = new XYPoint[count];

                for (var i = 0; i < count; i++)
                {
                    this._curvePoints[i].X = 0.0;
                    this._curvePoints[i].Y = 0.0;
                }

                this._dataPeaks.PointsArray(this._curvePoints);
            }

            this._maxCurvePoints = count;
        }

        /// <summary>
        /// Replaces the curve data at a specific index
        /// </summary>
        /// <param name="index">array index to replace</param>
        /// <param name="amount">amount X axis</param>
        /// <param name="response">response Y axis</param>
        public void ReplaceCurveData(int index, double amount, double response)
        {
            // Negative indexes are not rejected here.
            if (this._curvePoints != null && index < this._maxCurvePoints)
            {
                this._curvePoints[index].X = amount;
                this._curvePoints[index].Y = response;
            }
        }

        /// <summary>
        /// Hit test on the symbols.
        /// </summary>
        /// <param name="point">The point (in plot client coordinates) to hit test on.</param>
        /// <returns>The hit test result.</returns>
        public CalibrationCurveHitTestResult HitTest(Point point)
        {
            double amount = 0d;
            double response = 0d;
            string key = string.Empty;
            string peakKey = string.Empty;
            // Traces are tried in a fixed order and the first hit wins, so an included symbol
            // takes precedence over an excluded one that overlaps it.
            var hit = this._includeSymbolTrace.HitTestSymbols(point, ref amount, ref response, ref key, ref peakKey);
            if (!hit)
            {
                hit = this._excludeSymbolTrace.HitTestSymbols(point, ref amount, ref response, ref key, ref peakKey);
            }

            if (!hit)
            {
                hit = this._readOnlyIncludeSymbolTrace.HitTestSymbols(point, ref amount, ref response, ref key, ref peakKey);
            }

            if (!hit)
            {
                hit = this._readOnlyExcludeSymbolTrace.HitTestSymbols(point, ref amount, ref response, ref key, ref peakKey);
            }

            return new CalibrationCurveHitTestResult
                       {
                           Hit = hit,
                           Amount = amount,
                           Response = response,
                           Key = key,
                           PeakKey = peakKey
                       };
        }

        /// <summary>
        /// Add the calibration curve points and symbols to the calibration curve plot and process
        /// them. This ends up replacing the current data.
        /// </summary>
        /// <param name="curveData">The points of the calibration plot curve line to AddData.</param>
        /// <param name="includedData">The included points - drawn as a green symbol</param>
        /// <param name="excludedData">The excluded points - drawn as a red symbol</param>
        public void AddData(XYPoint[] curveData, NamedPoint[] includedData, NamedPoint[] excludedData)
        {
            this.AddData(curveData, includedData, excludedData, null, null);
        }

        /// <summary>
        /// Add the calibration curve points and symbols to the calibration curve plot and process
        /// them. This ends up replacing the current data.
        /// </summary>
        /// <param name="curveData">The points of the calibration plot curve line to AddData.</param>
        /// <param name="includedData">The included points - drawn as a green symbol</param>
        /// <param name="excludedData">The outlier points - drawn as a red symbol</param>
        /// <param name="readOnlyIncludedData">The included points - drawn as a grey symbol</param>
        /// <param name="readOnlyExcludedData">The read only points - drawn as a red symbol</param>
        public void AddData(XYPoint[] curveData,
                            NamedPoint[] includedData,
                            NamedPoint[] excludedData,
                            NamedPoint[] readOnlyIncludedData,
                            NamedPoint[] readOnlyExcludedData)
        {
            // All three main arrays must be given; otherwise the earlier curve and symbol data are
            // kept and only rescaled.
            if (curveData != null && includedData != null && excludedData != null)
            {
                this.InitializeCurveData(curveData.GetLength(0));
                this._curvePoints = curveData;

                this._dataPeaks.PointsArray(curveData);
                this._includeDataPeaks.PointsArray(includedData);
                this._excludeDataPeaks.PointsArray(excludedData);
            }

            // Min starts very high and max at zero so the first trace with data sets them.
            this.XAxisDataMin = 1e50;
            this.XAxisDataMax = 0;

            // Each call overwrites start and end, so they end up holding the last non-empty
            // trace's first and last X.
            this.AddPeakData(this._dataPeaks);
            this.AddPeakData(this._includeDataPeaks);
            this.AddPeakData(this._excludeDataPeaks);

            if (readOnlyIncludedData != null)
            {
                this._readOnlyIncludeDataPeaks.PointsArray(readOnlyIncludedData);
                this.AddPeakData(this._readOnlyIncludeDataPeaks);
            }

            if (readOnlyExcludedData != null)
            {
                this._readOnlyExcludeDataPeaks.PointsArray(readOnlyExcludedData);
                AddPeakData(this._readOnlyExcludeDataPeaks);
            }

            SetTraceData(this._trace, this._dataPeaks);
            SetTraceData(this._includeSymbolTrace, this._includeDataPeaks);
            SetTraceData(this._excludeSymbolTrace, this._excludeDataPeaks);
            if (readOnlyIncludedData != null)
            {
                SetTraceData(this._readOnlyIncludeSymbolTrace, this._readOnlyIncludeDataPeaks);
            }

            if (readOnlyExcludedData != null)
            {
                SetTraceData(this._readOnlyExcludeSymbolTrace, this._readOnlyExcludeDataPeaks);
            }

            // Y normalisation runs from the first curve point's Y to the last one's, so the curve
            // is expected to be in X order.
            if (this._dataPeaks != null && this._dataPeaks.Length > 0)
            {
                this.SetNormalization(NormalMode.Absolute, this._dataPeaks[0].Y, this._dataPeaks[this._dataPeaks.Length - 1].Y);
            }
        }

        private static void SetTraceData(XYTrace trace, XYTraceData data)
        {
            trace.SetPeaks(data);
            // An empty trace keeps its previous scaling.
            if (data.Length > 0)
            {
                trace.SetScalingMode(NormalMode.Absolute, data[0].Y, data[data.Length - 1].Y);
            }
        }

        private static void SetTraceData(SymbolTrace trace, NamedPointArray data)
        {
            trace.SetPeaks(data);
            if (data.Length > 0)
            {
                trace.SetScalingMode(NormalMode.Absolute, data[0].Y, data[data.Length - 1].Y);
            }
        }

        private void AddPeakData(IXYData dataPeaks)
        {
            if (dataPeaks.Length > 0)
            {
                this.XAxisDataStart = dataPeaks.X(0);
                this.XAxisDataEnd = dataPeaks.X(dataPeaks.Length - 1);
                this.XAxisDataMin = Math.Min(this.XAxisDataMin, this.XAxisDataStart);
                this.XAxisDataMax = Math.Max(this.XAxisDataMax, this.XAxisDataEnd);
            }
        }

        /// <summary>
        /// Init the data range by using the xmin and xmax of the test data points.
        /// </summary>
        public void InitializeDataRange()
        {
            this.Range = new DoubleRange(0.0,
                                         (this._dataPeaks != null && this._maxCurvePoints > 0)
                                             ? this._dataPeaks[this._maxCurvePoints - 1].X
                                             : 100.0);
            this.PercentYScale = false;
        }

        /// <summary>
        /// Sets the screen text headings on the screen
        /// </summary>
        /// <param name="componentName">The title text to AddData in red.</param>
        /// <param name="subheading">The secondary line - in black - capable of spanning several
        /// lines.</param>
        /// <param name="xAxisLabel">X axis label name</param>
        /// <param name="yAxisLabel">Y Axis label name</param>
        public void SetOrnamentation(string componentName, string subheading, string xAxisLabel, string yAxisLabel)
        {
            var xAxisname = xAxisLabel;

            // Example "Relative Response Ratio (Area Count Ratio)";
            var yAxisname = yAxisLabel;

            // Example "Response Ratio = Area (Component) / Area (Internal Standard) * ISTD Amount *
            // Dilution";
            this.XAxisName = xAxisname;
            this.ShowXAxis = true;
            this.XNameFrequency = Named.Always;

            this.SetYAxis(true, yAxisname, Named.Always, NameIndex.RelativeNameIndex);

            // The subheading is split into pieces of at most 60 characters, each on its own line
            // below the title.
            var headingStrings = StringSplit.SplitString(subheading, 60);
            TextBlock topline;
            if (headingStrings != null && headingStrings.Count > 0)
            {
                // One extra row is reserved for the component name at row 0.
                topline = new TextBlock(60, headingStrings.Count + 1, this.GraphFont);
                var textLine = 1;
                foreach (var s in headingStrings)
                {
                    topline.Add(s, -1002, textLine, Color.Black, true);
                    textLine++;
                }
            }
            else
            {
                topline = new TextBlock(60, 1, this.GraphFont);
            }

            // The title is always added at row 0, even when there is no subheading.
            topline.Add(componentName, -1002, 0, Color.Red, true);

            this.SetTopHeader(topline);
        }

        /// <summary>
        /// Make a copy of this object.
        /// </summary>
        /// <returns>PlotBase new object</returns>
        public override object Clone()
        {
            return new CalibrationCurvePlot(this);
        }

        /// <summary>
        /// Draws this calibration curve.
        /// </summary>
        /// <param name="graphics">The target for this calibration curve.</param>
        public override void Draw(Graphics graphics)
        {
            this.UpdateRangePlotLimits();
            this.SetAxes(true, true);
            this.SetTracesMustJoin(false);
            this.SetExtraXAxes(false);
            this.SetAnnotation();
            // Cursor lookups are cleared before each paint.
            if (this.CursorTranslator != null)
            {
                this.CursorTranslator.Clear();
            }

            // An internal standard plot hides the fitted curve by drawing it transparent; the
            // symbols are still drawn.
            this._trace.TraceColor = this.IsInternalStandard ? Color.Transparent : this.FittedCurveTraceColor;
            base.Draw(graphics);
        }

        /// <summary>
        /// Add cross hairs at the calculated position to the calibration plot.
        /// </summary>
        /// <param name="addMarker">true to AddData to the calibration Plot</param>
        /// <param name="x">X Position of the point</param>
        /// <param name="y">Y Position of the point</param>
        public void AddCalculatedAmountMarker(bool addMarker, double x, double y)
        {
            // Both coordinates must be positive; anything else, or addMarker false, removes all
            // markers instead.
            if (addMarker && x > 0 && y > 0)
            {
                // The two lines make the cross-hair: one up from the X axis and one across from
                // the Y axis, meeting at (x, y).
                this.AddLineMarker(x, 0, x, y);
                this.AddLineMarker(0, y, x, y);
            }
            else
            {
                this.ClearMarkers();
            }
        }

        private void AddLineMarker(double xStart, double yStart, double xEnd, double yEnd)
        {
            this.AddMarker(new GraphicMarker
                               {
                                   MarkerStyle = GraphicMarker.Style.Line,
                                   IntensityScale = GraphicMarker.ScaleType.Absolute,
                                   StartIntensity = yStart,
                                   EndIntensity = yEnd,
                                   StartPosition = xStart,
                                   EndPosition = xEnd,
                                   Outline = true,
                                   Fill = false,
                                   LineColor = this.MarkerColor,
                                   FillColor = Color.Empty,
                                   SymbolAtMarkerEnds = new Symbol(Symbol.SymbolType.None),
                                   FillDirection = GraphicMarker.FillDirectionType.FillUp,
                                   GroupName = string.Empty
                               });
        }

        /// <summary>
        /// Adds a text line to the plot.  It will be drawn potentially overlapped with other
        /// labels.
        /// If you want them positioned, then you'll need to use multiple text labels, with each
        /// having 1 line in it instead of one label with multiple lines.
        /// </summary>
        /// <param name="lineText">The text to AddData.</param>
        /// <param name="position">The position on screen (in X axis units) to draw the text label
        /// at</param>
        /// <param name="intensity">The position on the screen (in Y axis units) to place the bottom
        /// left of the text label.</param>
        public void AddTextLabel(string lineText, double position, double intensity)
        {
            // All labels are added to the first annotation, creating one when none exist.
            var txt = this.AnnotationList.Count == 0 ? new TextLabel() : this.AnnotationList[0];

            txt.AddNewLabel(
                new PeakLabel
                    {
                        LineList = new[] { lineText },
                        Lines = 1,
                        Priority = this.TextLabelPriority,
                        XAnchor = this._xTextAnchor,
                        YAnchor = this._yTextAnchor,
                        TextAlign = this.TextAlign,
                        AboveGraph = this.TextAboveGraph,
                        Boxed = this.IsBoxed,
                        Rotated = this.IsRotated,
                        Position = position,
                        Intensity = intensity,
                        HasPointerLine = this._textPointerPresent,
                        EndPosition = this._textLabelEndPosition,
                        EndIntensity = this._textLabelEndIntensity
                    });
            this.AddAnnotation(txt);
            this._trace.AddAnnotation(txt);
        }

        /// <summary>
        /// Used in conjunction with the AddTextLabel method to turn the straight-line printing on
        /// or off and set the true end point.
        /// </summary>
        /// <param name="isPointer">True to indicate that a pointer line should be drawn.</param>
        /// <param name="endPosition">The X axis position at which the pointer line should end.</param>
        /// <param name="endIntensity">The Y axis position at which the pointer line should end.</param>
        public void SetTextPointer(bool isPointer, double endPosition, double endIntensity)
        {
            // These settings apply to labels added later, not to those added already.
            this._textPointerPresent = isPointer;
            this._textLabelEndPosition = endPosition;
            this._textLabelEndIntensity = endIntensity;
        }

        /// <summary>
        /// Gets or sets the radius of all symbols in inches.
        /// </summary>
        public double SymbolSize
        {
            // Reports only the included size, which can differ from the others if they were set
            // separately.
            get => this.IncludedSymbolSize;

            set
            {
                IncludedSymbolSize = value;
                ExcludedSymbolSize = value;
                ReadOnlyIncludedSymbolSize = value;
                ReadOnlyExcludedSymbolSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the radius of the included symbols in inches.
        /// </summary>
        public double IncludedSymbolSize
        {
            get => this.IncludeSymbolTrace.SizeInInches;

            set
            {
                // Values outside the range are ignored without error, so the old size stays.
                if (value > MinSymbolMultiplier && value < MaxSymbolMultiplier)
                {
                    this.IncludeSymbolTrace.SizeInInches = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the radius of the excluded symbols in inches.
        /// </summary>
        public double ExcludedSymbolSize
        {
            get => this.ExcludeSymbolTrace.SizeInInches;
            set
            {
                if (value > MinSymbolMultiplier && value < MaxSymbolMultiplier)
                {
                    this.ExcludeSymbolTrace.SizeInInches = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the radius of the included symbols in inches.
        /// </summary>
        public double ReadOnlyIncludedSymbolSize
        {
            get => this.ReadOnlyIncludeSymbolTrace.SizeInInches;

            set
            {
                if (value > MinSymbolMultiplier && value < MaxSymbolMultiplier)
                {
                    this.ReadOnlyIncludeSymbolTrace.SizeInInches = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the radius of the excluded symbols in inches.
        /// </summary>
        public double ReadOnlyExcludedSymbolSize
        {
            get => this.ReadOnlyExcludeSymbolTrace.SizeInInches;
            set
            {
                if (value > MinSymbolMultiplier && value < MaxSymbolMultiplier)
                {
                    this.ReadOnlyExcludeSymbolTrace.SizeInInches = value;
                }
            }
        }

        /// <summary>
        /// Sets the symbol types of all 4 symbol traces.
        /// </summary>
        /// <param name="symbolType">symbol type - will be the same for all traces</param>
        public void SetSymbolType(Symbol.SymbolType symbolType)
        {
            var includeSymbol = new Symbol(symbolType);
            var excludeSymbol = new Symbol(symbolType);
            // Only the include symbols are filled; the exclude symbols are drawn as outlines.
            includeSymbol.FillSymbol = true;
            var readOnlyIncludeSymbol = new Symbol(symbolType);
            var readOnlyExcludeSymbol = new Symbol(symbolType);
            readOnlyIncludeSymbol.FillSymbol = true;

            this.IncludeSymbolTrace.SymbolToDraw = includeSymbol;
            this.ExcludeSymbolTrace.SymbolToDraw = excludeSymbol;
            this.ReadOnlyIncludeSymbolTrace.SymbolToDraw = readOnlyIncludeSymbol;
            this.ReadOnlyExcludeSymbolTrace.SymbolToDraw = readOnlyExcludeSymbol;
        }

        /// <summary>
        /// Gets or sets the symbol used to draw the included symbols.
        /// </summary>
        public ISymbol IncludedSymbol
        {
            get => this.IncludeSymbolTrace.SymbolToDraw;

            set => this.IncludeSymbolTrace.SymbolToDraw = value;
        }

        /// <summary>
        /// Gets or sets the symbol used to draw the Excluded symbols.
        /// </summary>
        public ISymbol ExcludedSymbol
        {
            get => this.ExcludeSymbolTrace.SymbolToDraw;
            set => this.ExcludeSymbolTrace.SymbolToDraw = value;
        }

        /// <summary>
        /// Gets or sets the symbol used to draw the Readonly(grey) included symbols.
        /// </summary>
        public ISymbol ReadOnlyIncludedSymbol
        {
            get => this.ReadOnlyIncludeSymbolTrace.SymbolToDraw;

            set => this.ReadOnlyIncludeSymbolTrace.SymbolToDraw = value;
        }

        /// <summary>
        /// Gets or sets the symbol used to draw the Readonly(grey) Excluded symbols.
        /// </summary>
        public ISymbol ReadOnlyExcludedSymbol
        {
            get => this.ReadOnlyExcludeSymbolTrace.SymbolToDraw;

            set => this.ReadOnlyExcludeSymbolTrace.SymbolToDraw = value;
        }

        /// <summary>
        /// Sets the color of all symbols.
        /// </summary>
        /// <param name="color">Color of all lines and fills</param>
        public void SetSymbolColor(Color color)
        {
            this.IncludedSymbolColor = color;
            this.ExcludedSymbolColor = color;
            this.ReadOnlyIncludedSymbolColor = color;
            this.ReadOnlyExcludedSymbolColor = color;
        }

        /// <summary>
        /// Gets or sets the color of the included symbols.
        /// </summary>
        public Color IncludedSymbolColor
        {
            get => this.IncludeSymbolTrace.SymbolColor;

            set
            {
                this.IncludeSymbolTrace.SymbolColor = value;
                // Included symbols are filled, so their fill colour follows the outline colour;
                // excluded ones set the outline only.
                this.IncludeSymbolTrace.FillColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the excluded symbols.
        /// </summary>
        public Color ExcludedSymbolColor
        {
            get => this.ExcludeSymbolTrace.SymbolColor;
            set => this.ExcludeSymbolTrace.SymbolColor = value;
        }

        /// <summary>
        /// Gets or sets the color of the Readonly(grey) included symbols.
        /// </summary>
        public Color ReadOnlyIncludedSymbolColor
        {
            get => this.ReadOnlyIncludeSymbolTrace.SymbolColor;

            set
            {
                this.ReadOnlyIncludeSymbolTrace.SymbolColor = value;
                this.ReadOnlyIncludeSymbolTrace.FillColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the Readonly(grey) excluded symbols.
        /// </summary>
        public Color ReadOnlyExcludedSymbolColor
        {
            get => this.ReadOnlyExcludeSymbolTrace.SymbolColor;
            set => this.ReadOnlyExcludeSymbolTrace.SymbolColor = value;
        }

        /// <summary>
        /// Gets the included symbol trace.
        /// </summary>
        public ISymbolTrace IncludeSymbolTrace => this._includeSymbolTrace;

        /// <summary>
        /// Gets the excluded symbol trace.
        /// </summary>
        public ISymbolTrace ExcludeSymbolTrace => this._excludeSymbolTrace;

        /// <summary>
        /// Gets the readonly included symbol trace.
        /// </summary>
        public ISymbolTrace ReadOnlyIncludeSymbolTrace => this._readOnlyIncludeSymbolTrace;

        /// <summary>
        /// Gets the readonly excluded symbol trace.
        /// </summary>
        public ISymbolTrace ReadOnlyExcludeSymbolTrace => this._readOnlyExcludeSymbolTrace;

        /// <summary>
        /// Gets or sets a value indicating whether internal standard plot.
        /// </summary>
        public bool IsInternalStandard { get; set; }

        /// <summary>
        /// Updates the annotation 
        /// </summary>
        public void SetAnnotation()
        {
            // Every trace gets the whole plot's label list again, so labels are not added twice
            // across repeated draws.
            if (this._traceList != null)
            {
                foreach (var trace in this._traceList)
                {
                    trace.ClearAnnotation();
                    foreach (var textLabel in this.AnnotationList)
                    {
                        trace.AddAnnotation(textLabel);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the label rotation and boxingflags for the text labels.
        /// </summary>
        /// <param name="rotated">Text labels are rotated if true</param>
        /// <param name="box">Text labels are boxed if true</param>
        public void SetLabelSettings(bool rotated, bool box)
        {
            this.IsBoxed = box;
            this.IsRotated = rotated;
        }

        private void CreateGraphFromTraceList()
        {
            // The fitted curve is first in the list, ahead of the four symbol traces.
            this._traceList = new List<TraceBase>(5) { this._trace, this._includeSymbolTrace, this._excludeSymbolTrace, this._readOnlyIncludeSymbolTrace, this._readOnlyExcludeSymbolTrace };
            this.CreateGraph(this._traceList.AsReadOnly());
            this.SetTraces(this._traceList.AsReadOnly());
        }
    }
}
