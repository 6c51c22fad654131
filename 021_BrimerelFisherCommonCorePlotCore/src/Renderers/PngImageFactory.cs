namespace BrimerelFisher.CommonCore.PlotCore.Renderers
{
    /// <summary>
    /// Creates a PNG image using PngBuilder
    /// </summary>
    public class PngImageFactory : IImageFactory
    {
        /// <summary>
        /// Creates a PngImage
        /// </summary>
        public IImage Create(int width, int height, PlotColor background)
        {
            // Full-colour images from this factory never carry an alpha channel.
            return new PngImage(width, height, false, background);
        }

        /// <summary>
        /// Creates a PngImage for Luts
        /// </summary>
        public IImage Create(int width, int height, PlotColor[] palette)
        {
            // The palette array is converted to packed integers at construction, so later edits to
            // it do not reach the image.
            return new PngImage(width, height, palette);
        }
    }
}
