/*
 * One exclusive area of a Venn layout: the sets it lies inside, a label point, and the count and
 * objects in exactly those sets; Count is passed separately from Objects.
 */
using System.Collections.Generic;

namespace Welveza.Diagrams
{
    public class VennRegion<T>
    {
        public VennRegion(double x, double y, IEnumerable<VennSet<T>> include, int count, IEnumerable<T> objects)
        {
            Center = new VennPoint(x, y);
            Include = include;
            Count = count;
            Objects = objects;
        }

        public VennPoint Center { get; }

        public IEnumerable<VennSet<T>> Include { get; }

        public int Count { get; }

        public IEnumerable<T> Objects { get; }
    }
}
