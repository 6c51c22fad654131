/*
 * Models an SVG linearGradient whose direction is either four percentage strings set directly or
 * derived from an angle in degrees. Stops holds the color stops in the order they were added.
 * CreateSvgXElement writes the attributes first and then one stop child per entry, so other
 * elements can point their Fill at it through its Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements
{
    [DataContract]
    public class SvgLinearGradient : SvgElement
    {
        /// <summary>
        /// The element type, which can be used to unpack from a 
        /// dictionary or flat structure like simple serialization.
        /// </summary>
        public override string ElementTypeCode
        {
            get { return "LG"; }
        }

        [DataMember( Order = 10 )]
        [DefaultValue( null )]
        public string X1 { get; set; }

        [DataMember( Order = 11 )]
        [DefaultValue( null )]
        public string Y1 { get; set; }

        [DataMember( Order = 12 )]
        [DefaultValue( null )]
        public string X2 { get; set; }

        [DataMember( Order = 13 )]
        [DefaultValue( null )]
        public string Y2 { get; set; }

        [DataMember( Order = 99 )]
        public List<SvgGradientStop> Stops { get { return _stops; } }

        private readonly List<SvgGradientStop> _stops = new List<SvgGradientStop>();

        /// <summary>
        /// The default direction runs from the top-left corner to the bottom-right, the same
        /// strings the angle constructor yields for 45 degrees.
        /// </summary>
        public SvgLinearGradient()
        {
            X1 = "0%";
            Y1 = "0%";
            X2 = "100%";
            Y2 = "100%";
        }

        public SvgLinearGradient( string id, double angle, params SvgGradientStop[] stops )
        {
            Id = id;
            _stops.AddRange( stops );

            // The direction vector is scaled so its larger component reaches 100, and rounding to
            // three places removes float residue such as cos of 90 degrees. Example: 30 degrees
            // gives cos 0.866 and sin 0.5, k is 0.866, so deltaX is 100 and deltaY is 57.735. k is
            // never below about 0.707, so the division cannot be by zero.
            var angleRad = Math.PI * angle / 180.0;
            var deltaX = Math.Cos( angleRad );
            var deltaY = Math.Sin( angleRad );
            var k = Math.Max( Math.Abs( deltaX ), Math.Abs( deltaY ) );
            deltaX = Math.Round( 100 * deltaX / k, 3 );
            deltaY = Math.Round( 100 * deltaY / k, 3 );

            // A negative component moves the start to that far edge and the end to 0%, so 180
            // degrees yields x1 100%, y1 0%, x2 0%, y2 0%; invariant culture keeps a period as the
            // decimal mark.
            X1 = ((deltaX < 0) ? -deltaX : 0).ToString( CultureInfo.InvariantCulture ) + "%";
            Y1 = ((deltaY < 0) ? -deltaY : 0).ToString( CultureInfo.InvariantCulture ) + "%";
            X2 = ((deltaX < 0) ? 0 : deltaX).ToString( CultureInfo.InvariantCulture ) + "%";
            Y2 = ((deltaY < 0) ? 0 : deltaY).ToString( CultureInfo.InvariantCulture ) + "%";
        }

        /// <summary>
        /// With styleAttributesOnly set nothing at all is returned, because SvgElement adds id and
        /// style only for full output and the coordinates are skipped too.
        /// </summary>
        protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues( bool styleAttributesOnly, bool clearStyleAttributes = false )
        {
            foreach ( var element in base.GetAttributeValues( styleAttributesOnly, clearStyleAttributes ) )
            {
                yield return element;
            }

            if ( ! styleAttributesOnly )
            {
                yield return new KeyValuePair<string, object>( "x1", X1 );
                yield return new KeyValuePair<string, object>( "y1", Y1 );
                yield return new KeyValuePair<string, object>( "x2", X2 );
                yield return new KeyValuePair<string, object>( "y2", Y2 );
            }
        }

        /// <summary>
        /// The attributes come from GetAttributeValues(false) through the base helper; stop-opacity
        /// is added to a stop only when its Opacity has a value.
        /// </summary>
        public override XElement CreateSvgXElement()
        {
            var element = CreateSvgXElement( "linearGradient" );
            foreach ( var stop in Stops )
            {
                var stopElement = new XElement( "stop", new XAttribute( "offset", stop.Offset ), new XAttribute( "stop-color", stop.Color ) );
                if ( stop.Opacity.HasValue )
                {
                    stopElement.Add( new XAttribute( "stop-opacity", stop.Opacity ) );
                }

                element.Add( stopElement );
            }

            return element;
        }
    }
}
