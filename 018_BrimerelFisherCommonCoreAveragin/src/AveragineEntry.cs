using System;

namespace BrimerelFisher.CommonCore.Averagine
{
    /// <summary>
    /// Contains and initializes the model calculations for isotopic peaks given atomic data
    /// </summary>
    [Serializable]
    public class AveragineEntry
    {
        /// <summary>
        /// Count of valid slots in m_Intensities; the constructors and ToAveragineEntry always set
        /// it to the array length.
        /// </summary>
        private int m_NumberOfEntries;
        private double m_MonoisotopicMass;
        private float[] m_Intensities;

        // The Version ID is used to ensure that the persisted data objects
        // have the same unique identifier that matches the class version 
        // ( and therefore the persisted data schema )
        [System.Runtime.Serialization.OptionalField()]
        internal uint m_VersionID = 1;

        //Internals
        internal class AveragineEntryData
        {
            public AveragineEntryData()
            {
            }
            /// <summary>
            /// Copies both arrays element by element so the data object does not share storage with
            /// the entry it came from.
            /// </summary>
            public AveragineEntryData(AveragineEntry entry)
            {
                Id = entry.m_VersionID;
                Mono = entry.MonoisotopicMass;
                // make a copy
                float[] og = entry.m_Intensities;
                int size1 = og.Length;
                float[] clone = new float[size1];
                for (int i = 0; i < size1; i++)
                {
                    clone[i] = og[i];
                }
                Inten = clone;
                float[] limit = entry.m_limitedIntensities;
                if (limit != null)
                {
                    int size2 = limit.Length;
                    float[] lim = new float[size2];
                    for (int i = 0; i < size2; i++)
                    {
                        lim[i] = limit[i];
                    }
                    Limited = lim;
                }
                else
                {
                    // A null limited array is stored as an empty one, so ToAveragineEntry later
                    // reads a limited count of zero instead of failing on Limited.Length.
                    Limited = new float[0];  // when the limited intensities are null
                }
            }

            public uint Id { get; set; }
            public float[] Inten { get; set; }
            public float[] Limited { get; set; }
            public double Mono { get; set; }

            /// <summary>
            /// The arrays are handed over as they are, not copied, so the new entry and this data
            /// object share them.
            /// </summary>
            public AveragineEntry ToAveragineEntry()
            {
                var rv = new AveragineEntry
                {
                    m_VersionID = Id,
                    m_MonoisotopicMass = Mono,
                    m_Intensities = Inten,
                    m_limitedIntensities = Limited,
                    m_NumberOfEntries = Inten.Length,
                    m_numberOfLimitedEntries = Limited.Length,
                };
                return rv;
            }
        }

        // limited case
        private int m_numberOfLimitedEntries;
        /// <summary>
        /// Kept only as a record of the last threshold passed to LimitEntriesByMinThreshold.
        /// </summary>
        private int m_minThreshold;
        private float[] m_limitedIntensities;

        public double MonoisotopicMass
        {
            get { return m_MonoisotopicMass; }
        }

        //properties
        public int NumberOfEntries
        {
            get { return m_NumberOfEntries; }
        }

        /// <summary>
        /// Number of entities present in the entry
        /// </summary>
        /// <returns>integral number of entities that comprise the array</returns>
        public int NumberOfLimitedEntries()
        {
            return m_numberOfLimitedEntries;
        }

        //the index of the largest value in m_Intensities
        public int IndexOfMostAbundant
        {
            get { return GetMostAbundantIndex(); }
        }
        //the index of the largest value limited
        public int IndexOfMostAbundantLimited
        {
            get { return GetMostAbundantIndexLimited(); }
        }

