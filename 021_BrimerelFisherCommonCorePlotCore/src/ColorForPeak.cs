using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    // helper to get pens
    internal class ColorForPeak : IPeakPen
    {
        /// <summary>
        /// Picks the pen for each data point by its X value from a peak colour table.
        /// </summary>
        public ColorForPeak(PeakColorTable peakColorTable, IXYData traceData)
        {
            ColorTable = peakColorTable;
            Data = traceData;
        }

        protected IXYData Data
        {
            get;
            set;
        }

        protected PeakColorTable ColorTable
        {
            get;
            set;
        }

        /// <summary>
        /// Interface method for drawing peak lines
        /// </summary>
        public PlotPen GetPen(int index)
        {
            return ColorTable.GetPen(Data.X(index));
        }

        /// <summary>
        /// Interface method for drawing peak lines
        /// </summary>
        public bool IsInitialized => ColorTable.IsInitialized;
    }
}
