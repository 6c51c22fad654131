namespace Welveza.I2MS.Transients
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An interface to implement a STORI bytes provider.
    /// </summary>
    public interface IStoriBytesProvider : IDisposable
    {
        /// <summary>
        /// Confirms valid data in this object to be read.
        /// </summary>
        void ConfirmValidData();

        /// <summary>
        /// Gets the file count in this object.
        /// </summary>
        /// <returns>The number of STORI bytes wrappers with bytes of data to be read in this object.</returns>
        int GetFileCount();

        /// <summary>
        /// Gets the STORI bytes.
        /// </summary>
        /// <param name="shouldInclude">A function to filter the STORI bytes provider file path output.</param>
        /// <returns>An enumerable of STORI bytes wrapper.</returns>
        IEnumerable<IStoriBytesInfo> GetStoriBytes(Func<string, bool> shouldInclude = null);

        /// <summary>
        /// Gets the scan information ranges.
        /// </summary>
        /// <returns>All ranges of scan number to scan information.</returns>
        ICollection<IScanInfoRange> GetScanInfoRanges();

        /// <summary>
        /// Gets the date that this data was acquired.
        /// </summary>
        DateTime? DateAcquired { get; }
    }
}
