/*
 * Describes a rectangle filled with a linear gradient from StartColor to EndColor, laid out
 * according to Mode; like the other render records, it derives from RenderItem and keeps each
 * value in a readonly field settable only through init accessors.
 */
using System.Diagnostics.CodeAnalysis;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers
{
    /// <summary>
    /// A linear gradient square
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "Adds no complexity if inherited by many subclasses.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "")]
    public record RenderGradientRectangle : RenderItem
    {


        /// <summary>
        /// Start color
        /// </summary>
        public PlotColor StartColor
        {
            get => m__StartColor;
            init { m__StartColor = value; }
        }
        
		
        /// <summary>
        /// End color
        /// </summary>
        public PlotColor EndColor
        {
            get => m__EndColor;
            init { m__EndColor = value; }
        }

		
        /// <summary>
        /// Gets the linear gradient mode
        /// </summary>
        public PlotLinearGradientMode Mode
        {
            get => m__Mode;
            init { m__Mode = value; }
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
        /// A color left out of the initializer keeps its type's default value, since no constructor
        /// assigns these fields.
        /// </summary>
        private readonly PlotColor m__StartColor;
	    private readonly PlotColor m__EndColor;
	    /// <summary>
	    /// Mode is stored as given; nothing here checks it against the enum's defined values.
	    /// </summary>
	    private readonly PlotLinearGradientMode m__Mode;
	    private readonly PlotRectangle m__Rectangle;
    }
}
