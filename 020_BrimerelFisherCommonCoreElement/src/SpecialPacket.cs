using System.Linq;

namespace BrimerelFisher.CommonCore.Element {
    /// <summary>
    /// Describes in extra detail each packet used for analysis.
    /// </summary>
    public class SpecialPacket
    {
        /// <summary>
        /// Gets or sets the mass of the packet.
        /// </summary>
        public double MassTheory { get; set; }

        /// <summary>
        /// Gets or sets the mass from the measurement.
        /// </summary>
        public double MassMeasured { get; set; }

        /// <summary>
        /// Gets or sets the intensity of the packet.
        /// </summary>
        public double IntensityTheory { get; set; }

        /// <summary>
        /// Gets or sets the measured intensity of the measurement.
        /// </summary>
        public double IntensityMeasured { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the measured mass could be matched to
        /// the simulated mass.
        /// </summary>
        public bool Matched { get; set; }

        /// <summary>
        /// Gets or sets the match mode used to match the packets.
        /// </summary>
        public BrimerelFisher.CommonCore.Data.Business.PacketMatchMode MatchMode { get; set; }

        /// <summary>
        /// Gets or sets the index of the closest peak if there is a match to a measured peak.
        /// </summary>
        public int OriginalPeakIndex { get; set; }
    }
}
