namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// info about a profile peak shape and how much of is is report to use.
    /// </summary>
    internal struct ProfilePeakEnvelope
    {
        /// <summary>
        /// Gets or sets the envelope.
        /// </summary>
        public double[] Envelope { get; set; }

        /// <summary>
        /// Gets or sets the index of the valley.
        /// </summary>
        public int ValleyIndex { get; set; }

        /// <summary>
        /// Gets or sets the index of the cutoff.
        /// </summary>
        public int CutoffIndex { get; set; }

        /// <summary>
        /// Gets or sets the envelope deltas.
        /// </summary>
        public double[] EnvelopeDeltas { get; set; }
    }
}
