namespace Welveza.I2MS.Database
{
    /// <summary>
    /// An interface to represent a I2MS data group.
    /// </summary>
    public interface IStoriGroup
    {
        /// <summary>
        /// Gets the path to the file, this object was originally created to represent.
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// Gets the scan count.
        /// </summary>
        int ScanCount { get; }

        /// <summary>
        /// Gets the number of scans to offset this file by when creating new scans in a 
        /// combined dataset (each STORI group represents an MS file).
        /// </summary>
        int Offset { get; }
    }
}
