using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Fills the apex label table for an XyTrace during connected drawing, using the X value of
    /// each labelled data point as the label position.
    /// </summary>
    internal class XyTraceAutoLabelSupport : IConnectedPlotAutoLabelSupport
    {
        private readonly bool _labelPeaks;
        private readonly ApexLabelCandidate[] _labelTable;
        private readonly IXYData _data;
        public XyTraceAutoLabelSupport(bool labelPeaks, ApexLabelCandidate[] labelTable, IXYData data)
        {
            _labelPeaks = labelPeaks;
            _labelTable = labelTable;
            _data = data;
        }

        /// <summary>
        /// interface method to fill the label table
        /// </summary>
        /// <param name="lastPlottedX"></param>
        /// <param name="lastPlottedY"></param>
        /// <param name="lastApexY"></param>
        /// <param name="peakToLabel"></param>
        /// <param name="label"></param>
        /// <param name="intensity"></param>
        ///  <param name="negativePeak">If true, the peak (or base) is negative</param>
        public void CreateAutomaticLabel(int lastPlottedX, int lastPlottedY, int lastApexY, int peakToLabel, ref int label, double intensity, bool negativePeak)
        {
            // When labelling is off, neither the table nor the label index is changed.
            if (_labelPeaks)
            {
                // The label index is post-incremented so the caller's count advances. The table
                // must have room for every labelled peak.
                _labelTable[label++] = new ApexLabelCandidate()
                {
                    Priority = intensity,
                    Position = _data.X(peakToLabel),
                    X = lastPlottedX,
                    Y = negativePeak ? lastApexY + 1 : lastApexY - 1,
                    IsNegative = negativePeak
                };
            }
        }
    }
}
