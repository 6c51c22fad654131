using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

// ReSharper disable once CheckNamespace
namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A list of mass spectral annotation markers.  Can search for marker hits.
    /// </summary>
    public class GraphicMarkerList
    {
        /// <summary>
        /// The marker collection.
        /// </summary>
        private List<GraphicMarkerBase> _graphicMarkerList = null;

        /// <summary>
        /// Gets a read only interface to the marker list in this class.
        /// </summary>
        public ReadOnlyCollection<GraphicMarkerBase> MarkerList
        {
            // Builds a new wrapper on every read, so callers see later additions and removals, but
            // cannot change the list themselves. Before anything has been added the result is
            // null, not an empty collection.
            get
            {
                if (_graphicMarkerList != null)
                {
                    return new ReadOnlyCollection<GraphicMarkerBase>(_graphicMarkerList);
                }

                return null;
            }
        }

        /// <summary>
        /// Initializes a new instance of the GraphicMarkerList class.
        /// </summary>
        public GraphicMarkerList()
        {
        }

        /// <summary>
        /// Initializes a new instance of the GraphicMarkerList class, copying from
        /// the original.
        /// </summary>
        /// <param name="markerListToCopy">
        /// The marker list To Copy.
        /// </param>
        public GraphicMarkerList(GraphicMarkerList markerListToCopy)
        {
            // A null source leaves this list empty, with no backing list created.
            if (markerListToCopy == null)
            {
                return;
            }

            // Only the references are copied, so both lists share the same marker objects.
            Add(markerListToCopy);
        }

        /// <summary>
        /// This method adds the contents of the passed list to this object.
        /// </summary>
        /// <param name="markerList">
        /// The passed list of markers
        /// </param>
        public void Add(GraphicMarkerList markerList)
        {
            // A null list, or one that has never had a marker added, leaves this list unchanged
            // and does not create the backing list.
            if (markerList == null)
            {
                return;
            }

            List<GraphicMarkerBase> passedList = markerList._graphicMarkerList;

            if (passedList != null)
            {
                if (_graphicMarkerList == null)
                {
                    _graphicMarkerList = new List<GraphicMarkerBase>();
                }

                // Duplicates are kept; adding the same list twice holds each marker twice.
                foreach (GraphicMarkerBase marker in passedList)
                {
                    _graphicMarkerList.Add(marker);
                }
            }
        }

        /// <summary>
        /// This method adds contents from the specified list, only for a specified
        /// trace.
        /// </summary>
        /// <param name="markerList">
        /// The passed list of markers
        /// </param>
        /// <param name="traceId">
        /// The trace Id.
        /// </param>
        public void Add(GraphicMarkerList markerList, int traceId)
        {
            // Same as the unfiltered Add. Note that the backing list is created even when no
            // marker matches the trace.
            if (markerList == null)
            {
                return;
            }

            List<GraphicMarkerBase> passedList = markerList._graphicMarkerList;

            if (passedList != null)
            {
                if (_graphicMarkerList == null)
                {
                    _graphicMarkerList = new List<GraphicMarkerBase>();
                }

                foreach (GraphicMarkerBase marker in passedList)
                {
                    // Only markers drawn on exactly this trace are taken; there is no wildcard
                    // value for this overload.
                    if (marker.TraceMarkerDrawnOn == traceId)
                    {
                        _graphicMarkerList.Add(marker);
                    }
                }
            }
        }

        /// <summary>
        /// This method adds a single marker to this list.
        /// </summary>
        /// <param name="marker">
        /// The marker.
        /// </param>
        public void Add(GraphicMarkerBase marker)
        {
            // Null markers are accepted here, and later calls will read through them.
            if (_graphicMarkerList == null)
            {
                _graphicMarkerList = new List<GraphicMarkerBase>();
            }

            _graphicMarkerList.Add(marker);
        }

        /// <summary>
        /// This routine draws every GraphicMarkerBase in the list to the appropriate graphics context.
        /// </summary>
        /// <param name="graphics">
        /// The graphics context
        /// </param>
        /// <param name="behind">
        /// The behind.
        /// </param>
        /// <param name="scalerForX">
        /// The scaler for X.
        /// </param>
        /// <param name="scalerForY">
        /// The scaler for Y.
        /// </param>
        /// <param name="amplify">
        /// The amplification factors.
        /// </param>
        /// <param name="rendered">
        /// List of rendered markers.
        /// </param>
        /// <param name="trace">
        /// Number of the trace these scalers are for.
        /// </param>
        public void Draw(IPlotRender graphics, bool behind, DataScaler scalerForX, DataScaler scalerForY, Amplify amplify, List<GraphicMarkerBase> rendered, int trace)
        {
            if (graphics != null)
            {
                if (_graphicMarkerList != null)
                {
                    // The saved pen is shared by every marker in the pass and disposed once at the
                    // end.
                    using (SavedPen markerPen = new SavedPen(graphics))
                    {
                        int forgetPenHysterisis = 0;
                        foreach (GraphicMarkerBase marker in _graphicMarkerList)
                        {
                            // The counter is tested before it is incremented, so the cached pen is
                            // dropped before the 6th, 12th, 18th marker and so on. Markers
                            // therefore reuse a pen for at most six draws.
                            if (forgetPenHysterisis++ == 5)
                            {
                                forgetPenHysterisis = 0;
                                markerPen.ForgetPen();
                            }

                            // Only markers that report they were drawn go into the rendered list.
                            // The rendered list must be non-null whenever some marker draws.
                            if (marker.DrawMarker(graphics, behind, scalerForX, scalerForY, amplify, trace, markerPen))
                            {
                                rendered.Add(marker);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method clears all the markers from the list.
        /// </summary>
        public void Clear()
        {
            // The backing list is kept, so MarkerList returns an empty collection afterwards
            // rather than null.
            if (_graphicMarkerList != null)
            {
                _graphicMarkerList.Clear();
            }
        }

        /// <summary>
        /// Test for a hit on any available marker.
        /// </summary>
        /// <param name="x">
        /// The click position in X.
        /// </param>
        /// <param name="y">
        /// The click position in Y
        /// </param>
        /// <param name="amplify">
        /// The amplify status
        /// </param>
        /// <param name="region">
        /// The region.
        /// </param>
        /// <param name="traceId">
        /// The trace Id
        /// </param>
        /// <returns>
        /// The hit marker, or null if none hit
        /// </returns>
        public GraphicMarkerBase HitTest(int x, int y, Amplify amplify, CursorRegion region, int traceId)
        {
            // This overload tests the stored markers, not only the ones rendered.
            return HitTest(x, y, amplify, region, traceId, _graphicMarkerList);
        }

        /// <summary>
        /// Test for a hit on any available marker.
        /// </summary>
        /// <param name="x">
        /// The click position in X.
        /// </param>
        /// <param name="y">
        /// The click position in Y
        /// </param>
        /// <param name="amplify">
        /// The amplify status
        /// </param>
        /// <param name="region">
        /// The region.
        /// </param>
        /// <param name="traceId">
        /// The trace Id
        /// </param>
        /// <param name="rendered">
        /// List of rendered markers.
        /// </param>
        /// <returns>
        /// The hit marker, or null if none hit
        /// </returns>
        public GraphicMarkerBase HitTest(int x, int y, Amplify amplify, CursorRegion region, int traceId, List<GraphicMarkerBase> rendered)
        {
            // Null is returned when the list or the region is null, or when nothing is hit.
            GraphicMarkerBase returnValue = null;

            if (rendered != null)
            {
                if (region != null)
                {
                    // grab the graphics size
                    PlotRectangle inner = region.Inner;

                    // Ask the region for the Data location of the known parts of the plot.
                    double leftX = region.XdataValue(inner.Left, inner.Bottom);
                    // The region converts the inner plot corners into data coordinates, so every
                    // marker is tested against the same visible window.
                    double rightX = region.XdataValue(inner.Right, inner.Bottom);
                    double lowY = region.YdataValue(inner.Bottom);
                    double highY = region.YdataValue(inner.Top);

                    // Every marker is tested and the last hit wins, so a marker later in the list
                    // takes precedence over earlier overlapping ones.
                    foreach (GraphicMarkerBase marker in rendered)
                    {
                        if (marker.HitTest(x, y, amplify, region, leftX, rightX, lowY, highY, traceId))
                        {
                            returnValue = marker;
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Removes the specified marker from the marker list, tests based on name only.
        /// </summary>
        /// <param name="markerName">
        /// Name of the marker  this could match any amount of markers, so be sure it is an identifier value.
        /// </param>
        /// <param name="trace">
        /// The trace Id.
        /// </param>
        /// <returns>
        /// True if an item was removed.
        /// </returns>
        public bool Remove(string markerName, int trace)
        {
            // Matches on both name and trace.
            return Remove(markerName, true, trace);
        }

        /// <summary>
        /// Removes the specified marker from the marker list, tests based on name only.
        /// </summary>
        /// <param name="markerName">
        /// Name of the marker  this could match any amount of markers, so be sure it is an identifier value.
        /// </param>
        /// <returns>
        /// True if an item was removed.
        /// </returns>
        public bool Remove(string markerName)
        {
            // Matches on name only, across every trace; the trace argument is ignored.
            return Remove(markerName, false, 0);
        }

        /// <summary>
        /// Removes the specified marker from the marker list, tests based on requested state.
        /// </summary>
        /// <param name="markerName">
        /// Name of the marker  this could match any amount of markers, so be sure it is an identifier value.
        /// </param>
        /// <param name="checkTrace">
        /// if marker's trace should be checked or not
        /// </param>
        /// <param name="trace">
        /// The trace Id.
        /// </param>
        /// <returns>
        /// True if an item was removed.
        /// </returns>
        private bool Remove(string markerName, bool checkTrace, int trace)
        {
            // A null name removes nothing, instead of matching the markers that have no group
            // name.
            if (markerName == null)
            {
                return false;
            }

            // The comparison is ordinal and case-sensitive. Markers whose group name is null never
            // match.
            return Remove(marker => marker.GroupName is { } name && name.Equals(markerName) && (!checkTrace || marker.TraceMarkerDrawnOn == trace));
        }

        /// <summary>
        /// Removes the specified marker from the marker list, tests based on position only.
        /// </summary>
        /// <param name="startRange">
        /// start of the range to be cleared.  Any marker that starts inside or
        /// ends inside will be removed.
        /// </param>
        /// <param name="endRange">
        /// end of the range to be cleared
        /// </param>
        /// <param name="traceId">
        /// The trace Id.
        /// </param>
        /// <param name="groupName">
        /// The group name.
        /// </param>
        /// <param name="fullyIncluded">
        /// if the entire marker must be included to be removed, or just partially overlap
        /// </param>
        /// <returns>
        /// True if an item was removed.
        /// </returns>
        public bool Remove(double startRange, double endRange, int traceId = -1, string groupName = null, bool fullyIncluded = false)
        {
            // Both ends are inclusive. A traceId below zero matches any trace, and a null or empty
            // groupName matches any group.
            return Remove(marker =>
            {
                if (fullyIncluded)
                {
                    // The whole marker must lie within the range. For example, with range 10 to
                    // 20, a marker from 12 to 18 is removed but one from 12 to 25 is kept.
                    if ((string.IsNullOrEmpty(groupName) || marker.GroupName == groupName) &&
                        (traceId < 0 || marker.TraceMarkerDrawnOn == traceId) &&
                        marker.StartPosition >= startRange &&
                        marker.StartPosition <= endRange &&
                        marker.EndPosition >= startRange &&
                        marker.EndPosition <= endRange)
                    {
                        return true;
                    }

                    return false;
                }

                // An overlap counts only when one of the marker's ends falls inside the range. A
                // marker from 5 to 25 spanning a 10 to 20 range is therefore kept.
                if ((string.IsNullOrEmpty(groupName) || marker.GroupName == groupName) &&
                    (traceId < 0 || marker.TraceMarkerDrawnOn == traceId) &&
                    ((marker.StartPosition >= startRange && marker.StartPosition <= endRange) ||
                     (marker.EndPosition >= startRange && marker.EndPosition <= endRange)))
                {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Removes the specified marker from the marker list, tests based on symbol.
        /// </summary>
        /// <param name="symbol">
        /// symbol to search for
        /// </param>
        /// <param name="traceId">
        /// The trace Id.
        /// </param>
        /// <returns>
        /// True if an item was removed.
        /// </returns>
        public bool Remove(Symbol.SymbolType symbol, int traceId)
        {
            return Remove(marker =>
            {
                // A negative traceId matches every trace. Markers whose end symbol is not a Symbol
                // are never removed.
                if ((traceId >= 0 && marker.TraceMarkerDrawnOn != traceId) ||
                    !(marker.SymbolAtMarkerEnds is Symbol records))
                {
                    return false;
                }

                return records.Shape == symbol;
            });
        }

        /// <summary>
        /// Removes the specified marker from the marker list, tests based on filter function.
        /// </summary>
        /// <param name="filter">
        /// marker filter function
        /// </param>
        /// <returns>
        /// True if an item was removed.
        /// </returns>
        public bool Remove(Func<GraphicMarkerBase, bool> filter)
        {
            // Set when at least one marker matches the filter.
            bool returnValue = false;

            if (_graphicMarkerList != null)
            {
                // The survivors are gathered first so that the list is not changed while it is
                // being enumerated.
                List<GraphicMarkerBase> newList = new List<GraphicMarkerBase>(_graphicMarkerList.Count);

                foreach (GraphicMarkerBase marker in _graphicMarkerList)
                {
                    if (filter(marker))
                    {
                        returnValue = true;
                    }
                    else
                    {
                        newList.Add(marker);
                    }
                }

                // The same list instance is refilled instead of being replaced, so nothing is
                // rewritten when no marker matched.
                if (returnValue)
                {
                    _graphicMarkerList.Clear();
                    _graphicMarkerList.AddRange(newList);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Removes the specified marker from the marker list, tests based on symbol.
        /// </summary>
        /// <param name="symbol">
        /// symbol to search for
        /// </param>
        /// <param name="traceId">
        /// The trace Id.
        /// </param>
        /// <returns>
        /// True if an item was removed.
        /// </returns>
        public bool Remove(ISymbol symbol, int traceId)
        {
            // The match is by reference identity, not by equal shape.
            return Remove(marker => (traceId < 0 || marker.TraceMarkerDrawnOn == traceId) && ReferenceEquals(marker.SymbolAtMarkerEnds, symbol));
        }

        /// <summary>
        /// Removes the specified marker from the marker list, tests based on symbol.
        /// </summary>
        /// <param name="symbol">
        /// symbol to search for
        /// </param>
        /// <returns>
        /// True if an item was removed.
        /// </returns>
        public bool Remove(Symbol.SymbolType symbol)
        {
            // Matches on every trace.
            return Remove(marker => marker.SymbolAtMarkerEnds is Symbol records && records.Shape == symbol);
        }

        /// <summary>
        /// Removes the specified marker from the marker list, tests based on symbol.
        /// </summary>
        /// <param name="symbol">
        /// symbol to search for
        /// </param>
        /// <returns>
        /// True if an item was removed.
        /// </returns>
        public bool Remove(ISymbol symbol)
        {
            return Remove(marker => ReferenceEquals(marker.SymbolAtMarkerEnds, symbol));
        }

        /// <summary>
        /// Removes the specified marker from the marker list, tests based on other marker.
        /// </summary>
        /// <param name="markerToRemove">
        /// Any marker that has the same start and end locations will be removed.
        /// </param>
        /// <returns>
        /// True if an item was removed.
        /// </returns>
        public bool Remove(GraphicMarkerBase markerToRemove)
        {
            // Matching is by SameLocation, so several markers can be removed at once.
            return Remove(marker => marker.SameLocation(markerToRemove));
        }

        /// <summary>
        /// Removes all memebers of the list that match an ID value
        /// </summary>
        /// <param name="idValueToRemove">
        /// The idValueToRemove.
        /// </param>
        /// <returns>
        /// True if an item was removed.
        /// </returns>
        public bool RemoveAll(int idValueToRemove)
        {
            return Remove(marker => marker.IdValue == idValueToRemove);
        }

        /// <summary>
        /// This routine gets the maximum value in the markers that are
        /// heights, even if they're not in the range of the current data
        /// </summary>
        /// <returns>
        /// The maximum Y value found.
        /// </returns>
        public double GetMaximumY()
        {
            // Starting at 0 means an empty list, or one where every intensity is negative, gives
            // 0. Unlike the per-trace overload, ExcludeFromScaling is not honoured here.
            double yMax = 0;

            if (_graphicMarkerList != null)
            {
                foreach (GraphicMarkerBase marker in _graphicMarkerList)
                {
                    yMax = Math.Max(yMax, marker.StartIntensity);
                    yMax = Math.Max(yMax, marker.EndIntensity);
                }
            }

            return yMax;
        }

        /// <summary>
        /// This routine gets the maximum value in the markers that are
        /// heights, even if they're not in the range of the current data
        /// </summary>
        /// <param name="traceId">
        /// The Id of the trace we want max for
        /// </param>
        /// <returns>
        /// The maximum Y value found.
        /// </returns>
        public double GetMaximumY(int traceId)
        {
            double yMax = 0;

            if (_graphicMarkerList != null)
            {
                foreach (GraphicMarkerBase marker in _graphicMarkerList)
                {
                    // Markers flagged ExcludeFromScaling do not affect the trace's scale.
                    if (marker.TraceMarkerDrawnOn == traceId
                        && !marker.ExcludeFromScaling)
                    {
                        yMax = Math.Max(yMax, marker.StartIntensity);
                        yMax = Math.Max(yMax, marker.EndIntensity);
                    }
                }
            }

            return yMax;
        }

        /// <summary>
        /// This routine gets the maximum data intensity marker that is in the x range.
        /// </summary>
        /// <param name="startRange">
        /// The start Range.
        /// </param>
        /// <param name="endRange">
        /// The end Range.
        /// </param>
        /// <returns>
        /// The maximum Y value found.
        /// </returns>
        public double GetMaximumYOverXRange(double startRange, double endRange)
        {
            // The running maximum is passed to each marker, which returns the new maximum. The
            // result starts from 0.
            double yMax = 0;

            if (_graphicMarkerList != null)
            {
                foreach (GraphicMarkerBase marker in _graphicMarkerList)
                {
                    yMax = marker.GetMaximumOverXRange(startRange, endRange, yMax);
                }
            }

            return yMax;
        }

        /// <summary>
        /// This routine gets the maximum data intensity marker that is in the x range.
        /// </summary>
        /// <param name="traceId">
        /// The Id of the trace we want max for
        /// </param>
        /// <param name="startRange">
        /// The start Range.
        /// </param>
        /// <param name="endRange">
        /// The end Range.
        /// </param>
        /// <returns>
        /// The maximum Y value found.
        /// </returns>
        public double GetMaximumYOverXRange(int traceId, double startRange, double endRange)
        {
            double yMax = 0;

            if (_graphicMarkerList != null)
            {
                foreach (GraphicMarkerBase marker in _graphicMarkerList)
                {
                    // The trace must match exactly, and excluded markers are skipped, as in
                    // GetMaximumY(int).
                    if (marker.TraceMarkerDrawnOn == traceId
                        && !marker.ExcludeFromScaling)
                    {
                        yMax = marker.GetMaximumOverXRange(startRange, endRange, yMax);
                    }
                }
            }

            return yMax;
        }
    }
}
