using System.Collections.Generic;
using System.Linq;

namespace Welveza
{
    /// <summary>
    /// A double-only range used for m/z and mass windows, separate from the generic Range&lt;T&gt;.
    /// </summary>
    public struct Range
    {
        /// <summary>
        /// Spans every finite double, so any finite value compares as 0 against it, but Length
        /// overflows to infinity.
        /// </summary>
        public static readonly Range DefaultRange = new Range(double.MinValue, double.MaxValue);

        /// <summary>
        /// The fields are public as well as exposed through Min and Max, so callers may read
        /// either.
        /// </summary>
        public readonly double _max;
        public readonly double _min;

        /// <summary>
        /// No ordering check is made, so min greater than max gives a negative Length and a range
        /// nothing falls inside.
        /// </summary>
        public Range(double min, double max)
        {
            this._min = min;
            this._max = max;
        }

        public double Min => _min;
        public double Max => _max;

        /// <summary>
        /// Midpoint of the bounds, for example [100 - 102] gives 101.
        /// </summary>
        public double Middle => (_min + _max) / 2;
        public double Length => _max - _min;

        /// <summary>
        /// Returns if the given value falls strictly between the minimum and the maximum.
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool IsInRange(double val) => val > _min && val < _max;

        /// <summary>
        /// Returns whether this range partially overlaps with the other range.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool DoesRangeOverlap(Range other) => !(_min > other._max) && !(_max < other._min);

        /// <summary>
        /// Moves both bounds by the same amount and keeps the length, so [100 - 102] shifted by 0.5
        /// is [100.5 - 102.5].
        /// </summary>
        public Range GetShiftedRange(double shift) => new Range(_min + shift, _max + shift);

        /// <summary>
        /// Returns a value -1, 0, or 1 indicating how value compares to the range.
        /// -1: value is less than the minimum.
        /// 0: value is contained in the range, including the maximum and minimum.
        /// 1: value is greater than the maximum.
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public int Compare(double val)
        {
            // NaN fails both comparisons and so returns 0, as if it were in range.
            if (val < _min)
            {
                return -1;
            }
            else if (val > _max)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Exact floating-point equality, so bounds that differ only by rounding compare unequal.
        /// </summary>
        public static bool operator ==(Range x, Range y) => x._min == y._min && x._max == y._max;
        public static bool operator !=(Range x, Range y) => !(x == y);

        public override bool Equals(object obj) => obj is Range i && _min == i._min && _max == i._max;

        /// <summary>
        /// A bitwise AND of the two hashes, so equal ranges always share a hash code even though
        /// unequal ones often collide.
        /// </summary>
        public override int GetHashCode() => _min.GetHashCode() & _max.GetHashCode();

        /// <summary>
        /// Look at input ranges and merge any ranges that overlap.
        /// </summary>
        /// <param name="ranges"></param>
        /// <returns></returns>
        public static IEnumerable<Range> Merge(IEnumerable<Range> ranges)
        {
            // Sorting by Min first means each range only needs to be checked against the last
            // merged range.
            var sortedByMin = ranges.OrderBy(r => r.Min).ToList();
            // Use stack to keep track of merged range
            Stack<Range> s = new Stack<Range>();

            // Empty input returns an empty stack and not null.
            if (sortedByMin.Count == 0)
            {
                return s;
            }

            // Push the first range.
            s.Push(sortedByMin[0]);
        
            for (int i = 1; i < sortedByMin.Count; i++)
            {
                Range currentRange = sortedByMin[i];
                // After sorting, the top of the stack always has the largest Max among the merged
                // ranges so far.
                Range topOfStackRange = s.Peek();
        
                // If the min of current range lies
                // between the top range of stack then
                // merge this range with top of stack
                // and push the resultant range to stack.
                if (currentRange.Min <= topOfStackRange.Max)
                {
                    topOfStackRange = s.Pop();
                    // Max is taken from both, because a later range can lie entirely inside the
                    // top one, for example [1 - 10] and [2 - 3] stay [1 - 10].
                    Range merged = new Range(topOfStackRange.Min, Math.Max(currentRange.Max, topOfStackRange.Max));
                    s.Push(merged);
                }
                else
                {
                    s.Push(currentRange);
                }
            }
            // The stack enumerates from the top down, so merged ranges come back in descending
            // order of Min.
            return s;
        }
    }
}
