/*
 * Immutable coordinate pair for circle centers and region label points.
 */
namespace Welveza.Diagrams
{
    public struct VennPoint
    {
        public VennPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }
    }
}
