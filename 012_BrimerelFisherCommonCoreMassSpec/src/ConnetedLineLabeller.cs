/*
 * Finds local peaks among the tallest-per-column indices fed in by the plotter and asks the label
 * support to label those within the intensity and count limits. A peak is the previous index when
 * the series was rising and the current one is not higher. _previous and _goingUp persist between
 * calls for the life of the instance.
 */
namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    internal class ConnetedLineLabeller
    {
        private readonly IXYData _data;
        private readonly bool _labelsRequired;
        private readonly IConnectedPlotAutoLabelSupport _labelSupport;
        private readonly double _minimumLabelIntensity;
        private bool _goingUp;
        /// <summary>
        /// -1 means no index has been seen yet, so the first call only records its index.
        /// </summary>
        private int _previous = -1;

        public ConnetedLineLabeller(bool labelsRequired, IConnectedPlotAutoLabelSupport labelSupport,
            double minimumLabelIntensity, int maxPeakLabels, IXYData data)
        {
            _minimumLabelIntensity = minimumLabelIntensity;
            _data = data;
            _labelSupport = labelSupport;
            _labelsRequired = labelsRequired;
            MaxPeakLabels = maxPeakLabels;
        }

        public int LabelsPlotted { get; set; }

        public bool LabelsRequired => _labelsRequired;

        public IConnectedPlotAutoLabelSupport LabelSupport => _labelSupport;

        public int MaxPeakLabels { get; set; }

        public double MinimumLabelIntensity => _minimumLabelIntensity;

        /// <summary>
        /// Compares raw Y values. Over three calls, Y values 5, 8, 6 mark rising at 8 and label the
        /// 8 point on the call for 6; a plateau 5, 8, 8 labels the first 8. x and y are the
        /// coordinates the caller holds for the previous column.
        /// </summary>
        public void ConsiderAutomatedLabel(int tallest, int x, int y, ref int lastApexY)
        {
            if (!_labelsRequired)
            {
                return;
            }

            if (_previous >= 0)
            {
                if (_data.Y(tallest) > _data.Y(_previous))
                {
                    _goingUp = true;
                }
                else if (_goingUp)
                {
                    var useIntensity = _data.Y(_previous);
                    ConsiderLabel(tallest, useIntensity, x, y, ref lastApexY);
                    _goingUp = false;
                }
            }
            else
            {
                _goingUp = false;
            }

            _previous = tallest;
        }

        /// <summary>
        /// Requires both the minimum intensity and room under the cap. LabelsPlotted is counted
        /// against the cap, and CreateAutomaticLabel can raise it through its ref count.
        /// </summary>
        public bool LabelShouldBeDrawn(double intensity)
        {
            return intensity >= MinimumLabelIntensity && LabelsPlotted < MaxPeakLabels;
        }

        private void ConsiderLabel(int tallest, double intensity, int x, int y, ref int coordinateYAtLastApex)
        {
            if (!LabelShouldBeDrawn(intensity))
            {
                return;
            }

            var numberDrawn = LabelsPlotted;
            LabelSupport.CreateAutomaticLabel(x, y, ref coordinateYAtLastApex, _previous, ref numberDrawn, tallest, intensity);
            LabelsPlotted = numberDrawn;
        }
    }
}
