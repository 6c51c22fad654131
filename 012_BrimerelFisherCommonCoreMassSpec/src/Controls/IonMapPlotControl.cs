using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// The main control for viewing an ion map (precursor mass versus product mass).
    /// </summary>
    public class IonMapPlotControl : UserControl, IZoomable, ISelectable
    {
        #region fields
        private double _maxX = 1;
        private double _minX;
        private bool _disposed;
        private CursorCrosshair _interactiveCrossHair = new CursorCrosshair();
        private CursorCrosshair _cursorCrossHair = new CursorCrosshair();
        private bool _plotIsSelected;
        private IonMapAttribute _attributes = new IonMapAttribute();
        private readonly IonMapPlot _ionMapPlot = new IonMapPlot();
        private Color _unselectedBorderColor = SystemColors.InactiveBorder;
        private Color _selectedBorderColor = SystemColors.ActiveCaption;
        private CursorInput _cursorInput = new CursorInput();
        private CursorPick _pick = new CursorPick();
        private Point _cursorPickStartPoint;
        private ControlIdentification _id;
        private bool _panEnabled;
        private bool _pendingAnnotation;
        private HeadingManager _headerManager = new HeadingManager();
        private double _xdataDPI;
        private double _ydataDPI;
        #endregion

        #region constructors
        /// <summary>
        /// Constructor for the Ion Map Plot control
        ///</summary>
        public IonMapPlotControl()
        {
            _id = new ControlIdentification("IonMapControl", -1, -1);
            CommonConstructor(_id);
        }
        private void CommonConstructor(ControlIdentification id)
        {
            _id = id;
            InitializeComponent();
            AutoScroll = true;
            Dock = DockStyle.Fill;
            Location = new Point(0, 24);

            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);

            Name = id.Name;
            TabIndex = 0;
        }
        private void InitializeComponent()
        {
            AutoScaleMode = AutoScaleMode.Font;
        }
        /// <summary>
        /// Releases the resources held by the control and its ion map plot.
        /// </summary>
        /// <param name="disposing">True when called from Dispose.</param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing && _ionMapPlot != null)
                {
                    _ionMapPlot.Dispose();
                }
                base.Dispose(disposing);
            }
            _disposed = true;
        }
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets the control identification which may be useful if multiple IonMapPlotControls are on a display.
        /// </summary>
        [Browsable(false)]
        public ControlIdentification Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        /// <summary>
        /// Gets the IonMapPlot object to call its interface membership.
        /// </summary>
        [Browsable(false)]
        public IonMapPlot Map
        {
            get
            {
                return _ionMapPlot;
            }
        }
        /// <summary>
        /// Gets or sets whether the border is visible around the plot in the control.
        /// </summary>
        [Category("Border")]
        [Description("Whether to display the Border around the Control")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ShowBorder
        {
            get
            {
                return Map.PaintBorder;
            }
            set
            {
                Map.SetBorderAttributes(value, UnselectedBorderColor,true);
            }
        }
        /// <summary>
        /// Gets or sets whether points are drawn as larger ellipses for higher scale graphs, otherwise rounded squares.
        /// </summary>
        [Category("Graph")]
        [Description("If set, larger points are drawn (eliptical) for higher intensities")]
        public bool EnhancePointSize
        {
            get
            {
                return _ionMapPlot.EnhanceSize;
            }
            set
            {
                _ionMapPlot.EnhanceSize = value;
            }
        }
        /// <summary>
        /// Gets or sets whether panning is enabled in the user interface.
        /// </summary>
        public bool PanEnabled
        {
            get
            {
                return _panEnabled;
            }
            set
            {
                _panEnabled = value;
            }
        }
        /// <summary>
        /// Gets or sets whether pan annotations are in progress with the user interface.
        /// </summary>
        public bool PendingAnnotation
        {
            get
            {
                return _pendingAnnotation;
            }
            set
            {
                _pendingAnnotation = value;
            }
        }
        /// <summary>
        /// Gets or sets the color of the border border when this control is deselected within the parent control.
        /// </summary>
        public Color UnselectedBorderColor
        {
            get
            {
                return _unselectedBorderColor;
            }
            set
            {
                _unselectedBorderColor = value;
            }
        }
        /// <summary>
        /// Gets or sets the color of the border border when this control is selected within the parent control.
        /// </summary>
        public Color SelectedBorderColor
        {
            get
            {
                return _selectedBorderColor;
            }
            set
            {
                _selectedBorderColor = value;
            }
        }
        /// <summary>
        /// Gets the CursorInput object to query and attach prevsious plots to an ion map.
        /// </summary>
        [Browsable(false)]
        public CursorInput CursorTranslator
        {
            get
            {
                return _cursorInput;
            }
        }
        /// <summary>
        /// Gets the object that provides cursor annotation to the control.
        /// </summary>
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
        /// Gets the HeaderManager object contains the user set header strings to draw.
        /// </summary>
        protected HeadingManager HeaderManager
        {
            get
            {
                return _headerManager;
            }
            set
            {
                _headerManager = value;
            }
        }
        /// <summary>
        /// Gets or sets the dots per inch needed to sense the precision of the x-axis by its current data values.
        /// </summary>
        protected double XDataDpi
        {
            get
            {
                return _xdataDPI;
            }
            set
            {
                _xdataDPI = value;
            }
        }
        /// <summary>
        /// Gets or sets the dots per inch needed to sense the precision of the y-axis by its current data values.
        /// </summary>
        protected double YDataDpi
        {
            get
            {
                return _ydataDPI;
            }
            set
            {
                _ydataDPI = value;
            }
        }
        #endregion
        #region methods
        /// <summary>
        /// Panning moves the view of the x-axis using arrow keys.
        /// </summary>
        /// <param name="percentage">The percentage of the x-axis to move the view for the pan operation.</param>
        /// <param name="forward">Direction to pan where forward is to the right.</param>
        public void Pan(double percentage, bool forward)
        {
            if (percentage == -1)
            {
                _panEnabled = !_panEnabled;
            }
            else
            {
                if (_ionMapPlot != null)
                {
                    _ionMapPlot.PanXRange(percentage, forward, new DoubleRange(_minX, _maxX));
                }
            }
        }
        /// <summary>
        /// Pan the view of the x-axis using recorded pixels.
        /// </summary>
        /// <param name="start">The starting recorded pixel.</param>
        /// <param name="end">The ending recorded pixel.</param>
        public void Pan(double start, double end)
        {
            if (_ionMapPlot != null)
            {
                _ionMapPlot.PanXRange(start, end);
            }
        }
        /// <summary>
        /// Handle a click release to decide what that action means for the IonMapPlot.
        /// </summary>
        /// <param name="start">The Start of the range.</param>
        /// <param name="end">The End of the range.</param>
        public void RangeSelectionHandler(Point start, Point end)
        {
            if (CursorTranslator == null)
            {
                return;
            }

            bool invalidate = true; // most cases only require invalidation

            CursorRegion startregion = _cursorInput.Find(start.X, start.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            CursorRegion endregion = _cursorInput.Find(end.X, end.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);

            // Putting the endpoints in order by X first and then by Y can swap them back, so after
            // both checks only start.Y <= end.Y is guaranteed, and start.X may still be greater
            // than end.X.
            if (end.X < start.X)
            {
                Point temp = start;
                start = end;
                end = temp;
            }
            if (end.Y < start.Y)
            {
                Point temp = start;
                start = end;
                end = temp;
            }

            // Nothing is selected when the drag begins or ends outside every cursor region, or
            // crosses from one region into another; in that case only the redraw below runs.
            if (startregion != null && startregion == endregion)
            {
                // A span of under 3 pixels counts as no movement on that axis. So 0 to 2 pixels is
                // a click and 3 or more is a drag; for example start (10,40) and end (12,90) is a
                // drag along Y only.
                bool widePick = Math.Abs(start.X - end.X) < 3;
                bool highPick = Math.Abs(start.Y - end.Y) < 3;

                // A click that lands in a region whose X data is not precursor mass does nothing,
                // and it still invalidates.
                if (widePick && highPick)
                {
                    if(startregion.XdataType == CursorRegion.CursorInputType.CursorPrecursorMass)
                    {
                        PrecursorMassRangeSelected(start, startregion);
                        // The click only raises events and draws the interactive crosshair, so the
                        // control is not redrawn here. OnPaint resets that crosshair, and a redraw
                        // would wipe it out.
                        invalidate = false;
                    }
                }
                else if (widePick)
                {
                    // The drag moved along Y only, so only the product mass (Y) range changes and
                    // the precursor range stays as it is.
                    ProductMassRangeSelected(start, end, startregion);
                }
                else if (highPick)
                {
                    // The drag moved along X only. XdataValue takes Y as well, so each end is
                    // converted at its own point.
                    double startrange = startregion.XdataValue(start.X, start.Y);
                    double endrange = startregion.XdataValue(end.X, end.Y);

                    // XdataValue does not have to increase with pixel X, so the values are ordered
                    // again before the DoubleRange is built.
                    if (startrange > endrange)
                    {
                        double temp = startrange;
                        startrange = endrange;
                        endrange = temp;
                    }

                    _ionMapPlot.Range = new DoubleRange(startrange, endrange);
                }
                else
                {
                    // The drag moved along both axes, so the product range and the precursor range
                    // both change.
                    BoxRangeSelected(start, end, startregion);
                }

            }

            if (invalidate)
            {
                Invalidate();
            }
        }
        /// <summary>
        /// Applies a drag that moved along both axes. It sets the product mass range from the Y
        /// values and the precursor range from the X values, putting each pair in low-to-high order
        /// because the pixel order of the endpoints can differ from the data order.
        /// </summary>
        private void BoxRangeSelected(Point start, Point end, CursorRegion rStart)
        {
            double startrange = rStart.YdataValue(start.Y);
            double endrange = rStart.YdataValue(end.Y);
            // Screen Y grows downward while mass usually grows upward, so the converted values can
            // come out reversed.
            if (startrange > endrange)
            {
                double temp;

                temp = startrange;
                startrange = endrange;
                endrange = temp;
            }

            _ionMapPlot.SetProductMassRange(new DoubleRange(startrange, endrange));

            startrange = rStart.XdataValue(start.X, start.Y);
            endrange = rStart.XdataValue(end.X, end.Y);

            if (startrange > endrange)
            {
                double temp;

                temp = startrange;
                startrange = endrange;
                endrange = temp;
            }

            _ionMapPlot.Range = new DoubleRange(startrange, endrange);
        }
        /// <summary>
        /// Applies a vertical drag as a product mass range. The values are ordered low to high
        /// whatever the pixel direction was.
        /// </summary>
        private void ProductMassRangeSelected(Point start, Point end, CursorRegion startRegion)
        {
            double startrange = startRegion.YdataValue(start.Y);
            double endrange = startRegion.YdataValue(end.Y);
            if (startrange > endrange)
            {
                double temp;

                temp = startrange;
                startrange = endrange;
                endrange = temp;
            }

            _ionMapPlot.SetProductMassRange(new DoubleRange(startrange, endrange));
        }
        /// <summary>
        /// Handles a single click. It asks for the spectrum at the clicked precursor and product
        /// masses, publishes the new settings, and marks the precursor with a wide vertical
        /// crosshair.
        /// </summary>
        private void PrecursorMassRangeSelected(Point start, CursorRegion startRegion)
        {
            double startrange = startRegion.XdataValue(start.X, start.Y);
            double productmass = startRegion.YdataValue(start.Y);
            // The scan request uses the mode held in _attributes. It runs before the masses below
            // overwrite _attributes, and the mode itself is left unchanged.
            AttachSpectrum(startrange, productmass);
            _attributes.PrecursorMass = startrange;
            _attributes.ProductMass = productmass;
            // The neutral loss is the precursor mass minus the product mass. For example,
            // precursor 500.3 and product 382.2 give a neutral mass of 118.1.
            _attributes.NeutralMass = startrange - productmass;
            OnIonMapSettingsChanged(new IonMapSettingEventArgs(_attributes));

            _interactiveCrossHair.Enabled = true;
            startrange = startRegion.XdataValue(start.X, start.Y);
            _interactiveCrossHair.Update(this, _cursorInput, startrange, CursorRegion.TraceType.IonMapTrace, CursorPick.Style.WideVertical);
        }
        /// <summary>
        /// Activated event is raised by a parent control and relayed to a child control.
        /// </summary>
        public virtual void Activated()
        {
        }
        /// <summary>
        /// Enables the general print routines to provide the specific graphics for this control.
        /// </summary>
        /// <param name="marginBounds"></param>
        /// <param name="graphics"></param>
        public void PrintPage(Rectangle marginBounds, Graphics graphics)
        {
            Draw(marginBounds, graphics);
        }
        /// <summary>
        /// Forwards setting data from the child Ion Map Setting control to the child Ion Map Plot control.
        /// </summary>
        /// <param name="settings">The Ion Map attributes to receive.</param>
        public void UpdateSpectrumSettings(IonMapAttribute settings)
        {
            if (settings != null)
            {
                _attributes = settings;
                // Neutral mode needs only the stored neutral mass. The other modes work from the
                // precursor and product masses.
                if (_attributes.Mode == IonMapAttribute.SpecMode.Neutral)
                {
                    AttachSpectrum(_attributes.NeutralMass);
                }
                else
                {
                    AttachSpectrum(_attributes.PrecursorMass, _attributes.ProductMass);
                }
            }
        }
        /// <summary>
        /// Instructs the associated HeaderManager to use the supplied TextBlock to currently draw a specific position in the graph.
        /// </summary>
        /// <param name="headerPosition">The position to draw.</param>
        /// <param name="textBlock">The TextBlock object that contains any number of text lines.</param>
        /// <param name="toTop">The range of pages applied to this setting starting with 0 which means all.</param>
        /// <param name="toBottom">The range of pages applied to this setting greater than startingPage or 0 which means all.</param>
        public virtual void SetHeaderHandler(HeadingManager.HeaderPosition headerPosition, TextBlock textBlock, bool toTop, bool toBottom)
        {
            if (HeaderManager != null)
            {
                HeaderManager.SetHeader(headerPosition, textBlock, toTop, toBottom);
                Invalidate(ClientRectangle);
            }
        }
        /// <summary>
        /// A general drawing routine to execute the render of the Ion MAP plot.
        /// </summary>
        /// <param name="rect">Tthe area to draw in.</param>
        /// <param name="graphics">A graphics object to manage the calls of drawing.</param>
        public void Draw(Rectangle rect, Graphics graphics)
        {
            if (_ionMapPlot != null)
            {
                // The headers are set up again before every draw, both on screen and when
                // printing.
                HeaderManager.SetHeader();
                // Setting RectangleRegion first lets the plot lay itself out in the given area.
                // The area is the client rectangle on screen and the margin bounds when printing.
                _ionMapPlot.RectangleRegion = rect;
                _ionMapPlot.Draw(graphics);
            }
        }
        /// <summary>
        /// Method to take the abort of attaching a single neutral spectrum and providing it to the child Ion Map Plot control.
        /// </summary>
        private void AttachSpectrum(double precursorMass, double productMass)
        {
            if (Map != null && _attributes != null)
            {
                // If the mode matches none of the cases, the empty scan and the default attributes
                // are still sent out with the event.
                GraphicsScan scan = new GraphicsScan();
                IonMapAttribute attributes = new IonMapAttribute();
                switch (_attributes.Mode)
                {
                    case IonMapAttribute.SpecMode.Product:
                        scan = Map.CreateProductScan(precursorMass);
                        attributes.Mode = IonMapAttribute.SpecMode.Product;
                        attributes.PrecursorMass = precursorMass;
                        break;
                    case IonMapAttribute.SpecMode.Precursor:
                        scan = Map.CreatePrecursorScan(productMass);
                        attributes.Mode = IonMapAttribute.SpecMode.Precursor;
                        attributes.ProductMass = productMass;
                        break;
                    case IonMapAttribute.SpecMode.Neutral:
                        scan = Map.CreateNeutralLossScan(precursorMass - productMass);
                        attributes.Mode = IonMapAttribute.SpecMode.Neutral;
                        attributes.NeutralMass = precursorMass - productMass;
                        break;
                }
                IonMapScanUpdate update = new IonMapScanUpdate(scan, attributes);
                OnIonMapScanChanged(new IonMapScanUpdateEventArgs(update));
            }
        }
        /// <summary>
        /// Method to take the abort of attaching a single neutral spectrum and providing it to the child Ion Map Plot control.
        /// </summary>
        private void AttachSpectrum(double mass)
        {
            GraphicsScan graphicsscan = Map.CreateNeutralLossScan(mass);
            IonMapAttribute attributes = new IonMapAttribute();
            // The update is built before the mode and mass are set. It still reports them only if
            // IonMapScanUpdate keeps this same attributes object.
            IonMapScanUpdate update = new IonMapScanUpdate(graphicsscan, attributes);

            attributes.Mode = IonMapAttribute.SpecMode.Neutral;
            attributes.NeutralMass = mass;

            OnIonMapScanChanged(new IonMapScanUpdateEventArgs(update));
        }
        /// <summary>
        /// Redraw everything specifically for printing.
        /// </summary>
        public virtual void PrintPageHandler(System.Drawing.Rectangle rect, System.Drawing.Graphics graphics)
        {
            // The cursor input stays locked while the page is drawn and is unlocked afterwards. If
            // PrintPage throws, it stays locked, because there is no try/finally here.
            _cursorInput.Lock();
            PrintPage(rect, graphics);
            _cursorInput.Unlock();
        }
        /// <summary>
        /// Selects this control and starts a cursor pick at the mouse position.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // The hover crosshair is cleared before a pick starts so that it does not remain on
            // the plot during the drag.
            _cursorCrossHair.Clear(this);
            _cursorCrossHair.Enabled = false;
            // Pressing the mouse button always marks this control as selected, even when the press
            // is outside any cursor region.
            OnControlSelected(new ControlSelectedEventArgs(true, Id));

            CursorRegion region = _cursorInput.Find(e.X, e.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            CursorPick.Style style = CursorPick.Style.Automatic;
            if (region != null)
            {
                // While an annotation is pending, the pick uses a diagonal style with no symbol.
                // Otherwise the style is chosen automatically and a cross is drawn.
                if (_pendingAnnotation)
                {
                    _pick.Start(region, this, new Point(e.X, e.Y), CursorPick.Style.Diagonal, Symbol.SymbolType.None);
                }
                else
                {
                    _pick.Start(region, this, new Point(e.X, e.Y), style, Symbol.SymbolType.Cross);
                }
                // The start point is saved only when a region was hit. Panning reads it again on
                // every mouse move.
                _cursorPickStartPoint = new Point(e.X, e.Y);
            }
        }
        /// <summary>
        /// Pans or extends the current pick, otherwise moves the cursor crosshair.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            bool handled = false;
            // A move made while a pick is in progress never updates the hover crosshair.
            if (_pick.PickStarted)
            {
                if (_panEnabled)
                {
                    CursorRegion region = _cursorInput.Find(_cursorPickStartPoint.X, _cursorPickStartPoint.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                    if (region != null)
                    {
                        double start = region.XdataValue(_cursorPickStartPoint.X, _cursorPickStartPoint.Y);
                        double end = region.XdataValue(e.X, e.Y);
                        // The pan covers the data distance between the last recorded point and the
                        // current one.
                        Pan(start, end);
                        Invalidate();
                        // The anchor moves to the current point, so the next move pans only by the
                        // new distance and the movements do not add up twice.
                        _cursorPickStartPoint = new Point(e.X, e.Y);
                    }
                }
                else
                {
                    _pick.Move(this, e);
                }
                handled = true;
            }

            if (!handled)
            {
                Point location = new Point(e.X, e.Y);
                CursorRegion region = _cursorInput.Find(location.X, location.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                _cursorCrossHair.Enabled = true;
                // The region can be null when the pointer is outside every plot area. It is handed
                // to the crosshair unchanged.
                _cursorCrossHair.Update(this, region, location);
            }
        }
        /// <summary>
        /// Redraws the control when it is resized.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }
        /// <summary>
        /// Resets the crosshairs and draws the ion map in the client area.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // A full repaint wipes out any drawn crosshair, so both are reset and disabled to keep
            // their state in line with the screen.
            _cursorCrossHair.Reset();
            _cursorCrossHair.Enabled = false;
            _interactiveCrossHair.Reset();
            _interactiveCrossHair.Enabled = false;
            Draw(ClientRectangle, e.Graphics);
        }
        /// <summary>
        /// Ends the current pick and handles the selected range unless the right button was released.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            GenericRange<Point> range = _pick.EndPick(this);
            // EndPick returns null when no pick is active, for example when the button was pressed
            // outside every region.
            if (range == null)
            {
                return;
            }

            Point start = range.Low;
            Point end = range.High;
            // Releasing the right button ends the pick but selects nothing.
            if (e.Button != MouseButtons.Right)
            {
                if (!_pendingAnnotation)
                {
                    if (end.X < start.X)
                    {
                        Point temp = start;
                        start = end;
                        end = temp;
                    }
                    // In contrast to RangeSelectionHandler, the points here end up ordered so that
                    // start.Y >= end.Y (screen Y grows downward), and RangeSelectionHandler then
                    // sorts them again.
                    if (end.Y > start.Y)
                    {
                        Point temp = start;
                        start = end;
                        end = temp;
                    }
                    if (_pick.StyleUsed == CursorPick.Style.Diagonal)
                    {
                        // A diagonal pick is reduced to a vertical line at the start X. The X span
                        // then falls below the 3-pixel limit, so the pick acts as a product mass
                        // range selection.
                        end.X = start.X;
                    }
                }
                _cursorCrossHair.Reset();
                _cursorCrossHair.Enabled = false;
                RangeSelectionHandler(start, end);
            }
        }
        /// <summary>
        /// Expands or contracts the vertical scale with the up and down arrow keys.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // KeyData includes the modifier keys, so pressing Shift+Up does not match here.
            if (e.KeyData == Keys.Up)
            {
                // The arrow keys scale by a factor of 2, while ZoomInY and ZoomOutY use the
                // default of the call that takes no argument.
                _ionMapPlot.ExpandVertical(2);
                Invalidate();
            }
            if (e.KeyData == Keys.Down)
            {
                _ionMapPlot.ContractVertical(2);
                Invalidate();
            }
        }
        #endregion

        #region events
        /// <summary>
        /// Hook up for a neutral loss spectrum request; not a mass difference but dependent upon the masses.
        /// </summary>
        public event EventHandler<IonMapSettingEventArgs> IonMapSettingsChanged;
        /// <summary>
        /// Raise the event to relate that a mass ratio changed which produces a new spectrum that changes the plot shapes and axes.
        /// </summary>
        /// <param name="e">Contains the new GraphicScan and zoom related parameters.</param>
        private void OnIonMapSettingsChanged(IonMapSettingEventArgs e)
        {
            if (IonMapSettingsChanged != null)
            {
                IonMapSettingsChanged(this, e);
            }
        }
        /// <summary>
        /// Raise the event that a GraphicsScan is being provided to the control given current settings.
        /// </summary>
        public event EventHandler<IonMapScanUpdateEventArgs> IonMapScanChanged;
        private void OnIonMapScanChanged(IonMapScanUpdateEventArgs e)
        {
            if (IonMapScanChanged != null)
            {
                IonMapScanChanged(this, e);
            }
        }
        /// <summary>Occurs when a selections is started and then completed within the plot region of the control.</summary>
        [Category("Graph-Events")]
        public event EventHandler<GraphRegionSelectedEventArgs> GraphRegionSelected;
        private void OnGraphRegionSelected(GraphRegionSelectedEventArgs e)
        {
            if (GraphRegionSelected != null)
            {
                GraphRegionSelected(this, e);
            }
        }
        /// <summary>Occurs when the parent control wants to synchronize activation of this control.</summary>
        [Category("Control-Events")]
        public event EventHandler<ControlSelectedEventArgs> ControlSelected;
        private void OnControlSelected(ControlSelectedEventArgs e)
        {
            if (ControlSelected != null)
            {
                ControlSelected(this, e);
            }
        }
        /// <summary>Occurs when cleared.</summary>
        public event EventHandler<EventArgs> GraphResetScaling;
        private void OnResetScaling(EventArgs e)
        {
            if (GraphResetScaling != null)
            {
                GraphResetScaling(this, e);
            }
        }
        #endregion
        #region IZoomable
        /// <summary>
        /// Scale up the second dimension (graph y-axis) of the child Ion Map Plot control.
        /// </summary>
        /// <returns>True if scaling occurs.</returns>
        public bool ZoomInY()
        {
            bool zoomed = Map.ExpandVertical();
            if (zoomed)
            {
                Invalidate();
            }

            return zoomed;
        }
        /// <summary>
        /// Scale up the first dimension (graph x-axis) of the child Ion Map Plot control.
        /// </summary>
        /// <returns>True if scaling occurs.</returns>
        public bool ZoomOutX()
        {
            bool zoomed = Map.ContractHorizontal();
            if (zoomed)
            {
                Invalidate();
            }

            return zoomed;
        }
        /// <summary>
        /// Scale down the first dimension (graph x-axis) of the child Ion Map Plot control.
        /// </summary>
        /// <returns>True if scaling occurs.</returns>
        public bool ZoomInX()
        {
            bool zoomed = Map.ExpandHorizontal();
            if (zoomed)
            {
                Invalidate();
            }

            return zoomed;
        }
        /// <summary>
        /// Scale down the second dimension (graph y-axis) of the child Ion Map Plot control.
        /// </summary>
        /// <returns>True if scaling occurs.</returns>
        public bool ZoomOutY()
        {
            bool zoomed = Map.ContractVertical();
            if (zoomed)
            {
                Invalidate();
            }

            return zoomed;
        }
        /// <summary>
        /// Return to showing the graphing data without any selections applied.
        /// </summary>
        public void ResetScaling()
        {
            Map.RangeFull();
            // An empty 0–0 product range is passed together with RangeFull to clear the product
            // mass selection.
            Map.SetProductMassRange(new DoubleRange(0, 0));

            // Unlike the zoom methods, this method does not call Invalidate, so the redraw relies
            // on whatever handles GraphResetScaling or on a later paint.
            OnResetScaling(EventArgs.Empty);
        }
        /// <summary>
        /// Gets whether this control is active in the UI.
        /// </summary>
        public bool ActiveSelection
        {
            get
            {
                return _plotIsSelected;
            }
        }
        /// <summary>
        /// This method is called by the UI to attach this IonMapPlotControl to events triggered by the UI
        /// </summary>
        public void ToggleControlSelection(object sender, ControlSelectedEventArgs e)
        {
            if (sender != null && e != null)
            {
                if (sender == this)
                {
                    // When the event comes from this control, the Selected flag in the event is
                    // used. When it comes from any other control, this one is deselected, so only
                    // one control at a time shows the selected border.
                    _plotIsSelected = e.Selected;
                    Select();
                }
                else
                {
                    _plotIsSelected = false;
                }

                Map.BorderColor = _plotIsSelected ? _selectedBorderColor : _unselectedBorderColor;
            }
        }
        #endregion
    }
}
