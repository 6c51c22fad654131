using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Holds a list of ion markers associated with a peptide
    /// </summary>
    public class IonMarkerList
    {
        private List<IonMarker> _allIonMarkerList;

        private Collision _collision;
        private ClashBox _clashBox;
        private PlotFont _font;

        /// <summary>
        /// An List of the Ion markers
        /// </summary>
        public ReadOnlyCollection<IonMarker> AllIonMarkerList
        {
            // Returns null, not an empty collection, until something has been added.
            get { return _allIonMarkerList == null ? null : new ReadOnlyCollection<IonMarker>(_allIonMarkerList); }
        }

        /// <summary>
        /// Default constructor for IonMarkerList
        /// </summary>
        public IonMarkerList()
        {
        }

        /// <summary>
        /// Constructor for IonMarkerList with a copy operation
        /// </summary>
        /// <param name="markerListToCopy">The source markers</param>
        public IonMarkerList(IonMarkerList markerListToCopy)
        {
            // Each IonMarker of the source list is copied, so the two lists never share markers.
            if (markerListToCopy?._allIonMarkerList == null)
                return;
            _allIonMarkerList = new List<IonMarker>();
            foreach (IonMarker ionMarker in markerListToCopy._allIonMarkerList)
            {
                _allIonMarkerList.Add(ionMarker == null ? null : new IonMarker(ionMarker)
                {
                    IonName = ionMarker.IonName,
                    IsImmonium = ionMarker.IsImmonium,
                    IsZoomed = ionMarker.IsZoomed,
                    TextBrush = ionMarker.TextBrush,
                    Tolerance = ionMarker.Tolerance,
                    MassToPixel = ionMarker.MassToPixel,
                    SpecRectangleRegion = ionMarker.SpecRectangleRegion
                });
            }
        }

        /// <summary>
        /// Collision object for collision detetion
        /// </summary>
        internal Collision Collision { get { return _collision; } set { _collision = value; } }

        /// <summary>
        /// Collision object for collision detetion
        /// </summary>
        internal ClashBox ClashBox { get { return _clashBox; } set { _clashBox = value; } }

        /// <summary>
        /// The curent font 
        /// </summary>
        public PlotFont DrawFont { get { return _font; } set { _font = value; } }

        /// <summary>
        /// Add all of the IonMarker objects from one list to another.
        /// </summary>
        /// <param name="markerList">The source markers</param>
        public void Add(IonMarkerList markerList)
        {
            List<IonMarker> allList = markerList == null ? null : markerList._allIonMarkerList;
            if (allList != null)
            {
                if (_allIonMarkerList == null)
                    _allIonMarkerList = new List<IonMarker>();
                foreach (IonMarker ionMarker in allList)
                {
                    _allIonMarkerList.Add(ionMarker);
                }
            }
        }

        /// <summary>
        /// Adds an ion marker to the IonMarkerList.
        /// </summary>
        /// <param name="marker">The new marker</param>
        public void Add(IonMarker marker)
        {
            if (_allIonMarkerList == null)
                _allIonMarkerList = new List<IonMarker>();
            _allIonMarkerList.Add(marker);
        }

        /// <summary>
        /// Draws all of the IonMarker objects in the IonMarkerList.
        /// </summary>
        /// <param name="graphics">The graphics object</param>
        /// <param name="rangeStart">Start range</param>
        /// <param name="rangeEnd">End range</param>
        /// <param name="rectangleRegion">The display rectangle</param>
        /// <param name="massToPixel">The mass to pixel ratio</param>
        internal void DrawIonMarker(IPlotRender graphics,
                                        double rangeStart,
                                        double rangeEnd,
                                        PlotRectangle rectangleRegion,
                                        double massToPixel)
        {
            int cnt = 0;
            if (graphics == null)
                return;

            // Every marker is given the same collision objects, font and scale before it draws;
            // each row is moved down by 0.8 of a character height times the marker's position in
            // the list.
            if (_allIonMarkerList?.Count > 0)
            {
                // The character height is used to find a suitable gap between stacked ion markers.
                // We look ahead to the next available ion marker display area.  If there is space for 
                // all the characters, then we call Draw() for the IonMarker object in the IonMarkerList.

                int characterHeight = (int)EnhancedStringDisplay.MeasureStringExact(graphics, "O", DrawFont).Height;
                // multiples of the character height are represntative of the area required by the peptide ion markers.
                foreach (IonMarker iMarker in _allIonMarkerList)
                {
                    PlotRectangle displayRect = rectangleRegion;
                    displayRect.X = rectangleRegion.Left;
                    displayRect.Width = rectangleRegion.Width;

                    // we need a single step up from the margin area after checking the ion markers.
                    displayRect.Y = (int)(displayRect.Y + ((characterHeight * cnt) * 0.8));
                    iMarker.RectangleRegion = displayRect;
                    iMarker.SetRange(rangeStart, rangeEnd);
                    iMarker.DrawFont = DrawFont;
                    // for collision detection in immonium.
                    iMarker.ClashBox = ClashBox;
                    iMarker.Collision = Collision;
                    iMarker.MassToPixel = massToPixel;
                    // Immonium markers are drawn whatever their row position; other markers are
                    // skipped once their row would come within one character height of the bottom.
                    if (iMarker.IsImmonium)
                    {
                        iMarker.DrawImmoniumMarker(graphics);
                    }
                    else if (displayRect.Y < rectangleRegion.Bottom - characterHeight)
                    {
                        iMarker.Draw(graphics);
                    }
                    // The counter advances even for skipped or immonium markers, so their rows
                    // stay reserved.
                    cnt++;
                }
            }
        }

        /// <summary>
        /// Destroys all IonMarkers in the IonMarkerList
        /// </summary>
        public void Clear()
        {
            // Each marker's regions are cleared too, so markers shared with another IonMarkerList
            // are emptied there as well.
            if (_allIonMarkerList != null)
            {
                foreach (IonMarker marker in _allIonMarkerList)
                {
                    marker.ClearAll();
                }
                _allIonMarkerList.Clear();
            }
        }

    }
}
