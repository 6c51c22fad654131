namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    using System;
    /// <summary>
    /// Composite data point returned by CursorRegion.XValue and CursorRegion.YValue.
    /// </summary>
    public struct CursorRegionPoint
    {
        #region properties
        /// <summary>
        /// Gets and sets the value of the point (on the axis given by CursorInputType).
        /// </summary>
        public double Value { get; set; }
        /// <summary>
        /// Gets and sets the type of the point.
        /// </summary>
        public CursorRegion.CursorInputType CursorInputType { get; set; }
        /// <summary>
        /// Gets and sets the conversion factor used to determine what units the value is expressed in, for example percent or LevelUnits.
        /// </summary>
        public double ConversionFactor { get; set; }
        #endregion

        #region methods
        /// <summary>
        /// Compares the two points for equality.
        /// </summary>
        /// <param name="dataInfo1">First point in comparison.</param>
        /// <param name="dataInfo2">Second point in comparison.</param>
        /// <returns>True if all the values and properties are exactly equal.</returns>
        public static bool operator ==( CursorRegionPoint dataInfo1, CursorRegionPoint dataInfo2 )
        {
            return dataInfo1.Equals( dataInfo2 );
        }

        /// <summary>
        /// Determines equality with another  object.
        /// </summary>
        /// <param name="obj">Object to be compared; must be of type <see cref="CursorRegionPoint"/>.</param>
        /// <returns>True if the object is a point with exactly equal values and properties.</returns>
        public override bool Equals( object obj )
        {
            if( obj is CursorRegionPoint )
            {
                var rval = (CursorRegionPoint)obj;
                // Exact double comparison: values that differ only by rounding are not equal.
                return ( Value == rval.Value ) && ( CursorInputType == rval.CursorInputType ) && ( ConversionFactor == rval.ConversionFactor );
            }
            return false;
        }

        /// <summary>
        /// Creates a hash code for the point.
        /// </summary>
        /// <returns>A hash code unique to the point.</returns>
        public override int GetHashCode( )
        {
            // Built from the same three fields Equals compares, so equal points hash alike; the
            // string form depends on the current culture.
            return ( Value.ToString() + CursorInputType.ToString() + ConversionFactor.ToString() ).GetHashCode( );
        }

        /// <summary>
        /// Determines non equality of the two points.
        /// </summary>
        /// <param name="dataInfo1">First point in comparison.</param>
        /// <param name="dataInfo2">Second point in comparison.</param>
        /// <returns>True if any one field fails a simple comparison.</returns>
        public static bool operator !=( CursorRegionPoint dataInfo1, CursorRegionPoint dataInfo2 )
        {
            return !( dataInfo1 == dataInfo2 );
        }
        #endregion   //methods
    }
}
