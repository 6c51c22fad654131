using System;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A colored peak array.
    /// </summary>
    public class ColoredPeakArray : PeaksPointArray
    {
        // The set of colors for the array
        private System.Drawing.Color[] _colors;


        /// <summary>
        /// Semi-private constructor used when composing specialized arrays.
        /// </summary>
        public ColoredPeakArray(PeaksPointArray peaksPointArray, System.Drawing.Color[] colors)
        {
            if (peaksPointArray == null)
                throw new ArgumentNullException(nameof(peaksPointArray));
            // Copies the source's points into this array before the colors are set, so the length
            // check below compares against them.
            PointsArray(peaksPointArray.PointsArray());
            SetColorArray(colors);
        }

        /// <summary>
        /// Create a ColoredPeakArray.
        /// </summary>
        public ColoredPeakArray()
        {
        }

        /// <summary>
        /// Wrap or extend IPeaksCentroids, adding the ability to get/set an array of peak colors.
        /// </summary>
        /// <returns>The color array, or null if the member data isn't up to date in this object (implies that client has received a generic IPeaksCentroids that is <i>not</i> a subclass of  ColoredPeakArray, and has cast it to this type in error).</returns>
        public System.Drawing.Color[] ColorArray()
        {
            return _colors;
        }

        /// <summary>
        /// Wrap or extend IPeaksCentroids, adding the ability to get/set an array of peak colors.
        /// </summary>
        public void SetColorArray(System.Drawing.Color[] colors)
        {
            if (colors == null)
                throw new ArgumentNullException(nameof(colors));

            // One color per point is required. A mismatch throws and leaves any earlier colors in
            // place.
            if (Length != colors.Length)
                throw new ArgumentException("Color table length must be same as points length", nameof(colors));

            // The caller's array is stored by reference, not copied.
            _colors = colors;
        }
    }
}
