namespace Welveza.I2MS.Transients
{
    using System.Collections.Generic;

    /// <summary>
    /// STORI DMT raw additional data.
    /// </summary>
    public interface IStoriRawAdditionalData
    {
        /// <summary>
        /// Gets the scan number.
        /// </summary>
        int ScanNumber { get; }

        /// <summary>
        /// Gets the retention time.
        /// </summary>
        double? RetentionTime { get; }

        /// <summary>
        /// Gets the injection time in seconds.
        /// </summary>
        double InjectionTimeSeconds { get; }

        /// <summary>
        /// Gets the B value.
        /// </summary>
        double B { get; }

        /// <summary>
        /// Gets the C value.
        /// </summary>
        double C { get; }

        /// <summary>
        /// Gets the centroid peaks.
        /// </summary>
        IList<(double Mz, float Intensity)> CentroidPeaks { get; }
    }
}
