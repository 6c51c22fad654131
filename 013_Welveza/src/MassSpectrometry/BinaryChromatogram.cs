/*
 * Holds the binary data arrays of one chromatogram trace. AddDataArray tags the bytes with their
 * value type, encoding, compression and element count, wraps them in a BinarySpectrumDataArray,
 * appends it to DataArrays in call order and returns it.
 */
namespace Welveza.MassSpectrometry;

public class BinaryChromatogram : IBinaryChromatogram
{
    public BinaryChromatogram(ChromatogramTraceType traceType)
    {
        TraceType = traceType;
        DataArrays = new List<IBinarySpectrumDataArray>();
    }
    
    public ChromatogramTraceType TraceType { get; }

    public ICollection<IBinarySpectrumDataArray> DataArrays { get; }

    public IBinarySpectrumDataArray AddDataArray(DataArrayType dataArrayType, BinaryDataType binaryDataType, byte[] data,
        int arrayLength = 0, BinaryDataCompressionType compression = BinaryDataCompressionType.None)
    {
        var dataArray = new BinarySpectrumDataArray(binaryDataType, dataArrayType, compression, data, arrayLength);
        DataArrays.Add(dataArray);
        return dataArray;
    }
}
