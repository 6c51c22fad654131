namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// The simple MS-MS packet container of masses.
    /// </summary>
    public class SimplePacketMsMs
    {
        /// <summary>
        /// Gets or sets the mass.
        /// </summary>
        public double Mass { get; set; }

        /// <summary>
        /// Gets or sets the intensity.
        /// </summary>
        public double Intensity { get; set; }

        /// <summary>
        /// Gets or sets the noise.
        /// </summary>
        public double Noise { get; set; }

        /// <summary>
        /// Instantiates a new instance of the <see cref="SimplePacketMsMs"/> class.
        /// </summary>
        /// <param name="mass">
        /// The mass.
        /// </param>
        /// <param name="intensity">
        /// The intensity.
        /// </param>
        /// <param name="noise">
        /// The noise.
        /// </param>
        public SimplePacketMsMs(double mass, double intensity, double noise)
        {
            // Values are stored as given, with no range check.
            Mass = mass;
            Intensity = intensity;
            Noise = noise;
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="SimplePacketMsMs"/> class.
        /// Default constructor for use by serialisation engines.
        /// </summary>
        public SimplePacketMsMs()
        {
        }
    }
}
