/*
 * Pairs a peaks point array with one color per point. The copying constructor takes the points
 * from another array and then checks the colors against them. SetColorArray rejects null or a
 * color count that differs from Length, and keeps the array by reference.
 */
using System;

namespace BrimerelFisher.CommonCore.PlotCore
{
    public class ColoredPeakArray : PeaksPointArray
    {
        private PlotColor[] _colors;

        public ColoredPeakArray(PeaksPointArray peaksPointArray, PlotColor[] colors)
        {
            PointsArray(peaksPointArray.PointsArray());
            SetColorArray(colors);
        }

        public ColoredPeakArray() : base()
        {

        }

        public PlotColor[] ColorArray()
        {
            return _colors;
        }

        public void SetColorArray(PlotColor[] colors)
        {
            if (colors == null)
            {
                throw new ArgumentNullException("colors");
            }

            if (Length != colors.Length)
            {
                throw new ArgumentException("Color length must be same as label stream length", "colors");
            }

            _colors = colors;
        }
    }
}
