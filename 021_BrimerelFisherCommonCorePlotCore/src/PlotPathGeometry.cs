/*
 * Groups path figures into one shape and finds the whole-pixel rectangle around all their points.
 */
namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A shape made of figures.
    /// </summary>
    public class PlotPathGeometry
    {
        public PlotPathGeometry()
        {
        }

        public PlotPathGeometry(IEnumerable<PlotPathFigure> figures)
        {
            Figures.AddRange(figures);
        }

        public List<PlotPathFigure> Figures { get; } = new List<PlotPathFigure>();

        /// <summary>
        /// The smallest whole-pixel rectangle holding every point of every figure.
        /// </summary>
        public PlotRectangle CalculateBounds()
        {
            // Starting from opposite extremes lets the first point set all four edges.
            double left = double.MaxValue, top = double.MaxValue, right = double.MinValue, bottom = double.MinValue;
            // Bezier control points are counted too, so the bounds can exceed the drawn curve.
            foreach (var point in Figures.SelectMany(f => f.AllPoints()))
            {
                left = Math.Min(left, point.X);
                top = Math.Min(top, point.Y);
                right = Math.Max(right, point.X);
                bottom = Math.Max(bottom, point.Y);
            }

            // With no points, left still exceeds right and a default rectangle is returned.
            if (left > right)
            {
                return new PlotRectangle();
            }

            // Edges round outwards: points (1.2, 3.7) and (4.5, 6.1) give x 1, y 3, width 4 and
            // height 4.
            int x = (int)Math.Floor(left), y = (int)Math.Floor(top);
            return new PlotRectangle(x, y, (int)Math.Ceiling(right) - x, (int)Math.Ceiling(bottom) - y);
        }
    }
}
