namespace Welveza.IO.Pcml11 {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.topdownproteomics.org/ms/pcsml/1.1")]
    [System.Xml.Serialization.XmlRootAttribute("pcsDataSet", Namespace="http://www.topdownproteomics.org/ms/pcsml/1.1", IsNullable=false)]
    public class pcsDataSet11 {
        
        private pcsDataSetMetadata metadataField;
        
        private pcsDataSetExperiment[] experimentListField;
        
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.topdownproteomics.org/ms/pcsml/1.1")]
    public class pcsDataSetMetadata {
        
        private string commentField;
        
        private pcsDataSetMetadataContact contactField;
        
        private pcsDataSetMetadataInstrument instrumentField;
        
        private pcsDataSetMetadataModificationSource[] modificationSourceListField;
        
        private pcsDataSetMetadataSampleProcessing sampleProcessingField;
        
        private ParamGroupType parametersField;

        public string comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }

        public pcsDataSetMetadataContact contact {
            get {
                return this.contactField;
            }
            set {
                this.contactField = value;
            }
        }

        public pcsDataSetMetadataInstrument instrument {
            get {
                return this.instrumentField;
            }
            set {
                this.instrumentField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("modificationSource", IsNullable=false)]
        public pcsDataSetMetadataModificationSource[] modificationSourceList {
            get {
                return this.modificationSourceListField;
            }
            set {
                this.modificationSourceListField = value;
            }
        }
        
        public pcsDataSetMetadataSampleProcessing sampleProcessing {
            get {
                return this.sampleProcessingField;
            }
            set {
                this.sampleProcessingField = value;
            }
        }

        public ParamGroupType parameters {
            get {
                return this.parametersField;
            }
            set {
                this.parametersField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.topdownproteomics.org/ms/pcsml/1.1")]
    public class pcsDataSetMetadataContact {
        
        private string guidField;
        
        private string nameField;
        
        private string organizationField;
        
        private string addressField;
        
        private string uRLField;
        
        private string emailField;

        public string guid {
            get {
                return this.guidField;
            }
            set {
                this.guidField = value;
            }
        }
        
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        public string organization {
            get {
                return this.organizationField;
            }
            set {
                this.organizationField = value;
            }
        }
        
        public string address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }
        
        public string URL {
            get {
                return this.uRLField;
            }
            set {
                this.uRLField = value;
            }
        }
        
        public string email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.topdownproteomics.org/ms/pcsml/1.1")]
    public class customTerminalModification {
        
        private string nameField;
        
        private double monoisotopicMassField;
        
        private double averageMassField;

        private bool averageMassFieldSpecified;

        private string colorField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double monoisotopicMass {
            get {
                return this.monoisotopicMassField;
            }
            set {
                this.monoisotopicMassField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double averageMass {
            get {
                return this.averageMassField;
            }
            set {
                this.averageMassField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool averageMassSpecified {
            get {
                return this.averageMassFieldSpecified;
            }
            set {
                this.averageMassFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string color {
            get {
                return this.colorField;
            }
            set {
                this.colorField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.topdownproteomics.org/ms/pcsml/1.1")]
    public class terminalModification {
        
        private string modificationSourceIDField;
        
        private int modificationIDField;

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
