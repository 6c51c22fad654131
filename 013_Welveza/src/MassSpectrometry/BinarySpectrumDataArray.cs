/*
 * Immutable record of one encoded data array: the raw bytes plus tags for what the values are, how
 * they are encoded and compressed, and the element count given. Data keeps the caller's array by
 * reference, so later changes to that array show through.
 */
namespace Welveza.MassSpectrometry;

public class BinarySpectrumDataArray : IBinarySpectrumDataArray
{
    public BinarySpectrumDataArray(BinaryDataType binaryDataType, DataArrayType dataArrayType,
        BinaryDataCompressionType compressionType, byte[] data, int arrayLength)
    {
        BinaryDataType = binaryDataType;
        DataArrayType = dataArrayType;
        CompressionType = compressionType;
        Data = data;
        ArrayLength = arrayLength;
    }

    public BinaryDataType BinaryDataType { get; }
    public DataArrayType DataArrayType { get; }
    public BinaryDataCompressionType CompressionType { get; }
    public byte[] Data { get; }

    public int ArrayLength { get; }
}
