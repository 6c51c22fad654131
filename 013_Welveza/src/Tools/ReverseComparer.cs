/*
 * Inverts any comparer by swapping its two arguments, so sorting with it yields descending order;
 * the parameterless constructor wraps the type's default comparer.
 */
using System.Collections.Generic;

namespace Welveza.Tools
{
    public class ReverseComparer<T> : Comparer<T>
    {
        private readonly IComparer<T> _originalComparer;

        public ReverseComparer() : this(Comparer<T>.Default) { }

        public ReverseComparer(IComparer<T> originalComparer)
        {
            _originalComparer = originalComparer;
        }

        public override int Compare(T x, T y)
        {
            //swap first to reverse order
            return _originalComparer.Compare(y, x);
        }
    }
}
