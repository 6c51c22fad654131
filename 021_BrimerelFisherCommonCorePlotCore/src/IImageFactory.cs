namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Factory for building images
    /// </summary>
    public interface IImageFactory
    {
        /// <summary>
        /// Creates an IImage object of the requested size.
        /// </summary>
        /// <param name="width">width of image</param>
        /// <param name="height">height of image</param>
        /// <param name="background">backround color for image</param>
        /// <returns>New image object</returns>
        IImage Create(int width, int height, PlotColor background);

        /// <summary>
        /// Creates an IImage object of the requested size.
        /// </summary>
        /// <param name="width">width of image</param>
        /// <param name="height">height of image</param>
        /// <param name="palette">Color Palette to be used (blank will be black)</param>
        /// <returns>New image object</returns>
        IImage Create(int width, int height, PlotColor[] palette);
    }
}
