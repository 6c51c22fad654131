namespace Welveza.I2MS.Database
{
    /// <summary>
    /// An interface to represent each stages ion count for a given scan ID.
    /// </summary>
    public interface IScanIonCount
    {
        /// <summary>
        /// Gets the STORI data group ID.
        /// </summary>
        int StoriGroupId { get; }

        /// <summary>
        /// Gets the scan number.
        /// </summary>
        int ScanNumber { get; }

        /// <summary>
        /// Gets the scan retention time.
        /// </summary>
        double? RetentionTime { get; }

        /// <summary>
        /// Gets the number of ions in this scan.
        /// </summary>
        int Total { get; }

        /// <summary>
        /// Gets the number of ions in the preprocessed stage.
        /// </summary>
        int Preprocessed { get; }

        /// <summary>
        /// Gets the number of ions in the processed stage.
        /// </summary>
        int Processed { get; }

        /// <summary>
        /// Gets the number of ions in the charge assigned stage (the final ion count).
        /// </summary>
        int ChargeAssigned { get; }
    }
}
