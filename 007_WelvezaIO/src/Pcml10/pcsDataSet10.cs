namespace Welveza.IO.Pcml10 {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.topdownproteomics.org/ms/pcsml")]
    [System.Xml.Serialization.XmlRootAttribute("pcsDataSet", Namespace="http://www.topdownproteomics.org/ms/pcsml", IsNullable=false)]
    public partial class pcsDataSet10 {
        
        private pcsDataSetExperiment[] experimentListField;
        
        private pcsDataSetMetadata metadataField;

        private double versionField;
        
        public pcsDataSetMetadata metadata {
            get {
                return this.metadataField;
            }
            set {
                this.metadataField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("experiment", IsNullable=false)]
        public pcsDataSetExperiment[] experimentList {
            get {
                return this.experimentListField;
            }
            set {
                this.experimentListField = value;
            }
        }
        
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
}
