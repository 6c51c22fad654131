/*
 * Holds one plot label: its text lines with per-line formula and small-text flags, anchoring and
 * alignment, data and pixel positions, a priority and a Next link to another label. Setting Lines
 * runs EnsureCapacity, which keeps the three arrays at least Lines long. FillLabel loads all three
 * arrays from text label data, and the copy constructor copies the settings of another label.
 */
using System.Collections.ObjectModel;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    public class PeakLabel
    {
        private string[] _lineList;
        private bool[] _formula;
        private bool[] _smallText;
        private int _lines;

        public PeakLabel Next { get; set; }
        public double Priority { get; set; }
        public int X { get; set; }
        public int Y { get; set; }

        public string[] LineList
        {
            get
            {
                return _lineList;
            }

            set
            {
                // Stores a shallow copy, so later changes to the caller's array do not reach the
                // label; null gives an empty array of the current Lines length.
                _lineList = value?.Clone() as string[] ?? new string[_lines];
            }
        }

        public bool[] Formula
        {
            get
            {
                return _formula;
            }

            set
            {
                _formula = value?.Clone() as bool[] ?? new bool[_lines];
            }
        }

        /// <summary>
        /// LineList is copied before Lines, so EnsureCapacity only grows the copied array. Formula
        /// and SmallText are assigned afterwards, so their copies replace the arrays EnsureCapacity
        /// made and keep the source's lengths. Next and CanDraw are not copied.
        /// </summary>
        public PeakLabel(PeakLabel oldLabel)
        {
            LineList = oldLabel.LineList;
            Lines = oldLabel.Lines;
            XAnchor= oldLabel.XAnchor;
            YAnchor = oldLabel.YAnchor;
            TextAlign = oldLabel.TextAlign;
            AboveGraph = oldLabel.AboveGraph;
            Boxed = oldLabel.Boxed;
            Rotated = oldLabel.Rotated;
            Position= oldLabel.Position;
            Intensity = oldLabel.Intensity;
            HasPointerLine = oldLabel.HasPointerLine;
            EndPosition = oldLabel.EndPosition;
            EndIntensity = oldLabel.EndIntensity;
            Trace = oldLabel.Trace;
            Formula = oldLabel.Formula;
            SmallText = oldLabel.SmallText;
            ClientData = oldLabel.ClientData;
            Priority = oldLabel.Priority;
            X = oldLabel.X;
            Y = oldLabel.Y;
            XEnd = oldLabel.XEnd;
            YEnd = oldLabel.YEnd;
        }

        public PeakLabel()
        {}

        public bool[] SmallText
        {
            get
            {
                return _smallText;
            }

            set
            {
                // Unlike LineList and Formula, null leaves this field null until EnsureCapacity
                // creates it.
                _smallText = value?.Clone() as bool[];
            }
        }

        public int Lines
        {
            get
            {
                return _lines;
            }

            set
            {
                _lines = value;
                EnsureCapacity();
            }
        }

        public TextLabel.XAnchor XAnchor { get; set; }

        public TextLabel.YAnchor YAnchor { get; set; }

        public bool AboveGraph { get; set; }

        public TextLabel.TextAlign TextAlign { get; set; }

        public bool Boxed { get; set; }

        public bool Rotated { get; set; }

        public double Position { get; set; }

        public double Intensity { get; set; }

        public bool HasPointerLine { get; set; }

        public double EndPosition { get; set; }

        public double EndIntensity { get; set; }

        public int XEnd { get; set; }

        public int YEnd { get; set; }

        public int Trace { get; set; }

        public bool CanDraw { get; set; }

        public object ClientData { get; set; }

        /// <summary>
        /// since line list is an array we must ensure capacity; the arrays may
        /// arrive here with different sizes.
        /// </summary>
        public void EnsureCapacity()
        {
            if (_formula == null)
            {
                _formula = new bool[Lines];
            }

            if (_formula.Length < Lines)
            {
                System.Array.Resize(ref _formula, Lines);
            }

            if (_smallText == null)
            {
                _smallText = new bool[Lines];
            }

            if (_smallText.Length < Lines)
            {
                System.Array.Resize(ref _smallText, Lines);
            }

            if (_lineList == null)
            {
                _lineList = new string[Lines];
            }

            if (_lineList.Length < Lines)
            {
                System.Array.Resize(ref _lineList, Lines);
            }
        }

        /// <summary>
        /// Setting Lines first sizes all three arrays to the data count. Small-text lines are
        /// stored in angle brackets, so "abc" becomes "&lt;abc&gt;". EnsureCapacity never shrinks
        /// the arrays, so entries past the count from an earlier, longer fill stay in place.
        /// </summary>
        public void FillLabel(ReadOnlyCollection<TextLabelData> textLabelData)
        {
            Lines = textLabelData.Count;
            if (_formula != null && _smallText != null && _lineList != null)
            {
                for (int i = 0; i < textLabelData.Count; i++)
                {
                    _formula[i] = textLabelData[i].IsFormula;
                    _smallText[i] = textLabelData[i].HasSmallText;
                    if (_smallText[i])
                    {
                        _lineList[i] = '<' + textLabelData[i].LabelText + '>';
                    }
                    else
                    {
                        _lineList[i] = textLabelData[i].LabelText;
                    }
                }
            }
        }
    }
}
