namespace Welveza.IO.Pcml11;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class pcsDataSetMetadataInstrument {
    
    private string manufacturerField;
    
    private string modelField;
    
    private toleranceType precursorToleranceField;
    
    private toleranceType fragmentToleranceField;
    
    private toleranceType constantcalibrationOffsetField;
    
    /// <remarks/>
    public string manufacturer {
        get {
            return this.manufacturerField;
        }
        set {
            this.manufacturerField = value;
        }
    }
    
    /// <remarks/>
    public string model {
        get {
            return this.modelField;
        }
        set {
            this.modelField = value;
        }
    }
    
    /// <remarks/>
    public toleranceType precursorTolerance {
        get {
            return this.precursorToleranceField;
        }
        set {
            this.precursorToleranceField = value;
        }
    }
    
    /// <remarks/>
    public toleranceType fragmentTolerance {
        get {
            return this.fragmentToleranceField;
        }
        set {
            this.fragmentToleranceField = value;
        }
    }
    
    /// <remarks/>
    public toleranceType constantcalibrationOffset {
        get {
            return this.constantcalibrationOffsetField;
        }
        set {
            this.constantcalibrationOffsetField = value;
        }
    }
}
