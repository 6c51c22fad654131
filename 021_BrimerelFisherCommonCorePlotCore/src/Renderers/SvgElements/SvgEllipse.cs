using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements
{
    /// <summary>
    /// This is a wrapper for the SVG Ellipse object
    /// </summary>
    [DataContract]
    public class SvgEllipse : SvgDrawingElement
    {
        /// <summary>
        /// The element type, which can be used to unpack from a 
        /// dictionary or flat structure like simple serialization.
        /// </summary>
        public override string ElementTypeCode
        {
            // Element kind code in the serialized form. It must differ from every other type's
            // code; "E" here differs from "C" for a circle.
            get { return "E"; }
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
        /// Gets or sets RadiusX
        /// </summary>
        /// <value>RadiusX</value>
        [DataMember( Name = "rx", Order = 22 )]
        public double RadiusX { get; set; }

        /// <summary>
        /// Gets or sets RadiusY
        /// </summary>
        /// <value>RadiusY</value>
        [DataMember( Name = "ry", Order = 23 )]
        public double RadiusY { get; set; }

        /// <summary>
        /// Gets SVG Attribute values to be included with an object
        /// </summary>
        /// <returns>a key-value pair</returns>
        protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues( bool styleAttributesOnly, bool clearStyleAttributes = false )
        {
            // rx and ry are always emitted, even at zero. SVG does not render an ellipse when
            // either radius is zero.
            if ( ! styleAttributesOnly )
            {
                yield return new KeyValuePair<string, object>( "cx", CenterX );
                yield return new KeyValuePair<string, object>( "cy", CenterY );
                yield return new KeyValuePair<string, object>( "rx", RadiusX );
                yield return new KeyValuePair<string, object>( "ry", RadiusY );
            }

            // Base attributes follow the geometry. Passing clearStyleAttributes through lets the
            // drawing base clear fill and stroke after yielding them.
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
            return CreateSvgXElement( "ellipse" );
        }
    }
}
