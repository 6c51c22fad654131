using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    #region GraphicMarkerList Class
    /// <summary>
    /// Represents a list of graphic markers.
    /// </summary>
    public class GraphicMarkerList
    {
        #region Private Data Members
        /// <summary>
        /// Stays null until the first Add, so every member checks for null; MarkerList then returns
        /// null rather than an empty collection.
        /// </summary>
        private List<GraphicMarkerBase> _graphicMarkerList;
        #endregion
        
        #region Public Properties
        /// <summary>
        /// Read-only property that returns the marker list.
        /// </summary>
        public ReadOnlyCollection<GraphicMarkerBase> MarkerList
        {
            get
            {
                // A read-only view over the live list, so later adds and removes show through it.
                return _graphicMarkerList != null
                    ? new ReadOnlyCollection<GraphicMarkerBase>(_graphicMarkerList)
                    : null;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public GraphicMarkerList() : base()
        {
        }

        /// <summary>
        /// Copy Constructor, which makes a deep copy of the GraphicMarkerList.
        /// </summary>
        /// <param name="markerListToCopy"></param>
        public GraphicMarkerList(GraphicMarkerList markerListToCopy) : base()
        {
            if (markerListToCopy == null)
            {
                return;
            }

            // The markers themselves are shared with the source list, not cloned, so editing a
            // marker changes it in both lists.
            Add(markerListToCopy);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Method to add a list of markers to an existing list of markers.
        /// </summary>
        /// <param name="markerList">The list of markers to add to this list of markers</param>
        public void Add(GraphicMarkerList markerList)
        {
            if (markerList == null)
            {
                return;
            }
            if (markerList._graphicMarkerList != null)
            {
                if (_graphicMarkerList == null)
                {
                    _graphicMarkerList = new List<GraphicMarkerBase>();
                }

                // Duplicates are not filtered, so adding the same list twice adds each marker
                // twice.
                foreach (GraphicMarkerBase marker in markerList._graphicMarkerList)
                {
                    _graphicMarkerList.Add(marker);
                }
            }
        }

        /// <summary>
        /// Method to add a list of markers to an existing list of markers.
        /// </summary>
        /// <param name="markerList">The list of markers to add to this list of markers</param>
        /// <param name="traceId">The module id associated with the marker.</param>
        public void Add(GraphicMarkerList markerList, int traceId)
        {
            if (markerList == null)
            {
                return;
            }
            if (markerList._graphicMarkerList != null)
            {
                if (_graphicMarkerList == null)
                {
                    _graphicMarkerList = new List<GraphicMarkerBase>();
                }

                foreach (GraphicMarkerBase marker in markerList._graphicMarkerList)
                {
                    // A marker with TraceMarkerDrawnOn -1 is not treated as matching every trace
                    // here; only an exact trace match is added.
                    if (marker.TraceMarkerDrawnOn == traceId)
                    {
                        _graphicMarkerList.Add(marker);
                    }
                }
            }
        }

        /// <summary>
        /// Method to add a marker to the list of markers.
        /// </summary>
        /// <param name="marker">The marker to add to this list of markers</param>

        public void Add(GraphicMarkerBase marker)
        {
           
            if (_graphicMarkerList == null)
            {
                _graphicMarkerList = new List<GraphicMarkerBase>();
            }

            // Null markers are accepted here but would throw when drawn or hit tested.
            _graphicMarkerList.Add(marker);
        }

        /// <summary>
        /// Method that draws all the markers that exist, to a device context.
        /// </summary>
        /// <param name="graphics">The graphics context to draw on</param>
        /// <param name="behind">The Behind property of the marker. Whether we are drawing  marker behind or in front of the trace.   If the marker is behind the trace it will therefore need to be drawn first</param>
        /// <param name="scaleX">A DataScaler object that represents the scaling (from data value to pixel) to use on the X axis</param>
        /// <param name="scaleY">A DataScaler object that represents the scaling (from data value to pixel) to use on the Y axis</param>
        /// <param name="amplify">The trace Amplification factors, for drawing the markers in the correct place</param>
        /// <param name="trace">The trace Id, for drawing the markers in the correct place</param>
        public void Draw(Graphics graphics, bool behind, DataScaler scaleX, DataScaler scaleY, Amplify amplify, int trace)
        {
            if (graphics == null)
            {
                return;
            }

            Rectangle clipRectangle;
            
            // Setup the plot area relative to the axis in the X direction.
            clipRectangle = new Rectangle(scaleX.LowDataPixel,
                scaleY.DataValueToPixel(scaleY.DataHigh),
                (Int32)((scaleX.DataHigh - scaleX.DataLow) * scaleX.ScaleFactor),
                scaleY.LowDataPixel);
            
            // Shifting X by one pixel keeps markers off the Y-axis line; the width is left
            // unchanged.
            clipRectangle.X++;
            
            // First, save the state of the graphics context.
            GraphicsState state = graphics.Save();
            // Graphics.Clip returns a copy, so it must be assigned back for the intersection to
            // take effect.
            Region region = graphics.Clip;
            // Setup the clipping to be the specified rectangle.
            region.Intersect(clipRectangle);
            graphics.Clip = region;

            // Draw all the markers.
            if (_graphicMarkerList != null)
            {
                // Markers are drawn in list order, so later markers paint over earlier ones.
                foreach (GraphicMarkerBase marker in _graphicMarkerList)
                {
                    marker.DrawMarker(graphics, behind, scaleX, scaleY, amplify, trace);
                }
            }

            // Restore the state from when we started.
            graphics.Restore(state);

        }

        /// <summary>
        /// Method to clear all the markers from the list of markers.
        /// </summary>
        public void Clear()
        {

            if (_graphicMarkerList != null)
            {
                _graphicMarkerList.Clear();
            }

        }

        /// <summary>
        /// Method to return the last marker in the list that the (x,y) point tests a 'hit' on.
        /// </summary>
        /// <param name="graphics">The graphics context to compute the hittest on</param>
        /// <param name="x">The x-location for the hit test in pixels</param>
        /// <param name="y">The y-location for the hit test in pixels</param>
        /// <param name="amplify">The Amplify object (computed outside this method) used to 
        /// amplify the trace</param>
        ///<param name="region">The Region object (computed outside this method) used to convert the 
        /// x,y pixel locations to mass-and-intensity values</param>
        /// <param name="traceId">The Trace Id if we are in multi-curve mode</param>
        /// <returns></returns>
        public GraphicMarkerBase HitTest(Graphics graphics, int x, int y, Amplify amplify, 
            CursorRegion region, int traceId)
        {
            GraphicMarkerBase markerHit = null;

            if (_graphicMarkerList != null)
            {
                // The loop does not stop at the first hit, so the last matching marker, the one
                // drawn on top, is returned.
                foreach (GraphicMarkerBase marker in _graphicMarkerList)
                {
                    if (marker.HitTest(graphics, x, y, amplify, region, traceId))
                    {
                        markerHit = marker;

                    }
                }// End of foreach
            }
            return markerHit;
        }
        
        /// <summary>
        /// Method to remove all the markers in the list with the matching Group Name
        /// If the given Trace number is -1 then all markers with the name are removed,
        /// otherwise remove the ones with the trace number and the traceMarkerDrawnOn varialble
        /// should be set.
        /// </summary>
        /// <param name="markerName">The marker group name to test with</param>
        /// <param name="trace">The trace Id associated with the marker to remove</param>
        /// <returns>True if the marker was removed</returns>
        public Boolean Remove(string markerName, int trace)
        {
            // Unlike the doc text above, -1 here matches only markers whose TraceMarkerDrawnOn is
            // also -1.
            return Remove(markerName, true, trace);
        }

        /// <summary>
        /// Method to remove all the markers in the list with the matching Group Name
        /// should be set.
        /// </summary>
        /// <param name="markerName">The marker group name to test with</param>
        /// <returns>True if the marker was removed</returns>
        public Boolean Remove(string markerName)
        {
            return Remove(markerName, false, 0);
        }

        /// <summary>
        /// Method to remove all the markers in the list with the matching Group Name
        /// </summary>
        /// <param name="markerName">The marker group name to test with</param>
        /// <param name="checkTrace">Check also the trace number</param>
        /// <param name="trace">The trace number</param>
        /// <returns>True if the marker was removed</returns>
        private Boolean Remove(string markerName, bool checkTrace, int trace)
        {
            if (markerName == null)
            {
                return false;
            }

            Boolean markerRemoved = false;

            // We have to delete the markers outside of the foreach, since we indirectly modify the collectoin that we are checking in a foreach
            // In this case, we create a list of indices for deletion, and then remove that list later
            var indicesToRemove = new List<Int32>();
            Int32 i = 0;
            if (_graphicMarkerList != null)
            {
                foreach (GraphicMarkerBase marker in _graphicMarkerList)
                {
                    var name = marker.GroupName;
                    // Case-sensitive ordinal comparison.
                    if (name != null && name.Equals(markerName))
                    {
                        if (!checkTrace || marker.TraceMarkerDrawnOn == trace)
                        {
                            markerRemoved = true;
                            indicesToRemove.Add(i);
                        }
                    }
                    i++;
                }

                // Now that we have marked these indices for removal, remove all of these stored indices
                RemoveListOfMarkers(indicesToRemove);
            }
            return markerRemoved;
        }

        /// <summary>
        /// Remove all these markers that are in the index list
        /// </summary>
        /// <param name="indicesToRemove">A list of the indices to remove from the list of markers</param>
        private void RemoveListOfMarkers( IList<Int32> indicesToRemove )
        {
            // We have to delete the markers outside of the foreach, since we indirectly modify the collection that we are checking in a foreach
            if (indicesToRemove.Count > 0)
            {
                // Removes from the highest index down, so earlier removals do not shift indices
                // not yet removed; this relies on the indices being in ascending order, which all
                // callers build.
                for (int i = indicesToRemove.Count - 1; i >= 0; i--)
                {
                    if (_graphicMarkerList != null)
                    {
                        _graphicMarkerList.RemoveRange(indicesToRemove[i], 1);
                    }
                }
            }
        }

        /// <summary>
        /// Method to remove all the markers in the list with start and end 
        /// positions between two values. (Used for LabelPeaks delete).
        /// </summary>
        /// <param name="xStart">The start range</param>
        /// <param name="xEnd">The end range</param>
        /// <param name="traceId">The trace number to check, or -1 to disregard</param>
        /// <returns>True if the marker was removed</returns>
        public Boolean Remove(double xStart, double xEnd, int traceId)
        {
            Boolean markerRemoved = false;
            // We have to delete the markers outside of the foreach, since we indirectly modify the collectoin that we are checking in a foreach
            // In this case, we create a list of indices for deletion, and then remove that list later
            var indicesToRemove = new List<Int32>();
            Int32 i = 0;
            if (_graphicMarkerList != null)
            {
                foreach (GraphicMarkerBase marker in _graphicMarkerList)
                {
                    if (traceId < 0 || marker.TraceMarkerDrawnOn == traceId)
                    {
                        // Both ends must lie inside the inclusive range; a marker that only partly
                        // overlaps it is kept.
                        if (marker.StartPosition >= xStart && marker.StartPosition <= xEnd)
                        {
                            if (marker.EndPosition >= xStart && marker.EndPosition <= xEnd)
                            {
                                markerRemoved = true;
                                indicesToRemove.Add(i);
                            }
                        }
                    }
                    i++;
                }

                // Now that we have marked these indices for removal, remove all of these stored indices
                RemoveListOfMarkers(indicesToRemove);
            }

            return markerRemoved;
        }

        /// <summary>
        /// Method to remove all the markers in the list with the specified symbol
        /// </summary>
        /// <param name="symbol">The symbol for which to search for</param>
        /// <param name="traceId">The trace number to check, or -1 to disregard</param>
        /// <returns>True if the marker was removed</returns>
        public Boolean Remove(Symbol.SymbolType symbol, int traceId)
        {
            Boolean markerRemoved = false;

            // We have to delete the markers outside of the foreach, since we indirectly modify the collectoin that we are checking in a foreach
            // In this case, we create a list of indices for deletion, and then remove that list later
            var indicesToRemove = new List<Int32>();
            Int32 i = 0;
            if (_graphicMarkerList != null)
            {
                foreach (GraphicMarkerBase marker in _graphicMarkerList)
                {
                    if (traceId < 0 || marker.TraceMarkerDrawnOn == traceId)
                    {
                        // Matches by shape, so different symbol instances with the same shape are
                        // all removed.
                        if (marker.SymbolAtMarkerEnds is Symbol && ((Symbol)marker.SymbolAtMarkerEnds).Shape == symbol)
                        {
                            markerRemoved = true;
                            indicesToRemove.Add(i);
                        }
                    }
                    i++;
                }

                // Now that we have marked these indices for removal, remove all of these stored indices
                RemoveListOfMarkers(indicesToRemove);
            }

            return markerRemoved;
        }

        /// <summary>
        /// Method to remove all the markers in the list with the specified symbol
        /// </summary>
        /// <param name="symbol">The symbol for which to search for</param>
        /// <param name="traceId">The trace number to check, or -1 to disregard</param>
        /// <returns>True if the marker was removed</returns>
        public Boolean Remove(ISymbol symbol, int traceId)
        {
            bool markerRemoved = false;

            // We have to delete the markers outside of the foreach, since we indirectly modify the collectoin that we are checking in a foreach
            // In this case, we create a list of indices for deletion, and then remove that list later
            var indicesToRemove = new List<Int32>();
            Int32 i = 0;

            if (_graphicMarkerList != null)
            {
                foreach (GraphicMarkerBase marker in _graphicMarkerList)
                {
                    if (traceId < 0 || marker.TraceMarkerDrawnOn == traceId)
                    {
                        // Matches by reference: only markers holding this same symbol instance are
                        // removed, and a null argument removes markers with no symbol.
                        if (marker.SymbolAtMarkerEnds == symbol)
                        {
                            markerRemoved = true;
                            indicesToRemove.Add(i);
                        }
                    }
                    i++;
                }

                // Now that we have marked these indices for removal, remove all of these stored indices
                RemoveListOfMarkers(indicesToRemove);
            }
            return markerRemoved;
        }

        /// <summary>
        /// Method to remove all the markers in the list with the specified symbol
        /// </summary>
        /// <param name="symbol">The symbol for which to search for</param>
        /// <returns>True if the marker was removed</returns>
        public Boolean Remove(Symbol.SymbolType symbol)
        {
            Boolean markerRemoved = false;

            // We have to delete the markers outside of the foreach, since we indirectly modify the collectoin that we are checking in a foreach
            // In this case, we create a list of indices for deletion, and then remove that list later
            var indicesToRemove = new List<Int32>();
            Int32 i = 0;

            if (_graphicMarkerList != null)
            {
                foreach (GraphicMarkerBase marker in _graphicMarkerList)
                {
                    if (marker.SymbolAtMarkerEnds is Symbol && ((Symbol)marker.SymbolAtMarkerEnds).Shape == symbol)
                    {
                        markerRemoved = true;
                        indicesToRemove.Add(i);
                    }
                    i++;
                }

                // Now that we have marked these indices for removal, remove all of these stored indices
                RemoveListOfMarkers(indicesToRemove);
            }

            return markerRemoved;
        }

        /// <summary>
        /// Method to remove all the markers in the list with the specified symbol
        /// </summary>
        /// <param name="symbol">The symbol for which to search for</param>
        /// <returns>True if the marker was removed</returns>
        public Boolean Remove(ISymbol symbol)
        {
            Boolean markerRemoved = false;

            // We have to delete the markers outside of the foreach, since we indirectly modify the collectoin that we are checking in a foreach
            // In this case, we create a list of indices for deletion, and then remove that list later
            var indicesToRemove = new List<Int32>();
            Int32 i = 0;
            if (_graphicMarkerList != null)
            {
                foreach (GraphicMarkerBase marker in _graphicMarkerList)
                {
                    if (marker.SymbolAtMarkerEnds == symbol)
                    {
                        markerRemoved = true;
                        indicesToRemove.Add(i);
                    }
                    i++;
                }

                // Now that we have marked these indices for removal, remove all of these stored indices
                RemoveListOfMarkers(indicesToRemove);
            }
            return markerRemoved;
        }

        /// <summary>
        /// Method to look for a marker in the list based on its location attributes and if so remove it.
        /// </summary>
        /// <param name="marker">The marker that has doubles that should match an existing marker to remove.</param>
        /// <returns>True if the marker was removed</returns>
        public Boolean Remove(GraphicMarkerBase marker)
        {
            // We have to delete the markers outside of the foreach, since we indirectly modify the collectoin that we are checking in a foreach
            // In this case, we create a list of indices for deletion, and then remove that list later
            var indicesToRemove = new List<Int32>();
            Boolean markerRemoved = false;
            Int32 i = 0;
            if (_graphicMarkerList != null)
            {
                foreach (GraphicMarkerBase currentMarker in _graphicMarkerList)
                {
                    // Every marker at the same location is removed, not only the first, and the
                    // argument itself need not be in the list.
                    if (currentMarker.SameLocation(marker))
                    {
                        markerRemoved = true;
                        indicesToRemove.Add(i);
                    }
                    i++;
                }

                // Now that we have marked these indices for removal, remove all of these stored indices
                RemoveListOfMarkers(indicesToRemove);
            }
            return markerRemoved;
        }

        /// <summary>
        /// Method to remove all markers with the specified Id.
        /// </summary>
        /// <param name="idValueToRemove">The marker's Id value to remove</param>
        /// <returns>True if the marker was removed</returns>
        public Boolean RemoveAll(Int32 idValueToRemove)
        {
            // We have to delete the markers outside of the foreach, since we indirectly modify the collectoin that we are checking in a foreach
            // In this case, we create a list of indices for deletion, and then remove that list later
            var indicesToRemove = new List<Int32>();
            Boolean markerRemoved = false;
            Int32 i = 0;
            if (_graphicMarkerList != null)
            {
                foreach (GraphicMarkerBase currentMarker in _graphicMarkerList)
                {
                    if (currentMarker.IdValue == idValueToRemove)
                    {
                        markerRemoved = true;
                        indicesToRemove.Add(i);
                    }
                    i++;
                }

                // Now that we have marked these indices for removal, remove all of these stored indices
                RemoveListOfMarkers(indicesToRemove);
            }
            return markerRemoved;
        }

       

        /// <summary>
        /// Method to get the maximum value for the Y-axis that the markers span.
        /// </summary>
        /// <returns>The maximum Y value for the axis in terms of the markers</returns>
        public double GetMaximumY()
        {
            // Starts from 0, so an empty list, or one with only negative intensities, gives 0;
            // values are raw, with no percent conversion or amplification.
            double maxY = 0.0;

            // Go through each marker in the collection
            if (_graphicMarkerList != null)
            {
                foreach (GraphicMarkerBase marker in _graphicMarkerList)
                {
                    // This is the maximum for this marker
                    maxY = Math.Max(maxY, marker.StartIntensity);

                    // Update the maximum if this end is greater than the old maximum
                    maxY = Math.Max(maxY, marker.EndIntensity);
                }
            }

            return maxY;
        }

        /// <summary>
        /// Method to get the maximum Y value of all the markers that are within a certain 
        /// X range
        /// </summary>
        /// <param name="startRange">The start of the X range</param>
        /// <param name="endRange">The end of the X range</param>
        /// <returns>The maximum Y value of all the markers that are within that X range</returns>
        public double GetMaximumYOverXRange(double startRange, double endRange)
        {
            double maxY = 0.0;

            // Go through each marker in the collection
            if (_graphicMarkerList != null)
            {
                foreach (GraphicMarkerBase marker in _graphicMarkerList)
                {
                    // Each end counts only when its own position is inside the inclusive range, so
                    // a marker crossing the range contributes just the end that lies inside.
                    if (marker.StartPosition >= startRange && marker.StartPosition <= endRange)
                    {
                        // This is the maximum for this marker
                        maxY = Math.Max(maxY, marker.StartIntensity);
                    }

                    if (marker.EndPosition >= startRange && marker.EndPosition <= endRange)
                    {
                        // Update the maximum if this end is greater than the old maximum
                        maxY = Math.Max(maxY, marker.EndIntensity);
                    }
                }
            }

            return maxY;
        }
        #endregion
    }
    #endregion
}
