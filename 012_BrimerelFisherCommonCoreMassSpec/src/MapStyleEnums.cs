using System.ComponentModel;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Double-Y and Basic Graph both use these enumerations
    /// </summary>
    public static class MapStyleEnums
    {
        /// <summary>
        /// The map display styles
        /// </summary>
        public enum Style
        {
            /// <summary>
            /// The Description text is what users see for each style, so editing it changes the
            /// displayed name but not the enum value.
            /// </summary>
            [Description("Separate")]
            Separate,

            [Description("Colored Separate")]
            ColoredSeparate,

            [Description("Wire Frame")]
            Wireframe,

            [Description("Hidden Line")]
            HiddenLine,

            [Description("Shaded")]
            Shaded,

            [Description("Shaded Lined")]
            ShadedLined,

            /// <summary>
            /// Density must stay the last member.
            /// </summary>
            [Description("Density")]
            Density
        }
    }
}
