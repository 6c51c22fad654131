/*
 * Lets the user choose one of three ion map modes (product spectrum, precursor map, neutral loss
 * map) and its mass, and plots one scan with a title built from those settings. In the settings
 * control, each radio-button or text change parses the relevant mass box into the cached last*
 * fields. It then raises IonMapSettingsChanged with a new IonMapAttribute holding the mode, all
 * three cached masses and the extra-label checkbox state. IonMapScanUpdate and the two EventArgs
 * classes only carry a scan and attributes between parties. IonMapSpectrumPlotControl draws a
 * single scan, sets the extra label from its stored settings and adds a top header showing the
 * mode's mass and the base value of the first trace.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// User Control class for adjusting the settings for an Ion Spectrum Plot
    /// </summary>
    public class IonMapPlotSettingsControl : UserControl
    {
        //Private fields preserving values to prevent the firing multiple times of events.
        private IonMapAttribute.SpecMode lastMode = IonMapAttribute.SpecMode.Product;

        /// <summary>
        /// Last successfully parsed mass per text box, starting at 0. The text handlers compare new
        /// values against these so an event is raised only on a real change, and every notification
        /// copies all three into the outgoing attributes whatever the mode.
        /// </summary>
        private double lastPrecursorMass, lastProductMass, lastNeutralMass;
        private System.ComponentModel.IContainer components;
        private TextBox m_precursorMassValue;
        private Label m_precursorMassLabel;
        private TextBox m_productMassValue;
        private Label m_productMassLabel;
        private TextBox m_neutralMassValue;
        private Label m_neutralMassLabel;
        private RadioButton m_productSpectrumRadioButton;
        private RadioButton m_precursorMapRadioButton;
        private RadioButton m_neutralLossMapRadioButton;
        private CheckBox m_extraMassLabelCheckBox;

        /// <summary>
        /// Constructor
        /// </summary>
        public IonMapPlotSettingsControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes the form with the specified ion map settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public void Initialize(IonMapAttribute settings)
        {
            // Setting Checked on a radio button raises its CheckedChanged handler when the value
            // changes, so this switch can already send notifications, parsing whatever text the
            // boxes held before the assignments below. A mode outside these three cases leaves the
            // buttons untouched.
            switch(settings.Mode)
            {
                case IonMapAttribute.SpecMode.Neutral:
                    this.m_neutralLossMapRadioButton.Checked = true;
                    this.m_precursorMapRadioButton.Checked = false;
                    this.m_productSpectrumRadioButton.Checked = false;
                    break;
                case IonMapAttribute.SpecMode.Precursor:
                    this.m_neutralLossMapRadioButton.Checked = false;
                    this.m_precursorMapRadioButton.Checked = true;
                    this.m_productSpectrumRadioButton.Checked = false;
                    break;
                case IonMapAttribute.SpecMode.Product:
                    this.m_neutralLossMapRadioButton.Checked = false;
                    this.m_precursorMapRadioButton.Checked = false;
                    this.m_productSpectrumRadioButton.Checked = true;
                    break;
            }

            // Called directly because, if the buttons already held the requested state, no
            // CheckedChanged fires and the enabled state would not be refreshed.
            this.UpdateAvailableTextBoxes();
            // Formatting with "F4" and the invariant culture matches the parsing in the
            // TextChanged handlers. For example, 500.25 becomes "500.2500", which parses back to
            // 500.25, so an unchanged value raises no event. A changed value in the active mode's
            // box does raise one through the TextChanged handler.
            this.m_precursorMassValue.Text = settings.PrecursorMass.ToString("F4", CultureInfo.InvariantCulture);
            this.m_productMassValue.Text = settings.ProductMass.ToString("F4", CultureInfo.InvariantCulture);
            this.m_neutralMassValue.Text = settings.NeutralMass.ToString("F4", CultureInfo.InvariantCulture);
            // A changed checkbox state raises one more notification, using the mode last sent.
            this.m_extraMassLabelCheckBox.Checked = settings.LabelExtraMass;
        }

        //Radio Buttons
        private void productSpectrumRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // This runs both when the button becomes checked and when it becomes unchecked, so the
            // enabled boxes are refreshed either way. Only the checked transition re-reads the
            // mass and notifies.
            this.UpdateAvailableTextBoxes();
            if (this.m_productSpectrumRadioButton.Checked)
            {
                double x;
                // NumberStyles.Float accepts a sign, a decimal point, an exponent and surrounding
                // whitespace, but not thousands separators. So "1,000" fails and the cached
                // precursor mass becomes 0.0 rather than keeping its old value.
                if (double.TryParse(this.m_precursorMassValue.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out x))
                {
                    this.lastPrecursorMass = x;
                }
                else
                {
                    //The value is not valid
                    this.lastPrecursorMass = 0.0;
                }
                this.SendIonMapSettingsNotification(IonMapAttribute.SpecMode.Product);
            }
        }

        private void PrecursorMapRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            this.UpdateAvailableTextBoxes();
            if (this.m_precursorMapRadioButton.Checked)
            {
                double x;
                // Precursor-map mode is driven by the product mass, so that box is re-read here.
                // Unparsable text sets the cache to 0.0.
                if (double.TryParse(this.m_productMassValue.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out x))
                {
                    this.lastProductMass = x;
                }
                else
                {
                    this.lastProductMass = 0.0;
                }
                this.SendIonMapSettingsNotification(IonMapAttribute.SpecMode.Precursor);
            }
        }

        private void NeutralLossMapRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            this.UpdateAvailableTextBoxes();
            if (this.m_neutralLossMapRadioButton.Checked)
            {
                double x;
                // Neutral-loss mode re-reads only the neutral mass box. The other two cached
                // masses keep whatever they last held.
                if (double.TryParse(this.m_neutralMassValue.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out x))
                {
                    this.lastNeutralMass = x;
                }
                else
                {
                    this.lastNeutralMass = 0.0;
                }
                this.SendIonMapSettingsNotification(IonMapAttribute.SpecMode.Neutral);
            }
        }

        /// <summary>
        /// Only the box matching the checked mode is editable: product spectrum enables precursor
        /// mass, precursor map enables product mass, and neutral loss map enables neutral mass.
        /// With no button checked, all three are disabled.
        /// </summary>
        private void UpdateAvailableTextBoxes()
        {
            this.m_precursorMassLabel.Enabled = this.m_productSpectrumRadioButton.Checked;
            this.m_precursorMassValue.Enabled = this.m_productSpectrumRadioButton.Checked;

            this.m_productMassLabel.Enabled = this.m_precursorMapRadioButton.Checked;
            this.m_productMassValue.Enabled = this.m_precursorMapRadioButton.Checked;

            this.m_neutralMassLabel.Enabled = this.m_neutralLossMapRadioButton.Checked;
            this.m_neutralMassValue.Enabled = this.m_neutralLossMapRadioButton.Checked;
        }

        //Mass text Boxes
        private void PrecursorMassValueTextChanged(object sender, EventArgs e)
        {
            double x;
            // Text that does not parse, such as an empty box while retyping, is ignored. The
            // previous cached value stays and no event is raised.
            if (double.TryParse(this.m_precursorMassValue.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out x))
            {
                //The values is valid
                bool valueChange = x != this.lastPrecursorMass;
                this.lastPrecursorMass = x;
                // The cache is updated even when this mode is not selected, but an event is raised
                // only for the active mode.
                if (this.m_productSpectrumRadioButton.Checked && valueChange)
                {
                    this.SendIonMapSettingsNotification(IonMapAttribute.SpecMode.Product);
                }
            }
        }

        private void productMassValue_TextChanged(object sender, EventArgs e)
        {
            double x;
            if (double.TryParse(this.m_productMassValue.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out x))
            {
                //The values is valid
                bool valueChange = x != this.lastProductMass;
                this.lastProductMass = x;
                if (this.m_precursorMapRadioButton.Checked && valueChange)
                {
                    this.SendIonMapSettingsNotification(IonMapAttribute.SpecMode.Precursor);
                }
            }
        }

        private void neutralMassValue_TextChanged(object sender, EventArgs e)
        {
            double x;
            if (double.TryParse(this.m_neutralMassValue.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out x))
            {
                //The values is valid
                bool valueChange = x != this.lastNeutralMass;
                this.lastNeutralMass = x;
                if (this.m_neutralLossMapRadioButton.Checked && valueChange)
                {
                    this.SendIonMapSettingsNotification(IonMapAttribute.SpecMode.Neutral);
                }
            }
        }

        //Check Boxes
        private void extraMassLabelCheckBoxChanged_CheckedChanged(object sender, EventArgs e)
        {
            // The checkbox carries no mode of its own, so it resends with lastMode. That is
            // Product until a radio handler or mass edit has sent another mode.
            this.SendIonMapSettingsNotification();
        }

        /// <summary>
        /// Sends the ion map settings notification with the last mode which was set by a radio button.
        /// </summary>
        private void SendIonMapSettingsNotification()
        {
            this.SendIonMapSettingsNotification(this.lastMode);
        }

        /// <summary>
        /// Sends the ion map settings notification.
        /// </summary>
        /// <param name="mode">The mode.</param>
        private void SendIonMapSettingsNotification(IonMapAttribute.SpecMode mode)
        {
            // A fresh attribute object is built for every notification, so receivers never share
            // one instance with later events.
            IonMapAttribute mapSettings = new IonMapAttribute()
            {
                Mode = mode
            };
            // Recording the mode here lets later checkbox toggles repeat the mode from the latest
            // notification.
            this.lastMode = mode;

            mapSettings.LabelExtraMass = this.m_extraMassLabelCheckBox.Checked;
            mapSettings.PrecursorMass = this.lastPrecursorMass;
            mapSettings.ProductMass = this.lastProductMass;
            mapSettings.NeutralMass = this.lastNeutralMass;

            IonMapSettingEventArgs args = new IonMapSettingEventArgs(mapSettings);
            this.OnIonMapSettingsChanged(args);
        }

        public event EventHandler<IonMapSettingEventArgs> IonMapSettingsChanged;
        private void OnIonMapSettingsChanged(IonMapSettingEventArgs e)
        {
            // With no subscribers, the change is dropped and nothing else happens.
            if (this.IonMapSettingsChanged != null)
            {
                this.IonMapSettingsChanged(this, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Each text box is given "2" before its TextChanged handler is attached, so construction
        /// raises no events and the last* caches stay 0 until a radio handler or an edit parses the
        /// boxes. All radio buttons sit directly in this control, so WinForms unchecks the others
        /// when one is checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_productSpectrumRadioButton = new System.Windows.Forms.RadioButton();
            this.m_precursorMassLabel = new System.Windows.Forms.Label();
            this.m_precursorMassValue = new System.Windows.Forms.TextBox();
            this.m_precursorMapRadioButton = new System.Windows.Forms.RadioButton();
            this.m_productMassLabel = new System.Windows.Forms.Label();
            this.m_productMassValue = new System.Windows.Forms.TextBox();
            this.m_neutralLossMapRadioButton = new System.Windows.Forms.RadioButton();
            this.m_neutralMassLabel = new System.Windows.Forms.Label();
            this.m_neutralMassValue = new System.Windows.Forms.TextBox();
            this.m_extraMassLabelCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // m_productSpectrumRadioButton
            // 
            this.m_productSpectrumRadioButton.AutoSize = true;
            this.m_productSpectrumRadioButton.Location = new System.Drawing.Point(3, 5);
            this.m_productSpectrumRadioButton.Name = "m_productSpectrumRadioButton";
            this.m_productSpectrumRadioButton.Size = new System.Drawing.Size(146, 21);
            this.m_productSpectrumRadioButton.TabIndex = 6;
            this.m_productSpectrumRadioButton.Text = ControlsResource.ProductSpectrum + ":";
            this.m_productSpectrumRadioButton.CheckedChanged += new System.EventHandler(this.productSpectrumRadioButton_CheckedChanged);
            // 
            // m_precursorMassLabel
            // 
            this.m_precursorMassLabel.AutoSize = true;
            this.m_precursorMassLabel.Location = new System.Drawing.Point(3, 29);
            this.m_precursorMassLabel.Name = "m_precursorMassLabel";
            this.m_precursorMassLabel.Size = new System.Drawing.Size(111, 17);
            this.m_precursorMassLabel.TabIndex = 6;
            this.m_precursorMassLabel.Text = ControlsResource.PrecursorMass + ":";
            // 
            // m_precursorMassValue
            // 
            this.m_precursorMassValue.Location = new System.Drawing.Point(120, 26);
            this.m_precursorMassValue.Name = "m_precursorMassValue";
            this.m_precursorMassValue.Size = new System.Drawing.Size(69, 22);
            this.m_precursorMassValue.TabIndex = 5;
            this.m_precursorMassValue.Text = "2";
            this.m_precursorMassValue.TextChanged += new System.EventHandler(this.PrecursorMassValueTextChanged);
            // 
            // m_precursorMapRadioButton
            // 
            this.m_precursorMapRadioButton.AutoSize = true;
            this.m_precursorMapRadioButton.Location = new System.Drawing.Point(3, 54);
            this.m_precursorMapRadioButton.Name = "m_precursorMapRadioButton";
            this.m_precursorMapRadioButton.Size = new System.Drawing.Size(126, 21);
            this.m_precursorMapRadioButton.TabIndex = 6;
            this.m_precursorMapRadioButton.Text = ControlsResource.PrecursorMap + ":";
            this.m_precursorMapRadioButton.CheckedChanged += new System.EventHandler(this.PrecursorMapRadioButtonCheckedChanged);
            // 
            // m_productMassLabel
            // 
            this.m_productMassLabel.AutoSize = true;
            this.m_productMassLabel.Location = new System.Drawing.Point(16, 78);
            this.m_productMassLabel.Name = "m_productMassLabel";
            this.m_productMassLabel.Size = new System.Drawing.Size(98, 17);
            this.m_productMassLabel.TabIndex = 6;
            this.m_productMassLabel.Text = ControlsResource.ProductMass + ":";
            // 
            // m_productMassValue
            // 
            this.m_productMassValue.Location = new System.Drawing.Point(120, 75);
            this.m_productMassValue.Name = "m_productMassValue";
            this.m_productMassValue.Size = new System.Drawing.Size(69, 22);
            this.m_productMassValue.TabIndex = 5;
            this.m_productMassValue.Text = "2";
            this.m_productMassValue.TextChanged += new System.EventHandler(this.productMassValue_TextChanged);
            // 
            // m_neutralLossMapRadioButton
            // 
            this.m_neutralLossMapRadioButton.AutoSize = true;
            this.m_neutralLossMapRadioButton.Location = new System.Drawing.Point(3, 103);
            this.m_neutralLossMapRadioButton.Name = "m_neutralLossMapRadioButton";
            this.m_neutralLossMapRadioButton.Size = new System.Drawing.Size(144, 21);
            this.m_neutralLossMapRadioButton.TabIndex = 6;
            this.m_neutralLossMapRadioButton.Text = ControlsResource.NeutralLossMap + ":";
            this.m_neutralLossMapRadioButton.CheckedChanged += new System.EventHandler(this.NeutralLossMapRadioButtonCheckedChanged);
            // 
            // m_neutralMassLabel
            // 
            this.m_neutralMassLabel.AutoSize = true;
            this.m_neutralMassLabel.Location = new System.Drawing.Point(19, 127);
            this.m_neutralMassLabel.Name = "m_neutralMassLabel";
            this.m_neutralMassLabel.Size = new System.Drawing.Size(95, 17);
            this.m_neutralMassLabel.TabIndex = 6;
            this.m_neutralMassLabel.Text = ControlsResource.NeutralMass + ":";
            // 
            // m_neutralMassValue
            // 
            this.m_neutralMassValue.Location = new System.Drawing.Point(120, 124);
            this.m_neutralMassValue.Name = "m_neutralMassValue";
            this.m_neutralMassValue.Size = new System.Drawing.Size(69, 22);
            this.m_neutralMassValue.TabIndex = 5;
            this.m_neutralMassValue.Text = "2";
            this.m_neutralMassValue.TextChanged += new System.EventHandler(this.neutralMassValue_TextChanged);
            // 
            // m_extraMassLabelCheckBox
            // 
            this.m_extraMassLabelCheckBox.AutoSize = true;
            this.m_extraMassLabelCheckBox.Location = new System.Drawing.Point(6, 163);
            this.m_extraMassLabelCheckBox.Name = "m_extraMassLabelCheckBox";
            this.m_extraMassLabelCheckBox.Size = new System.Drawing.Size(138, 21);
            this.m_extraMassLabelCheckBox.TabIndex = 6;
            this.m_extraMassLabelCheckBox.Text = ControlsResource.ExtraMassLabel;
            this.m_extraMassLabelCheckBox.CheckedChanged += new System.EventHandler(this.extraMassLabelCheckBoxChanged_CheckedChanged);
            // 
            // IonMapPlotSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_productSpectrumRadioButton);
            this.Controls.Add(this.m_precursorMassLabel);
            this.Controls.Add(this.m_precursorMassValue);
            this.Controls.Add(this.m_extraMassLabelCheckBox);
            this.Controls.Add(this.m_precursorMapRadioButton);
            this.Controls.Add(this.m_neutralMassValue);
            this.Controls.Add(this.m_productMassLabel);
            this.Controls.Add(this.m_neutralMassLabel);
            this.Controls.Add(this.m_productMassValue);
            this.Controls.Add(this.m_neutralLossMapRadioButton);
            this.Name = "IonMapPlotSettings";
            this.Size = new System.Drawing.Size(197, 198);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    } //end of class

    /// <summary>
    /// Scan Update to update all interested parties: spectrum plot, settings.
    /// </summary>
    public class IonMapScanUpdate
    {
        //The spectrum being plotted
        private readonly GraphicsScan _scan;

        //The attributes of the IonMap
        private readonly IonMapAttribute _attributes;

        /// <summary>
        /// Gets the spectrum to plot
        /// </summary>
        /// <value>The scan.</value>
        public GraphicsScan Scan { get { return this._scan; } }

        /// <summary>
        /// Gets the attributes of the map
        /// </summary>
        /// <value>The attributes.</value>
        public IonMapAttribute Attributes { get { return this._attributes; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="IonMapScanUpdate"/> class.
        /// </summary>
        /// <param name="scan">The scan to plot.</param>
        /// <param name="attributes">The map attributes</param>
        public IonMapScanUpdate(GraphicsScan scan, IonMapAttribute attributes)
        {
            // References are stored as given, with no null checks. IonMapScanChangedEventHandler
            // reads only Scan.
            this._scan = scan;
            this._attributes = attributes;
        }
    }

    /// <summary>
    /// An <see cref="IonMapScanUpdate"/> is delivered through an <see cref="IonMapScanUpdateEventArgs"/> class.
    /// </summary>
    public class IonMapScanUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Assigned only by the constructor and exposed without a setter.
        /// </summary>
        private IonMapScanUpdate m_update;

        /// <summary>
        /// The scan to be plotted and the routines that need it.
        /// </summary>
        public IonMapScanUpdate Update
        {
            get
            {
                return this.m_update;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IonMapScanUpdateEventArgs"/> class.
        /// </summary>
        /// <param name="update">The update.</param>
        public IonMapScanUpdateEventArgs(IonMapScanUpdate update)
        {
            this.m_update = update;
        }
    }

    /// <summary>
    /// Provides ion map setting information for the ion specturm plot
    /// </summary>
    public class IonMapSettingEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the attribute object built by SendIonMapSettingsNotification for a single event.
        /// </summary>
        private readonly IonMapAttribute m_attributes;

        /// <summary>
        /// Gets the ion map attributes.
        /// </summary>
        /// <value>The attributes.</value>
        public IonMapAttribute Attributes
        {
            get
            {
                return this.m_attributes;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IonMapSettingEventArgs"/> class.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        public IonMapSettingEventArgs(IonMapAttribute attributes)
        {
            this.m_attributes = attributes;
        }
    }

    /// <summary>
    /// A user control for viewing ion map specta and adjusting their settings.
    /// </summary>
    public class IonMapSpectrumPlotControl : SpectrumPlotControl
    {
        //The curr ion spec settings
        private IonMapAttribute _specIonMapSettings = new IonMapAttribute();
        /// <summary>
        /// Captured once in the constructor. Titles therefore format masses with the culture
        /// current at creation, not the invariant culture the settings control uses, so 150.5 may
        /// be shown as "150,5".
        /// </summary>
        private CultureInfo _cultureInfo;
        private System.Globalization.NumberFormatInfo _numberFormat;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Constructor
        /// </summary>
        public IonMapSpectrumPlotControl()
        {
            this._cultureInfo = CultureInfo.CurrentCulture;
            this._numberFormat = this._cultureInfo.NumberFormat;
            this.InitializeComponent();
        }

        /// <summary>
        /// Public method to Set the Scan object for the Spectrums Plot display.
        /// </summary>
        public void SetScan(GraphicsScan scan)
        {
            // The scan is passed as a one-element array, and the plot configuration and full range
            // are reset on every call.
            this.Spectrum.SetScans(new GraphicsScan[] { scan }, 1, 1, true, 0, null, null);

            this.Spectrum.AssignCursorInput(this.CursorTranslator);
            this.Spectrum.SetBorderAttributes(true, System.Drawing.Color.SlateBlue, true);
            this.Spectrum.SetFontAttributes("Arial", .13, .16);

            this.Spectrum.SetAxesLabels("m/z", "Abundance", "Abundance", "Abundance", "Abundance");
            this.Spectrum.RangeFull();

            //Set the ion spec settings up.
            int extraMode = 0;
            // These defaults (0 and 0) reach SetExtraLabelSettings only if the mode matches none
            // of the cases below.
            double extraMz = 0;
            // When the settings are null, no extra label or title header is set.
            if (this._specIonMapSettings != null)
            {
                string massName = string.Empty;
                switch (this._specIonMapSettings.Mode)
                {
                    // Neutral and precursor modes both pass 2 with their own mass (neutral or
                    // product), while product mode passes 1 with the precursor mass. The mass
                    // shown is always the one the mode is keyed on.
                    case IonMapAttribute.SpecMode.Neutral:
                        extraMode = 2;
                        extraMz = this._specIonMapSettings.NeutralMass;
                        massName = "Neutral:";
                        break;
                    case IonMapAttribute.SpecMode.Precursor:
                        extraMode = 2;
                        extraMz = this._specIonMapSettings.ProductMass;
                        massName = "Product:";
                        break;
                    case IonMapAttribute.SpecMode.Product:
                        extraMode = 1;
                        extraMz = this._specIonMapSettings.PrecursorMass;
                        massName = "Precursor:";
                        break;
                }
                this.Spectrum.SetExtraLabelSettings(extraMode, extraMz, this._specIonMapSettings.LabelExtraMass);

                //Create the title
                TextBlock textBlock = this.CreateTitle(massName, extraMz);
                this.PlotHeaderManager.SetHeader(HeadingManager.HeaderPosition.Top, textBlock, false, false);
            }
        }

        /// <summary>
        /// Create the Ion Spectrum Plot Settings Title.
        /// </summary>
        /// <param name="massName">Name of the mass.</param>
        /// <param name="mass">The mass.</param>
        /// <returns>The text block containing the title information</returns>
        private TextBlock CreateTitle(string massName, double mass)
        {
            // The title is a sequence of label/value pairs: the mass name, then the mass formatted
            // with the captured number format (for example "Product:" then "150.5"). An NL pair is
            // added only when trace 0 has a nonzero base.
            TextBlock headString = new TextBlock(100, 1, this.Font);  //Create the font title
            string text = massName;
            headString.Append(text, 1.0, Color.Black, false);
            text = mass.ToString(this._numberFormat);
            headString.Append(text, .5, Color.DarkBlue, false);
            // A base of exactly 0 omits the NL pair, so an empty or all-zero trace yields a title
            // with only the mass.
            double nlBase = this.Spectrum.BaseForTrace(0);
            if (nlBase != 0)
            {
                text = ControlsResource.NL + ":";
                headString.Append(text, 1.0, Color.Black, false);
                BaseFormat bf = new BaseFormat(nlBase);
                text = bf.ValueAsString();
                headString.Append(text, .5, Color.DarkBlue, false);
            }
            return headString;
        }

        /// <summary>
        /// This routine is called to accept new graph_scan directives from a caller. 
        /// </summary>
        /// <param name="sender">the Object with the event.</param>
        /// <param name="e">the Event's parameters.</param>
        public void IonMapScanChangedEventHandler(object sender, IonMapScanUpdateEventArgs e)
        {
            // Traces are cleared before the null check, so an update with a null scan leaves the
            // plot empty and not repainted. Only Update.Scan is read here; the update's attributes
            // are not used.
            this.Spectrum.ClearTraceList();

            GraphicsScan pScan = e.Update.Scan;
            if (pScan != null)
            {
                this.CreateSpectrum(pScan);
                this.Invalidate();
            }
        }

        /// <summary>
        /// Disposes the container created in this class's InitializeComponent before base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
} //end of namespace
