/*
 * Maps a value between 0 and 1 onto an RGB color. It interpolates linearly between six anchor
 * colors that bound five bands. CreateColorTable must run first. It copies the anchors, either
 * from the six Color properties or from a fixed white-to-black ramp when IsGrayScale is set. It
 * then precomputes the step between each pair of neighbouring anchors and places the band
 * boundaries, either evenly or crowded toward zero. ConvertToColor only reads these fields, so
 * changes to the properties take effect on the next CreateColorTable call.
 */
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    internal class ColorScaler
    {
        /// <summary>
        /// Lower bounds of bands 2 to 5 on the 0..1 scale. Band 1 starts at 0 and band 5 ends at 1,
        /// and the band search in ConvertToColor relies on these starts ascending.
        /// </summary>
        private double _band2Start;
        private double _band3Start;
        private double _band4Start;
        private double _band5Start;
        /// <summary>
        /// Band widths, derived from the starts by CalculateBandSizes and used as divisors when
        /// interpolating inside a band.
        /// </summary>
        private double _band1Size;
        private double _band2Size;
        private double _band3Size;
        private double _band4Size;
        private double _band5Size;

        /// <summary>
        /// Anchor color components at each band boundary. The names give percentages, but with log
        /// bands the anchors sit at the computed band starts instead.
        /// </summary>
        private short _redMinimum;
        private short _greenMinimum;
        private short _blueMinimum;
        private short _red20Percent;
        private short _green20Percent;
        private short _blue20Percent;
        private short _red40Percent;
        private short _green40Percent;
        private short _blue40Percent;
        private short _red60Percent;
        private short _green60Percent;
        private short _blue60Percent;
        private short _red80Percent;
        private short _green80Percent;
        private short _blue80Percent;
        private short _redMaximum;
        private short _greenMaximum;
        private short _blueMaximum;

        /// <summary>
        /// Per-channel step from one anchor to the next (next minus previous), within -255..255,
        /// scaled and added to the lower anchor in ConvertToColor.
        /// </summary>
        private short _red20PercentDifference;
        private short _green20PercentDifference;
        private short _blue20PercentDifference;
        private short _red40PercentDifference;
        private short _green40PercentDifference;
        private short _blue40PercentDifference;
        private short _red60PercentDifference;
        private short _green60PercentDifference;
        private short _blue60PercentDifference;
        private short _red80PercentDifference;
        private short _green80PercentDifference;
        private short _blue80PercentDifference;
        private short _red80To100Difference;
        private short _green80To100Difference;
        private short _blue80To100Difference;

        public bool IsGrayScale { get; set; }
        public Color ColorZero { get; set; }
        public Color Color20 { get; set; }
        public Color Color40 { get; set; }
        public Color Color60 { get; set; }
        public Color Color80 { get; set; }
        public Color ColorFull { get; set; }

        /// <summary>
        /// Defaults run from white at zero through the intermediate anchors to dark green at full
        /// scale.
        /// </summary>
        public ColorScaler()
        {
            ColorZero = Color.FromArgb(255, 255, 255);
            Color20 = Color.FromArgb(192, 192, 0);
            Color40 = Color.FromArgb(164, 0, 164);
            Color60 = Color.FromArgb(0, 127, 127);
            Color80 = Color.FromArgb(92, 0, 0);
            ColorFull = Color.FromArgb(0, 64, 0);
        }
        /// <summary>
        /// Clamps the input to 0..1 and picks the band it falls in. It turns the offset within that
        /// band into a 0..1 fraction and adds that fraction of each channel step to the band's
        /// lower anchor, truncating toward zero. With linear bands and default colors, 0.3 lies in
        /// band 2 with fraction 0.5, so red = 192 + (int)(-14) = 178, green = 192 - 96 = 96 and
        /// blue = 0 + 82 = 82. The clamped scale is returned.
        /// </summary>
        public double ConvertToColor(double colorScale, out int red, out int green, out int blue)
        {
            if (colorScale > 1.0)
            {
                colorScale = 1.0;
            }
            if (colorScale < 0.0)
            {
                colorScale = 0.0;
            }

            // The first band start that exceeds the value ends the search. Anything at or past
            // _band5Start, including exactly 1.0, falls to the last band, where a fraction of 1
            // yields the full-scale anchor exactly.
            if (colorScale < _band2Start)
            {
                var scale = colorScale / _band1Size;

                red = _redMinimum + (int)(_red20PercentDifference * scale);
                green = _greenMinimum + (int)(_green20PercentDifference * scale);
                blue = _blueMinimum + (int)(_blue20PercentDifference * scale);
            }
            else if (colorScale < _band3Start)
            {
                var scale = (colorScale - _band2Start) / _band2Size;
                red = _red20Percent + (int)(_red40PercentDifference * scale);
                green = _green20Percent + (int)(_green40PercentDifference * scale);
                blue = _blue20Percent + (int)(_blue40PercentDifference * scale);
            }
            else if (colorScale < _band4Start)
            {
                var scale = (colorScale - _band3Start) / _band3Size;
                red = _red40Percent + (int)(_red60PercentDifference * scale);
                green = _green40Percent + (int)(_green60PercentDifference * scale);
                blue = _blue40Percent + (int)(_blue60PercentDifference * scale);
            }
            else if (colorScale < _band5Start)
            {
                var scale = (colorScale - _band4Start) / _band4Size;
                red = _red60Percent + (int)(_red80PercentDifference * scale);
                green = _green60Percent + (int)(_green80PercentDifference * scale);
                blue = _blue60Percent + (int)(_blue80PercentDifference * scale);
            }
            else
            {
                var scale = (colorScale - _band5Start) / _band5Size;
                red = _red80Percent + (int)(_red80To100Difference * scale);
                green = _green80Percent + (int)(_green80To100Difference * scale);
                blue = _blue80Percent + (int)(_blue80To100Difference * scale);
            }

            return colorScale;
        }


        /// <summary>
        /// The order matters: the differences need the anchors, and the band sizes need the band
        /// starts.
        /// </summary>
        public void CreateColorTable(bool enhanceDensity, double enhanceFactor)
        {
            if (IsGrayScale)
            {
                CreateGrayScale();
            }
            else
            {
                CrateColorScale();
            }

            CreateColorDifferences();
            if (enhanceDensity)
            {
                CreateLogScaleBands(enhanceFactor);
            }
            else
            {
                CreateLinearScaleBands();
            }
            CalculateBandSizes();
        }

        /// <summary>
        /// Each size is the distance from one start to the next; band 1 spans 0 to _band2Start and
        /// band 5 spans _band5Start to 1.
        /// </summary>
        private void CalculateBandSizes()
        {
            _band1Size = _band2Start;
            _band2Size = _band3Start - _band2Start;
            _band3Size = _band4Start - _band3Start;
            _band4Size = _band5Start - _band4Start;
            _band5Size = 1.0 - _band5Start;
        }

        private void CreateLinearScaleBands()
        {
            _band2Start = 0.2;
            _band3Start = 0.4;
            _band4Start = 0.6;
            _band5Start = 0.8;
        }

        /// <summary>
        /// Each boundary is the next-higher one divided by the factor, so bands shrink
        /// geometrically toward zero and small values get more of the color range. With factor 2
        /// the starts are 0.0625, 0.125, 0.25 and 0.5, giving widths 0.0625, 0.0625, 0.125, 0.25
        /// and 0.5. A factor of zero or less is replaced by 2.
        /// </summary>
        private void CreateLogScaleBands(double enhanceFactor)
        {
            if (enhanceFactor <= 0.0)
            {
                enhanceFactor = 2.0;
            }

            _band5Start = 1.0 / enhanceFactor;
            _band4Start = _band5Start / enhanceFactor;
            _band3Start = _band4Start / enhanceFactor;
            _band2Start = _band3Start / enhanceFactor;
        }

        /// <summary>
        /// Fixed ramp in equal steps of 51 from white (255) to black (0); the Color properties are
        /// not read in this mode.
        /// </summary>
        private void CreateGrayScale()
        {
            _redMinimum = 255;
            _greenMinimum = 255;
            _blueMinimum = 255;
            _red20Percent = 204;
            _green20Percent = 204;
            _blue20Percent = 204;
            _red40Percent = 153;
            _green40Percent = 153;
            _blue40Percent = 153;
            _red60Percent = 102;
            _green60Percent = 102;
            _blue60Percent = 102;
            _red80Percent = 51;
            _green80Percent = 51;
            _blue80Percent = 51;
            _redMaximum = 0;
            _greenMaximum = 0;
            _blueMaximum = 0;
        }

        /// <summary>
        /// Copies each channel of the six Color properties into the anchor fields that
        /// CreateColorDifferences reads next.
        /// </summary>
        private void CrateColorScale()
        {
            _redMinimum = ColorZero.R;
            _greenMinimum = ColorZero.G;
            _blueMinimum = ColorZero.B;
            _red20Percent = Color20.R;
            _green20Percent = Color20.G;
            _blue20Percent = Color20.B;
            _red40Percent = Color40.R;
            _green40Percent = Color40.G;
            _blue40Percent = Color40.B;
            _red60Percent = Color60.R;
            _green60Percent = Color60.G;
            _blue60Percent = Color60.B;
            _red80Percent = Color80.R;
            _green80Percent = Color80.G;
            _blue80Percent = Color80.B;
            _redMaximum = ColorFull.R;
            _greenMaximum = ColorFull.G;
            _blueMaximum = ColorFull.B;
        }


        /// <summary>
        /// Each difference is computed as int and narrowed to short; with byte-sized anchors it
        /// stays within -255..255.
        /// </summary>
        private void CreateColorDifferences()
        {
            _red20PercentDifference = (short)(_red20Percent - _redMinimum);
            _green20PercentDifference = (short)(_green20Percent - _greenMinimum);
            _blue20PercentDifference = (short)(_blue20Percent - _blueMinimum);
            _red40PercentDifference = (short)(_red40Percent - _red20Percent);
            _green40PercentDifference = (short)(_green40Percent - _green20Percent);
            _blue40PercentDifference = (short)(_blue40Percent - _blue20Percent);
            _red60PercentDifference = (short)(_red60Percent - _red40Percent);
            _green60PercentDifference = (short)(_green60Percent - _green40Percent);
            _blue60PercentDifference = (short)(_blue60Percent - _blue40Percent);
            _red80PercentDifference = (short)(_red80Percent - _red60Percent);
            _green80PercentDifference = (short)(_green80Percent - _green60Percent);
            _blue80PercentDifference = (short)(_blue80Percent - _blue60Percent);
            _red80To100Difference = (short)(_redMaximum - _red80Percent);
            _green80To100Difference = (short)(_greenMaximum - _green80Percent);
            _blue80To100Difference = (short)(_blueMaximum - _blue80Percent);
        }
    }
}
