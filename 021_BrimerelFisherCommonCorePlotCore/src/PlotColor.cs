/*
 * Stores a colour as four byte channels with alpha first and compares colours channel by channel;
 * it also offers named opaque colours and a transparent white.
 */
namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// An ARGB colour with value equality, the colour type of every PlotCore brush and pen.
    /// </summary>
    public struct PlotColor : IEquatable<PlotColor>
    {
        /// <summary>
        /// Each channel runs from 0 to 255; alpha 255 is opaque and 0 fully transparent.
        /// </summary>
        public PlotColor(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        /// <summary>
        /// PlotColor is a struct, so plain assignment also copies, and setting a channel on one
        /// copy leaves the other unchanged.
        /// </summary>
        public PlotColor(PlotColor other) : this(other.A, other.R, other.G, other.B)
        {
        }

        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        /// <summary>
        /// FromRgb always uses alpha 0xFF, so every named colour below is opaque except
        /// Transparent.
        /// </summary>
        public static PlotColor FromRgb(byte r, byte g, byte b) => new PlotColor(0xff, r, g, b);

        public static PlotColor FromArgb(byte a, byte r, byte g, byte b) => new PlotColor(a, r, g, b);

        public static PlotColor Aqua => FromRgb(0x00, 0xFF, 0xFF);
        public static PlotColor Black => FromRgb(0x00, 0x00, 0x00);
        public static PlotColor Blue => FromRgb(0x00, 0x00, 0xFF);
        public static PlotColor DarkBlue => FromRgb(0x00, 0x00, 0x8B);
        public static PlotColor DarkCyan => FromRgb(0x00, 0x8B, 0x8B);
        public static PlotColor DarkGoldenRod => FromRgb(0xB8, 0x86, 0x0B);
        public static PlotColor DarkGray => FromRgb(0xA9, 0xA9, 0xA9);
        public static PlotColor DarkGreen => FromRgb(0x00, 0x64, 0x00);
        public static PlotColor DarkMagenta => FromRgb(0x8B, 0x00, 0x8B);
        public static PlotColor DarkOliveGreen => FromRgb(0x55, 0x6B, 0x2F);
        public static PlotColor DarkRed => FromRgb(0x8B, 0x00, 0x00);
        public static PlotColor Green => FromRgb(0x00, 0x80, 0x00);
        public static PlotColor Olive => FromRgb(0x80, 0x80, 0x00);
        public static PlotColor Red => FromRgb(0xFF, 0x00, 0x00);
        public static PlotColor SteelBlue => FromRgb(0x46, 0x82, 0xB4);
        public static PlotColor Transparent => FromArgb(0x00, 0xFF, 0xFF, 0xFF);
        public static PlotColor White => FromRgb(0xFF, 0xFF, 0xFF);

        public bool Equals(PlotColor other) => A == other.A && R == other.R && G == other.G && B == other.B;

        public override bool Equals(object obj) => obj is PlotColor other && Equals(other);

        /// <summary>
        /// Packs the four channels into one int with alpha in the top byte, so distinct colours
        /// never share a hash; alpha 0x80 or more makes the hash negative, as with Black's
        /// 0xFF000000.
        /// </summary>
        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;

        public static bool operator ==(PlotColor left, PlotColor right) => left.Equals(right);

        public static bool operator !=(PlotColor left, PlotColor right) => !left.Equals(right);
    }
}
