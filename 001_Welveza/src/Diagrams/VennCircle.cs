/*
 * Pairs a VennSet with its circle; VennLayout sizes the radius so the circle's area equals the
 * set's share of the union.
 */
namespace Welveza.Diagrams
{
    public class VennCircle<T>
    {
        public VennCircle(double x, double y, double radius, VennSet<T> vennSet)
        {
            Center = new VennPoint(x, y);
            Radius = radius;
            VennSet = vennSet;
        }

        public VennPoint Center { get; }

        public double Radius { get; }

        public VennSet<T> VennSet { get; }
    }
}
