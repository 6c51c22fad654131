namespace Welveza.IO.TDValidate;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.57.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.topdownproteomics.org/ms/pvml")]
public class pvsDataSetMetadataSampleProcessing {
    
    private pvsDataSetMetadataSampleProcessingFixedModification[] fixedModificationListField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("fixedModification", IsNullable=false)]
    public pvsDataSetMetadataSampleProcessingFixedModification[] fixedModificationList {
        get {
            return this.fixedModificationListField;
        }
        set {
            this.fixedModificationListField = value;
        }
    }
}
