namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The base mode of the plot data
    /// </summary>
    public enum BaseMode
    {
        /// <summary>
        /// The largest intensity of the data displayed
        /// </summary>
        LargestDisplayed,

        /// <summary>
        /// The largest intensity of the data 
        /// </summary>
        LargestData,

        /// <summary>
        /// The data that is displayed.  This is a mix between base and zoom
        /// </summary>
        LargestAltRange
    };

    /// <summary>
    /// Groups the settings that decide how intensities are scaled: the base mode, the normal
    /// display mode, and the scale limits as both absolute values and percentages.
    /// </summary>
    internal struct ScalingInfo
    {
        public BaseMode baseMode;

        /// <summary>
        /// Chooses between percent-of-base, absolute and auto-zero display.
        /// </summary>
        public NormalMode _normalMode;

        /// <summary>
        /// Absolute lower and upper scale limits.
        /// </summary>
        public double _scaleMinimum;

        public double _scaleMaximum;
        /// <summary>
        /// The same limits as percentages, used alongside the base value.
        /// </summary>
        public double _scaleMinPercent;
        public double _scaleMaxPercent;
        public double _scaleBase;
    };

    /// <summary>
    /// The mode to use when displaying Normal data.  This is a public enumeration
    /// </summary>
    public enum NormalMode
    {
        /// <summary>
        /// Display the data as a percentage of the Mode setting
        /// </summary>
        PercentBase,

        /// <summary>
        /// Display as an absolute value
        /// </summary>
        Absolute,

        /// <summary>
        /// Auto Zero
        /// </summary>
        AutoZero
    };
}
