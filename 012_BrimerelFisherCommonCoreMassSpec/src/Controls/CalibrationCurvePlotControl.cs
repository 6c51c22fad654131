using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// CalibrationCurvePlotControl.
    /// </summary>
    /// <remarks>
    /// This Plot control tries to use the .Net Style of Data Handling Where.
    /// possible. This Plot Control does not support a Point class, rather there.
    /// are Data Sets for X, Y, Amounts and Line Sets.
    /// </remarks>
    public class CalibrationCurvePlotControl : UserControl, IZoomable, ISelectable, IPanable, IUndoRedo
    {
        private readonly PlotScrollBarSupport _plotScrollBarSupport;
        private readonly UndoManager<CalibrationCurvePlot> _undoManager;
        private readonly CursorInput _cursorInput = new();
        private readonly CursorCrosshair _cursorCrossHair = new();
        private AnnotationManager _annotationManager = new();
        private CalibrationCurvePlot _calibrationCurve = new();
        private bool _enableAutoRangeSelectionHandling = true;
        private string _fontFamilyName = string.Empty;
        private HeadingManager _headerManager = new();
        private double _maxPlotIntensity = 1;
        private double _maxPlotTime = 1;
        /// <summary>
        /// The initial minimums are larger than the maximums. They are only used after a zoom
        /// handler or the designer data has set both ends and raised the update flag.
        /// </summary>
        private double _minPlotIntensity = 100000;
        private double _minPlotTime = 100000;
        private CursorPick _pick = new();
        private Color _selectedBorderColor = SystemColors.ActiveCaption;
        private Color _unselectedBorderColor = SystemColors.InactiveBorder;
        private double _cursorPanLockValue;
        private Point _cursorPickStartPoint;
        private bool _disposed;
        private bool _enableAutoScrolling;
        private double _maximumFontSize;
        private double _minimumFontSize;
        private bool _updateIntensityScale;
        private bool _updateRangeScale;
        private ContextMenuStrip CalibrationCurveContextMenuStrip;
        private IContainer components;
        private ToolStripMenuItem resetScalingToolStripMenuItem;
        private ToolStripMenuItem copyToClipboardToolStripMenuItem;
        private ToolStripMenuItem undoZoomToolStripMenuItem;
        private ToolStripMenuItem redoZoomToolStripMenuItem;
        private HScrollBar plotScrollBar;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationCurvePlotControl"/> class.
        /// </summary>
        public CalibrationCurvePlotControl()
        {
            // Each font setter passes the current family and both sizes to the plot. The family is
            // still empty during the first two calls and is only filled in by the third.
            MinimumFontSize = 0.13;
            MaximumFontSize = 0.16;
            FontFamilyName = "Arial";
            Id = new ControlIdentification("CalibrationCurvePlotControl", -1, -1);
            InitializeComponent();
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            _calibrationCurve.PercentYScale = false;
            // Drawing and hit testing map pixels to data values through this cursor input. It must
            // be assigned before the first draw or pick.
            _calibrationCurve.AssignCursorInput(_cursorInput);
            CursorTranslator.PermitOverlaps = true;
            // This subscription matches the default true value of
            // EnableAutoRangeSelectionHandling. Its setter only adds or removes the handler when
            // the value changes.
            GraphRegionSelected += RangeSelectionHandler;
            // The undo manager is built around the plot instance that exists at construction.
            _undoManager = new UndoManager<CalibrationCurvePlot>(_calibrationCurve);

            // Initialize the scroll bar
            _plotScrollBarSupport = new PlotScrollBarSupport(plotScrollBar);
            InitializeScrollBar();
        }

        /// <summary>
        /// Control Selection occurred.
        /// </summary>
        /// <remarks>Clients should update their display or refresh their plots when/if the .Selected == true</remarks>
        [Category("Control-Events")]
        public event EventHandler<ControlSelectedEventArgs>? ControlSelected;

        /// <summary>
        /// A Plot Annotation Changed Event.
        /// </summary>
        /// <remarks>Subscribe to this event to receive graph annotation events.</remarks>
        public event EventHandler<GraphAnnotationChangedEventArgs>? GraphAnnotationChanged;

        /// <summary>
        /// A Range Selection occurred.
        /// </summary>
        /// <remarks>Clients subscribe to this event to receive graph notification events.</remarks>
        [Category("Graph-Events")]
        public event EventHandler<GraphRegionSelectedEventArgs>? GraphRegionSelected;

        /// <summary>
        /// A Reset Scaling Event.
        /// </summary>
        public event EventHandler<EventArgs>? GraphResetScaling;

        /// <summary>
        /// A MovedOverGraph Event.
        /// </summary>
        /// <remarks>Clients subscribe to this event to receive graph notification events.</remarks>
        [Category("Graph-Events")]
        public event EventHandler<GraphPointEventArgs>? MovedOverGraph;

        /// <summary>
        /// A Symbol Select Event.
        /// </summary>
        /// <remarks>Clients subscribe to this event to receive graph notification events.</remarks>
        [Category("Graph-Events")]
        public event EventHandler<SymbolSelectEventArgs>? SymbolClick;

        /// <summary>
        /// Gets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool ActiveSelection { get; private set; }

        /// <summary>
        /// Gets or sets the Axis line color.
        /// </summary>
        /// <value>Axis line color.</value>
        [Category("Graph-Properties")]
        [Description("Color of the Axis line")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisLineColor
        {
            get => _calibrationCurve.AxisLineColor;

            set
            {
                _calibrationCurve.AxisLineColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the Axis line thickness.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Thickness of the Axis line")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(0)]
        public int AxisLineThickness
        {
            get => _calibrationCurve.AxisLineThickness;
            set
            {
                _calibrationCurve.AxisLineThickness = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the Axis name color.
        /// </summary>
        /// <value>Axis name color.</value>
        [Category("Graph-Properties")]
        [Description("Color of the Axis name")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisNameColor
        {
            get => _calibrationCurve.AxisNameColor;

            set
            {
                _calibrationCurve.AxisNameColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the color of Axis numeric values or category labels.
        /// </summary>
        /// <value>Axis value color.</value>
        [Category("Graph-Properties")]
        [Description("Color of the Axis numeric values or category labels")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisValueColor
        {
            get => _calibrationCurve.AxisValueColor;

            set
            {
                _calibrationCurve.AxisValueColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the background gradient color.
        /// </summary>
        /// <value>Background gradient color.</value>
        [Category("Graph-Properties")]
        [Description("The color for gradient fill of the background")]
        public Color BackgroundGradientColor
        {
            get => _calibrationCurve.PlotBackgroundGradientColor;

            set
            {
                _calibrationCurve.PlotBackgroundGradientColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether gradient fill the background.
        /// </summary>
        /// <value><c>true</c> if background gradient fill; otherwise, <c>false</c>.</value>
        [Category("Graph-Properties")]
        [Description("If set: gradient fill the background")]
        [DefaultValue(false)]
        public bool BackgroundGradientFill
        {
            get => _calibrationCurve.PlotBackgroundGradientFill;

            set
            {
                _calibrationCurve.PlotBackgroundGradientFill = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the background gradient mode.
        /// </summary>
        /// <value>Background gradient mode.</value>
        [Category("Graph-Properties")]
        [Description("Direction of gradient fill for the background")]
        public LinearGradientMode BackgroundGradientMode
        {
            get => _calibrationCurve.PlotBackgroundGradientMode;

            set
            {
                _calibrationCurve.PlotBackgroundGradientMode = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets the calibration curve.
        /// </summary>
        /// <value>The calibration curve.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CalibrationCurvePlot CalibrationCurve => _calibrationCurve;

        /// <summary>
        /// Gets the cursor input.
        /// </summary>
        /// <value>The cursor input.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CursorInput CursorTranslator => _cursorInput;

        /// <summary>
        /// Gets or sets a value indicating whether [enable auto range selection handling].
        /// </summary>
        /// <value><c>true</c> if [enable auto range selection handling]; otherwise, <c>false</c>.</value>
        [Category("Graph-Properties")]
        [Description("Enable/Disable the Auto Zoom feature")]
        [DefaultValue(true)]
        public bool EnableAutoRangeSelectionHandling
        {
            get => _enableAutoRangeSelectionHandling;

            set
            {
                // The early return keeps the handler from being subscribed twice. A second
                // subscription would run zoom logic twice for each pick.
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
        /// Enable AutoScroll for the panning scroll bar
        /// </summary>
        /// <value>True or False</value>
        [Category("ScrollBar Properties")]
        [Description("Enable Panning Scrollbar")]
        public bool EnableAutoScrolling
        {
            get => _enableAutoScrolling;
            set
            {
                _enableAutoScrolling = value;
                // Eneble/disable the scroll bar
                plotScrollBar.Enabled = value;
                plotScrollBar.Visible = value;
                // Refresh the plot
                UpdatePlotScrollBar(CalibrationCurve.Range);

                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable context menu].
        /// </summary>
        /// <value><c>true</c> if [enable context menu]; otherwise, <c>false</c>.</value>
        [Category("Graph-Properties")]
        [Description("Enable/disable the Controls own Context menu")]
        public bool EnableContextMenu { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enable undo redo].
        /// </summary>
        /// <value><c>true</c> if [enable undo redo]; otherwise, <c>false</c>.</value>
        [Category("Graph-Properties")]
        [Description("Enable/Disable the Undo/Redo feature")]
        [DefaultValue(false)]
        public bool EnableUndoRedo
        {
            get => _undoManager.Enable;

            set => _undoManager.Enable = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [exponential y scale].
        /// </summary>
        /// <value><c>true</c> if [exponential y scale]; otherwise, <c>false</c>.</value>
        [Category("Graph-Properties")]
        [Description("Show values on Y axis in E format, such as 1.0E6")]
        [DefaultValue(false)]
        public bool ExponentialYScale
        {
            get => _calibrationCurve!.ExponentialYScale;

            set
            {
                _calibrationCurve.ExponentialYScale = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the color of fitted curve.
        /// </summary>
        /// <value>The color of fitted curve.</value>
        [Category("Graph-Properties")]
        [Description("Color of fitted curve trace")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color FittedCurveColor
        {
            get => _calibrationCurve.FittedCurveTraceColor;

            set
            {
                _calibrationCurve.FittedCurveTraceColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets fitted curve thickness.
        /// </summary>
        /// <value>The thickness.</value>
        [Category("Graph-Properties")]
        [Description("Thickness of fitted curve trace. The default (0) gives a thin line.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int FittedCurveThickness
        {
            get => _calibrationCurve.FittedCurveTrace.Thickness;

            set
            {
                _calibrationCurve.FittedCurveTrace.Thickness = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the name of the font family.
        /// </summary>
        /// <value>The name of the font family.</value>
        [Category("Graph-Properties")]
        [Description("Font Family Name")]
        [DefaultValue("Arial")]
        public string FontFamilyName
        {
            get => _fontFamilyName;

            set
            {
                _fontFamilyName = value;
                _calibrationCurve.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the id information.
        /// </summary>
        /// <value>The id identification.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ControlIdentification Id { get; set; }

        /// <summary>
        /// Gets or sets the color of marker line.
        /// </summary>
        /// <value>The color of the marker.</value>
        [Category("Graph-Properties")]
        [Description("Color of calcualted amount marker line")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color MarkerColor
        {
            get => _calibrationCurve.MarkerColor;

            set
            {
                _calibrationCurve.MarkerColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets marker line thickness.
        /// </summary>
        /// <value>The thickness.</value>
        [Category("Graph-Properties")]
        [Description("Thickness of calcualted amount marker line. The default (0) gives a thin line.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(0)]
        public int MarkerThickness
        {
            get => _calibrationCurve.MarkerThickness;
            set
            {
                _calibrationCurve.MarkerThickness = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the maximum font size.
        /// </summary>
        /// <value>The maximum size of the font.</value>
        [Category("Graph-Properties")]
        [Description("Maximum font size (inch)")]
        [DefaultValue(0.16)]
        public double MaximumFontSize
        {
            get => _maximumFontSize;
            set
            {
                _maximumFontSize = value;
                _calibrationCurve.SetFontAttributes(FontFamilyName!, MinimumFontSize, MaximumFontSize);
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the minimum font size.
        /// </summary>
        /// <value>The size of the minimum font.</value>
        [Category("Graph-Properties")]
        [Description("Minimum font size (inch)")]
        [DefaultValue(0.13)]
        public double MinimumFontSize
        {
            get => _minimumFontSize;
            set
            {
                _minimumFontSize = value;
                _calibrationCurve.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
                Invalidate();
            }
        }

        /// <summary>
        /// Enable/disable the dragging mode
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool PanEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [pending annotation].
        /// </summary>
        /// <value><c>true</c> if [pending annotation]; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool PendingAnnotation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the color of the selected border.
        /// </summary>
        /// <value>The color of the selected border.</value>
        [Category("Border-Properties")]
        [Description("Color of the Border, when the Plot is selected")]
        public Color SelectedBorderColor
        {
            get => _selectedBorderColor;

            set => _selectedBorderColor = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show border].
        /// </summary>
        /// <value><c>true</c> if [show border]; otherwise, <c>false</c>.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Border-Properties")]
        [Description("Whether or not to draw the Border of the Plot Control")]
        public bool ShowBorder
        {
            get => CalibrationCurve!.PaintBorder;
            set => CalibrationCurve.SetBorderAttributes(value, UnselectedBorderColor, true);
        }

        /// <summary>
        /// Size of data markers.
        /// </summary>
        /// <value>The size of the symbol.</value>
        [Category("Graph-Properties")]
        [Description("Size of symbols. If needed, separate sizes for each symbol type may be customized at run time, for example by IncludedSymbolSize")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double SymbolSize
        {
            get => _calibrationCurve!.SymbolSize;

            set
            {
                _calibrationCurve.SymbolSize = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the color of the unselected border.
        /// </summary>
        /// <value>The color of the unselected border.</value>
        [Category("Border-Properties")]
        [Description("Color of the Border, when the Plot is unselected")]
        public Color UnselectedBorderColor
        {
            get => _unselectedBorderColor;

            set => _unselectedBorderColor = value;
        }

        /// <summary>
        /// Gets or sets the pick.
        /// </summary>
        /// <value>The pick.</value>
        protected CursorPick Pick
        {
            get => _pick;

            set => _pick = value;
        }

        /// <summary>
        /// Gets or sets the plot annotation manager.
        /// </summary>
        /// <value>The plot annotation manager.</value>
        protected AnnotationManager PlotAnnotationManager
        {
            get => _annotationManager;

            set => _annotationManager = value;
        }

        /// <summary>
        /// Gets or sets the plot header manager.
        /// </summary>
        /// <value>The plot header manager.</value>
        protected HeadingManager PlotHeaderManager
        {
            get => _headerManager;

            set => _headerManager = value;
        }

        /// <summary>
        /// Add annotation.
        /// </summary>
        /// <param name="annotationAttribute">The annotation attribute.</param>
        /// <param name="rangeX">The range x.</param>
        /// <param name="rangeY">The range y.</param>
        /// <param name="traceId">The trace id.</param>
        public void AddAnnotation(AnnotationAttribute annotationAttribute, DoubleRange rangeX, DoubleRange rangeY, int traceId)
        {
            PlotAnnotationManager.AnnotationUpdate(annotationAttribute);
            PlotAnnotationManager.AnnotationHandler(rangeX, rangeY, traceId);

            if (_cursorInput is not null)
            {
                // The region is found by the low X value of the range. The annotation event is
                // only raised when such a region exists to convert the data to pixels.
                var cursorRegion = _cursorInput.Find(rangeX.Low, CursorPick.Style.WideHorizontal, CursorRegion.TraceType.DefaultTrace);
                if (cursorRegion is not null)
                {
                    // Pixel end points are derived from the data ranges so that subscribers
                    // receive both forms.
                    var startPoint = new Point(cursorRegion.XCoordinateAtValue(rangeX.Low), cursorRegion.YCoordinateAtValue(rangeY.Low));
                    var endPoint = new Point(cursorRegion.XCoordinateAtValue(rangeX.High), cursorRegion.YCoordinateAtValue(rangeY.High));
                    var args = new GraphAnnotationChangedEventArgs(startPoint, endPoint, rangeX, rangeY, traceId, Id);
                    OnGraphAnnotationChanged(args);
                }
            }
        }

        /// <summary>
        /// Clear Heading.
        /// </summary>
        public void ClearHeaders()
        {
            // The manager is rebuilt on the current plot, which drops all earlier headings.
            if (_headerManager is not null)
            {
                _headerManager = new HeadingManager(CalibrationCurve);
                _headerManager.SetHeader();
                Invalidate(ClientRectangle);
            }
        }

        /// <summary>
        /// Clear the chromatogram Undo/Redo buffers.
        /// </summary>
        public void ClearUnDoRedo()
        {
            _undoManager.ClearUnDoRedo();
        }

        /// <summary>
        /// copy the Plot settings to the clipboard.
        /// </summary>
        /// <param name="width">The width of the image.</param>
        /// <param name="height">The height of the image.</param>
        public void CopyToClipboard(int width, int height)
        {
            _calibrationCurve.CopyToClipboard(width, height);
        }

        /// <summary>
        /// Copies to clipboard.
        /// </summary>
        public void CopyToClipboard()
        {
            var rectangle = _calibrationCurve.RectangleRegion;
            CopyToClipboard(rectangle.Width, rectangle.Height);
        }

        /// <summary>
        /// Assign current chromatogram to Undo buffer and clear ReDo buffer.
        /// </summary>
        public void Do()
        {
            _undoManager.Do();
        }

        /// <summary>
        /// Draws the specified rectangle.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <param name="graphics">The graphics.</param>
        /// <remarks>This is the main drawing method that provides entry to the GUI.</remarks>
        public void Draw(Rectangle rect, Graphics? graphics)
        {
            if (_calibrationCurve is not null)
            {
                // The managers are pointed at the current plot on every draw, because undo and
                // redo can replace the plot instance.
                _headerManager.GraphPlot = _calibrationCurve;
                _headerManager.SetHeader();
                _annotationManager.GraphPlot = _calibrationCurve;
                SetAnnotation();
                // The region is set before drawing, so the plot lays out to this rectangle.
                // Printing passes the page margin bounds here.
                _calibrationCurve.RectangleRegion = rect;
                // Zoom handlers only store the new limits and set a flag, and the range is applied
                // here on the next draw. The flag is cleared after use so that later pans or
                // scrolls are not overwritten on each repaint.
                if (_updateRangeScale)
                {
                    _calibrationCurve.Range = new DoubleRange(_minPlotTime, _maxPlotTime);
                    _updateRangeScale = false;
                }

                // Intensity limits are deferred the same way and applied once.
                if (_updateIntensityScale)
                {
                    _calibrationCurve.SetIntensityRange(_minPlotIntensity, _maxPlotIntensity);
                    _updateIntensityScale = false;
                }

                _calibrationCurve.Draw(graphics);
            }
        }

        /// <summary>
        /// Find hit test.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>The hit test result.</returns>
        public CalibrationCurveHitTestResult HitTest(Point point)
        {
            return _calibrationCurve.HitTest(point);
        }

        /// <summary>
        /// Set pan attributes.
        /// </summary>
        /// <param name="percentage">The percentage.</param>
        /// <param name="forward">The forward.</param>
        public void Pan(double percentage, bool forward)
        {
            // -1 is a sentinel value. It toggles drag-pan mode instead of panning by a percentage.
            // Unlike TogglePan, it leaves the mouse cursor as it is.
            if (percentage == -1)
            {
                PanEnabled = !PanEnabled;
                return;
            }

            if (_calibrationCurve is not null)
            {
                _calibrationCurve.PanXRange(percentage, forward);
            }

            Invalidate();
        }

        /// <summary>
        /// Pans the specified range.
        /// </summary>
        /// <param name="startRange">The start range.</param>
        /// <param name="endRange">The end range.</param>
        public void Pan(double startRange, double endRange)
        {
            if (_calibrationCurve is not null)
            {
                _calibrationCurve.PanXRange(startRange, endRange);
            }

            Invalidate();
        }

        /// <summary>
        /// Prints the page.
        /// </summary>
        /// <param name="marginBounds">The margin bounds.</param>
        /// <param name="graphics">The graphics.</param>
        public void PrintPage(Rectangle marginBounds, Graphics? graphics)
        {
            Draw(marginBounds, graphics);
        }

        /// <summary>
        /// Prints the page handler.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <param name="graphics">The graphics.</param>
        public virtual void PrintPageHandler(Rectangle rect, Graphics? graphics)
        {
            // The print draw is bracketed by Lock and Unlock on the cursor input. Keep the two
            // calls paired around PrintPage.
            _cursorInput.Lock();
            PrintPage(rect, graphics);
            _cursorInput.Unlock();
        }

        /// <summary>
        /// assign current chromatogram to ReDo buffer.
        /// </summary>
        public void ReDo()
        {
            ApplyUndoRedo(_undoManager.ReDo());
        }

        /// <summary>
        /// Removes the marker for cacluated amount.
        /// </summary>
        public void RemoveCalculatedAmountMarker()
        {
            // Calling AddCalculatedAmountMarker with false and zero coordinates takes the marker
            // off the plot.
            _calibrationCurve.AddCalculatedAmountMarker(false, 0, 0);
            Invalidate();
        }

        /// <summary>
        /// Reset Scaling.
        /// </summary>
        public void ResetScaling()
        {
            // Resetting clears the undo history, since earlier zoom states no longer lead back
            // from the full view.
            _calibrationCurve.ResetScaling();

            // Update the plot scroll bar
            plotScrollBar.LargeChange = plotScrollBar.Maximum - plotScrollBar.Minimum;
            plotScrollBar.Visible = false;

            ClearUnDoRedo();
            Invalidate();
            OnResetScaling(EventArgs.Empty);
        }

        /// <summary>
        /// Sets the marker for calculated amount.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public void SetCalculatedAmountMarker(double x, double y)
        {
            // The existing marker is cleared first, so that setting a new marker replaces the old
            // one and never adds a second.
            _calibrationCurve.AddCalculatedAmountMarker(false, 0, 0);
            _calibrationCurve.AddCalculatedAmountMarker(true, x, y);
            Invalidate();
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
            if (_headerManager is not null)
            {
                _headerManager.SetHeader(headerPosition, textBlock, toTop, toBottom);
                Invalidate(ClientRectangle);
            }
        }

        /// <summary>
        /// Toggles the control selection.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ControlSelectedEventArgs"/> instance containing the event data.</param>
        public void ToggleControlSelection(object? sender, ControlSelectedEventArgs e)
        {
            if (e is null)
            {
                return;
            }

            // Every control sharing this handler receives the event. Only the sender takes the
            // selection state from the event arguments, and all other controls are deselected.
            if (sender == this)
            {
                ActiveSelection = e.Selected;
                Select();
            }
            else
            {
                ActiveSelection = false;
            }

            // The border colour follows the selection state on every call, including deselection.
            _calibrationCurve.BorderColor = ActiveSelection ? _selectedBorderColor : _unselectedBorderColor;
        }

        /// <summary>
        /// Toggle the pan enable.
        /// This also changes the cursor type.
        /// </summary>
        public void TogglePan()
        {
            PanEnabled = !PanEnabled;
            Cursor = (PanEnabled ? Cursors.Hand : Cursors.Arrow);
        }

        /// <summary>
        /// UndO the last zoom operation.
        /// </summary>
        public void UnDo()
        {
            ApplyUndoRedo(_undoManager.UnDo());
        }

        /// <summary>
        /// UPdate the annotation.
        /// </summary>
        /// <param name="attribute">Attribute to update with.</param>
        public void UpdateAnnotation(AnnotationAttribute attribute)
        {
            if (attribute is not null)
            {
                // An attribute that clears all annotations does not arm annotation mode. Any other
                // attribute makes the next pick place an annotation.
                PendingAnnotation = !attribute.ClearAllAnnotations;
                _annotationManager.AnnotationUpdate(attribute);
                Invalidate();
            }
        }

        /// <summary>
        /// Expand X axis.
        /// </summary>
        /// <returns>Returns true if zoomed.</returns>
        public bool ZoomInX()
        {
            var zoomed = _calibrationCurve.ExpandHorizontal();
            if (zoomed)
            {
                Invalidate();
            }

            return zoomed;
        }

        /// <summary>
        /// Expand Y axis.
        /// </summary>
        /// <returns>True if Y zoomed.</returns>
        public bool ZoomInY()
        {
            var zoomed = _calibrationCurve.ExpandVertical();
            if (zoomed)
            {
                Invalidate();
            }

            return zoomed;
        }

        /// <summary>
        /// Zoom out X axis.
        /// </summary>
        /// <returns>True if X zoomed.</returns>
        public bool ZoomOutX()
        {
            var zoomed = _calibrationCurve.ContractHorizontal();
            if (zoomed)
            {
                Invalidate();
            }

            return zoomed;
        }

        /// <summary>
        /// Zoom out Y axis.
        /// </summary>
        /// <returns>True if Y zoomed.</returns>
        public bool ZoomOutY()
        {
            var zoomed = _calibrationCurve.ContractVertical();
            if (zoomed)
            {
                Invalidate();
            }

            return zoomed;
        }

        /// <summary>
        /// Create designer data.
        /// </summary>
        protected virtual void CreateDesignerData()
        {
            _cursorInput.Clear();

            if (_headerManager is not null)
            {
                _headerManager.GraphPlot = _calibrationCurve;
            }

            if (_annotationManager is not null)
            {
                _annotationManager.GraphPlot = _calibrationCurve;
            }

            // i is declared outside the loop, so after the loop it is 100. That gives a maximum
            // intensity of 100 and a maximum time of 110.
            var i = 0;
            var testPoints0 = new XYPoint[100];
            for (i = 0; i < 100; i++)
            {
                testPoints0[i].X = i;
                testPoints0[i].Y = i;
            }

            _minPlotIntensity = 0;
            _minPlotTime = 0;
            _maxPlotIntensity = i;
            _maxPlotTime = i + 10;

            var testPoints1 = new NamedPoint[15];
            for (i = 0; i < 15; ++i)
            {
                testPoints1[i].X = (double)i * 3;
                testPoints1[i].Y = (double)i * 2;
            }

            var testPoints2 = new NamedPoint[5];
            for (i = 0; i < 5; ++i)
            {
                testPoints2[i].X = (double)i + 10;
                testPoints2[i].Y = (double)i + 10;
            }

            _calibrationCurve.SetAxesLabels("ng", "Area Ratio", "Area Ratio", "Area Ratio", "Area Ratio");
            _calibrationCurve.AssignCursorInput(_cursorInput);
            CursorTranslator.PermitOverlaps = true;
            _calibrationCurve.AddData(testPoints0, testPoints1, testPoints2);
            _calibrationCurve.SetBorderAttributes(true, UnselectedBorderColor, true);
            _calibrationCurve.AddCalculatedAmountMarker(true, 50, 50);
            _calibrationCurve.AddTextLabel("Test PeakLabel ", 50, 50);
            _calibrationCurve.InitializeDataRange();

            _calibrationCurve.SetOrnamentation(string.Empty, string.Empty, "XLabel", "YLabel");
            _calibrationCurve.SetSymbolType(Symbol.SymbolType.Box);
            // Both flags make the next Draw apply the sample limits.
            _updateIntensityScale = true;
            _updateRangeScale = true;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control"></see> and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Managed resources are released only on the first call with disposing set to
                // true. Later calls only set the flag.
                if (disposing && _calibrationCurve is not null)
                {
                    _calibrationCurve.Dispose();
                    components.Dispose();
                }

                base.Dispose(disposing);
            }

            _disposed = true;
        }

        /// <summary>
        /// Handles the <see cref="E:System.Windows.Forms.Control.KeyUp"></see> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.KeyEventArgs"></see> that contains the event data.</param>
        /// <remarks>We trap key ups rather than key downs because we want the results
        /// to be activated after a keystroke is released.
        /// </remarks>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // Keys are handled on release, so an action fires once per keystroke even while the
            // key auto-repeats.
            KeyUpHandler.HandleKeyUp(this, e.KeyData, _calibrationCurve);
        }

        /// <summary>
        /// Handles the <see cref="E:System.Windows.Forms.Control.MouseDown"></see> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"></see> that contains the event data.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Every mouse down selects this control by raising ControlSelected before any pick
            // logic runs.
            OnControlSelected(new ControlSelectedEventArgs(true, Id));

            // Clear cross hair before picking starts. Since the pick is starting already.
            _cursorCrossHair.Clear(this);
            // The crosshair is turned off while a pick is in progress. The hover path in
            // OnMouseMove turns it on again.
            _cursorCrossHair.Enabled = false;

            // A pick only starts when the press lands inside a cursor region. Otherwise EndPick on
            // mouse up returns null and the release is ignored.
            var cursorRegion = _cursorInput.Find(e.X, e.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            if (cursorRegion is not null)
            {
                // In annotation mode the pick is diagonal with no symbol. Otherwise the pick style
                // is automatic with a cross marker.
                if (PendingAnnotation)
                {
                    _pick.Start(cursorRegion, this, new Point(e.X, e.Y), CursorPick.Style.Diagonal, Symbol.SymbolType.None);
                }
                else
                {
                    _pick.Start(cursorRegion, this, new Point(e.X, e.Y), CursorPick.Style.Automatic, Symbol.SymbolType.Cross);
                }

                _cursorPickStartPoint = new Point(e.X, e.Y);
                var cursorRegionStart = _cursorInput.Find(_cursorPickStartPoint.X, _cursorPickStartPoint.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                if (cursorRegionStart is not null)
                {
                    // Records the X data value under the mouse down point. Panning in OnMouseMove
                    // measures every movement against this value.
                    _cursorPanLockValue = cursorRegionStart.XdataValue(_cursorPickStartPoint.X, _cursorPickStartPoint.Y);
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="E:System.Windows.Forms.Control.MouseMove"></see> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"></see> that contains the event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var movedOverGraph = false;
            if (_pick.PickStarted)
            {
                // Are we in Panning mode?
                if (PanEnabled)
                {
                    // Only pan when the plot is not at full range
                    if (!_calibrationCurve.PlotIsFullRange)
                    {
                        // The region is looked up at the drag start point, not the current point,
                        // so every move converts pixels with the same transform.
                        var cursorRegionStart = _cursorInput.Find(_cursorPickStartPoint.X, _cursorPickStartPoint.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                        if (cursorRegionStart is not null)
                        {
                            var currentMoveValue = cursorRegionStart.XdataValue(e.X, e.Y);
                            // The value under the pointer at mouse down is held fixed, and the
                            // range shifts so it stays under the pointer. For example, with a lock
                            // value of 20, the pointer now at 25 and a range of 10..50, delta is
                            // -5 and the range becomes 5..45.
                            var delta = _cursorPanLockValue - currentMoveValue;

                            // Apply the delta to the left and right values
                            var left = _calibrationCurve.Range.Low + delta;
                            var right = _calibrationCurve.Range.High + delta;

                            // Update the plot scroll bar
                            Pan(left, right);
                            UpdatePlotScrollBar(new DoubleRange(left, right));
                            Invalidate();
                        }
                    }
                }
                else
                {
                    _pick.Move(this, e);
                }

                movedOverGraph = true;
            }

            // This is the hover path, used only when no pick is being dragged. It reports data
            // coordinates and draws the crosshair.
            if (!movedOverGraph)
            {
                var point = new Point(e.X, e.Y);
                var cursorRegion = _cursorInput.Find(point.X, point.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                if (cursorRegion is not null)
                {
                    // cursorRegion can be null in the case of printing.
                    var yValue = cursorRegion.YdataValue(point.Y);
                    var xValue = cursorRegion.XdataValue(point.X, point.Y);
                    OnMovedOverGraph(new GraphPointEventArgs(yValue, xValue));
                }

                // The crosshair is updated even when no region was found, and the region passed is
                // then null.
                _cursorCrossHair.Enabled = true;
                _cursorCrossHair.UpdateMarkerStyle(this, CursorCrosshair.CrosshairStyle.Crosshair);
                _cursorCrossHair.Update(this, cursorRegion, point);
            }
        }

        /// <summary>
        /// Handles the <see cref="E:System.Windows.Forms.Control.MouseUp"></see> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"></see> that contains the event data.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // EndPick returns null when no pick was started. For example, the press was outside
            // every region.
            var generic = _pick.EndPick(this);
            if (generic is null)
            {
                // PickStart was not been called on any region.
                return;
            }

            var start = generic.Low;
            var end = generic.High;
            // A right button release raises no region event, because the right button opens the
            // context menu. The control is still repainted.
            if (e.Button != MouseButtons.Right)
            {
                if (!PendingAnnotation)
                {
                    // Do a rubber band range pick.
                    if (end.X < start.X)
                    {
                        (end, start) = (start, end);
                    }

                    // For some reason Y is inverted in the pixel to value transform
                    // giving us by default End less than Start.
                    if (end.Y > start.Y)
                    {
                        (end, start) = (start, end);
                    }

                    // A diagonal pick is restricted to a vertical range
                    if (_pick.StyleUsed == CursorPick.Style.Diagonal)
                    {
                        // A diagonal pick is collapsed to a vertical line. RangeSelectionHandler
                        // then treats it as a Y-only range.
                        end.X = start.X;
                    }
                }

                // Reset cross hair
                _cursorCrossHair.Reset();
                _cursorCrossHair.Enabled = false;

                // Let the client know a pick has completed.
                RaiseGraphRegionSelectedEvent(start, end);
            }

            Invalidate(ClientRectangle);
        }

        /// <summary>
        /// The paint event.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // A repaint erases the crosshair drawn on screen. Its state is reset so it is not
            // erased again later over new content.
            _cursorCrossHair.Reset();
            _cursorCrossHair.Enabled = false;

            Rectangle rect = ClientRectangle;
            if (plotScrollBar.Visible)
            {
                // The scroll bar height plus 2 pixels is taken from the bottom of the plot area
                // while the bar is visible, so the plot is not drawn under it.
                rect.Height = ClientRectangle.Height - plotScrollBar.Height - 2;
            }

            Draw(rect, e.Graphics);
        }

        protected override void OnResize(EventArgs e)
        {
            plotScrollBar.Width = Size.Width;
            // The bar is placed 15 pixels above the bottom edge of the control.
            var location = new Point(0, Size.Height - 15);
            plotScrollBar.Location = location;

            Invalidate();
        }

        /// <summary>
        /// Applies the undo redo.
        /// </summary>
        /// <param name="plot">The plot.</param>
        private void ApplyUndoRedo(CalibrationCurvePlot? plot)
        {
            if (plot is not null)
            {
                // Undo and redo swap in a different plot instance. The properties that forward to
                // _calibrationCurve then act on the restored plot.
                _calibrationCurve = plot;

                ReadaptControlSettings();
                Invalidate();
            }
        }

        /// <summary>
        ///  Context menu opening event.
        /// </summary>
        private void CalibrationCurveContextMenuStrip_Opening(object? sender, CancelEventArgs e)
        {
            // Items are looked up by name. These names must match the Name values set in
            // InitializeComponent.
            if (CalibrationCurveContextMenuStrip.Items["resetScalingToolStripMenuItem"] is not null)
            {
                // Reset Scaling is only offered while the automatic zoom handler is active.
                CalibrationCurveContextMenuStrip.Items["resetScalingToolStripMenuItem"]!.Visible = EnableAutoRangeSelectionHandling;
            }

            if (CalibrationCurveContextMenuStrip.Items["undoZoomToolStripMenuItem"] is not null)
            {
                CalibrationCurveContextMenuStrip.Items["undoZoomToolStripMenuItem"]!.Visible = EnableUndoRedo;
                if (EnableUndoRedo)
                {
                    // Undo and redo items stay visible but greyed out while their stack is empty.
                    CalibrationCurveContextMenuStrip.Items["undoZoomToolStripMenuItem"]!.Enabled = _undoManager.UndoCount > 0;
                }
            }

            if (CalibrationCurveContextMenuStrip.Items["redoZoomToolStripMenuItem"] is not null)
            {
                CalibrationCurveContextMenuStrip.Items["redoZoomToolStripMenuItem"]!.Visible = EnableUndoRedo;
                if (EnableUndoRedo)
                {
                    CalibrationCurveContextMenuStrip.Items["redoZoomToolStripMenuItem"]!.Enabled = _undoManager.RedoCount > 0;
                }
            }
        }

        /// <summary>
        /// Affect additional loading onto form.
        /// </summary>
        private void CalibrationCurvePlotControl_Load(object? sender, EventArgs e)
        {
            // Fake out the data for design view.
            if (DesignMode)
            {
                // Sample data is created only in design mode, so the designer has something to
                // draw.
                CreateDesignerData();
            }
        }

        private void copyToClipboardToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            CopyToClipboard();
        }

        /// <summary>
        /// Handles the annotation.
        /// </summary>
        /// <param name="start">
        /// The start point.
        /// </param>
        /// <param name="end">
        /// The end point.
        /// </param>
        private void HandleAnnotation(Point start, Point end)
        {
            // Unordered ranges keep the direction of the drag, from start to end, for the
            // annotation.
            var xRange = _cursorInput.UnorderedXdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            var yRange = _cursorInput.UnorderedYdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            _annotationManager.AnnotationHandler(xRange, yRange, 0);

            GraphAnnotationChangedEventArgs args = new GraphAnnotationChangedEventArgs(
                start, end, xRange, yRange, 0, new ControlIdentification());

            OnGraphAnnotationChanged(args);
            // Annotation mode is one-shot and ends once one annotation has been placed.
            PendingAnnotation = false;
        }

        /// <summary>
        /// Xaxes zoom.
        /// </summary>
        /// <param name="range">The range.</param>
        private bool HandleXaxisZoom(DoubleRange range)
        {
            // && binds tighter than ||. The range is rejected when it is not significant, or when
            // it equals the range already stored. Returning false keeps an unchanged zoom out of
            // the undo stack.
            if (!range.IsSignificant || _minPlotTime == range.Low && _maxPlotTime == range.High)
            {
                return false;
            }

            _minPlotTime = range.Low;
            _maxPlotTime = range.High;
            _updateRangeScale = true;
            return true;
        }

        /// <summary>
        /// Yaxes zoom.
        /// </summary>
        /// <param name="range">The range.</param>
        private bool HandleYaxisZoom(DoubleRange range)
        {
            // Same rule as the X axis. A tiny or repeated intensity range is ignored and sets no
            // pending scale update.
            if (!range.IsSignificant || _minPlotIntensity == range.Low && _maxPlotIntensity == range.High)
            {
                return false;
            }

            _minPlotIntensity = range.Low;
            _maxPlotIntensity = range.High;
            _updateIntensityScale = true;
            return true;
        }

        /// <summary>
        /// Initialize the horizontal scroll bar
        /// </summary>
        private void InitializeScrollBar()
        {
            _plotScrollBarSupport.InitializeScrollBar(EnableAutoScrolling, _calibrationCurve);
        }

        /// <summary>
        /// Call controls own.
        /// </summary>
        private void OnControlSelected(ControlSelectedEventArgs e)
        {
            ControlSelected?.Invoke(this, e);
        }

        /// <summary>
        /// Called when graph annotation.
        /// </summary>
        private void OnGraphAnnotationChanged(GraphAnnotationChangedEventArgs e)
        {
            GraphAnnotationChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Called when graph range selected.
        /// </summary>
        private void OnGraphRegionSelected(GraphRegionSelectedEventArgs e)
        {
            GraphRegionSelected?.Invoke(this, e);
        }

        private void OnMovedOverGraph(GraphPointEventArgs e)
        {
            MovedOverGraph?.Invoke(this, e);
        }

        private void OnResetScaling(EventArgs e)
        {
            GraphResetScaling?.Invoke(this, e);
        }

        private void OnSymbolClick(SymbolSelectEventArgs e)
        {
            SymbolClick?.Invoke(this, e);
        }

        private void plotScrollBar_Scroll(object? sender, ScrollEventArgs e)
        {
            _plotScrollBarSupport.Scroll(this, _calibrationCurve, e);
            Invalidate();
        }

        private void RaiseGraphRegionSelectedEvent(Point start, Point end)
        {
            if (_cursorInput is null)
            {
                return;
            }

            // Point.IsEmpty is true for (0,0), so a pick that ends exactly at the top-left pixel
            // raises no event.
            if (!start.IsEmpty && !end.IsEmpty)
            {
                // Don't require plot trace type because one point to point line has no region, thus it might not be found.
                DoubleRange xRange = _cursorInput.OrderedXdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                DoubleRange yRange = _cursorInput.OrderedYdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                // The original pixel end points travel with the event. RangeSelectionHandler uses
                // them to tell clicks and lines from boxes.
                GraphRegionSelectedEventArgs args = new GraphRegionSelectedEventArgs(new GenericRange<Point>(start, end), xRange, yRange, Id);
                OnGraphRegionSelected(args);
            }
        }

        /// <summary>
        /// Auto range selection handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="GraphRegionSelectedEventArgs"/> instance containing the event data.</param>
        private void RangeSelectionHandler(object? sender, GraphRegionSelectedEventArgs e)
        {
            if (_cursorInput is null)
            {
                return;
            }

            Point start = e.PixelRange.Low;
            Point end = e.PixelRange.High;
            // A pick with no pixel extent is a plain click. It either drops a pending annotation
            // at that point or tests for a hit on a data symbol. It never zooms.
            if (start.X == end.X && start.Y == end.Y)
            {
                if (PendingAnnotation)
                {
                    HandleAnnotation(start, end);
                }
                else
                {
                    // A click that misses every symbol raises no event.
                    TestForSymbolHit(start);
                }
            }
            else if (start.X == end.X)
            {
                // A vertical line (same X at both ends) zooms the Y axis only.
                if (PendingAnnotation)
                {
                    HandleAnnotation(start, end);
                }
                else if (HandleYaxisZoom(e.DataRangeY))
                {
                    Do();
                }
            }
            else if (start.Y == end.Y)
            {
                if (PendingAnnotation)
                {
                    HandleAnnotation(start, end);
                }
                else if (HandleXaxisZoom(e.DataRangeX))
                {
                    // The scroll bar only follows an X zoom that actually changed the range.
                    UpdatePlotScrollBar(e.DataRangeX);
                    Do();
                }
            }
            else
            {
                if (PendingAnnotation)
                {
                    HandleAnnotation(start, end);
                }
                else
                {
                    // Both calls run before the result is tested, so neither is skipped by
                    // short-circuiting. Y is applied first, and X also updates the scroll bar.
                    var changedY = HandleYaxisZoom(e.DataRangeY);
                    var changedX = HandleXaxisZoom(e.DataRangeX);

                    // If x zoom changed, update the plot scroll bar
                    if (changedX)
                    {
                        UpdatePlotScrollBar(e.DataRangeX);
                    }

                    // Only one undo entry is pushed per pick, even when both axes changed. A pick
                    // that changes nothing adds no undo entry.
                    if (changedX || changedY)
                    {
                        Do();
                    }
                }
            }

            // Any pick ends annotation mode, whichever branch handled it, so the next drag is a
            // normal zoom again.
            PendingAnnotation = false;
            Invalidate();
        }

        /// <summary>
        /// Restores the displayed range when the plot was zoomed to a subset of the data,
        /// then updates the plot scroll bar.
        /// </summary>
        private void ReadaptControlSettings()
        {
            // When the restored plot was zoomed to a subset of its data, its stored start and end
            // are applied back as the visible range.
            if (_calibrationCurve.XAxisDataStart != _calibrationCurve.XAxisDataMin || _calibrationCurve.XAxisDataEnd != _calibrationCurve.XAxisDataMax)
            {
                _calibrationCurve.Range = new DoubleRange(_calibrationCurve.XAxisDataStart, _calibrationCurve.XAxisDataEnd);
            }

            // Update plot scroll bar
            UpdatePlotScrollBar(_calibrationCurve.Range);
        }

        private void redoZoomToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            ReDo();
            Invalidate();
        }

        private void resetScalingToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            ResetScaling();
        }

        private void SetAnnotation()
        {
            _annotationManager.GraphPlot = CalibrationCurve;
            _annotationManager.AnnotationSet();
        }

        private void TestForSymbolHit(Point start)
        {
            var hitTestResult = _calibrationCurve.HitTest(start);
            if (hitTestResult.Hit)
            {
                // The event carries the amount, response and keys of the symbol that was hit.
                OnSymbolClick(new SymbolSelectEventArgs(hitTestResult.Amount, hitTestResult.Response, hitTestResult.Key, hitTestResult.PeakKey));
            }
        }

        private void undoZoomToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            UnDo();
            Invalidate();
        }

        /// <summary>
        /// Update the horizontal scroll bar
        /// </summary>
        private void UpdatePlotScrollBar(DoubleRange range)
        {
            _plotScrollBarSupport.UpdatePlotScrollBar(range, EnableAutoScrolling, _calibrationCurve);
        }

        private void InitializeComponent()
        {
            components = new Container();
            CalibrationCurveContextMenuStrip = new ContextMenuStrip(components);
            resetScalingToolStripMenuItem = new ToolStripMenuItem();
            copyToClipboardToolStripMenuItem = new ToolStripMenuItem();
            undoZoomToolStripMenuItem = new ToolStripMenuItem();
            redoZoomToolStripMenuItem = new ToolStripMenuItem();
            plotScrollBar = new HScrollBar();
            CalibrationCurveContextMenuStrip.SuspendLayout();
            SuspendLayout();

            // CalibrationCurveContextMenuStrip
            CalibrationCurveContextMenuStrip.Items.AddRange(new ToolStripItem[]
            {
                resetScalingToolStripMenuItem,
                copyToClipboardToolStripMenuItem,
                undoZoomToolStripMenuItem,
                redoZoomToolStripMenuItem
            });
            CalibrationCurveContextMenuStrip.Name = "CalibrationCurveContextMenuStrip";
            CalibrationCurveContextMenuStrip.Size = new Size(175, 92);
            CalibrationCurveContextMenuStrip.Opening += CalibrationCurveContextMenuStrip_Opening;

            // resetScalingToolStripMenuItem
            resetScalingToolStripMenuItem.Image = Resource1.resetScale16;
            resetScalingToolStripMenuItem.Name = "resetScalingToolStripMenuItem";
            resetScalingToolStripMenuItem.Size = new Size(174, 22);
            resetScalingToolStripMenuItem.Text = "Reset Scaling";
            resetScalingToolStripMenuItem.Click += resetScalingToolStripMenuItem_Click;

            // copyToClipboardToolStripMenuItem
            copyToClipboardToolStripMenuItem.Image = Resource1.clipboardAdd16;
            copyToClipboardToolStripMenuItem.Name = "copyToClipboardToolStripMenuItem";
            copyToClipboardToolStripMenuItem.Size = new Size(174, 22);
            copyToClipboardToolStripMenuItem.Text = "Copy To Clipboard";
            copyToClipboardToolStripMenuItem.Click += copyToClipboardToolStripMenuItem_Click;

            // undoZoomToolStripMenuItem
            undoZoomToolStripMenuItem.Image = Resource1.undo16;
            undoZoomToolStripMenuItem.Name = "undoZoomToolStripMenuItem";
            undoZoomToolStripMenuItem.Size = new Size(174, 22);
            undoZoomToolStripMenuItem.Text = "Undo Zoom";
            undoZoomToolStripMenuItem.Click += undoZoomToolStripMenuItem_Click;

            // redoZoomToolStripMenuItem
            redoZoomToolStripMenuItem.Image = Resource1.redo16;
            redoZoomToolStripMenuItem.Name = "redoZoomToolStripMenuItem";
            redoZoomToolStripMenuItem.Size = new Size(174, 22);
            redoZoomToolStripMenuItem.Text = "Redo Zoom";
            redoZoomToolStripMenuItem.Click += redoZoomToolStripMenuItem_Click;

            // plotScrollBar
            plotScrollBar.Dock = DockStyle.Bottom;
            plotScrollBar.Enabled = false;
            plotScrollBar.Location = new Point(0, 139);
            plotScrollBar.Name = "plotScrollBar";
            plotScrollBar.Size = new Size(150, 11);
            plotScrollBar.TabIndex = 1;
            plotScrollBar.Visible = false;
            plotScrollBar.Scroll += plotScrollBar_Scroll;

            // CalibrationCurvePlotControl
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ContextMenuStrip = CalibrationCurveContextMenuStrip;
            Controls.Add(plotScrollBar);
            Name = "CalibrationCurvePlotControl";
            Load += CalibrationCurvePlotControl_Load;
            CalibrationCurveContextMenuStrip.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
