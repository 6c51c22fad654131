using System;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// This class handles the concept of deciding when and where to autolabel peaks when connected or WideHistogram
    /// </summary>
    class ConnectedLineLabeler
    {


        /// <summary>
        /// Gets or sets the number of automatic labels plotted
        /// </summary>
        public int LabelsPlotted { get; set; }
        /// <summary>
        /// Data source read by index; the labeler only reads from it to compare neighbouring Y
        /// values and to fetch the apex intensity.
        /// </summary>
        readonly IXYData _data;
        private double _minimumLabelIntensity;
        private double _absMinimumLabelIntensity;
        /// <summary>
        /// Index of the point handled on the previous call; -1 means no point has been seen yet, so
        /// the first call can only set this and never labels.
        /// </summary>
        private int _previous = -1;
        private bool _labelsRequired;
        private IConnectedPlotAutoLabelSupport _labelSupport;
        /// <summary>
        /// True while successive points keep moving away from the baseline; a label is considered
        /// only on the first call after this run ends.
        /// </summary>
        private bool _goingUp;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectedLineLabeler"/> class.
        /// </summary>
        /// <param name="labelsRequired">if set to <c>true</c> [labels required].</param>
        /// <param name="labelSupport">The label support.</param>
        /// <param name="minimumLabelIntensity">Minimum intensity for label.</param>
        /// <param name="maxPeakLabels">Maximum number of peak labels per cursor region.</param>
        /// <param name="data">The data.</param>
        public ConnectedLineLabeler(bool labelsRequired, IConnectedPlotAutoLabelSupport labelSupport, double minimumLabelIntensity, int maxPeakLabels, IXYData data)
        {
            _minimumLabelIntensity = minimumLabelIntensity;
            // Stored as a magnitude so the threshold works the same for positive and all-negative
            // traces, e.g. a minimum of -500 still requires |intensity| >= 500.
            _absMinimumLabelIntensity = Math.Abs(_minimumLabelIntensity);
            _data = data;
            _labelSupport = labelSupport;
            _labelsRequired = labelsRequired;
            MaxPeakLabels = maxPeakLabels;
        }

        /// <summary>
        /// Gets the label support.
        /// </summary>
        /// <value>The label support.</value>
        public IConnectedPlotAutoLabelSupport LabelSupport { get { return _labelSupport; } }

        /// <summary>
        /// Gets a value indicating whether [labels required].
        /// </summary>
        /// <value><c>true</c> if [labels required]; otherwise, <c>false</c>.</value>
        public bool LabelsRequired { get { return _labelsRequired; } }

        /// <summary>
        /// Gets the minimum intensity for labelling.
        /// </summary>
        /// <value>The minimum label intensity.</value>
        public double MinimumLabelIntensity { get { return _minimumLabelIntensity; } }

        /// <summary>
        /// Gets or sets the maximum number of peak labels per cursor region.
        /// </summary>
        /// <value>Maximum peak labels.</value>
        public int MaxPeakLabels { get; set; }

        /// <summary>
        /// Labels the should be done.
        /// </summary>
        /// <param name="intensity">The intensity.</param>
        /// <returns><c>true</c> if label needs to be drawn.</returns>
        public bool LabelShouldBeDrawn(double intensity)
        {
            // Both the intensity threshold and the label budget must hold; once LabelsPlotted
            // reaches MaxPeakLabels no further label is drawn, and a MaxPeakLabels of zero or less
            // never draws one.
            return Math.Abs(intensity)>= _absMinimumLabelIntensity && LabelsPlotted < MaxPeakLabels;
        }

        /// <summary>
        /// Gets or sets a value indicating whether all values from the data provider are negative
        /// </summary>
        public bool AllDataNegative { get; set; }

        /// <summary>
        /// Considers the label.
        /// </summary>
        /// <param name="indexRange">The index range.</param>
        /// <param name="x">The current plotted point position.</param>
        /// <param name="y">The last plotted y range at this point.</param>
        /// <param name="lastApexY">The y location near the last apex position passed.</param>
        public void ConsiderAutomatedLabel(Tuple<int, int> indexRange, int x, Tuple<int, int> y, int lastApexY)
        {
            // When labels are not required, _previous and _goingUp are left untouched, so the peak
            // tracking state only advances while labelling is on.
            if (_labelsRequired)
            {
                // For positive data the highest index of the pixel's range is tracked, since that
                // is where the largest value sits.
                int indexToLabel = indexRange.Item2;

                if (_previous >= 0)
                {
                    double intensity = _data.Y(_previous);
                    bool inFallingEdge;
                    // For all-negative data peaks point downward, so the lowest index is tracked
                    // and a smaller value counts as moving toward the peak.
                    if (AllDataNegative)
                    {
                        inFallingEdge = _data.Y(indexRange.Item1) < intensity;
                        indexToLabel = indexRange.Item1;
                    }
                    else
                    {
                        inFallingEdge = _data.Y(indexRange.Item2) > intensity;
                    }
                    // A strict comparison is used: a flat step (equal values) ends the rise and is
                    // treated as the apex.
                    if (inFallingEdge)
                    {
                        _goingUp = true;
                    }
                    else if (_goingUp) //we've hit the apex
                    {
                        double valueAtApex = _data.Y(_previous);
                        ConsiderLabel(valueAtApex, x, y, ref lastApexY);
                        // Reset so a plateau or falling edge does not label the same apex again; a
                        // new rise must begin first.
                        _goingUp = false;
                    }
                }
                else
                {
                    _goingUp = false;
                }
                // Updated on every call, including when labelling is skipped by the threshold, so
                // comparisons always use the immediately preceding pixel.
                _previous = indexToLabel;
            }
        }

        /// <summary>
        /// x, y and lastApexY describe the previously plotted pixel, which is where the apex found
        /// by the caller was drawn.
        /// </summary>
        private void ConsiderLabel(double intensity, int x, Tuple<int, int> y, ref int lastApexY)
        {
            if (LabelShouldBeDrawn(intensity))
            {
                // Negative peaks hang down, so the label is placed at the larger of the two line
                // ends in screen Y; positive peaks use the apex Y passed in by the plotter.
                int yLoc = AllDataNegative ? Math.Max(y.Item1, y.Item2) : lastApexY;
                // The label support may advance this counter, for example by more than one or not
                // at all, so its returned value replaces LabelsPlotted.
                int positionOfLabel = LabelsPlotted;
                LabelSupport.CreateAutomaticLabel(x, y.Item2, yLoc, _previous, ref positionOfLabel, intensity, AllDataNegative);
                LabelsPlotted = positionOfLabel;
            }
        }
    }
}
