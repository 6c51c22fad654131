namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Container of masses / abundances that are generic and not tied to the DataInternal code.
    /// Since DataInternal doesn't have these!
    /// </summary>
    public class SimplePacket
    {
        /// <summary>
        /// Gets or sets the mass.
        /// </summary>
        public double Mass { get; set; }

        /// <summary>
        /// Gets or sets the intensity.
        /// </summary>
        public double Intensity { get; set; }

        // index in combined data of the data packet this packet came from
        // e.g. so the caller can get any baseline/noise/SD
        /// <summary>
        /// Gets the original data index.
        /// </summary>
        public int OriginalDataIndex { get; internal set; }
    }
}
