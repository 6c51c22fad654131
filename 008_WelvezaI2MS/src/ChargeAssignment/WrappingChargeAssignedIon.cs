namespace Welveza.I2MS.ChargeAssignment
{
    /// <summary>
    /// A wrapper for a single ion, typically used in rolling sequences.
    /// </summary>
    public class WrappingChargeAssignedIon : IChargeAssignedIon
    {
        /// <summary>
        /// The wrapped ion must not be null, since every delegated member dereferences it with no
        /// check.
        /// </summary>
        private ISingleIon _ion;

        /// <summary>
        /// Initializes a new instance of the <see cref="WrappingChargeAssignedIon" /> class.
        /// </summary>
        /// <param name="ion">The ion.</param>
        /// <param name="charge">The assigned charge for the ion.</param>
        /// <param name="intensity">The assigned intensity for the ion.</param>
        /// <param name="chargeScore">The score applied to the chosen charge.</param>
        public WrappingChargeAssignedIon(ISingleIon ion, int charge, double intensity = 1, double chargeScore = 0)
        {
            // Ion data is read through the wrapped ion on every access rather than copied, so
            // later changes to that ion show up here.
            _ion = ion;
            // Charge and ChargeScore stay settable so a charge can be reassigned later without
            // creating a new wrapper.
            Charge = charge;
            ChargeScore = chargeScore;

            // The same intensity goes to both m/z and mass intensity; there is no separate value
            // for either, and both default to 1 when none is given.
            MzIntensity = intensity;
            // Mass is recomputed from Mz and Charge on each read, so changing Charge changes Mass
            // but leaves MassIntensity as it is.
            MassIntensity = intensity;
        }

        /// <summary>
        /// Gets the Scan Number;
        /// </summary>
        public int ScanNumber => _ion.ScanNumber;

        /// <summary>
        /// Gets the ion number.
        /// </summary>
        public int IonNumber => _ion.IonNumber;

        /// <summary>
        /// Gets the mass.
        /// </summary>
        public double Mass => Tools.ProteomicsUtility.ConvertMzToMass(Mz, Charge);

        /// <summary>
        /// Gets the charge.
        /// </summary>
        public int Charge { get; set; }

        /// <summary>
        /// Gets the score of the charge.
        /// </summary>
        public double ChargeScore { get; set; }

        /// <summary>
        /// Gets the mz intensity.
        /// </summary>
        public double MzIntensity { get; }

        /// <summary>
        /// Gets the mass intensity.
        /// </summary>
        public double MassIntensity { get; }

        /// <summary>
        /// Gets the mz.
        /// </summary>
        public double Mz => _ion.Mz;

        /// <summary>
        /// Gets the slope.
        /// </summary>
        public double Slope => _ion.Slope;

        /// <summary>
        /// Gets the time of birth.
        /// </summary>
        public double? TimeOfBirth => _ion.TimeOfBirth;

        /// <summary>
        /// Gets the time of death.
        /// </summary>
        public double? TimeOfDeath => _ion.TimeOfDeath;

        /// <summary>
        /// Gets the unique STORI group ID.
        /// </summary>
        public int StoriGroupId => _ion.StoriGroupId;

        /// <summary>
        /// Gets the r-squared.
        /// </summary>
        public double? RSquared => _ion.RSquared;

        /// <summary>
        /// Gets a value indicating whether [is multi ion product].
        /// </summary>
        public bool IsMultiIonProduct => _ion.IsMultiIonProduct;

        /// <summary>
        /// Gets the inverse injection time in seconds.
        /// </summary>
        public double InverseInjectionTimeSeconds => _ion.InverseInjectionTimeSeconds;

        /// <summary>
        /// Gets the frequency correction m/z distance.
        /// </summary>
        public double? FrequencyCorrectionMzDistance => _ion.FrequencyCorrectionMzDistance;
    }
}
