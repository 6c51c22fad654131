namespace Welveza.IO.Pcml11 {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.topdownproteomics.org/ms/pcsml")]
    public partial class pcsDataSetExperimentObservationsFragmentList {
        
        private int chargeField;

        private pcsDataSetExperimentObservationsFragmentListFragment[] fragmentField;

        private string fragmentationMethodField;

        private pcsDataSetExperimentObservationsFragmentListIntensityScale intensityScaleField;

        private massType typeField;
        
        [System.Xml.Serialization.XmlElementAttribute("fragment")]
        public pcsDataSetExperimentObservationsFragmentListFragment[] fragment {
            get {
                return this.fragmentField;
            }
            set {
                this.fragmentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string fragmentationMethod {
            get {
                return this.fragmentationMethodField;
            }
            set {
                this.fragmentationMethodField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public massType type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int charge {
            get {
                return this.chargeField;
            }
            set {
                this.chargeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public pcsDataSetExperimentObservationsFragmentListIntensityScale intensityScale {
            get {
                return this.intensityScaleField;
            }
            set {
                this.intensityScaleField = value;
            }
        }
    }
}
