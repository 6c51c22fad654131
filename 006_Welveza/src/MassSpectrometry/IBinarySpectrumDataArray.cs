/*
 * One encoded array: raw bytes plus the float width, compression and array meaning needed to
 * decode ArrayLength values.
 */
namespace Welveza.MassSpectrometry
{
    public interface IBinarySpectrumDataArray
    {
        BinaryDataType BinaryDataType { get; }
        DataArrayType DataArrayType { get; }
        BinaryDataCompressionType CompressionType { get; }

        int ArrayLength { get; }
        byte[] Data { get; }
    }
}
