using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements
{
    /// <summary>
    /// Represents an SVG element containing text.
    /// </summary>
    public abstract class SvgTextElement : SvgDrawingElement
    {
        /// <summary>
        /// Gets or sets the font family used for the text element.
        /// </summary>
        [DataMember( Name = "font-family", Order = 30 )]
        [DefaultValue( null )]
        public string FontFamily { get; set; }

        /// <summary>
        /// Gets or sets the font size used for text this text element.
        /// </summary>
        [DataMember( Name = "font-size", Order = 31 )]
        [DefaultValue( null )]
        public string FontSize { get; set; }

        /// <summary>
        /// Gets or sets the font weight (bold, normal) of the text element.
        /// </summary>
        [DataMember( Name = "font-weight", Order = 32 )]
        [DefaultValue( null )]
        public string FontWeight { get; set; }

        /// <summary>
        /// Gets or sets the font style (italic, normal) of the text element.
        /// </summary>
        [DataMember( Name = "font-style", Order = 33 )]
        [DefaultValue( null )]
        public string FontStyle { get; set; }

        /// <summary>
        /// Gets or sets the text alignment (start, middle, end) of the text element.
        /// </summary>
        [DataMember( Name = "text-anchor", Order = 34 )]
        [DefaultValue( null )]
        public string TextAnchor { get; set; }

        /// <summary>
        /// dominant-baseline attribute is used to determine or re-determine a scaled-baseline-table.
        /// </summary>
        [DataMember( Name = "dominant-baseline", Order = 35 )]
        [DefaultValue( null )]
        public string DominantBaseline { get; set; }

        /// <summary>
        /// baseline-shift attribute allows repositioning of the dominant-baseline relative to the dominant-baseline.
        /// If the property value is a percentage, then the 'alignment-baseline' is shifted by that percentage of the line-height.
        /// </summary>
        [DataMember( Name = "baseline-shift", Order = 36 )]
        [DefaultValue( null )]
        public string BaselineShift { get; set; }

        /// <summary>
        /// This is kept as a string so that values with units pass through unchanged. It is
        /// positioning, not style.
        /// </summary>
        [DataMember( Name = "dy", Order = 37 )]
        [DefaultValue( null )]
        public string Dy { get; set; }

        protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues( bool styleAttributesOnly, bool clearStyleAttributes = false )
        {
            // Base attributes come first, so class, id, style and the drawing style attributes
            // precede the font attributes.
            foreach ( var element in base.GetAttributeValues( styleAttributesOnly, clearStyleAttributes ) )
            {
                yield return element;
            }

            // The font and alignment attributes count as style. They appear in style-only output
            // too and are cleared below.
            if ( FontFamily != null )
            {
                yield return new KeyValuePair<string, object>( "font-family", FontFamily );
            }

            if ( FontSize != null )
            {
                yield return new KeyValuePair<string, object>( "font-size", FontSize );
            }

            if ( FontWeight != null )
            {
                yield return new KeyValuePair<string, object>( "font-weight", FontWeight );
            }

            if ( FontStyle != null )
            {
                yield return new KeyValuePair<string, object>( "font-style", FontStyle );
            }

            if ( TextAnchor != null )
            {
                yield return new KeyValuePair<string, object>( "text-anchor", TextAnchor );
            }

            // Baseline and dy adjust placement, so they are emitted only in full output and are
            // never cleared.
            if ( ! styleAttributesOnly )
            {
                if ( DominantBaseline != null )
                {
                    yield return new KeyValuePair<string, object>( "dominant-baseline", DominantBaseline );
                }

                if ( BaselineShift != null )
                {
                    yield return new KeyValuePair<string, object>( "baseline-shift", BaselineShift );
                }

                if ( Dy != null )
                {
                    yield return new KeyValuePair<string, object>( "dy", Dy );
                }
            }
            
            // By this point the drawing base has already cleared fill and stroke. Like there,
            // clearing happens only when the caller enumerates to the end of the sequence.
            if ( clearStyleAttributes )
            {
                FontFamily = null;
                FontSize = null;
                FontWeight = null;
                FontStyle = null;
                TextAnchor = null;
            }
        }
    }
}
