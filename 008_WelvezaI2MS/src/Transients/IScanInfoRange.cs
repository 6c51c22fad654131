namespace Welveza.I2MS.Transients
{
    /// <summary>
    /// An interface to represent a scan information range.
    /// </summary>
    public interface IScanInfoRange
    {
        /// <summary>
        /// Gets the scan filter.
        /// </summary>
        string ScanFilter { get; }

        /// <summary>
        /// Gets the start.
        /// </summary>
        int Start { get; }

        /// <summary>
        /// Gets the end.
        /// </summary>
        int End { get; }
    }
}
