using System.Collections.Generic;

namespace BrimerelFisher.CommonCore.PlotCore.Models
{
    /// <summary>
    /// TraceWithThreeArrays class
    /// </summary>
    public class TraceWithThreeArrays : TraceWithTwoArrays
    {
        /// <summary>
        /// ChroScan
        /// </summary>
        protected readonly IList<int> ChroScan;

        /// <summary>
        /// Initializes a new instance of the TraceWithThreeArrays class.
        /// </summary>
        /// <param name="chroIntensities">chroIntensities</param>
        /// <param name="chroTime">chroTime</param>
        /// <param name="chroScan">chroScan</param>
        public TraceWithThreeArrays(IList<double> chroIntensities, IList<double> chroTime, IList<int> chroScan): base(chroIntensities, chroTime)
        {
            // Indexed in step with Time; a shorter scan list throws in the indexer.
            ChroScan = chroScan;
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
                PeaksPoint point = new PeaksPoint
                {
                    Position = Time[peak],
                    Intensity = Intensity[peak],
                    ScanPosition = ChroScan[peak]
                };
                return point;
            }
        }
    }
}
