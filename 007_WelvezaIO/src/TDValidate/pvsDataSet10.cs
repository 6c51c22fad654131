namespace Welveza.IO.TDValidate;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.57.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.topdownproteomics.org/ms/pvml")]
[System.Xml.Serialization.XmlRootAttribute("pvsDataSet", Namespace="http://www.topdownproteomics.org/ms/pvml", IsNullable=false)]
public class pvsDataSet10 {
    
    private CVListType cvListField;
    
    private pvsDataSetMetadata metadataField;
    
    private pvsDataSetExperiment[] experimentListField;
    
    private double versionField;
    
    /// <remarks/>
    public CVListType cvList {
        get {
            return this.cvListField;
        }
        set {
            this.cvListField = value;
        }
    }
    
    /// <remarks/>
    public pvsDataSetMetadata metadata {
        get {
            return this.metadataField;
        }
        set {
            this.metadataField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("experiment", IsNullable=false)]
    public pvsDataSetExperiment[] experimentList {
        get {
            return this.experimentListField;
        }
        set {
            this.experimentListField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public double version {
        get {
            return this.versionField;
        }
        set {
            this.versionField = value;
        }
    }
}
