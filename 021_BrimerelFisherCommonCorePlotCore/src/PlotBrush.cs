/*
 * Builds solid brushes from packed integer colors and exposes a fixed palette of named brushes.
 * Every named brush is made once through FromHexRgb, so it is fully opaque, and each read of a
 * property returns that same instance.
 */
namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The class is abstract, so callers cannot create a PlotBrush directly. Every brush made here
    /// is a PlotSolidColorBrush that is returned through this base type.
    /// </summary>
    public abstract class PlotBrush
    {
        /// <summary>
        /// Unpacks a 0xRRGGBB integer into red, green and blue bytes and always sets alpha to 0xff.
        /// Bits above the low 24 are masked off, so any alpha byte passed in is ignored.
        /// </summary>
        public static PlotBrush FromHexRgb(int rgb)
        {
            // For example, 0xF0F8FF gives red = (0xF0F8FF & 0xff0000) >> 16 = 0xF0, green =
            // (0xF0F8FF & 0xff00) >> 8 = 0xF8 and blue = 0xFF, and alpha is fixed at 0xff.
            return new PlotSolidColorBrush(new PlotColor(0xff, (byte)((((rgb) & 0xff0000) >>16) & 0xff), (byte)(((rgb& 0xff00)>> 8) & 0xff), (byte)(rgb & 0xff)));
        }

        /// <summary>
        /// Unpacks a 0xAARRGGBB integer so that the caller's own alpha byte is kept. An alpha of
        /// 0x80 or more makes the int negative, and the alpha step below is written to handle that.
        /// </summary>
        public static PlotBrush FromHexArgb(int argb)
        {
            // The int is widened to long and masked with 0xff000000L before the shift, so a
            // negative argb still gives an alpha from 0 to 255. For example,
            // unchecked((int)0xFF102030) gives A=0xFF, R=0x10, G=0x20, B=0x30. The other channels
            // are masked before they are shifted, so their results are never negative.
            return new PlotSolidColorBrush(new PlotColor((byte)((((argb) & 0xff000000L) >> 24) & 0xff), (byte)(((argb & 0xff0000) >> 16) & 0xff),
                (byte)(((argb & 0xff00) >> 8) & 0xff), (byte)(argb & 0xff)));
        }

        /// <summary>
        /// Each named brush is a get-only static property with an initializer, so it is built once
        /// when the type first initializes and can't be replaced later. None of the initializers
        /// reads another property, so their order does not change any value.
        /// </summary>
        public static PlotBrush AliceBlue { get; } = FromHexRgb(0xF0F8FF);
        public static PlotBrush AntiqueWhite { get; } = FromHexRgb(0xFAEBD7);
        public static PlotBrush Aqua { get; } = FromHexRgb(0x00FFFF);
        public static PlotBrush Aquamarine { get; } = FromHexRgb(0x7FFFD4);
        public static PlotBrush Azure { get; } = FromHexRgb(0xF0FFFF);
        public static PlotBrush Beige { get; } = FromHexRgb(0xF5F5DC);
        public static PlotBrush Bisque { get; } = FromHexRgb(0xFFE4C4);
        /// <summary>
        /// 0x000000 gives red, green and blue all zero at full alpha. PenFromColorCreator uses this
        /// brush for its pen when its data carries no color array.
        /// </summary>
        public static PlotBrush Black { get; } = FromHexRgb(0x000000);
        public static PlotBrush BlanchedAlmond { get; } = FromHexRgb(0xFFEBCD);
        public static PlotBrush Blue { get; } = FromHexRgb(0x0000FF);
        public static PlotBrush BlueViolet { get; } = FromHexRgb(0x8A2BE2);
        public static PlotBrush Brown { get; } = FromHexRgb(0xA52A2A);
        public static PlotBrush BurlyWood { get; } = FromHexRgb(0xDEB887);
        public static PlotBrush CadetBlue { get; } = FromHexRgb(0x5F9EA0);
        public static PlotBrush Chartreuse { get; } = FromHexRgb(0x7FFF00);
        public static PlotBrush Chocolate { get; } = FromHexRgb(0xD2691E);
        public static PlotBrush Coral { get; } = FromHexRgb(0xFF7F50);
        public static PlotBrush CornflowerBlue { get; } = FromHexRgb(0x6495ED);
        public static PlotBrush Cornsilk { get; } = FromHexRgb(0xFFF8DC);
        public static PlotBrush Crimson { get; } = FromHexRgb(0xDC143C);
        /// <summary>
        /// Cyan uses the same value as Aqua, but each initializer calls FromHexRgb on its own. The
        /// two properties therefore hold separate brush objects.
        /// </summary>
        public static PlotBrush Cyan { get; } = FromHexRgb(0x00FFFF);
        public static PlotBrush DarkBlue { get; } = FromHexRgb(0x00008B);
        public static PlotBrush DarkCyan { get; } = FromHexRgb(0x008B8B);
        public static PlotBrush DarkGoldenRod { get; } = FromHexRgb(0xB8860B);
        /// <summary>
        /// DarkGray (0xA9A9A9) has larger channel values than Gray (0x808080), so it renders
        /// lighter despite its name. The values are used as written.
        /// </summary>
        public static PlotBrush DarkGray { get; } = FromHexRgb(0xA9A9A9);
        public static PlotBrush DarkGreen { get; } = FromHexRgb(0x006400);
        public static PlotBrush DarkKhaki { get; } = FromHexRgb(0xBDB76B);
        public static PlotBrush DarkMagenta { get; } = FromHexRgb(0x8B008B);
        public static PlotBrush DarkOliveGreen { get; } = FromHexRgb(0x556B2F);
        public static PlotBrush DarkOrange { get; } = FromHexRgb(0xFF8C00);
        public static PlotBrush DarkOrchid { get; } = FromHexRgb(0x9932CC);
        public static PlotBrush DarkRed { get; } = FromHexRgb(0x8B0000);
        public static PlotBrush DarkSalmon { get; } = FromHexRgb(0xE9967A);
        public static PlotBrush DarkSeaGreen { get; } = FromHexRgb(0x8FBC8F);
        public static PlotBrush DarkSlateBlue { get; } = FromHexRgb(0x483D8B);
        public static PlotBrush DarkSlateGray { get; } = FromHexRgb(0x2F4F4F);
        public static PlotBrush DarkTurquoise { get; } = FromHexRgb(0x00CED1);
        public static PlotBrush DarkViolet { get; } = FromHexRgb(0x9400D3);
        public static PlotBrush DeepPink { get; } = FromHexRgb(0xFF1493);
        public static PlotBrush DeepSkyBlue { get; } = FromHexRgb(0x00BFFF);
        public static PlotBrush DimGray { get; } = FromHexRgb(0x696969);
        public static PlotBrush DodgerBlue { get; } = FromHexRgb(0x1E90FF);
        public static PlotBrush FireBrick { get; } = FromHexRgb(0xB22222);
        public static PlotBrush FloralWhite { get; } = FromHexRgb(0xFFFAF0);
        public static PlotBrush ForestGreen { get; } = FromHexRgb(0x228B22);
        /// <summary>
        /// Fuchsia and Magenta are both 0xFF00FF: full red and blue with no green. As with Aqua and
        /// Cyan, they hold separate objects.
        /// </summary>
        public static PlotBrush Fuchsia { get; } = FromHexRgb(0xFF00FF);
        public static PlotBrush Gainsboro { get; } = FromHexRgb(0xDCDCDC);
        public static PlotBrush GhostWhite { get; } = FromHexRgb(0xF8F8FF);
        public static PlotBrush Gold { get; } = FromHexRgb(0xFFD700);
        public static PlotBrush GoldenRod { get; } = FromHexRgb(0xDAA520);
        public static PlotBrush Gray { get; } = FromHexRgb(0x808080);
        public static PlotBrush Green { get; } = FromHexRgb(0x008000);
        public static PlotBrush GreenYellow { get; } = FromHexRgb(0xADFF2F);
        public static PlotBrush HoneyDew { get; } = FromHexRgb(0xF0FFF0);
        public static PlotBrush HotPink { get; } = FromHexRgb(0xFF69B4);
        public static PlotBrush IndianRed { get; } = FromHexRgb(0xCD5C5C);
        public static PlotBrush Indigo { get; } = FromHexRgb(0x4B0082);
        public static PlotBrush Ivory { get; } = FromHexRgb(0xFFFFF0);
        public static PlotBrush Khaki { get; } = FromHexRgb(0xF0E68C);
        public static PlotBrush Lavender { get; } = FromHexRgb(0xE6E6FA);
        public static PlotBrush LavenderBlush { get; } = FromHexRgb(0xFFF0F5);
        public static PlotBrush LawnGreen { get; } = FromHexRgb(0x7CFC00);
        public static PlotBrush LemonChiffon { get; } = FromHexRgb(0xFFFACD);
        public static PlotBrush LightBlue { get; } = FromHexRgb(0xADD8E6);
        public static PlotBrush LightCoral { get; } = FromHexRgb(0xF08080);
        public static PlotBrush LightCyan { get; } = FromHexRgb(0xE0FFFF);
        public static PlotBrush LightGoldenRodYellow { get; } = FromHexRgb(0xFAFAD2);
        public static PlotBrush LightGray { get; } = FromHexRgb(0xD3D3D3);
        public static PlotBrush LightGreen { get; } = FromHexRgb(0x90EE90);
        public static PlotBrush LightPink { get; } = FromHexRgb(0xFFB6C1);
        public static PlotBrush LightSalmon { get; } = FromHexRgb(0xFFA07A);
        public static PlotBrush LightSeaGreen { get; } = FromHexRgb(0x20B2AA);
        public static PlotBrush LightSkyBlue { get; } = FromHexRgb(0x87CEFA);
        public static PlotBrush LightSlateGray { get; } = FromHexRgb(0x778899);
        public static PlotBrush LightSteelBlue { get; } = FromHexRgb(0xB0C4DE);
        public static PlotBrush LightYellow { get; } = FromHexRgb(0xFFFFE0);
        public static PlotBrush Lime { get; } = FromHexRgb(0x00FF00);
        public static PlotBrush LimeGreen { get; } = FromHexRgb(0x32CD32);
        public static PlotBrush Linen { get; } = FromHexRgb(0xFAF0E6);
        /// <summary>
        /// Magenta is the same value as Fuchsia above, built by its own call.
        /// </summary>
        public static PlotBrush Magenta { get; } = FromHexRgb(0xFF00FF);
        public static PlotBrush Maroon { get; } = FromHexRgb(0x800000);
        public static PlotBrush MediumAquaMarine { get; } = FromHexRgb(0x66CDAA);
        public static PlotBrush MediumBlue { get; } = FromHexRgb(0x0000CD);
        public static PlotBrush MediumOrchid { get; } = FromHexRgb(0xBA55D3);
        public static PlotBrush MediumPurple { get; } = FromHexRgb(0x9370DB);
        public static PlotBrush MediumSeaGreen { get; } = FromHexRgb(0x3CB371);
        public static PlotBrush MediumSlateBlue { get; } = FromHexRgb(0x7B68EE);
        public static PlotBrush MediumSpringGreen { get; } = FromHexRgb(0x00FA9A);
        public static PlotBrush MediumTurquoise { get; } = FromHexRgb(0x48D1CC);
        public static PlotBrush MediumVioletRed { get; } = FromHexRgb(0xC71585);
        public static PlotBrush MidnightBlue { get; } = FromHexRgb(0x191970);
        public static PlotBrush MintCream { get; } = FromHexRgb(0xF5FFFA);
        public static PlotBrush MistyRose { get; } = FromHexRgb(0xFFE4E1);
        public static PlotBrush Moccasin { get; } = FromHexRgb(0xFFE4B5);
        public static PlotBrush NavajoWhite { get; } = FromHexRgb(0xFFDEAD);
        public static PlotBrush Navy { get; } = FromHexRgb(0x000080);
        public static PlotBrush OldLace { get; } = FromHexRgb(0xFDF5E6);
        public static PlotBrush Olive { get; } = FromHexRgb(0x808000);
        public static PlotBrush OliveDrab { get; } = FromHexRgb(0x6B8E23);
        public static PlotBrush Orange { get; } = FromHexRgb(0xFFA500);
        public static PlotBrush OrangeRed { get; } = FromHexRgb(0xFF4500);
        public static PlotBrush Orchid { get; } = FromHexRgb(0xDA70D6);
        public static PlotBrush PaleGoldenRod { get; } = FromHexRgb(0xEEE8AA);
        public static PlotBrush PaleGreen { get; } = FromHexRgb(0x98FB98);
        public static PlotBrush PaleTurquoise { get; } = FromHexRgb(0xAFEEEE);
        public static PlotBrush PaleVioletRed { get; } = FromHexRgb(0xDB7093);
        public static PlotBrush PapayaWhip { get; } = FromHexRgb(0xFFEFD5);
        public static PlotBrush PeachPuff { get; } = FromHexRgb(0xFFDAB9);
        public static PlotBrush Peru { get; } = FromHexRgb(0xCD853F);
        public static PlotBrush Pink { get; } = FromHexRgb(0xFFC0CB);
        public static PlotBrush Plum { get; } = FromHexRgb(0xDDA0DD);
        public static PlotBrush PowderBlue { get; } = FromHexRgb(0xB0E0E6);
        public static PlotBrush Purple { get; } = FromHexRgb(0x800080);
        /// <summary>
        /// 0xFF0000 gives red 0xFF with green and blue at zero. The primaries Red, Lime and Blue
        /// each set one channel to 0xFF.
        /// </summary>
        public static PlotBrush Red { get; } = FromHexRgb(0xFF0000);
        public static PlotBrush RosyBrown { get; } = FromHexRgb(0xBC8F8F);
        public static PlotBrush RoyalBlue { get; } = FromHexRgb(0x4169E1);
        public static PlotBrush SaddleBrown { get; } = FromHexRgb(0x8B4513);
        public static PlotBrush Salmon { get; } = FromHexRgb(0xFA8072);
        public static PlotBrush SandyBrown { get; } = FromHexRgb(0xF4A460);
        public static PlotBrush SeaGreen { get; } = FromHexRgb(0x2E8B57);
        public static PlotBrush SeaShell { get; } = FromHexRgb(0xFFF5EE);
        public static PlotBrush Sienna { get; } = FromHexRgb(0xA0522D);
        public static PlotBrush Silver { get; } = FromHexRgb(0xC0C0C0);
        public static PlotBrush SkyBlue { get; } = FromHexRgb(0x87CEEB);
        public static PlotBrush SlateBlue { get; } = FromHexRgb(0x6A5ACD);
        public static PlotBrush SlateGray { get; } = FromHexRgb(0x708090);
        public static PlotBrush Snow { get; } = FromHexRgb(0xFFFAFA);
        public static PlotBrush SpringGreen { get; } = FromHexRgb(0x00FF7F);
        public static PlotBrush SteelBlue { get; } = FromHexRgb(0x4682B4);
        public static PlotBrush Tan { get; } = FromHexRgb(0xD2B48C);
        public static PlotBrush Teal { get; } = FromHexRgb(0x008080);
        public static PlotBrush Thistle { get; } = FromHexRgb(0xD8BFD8);
        public static PlotBrush Tomato { get; } = FromHexRgb(0xFF6347);
        public static PlotBrush Turquoise { get; } = FromHexRgb(0x40E0D0);
        public static PlotBrush Violet { get; } = FromHexRgb(0xEE82EE);
        public static PlotBrush Wheat { get; } = FromHexRgb(0xF5DEB3);
        /// <summary>
        /// 0xFFFFFF sets every channel to 0xff. Because FromHexRgb also fixes alpha at 0xff, this
        /// is opaque white.
        /// </summary>
        public static PlotBrush White { get; } = FromHexRgb(0xFFFFFF);
        public static PlotBrush WhiteSmoke { get; } = FromHexRgb(0xF5F5F5);
        /// <summary>
        /// No named brush is transparent or partly transparent, because each one goes through
        /// FromHexRgb. A brush with its own alpha has to come from FromHexArgb.
        /// </summary>
        public static PlotBrush Yellow {get; } = FromHexRgb(0xFFFF00);
        public static PlotBrush YellowGreen { get; } = FromHexRgb(0x9ACD32);
    }
}
