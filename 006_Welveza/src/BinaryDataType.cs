/*
 * Names the floating-point width of a binary array; each value is its bit count.
 */
namespace Welveza
{
    public enum BinaryDataType
    {
        Float32Bit = 32,
        Float64Bit = 64,

        Float32 = Float32Bit,
        Float = Float32Bit,
        Single = Float32Bit,
        Float64 = Float64Bit,
        Double = Float64Bit
    }
}
