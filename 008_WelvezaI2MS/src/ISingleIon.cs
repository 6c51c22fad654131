namespace Welveza.I2MS
{
    /// <summary>
    /// An interface to represent a standard single ion.
    /// </summary>
    public interface ISingleIon : IMzSlope, IHasMz
    {
        /// <summary>
        /// Gets the unique STORI data group ID.
        /// </summary>
        int StoriGroupId { get; }

        /// <summary>
        /// Gets the scan number.
        /// </summary>
        int ScanNumber { get; }

        /// <summary>
        /// Gets the ion number.
        /// </summary>
        int IonNumber { get; }

        /// <summary>
        /// Gets the time of birth.
        /// </summary>
        double? TimeOfBirth { get; }

        /// <summary>
        /// Gets the time of death.
        /// </summary>
        double? TimeOfDeath { get; }

        /// <summary>
        /// Gets the r-squared.
        /// </summary>
        double? RSquared { get; }

        /// <summary>
        /// Gets a value indicating whether [is multi ion product].
        /// </summary>
        bool IsMultiIonProduct { get; }

        /// <summary>
        /// Gets the inverse injection time in seconds.
        /// </summary>
        double InverseInjectionTimeSeconds { get; }

        /// <summary>
        /// Gets the frequency correction m/z distance.
        /// </summary>
        double? FrequencyCorrectionMzDistance { get; }
    }
}
