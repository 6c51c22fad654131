namespace Welveza.IO.TDValidate;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.57.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psi.hupo.org/ms/mzml")]
public class ScanType : ParamGroupType {
    
    private ScanWindowListType scanWindowListField;
    
    private string spectrumRefField;
    
    private string sourceFileRefField;

    private string externalSpectrumIDField;

    private string instrumentConfigurationRefField;
    
    /// <remarks/>
    public ScanWindowListType scanWindowList {
        get {
            return this.scanWindowListField;
        }
        set {
            this.scanWindowListField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string spectrumRef {
        get {
            return this.spectrumRefField;
        }
        set {
            this.spectrumRefField = value;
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
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string externalSpectrumID {
        get {
            return this.externalSpectrumIDField;
        }
        set {
            this.externalSpectrumIDField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="IDREF")]
    public string instrumentConfigurationRef {
        get {
            return this.instrumentConfigurationRefField;
        }
        set {
            this.instrumentConfigurationRefField = value;
        }
    }
}
