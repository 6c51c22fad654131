using System;
using System.Collections.Generic;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Container for Cursor regions - forms a linked list.
    /// </summary>
    public class CursorInput : IEnumerable<CursorRegion>
    {
        /// <summary>
        /// Gets or sets a value indicating whether [permit overlaps].
        /// </summary>
        /// <value><c>true</c> if [permit overlaps]; otherwise, <c>false</c>.</value>
        public bool PermitOverlaps { get; set; }

        /// <summary>
        /// Singly linked list with the newest region at its head, so searches return the most
        /// recently added match first.
        /// </summary>
        CursorRegionList _regionList;
        /// <summary>
        /// While locked, Add and RemoveClashes do nothing, which also makes Clear(area) do nothing;
        /// Clear() still empties the list.
        /// </summary>
        private bool _isLocked;

        /// <summary>
        /// Locks the region list.
        /// </summary>
        public void Lock()
        {
            _isLocked = true;
        }

        /// <summary>
        /// Unlocks the region list.
        /// </summary>
        public void Unlock()
        {
            _isLocked = false;
        }

        private static bool RegionContainsPoint(PickStyle dataStyle, Box<double> region, double dataToFind)
        {
            bool dataIsAtRegion = false;
            switch (dataStyle)
            {
                case PickStyle.WideVertical:
                    // WideVertical and SingleArrow match on the X span; WideHorizontal matches on
                    // the Y span, where Bottom is the lower value.
                    dataIsAtRegion = region.Left <= dataToFind &&
                                     dataToFind <= region.Right;
                    break;
                case PickStyle.SingleArrow:
                    dataIsAtRegion = region.Left <= dataToFind && dataToFind <= region.Right;
                    break;
                case PickStyle.WideHorizontal:
                    dataIsAtRegion = region.Bottom <= dataToFind &&
                                     dataToFind <= region.Top;
                    break;
                case PickStyle.WideNeutralLoss:
                    // For neutral loss the value is taken away from both X edges and the result is
                    // tested against the Bottom..Top span: either the span's bottom lies inside
                    // the shifted range or the shifted start lies inside the span.
                    double start = region.Left - dataToFind;
                    double end = region.Right - dataToFind;
                    dataIsAtRegion = start <= region.Bottom && region.Bottom <= end ||
                                     (region.Bottom <= start && start <= region.Top);
                    break;
            }
            return dataIsAtRegion;
        }

        /// <summary>
        /// Gets the cursor region for the given point and style.  If outer, cursor must apply, otherwise can be in inner or outer
        /// </summary>
        /// <param name="point">The full window position.</param>
        /// <param name="style">Style of the cursor_mass region.</param>
        /// <returns></returns>
        public CursorRegion Find(PlotPoint point, CursorRegion.CursorRegionProperties style)
        {
            return Find((int) point.X, (int) point.Y, style);
        }

        /// <summary>
        /// Gets the cursor region for the given point and style.  If outer, cursor must apply, otherwise can be in inner or outer
        /// </summary>
        /// <param name="point">The full window position.</param>
        /// <param name="style">Style of the cursor_mass region.</param>
        /// <returns></returns>
        public CursorRegion FindInner(PlotPoint point, CursorRegion.CursorRegionProperties style)
        {
            return FindInner((int)point.X, (int)point.Y, style);
        }

        /// <summary>
        /// Clears this instance of any cursor regions.
        /// </summary>
        public void Clear()
        {
            _regionList = null;
        }

        /// <summary>
        /// Clears the specified area of the container's cursor regions.
        /// </summary>
        /// <param name="area">The area.</param>
        public void Clear(PlotRectangle area)
        {
            var region = new CursorRegion(CursorRegion.CursorInputType.CursorMass, CursorRegion.CursorInputType.CursorMass, 0, 1, 0, 1,
                CursorRegion.TraceType.DefaultTrace, 1.0, string.Empty, -1) { Outer = area, Inner = area };
            RemoveClashes(region);
        }

        /// <summary>
        /// Adds a cursor region to this instance.
        /// </summary>
        /// <param name="cursorRegion">The cursor region.</param>
        public void Add(CursorRegion cursorRegion)
        {
            if (cursorRegion != null && !_isLocked)
            {
                CursorRegionList list = new CursorRegionList { Region = cursorRegion };
                // Clashing regions are removed before the new one is linked in, so the new region
                // never removes itself.
                if (!PermitOverlaps)
                {
                    RemoveClashes(cursorRegion);
                }
                list.Next = _regionList;
                _regionList = list;
            }
        }

        private void RemoveClashes(CursorRegion region)
        {
            if (region != null && !_isLocked)
            {
                CursorRegionList currentRegion = _regionList;
                CursorRegionList lastRegion = null;
                while (currentRegion != null)
                {
                    if (currentRegion.Region.Clash(region))
                    {
                        if (lastRegion == null)
                        {
                            // lastRegion is not moved on a removal, so it always points at the
                            // last node that was kept.
                            _regionList = currentRegion.Next;
                        }
                        else
                        {
                            lastRegion.Next = currentRegion.Next;
                        }
                    }
                    else
                    {
                        lastRegion = currentRegion;
                    }
                    currentRegion = currentRegion.Next;
                }
            }
        }

        /// <summary>
        /// Finds the outer bound cursor at the given position.
        /// </summary>
        /// <param name="x">The x position.</param>
        /// <param name="y">The y position.</param>
        /// <param name="styleToCheck">Style of the cursor_mass region.</param>
        /// <returns>CursorRegion within a cursor region - or <c>null</c> if none were found.</returns>
        public CursorRegion Find(int x, int y, CursorRegion.CursorRegionProperties styleToCheck)
        {
            for (var currentRegion = _regionList; currentRegion != null; currentRegion = currentRegion.Next)
            {
                if (currentRegion.Region.Within(x, y))
                {
                    // MatchAll accepts any region; otherwise every flag asked for must be set in
                    // the region's style.
                    if (styleToCheck == CursorRegion.CursorRegionProperties.CursorRegionMatchAll || (currentRegion.Region.Style & styleToCheck) == styleToCheck)
                    {
                        return currentRegion.Region;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the inner bound cursor at the given position.
        /// </summary>
        /// <param name="x">The x position.</param>
        /// <param name="y">The y position.</param>
        /// <param name="styleToCheck">Style of the cursor_mass region.</param>
        /// <returns></returns>
        public CursorRegion FindInner(int x, int y, CursorRegion.CursorRegionProperties styleToCheck)
        {
            for (var currentRegion = _regionList; currentRegion != null; currentRegion = currentRegion.Next)
            {
                if (currentRegion.Region.WithinInner(x, y))
                {
                    if (styleToCheck == CursorRegion.CursorRegionProperties.CursorRegionMatchAll || (currentRegion.Region.Style & styleToCheck) == styleToCheck)
                    {
                        return currentRegion.Region;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the region that contains the given range.
        /// </summary>
        /// <param name="dataToFind">The data to find. In positions without flip.</param>
        /// <param name="dataStyle">The style of data positions.</param>
        /// <param name="cursorRegionTraceType">Type of the cursor_mass region trace.</param>
        /// <returns></returns>
        public CursorRegion Find(double dataToFind, PickStyle dataStyle, CursorRegion.TraceType cursorRegionTraceType)
        {
            for (var currentRegion = _regionList;
                 currentRegion != null;
                 currentRegion = currentRegion.Next)
            {
                // Only regions with the same trace type are checked, and only against their inner
                // limits.
                if (cursorRegionTraceType == currentRegion.Region.RegionTraceType)
                {
                    var region = currentRegion.Region.InnerLimits;
                    if (RegionContainsPoint(dataStyle, region, dataToFind))
                    {
                        return currentRegion.Region;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Converts a selected range pair into a range pair in the underlying data plotter.
        /// </summary>
        /// <param name="startCursor">The start cursor.</param>
        /// <param name="endCursor">The end cursor.</param>
        /// <param name="order">if set to <c>true</c> order the ranges.</param>
        /// <param name="rangeInPercent">if set to <c>true</c> ordinates are in percent.</param>
        /// <param name="clipToStartRegion">if set to <c>true</c> clip to the first selected region.</param>
        /// <param name="clipToEndRegion">if set to <c>true</c>clip to the last selected region.</param>
        /// <returns></returns>
        public Tuple<DoubleRange, DoubleRange> ConvertRange(PlotPoint startCursor, PlotPoint endCursor, bool order,
            bool rangeInPercent, bool clipToStartRegion, bool clipToEndRegion)
        {
            var startCursorRegion = Find((int)startCursor.X, (int)startCursor.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            var endCursorRegion = Find((int)endCursor.X, (int)endCursor.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            // Unless clipping to the start region, a drag that starts outside every region but
            // ends in one uses the end region for both.
            if (!clipToStartRegion && (startCursorRegion == null) && (endCursorRegion != null))
            {
                startCursorRegion = endCursorRegion;
            }
            // Likewise, a drag ending outside every region takes the start region unless clipping
            // to the end region.
            if (!clipToEndRegion && (startCursorRegion != null) && (endCursorRegion == null))
            {
                endCursorRegion = startCursorRegion;
            }
            // Both ends must share one region unless the start region is a drag source; otherwise
            // null is returned. endCursorRegion may still be null here when a drag source start is
            // paired with clipToEndRegion.
            if (startCursorRegion != null && endCursorRegion != null && (ReferenceEquals(startCursorRegion, endCursorRegion) || startCursorRegion.DragDropSource()))
            {
                var startPoint = startCursorRegion.XValue((int)startCursor.X, (int)startCursor.Y);
                double cursorStartX = startPoint.Value;
                var endPoint = endCursorRegion.XValue((int)endCursor.X, (int)endCursor.Y);
                double cursorEndX = endPoint.Value;
                // X and Y are ordered separately, so a drag up and to the left still gives
                // low-to-high ranges in both.
                if (order && cursorStartX > cursorEndX)
                {
                    double tempY = cursorStartX;
                    cursorStartX = cursorEndX;
                    cursorEndX = tempY;
                }
                var startY = startCursorRegion.YValue((int)startCursor.Y);
                double cursorStartY = startY.Value;
                var endY = endCursorRegion.YValue((int)endCursor.Y);
                double cursorEndY = endY.Value;
                // The factor is taken from the end region only and applied to both Y values.
                double conversionFactor = endY.ConversionFactor;
                if (order && cursorStartY > cursorEndY)
                {
                    double tempY = cursorStartY;
                    cursorStartY = cursorEndY;
                    cursorEndY = tempY;
                }
                if (rangeInPercent)
                {
                    cursorStartY *= conversionFactor;
                    cursorEndY *= conversionFactor;
                }
                return new Tuple<DoubleRange, DoubleRange>(new DoubleRange(cursorStartX, cursorEndX),
                    new DoubleRange(cursorStartY, cursorEndY));
            }
            return null;
        }

        /// <summary>
        /// Converts from the base that was provided .
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="properties">The instructions required for finding the correct region.</param>
        /// <returns></returns>
        public DoubleRange UnorderedXdataRange(PlotPoint start, PlotPoint end, CursorRegion.CursorRegionProperties properties)
        {
            var commonRegion = FindCommonRegion(start, end, properties);
            if (commonRegion == null)
            {
                // A zero-width range at 0 is returned when the ends are in different regions or in
                // none; callers cannot tell this apart from a real zero range.
                return new DoubleRange(0, 0);
            }
            double firstPoint = commonRegion.XdataValue((int)start.X, (int)start.Y);
            double secondPoint = commonRegion.XdataValue((int)end.X, (int)end.Y);
            return new DoubleRange(firstPoint, secondPoint);
        }

        /// <summary>
        /// Converts from the base that was provided and orders the result .
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="properties">The instructions required for finding the correct region.</param>
        /// <returns></returns>
        public DoubleRange UnorderedYdataRange(PlotPoint start, PlotPoint end, CursorRegion.CursorRegionProperties properties)
        {
            var commonRegion = FindCommonRegion(start, end, properties);
            if (commonRegion == null)
            {
                return new DoubleRange(0, 0);
            }
            double firstPoint = commonRegion.YdataValue((int)start.Y);
            double secondPoint = commonRegion.YdataValue((int)end.Y);
            return new DoubleRange(firstPoint, secondPoint);
        }

        /// <summary>Finds the common region.</summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="properties">The properties.</param>
        /// <returns>The common region.</returns>
        public CursorRegion FindCommonRegion(PlotPoint start, PlotPoint end, CursorRegion.CursorRegionProperties properties)
        {
            var firstRegion = Find((int)start.X, (int)start.Y, properties);
            var secondRegion = Find((int)end.X, (int)end.Y, properties);
            // Regions are compared by reference; both ends must resolve to the very same region
            // object.
            return firstRegion == null || firstRegion != secondRegion ? null : firstRegion;
        }

        /// <summary>
        /// Converts from the base that was provided and orders the result .
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="properties">The instructions required for finding the correct region.</param>
        /// <returns></returns>
        public DoubleRange OrderedXdataRange(PlotPoint start, PlotPoint end, CursorRegion.CursorRegionProperties properties)
        {
            var commonRegion = FindCommonRegion(start, end, properties);
            if (commonRegion == null)
            {
                return new DoubleRange(0, 0);
            }
            return commonRegion.OrderedXdataRange(start, end);
        }

        /// <summary>
        /// Converts from the base that was provided and orders the result .
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="properties">The instructions required for finding the correct region.</param>
        /// <returns></returns>
        public Tuple<DoubleRange, CursorRegion.CursorInputType> TypedOrderedYdataRange(PlotPoint start, PlotPoint end, CursorRegion.CursorRegionProperties properties)
        {
            var firstRegion = Find((int)start.X, (int)start.Y, properties);
            var secondRegion = Find((int)end.X, (int)end.Y, properties);
            return firstRegion == null || firstRegion != secondRegion ?
                new Tuple<DoubleRange, CursorRegion.CursorInputType>(new DoubleRange(0, 0), CursorRegion.CursorInputType.CursorNone) :
                new Tuple<DoubleRange, CursorRegion.CursorInputType>(firstRegion.OrderedYdataRange(start, end), firstRegion.YdataType);
        }

        /// <summary>
        /// Converts from the base that was provided and orders the result .
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="properties">The instructions required for finding the correct region.</param>
        /// <returns></returns>
        public DoubleRange OrderedYdataRange(PlotPoint start, PlotPoint end, CursorRegion.CursorRegionProperties properties)
        {
            var firstRegion = Find((int)start.X, (int)start.Y, properties);
            var secondRegion = Find((int)end.X, (int)end.Y, properties);
            if (firstRegion == null || firstRegion != secondRegion)
            {
                return new DoubleRange(0, 0);
            }
            return firstRegion.OrderedYdataRange(start, end);
        }

        /// <summary>
        /// Converts from the base that was provided and orders the result .
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="properties">The instructions required for finding the correct region.</param>
        /// <returns></returns>
        public Tuple<DoubleRange, CursorRegion.CursorInputType> TypedOrderedZdataRange(PlotPoint start, PlotPoint end, CursorRegion.CursorRegionProperties properties)
        {
            var firstRegion = Find((int)start.X, (int)start.Y, properties);
            var secondRegion = Find((int)end.X, (int)end.Y, properties);
            return firstRegion == null || firstRegion != secondRegion ?
                new Tuple<DoubleRange, CursorRegion.CursorInputType>(new DoubleRange(0, 0), CursorRegion.CursorInputType.CursorNone) :
                new Tuple<DoubleRange, CursorRegion.CursorInputType>(firstRegion.OrderedZdataRange(start, end), firstRegion.ZdataType);
        }

        /// <summary>
        /// Converts from the base that was provided and orders the result .
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="properties">The instructions required for finding the correct region.</param>
        /// <returns></returns>
        public DoubleRange OrderedZdataRange(PlotPoint start, PlotPoint end, CursorRegion.CursorRegionProperties properties)
        {
            var firstRegion = Find((int)start.X, (int)start.Y, properties);
            var secondRegion = Find((int)end.X, (int)end.Y, properties);
            if (firstRegion == null || firstRegion != secondRegion)
            {
                return new DoubleRange(0, 0);
            }
            return firstRegion.OrderedZdataRange(start, end);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.</returns>
        public IEnumerator<CursorRegion> GetEnumerator()
        {
            // Iterates the live list; an Add or removal during the loop changes what later steps
            // see.
            CursorRegionList list = _regionList;
            while (list != null)
            {
                yield return list.Region;
                list = list.Next;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private class CursorRegionList
        {
            public CursorRegion Region { get; set; }
            public CursorRegionList Next { get; set; }
        }
    }
}
