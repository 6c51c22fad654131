using System;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements
{
    /// <summary>
    /// Defines an SVG CSS style directive
    /// </summary>
    public sealed class SvgCssStyle : SvgElement, IEquatable<SvgCssStyle>
    {
        /// <summary>
        /// Not an actual element of SVG, so no code for this
        /// </summary>
        public override string ElementTypeCode
        {
            // Null code: this type has no element kind in the serialized form.
            get { return null; }
        }

        /// <summary>
        /// For serialization
        /// </summary>
        public SvgCssStyle()
        {
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns><c>true</c> if the specified object  is equal to the current object; otherwise, <c>false</c>.</returns>
        public bool Equals( SvgCssStyle other )
        {
            // Equal when Id and Style match by ordinal string comparison. A null other is never
            // equal.
            return other != null &&
                   other.Id == Id &&
                   other.Style == Style;
        }

        /// <summary>
        /// GetHashCode
        /// </summary>
        public override int GetHashCode()
        {
            // Null fields are skipped, so a style with both fields null hashes to 17. Equal styles
            // always hash alike. The multiplication wraps on overflow in the default unchecked
            // context.
            var hash = 17;
            if ( Id != null )
            {
                hash = hash * 1117 + Id.GetHashCode();
            }
            if ( Style != null )
            {
                hash = hash * 1117 + Style.GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="SvgCssStyle"/>
        /// </summary>
        /// <param name="id">The id to use to reference this style</param>
        /// <param name="style">The style to create</param>
        public SvgCssStyle( string id, string style )
        {
            this.Id = id;
            this.Style = style;
        }

        /// <summary>
        /// Returns null. Not an actual element to be serialized in an SVG file
        /// </summary>
        /// <returns>null</returns>
        public override System.Xml.Linq.XElement CreateSvgXElement()
        {
            // Callers must expect null here. XContainer.Add ignores a null item, so adding it to a
            // parent writes nothing.
            return null;
        }
    }
}
