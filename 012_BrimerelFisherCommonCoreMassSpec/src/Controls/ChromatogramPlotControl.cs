using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using CursorRegionProperties = BrimerelFisher.CommonCore.MassSpecPlot.CursorRegion.CursorRegionProperties;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Provides control to plot Chromatogram data
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Excessive class coupling is not considered harmful"),
        SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Excessive complexity is not considered harmful")]
    public class ChromatogramPlotControl : UserControl, IZoomable, ISelectable, IPanable, IUndoRedo
    {
        /// <summary>
        /// Retention Time Marker Name
        /// </summary>
        protected const string RetentionTimeMarkerName = "RetentionTimeMarker";
        private readonly AnnotationManager _annotationManager = new AnnotationManager();
        private readonly CursorCrosshair _cursorCrossHair = new CursorCrosshair();
        private readonly CursorInput _cursorInput = new CursorInput();
        private readonly List<TextLabel> _detectedPeakAnnotation = new List<TextLabel>();
        private readonly CursorCrosshair _interactiveCrossHair = new CursorCrosshair();
        private readonly GraphicMarkerManager _markerManager = new GraphicMarkerManager();
        private readonly PlotScrollBarSupport _plotScrollBarSupport;
        private readonly UndoManager<ChromatogramPlot> _undoManager;
        private bool _amplifyClearRegion;
        private bool _amplifyEnabled;
        private double _amplifyFactor = 2;
        private ChromatogramPlot _chromatogram = new ChromatogramPlot();
        private double _cursorPanLockTime;
        private Point _cursorPickStartPoint;
        private int _customCopyHeight;
        private int _customCopyWidth;
        private bool _disposed;
        private bool _displayRetentionTimeMarker = true;
        private bool _enableAutoRangeSelectionHandling = true;
        private bool _enableAutoScrolling;
        private bool _enableContextMenu;
        private BaselineEnd _endChosen;
        private double _fixedBaselinePointIntensity;
        private double _fixedBaselinePointTime;
        private string _fontFamilyName = string.Empty;
        private HeadingManager _headerManager = new HeadingManager();
        private ScaleUpdate _intensityScaleUpdate = new ScaleUpdate { UpdatePending = false, AbsRange = new DoubleRange(100000, 1) };
        private double _maximumFontSize;
        /// <summary>
        /// This sentinel lies far below any real intensity, so the first trace added always becomes
        /// the maximum. RemoveAllTraces restores it.
        /// </summary>
        private double _maxIntensity = -1e50;
        private double _maxPlotTime;
        private double _minimumFontSize;
        private double _minPlotTime = 100000;
        private bool _pendingMarker;
        private CursorPick _pick = new CursorPick();
        private bool _retentionTimeMarkerEnabled;
        private Color _retentionTimeMarkerColor = Color.Red;
        /// <summary>
        /// This initial time is far outside normal run times. The marker is not armed at this point
        /// anyway.
        /// </summary>
        private double _retentionTimeMarkerRetentionTime = -1000;
        private int _retentionTimeMarkerThickness;
        private Color _selectedBorderColor = SystemColors.ActiveCaption;
        private int _selectedTrace;
        private Color _unselectedBorderColor = SystemColors.InactiveBorder;
        private int _traceIdForMaxIntensity;
        private bool _updateRangeScale;
        private bool _useCustomCopy;
        private HScrollBar plotScrollBar;
        private ContextMenuStrip ChromatogramContextMenuStrip;
        private IContainer components;
        private ToolStripMenuItem resetScalingToolStripMenuItem;
        private ToolStripMenuItem copyToClipboardToolStripMenuItem;
        private ToolStripMenuItem undoToolStripMenuItem;
        private ToolStripMenuItem redoToolStripMenuItem;

        public ChromatogramPlotControl()
        {
            // Fonts are set before InitializeComponent. Each setter pushes all three values to the
            // plot, so the earlier calls briefly use a font family name that is still empty.
            MinimumFontSize = 0.13;
            MaximumFontSize = 0.16;
            FontFamilyName = "Arial";
            Id = new ControlIdentification("ChromatogramPlotControl", -1, -1);

            InitializeComponent();
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);

            // The handler is subscribed here to match the field's default of true. The property
            // setter keeps the two in step.
            GraphRegionSelected += RangeSelectionHandler;
            PropertyChanged += ChromatogramPlotControl_PropertyChanged;
            // The undo manager starts out tracking the initial plot object.
            _undoManager = new UndoManager<ChromatogramPlot>(_chromatogram);
            _plotScrollBarSupport = new PlotScrollBarSupport(plotScrollBar);
            _chromatogram.SetAxesLabels("RT(min)", "Intensity", "Relative Intensity", "Abundance", "Relative Abundance");
            ScaleAllSame = false;
        }

        /// <summary>
        /// Fires when control is panned left or right.
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<ControlPannedEventArgs> ControlPanned;

        /// <summary>
        /// Fires when Control is selected
        /// </summary>
        [Category("Control-Events")]
        public event EventHandler<ControlSelectedEventArgs> ControlSelected;

        /// <summary>
        /// Fires when the graph is amplified in any axis
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<GraphAmplifiedEventArgs> GraphAmplified;

        /// <summary>
        /// Fires when annotation is clicked in the graph
        /// </summary>
        public event EventHandler<GraphAnnotationChangedEventArgs> GraphAnnotationChanged;

        /// <summary>
        /// Fires when a graph region is selected (newly)
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<GraphRegionSelectedEventArgs> GraphRegionSelected;

        /// <summary>
        /// Fires when the scaling is rest by user action.
        /// </summary>
        public event EventHandler<EventArgs> GraphResetScaling;

        /// <summary>
        /// Fires when a manual baseline is completed.
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<ManualBaselineEventArgs> ManualBaselineSelected;

        /// <summary>
        /// Fires when a manual peak is added.
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<ManualBaselineEventArgs> ManualPeakAdded;

        /// <summary>
        /// Fires when a position is clicked in the graph
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<GraphPointEventArgs> MovedOverGraph;

        /// <summary>
        /// Fires when retention time is selected
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<RetentionTimeEventArgs> RetentionTimeSelected;

        /// <summary>
        /// Fires when a property changes, which may need the chromatogram to be redrawn
        /// </summary>
        private event EventHandler<EventArgs> PropertyChanged;

        /// <summary>
        /// Gets a value indicating whether this control is currently selected.
        /// </summary>
        [Browsable(false)]
        public bool ActiveSelection { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user intends to add manual peaks.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [add manual peak]; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        public bool AddManualPeak { get; set; }

        /// <summary>
        /// Gets or sets the color of the amplifier line.
        /// </summary>
        /// <value>
        /// The color of the amplifier line.
        /// </value>
        [Category("Graph-Properties"),
        Description("color of lines showing amplified regions."),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AmplifierLineColor
        {
            get
            {
                return Chromatogram.AmplifierLineColor;
            }

            set
            {
                Chromatogram.AmplifierLineColor = value;
                // OnPropertyChanged only repaints in the designer. At run time, callers changing
                // appearance must invalidate or wait for the next paint.
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the color of the amplifier text.
        /// </summary>
        /// <value>
        /// The color of the amplifier text.
        /// </value>
        [Category("Graph-Properties"),
        Description("Color of scale factor text above amplified regions."),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AmplifierTextColor
        {
            get
            {
                return Chromatogram.AmplifierTextColor;
            }

            set
            {
                Chromatogram.AmplifierTextColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [apex label joining line smoothed].
        /// </summary>
        /// <value>
        /// <c>true</c> if [apex label joining line smoothed]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("Smoothing of automatic peak labeling joining lines"),
        DefaultValue(false)]
        public bool ApexLabelJoiningLineSmoothed
        {
            get
            {
                return _chromatogram.ApexLabelSmoothJoiningLine;
            }

            set
            {
                _chromatogram.ApexLabelSmoothJoiningLine = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the color of the apex label line.
        /// </summary>
        /// <value>
        /// The color of the apex label line.
        /// </value>
        [Category("Graph-Properties"),
        Description("Color of automatic peak labeling joining lines and boxes")]
        public Color ApexLabelLineColor
        {
            get
            {
                return _chromatogram.ApexLabelLineColor;
            }

            set
            {
                _chromatogram.ApexLabelLineColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>Gets or sets the apex line thickness.</summary>
        /// <value>The apex line thickness.</value>
        [Category("Graph-Properties"),
        Description("Thickness of automatic peak labeling joining lines and boxes"),
        DefaultValue(0)]
        public int ApexLabelLineThickness
        {
            get
            {
                return _chromatogram.ApexLabelLineThickness;
            }

            set
            {
                _chromatogram.ApexLabelLineThickness = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>Gets or sets the color of the apex label text.</summary>
        /// <value>The color of the apex label text.</value>
        [Category("Graph-Properties"),
        Description("Sets the color of automatic peak labeling text")]
        public Color ApexLabelTextColor
        {
            get
            {
                return _chromatogram.ApexLabelColor;
            }

            set
            {
                _chromatogram.ApexLabelColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>Gets or sets the color of the axis line.</summary>
        /// <value>The color of the axis line.</value>
        [Category("Graph-Properties"), Description("Color of the Axis line"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisLineColor
        {
            get
            {
                return Chromatogram.AxisLineColor;
            }

            set
            {
                Chromatogram.AxisLineColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>Gets or sets the thickness of the axis line.</summary>
        /// <value>The thickness of the axis line.</value>
        [Category("Graph-Properties"),
        Description("Thickness of the Axis line"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        DefaultValue(0)]
        public int AxisLineThickness
        {
            get
            {
                return Chromatogram.AxisLineThickness;
            }

            set
            {
                Chromatogram.AxisLineThickness = value;
                // This setter repaints directly, unlike most appearance setters, so it also takes
                // effect at run time.
                Invalidate();
            }
        }

        /// <summary>Gets or sets the color of the axis name.</summary>
        /// <value>The color of the axis name.</value>
        [Category("Graph-Properties"),
        Description("Color of the Axis name"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisNameColor
        {
            get
            {
                return Chromatogram.AxisNameColor;
            }

            set
            {
                Chromatogram.AxisNameColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>Gets or sets the color of the axis value.</summary>
        /// <value>The color of the axis value.</value>
        [Category("Graph-Properties"),
        Description("Color of the Axis numeric values or category labels"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisValueColor
        {
            get
            {
                return Chromatogram.AxisValueColor;
            }

            set
            {
                Chromatogram.AxisValueColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the color of the background gradient color.
        /// </summary>
        /// <value>
        /// The color of the background gradient color.
        /// </value>
        [Category("Graph-Properties"),
        Description("The color for gradient fill of the background")]
        public Color BackgroundGradientColor
        {
            get
            {
                return _chromatogram.PlotBackgroundGradientColor;
            }

            set
            {
                _chromatogram.PlotBackgroundGradientColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [background gradient fill].
        /// </summary>
        /// <value>
        /// <c>true</c> if [background gradient fill]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("If set: gradient fill the background"),
        DefaultValue(false)]
        public bool BackgroundGradientFill
        {
            get
            {
                return _chromatogram.PlotBackgroundGradientFill;
            }

            set
            {
                _chromatogram.PlotBackgroundGradientFill = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the background gradient mode.
        /// </summary>
        /// <value>
        /// The background gradient mode.
        /// </value>
        [Category("Graph-Properties"),
        Description("Direction of gradient fill for the background")]
        public LinearGradientMode BackgroundGradientMode
        {
            get
            {
                return _chromatogram.PlotBackgroundGradientMode;
            }

            set
            {
                _chromatogram.PlotBackgroundGradientMode = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the base mode.
        /// </summary>
        /// <value>
        /// The base mode.
        /// </value>
        [Category("Graph-Properties"),
        Description("Method of auto scaling")]
        public BaseMode BaseMode
        {
            get
            {
                return _chromatogram.BaseMode;
            }

            set
            {
                _chromatogram.BaseMode = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [box text].
        /// </summary>
        /// <value>
        /// <c>true</c> if [box text]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("Box peak label text"),
        DefaultValue(false),
        RefreshProperties(RefreshProperties.Repaint)]
        public bool BoxText
        {
            get
            {
                return _chromatogram.Boxed;
            }

            set
            {
                _chromatogram.Boxed = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the chromatogram.
        /// </summary>
        /// <value>The chromatogram.</value>
        [Browsable(false)]
        public ChromatogramPlot Chromatogram
        {
            get { return _chromatogram; }
        }

        /// <summary>
        /// Gets or sets the style for chromatogram plots, of ChroPointToPoint, ChroPointToBaseline or Displaylines.
        /// </summary>
        /// <value>
        /// The chromatogram plot style.
        /// </value>
        [Category("Graph-Properties"),
        Description("Chro Line drawing style"),
        DefaultValue(XYGraphBase.Style.PointToPoint)]
        public XYGraphBase.Style ChromatogramPlotStyle
        {
            get
            {
                return _chromatogram.XYPlotStyle;
            }

            set
            {
                _chromatogram.XYPlotStyle = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        [Browsable(false)]
        public CursorInput CursorTranslator
        {
            get
            {
                return _cursorInput;
            }
        }

        /// <summary>
        /// Gets or sets the height of the custom copy.
        /// </summary>
        /// <value>
        /// The height of the custom copy.
        /// </value>
        [Category("Graph Copy-Properties"),
        Description("Height in pixels for custom copy feature"),
        DefaultValue(false)]
        public int CustomCopyHeight
        {
            get
            {
                return _customCopyHeight;
            }

            set
            {
                _customCopyHeight = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the width of the custom copy.
        /// </summary>
        /// <value>
        /// The width of the custom copy.
        /// </value>
        [Category("Graph Copy-Properties"),
        Description("Width in pixels for custom copy feature"),
        DefaultValue(false)]
        public int CustomCopyWidth
        {
            get
            {
                return _customCopyWidth;
            }

            set
            {
                _customCopyWidth = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>Gets or sets the detected peak annotation.</summary>
        /// <value>The detected peak annotation.</value>
        [Browsable(false)]
        public TextLabel DetectedPeakAnnotation
        {
            get
            {
                // Reading from an empty list creates and stores a default label, so the getter
                // never returns null.
                if (_detectedPeakAnnotation.Count == 0)
                {
                    _detectedPeakAnnotation.Add(new TextLabel());
                }

                return _detectedPeakAnnotation[0];
            }

            set
            {
                // A null value is ignored. A non-null value replaces every label added through
                // AddDetectedPeakAnnotation.
                if (value != null)
                {
                    _detectedPeakAnnotation.Clear();
                    _detectedPeakAnnotation.Add(value);
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether [display retention time marker].</summary>
        /// <value><c>true</c> if [display retention time marker]; otherwise, <c>false</c>.</value>
        public bool DisplayRetentionTimeMarker
        {
            get
            {
                return _displayRetentionTimeMarker;
            }

            set
            {
                _displayRetentionTimeMarker = value;
                // Turning display off also disarms the marker. Turning it back on does not re-arm
                // it, so the marker stays hidden until the retention time is next updated.
                if (!value)
                {
                    _retentionTimeMarkerEnabled = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the divisions.
        /// </summary>
        /// <value>
        /// The divisions.
        /// </value>
        [Category("Graph-Properties"),
        Description("Number of divisions of split X Axis"),
        DefaultValue(2)]
        public int Divisions
        {
            get
            {
                return _chromatogram.NumberOfXAxisSplits;
            }

            set
            {
                _chromatogram.NumberOfXAxisSplits = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [draw backdrop].
        /// </summary>
        /// <value>
        /// <c>true</c> if [draw backdrop]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("Draw Backdrop in overlaid traces"),
        DefaultValue(true)]
        public bool DrawBackdrop
        {
            get
            {
                return _chromatogram.Backdrop;
            }

            set
            {
                _chromatogram.Backdrop = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the elevation.
        /// </summary>
        /// <value>
        /// The elevation.
        /// </value>
        [Category("Graph-Properties"),
        Description("Elevation for overlaid traces"),
        DefaultValue(30)]
        public double Elevation
        {
            get
            {
                return _chromatogram.Elevation;
            }

            set
            {
                _chromatogram.Elevation = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable auto range selection handling].
        /// </summary>
        /// <value>
        /// <c>true</c> if [enable auto range selection handling]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("Enable Auto Zooming"),
        DefaultValue(true)]
        public bool EnableAutoRangeSelectionHandling
        {
            get
            {
                return _enableAutoRangeSelectionHandling;
            }

            set
            {
                // Skipping an unchanged value avoids subscribing the handler twice, which would
                // apply each zoom twice.
                if (_enableAutoRangeSelectionHandling == value)
                {
                    return;
                }

                if (!value)
                {
                    GraphRegionSelected -= RangeSelectionHandler;
                }
                else
                {
                    GraphRegionSelected += RangeSelectionHandler;
                }

                _enableAutoRangeSelectionHandling = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable automatic scrolling].
        /// </summary>
        /// <value>
        /// <c>true</c> if [enable automatic scrolling]; otherwise, <c>false</c>.
        /// </value>
        [Category("ScrollBar Properties"),
        Description("Enable Panning Scrollbar")]
        public bool EnableAutoScrolling
        {
            get
            {
                return _enableAutoScrolling;
            }

            set
            {
                _enableAutoScrolling = value;
                // The bar is enabled and shown together and then fitted to the current range.
                plotScrollBar.Enabled = value;
                plotScrollBar.Visible = value;
                UpdatePlotScrollBar(Chromatogram.Range);
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable context menu].
        /// </summary>
        /// <value>
        /// <c>true</c> if [enable context menu]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("Enable Control's own context menu"),
        DefaultValue(false)]
        public bool EnableContextMenu
        {
            get
            {
                return _enableContextMenu;
            }

            set
            {
                _enableContextMenu = value;
                // Disabling the menu detaches it, so the right-click menu disappears entirely.
                ContextMenuStrip = _enableContextMenu ? ChromatogramContextMenuStrip : null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable undo redo].
        /// </summary>
        /// <value>
        /// <c>true</c> if [enable undo redo]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("Enable/Disable the Undo/Redo feature"),
        DefaultValue(false)]
        public bool EnableUndoRedo
        {
            get
            {
                return _undoManager.Enable;
            }

            set
            {
                _undoManager.Enable = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [exponential y scale].
        /// </summary>
        /// <value>
        /// <c>true</c> if [exponential y scale]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("Show values on Y axis in E format, such as 1.0E6"),
        DefaultValue(false)]
        public bool ExponentialYScale
        {
            get
            {
                return _chromatogram.ExponentialYScale;
            }

            set
            {
                _chromatogram.ExponentialYScale = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [fixed normalization].
        /// </summary>
        /// <value>
        /// <c>true</c> if [fixed normalization]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("Flag: Fix scaling to application provided value"),
        DefaultValue(false)]
        public bool FixedNormalization
        {
            get
            {
                return _chromatogram.FixScale;
            }

            set
            {
                _chromatogram.FixScale = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the fixed normalization value.
        /// </summary>
        /// <value>
        /// The fixed normalization value.
        /// </value>
        [Category("Graph-Properties"),
        Description("Fixed scaling value (100%), when FixedNormalization is set"),
        DefaultValue(100)]
        public double FixedNormalizationValue
        {
            get
            {
                return _chromatogram.TraceScaleValue;
            }

            set
            {
                _chromatogram.TraceScaleValue = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the name of the font family.
        /// </summary>
        /// <value>
        /// The name of the font family.
        /// </value>
        [Category("Graph-Properties"),
        Description("Font Family Name"),
        DefaultValue("Arial")]
        public string FontFamilyName
        {
            get
            {
                return _fontFamilyName;
            }

            set
            {
                _fontFamilyName = value;
                _chromatogram.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [Browsable(false)]
        public ControlIdentification Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [label offset].
        /// </summary>
        /// <value>
        /// <c>true</c> if [label offset]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("Flag: label permitted to be offset"),
        DefaultValue(true)]
        public bool IsOffset
        {
            get
            {
                return _chromatogram.LabelOffset;
            }

            set
            {
                _chromatogram.LabelOffset = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [label rt].
        /// </summary>
        /// <value>
        /// <c>true</c> if [label rt]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("PeakLabel plot with RT"),
        DefaultValue(true)]
        public bool LabelRT
        {
            get
            {
                return _chromatogram.LabelTime;
            }

            set
            {
                _chromatogram.LabelTime = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [label scan number].
        /// </summary>
        /// <value>
        /// <c>true</c> if [label scan number]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("PeakLabel plot with Scan Number"),
        DefaultValue(false)]
        public bool LabelScanNumber
        {
            get
            {
                return _chromatogram.LabelScan;
            }

            set
            {
                _chromatogram.LabelScan = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the label threshold.
        /// </summary>
        /// <value>
        /// The label threshold.
        /// </value>
        [Category("Graph-Properties"),
        Description("Threshold (%) for peak labels")]
        public double LabelThreshold
        {
            get
            {
                return _chromatogram.LabelThreshold;
            }

            set
            {
                _chromatogram.LabelThreshold = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the maximum size of the font.
        /// </summary>
        /// <value>
        /// The maximum size of the font.
        /// </value>
        [Category("Graph-Properties"),
        Description("Maximum font size (inch)"),
        DefaultValue(0.16)]
        public double MaximumFontSize
        {
            get
            {
                return _maximumFontSize;
            }

            set
            {
                _maximumFontSize = value;
                _chromatogram.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the minimum size of the font.
        /// </summary>
        /// <value>
        /// The minimum size of the font.
        /// </value>
        [Category("Graph-Properties"),
        Description("Minimum font size (inch)"),
        DefaultValue(0.13)]
        public double MinimumFontSize
        {
            get
            {
                return _minimumFontSize;
            }

            set
            {
                _minimumFontSize = value;
                _chromatogram.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the normal mode.
        /// </summary>
        /// <value>
        /// The normal mode.
        /// </value>
        [Category("Graph-Properties"),
        Description("Method of automatic normalization"),
        DefaultValue(NormalMode.PercentBase)]
        public NormalMode NormalMode
        {
            get
            {
                return _chromatogram.NormalMode;
            }

            set
            {
                _chromatogram.NormalMode = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the offset amt.
        /// </summary>
        /// <value>
        /// The offset amt.
        /// </value>
        [Category("Graph-Properties"),
        Description("Maximum label offset"),
        DefaultValue(3.5)]
        public double OffsetAmt
        {
            get
            {
                return _chromatogram.LabelOffsetAmount;
            }

            set
            {
                _chromatogram.LabelOffsetAmount = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [overlay].
        /// </summary>
        /// <value>
        /// <c>true</c> if [overlay]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("Overlay traces"),
        DefaultValue(false)]
        public bool Overlay
        {
            get
            {
                return _chromatogram.Overlay;
            }

            set
            {
                _chromatogram.Overlay = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [pan enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [pan enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool PanEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [pending annotation].
        /// </summary>
        /// <value>
        /// <c>true</c> if [pending annotation]; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        public bool PendingAnnotation { get; set; }

        /// <summary>
        /// Gets or sets the percent base max Y.
        /// </summary>
        /// <value>
        /// The percent base max Y.
        /// </value>
        [Category("Graph-Properties"),
        Description("Maximum Y value, as a % of base value"),
        DefaultValue(100)]
        public double PercentBaseMaxY
        {
            get
            {
                return _chromatogram.YAxisMaximum;
            }

            set
            {
                _chromatogram.YAxisMaximum = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the percent base min Y.
        /// </summary>
        /// <value>
        /// The percent base min Y.
        /// </value>
        [Category("Graph-Properties"),
        Description("Minimum Y value, as a % of base value"),
        DefaultValue(0)]
        public double PercentBaseMinY
        {
            get
            {
                return _chromatogram.YAxisMinimum;
            }

            set
            {
                _chromatogram.YAxisMinimum = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [percent Y scale].
        /// </summary>
        /// <value>
        /// <c>true</c> if [percent Y scale]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("Use % of base value for Y scale (else use absolute values)"),
        DefaultValue(true)]
        public bool PercentYScale
        {
            get
            {
                return _chromatogram.PercentYScale;
            }

            set
            {
                _chromatogram.PercentYScale = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the precision.
        /// </summary>
        /// <value>
        /// The precision.
        /// </value>
        [Category("Graph-Properties"),
        Description("PeakLabel precision"),
        DefaultValue(2)]
        public int Precision
        {
            get
            {
                return _chromatogram.LabelDecimals;
            }

            set
            {
                _chromatogram.LabelDecimals = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the color of the retention time marker.
        /// </summary>
        /// <value>The color of the retention time marker.</value>
        [Category("Graph-Properties"),
        Description("Color of selected retention time marker"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color RetentionTimeMarkerColor
        {
            get
            {
                return _retentionTimeMarkerColor;
            }

            set
            {
                _retentionTimeMarkerColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>Gets or sets the retention time marker retention time.</summary>
        /// <value>The retention time marker retention time.</value>
        public double RetentionTimeMarkerRetentionTime
        {
            get
            {
                return _retentionTimeMarkerRetentionTime;
            }

            set
            {
                _retentionTimeMarkerRetentionTime = value;
            }
        }

        /// <summary>Gets or sets the thickness of the retention time marker.</summary>
        /// <value>The width of the retention time marker.</value>
        [Category("Graph-Properties"),
        Description("Thickness of selected retention time marker"),
        DefaultValue(0),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int RetentionTimeMarkerThickness
        {
            get
            {
                return _retentionTimeMarkerThickness;
            }

            set
            {
                _retentionTimeMarkerThickness = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [rotate text].
        /// </summary>
        /// <value>
        /// <c>true</c> if [rotate text]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("Rotate peak label text"),
        DefaultValue(false)]
        public bool RotateText
        {
            get
            {
                return _chromatogram.Rotate;
            }

            set
            {
                _chromatogram.Rotate = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [scale all same].
        /// </summary>
        /// <value>
        /// <c>true</c> if [scale all same]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("If set, apply same scaling to all overlaid or stacked plots"),
        DefaultValue(false)]
        public bool ScaleAllSame
        {
            get
            {
                return _chromatogram.ScaleAllSame;
            }

            set
            {
                _chromatogram.ScaleAllSame = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the height of the scroll bar.
        /// </summary>
        /// <value>
        /// The height of the scroll bar.
        /// </value>
        [Category("ScrollBar Properties"),
        Description("Sets the height in pixels of the ScrollBar for panning")]
        public int ScrollBarHeight
        {
            get
            {
                return plotScrollBar.Height;
            }

            set
            {
                plotScrollBar.Height = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [scroll bar visible].
        /// </summary>
        /// <value>
        /// <c>true</c> if [scroll bar visible]; otherwise, <c>false</c>.
        /// </value>
        [Category("ScrollBar Properties"), Description("Show / Hide Panning Scrollbar")]
        public bool ScrollBarVisible
        {
            get
            {
                return plotScrollBar.Visible;
            }

            set
            {
                plotScrollBar.Visible = value;
            }
        }

        /// <summary>Gets or sets the color of the selected border.</summary>
        /// <value>The color of the selected border.</value>
        [Category("Graph-Properties"), Description("Color of the Border when Control is selected"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color SelectedBorderColor
        {
            get
            {
                return _selectedBorderColor;
            }

            set
            {
                _selectedBorderColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the selected trace percent highlight.
        /// </summary>
        /// <value>
        /// The selected trace percent highlight.
        /// </value>
        [Category("Graph-Properties"),
        Description("Percent of highlighting of selected trace. Zero disables highlights"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int SelectedTracePercentHighlight
        {
            get
            {
                return Chromatogram.SelectedTraceHighlightShade;
            }

            set
            {
                Chromatogram.SelectedTraceHighlightShade = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>Gets or sets a value indicating whether [show border].</summary>
        /// <value><c>true</c> if [show border]; otherwise, <c>false</c>.</value>
        [Category("Graph-Properties"),
        Description("gets or Sets whether to the Control should have a Border"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ShowBorder
        {
            get
            {
                return Chromatogram.PaintBorder;
            }

            set
            {
                // Toggling the border always applies the unselected color, even when the control
                // is currently selected.
                Chromatogram.SetBorderAttributes(value, UnselectedBorderColor, true);
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the skew.
        /// </summary>
        /// <value>
        /// The skew.
        /// </value>
        [Category("Graph-Properties"),
        Description("Skew angle for overlaid traces"),
        DefaultValue(0)]
        public double Skew
        {
            get
            {
                return _chromatogram.Skew;
            }

            set
            {
                _chromatogram.Skew = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [smooth connected lines].
        /// </summary>
        /// <value>
        /// <c>true</c> if [smooth connected lines]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("smoothing (anti-alias) of connected line style traces. This affects rendering quality only, and not the shape of the plot."),
        DefaultValue(false)]
        public bool SmoothConnectedLines
        {
            get
            {
                return _chromatogram.SmoothConnectedLines;
            }

            set
            {
                _chromatogram.SmoothConnectedLines = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [split axis].
        /// </summary>
        /// <value>
        /// <c>true</c> if [split axis]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("Flag: X axis is split, into several equal sub ranges"),
        DefaultValue(false)]
        public bool SplitAxis
        {
            get
            {
                return _chromatogram.IsXAxisSplit;
            }

            set
            {
                _chromatogram.IsXAxisSplit = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the color of the trace.
        /// </summary>
        /// <value>
        /// The color of the trace.
        /// </value>
        [Category("Graph-Properties"),
        Description("Trace Colors")]
        public List<Color> TraceColors
        {
            get
            {
                return _chromatogram.TraceColors;
            }

            set
            {
                if (value != null)
                {
                    _chromatogram.TraceColors = value;
                    OnPropertyChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the trace style.
        /// </summary>
        /// <value>
        /// The trace style.
        /// </value>
        [Category("Graph-Properties"),
        Description("Trace Dash Style")]
        public List<DashStyle> TraceDashStyle
        {
            get
            {
                return _chromatogram.TraceDashStyle;
            }

            set
            {
                if (value != null)
                {
                    _chromatogram.TraceDashStyle = value;
                    OnPropertyChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the width of the trace.
        /// </summary>
        /// <value>
        /// The width of the trace.
        /// </value>
        [Category("Graph-Properties"),
        Description("Trace Thickness")]
        public List<int> TraceThickness
        {
            get
            {
                return _chromatogram.TraceThickness;
            }

            set
            {
                if (value != null)
                {
                    _chromatogram.TraceThickness = value;
                    OnPropertyChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>Gets or sets the color of the unselected border.</summary>
        /// <value>The color of the unselected border.</value>
        [Category("Graph-Properties"), Description("Color of the Border when Control is not selected"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color UnselectedBorderColor
        {
            get
            {
                return _unselectedBorderColor;
            }

            set
            {
                _unselectedBorderColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use custom copy].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use custom copy]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph Copy-Properties"),
        Description("Enables use of copy size and resolution from context menu"),
        DefaultValue(false)]
        public bool UseCustomCopy
        {
            get
            {
                return _useCustomCopy;
            }

            set
            {
                _useCustomCopy = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>Gets or sets the name of the X Axis.</summary>
        /// <value>The name of the X Axis.</value>
        [Category("Graph-Properties"),
        Description("Name to show on X Axis")]
        public string XAxisName
        {
            get
            {
                return _chromatogram?.XAxisName ?? string.Empty;
            }

            set
            {
                _chromatogram.XAxisName = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [X offset].
        /// </summary>
        /// <value>
        /// <c>true</c> if [X offset]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("Flag: X axis is offset from data"),
        DefaultValue(false)]
        public bool XOffset
        {
            get
            {
                return _chromatogram.IsXAxisOffset();
            }

            set
            {
                // Each offset flag is written together with the current value of the other, so
                // setting one preserves the other.
                _chromatogram.SetAxisOffsetsFlags(value, _chromatogram.IsYAxisOffset());
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>Gets or sets the name of the Y Axis.</summary>
        /// <value>The name of the Y Axis.</value>
        [Category("Graph-Properties"),
        Description("Name to show on Y Axis")]
        public string YAxisName
        {
            get
            {
                return _chromatogram.YAxisName[0];
            }

            set
            {
                // The same name is written for both the absolute and the relative axis label, so
                // the name is kept when switching percent scale.
                _chromatogram.SetYAxis(_chromatogram.ShowYAxis, value, _chromatogram.YNameFrequency, GraphPlotBase.NameIndex.AbsoluteNameIndex);
                _chromatogram.SetYAxis(_chromatogram.ShowYAxis, value, _chromatogram.YNameFrequency, GraphPlotBase.NameIndex.RelativeNameIndex);
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [Y offset].
        /// </summary>
        /// <value>
        /// <c>true</c> if [Y offset]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties"),
        Description("Flag: Y axis is offset from data"),
        DefaultValue(false)]
        public bool YOffset
        {
            get
            {
                return _chromatogram.IsYAxisOffset();
            }

            set
            {
                _chromatogram.SetAxisOffsetsFlags(_chromatogram.IsXAxisOffset(), value);
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        protected CursorPick Pick
        {
            get
            {
                return _pick;
            }

            set
            {
                _pick = value;
            }
        }

        /// <summary>
        /// Adds the annotation.
        /// </summary>
        /// <param name="annotationAttribute">The annotation attribute.</param>
        /// <param name="valuesX">The values X.</param>
        /// <param name="valuesY">The values Y.</param>
        /// <param name="traceId">The trace id.</param>
        public void AddAnnotation(AnnotationAttribute annotationAttribute, DoubleRange valuesX, DoubleRange valuesY, int traceId)
        {
            _annotationManager.AnnotationUpdate(annotationAttribute);
            _annotationManager.AnnotationHandler(valuesX, valuesY, traceId);
        }

        /// <summary>
        /// Adds the chromatogram traces.
        /// </summary>
        /// <param name="chromatogramTimes">The chromatogram times.</param>
        /// <param name="chromatogramIntensities">The chromatogram intensities.</param>
        /// <param name="scans">The scans.</param>
        /// <param name="numberChromatograms">The number chromatograms.</param>
        /// <param name="traceCounter">The trace counter.</param>
        public void AddChromatogramTraces(
            double[][] chromatogramTimes,
            double[][] chromatogramIntensities,
            int[][] scans,
            int numberChromatograms,
            ref int traceCounter)
        {
            if (chromatogramIntensities != null && chromatogramTimes != null &&
                scans != null)
            {
                for (var i = 0;
                     i < numberChromatograms;
                     i++)
                {
                    double[] traceY = chromatogramIntensities[i];
                    double[] traceX = chromatogramTimes[i];
                    int[] scanNumbers = scans[i];

                    // The trace length comes from the times array, so the intensity and scan
                    // arrays for that trace must be at least as long. Only the first
                    // numberChromatograms entries are read, so each jagged array needs at least
                    // that many rows.
                    int length = traceX.Length;
                    var tracePoints = new PeaksPoint[length];

                    for (var j = 0;
                         j < length;
                         j++)
                    {
                        tracePoints[j].Intensity = traceY[j];
                        tracePoints[j].Position = traceX[j];
                        tracePoints[j].ScanPosition = scanNumbers[j];
                    }

                    // An empty trace contributes a maximum of 0. It can still become the selected
                    // trace if no earlier trace exceeded the sentinel.
                    double maxIntensity = 0.0d;
                    if (traceY.Length > 0)
                    {
                        maxIntensity = traceY.Max();
                    }

                    // AddCountedTrace uses the counter as the trace id and returns it incremented,
                    // so a caller adding in batches keeps ids unique by passing the same variable.
                    traceCounter = AddCountedTrace(traceCounter, maxIntensity, tracePoints);
                }
            }

            // This runs even when the inputs are null. The undo history and pending zooms are
            // reset either way.
            DataUpdateComplete();
        }

        /// <summary>
        /// Adds the chromatogram traces.
        /// </summary>
        /// <param name="chromatogramTimes">The chromatogram times.</param>
        /// <param name="chromatogramIntensities">The chromatogram intensities.</param>
        /// <param name="numberChromatograms">The number chromatograms.</param>
        /// <param name="traceCounter">The trace counter.</param>
        public void AddChromatogramTraces(
            double[][] chromatogramTimes,
            double[][] chromatogramIntensities,
            int numberChromatograms,
            ref int traceCounter)
        {
            if (chromatogramIntensities != null && chromatogramTimes != null)
            {
                for (var i = 0;
                     i < numberChromatograms;
                     i++)
                {
                    double[] traceY = chromatogramIntensities[i];
                    double[] traceX = chromatogramTimes[i];

                    int length = traceX.Length;
                    var tracePoints = new PeaksPoint[length];

                    for (var j = 0;
                         j < length;
                         j++)
                    {
                        tracePoints[j].Intensity = traceY[j];
                        tracePoints[j].Position = traceX[j];
                        // Without scan data, scan numbers are synthesized as 1-based indices. For
                        // example, the third point gets scan 3.
                        tracePoints[j].ScanPosition = j + 1;
                    }

                    double maxIntensity = 0.0d;
                    if (traceY.Length > 0)
                    {
                        maxIntensity = traceY.Max();
                    }

                    traceCounter = AddCountedTrace(traceCounter, maxIntensity, tracePoints);
                }
            }

            DataUpdateComplete();
        }

        /// <summary>Adds the detected peak annotation.</summary>
        /// <param name="annotation">The annotation.</param>
        public void AddDetectedPeakAnnotation(TextLabel annotation)
        {
            _detectedPeakAnnotation.Add(annotation);
        }

        /// <summary>Clears the detected peak annotation.</summary>
        public void ClearDetectedPeakAnnotation()
        {
            _detectedPeakAnnotation.Clear();
        }

        /// <summary>Clears the headers.</summary>
        public void ClearHeaders()
        {
            if (_headerManager != null)
            {
                // A fresh manager bound to the current plot discards every header set so far.
                _headerManager = new HeadingManager(Chromatogram);
                _headerManager.SetHeader();
                Invalidate(ClientRectangle);
            }
        }

        /// <summary>Clears the un do redo.</summary>
        public void ClearUnDoRedo()
        {
            _undoManager.ClearUnDoRedo();
        }

        /// <summary>Copies to clipboard.</summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public void CopyToClipboard(int width, int height)
        {
            _chromatogram.CopyToClipboard(width, height);
        }

        /// <summary>Copies to clipboard.</summary>
        public void CopyToClipboard()
        {
            // This copies at the size of the last drawn rectangle, which is empty until the
            // control has been drawn once.
            Rectangle size = _chromatogram.RectangleRegion;
            CopyToClipboard(size.Width, size.Height);
        }

        /// <summary>Datas the update complete.</summary>
        public void DataUpdateComplete()
        {
            // After new data arrives, the trace with the highest intensity becomes selected.
            // Explicit selection is pushed to the plot only when there is more than one trace.
            _selectedTrace = _traceIdForMaxIntensity;
            if (Chromatogram.TraceList.Count > 1)
            {
                Chromatogram.SelectTrace(_selectedTrace);
            }

            _chromatogram.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
            // The cursor input is reassigned so that hit regions follow the plot's layout. The
            // marker manager is bound to the current plot instance.
            _chromatogram.AssignCursorInput(_cursorInput);
            _chromatogram.SetBorderAttributes(true, _unselectedBorderColor, true);
            if (_markerManager != null)
            {
                _markerManager.GraphPlot = _chromatogram;
            }

            // Pending zooms are discarded because they were computed for the previous data, and
            // undo history is cleared for the same reason.
            _updateRangeScale = false;
            _intensityScaleUpdate.UpdatePending = false;
            ClearUnDoRedo();
        }

        /// <summary>Does the specified event args.</summary>
        public void Do()
        {
            _undoManager.Do();
        }

        /// <summary>Draws the specified rectangle.</summary>
        /// <param name="rect">The rectangle.</param>
        /// <param name="graphics">The graphics.</param>
        public void Draw(Rectangle rect, Graphics graphics)
        {
            if (_chromatogram != null)
            {
                // Pending zoom state is applied here, at draw time, rather than when the selection
                // happens. A zoom therefore takes effect on the next paint, print or copy that
                // goes through Draw.
                SetAnnotation();
                if (_updateRangeScale)
                {
                    _chromatogram.Range = new DoubleRange(_minPlotTime, _maxPlotTime);
                    _updateRangeScale = false;
                }

                if (_intensityScaleUpdate.UpdatePending)
                {
                    _chromatogram.SetIntensityRange(_intensityScaleUpdate.AbsRange, NormalMode);
                    _intensityScaleUpdate.UpdatePending = false;
                }

                // The marker is rebuilt on every draw, so changes to time, color, thickness or
                // selected trace show up without further calls.
                if (_displayRetentionTimeMarker)
                {
                    AddRetentionTimeMarker();
                }

                _headerManager.SetHeader();
                // The rectangle must be set before drawing because the plot lays out and builds
                // its cursor regions from it. CopyToClipboard() also reads it back later.
                _chromatogram.RectangleRegion = rect;
                _chromatogram.Draw(graphics);
            }
        }

        /// <summary>Hits the test.</summary>
        /// <param name="point">The point.</param>
        /// <param name="region">The region.</param>
        /// <returns>CrosshairStyle.</returns>
        public CursorCrosshair.CrosshairStyle HitTest(Point point, ref CursorRegion region)
        {
            CursorCrosshair.CrosshairStyle crosshairStyle = CursorCrosshair.CrosshairStyle.Crosshair;
            GraphicMarkerBase hitMarker = null;
            if (region != null)
            {
                // CreateGraphics is called on every hit test, including each mouse move, to
                // measure markers against the current drawing surface.
                using (Graphics graphics = CreateGraphics())
                {
                    hitMarker = _chromatogram.HitTest(graphics, point, region, _selectedTrace);
                }
            }

            if (hitMarker != null)
            {
                crosshairStyle = CursorCrosshair.CrosshairStyle.SmallCrosshair;
            }

            return crosshairStyle;
        }

        /// <summary>Initializes the chromatogram.</summary>
        public void InitializeChromatogram()
        {
            _cursorInput.Clear();
        }

        /// <summary>Pans the specified percentage.</summary>
        /// <param name="percentage">The percentage.</param>
        /// <param name="forward">if set to <c>true</c> [forward].</param>
        public void Pan(double percentage, bool forward)
        {
            // Special mode -- called by empty panning magnifier command.
            if (percentage == -1)
            {
                // A percentage of -1 toggles pan mode and does not move the plot.
                PanEnabled = !PanEnabled;
                return;
            }

            if (_chromatogram != null)
            {
                _chromatogram.PanXRange(percentage, forward);
            }

            Invalidate();
        }

        /// <summary>Pans the specified start.</summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        public void Pan(double start, double end)
        {
            if (_chromatogram != null)
            {
                _chromatogram.PanXRange(start, end);
            }

            Invalidate();
        }

        /// <summary>Peaks the hit test.</summary>
        /// <param name="point">The point.</param>
        /// <param name="region">The region.</param>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endChosen">The end chosen.</param>
        /// <param name="fixedPointTime">The fixed point time.</param>
        /// <param name="fixedPointIntensity">The fixed point intensity.</param>
        /// <returns>PeaksPointArray.</returns>
        public PeaksPointArray PeakHitTest(
            Point point,
            ref CursorRegion region,
            ref Point startPoint,
            ref BaselineEnd endChosen,
            ref double fixedPointTime,
            ref double fixedPointIntensity)
        {
            // This returns null when nothing is hit. The ref outputs are then left untouched, and
            // callers keep whatever values they held before.
            PeaksPointArray peak = null;

            if (region != null)
            {
                GraphicMarkerBase hitMarker;
                using (Graphics graphics = CreateGraphics())
                {
                    hitMarker = _chromatogram.HitTest(
                        graphics,
                        point,
                        region,
                        _selectedTrace);
                }

                if (hitMarker != null)
                {
                    // The left end is the default, and it is also chosen when the cursor is
                    // equally distant from both ends.
                    endChosen = BaselineEnd.Left;
                    var cursorX = region.XdataValue(point.X, point.Y);
                    peak = _chromatogram.GetPeaks(_selectedTrace);
                    // The baseline end nearer to the cursor is the one being dragged, and the
                    // farther end becomes the fixed point. For example, with a marker at 2.0-3.0
                    // and the cursor at 2.9, the distances are 0.9 and 0.1. The right end moves
                    // and 2.0 stays fixed.
                    if (Math.Abs(cursorX - hitMarker.StartPosition) >
                        Math.Abs(cursorX - hitMarker.EndPosition))
                    {
                        endChosen = BaselineEnd.Right;
                        fixedPointTime = hitMarker.StartPosition;
                        fixedPointIntensity = hitMarker.StartIntensity;

                        // The pick's visual start is the fixed end converted back to pixels, so
                        // the rubber band is drawn from that end rather than from the mouse.
                        startPoint.X = region.XCoordinateAtValue(fixedPointTime);
                        startPoint.Y = region.YCoordinateAtValue(fixedPointIntensity);
                    }
                    else
                    {
                        fixedPointTime = hitMarker.EndPosition;
                        fixedPointIntensity = hitMarker.EndIntensity;

                        startPoint.X = region.XCoordinateAtValue(fixedPointTime);
                        startPoint.Y = region.YCoordinateAtValue(fixedPointIntensity);
                    }
                }
            }

            return peak;
        }

        /// <summary>Prints the page.</summary>
        /// <param name="marginBounds">The margin bounds.</param>
        /// <param name="graphics">The graphics.</param>
        public void PrintPage(Rectangle marginBounds, Graphics graphics)
        {
            Draw(marginBounds, graphics);
        }

        /// <summary>Prints the page handler.</summary>
        /// <param name="rect">The rect.</param>
        /// <param name="graphics">The graphics.</param>
        public virtual void PrintPageHandler(Rectangle rect, Graphics graphics)
        {
            // Cursor input is locked while printing so that layout for the page does not replace
            // the on-screen hit regions.
            _cursorInput.Lock();
            PrintPage(rect, graphics);
            _cursorInput.Unlock();
        }

        /// <summary>Res the do.</summary>
        public void ReDo()
        {
            ApplyUndoRedo(_undoManager.ReDo());
        }

        /// <summary>Removes all traces.</summary>
        public void RemoveAllTraces()
        {
            _chromatogram.ClearTraceList();
            // The maximum is reset so that traces added next compete afresh for default selection.
            // _traceIdForMaxIntensity keeps its old value until a trace beats the sentinel.
            _maxIntensity = -1e50;
        }

        /// <summary>Resets the scaling.</summary>
        public void ResetScaling()
        {
            _chromatogram.ResetScaling();
            // Making the large change equal to the full span fills the track with the thumb, which
            // shows there is nothing to scroll.
            plotScrollBar.LargeChange = plotScrollBar.Maximum - plotScrollBar.Minimum;
            plotScrollBar.Visible = false;
            ClearUnDoRedo();
            // The undo history is cleared because zoom snapshots no longer relate to the reset
            // view.
            OnResetScaling(EventArgs.Empty);
        }

        /// <summary>
        /// Sets the heading.
        /// </summary>
        /// <param name="headerPosition">The header position.</param>
        /// <param name="textBlock">The text block.</param>
        /// <param name="toTop">if set to <c>true</c> [to top].</param>
        /// <param name="toBottom">if set to <c>true</c> [to bottom].</param>
        public virtual void SetHeading(HeadingManager.HeaderPosition headerPosition, TextBlock textBlock, bool toTop, bool toBottom)
        {
            if (_headerManager != null)
            {
                // This rebinds in case undo or redo replaced the plot.
                _headerManager.GraphPlot = Chromatogram;
                _headerManager.SetHeader(headerPosition, textBlock, toTop, toBottom);
                Invalidate(ClientRectangle);
            }
        }

        /// <summary>
        /// Toggles the control selection.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ControlSelectedEventArgs"/> instance containing the event data.</param>
        public void ToggleControlSelection(object sender, ControlSelectedEventArgs e)
        {
            if (e != null)
            {
                // Only the control that raised the event keeps the selection, and every other
                // control that receives it deselects.
                if (sender == this)
                {
                    ActiveSelection = e.Selected;
                    Select();
                }
                else
                {
                    ActiveSelection = false;
                }

                _chromatogram.BorderColor = ActiveSelection ? _selectedBorderColor : _unselectedBorderColor;
            }
        }

        /// <summary>Toggles the pan.</summary>
        public void TogglePan()
        {
            PanEnabled = !PanEnabled;
            Cursor = PanEnabled ? Cursors.Hand : Cursors.Arrow;
        }

        /// <summary>Toggles the plot selection.</summary>
        public void TogglePlotSelection()
        {
            if (_chromatogram != null)
            {
                // The border color is chosen from the state before it flips, so it matches the new
                // state.
                _chromatogram.BorderColor = ActiveSelection ? _unselectedBorderColor : _selectedBorderColor;
                ActiveSelection = !ActiveSelection;
            }
        }

        /// <summary>Uns the do.</summary>
        public void UnDo()
        {
            ApplyUndoRedo(_undoManager.UnDo());
        }

        /// <summary>Updates the amplifiers.</summary>
        public void UpdateAmplifiers(AmplifyAttribute attribute)
        {
            if (attribute != null)
            {
                if (attribute.ClearAllAmplifiers)
                {
                    _chromatogram.ClearAllAmplifiers();
                }
                else
                {
                    _amplifyClearRegion = attribute.ClearAmplifyRegion;
                    _amplifyEnabled = attribute.EnableAmplifier;
                    // Amplifier settings only arm later horizontal drags. Clearing everything
                    // leaves these armed flags as they were.
                    _amplifyFactor = attribute.AmplifyFactor;
                }

                Invalidate();
            }
        }

        /// <summary>Updates the annotation.</summary>
        /// <param name="attribute">The attribute.</param>
        public void UpdateAnnotation(AnnotationAttribute attribute)
        {
            if (attribute != null)
            {
                // Clearing all annotations also cancels any annotation waiting for a drag. Any
                // other update arms the next drag to place one.
                PendingAnnotation = !attribute.ClearAllAnnotations;
                _annotationManager.AnnotationUpdate(attribute);
                Invalidate();
            }
        }

        /// <summary>Updates the graphic marker.</summary>
        /// <param name="attribute">The attribute.</param>
        public void UpdateGraphicMarker(GraphicMarkerAttribute attribute)
        {
            if (attribute != null)
            {
                // Clearing all markers cancels a pending marker drag. Any other update arms it.
                _pendingMarker = !attribute.ClearAllMarkers;
                _markerManager.GraphicMarkerUpdate(attribute);
                Invalidate();
            }
        }

        /// <summary>Updates the retention time marker.</summary>
        /// <param name="time">The time.</param>
        public void UpdateRetentionTimeMarker(double time)
        {
            UpdateRetentionTime(time);
            Invalidate();
        }

        /// <summary>Zooms the in X.</summary>
        /// <returns><c>true</c> if the scale changed, <c>false</c> otherwise.</returns>
        public bool ZoomInX()
        {
            bool change = _chromatogram.ExpandHorizontal();
            if (change)
            {
                Invalidate();
            }

            return change;
        }

        /// <summary>Zooms the in Y.</summary>
        /// <returns><c>true</c> if the scale changed, <c>false</c> otherwise.</returns>
        public bool ZoomInY()
        {
            bool change = _chromatogram.ExpandVertical();
            if (change)
            {
                Invalidate();
            }

            return change;
        }

        /// <summary>Zooms the out X.</summary>
        /// <returns><c>true</c> if the scale changed, <c>false</c> otherwise.</returns>
        public bool ZoomOutX()
        {
            bool change = _chromatogram.ContractHorizontal();
            if (change)
            {
                Invalidate();
            }

            return change;
        }

        /// <summary>Zooms the out Y.</summary>
        /// <returns><c>true</c> if the scale changed, <c>false</c> otherwise.</returns>
        public bool ZoomOutY()
        {
            bool change = _chromatogram.ContractVertical();
            if (change)
            {
                Invalidate();
            }

            return change;
        }

        /// <summary>Creates the designer data.</summary>
        protected virtual void CreateDesignerData()
        {
            InitializeChromatogram();
            int traceCounter = 0;
            // This is sample data shown in the designer: two traces of ten points over 1.2 to 3.0
            // min. Scan numbers interleave odd and even values so each trace is distinct.
            var tracePoints = new[]
            {
                new[] { 1.2, 1.4, 1.6, 1.8, 2.0, 2.2, 2.4, 2.6, 2.8, 3.0 },
                new[] { 1.2, 1.4, 1.6, 1.8, 2.0, 2.2, 2.4, 2.6, 2.8, 3.0 }
            };
            var values = new[]
            {
                new[] { 100.0, 1500.0, 3000.0, 3700.0, 4000.0, 4200.0, 3900.0, 3000.0, 1000.0, 50.0 },
                new[] { 50.0, 700.0, 2000.0, 2200.0, 2250.0, 1900.0, 1600.0, 800.0, 200.0, 10.0 }
            };

            var scanNumbers = new[]
            {
                new[] { 1, 3, 5, 7, 9, 11, 13, 15, 17, 19 },
                new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20 }
            };

            RemoveAllTraces();
            // The first trace, which peaks at 4200, becomes the selected trace.
            AddChromatogramTraces(tracePoints, values, scanNumbers, 2, ref traceCounter);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.UserControl"/> and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing && (_chromatogram != null))
                {
                    _chromatogram.Dispose();
                    components.Dispose();
                }
            }

            _disposed = true;
            base.Dispose(disposing);
        }

        /// <summary>Raises the <see cref="E:System.Windows.Forms.Control.KeyUp"></see> event.</summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.KeyEventArgs"></see> that contains the event data.</param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            KeyUpHandler.HandleKeyUp(this, e.KeyData, _chromatogram);
        }

        /// <summary>Raises the <see cref="E:System.Windows.Forms.UserControl.Load"></see> event.</summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // The plot background follows the control's BackColor. It is copied again on each
            // paint so later changes apply.
            Chromatogram.PlotBackgroundColor = BackColor;
            if (DesignMode)
            {
                CreateDesignerData();
            }

            base.OnLoad(e);
        }

        /// <summary>Raises the <see cref="E:System.Windows.Forms.Control.MouseDown"></see> event.</summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"></see> that contains the event data.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Every mouse down announces selection with this control's Id, before any pick starts.
            OnControlSelected(new ControlSelectedEventArgs(true, Id));
            _cursorCrossHair.Clear(this);
            _cursorCrossHair.Enabled = false;

            CursorRegion cursorRegion = _cursorInput.Find(e.X, e.Y, CursorRegionProperties.CursorRegionMatchAll);
            CursorPick.Style style = CursorPick.Style.Automatic;
            // Regions whose X type is CursorNone do not start a pick, so clicks there only select
            // the control.
            if (cursorRegion != null && cursorRegion.XdataType != CursorRegion.CursorInputType.CursorNone)
            {
                // In manual-add mode the pick starts from the nearest data point on the selected
                // trace, snapped to its position and intensity. The fixed baseline point is still
                // the raw click position.
                if (AddManualPeak)
                {
                    style = CursorPick.Style.ManualAddPeak;
                    PeaksPointArray peaks = _chromatogram.GetPeaks(_selectedTrace);
                    if (peaks != null)
                    {
                        // The index from FindPoint is used to read the point only when the time
                        // is locatable on the trace.
                        int indexforRT = peaks.FindPoint(cursorRegion.XdataValue(e.X, e.Y));
                        if (indexforRT >= 0)
                        {
                            PeaksPoint peak = peaks[indexforRT];
                            _pick.DataStart = new Point
                            {
                                X = cursorRegion.XCoordinateAtValue(peak.Position),
                                Y = cursorRegion.YCoordinateAtValue(peak.Intensity)
                            };
                            _pick.SetTrace(peaks);
                        }
                    }

                    // Value is read directly, so it assumes the region yields a value at the click
                    // point.
                    _fixedBaselinePointTime = cursorRegion.XValue(e.X, e.Y).Value;
                    _fixedBaselinePointIntensity = cursorRegion.YValue(e.Y).Value;
                }

                if (PendingAnnotation)
                {
                    _pick.Start(cursorRegion, this, new Point(e.X, e.Y), CursorPick.Style.Diagonal, Symbol.SymbolType.None);
                }
                else if (_pendingMarker)
                {
                    _pick.Start(cursorRegion, this, new Point(e.X, e.Y), CursorPick.Style.Diagonal, Symbol.SymbolType.None);
                }
                else
                {
                    // Peak hit testing is skipped while panning, so dragging on a baseline marker
                    // in pan mode pans instead of editing.
                    if (!PanEnabled)
                    {
                        var pickStartPoint = new Point(e.X, e.Y);
                        PeaksPointArray peaksFound =
                            PeakHitTest(
                                new Point(e.X, e.Y),
                                ref cursorRegion,
                                ref pickStartPoint,
                                ref _endChosen,
                                ref _fixedBaselinePointTime,
                                ref _fixedBaselinePointIntensity);

                        if (peaksFound != null)
                        {
                            style = CursorPick.Style.ManualPeakPick;
                            _pick.DataStart = pickStartPoint;
                            _pick.SetTrace(peaksFound);
                        }
                    }

                    // If no peak end was hit, style stays Automatic and the pick becomes an
                    // ordinary region selection.
                    _pick.Start(cursorRegion, this, new Point(e.X, e.Y), style, Symbol.SymbolType.Cross);
                }

                // This stores the start pixel and its time so that OnMouseMove can compute pan
                // offsets relative to the press.
                _cursorPickStartPoint = new Point(e.X, e.Y);

                //Saving the time at the start of Panning.
                CursorRegion region = _cursorInput.Find(_cursorPickStartPoint.X, _cursorPickStartPoint.Y, CursorRegionProperties.CursorRegionMatchAll);
                if (region != null)
                {
                    _cursorPanLockTime = region.XdataValue(_cursorPickStartPoint.X, _cursorPickStartPoint.Y);
                }
            }
        }

        /// <summary>Called when [mouse leave].</summary>
        /// <param name="e">The e.</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _cursorCrossHair.Clear(this);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.MouseMove" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs" /> that contains the event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var moveProcessed = false;
            if (_pick.PickStarted)
            {
                if (PanEnabled)
                {
                    // Check on Zoomed state. (Pan with full trace is not allowed).
                    if (!Chromatogram.PlotIsFullRange)
                    {
                        // The region is looked up at the pan start point, not at the current
                        // point, so the conversion from time to pixels stays tied to where the
                        // drag began.
                        CursorRegion region = _cursorInput.Find(_cursorPickStartPoint.X, _cursorPickStartPoint.Y, CursorRegionProperties.CursorRegionMatchAll);
                        if (region != null)
                        {
                            // Save the current x- coordinate.  It represents how much the
                            // chromatogram needs to pan left/right.
                            double currentTime = region.XdataValue(e.X, e.Y);

                            // Find the change in x-coordinate (pan) of the movement.
                            double pan = _cursorPanLockTime - currentTime;
                            // The visible range moves by the time difference between the pan start
                            // point and the current point. For example, with a lock time of 5.0
                            // min, the cursor now at 5.5 min and a range of 4-8, pan is -0.5 and
                            // the new range is 3.5-7.5. Dragging right therefore shows earlier
                            // times.
                            double newPlotTimeLow = Chromatogram.Range.Low + pan;
                            double newPlotTimeHigh = Chromatogram.Range.High + pan;

                            // Passing the new x (time) coordinates so the chromatogram
                            // plot can pan within the region.
                            Pan(newPlotTimeLow, newPlotTimeHigh);

                            // Control Pan event:
                            Point panStartPoint = new Point(_cursorPickStartPoint.X, _cursorPickStartPoint.Y);
                            Point panEndPoint = new Point(e.X, e.Y);
                            var arg = new ControlPannedEventArgs(panStartPoint, panEndPoint, newPlotTimeLow, newPlotTimeHigh, Id);
                            OnControlPanned(arg);

                            // The scroll bar follows each pan step so that the thumb tracks the
                            // new range.
                            UpdatePlotScrollBar(new DoubleRange(newPlotTimeLow, newPlotTimeHigh));

                            Invalidate();
                        }
                    }
                }
                else
                {
                    _pick.Move(this, e);
                }

                moveProcessed = true;
            }

            // The crosshair and the MovedOverGraph event run only when no pick is in progress.
            // During a drag the pick draws its own feedback.
            if (!moveProcessed)
            {
                var p = new Point(e.X, e.Y);
                CursorRegion region = _cursorInput.Find(p.X, p.Y, CursorRegionProperties.CursorRegionMatchAll);
                // The crosshair shrinks when the pointer is over a marker on the selected trace,
                // which hints that the marker can be dragged.
                CursorCrosshair.CrosshairStyle style = HitTest(p, ref region);
                if (region != null)
                {
                    double yValue = region.YdataValue(p.Y);
                    double xValue = region.XdataValue(p.X, p.Y);
                    OnMovedOverGraph(new GraphPointEventArgs(xValue, yValue));
                }

                // Crosshair operations must be outside the pick started to turn off crosshair when not picking a range
                _cursorCrossHair.Enabled = true;
                _cursorCrossHair.UpdateMarkerStyle(this, style);
                _cursorCrossHair.Update(this, region, p);
            }
        }

        /// <summary>Raises the <see cref="E:System.Windows.Forms.Control.MouseUp"></see> event.</summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"></see> that contains the event data.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            GenericRange<Point> pickResult;
            Point at;
            Point bt;

            // With no pick object, a release on a CursorNone region only changes the selected
            // trace.
            if (_pick == null)
            {
                CursorRegion region = _cursorInput.Find(e.X, e.Y, CursorRegionProperties.CursorRegionMatchAll);
                if (region != null && region.XdataType == CursorRegion.CursorInputType.CursorNone)
                {
                    HandleTraceSelection(new Point(e.X, e.Y));
                }
            }
            else
            {
                pickResult = _pick.EndPick(this);
                // A null result means no pick was completed, so nothing is raised.
                if (pickResult == null)
                {
                    return;
                }

                at = pickResult.Low;
                bt = pickResult.High;

                // A right-button release ends the pick without raising any selection, so a right
                // click for the context menu does not zoom.
                if (e.Button != MouseButtons.Right)
                {
                    _cursorCrossHair.Reset();
                    _cursorCrossHair.Enabled = false;

                    // Manual baseline and manual peak picks raise their own events and return
                    // early. They never reach the region-selected path, so they cannot cause a
                    // zoom.
                    switch (_pick.StyleUsed)
                    {
                        case CursorPick.Style.ManualPeakPick:
                            ManualPeakPickComplete(at, bt);
                            return;
                        case CursorPick.Style.ManualAddPeak:
                            ManualAddPeakComplete(at, bt);
                            return;
                    }

                    // Annotation and marker drags keep the raw pick order, because their handlers
                    // use unordered data ranges.
                    if (!PendingAnnotation && !_pendingMarker)
                    {
                        // This step orders the points so that at is left of bt.
                        if (bt.X < at.X)
                        {
                            // Order the cursor points
                            Point swap = at;
                            at = bt;
                            bt = swap;
                        }

                        // This step ensures at has the larger pixel Y, which is the lower point on
                        // screen. It runs after the X ordering and may swap the points again, so
                        // after both steps only the Y order is guaranteed.
                        if (bt.Y > at.Y)
                        {
                            // Order the cursor points
                            Point swap = at;
                            at = bt;
                            bt = swap;
                        }

                        // A diagonal pick collapses the end point onto the start X, so the region
                        // event carries a zero-width pixel range.
                        if (_pick.StyleUsed == CursorPick.Style.Diagonal)
                        {
                            bt.X = at.X;
                        }
                    }

                    RaiseGraphRegionSelectedEvent(at, bt);
                }
            }
        }

        /// <summary>Raises the <see cref="E:System.Windows.Forms.Control.Paint" /> event.</summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs" /> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Chromatogram.PlotBackgroundColor = BackColor;

            // We need to reset the Crosshair because otherwise the Background Component,
            // will be drawn to the client. It is not useful to draw to the client, because
            // the Chromatogram will return and fill the control anyway.
            _cursorCrossHair.Reset();
            // Both crosshairs are reset before the full repaint so they do not save and restore
            // pixels that the plot is about to overwrite.
            _cursorCrossHair.Enabled = false;
            _interactiveCrossHair.Reset();
            _interactiveCrossHair.Enabled = false;

            Rectangle rect = ClientRectangle;

            if (plotScrollBar.Visible)
            {
                // This reserves the scroll bar height plus a 2 pixel gap so the plot does not draw
                // under the bar.
                rect.Height = ClientRectangle.Height - plotScrollBar.Height - 2;
            }

            Draw(rect, e.Graphics);
        }

        /// <summary>Raises the <see cref="E:System.Windows.Forms.Control.Resize"></see> event.</summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> that contains the event data.</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            plotScrollBar.Width = Size.Width;
            // The bar is placed 15 pixels above the bottom, which matches its maximum height.
            var p = new Point(0, Size.Height - 15);
            plotScrollBar.Location = p;
            Invalidate();
        }

        private int AddCountedTrace(int traceCounter, double maxIntensity, PeaksPoint[] tracePoints)
        {
            var peaks = new PeaksPointArray();
            peaks.PointsArray(tracePoints);
            _chromatogram.AddTrace(peaks, traceCounter, false, string.Empty);

            // Record the trace with the greatest peak intensity for later selection.
            if (maxIntensity > _maxIntensity)
            {
                _maxIntensity = maxIntensity;
                _traceIdForMaxIntensity = traceCounter;
            }

            // The scroll bar is re-initialized after each trace, so its limits reflect all traces
            // added so far.
            InitializeScrollBar();
            traceCounter++;
            return traceCounter;
        }

        private void AddRetentionTimeMarker()
        {
            // The old marker group is removed first, so repeated draws never stack duplicate
            // markers. When the marker is disabled, this removal alone hides it.
            _chromatogram.RemoveMarker(RetentionTimeMarkerName);
            if (_retentionTimeMarkerEnabled)
            {
                var marker = new GraphicMarker
                {
                    MarkerStyle = GraphicMarker.Style.SingleArrowLine,
                    IntensityScale = GraphicMarker.ScaleType.Percent,
                    StartIntensity = 0,
                    EndIntensity = 100,
                    StartPosition = _retentionTimeMarkerRetentionTime,
                    EndPosition = _retentionTimeMarkerRetentionTime,
                    TraceMarkerDrawnOn = _selectedTrace,
                    Outline = true,
                    Fill = true,
                    LineColor = RetentionTimeMarkerColor,
                    FillColor = Color.Black,
                    SymbolAtMarkerEnds = new Symbol(Symbol.SymbolType.None),
                    FillDirection = GraphicMarker.FillDirectionType.FillUp,
                    GroupName = RetentionTimeMarkerName,
                    ClipIntensityToTrace = true,
                    Thickness = RetentionTimeMarkerThickness
                };

                _chromatogram.AddMarker(marker);
            }
        }

        private void ApplyUndoRedo(ChromatogramPlot plot)
        {
            if (plot != null)
            {
                // Undo and redo swap in a whole plot object, not just a range. The view range and
                // scroll bar are then re-derived from that object.
                _chromatogram = plot;
                ReadaptControlSettings();
                Invalidate();
            }
        }

        private void ChromatogramContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            if (ChromatogramContextMenuStrip.Items["resetScalingToolStripMenuItem"] != null)
            {
                // Reset scaling is offered only when the control handles range selection itself.
                ChromatogramContextMenuStrip.Items["resetScalingToolStripMenuItem"].Visible = EnableAutoRangeSelectionHandling;
            }

            if (ChromatogramContextMenuStrip.Items["undoToolStripMenuItem"] != null)
            {
                ChromatogramContextMenuStrip.Items["undoToolStripMenuItem"].Visible = EnableUndoRedo;
                if (EnableUndoRedo)
                {
                    // Undo and redo are enabled only when there are steps in that direction.
                    ChromatogramContextMenuStrip.Items["undoToolStripMenuItem"].Enabled = _undoManager.UndoCount > 0;
                }
            }

            if (ChromatogramContextMenuStrip.Items["redoToolStripMenuItem"] != null)
            {
                ChromatogramContextMenuStrip.Items["redoToolStripMenuItem"].Visible = EnableUndoRedo;
                if (EnableUndoRedo)
                {
                    ChromatogramContextMenuStrip.Items["redoToolStripMenuItem"].Enabled = _undoManager.RedoCount > 0;
                }
            }
        }

        private void ChromatogramPlotControl_PropertyChanged(object sender, EventArgs e)
        {
            // Only redraw for our own property changes while in the designer.
            if (sender == this)
            {
                // Redraw happens only in design mode and only for this control's own changes.
                if (DesignMode)
                {
                    Invalidate();
                }
            }
        }

        private void copyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (UseCustomCopy)
            {
                // A custom copy uses the configured pixel size. Both values default to 0 until
                // they are set.
                _chromatogram.CopyToClipboard(CustomCopyWidth, CustomCopyHeight);
            }
            else
            {
                CopyToClipboard();
            }
        }

        private ManualBaselineEventArgs CreateManualBaselineArgs(bool pointAtRight, CursorRegion cursorEndRegion, Point end)
        {
            double retentionTime = cursorEndRegion.XValue(end.X, end.Y).Value;
            double intensity = cursorEndRegion.YValue(end.Y).Value;
            ManualBaselineEventArgs args;
            if (pointAtRight)
            {
                // The event arguments are always ordered left then right in time. The fixed point
                // goes first when it lies on the left.
                args = new ManualBaselineEventArgs(_fixedBaselinePointTime, _fixedBaselinePointIntensity, retentionTime, intensity);
            }
            else
            {
                args = new ManualBaselineEventArgs(retentionTime, intensity, _fixedBaselinePointTime, _fixedBaselinePointIntensity);
            }

            return args;
        }

        private void HandleAmplify(Point start, Point end)
        {
            // Amplifiers use ordered X ranges, so they work in either drag direction.
            DoubleRange xRange = _cursorInput.OrderedXdataRange(start, end, CursorRegionProperties.CursorRegionMatchAll);
            if (_amplifyEnabled)
            {
                _chromatogram.AddAmplifier(_amplifyFactor, xRange.Low, xRange.High);
            }
            else
            {
                if (_amplifyClearRegion)
                {
                    _chromatogram.ClearAmplifier(xRange.Low, xRange.High);
                }
            }
        }

        private void HandleAnnotation(Point start, Point end)
        {
            // Annotations keep the drag direction in their unordered ranges, and the event also
            // reports the raw pixel points.
            DoubleRange values = _cursorInput.UnorderedXdataRange(start, end, CursorRegionProperties.CursorRegionMatchAll);
            DoubleRange valuesY = _cursorInput.UnorderedYdataRange(start, end, CursorRegionProperties.CursorRegionMatchAll);
            _annotationManager.AnnotationHandler(values, valuesY, _selectedTrace);
            var args = new GraphAnnotationChangedEventArgs(start, end, values, valuesY, _selectedTrace, new ControlIdentification());
            OnGraphAnnotationChanged(args);
            PendingAnnotation = false;
        }

        private void HandleGraphicMarker(Point start, Point end)
        {
            DoubleRange values = _cursorInput.UnorderedXdataRange(start, end, CursorRegionProperties.CursorRegionMatchAll);
            DoubleRange valuesY = _cursorInput.UnorderedYdataRange(start, end, CursorRegionProperties.CursorRegionMatchAll);
            _markerManager.GraphicMarkerHandler(values.Low, values.High, valuesY.Low, valuesY.High, _selectedTrace);
            _pendingMarker = false;
        }

        /// <summary>
        /// A click resolves the region at the start point, and the marker snaps to that region's
        /// trace data.
        /// </summary>
        private void HandleRetentionTimeUpdate(Point start)
        {
            CursorRegion region = _cursorInput.Find(start.X, start.Y, CursorRegionProperties.CursorRegionMatchAll);
            if (region != null)
            {
                double retentionTime = region.XdataValue(start.X, start.Y);
                // Selection is changed before the marker update so the marker is drawn on the
                // clicked trace.
                HandleTraceSelection(start);
                HandleRetentionTimeUpdate(retentionTime, region.TraceId);
            }
        }

        private void HandleRetentionTimeUpdate(double retentionTime, int traceId)
        {
            PeaksPointArray peaks = _chromatogram.GetPeaksForTraceId(traceId);
            if (peaks != null)
            {
                int selectedPoint = peaks.FindPoint(retentionTime);
                double pointPosition = retentionTime;
                // When the time cannot be matched to a point, the marker is placed at the raw time
                // and no RetentionTimeSelected event is raised. Otherwise the marker snaps to the
                // data point's time.
                if (selectedPoint >= 0)
                {
                    pointPosition = peaks[selectedPoint].Position;

                    // Notify the application of the selection.
                    OnRetentionTimeSelected(new RetentionTimeEventArgs(pointPosition));
                }
                
                // Update the locally displayed marker.
                UpdateRetentionTime(pointPosition);
            }
        }

        private void HandleTraceSelection(Point start)
        {
            CursorRegion region = _cursorInput.Find(start.X, start.Y, CursorRegionProperties.CursorRegionMatchAll);
            if (region != null)
            {
                int traceId = region.TraceId;
                UpdateSelectedTrace(traceId);
            }
        }

        private bool HandleXaxisZoom(DoubleRange range)
        {
            // Ranges the range type reports as not significant are ignored for zooming.
            if (!range.IsSignificant)
            {
                return false;
            }

            // The comparison is exact, so re-selecting the same range returns false and adds no
            // undo step.
            if ((_minPlotTime != range.Low) || (_maxPlotTime != range.High))
            {
                _minPlotTime = range.Low;
                _maxPlotTime = range.High;
                _updateRangeScale = true;
                return true;
            }

            return false;
        }

        private bool HandleYaxisZoom(DoubleRange range)
        {
            if (!range.IsSignificant)
            {
                return false;
            }

            // A significant Y range always counts as a change, even when it equals the current
            // one, so it always produces an undo step.
            _intensityScaleUpdate.AbsRange = range;
            _intensityScaleUpdate.UpdatePending = true;
            return true;
        }

        private void InitializeScrollBar()
        {
            _plotScrollBarSupport.InitializeScrollBar(EnableAutoScrolling, Chromatogram);
        }

        private void ManualAddPeakComplete(Point start, Point end)
        {
            CursorRegion cursorStartRegion = _cursorInput.Find(start.X, start.Y, CursorRegionProperties.CursorRegionMatchAll);
            CursorRegion cursorEndRegion = _cursorInput.Find(end.X, end.Y, CursorRegionProperties.CursorRegionMatchAll);
            // The event is raised only when the press and the release fall in the same cursor
            // region, so a drag that crosses into another trace panel or outside the plot is
            // dropped.
            if ((cursorStartRegion == cursorEndRegion) && (cursorEndRegion != null))
            {
                var retentionTime = cursorEndRegion.XValue(end.X, end.Y).Value;
                // The fixed point is the left end when it is at or before the release time. Equal
                // times therefore count as fixed-left.
                ManualBaselineEventArgs args = CreateManualBaselineArgs(_fixedBaselinePointTime <= retentionTime, cursorEndRegion, end);
                OnManualPeakAdded(args);
            }
        }

        private void ManualPeakPickComplete(Point start, Point end)
        {
            CursorRegion cursorStartRegion = _cursorInput.Find(start.X, start.Y, CursorRegionProperties.CursorRegionMatchAll);
            CursorRegion cursorEndRegion = _cursorInput.Find(end.X, end.Y, CursorRegionProperties.CursorRegionMatchAll);
            // As with manual add, the start and end must lie in the same region. The end's side
            // comes from the choice made in PeakHitTest at mouse down.
            if ((cursorStartRegion == cursorEndRegion) && (cursorEndRegion != null))
            {
                ManualBaselineEventArgs args = CreateManualBaselineArgs(_endChosen == BaselineEnd.Right, cursorEndRegion, end);
                OnManualBaselineSelected(args);
            }
        }

        private void OnControlPanned(ControlPannedEventArgs e)
        {
            // If ControlPanned is not null then call delegate
            EventHandler<ControlPannedEventArgs> handler = ControlPanned;
            handler?.Invoke(this, e);
        }

        private void OnControlSelected(ControlSelectedEventArgs e)
        {
            // If ControlSelected is not null then call delegate
            EventHandler<ControlSelectedEventArgs> handler = ControlSelected;
            handler?.Invoke(this, e);
        }

        private void OnGraphAmplified(GraphAmplifiedEventArgs e)
        {
            // If GraphAmplified is not null then call delegate
            EventHandler<GraphAmplifiedEventArgs> handler = GraphAmplified;
            handler?.Invoke(this, e);
        }

        private void OnGraphAnnotationChanged(GraphAnnotationChangedEventArgs e)
        {
            // If GraphAnnotationChanged is not null then call delegate
            EventHandler<GraphAnnotationChangedEventArgs> handler = GraphAnnotationChanged;
            handler?.Invoke(this, e);
        }

        private void OnGraphRegionSelected(GraphRegionSelectedEventArgs e)
        {
            // If GraphRegionSelected is not null then call delegate
            EventHandler<GraphRegionSelectedEventArgs> handler = GraphRegionSelected;
            handler?.Invoke(this, e);
        }

        private void OnManualBaselineSelected(ManualBaselineEventArgs e)
        {
            // If ManualBaselineSelected is not null then call delegate
            EventHandler<ManualBaselineEventArgs> handler = ManualBaselineSelected;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnManualPeakAdded(ManualBaselineEventArgs e)
        {
            // If ManualPeakAdded is not null then call delegate
            EventHandler<ManualBaselineEventArgs> handler = ManualPeakAdded;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnMovedOverGraph(GraphPointEventArgs e)
        {
            // If MovedOverGraph is not null then call delegate
            EventHandler<GraphPointEventArgs> handler = MovedOverGraph;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnPropertyChanged(EventArgs e)
        {
            // If PropertyChanged is not null then call delegate
            EventHandler<EventArgs> handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnResetScaling(EventArgs e)
        {
            EventHandler<EventArgs> handler = GraphResetScaling;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnRetentionTimeSelected(RetentionTimeEventArgs e)
        {
            // If RetentionTimeSelected is not null then call delegate
            EventHandler<RetentionTimeEventArgs> handler = RetentionTimeSelected;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void plotScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            _plotScrollBarSupport.Scroll(this, Chromatogram, e);
            Invalidate();
        }

        private void RaiseGraphRegionSelectedEvent(Point start, Point end)
        {
            // Sanity checks
            if ((_cursorInput != null) && !start.IsEmpty && !end.IsEmpty)
            {
                // Get the selected points.
                DoubleRange values = _cursorInput.OrderedXdataRange(start, end, CursorRegionProperties.CursorRegionMatchAll);
                DoubleRange valuesY = _cursorInput.OrderedYdataRange(start, end, CursorRegionProperties.CursorRegionMatchAll);
                var args = new GraphRegionSelectedEventArgs(new GenericRange<Point>(start, end), values, valuesY, Id);
                OnGraphRegionSelected(args);
            }
        }

        private void RangeSelectionHandler(object sender, GraphRegionSelectedEventArgs e)
        {
            // Sanity check
            if (_cursorInput != null)
            {
                Point start = e.PixelRange.Low;
                Point end = e.PixelRange.High;

                //Do first to overwrite the rt. marker selection
                HandleTraceSelection(start);

                // A drag counts as vertical when start and end are within 3 pixels horizontally,
                // and as horizontal when they are within 3 pixels vertically. When both hold, the
                // gesture is treated as a click, so a 3x3 pixel jitter never becomes a zoom. For
                // example, (100,50) to (102,200) is vertical and zooms Y, while (100,50) to
                // (101,52) is a single point.
                var isAlmostVertical = Math.Abs(start.X - end.X) <= 3;
                var isAlmostHorizontal = Math.Abs(start.Y - end.Y) <= 3;

                // Pending annotation takes priority over a pending marker, and both take priority
                // over zoom and marker handling. Only one of them is serviced per completed drag.
                if (PendingAnnotation)
                {
                    HandleAnnotation(start, end);
                    PendingAnnotation = false;
                }
                else if (_pendingMarker)
                {
                    HandleGraphicMarker(start, end);
                    _pendingMarker = false;
                }
                else if (isAlmostVertical & isAlmostHorizontal) //Single point
                {
                    if (!PanEnabled)
                    {
                        HandleRetentionTimeUpdate(start);
                    }
                }
                else if (isAlmostVertical) //Vertical line
                {
                    if (HandleYaxisZoom(e.DataRangeY))
                    {
                        Do();
                    }
                }
                else if (isAlmostHorizontal) //Horizontal line
                {
                    // When amplifying or amplifier clearing is armed, a horizontal drag only
                    // amplifies and never zooms X. The amplifier settings must be turned off
                    // before horizontal drags zoom again.
                    if (_amplifyEnabled || _amplifyClearRegion)
                    {
                        HandleAmplify(start, end);
                        var arg = new GraphAmplifiedEventArgs(_amplifyEnabled, _amplifyClearRegion, _amplifyFactor, start, end, Id);
                        OnGraphAmplified(arg);
                    }
                    else if (HandleXaxisZoom(e.DataRangeX))
                    {
                        // The scroll bar is updated only when the X zoom actually changed.
                        UpdatePlotScrollBar(e.DataRangeX);
                        Do();
                    }
                }
                else
                {
                    // pick
                    bool yZoomed = HandleYaxisZoom(e.DataRangeY);
                    bool xZoomed = HandleXaxisZoom(e.DataRangeX);
                    if (xZoomed)
                    {
                        UpdatePlotScrollBar(e.DataRangeX);
                    }

                    if (xZoomed || yZoomed)
                    {
                        Do();
                    }
                }

                Invalidate();
            }
        }

        private void ReadaptControlSettings()
        {
            // The displayed range is restored only when the stored start or end differs from the
            // data extent, so an unzoomed snapshot keeps its full-range state.
            if (_chromatogram.XAxisDataStart != _chromatogram.XAxisDataMin ||
                _chromatogram.XAxisDataEnd != _chromatogram.XAxisDataMax)
            {
                _chromatogram.Range = new DoubleRange(_chromatogram.XAxisDataStart, _chromatogram.XAxisDataEnd);
            }

            UpdatePlotScrollBar(_chromatogram.Range);
        }

        private void redoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ReDo();
        }

        private void resetScalingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResetScaling();
            Invalidate();
        }

        private void SetAnnotation()
        {
            // The manager is rebound on each draw because undo or redo may replace the plot
            // instance.
            _annotationManager.GraphPlot = Chromatogram;
            _annotationManager.AnnotationSet();
            if (_detectedPeakAnnotation != null)
            {
                _chromatogram.AddAnnotation(_detectedPeakAnnotation);
            }
        }

        private void undoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UnDo();
        }

        private void UpdatePlotScrollBar(DoubleRange range)
        {
            _plotScrollBarSupport.UpdatePlotScrollBar(range, EnableAutoScrolling, Chromatogram);
        }

        private void UpdateRetentionTime(double time)
        {
            // Setting the time arms the marker only while display is allowed. The public
            // RetentionTimeMarkerRetentionTime setter stores the time without arming it.
            _retentionTimeMarkerRetentionTime = time;

            if (DisplayRetentionTimeMarker)
            {
                _retentionTimeMarkerEnabled = true;
            }
        }

        private void UpdateSelectedTrace(int traceId)
        {
            // The plot is only told about a real change of selection.
            if (traceId != _selectedTrace)
            {
                _selectedTrace = traceId;
                _chromatogram.SelectTrace(_selectedTrace);
            }
        }

        private void InitializeComponent()
        {
            components = new Container();
            plotScrollBar = new HScrollBar();
            ChromatogramContextMenuStrip = new ContextMenuStrip(components);
            resetScalingToolStripMenuItem = new ToolStripMenuItem();
            undoToolStripMenuItem = new ToolStripMenuItem();
            redoToolStripMenuItem = new ToolStripMenuItem();
            copyToClipboardToolStripMenuItem = new ToolStripMenuItem();
            ChromatogramContextMenuStrip.SuspendLayout();
            SuspendLayout();

            // plotScrollBar
            plotScrollBar.Dock = DockStyle.Bottom;
            plotScrollBar.Enabled = false;
            plotScrollBar.Location = new Point(0, 139);
            plotScrollBar.MaximumSize = new Size(0, 15);
            plotScrollBar.Name = "plotScrollBar";
            plotScrollBar.Size = new Size(150, 11);
            plotScrollBar.TabIndex = 2;
            plotScrollBar.Visible = false;
            plotScrollBar.Scroll += plotScrollBar_Scroll;

            // ChromatogramContextMenuStrip
            ChromatogramContextMenuStrip.Items.AddRange(new ToolStripItem[]
            {
                resetScalingToolStripMenuItem,
                copyToClipboardToolStripMenuItem,
                undoToolStripMenuItem,
                redoToolStripMenuItem
            });
            ChromatogramContextMenuStrip.Name = "ChromatogramContextMenuStrip";
            ChromatogramContextMenuStrip.Size = new Size(174, 114);
            ChromatogramContextMenuStrip.Opening += ChromatogramContextMenuStrip_Opening;

            // resetScalingToolStripMenuItem
            resetScalingToolStripMenuItem.Image = Resource1.resetScale16;
            resetScalingToolStripMenuItem.Name = "resetScalingToolStripMenuItem";
            resetScalingToolStripMenuItem.Size = new Size(173, 22);
            resetScalingToolStripMenuItem.Text = ControlsResource.ResetScaling;
            resetScalingToolStripMenuItem.Click += resetScalingToolStripMenuItem_Click;

            // undoToolStripMenuItem
            undoToolStripMenuItem.Image = Resource1.undo16;
            undoToolStripMenuItem.Name = "undoToolStripMenuItem";
            undoToolStripMenuItem.Size = new Size(173, 22);
            undoToolStripMenuItem.Text = ControlsResource.UndoZoom;
            undoToolStripMenuItem.Click += undoToolStripMenuItem_Click;

            // redoToolStripMenuItem
            redoToolStripMenuItem.Image = Resource1.redo16;
            redoToolStripMenuItem.Name = "redoToolStripMenuItem";
            redoToolStripMenuItem.Size = new Size(173, 22);
            redoToolStripMenuItem.Text = ControlsResource.RedoZoom;
            redoToolStripMenuItem.Click += redoToolStripMenuItem_Click;

            // copyToClipboardToolStripMenuItem
            copyToClipboardToolStripMenuItem.Image = Resource1.clipboardAdd16;
            copyToClipboardToolStripMenuItem.Name = "copyToClipboardToolStripMenuItem";
            copyToClipboardToolStripMenuItem.Size = new Size(173, 22);
            copyToClipboardToolStripMenuItem.Text = ControlsResource.CopyToClipboard;
            copyToClipboardToolStripMenuItem.Click += copyToClipboardToolStripMenuItem_Click;

            // ChromatogramPlotControl
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(plotScrollBar);
            Name = "ChromatogramPlotControl";
            ChromatogramContextMenuStrip.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
