namespace Welveza.IO.Pcml11;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class pcsDataSetMetadataSampleProcessingFixedModification {
    
    private string modificationSourceIDField;
    
    private int modificationIDField;
    
    private string aminoAcidField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string modificationSourceID {
        get {
            return this.modificationSourceIDField;
        }
        set {
            this.modificationSourceIDField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int modificationID {
        get {
            return this.modificationIDField;
        }
        set {
            this.modificationIDField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string aminoAcid {
        get {
            return this.aminoAcidField;
        }
        set {
            this.aminoAcidField = value;
        }
    }
}
