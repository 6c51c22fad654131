namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A rectangle in whole pixels. Right and Bottom are exclusive (X + Width, Y + Height).
    /// </summary>
    public class PlotRectangle
    {
        /// <summary>
        /// The resolution assumed when no custom DPI is set.
        /// </summary>
        public const int DefaultDpi = 96;

        public PlotRectangle()
        {
        }

        public PlotRectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// A copy of another rectangle.
        /// </summary>
        public PlotRectangle(PlotRectangle other) : this(other.X, other.Y, other.Width, other.Height)
        {
            CustomDpi = other.CustomDpi;
        }

        public PlotRectangle(PlotPoint topLeft, PlotPoint bottomRight)
            : this((int)topLeft.X, (int)topLeft.Y, (int)(bottomRight.X - topLeft.X), (int)(bottomRight.Y - topLeft.Y))
        {
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// Setting an edge moves that edge only; the opposite edge stays.
        /// </summary>
        public int Left { get => X; set => UpdateLeft(value); }
        public int Top { get => Y; set => UpdateTop(value); }
        public int Right { get => X + Width; set => UpdateRight(value); }
        public int Bottom { get => Y + Height; set => UpdateBottom(value); }

        /// <summary>
        /// Gets or sets the resolution of the device; 0 means the screen default.
        /// </summary>
        public int CustomDpi { get; set; }

        public int GetDpi() => CustomDpi == 0 ? DefaultDpi : CustomDpi;

        public void UpdateLeft(int left)
        {
            Width += X - left;
            X = left;
        }

        public void UpdateTop(int top)
        {
            Height += Y - top;
            Y = top;
        }

        public void UpdateRight(int right) => Width = right - X;

        public void UpdateBottom(int bottom) => Height = bottom - Y;

        public bool Contains(double x, double y) => x >= X && x < Right && y >= Y && y < Bottom;

        public bool Contains(PlotPoint point) => Contains(point.X, point.Y);

        public bool IntersectsWith(PlotRectangle other) =>
            other != null && other.X < Right && X < other.Right && other.Y < Bottom && Y < other.Bottom;
    }
}
