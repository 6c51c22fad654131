namespace Welveza
{
    /// <summary>
    /// The values equal the bit width, so a byte width is the value divided by eight.
    /// </summary>
    public enum BinaryDataType
    {
        Float32Bit = 32,
        Float64Bit = 64
    }
}
