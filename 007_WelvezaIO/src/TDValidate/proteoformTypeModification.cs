namespace Welveza.IO.TDValidate;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.57.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.topdownproteomics.org/ms/pvml")]
public class proteoformTypeModification {
    
    private string modificationSourceIDField;
    
    private int modificationIDField;
    
    private int locationIndexField;
    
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
    public int locationIndex {
        get {
            return this.locationIndexField;
        }
        set {
            this.locationIndexField = value;
        }
    }
}
