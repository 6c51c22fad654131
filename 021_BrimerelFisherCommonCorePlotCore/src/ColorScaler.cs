/*
 * Maps a value in 0..1 to an RGB color in one of two ways: by interpolating between six anchor
 * colors spread over five bands, or by picking an entry from a palette built from those same
 * bands. CreateColorTable must run first. It loads the anchors from a fixed gray ramp or from the
 * Color properties, precomputes the per-band differences, places the band boundaries evenly or
 * geometrically, sizes the bands and can build the palette. Until then every anchor, band and
 * difference is zero and the palette is empty.
 */
using System;

namespace BrimerelFisher.CommonCore.PlotCore
{
    public class ColorScaler
    {
        private double _band2Start;
        private double _band3Start;
        private double _band4Start;
        private double _band5Start;
        private double _band1Size;
        private double _band2Size;
        private double _band3Size;
        private double _band4Size;
        private double _band5Size;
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
        /// Differences are signed because a channel can fall from one anchor to the next, and short
        /// holds the -255..255 range.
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
        /// <summary>
        /// Palette use is keyed on this size, not on the array, so a later CreateColorTable with a
        /// size below 2 turns palette lookup off while the old array stays.
        /// </summary>
        private int _colorPaletteSize;

        public bool IsGrayScale { get; set; }
        public PlotColor ColorZero { get; set; }
        public PlotColor Color20 { get; set; }
        public PlotColor Color40 { get; set; }
        public PlotColor Color60 { get; set; }
        public PlotColor Color80 { get; set; }
        public PlotColor ColorFull { get; set; }
        public PlotColor[] Palette => _palette;

        private PlotColor[] _palette = Array.Empty<PlotColor>();

        public ColorScaler()
        {
            ColorZero = PlotColor.FromRgb(255, 255, 255);
            Color20 = PlotColor.FromRgb(192, 192, 00);
            Color40 = PlotColor.FromRgb(164, 00, 164);
            Color60 = PlotColor.FromRgb(00, 127, 127);
            Color80 = PlotColor.FromRgb(092, 00, 00);
            ColorFull = PlotColor.FromRgb(00, 64, 00);
        }

        public bool IsMinimum(int red, int green, int blue)
        {
            // Compares against the ColorZero or white anchor loaded by the last CreateColorTable,
            // not against the current ColorZero property.
            return (red == _redMinimum) && (green == _greenMinimum) && (blue == _blueMinimum);
        }

        public PlotColor[] CreatePaletteColors(int paletteSize)
        {
            if (paletteSize < 2)
            {
                throw new ArgumentException("Must have at least 2 colors", "paletteSize");
            }

            PlotColor[] palette = new PlotColor[paletteSize];
            // The first half of the entries samples band colors from 0 up to just under 0.25, and
            // the second half samples from 0.25 upward, so low values get as many entries as all
            // the rest.
            int darkChange = paletteSize / 2;
            float max = paletteSize - 1;
            for (int paletteIndex = 0; paletteIndex < paletteSize; paletteIndex++)
            {
                int red;
                int green;
                int blue;
                if (paletteIndex < darkChange)
                {
                    // applyPalette is false, so the color comes from the bands, which is why
                    // CreateColorTable builds the palette last. With size 10, entries 0 to 4 use
                    // 0, 0.056, 0.111, 0.167 and 0.222, and entries 5 to 9 use 0.25, 0.417, 0.583,
                    // 0.75 and 0.917.
                    ConvertToColor(0.5 * paletteIndex / max, out red, out green, out blue, false);
                    palette[paletteIndex] = PlotColor.FromRgb((byte)red, (byte)green, (byte)blue);
                }
                else
                {
                    double increment = 0.25 + ((paletteIndex - darkChange) / max * .75 / .5);
                    ConvertToColor(increment, out red, out green, out blue, false);
                    palette[paletteIndex] = PlotColor.FromRgb((byte)red, (byte)green, (byte)blue);
                }
            }
            return palette;
        }

        public PlotColor PaletteColor(double colorScale, PlotColor[] palette, out int index)
        {
            index = 0;
            // Inverts the palette layout: below 0.25 the index climbs twice as fast over the whole
            // length, and above it the range 0.25..1 spreads over the entries from darkChange
            // onward. With size 10, 0.2 gives index 3, 0.5 gives 6 and 1.0 gives 9, and results
            // are clamped to the array.
            if (colorScale < 0.25)
            {
                index = (int)(2 * colorScale * (palette.Length - 1));
            }
            else
            {
                int darkChange = palette.Length / 2;
                index = (int)((colorScale - 0.25) * 1.3333333333333333 * (palette.Length - 1 - darkChange)) + darkChange;
            }
            if (index < 0)
            {
                index = 0;
            }
            if (index >= palette.Length)
            {
                index = palette.Length - 1;
            }
            return palette[index];
        }

        public double ConvertToColor(double colorScale, out int red, out int green, out int blue, out int index)
        {
            if (colorScale > 1)
            {
                colorScale = 1;
            }
            if (colorScale < 0)
            {
                colorScale = 0;
            }
            // Unlike the other overload, this one never falls back to the bands: without a palette
            // of two or more colors it throws.
            if (_palette != null && _colorPaletteSize >= 2)
            {
                PlotColor PColor = PaletteColor(colorScale, _palette, out index);
                red = PColor.R;
                green = PColor.G;
                blue = PColor.B;
                return colorScale;
            }
            throw new NotSupportedException("invalid palette");
        }

