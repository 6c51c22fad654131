using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Welveza.IO;

/// <remarks/>
[GeneratedCodeAttribute("xsd", "4.6.57.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(Namespace="http://psi.hupo.org/ms/mzml")]
public class ParamGroupType {
    
    private ReferenceableParamGroupRefType[]? referenceableParamGroupRefField;
    
    private CVParamType[]? cvParamField;
    
    private UserParamType[]? userParamField;
    
    /// <remarks/>
    [XmlElement("referenceableParamGroupRef")]
    public ReferenceableParamGroupRefType[]? referenceableParamGroupRef {
        get {
            return this.referenceableParamGroupRefField;
        }
        set {
            this.referenceableParamGroupRefField = value;
        }
    }
    
    /// <remarks/>
    [XmlElement("cvParam")]
    public CVParamType[]? cvParam {
        get {
            return this.cvParamField;
        }
        set {
            this.cvParamField = value;
        }
    }
    
    /// <remarks/>
    [XmlElement("userParam")]
    public UserParamType[]? userParam {
        get {
            return this.userParamField;
        }
        set {
            this.userParamField = value;
        }
    }
}

/// <remarks/>
[GeneratedCodeAttribute("xsd", "4.6.57.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(Namespace="http://psi.hupo.org/ms/mzml")]
public class ReferenceableParamGroupRefType {
    
    private string refField = null!;
    
    /// <remarks/>
    [XmlAttribute(DataType="IDREF")]
    public string @ref {
        get {
            return this.refField;
        }
        set {
            this.refField = value;
        }
    }
}

/// <remarks/>
[GeneratedCodeAttribute("xsd", "4.6.57.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(Namespace="http://psi.hupo.org/ms/mzml")]
public class CVParamType {
    
    private string cvRefField = null!;
    
    private string accessionField = null!;
    
    private string valueField = null!;
    
    private string nameField = null!;
    
    private string? unitAccessionField;
    
    private string? unitNameField;
    
    private string? unitCvRefField;
    
    /// <remarks/>
    [XmlAttribute(DataType="IDREF")]
    public string cvRef {
        get {
            return this.cvRefField;
        }
        set {
            this.cvRefField = value;
        }
    }
    
    /// <remarks/>
    [XmlAttribute]
    public string accession {
        get {
            return this.accessionField;
        }
        set {
            this.accessionField = value;
        }
    }
    
    /// <remarks/>
    [XmlAttribute]
    public string value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
    
    /// <remarks/>
    [XmlAttribute]
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    /// <remarks/>
    [XmlAttribute]
    public string? unitAccession {
        get {
            return this.unitAccessionField;
        }
        set {
            this.unitAccessionField = value;
        }
    }
    
    /// <remarks/>
    [XmlAttribute]
    public string? unitName {
        get {
            return this.unitNameField;
        }
        set {
            this.unitNameField = value;
        }
    }
    
    /// <remarks/>
    [XmlAttribute(DataType="IDREF")]
    public string? unitCvRef {
        get {
            return this.unitCvRefField;
        }
        set {
            this.unitCvRefField = value;
        }
    }
}

/// <remarks/>
[GeneratedCodeAttribute("xsd", "4.6.57.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(Namespace="http://psi.hupo.org/ms/mzml")]
public class UserParamType {
    
    private string nameField = null!;
    
    private string? typeField;
    
    private string valueField = null!;
    
    private string? unitAccessionField;
    
    private string? unitNameField;
    
    private string? unitCvRefField;
    
    /// <remarks/>
    [XmlAttribute]
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    /// <remarks/>
    [XmlAttribute]
    public string? type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }
    
    /// <remarks/>
    [XmlAttribute]
    public string value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
    
    /// <remarks/>
    [XmlAttribute]
    public string? unitAccession {
        get {
            return this.unitAccessionField;
        }
        set {
            this.unitAccessionField = value;
        }
    }
    
    /// <remarks/>
    [XmlAttribute]
    public string? unitName {
        get {
            return this.unitNameField;
        }
        set {
            this.unitNameField = value;
        }
    }
    
    /// <remarks/>
    [XmlAttribute(DataType="IDREF")]
    public string? unitCvRef {
        get {
            return this.unitCvRefField;
        }
        set {
            this.unitCvRefField = value;
        }
    }
}
