namespace Welveza.I2MS.Transients
{
    /// <summary>
    /// An enum to represent the format of STORI bytes.
    /// </summary>
    public enum StoriBytesFormat
    {
        /// <summary>
        /// The bytes are a flat buffer.
        /// </summary>
        FlatBuffer = 0,

        /// <summary>
        /// The bytes are embedded in a raw file.
        /// </summary>
        EmbeddedRaw = 1,

        /// <summary>
        /// Another name for <see cref="FlatBuffer"/>.
        /// </summary>
        Flatbuffers = FlatBuffer,

        /// <summary>
        /// Another name for <see cref="EmbeddedRaw"/>.
        /// </summary>
        StoriRaw = EmbeddedRaw,
    }
}
