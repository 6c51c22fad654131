namespace BrimerelFisher.CommonCore.MassSpecPlot {
    /// <summary>
    /// Represents the idea that a text label is formatted as a series of lines which are
    /// going to be drawn sequentially one on top of the other.
    /// </summary>
    public class TextLabelData {
        /// <summary>
        /// Gets or sets the text of a Line in a <see cref="PeakLabel"/>
        /// </summary>
        public string LabelText { get; set; }

        /// <summary>
        /// Gets or sets a boolean indicating that the text contained in <see cref="LabelText"/>
        /// is designed to be displayed with smaller text.
        /// </summary>
        public bool HasSmallText { get; set; }

        /// <summary>
        /// Gets or sets a boolean indicating that the text contained in <see cref="LabelText"/>
        /// is designed to be displayed as a Chemical formula.
        /// </summary>
        public bool IsFormula { get; set; }

        /// <summary>
        /// Creates a new instance of TextLabelData
        /// </summary>
        /// <param name="text">The text of the label line.</param>
        public TextLabelData(string text) {
            // IsFormula and HasSmallText stay false with this constructor.
            LabelText = text;
        }

        /// <summary>
        /// Creates a new instance of TextLabelData with presets for Formula and SmallText.
        /// </summary>
        /// <param name="text">The text of the label line.</param>
        /// <param name="formula">Should the text be displayed as a chemical formula?</param>
        /// <param name="smallText">Should the text be drawn in a reduced font size?</param>
        public TextLabelData(string text, bool formula, bool smallText) {
            LabelText = text;
            IsFormula = formula;
            HasSmallText = smallText;
        }
    } // class TextLabelData
} // namespace
