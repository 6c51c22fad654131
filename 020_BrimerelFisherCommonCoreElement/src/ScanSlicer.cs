namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// A Slicer used for getting a range of masses and intensities from a scan.
    /// </summary>
    public class ScanSlicer
    {
        /// <summary>
        /// Gets the masses and intensities within the sliced range of a scan.
        /// </summary>
        /// <param name="masses">
        /// The masses.
        /// </param>
        /// <param name="intensities">
        /// The intensities.
        /// </param>
        /// <param name="mass">
        /// The mass.
        /// </param>
        /// <param name="slicedMass">
        /// The sliced mass.
        /// </param>
        /// <param name="slicedIntensity">
        /// The sliced intensity.
        /// </param>
        /// <returns>
        /// The number of slices.
        /// </returns>
        public int SliceScan(double[] masses, double[] intensities, double mass, out double[] slicedMass, 
            out double[] slicedIntensity)
        {
            // Discards the start index; callers that need to map back into the source arrays
            // should use the overload below.
            return SliceScan(masses, intensities, mass, out slicedMass, out slicedIntensity, out _);
        }

        /// <summary>
        /// Gets the masses and intensities within the sliced range of a scan.
        /// </summary>
        /// <param name="masses">
        /// The masses.
        /// </param>
        /// <param name="intensities">
        /// The intensities.
        /// </param>
        /// <param name="mass">
        /// The mass.
        /// </param>
        /// <param name="slicedMass">
        /// The sliced mass.
        /// </param>
        /// <param name="slicedIntensity">
        /// The sliced intensity.
        /// </param>
        /// <param name="firstMassInRangeIndex">
        /// The first combined data packet index in range.
        /// </param>
        /// <returns>
        /// The number of slices.
        /// </returns>
        public int SliceScan(double[] masses, double[] intensities, double mass, out double[] slicedMass, 
            out double[] slicedIntensity, out int firstMassInRangeIndex)
        {
            // When nothing is in range, both outputs stay null rather than empty arrays, so
            // callers must check the returned count or test for null.
            slicedMass = null;
            slicedIntensity = null;
            
            // what range of masses does the user want data for?
            int nPackets = GetMassesInRange(mass, masses, out firstMassInRangeIndex);
            
            // copy them into output buffers
            if (nPackets > 0)
            {
                slicedMass = new double[nPackets];
                slicedIntensity = new double[nPackets];
                // Copies instead of sharing, so the caller can change the slices without touching
                // the scan arrays; intensities must be at least as long as masses.
                System.Array.Copy(masses, firstMassInRangeIndex, slicedMass, 0, nPackets);
                System.Array.Copy(intensities, firstMassInRangeIndex, slicedIntensity, 0, nPackets);
            }
            
            return nPackets;
        }

        /// <summary>
        /// Gets the number of masses within the range.
        /// </summary>
        /// <param name="mass">
        /// The mass.
        /// </param>
        /// <param name="masses">
        /// The masses.
        /// </param>
        /// <param name="firstMassInRangeIndex">The first mass in range.</param>
        /// <returns>
        /// The mass within the range.
        /// </returns>
        private int GetMassesInRange(double mass, double[] masses, out int firstMassInRangeIndex)
        {
            // The window is asymmetric; for example, mass 500 with WindowBelow 1 and WindowAbove 3
            // asks for 499 to 503.
            var firstMassInRange = mass - WindowBelow;
            var lastMassInRange = mass + WindowAbove;
            int nPackets = 0;

            // find first data packet which has mass > FirstMassInRange
            // use the 'found' code to figure out how many items in the main data are in the requested range
            firstMassInRangeIndex = masses.FirstAfter( firstMassInRange );
            if (firstMassInRangeIndex >= 0)
            {
                // the first item is in range
                int lastAfter = masses.FirstAfter( lastMassInRange );
                // A result before the start means there is no mass above the upper
                // bound, so the range runs to the end of the array.
                if (lastAfter >= firstMassInRangeIndex)
                {
                    // Example: with a start at index 4 and the first mass past the upper bound at
                    // index 9, five packets (4 to 8) are counted.
                    nPackets = lastAfter - firstMassInRangeIndex;
                }
                else
                {
                    nPackets = masses.Length - firstMassInRangeIndex;
                }
            }
            
            return nPackets;
        }

        /// <summary>
        /// Gets or sets the window above.
        /// </summary>
        /// <value>
        /// The range above.
        /// </value>
        public double WindowAbove { get; set; }

        /// <summary>
        /// Gets or sets the window below.
        /// </summary>
        /// <value>
        /// The range below.
        /// </value>
        public double WindowBelow { get; set; }
    }
}
