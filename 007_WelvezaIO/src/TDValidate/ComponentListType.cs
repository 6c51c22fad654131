namespace Welveza.IO.TDValidate;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.57.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psi.hupo.org/ms/mzml")]
public class ComponentListType {
    
    private SourceComponentType[] sourceField;
    
    private AnalyzerComponentType[] analyzerField;
    
    private DetectorComponentType[] detectorField;
    
    private string countField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("source")]
    public SourceComponentType[] source {
        get {
            return this.sourceField;
        }
        set {
            this.sourceField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("analyzer")]
    public AnalyzerComponentType[] analyzer {
        get {
            return this.analyzerField;
        }
        set {
            this.analyzerField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("detector")]
    public DetectorComponentType[] detector {
        get {
            return this.detectorField;
        }
        set {
            this.detectorField = value;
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
}
