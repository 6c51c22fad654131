/*
 * Settings used when new graphic markers are created: style, line and fill colours, whether to
 * draw behind the graph, and a request to clear all markers. Clone lets a holder keep its own
 * copy, separate from the caller's instance.
 */
using System;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum |
        AttributeTargets.Interface | AttributeTargets.Delegate)]
    public sealed class GraphicMarkerAttribute : Attribute, ICloneable
    {
        /// <summary>
        /// Markers default to a white fill with a black outline, drawn as a filled box.
        /// </summary>
        private Color _fillColor = Color.White;
        private Color _lineColor = Color.Black;
        private MarkerStyle _style = MarkerStyle.FilledBox;
        public bool BehindTheGraph { get; set; }
        public bool ClearAllMarkers { get; set; }

        public Color FillColor
        {
            get => _fillColor;
            set => _fillColor = value;
        }

        public Color LineColor
        {
            get => _lineColor;
            set => _lineColor = value;
        }

        public MarkerStyle Style
        {
            get => _style;
            set => _style = value;
        }

        /// <summary>
        /// Returns a memberwise copy, so later property assignments on either object do not affect
        /// the other.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone() as GraphicMarkerAttribute ?? new GraphicMarkerAttribute();
        }
    }
}
