/*
 * Describes a rectangle drawn as an outline, pairing its bounds with a brush and a pen held as the
 * IRenderPen interface rather than a concrete type; all three values are fixed once the object
 * initializer ends.
 */
using System.Diagnostics.CodeAnalysis;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers
{
    /// <summary>
    /// An outline rectangle
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "Adds no complexity if inherited by many subclasses.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "")]
    public record RenderOutlineRectangle : RenderItem
    {


		
        /// <summary>
        /// Rectangle Bounds
        /// </summary>
        public PlotRectangle Rectangle
        {
            get => m__Rectangle;
            init { m__Rectangle = value; }
        }

		
        /// <summary>
        /// Gets the brush
        /// </summary>
        public PlotBrush Brush
        {
            get => m__Brush;
            init { m__Brush = value; }
        }

        /// <summary>
        /// Gets the pen
        /// </summary>
        public IRenderPen Pen
        {
            get => m__Pen;
            init { m__Pen = value; }
        }

        private readonly PlotRectangle m__Rectangle;
	    private readonly PlotBrush m__Brush;
	    /// <summary>
	    /// Only the reference is stored, so a pen left unset stays null, and record equality
	    /// compares it through the pen's own Equals.
	    /// </summary>
	    private readonly IRenderPen m__Pen;
    }
}
