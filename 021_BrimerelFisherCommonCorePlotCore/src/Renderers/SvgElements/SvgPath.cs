using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements
{
    /// <summary>
    /// Represents the SVG path element.
    /// </summary>
    [DataContract]
    public class SvgPath : SvgDrawingElement
    {
        /// <summary>
        /// The element type, which can be used to unpack from a 
        /// dictionary or flat structure like simple serialization.
        /// </summary>
        public override string ElementTypeCode
        {
            // Element kind code in the serialized form, unique among element types.
            get { return "P"; }
        }

        /// <summary>
        /// Gets or sets the path data.
        /// See https://www.w3.org/TR/SVG/paths.html#DAttribute
        /// </summary>
        [DataMember( Name = "d", Order = 99 )]
        public string Data { get; set; }

        /// <summary>
        /// Gets SVG Attribute values to be included with an object
        /// </summary>
        /// <returns>a key-value pair</returns>
        protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues( bool styleAttributesOnly, bool clearStyleAttributes = false )
        {
            if ( ! styleAttributesOnly )
            {
                // Path data is emitted as is. The string must already use SVG path syntax, because
                // nothing here parses or checks it.
                yield return new KeyValuePair<string, object>( "d", Data );
            }

            // Base attributes follow the path data, so "d" is always the first attribute.
            foreach ( var element in base.GetAttributeValues( styleAttributesOnly, clearStyleAttributes ) )
            {
                yield return element;
            }
        }

        /// <summary>
        /// Creates the SVG XElement that corresponds to this object
        /// </summary>
        /// <returns>an xelement to serialize</returns>
        public override XElement CreateSvgXElement()
        {
            return CreateSvgXElement( "path" );
        }
    }
}
