/*
 * Base class for isotope pattern finders. It holds the matching settings and an RDB limit, offers
 * two subset strings, and turns found peaks into IsotopeCluster objects. Subclasses supply
 * FindIsotopePatterns and may override the subset, dump and RDB hooks, which here do nothing and
 * report success.
 */
using System.Collections.Generic;
using System.Globalization;

namespace BrimerelFisher.CommonCore.Element
{
    public abstract class IsotopePatternBase
    {
        private RDBLimit _rdbLimit;

        /// <summary>
        /// Each line pairs an element symbol with two numbers; nothing in this class reads these
        /// strings.
        /// </summary>
        public static string TraditionalSubset = "C 0 100\nH 0 200\nN 0 5\nO 0 5\nS 0 2";

        public static string ProteomicsRelSubset = "C 40.0 65.0\nH 5.5 9.5\nN 11.5 28.0\nO 13.0 35.0\nS 0.0 15.0";


        protected IsotopePatternBase()
        {
            Settings = new IsotopePatternMatchingSettings();
        }

        public abstract int FindIsotopePatterns(List<IsotopePatternPeak> peaks);

        public IsotopePatternMatchingSettings Settings { get; set; }

        public RDBLimit RDBLimitUsed
        {
            get { return _rdbLimit; }
            set { _rdbLimit = value; }
        }

        public virtual bool SetSubsetString(string subset, out string errstring)
        {
            errstring = string.Empty;
            return true;
        }

        /// <summary>
        /// Each peak with PeakType 0 starts a cluster. The peak itself, named A0, is the first
        /// isotope, followed by its DaughterPeaks, which are indexes into peaks. Other peaks appear
        /// only as daughters. Each name is A followed by the PeakType formatted in invariant
        /// culture.
        /// </summary>
        public List<IsotopeCluster> GetIsotopeClusters(List<IsotopePatternPeak> peaks)
        {
            IsotopePeak peakHolder;
            var foundClusters = new List<IsotopeCluster>();

            foreach (var element in peaks)
            {
                if (element.PeakType != 0)
                {
                    continue;
                }

                var processCluster = new IsotopeCluster();
                processCluster.MonoisotopicMass = element.Mass;

                peakHolder = new IsotopePeak
                {
                    IsotopeMass = element.Mass,
                    IsotopeName = "A" + (element.PeakType.ToString(CultureInfo.InvariantCulture)),
                    IsotopeNumber = element.PeakType,
                    LabelDataIndex = element.LabelIndex
                };
                processCluster.ListOfIsotopes.Add(peakHolder);

                foreach (var daughter in element.DaughterPeaks)
                {
                    peakHolder = new IsotopePeak
                    {
                        IsotopeMass = peaks[daughter].Mass,
                        IsotopeName = "A" + (peaks[daughter].PeakType.ToString(CultureInfo.InvariantCulture)),
                        IsotopeNumber = peaks[daughter].PeakType,
                        LabelDataIndex = peaks[daughter].LabelIndex
                    };
                    processCluster.ListOfIsotopes.Add(peakHolder);
                }

                foundClusters.Add(processCluster);
            }

            return foundClusters;
        }

        public virtual bool DumpResults()
        {
            return (true);
        }

        public virtual void SetRdbLimits(RDBLimit limit)
        {
        }
    }
}
