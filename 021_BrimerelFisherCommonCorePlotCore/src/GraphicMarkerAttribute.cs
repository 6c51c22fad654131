using System;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// An attribute that can be applied to classes, enums, interfaces, or delegate types that marks
    /// the coloring scheme to use for the xml passed to the MarkerGenerator.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum
      | AttributeTargets.Interface | AttributeTargets.Delegate)]
    public sealed class GraphicMarkerAttribute : Attribute, IGraphicMarkerAttribute, ICloneable
    {
        #region Fields

        private MarkerAction _action;
        private MarkerStyle _style = MarkerStyle.FilledBox;
        private bool _behindTheGraph;
        private PlotColor _lineColor = PlotColor.Black;
        private PlotColor _fillColor = PlotColor.White;

        #endregion

        #region Properties


        /// <summary>
        /// Get or set the action that will be taken when a peak is selected (mouse down) or removed (mouse.up).
        /// </summary>
        public MarkerAction Action
        {
            get => _action;
            set => _action = value;
        }

        /// <summary>
        /// Gets or sets the type of marker that will be used to visualize the graphic marker attribute.
        /// This is the drawing style on the trace.
        /// </summary>
        public MarkerStyle Style
        {
            get => _style;
            set => _style = value;
        }

        [Obsolete("Use Action")]
        public bool ClearAllMarkers
        {
            // This reads true only for RemoveAll. Setting it to false clears any action, not just
            // RemoveAll.
            get => (_action == MarkerAction.RemoveAll) ? true : false;
            set => _action = (value == true) ? MarkerAction.RemoveAll : MarkerAction.None;
        }

        [Obsolete("Use Action")]
        public bool ClearMarkersInRange
        {
            // Setting this to false resets Action to None, even if Action held another value.
            get => (_action == MarkerAction.RemoveOverlappingRange) ? true : false;
            set => _action = (value == true) ? MarkerAction.RemoveOverlappingRange : MarkerAction.None;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the marker is going to be drawn behind the graph
        /// (it will shade the graph) or whether it will be drawn on top of the graph.
        /// </summary>
        public bool BehindTheGraph
        {
            get => _behindTheGraph;
            set => _behindTheGraph = value;
        }

        /// <summary>
        /// The color to draw the line, rectangle, or inset line color.
        /// </summary>
        public PlotColor LineColor
        {
            get => _lineColor;
            set => _lineColor = value;
        }

        /// <summary>
        /// The color to fill a rectangle. This will be white by default.
        /// </summary>
        public PlotColor FillColor
        {
            get => _fillColor;
            set => _fillColor = value;
        }

        public int Thickness { get; set; }
        #endregion

        #region IGraphicMarkerAttribute Members

        /// <summary>
        /// Performs a shallow copy of the information contained in this object.
        /// </summary>
        /// <returns>A shallow copy of this object.</returns>
        public object Clone()
        {
            // A shallow copy is enough here, because every field is a value, or an enum or colour
            // copied with the attribute.
            return MemberwiseClone();
        }

        /// <summary>
        /// Gets the pick style associated with this graphic marker when it is being picked.
        /// </summary>
        /// <returns>The pick style to use when being visualized in the graph.</returns>
        public PickStyle PickStyle()
        {
            // Range-removal actions always pick horizontally, whatever the Style is.
            if (_action == MarkerAction.RemoveOverlappingRange ||
                _action == MarkerAction.RemoveContainedInRange)
                return BrimerelFisher.CommonCore.PlotCore.PickStyle.Horizontal;

            switch (Style)
            {
                case MarkerStyle.Box:
                    return BrimerelFisher.CommonCore.PlotCore.PickStyle.Box;
                case MarkerStyle.DiagonalLine:
                    return BrimerelFisher.CommonCore.PlotCore.PickStyle.Diagonal;
                case MarkerStyle.FilledBox:
                    return BrimerelFisher.CommonCore.PlotCore.PickStyle.Box;
                case MarkerStyle.HorizontalLine:
                    return BrimerelFisher.CommonCore.PlotCore.PickStyle.Horizontal;
                case MarkerStyle.VerticalLine:
                    return BrimerelFisher.CommonCore.PlotCore.PickStyle.Vertical;
                default:
                    // Styles that are not listed fall back to Automatic picking.
                    return BrimerelFisher.CommonCore.PlotCore.PickStyle.Automatic;
            }
        }

        #endregion
    }
}
