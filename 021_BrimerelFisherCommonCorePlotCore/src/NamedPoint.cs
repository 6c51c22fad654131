using System;
namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A point with a key, plus a peak key for identifying the peak being dragged. Equality
    /// compares all four fields exactly.
    /// </summary>
    public struct NamedPoint
    {
        /// <summary>
        /// Gets or sets the value of the X-axis
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the value of the Y-axis
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Gets or sets the Key
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the Key for identifying the peak being dragged
        /// </summary>
        public string PeakKey { get; set; }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="obj">The object to compare</param>
        /// <returns>True if the objects are Equal</returns>
        public override bool Equals(object obj)
        {
            if (obj is NamedPoint p)
                return (X == p.X) && (Y == p.Y) && (Key == p.Key) && (PeakKey == p.PeakKey);
            else
                return false;
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="point">The point to compare</param>
        /// <returns>True if the objects are Equal</returns>
        public bool Equals(NamedPoint point)
        {
            return (X == point.X) && (Y == point.Y) && (Key == point.Key) && (PeakKey == point.PeakKey);
        }

        /// <summary>
        /// Provide a hashcode for these points.
        /// </summary>
        /// <returns>hash code</returns>
        public override int GetHashCode()
        {
            // Nulls hash to 0, so points equal under Equals always get the same hash.
            return X.GetHashCode() ^ Y.GetHashCode() ^ (Key?.GetHashCode() ?? 0) ^ (PeakKey?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// Comparison
        /// </summary>
        /// <param name="first">The first item.</param>
        /// <param name="second">The second item.</param>
        /// <returns>true if they are equal</returns>
        public static bool operator ==(NamedPoint first, NamedPoint second)
        {
            // This operator compares all four fields, like Equals.
            return (first.X == second.X) && (first.Y == second.Y) && (first.Key == second.Key) && (first.PeakKey == second.PeakKey);
        }

        /// <summary>
        /// Comparison
        /// </summary>
        /// <param name="first">The first item.</param>
        /// <param name="second">The second item.</param>
        /// <returns>true if they are not equal</returns>
        public static bool operator !=(NamedPoint first, NamedPoint second)
        {
            return !(first == second);
        }
    }
}
