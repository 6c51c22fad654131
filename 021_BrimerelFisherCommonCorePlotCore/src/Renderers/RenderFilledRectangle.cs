/*
 * Describes a rectangle painted solidly in one color, as an immutable record derived from
 * RenderItem; both values are set only through object initializers and then read back unchanged.
 */
using System.Diagnostics.CodeAnalysis;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers
{
    /// <summary>
    /// A filled rectangle
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "Adds no complexity if inherited by many subclasses.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "")]
    public record RenderFilledRectangle : RenderItem
    {


        /// <summary>
        /// Gets the fill color
        /// </summary>
        public PlotColor FillColor
        {
            get => m__FillColor;
            // Assignable only in an object initializer or a with expression, which is why the
            // readonly field can be written here.
            init { m__FillColor = value; }
        }

		
        /// <summary>
        /// Rectangle Bounds
        /// </summary>
        public PlotRectangle Rectangle
        {
            get => m__Rectangle;
            init { m__Rectangle = value; }
        }



        /// <summary>
        /// The record's synthesized Equals compares these private fields.
        /// </summary>
        private readonly PlotColor m__FillColor;
	    private readonly PlotRectangle m__Rectangle;
    }
}
