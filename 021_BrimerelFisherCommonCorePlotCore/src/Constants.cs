namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Angle conversion constants
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Multiplier to convert degrees to radians
        /// </summary>
        public const double DegreesToRadians = 0.017453292519943295;
        /// <summary>
        /// Multiplier to convert radians to degrees
        /// </summary>
        public const double RadiansToDegrees = 57.29577951308232;
    }
}
