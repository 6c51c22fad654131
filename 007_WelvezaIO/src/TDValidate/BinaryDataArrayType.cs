using Welveza.MassSpectrometry;

namespace Welveza.IO.TDValidate;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.57.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psi.hupo.org/ms/mzml")]
public class BinaryDataArrayType : ParamGroupType, IBinarySpectrumDataArray
{
    private byte[] binaryField;
    
    private string arrayLengthField;
    
    private string encodedLengthField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
    public byte[] binary {
        get {
            return this.binaryField;
        }
        set {
            this.binaryField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="nonNegativeInteger")]
    public string arrayLength {
        get {
            return this.arrayLengthField;
        }
        set {
            this.arrayLengthField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="nonNegativeInteger")]
    public string encodedLength {
        get {
            return this.encodedLengthField;
        }
        set {
            this.encodedLengthField = value;
        }
    }

    // The array's kind, encoding and compression are read back from its cvParams (the accessions
    // TDValidateUtility writes).
    private bool Has(string accession) => this.cvParam?.Any(x => x?.accession == accession) == true;

    public BinaryDataType BinaryDataType
        => Has("MS:1000523") ? BinaryDataType.Double
        : Has("MS:1000521") ? BinaryDataType.Single
        : throw new TopDownException("Unknown binary data type.");

    public BinaryDataCompressionType CompressionType
        => Has("MS:1000574") ? BinaryDataCompressionType.ZlibCompression
        : Has("MS:1002312") ? BinaryDataCompressionType.MSNumpressLinearPrediction
        : Has("MS:1002313") ? BinaryDataCompressionType.MSNumpressPositiveInteger
        : Has("MS:1002314") ? BinaryDataCompressionType.MSNumpressShortLoggedFloat
        : Has("MS:1002746") ? BinaryDataCompressionType.MSNumpressLinearPredictionZlib
        : Has("MS:1002747") ? BinaryDataCompressionType.MSNumpressPositiveIntegerZlib
        : Has("MS:1002748") ? BinaryDataCompressionType.MSNumpressShortLoggedFloatZlib
        : BinaryDataCompressionType.NoCompression;

    public DataArrayType DataArrayType
        => Has("MS:1000514") ? DataArrayType.MzArray
        : Has("MS:1000515") ? DataArrayType.IntensityArray
        : Has("MS:1002742") ? DataArrayType.NoiseArray
        : Has("MS:1002530") ? DataArrayType.BaselineArray
        : Has("MS:1002529") ? DataArrayType.ResolutionArray
        : Has("MS:1002743") ? DataArrayType.NoiseMz
        : Has("MS:1002744") ? DataArrayType.NoiseIntensity
        : Has("MS:1002745") ? DataArrayType.NoiseBaseline
        : DataArrayType.NonStandardDataArray;

    public int ArrayLength => string.IsNullOrEmpty(this.arrayLength) ? 0 : int.Parse(this.arrayLength);

    public byte[] Data => this.binary;
}