        public double ConvertToColor(double colorScale, out int red, out int green, out int blue, bool applyPalette = true)
        {
            if (colorScale > 1)
            {
                colorScale = 1;
            }
            if (colorScale < 0)
            {
                colorScale = 0;
            }
            // The palette is used only when asked for and built. Otherwise the value is placed in
            // a band and interpolated from that band's lower anchor by its fraction of the band,
            // with each channel step truncated toward zero.
            if (applyPalette && _colorPaletteSize >= 2)
            {
                int mindex;
                PlotColor PColor = PaletteColor(colorScale, _palette, out mindex);
                red = PColor.R;
                green = PColor.G;
                blue = PColor.B;
            }
            else if (colorScale < _band2Start)
            {
                double percent = colorScale / _band1Size;
                red = _redMinimum + (int)(_red20PercentDifference * percent);
                green = _greenMinimum + (int)(_green20PercentDifference * percent);
                blue = _blueMinimum + (int)(_blue20PercentDifference * percent);
            }
            else if (colorScale < _band3Start)
            {
                // With linear bands, default colors and a value of 0.3, percent is 0.1 / 0.2 =
                // 0.5, so red = 192 + (int)(-28 * 0.5) = 178, green = 192 - 96 = 96 and blue = 0 +
                // 82 = 82.
                double percent = (colorScale - _band2Start) / _band2Size;
                red = _red20Percent + (int)(_red40PercentDifference * percent);
                green = _green20Percent + (int)(_green40PercentDifference * percent);
                blue = _blue20Percent + (int)(_blue40PercentDifference * percent);
            }
            else if (colorScale < _band4Start)
            {
                double percent = (colorScale - _band3Start) / _band3Size;
                red = _red40Percent + (int)(_red60PercentDifference * percent);
                green = _green40Percent + (int)(_green60PercentDifference * percent);
                blue = _blue40Percent + (int)(_blue60PercentDifference * percent);
            }
            else if (colorScale < _band5Start)
            {
                double percent = (colorScale - _band4Start) / _band4Size;
                red = _red60Percent + (int)(_red80PercentDifference * percent);
                green = _green60Percent + (int)(_green80PercentDifference * percent);
                blue = _blue60Percent + (int)(_blue80PercentDifference * percent);
            }
            else
            {
                // At exactly 1, percent is 1, so the color equals the full anchor.
                double percent = (colorScale - _band5Start) / _band5Size;
                red = _red80Percent + (int)(_red80To100Difference * percent);
                green = _green80Percent + (int)(_green80To100Difference * percent);
                blue = _blue80Percent + (int)(_blue80To100Difference * percent);
            }
            return colorScale;
        }

        public void CreateColorTable(bool enhanceDensity, double enhanceFactor, int colorPaletteSize = 0)
        {
            if (IsGrayScale)
            {
                CreateGrayScale();
            }
            else
            {
                CrateColorScale();
            }
            // The differences must follow the anchors and the band sizes must follow the band
            // starts; the palette comes last because it samples the finished bands.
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
            // The size is stored even when below 2, which disables palette lookup in both
            // ConvertToColor overloads.
            _colorPaletteSize = colorPaletteSize;
            if (colorPaletteSize >= 2)
            {
                _palette = CreatePaletteColors(colorPaletteSize);
            }
        }

        private void CalculateBandSizes()
        {
            // Band 1 begins at 0, so its size equals its end; band 5 ends at 1.0.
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

        private void CreateLogScaleBands(double enhanceFactor)
        {
            // Each band start is the next one divided by the factor, which packs more bands near
            // 0. A factor of 2 gives starts 0.0625, 0.125, 0.25 and 0.5, against 0.2, 0.4, 0.6 and
            // 0.8 for linear bands. A factor of 0 or less is treated as 2.
            if (enhanceFactor <= 0)
            {
                enhanceFactor = 2;
            }
            _band5Start = 1.0 / enhanceFactor;
            _band4Start = _band5Start / enhanceFactor;
            _band3Start = _band4Start / enhanceFactor;
            _band2Start = _band3Start / enhanceFactor;
        }

        private void CreateGrayScale()
        {
            // A fixed ramp runs from white at 0 to black at 1 in equal steps of 51 per channel.
            _redMinimum = 255; _greenMinimum = 255; _blueMinimum = 255;
            _red20Percent = 204; _green20Percent = 204; _blue20Percent = 204;
            _red40Percent = 153; _green40Percent = 153; _blue40Percent = 153;
            _red60Percent = 102; _green60Percent = 102; _blue60Percent = 102;
            _red80Percent = 051; _green80Percent = 051; _blue80Percent = 051;
            _redMaximum = 0; _greenMaximum = 0; _blueMaximum = 0;
        }

        private void CrateColorScale()
        {
            // Copies the Color properties as they are now; changing a property afterwards has no
            // effect until CreateColorTable runs again.
            _redMinimum = ColorZero.R; _greenMinimum = ColorZero.G; _blueMinimum = ColorZero.B;
            _red20Percent = Color20.R; _green20Percent = Color20.G; _blue20Percent = Color20.B;
            _red40Percent = Color40.R; _green40Percent = Color40.G; _blue40Percent = Color40.B;
            _red60Percent = Color60.R; _green60Percent = Color60.G; _blue60Percent = Color60.B;
            _red80Percent = Color80.R; _green80Percent = Color80.G; _blue80Percent = Color80.B;
            _redMaximum = ColorFull.R; _greenMaximum = ColorFull.G; _blueMaximum = ColorFull.B;
        }

        // precalculate the color differences between each band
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
