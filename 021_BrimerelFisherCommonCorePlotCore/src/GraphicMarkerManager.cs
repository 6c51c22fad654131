using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

// ReSharper disable once CheckNamespace
namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A constant set of values to use for a single type of UI click in a graph, and place
    /// a selection marker there appropriately
    /// </summary>
    public class GraphicMarkerManager
    {
        /// <summary>
        /// This is group name we are using specifically to associate markers we create from the
        /// click event, to be able to clear them back out as needed.
        /// </summary>
        public const string Key = "free form marker";

        /// <summary>
        /// The graph plot markers are added to.
        /// </summary>
        private GraphPlotBase _graphPlot;

        /// <summary>
        /// Gets or sets the graph plot we want to use to add markers.
        /// </summary>
        public GraphPlotBase GraphPlot
        {
            get
            {
                return _graphPlot;
            }

            set
            {
                _graphPlot = value;
            }
        }

        /// <summary>
        /// Gets the attributes of this marker handler
        /// </summary>
        public GraphicMarkerAttribute Attributes
        {
            get
            {
                return _graphicMarkerAttribute;
            }
        }

        /// <summary>
        /// Gets the read-only collection of markers that this object has created selections for.
        /// </summary>
        public ReadOnlyCollection<GraphicMarker> Markers
        {
            get
            {
                // A fresh read-only wrapper over the live list.
                return new ReadOnlyCollection<GraphicMarker>(_markers);
            }
        }

        /// <summary>
        /// Replaces all the markers in this handler - though it does NOT replace attributes,
        /// or data!
        /// </summary>
        /// <param name="markers">
        /// The list of markers to set this handler to 
        /// </param>
        public void ReplaceAll(IList<GraphicMarker> markers)
        {
            // Throws if markers is null, after the current list has already been cleared.
            _markers.Clear();
            _markers.AddRange(markers);
            // Pushes the new set onto the plot, replacing any Key-group markers there. This does
            // nothing when no plot is set.
            GraphicMarkerSet();
        }

        /// <summary>
        /// This is the routine that handles the creation or removal of markers based on the
        /// events that arise in a plot.  The plot will return some values based on what key
        /// was pressed and where the mouse was clicked..   We then can decide if we want to
        /// handle that action, based on what the application sent to us as the action
        /// we wish to participate in.
        /// </summary>
        /// <param name="startPosition">
        /// The start Position.
        /// </param>
        /// <param name="endPosition">
        /// The end Position.
        /// </param>
        /// <param name="startIntensity">
        /// The start Intensity.
        /// </param>
        /// <param name="endIntensity">
        /// The end Intensity.
        /// </param>
        /// <param name="selectedTrace">
        /// The selected Trace.
        /// </param>
        public void GraphicMarkerHandler(double startPosition, double endPosition, double startIntensity, double endIntensity, int selectedTrace)
        {
            // this is the reverse action that will allow us to remove any
            // of the markers that we had put on the displayed spectrum
            // according to their position.
            if (_graphicMarkerAttribute.Action == MarkerAction.RemoveOverlappingRange)
            {
                // group name needs to be Key for this to succeed,
                _graphPlot.RemoveMarker(startPosition, endPosition, Key, selectedTrace, false);
                // Resyncs the local list from the plot, because the removal happens only in the
                // plot's list.
                ResetKnownMarkers();
            }
            else if (_graphicMarkerAttribute.Action == MarkerAction.RemoveContainedInRange)
            {
                // group name needs to be Key for this to succeed,
                _graphPlot.RemoveMarker(startPosition, endPosition, Key, selectedTrace, true);
                // Resyncs the local list from the plot after the removal, as above.
                ResetKnownMarkers();
            }
            else
            {
                // marker style translated from the attribute style.
                GraphicMarker.Style markerStyle;

                // mark behind/front from handler.
                bool behind = _graphicMarkerAttribute.BehindTheGraph;

                // fill - off only for unrecognized styles.
                bool fill = true;

                // line color
                PlotColor lineColor = _graphicMarkerAttribute.LineColor;

                // fill color
                PlotColor fillColor = _graphicMarkerAttribute.FillColor;

                // id value is the selected trace
                int traceId = selectedTrace;

                // thickness from attribute
                int width = _graphicMarkerAttribute.Thickness;

                // translates type attribute
                switch (_graphicMarkerAttribute.Style)
                {
                    // Any action other than the two removal actions creates a marker.
                    case MarkerStyle.FilledBox:
                        {
                            markerStyle = GraphicMarker.Style.Rectangle;
                        }

                        break;
                    case MarkerStyle.DiagonalLine:
                        {
                            markerStyle = GraphicMarker.Style.Line;
                        }

                        break;
                    case MarkerStyle.HorizontalLine:
                        {
                            markerStyle = GraphicMarker.Style.Line;

                            // its a line with no height
                            startIntensity = endIntensity;
                        }

                        break;
                    case MarkerStyle.VerticalLine:
                        {
                            markerStyle = GraphicMarker.Style.Line;

                            // its a line with no width
                            startPosition = endPosition;
                        }

                        break;
                    default:
                        {
                            markerStyle = GraphicMarker.Style.Rectangle;
                            // Unrecognised styles give an unfilled outline rectangle.
                            fill = false;
                        }

                        break;
                }

                // IdValue is the selected trace, so RemoveAll on a trace id also removes these
                // markers.
                GraphicMarker newMarker = new GraphicMarker
                {
                    // translate this enum from attribute to a domain-specific value.
                    MarkerStyle = markerStyle,

                    // scale type is always absolute when this method is employed.
                    IntensityScale = GraphicMarker.ScaleType.Absolute,

                    // fill color has to be understood relative to whether it is
                    // supposed to be behind or in front of the data in the plot.. not our
                    // decision.
                    Behind = behind,
                    StartIntensity = startIntensity,
                    EndIntensity = endIntensity,
                    StartPosition = startPosition,
                    EndPosition = endPosition,
                    TraceMarkerDrawnOn = selectedTrace,
                    Outline = true,
                    Fill = fill,
                    LineColor = lineColor,
                    Thickness = width,
                    FillColor = fillColor,
                    SymbolAtMarkerEnds = null,
                    IdValue = traceId,
                    FillDirection = GraphicMarker.FillDirectionType.FillUp,
                    GroupName = Key,
                };
                // The marker is added both to the plot and to the local list, keeping the two in
                // step.
                _graphPlot.AddMarker(newMarker);
                _markers.Add(newMarker);
            }
        }

        /// <summary>
        /// This method should be called whenever the plot graph would like to reset the known list
        /// of graphic markers this handler class can access.
        /// </summary>
        public void ResetKnownMarkers()
        {
            // Throws if no plot is set.
            ReadOnlyCollection<GraphicMarkerBase> source = _graphPlot.AnnotationMarkerList.MarkerList;

            // Only GraphicMarker instances in the Key group are kept; other annotations on the
            // plot are ignored.
            _markers.Clear();

            if (source != null)
            {
                foreach (GraphicMarkerBase baseMarker in source)
                {
                    if (baseMarker is GraphicMarker marker && marker.GroupName == Key)
                    {
                        _markers.Add(marker);
                    }
                }
            }
        }

        /// <summary>
        /// This method should be called whenever the object would like to clear out the
        /// existing set of markers it has created and use the set in the local cache.
        /// </summary>
        public void GraphicMarkerSet()
        {
            if (_graphPlot == null)
            {
                return;
            }

            // Removes every Key-group marker before re-adding the local set, so re-applying does
            // not duplicate markers.
            _graphPlot.RemoveMarker(Key);

            if (_markers != null)
            {
                foreach (GraphicMarker marker in _markers)
                {
                    _graphPlot.AddMarker(marker);
                }
            }
        }

        /// <summary>
        /// This method should be called whenever the plot view wants to set a new set of
        /// attributes to use when drawing graph markers in the current plot.
        /// </summary>
        /// <param name="attribute">
        /// The attribute change we want to incorporate
        /// </param>
        public void GraphicMarkerUpdate(IGraphicMarkerAttribute attribute)
        {
            if (attribute != null)
            {
                // When clearing, the attribute itself is not stored, so the current style stays in
                // effect.
                if (attribute.ClearAllMarkers)
                {
                    _graphPlot?.RemoveMarker(Key);

                    _markers?.Clear();
                }
                else
                {
                    // A clone is stored so later changes by the caller do not leak in. If the
                    // clone is not a GraphicMarkerAttribute, the field becomes null and the next
                    // handler call throws.
                    _graphicMarkerAttribute = attribute.Clone() as GraphicMarkerAttribute;
                }
            }
        }

        /// <summary>
        /// Holds the set of attributes related to all of our annotation markers.
        /// </summary>
        private GraphicMarkerAttribute _graphicMarkerAttribute = new GraphicMarkerAttribute();

        /// <summary>
        /// Holds the set of markers we know about to this object.
        /// </summary>
        private readonly List<GraphicMarker> _markers = new List<GraphicMarker>();
    }
}
