using System;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore.Plotters
{
    /// <summary>
    /// Encapsulates a new XyPlotter that is compatible with AnnotationManager and GraphicMarkerManager
    /// </summary>
    public class XyPlotter : PlotterBase<XYGraphPlot>, IXyPlotter
    {
        /// <summary>
        /// The annotation and marker managers are created once and never replaced;
        /// DataUpdateComplete rebinds them to the current plot after every data load.
        /// </summary>
        private readonly AnnotationManager _annotationManager = new AnnotationManager();
        private readonly GraphicMarkerManager _markerManager = new GraphicMarkerManager();
        private HeadingManager _headerManager = new HeadingManager();
        /// <summary>
        /// Trace id whose intensity was recorded as the largest in AddTraces; DataUpdateComplete
        /// copies it into the selected trace, so the position marker is drawn on that trace.
        /// </summary>
        private int _traceIdForMaxIntensity;
        /// <summary>
        /// Starts at 1.0, and AddTraces only replaces it with a value greater than itself, taken
        /// from the largest Y value of each added trace.
        /// </summary>
        private double _maxIntensity = 1.0;

        private double _maxPlotX;
        /// <summary>
        /// The min fields start high and the max fields start low so the first real value would
        /// replace them; Draw applies them only while the matching update flag is set.
        /// </summary>
        private double _minPlotX = 100000.0;
        private double _minPlotAbsY = 100000.0;
        private double _maxPlotAbsY = 1.0;
        /// <summary>
        /// Both update flags are cleared by DataUpdateComplete and by Draw after use, so a stored
        /// range reaches the plot once at most.
        /// </summary>
        private bool _updateRangeScale;
        private bool _updateIntensityScale;
        private bool _plotIsSelected;
        private int _selectedTrace;
        private readonly CursorInput _cursorInput = new CursorInput();
        /// <summary>
        /// Whether to include the series name in the legend text.
        /// </summary>
        public bool IncludeSeriesNamesInLegend { get; set; } = true;
        /// <summary>
        /// True after any marker update other than RemoveAll.
        /// </summary>
        bool _pendingMarker;
        /// <summary>
        /// XPositionMarkerName
        /// </summary>
        protected const string XPositionMarkerName = "XPositionMarker";

        /// <summary>
        /// Initializes a new instance of the XyPlotter class.
        /// </summary>
        public XyPlotter()
        {
            // Font sizes are passed to Plot.SetFontAttributes in DataUpdateComplete, so changes
            // made after construction apply only from the next data load.
            DisplayXPositionMarker = true;
            FontFamilyName = "Arial";
            MinimumFontSize = .13;
            MaximumFontSize = .16;
            LegendPosition = HeadingManager.HeaderPosition.Top;
            LegendWidth = 10;
            CategoryGraphMinWidth = 15;
            // Background is filled only when still null, so a value already set by the base class
            // is kept.
            if (null == Background)
                Background = PlotBrush.White;
        }
        /// <summary>
        /// The plot object
        /// </summary>
        public GraphPlotBase PlotBase { get { return Plot; } }
        /// <summary>
        /// Gets the plot control
        /// </summary>
        public XYGraphPlot XYPlot { get { return Plot; } }
        /// <summary>
        /// Gets or sets the Color of the Border when the Control is unselected
        /// </summary>
        [System.ComponentModel.Description("Color of the Border when the Control is unselected")]
        public PlotColor UnselectedBorderColor { get; set; }
        /// <summary>
        /// Gets or sets the Color of the Border when the Control is selected
        /// </summary>
        [System.ComponentModel.Description("Color of the Border when the Control is selected")]
        public PlotColor SelectedBorderColor { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether to display X Position marker.
        /// </summary>
        [System.ComponentModel.Description("Flag whether to display X Position marker")]
        public bool DisplayXPositionMarker { get; set; }
        /// <summary>
        /// Gets or sets X Position Marker Position.
        /// </summary>
        [System.ComponentModel.Description("X position where to display X Position marker")]
        public double XPositionMarkerPosition { get; set; }
        /// <summary>
        /// Gets or sets XYPlotStyle of the plot object.
        /// </summary>
        public XYGraphBase.Style PlotStyle
        {
            get { return Plot.XYPlotStyle; }
            set { Plot.XYPlotStyle = value; }
        }
        /// <summary>
        /// Gets or sets EmptyScaleHandling.
        /// </summary>
        [System.ComponentModel.Description("Handling of auto scale Y axis, with no data range")]
        public EmptyScaleMode EmptyScaleHandling
        {
            get { return Plot.EmptyScaleHandling; }
            set { Plot.EmptyScaleHandling = value; }
        }
        /// <summary>
        /// Color of the Axis grid lines through zero (when enhanced)
        /// </summary>
        [System.ComponentModel.Description("Color of the Axis grid lines through zero (when enhanced)")]
        public PlotColor AxisGridLineZeroColor
        {
            get { return Plot.AxisGridLineZeroColor; }
            set { Plot.AxisGridLineZeroColor = value; }
        }
        /// <summary>
        /// Thickness of the Axis grid lines through zero (when enhanced)
        /// </summary>
        [System.ComponentModel.Description("Thickness of the Axis grid lines through zero (when enhanced)")]
        public float AxisGridZeroLineThickness
        {
            get { return Plot.AxisGridZeroLineThickness; }
            set { Plot.AxisGridZeroLineThickness = value; }
        }

        /// <summary>
        /// Enhancement of Axis grid lines at 0,0
        /// </summary>
        [System.ComponentModel.Description("Enhancement of Axis grid lines at 0,0")]
        public bool AxisGridLinesEnhanceZero
        {
            get { return Plot.AxisGridLinesEnhanceZero; }
            set { Plot.AxisGridLinesEnhanceZero = value; }
        }
        /// <summary>
        /// Horizontal axis grid lines
        /// </summary>
        [System.ComponentModel.Description("Horizontal axis grid lines")]
        [System.ComponentModel.DefaultValue(false)]
        public bool HorizontalGridLines
        {
            get { return Plot.HorizontalGridlines; }
            set { Plot.HorizontalGridlines = value; }
        }
        /// <summary>
        /// Vertical axis grid lines
        /// </summary>
        [System.ComponentModel.Description("Vertical axis grid lines")]
        [System.ComponentModel.DefaultValue(false)]
        public bool VerticalGridLines
        {
            get { return Plot.VerticalGridlines; }
            set { Plot.VerticalGridlines = value; }
        }
        /// <summary>
        /// Sparse axis grid lines. When axis grid lines are enabled, reduces the frquency of grid lines
        /// </summary>
        [System.ComponentModel.Description("Sparse axis grid lines. When axis grid lines are enabled, reduces the frquency of grid lines")]
        [System.ComponentModel.DefaultValue(false)]
        public bool SparseGridLines
        {
            get { return Plot.SparseGridlines; }
            set { Plot.SparseGridlines = value; }
        }
        /// <summary>
        /// PeakLabel plot with X data values
        /// </summary>
        [System.ComponentModel.Description("PeakLabel plot with X data values")]
        public bool LabelX
        {
            get { return Plot.LabelX; }
            set { Plot.LabelX = value; }
        }
        /// <summary>
        /// Gets or sets legend position
        /// </summary>
        [System.ComponentModel.Description("Location of legend")]
        public HeadingManager.HeaderPosition LegendPosition { get; set; }
        /// <summary>
        /// Gets or sets legend width 
        /// </summary>
        [System.ComponentModel.Description("Width of legend when legend is left or right")]
        public int LegendWidth { get; set; }
        /// <summary>
        /// Gets or sets graph width
        /// </summary>
        [System.ComponentModel.Description("Width of graph for category style plot, when legend is left or right.")]
        public int CategoryGraphMinWidth { get; set; }

        /// <summary>
        /// Initialize Plot
        /// </summary>
        public void InitializePlot()
        {
            _cursorInput.Clear();
        }
        /// <summary>
        /// Function called when Data update is complete
        /// </summary>
        public void DataUpdateComplete()
        {
            // Select the trace recorded with the largest intensity so that AddXPositionMarker
            // draws on it at the next Draw.
            _selectedTrace = _traceIdForMaxIntensity;
            Plot.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
            Plot.TitleAtRight = true;
            Plot.SpaceAtRight = 10;
            
            Plot.AssignCursorInput(_cursorInput);
            // Every data load resets the border to the unselected color, even though
            // _plotIsSelected keeps its old value, so the border and ActiveSelection can disagree
            // until the next toggle.
            Plot.SetBorderAttributes(true, UnselectedBorderColor, true);
            // The managers are readonly and always created, so these checks always pass; the
            // assignment has to follow each load so the managers point at the current plot.
            if (_annotationManager != null)
            {
                _annotationManager.GraphPlot = Plot;
            }
            if (_markerManager != null)
            {
                _markerManager.GraphPlot = Plot;
            }
            // A load discards any pending range or intensity rescale, so the plot's own scaling
            // applies.
            _updateRangeScale = false;
            _updateIntensityScale = false;
        }
        /// <summary>
        /// Creates Category plot
        /// </summary>
        /// <param name="categories">List of string values, describing each set of data</param>
        /// <param name="dataSeries">array of Data Series, containing data to be plotted</param>
        /// <param name="chartTitle">title to be displayed at top of the chart</param>
        /// <param name="legendTextColor">Color of the text to be displayed in the legend</param>
        /// <param name="setStyles">Flag to indicate to set Category chart style.</param>
        /// <param name="margin">X-Margin</param>
        /// <param name="numericPositions">x coordinates for the data, optional. The course of the axis marks.</param>
        public void CreateCategoryPlot(string[] categories, DataSeries[] dataSeries, string chartTitle, PlotColor legendTextColor, bool setStyles, double margin, double[] numericPositions = null)
        {
            // All series must have exactly categories.Length values; a mismatch throws before any
            // trace list is cleared, but the colour, dash and thickness lists may already be
            // partly rebuilt.
            if (categories == null)
                throw new ArgumentNullException("categories");
            if (dataSeries == null)
                throw new ArgumentNullException("dataSeries");
            int length = categories.Length;
            // These styles make the series overlap on one flat chart, scaled as a percentage of
            // the largest displayed value, with every series on the same scale.
            if (setStyles)
            {
                Overlay = true;
                Elevation = 0;
                DrawBackdrop = false;
                BaseMode = BaseMode.LargestDisplayed;
                NormalMode = NormalMode.PercentBase;
                PercentYScale = false;
                ScaleAllSame = true;
            }
            double[][] pointsY = new double[dataSeries.Length][];
            // The three style lists are rebuilt in series order, so index i in each list belongs
            // to series i.
            Plot.TraceColors.Clear();
            TraceDashStyle.Clear();
            TraceThickness.Clear();
            for (int i = 0; i < dataSeries.Length; i++)
            {
                double[] values = dataSeries[i].DataValues;
                if (values.Length != length)
                    throw new ArgumentException("Data series must have same length", "dataSeries");
                pointsY[i] = values;
                Plot.TraceColors.Add(dataSeries[i].LineColor);
                TraceDashStyle.Add(dataSeries[i].LineStyle);
                TraceThickness.Add((float)dataSeries[i].LineThickness);
            }
            // Order matters here: clear the traces, build the legend, add the line traces (which
            // also run DataUpdateComplete), and only then add the symbol traces, so the symbol
            // traces come after the line traces.
            XYPlot.ClearTraceList();
            CreateLegend(dataSeries, chartTitle, legendTextColor);
            AddCategoryPlotTraces(categories, pointsY, margin, numericPositions);
            AddCategoryTraces(dataSeries);
            // With numeric positions, the axis shows numeric values; otherwise the category labels
            // are placed at the integer positions 0..n-1.
            if(numericPositions == null)
            {
                XYPlot.EnableCategoryAxis(0, categories);
            }
            ResetScaling();
        }
        /// <summary>
        /// Create Category plot, display a x axis label at a regularized interval
        /// </summary>
        /// <param name="categories">List of string values, describing each set of data</param>
        /// <param name="dataSeries">array of data arrays, containing data to be plotted</param>
        /// <param name="margin">X-Margin</param>
        public void CreateCategoryPlot(string[] categories, double[][] dataSeries, double margin)
        {
            // This overload keeps the current styles and legend and resets no scaling; it only
            // swaps the traces and the category axis.
            if (categories == null)
                throw new ArgumentNullException("categories");
            if (dataSeries == null)
                throw new ArgumentNullException("dataSeries");
            int length = categories.Length;
            foreach (double[] values in dataSeries)
            {
                if (values.Length != length)
                    throw new ArgumentException("Data series must have same length", "dataSeries");
            }
            XYPlot.ClearTraceList();
            AddCategoryPlotTraces(categories, dataSeries, margin);
            XYPlot.EnableCategoryAxis(0, categories);
        }
        /// <summary>
        /// Adds traces directly from the arrays
        /// </summary>
        /// <param name="pointsX">the X or range values</param>
        /// <param name="pointsY">the Y or intensity values</param>
        /// <param name="numberOfPlots">the number of plots to process</param>
        /// <returns>Number of traces added</returns>
        public int AddTraces(double[][] pointsX, double[][] pointsY, int numberOfPlots)
        {
            // Returns the id of the last trace added, or -1 when nothing was added, so the value
            // is not a count despite the summary.
            int id = -1;
            if (pointsY != null)
            {
                // numberOfPlots must not exceed either array's length, and each Y array must be at
                // least as long as its X array, or the indexing throws.
                if (pointsX != null)
                {
                    for (int plotIndex = 0; plotIndex < numberOfPlots; plotIndex++)
                    {
                        double[] chroIn = pointsY[plotIndex];
                        double[] chroRange = pointsX[plotIndex];
                        int chroLength = chroRange.Length;
                        // The point count follows the X array, so extra Y values are ignored.
                        XYPoint[] points = new XYPoint[chroLength];
                        double traceMax = -1.0E+50;
                        for (int index = 0; index < chroLength; index++)
                        {
                            points[index].Y = chroIn[index];
                            if (chroIn[index] > traceMax)
                                traceMax = chroIn[index];
                            points[index].X = chroRange[index];
                        }
                        XYTraceData trace = new XYTraceData();
                        trace.PointsArray(points);
                        id = Plot.AddTrace(trace, false, string.Empty);
                        // Record this trace when its largest value exceeds the largest seen so far.
                        if (traceMax > _maxIntensity)
                        {
                            _maxIntensity = traceMax;
                            // AddTrace returns -1; the new trace's id is its index in TraceList.
                            _traceIdForMaxIntensity = Plot.TraceList.Count - 1;
                        }
                    }
                }
            }
            return id;
        }

        /// <summary>
        /// Reset all the traces on the plot.
        /// </summary>
        public void RemoveAllTraces()
        {
            Plot.ClearTraceList();
        }

        /// <summary>
        /// Handles the Toggle graph selection.
        /// </summary>
        public void TogglePlotSelection()
        {
            if (Plot != null)
            {
                // The flag flips only when a plot exists, so ActiveSelection matches the border
                // color set here.
                _plotIsSelected = !_plotIsSelected;
                Plot.BorderColor = _plotIsSelected ? SelectedBorderColor : UnselectedBorderColor;
            }
        }

        /// <summary>
        /// Order matters: annotations, any pending range and intensity rescale, then the position
        /// marker (which reads the selected trace's range), then the header, and the plot is drawn
        /// last.
        /// </summary>
        internal void Draw(PlotRectangle rect, IPlotRender graphics)
        {
            if (Plot != null)
            {
                SetAnnotation();
                if (_updateRangeScale)
                {
                    Plot.Range = new DoubleRange(_minPlotX, _maxPlotX);
                    _updateRangeScale = false;
                }
                if (_updateIntensityScale)
                {
                    Plot.SetIntensityRange(_minPlotAbsY, _maxPlotAbsY);
                    // Reselect the trace after the intensity change so the selection stays on the
                    // trace chosen at load time.
                    Plot.SelectTrace(_selectedTrace);
                    _updateIntensityScale = false;
                }

                if (DisplayXPositionMarker)
                {
                    // The marker is removed and rebuilt on every draw, so changes to
                    // XPositionMarkerPosition show up without an explicit refresh.
                    AddXPositionMarker();
                }

                _headerManager.SetHeader();
                Plot.RectangleRegion = rect;
                Plot.Draw(graphics);
            }
        }

        /// <summary>
        /// Raised when the scaling of the graph is reset.
        /// </summary>
        public event EventHandler<EventArgs> GraphResetScaling;
        private void OnResetScaling(EventArgs e)
        {
            if (GraphResetScaling != null)
                GraphResetScaling(this, e);
        }
        /// <summary>
        /// Handles the Pan.
        /// </summary>
        /// <param name="percentage">scroll percentage.</param>
        /// <param name="forward">Flag indicating forward or backward</param>
        public void Pan(double percentage, bool forward)
        {
            // A percentage of -1 is a sentinel meaning toggle pan mode; no panning happens in that
            // call.
            if (percentage == -1)
            {
                _panEnabled = !_panEnabled;
                return;
            }
            if (Plot != null)
            {
                Plot.PanXRange(percentage, forward);
            }
        }
        /// <summary>
        /// Handles scrolling based on the start and end range.
        /// </summary>
        /// <param name="startRange">Start Range.</param>
        /// <param name="endRange">End range.</param>
        public void Pan(double startRange, double endRange)
        {
            if (Plot != null)
            {
                Plot.PanXRange(startRange, endRange);
            }
        }
        /// <summary>
        /// Handles the adding or deleting of an annotation.
        /// </summary>
        /// <param name="attribute">Attributes describing the annotation.</param>
        public void UpdateAnnotation(AnnotationAttribute attribute)
        {
            if (attribute != null)
            {
                _annotationManager.AnnotationUpdate(attribute);
            }
        }

        /// <summary>
        /// Handles the adding or deleting of a graphic marker.
        /// </summary>
        /// <param name="attribute">Attributes describing the marker.</param>
        public void UpdateGraphicMarker(GraphicMarkerAttribute attribute)
        {
            if (attribute != null)
            {
                // Set before the manager processes the update, so the flag follows the requested
                // action even if the update itself does nothing.
                _pendingMarker = (attribute.Action != MarkerAction.RemoveAll);
                _markerManager.GraphicMarkerUpdate(attribute);
            }
        }
        /// <summary>
        /// Update the X Position Marker
        /// </summary>
        /// <param name="time">time</param>
        public void UpdateXPositionMarker(double time)
        {
            UpdateXPosition(time);
        }
        /// <summary>
        /// AddCategoryTraces method
        /// </summary>
        /// <param name="dataSeries">dataSeries</param>
        private void AddCategoryTraces(DataSeries[] dataSeries)
        {
            // Only series with data and a symbol type other than None get a symbol trace, placed
            // at x = 0..n-1; series without symbols add nothing here.
            foreach (DataSeries dseries in dataSeries)
            {
                XYTraceData trace = new XYTraceData();
                int length = dseries.DataValues.Length;
                if (length != 0 && dseries.Symbol != Symbol.SymbolType.None)
                {
                    XYPoint[] points = new XYPoint[length];
                    for (int index = 0; index < length; index++)
                    {
                        points[index].X = index;
                        points[index].Y = dseries.DataValues[index];
                    }
                    trace.PointsArray(points);
                    
                    double dotSize = dseries.SymbolSize;
                    // A symbol size of zero is replaced by 0.1 so the symbol stays visible.
                    if (dotSize == 0)
                        dotSize = .1;
                    // This adds to the colour list cleared in CreateCategoryPlot, so symbol
                    // colours come after the per-series line colours.
                    TraceColors.Add(dseries.SymbolColor);
                    XYPlot.AddSymbolTrace(trace, 0, true, string.Empty, new Symbol(dseries.Symbol) { FillSymbol = dseries.SymbolFilled }, dseries.SymbolColor, dseries.SymbolColor, dotSize);
                }
            }
        }
        /// <summary>
        /// CreateLegend method
        /// </summary>
        /// <param name="dataSeries">dataSeries</param>
        /// <param name="chartTitle">chartTitle</param>
        /// <param name="legendTextColor">legendTextColor</param>
        private void CreateLegend(DataSeries[] dataSeries, string chartTitle, PlotColor legendTextColor)
        {
            TextBlock legend = MakeLegend(dataSeries, chartTitle, legendTextColor);
            SetHeading(LegendPosition, legend, false, false);
            // When the legend sits at the top, MakeLegend already puts the title in it; any other
            // position gets the title as its own top heading.
            if (LegendPosition != HeadingManager.HeaderPosition.Top && !string.IsNullOrEmpty(chartTitle))
            {
                TextBlock chart = new TextBlock(50, 1.3F);
                // Size 50 and height 1.3 give the title block a fixed width; the title is centred
                // in it.
                chart.Add(chartTitle, TextBlock.CenterAlign, 0.1, legendTextColor, true);
                if (_headerManager != null)
                {
                    _headerManager.SetHeader(HeadingManager.HeaderPosition.Top, chart, false, false);
                }
            }
        }
        /// <summary>
        /// MakeLegend method
        /// </summary>
        /// <param name="dataSeries">array of DataSeries</param>
        /// <param name="chartTitle">title of chart</param>
        /// <param name="legendTextColor">color of legend text</param>
        private TextBlock MakeLegend(DataSeries[] dataSeries, string chartTitle, PlotColor legendTextColor)
        {
            string chartTitleInternal = string.Empty;
            CategoryLegend legendDescriptor = new CategoryLegend { IncludeSeriesNames = IncludeSeriesNamesInLegend };
            switch (LegendPosition)
            {
                // Top and bottom legends are fixed at width 50; left and right legends use
                // LegendWidth and keep at least CategoryGraphMinWidth for the graph.
                case HeadingManager.HeaderPosition.Top:
                    legendDescriptor.LegendWidth = 50;
                    XYPlot.SetTileMinDrawingSize(50, 10);
                    chartTitleInternal = chartTitle;
                    break;
                case HeadingManager.HeaderPosition.Bottom:
                    legendDescriptor.LegendWidth = 50;
                    XYPlot.SetTileMinDrawingSize(50, 10);
                    break;
                case HeadingManager.HeaderPosition.Right:
                    legendDescriptor.LegendWidth = LegendWidth;
                    XYPlot.SetTileMinDrawingSize(CategoryGraphMinWidth, 10);
                    XYPlot.CenterSideHeadings(true);
                    break;
                case HeadingManager.HeaderPosition.Left:
                    legendDescriptor.LegendWidth = LegendWidth;
                    XYPlot.SetTileMinDrawingSize(CategoryGraphMinWidth, 10);
                    XYPlot.CenterSideHeadings(true);
                    break;
                default:
                    // Thrown for any position not handled above, before the legend is built.
                    throw new ArgumentOutOfRangeException();
            }
            return legendDescriptor.CreateCategoryPlotLegend(dataSeries, chartTitleInternal, legendTextColor);
        }
        /// <summary>
        /// AddCategoryPlotTraces method
        /// </summary>
        /// <param name="categories">categories</param>
        /// <param name="dataSeries">dataSeries</param>
        /// <param name="margin">margin</param>
        /// <param name="numericPositions">Optional x coordinates for the data</param>
        private void AddCategoryPlotTraces(string[] categories, double[][] dataSeries, double margin, double[] numericPositions = null)
        {
            int length = categories.Length;
            double[] chroRange;

            // Numeric positions are used only when their length matches the categories; otherwise
            // they are silently replaced by 0..n-1.
            if (numericPositions != null && numericPositions.Length == length)
            {
                chroRange = numericPositions;
            }
            else
            {
                chroRange = new double[length];
                for (int index = 0; index < chroRange.Length; index++)
                {
                    chroRange[index] = index;
                }
            }

            // Every series shares the same X array instance.
            double[][] chroRanges = new double[dataSeries.Length][];
            for (int index = 0; index < chroRanges.Length; index++)
            {
                chroRanges[index] = chroRange;
            }
            AddTraces(chroRanges, dataSeries, dataSeries.Length);
            // Widen the data range by the margin on both sides so the first and last points are
            // not drawn on the plot edge; for example 5 categories with a margin of 0.5 span
            // -0.5..4.5.
            XYPlot.XAxisDataMin -= margin;
            XYPlot.XAxisDataMax += margin;
            // This already runs DataUpdateComplete, which resets the border, the selected trace
            // and the pending scale flags.
            DataUpdateComplete();
        }
        /// <summary>
        /// AddXPositionMarker method
        /// </summary>
        private void AddXPositionMarker()
        {
            // Removed by group name first so that repeated draws never pile up copies of the
            // marker.
            Plot.RemoveMarker(XPositionMarkerName);
            // The arrow spans the selected trace's full absolute intensity range at one X
            // position.
            DoubleRange range = Plot.TraceAbsoluteIntensityRange(_selectedTrace);
            GraphicMarker newMarker = new GraphicMarker
            {
                MarkerStyle = GraphicMarker.Style.SingleArrowLine,
                IntensityScale = GraphicMarker.ScaleType.Absolute,
                Behind = false,
                StartIntensity = range.Low,
                EndIntensity = range.High,
                StartPosition = XPositionMarkerPosition,
                EndPosition = XPositionMarkerPosition,
                TraceMarkerDrawnOn = _selectedTrace,
                Outline = true,
                Fill = true,
                LineColor = PlotColor.Red,
                FillColor = PlotColor.Black,
                SymbolAtMarkerEnds = new Symbol(Symbol.SymbolType.None),
                IdValue = 0,
                FillDirection = GraphicMarker.FillDirectionType.FillUp,
                GroupName = XPositionMarkerName
            };
            Plot.AddMarker(newMarker);
        }
        /// <summary>
        /// UpdateXPosition method
        /// </summary>
        /// <param name="time">time</param>
        private void UpdateXPosition(double time)
        {
            // Only stores the position; the marker moves on the next Draw, and only when
            // DisplayXPositionMarker is true.
            XPositionMarkerPosition = time;

        }

        #region IXyPlotter Members
        /// <summary>
        /// Gets the Active Selection
        /// </summary>
        public bool ActiveSelection
        {
            get { return _plotIsSelected; }
        }
        /// <summary>
        /// Zoom In on the Y axis
        /// </summary>
        /// <param name="factor">factor</param>
        /// <param name="preserveZero">preserveZero</param>
        /// <param name="fromMidPoint">fromMidPoint</param>
        /// <returns>Operation success status</returns>
        public bool ZoomInY(double factor, bool preserveZero = false, bool fromMidPoint = false)
        {
            return Plot.ExpandVertical(factor, preserveZero, fromMidPoint, true);
        }

        /// <summary>
        /// Zoom Out on the y axis
        /// </summary>
        /// <param name="factor">factor</param>
        /// <param name="preserveZero">PreserveZero</param>
        /// <param name="fromMidPoint">FromMidPoint</param>
        /// <returns>Operation success status</returns>
        public bool ZoomOutY(double factor, bool preserveZero = false, bool fromMidPoint = false)
        {
            return Plot.ContractVertical(factor, preserveZero, fromMidPoint, true);
        }

        /// <summary>
        /// Zoom In Y
        /// </summary>
        /// <returns>Operation success status</returns>
        public bool ZoomInY()
        {
            return Plot.ExpandVertical();
        }
        /// <summary>
        /// Zoom Out X
        /// </summary>
        /// <returns>Operation success status</returns>
        public bool ZoomOutX()
        {
            return Plot.ContractHorizontal();
        }

        /// <summary>
        /// Zoom In X
        /// </summary>
        /// <returns>Operation success status</returns>
        public bool ZoomInX()
        {
            return Plot.ExpandHorizontal(false);
        }

        /// <summary>
        /// Zoom Out Y
        /// </summary>
        /// <returns>Operation success status</returns>
        public bool ZoomOutY()
        {
            return Plot.ContractVertical();
        }
        /// <summary>
        /// Reset Scaling
        /// </summary>
        public void ResetScaling()
        {
            Plot.ResetScaling();
            // Subscribers are told after the plot has already rescaled.
            OnResetScaling(EventArgs.Empty);
        }
        /// <summary>
        /// Invalidate Visual
        /// </summary>
        public void InvalidateVisual()
        {
        }
        /// <summary>
        /// Whether pan is enabled.
        /// </summary>
        private bool _panEnabled;
        /// <summary>
        /// Gets or sets a value indicating whether pan is enabled.
        /// </summary>
        public bool PanEnabled { get { return _panEnabled; } set { _panEnabled = value; } }
        /// <summary>
        /// Toggle Pan button.
        /// </summary>
        public void TogglePan()
        {
            _panEnabled = !_panEnabled;
        }
        /// <summary>
        /// Zoom All X
        /// </summary>
        /// <returns>Operation success status</returns>
        public bool ZoomAllX()
        {
            // Only mirrors RangeFull's result.
            if (Plot.RangeFull())
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Zoom All Y
        /// </summary>
        /// <returns>Operation success status</returns>
        public bool ZoomAllY()
        {
            if (Plot.ContractAllVertical())
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Scroll
        /// </summary>
        /// <param name="startRange">The Start Range</param>
        /// <param name="endRange">The End Range</param>
        public void Scroll(double startRange, double endRange)
        {
            Pan(startRange, endRange);
        }
        #endregion
    }
}

namespace BrimerelFisher.CommonCore.PlotCore
{
    #region Data Types

    /// <summary>
    /// Defines Axis Locations
    /// </summary>
    public enum AxisLocation
    {
        /// <summary>
        /// Auto
        /// </summary>
        Auto,
        /// <summary>
        /// Mid
        /// </summary>
        Mid,
        /// <summary>
        /// Bottom
        /// </summary>
        Below,
        /// <summary>
        /// Multiple
        /// </summary>
        Multiple
    }
    /// <summary>
    /// Axis Scale
    /// </summary>
    public enum AxisScale
    {
        /// <summary>
        /// Auto
        /// </summary>
        Auto,
        /// <summary>No Scale</summary>
        NoScale,
        /// <summary>Scaled</summary>
        Scale
    }
    /// <summary>
    /// How should the base amount according to which other peaks are percent values be computed.
    /// </summary>
    public enum BaseMode
    {
        /// <summary>Use the largest data value over the full stacking x range.
        /// The advantage is that it is simple to diagram as a horizontal line. The disadvantage
        /// is that a peak which is small in this chart (but which may be obvious in another
        /// chart with more zoom of x axis) will have low percent value and thus probably bad
        /// noise and possibly uncertainty about the reality of the peak.</summary>
        LargestDisplayed,
        /// <summary>Use the largest data value found anywhere in the underlying data, even if zoomed out.
        /// The advantage is that this is simple to diagram as a horizontal line. When zooming in
        /// the percent values for peaks only grow.  This avoids the surprise of some peaks possibly shrinking by percent.
        /// The disadvantage
        /// is that implementing this means examining all the data before rendering it perhaps by a
        /// time consuming algorithm that has to check if ULR mode is on and other things.
        /// </summary>
        LargestData,
        /// <summary>Use the largest alternative range value computed on the visible range of the x axis.
        /// The advantage is that for ChroQual like presentations, the meaning of the numbers in the chart
        /// are clear: they surround the largest possible number which is known to be on the chart.  
        /// The disadvantage is
        /// the additional complication in rendering as the underlying values don't follow on from one
        /// x range to the next, and the base mode has to be reevaluated for every pixel.  Too much of a dissonance
        /// to come out over CPU time, plus it is hard to understand as is.</summary>
        LargestAltRange
    }
    /// <summary>
    /// Defines Copy Formats
    /// </summary>
    public enum CopyFormat
    {
        /// <summary>
        /// Bitmap
        /// </summary>
        Bitmap,
        /// <summary>
        /// Enhanced Metafile
        /// </summary>
        EnhancedMetaFile,
        /// <summary>
        /// HTML
        /// </summary>
        HTML,
        /// <summary>
        /// SVG
        /// </summary>
        SVG
    }
    /// <summary>
    /// Defines Emptry Scale modes
    /// </summary>
    public enum EmptyScaleMode
    {
        /// <summary>
        /// When no data, make scale = [0..1]
        /// </summary>
        ExpandToIncludeZero,
        /// <summary>
        /// When no data, make scale = [0..1.05]
        /// </summary>
        ExpandFivePercent,
        /// <summary>
        /// When no data, make scale = [0..1.1]
        /// </summary>
        ExpandTenPercent,
        /// <summary>
        /// When no data, make scale = [0..1.5]
        /// </summary>
        ExpandFiftyPercent,
        /// <summary>
        /// When no data, make scale = [0..2]
        /// </summary>
        ExpandHundredPercent,
        /// <summary>
        /// When no data, make scale = [0..1.1]
        /// </summary>
        ExpandToIncludeZeroAndTenPercent
    }
    /// <summary>
    /// Specifies what class of font scale is informed by the font to be used for a block of text.
    /// </summary>
    public enum FontScale
    {
        /// <summary>
        /// The default font scale for the selected window
        /// </summary>
        Default,
        /// <summary>
        /// A smaller font scale than the default
        /// </summary>
        Smaller,
        /// <summary>
        /// A larger font scale than the default
        /// </summary>
        Larger,
        /// <summary>
        /// An extra large font scale than the default
        /// </summary>
        ExtraLarge,
        /// <summary>
        /// Specifies a non standard font scale with a proportion in range [0.1 .. 10]
        /// </summary>
        Specific
    }
    /// <summary>
    /// Delegate called to give instrument drivers a font to use in drawing true looking Dialog boxes consistent with window size,
    /// and the user's preferred font in the dialog.
    /// </summary>
    /// <param name="font">Font informer can indicate the font selected by the user.</param>
    internal delegate void FontNotification(PlotFont font);

    /// <summary>
    /// Delegate called with a text block.
    /// </summary>
    /// <param name="block">the text block</param>
    public delegate void Create(TextBlock block);
    #endregion
}
