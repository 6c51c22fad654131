using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements
{
    /// <summary>
    /// This is a wrapper for the SVG Circle object
    /// </summary>
    [DataContract]
    public class SvgCircle : SvgDrawingElement
    {
        /// <summary>
        /// The element type, which can be used to unpack from a 
        /// dictionary or flat structure like simple serialization.
        /// </summary>
        public override string ElementTypeCode
        {
            // Element kind code in the serialized form. It must stay unique among the element
            // types; "C" here differs from "CP" for a clip path.
            get { return "C"; }
        }

        /// <summary>
        /// Gets or sets the CenterX.
        /// </summary>
        /// <value>The CenterX.</value>
        [DataMember( Name = "cx", Order = 20 )]
        public double CenterX { get; set; }

        /// <summary>
        /// Gets or sets the CenterY.
        /// </summary>
        /// <value>The CenterY.</value>
        [DataMember( Name = "cy", Order = 21 )]
        public double CenterY { get; set; }

        /// <summary>
        /// Gets or sets the radius of the circle.
        /// </summary>
        /// <value>The radius of the circle</value>
        [DataMember( Name = "r", Order = 22 )]
        public double Radius { get; set; }

        /// <summary>
        /// Gets SVG Attribute values to be included with an object
        /// </summary>
        /// <returns>a key-value pair</returns>
        protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues( bool styleAttributesOnly, bool clearStyleAttributes = false )
        {
            // Geometry is part of the full output only. A style-only request skips this block and
            // gets just the inherited style attributes.
            if ( ! styleAttributesOnly )
            {
                yield return new KeyValuePair<string, object>( "cx", CenterX );
                yield return new KeyValuePair<string, object>( "cy", CenterY );
                yield return new KeyValuePair<string, object>( "r", Radius );
            }

            // Geometry is yielded first, so cx, cy and r come ahead of class, id and the style
            // attributes in the rendered circle.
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
            return CreateSvgXElement( "circle" );
        }
    }
}
