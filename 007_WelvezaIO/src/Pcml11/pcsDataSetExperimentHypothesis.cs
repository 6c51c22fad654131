namespace Welveza.IO.Pcml11;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class pcsDataSetExperimentHypothesis {
    
    private pcsDataSetExperimentHypothesisSequence sequenceField;
    
    private terminalModification nTerminalModificationField;
    
    private terminalModification cTerminalModificationField;
    
    private pcsDataSetExperimentHypothesisModification[] modificationListField;
    
    private pcsDataSetExperimentHypothesisCustomModification[] customModificationListField;
    
    /// <remarks/>
    public pcsDataSetExperimentHypothesisSequence sequence {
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
    public pcsDataSetExperimentHypothesisModification[] modificationList {
        get {
            return this.modificationListField;
        }
        set {
            this.modificationListField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("customModification", IsNullable=false)]
    public pcsDataSetExperimentHypothesisCustomModification[] customModificationList {
        get {
            return this.customModificationListField;
        }
        set {
            this.customModificationListField = value;
        }
    }
}
