namespace Welveza.IO.Pcml10 {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.topdownproteomics.org/ms/pcsml")]
    public partial class pcsDataSetMetadata {
        
        private string commentField;

        private pcsDataSetMetadataContact contactField;

        private pcsDataSetMetadataInstrument instrumentField;

        private pcsDataSetMetadataModificationSource[] modificationSourceListField;

        private pcsDataSetMetadataSampleProcessing sampleProcessingField;
        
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
    }
}
