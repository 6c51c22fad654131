/*
 * Named collection drawn as one Venn circle; Count is read from the collection once at
 * construction, while Objects holds that same collection.
 */
using System.Collections.Generic;

namespace Welveza.Diagrams
{
    public class VennSet<T> : IHasName
    {
        public VennSet(string name, ICollection<T> objects)
        {
            Name = name;
            Objects = objects;
            Count = objects.Count;
        }

        public string Name { get; }

        public int Count { get; }

        public IEnumerable<T> Objects { get; }
    }
}
