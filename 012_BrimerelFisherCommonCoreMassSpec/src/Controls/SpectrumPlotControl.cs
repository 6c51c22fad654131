using System.Drawing;
using System.Windows.Forms;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// A control that holds a <see cref="SpectrumPlot"/> and draws it.
    /// </summary>
    public class SpectrumPlotControl : UserControl
    {
        private readonly SpectrumPlot _spectrum = new SpectrumPlot();
        private readonly CursorInput _cursorInput = new CursorInput();
        private readonly HeadingManager _headerManager;

        /// <summary>
        /// Constructor
        /// </summary>
        public SpectrumPlotControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            _headerManager = new HeadingManager(_spectrum);
        }

        /// <summary>
        /// Gets the spectrum plot drawn by this control.
        /// </summary>
        public SpectrumPlot Spectrum => _spectrum;

        /// <summary>
        /// Gets the cursor input that maps pixels to data for this control.
        /// </summary>
        public CursorInput CursorTranslator => _cursorInput;

        /// <summary>
        /// Gets the manager of the headers around the plot.
        /// </summary>
        public HeadingManager PlotHeaderManager => _headerManager;

        /// <summary>
        /// Shows one scan over its full mass range.
        /// </summary>
        /// <param name="scan">The scan to plot.</param>
        public void CreateSpectrum(GraphicsScan scan)
        {
            _spectrum.SetScans(new GraphicsScan[] { scan }, 1, 1, true, 0, null, null);
            _spectrum.AssignCursorInput(_cursorInput);
            _spectrum.RangeFull();
        }

        /// <summary>
        /// Draws the plot into the given rectangle.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <param name="graphics">The graphics.</param>
        public void Draw(Rectangle rect, Graphics graphics)
        {
            _headerManager.SetHeader();
            _spectrum.RectangleRegion = rect;
            _spectrum.Draw(graphics);
        }

        /// <inheritdoc />
        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(ClientRectangle, e.Graphics);
        }
    }
}
