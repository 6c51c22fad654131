using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements
{
    /// <summary>
    /// This is a wrapper for the SVG Text object
    /// </summary>
    [DataContract]
    public class SvgText : SvgTextElement
    {
        /// <summary>
        /// The element type, which can be used to unpack from a 
        /// dictionary or flat structure like simple serialization.
        /// </summary>
        public override string ElementTypeCode
        {
            // Element kind code in the serialized form. It must stay unique; "T" here differs from
            // "TS" for a text span.
            get { return "T"; }
        }

        /// <summary>
        /// Gets or sets the horizontal coordinate for the text.
        /// </summary>
        [DataMember( Order = 20 )]
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the vertical coordinate for the text.
        /// </summary>
        [DataMember( Order = 21 )]
        public double Y { get; set; }

        /// <summary>
        /// Gets or sets the text to be displayed.
        /// </summary>
        [DataMember( Name = "t", Order = 22 )]
        public string Text { get; set; }

        /// <summary>
        /// List of context-specific style elements (text span)
        /// </summary>
        [DataMember( Order = 999 )]
        [DefaultValue( null )]
        public IList<SvgTextSpan> Children { get; } = new List<SvgTextSpan>();

        /// <summary>
        /// Gets SVG Attribute values to be included with an object
        /// </summary>
        /// <returns>a key-value pair</returns>
        protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues( bool styleAttributesOnly, bool clearStyleAttributes = false )
        {
            if ( ! styleAttributesOnly )
            {
                // Only the anchor point is positional here. Font, alignment and baseline
                // attributes come from the text base.
                yield return new KeyValuePair<string, object>( "x", X );
                yield return new KeyValuePair<string, object>( "y", Y );
            }

            foreach ( var element in base.GetAttributeValues( styleAttributesOnly, clearStyleAttributes ) )
            {
                yield return element;
            }
        }

        /// <summary>
        /// Creates an XElement representation of the object
        /// </summary>
        /// <returns>a complete Xelement</returns>
        public override XElement CreateSvgXElement()
        {
            var element = CreateSvgXElement( "text" );
            // Spans replace the plain text: when any span exists, Text is not written at all.
            if ( Children.Count > 0 )
            {
                element.Add( Children.Select( c => (object)c.CreateSvgXElement() ).ToArray() );
            }
            else
            {
                // Setting Value writes Text as a single text node, and XElement escapes the XML
                // special characters.
                element.Value = Text ?? string.Empty;
            }
            return element;
        }
    }
}
