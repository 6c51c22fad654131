namespace Welveza.IO.TDValidate;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.57.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.topdownproteomics.org/ms/pvml")]
public class pvsDataSetExperiment {
    
    private pvsDataSetExperimentObservation[] observationListField;
    
    private pvsDataSetExperimentHypothesis[] hypothesisListField;
    
    private int idField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("observation", IsNullable=false)]
    public pvsDataSetExperimentObservation[] observationList {
        get {
            return this.observationListField;
        }
        set {
            this.observationListField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("hypothesis", IsNullable=false)]
    public pvsDataSetExperimentHypothesis[] hypothesisList {
        get {
            return this.hypothesisListField;
        }
        set {
            this.hypothesisListField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int id {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }
}
