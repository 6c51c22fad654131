namespace Welveza.IO.Pcml11;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class pcsDataSetExperimentObservations {
    
    private pcsDataSetExperimentObservationsPrecursor precursorField;
    
    private pcsDataSetExperimentObservationsFragmentList fragmentListField;
    
    /// <remarks/>
    public pcsDataSetExperimentObservationsPrecursor precursor {
        get {
            return this.precursorField;
        }
        set {
            this.precursorField = value;
        }
    }
    
    /// <remarks/>
    public pcsDataSetExperimentObservationsFragmentList fragmentList {
        get {
            return this.fragmentListField;
        }
        set {
            this.fragmentListField = value;
        }
    }
}
