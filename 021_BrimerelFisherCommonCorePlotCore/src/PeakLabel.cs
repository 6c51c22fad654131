namespace BrimerelFisher.CommonCore.PlotCore
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Peak label is a label in a case when we label a peak in a mass spectrum.
    /// </summary>
    public class PeakLabel : Label, ITextLabel
    {
        /// <summary>
        /// The formula
        /// </summary>
        private bool[] _formula;

        /// <summary>
        /// The line list
        /// </summary>
        private string[] _lineList;

        /// <summary>
        /// The small text
        /// </summary>
        private bool[] _smallText;

        /// <summary>
        /// The lines
        /// </summary>
        private int _lines;

        /// <summary>
        /// Gets or sets the line list.
        /// </summary>
        /// <value>The line list.</value>
        public string[] LineList
        {
            get
            {
                return _lineList;
            }

            set
            {
                // Stores a copy, so later edits to the caller's array do not reach this label; the
                // getter still hands out the internal array itself.
                _lineList = value == null ? null : (string[])value.Clone();
            }
        }

        /// <summary>
        /// Gets or sets the formula.
        /// </summary>
        /// <value>The formula.</value>
        public bool[] Formula
        {
            get
            {
                return _formula;
            }

            set
            {
                _formula = value == null ? null : (bool[])value.Clone();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PeakLabel"/> class.
        /// </summary>
        /// Update the <see cref="Label"/> class (the base of this one).
        /// <param name="oldLabel">The old label.</param>
        public PeakLabel(PeakLabel oldLabel)
        {
            // Base fields are copied first, then the line data; Lines is set after LineList so
            // EnsureCapacity can grow the copied arrays to match.
            CopyFrom(oldLabel);
            LineList = oldLabel.LineList;
            Lines = oldLabel.Lines;
            TextAlign = oldLabel.TextAlign;
            Formula = oldLabel.Formula;
            // SmallText comes last but is still a copy, so the new label shares no arrays with the
            // old one.
            SmallText = oldLabel.SmallText;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PeakLabel"/> class.
        /// </summary>
        public PeakLabel()
        {
        }

        /// <summary>
        /// Gets or sets the small text.
        /// </summary>
        /// <value>The small text.</value>
        public bool[] SmallText
        {
            get
            {
                return _smallText;
            }

            set
            {
                _smallText = value == null ? null : (bool[])value.Clone();
            }
        }

        /// <summary>
        /// Gets or sets the lines.
        /// </summary>
        /// <value>The lines.</value>
        public int Lines
        {
            get
            {
                return _lines;
            }

            set
            {
                _lines = value;
                // Every set of Lines grows the three arrays to at least that many entries; they
                // are never shrunk, so a smaller count keeps the longer arrays.
                EnsureCapacity();
            }
        }

        /// <summary>
        /// Gets or sets the text align.
        /// </summary>
        /// <value>
        /// The text align.
        /// </value>
        public TextLabel.TextAlign TextAlign { get; set; }

        /// <summary>
        /// Ensure that all allocated items are consistent with the number of lines.
        /// </summary>
        public void EnsureCapacity()
        {
            if (_formula == null)
            {
                // A null array is replaced with one of exactly Lines entries, so the length check
                // that follows finds nothing to do.
                _formula = new bool[Lines];
            }

            if (_formula.Length < Lines)
            {
                // We actually resize
                System.Array.Resize(ref _formula, Lines);
            }

            if (_smallText == null)
            {
                _smallText = new bool[Lines];
            }

            if (_smallText.Length < Lines)
            {
                // We actually resize
                System.Array.Resize(ref _smallText, Lines);
            }

            // Other (like QS code) systems can handle null in some cases but we cannot.
            if (_lineList == null)
            {
                _lineList = new string[Lines];
            }

            if (_lineList.Length < Lines)
            {
                // We actually resize
                System.Array.Resize(ref _lineList, Lines);
            }
        }

        /// <summary>
        /// Sets one line per entry of textLabelData; an empty collection gives zero lines and
        /// leaves any older, longer arrays as they were.
        /// </summary>
        public void FillLabel(ReadOnlyCollection<TextLabelData> textLabelData)
        {
            // Must come before the loop, because setting Lines is what makes Formula, SmallText
            // and LineList long enough to index.
            Lines = textLabelData.Count;

            for (var i = 0; i < textLabelData.Count; i++)
            {
                Formula[i] = textLabelData[i].IsFormula;
                SmallText[i] = textLabelData[i].HasSmallText;

                if (SmallText[i])
                {
                    // Small text is marked by wrapping it in angle brackets, so "abc" is stored as
                    // "<abc>".
                    LineList[i] = "<" + textLabelData[i].LabelText + ">";
                }
                else
                {
                    LineList[i] = textLabelData[i].LabelText;
                }
            }
        }
    }
}
