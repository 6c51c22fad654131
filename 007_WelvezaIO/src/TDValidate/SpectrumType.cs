using Welveza.MassSpectrometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welveza.IO.TDValidate;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.57.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psi.hupo.org/ms/mzml")]
public class SpectrumType : ParamGroupType, IBinarySpectrum
{
    private ScanListType scanListField;
    
    private PrecursorListType precursorListField;
    
    private ProductListType productListField;
    
    private BinaryDataArrayListType binaryDataArrayListField;
    
    private string idField;
    
    private string spotIDField;
    
    private string indexField;
    
    private int defaultArrayLengthField;
    
    private string dataProcessingRefField;
    
    private string sourceFileRefField;
    
    /// <remarks/>
    public ScanListType scanList {
        get {
            return this.scanListField;
        }
        set {
            this.scanListField = value;
        }
    }
    
    /// <remarks/>
    public PrecursorListType precursorList {
        get {
            return this.precursorListField;
        }
        set {
            this.precursorListField = value;
        }
    }
    
    /// <remarks/>
    public ProductListType productList {
        get {
            return this.productListField;
        }
        set {
            this.productListField = value;
        }
    }

    /// <remarks/>
    public BinaryDataArrayListType binaryDataArrayList {
        get {
            return this.binaryDataArrayListField;
        }
        set {
            this.binaryDataArrayListField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string id {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string spotID {
        get {
            return this.spotIDField;
        }
        set {
            this.spotIDField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="nonNegativeInteger")]
    public string index {
        get {
            return this.indexField;
        }
        set {
            this.indexField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int defaultArrayLength {
        get {
            return this.defaultArrayLengthField;
        }
        set {
            this.defaultArrayLengthField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="IDREF")]
    public string dataProcessingRef {
        get {
            return this.dataProcessingRefField;
        }
        set {
            this.dataProcessingRefField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="IDREF")]
    public string sourceFileRef {
        get {
            return this.sourceFileRefField;
        }
        set {
            this.sourceFileRefField = value;
        }
    }

    public PeakDataType PeakDataType 
        => this.cvParam.Any(x => x.accession == "MS:1000127")
        ? PeakDataType.Centroid
        : this.cvParam.Any(x => x.accession == "MS:1000128")
        ? PeakDataType.Profile
        : throw new TopDownException("Unknown peak data type.");

    public System.Collections.Generic.ICollection<IBinarySpectrumDataArray> DataArrays 
        => this.binaryDataArrayList.binaryDataArray;
}
