using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A link of a label list.
    /// </summary>
    public class LabelNode<T> where T : Label
    {
        public T Label { get; set; }
        public LabelNode<T> Next { get; set; }
    }

    /// <summary>
    /// Labels of one kind kept in descending priority (the first wins a clash), with the attributes
    /// and pens shared by all of them when drawn.
    /// </summary>
    public class LabelList<T> : DrawnRectangle, IAnnotations where T : Label
    {
        private int _maxShift;

        /// <summary>
        /// Gets the first node; null when the list is empty.
        /// </summary>
        public LabelNode<T> Labels { get; private set; }

        public bool Rotate { get; set; }
        public PlotColor LineColor { get; set; }
        public float LineThickness { get; set; }

        /// <summary>
        /// Brushes that override LineColor for the pointer line, the line to a label below its peak,
        /// the elbows and the box; null uses LineColor.
        /// </summary>
        public PlotBrush LineBrush { get; set; }
        public PlotBrush LineDownBrush { get; set; }
        public PlotBrush ElbowBrush { get; set; }
        public PlotBrush ElbowDownBrush { get; set; }
        public PlotBrush BoxBrush { get; set; }

        /// <summary>
        /// Gets or sets the margin round a label in character widths.
        /// </summary>
        public double Margin { get; set; }
        public bool AutoSpaceForRotatedLabels { get; set; }
        public double RotatedLabelSpace { get; set; }

        public Collision Collision { get; set; }
        public ClashBox ClashBox { get; set; }
        public double PercentageThreshold { get; set; }
        public double Threshold { get; set; }
        public int Trace { get; set; }
        public string Key { get; set; }
        public double MarginPixels { get; set; }
        public LabelDrawn Drawn { get; set; }
        public bool DrawAfterPeakLabels { get; set; }

        public bool JoiningLine { get; set; }
        public bool VerticalPointerLinePermitted { get; set; }
        public int VerticalMarkerMargin { get; set; }
        public bool Boxed { get; set; }
        public bool ForceInGraph { get; set; }
        public bool AllowLabelsBelowPeakApex { get; set; }
        public bool ElbowMarkersPermitted { get; set; }
        public int ElbowMarkerShapes { get; set; }
        public int ProtectElbowDiagonal { get; set; }
        public bool TestCollision { get; set; }
        public bool TestClashBox { get; set; }
        public bool PermitShift { get; set; }
        public double MaxCharacterShift { get; set; }

        /// <summary>
        /// Gets or sets the largest shift in pixels; negative values are taken as 0.
        /// </summary>
        public int MaxShift
        {
            get => _maxShift;
            set => _maxShift = Math.Max(0, value);
        }

        public bool PermitMultipleLabelsAtSamePixel { get; set; }
        public bool DrawAlways { get; set; }

        public void SetProtection(bool protectTrace, bool protectLabel)
        {
            TestCollision = protectTrace;
            TestClashBox = protectLabel;
        }

        public void Clear()
        {
            Labels = null;
        }

        /// <summary>
        /// Inserts the label before the first label of the same or lower priority.
        /// </summary>
        public void Insert(T label, double priority)
        {
            if (label == null)
            {
                throw new ArgumentNullException(nameof(label));
            }

            label.Parent = this;
            var node = new LabelNode<T> { Label = label };
            LabelNode<T> previous = null;
            var iterator = Labels;
            while (iterator != null && iterator.Label.Priority > priority)
            {
                previous = iterator;
                iterator = iterator.Next;
            }

            node.Next = iterator;
            if (previous != null)
            {
                previous.Next = node;
            }
            else
            {
                Labels = node;
            }
        }

        /// <summary>
        /// Removes the labels of the trace (-1: of every trace) whose position is within the range.
        /// </summary>
        public void DeleteLabelsInXRange(double anchorXStart, double anchorXEnd, int traceId)
        {
            RemoveWhere(label => (traceId == -1 || label.Trace == traceId) && label.Position >= anchorXStart && label.Position <= anchorXEnd);
        }

        /// <summary>
        /// Removes every label with this client data (compared by value for a point); true when any was removed.
        /// </summary>
        public bool Remove(object clientData) => RemoveWhere(label => SameClientData(label.ClientData, clientData));

        public void Convert(double intensityToPixel, double startIntensity, int bottom, double positionToPixel, double startRange, int left, Amplify amplify)
        {
            for (var node = Labels; node != null; node = node.Next)
            {
                node.Label.Convert(intensityToPixel, startIntensity, bottom, positionToPixel, startRange, left, amplify);
            }
        }

        /// <summary>
        /// Takes the shared attributes of another list: the label attributes, thresholds, margin and pens.
        /// </summary>
        public void CopyLabelAttributes(LabelList<T> other)
        {
            LabelAttributes.Copy(other, this);
            PercentageThreshold = other.PercentageThreshold;
            Threshold = other.Threshold;
            Key = other.Key;
            DrawAfterPeakLabels = other.DrawAfterPeakLabels;
            Drawn = other.Drawn;
            LineBrush = other.LineBrush;
            LineDownBrush = other.LineDownBrush;
            ElbowBrush = other.ElbowBrush;
            ElbowDownBrush = other.ElbowDownBrush;
            BoxBrush = other.BoxBrush;
        }

        private static bool SameClientData(object labelData, object clientData) =>
            clientData is PlotPoint point ? labelData is PlotPoint other && other.X == point.X && other.Y == point.Y : labelData == clientData;

        private bool RemoveWhere(Func<T, bool> match)
        {
            bool removed = false;
            LabelNode<T> previous = null;
            for (var node = Labels; node != null; node = node.Next)
            {
                if (match(node.Label))
                {
                    removed = true;
                    if (previous != null)
                    {
                        previous.Next = node.Next;
                    }
                    else
                    {
                        Labels = node.Next;
                    }
                }
                else
                {
                    previous = node;
                }
            }

            return removed;
        }
    }
}
