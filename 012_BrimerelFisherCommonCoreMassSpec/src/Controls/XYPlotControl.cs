namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.Windows.Forms;

    /// <summary>
    /// A control to contain an XYGraph and provide acess to its functions
    /// This control actually contains an XYGraphPlot.  This control provides
    /// the same access to XYGraphPlot features that XYGraph provides
    /// Once the underlying XYGraphPlot is created, you would access all features
    /// through the XYPlot property
    /// You can extend the control in the user interface so the Methods and Properties
    /// can be applied to the underlying XYGraphPlot
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class XYPlotControl : UserControl, IZoomable, ISelectable, IPanable, IUndoRedo
    {
        /// <summary>
        /// The m_disposed.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The _cursor cross hair.
        /// </summary>
        private readonly CursorCrosshair _cursorCrossHair = new CursorCrosshair();

        /// <summary>
        /// The _end chosen.
        /// </summary>
        private BaselineEnd _endChosen;

        /// <summary>
        /// The _manager graphic marker.
        /// </summary>
        private readonly GraphicMarkerManager _markerManager = new GraphicMarkerManager();

        /// <summary>
        /// The _header manager.
        /// </summary>
        private HeadingManager _headerManager = new HeadingManager();

        /// <summary>
        /// The _maximum intensity.
        /// </summary>
        private double _maxIntensity = 1.0;

        /// <summary>
        /// The _minimum plot x.
        /// </summary>
        private double _minPlotX = 100000.0;

        /// <summary>
        /// The _minimum plot y.
        /// </summary>
        private double _minPlotAbsY = 100000.0;

        /// <summary>
        /// The _maximum plot y.
        /// </summary>
        private double _maxPlotAbsY = 1.0;

        /// <summary>
        /// The fixed baseline point time.
        /// </summary>
        private double _fixedBaselinePointTime;

        /// <summary>
        /// The fixed baseline point intensity.
        /// </summary>
        private double _fixedBaselinePointIntensity;

        /// <summary>
        /// The _cursor pick start point.
        /// </summary>
        private Point _cursorPickStartPoint;

        /// <summary>
        /// The _interactive cross hair.
        /// </summary>
        private readonly CursorCrosshair _interactiveCrossHair = new CursorCrosshair();

        /// <summary>
        /// The _trace for maximum intensity.
        /// </summary>
        private int _traceIdForMaxIntensity;

        /// <summary>
        /// The _max plot x.
        /// </summary>
        private double _maxPlotX;

        /// <summary>
        /// The _update range scale.
        /// </summary>
        private bool _updateRangeScale;

        /// <summary>
        /// The _update intensity scale.
        /// </summary>
        private bool _updateIntensityScale;

        /// <summary>
        /// The _plot is selected.
        /// </summary>
        private bool _plotIsSelected;

        /// <summary>
        /// The _amplify factor.
        /// </summary>
        private double _amplifyFactor = 2.0;

        /// <summary>
        /// The _amplify clear region.
        /// </summary>
        private bool _amplifyClearRegion;

        /// <summary>
        /// The _amplify enabled.
        /// </summary>
        private bool _amplifyEnabled;

        /// <summary>
        /// The _selected trace.
        /// </summary>
        private int _selectedTrace;

        /// <summary>
        /// The _pending marker.
        /// </summary>
        private bool _pendingMarker;

        /// <summary>
        /// X Position Marker
        /// </summary>
        protected const string XPositionMarkerName = "XPositionMarker";

        /// <summary>
        /// The _pick.
        /// </summary>
        private CursorPick _pick = new CursorPick();

        /// <summary>
        /// The _plot.
        /// </summary>
        private XYGraphPlot _plot = new XYGraphPlot();

        /// <summary>
        /// The _undo manager.
        /// </summary>
        private readonly UndoManager<XYGraphPlot> _undoManager;

        /// <summary>
        /// The _cursor translator.
        /// </summary>
        private readonly CursorInput _cursorInput = new CursorInput();

        /// <summary>
        /// The _plot scroll bar support.
        /// </summary>
        private readonly PlotScrollBarSupport _plotScrollBarSupport;

        /// <summary>
        /// The _detected peak annotation.
        /// </summary>
        private TextLabel _detectedPeakAnnotation;

        /// <summary>
        /// The _pending annotation.
        /// </summary>
        private bool _pendingAnnotation;

        /// <summary>
        /// The _x position marker position.
        /// </summary>
        private double _xPositionMarkerPosition;

        /// <summary>
        /// The _annotation manager.
        /// </summary>
        private readonly AnnotationManager _annotationManager = new AnnotationManager();

        /// <summary>
        /// The _unselected border color.
        /// </summary>
        private Color _unselectedBorderColor = SystemColors.InactiveBorder;

        /// <summary>
        /// The _selected border color.
        /// </summary>
        private Color _selectedBorderColor = SystemColors.ActiveCaption;

        /// <summary>
        /// Flag to enable/disable xPosition marker
        /// </summary>
        private bool _displayXPositionMarker = true;

        /// <summary>
        /// The _enable auto range selection handling.
        /// </summary>
        private bool _enableAutoRangeSelectionHandling = true;

        /// <summary>
        /// The _enable context menu.
        /// </summary>
        private bool _enableContextMenu;

        /// <summary>
        /// The _enable auto scrolling.
        /// </summary>
        private bool _enableAutoScrolling;

        /// <summary>
        /// The _use custom copy.
        /// </summary>
        private bool _useCustomCopy;

        /// <summary>
        /// The _custom copy width.
        /// </summary>
        private int _customCopyWidth;

        /// <summary>
        /// The _custom copy height.
        /// </summary>
        private int _customCopyHeight;

        /// <summary>
        /// The _pan enabled.
        /// </summary>
        private bool _panEnabled;

        /// <summary>
        /// The _cursor pan lock value.
        /// </summary>
        private double _cursorPanLockValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="XYPlotControl"/> class.
        /// Constructor
        /// </summary>
        public XYPlotControl()
        {
            this.FontFamilyName = "Arial";
            this.MinimumFontSize = 0.13;
            this.MaximumFontSize = 0.16;
            this.Id = new ControlIdentification("XYPlotControl", -1, -1);
            this.InitializeComponent();
            // AllPaintingInWmPaint with DoubleBuffer paints through an off-screen buffer, which
            // reduces flicker during crosshair and rubber-band updates.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            // The handler is subscribed here to match the initial true value of
            // _enableAutoRangeSelectionHandling. The EnableAutoRangeSelectionHandling setter keeps
            // the two in step.
            this.GraphRegionSelected += this.RangeSelectionHandler;
            this.PropertyChanged += this.XyPlotControl_PropertyChanged;
            // The undo manager is created with the initial plot, so stored views are XYGraphPlot
            // instances.
            this._undoManager = new UndoManager<XYGraphPlot>(this._plot);
            this._plotScrollBarSupport = new PlotScrollBarSupport(this.plotScrollBar);
            this.LegendPosition = HeadingManager.HeaderPosition.Top;
            this.LegendWidth = 10;
            this.CategoryGraphMinWidth = 15;
            // In design mode the control is filled with sample traces so it shows something in the
            // designer.
            if (this.DesignMode)
            {
                this.InitGraphDesignMode();
            }
        }

        #region control properties

        /// <summary>
        /// Gets or sets the pick.
        /// </summary>
        protected CursorPick Pick
        {
            get
            {
                return this._pick;
            }

            set
            {
                this._pick = value;
            }
        }

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        [Browsable(false)]
        public ControlIdentification Id { get; set; }

        /// <summary>
        /// Gets the plot.
        /// </summary>        
        [Browsable(false)]
        public XYGraphPlot XYPlot
        {
            get
            {
                return this._plot;
            }
        }

        /// <summary>
        /// Gets the cursor translator.
        /// </summary>        
        [Browsable(false)]
        public CursorInput CursorTranslator
        {
            get
            {
                return this._cursorInput;
            }
        }

        /// <summary>
        /// Gets or sets the detected peak annotation.
        /// </summary>        
        [Browsable(false)]
        public TextLabel DetectedPeakAnnotation
        {
            get
            {
                return this._detectedPeakAnnotation;
            }

            set
            {
                this._detectedPeakAnnotation = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether pending annotation.
        /// </summary>        
        [Browsable(false)]
        public bool PendingAnnotation
        {
            get
            {
                return this._pendingAnnotation;
            }

            set
            {
                this._pendingAnnotation = value;
            }
        }

        /// <summary>
        /// Gets or sets the unselected border color.
        /// </summary>
        [Category("Border")]
        [Description("Color of the Border when the Control is unselected")]
        public Color UnselectedBorderColor
        {
            get
            {
                return this._unselectedBorderColor;
            }

            set
            {
                this._unselectedBorderColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the selected border color.
        /// </summary>
        [Category("Border")]
        [Description("Color of the Border when the Control is selected")]
        public Color SelectedBorderColor
        {
            get
            {
                return this._selectedBorderColor;
            }

            set
            {
                this._selectedBorderColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the background gradient color.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("The color for gradient fill of the background")]
        public Color BackgroundGradientColor
        {
            get
            {
                return this._plot.PlotBackgroundGradientColor;
            }

            set
            {
                this._plot.PlotBackgroundGradientColor = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether background gradient fill.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("If set: gradient fill the background")]
        [DefaultValue(false)]
        public bool BackgroundGradientFill
        {
            get
            {
                return this._plot.PlotBackgroundGradientFill;
            }

            set
            {
                this._plot.PlotBackgroundGradientFill = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the background gradient mode.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Direction of gradient fill for the background")]
        public System.Drawing.Drawing2D.LinearGradientMode BackgroundGradientMode
        {
            get
            {
                return this._plot.PlotBackgroundGradientMode;
            }

            set
            {
                this._plot.PlotBackgroundGradientMode = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether display X position marker.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Flag whether to display X Position marker")]
        public bool DisplayXPositionMarker
        {
            get
            {
                return this._displayXPositionMarker;
            }

            set
            {
                this._displayXPositionMarker = value;
            }
        }

        /// <summary>
        /// Gets or sets the x position marker position.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("X position where to display X Position marker")]
        public double XPositionMarkerPosition
        {
            get
            {
                return this._xPositionMarkerPosition;
            }

            set
            {
                this._xPositionMarkerPosition = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether enable auto range selection handling.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("enable auto-zooming")]
        public bool EnableAutoRangeSelectionHandling
        {
            get
            {
                return this._enableAutoRangeSelectionHandling;
            }

            set
            {
                // An unchanged value returns early, so the handler is never subscribed twice.
                if (this._enableAutoRangeSelectionHandling == value)
                {
                    return;
                }

                if (!value)
                {
                    this.GraphRegionSelected -= this.RangeSelectionHandler;
                }
                else
                {
                    this.GraphRegionSelected += this.RangeSelectionHandler;
                }

                this._enableAutoRangeSelectionHandling = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether enable undo redo.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Enable/Disable the Undo/Redo feature")]
        public bool EnableUndoRedo
        {
            get
            {
                return this._undoManager.Enable;
            }

            set
            {
                this._undoManager.Enable = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether enable context menu.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Enable Control's own context menu")]
        public bool EnableContextMenu
        {
            get
            {
                return this._enableContextMenu;
            }

            set
            {
                this._enableContextMenu = value;
                // A null ContextMenuStrip removes the menu, so the host can supply its own.
                this.ContextMenuStrip = this._enableContextMenu ? this.XYPlotContextMenuStrip : null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether enable auto scrolling.
        /// </summary>
        [Category("ScrollBar Properties")]
        [Description("Enable Panning Scrollbar")]
        public bool EnableAutoScrolling
        {
            get
            {
                return this._enableAutoScrolling;
            }

            set
            {
                this._enableAutoScrolling = value;
                this.plotScrollBar.Enabled = value;
                this.plotScrollBar.Visible = value;
                // The scroll bar is resynced to the current range whenever its enabled state
                // changes.
                this.UpdatePlotScrollBar(this.XYPlot.Range);
                this.Invalidate();
            }
        }

        #region Plot Properties

        #region Chromatogram Style

        /// <summary>
        /// Gets or sets the chromatogram plot style.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Line drawing style")]
        public XYGraphBase.Style ChromatogramPlotStyle
        {
            get
            {
                return this._plot.XYPlotStyle;
            }

            set
            {
                this._plot.XYPlotStyle = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether smooth connected lines.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("smoothing (anti-alias) of connected line style traces. This affects rendering quality only, and not the shape of the plot.")]
        [DefaultValue(false)]
        public bool SmoothConnectedLines
        {
            get
            {
                return this._plot.SmoothConnectedLines;
            }

            set
            {
                this._plot.SmoothConnectedLines = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        #endregion Chromatogram Style

        // begin overlaid plot properties

        /// <summary>
        /// Gets or sets a value indicating whether overlay.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Overlay traces")]
        public bool Overlay
        {
            get
            {
                return this._plot.Overlay;
            }

            set
            {
                this._plot.Overlay = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the skew.
        /// skew: for overlaid traces
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Skew angle for overlaid traces")]
        public double Skew
        {
            get
            {
                return this._plot.Skew;
            }

            set
            {
                this._plot.Skew = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the elevation.
        /// elevation: for overlaid traces
        /// value 0 results in no elevation added to traces
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Elevation for overlaid traces")]
        public double Elevation
        {
            get
            {
                return this._plot.Elevation;
            }

            set
            {
                this._plot.Elevation = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether draw backdrop.
        /// drawbackdrop: add backdrop in overlaid traces
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Draw Backdrop in overlaid traces")]
        public bool DrawBackdrop
        {
            get
            {
                return this._plot.Backdrop;
            }

            set
            {
                this._plot.Backdrop = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether rotate text.
        /// rotate text: for peaklabel on peaks
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Rotate peak label text")]
        [DefaultValue(false)]
        public bool RotateText
        {
            get
            {
                return this._plot.Rotate;
            }

            set
            {
                this._plot.Rotate = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether box text.
        /// box text: for peaklabel on peaks
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Box peak label text")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValue(false)]
        public bool BoxText
        {
            get
            {
                return this._plot.Boxed;
            }

            set
                {
                    this._plot.Boxed = value;
                    this.OnPropertyChanged(EventArgs.Empty);
                }
        }

        // labelthreshold: for peaklabels

        /// <summary>
        /// Gets or sets the label threshold.
        /// Threshold (%) for peak labels
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Threshold (%) for peak labels")]
        [DefaultValue(0)]
        public double LabelThreshold
        {
            get
            {
                return this._plot.LabelThreshold;
            }

            set
            {
                this._plot.LabelThreshold = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        // label offset times value of data point
        /// <summary>
        /// Gets or sets the offset amt.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Maximum label offset")]
        public double OffsetAmt
        {
            get
            {
                return this._plot.LabelOffsetAmount;
            }

            set
            {
                this._plot.LabelOffsetAmount = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is offset.
        /// boolean to indicate label offset from trace or point
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Flag: label permitted to be offset")]
        [DefaultValue(true)]
        public bool IsOffset
        {
            get
            {
                return this._plot.LabelOffset;
            }

            set
            {
                this._plot.LabelOffset = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether x offset.
        /// boolean to indicate x axis is offset for bar graphs
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Flag: X axis is offset from data")]
        [DefaultValue(false)]
        public bool XOffset
        {
            get
            {
                return this._plot.IsXAxisOffset();
            }

            set
            {
                // The Y offset flag is read back and passed through so only X changes. YOffset
                // does the same for the other axis.
                this._plot.SetAxisOffsetsFlags(value, this._plot.IsYAxisOffset());
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether y offset.
        /// boolean to indicate y axis is offset for histograms and bar graphs
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Flag: Y axis is offset from data")]
        [DefaultValue(false)]
        public bool YOffset
        {
            get
            {
                return this._plot.IsYAxisOffset();
            }

            set
            {
                this._plot.SetAxisOffsetsFlags(this._plot.IsXAxisOffset(), value);
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether split axis.
        /// split axis: true then x axis is split into divisions
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Flag: X axis is split, into several equal sub ranges")]
        [DefaultValue(false)]
        public bool SplitAxis
        {
            get
            {
                return this._plot.IsXAxisSplit;
            }

            set
            {
                this._plot.IsXAxisSplit = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        // divisions: if split, specifies number of divisions

        /// <summary>
        /// Gets or sets the divisions.
        /// number of divisions for split axis
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Number of divisions of split X Axis")]
        [DefaultValue(2)]
        public int Divisions
        {
            get
            {
                return this._plot.NumberOfXAxisSplits;
            }

            set
            {
                this._plot.NumberOfXAxisSplits = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether percent y scale.
        /// pct y scale: use % of base for Y scale
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Use % of base value for Y scale (else use absolute values)")]
        public bool PercentYScale
        {
            get
            {
                return this._plot.PercentYScale;
            }

            set
            {
                this._plot.PercentYScale = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether exponential y scale.
        /// ExpYScale: true then y scale is 1.0E6 format
        /// ExpYScale needs PercentYScale set to false
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Show values on Y axis in E format, such as 1.0E6")]
        [DefaultValue(false)]
        public bool ExponentialYScale
        {
            get
            {
                return this._plot.ExponentialYScale;
            }

            set
            {
                this._plot.ExponentialYScale = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        // end overlaid plot properties

        // legend properties
        /// <summary>
        /// Gets or sets the x axis name.
        /// X axis name string, for XY plots, maxzoom +(MZ mode) shows X axis name, at end of mz scale
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Name to show on X Axis")]
        public string XAxisName
        {
            get
            {
                // An empty string is returned rather than null when there is no plot or no name.
                return this._plot?.XAxisName ?? string.Empty;
            }

            set
            {
                this._plot.XAxisName = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the y axis name.
        /// Y axis name sting, hi and lo index for overlaid and stacked plots
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Name to show on Y Axis")]
        public string YAxisName
        {
            get
            {
                return this._plot.YAxisName[0];
            }

            set
            {
                // The name is set for both the absolute and the relative index, so the axis shows
                // it in either scale mode.
                this._plot.SetYAxis(
                    this._plot.ShowYAxis, 
                    value, 
                    this._plot.YNameFrequency, 
                    GraphPlotBase.NameIndex.AbsoluteNameIndex);

                this._plot.SetYAxis(
                    this._plot.ShowYAxis, 
                    value, 
                    this._plot.YNameFrequency, 
                    GraphPlotBase.NameIndex.RelativeNameIndex);

                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the axis line color.
        /// axisline color: color of axis lines (if showaxis)
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Color of the Axis line")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisLineColor
        {
            get
            {
                return this._plot.AxisLineColor;
            }

            set
            {
                this._plot.AxisLineColor = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether horizontal grid lines.
        /// horizontalgridlines: draw horizontal axis grid lines
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Horizontal axis grid lines")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(false)]
        public bool HorizontalGridLines
        {
            get
            {
                return this._plot.HorizontalGridlines;
            }

            set
            {
                this._plot.HorizontalGridlines = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether vertical grid lines.
        /// verticalgridlines: draw vertical axis grid lines
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Vertical axis grid lines")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(false)]
        public bool VerticalGridLines
        {
            get
            {
                return this._plot.VerticalGridlines;
            }

            set
            {
                this._plot.VerticalGridlines = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the axis line thickness.
        /// axislinethickness: width of axis lines (if showaxis)
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Thickness of the Axis line")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(0)]
        public int AxisLineThickness
        {
            get
            {
                return this._plot.AxisLineThickness;
            }

            set
            {
                this._plot.AxisLineThickness = value;
                // This setter repaints directly instead of raising PropertyChanged, so it also
                // redraws outside the designer.
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the color of the axis name.
        /// axisnamecolor: color for axis name text
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Color of the Axis name")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisNameColor
        {
            get
            {
                return this._plot.AxisNameColor;
            }

            set
            {
                this._plot.AxisNameColor = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the color of the axis value.
        /// axisvaluecolor: color for axis value text
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Color of the Axis numeric values or category labels")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisValueColor
        {
            get
            {
                return this._plot.AxisValueColor;
            }

            set
            {
                this._plot.AxisValueColor = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the base mode.
        /// base mode: base value for scaling Y axis for overlaid and stacked plots
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Method of auto scaling")]
        public BaseMode BaseMode
        {
            get
            {
                return this._plot.BaseMode;
            }

            set
            {
                this._plot.BaseMode = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether fixed normalization.
        /// fix scale: true then FixedScale is scale value for overlaid and stacked plots
        /// Fixed scaling value (100%), when FixedNormalization is set.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Flag: Fix scaling to application provided value")]
        public bool FixedNormalization
        {
            get
            {
                return this._plot.FixScale;
            }

            set
            {
                this._plot.FixScale = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the fixed normalization value.
        /// </summary>
        /// <value>
        /// The fixed normalization value.
        /// </value>        
        [Category("Graph-Properties")]
        [Description("Fixed scaling value (100%), when FixedNormalization is set")]
        public double FixedNormalizationValue
        {
            get
            {
                return this._plot.TraceScaleValue;
            }

            set
            {
                this._plot.TraceScaleValue = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the normal mode.
        /// normalmode: type of internal scaling % base or abs value
        /// </summary>
        /// <value>
        /// The normal mode.
        /// </value>
        [Category("Graph-Properties")]
        [Description("Method of automatic normalization")]
        public NormalMode NormalMode
        {
            get
            {
                return this._plot.NormalMode;
            }

            set
            {
                this._plot.NormalMode = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the percent base minimum y.
        /// minyscale: min for y scale, if absolute values
        /// </summary>
        /// <value>
        /// The percent base minimum y.
        /// </value>
        [Category("Graph-Properties")]
        [Description("Minimum Y value, as a % of base value")]
        public double PercentBaseMinY
        {
            get
            {
                return this._plot.YAxisMinimum;
            }

            set
            {
                this._plot.YAxisMinimum = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the percent base maximum y.
        /// maxyscale: max for y scale, if absolute values
        /// </summary>
        /// <value>
        /// The percent base maximum y.
        /// </value>
        [Category("Graph-Properties")]
        [Description("Maximum Y value, as a % of base value")]
        public double PercentBaseMaxY
        {
            get
            {
                return this._plot.YAxisMaximum;
            }

            set
            {
                this._plot.YAxisMaximum = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether scale all same.
        /// scale all same: true then overlaid/stacked plots scaled with same value
        /// </summary>
        /// <value>
        /// The scale all same.
        /// </value>
        [Category("Graph-Properties")]
        [Description("If set, apply same scaling to all overlaid or stacked plots")]
        public bool ScaleAllSame
        {
            get
            {
                return this._plot.ScaleAllSame;
            }

            set
            {
                this._plot.ScaleAllSame = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        #region chromatogram and MSPlot properties

        /// <summary>
        /// Gets or sets a value indicating whether label rt.
        /// labelrt: true then label peak annotation with X value
        /// </summary>
        [Category("Graph-Properties")]
        [Description("PeakLabel plot with X data values")]
        public bool LabelRT
        {
            get
            {
                return this._plot.LabelX;
            }

            set
            {
                this._plot.LabelX = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        // precision: set precision for labels

        /// <summary>
        /// Gets or sets the precision.
        /// precision: number of decimals in peak label annotations
        /// </summary>
        [Category("Graph-Properties")]
        [Description("PeakLabel precision")]
        public int Precision
        {
            get
            {
                return this._plot.LabelDecimals;
            }

            set
            {
                this._plot.LabelDecimals = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the name of the font family.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Font Family Name")]
        [DefaultValue("Arial")]
        public string FontFamilyName { get; set; }

        /// <summary>
        /// Gets or sets the maximum size of the font.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Maximum Font Size")]
        [DefaultValue(0.16)]
        public double MaximumFontSize { get; set; }

        /// <summary>
        /// Gets or sets the minimum size of the font.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Minimum Font Size")]
        [DefaultValue(0.13)]
        public double MinimumFontSize { get; set; }

        /// <summary>
        /// Gets or sets the trace colors.
        /// tracecolors: for multiple plots
        /// Auto Assigned
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Trace Colors")]
        public System.Collections.Generic.List<Color> TraceColors
        {
            get
            {
                return this._plot.TraceColors;
            }

            set
            {
                this._plot.TraceColors = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the trace thickness.
        /// </summary>        
        [Category("Graph-Properties")]
        [Description("Trace Thickness")]
        public System.Collections.Generic.List<int> TraceThickness
        {
            get
            {
                return this._plot.TraceThickness;
            }

            set
            {
                this._plot.TraceThickness = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the trace dash style.
        /// </summary>        
        [Category("Graph-Properties")]
        [Description("Trace Dash Style")]
        public System.Collections.Generic.List<System.Drawing.Drawing2D.DashStyle> TraceDashStyle
        {
            get
            {
                return this._plot.TraceDashStyle;
            }

            set
            {
                this._plot.TraceDashStyle = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        #endregion chromatogram and MSPlot properties

        #endregion Plot Properties

        #region category plot properties

        /// <summary>
        /// Gets or sets the location of the plot legend.
        /// </summary>        
        [Category("Graph-Category-Properties")]
        [Description("Location of legend")]
        public HeadingManager.HeaderPosition LegendPosition { get; set; }

        /// <summary>
        /// Gets or sets the width of the legend.
        /// </summary>        
        [Category("Graph-Category-Properties")]
        [Description("Width of legend when legend is left or right")]
        public int LegendWidth { get; set; }

        /// <summary>
        /// Gets or sets the width of the category graph minimum width.
        /// </summary>        
        [Category("Graph-Category-Properties")]
        [Description("Width of graph for category style plot, when legend is left or right.")]
        public int CategoryGraphMinWidth { get; set; }

        #endregion category plot properties

        #region Copy to Clipboard Properties

        /// <summary>
        /// Gets or sets a value indicating whether use custom copy.
        /// </summary>        
        [Category("Graph Copy-Properties")]
        [Description("Enables use of copy size and resolution from context menu")]
        [DefaultValue(false)]
        public bool UseCustomCopy
        {
            get
            {
                return this._useCustomCopy;
            }

            set
            {
                this._useCustomCopy = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the width of the custom copy.
        /// </summary>        
        [Category("Graph Copy-Properties")]
        [Description("Width in pixels for custom copy feature")]
        [DefaultValue(false)]
        public int CustomCopyWidth
        {
            get
            {
                return this._customCopyWidth;
            }

            set
            {
                this._customCopyWidth = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the height of the custom copy.
        /// </summary>        
        [Category("Graph Copy-Properties")]
        [Description("Height in pixels for custom copy feature")]
        [DefaultValue(false)]
        public int CustomCopyHeight
        {
            get
            {
                return this._customCopyHeight;
            }

            set
            {
                this._customCopyHeight = value;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }
        #endregion

        #endregion control properties

        #region private methods

        /// <summary>
        /// Adds the x position marker.
        /// </summary>
        private void AddXPositionMarker()
        {
            // The old marker is removed first. Without this, each paint would add another copy
            // under the same group name.
            this._plot.RemoveMarker(XPositionMarkerName);
            // The arrow spans the selected trace's full absolute intensity range and sits at a
            // single X, since start and end positions are equal.
            var absoluteRange = this._plot.TraceAbsoluteIntensityRange(this._selectedTrace);
            var xpmm = new GraphicMarker
            {
                MarkerStyle = GraphicMarker.Style.SingleArrowLine,
                IntensityScale = GraphicMarker.ScaleType.Absolute,
                Behind = false,
                StartIntensity = absoluteRange.Low,
                EndIntensity = absoluteRange.High,
                StartPosition = this._xPositionMarkerPosition,
                EndPosition = this._xPositionMarkerPosition,
                TraceMarkerDrawnOn = this._selectedTrace,
                Outline = true,
                Fill = true,
                LineColor = Color.Red,
                FillColor = Color.Black,
                SymbolAtMarkerEnds = new Symbol(Symbol.SymbolType.None),
                IdValue = 0,
                FillDirection = GraphicMarker.FillDirectionType.FillUp,
                GroupName = XPositionMarkerName
            };
            this._plot.AddMarker(xpmm);
        }

        /// <summary>
        /// Handle Amplification
        /// </summary>
        /// <param name="start">
        /// The start.
        /// </param>
        /// <param name="end">
        /// The end.
        /// </param>
        private void HandleAmplify(Point start, Point end)
        {
            // Amplify uses the ordered X range, so a right-to-left drag still gives Low <= High.
            DoubleRange range = this._cursorInput.OrderedXdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            // Enable takes precedence. Clearing a region only happens when amplify is off.
            if (this._amplifyEnabled)
            {
                    this._plot.AddAmplifier(this._amplifyFactor, range.Low, range.High);
            }
            else if (this._amplifyClearRegion)
            {
                this._plot.ClearAmplifier(range.Low, range.High);
            }           
        }

        /// <summary>
        /// Graph control handling xAxis zoom
        /// </summary>
        /// <param name="range">
        /// The range.
        /// </param>
        /// <returns>
        /// The zoom result
        /// </returns>
        private bool HandleXaxisZoom(DoubleRange range)
        {
            // Ranges that are not significant, for example from a drag of a pixel or two, are
            // ignored and leave the stored range unchanged.
            if (!range.IsSignificant)
            {
                return false;
            }

            // Exact double comparison is used. Any change, however small, marks the range for
            // update. An identical re-selection returns false, so nothing is pushed to undo.
            if (this._minPlotX != range.Low || this._maxPlotX != range.High)
            {
                this._minPlotX = range.Low;
                this._maxPlotX = range.High;
                // The new range is not applied here. Draw applies it on the next paint, which is
                // why callers Invalidate afterwards.
                this._updateRangeScale = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Graph control handling yAxis zoom
        /// </summary>
        /// <param name="range">
        /// The range.
        /// </param>
        /// <returns>
        /// The zoom result
        /// </returns>
        private bool HandleYaxisZoom(DoubleRange range)
        {
            if (!range.IsSignificant)
            {
                return false;
            }

            if (this._minPlotAbsY != range.Low || this._maxPlotAbsY != range.High)
            {
                this._minPlotAbsY = range.Low;
                this._maxPlotAbsY = range.High;
                this._updateIntensityScale = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handle on mouse move event and display xPosition
        /// </summary>
        /// <param name="start">
        /// The start.
        /// </param>
        private void HandleXUpdate(Point start)
        {
            var region = this._cursorInput.Find(start.X, start.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            var xCoordinate = 0.0;
            if (region != null)
            {
                xCoordinate = region.XdataValue(start.X, start.Y);
            }

            this.HandleTraceSelection(start);
            // With no region under the point, X 0.0 and trace 0 are used.
            this.HandleXValueUpdate(xCoordinate, region?.TraceId ?? 0);
        }

        /// <summary>
        /// Handles handleTrace selection
        /// </summary>
        /// <param name="start">
        /// The start.
        /// </param>
        private void HandleTraceSelection(Point start)
        {
            // A click outside all regions selects trace 0. SelectTrace is called only when the
            // selection actually changes.
            var traceId = this._cursorInput.Find(start.X, start.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll)?.TraceId ?? 0;
            if (traceId != this._selectedTrace)
            {
                this._selectedTrace = traceId;
                this._plot.SelectTrace(this._selectedTrace);
            }
        }

        /// <summary>
        /// Handle on mouse move event and display xPosition
        /// </summary>
        /// <param name="xValue">
        /// The x value.
        /// </param>
        /// <param name="traceId">
        /// The trace identifier.
        /// </param>
        private void HandleXValueUpdate(double xValue, int traceId)
        {
            var data = this._plot.GetDataForTraceId(traceId);
            if (data == null)
            {
                return;
            }

            var index = data.FindPoint(xValue);
            var xPosition = xValue;
            // The event is raised only when FindPoint returns a positive index, and the X then
            // snaps to that data point. Otherwise the raw cursor X is kept and no event is raised.
            if (index > 0)
            {
                xPosition = data.X(index);
                this.OnRetentionTimeSelected(new RetentionTimeEventArgs(xPosition));
            }

            this.UpdateXPosition(xPosition);
        }

        /// <summary>
        /// Handles handle annotation
        /// </summary>
        /// <param name="start">
        /// The start.
        /// </param>
        /// <param name="end">
        /// The end.
        /// </param>
        private void HandleAnnotation(Point start, Point end)
        {
            DoubleRange valuesX = this._cursorInput.UnorderedXdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            DoubleRange valuesY = this._cursorInput.UnorderedYdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            this._annotationManager.AnnotationHandler(valuesX, valuesY, this._selectedTrace);
            GraphAnnotationChangedEventArgs args = new GraphAnnotationChangedEventArgs(start, end, valuesX, valuesY, this._selectedTrace, new ControlIdentification());
            this.OnGraphAnnotationChanged(args);
            this._pendingAnnotation = false;
        }

        /// <summary>
        /// The handle graphic marker.
        /// </summary>
        /// <param name="start">
        /// The start.
        /// </param>
        /// <param name="end">
        /// The end.
        /// </param>
        private void HandleGraphicMarker(Point start, Point end)
        {
            DoubleRange valuesX = this._cursorInput.UnorderedXdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            DoubleRange valuesY = this._cursorInput.UnorderedYdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            this._markerManager.GraphicMarkerHandler(valuesX.Low, valuesX.High, valuesY.Low, valuesY.High, this._selectedTrace);
            this._pendingMarker = false;
        }

        /// <summary>
        /// The set annotation.
        /// </summary>
        private void SetAnnotation()
        {
            this._annotationManager.AnnotationSet();
            if (this._detectedPeakAnnotation != null)
            {
                this._plot.AddAnnotation(this._detectedPeakAnnotation);
            }
        }

        /// <summary>
        /// Update X Position value
        /// </summary>
        /// <param name="time">
        /// The time.
        /// </param>
        private void UpdateXPosition(double time)
        {
            this._xPositionMarkerPosition = time;
        }

        /// <summary>
        /// To raise GraphRegionSelected Event
        /// </summary>
        /// <param name="start">
        /// The start.
        /// </param>
        /// <param name="end">
        /// The end.
        /// </param>
        private void RaiseGraphRegionSelectedEvent(Point start, Point end)
        {
            // Point.IsEmpty is true only for (0, 0), so a pick that begins or ends exactly at the
            // top-left pixel raises no region event.
            if (this._cursorInput == null || start.IsEmpty || end.IsEmpty)
            {
                return;
            }

            // The event carries ordered data ranges (Low <= High), whatever the pixel order.
            var dataRangeX = this._cursorInput.OrderedXdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            var dataRangeY = this._cursorInput.OrderedYdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            var args = new GraphRegionSelectedEventArgs(new GenericRange<Point>(start, end), dataRangeX, dataRangeY, this.Id);
            this.OnGraphRegionSelected(args);
        }

        /// <summary>
        /// The hit test.
        /// </summary>
        /// <param name="point">
        /// The point.
        /// </param>
        /// <param name="region">
        /// The region.
        /// </param>
        /// <returns>
        /// The <see cref="CursorCrosshair.CrosshairStyle"/>.
        /// </returns>
        public CursorCrosshair.CrosshairStyle HitTest(Point point, ref CursorRegion region)
        {
            var crosshairstyle = CursorCrosshair.CrosshairStyle.Crosshair;
            if (region != null)
            {
                // A marker hit anywhere in the region switches the crosshair to the small style.
                GraphicMarkerBase graphicmarker;
                using (var graphics = this.CreateGraphics())
                {
                    graphicmarker = this._plot.HitTest(graphics, point, region, this._selectedTrace);
                }
                if (graphicmarker != null)
                {
                    crosshairstyle = CursorCrosshair.CrosshairStyle.SmallCrosshair;
                }
            }

            return crosshairstyle;
        }

        /// <summary>
        /// The peak hit test.
        /// </summary>
        /// <param name="point">
        /// The point.
        /// </param>
        /// <param name="region">
        /// The region.
        /// </param>
        /// <param name="startPoint">
        /// The start point.
        /// </param>
        /// <param name="endChosen">
        /// The end chosen.
        /// </param>
        /// <param name="fixedPointX">
        /// The fixed point x.
        /// </param>
        /// <param name="fixedPointY">
        /// The fixed point y.
        /// </param>
        /// <returns>
        /// The <see cref="IXYData"/>.
        /// </returns>
        public IXYData PeakHitTest(Point point, ref CursorRegion region, ref Point startPoint, ref BaselineEnd endChosen, ref double fixedPointX, ref double fixedPointY)
        {
            IXYData pendingPeakData = null;
            if (region != null)
            {
                GraphicMarkerBase graphicmarker;
                using (var graphics = this.CreateGraphics())
                {
                    graphicmarker = this._plot.HitTest(graphics, point, region, this._selectedTrace);
                }
                if (graphicmarker != null)
                {
                    // Left is the default. On equal distances the start end moves and EndPosition
                    // stays fixed.
                    endChosen = BaselineEnd.Left;
                    double xDataValue = region.XdataValue(point.X, point.Y);
                    pendingPeakData = this._plot.GetTraceData(this._selectedTrace);
                    // The marker end nearer the cursor is the one the user drags, and the other
                    // end becomes the fixed point. For example, with StartPosition 2.0,
                    // EndPosition 3.0 and a click at 2.8, the distances are 0.8 and 0.2, so Right
                    // is chosen and Start (2.0) is fixed.
                    if (Math.Abs(xDataValue - graphicmarker.StartPosition) > Math.Abs(xDataValue - graphicmarker.EndPosition))
                    {
                        endChosen = BaselineEnd.Right;
                        fixedPointX = graphicmarker.StartPosition;
                        fixedPointY = graphicmarker.StartIntensity;
                        // startPoint is moved to the pixel of the fixed end so the rubber band is
                        // drawn from the fixed end, not from the click.
                        startPoint.X = region.XCoordinateAtValue(fixedPointX);
                        startPoint.Y = region.YCoordinateAtValue(fixedPointY);
                    }
                    else
                    {
                        fixedPointX = graphicmarker.EndPosition;
                        fixedPointY = graphicmarker.EndIntensity;
                        startPoint.X = region.XCoordinateAtValue(fixedPointX);
                        startPoint.Y = region.YCoordinateAtValue(fixedPointY);
                    }
                }
            }

            return pendingPeakData;
        }
        #endregion privatemethods

        #region public methods

        /// <summary>
        /// Initializes the plot.
        /// </summary>
        public void InitializePlot()
        {
            this._cursorInput.Clear();
        }

        /// <summary>
        /// the function needs to be run after data for the plot is somplete. This function will calculate
        /// the min and max of the data, and will configre the scale by calling several required functions.
        /// </summary>
        public void DataUpdateComplete()
        {
            // The trace recorded as the maximum intensity becomes the selected one. This is trace
            // 0 unless AddTraces has recorded another.
            this._selectedTrace = this._traceIdForMaxIntensity;
            this._plot.SetFontAttributes(this.FontFamilyName, this.MinimumFontSize, this.MaximumFontSize);
            this._plot.TitleAtRight = true;
            this._plot.SpaceAtRight = 10;
            // The plot is handed this control's cursor input, which maps mouse pixels to data for
            // all the handlers.
            this._plot.AssignCursorInput(this._cursorInput);
            this._plot.SetBorderAttributes(true, this._unselectedBorderColor, true);
            if (this._annotationManager != null)
            {
                this._annotationManager.GraphPlot = this._plot;
            }

            if (this._markerManager != null)
            {
                this._markerManager.GraphPlot = this._plot;
            }

            // Any zoom requested before the data was complete is discarded.
            this._updateRangeScale = false;
            this._updateIntensityScale = false;
            // New data invalidates every stored view, so undo/redo starts empty.
            this._undoManager.ClearUnDoRedo();
        }

        /// <summary>
        /// Create a new category plot, such as a bar graph
        /// </summary>
        /// <param name="categories">
        /// The categories.
        /// </param>
        /// <param name="dataSeries">
        /// The data series.
        /// </param>
        /// <param name="chartTitle">
        /// The chart title.
        /// </param>
        /// <param name="legendTextColor">
        /// The legend text color.
        /// </param>
        /// <param name="setStyles">
        /// The set styles.
        /// </param>
        /// <param name="margin">
        /// The margin.
        /// </param>
        public void CreateCategoryPlot(
            string[] categories,
            DataSeries[] dataSeries,
            string chartTitle,
            Color legendTextColor,
            bool setStyles,
            double margin)
        {
            if (categories == null)
            {
                throw new ArgumentNullException("categories");
            }

            if (dataSeries == null)
            {
                throw new ArgumentNullException("dataSeries");
            }

            int categoryCount = categories.Length;

            if (setStyles)
            {
                this.Overlay = true;                    // true = bar graph ploted stacked
                this.Elevation = 0.0;                   // no elevation
                this.DrawBackdrop = false;              // no backdrop
                this.BaseMode = BaseMode.LargestDisplayed;  // scale so largest displayed = 100%
                this.NormalMode = NormalMode.PercentBase;   // scale traces to % of 100,
                this.PercentYScale = false;             // no percent, show absolute values on y axis
                this.ScaleAllSame = true;               // scale plots with same scale value, so 100% means all
            }

            // set up data series legend, and pull off data array for plot creation
            double[][] data = new double[dataSeries.Length][];
            // The style lists are rebuilt so the entry for trace j matches series j. The legend
            // and bar traces rely on this order.
            this.TraceColors.Clear();
            this.TraceDashStyle.Clear();
            this.TraceThickness.Clear();
            for (int j = 0; j < dataSeries.Length; j++)
            {
                var dataSeriesDataValue = dataSeries[j].DataValues;
                // A null series, or one whose length differs from the category count, is rejected
                // before any trace is replaced.
                if (dataSeriesDataValue == null || dataSeriesDataValue.Length != categoryCount)
                {
                    throw new ArgumentException("Data series must have same length", "dataSeries");
                }

                data[j] = dataSeriesDataValue;

                // add data for legend
                this.TraceColors.Add(dataSeries[j].LineColor);
                this.TraceDashStyle.Add(dataSeries[j].LineStyle);
                this.TraceThickness.Add(dataSeries[j].LineThickness);
            }

            // create plot
            // the TraceColors array must be filled before this call
            this.XYPlot.ClearTraceList();

            // add legend so traces match order added and assignment of color to traces
            this.CreateLegend(dataSeries, chartTitle, legendTextColor);

            // add bar graph plot
            this.AddCategoryPlotTraces(categories, data, margin);

            // add line symbol traces
            this.AddCategoryTraces(dataSeries);
            // Category labels are attached after all traces exist, using index 0.
            this.XYPlot.EnableCategoryAxis(0, categories);
        }

        /// <summary>
        /// The add category traces.
        /// </summary>
        /// <param name="dataSeries">
        /// The data series.
        /// </param>
        private void AddCategoryTraces(DataSeries[] dataSeries)
        {
            foreach (var series in dataSeries)
            {
                var traceData = new XYTraceData();

                // Create symbol trace
                var pointCount = series.DataValues?.Length ?? 0;
                // Series with no values or no symbol type add no symbol trace and no extra color.
                if (pointCount != 0 && series.Symbol != Symbol.SymbolType.None)
                {
                    var points = new XYPoint[pointCount];
                    var dataValues = series.DataValues;
                    if (dataValues != null)
                    {
                        for (int i = 0; i < pointCount; i++)
                        {
                            // Symbols are placed at the same integer X as their category's bar.
                            points[i].X = i;
                            points[i].Y = dataValues[i];
                        }
                    }

                    traceData.PointsArray(points);
                    var symbolSize = series.SymbolSize;
                    if (symbolSize == 0)
                    {
                        // A symbol size of zero is replaced by 0.1 so the symbol remains visible.
                        symbolSize = 0.1;
                    }

                    // The symbol color is appended after the per-series colors, so symbol traces
                    // take colors after the bar traces in the same list.
                    this.TraceColors.Add(series.SymbolColor);
                    this.XYPlot.AddSymbolTrace(
                        traceData,
                        0,
                        true,
                        string.Empty,
                        new Symbol(series.Symbol) { FillSymbol = series.SymbolFilled },
                        series.SymbolColor,
                        series.SymbolColor,
                        symbolSize);
                }
            }
        }

        /// <summary>
        /// The create legend.
        /// </summary>
        /// <param name="dataSeries">
        /// The data series.
        /// </param>
        /// <param name="chartTitle">
        /// The chart title.
        /// </param>
        /// <param name="legendTextColor">
        /// The legend text color.
        /// </param>
        private void CreateLegend(DataSeries[] dataSeries, string chartTitle, Color legendTextColor)
        {
            var legend = this.MakeLegend(dataSeries, chartTitle, ref legendTextColor);

            // add the legend to selected position
            this.SetHeading(this.LegendPosition, legend, false, false);

            // With the legend at Top, MakeLegend puts the title in the legend itself. In other
            // positions a separate title is placed at Top.
            if (this.LegendPosition != HeadingManager.HeaderPosition.Top && !string.IsNullOrEmpty(chartTitle))
            {
                // title
                TextBlock title = new TextBlock(50, 1.3F, null);
                // The title is added after SetHeading, because SetHeading clears every position.
                title.Add(chartTitle, -1002.0, 0.1, legendTextColor, true);

                // add the legend to top position
                if (this._headerManager != null)
                {
                    this._headerManager.SetHeader(HeadingManager.HeaderPosition.Top, title, false, false);
                }
            }
        }

        /// <summary>
        /// The make legend.
        /// </summary>
        /// <param name="dataSeries">
        /// The data series.
        /// </param>
        /// <param name="chartTitle">
        /// The chart title.
        /// </param>
        /// <param name="legendTextColor">
        /// The legend text color.
        /// </param>
        /// <returns>
        /// The <see cref="TextBlock"/>.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// </exception>
        private TextBlock MakeLegend(DataSeries[] dataSeries, string chartTitle, ref Color legendTextColor)
        {
            string title = string.Empty;
            CategoryLegend legend = new CategoryLegend();
            switch (this.LegendPosition)
            {
                // The Top and Bottom legends use a width of 50 with a minimum tile of 50 by 10.
                // The Left and Right legends use LegendWidth and CategoryGraphMinWidth and have
                // their side headings centred.
                case HeadingManager.HeaderPosition.Top:
                    legend.LegendWidth = 50;
                    this.XYPlot.SetTileMinDrawingSize(50, 10);
                    title = chartTitle;
                    break;
                case HeadingManager.HeaderPosition.Bottom:
                    legend.LegendWidth = 50;
                    this.XYPlot.SetTileMinDrawingSize(50, 10);
                    break;
                case HeadingManager.HeaderPosition.Right:
                    legend.LegendWidth = this.LegendWidth;
                    this.XYPlot.SetTileMinDrawingSize(this.CategoryGraphMinWidth, 10);
                    this.XYPlot.CenterSideHeadings(true);
                    break;
                case HeadingManager.HeaderPosition.Left:
                    legend.LegendWidth = this.LegendWidth;
                    this.XYPlot.SetTileMinDrawingSize(this.CategoryGraphMinWidth, 10);
                    this.XYPlot.CenterSideHeadings(true);
                    break;
                // Only the four header positions are supported.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return legend.CreateCategoryPlotLegend(dataSeries, title, legendTextColor);
        }

        /// <summary>
        /// Create a new category plot, such as a bar graph
        /// </summary>
        /// <param name="categories">
        /// The categories.
        /// </param>
        /// <param name="dataSeries">
        /// The data series.
        /// </param>
        /// <param name="margin">
        /// The margin.
        /// </param>
        public void CreateCategoryPlot(string[] categories, double[][] dataSeries, double margin)
        {
            if (categories == null)
            {
                throw new ArgumentNullException("categories");
            }

            if (dataSeries == null)
            {
                throw new ArgumentNullException("dataSeries");
            }

            int categoryCount = categories.Length;
            foreach (double[] dataSeriesItem in dataSeries)
            {
                if (dataSeriesItem.Length != categoryCount)
                {
                    throw new ArgumentException("Data series must have same length", "dataSeries");
                }
            }

            this.XYPlot.ClearTraceList();

            // add bar graph plot
            this.AddCategoryPlotTraces(categories, dataSeries, margin);
            this.XYPlot.EnableCategoryAxis(0, categories);
        }

        private void AddCategoryPlotTraces(string[] categories, double[][] dataSeries, double margin)
        {
            // Category i is placed at X = i, and every series shares this one index array. For
            // example, 3 categories give X values 0, 1 and 2.
            double[] indices = new double[categories.Length];
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = i;
            }

            double[][] indicies = new double[dataSeries.Length][];
            for (int i = 0; i < indicies.Length; i++)
            {
                indicies[i] = indices;
            }

            // the TraceColors array must be filled before this call
            this.AddTraces(indicies, dataSeries, dataSeries.Length);
            // The margin pads both ends so the first and last bars are not cut at the axis. For
            // example, with 3 categories and margin 0.5, the axis runs from -0.5 to 2.5.
            this.XYPlot.XAxisDataMin -= margin;
            this.XYPlot.XAxisDataMax += margin;
            // DataUpdateComplete runs after the margin, so undo history starts from the padded
            // view.
            this.DataUpdateComplete();
            this.Invalidate();
        }

        /// <summary>
        /// Adds multiple T-plot pointsX/pointsY plots to be viewed in a graph
        /// </summary>
        /// <param name="pointsX">
        /// The points x.
        /// </param>
        /// <param name="pointsY">
        /// The points y.
        /// </param>
        /// <param name="numberOfPlots">
        /// The number of plots.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int AddTraces(double[][] pointsX, double[][] pointsY, int numberOfPlots)
        {
            // -1 is returned when either array is null or numberOfPlots is 0. Otherwise the id of
            // the last trace added is returned.
            int traceId = -1;
            if ((pointsY != null) && (pointsX != null))
            {
                // numberOfPlots must not exceed either array's length. Each Y series must be at
                // least as long as its X series, because X sets the point count.
                for (int p = 0; p < numberOfPlots; p++)
                {
                    var dY = pointsY[p];
                    var dX = pointsX[p];
                    var length = dX.Length;
                    var traceMax = -1e+50;
                    XYPoint[] points = new XYPoint[length];
                    for (int i = 0; i < length; i++)
                    {
                        points[i].Y = dY[i];
                        points[i].X = dX[i];
                        traceMax = Math.Max(traceMax, dY[i]);
                    }

                    var trace = new XYTraceData();
                    trace.PointsArray(points);

                    // addd Xydatatrace to plot
                    traceId = this._plot.AddTrace(trace, false, string.Empty);

                    // track tracerelement with maximum intensity
                    if (traceMax > this._maxIntensity)
                    {
                        this._maxIntensity = traceMax;
                        // AddTrace returns -1; the new trace's id is its index in TraceList.
                        this._traceIdForMaxIntensity = this._plot.TraceList.Count - 1;
                    }
                }
            }

            // The scroll bar is set up for the new data before undo history is cleared.
            this.InitializeScrollBar();
            this._undoManager.ClearUnDoRedo();
            return traceId;
        }

        /// <summary>
        /// To remove all Traces in plot
        /// </summary>
        public void RemoveAllTraces()
        {
            this._plot.ClearTraceList();
            this._undoManager.ClearUnDoRedo();
        }

        /// <summary>
        /// Adds a heading block that will be a collection of text blocks.
        /// </summary>
        /// <param name="headerPosition">
        /// The header position.
        /// </param>
        /// <param name="textBlock">
        /// The text block.
        /// </param>
        /// <param name="toTop">
        /// The to top.
        /// </param>
        /// <param name="toBottom">
        /// The to bottom.
        /// </param>
        public virtual void SetHeading(
            HeadingManager.HeaderPosition headerPosition,
            TextBlock textBlock,
            bool toTop,
            bool toBottom)
        {
            if (this._headerManager != null)
            {
                this._headerManager.GraphPlot = this.XYPlot;
                // All four positions are cleared first, so after this call only the given position
                // holds a heading.
                this._headerManager.SetHeader(HeadingManager.HeaderPosition.Bottom, null, toTop, toBottom);
                this._headerManager.SetHeader(HeadingManager.HeaderPosition.Top, null, toTop, toBottom);
                this._headerManager.SetHeader(HeadingManager.HeaderPosition.Left, null, toTop, toBottom);
                this._headerManager.SetHeader(HeadingManager.HeaderPosition.Right, null, toTop, toBottom);
                this._headerManager.SetHeader(headerPosition, textBlock, toTop, toBottom);
                this.Invalidate(this.ClientRectangle);
            }
        }

        /// <summary>
        /// Clears the header.
        /// </summary>
        public void ClearHeaders()
        {
            if (this._headerManager != null)
            {
                // A fresh manager replaces the old one, so no earlier heading survives.
                this._headerManager = new HeadingManager(this.XYPlot);
                this._headerManager.SetHeader();
                this.Invalidate(this.ClientRectangle);
            }
        }

        /// <summary>
        /// The toggle plot selection.
        /// </summary>
        public void TogglePlotSelection()
        {
            if (this._plot != null)
            {
                this._plotIsSelected = !this._plotIsSelected;
                this._plot.BorderColor = this._plotIsSelected ? this._selectedBorderColor : this._unselectedBorderColor;
            }
        }

        /// <summary>
        /// The pan.
        /// </summary>
        /// <param name="percentage">
        /// The percentage.
        /// </param>
        /// <param name="forward">
        /// The forward.
        /// </param>
        public void Pan(double percentage, bool forward)
        {
            // -1 is a sentinel that toggles pan mode without panning. Unlike TogglePan, it does
            // not change the cursor.
            if (percentage == -1)
            {
                this._panEnabled = !this._panEnabled;
                return;
            }

            if (this._plot != null)
            {
                this._plot.PanXRange(percentage, forward);
            }

            this.Invalidate();
        }

        /// <summary>
        /// This overload moves the view to an explicit X range and does not repaint. The caller
        /// invalidates.
        /// </summary>
        public void Pan(double start, double end)
        {
            if (this._plot != null)
            {
                this._plot.PanXRange(start, end);
            }
        }

        #region Amplifier support

        /// <summary>
        /// The update amplifiers.
        /// </summary>
        /// <param name="attribute">
        /// The attribute.
        /// </param>
        public void UpdateAmplifiers(AmplifyAttribute attribute)
        {
            if (attribute != null)
            {
                // A clear-all removes every amplifier and leaves the stored factor and mode
                // unchanged.
                if (attribute.ClearAllAmplifiers)
                {
                    this._plot.ClearAllAmplifiers();
                }
                else
                {
                    this._amplifyClearRegion = attribute.ClearAmplifyRegion;
                    this._amplifyEnabled = attribute.EnableAmplifier;
                    this._amplifyFactor = attribute.AmplifyFactor;
                }

                this.Invalidate();
            }
        }
        #endregion

        #region Annotation Support
        /// <summary>
        /// The update annotation.
        /// </summary>
        /// <param name="attribute">
        /// The attribute.
        /// </param>
        public void UpdateAnnotation(AnnotationAttribute attribute)
        {
            if (attribute != null)
            {
                // Any attribute other than a clear-all arms a pending annotation for the next
                // drag.
                this._pendingAnnotation = attribute.ClearAllAnnotations ? false : true;
                this._annotationManager.AnnotationUpdate(attribute);
                this.Invalidate();
            }
        }

        /// <summary>
        /// The add annotation.
        /// </summary>
        /// <param name="annotationAttribute">
        /// The annotation attribute.
        /// </param>
        /// <param name="valuesX">
        /// The values x.
        /// </param>
        /// <param name="valuesY">
        /// The values y.
        /// </param>
        /// <param name="traceId">
        /// The trace id.
        /// </param>
        public void AddAnnotation(AnnotationAttribute annotationAttribute, DoubleRange valuesX, DoubleRange valuesY, int traceId)
        {
            // The plot is attached if needed, so annotations can be added before
            // DataUpdateComplete has run.
            if (this._annotationManager.GraphPlot == null)
            {
                this._annotationManager.GraphPlot = this.XYPlot;
            }

            this._annotationManager.AnnotationUpdate(annotationAttribute);
            this._annotationManager.AnnotationHandler(valuesX, valuesY, traceId);
        }
        #endregion

        #region Graphic Marker support

        /// <summary>
        /// The update graphic marker.
        /// </summary>
        /// <param name="attribute">
        /// The attribute.
        /// </param>
        public void UpdateGraphicMarker(GraphicMarkerAttribute attribute)
        {
            if (attribute != null)
            {
                // Any attribute other than a clear-all arms a pending marker for the next drag.
                this._pendingMarker = attribute.ClearAllMarkers ? false : true;
                this._markerManager.GraphicMarkerUpdate(attribute);
                this.Invalidate();
            }
        }
        #endregion

        /// <summary>
        /// Update X Position value
        /// </summary>
        /// <param name="time">
        /// The time.
        /// </param>
        public void UpdateXPositionMarker(double time)
        {
            this.UpdateXPosition(time);
            this.Invalidate();
        }

        /// <summary>
        /// The print page handler.
        /// </summary>
        /// <param name="rect">
        /// The rect.
        /// </param>
        /// <param name="graphics">
        /// The graphics.
        /// </param>
        public virtual void PrintPageHandler(Rectangle rect, Graphics graphics)
        {
            // The cursor input is locked while the page is drawn and unlocked afterwards. If
            // PrintPage throws, it is left locked.
            this._cursorInput.Lock();
            this.PrintPage(rect, graphics);
            this._cursorInput.Unlock();
        }

        /// <summary>
        /// Prints the page.
        /// </summary>
        /// <param name="marginBounds">
        /// The margin bounds.
        /// </param>
        /// <param name="graphics">
        /// The graphics.
        /// </param>
        public void PrintPage(Rectangle marginBounds, Graphics graphics)
        {
            this.Draw(marginBounds, graphics);
        }

        /// <summary>
        /// The draw.
        /// </summary>
        /// <param name="rect">
        /// The rect.
        /// </param>
        /// <param name="graphics">
        /// The graphics.
        /// </param>
        public void Draw(Rectangle rect, Graphics graphics)
        {
            if (this._plot != null)
            {
                // Annotations and the detected peak label are added on each draw.
                this.SetAnnotation();
                // Zoom handlers only set these flags. The ranges are pushed into the plot at paint
                // time, once per change.
                if (this._updateRangeScale)
                {
                    this._plot.Range = new DoubleRange(this._minPlotX, this._maxPlotX);
                    this._updateRangeScale = false;
                }

                if (this._updateIntensityScale)
                {
                    this._plot.SetIntensityRange(this._minPlotAbsY, this._maxPlotAbsY);
                    // Setting the intensity range is followed by reselecting the trace, so the
                    // selected trace stays highlighted after the Y zoom.
                    this._plot.SelectTrace(this._selectedTrace);
                    this._updateIntensityScale = false;
                }

                // The marker is rebuilt on every paint from the current X position and the
                // selected trace's intensity range.
                if (this._displayXPositionMarker)
                {
                    this.AddXPositionMarker();
                }
                

                // Headings are re-applied before each draw, and the plot is given the target
                // rectangle. This lets the same code draw to screen, printer or copy.
                this._headerManager.SetHeader();
                this._plot.RectangleRegion = rect;
                this._plot.Draw(graphics);
            }
        }

        /// <summary>
        /// The init graph design mode.
        /// </summary>
        protected void InitGraphDesignMode()
        {
            this.InitializePlot();
            double[][] x = new double[2][];
            x[0] = new double[]
                           {
                               1.2, 1.4, 1.6, 1.8, 2.0, 2.2, 2.4, 2.6, 2.8, 3.0
                           };
            x[1] = new double[]
                        {
                            1.2, 1.4, 1.6, 1.8, 2.0, 2.2, 2.4, 2.6, 2.8, 3.0
                        };
            double[][] y = new double[2][];
            y[0] = new double[] { 100, 1500, 3000, 3700, 4000, 4200, 3900, 3000, 1000, 50 };
            y[1] = new double[] { 50, 700, 2000, 2200, 2250, 1900, 1600, 800, 200, 10 };
            this.RemoveAllTraces();
            this.AddTraces(x, y, 2);

            XYTraceData dataSat = new XYTraceData();
            XYPoint[] pointsSat = new XYPoint[5];
            for (int i = 0; i < 5; i++)
            {
                // The sample symbol trace has X = 1.0, 1.333, 1.667, 2.0, 2.333 and Y from 1000
                // falling by 100 to 600.
                pointsSat[i].X = 1.0 + (i / 3.0);
                pointsSat[i].Y = 1000 - (i * 100);
            }

            dataSat.PointsArray(pointsSat);
            this.XYPlot.AddSymbolTrace(
                dataSat,
                0,
                true,
                "Hi",
                new Symbol(Symbol.SymbolType.Caret),
                Color.Magenta,
                Color.MediumAquamarine,
                0.1);

            // create plot
            this.DataUpdateComplete();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                // Managed parts (plot and designer components) are released only on an explicit
                // dispose.
                if (disposing)
                {
                    if (this._plot != null)
                    {
                        this._plot.Dispose();
                    }

                    if (this.components != null)
                    {
                        this.components.Dispose();
                    }
                }

                base.Dispose(disposing);
            }

            // The flag is set whichever branch runs, so a second call does nothing.
            this._disposed = true;
        }
        #endregion public methods

        #region Events
        #region MouseEvents

        /// <summary>
        /// Occurs when retention time selected.
        /// </summary>
        [Category("Graph-Events")]
        
        public event EventHandler<RetentionTimeEventArgs> RetentionTimeSelected;

        /// <summary>
        /// The on retention time selected.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnRetentionTimeSelected(RetentionTimeEventArgs e)
        {
            if (this.RetentionTimeSelected != null)
            {
                this.RetentionTimeSelected(this, e);
            }
        }

        /// <summary>
        /// Occurs when moved over graph.
        /// </summary>
        [Category("Graph-Events")]        
        public event EventHandler<GraphPointEventArgs> MovedOverGraph;

        /// <summary>
        /// The on moved over graph.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnMovedOverGraph(GraphPointEventArgs e)
        {
            if (this.MovedOverGraph != null)
            {
                this.MovedOverGraph(this, e);
            }
        }

        /// <summary>
        /// Occurs when manual baseline selected.
        /// </summary>
        [Category("Graph-Events")]        
        public event EventHandler<ManualBaselineEventArgs> ManualBaselineSelected;

        /// <summary>
        /// The on manual baseline selected.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnManualBaselineSelected(ManualBaselineEventArgs e)
        {
            if (this.ManualBaselineSelected != null)
            {
                this.ManualBaselineSelected(this, e);
            }
        }
        #endregion MouseEvents

        #region GraphRegionSelected

        /// <summary>
        /// Occurs when graph region selected.
        /// </summary>
        [Category("Graph-Events")]        
        public event EventHandler<GraphRegionSelectedEventArgs> GraphRegionSelected;

        /// <summary>
        /// The on graph region selected.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnGraphRegionSelected(GraphRegionSelectedEventArgs e)
        {
            if (this.GraphRegionSelected != null)
            {
                this.GraphRegionSelected(this, e);
            }
        }

        /// <summary>
        /// Occurs when graph reset scaling.
        /// </summary>
        public event EventHandler<EventArgs> GraphResetScaling;

        /// <summary>
        /// The on reset scaling.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnResetScaling(EventArgs e)
        {
            if (this.GraphResetScaling != null)
            {
                this.GraphResetScaling(this, e);
            }
        }
        #endregion

        #region ControlPanned
        /// <summary>
        /// Occurs when control panned.
        /// </summary>
        [Category("Graph-Events")]
        
        public event EventHandler<ControlPannedEventArgs> ControlPanned;

        /// <summary>
        /// The on control panned.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnControlPanned(ControlPannedEventArgs e)
        {
            if (this.ControlPanned != null)
            {
                this.ControlPanned(this, e);
            }
        }
        #endregion

        #region GraphAmplified
        /// <summary>
        /// Occurs when graph amplified.
        /// </summary>
        [Category("Graph-Events")]
        
        public event EventHandler<GraphAmplifiedEventArgs> GraphAmplified;

        /// <summary>
        /// The on graph amplified.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnGraphAmplified(GraphAmplifiedEventArgs e)
        {
            if (this.GraphAmplified != null)
            {
                this.GraphAmplified(this, e);
            }
        }
        #endregion

        /// <summary>
        /// Occurs when graph annotation changed.
        /// </summary>
        public event EventHandler<GraphAnnotationChangedEventArgs> GraphAnnotationChanged;

        /// <summary>
        /// The on graph annotation changed.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnGraphAnnotationChanged(GraphAnnotationChangedEventArgs e)
        {
            if (this.GraphAnnotationChanged != null)
            {
                this.GraphAnnotationChanged(this, e);
            }
        }

        #region per ISelectable
        /// <summary>
        /// Occurs when the control is selected by mouse event
        /// </summary>
        [Category("Control-Events")]
        public event EventHandler<ControlSelectedEventArgs> ControlSelected;

        /// <summary>
        /// The on control selected.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnControlSelected(ControlSelectedEventArgs e)
        {
            if (this.ControlSelected != null)
            {
                this.ControlSelected(this, e);
            }
        }
        #endregion

        #region property changed event to create and refresh plot
        /// <summary>
        /// The property changed.
        /// </summary>
        private event EventHandler<EventArgs> PropertyChanged;

        /// <summary>
        /// The on property changed.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnPropertyChanged(EventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }
        #endregion

        #endregion Events        

        #region ISelectable implementation
        /// <summary>
        /// Gets a value indicating whether active selection.
        /// </summary>
        public bool ActiveSelection
        {
            get
            {
                return this._plotIsSelected;
            }
        }

        /// <summary>
        /// Toggles when plot control is selected between selected and unselected
        /// </summary>
        public void ToggleControlSelection(object sender, ControlSelectedEventArgs e)
        {
            if ((sender != null) && (e != null))
            {
                if (sender == this)
                {
                    this._plotIsSelected = e.Selected;
                    this.Select();
                }
                else
                {
                    this._plotIsSelected = false;
                }

                this._plot.BorderColor = this._plotIsSelected ? this._selectedBorderColor : this._unselectedBorderColor;
            }
        }
        #endregion

        #region IZoomable implementation

        /// <summary>
        /// Zoom in vertically, increase Y range to -1 of the original range.
        /// </summary>
        /// <returns>
        /// The zoom result
        /// </returns>
        public bool ZoomInY()
        {
            var result = this._plot.ExpandVertical();
            if (result)
            {
                this.Invalidate();
            }

            return result;
        }

        /// <summary>
        /// Zoom out horizontally.
        /// </summary>
        /// <returns>
        /// The zoom result
        /// </returns>
        public bool ZoomOutX()
        {
            var result = this._plot.ContractHorizontal();
            if (result)
            {
                this.Invalidate();
            }

            return result;
        }

        /// <summary>
        /// Zoom in horizontally.
        /// </summary>
        /// <returns>
        /// The zoom result
        /// </returns>
        public bool ZoomInX()
        {
            var result = this._plot.ExpandHorizontal();
            if (result)
            {
                this.Invalidate();
            }

            return result;
        }

        /// <summary>
        /// Zoom out vertically.
        /// </summary>
        /// <returns>
        /// The zoom result
        /// </returns>
        public bool ZoomOutY()
        {
            var result = this._plot.ContractVertical();
            if (result)
            {
                this.Invalidate();
            }

            return result;
        }

        /// <summary>
        /// reset scaling; simulate a double click to return to original ranges
        /// from detail, back to initial view
        /// </summary>
        public void ResetScaling()
        {
            // Reset returns to the initial view, so the stored zoom history is dropped first.
            this._undoManager.ClearUnDoRedo();
            this._plot.ResetScaling();
            this.OnResetScaling(EventArgs.Empty);
        }
        #endregion

        #region IPanable implementation

        /// <summary>
        /// Gets or sets a value indicating whether pan enabled.
        /// </summary>
        public bool PanEnabled
        {
            get
            {
                return this._panEnabled;
            }

            set
            {
                this._panEnabled = value;
            }
        }

        /// <summary>
        /// Toggles the pan mode
        /// </summary>
        public void TogglePan()
        {
            this._panEnabled = !this._panEnabled;
            this.Cursor = this._panEnabled ? Cursors.Hand : Cursors.Arrow;
        }

        #endregion

        #region IUndoRedo implementation

        /// <summary>
        /// To add current view/zoom range/view to undo stack
        /// </summary>
        public void Do()
        {
            this._undoManager.Do();
        }

        /// <summary>
        /// To restore the last zoom range/view that is already saved in undo redo stack
        /// </summary>
        public void UnDo()
        {
            this.ApplyUndoRedo(this._undoManager.UnDo());
        }

        /// <summary>
        /// To redo the range that was last undone
        /// </summary>
        public void ReDo()
        {
            this.ApplyUndoRedo(this._undoManager.ReDo());
        }

        /// <summary>
        /// To clear all zoom ranges and settings that are stored for undo and redo purposes
        /// </summary>
        public void ClearUnDoRedo()
        {
            this._undoManager.ClearUnDoRedo();
        }

        /// <summary>
        /// To view the plot by applying the zoom/view range provided
        /// </summary>
        /// <param name="plot">
        /// The plot.
        /// </param>
        private void ApplyUndoRedo(XYGraphPlot plot)
        {
            if (plot != null)
            {
                // The undo manager returns a stored plot, and the control switches to drawing that
                // instance.
                this._plot = plot;
                this.ReadaptControlSettings();
                this.Invalidate();
            }
        }

        private void ReadaptControlSettings()
        {
            // When the stored plot's axis start/end differ from the data min/max, it was zoomed,
            // so its range is re-applied. At full range it is left as is.
            if (this._plot.XAxisDataStart != this._plot.XAxisDataMin ||
                this._plot.XAxisDataEnd != this._plot.XAxisDataMax)
            {
                this._plot.Range = new DoubleRange(this._plot.XAxisDataStart, this._plot.XAxisDataEnd);
            }

            // The scroll bar is resynced to the restored range so it matches the view.
            this.UpdatePlotScrollBar(this._plot.Range);
        }
        #endregion
        #region Event Handlers

        /// <summary>
        /// Event handler which handles the mouse down event of user control and 
        /// initiates the pick operation
        /// </summary>
        /// <param name="e">Mouse event argument</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Selection is announced before any pick starts, on every button press.
            this.OnControlSelected(new ControlSelectedEventArgs(true, this.Id));
            this._cursorCrossHair.Clear(this);
            this._cursorCrossHair.Enabled = false;
            CursorPick.Style pickStyle = CursorPick.Style.Automatic;
            var region = this._cursorInput.Find(e.X, e.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            if (region != null)
            {
                var hitRegion = region;

                // A pending annotation or marker takes priority over picking. Both use a diagonal
                // rubber band with no end symbol.
                if (this._pendingAnnotation)
                {
                    // add annotation overlay trace
                    this._pick.Start(hitRegion, this, new Point(e.X, e.Y), CursorPick.Style.Diagonal, Symbol.SymbolType.None);
                }
                else if (this._pendingMarker)
                {
                    // add graphic marker
                    this._pick.Start(hitRegion, this, new Point(e.X, e.Y), CursorPick.Style.Diagonal, Symbol.SymbolType.None);
                }
                else
                {
                    // Baseline end picking is skipped while panning, so a pan drag never starts a
                    // manual peak pick.
                    if (!this._panEnabled)
                    {
                        Point peakPoint = new Point(e.X, e.Y);
                        IXYData pendingPeakData = this.PeakHitTest(new Point(e.X, e.Y), ref hitRegion, ref peakPoint, ref this._endChosen, ref this._fixedBaselinePointTime, ref this._fixedBaselinePointIntensity);
                        if (pendingPeakData != null)
                        {
                            // ManualPeakPick makes OnMouseUp report a baseline instead of a
                            // region.
                            pickStyle = CursorPick.Style.ManualPeakPick;
                            this._pick.DataStart = peakPoint;
                            this._pick.SetTrace(pendingPeakData);
                        }
                    }

                    this._pick.Start(hitRegion, this, new Point(e.X, e.Y), pickStyle, Symbol.SymbolType.Cross);
                }                

                // The start pixel and its X value are stored for the pan arithmetic in
                // OnMouseMove.
                this._cursorPickStartPoint = new Point(e.X, e.Y);
                var hitRegionForLockPanning = this._cursorInput.Find(this._cursorPickStartPoint.X, this._cursorPickStartPoint.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                if (hitRegionForLockPanning != null)
                {
                    this._cursorPanLockValue = hitRegionForLockPanning.XdataValue(
                        this._cursorPickStartPoint.X,
                        this._cursorPickStartPoint.Y);
                }
            }
        }

        /// <summary>
        /// Event handler which handles mouse move
        /// </summary>
        /// <param name="e">Mouse event argument</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            bool moveEventHandled = false;
            if (this._pick.PickStarted)
            {
                if (this._panEnabled)
                {
                    // Panning is only possible when zoomed in. At full range the drag is consumed
                    // and does nothing.
                    if (!this._plot.PlotIsFullRange)
                    {
                        // The region is looked up at the start point, not the current point, so
                        // dragging outside the plot still converts through the same scale.
                        var hitRegion = this._cursorInput.Find(this._cursorPickStartPoint.X, this._cursorPickStartPoint.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                        if (hitRegion != null)
                        {
                            var currentCursorPosition = hitRegion.XdataValue(e.X, e.Y);
                            // The shift is measured from the X value under the button at mouse
                            // down, which is kept fixed for the whole drag. For example, lock 5.0
                            // and cursor now at 4.5 gives +0.5, so range 2..8 becomes 2.5..8.5 and
                            // the data follows the cursor.
                            var panAmountOnXAxis = this._cursorPanLockValue - currentCursorPosition;
                            var rangeLow = this._plot.Range.Low + panAmountOnXAxis;
                            var rangeHigh = this._plot.Range.High + panAmountOnXAxis;
                            this.Pan(rangeLow, rangeHigh);
                            var cursorPosition = new Point(e.X, e.Y);
                            var args = new ControlPannedEventArgs(this._cursorPickStartPoint, cursorPosition, rangeLow, rangeHigh, this.Id);
                            this.OnControlPanned(args);
                            this.UpdatePlotScrollBar(new DoubleRange(rangeLow, rangeHigh));
                            this.Invalidate();
                        }
                    }
                }
                else
                {
                    this._pick.Move(this, e);
                }

                // While a pick is active, the crosshair and hover event are suppressed.
                moveEventHandled = true;
            }

            if (!moveEventHandled)
            {
                Point eventMouseCoordinates = new Point(e.X, e.Y);
                CursorRegion eventRegion = this._cursorInput.Find(eventMouseCoordinates.X, eventMouseCoordinates.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                CursorCrosshair.CrosshairStyle crosshairStyle = this.HitTest(eventMouseCoordinates, ref eventRegion);
                if (eventRegion != null)
                {
                    // MovedOverGraph is raised only over a plot region, with the data coordinates
                    // under the cursor.
                    double yValue = eventRegion.YdataValue(eventMouseCoordinates.Y);
                    double xValue = eventRegion.XdataValue(eventMouseCoordinates.X, eventMouseCoordinates.Y);
                    this.OnMovedOverGraph(new GraphPointEventArgs(xValue, yValue));
                }

                // The crosshair is shown only when no pick is in progress. Its style shrinks over
                // a hit marker.
                this._cursorCrossHair.Enabled = true;
                this._cursorCrossHair.UpdateMarkerStyle(this, crosshairStyle);
                this._cursorCrossHair.Update(this, eventRegion, eventMouseCoordinates);
            }
        }

        /// <summary>
        /// Event handler which handles the mouse up event 
        /// </summary>
        /// <param name="e">Mouse event argument</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // The pick is replaceable through the protected Pick property, so it is checked before
            // use.
            if (this._pick == null)
            {
                return;
            }

            GenericRange<Point> pickRegion = this._pick.EndPick(this);
            if (pickRegion == null)
            {
                return;
            }

            Point pickStart = pickRegion.Low;
            Point pickEnd = pickRegion.High;
            // EndPick has already ended the pick. A right-button release then stops here, so it
            // never zooms or picks a baseline.
            if (e.Button == MouseButtons.Right)
            {
                return;
            }

            this._cursorCrossHair.Reset();
            this._cursorCrossHair.Enabled = false;
            if (this._pick.StyleUsed == CursorPick.Style.ManualPeakPick)
            {
                var cursorRegionStart = this._cursorInput.Find(pickStart.X, pickStart.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                var cursorRegionEnd = this._cursorInput.Find(pickEnd.X, pickEnd.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                // A baseline is only reported when both ends fall in the same cursor region. A
                // drag across tiles or off the plot reports nothing.
                if ((cursorRegionStart == cursorRegionEnd) && (cursorRegionEnd != null))
                {
                    var valueEndX = cursorRegionEnd.XValue(pickEnd.X, pickEnd.Y).Value;
                    var valueEndY = cursorRegionEnd.YValue(pickEnd.Y).Value;
                    // The fixed point was the marker start, so it goes first. The event always
                    // lists the left point before the right one.
                    if (this._endChosen == BaselineEnd.Right)
                    {
                        this.OnManualBaselineSelected(new ManualBaselineEventArgs(this._fixedBaselinePointTime, this._fixedBaselinePointIntensity, valueEndX, valueEndY));
                        return;
                    }

                    // The fixed point was the marker end, so the newly picked point becomes the
                    // left point.
                    this.OnManualBaselineSelected(new ManualBaselineEventArgs(valueEndX, valueEndY, this._fixedBaselinePointTime, this._fixedBaselinePointIntensity));
                    return;
                }
            }
            else
            {
                // make sure that Start is lower left corner
                if (!this._pendingAnnotation && !this._pendingMarker)
                {
                    // Screen Y grows downward, so after these two swaps pickStart is the left end
                    // of the drag and lies at or below pickEnd. For a plain zoom drag this makes
                    // the region event always report its range in the same order.
                    if (pickEnd.X < pickStart.X)
                    {
                        Point temp = pickStart;
                        pickStart = pickEnd;
                        pickEnd = temp;
                    }

                    // This test runs after the X swap and can undo it. A drag from lower right to
                    // upper left swaps twice and ends with Start at the lower right. Only the
                    // vertical order is guaranteed.
                    if (pickEnd.Y > pickStart.Y)
                    {
                        Point temp = pickStart;
                        pickStart = pickEnd;
                        pickEnd = temp;
                    }

                    // A diagonal-style pick is collapsed to one X. RangeSelectionHandler then sees
                    // start.X == end.X and treats the drag as a Y-only zoom.
                    if (this._pick.StyleUsed == CursorPick.Style.Diagonal)
                    {
                        pickEnd.X = pickStart.X;
                    }
                }

                this.RaiseGraphRegionSelectedEvent(pickStart, pickEnd);
            }
        }

        /// <summary>
        /// Event handler which handles the mouse leave event
        /// </summary>
        /// <param name="e">Mouse event argument</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            this._cursorCrossHair.Clear(this);
        }

        /// <summary>
        /// Event handler to process the size/ resize event of the Control
        /// </summary>
        /// <param name="e">Event Argument</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            //re-draw image
            this.Invalidate();
        }

        /// <summary>
        /// Event handler which handles the graphics paint event of user Control and 
        /// responsible to paint the user control with the desired shape and color
        /// </summary>
        /// <param name="e">Paint Event args</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.DesignMode)
            {
                // In the designer, sample data is rebuilt on every paint.
                this.InitGraphDesignMode();
            }

            // Both crosshairs are reset before the full redraw, because the paint erases whatever
            // they drew.
            this._cursorCrossHair.Reset();
            this._cursorCrossHair.Enabled = false;
            this._interactiveCrossHair.Reset();
            this._interactiveCrossHair.Enabled = false;
            this.Draw(this.ClientRectangle, e.Graphics);
        }

        /// <summary>
        /// Event handler for key Up, this is pick operation cancel event,
        /// when the user has pressed the Escape key during pick operation
        /// </summary>
        /// <param name="e">Key event argument</param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            KeyUpHandler.HandleKeyUp(this, e.KeyData, this._plot);
        }

        /// <summary>
        /// The range selection handler.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void RangeSelectionHandler(object sender, GraphRegionSelectedEventArgs e)
        {
            if (this._cursorInput != null)
            {
                var start = e.PixelRange.Low;
                var end = e.PixelRange.High;
                this.HandleTraceSelection(start);
                // A drag of 3 pixels or less in both directions counts as a click, not a zoom. It
                // updates the X position instead.
                bool sameX = Math.Abs(start.X - end.X) <= 3;
                bool sameY = Math.Abs(start.Y - end.Y) <= 3;
                // A pending annotation or marker consumes the next region selection instead of
                // zooming. The flag is cleared after one use.
                if (this._pendingAnnotation)
                {
                    this.HandleAnnotation(start, end);
                    this._pendingAnnotation = false;
                }
                else if (this._pendingMarker)
                {
                    this.HandleGraphicMarker(start, end);
                    this._pendingMarker = false;
                }
                else if (sameX && sameY)
                {
                    // In pan mode a click does not move the X position marker.
                    if (!this.PanEnabled)
                    {
                        this.HandleXUpdate(start);
                    }
                }
                else if (start.X == end.X)
                {
                    if (this.HandleYaxisZoom(e.DataRangeY))
                    {
                        this.Do();
                    }
                }
                else if (start.Y == end.Y)
                {
                    // A purely horizontal drag amplifies when amplify or clear is armed. Otherwise
                    // it zooms X.
                    if (this._amplifyEnabled || this._amplifyClearRegion)
                    {
                        // GraphAmplified is raised even when neither the add nor the clear
                        // actually changed anything.
                        this.HandleAmplify(start, end);
                        GraphAmplifiedEventArgs args = new GraphAmplifiedEventArgs(this._amplifyEnabled, this._amplifyClearRegion, this._amplifyFactor, start, end, this.Id);
                        this.OnGraphAmplified(args);
                    }
                    else if (this.HandleXaxisZoom(e.DataRangeX))
                    {
                        // The scroll bar only follows X zooms, and it follows them before the
                        // state is pushed to undo.
                        this.UpdatePlotScrollBar(e.DataRangeX);
                        this.Do();
                    }
                }
                else
                {
                    // Both axes are evaluated before the test, so a two-axis drag updates Y even
                    // when X is unchanged. Undo is pushed once for the pair.
                    bool yUpdated = this.HandleYaxisZoom(e.DataRangeY);
                    bool xUpdated = this.HandleXaxisZoom(e.DataRangeX);
                    if (xUpdated)
                    {
                        this.UpdatePlotScrollBar(e.DataRangeX);
                    }

                    if (xUpdated || yUpdated)
                    {
                        this.Do();
                    }
                }

                // Every region selection repaints, because Draw applies the deferred zoom.
                this.Invalidate();
            }
        }
        #region default handler
        /// <summary>
        /// The xy plot control_ property changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void XyPlotControl_PropertyChanged(object sender, EventArgs e)
        {
            // Property setters only cause an automatic repaint in the designer. At run time the
            // host invalidates.
            if ((sender == this) && this.DesignMode)
            {
                this.Invalidate();
            }
        }
        #endregion

        #endregion Event Handlers

        #region Context Menu

        /// <summary>
        /// The x y plot context menu strip.
        /// </summary>
        private ContextMenuStrip XYPlotContextMenuStrip;

        /// <summary>
        /// The components.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// The reset scaling tool strip menu item.
        /// </summary>
        private ToolStripMenuItem resetScalingToolStripMenuItem;

        /// <summary>
        /// The copy to clipboard tool strip menu item.
        /// </summary>
        private ToolStripMenuItem copyToClipboardToolStripMenuItem;

        /// <summary>
        /// The undo tool strip menu item.
        /// </summary>
        private ToolStripMenuItem undoToolStripMenuItem;

        /// <summary>
        /// The redo tool strip menu item.
        /// </summary>
        private ToolStripMenuItem redoToolStripMenuItem;

        #region context menu events
        /// <summary>
        /// The reset scaling tool strip menu item_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void resetScalingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ResetScaling();
            this.Invalidate();
        }

        /// <summary>
        /// The redo tool strip menu item_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void redoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ReDo();
        }

        /// <summary>
        /// The undo tool strip menu item_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void undoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.UnDo();
        }

        /// <summary>
        /// The copy to clipboard tool strip menu item_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void copyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The custom size applies only to the menu copy. The public CopyToClipboard overloads
            // ignore it.
            if (this.UseCustomCopy)
            {
                this._plot.CopyToClipboard(this.CustomCopyWidth, this.CustomCopyHeight);
            }
            else
            {
                this.CopyToClipboard();
            }
        }

        /// <summary>
        /// copy to clipboard to copy the graph to clipboard.
        /// </summary>
        public void CopyToClipboard()
        {
            // The copy uses the rectangle from the last Draw. Before the first paint this may be
            // empty.
            var rect = this._plot.RectangleRegion;
            this.CopyToClipboard(rect.Width, rect.Height);
        }

        /// <summary>
        /// Copy to clipboard with given width and height
        /// </summary>
        /// <param name="width">
        /// The width.
        /// </param>
        /// <param name="height">
        /// The height.
        /// </param>
        public void CopyToClipboard(int width, int height)
        {
            this._plot.CopyToClipboard(width, height);
        }

        /// <summary>
        /// setting visibility of reset scaling and undo Zoom items
        /// and setting enabled of undo Zoom and redo Zoom items
        /// </summary>
        /// <param name="sender">The sender parameter</param>
        /// <param name="e">cancel event argument</param>
        private void XYPlotContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Items are looked up by their designer names. Renaming them silently skips these
            // updates.
            if (this.XYPlotContextMenuStrip.Items["resetScalingToolStripMenuItem"] != null)
            {
                // Reset is hidden when auto-zoom is off, because zoom then belongs to the host.
                this.XYPlotContextMenuStrip.Items["resetScalingToolStripMenuItem"].Visible = this.EnableAutoRangeSelectionHandling;
            }

            if (this.XYPlotContextMenuStrip.Items["undoToolStripMenuItem"] != null)
            {
                this.XYPlotContextMenuStrip.Items["undoToolStripMenuItem"].Visible = this.EnableUndoRedo;
                if (this.EnableUndoRedo)
                {
                    // Undo and redo are disabled when their stacks are empty.
                    this.XYPlotContextMenuStrip.Items["undoToolStripMenuItem"].Enabled = this._undoManager.UndoCount > 0;
                }
            }

            if (this.XYPlotContextMenuStrip.Items["redoToolStripMenuItem"] != null)
            {
                this.XYPlotContextMenuStrip.Items["redoToolStripMenuItem"].Visible = this.EnableUndoRedo;
                if (this.EnableUndoRedo)
                {
                    this.XYPlotContextMenuStrip.Items["redoToolStripMenuItem"].Enabled = this._undoManager.RedoCount > 0;
                }
            }
        }
        #endregion
        #endregion Context Menu

        #region Scroll Bar support

        /// <summary>
        /// Initialize the scrollbar to be added below the control
        /// </summary>
        private void InitializeScrollBar()
        {
            this._plotScrollBarSupport.InitializeScrollBar(this.EnableAutoScrolling, this.XYPlot);
        }

        /// <summary>
        /// update the scrollbar value
        /// </summary>
        /// <param name="range">The data range</param>
        private void UpdatePlotScrollBar(DoubleRange range)
        {
            this._plotScrollBarSupport.UpdatePlotScrollBar(range, this.EnableAutoScrolling, this.XYPlot);
        }
        #endregion Scroll Bar support
    }
}
