namespace Welveza.IO.Pcml11;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class pcsDataSetExperiment {
    
    private pcsDataSetExperimentHypothesis hypothesisField;
    
    private pcsDataSetExperimentObservations observationsField;
    
    private int idField;
    
    /// <remarks/>
    public pcsDataSetExperimentHypothesis hypothesis {
        get {
            return this.hypothesisField;
        }
        set {
            this.hypothesisField = value;
        }
    }
    
    /// <remarks/>
    public pcsDataSetExperimentObservations observations {
        get {
            return this.observationsField;
        }
        set {
            this.observationsField = value;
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
