using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements
{
    /// <summary>
    /// Represents an SVG element that is rendered on a graphical canvas, having attributes such as class, fill, stroke, transform etc.
    /// </summary>
    [DataContract]
    public abstract class SvgDrawingElement : SvgElement
    {
        /// <summary>
        /// Gets or sets STYLE-class name
        /// </summary>
        [DataMember( Name = "Cl", Order = 2 )]
        [DefaultValue( null )]
        public string Class { get; set; }

        /// <summary>
        /// Gets or sets the drawing item's fill (color code or URL of gradient)
        /// </summary>
        [DataMember( Order = 4 )]
        [DefaultValue( null )]
        public string Fill { get; set; }

        /// <summary>
        /// Gets or sets the drawing item's stroke color (color code or URL of gradient)
        /// </summary>
        [DataMember( Order = 5 )]
        [DefaultValue( null )]
        public string Stroke { get; set; }

        /// <summary>
        /// Gets or sets the stroke width, given in user space units.
        /// </summary>
        [DataMember( Name = "stroke-width", Order = 6 )]
        [DefaultValue( null )]
        public double? StrokeWidth { get; set; }

        /// <summary>
        /// Comma and/or white space separated list of lengths that specify the lengths of alternating dashes and gaps.
        /// </summary>
        [DataMember( Name = "stroke-dasharray", Order = 7 )]
        [DefaultValue( null )]
        public string StrokeDashArray { get; set; }

        /// <summary>
        /// Offset that specifies in user-space coordinates how far into the dash pattern that the painting should start.
        /// </summary>
        [DataMember( Name = "stroke-dashoffset", Order = 8 )]
        [DefaultValue( null )]
        public double? StrokeDashOffset { get; set; }

        /// <summary>
        /// Gets or sets transformation chain estimated from 2d matrices
        /// </summary>
        [DataMember( Order = 9 )]
        [DefaultValue( null )]
        public string Transform { get; set; }

        /// <summary>
        /// Gets or sets URL to a clipping path to be used to clip this element
        /// </summary>
        [DataMember( Name = "clip-path", Order = 10 )]
        [DefaultValue( null )]
        public string ClipPath { get; set; }

        /// <summary>
        /// Gets SVG Attribute values to be included with an object
        /// </summary>
        /// <returns>a key-value pair</returns>
        protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues( bool styleAttributesOnly, bool clearStyleAttributes = false )
        {
            // Class is structural, not style, so it is left out of style-only output and is never
            // cleared.
            if ( ! styleAttributesOnly && Class != null )
            {
                yield return new KeyValuePair<string, object>( "class", Class );
            }

            foreach ( var element in base.GetAttributeValues( styleAttributesOnly, clearStyleAttributes ) )
            {
                yield return element;
            }

            // Only non-null style attributes are emitted. They appear in both full and style-only
            // output.
            if ( Fill != null )
            {
                yield return new KeyValuePair<string, object>( "fill", Fill );
            }

            if ( Stroke != null )
            {
                yield return new KeyValuePair<string, object>( "stroke", Stroke );
            }

            if ( StrokeWidth.HasValue )
            {
                yield return new KeyValuePair<string, object>( "stroke-width", StrokeWidth );
            }

            // An empty dash array is dropped, the same as null.
            if ( ! string.IsNullOrEmpty( StrokeDashArray ) )
            {
                yield return new KeyValuePair<string, object>( "stroke-dasharray", StrokeDashArray );
            }

            // Zero is the SVG default dash offset, so emitting it would change nothing.
            if ( StrokeDashOffset.HasValue && StrokeDashOffset.Value != 0 )
            {
                yield return new KeyValuePair<string, object>( "stroke-dashoffset", StrokeDashOffset );
            }

            // Transform and clip-path place the element rather than style it, so style-only output
            // skips them.
            if ( ! styleAttributesOnly )
            {
                if ( Transform != null )
                {
                    yield return new KeyValuePair<string, object>( "transform", Transform );
                }

                if ( ClipPath != null )
                {
                    yield return new KeyValuePair<string, object>( "clip-path", ClipPath );
                }
            }

            // This runs only after every value has been yielded, and only if the caller enumerates
            // to the end. Stopping early leaves the properties set. Once cleared, a second
            // enumeration yields no style attributes. Class, Transform and ClipPath are never
            // cleared.
            if ( clearStyleAttributes )
            {
                Fill = null;
                Stroke = null;
                StrokeWidth = null;
                StrokeDashArray = null;
                StrokeDashOffset = null;
            }
        }
    }
}
