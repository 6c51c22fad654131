using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements
{
    /// <summary>
    /// Represents an SVG line.
    /// </summary>
    [DataContract]
    public class SvgLine : SvgDrawingElement
    {
        /// <summary>
        /// The element type, which can be used to unpack from a 
        /// dictionary or flat structure like simple serialization.
        /// </summary>
        public override string ElementTypeCode
        {
            // Element kind code in the serialized form. It must stay unique; "L" here differs from
            // "LG" for a linear gradient.
            get { return "L"; }
        }

        /// <summary>
        /// Gets or sets the x-coordinate of the starting point for the line.
        /// </summary>
        /// <value>The x-coordinate of the starting point for the line</value>
        [DataMember( Order = 20 )]
        public double X1 { get; set; }

        /// <summary>
        /// Gets or sets the y-coordinate of the starting point for the line.
        /// </summary>
        /// <value>The y-coordinate of the starting point for the line</value>
        [DataMember( Order = 21 )]
        public double Y1 { get; set; }

        /// <summary>
        /// Gets or sets the x-coordinate of the end point for the line.
        /// </summary>
        /// <value>The x-coordinate of the end point for the line</value>
        [DataMember( Order = 22 )]
        public double X2 { get; set; }

        /// <summary>
        /// Gets or sets the y-coordinate of the end point for the line.
        /// </summary>
        /// <value>The y-coordinate of the end point for the line</value>
        [DataMember( Order = 23 )]
        public double Y2 { get; set; }

        /// <summary>
        /// For serialization
        /// </summary>
        public SvgLine()
        {

        }

        /// <summary>
        /// Initializes a new instance of <see cref="SvgLine"/>
        /// </summary>
        /// <param name="x1">x-coordinate of the starting point for the line</param>
        /// <param name="y1">y-coordinate of the starting point for the line</param>
        /// <param name="x2">x-coordinate of the end point for the line</param>
        /// <param name="y2">y-coordinate of the end point for the line</param>
        public SvgLine( double x1, double y1, double x2, double y2 )
            : this()
        {
            // The constructor chains to the parameterless one, so any setup added there also
            // applies here. Coordinates are in user space.
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }

        /// <summary>
        /// Gets SVG Attribute values to be included with an object
        /// </summary>
        /// <returns>a key-value pair</returns>
        protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues( bool styleAttributesOnly, bool clearStyleAttributes = false )
        {
            // All four coordinates are emitted even when zero. SVG reads a missing one as 0, so
            // either form draws the same line.
            if ( ! styleAttributesOnly )
            {
                yield return new KeyValuePair<string, object>( "x1", X1 );
                yield return new KeyValuePair<string, object>( "y1", Y1 );
                yield return new KeyValuePair<string, object>( "x2", X2 );
                yield return new KeyValuePair<string, object>( "y2", Y2 );
            }

            // Base attributes follow the endpoints. clearStyleAttributes is passed through so
            // stroke and fill are cleared only after they have been yielded.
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
            // The tag name must be the SVG "line" element for the x1..y2 attributes to apply.
            return CreateSvgXElement( "line" );
        }
    }
}
