using System.ComponentModel;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Double-Y and Basic Graph both use these enumerations
    /// </summary>
    public static class GraphEnums
    {
        /// <summary>
        /// The text the mouse info should display when on the trace 
        /// </summary>
        public enum RightOfTrace
        {
            /// <summary>
            /// No value is displayed
            /// </summary>
            [Description("Blank")]
            Blank,

            /// <summary>
            /// The value of the Axis where the mouse is positioned is displayed
            /// </summary>
            [Description("Axis Value")]
            Axis,

            /// <summary>
            /// The scaling value where the trace is at is displayed
            /// </summary>
            [Description("Scaling Value")]
            Scaling,

            /// <summary>
            /// The title of the trace is displayed
            /// </summary>
            [Description("Trace Title")]
            TraceTitle,

            /// <summary>
            /// The scan index of the displayed data
            /// </summary>
            [Description("Y-Axis & Scan Index")]
            ScanIndex
        }
    }
}
