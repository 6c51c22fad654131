using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements
{
    /// <summary>
    /// Represents an SVG rectangle.
    /// </summary>
    [DataContract]
    public class SvgRectangle : SvgDrawingElement
    {
        /// <summary>
        /// The element type, which can be used to unpack from a 
        /// dictionary or flat structure like simple serialization.
        /// </summary>
        public override string ElementTypeCode
        {
            // Element kind code in the serialized form, unique among element types.
            get { return "R"; }
        }

        /// <summary>
        /// Gets or sets the x-coordinate of the upper left corner of the rectangle.
        /// </summary>
        [DataMember( Order = 20 )]
        public double X { get; set; }
        
        /// <summary>
        /// Gets or sets the y-coordinate for the upper left corner of the rectangle.
        /// </summary>
        [DataMember( Order = 21 )]
        public double Y { get; set; }

        /// <summary>
        /// Gets or sets the width of the rectangle.
        /// </summary>
        [DataMember( Name = "w", Order = 22 )]
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the rectangle.
        /// </summary>
        [DataMember( Name = "h", Order = 23 )]
        public double Height { get; set; }

        /// <summary>
        /// For serialization
        /// </summary>
        public SvgRectangle()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="SvgRectangle"/>
        /// </summary>
        /// <param name="x">x-coordinate of the upper-left corner of the rectangle.</param>
        /// <param name="y">y-coordinate of the upper-left corner of the rectangle.</param>
        /// <param name="width">width of the rectangle</param>
        /// <param name="height">height of the rectangle</param>
        public SvgRectangle( double x, double y, double width, double height )
            : this()
        {
            // The constructor chains to the parameterless one, so any setup added there also
            // applies here.
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Gets SVG Attribute values to be included with an object
        /// </summary>
        /// <returns>a key-value pair</returns>
        protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues( bool styleAttributesOnly, bool clearStyleAttributes = false )
        {
            // X and Y give the upper-left corner in user space, where y grows downward. Width and
            // height are emitted even at zero, and SVG then draws nothing.
            if ( ! styleAttributesOnly )
            {
                yield return new KeyValuePair<string, object>( "x", X );
                yield return new KeyValuePair<string, object>( "y", Y );
                yield return new KeyValuePair<string, object>( "width", Width );
                yield return new KeyValuePair<string, object>( "height", Height );
            }

            // Base attributes follow the geometry. clearStyleAttributes is passed through, so fill
            // and stroke are cleared only after they have been yielded.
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
            // The tag name must be the SVG "rect" element for x, y, width and height to apply.
            return CreateSvgXElement( "rect" );
        }
    }
}
