namespace Welveza.IO.Pcml11;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class pcsDataSetMetadataSampleProcessing {
    
    private pcsDataSetMetadataSampleProcessingFixedModification[] fixedModificationListField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("fixedModification", IsNullable=false)]
    public pcsDataSetMetadataSampleProcessingFixedModification[] fixedModificationList {
        get {
            return this.fixedModificationListField;
        }
        set {
            this.fixedModificationListField = value;
        }
    }
}
