using System;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    ///     Used to compare two data points.
    /// </summary>
    public struct CursorRegionPoint
    {
        /// <summary>
        /// With a tolerance this small, values of ordinary size must be bit-for-bit equal to
        /// compare equal.
        /// </summary>
        private const double Tolerance = 1E-50;

        /// <summary>
        ///     Property to store the value of the data point.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        ///     Property to store the cursor type of the data point.
        /// </summary>
        public CursorRegion.CursorInputType CursorInputType { get; set; }

        /// <summary>
        ///     Property to store the conversion factor of the data point. Only used for non-zoomable
        ///     Y axis.
        /// </summary>
        public double ConversionFactor { get; set; }

        /// <summary>
        ///     Equality operator - made so as to avoid issues with hashcodes potentially differing between
        ///     different types of .cursorRegionPoint
        /// </summary>
        /// <param name="dataInfo1">One point to test</param>
        /// <param name="dataInfo2">The other point to test.</param>
        /// <returns>True or False depending on whether or not the points are the same</returns>

        public static bool operator == (CursorRegionPoint dataInfo1, CursorRegionPoint dataInfo2)
        {
            // Forwards to the boxed Equals, so both operators follow the same tolerance and type
            // rules.
            return dataInfo1.Equals(dataInfo2);
        }

        /// <summary>
        ///     Equality operator - made so as to avoid issues with hashcodes potentially differing
        ///     between different types of .cursorRegionPoint
        /// </summary>
        /// <param name="dataInfo1">One point to test</param>
        /// <param name="dataInfo2">The other point to test.</param>
        /// <returns>True or False depending on whether or not the points are different</returns>
        public static bool operator != (CursorRegionPoint dataInfo1, CursorRegionPoint dataInfo2)
        {
            return (!(dataInfo1 == dataInfo2));
        }


        /// <summary>
        ///     Equality test function.
        /// </summary>
        /// <param name="obj">Object to be tested against.</param>
        /// <returns>True if the object is an equal point</returns>
        public override bool Equals(object obj)
        {
            // Any other type, including null, is not equal. All three fields must match: Value,
            // input type and conversion factor.
            if (obj is CursorRegionPoint)
            {
                var compareWith = (CursorRegionPoint) obj;
                return (Math.Abs(Value - compareWith.Value) < Tolerance)
                       && (CursorInputType == compareWith.CursorInputType)
                       && (Math.Abs(ConversionFactor - compareWith.ConversionFactor) < Tolerance);
            }
            return false;
        }

        /// <summary>
        ///     Generates Hash Code.
        /// </summary>
        /// <returns>A hashcode for this structure.</returns>
        public override int GetHashCode()
        {
            // The hash is built from the string form of the three fields, so it follows the
            // current culture's number formatting.
            return (string.Empty + Value.ToString() + CursorInputType.ToString() + ConversionFactor.ToString())
                .GetHashCode();
        }
    }
}
