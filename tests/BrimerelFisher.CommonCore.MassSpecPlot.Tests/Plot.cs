using System.Drawing;
using Xunit;

// Windows Forms controls are not made on several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrimerelFisher.CommonCore.MassSpecPlot.Tests
{
    /// <summary>
    /// Draws a control the way a paint, copy or print does: into a white bitmap.
    /// </summary>
    internal static class Plot
    {
        public const int Width = 400;
        public const int Height = 300;

        /// <summary>
        /// Draws into a white bitmap of the given size and counts the pixels that are no longer white.
        /// </summary>
        public static int DrawnPixels(Action<Rectangle, Graphics> draw, int width = Width, int height = Height)
        {
            using (var bitmap = new Bitmap(width, height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    draw(new Rectangle(0, 0, width, height), graphics);
                }

                int drawn = 0;
                int white = Color.White.ToArgb();
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        if (bitmap.GetPixel(x, y).ToArgb() != white)
                        {
                            drawn++;
                        }
                    }
                }

                return drawn;
            }
        }

        /// <summary>
        /// The cursor region under the middle of the last screen drawing.
        /// </summary>
        public static CursorRegion Centre(CursorInput cursor)
        {
            return cursor.Find(Width / 2, Height / 2, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
        }
    }
}
