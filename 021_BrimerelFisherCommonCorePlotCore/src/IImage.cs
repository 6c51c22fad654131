namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Interface for image file.
    /// </summary>
    public interface IImage
    {
        /// <summary>
        /// Gets the width.
        /// </summary>
        int Width { get; }
        /// <summary>
        /// Gets the height.
        /// </summary>
        int Height { get; }
        /// <summary>
        /// Sets a pixel values to plot color.
        /// </summary>
        /// <param name="x">plot x coord</param>
        /// <param name="y">plot y coord</param>
        /// <param name="color">plot color</param>
        void SetPixel(int x, int y, PlotColor color);

        /// <summary>
        /// Sets a pixel values to RGB
        /// </summary>
        /// <param name="x">plot x coord</param>
        /// <param name="y">plot y coord</param>
        /// <param name="red">red value [0..255]</param>
        /// <param name="green">green value [0..255]</param>
        /// <param name="blue">blue value [0..255]</param>
        void SetPixel(int x, int y, byte red, byte green, byte blue);

        /// <summary>
        /// Plot a pixel into a Palette based bitmap and set its color value.
        /// </summary>
        /// <param name="color">color index</param>
        /// <param name="x">plot x coord</param>
        /// <param name="y">plot y coord</param>
        void SetPalettePixel(byte color, int x, int y);

        /// <summary>
        /// Gets the supplier byte representation of the image.
        /// </summary>
        /// <param name="compress">Optional flag to compress the data.</param>
        /// <returns>Interfaced block of data representing the image.</returns>
        byte[] Save(bool compress = false);
    }
}