        internal int GetMostAbundantIndex()
        {
            // Starting from index 0 and a maximum of 0 means that when there are no entries, or
            // every intensity is zero or negative, the result is 0.
            int ii = 0;
            double max = 0.0;
            for (int n = 0; n < m_NumberOfEntries; n++)
            {
                // The strict comparison keeps the first index when several entries tie for the
                // maximum.
                if (max < m_Intensities[n])
                {
                    max = m_Intensities[n];
                    ii = n;
                }
            }
            return ii;
        }

        internal int GetMostAbundantIndexLimited()
        {
            int ii = 0;
            double max = 0.0;
            // The limited array is scanned only when it exists and its length matches the stored
            // count; otherwise the result falls back to index 0.
            if (m_limitedIntensities != null &&
                 m_numberOfLimitedEntries == m_limitedIntensities.GetLength(0))
            {
                for (int n = 0; n < m_numberOfLimitedEntries; n++)
                {
                    if (max < m_limitedIntensities[n])
                    {
                        max = m_limitedIntensities[n];
                        ii = n;
                    }
                }
            }
            return ii;
        }

        /// <summary>
        /// Limits the number of entries to the intensities greater then or equal to the minimum threshold. 
        /// </summary>
        /// <param name="threshold">the minimum intensity to keep</param>
        /// <returns>returns the number of limited entries</returns>
        public int LimitEntriesByMinThreshold(int threshold)
        {
            // Any earlier limited result is discarded first, so each call rebuilds it from the
            // full intensities.
            m_minThreshold = threshold;
            m_numberOfLimitedEntries = 0;
            m_limitedIntensities = null;
            // The first pass counts the matches so the limited array can be sized exactly before
            // the second pass fills it.
            for (int n = 0; n < m_NumberOfEntries; n++)
            {
                if (m_Intensities[n] >= m_minThreshold)
                    m_numberOfLimitedEntries++;
            }

            // With no matches the limited array stays null rather than empty.
            if (m_numberOfLimitedEntries > 0)
                m_limitedIntensities = new float[m_numberOfLimitedEntries];
           
            // The second pass uses the same >= test as the first, so ii ends exactly at
            // m_numberOfLimitedEntries; when the count is zero no element passes, and the null
            // array is never written.
            int ii = 0;
            for (int n = 0; n < m_NumberOfEntries; n++)
            {
                if ((m_Intensities[n]) >= m_minThreshold)
                {
                    m_limitedIntensities[ii++] = m_Intensities[n];
                }
            }
            return m_numberOfLimitedEntries;
        }

        /// <summary>
        /// Gets the limited entry value 
        /// </summary>
        /// <param name="ii">index of the limited entry</param>
        /// <returns>returns the value of the ii entity</returns>
        public double GetLimitedIntensity(int ii)
        {
            double limited = 0;
            // An index at or past the limited count gives 0 instead of throwing; a negative index
            // is not caught here.
            if (ii < m_numberOfLimitedEntries)
            {
                limited = m_limitedIntensities[ii];
            }
            return limited;
        }

        /// <summary>
        /// Gets the Intensity of the entry at index ii
        /// </summary>
        /// <param name="ii">index of the entry</param>
        /// <returns>the Intensity at index </returns>
        public double GetIntensity(int ii)
        {
            return (m_Intensities[ii]);
        }
        /// <summary>
        /// Sets the Intensity of the entry at index ii
        /// </summary>
        /// <param name="value">the intensity to store</param>
        /// <param name="ii">index of the entry</param>
        internal void SetIntensity(double value, int ii)
        {
            // Stored as float, so precision beyond single precision is lost.
            m_Intensities[ii] = (float)value;
        }

        internal AveragineEntry()
        {
        }

        //Instantiates with number of entries to store in array
        internal AveragineEntry(int numberOfEntries, double monoisotopicMass)
        {
            m_NumberOfEntries = numberOfEntries;
            m_MonoisotopicMass = monoisotopicMass;
            m_Intensities = new float[m_NumberOfEntries];
        }

        internal void AddValue(int offset, float value)
        {
            m_Intensities[offset] = value;
        }
    }
}
