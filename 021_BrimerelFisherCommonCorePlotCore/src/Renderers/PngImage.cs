/*
 * Adapts an inherited PNG builder to the IImage interface. One constructor fills the image with an
 * RGB background pixel, and the other passes an indexed palette packed into ints. The explicit
 * interface members forward pixel writes and saving to the base class.
 */
using BrimerelFisher.CommonCore.ImageBuilder;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers;

/// <summary>
/// Uses PngBuilder to make a Png image 
/// </summary>
internal class PngImage : PngBuilder, IImage
{
    private readonly int _width;
    private readonly int _height;

    public PngImage(int width, int height, bool hasAlphaChannel, 
        PlotColor background) 
        : base(width, height, hasAlphaChannel, new Pixel(background.R, background.G, background.B))
    {
        _width = width;
        _height = height;
    }

    
    private static int PixelToColorInt(PlotColor color)
    {
        // Packs the channels as 0xRRGGBB. For example, R=1, G=2, B=3 gives 0x010203, which is
        // 66051.
        return (color.R << 16) | (color.G << 8) | color.B;
    }

    private static int[] PlotColorsToIntColors(PlotColor[] palette)
    {
        // The result has one int per palette entry in the same order, so entry i keeps index i.
        var intColors = new int[palette.Length];
        for (int i = 0; i < palette.Length; i++)
        {
            intColors[i] = PixelToColorInt(palette[i]);
        }
        return intColors;
    }

    public PngImage(int width, int height, PlotColor[] palette) : base(width, height, PlotColorsToIntColors(palette))
    {
        _width = width;
        _height = height;
    }
    
    int IImage.Width => _width;
    int IImage.Height => _height;
    
    void IImage.SetPixel(int x, int y, PlotColor color)
    {
        // The base call takes the color components first and the coordinates last.
        SetPixel(color.R, color.G, color.B, x, y);
    }

    void IImage.SetPixel(int x, int y, byte red, byte green, byte blue)
    {
        SetPixel(new Pixel(red, green, blue), x, y);
    }

    byte[] IImage.Save(bool compress)
    {
        return Save(new SaveOptions{AttemptCompression = true});
    }

    void IImage.SetPalettePixel(byte color, int x, int y)
    {
        SetPalettePixel(color, x, y);
    }
}
