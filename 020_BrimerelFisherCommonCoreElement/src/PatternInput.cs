namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// The pattern input.
    /// </summary>
    public class PatternInput : IPatternInput
    {
        /// <summary>
        /// Gets or sets the baseline.
        /// </summary>
        /// <value>
        /// The baseline.
        /// </value>
        public double Baseline { get; set; }

        /// <summary>
        /// Gets or sets the noise.
        /// </summary>
        /// <value>
        /// The noise.
        /// </value>
        public double Noise { get; set; }

        /// <summary>
        /// Gets or sets the intensity.
        /// </summary>
        /// <value>
        /// The intensity.
        /// </value>
        public double Intensity { get; set; }

        /// <summary>
        /// Gets or sets the mass.
        /// </summary>
        /// <value>
        /// The mass.
        /// </value>
        public double Mass { get; set; }

        /// <summary>
        /// Gets or sets the resolution.
        /// </summary>
        /// <value>
        /// The resolution.
        /// </value>
        public int Resolution { get; set; }

    }
}
