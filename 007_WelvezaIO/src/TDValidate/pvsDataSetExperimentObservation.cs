namespace Welveza.IO.TDValidate;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.57.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.topdownproteomics.org/ms/pvml")]
public class pvsDataSetExperimentObservation {
    
    private SourceFileType sourceFileField;
    
    private toleranceType calibrationOffsetField;
    
    private string scanRangeTextField;
    
    private SpectrumType spectrumField;
    
    /// <remarks/>
    public SourceFileType sourceFile {
        get {
            return this.sourceFileField;
        }
        set {
            this.sourceFileField = value;
        }
    }
    
    /// <remarks/>
    public toleranceType calibrationOffset {
        get {
            return this.calibrationOffsetField;
        }
        set {
            this.calibrationOffsetField = value;
        }
    }
    
    /// <remarks/>
    public string scanRangeText {
        get {
            return this.scanRangeTextField;
        }
        set {
            this.scanRangeTextField = value;
        }
    }
    
    /// <remarks/>
    public SpectrumType spectrum {
        get {
            return this.spectrumField;
        }
        set {
            this.spectrumField = value;
        }
    }
}
