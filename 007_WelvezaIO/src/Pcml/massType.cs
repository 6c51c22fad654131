using System.Xml.Serialization;

namespace Welveza.IO.Pcml
{
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.topdownproteomics.org/ms/pcsml")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.topdownproteomics.org/ms/pcsml", IsNullable = false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    public enum massType {

        /// <remarks/>
        monoisotopic,

        /// <remarks/>
        average,
    }
}
