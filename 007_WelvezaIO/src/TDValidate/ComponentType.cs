namespace Welveza.IO.TDValidate;

[System.Serializable()]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(AnalyzerComponentType))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(DetectorComponentType))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(SourceComponentType))]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.57.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psi.hupo.org/ms/mzml")]
public class ComponentType : ParamGroupType {
    
    private int orderField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int order {
        get {
            return this.orderField;
        }
        set {
            this.orderField = value;
        }
    }
}
