namespace Welveza.IO.TDValidate;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.57.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psi.hupo.org/ms/mzml")]
public class SpectrumListType {
    
    private SpectrumType[] spectrumField;
    
    private string countField;
    
    private string defaultDataProcessingRefField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("spectrum")]
    public SpectrumType[] spectrum {
        get {
            return this.spectrumField;
        }
        set {
            this.spectrumField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="nonNegativeInteger")]
    public string count {
        get {
            return this.countField;
        }
        set {
            this.countField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="IDREF")]
    public string defaultDataProcessingRef {
        get {
            return this.defaultDataProcessingRefField;
        }
        set {
            this.defaultDataProcessingRefField = value;
        }
    }
}
