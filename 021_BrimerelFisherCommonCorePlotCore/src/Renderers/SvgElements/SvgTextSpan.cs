/*
 * Writes a tspan element carrying the inherited text and drawing attributes, with Text as its
 * content, for use inside SvgText.
 */
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements
{
    [DataContract]
    public class SvgTextSpan : SvgTextElement
    {
        [DataMember( Name = "t", Order = 20 )]
        public string Text { get; set; }

        public override string ElementTypeCode
        {
            get { return "TS"; }
        }

        public override XElement CreateSvgXElement()
        {
            var result = CreateSvgXElement( "tspan" );
            // A null Text gives an empty tspan.
            result.Value = Text ?? string.Empty;
            return result;
        }
    }
}
