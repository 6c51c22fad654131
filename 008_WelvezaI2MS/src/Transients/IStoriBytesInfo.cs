namespace Welveza.I2MS.Transients
{
    /// <summary>
    /// Used to represent the unique bytes of a single scan.
    /// </summary>
    public interface IStoriBytesInfo
    {
        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Gets the format.
        /// </summary>
        StoriBytesFormat Format { get; }

        /// <summary>
        /// Gets the bytes.
        /// </summary>
        byte[] GetBytes();

        /// <summary>
        /// Gets the raw additional data.
        /// </summary>
        IStoriRawAdditionalData GetRawAdditionalData();
    }
}
