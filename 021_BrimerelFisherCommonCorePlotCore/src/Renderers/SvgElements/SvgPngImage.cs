/*
 * Places a PNG image, held as raw bytes, at a position and size, and writes it as an SVG image
 * element whose href embeds the bytes as a base64 data URI. The geometry and the image data are
 * emitted ahead of the attributes inherited from SvgDrawingElement, such as class, fill, stroke
 * and transform.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements
{
    /// <summary>
    /// Usable so far only for export to PDF.
    /// </summary>
    [DataContract]
    internal class SvgPngImage : SvgDrawingElement
    {
        public override string ElementTypeCode
        {
            get { return "Png"; }
        }

        [DataMember( Order = 20 )]
        public double X { get; set; }

        [DataMember( Order = 21 )]
        public double Y { get; set; }

        [DataMember( Name = "w", Order = 22 )]
        public double Width { get; set; }

        [DataMember( Name = "h", Order = 23 )]
        public double Height { get; set; }

        /// <summary>
        /// Get-only, so the bytes can be assigned only in a constructor; the parameterized
        /// constructor stores the array reference it is given.
        /// </summary>
        [DataMember( Order = 38 )]
        public byte[] Data { get; }
        
        /// <summary>
        /// For serialization
        /// </summary>
        public SvgPngImage()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="SvgPngImage"/>
        /// </summary>
        /// <param name="x">x-coordinate </param>
        /// <param name="y">y-coordinate </param>
        /// <param name="width">image width </param>
        /// <param name="height">image height </param>
        /// <param name="data">The image as byte array</param>
        public SvgPngImage( double x, double y, double width, double height, byte[] data )
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            Data = data;
        }

        protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues( bool styleAttributesOnly, bool clearStyleAttributes = false )
        {
            // Style-only requests skip the geometry and image data and return only the inherited
            // style attributes.
            if ( ! styleAttributesOnly )
            {
                yield return new KeyValuePair<string, object>( "x", X );
                yield return new KeyValuePair<string, object>( "y", Y );
                yield return new KeyValuePair<string, object>( "width", Width );
                yield return new KeyValuePair<string, object>( "height", Height );
                // The bytes are encoded on each enumeration; for example, the bytes 1, 2, 3 become
                // data:image/png;base64,AQID.
                yield return new KeyValuePair<string, object>( "href", "data:image/png;base64," + Convert.ToBase64String( Data ) );
            }

            foreach ( var element in base.GetAttributeValues( styleAttributesOnly, clearStyleAttributes ) )
            {
                yield return element;
            }
        }

        public override XElement CreateSvgXElement()
        {
            return CreateSvgXElement( "image" );
        }
    }
}
