using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements
{
    /// <summary>
    /// Defines an SVG clip path
    /// </summary>
    [DataContract]
    public class SvgClipPath : SvgElement
    {
        /// <summary>
        /// The element type, which can be used to unpack from a 
        /// dictionary or flat structure like simple serialization.
        /// </summary>
        public override string ElementTypeCode
        {
            // Two letters, so it stays distinct from the circle's "C" code.
            get { return "CP"; }
        }

        /// <summary>
        /// Defines the path to be used as a clip
        /// </summary>
        [DataMember( Order = 10 )]
        [DefaultValue( null )]
        public SvgDrawingElement Clip { get; set; }

        /// <summary>
        /// For serialization
        /// </summary>
        public SvgClipPath()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="SvgClipPath"/>
        /// </summary>
        /// <param name="clip">the single element for clipping</param>
        public SvgClipPath( SvgDrawingElement clip )
        {
            Clip = clip;
        }

        /// <summary>
        /// Creates the SVG XElement that corresponds to this object
        /// </summary>
        /// <returns>an xelement to serialize</returns>
        public override XElement CreateSvgXElement()
        {
            // The clip path itself gets only id and style, because it derives from the plain
            // element and has no fill or stroke.
            var rval = CreateSvgXElement( "clipPath" );
            // Without a clip the output is an empty clipPath element. Otherwise the clip is its
            // only child.
            if ( Clip != null )
            {
                rval.Add( Clip.CreateSvgXElement() );
            }
            return rval;
        }
    }
}
