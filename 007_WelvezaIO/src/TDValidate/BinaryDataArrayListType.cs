namespace Welveza.IO.TDValidate;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.57.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psi.hupo.org/ms/mzml")]
public class BinaryDataArrayListType {
    
    private BinaryDataArrayType[] binaryDataArrayField;
    
    private string countField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("binaryDataArray")]
    public BinaryDataArrayType[] binaryDataArray {
        get {
            return this.binaryDataArrayField;
        }
        set {
            this.binaryDataArrayField = value;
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
