namespace Welveza.IO.TDValidate;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.57.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.topdownproteomics.org/ms/pvml")]
public class pvsDataSetMetadata {
    
    private string commentField;
    
    private pvsDataSetMetadataContact contactField;
    
    private pvsDataSetMetadataModificationSource[] modificationSourceListField;
    
    private pvsDataSetMetadataSampleProcessing sampleProcessingField;
    
    private ParamGroupType parametersField;
    
    /// <remarks/>
    public string comment {
        get {
            return this.commentField;
        }
        set {
            this.commentField = value;
        }
    }
    
    /// <remarks/>
    public pvsDataSetMetadataContact contact {
        get {
            return this.contactField;
        }
        set {
            this.contactField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("modificationSource", IsNullable=false)]
    public pvsDataSetMetadataModificationSource[] modificationSourceList {
        get {
            return this.modificationSourceListField;
        }
        set {
            this.modificationSourceListField = value;
        }
    }
    
    /// <remarks/>
    public pvsDataSetMetadataSampleProcessing sampleProcessing {
        get {
            return this.sampleProcessingField;
        }
        set {
            this.sampleProcessingField = value;
        }
    }
    
    /// <remarks/>
    public ParamGroupType parameters {
        get {
            return this.parametersField;
        }
        set {
            this.parametersField = value;
        }
    }
}
