using System;
using System.Collections;
using BrimerelFisher.CommonCore.Averagine.Properties;

namespace BrimerelFisher.CommonCore.Averagine
{
    /// <summary>
    /// A table of averagine isotope distributions, one entry per mass step up to a maximum mass.
    /// </summary>
    [Serializable]
    public partial class Averagines
    {
        /// <summary>
        /// The built-in table, as JSON.
        /// </summary>
        private static readonly string AveragineTableStringJson = Resources.AvergineDefault;

        /// <summary>
        /// The lowest resolving power used to simulate an entry.
        /// </summary>
        private const int defaultResolution = 10000;

        /// <summary>
        /// The element ratios (ElementRatio) of one averagine unit.
        /// </summary>
        internal ArrayList m_Elements;

        /// <summary>
        /// The table entries (AveragineEntry), sorted by mass.
        /// </summary>
        internal ArrayList m_AveragineEntries;

        internal int m_MassIncrement;

        internal double m_MaximumMass;

        internal string m_FriendlyName;

        /// <summary>
        /// Mass of one averagine unit.
        /// </summary>
        internal double m_AveragineMolecularWeight;
    }
}
