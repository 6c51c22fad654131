using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements
{
    /// <summary>
    /// Represents an SVG element, such as a point, line or a spline.
    /// </summary>
    [DataContract]
    public abstract class SvgElement
    {
        /// <summary>
        /// The element type, which can be used to unpack from a 
        /// dictionary or flat structure like simple serialization.
        /// </summary>
        [DataMember( Name = "Et", Order = 0 )]
        [DefaultValue( null )]
        public abstract string ElementTypeCode { get; }

        /// <summary>
        /// Creates an XElement representation of the object
        /// </summary>
        /// <returns>a complete Xelement</returns>
        public abstract XElement CreateSvgXElement();

        /// <summary>
        /// Gets or sets SVG "Id" attribute
        /// </summary>
        [DataMember( Order = 1 )]
        [DefaultValue( null )]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets SVG style
        /// </summary>
        [DataMember( Order = 3 )]
        [DefaultValue( null )]
        public string Style { get; set; }

        /// <summary>
        /// Gets SVG Attribute values to be included with an object
        /// </summary>
        /// <param name="styleAttributesOnly">whether only style attributes are returned</param>
        /// <param name="clearStyleAttributes">whether style attributes are cleared once returned</param>
        /// <returns>a key-value pair of xml output fields</returns>
        protected internal virtual IEnumerable<KeyValuePair<string, object>> GetAttributeValues( bool styleAttributesOnly, bool clearStyleAttributes = false )
        {
            // Overrides yield their own attributes and chain to this one. The order of yields is
            // the attribute order in the output. Id and style belong to the full output only.
            if ( ! styleAttributesOnly )
            {
                if ( Id != null )
                {
                    yield return new KeyValuePair<string, object>( "id", Id );
                }

                if ( Style != null )
                {
                    yield return new KeyValuePair<string, object>( "style", Style );
                }
            }
        }

        /// <summary>
        /// Creates the appropriate attributes for the xml output
        /// </summary>
        /// <param name="name">the tag name</param>
        /// <returns>the constructed Xelement</returns>
        protected XElement CreateSvgXElement( string name )
        {
            // ToArray runs the whole lazy sequence once. Attribute names must be unique, because
            // XElement throws on a duplicate. XAttribute formats a double by XML rules, so 0.5
            // becomes "0.5" under any culture.
            var attrValues = GetAttributeValues( false ).Select( kvp => (object)new XAttribute( kvp.Key, kvp.Value ) ).ToArray();
            return new XElement( name, attrValues );
        }
    }
}
