using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements
{
    /// <summary>
    /// Represents the SVG grouping element.
    /// </summary>
    [DataContract]
    public class SvgGroup : SvgDrawingElement
    {
        /// <summary>
        /// The element type, which can be used to unpack from a 
        /// dictionary or flat structure like simple serialization.
        /// </summary>
        public override string ElementTypeCode
        {
            // Element kind code in the serialized form, unique among element types.
            get { return "G"; }
        }

        /// <summary>
        /// Nested SVG objects list
        /// </summary>
        private readonly List<SvgDrawingElement> _children = new List<SvgDrawingElement>();

        /// <summary>
        /// Gets list of child objects
        /// </summary>
        /// <value>The children.</value>
        [DataMember( Order = 999 )]
        [DefaultValue( null )]
        public IList<SvgDrawingElement> Children
        {
            // The group owns this list. Callers can fill it but cannot replace it.
            get { return _children; }
        }

        /// <summary>
        /// Create XML contents of the SVG element of the correct type with correct attributes and then add all
        /// the children things.
        /// </summary>
        /// <returns>an xml element to serialize</returns>
        public override XElement CreateSvgXElement()
        {
            var element = CreateSvgXElement( "g" );
            // Children render in list order, which is SVG paint order: later children draw on top
            // of earlier ones.
            var childValues = _children.Select( c => (object)c.CreateSvgXElement() ).ToArray();
            element.Add( childValues );
            return element;
        }
    }
}
