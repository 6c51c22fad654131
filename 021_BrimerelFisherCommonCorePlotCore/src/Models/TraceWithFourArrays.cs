using System.Collections.Generic;

namespace BrimerelFisher.CommonCore.PlotCore.Models
{
    /// <summary>
    /// TraceWithFourArrays class
    /// </summary>
    public class TraceWithFourArrays : TraceWithThreeArrays
    {
        /// <summary>
        /// Must hold at least as many entries as the time list, since the indexer reads it at every
        /// index it is given.
        /// </summary>
        private readonly IList<double> _chroBasePeak;
        /// <summary>
        /// Initializes a new instance of the TraceWithFourArrays class.
        /// </summary>
        /// <param name="chroIntensities">chroIntensities</param>
        /// <param name="chroTime">chroTime</param>
        /// <param name="chroScan">chroScan</param>
        /// <param name="chroBasePeak">chroBasePeak</param>
        public TraceWithFourArrays(IList<double> chroIntensities, IList<double> chroTime, IList<int> chroScan, IList<double> chroBasePeak) : base(chroIntensities, chroTime, chroScan)
        {
            _chroBasePeak = chroBasePeak;
        }
        /// <summary>
        /// Gets this peak point
        /// </summary>
        /// <param name="peak">peak index</param>
        /// <returns>PeaksPoint</returns>
        public override PeaksPoint this[int peak]
        {
            get
            {
                // Any index outside 0..Length-1 of any of the four lists throws.
                PeaksPoint point = new PeaksPoint
                {
                    Position = Time[peak],
                    Intensity = Intensity[peak],
                    ScanPosition = ChroScan[peak],
                    BasePeakMass = _chroBasePeak[peak]
                };
                return point;
            }
        }
    }
}
