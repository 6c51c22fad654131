namespace Welveza.SpectralProcessing
{
    /// <summary>
    /// Scan precursor filter info for filtering
    /// </summary>
    public class ScanFilterPrecursor : IScanFilterPrecursor
    {
        /// <summary>
        /// Create a scan filter precursor
        /// </summary>
        /// <param name="fragmentationMethodId"></param>
        /// <param name="targetMz"></param>
        /// <param name="collisionEnergy"></param>
        /// <param name="reactionTime"></param>
        public ScanFilterPrecursor(string fragmentationMethodId, double targetMz, double? collisionEnergy = null, double? reactionTime = null)
        {
            // A null collision energy or reaction time leaves that property unconstrained when
            // precursors are matched.
            CollisionEnergy = collisionEnergy;
            FragmentationMethodId = fragmentationMethodId;
            TargetMz = targetMz;
            ReactionTime = reactionTime;
        }

        /// <summary>
        /// Create a scan filter precursor from an <see cref="IScanPrecursor"/>
        /// </summary>
        /// <param name="observedPrecursor"></param>
        public ScanFilterPrecursor(IScanPrecursor observedPrecursor)
        {
            // The laser power is copied only here; the other constructor leaves it null, which
            // makes it match any laser power.
            CollisionEnergy = observedPrecursor.CollisionEnergy;
            FragmentationMethodId = observedPrecursor.FragmentationMethodId;
            TargetMz = observedPrecursor.TargetMz;
            ReactionTime = observedPrecursor.ReactionTime;
            LaserPower = observedPrecursor.LaserPower;
        }

        /// <summary>
        /// Collision energies filter
        /// </summary>
        public double? CollisionEnergy { get; set; }

        /// <summary>
        /// Dissociation method filter
        /// </summary>
        public string FragmentationMethodId { get; set; }

        /// <summary>
        /// Target m/z value
        /// </summary>
        public double TargetMz { get; }

        /// <summary>
        /// Reaction time filter in milliseconds
        /// </summary>
        public double? ReactionTime { get; set; }

        /// <summary>
        /// Laser power percentage 
        /// </summary>
        public double? LaserPower { get; set; }
    }
}
