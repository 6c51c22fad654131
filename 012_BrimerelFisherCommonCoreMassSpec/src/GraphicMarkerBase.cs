using System;
using System.Linq;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Abstract base class, which declares interface for all marker classes.
    /// </summary>
    public abstract class GraphicMarkerBase
    {
        /// <summary>
        /// Property, which returns the Start Intensity used by the GraphicMarker.
        /// </summary>
        public double StartIntensity
        {
            // Meant as absolute data or as percent, depending on the derived marker's
            // IntensityScale.
            get; set;
        }

        /// <summary>
        /// Property, which returns the End Intensity used by the GraphicMarker.
        /// </summary>
        public double EndIntensity
        {
            get; set;
        }

        /// <summary>
        /// Property, which returns the Start XPosition used by the GraphicMarker.
        /// </summary>
        public double StartPosition
        {
            get; set;
        }

        /// <summary>
        /// Property, which returns the End XPosition used by the GraphicMarker.
        /// </summary>
        public double EndPosition
        {
            get; set;
        }

        /// <summary>
        /// Property to hold a symbol if this marker is styled with symbole at its ends.
        /// </summary>
        public ISymbol SymbolAtMarkerEnds
        {
            // Also read by GraphicMarkerList to match markers for removal, both by instance and by
            // Symbol shape.
            get;
            set;
        }

        /// <summary>
        /// Property, which returns the Trace that this Marker is being drawn on.
        /// </summary>
        public Int32 TraceMarkerDrawnOn
        {
            // -1 means the marker belongs to every trace when drawing.
            get; set;
        }

        /// <summary>
        /// Property, which returns the Id of this Marker.
        /// </summary>
        public Int32 IdValue
        {
            get;set;
        }

        /// <summary>
        /// Property, which returns the Groupname of this Marker.
        /// </summary>
        public string GroupName
        {
            // Used only by the name-based Remove; a null name never matches.
            get; set;
        }

        /// <summary>
        /// Method for position and intensity comparison
        /// </summary>
        /// <param name="marker">The marker with which compare</param>
        /// <returns>True if they are located in same position</returns>
        public bool SameLocation( GraphicMarkerBase marker )
        {
            // Exact double equality: values that differ by rounding do not match, and a null
            // marker argument throws.
            return this.StartIntensity == marker.StartIntensity
                && this.EndIntensity == marker.EndIntensity
                && this.StartPosition == marker.StartPosition
                && this.EndPosition == marker.EndPosition;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        protected GraphicMarkerBase()
        {
        }

        #region Abstract Methods
        /// <summary>
        /// Abstract method, which requires any implementing classes to contain
        /// a function, which draws the marker.
        /// </summary>
        /// <param name="graphics">The graphics context to draw the marker on.</param>
        /// <param name="behind">A flag to determine if the marker should be drawn behind
        /// the trace, or on top of the trace.</param>
        /// <param name="xScaler">The scaling (from data-value to pixel) to use for the X-axis</param>
        /// <param name="yScaler">The scaling (from data-value to pixel) to use for the Y-axis</param>
        /// <param name="amplify">The data for scaling the trace values</param>
        /// <param name="traceMarkerDrawnOn">The trace Id for which trace this marker should be associated with for drawing</param>
        public abstract void DrawMarker(Graphics graphics, bool behind, DataScaler xScaler, DataScaler yScaler, 
            Amplify amplify, int traceMarkerDrawnOn);

        /// <summary>
        /// Abstract method, which tests to see if a spot on the screen would 'hit'
        /// the marker.
        /// </summary>
        /// <param name="graphics">The graphics context of the screen</param>
        /// <param name="x">The x-pixel location on the screen</param>
        /// <param name="y">The y-pixel location on the screen</param>
        /// <param name="amplify">The amplification of the trace</param>
        /// <param name="region">The Region object defining the locations on the screen for the 
        /// plot axes</param>
        /// <param name="traceId">The Id of the trace, in a multi-curve scenario</param>
        /// <returns></returns>
        public abstract bool HitTest(Graphics graphics, int x, int y, Amplify amplify, CursorRegion region, int traceId);
        #endregion
    }
}
