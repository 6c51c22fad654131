using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Linq;
using BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers
{
    /// <summary>
    /// Represents all the raw data required to construct an Svg from
    /// multiple Svg Renders
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Class has very high cohesion")]
    public class SvgData
    {
        private const string DefaultSvgNamespace = "http://www.w3.org/2000/svg";

        /// <summary>
        /// Gets the unique identifier, used to name the svgs
        /// global CSS classes
        /// </summary>
        [DataMember]
        public string UniqueIdentifier { get; private set; }

        /// <summary>
        /// Gets the width of the SVG
        /// </summary>
        [DataMember]
        public int Width { get; private set; }

        /// <summary>
        /// Gets the height of the SVG
        /// </summary>
        [DataMember]
        public int Height { get; private set; }

        /// <summary>
        /// Gets the svg definitions
        /// </summary>
        [DataMember(Name = "Defs")]
        public SvgElement[] Definitions { get; private set; }

        /// <summary>
        /// Gets the Svg styles
        /// </summary>
        [DataMember]
        public SvgCssStyle[] Styles { get; private set; }

        /// <summary>
        /// Gets the root group containing all SVG elements
        /// </summary>
        [DataMember]
        public SvgGroup RootGroup { get; private set; }

        /// <summary>
        /// Puts an XElement and its children that have no namespace
        /// into the given namespace
        /// </summary>
        /// <param name="element">Element to set the namespace on</param>
        /// <param name="xmlns">Namespace to apply</param>
        private static void SetDefaultNamespace(XElement element, XNamespace xmlns)
        {
            // Only elements with no namespace are moved; elements that already carry a namespace
            // keep it, though their children are still visited.
            if (string.IsNullOrEmpty(element.Name.NamespaceName))
            {
                element.Name = xmlns + element.Name.LocalName;
            }

            // Recursion goes one level per element depth, so very deep trees use a matching amount
            // of stack.
            foreach (XElement childElement in element.Elements())
            {
                SetDefaultNamespace(childElement, xmlns);
            }
        }

        /// <summary>
        /// Creates a new instance of an SVG class
        /// </summary>
        /// <param name="width">Width of the SVG</param>
        /// <param name="height">Height of the SVG</param>
        /// <param name="definitions">Any SVG definitions</param>
        /// <param name="styles">Any SVG styles</param>
        /// <param name="rootGroup">The root SVG group that contains all other SVG elements</param>
        /// <param name="uniqueIdentifier">
        /// The SVG unique identifier, used to name the SVG global CSS classes
        /// </param>
        public SvgData(int width, int height, IEnumerable<SvgElement> definitions,
            IEnumerable<SvgCssStyle> styles, SvgGroup rootGroup, string uniqueIdentifier)
        {
            Width = width;
            Height = height;

            // Copied into arrays so later changes to the caller's sequences do not change this
            // data; null sequences throw here.
            Definitions = definitions.ToArray();
            Styles = styles.ToArray();

            RootGroup = rootGroup;
            UniqueIdentifier = uniqueIdentifier;

            // This changes the caller's group object, not a copy; a group that already has an Id
            // keeps it here.
            if (rootGroup != null && rootGroup.Id == null)
            {
                // If a root group has no Id name it the SvgData's unique identifier,
                // to group all SVG styles under
                rootGroup.Id = UniqueIdentifier;
            }
        }

        /// <summary>
        /// Each rule is prefixed with the root group's id, scoping it to that group. Example: id
        /// "abc" and style Id ".line" with Style "stroke:red" give "#abc .line{stroke:red}".
        /// </summary>
        private string GetAllStylesAsString(string rootGroupId)
        {
            var stylesText = new StringBuilder(1024);
            stylesText.AppendLine();
            foreach (var style in Styles)
            {
                stylesText.Append('\t');
                stylesText.Append('#');
                stylesText.Append(rootGroupId);
                stylesText.Append(' ');
                stylesText.Append(style.Id);
                stylesText.Append('{');
                stylesText.Append(style.Style);
                stylesText.Append('}');
                stylesText.AppendLine();
            }
            return stylesText.ToString();
        }

        /// <summary>
        /// Creates the SVG XDocument that has no xmlns attribute and a
        /// fully qualified SVG namespace on all child elements
        /// </summary>
        /// <returns>XDocument of SVG file</returns>
        public XDocument CreateSvgDocument()
        {
            var ns = (XNamespace)DefaultSvgNamespace;
            var svg = new XElement(ns + "svg", new XAttribute("width", Width), new XAttribute("height", Height), new XAttribute("version", "1.1"));

            // A defs element is written only when there is at least one definition or one style;
            // with neither, it is left out.
            if ((Definitions.Length + Styles.Length) != 0)
            {
                var defs = new XElement(ns + "defs", Definitions.Select(d => d.CreateSvgXElement()).Cast<object>().ToArray());

                if (Styles.Length != 0)
                {
                    // Rules are scoped to UniqueIdentifier, which matches the id the root group is
                    // given below, so both must stay the same value.
                    var stylescontents = GetAllStylesAsString(UniqueIdentifier);
                    var stylesElement = new XElement(ns + "style", new XAttribute("type", "text/css"), new XCData(stylescontents));
                    defs.Add(stylesElement);
                }
                svg.Add(defs);
            }

            if (RootGroup != null)
            {
                // The group's Id is swapped to UniqueIdentifier just for rendering and then put
                // back, so the scoped rules match while the caller's object keeps its Id. If
                // CreateSvgXElement throws, the Id is not restored.
                var originalGroupId = RootGroup.Id;
                RootGroup.Id = UniqueIdentifier;
                svg.Add(RootGroup.CreateSvgXElement());
                RootGroup.Id = originalGroupId;
            }

            // Children built without a namespace are moved into the SVG namespace last, after
            // every element has been added.
            SetDefaultNamespace(svg, ns);
            return new XDocument(svg);
        }
    }
}
