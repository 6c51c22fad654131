namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Represents an ordered pair of  <see langword="double"/>  x and y and coordinates 
    /// that defines a point in a two-dimensional plane.
    /// </summary>
    public struct XYPoint
    {
        /// <summary>
        /// Gets or sets the x coordinate of the XY point.
        /// </summary>
        /// <value>
        /// A <see langword="double"/> that represents the x coordinate of a XY point.
        /// </value>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the y coordinate of the XY point.
        /// </summary>
        /// <value>
        /// A <see langword="double"/> that represents the y coordinate of a XY point.
        /// </value>
        public double Y { get; set; }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The other object to compare.</param>
        /// <returns><c>true</c> if the specified <paramref name="other"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object other)
        {
            // Boxing and unboxing copies the struct, so the comparison uses the values, not the
            // reference.
            return other is XYPoint && Equals((XYPoint)other);
        }

        /// <summary>
        /// Determines whether the specified <see cref="XYPoint"/> is equal to this instance.
        /// </summary>
        /// <param name="point">The point to compare.</param>
        /// <returns><c>true</c> if the specified <paramref name="point"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(XYPoint point)
        {
            // Exact comparison: a NaN coordinate never matches, and 0.0 equals -0.0. Values that
            // differ only by rounding are unequal.
            return X == point.X && Y == point.Y;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            // XOR is symmetric, so (1, 2) and (2, 1) share a hash. Any point with X equal to Y
            // hashes to 0. Equal points always share a hash.
            return X.GetHashCode() ^ Y.GetHashCode();
        }

        /// <summary>
        /// Determines whether the operand <see cref="XYPoint"/> is equal to the other <see cref="XYPoint"/>.
        /// </summary>
        /// <param name="first">The first XY Point to compare.</param>
        /// <param name="second">The second XY Point to compare.</param>
        /// <returns>Indicate whether the first <see cref="XYPoint"/> is equal to the second <see cref="XYPoint"/>.</returns>
        public static bool operator ==(XYPoint first, XYPoint second)
        {
            // Same rule as Equals, so == and Equals agree.
            return first.X == second.X && first.Y == second.Y;
        }

        /// <summary>
        /// Determines whether the operand <see cref="XYPoint"/> is not equal to the other <see cref="XYPoint"/>.
        /// </summary>
        /// <param name="first">The first XY Point to compare.</param>
        /// <param name="second">The second XY Point to compare.</param>
        /// <returns>Indicate whether the first <see cref="XYPoint"/> is not equal to the second <see cref="XYPoint"/>.</returns>
        public static bool operator !=(XYPoint first, XYPoint second)
        {
            return !(first == second);
        }
    }
}
