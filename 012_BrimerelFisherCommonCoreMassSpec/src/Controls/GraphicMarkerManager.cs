/*
 * Builds graphic markers from a position and intensity range using the current
 * GraphicMarkerAttribute settings. Each marker is added to the assigned plot and also recorded in
 * a list. GraphicMarkerSet can then redraw every recorded marker, for example after the plot
 * changes. GraphicMarkerUpdate either replaces the settings with a copy or clears every marker
 * from both the plot and the list.
 */
using System.Collections.Generic;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    public class GraphicMarkerManager
    {
        /// <summary>
        /// May be null: markers are then only recorded, and are drawn once a plot is assigned and
        /// GraphicMarkerSet is called.
        /// </summary>
        private GraphPlotBase _graphPlot = null;

        /// <summary>
        /// Private copy of the settings, so a caller's later edits to its own attribute do not
        /// affect new markers.
        /// </summary>
        private GraphicMarkerAttribute _graphicMarkerAttribute = new GraphicMarkerAttribute();
        /// <summary>
        /// Every marker created since the last clear, kept in insertion order for redrawing.
        /// </summary>
        private List<GraphicMarker> _markers = new List<GraphicMarker>();

        public GraphPlotBase GraphPlot
        {
            get => _graphPlot;
            set => _graphPlot = value;
        }

        /// <summary>
        /// Turns a drag or region into one marker, shaped by the current attribute style.
        /// </summary>
        public void GraphicMarkerHandler(double startPosition, double endPosition, double startIntensity,
            double endIntensity, int selectedTrace)
        {
            GraphicMarker.Style markerStyle;
            GraphicMarker.ScaleType intensityScaleType = GraphicMarker.ScaleType.Absolute;


            bool behind = _graphicMarkerAttribute.BehindTheGraph;
            Color lineColor = _graphicMarkerAttribute.LineColor;
            Color fillColor = _graphicMarkerAttribute.FillColor;

            int idValue = selectedTrace;

            string groupName = string.Empty;

            // Line styles collapse one axis. For HorizontalLine with intensities 10 to 50, the
            // start becomes 50, giving a flat line at 50. For VerticalLine, the start position
            // takes the end position. DiagonalLine keeps both ends. FilledBox and any other value
            // become a rectangle.
            switch (_graphicMarkerAttribute.Style)
            {
                case MarkerStyle.DiagonalLine:
                    markerStyle = GraphicMarker.Style.Line;
                    break;

                case MarkerStyle.FilledBox:
                    markerStyle = GraphicMarker.Style.Rectangle;
                    break;

                case MarkerStyle.HorizontalLine:
                    markerStyle = GraphicMarker.Style.Line;
                    startIntensity = endIntensity;
                    break;

                case MarkerStyle.VerticalLine:
                    markerStyle = GraphicMarker.Style.Line;
                    startPosition = endPosition;
                    break;
                default:
                    markerStyle = GraphicMarker.Style.Rectangle;
                    break;
            }

            // Every marker uses absolute intensity scale, outline and fill, upward fill, no end
            // symbols and an empty group name. The selected trace serves as both the drawing trace
            // and the id value.
            GraphicMarker marker = new GraphicMarker
            {
                MarkerStyle = markerStyle, IntensityScale = intensityScaleType, Behind = behind,
                StartIntensity = startIntensity, EndIntensity = endIntensity, StartPosition = startPosition,
                EndPosition = endPosition, TraceMarkerDrawnOn = selectedTrace, Outline = true, Fill = true,
                LineColor = lineColor, FillColor = fillColor, SymbolAtMarkerEnds = null, IdValue = idValue,
                FillDirection = GraphicMarker.FillDirectionType.FillUp, GroupName = groupName
            };

            _graphPlot?.AddMarker(marker);
            // Recorded even when no plot is assigned, so GraphicMarkerSet can draw it later.
            _markers.Add(marker);
        }

        /// <summary>
        /// Does nothing without a plot. Otherwise it calls ClearAnnotation first, then re-adds
        /// every recorded marker in the order it was created.
        /// </summary>
        public void GraphicMarkerSet()
        {
            if (_graphPlot == null)
            {
                return;
            }

            _graphPlot.ClearAnnotation();

            if (_markers != null)
            {
                foreach (GraphicMarker marker in _markers)
                {
                    _graphPlot.AddMarker(marker);
                }
            }
        }

        public void GraphicMarkerUpdate(GraphicMarkerAttribute attribute)
        {
            if (attribute != null)
            {
                // A clear request removes the markers but does not change the stored style
                // settings.
                if (attribute.ClearAllMarkers)
                {
                    _graphPlot?.ClearMarkers();

                    _markers?.Clear();
                }
                else
                {
                    // The copy is stored instead of the caller's instance, so later edits by the
                    // caller do not leak in.
                    if (attribute.Clone() is GraphicMarkerAttribute copy)
                    {
                        _graphicMarkerAttribute = copy;
                    }
                }
            }
        }
    }
}
