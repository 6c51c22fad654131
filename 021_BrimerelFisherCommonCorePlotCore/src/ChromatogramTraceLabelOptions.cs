namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Options controlling how peaks on a chromatogram trace are labelled.
    /// </summary>
    public class ChromatogramTraceLabelOptions
    {
        public bool LabelWithTime { get; set; }

        public TimeFormat RetentionTimeFormat { get; set; }

        public bool LabelWithMarkers { get; set; }

        public bool LabelBasePeakValue { get; set; }

        public bool RotateLabels { get; set; }

        public bool BoxLabels { get; set; }

        public int DecimalPlaces { get; set; }

        public double MaximumOffset { get; set; }

        public double LabelThreshold { get; set; }

        public int BasePeakDecimals { get; set; }

        /// <summary>
        /// Defaults: time labels on, two decimal places for time and base peak, and an offset of
        /// 3.5.
        /// </summary>
        public ChromatogramTraceLabelOptions()
        {
            BasePeakDecimals = 2;
            MaximumOffset = 3.5;
            LabelWithTime = true;
            DecimalPlaces = 2;
        }

        /// <summary>
        /// This makes a type safe deep clone of the ChromatogramTraceLabelOptions
        /// </summary>
        /// <returns>A new object of ChromatogramTraceLabelOptions of the same type containing the same values</returns>
        public ChromatogramTraceLabelOptions TypeSafeClone()
        {
            // All members are value types or enums, so a memberwise copy gives an independent
            // object.
            return MemberwiseClone() as ChromatogramTraceLabelOptions;
        }
    }
}
