namespace Welveza.IO.Pcml10 {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.topdownproteomics.org/ms/pcsml")]
    public partial class terminalModification {

        private int modificationIDField;
        
        private string modificationSourceIDField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string modificationSourceID {
            get {
                return this.modificationSourceIDField;
            }
            set {
                this.modificationSourceIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int modificationID {
            get {
                return this.modificationIDField;
            }
            set {
                this.modificationIDField = value;
            }
        }
    }
}
