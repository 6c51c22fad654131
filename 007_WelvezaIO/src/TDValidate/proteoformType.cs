namespace Welveza.IO.TDValidate;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.57.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topdownproteomics.org/ms/pvml")]
public class proteoformType {
    
    private proteoformTypeSequence sequenceField;
    
    private terminalModification nTerminalModificationField;
    
    private terminalModification cTerminalModificationField;
    
    private proteoformTypeModification[] modificationListField;
    
    /// <remarks/>
    public proteoformTypeSequence sequence {
        get {
            return this.sequenceField;
        }
        set {
            this.sequenceField = value;
        }
    }
    
    /// <remarks/>
    public terminalModification nTerminalModification {
        get {
            return this.nTerminalModificationField;
        }
        set {
            this.nTerminalModificationField = value;
        }
    }
    
    /// <remarks/>
    public terminalModification cTerminalModification {
        get {
            return this.cTerminalModificationField;
        }
        set {
            this.cTerminalModificationField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("modification", IsNullable=false)]
    public proteoformTypeModification[] modificationList {
        get {
            return this.modificationListField;
        }
        set {
            this.modificationListField = value;
        }
    }
}
