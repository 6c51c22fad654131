namespace Welveza.SpectralProcessing
{
    /// <summary>
    /// A scan precursor
    /// </summary>
    public class ScanPrecursor : IScanPrecursor
    {
        /// <summary>
        /// Create an instance
        /// </summary>
        /// <param name="fragmentationMethodId"></param>
        public ScanPrecursor(string fragmentationMethodId)
        {
            // Target m/z, energies and laser power stay unset until assigned; the nullable
            // energies then count as unknown when precursors are matched.
            FragmentationMethodId = fragmentationMethodId;
        }

        /// <summary>
        /// TargetMz is the value the precursor tolerance compares and the value written into filter
        /// text; the monoisotopic m/z and charge take no part in matching.
        /// </summary>
        public double TargetMz { get; set; }
        public double MonoisotopicMz { get; set; }
        public int Charge { get; set; }
        public double IsolationWindowLowerOffset { get; set; }
        public double IsolationWindowUpperOffset { get; set; }

        /// <summary>
        /// The source of the dissociation method information
        /// </summary>
        public string FragmentationMethodId { get; set; }

        /// <summary>
        /// The decimal collision energy as it was observed on the fragmentation tile. For example, IRMPD.
        /// </summary>
        public double? CollisionEnergy { get; set; }

        /// <summary>
        /// The decimal reaction time as it was observed on the fragmentation tile. For example, ETD.
        /// </summary>
        public double? ReactionTime { get; set; }
        /// <summary>
        /// The decimal laser power percentage as it was observed on the fragmentation tile. For example, IRMPD laser irradiation.
        /// </summary>
        public double? LaserPower { get; set; }
    }
}
