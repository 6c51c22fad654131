using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Welveza.SpectralProcessing
{
    /// <summary>
    /// Equality comparer for <see cref="IScanFilterRules"/>
    /// </summary>
    public class ScanFilterEqualityComparer : IEqualityComparer<IScanFilterRules>
    {
        /// <summary>
        /// Check if two scan filters are equal
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(IScanFilterRules x, IScanFilterRules y)
        {
            // A null on either side never matches, even two nulls, so this comparer never treats
            // null as equal to null.
            if (x == null || y == null)
            {
                return false;
            }
            return x.Equals(y);
        }

        /// <summary>
        /// Get hash code
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode([DisallowNull] IScanFilterRules obj)
        {
            // Only the MS level feeds the hash, because Equals is tolerance-based and looser
            // fields must not split equal filters into different hash buckets.
            return obj.Level;
        }
    }
}
