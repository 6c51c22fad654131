namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The class to return the result of a hit test on a calibration curve.
    /// </summary>
    public class CalibrationCurveHitTestResult
    {
        /// <summary>
        /// Hit is false when the click missed every symbol; the other values then keep their
        /// defaults.
        /// </summary>
        private bool _hit;

        private double amount;

        private double response;

        private string key;

        private string peakKey;

        /// <summary>
        /// Gets or sets: true if the mouse was pressed over a symbol.  Next, find out which symbol
        /// by using the Key property.
        /// </summary>
        public bool Hit
        {
            get => _hit;
            set => _hit = value;
        }

        /// <summary>
        /// Gets or sets the amount. The level of the amount of the symbol that has been tested.
        /// </summary>
        public double Amount { get => amount; set => amount = value; }

        /// <summary>
        /// Gets or sets the response. The response of the symbol that has been tested.
        /// </summary>
        public double Response { get => response; set => response = value; }

        /// <summary>
        /// Gets or sets the key. The key of the amount of the symbol that has been tested.
        /// </summary>
        public string Key { get => key; set => key = value; }

        /// <summary>
        /// Gets or sets the PeakKey. The PeakKey of the amount of the symbol that has been tested.
        /// </summary>
        public string PeakKey { get => peakKey; set => peakKey = value; }
    }
}
