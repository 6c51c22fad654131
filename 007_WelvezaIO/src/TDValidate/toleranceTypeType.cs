using System.Xml.Serialization;

namespace Welveza.IO.TDValidate
{
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.topdownproteomics.org/ms/pvml")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.57.0")]
    [System.SerializableAttribute()]
    public enum toleranceTypeType {
        
        /// <remarks/>
        Da,
        
        /// <remarks/>
        ppm,
    }
}
