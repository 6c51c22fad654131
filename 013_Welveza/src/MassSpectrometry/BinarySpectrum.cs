/*
 * Collects the binary data arrays of one spectrum together with its peak data type, and
 * AddDataArray builds and appends each entry in call order. DataArrays has a setter, so a caller
 * can replace the list that the method appends to.
 */
namespace Welveza.MassSpectrometry;

public class BinarySpectrum : IBinarySpectrum
{
    public BinarySpectrum()
    {
        DataArrays = new List<IBinarySpectrumDataArray>();
    }

    public PeakDataType PeakDataType { get; set; }
    public ICollection<IBinarySpectrumDataArray> DataArrays { get; set; }

    public IBinarySpectrumDataArray AddDataArray(DataArrayType dataArrayType, BinaryDataType binaryDataType, byte[] data,
        int arrayLength = 0, BinaryDataCompressionType compression = BinaryDataCompressionType.None)
    {
        var dataArray = new BinarySpectrumDataArray(binaryDataType, dataArrayType, compression, data, arrayLength);
        DataArrays.Add(dataArray);
        return dataArray;
    }
}
