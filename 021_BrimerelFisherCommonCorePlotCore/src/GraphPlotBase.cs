using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The base class for specialized instances of graph plots
    /// </summary>
    public abstract partial class GraphPlotBase : TiledGraph, ICloneable, IContractAndExpand
    {
        #region Private Fields

        private double _rightGapChars;
        private double _topGapChars;
        private double _topGapPixelAdjustment;

        private bool _noProcessBox = true;

        private Graph? _graph;

        private GraphSplit _graphSplit;

        private double _startBox;

        private double _endBox;

        private double _xaxisOffsetInCharacters;

        private Amplify _amplifier;

        private readonly List<IAnnotations> _annotationList = new List<IAnnotations>();

        private IonMarker _ionMarkers;

        private List<IonMarker> _ionMarkerList = new List<IonMarker>();

        private bool _globalYLabel;

        private bool _isPlotFromStart = true;

        private bool _isPlotToEnd = true;

        private double _alternateStart;

        private double _alternateEnd;

        private IonMarkerList _traceIonMarkerList = new IonMarkerList();
        private GraphicMarkerList _ppdEnvelopeMarkerList = new GraphicMarkerList();
        private GraphicMarkerList _annotationMarkerList = new GraphicMarkerList();

        private IPeakLabelBuilder? _peakLabelBuilderInterface;

        private bool _percentYScale;

        private bool _sharedNormalMode = true;
        private bool _sharedPercentYScale = true;
        private bool _sharedExponentialYScale = true;

        private double _labelOffsetAmount;

        private BaseMode _baseMode;

        private NormalMode _normalMode;

        private bool _scaleAllSame;

        private double _maximumYAxisValue = 100.0;

        private readonly string[] _nameForYAxis = new string[2];
        private readonly string[] _nameForZAxis = new string[2];
        private string _nameOfXAxis = null!;
        private bool _offsetXaxis;
        private PlotColor _axisNameColor = PlotColor.Black;
        private PlotColor _axisLineColor = PlotColor.Black;
        private PlotColor _axisGridLineColor = PlotColor.Transparent;
        private float _axisGridZeroLineThickness = 3.0f;
        private PlotColor _axisGridLineZeroColor = PlotColor.Transparent;
        private bool _axisGridLinesEnhanceZero;
        private bool _horizontalGridlines;
        private bool _verticalGridlines;
        private bool _sparseGridlines;
        private bool _globalYAxisLabel = true;
        private PlotColor _axisValueColor = PlotColor.Black;
        private float _axisLineThickness;
        private double _startOfXDataRange;
        private double _endOfXDataRange;
        /// <summary>
        /// Starts far above any real value so that ValidXAxisDataRange stays false until a data
        /// minimum and maximum have both been set, because the maximum starts at 0.
        /// </summary>
        private double _dataMinimumX = 1e50;
        private double _dataMaximumX;
        private bool _isXaxisSplit;
        private bool _offsetYaxis;
        private double _offsetForYAxisInCharacters;
        private bool _normalModeUpdated;
        private NormalMode _previousNormalMode;
        private MinMaxUnits _unitsOfYAxisMinMax;
        private PlotColor _amplifyLineColor = PlotColor.Black;
        private PlotColor _amplifyTextColor = PlotColor.Black;
        #endregion

        /// <summary>
        /// Gets or sets the format provider used when formatting values in the graph
        /// </summary>
        public IFormatProvider FormatProvider { get; set; } = CultureInfo.InvariantCulture;

        #region Constructors

        /// <summary>
        /// The default constructor for a graph overview
        /// </summary>
        protected GraphPlotBase()
        {
            TraceTopTitleLines = 0;
            // _graph is still null here, so the split is built without a graph. GraphPlotBaseDraw
            // attaches the graph later, before each draw.
            _graphSplit = new GraphSplit(_graph,1, false, true)
            {
                FontChanged = SetFontForChildren
            };

            SetContained(_graphSplit);

            XNameFrequency = Named.Always;
            YNameFrequency = Named.Always;
            ZAxisNameType = Named.Always;
            ShowXAxis = true;
            ShowYAxis = true;
            ShowZAxis = true;

            _xaxisOffsetInCharacters = 0.2;
            _offsetForYAxisInCharacters = 1.0;

            _endOfXDataRange = 1.0F;

            _isPlotFromStart = true;
            _isPlotToEnd = true;

            NumberOfXAxisSplits = 2;

            _topGapChars = 1.0F;

            _rightGapChars = 1.0F;

            _baseMode = BaseMode.LargestAltRange;

            _scaleAllSame = true;

            // HasNegativePeaks is still false at this point, so this always leaves the Y range at
            // 0..100 in percentage units.
            ResetNormalization();

            _noProcessBox = true;

            _percentYScale = true;
            _globalYLabel = true;

            ShowNormalizeValue = true;
        }

        /// <summary>
        /// The copy constructor for a graph overview
        /// </summary>
        /// <param name="graphReportToCopy">The graph overview to copy</param>
        protected GraphPlotBase(GraphPlotBase graphReportToCopy)
        {
            CopyFrom(graphReportToCopy);
        }

        /// <summary>
        /// Updates a graph overview to match another graph overview
        /// </summary>
        /// <param name="graphReportToCopy">The graph overview to copy</param>
        protected void CopyFrom(GraphPlotBase? graphReportToCopy)
        {
            if (graphReportToCopy == null) {return;}

            _annotationMarkerList = new GraphicMarkerList(graphReportToCopy._annotationMarkerList);
            _ppdEnvelopeMarkerList = new GraphicMarkerList(graphReportToCopy._ppdEnvelopeMarkerList);
            _ionMarkerList = new List<IonMarker>(graphReportToCopy._ionMarkerList);
            _ionMarkers = new IonMarker(graphReportToCopy._ionMarkers);

            _amplifier = new Amplify(graphReportToCopy._amplifier);

            _nameOfXAxis = graphReportToCopy._nameOfXAxis;

            _graphSplit = new GraphSplit(_graph, 1, false, true);

            CopyFrom(graphReportToCopy, _graphSplit);

            XNameFrequency = graphReportToCopy.XNameFrequency;
            YNameFrequency = graphReportToCopy.YNameFrequency;
            ZAxisNameType = graphReportToCopy.ZAxisNameType;

            ShowXAxis = graphReportToCopy.ShowXAxis;
            ShowYAxis = graphReportToCopy.ShowYAxis;
            ShowZAxis = graphReportToCopy.ShowZAxis;

            _offsetXaxis = graphReportToCopy._offsetXaxis;
            _offsetYaxis = graphReportToCopy._offsetYaxis;

            _xaxisOffsetInCharacters = graphReportToCopy._xaxisOffsetInCharacters;
            _offsetForYAxisInCharacters = graphReportToCopy._offsetForYAxisInCharacters;

            _startOfXDataRange = graphReportToCopy._startOfXDataRange;
            _endOfXDataRange = graphReportToCopy._endOfXDataRange;

            _isXaxisSplit = graphReportToCopy._isXaxisSplit;
            NumberOfXAxisSplits = graphReportToCopy.NumberOfXAxisSplits;

            _baseMode = graphReportToCopy._baseMode;
            _normalMode = graphReportToCopy._normalMode;

            _sharedNormalMode = graphReportToCopy._sharedNormalMode;
            _sharedPercentYScale = graphReportToCopy._sharedPercentYScale;
            _sharedExponentialYScale = graphReportToCopy._sharedExponentialYScale;

            _scaleAllSame = graphReportToCopy._scaleAllSame;

            YAxisMinimum = graphReportToCopy.YAxisMinimum;
            _unitsOfYAxisMinMax = graphReportToCopy._unitsOfYAxisMinMax;
            _maximumYAxisValue = graphReportToCopy._maximumYAxisValue;

            _rightGapChars = graphReportToCopy._rightGapChars;
            _topGapChars = graphReportToCopy._topGapChars;
            _topGapPixelAdjustment = graphReportToCopy._topGapPixelAdjustment;

            _isPlotFromStart = graphReportToCopy._isPlotFromStart;
            _isPlotToEnd = graphReportToCopy._isPlotToEnd;

            _amplifier.DrawFont = GraphFont;

            _nameForYAxis[0] = graphReportToCopy._nameForYAxis[0];
            _nameForYAxis[1] = graphReportToCopy._nameForYAxis[1];
            _nameForZAxis[0] = graphReportToCopy._nameForZAxis[0];
            _nameForZAxis[1] = graphReportToCopy._nameForZAxis[1];

            _noProcessBox = true;

            ExponentialYScale = graphReportToCopy.ExponentialYScale;
            MirrorStyleScale = graphReportToCopy.MirrorStyleScale;

            _percentYScale = graphReportToCopy._percentYScale;

            _globalYLabel = graphReportToCopy._globalYLabel;

            _graph = graphReportToCopy._graph;

            _dataMinimumX = graphReportToCopy._dataMinimumX;
            _dataMaximumX = graphReportToCopy._dataMaximumX;

            CursorTranslator = graphReportToCopy.CursorTranslator;

            _peakLabelBuilderInterface = graphReportToCopy._peakLabelBuilderInterface;

            TraceTopTitleLines = graphReportToCopy.TraceTopTitleLines;
            CenterTraceTopTitle = graphReportToCopy.CenterTraceTopTitle;
            _axisValueColor = graphReportToCopy._axisValueColor;
            _axisLineThickness = graphReportToCopy._axisLineThickness;
            _axisLineColor = graphReportToCopy._axisLineColor;
            _axisNameColor = graphReportToCopy._axisNameColor;
            _horizontalGridlines = graphReportToCopy._horizontalGridlines;
            _verticalGridlines = graphReportToCopy._verticalGridlines;
            ShowNormalizeValue = graphReportToCopy.ShowNormalizeValue;
            _largeTextLabelPad = graphReportToCopy._largeTextLabelPad;
        }

        /// <summary>
        /// Determines whether the object is in printing mode.
        /// </summary>
        public bool IsPrinting { get; set; }

        /// <summary>
        /// Creates a clone of the object. This is a necessary part of the ICloneable implementation. Descendant classes must
        /// override this method.
        /// </summary>
        /// <returns></returns>
        public abstract object Clone();
        #endregion

        /// <summary>
        /// Accessor for constant annotation collection  
        /// </summary>
        public ReadOnlyCollection<IAnnotations> AnnotationList
        {
            get{
                return new ReadOnlyCollection<IAnnotations>(_annotationList);
            }
        }

        #region Properties

        /// <summary>
        /// Gets or sets the amplifier object
        /// </summary>
        protected Amplify Amplifier
        {
            get { return _amplifier; }
            set { _amplifier = value;  }
        }

        /// <summary>
        /// Assessor for annotation items (peaks) 
        /// </summary>
        protected ReadOnlyCollection<IonMarker> IonMarkerList
        {
            get{
                return new ReadOnlyCollection<IonMarker>(_ionMarkerList);
            }
        }

        /// <summary>
        /// Gets or sets the ion markers object
        /// </summary>
        protected IonMarker IonMarkers
        {
            get { return _ionMarkers; }
            set { _ionMarkers = value; }
        }

        /// <summary>
        /// Gets or sets a flag indicating the global Y label mode
        /// </summary>
        protected bool GlobalYLabel
        {
            get { return _globalYLabel;}
            set  { _globalYLabel = value; }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether the plot is from the start
        /// </summary>
        protected bool IsPlotFromStart
        {
            get
            {
                return _isPlotFromStart;
            }
            set {
                _isPlotFromStart = value;
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether the plot is to the end
        /// </summary>
        protected bool IsPlotToEnd
        {
            get { return _isPlotToEnd; }
            set
            {
                _isPlotToEnd = value;
            }
        }

        /// <summary>
        /// Gets a flag indicating whether the plot is a full range plot
        /// </summary>
        public bool PlotIsFullRange
        {
            get { return _isPlotToEnd && _isPlotFromStart; }
        }

        /// <summary>
        /// Gets or sets the start of the alternate range
        /// </summary>
        protected double AlternateRangeStart
        {
            get { return _alternateStart; }
            set { _alternateStart = value;  }
        }

        /// <summary>
        /// Gets or sets the end of the alternate range
        /// </summary>
        protected double AlternateRangeEnd
        {
            get { return _alternateEnd; }
            set { _alternateEnd = value;}
        }

        /// <summary>
        /// Gets or sets the graph peak label builder interface 
        /// </summary>
        protected IPeakLabelBuilder? GraphPeakLabelBuilderInterface
        {
            get { return _peakLabelBuilderInterface; }
            set { _peakLabelBuilderInterface = value; }
        }

        /// <summary>
        /// Gets or sets a value whether the plot rectangle needs updated.
        /// </summary>
        public bool UpdatePlotRectangle
        {
            get{return _graph.UpdatePlotRectangle;}
            set { _graph.UpdatePlotRectangle = value; }
        }

        /// <summary>
        /// Gets the last calculated plot rectangle
        /// </summary>
        public PlotRectangle PlotRectangle
        {
            get { return _graph.PlotRectangle; }
        }

        /// <summary>
        /// Gets or sets the list of ions obtained from an MS scan header
        /// </summary>
        public IonMarkerList TraceIonMarkerList
        {
            get
            {
                return _traceIonMarkerList;
            }
            set { _traceIonMarkerList = value; }
        }


        /// <summary>
        /// Gets or sets the list of envelopes obtained from an MS scan centroid packet
        /// </summary>
        public GraphicMarkerList PPDEnvelopeMarkerList
        {
            get
            {

                return _ppdEnvelopeMarkerList;
            }
            set { _ppdEnvelopeMarkerList = value; }
        }

        /// <summary>
        /// Gets or sets the list of annotations
        /// </summary>
        public GraphicMarkerList AnnotationMarkerList
        {
            get
            {
                return _annotationMarkerList;
            }
            set { _annotationMarkerList = value; }
        }

        /// <summary>
        /// Used to determine if the trace is plotted with a 100% based y axis
        /// </summary>
        public bool PercentYScale
        {
            get { return _percentYScale; }
            set { _percentYScale = value; }
        }

        /// <summary>
        /// Used to determine if the trace is plotted with a based y axis
        /// </summary>
        public bool ExponentialYScale { get; set; }

        /// <summary>
        /// Used to determine if the if the y axis goes under the x axis
        /// </summary>
        public bool MirrorStyleScale { get; set; }

        /// <summary>
        /// Does the plot report contains any negative peaks?
        /// </summary>
        public bool HasNegativePeaks { get; set; }

        /// <summary>
        /// Gets or sets the maximum character shift allowed for labels
        /// </summary>
        public double GraphLabelOffsetAmount
        {
            get { return _labelOffsetAmount; }
            set { _labelOffsetAmount = value; }
        }

        #region rescaling modes

        /// <summary>
        /// How all traces relate specific to full scale
        /// </summary>
        public BaseMode BaseMode
        {
            get { return _baseMode; }
            set { _baseMode = value; }
        }

        /// <summary>
        /// Determines how the normalization mode is shared
        /// </summary>
        public NormalMode NormalMode
        {
            get { return _normalMode; }
            set { _normalMode = value; }
        }

        /// <summary>
        /// Determines whether the normalization mode is shared across all traces 
        /// </summary>
        public bool SharedNormalMode
        {
            get { return _sharedNormalMode; }
            set { _sharedNormalMode = value; }
        }

        /// <summary>
        /// Determines whether the percent scale is shared across all traces 
        /// </summary>
        public bool SharedPercentYScale
        {
            get { return _sharedPercentYScale; }
            set { _sharedPercentYScale = value; }
        }

        /// <summary>
        /// Determines whether the exponential scale is shared across all traces
        /// </summary>
        public bool SharedExponentialYScale
        {
            get { return _sharedExponentialYScale; }
            set { _sharedExponentialYScale = value; }
        }

        /// <summary>
        /// Determine if plots have all the same scale
        /// </summary>
        public bool ScaleAllSame
        {
            get { return _scaleAllSame; }
            set { _scaleAllSame = value; }
        }

        /// <summary>
        /// Gets or sets the minimum value of the Y axis
        /// </summary>
        public double YAxisMinimum { get; set; }

        /// <summary>
        /// Gets or sets the minimum value of the Y axis
        /// </summary>
        public double YAxisMaximum
        {
            get { return _maximumYAxisValue; }
            set { _maximumYAxisValue = value; }
        }

        #endregion

        /// <summary>
        /// Get the cursor translation ticket
        /// </summary>
        public CursorInput? CursorTranslator { get; set; }

        /// <summary>
        /// Determines whether the object is to be suppressed
        /// </summary>
        public bool IsSuppressed { get; set; }

        /// <summary>
        /// Gets/sets the X axis range
        /// </summary>
        public virtual DoubleRange Range
        {
            get { return new DoubleRange(_startOfXDataRange, _endOfXDataRange); }
            set { UpdateXRange(value); }
        }

        /// <summary>
        /// Gets the minimum and maximum of the data range
        /// </summary>
        public DoubleRange RangeLimits
        {
            get { return new DoubleRange(_dataMinimumX, _dataMaximumX); }
        }

        /// <summary>
        /// Gets/sets the intensity range
        /// </summary>
        public DoubleRange IntensityRange
        {
            get { return new DoubleRange(YAxisMinimum, YAxisMaximum); }
        }

        #region configurable Axis text

        /// <summary>
        /// Gets/sets the name of the X axis
        /// </summary>
        public string XAxisName
        {
            get { return _nameOfXAxis; }
            set { _nameOfXAxis = value; }
        }
        /// <summary>
        /// Gets/sets the name of the Y axis
        /// </summary>
        public ReadOnlyCollection<string> YAxisName
        {
            get
            {
                return new ReadOnlyCollection<string>( _nameForYAxis);
            }
        }

        /// <summary>
        /// Gets/sets the name of the Z axis
        /// </summary>
        public ReadOnlyCollection<string> ZAxisName
        {
            get { return new ReadOnlyCollection<string>(_nameForZAxis); }
        }

        /// <summary>
        /// Gets/sets how often the X axis is named
        /// </summary>
        public Named XNameFrequency { get; set; }

        /// <summary>
        /// Gets/sets how often the Y axis is named
        /// </summary>
        public Named YNameFrequency { get; set; }

        /// <summary>
        /// Gets/sets how often the Z axis is named
        /// </summary>
        public Named ZAxisNameType { get; set; }

        /// <summary>
        /// Gets/sets a value indicating whether the X axis is shown
        /// </summary>
        public bool ShowXAxis { get; set; }

        /// <summary>
        /// Gets/sets a value indicating whether the Y axis is shown
        /// </summary>
        public bool ShowYAxis { get; set; }

        /// <summary>
        /// Gets or sets a value indicating how an empty scale, like AverageData, should be handled
        /// </summary>
        public EmptyScaleMode EmptyScaleHandling { get; set; }

        /// <summary>
        /// Gets/sets a value indicating whether the Z axis is shown
        /// </summary>
        public bool ShowZAxis { get; set; }
        #endregion

        #region axis display settings

        /// <summary>
        /// Gets or sets the color of the axis name
        /// </summary>
        public PlotColor AxisNameColor
        {
            get { return _axisNameColor; }
            set { _axisNameColor = value; }
        }

        /// <summary>
        /// Gets or sets the color of the axis
        /// </summary>
        public PlotColor AxisLineColor
        {
            get { return _axisLineColor; }
            set { _axisLineColor = value; }
        }

        /// <summary>
        /// Gets or sets the color of the grid line
        /// </summary>
        public PlotColor AxisGridLineColor
        {
            get { return _axisGridLineColor; }
            set { _axisGridLineColor = value; }
        }

        /// <summary>
        /// Gets or sets the line thickness of the grid base line
        /// </summary>
        public bool AxisGridLinesEnhanceZero
        {
            get { return _axisGridLinesEnhanceZero; }
            set { _axisGridLinesEnhanceZero = value; }
        }

        /// <summary>
        /// Gets or sets a multiplier for the base line thickness of the grid base line
        /// </summary>
        public float AxisGridZeroLineThickness
        {
            get { return _axisGridZeroLineThickness; }
            set { _axisGridZeroLineThickness = value; }
        }

        /// <summary>
        /// Gets or sets the color of the grid base line
        /// </summary>
        public PlotColor AxisGridLineZeroColor
        {
            get { return _axisGridLineZeroColor; }
            set { _axisGridLineZeroColor = value; }
        }

        /// <summary>
        /// Gets or sets if the graph displays horizontal grid lines
        /// </summary>
        public bool HorizontalGridlines
        {
            get { return _horizontalGridlines; }
            set { _horizontalGridlines = value; }
        }

        /// <summary>
        /// Gets or sets if the graph displays vertical grid lines
        /// </summary>
        public bool VerticalGridlines
        {
            get { return _verticalGridlines; }
            set { _verticalGridlines = value; }
        }

        /// <summary>
        /// Gets or sets if the graph uses sparse grid lines
        /// </summary>
        public bool SparseGridlines
        {
            get { return _sparseGridlines; }
            set { _sparseGridlines = value; }
        }

        /// <summary>
        /// Indicates whether the Y-axis label should be displayed. 
        /// If false, only the top value is displayed.
        /// </summary>
        public bool GlobalYAxisLabel
        {
            get { return _globalYAxisLabel; }
            set { _globalYAxisLabel = value; }
        }

        /// <summary>
        /// Gets or sets the color of axis values
        /// </summary>
        public PlotColor AxisValueColor
        {
            get { return _axisValueColor; }
            set { _axisValueColor = value; }
        }

        /// <summary>
        /// Gets or sets the line thickness of axis lines
        /// </summary>
        public float AxisLineThickness
        {
            get { return _axisLineThickness; }
            set { _axisLineThickness = value; }
        }
        #endregion

        /// <summary>
        /// Gets or sets the start X value of displayed data
        /// </summary>
        public double XAxisDataStart
        {
            get { return _startOfXDataRange; }
            set { _startOfXDataRange = value; }
        }

        /// <summary>
        /// Gets or sets the minimum X value for all displayed data
        /// </summary>
        public double XAxisDataMin
        {
            get { return _dataMinimumX; }
            set { _dataMinimumX = value; }
        }

        /// <summary>
        /// Gets or sets the end X value of displayed data
        /// </summary>
        public double XAxisDataEnd
        {
            get { return _endOfXDataRange; }
            set { _endOfXDataRange = value; }
        }

        /// <summary>
        /// Gets or sets the maximum X value for all displayed data
        /// </summary>
        public double XAxisDataMax
        {
            get { return _dataMaximumX; }
            set { _dataMaximumX = value; }
        }

        /// <summary>
        /// Gets a value indicating whether we have a valid X axis data range 
        /// </summary>
        public bool ValidXAxisDataRange
        {
            get { return XAxisDataMax >= XAxisDataMin; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the X axis is split
        /// </summary>
        public bool IsXAxisSplit
        {
            get { return _isXaxisSplit; }
            set { _isXaxisSplit = value; }
        }

        /// <summary>
        /// Gets or sets the number of x axis splits
        /// </summary>
        public int NumberOfXAxisSplits { get; set; }

        #region amplification label options

        /// <summary>
        /// Gets or sets the color used to draw amplifier markers
        /// </summary>
        public PlotColor AmplifierLineColor
        {
            get { return _amplifyLineColor; }
            set { _amplifyLineColor = value; }
        }

        /// <summary>
        /// Gets or sets the color used to draw amplifier markers text
        /// </summary>
        public PlotColor AmplifierTextColor
        {
            get { return _amplifyTextColor; }
            set { _amplifyTextColor = value; }
        }

        #endregion (Amplification label options)

        /// <summary>
        /// Indicates whether the normalize value should be displayed
        /// </summary>
        public bool ShowNormalizeValue { get; set; }

        /// <summary>
        /// Gets/sets a flag that indicates whether the Y axis should be offset. If false, no offset.
        /// </summary>
        protected bool OffsetYAxis
        {
            get => _offsetYaxis;
            set => _offsetYaxis = value;
        }

        /// <summary>
        /// Gets or sets the number of lines at the top of a trace
        /// </summary>
        public int TraceTopTitleLines { get; set; }

        /// <summary>
        /// Determines whethe to center the title text for individual traces or not
        /// </summary>
        public bool CenterTraceTopTitle { get; set; }

        /// <summary>
        /// Gets or sets the offset for the Y axis.
        /// </summary>
        protected double YAxisOffsetInCharacters { get => _offsetForYAxisInCharacters; set => _offsetForYAxisInCharacters = value; }

        #endregion Properties

        #region methods

        #region PerTraceSettings

        /// <summary>
        /// Set percent scale for a particular trace
        /// </summary>
        /// <param name="hasPercentYScale"></param>
        /// <param name="trace"></param>
        public void SetPercentYScale(bool hasPercentYScale, int trace)
        {
            List<TraceBase> traces = _graph.Traces;
            int count = traces.Count;
            // An index past the end is silently ignored here, while SetExponentialYScale throws
            // for it.
            if (trace < count)
            {
                traces[trace].PercentYScale = hasPercentYScale;
            }
        }

        /// <summary>
        /// Set exponential scale for a particular trace
        /// </summary>
        /// <param name="hasExponentialYScale"></param>
        /// <param name="trace"></param>
        public void SetExponentialYScale(bool hasExponentialYScale, int trace)
        {
            List<TraceBase>? traces = _graph.Traces;
            if (traces == null)
            {
                return;
            }

            if (trace < 0 || trace >= traces.Count)
            {
                throw new ArgumentOutOfRangeException("trace");
            }

            traces[trace].ExponentialYScale = hasExponentialYScale;
        }

        /// <summary>
        /// Set custom axis for a trace
        /// </summary>
        /// <param name="trace"></param>
        /// <param name="name"></param>
        public void SetCustomAxisName(int trace, string name)
        {
            List<TraceBase> traces = _graph.Traces;
            int count = traces.Count;
            if (trace < count)
            {
                traces[trace].HasCustomUnits = true;
                traces[trace].CustomUnits = name;
            }
        }

        /// <summary>
        /// Get the custom axis name for a trace 
        /// </summary>
        /// <param name="trace"></param>
        /// <returns></returns>
        public string GetCustomAxisName(int trace)
        {
            return CustomAxisName(trace);
        }
        #endregion

        public void AddAnnotation(IAnnotations annotationItem)
        {
            _annotationList.Add(annotationItem);
        }

        public virtual void ClearAnnotation()
        {
            _annotationList.Clear();
        }

        public virtual void ClearAnnotation(string key)
        {
            if (key == null) {throw new ArgumentNullException("key");}
            List<IAnnotations> undeleted = new List<IAnnotations>(_annotationList.Count);
            // Annotations with no key are always kept. Only those whose key equals the given key
            // are removed, and the survivors keep their order.
            undeleted.AddRange(_annotationList.Where(item => item.Key == null || item.Key != key));
            _annotationList.Clear();
            _annotationList.AddRange(undeleted);
        }

        /// <summary>
        /// Sets whether to offset the  X/Y axis
        /// </summary>
        /// <param name="offsetForXAxis"></param>
        /// <param name="x"></param>
        /// <param name="offsetForYAxis"></param>
        /// <param name="y"></param>
        public void SetAxisOffsets(bool offsetForXAxis, double x, bool offsetForYAxis, double y)
        {
            _offsetXaxis = offsetForXAxis;
            _xaxisOffsetInCharacters = x;
            _offsetYaxis = offsetForYAxis;
            _offsetForYAxisInCharacters = y;
        }

        /// <summary>
        /// Sets the offset flags for the X and Y axes
        /// </summary>
        /// <param name="offsetForXAxis"></param>
        /// <param name="offsetForYAxis"></param>
        public void SetAxisOffsetsFlags(bool offsetForXAxis, bool offsetForYAxis)
        {
            _offsetXaxis = offsetForXAxis;
            _offsetYaxis = offsetForYAxis;
        }

        /// <summary>
        /// Gets whether this is an offset for X axis
        /// </summary>
        /// <returns></returns>
        public bool IsXAxisOffset()
        {
            return _offsetXaxis;
        }

        /// <summary>
        /// Gets whether this is an offset for X axis
        /// </summary>
        /// <returns></returns>
        public bool IsYAxisOffset()
        {
            return _offsetYaxis;
        }

        /// <summary>
        /// Sets the gaps to use above and right of tracesSet the gaps to use above and right of traces
        /// </summary>
        /// <param name="rightGap"></param>
        /// <param name="topGap"></param>
        public void SetLabelGaps(double rightGap, double topGap)
        {
            _rightGapChars = rightGap;
            _topGapChars = topGap;
        }

        /// <summary>
        /// Sets the gaps to use above and right of traces
        /// </summary>
        /// <param name="rightGap"></param>
        /// <param name="topGap"></param>
        /// <param name="marginPixels"></param>
        public void SetLabelGaps(double rightGap, double topGap, int marginPixels)
        {
            _rightGapChars = rightGap;
            _topGapChars = topGap;
            _topGapPixelAdjustment = marginPixels;
        }
        #region Scaling

        /// <summary>
        /// Get the range of the trace in units of absolute intensity
        /// </summary>
        /// <param name="traceId"></param>
        /// <returns></returns>
        public virtual DoubleRange TraceAbsoluteIntensityRange(int traceId)
        {
            DoubleRange range = new DoubleRange(0, 0);
            double baseValue;
            if (SharedNormalMode)
            {
                switch (NormalMode)
                {
                    case NormalMode.PercentBase:
                        // With no graph the result stays 0..0.
                        if (_graph != null)
                        {
                            if (_unitsOfYAxisMinMax == MinMaxUnits.Percentage)
                            {
                                baseValue = _graph.GetBaseForTrace(traceId);
                                if (baseValue != 0)
                                {
                                    // Percentage units are turned into intensity using the trace
                                    // base. With base 5e5 and a Y range of 0..50 %, the result is
                                    // 0..2.5e5. A base of 0 leaves the range at 0..0.
                                    range.Low = YAxisMinimum / 100.0 * baseValue;
                                    range.High = _maximumYAxisValue / 100.0 * baseValue;
                                }
                            }
                            else
                            {
                                range.Low = YAxisMinimum;
                                range.High = _maximumYAxisValue;
                            }
                        }
                        break;
                    case NormalMode.Absolute:
                        range.Low = YAxisMinimum;
                        range.High = YAxisMaximum;
                        break;
                    case NormalMode.AutoZero:
                        if (_unitsOfYAxisMinMax == MinMaxUnits.Percentage)
                        {
                            if (_graph != null)
                            {
                                baseValue = _graph.GetBaseForTrace(traceId);
                                if (baseValue != 0)
                                {
                                    range.Low = YAxisMinimum / 100.0 * baseValue;
                                    range.High = _maximumYAxisValue / 100.0 * baseValue;
                                }
                            }
                        }
                        else
                        {
                            range.Low = YAxisMinimum;
                            range.High = YAxisMaximum;
                        }
                        break;
                    case NormalMode.LocalMaximum:
                        if (_graph != null)
                        {
                            double localmax = _graph.GetBaseForTrace(traceId);
                            if (localmax != 0)
                            {
                                range.Low = YAxisMinimum / 100.0 * localmax;
                                range.High = _maximumYAxisValue / 100.0 * localmax;
                            }
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                // Per-trace scaling comes from the graph, so traceId must be a valid index into
                // its scaling array.
                Graph.Scaling sca = _graph.GetNormalizingLevel();
                range.Low = sca.ScalingInfoArray[traceId]._scaleMinimum;
                range.High = sca.ScalingInfoArray[traceId]._scaleMaximum;
            }

            return range;
        }

        /// <summary>
        /// This method sets the normalization mode to be used for the report
        /// </summary>
        /// <param name="inNormalMode">mode of normalizationH</param>
        /// <param name="baseMinY">base minimum for normalization</param>
        /// <param name="baseMaxY">base maximum for normalization</param>
        public void SetNormalization(NormalMode inNormalMode, double baseMinY, double baseMaxY)
        {
            _normalMode = inNormalMode;
            // In this overload only Absolute mode stores absolute units. AutoZero and LocalMaximum
            // treat baseMinY and baseMaxY as percentages.
            _unitsOfYAxisMinMax = _normalMode == NormalMode.Absolute ? MinMaxUnits.Absolute : MinMaxUnits.Percentage;

            YAxisMinimum = baseMinY;
            _maximumYAxisValue = baseMaxY;
        }

        /// <summary>
        /// Sets the normalization parameters
        /// </summary>
        /// <param name="inNormalMode"></param>
        /// <param name="inBaseMode"></param>
        /// <param name="inScaleAllSame"></param>
        /// <param name="inBaseMinY"></param>
        /// <param name="inBaseMaxY"></param>
        public void SetNormalization(NormalMode inNormalMode, BaseMode inBaseMode, bool inScaleAllSame, double inBaseMinY, double inBaseMaxY)
        {
            // This rule differs from the three-argument overload. Here only PercentBase takes
            // percentage units, so AutoZero and LocalMaximum bounds are read as absolute
            // intensities.
            MinMaxUnits unitForRange = inNormalMode == NormalMode.PercentBase ? MinMaxUnits.Percentage : MinMaxUnits.Absolute;
            SetNormalization(inNormalMode, inBaseMode, inScaleAllSame, inBaseMinY, inBaseMaxY, unitForRange);
        }

        /// <summary>
        /// Sets the normal mode 
        /// </summary>
        /// <param name="inNormalMode"></param>
        /// <param name="inBaseMode"></param>
        /// <param name="inScaleAllSame"></param>
        /// <param name="inBaseMinY"></param>
        /// <param name="inBaseMaxY"></param>
        /// <param name="unitsOfMinMax">units of inBaseMinY and inBaseMaxY</param>
        public void SetNormalization(NormalMode inNormalMode, BaseMode inBaseMode, bool inScaleAllSame, double inBaseMinY,
            double inBaseMaxY, MinMaxUnits unitsOfMinMax)
        {
            _unitsOfYAxisMinMax = unitsOfMinMax;

            _normalMode = inNormalMode;
            _baseMode = inBaseMode;
            _scaleAllSame = inScaleAllSame;
            YAxisMinimum = inBaseMinY;
            _maximumYAxisValue = inBaseMaxY;
        }

        /// <summary>
        /// Grab the listed normalization mode
        /// </summary>
        /// <returns></returns>
        public DoubleRange NormalizationRange()
        {
            return new DoubleRange
            {
                Low = YAxisMinimum,
                High = _maximumYAxisValue
            };
        }

        /// <summary>
        /// Reset the scaling mode
        /// </summary>
        public virtual void ResetScaling()
        {
            RangeFull();
            ResetNormalization();
        }

        /// <summary>
        /// Resets the percentage scaling affects
        /// </summary>
        public void ResetNormalization()
        {
            // Every mode resets the Y range to 0..100 %, or to -100..100 % when negative peaks are
            // present.
            switch (_normalMode)
            {
                case NormalMode.PercentBase:
                    if (HasNegativePeaks)
                    {
                        YAxisMinimum = -1 * 100;
                    }
                    else
                    {
                        YAxisMinimum = 0;
                    }
                    _maximumYAxisValue = 100;
                    break;
                case NormalMode.Absolute:
                    // Absolute mode does not survive a reset and becomes PercentBase. The other
                    // modes keep their mode.
                    _normalMode = NormalMode.PercentBase;
                    if (HasNegativePeaks)
                    {
                        YAxisMinimum = -1 * 100;
                    }
                    else
                    {
                        YAxisMinimum = 0;
                    }
                    _maximumYAxisValue = 100;
                    break;
                case NormalMode.AutoZero:
                    if (HasNegativePeaks)
                    {
                        YAxisMinimum = -1 * 100;
                    }
                    else
                    {
                        YAxisMinimum = 0;
                    }
                    _maximumYAxisValue = 100;
                    break;
                case NormalMode.LocalMaximum:
                    if (HasNegativePeaks)
                    {
                        YAxisMinimum = -1 * 100;
                    }
                    else
                    {
                        YAxisMinimum = 0;
                    }
                    _maximumYAxisValue = 100;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // After a reset the bounds are always percentages, whatever units were set before.
            _unitsOfYAxisMinMax = MinMaxUnits.Percentage;
        }

        /// <summary>
        /// Update the scaling modes
        /// </summary>
        public virtual void SetTraceBaseModes()
        {
            // Only LargestDisplayed normalizes split sections independently. Both other modes
            // share one normalization.
            switch (_baseMode)
            {
                case BaseMode.LargestDisplayed:
                    _graphSplit.NormalizeSame = false;
                    break;
                case BaseMode.LargestAltRange:
                    _graphSplit.NormalizeSame = true;
                    break;
                case BaseMode.LargestData:
                    _graphSplit.NormalizeSame = true;
                    break;
            }

            if (_graph != null)
            {
                // The graph-wide percent and exponential settings are pushed only when they are
                // shared, so per-trace values set through SetPercentYScale and
                // SetExponentialYScale are kept otherwise.
                if (_sharedPercentYScale)
                {
                    _graph.SetPercentYScale(_percentYScale);
                }
                _graph.SetBaseMode(_baseMode);
                if (_sharedExponentialYScale)
                {
                    _graph.SetExponentialYScale(ExponentialYScale);
                }
                _graph.SetAbsoluteYScale(MirrorStyleScale);
                _graph.SetAxes(ShowXAxis, ShowYAxis);
                _graph.ShowNormalizeValue(ShowNormalizeValue);
            }
        }

        /// <summary>
        /// Convert graph to relativescalings
        /// </summary>
        public virtual void ConvertGraphAbsScaling()
        {
            if (NormalMode == NormalMode.Absolute)
            {
                double maxY = _graph.GetBase();
                if (maxY != 0)
                {
                    // The absolute bounds are rescaled against the graph base. With a base of 2e6
                    // and bounds 0..1e6, the factor is 5e-5 and the result is 0..50 %. A base of 0
                    // leaves everything unchanged.
                    double toPercent = 100.0 / maxY;

                    NormalMode = NormalMode.PercentBase;
                    YAxisMinimum *= toPercent;
                    _maximumYAxisValue *= toPercent;
                    _unitsOfYAxisMinMax = MinMaxUnits.Percentage;
                }
            }
        }
        #endregion

        #region other settings

        /// <summary>
        /// Sets whether the X axis is split and the number of splits
        /// </summary>
        /// <param name="split"></param>
        /// <param name="splits"></param>
        public void SetSplits(bool split, int splits)
        {
            _isXaxisSplit = split;
            NumberOfXAxisSplits = splits;
        }

        /// <summary>
        /// Sets some attributes related to fonts in the graph
        /// </summary>
        public void SetFontAttributes(string faceName,double minFontSize, double maxFontSize)
        {
            SetFontLimits(faceName, minFontSize,maxFontSize );
            AssignFont(GraphFont);
        }

        /// <summary>
        /// Set the font to use for all text
        /// <remarks>
        /// Sets it for the parent and all the contained children of this, and may resize based on size of plot...
        /// </remarks>
        /// </summary>
        public virtual void AssignFont(PlotFont font)
        {
            GraphFont = font;
            SetFontForChildren(font);
        }

        /// <summary>
        /// Child version of AssignFont that sets fonts for all children but not self
        /// called directly from graphsplit since it can't access the parent directly
        /// </summary>
        private void SetFontForChildren(PlotFont font)
        {
            if (_graph != null)
            {
                _graph.SetFont(font);
            }
            if (_amplifier != null)
            {
                _amplifier.DrawFont = font;
            }

            foreach (IAnnotations item in _annotationList)
            {
                //Any annotation likely to use a font, so might want to do something in an IAnnotation.SetFont
                item.DrawFont = font;
            }
        }

        /// <summary>
        /// Draws the graph 
        /// </summary>
        /// <param name="graphics"></param>
        public virtual void Draw(IPlotRender graphics)
        {
            GraphPlotBaseDraw(graphics);
        }

        /// <summary>
        /// This method draws a process box on or near the graph
        /// </summary>
        public void DrawProcessBox()
        {
            if (_graph != null)
            {
                double maxY = _graph.GetBase();

                if (_annotationMarkerList == null)
                {
                    return;
                }

                // Markers with no end symbol are removed first. The box added below also uses no
                // end symbol, so drawing again replaces the box instead of stacking copies.
                _annotationMarkerList.Remove(Symbol.SymbolType.None);

                _annotationMarkerList.Add(new GraphicMarker
                {
                    MarkerStyle = GraphicMarker.Style.Rectangle,
                    IntensityScale = GraphicMarker.ScaleType.Absolute,
                    Behind = false,
                    StartIntensity = 0,
                    EndIntensity = maxY,
                    StartPosition = _startBox,
                    EndPosition = _endBox,
                    TraceMarkerDrawnOn = 0,
                    Outline = true,
                    Fill = false,
                    LineColor = PlotColor.Red,
                    FillColor = PlotColor.Red,
                    SymbolAtMarkerEnds =  new Symbol(Symbol.SymbolType.None),
                    IdValue = 0,
                    FillDirection = GraphicMarker.FillDirectionType.FillUp,
                    GroupName = string.Empty
                });
            }
        }

        /// <summary>
        /// Indicate that a process box is required and the box bounds
        /// </summary>
        /// <param name="startOfBox"></param>
        /// <param name="endOfBox"></param>
        public void ProcessBoxRequired(double startOfBox, double endOfBox)
        {
            _noProcessBox = false;
            _startBox = startOfBox;
            _endBox = endOfBox;
        }


        /// <summary>
        /// Returns true if a call to range full will do something
        /// </summary>
        /// <returns></returns>
        public virtual bool CanRangeFull()
        {
            // True unless the view already starts at the data minimum and ends at the data
            // maximum.
            if (!(_isPlotFromStart && _isPlotToEnd))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Displays the whole chromatogram range
        /// </summary>
        public virtual bool RangeFull()
        {
            if (!(_isPlotFromStart && _isPlotToEnd))
            {
                _isPlotFromStart = true;
                _isPlotToEnd = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check whether doubles are similar
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private static bool SimilarDouble(double a, double b)
        {
            // The tolerance is relative to a, so it grows with the value. With a = 1000, values
            // within 1e-5 count as equal. With a = 0 only an exact 0 matches.
            const double tol = 1e-8;
            double tolr = Math.Abs(a * tol);
            return Math.Abs(a - b) <= tolr;
        }


        /// <summary>
        /// Set a new x axis range
        /// </summary>
        /// <param name="range"></param>
        public void UpdateXRange(DoubleRange range)
        {
            //This is to draw the box around a range, or to expand to a range
            IsPlotFromStart = SimilarDouble(range.Low, _dataMinimumX);
            // A low end close enough to the data minimum snaps to it exactly, so later range-full
            // checks see a clean full-range start.
            _startOfXDataRange = IsPlotFromStart ? _dataMinimumX : range.Low;
            IsPlotToEnd = SimilarDouble(range.High, _dataMaximumX);
            _endOfXDataRange = IsPlotToEnd ? _dataMaximumX : range.High;
            SetXRange(XAxisDataStart, XAxisDataEnd, 0, 0);
        }
        /// <summary>
        /// iPan xrange with a full range of the limits
        /// </summary>
        /// <param name="percentage"></param>
        /// <param name="toLowerRange"></param>
        public void PanXRange(double percentage, bool toLowerRange)
        {
            PanXRange(percentage, toLowerRange, new DoubleRange(_dataMinimumX, _dataMaximumX));
        }

        /// <summary>
        /// Pan xrange with some limits
        /// </summary>
        /// <param name="percentage"></param>
        /// <param name="toLowerRange"></param>
        /// <param name="limits"></param>
        public void PanXRange(double percentage, bool toLowerRange, DoubleRange limits)
        {
            //This is to draw the box around a range, used when panning with left/right directional cursor when zoomed in
            DoubleRange range = Range;
            range.Pan(percentage, toLowerRange, limits);
            UpdateXRange(range);
        }
        
        /// <summary>
        /// Pan xrange with no end limits
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="limits"></param>
        public void PanXRange(double start, double end, DoubleRange limits)
        {
            //This is to draw the box around a range, used when panning with left/right directional cursor when zoomed in
            DoubleRange range = Range;
            // Only the shift of the start is used. The range keeps its width, and end is ignored.
            range.Pan(start- range.Low,limits);
            UpdateXRange(range);
        }

      
        /// <summary>
        /// Pan xrange with full limits
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public void PanXRange(double start, double end)
        {
            PanXRange(start, end, new DoubleRange(_dataMinimumX, _dataMaximumX));
        }
        #endregion

        #region Cursor / Markers

        /// <summary>
        /// Assign the cursor input to the graph report
        /// </summary>
        /// <param name="cursorInput"></param>
        public void AssignCursorInput(CursorInput? cursorInput)
        {
            if (_graph != null)
            {
                _graph.Cursor = cursorInput;
            }

            CursorTranslator = cursorInput;
        }

        /// <summary>
        /// Clear the cursor input
        /// </summary>
        public void ClearCursorInput()
        {
            _graph?.ClearCursorInput();

            CursorTranslator?.Clear();
        }

        /// <summary>
        /// Expand the chromatogram vertically
        /// </summary>
        public bool ExpandVertical()
        {
            return ExpandVertical(2);
        }

        /// <summary>
        /// Determines if it is possible to expand the chromatogram vertically
        /// </summary>
        /// <returns>True if it is possible to expand the chromatogram vertically</returns>
        public bool CanExpandVertical()
        {
            return CanExpandVertical(2);
        }

        /// <summary>
        /// Works in percent of base when the units are percentages. Otherwise the bounds are
        /// intensities and the absolute rules apply.
        /// </summary>
        private bool ExpandVerticalPercentBase(double factor, bool preserveZero, bool fromMidPoint, bool performAction)
        {
            if (_unitsOfYAxisMinMax == MinMaxUnits.Percentage)
            {
                double newSpan = _maximumYAxisValue - YAxisMinimum;

                // A span already at the 0.1 % floor, within 0.001, cannot shrink further.
                if (Math.Abs(newSpan - 0.1)<0.001) 
                {
                    return false;
                }

                newSpan = newSpan / factor;

                // The span never drops below 0.1 %. A span of 0.15 with factor 2 gives 0.075,
                // which is raised to 0.1.
                if (newSpan < 0.1) //Can't go smaller than a tenth of one percent
                {
                    newSpan = 0.1;
                }

                // When zero lies inside the range, the range shrinks around zero and keeps zero at
                // the same fraction. With -20..80 and a new span of 50, the result is -10..40, so
                // zero stays at 20 % of the height.
                if (preserveZero && YAxisMinimum <= 0 && _maximumYAxisValue >= 0)
                {
                    double struct_span = _maximumYAxisValue - YAxisMinimum;
                    if (struct_span == 0)
                    {
                        return false;
                    }

                    double minimumRatio = -YAxisMinimum / struct_span;
                    double maximumRatio = _maximumYAxisValue / struct_span;
                    if (performAction)
                    {
                        YAxisMinimum = -minimumRatio * newSpan;
                        _maximumYAxisValue = maximumRatio * newSpan;
                    }
                    return true;
                }

                if (performAction)
                {
                    if (fromMidPoint)
                    {
                        // Zooming about the middle keeps the centre. With 0..100 and a new span of
                        // 50, the result is 25..75.
                        double mid = (YAxisMinimum + _maximumYAxisValue) / 2.0;
                        double mids_distance = newSpan / 2.0;
                        _maximumYAxisValue = mid + mids_distance;
                        YAxisMinimum = mid - mids_distance;
                    }
                    else
                    {
                        // Without mid-point zoom the minimum stays put and only the top comes
                        // down.
                        _maximumYAxisValue = YAxisMinimum + newSpan;
                    }
                }
                return true;
            }

            return ExpandVerticalAbsolute(factor, preserveZero, fromMidPoint, performAction);
        }

        /// <summary>
        /// Expand the chromatogram vertically about a factor
        /// </summary>
        /// <param name="factor">factor to expand the vertical plot by</param>
        /// <remarks>The default is 2</remarks>
        public bool ExpandVertical(double factor)
        {
            return ExpandVertical(factor, false, false);
        }
        
        public bool CanExpandVertical(double factor)
        {
            return ExpandVertical(factor, false, false, false);
        }

        /// <summary>
        /// Check to see if it's possible to contract vertically, and set appropriate variables
        /// </summary>
        /// <param name="factor"></param>
        /// <param name="preserveZero"></param>
        /// <param name="fromMidPoint"></param>
        public bool CanExpandVertical(double factor, bool preserveZero, bool fromMidPoint)
        {
            return ExpandVertical(factor, preserveZero, fromMidPoint, false);
        }

        /// <summary>
        /// Expand the chromatogram vertically about a factor
        /// </summary>
        /// <param name="factor">factor to expand the vertical plot by</param>
        /// <param name="preserveZero"></param>
        /// <param name="fromMidPoint"></param>
        /// <param name="performAction">should we really do this? or is it a check</param>
        /// <remarks>The default is 2</remarks>
        public bool ExpandVertical(double factor, bool preserveZero, bool fromMidPoint, bool performAction = true)
        {
            // The factor must be above 1 for both the action and the check. The Can* wrappers
            // throw on it as well.
            if (factor <= 1)
            {
                throw new ArgumentOutOfRangeException("factor", factor,
                    Properties.Resources.GraphPlotBase_ExpandVertical_Factor_must_be_greater_than_one);
            }

            switch (_normalMode)
            {
                case NormalMode.PercentBase:
                    return ExpandVerticalPercentBase(factor, preserveZero, fromMidPoint, performAction);
                case NormalMode.Absolute:
                    return ExpandVerticalAbsolute(factor, preserveZero, fromMidPoint, performAction);
                case NormalMode.AutoZero:
                    return ExpandVerticalAutoZero(factor, preserveZero, fromMidPoint, performAction);
                case NormalMode.LocalMaximum:
                    return ExpandVerticalPercentBase(factor, preserveZero, fromMidPoint, performAction);
            }
            throw new ArgumentOutOfRangeException();
        }

        private bool ExpandVerticalAutoZero(double factor, bool preserveZero, bool fromMidPoint, bool performAction)
        {
            if (_unitsOfYAxisMinMax == MinMaxUnits.Percentage)
            {
                double newSpan = _maximumYAxisValue - YAxisMinimum;

                // Unlike PercentBase, any span up to 0.1 in size blocks further expansion here.
                if (Math.Abs(newSpan) <= 0.1) //no point going smaller than a tenth of a percent
                {
                    return false;
                }

                newSpan = newSpan / factor;

                if (newSpan < 0.1) //Lets not go right in to using zero as a scale maximum
                {
                    newSpan = 0.1;
                }

                if (preserveZero && YAxisMinimum <= 0 && _maximumYAxisValue >= 0)
                {
                    double struct_span = _maximumYAxisValue - YAxisMinimum;
                    if (struct_span == 0)
                    {
                        return false;
                    }

                    double minimumRatio = -YAxisMinimum / struct_span;
                    double maximumRatio = _maximumYAxisValue / struct_span;

                    if (performAction)
                    {
                        YAxisMinimum = -minimumRatio * newSpan;
                        _maximumYAxisValue = maximumRatio * newSpan;
                    }

                    return true;
                }

                if (performAction)
                {
                    if (fromMidPoint)
                    {
                        double mid = (YAxisMinimum + _maximumYAxisValue) / 2.0;
                        
                        double mids_distance = newSpan / 2.0;
                        _maximumYAxisValue = mid + mids_distance;
                        YAxisMinimum = mid - mids_distance;
                    }
                    else
                    {
                        _maximumYAxisValue = YAxisMinimum + newSpan;
                    }
                }
                
                return true;
            }
            return ExpandVerticalAbsolute(factor, preserveZero, fromMidPoint, performAction);
        }
        private bool ContractVerticalAutoZero(double factor, bool preserveZero=false, bool fromMidPoint=false, bool performAction=true)
        {
            if (_unitsOfYAxisMinMax == MinMaxUnits.Percentage)
            {
                double span = _maximumYAxisValue - YAxisMinimum;

                // A span of 100 % or more cannot be contracted, and contraction never gives a span
                // above 100 %.
                if (Math.Abs(span) >= 100)
                {
                    return false;
                }

                span = span * factor;

                if (span > 100) //Cannot contract the span to be larger than 100%
                {
                    span = 100;
                }

                if (preserveZero && YAxisMinimum <= 0 && _maximumYAxisValue >= 0)
                {
                    double struct_span = _maximumYAxisValue - YAxisMinimum;
                    if (struct_span == 0)
                    {
                        return false;
                    }

                    if (performAction)
                    {
                        double minimumRatio = -YAxisMinimum / struct_span;
                        double maximumRatio = _maximumYAxisValue / struct_span;

                        YAxisMinimum = -minimumRatio * span;
                        _maximumYAxisValue = maximumRatio * span;
                    }
                    return true;
                }

                if (performAction)
                {
                    if (fromMidPoint)
                    {
                        double mid = (YAxisMinimum + _maximumYAxisValue) / 2.0;
                        double mids_distance = span / 2.0;
                        _maximumYAxisValue = mid + mids_distance;
                        YAxisMinimum = mid - mids_distance;
                    }
                    else
                    {
                        _maximumYAxisValue = YAxisMinimum + span;
                    }
                }
                return true;
            }
            return ContractVerticalAbsolute(factor, preserveZero, fromMidPoint, performAction);
        }

        private bool ContractAllVerticalAutoZero(bool performAction)
        {
            if (_unitsOfYAxisMinMax == MinMaxUnits.Percentage)
            {
                // The 1e-50 tolerance makes this an exact comparison with the 0..100 % home range.
                if ((Math.Abs(_maximumYAxisValue - 100) > 1e-50) ||
                    (Math.Abs(YAxisMinimum) > 1e-50))
                {
                    if (performAction)
                    {
                        _maximumYAxisValue = 100;
                        YAxisMinimum = 0;
                    }
                    return true;
                }
                return false;
            }
            return ContractAllVerticalAbsolute(performAction);
        }

        private bool ExpandVerticalAbsolute(double factor, bool preserveZero, bool fromMidPoint, bool performAction)
        {
            double newSpan = _maximumYAxisValue - YAxisMinimum;

            // Absolute spans stop at 1e-12. Expansion is refused at that size, and smaller results
            // are raised to it.
            if (Math.Abs(newSpan) <= 0.000000000001)
            {
                return false;
            }

            newSpan = newSpan / factor;

            if (newSpan < 0.000000000001)
            {
                newSpan = 0.000000000001;
            }

            if (preserveZero && YAxisMinimum <= 0 && _maximumYAxisValue >= 0)
            {
                double struct_span = _maximumYAxisValue - YAxisMinimum;
                if (struct_span == 0)
                {
                    return false;
                }

                if (performAction)
                {
                    double minimumRatio = -YAxisMinimum / struct_span;
                    double maximumRatio = _maximumYAxisValue / struct_span;

                    YAxisMinimum = -minimumRatio * newSpan;
                    _maximumYAxisValue = maximumRatio * newSpan;
                }
                return true;
            }

            if (performAction)
            {
                if (fromMidPoint)
                {
                    double mid = (YAxisMinimum + _maximumYAxisValue) / 2.0;
                    double mids_distance = newSpan / 2.0;
                    _maximumYAxisValue = mid + mids_distance;
                    YAxisMinimum = mid - mids_distance;
                }
                else
                {
                    _maximumYAxisValue = YAxisMinimum + newSpan;
                }
            }

            return true;
        }

        private bool ContractVerticalAbsolute(double factor, bool preserveZero=false, bool fromMidPoint=false, bool performAction=true)
        {
            double span = _maximumYAxisValue - YAxisMinimum;

            // No upper limit applies in absolute units. The span simply grows by the factor.
            span = span * factor;

            if (preserveZero && YAxisMinimum <= 0 && _maximumYAxisValue >= 0)
            {
                double struct_span = _maximumYAxisValue - YAxisMinimum;
                if (struct_span == 0)
                {
                    return false;
                }

                if (performAction)
                {
                    double minimumRatio = -YAxisMinimum / struct_span;
                    double maximumRatio = _maximumYAxisValue / struct_span;

                    YAxisMinimum = -minimumRatio * span;
                    _maximumYAxisValue = maximumRatio * span;
                }
                return true;
            }

            if (performAction)
            {
                if (fromMidPoint)
                {
                    double mid = (YAxisMinimum + _maximumYAxisValue) / 2.0;
                    double mids_distance = span / 2.0;
                    _maximumYAxisValue = mid + mids_distance;
                    YAxisMinimum = mid - mids_distance;
                }
                else
                {
                    _maximumYAxisValue = YAxisMinimum + span;
                }
                _maximumYAxisValue = YAxisMinimum + span;
            }

            return true;
        }


        private bool ContractAllVerticalAbsolute(bool performAction)
        {
            // The full absolute range is 0 up to the current graph base.
            double baseForContract = _graph.GetBase();
            
            if ((Math.Abs(_maximumYAxisValue - baseForContract) > 1e-50)
                || (Math.Abs(YAxisMinimum) > 1e-50))
            {
                if (performAction)
                {
                    _maximumYAxisValue = baseForContract;
                    YAxisMinimum = 0;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Contract the Y value for a chromatogram since the view is too small vertically - will contract factor of 2
        /// </summary>
        public bool ContractVertical()
        {
            return ContractVertical(2);
        }

        /// <summary>
        /// Contract the Y value for a chromatogram since the view is too small vertically - will contract factor of 2
        /// </summary>
        public bool CanContractVertical()
        {
            return CanContractVertical(2);
        }

        /// <summary>
        /// Contract the Y value for a chromatogram since the view is too small vertically - will contract factor of 2
        /// </summary>
        public bool ContractVertical(double factor)
        {
            return ContractVertical(factor, false, false);
        }
        public bool CanContractVertical(double factor)
        {
            return CanContractVertical(factor, false, false);
        }
        public bool ContractAllVertical()
        {
            switch (_normalMode)
            {
                case NormalMode.PercentBase:
                    return ContractAllVerticalPercentBase(true);
                case NormalMode.Absolute:
                    return ContractAllVerticalAbsolute(true);
                case NormalMode.AutoZero:
                    return ContractAllVerticalAutoZero(true);
                case NormalMode.LocalMaximum:
                    return ContractAllVerticalPercentBase(true);
            }
            throw new ArgumentOutOfRangeException();
        }

        public bool CanContractAllVertical()
        {
            switch (_normalMode)
            {
                case NormalMode.PercentBase:
                    return ContractAllVerticalPercentBase(false);
                case NormalMode.Absolute:
                    return ContractAllVerticalAbsolute(false);
                case NormalMode.AutoZero:
                    return ContractAllVerticalAutoZero(false);
                case NormalMode.LocalMaximum:
                    return ContractAllVerticalPercentBase(false);
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Performs a contract action.  If performAction is true, the chromatogram is contracted
        /// vertically.  If performAction is false, the method returns true if the chromoatogram
        /// can be contracted.  If it returns false, the chromatogram cannot be contracted.
        /// </summary>
        /// <param name="factor"></param>
        /// <param name="preserveZero"></param>
        /// <param name="fromMidPoint"></param>
        /// <returns></returns>
        public bool CanContractVertical(double factor, bool preserveZero, bool fromMidPoint)
        {
            return ContractVertical(factor, preserveZero, fromMidPoint, false);
        }

        /// <summary>
        /// Contract the Y value for a chromatogram since the view is too small vertically
        /// </summary>
        /// <param name="factor">The factor by which the plot should be contracted</param>
        /// <param name="preserveZero"></param>
        /// <param name="fromMidPoint"></param>
        /// <param name="performAction"></param>
        public bool ContractVertical(double factor, bool preserveZero, bool fromMidPoint, bool performAction=true)
        {
            if (factor <= 1)
            {
                throw new ArgumentOutOfRangeException("factor", factor,
                    Properties.Resources.GraphPlotBase_ExpandVertical_Factor_must_be_greater_than_one);
            }


            switch (_normalMode)
            {
                case NormalMode.PercentBase:
                    return ContractVerticalPercentBase(factor, preserveZero, fromMidPoint, performAction);
                case NormalMode.Absolute:
                    return ContractVerticalAbsolute(factor, preserveZero, fromMidPoint, performAction);
                case NormalMode.AutoZero:
                    return ContractVerticalAutoZero(factor, preserveZero, fromMidPoint, performAction);
                case NormalMode.LocalMaximum:
                    return ContractVerticalPercentBase(factor, preserveZero, fromMidPoint, performAction);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public bool ContractVerticalPercentBase(double factor, bool preserveZero = false, bool fromMidPoint = false, bool performAction = true)
        {
            if (factor <= 1)
            {
                throw new ArgumentOutOfRangeException("factor", factor, Properties.Resources.GraphPlotBase_ExpandVertical_Factor_must_be_greater_than_one);
            }

            // Any mode other than PercentBase, including LocalMaximum which is routed here, is
            // simply reset to the default percentage range, and the result is always true.
            if (_normalMode != NormalMode.PercentBase)
            {
                if (performAction)
                {
                    ResetNormalization();
                }
                return true;
            }

            // The span grows by the factor. With 10..30 and factor 2, the span becomes 40.
            double span = (_maximumYAxisValue - YAxisMinimum) * factor;

            // A top already at 100 %, within 0.01, blocks contraction even when the minimum is
            // above zero.
            if (Math.Abs(_maximumYAxisValue - 100) < 0.01)
            {
                return false;
            }

            if (preserveZero && YAxisMinimum <= 0 && _maximumYAxisValue >= 0)
            {
                double struct_Span = _maximumYAxisValue - YAxisMinimum;
                if (struct_Span == 0)
                {
                    return false;
                }

                if (performAction)
                {
                    double minimumRatio = -YAxisMinimum / struct_Span;
                    double maximumRatio = _maximumYAxisValue / struct_Span;

                    YAxisMinimum = -minimumRatio * span;
                    _maximumYAxisValue = maximumRatio * span;
                }
                return true;
            }

            if (performAction)
            {

                if (fromMidPoint)
                {
                    double mid = (YAxisMinimum + _maximumYAxisValue) / 2.0;
                    double mids_distance = span / 2.0;
                    _maximumYAxisValue = mid + mids_distance;
                    YAxisMinimum = mid - mids_distance;
                }
                else
                {
                    _maximumYAxisValue = YAxisMinimum + span;
                }

                // The top is capped at 100 %. The minimum is not adjusted to match.
                if (_maximumYAxisValue > 100.0)
                {
                    _maximumYAxisValue = 100;
                }
            }

            return true;
        }

        public bool ContractAllVerticalPercentBase(bool performAction = true)
        {
            // For modes other than PercentBase this always reports that a contraction is possible.
            if (_normalMode != NormalMode.PercentBase)
            {
                if (performAction)
                {
                    ResetNormalization();
                }
                return true;
            }

            if ((Math.Abs(_maximumYAxisValue - 100) > 1e-50) || (Math.Abs(YAxisMinimum) > 1e-50))
            {
                if (performAction)
                {
                    _maximumYAxisValue = 100;
                    YAxisMinimum = 0;
                }

                return true;
            }
            return false;
        }


        /// <summary>
        /// lengthens the x axis
        /// </summary>
        public bool ExpandHorizontal(bool cropToDataRange = false)
        {
            return ExpandHorizontal(2, cropToDataRange, true);
        }

        /// <summary>
        /// Determines if expanding the chromatogram is possible
        /// </summary>
        /// <param name="cropToDataRange">
        /// Crop the chromatogram to the data range (do not allow padding outside the range)
        /// </param>
        /// <returns></returns>
        public bool CanExpandHorizontal(bool cropToDataRange = false)
        {
            return ExpandHorizontal(2, cropToDataRange, false);
        }

        /// <summary>
        /// lengthens the x axis
        /// </summary>
        /// <param name="factor">factor to expand the horizontal plot by</param>
        /// <param name="cropToDataRange">
        /// Crop the chromatogram to the data range (do not allow padding outside the range)
        /// </param>
        /// <param name="performAction"></param>
        public bool ExpandHorizontal(double factor, bool cropToDataRange = false, bool performAction = true)
        {
            if (factor <= 1)
            {
                throw new ArgumentOutOfRangeException("factor", factor,
                    Properties.Resources.GraphPlotBase_ExpandVertical_Factor_must_be_greater_than_one);
            }
            bool canExpand = false;

            //If the zoom in limit has been reached, crop the chromatogram before doing anything
            if (cropToDataRange)
            {
                // Cropping a range that lies beyond the data limits takes the place of zooming for
                // this call. The 1e-10 slack ignores rounding noise.
                if (_endOfXDataRange > _dataMaximumX + 1e-10)
                {
                    if (performAction)
                    {
                        _endOfXDataRange = _dataMaximumX;
                    }
                    canExpand = true;
                }

                if (_startOfXDataRange < _dataMinimumX - 1e-10)
                {
                    if (performAction)
                    {
                        _startOfXDataRange = _dataMinimumX;
                    }
                    canExpand = true;
                }
            }

            if (performAction)
            {
                if (!canExpand)
                {
                    // Half of the new width: 10..30 with factor 2 gives a half-width of 5 about a
                    // mid of 20, so 15..25, clamped to the data limits.
                    double range = (_endOfXDataRange - _startOfXDataRange) / (2*factor);
                    double mid = (_endOfXDataRange + _startOfXDataRange) / 2.0;

                    _startOfXDataRange = Math.Max(_dataMinimumX, mid - range);
                    _endOfXDataRange = Math.Min(_dataMaximumX, mid + range);
                }
                CheckForRangeLimits();
            }
            // Always true, so CanExpandHorizontal always reports that expansion is possible.
            return true;
        }

        /// <summary>
        /// shortens the x axis
        /// </summary>
        public bool ContractHorizontal()
        {
            return ContractHorizontal(2,true);
        }

        /// <summary>
        /// Determines if the chromatogram can be expanded
        /// </summary>
        /// <returns></returns>
        public bool CanContractHorizontal()
        {
            return CanContractHorizontal(2);
        }

        /// <summary>
        /// Determines if the chromatogram can be expanded
        /// </summary>
        public bool CanContractHorizontal(double factor)
        {
            return ContractHorizontal(factor, false);
        }

        /// <summary>
        /// shortens the x axis
        /// </summary>
        public bool ContractHorizontal(double factor, bool performAction = true)
        {
            if (factor <= 1)
            {
                throw new ArgumentOutOfRangeException("factor", factor,
                    Properties.Resources.GraphPlotBase_ExpandVertical_Factor_must_be_greater_than_one);
            }

            double range = (_endOfXDataRange - _startOfXDataRange) * factor / 2.0;
            // With 10..30 and factor 2: range 20, mid 20, giving 0..40 before clamping to the data
            // limits.
            double mid = (_endOfXDataRange + _startOfXDataRange) / 2.0;
            double newStart = Math.Max(_dataMinimumX, mid - range);
            double newEnd = Math.Min(_dataMaximumX, mid + range);
            // When clamping leaves both ends where they were, nothing changes and false is
            // returned.
            bool canContract = ((Math.Abs(newStart - _startOfXDataRange) > 1e-10) || (Math.Abs(newEnd - _endOfXDataRange) > 1e-10));
            // Non-short-circuit &, but both operands are plain bools, so the result is the same.
            if (performAction  & canContract)
            {
                _startOfXDataRange = newStart;
                _endOfXDataRange = newEnd;
                CheckForRangeLimits();
            }
            return canContract;
        }

        /// <summary>
        /// Determines if the current chromatogram is really plotting all x range values
        /// </summary>
        protected void CheckForRangeLimits()
        {
            double range = _dataMaximumX - _dataMinimumX;

            // The tolerance scales with the data span. A span of 60 gives 6e-9. The 1e-50 floor
            // keeps the comparison meaningful when the span is zero.
            double epsilon = Math.Max(1.0e-50, range * 1e-10);

            IsPlotFromStart = Math.Abs(_startOfXDataRange - _dataMinimumX) < epsilon;
            IsPlotToEnd = Math.Abs(_endOfXDataRange - _dataMaximumX) < epsilon;
        }

        /// <summary>
        /// This method allows the user to remove all markers
        /// </summary>
        public bool ClearMarkers()
        {
            // Returns false whatever was removed.
            _annotationMarkerList.Clear();
            return false;
        }

        /// <summary>
        /// This method allows the user to remove a single named marker
        /// </summary>
        /// <param name="markerName">Name of the marker to remove</param>
        public bool RemoveMarker(string markerName)
        {
            return _annotationMarkerList.Remove(markerName);
        }

        /// <summary>
        /// This method allows the user to remove a share marked by traceId
        /// </summary>
        /// <param name="markerName">Name of the marker to remove</param>
        /// <param name="traceId">Id for the trace</param>
        public bool RemoveMarker(string markerName, int traceId)
        {
            _annotationMarkerList.Remove(markerName, traceId);
            return false;
        }

        public bool RemoveMarker(double startRange, double endRange, string groupName, int traceId, bool fullyIncluded = false)
        {
            _annotationMarkerList.Remove(startRange, endRange, traceId, groupName, fullyIncluded);
            return false;
        }

        /// <summary>
        /// This method allows the user to add a graphic marker or annotation.
        /// </summary>
        /// <param name="marker">the marker to add</param>
        public bool AddMarker(GraphicMarkerBase marker)
        {
            _annotationMarkerList.Add(marker);
            return false;
        }

        /// <summary>
        /// This method allows the user to add a ppd envelope marker
        /// </summary>
        /// <param name="marker">the marker to add</param>
        public bool AddEnvelopeMarker(GraphicMarkerBase marker)
        {
            _ppdEnvelopeMarkerList.Add(marker);
            return false;
        }

        /// <summary>
        /// Determines which graphic marker, if any, lies under the point specified.
        /// </summary>
        /// <param name="point">intensity/time at the point of the hit test</param>
        /// <param name="region">region testing</param>
        /// <param name="traceId">trace testing for</param>
        /// <returns>the marker hit or null if no markers found</returns>
        public GraphicMarkerBase? HitTest(PlotPoint point, CursorRegion region, int traceId)
        {
            // The point is truncated to whole units before hit-testing. RenderedMarkers holds the
            // markers from the last draw.
            return _annotationMarkerList.HitTest((int)point.X, (int)point.Y, Amplifier, region, traceId, RenderedMarkers);
        }

        protected bool NormalModeChanged
        {
            get { return _normalModeUpdated; }
        }

        /// <summary>
        /// Hands back the stored previous mode only once, then clears the flag, so later calls
        /// return the active mode.
        /// </summary>
        protected NormalMode NormalModeReset(NormalMode active)
        {
            if (_normalModeUpdated)
            {
                _normalModeUpdated = false;
                return _previousNormalMode;
            }
            return active;
        }

        public void SetIntensityRange(DoubleRange absRange, NormalMode previousNormalMode)
        {
            // Records the mode to restore before switching to absolute bounds, for
            // NormalModeReset.
            _normalModeUpdated = true;
            _previousNormalMode = previousNormalMode;
            SetIntensityRange(absRange.Low, absRange.High);
        }
        /// <summary>
        /// Set the absolute intensity range, returns true if had to set absolute mode
        /// </summary>
        /// <param name="startIntensity"></param>
        /// <param name="endIntensity"></param>
        /// <returns></returns>
        /// 
        public bool SetIntensityRange(double startIntensity, double endIntensity)
        {
            bool wasAbs = false;
            // Returns true whenever the bounds change or the mode is not yet Absolute. AutoZero
            // keeps its mode but its bounds become absolute units.
            if ((YAxisMinimum != startIntensity) || (_maximumYAxisValue != endIntensity) || (_normalMode != NormalMode.Absolute))
            {
                YAxisMinimum = startIntensity;
                _maximumYAxisValue = endIntensity;
                if ((_normalMode != NormalMode.Absolute) && (_normalMode != NormalMode.AutoZero))
                {
                    _normalMode = NormalMode.Absolute;
                }
                _unitsOfYAxisMinMax = MinMaxUnits.Absolute;
                wasAbs = true;
            }

            return wasAbs;
        }

        /// <summary>
        /// Sets the labelwidth percentage allowed.
        /// </summary>
        /// <param name="labelWidthPercentage">The label width percentage.</param>
        public void SetScreenPercentageAllowed(double labelWidthPercentage)
        {
            if (_graph != null)
            {
                _graph.ScreenPercentageAllowed = labelWidthPercentage;   
            }
        }

        /// <summary>
        /// Determines the base intensity for a given trace index
        /// </summary>
        /// <returns>base intensity</returns>
        public double BaseForTrace(int traceIndex)
        {
            if (_graph != null)
            {
                return _graph.GetBaseForTrace(traceIndex);
            }
            return 0.0;
        }

        public void SetRightTitleSplit(string split, int numberOfLines)
        {
            _graph?.SetRightTitleSplit(split, numberOfLines);
        }

        /// <summary>
        /// Add background picture for this ChromatogramOverview
        /// </summary>
        /// <param name="showBackdrop"></param>
        /// <param name="color">Color for this ChromatogramOverview backgrounds</param>
        public void SetBackdrop(bool showBackdrop, PlotColor color)
        {
            _graph?.SetBackdrop(showBackdrop, color);
        }

        /// <summary>
        /// Setting new styles for the Graph object
        /// </summary>
        /// <param name="location">Set the style of the axis location</param>
        /// <param name="scale">Set the style of the axis scale</param>
        public void SetAxisStyles(AxisLocation location, AxisScale scale)
        {
            if (_graph != null)
            {
                _graph.AxisLocation = location;
                _graph.AxisHasScale = scale;
            }
        }

        /// <summary>
        /// Set the overall width of the Y axis
        /// </summary>
        /// <param name="widthOfYAxis">Overall width of this Y axis</param>
        public void SetYAxisWidth(double widthOfYAxis)
        {
            _graph?.SetYAxisWidth(widthOfYAxis);
        }

        /// <summary>
        /// Set the display style for the chromatogram
        /// </summary>
        /// <param name="stackUp">True if traces should plot up started at base</param>
        public void SetStackUp(bool stackUp)
        {
            if (_graph != null)
            {
                _graph.StackUp = stackUp;
            }
        }

        private double _largeTextLabelPad = 1.0;

        public double LargeTextLabelPad
        {
            get
            {
                return _largeTextLabelPad;
            }
            set
            {
                _largeTextLabelPad = value;
            }
        }
        /// <summary>
        /// Enabled and sets the Category axis.  
        /// If enabled the X axis goes from above the X axis values, down to the X axis, 
        /// and the ticks for these categories will be drawn on the X axis.
        /// </summary>
        /// <param name="firstCategory"></param>
        /// <param name="labels"></param>
        public void EnableCategoryAxis(int firstCategory, string?[] labels)
        {
            // Old category ticks are cleared before labels are validated, so a null array still
            // clears the axis before throwing.
            DisableCategoryAxis();
            if (labels == null) {throw new ArgumentNullException("labels");}
            foreach (string tick in labels)
            {
                // Null labels are skipped and do not get a tick.
                if (tick != null)
                {
                    _graph.SetXTickLabel(true, tick);
                }
            }
            _graph.FirstCategory = firstCategory;
        }

        /// <summary>
        /// Disables the categroy axis.
        /// </summary>
        public void DisableCategoryAxis() 
        {
            _graph.SetXTickLabel(false, string.Empty);
        }

        /// <summary>
        /// Returns true if using the cursor translater the range between the last point updated, and the last point of the data need to be 
        /// repainted (beyond the data point being drawn). Also fills in an area where that data will be redrawn - the Left edge will be that of the
        /// data point last updated, the top, right and bottom that of the plot rectangle.
        /// </summary>
        /// <param name="lastXValueOld"></param>
        /// <param name="lastXValueNew"></param>
        /// <returns></returns>
        public PlotRectangle AxisUpdateNeeded(double lastXValueOld, double lastXValueNew)
        {
            if (CursorTranslator != null)
            {
                //Need the widthvertical gap that is between the plot area and the next rectangle, so the far right edge of the plot
                //may not be drawn as part of the update
                CursorRegion region = CursorTranslator.Find(lastXValueNew, PickStyle.WideVertical, CursorRegion.TraceType.DefaultTrace);

                // The left edge starts at the old last X value, and the +1 on width and height
                // takes in the edge pixel. UpdatePlotRectangle is switched off so the partial
                // repaint reuses the current layout.
                if (region!= null) 
                {UpdatePlotRectangle = false;
                    PlotRectangle update = new PlotRectangle
                    {
                        X = region.XCoordinateAtValue(lastXValueOld),
                        Y = region.Inner.Top
                    };
                    update.Width = region.Inner.Right - update.X + 1;
                    update.Height = region.Inner.Height + 1;

                    return update;
                }
            }
            // Without a matching cursor region the whole plot rectangle is returned.
            return _graph.PlotRectangle;
        }

        public void UnlockCursor()
        {
            if (CursorTranslator != null)
            {
                CursorTranslator.Unlock();
            }
        }

        public void LockCursor()
        {
            if (CursorTranslator != null)
            {
                CursorTranslator.Lock();
            }
        }

        /// <summary>
        /// This method sets the attributes of Y axis label,
        /// </summary>
        /// <param name="show">A flag indicating whether the Y-axis should be displayed.</param>
        /// <param name="name">Y axis name to be displayed.</param>
        /// <param name="named">An enumerated value indicating when the name will be displayed.</param>
        /// <param name="index">An index to refer to the state of the Y axis (Relative of Absolute)</param>
        public void SetYAxis(bool show, string name, Named named, NameIndex index)
        {
            ShowYAxis = show;
            // Index 0 holds the relative name and 1 the absolute name, matching NameIndex.
            _nameForYAxis[(int) index] = name;
            YNameFrequency = named;
        }

        /// <summary>
        /// This method sets the attributes of Z axis label,
        /// </summary>
        /// <param name="show">A flag indicating whether the Z-axis should be displayed.</param>
        /// <param name="name">Z axis name to be displayed.</param>
        /// <param name="named">An enumerated value indicating when the name will be displayed.</param>
        /// <param name="index">An index to refer to the state of the Z axis (Relative or Absolute)</param>
        public void SetZAxis(bool show, string name, Named named, NameIndex index)
        {
            ShowZAxis = show;
            _nameForZAxis[(int) index] = name;
            ZAxisNameType = named;
        }

        /// <summary>
        /// This method sets the name of the X axis label.
        /// </summary>
        /// <param name="labelForXAxis">X axis name to be displayed.</param>
        public void SetXAxisLabels(string labelForXAxis)
        {
            _nameOfXAxis = labelForXAxis;
        }

        /// <summary>
        /// This method sets the name of the Y axis label when the Y axis is absolute.
        /// </summary>
        /// <param name="absoluteLabelForYAxis">The name used for the Y axis in its absolute state</param>
        public void SetYAxisAbsoluteLabels(string absoluteLabelForYAxis)
        {
            _nameForYAxis[1] = absoluteLabelForYAxis;
        }

        /// <summary>
        /// This method sets the name of the Y axis label when the Y axis is relative.
        /// </summary>
        /// <param name="relativeLabelForYAxis"></param>
        public void SetYAxisRelativeLabels(string relativeLabelForYAxis)
        {
            _nameForYAxis[0] = relativeLabelForYAxis;
        }

        /// <summary>
        /// This method sets the name of the Z axis label when the Z axis is absolute.
        /// </summary>
        /// <param name="absoluteLabelForZAxis">The name used for the Z axis in its absolute state</param>
        public void SetZAxisAbsoluteLabels(string absoluteLabelForZAxis)
        {
            _nameForZAxis[1] = absoluteLabelForZAxis;
        }

        /// <summary>
        /// This method sets the name of the Z axis label when the Z axis is relative.
        /// </summary>
        /// <param name="relativeLabelForZAxis"></param>
        public void SetZAxisRelativeLabels(string relativeLabelForZAxis)
        {
            _nameForZAxis[0] = relativeLabelForZAxis;
        }
        /// <summary>
        /// This method sets the names of the Y axis label and X axis label.
        /// </summary>
        /// <param name="nameForXAxis">X axis name to be displayed.</param>
        /// <param name="nameForYAxisWhenAbsolute">The name used for the Y axis in its absolute state</param>
        /// <param name="nameForYAxisWhenRelative">The name used for the Y axis in its relative state</param>
        /// <param name="nameForZAxisWhenAbsolute">The name used for the Z axis in its absolute state</param>
        /// <param name="nameForZAxisWhenRelative">The name used for the Z axis in its relative state</param>
        public void SetAxesLabels(string nameForXAxis, string? nameForYAxisWhenAbsolute, string? nameForYAxisWhenRelative, string? nameForZAxisWhenAbsolute, string? nameForZAxisWhenRelative)
        {
            // Null arguments leave the existing names as they are.
            if (nameForXAxis != null) { _nameOfXAxis = nameForXAxis; }
            if (nameForYAxisWhenAbsolute != null) { _nameForYAxis[1] = nameForYAxisWhenAbsolute; }
            if (nameForYAxisWhenRelative != null) { _nameForYAxis[0] = nameForYAxisWhenRelative; }
            if (nameForZAxisWhenAbsolute != null) { _nameForZAxis[1] = nameForZAxisWhenAbsolute; }
            if (nameForZAxisWhenRelative != null) { _nameForZAxis[0] = nameForZAxisWhenRelative; }
        }

        /// <summary>
        /// This method allows the user to specify the ChromatogramOverview and Header information that
        /// has to be draw on IPlotRender for a chromatogram.
        /// </summary>
        /// <param name="drawingContext">
        ///  IPlotRender Interface to all the drawing API's to access the screen 
        ///  or printer and helper methods for measuring text.
        /// </param>
        /// <param name="render"></param>
        internal void GraphPlotBaseDraw(IPlotRender? drawingContext, bool render=true)
        {
            // Both early returns happen before the sharp-line push, so the Push and Pop calls stay
            // paired.
            if (drawingContext == null)
            {
                return;
            }
            if (_graph == null)
            {
                return;
            }
            
            _graph.FormatProvider = FormatProvider;
            _graph.LayoutOnly = !render;
            // A fresh list each draw. InitializeGraph hands it to the graph, which fills it for
            // HitTest.
            RenderedMarkers = new List<GraphicMarkerBase>();

            drawingContext.PushSharpLineFix();

            int traceCount = _graph.GetTraceCount();

            InitializeGraph();

            _graphSplit.Graph = _graph;

            // Suppressed plots still get the layout settings and the Pop, but nothing is drawn.
            if (!IsSuppressed)
            {
                PrepareToDraw(traceCount);

                if (!_noProcessBox)
                {
                    DrawProcessBox();
                }
                DrawTiledGraph(drawingContext);
            }
            drawingContext.PopSharpLineFix();
        }

        private void PrepareToDraw(int traceCount)
        {
            // Scaling must run first because it reports whether there is an X axis. With no X axis
            // the split count is forced to 1.
            bool noXAxis = SetScalingModes();
            SetFontForChildren(GraphFont);
            _graph.Amplifier = _amplifier;

            if (noXAxis)
            {
                _graphSplit.NumberOfSplits = 1;
            }
            else
            {
                _graphSplit.NumberOfSplits = _isXaxisSplit ? NumberOfXAxisSplits : 1;
            }

            SetAxisNames(traceCount);

            // Offsets are passed as 0 when their flag is off, so the stored character counts
            // survive toggling.
            _graph.SetSpacing(_offsetXaxis? _xaxisOffsetInCharacters:0.0, _offsetYaxis?_offsetForYAxisInCharacters:0.0, _topGapChars, _rightGapChars, _topGapPixelAdjustment);
            _graph.SetXRange(_startOfXDataRange, _endOfXDataRange, _alternateStart, _alternateEnd);
        }

        private bool SetScalingModes()
        {
            bool noXAxis;
            if (SharedNormalMode)
            {
                NormalMode normalModeForScaling = _normalMode;
                // AutoZero with absolute bounds is drawn as Absolute so the graph does not read
                // the bounds as percentages.
                if ((_unitsOfYAxisMinMax == MinMaxUnits.Absolute) && (_normalMode == NormalMode.AutoZero))
                {
                    normalModeForScaling = NormalMode.Absolute;
                }
                _graph.SetScalingMode(YAxisMinimum, _maximumYAxisValue, normalModeForScaling, out noXAxis);
            }
            else
            {
                noXAxis = false;
            }
            _graph.TracesScaledSame = _scaleAllSame;
            return noXAxis;
        }

        private void SetAxisNames(int traceCount)
        {
            // At most 1000 traces get axis names.
            int count = Math.Min(1000, traceCount);
            for (int i = 0; i < count; i++)
            {
                UpdateAxisNames(i);
            }
        }

        /// <summary>
        /// Gives the graph the X and Y axis names for one trace: its custom units, else the
        /// relative or absolute Y name as its scale is percent or not.
        /// </summary>
        private void UpdateAxisNames(int trace)
        {
            NameIndex index = TraceHasPercentYScale(trace) ? NameIndex.RelativeNameIndex : NameIndex.AbsoluteNameIndex;
            string yName = HasCustomAxisName(trace) ? CustomAxisName(trace) : _nameForYAxis[(int)index];
            _graph.SetAxisNames(AxisNameIfShown(_nameOfXAxis, XNameFrequency), AxisNameIfShown(yName, YNameFrequency), trace);
        }

        private void InitializeGraph()
        {
            _graph.TraceTopTitleLines = TraceTopTitleLines;
            _graph.CenterTraceTopTitle = CenterTraceTopTitle;

            _graph.AxisNameColor = _axisNameColor;
            _graph.AxisLineColor = _axisLineColor;
            _graph.AxisValueColor = _axisValueColor;
            _graph.AxisLineThickness = _axisLineThickness;

            _graph.LargeTextLabelPad = _largeTextLabelPad;

            _graph.HorizontalGridLines = _horizontalGridlines;
            _graph.VerticalGridLines = _verticalGridlines;
            _graph.SparseGridLines = _sparseGridlines;

            _graph.AxisGridLineColor = _axisGridLineColor;
            _graph.AxisGridLinesEnhanceZero = _axisGridLinesEnhanceZero;
            _graph.AxisGridLineZeroColor = _axisGridLineZeroColor;
            _graph.AxisGridZeroLineThickness = _axisGridZeroLineThickness;

            _graph.AmplifyLineColor = _amplifyLineColor;
            _graph.AmplifyTextColor = _amplifyTextColor;

            _graph.GlobalYAxisLabel = _globalYAxisLabel;
            _graph.RectangleRegion = RectangleRegion;
            _graph.RenderedMarkers = RenderedMarkers;
            _graph.EmptyScaleHandling = EmptyScaleHandling;
        }

        public List<GraphicMarkerBase> RenderedMarkers { get; set; } = null!;

        /// <summary>
        /// Determines if the trace has a percent y scale
        /// </summary>
        /// <param name="trace"></param>
        /// <returns></returns>
        private bool TraceHasPercentYScale(int trace)
        {
            List<TraceBase> traces = _graph.Traces;
            int count = traces.Count;
            return trace < count && traces[trace].PercentYScale;
        }
        /// <summary>
        /// Determines if the trace has a custom Axis Name
        /// </summary>
        /// <param name="trace"></param>
        /// <returns></returns>
        private bool HasCustomAxisName(int trace)
        {
            List<TraceBase> traces = _graph.Traces;
            int count = traces.Count;
            return trace < count && traces[trace].HasCustomUnits;
        }
        /// <summary>
        /// Get the custom Axis name
        /// </summary>
        /// <param name="trace"></param>
        /// <returns></returns>
        private string CustomAxisName(int trace)
        {
            // Traces without custom units, or with an index past the end, give an empty name.
            return HasCustomAxisName(trace) ? _graph.Traces[trace].CustomUnits : string.Empty;
        }

        /// <summary>
        /// Determines if the axis name is shown
        /// </summary>
        /// <param name="configuredName"></param>
        /// <param name="nameFrequency"></param>
        /// <returns></returns>
        private string AxisNameIfShown(string configuredName, Named nameFrequency)
        {
            string? name;
            switch (nameFrequency)
            {
                case Named.Never:
                    name = string.Empty;
                    break;
                case Named.OnPrint:
                    // OnPrint names appear only while IsPrinting is set.
                    name = IsPrinting ? configuredName : string.Empty;
                    break;
                case Named.Always:
                    name = configuredName;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return name;
        }

        public void CreateGraph(ReadOnlyCollection<TraceBase> traces)
        {
            _graph = new Graph(traces, CursorTranslator, _amplifier);
        }

        public void SetTraces(ReadOnlyCollection<TraceBase> traces)
        {
            if (_graph != null)
            {
                _graph.Traces = new List<TraceBase>(traces);
            }
        }

        public void SetIndexToData(IndexToData indexToData)
        {
            _graph?.SetIndexToData(indexToData);
        }

        public void SetSuperTrace(SuperTraceBase super, Graph.TraceGrouping grouping, int groupHeight)
        {
            _graph?.SetSuperTrace(super, grouping, groupHeight);
        }

        protected virtual void UpdateRangePlotLimits()
        {
            // Keeps a full-range view following the data limits when they change.
            if (IsPlotFromStart)
            {
                _startOfXDataRange = _dataMinimumX;
            }

            if (IsPlotToEnd)
            {
                _endOfXDataRange = _dataMaximumX;
            }
        }
        #region PeakDrawing

        /// <summary>
        /// allows the user to set gaps for labels. 
        /// </summary>
        /// <param name="graphics">the IPlotRender for measuring text</param>
        /// <param name="linesPerLabel"></param>
        /// <param name="charsPerLabel"></param>
        /// <param name="labelAboveGraph"></param>
        /// <param name="initialRightLabelGap">Sets this as the highest value for the right gap</param>
        /// <param name="boxed"></param>
        /// <param name="rotated"></param>
        /// <param name="labelHasSubscript"></param>
        internal void CalculateLabelGaps(IPlotRender graphics, int linesPerLabel, int charsPerLabel,
            bool labelAboveGraph, double initialRightLabelGap, bool boxed, bool rotated, bool labelHasSubscript)
        {
            double gap = 0.0;
            double rightGap = initialRightLabelGap;
            int marginPixels = 0;

            if (linesPerLabel != 0)
            {
                string[] lines = new string[linesPerLabel];
                bool[] hasFormula = new bool[linesPerLabel];
                StringBuilder realLine = new StringBuilder();
                for (int j = 0; j < charsPerLabel; j++)
                {
                    // A run of "O" characters stands in for a label of the given width when
                    // measuring it.
                    realLine.Append("O");
                }
                for (int i = 0; i < linesPerLabel; i++)
                {
                    lines[i] = realLine.ToString();

                    if (i == 0 & labelHasSubscript)
                    {
                        hasFormula[i] = true;
                    }
                    else
                    {
                        hasFormula[i] = false;
                    }
                }
                TextLabel tester = new TextLabel();
                PlotSize letterSize = EnhancedStringDisplay.MeasureStringExact(graphics, "O", GraphFont);
                tester.MaxCharacterShift = _labelOffsetAmount;
                // The character shift is turned into pixels using the width of one "O".
                tester.MaxShift = (int) (tester.MaxCharacterShift*letterSize.Width);

                tester.DrawFont = GraphFont;
                tester.AddNewLabel(new PeakLabel
                {
                    LineList = lines,
                    Lines = linesPerLabel,
                    XAnchor = XAnchor.CenterX,
                    YAnchor = YAnchor.BottomY,
                    TextAlign = TextLabel.TextAlign.AlignCentre,
                    AboveGraph = labelAboveGraph,
                    Boxed = boxed,
                    Rotated = rotated,
                    Formula = hasFormula
                });

                PlotSize tempSize = tester.CalculateExactBoundingBox(graphics);

                marginPixels = RenderLabel.MarginInPixels(graphics, GraphFont, tester.Margin);

                // Two extra pixels on top of the label margin.
                marginPixels += 2;
                // The gap is in letter heights. A box 3 letters high gives 3.22.
                gap = tempSize.Height/letterSize.Height + 0.22;

            }
            // The top gap is never below half a letter, even with no labels.
            gap = Math.Max(gap, 0.5);

            if (TraceTopTitleLines > 0)
            {
                if (_graph != null)
                {
                    _graph.TraceTopTitleGapFromTop = 0.5; 
                }
                // Each title line adds one letter height, plus 0.08.
                gap += TraceTopTitleLines + 0.08;
            }
            
            SetLabelGaps(rightGap, gap, marginPixels);
        }

        /// <summary>
        /// sets the overlay mode of the graph
        /// </summary>
        protected void SetGraphOverlay(bool isOverlay, double elevation, double skew)
        {
            _graph?.SetOverlay(isOverlay, elevation, skew);
        }

        /// <summary>
        /// sets whether or not the X and Y axis are shown or not.
        /// </summary>
        /// <param name="displayXAxis"></param>
        /// <param name="displayYAxis"></param>
        protected void SetAxes(bool displayXAxis, bool displayYAxis)
        {
            _graph?.SetAxes(displayXAxis, displayYAxis);
        }

        /// <summary>
        /// sets whether or not to use an additional X axis at the top of the chromatogram.
        /// </summary>
        /// <param name="drawExtraAxis">whether or not to draw this axis</param>
        protected void SetExtraXAxes(bool drawExtraAxis)
        {
            _graph?.SetExtraXAxes(drawExtraAxis);
        }

        /// <summary>
        /// sets whether or not to join the chromatograms with a line or with steps.
        /// </summary>
        /// <param name="joinTraces"></param>
        protected void SetTracesMustJoin(bool joinTraces)
        {
            if (_graph != null)
            {
                _graph.TracesMustJoin = joinTraces;
            }
        }

        /// <summary>
        /// sets the range of x values for plotting.
        /// </summary>
        /// <param name="dataStartX"></param>
        /// <param name="dataEndX"></param>
        /// <param name="alternateDataStart"></param>
        /// <param name="alternateDataEnd"></param>
        protected void SetXRange(double dataStartX, double dataEndX, double alternateDataStart = 0, double alternateDataEnd = 0)
        {
            _graph?.SetXRange(dataStartX, dataEndX, alternateDataStart, alternateDataEnd);
        }

        /// <summary>
        /// sets the range of x values for plotted data for which we want to scale to, while still using the whole range of chromatogram data.
        /// </summary>
        /// <param name="trace"></param>
        /// <param name="dataStart"></param>
        /// <param name="dataEnd"></param>
        /// <param name="alternateDataStart"></param>
        /// <param name="alternateDataEnd"></param>
        protected void SetXRange(int trace, double dataStart, double dataEnd, double alternateDataStart, double alternateDataEnd)
        {
            _graph?.SetXRange(trace, dataStart, dataEnd, alternateDataStart, alternateDataEnd);
        }

        /// <summary>
        /// Returns the maximum or scale intensity (depending on how you have scaling set up) of the chromatogram
        /// </summary>
        /// <returns>base intensity</returns>
        public double BaseForTrace()
        {
            return _graph?.GetBase() ?? 0.0;
        }

        /// <summary>
        /// Returns the max displayed intensity value in the chromatogram
        /// </summary>
        /// <returns></returns>
        public double MaxDisplayedInTrace()
        {
            return _graph?.GetMaxDisplayedIntensity() ?? 0.0;
        }

        /// <summary>
        /// Gets the maximum intensity for the specified trace over the given x range
        /// </summary>
        /// <param name="traceIndex">trace index for which we are getting the maximum</param>
        /// <returns>maximum intensity</returns>
        protected double GetMaxForTrace(int traceIndex)
        {
            return _graph?.GetMaxForTrace(traceIndex) ?? 0.0;
        }

        /// <summary>
        /// Sets extra annotation beside each trace and a gap for it. If the trace satifies certain properties.
        /// </summary>
        /// <param name="rightOfTrace"></param>
        /// <param name="width"></param>
        /// <param name="gapFromGraph"></param>
        /// <param name="axis"></param>
        /// <param name="cursorInputType"></param>
        /// <param name="rightAxisToTop"></param>
        protected void SetRightOfTrace(RightOfTrace rightOfTrace, double width, double gapFromGraph = 0, Axis? axis = null, CursorRegion.CursorInputType cursorInputType = CursorRegion.CursorInputType.CursorNone, bool rightAxisToTop = false)
        {
            _graph?.SetRightOfTrace(rightOfTrace, width, gapFromGraph, axis, cursorInputType, rightAxisToTop);
        }


        public void ClearTextAnnotation(DoubleRange xDataRange, string key, int traceId)
        {
            if (key == null) throw new ArgumentNullException("key");
            List<IAnnotations> undeleted = new List<IAnnotations>(_annotationList.Count);
            //Get the TextAnnotations which match
            undeleted.AddRange(_annotationList.Where(item => item.Key != null && item.Key == key));
            foreach (IAnnotations annot in undeleted)
            {
                //Determine if we should delete a TextLabel in a PeakList in the given range.
                (annot as TextLabel)?.DeleteLabelsInXRange(xDataRange.Low, xDataRange.High, traceId);
            }
        }
        #endregion
        #endregion
        #endregion


        /// <summary>
        /// Indexes into the Y and Z axis name arrays: relative first, absolute second.
        /// </summary>
        public enum NameIndex
        {
            RelativeNameIndex = 0,
            AbsoluteNameIndex = 1
        }
        /// <summary>
        /// How often an axis name is shown. OnPrint shows it only while printing.
        /// </summary>
        public enum Named
        {
            Never = 0,
            OnPrint = 1,
            Always = 2
        }
    }
}
