using System.Xml.Serialization;

namespace Welveza.IO.Pcml11
{
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.topdownproteomics.org/ms/pcsml/1.1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.topdownproteomics.org/ms/pcsml/1.1", IsNullable=false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum pcsDataSetExperimentObservationsFragmentListIntensityScale {
        
        /// <remarks/>
        relative,
        
        /// <remarks/>
        absolute,
    }
}
