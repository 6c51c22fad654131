using System;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Structure for holding the results of a centroid calculation.
    /// </summary>
    [Serializable]
    public struct CentroidResult
    {
        /// <summary>
        /// Flag value for a fragmented peak.
        /// </summary>
        public const int FragmentedMask = 0x01;
        /// <summary>
        /// Flag value for a merged peak.
        /// </summary>
        public const int MergedMask = 0x02;

        /// <summary>
        /// The mass of the centroid.
        /// </summary>
        public double Mass { get; set; }

        /// <summary>
        /// The intensity of the centroid.
        /// </summary>
        public double Intensity { get; set; }

        /// <summary>
        /// The resolution of the centroid.
        /// </summary>
        public float Resolution { get; set; }

        /// <summary>
        /// Combination of the fragmented and merged flag values.
        /// </summary>
        public byte Flags { get; set; }

        /// <summary>
        /// Does value comparison on all members of the struct.
        /// </summary>
        /// <param name="obj">Comparison target.</param>
        /// <returns>True when equal in value.</returns>
        public override bool Equals(object obj)
        {
            // Null or an object of another type is never equal.
            if (!(obj is CentroidResult))
            {
                return false;
            }
            var cr = (CentroidResult)obj;
            return this.Flags == cr.Flags && this.Intensity == cr.Intensity && this.Mass == cr.Mass &&
                   this.Resolution == cr.Resolution;
        }

        /// <summary>
        /// Basic representation of the data in this packet.
        /// </summary>
        /// <returns>Hash built from mass and intensity.</returns>
        public override int GetHashCode() => (int)((Mass + Intensity) * 1000);

        /// <summary>
        /// Object equals test.
        /// </summary>
        /// <param name="left">Target one.</param>
        /// <param name="right">Target two.</param>
        /// <returns>True when the objects are the same.</returns>
        public static bool operator ==(CentroidResult left, CentroidResult right)
        {
            return left.Equals(right);
        }
        /// <summary>
        /// Object not equal test.
        /// </summary>
        /// <param name="left">First item.</param>
        /// <param name="right">Second item.</param>
        /// <returns>True if the values are different.</returns>
        public static bool operator !=(CentroidResult left, CentroidResult right)
        {
            return !left.Equals(right);
        }
    }
}
