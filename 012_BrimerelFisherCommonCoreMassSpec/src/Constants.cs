namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Shared numeric constants
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// Factor to convert degrees to radians
        /// </summary>
        public const double DegreesToRadians = 0.017453292519943295;

        /// <summary>
        /// Factor to convert radians to degrees
        /// </summary>
        public const double RadiansToDegrees = 57.29577951308232;
    }
}
