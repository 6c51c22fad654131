using System.Diagnostics.CodeAnalysis;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A structure to hold an XY point
    /// </summary>
    public struct XYPoint
    {
        public double X { get; set; }
        public double Y { get; set; }

        /// <summary>
        /// Override methods to enable Equal modes
        /// </summary>
        /// <param name="other">The point to compare</param>
        /// <returns>True if equal in both axes, else false</returns>
        public override bool Equals(object other)
        {
            return other is XYPoint xyp && Equals(xyp);
        }

        /// <summary>
        /// Comparison is exact, so 0.1 + 0.2 and 0.3 are different points. A point containing NaN
        /// is never equal to anything, including itself.
        /// </summary>
        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        public bool Equals(XYPoint point)
        {
            return X == point.X && Y == point.Y;
        }

        /// <summary>
        /// A hash code for the point
        /// </summary>
        /// <returns>And integer based on both X and Y fields</returns>
        public override int GetHashCode()
        {
            // Equal points give equal hashes. Because XOR is symmetric, (a, b) and (b, a) always
            // share a hash.
            return X.GetHashCode() ^ Y.GetHashCode();
        }

        /// <summary>
        /// Support the == operator
        /// </summary>
        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        public static bool operator ==(XYPoint first, XYPoint second)
        {
            // This must use the same rule as Equals(XYPoint), so == and Equals always agree.
            return first.X == second.X && first.Y == second.Y;
        }

        /// <summary>
        /// Support the != operator
        /// </summary>
        public static bool operator !=(XYPoint first, XYPoint second)
        {
            return !(first == second);
        }
    }
}
