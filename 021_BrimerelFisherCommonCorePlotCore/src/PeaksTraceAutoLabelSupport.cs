/*
 * Turns one peak of the plotted data into marker text and an apex label entry while a connected
 * trace is drawn. CreateAutomaticLabel reads the peak at the given index, adds a marker string to
 * the shared TextLabel when markers are on, and writes the next candidate into the shared label
 * table when peaks are labeled.
 */
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    class PeaksTraceAutoLabelSupport : IConnectedPlotAutoLabelSupport
    {
        private readonly bool _labelMarkers;
        private readonly bool _labelPeaks;
        private readonly ApexLabelCandidate[] _labelTable;
        private readonly PlotSize _referenceCharacter;
        private readonly IPeaksTraceData _data;
        private readonly TextLabel _textLabelMarkers;

        public PeaksTraceAutoLabelSupport(bool labelMarkers, bool labelPeaks, ApexLabelCandidate[] labelTable, IPeaksTraceData data, PlotSize referenceCharacter, TextLabel textLabelMarkers)
        {
            _labelMarkers = labelMarkers;
            _labelPeaks = labelPeaks;
            _labelTable = labelTable;
            _referenceCharacter = referenceCharacter;
            _data = data;
            _textLabelMarkers = textLabelMarkers;
        }

        /// <summary>
        /// The label argument is the next free slot in the label table. It is advanced by one only
        /// when peaks are labeled, so the caller's table must have room for every call.
        /// </summary>
        public void CreateAutomaticLabel(int lastPlottedX, int lastPlottedY, int lastApexY, int peakToLabel, ref int label,
    double intensity, bool negativePeak)
        {
            var data = _data[peakToLabel];
            if (_labelMarkers)
            {
                // Four slots are enough: a saturated peak gets one letter, while any other peak
                // gets up to three letters ('F', 'M', '#'), and each case leaves a slot for the
                // closing '\0'.
                char[] markersFlagArray = new char[4];
                int numMarkers = 0;
                markersFlagArray[0] = '\0';

                if (data.Saturated)
                {
                    markersFlagArray[numMarkers++] = 'S';
                }
                else
                {
                    if (data.Fragmented)
                    {
                        markersFlagArray[numMarkers++] = 'F';
                    }
                    if (data.Merged)
                    {
                        markersFlagArray[numMarkers++] = 'M';
                    }
                    if (data.Modified)
                    {
                        markersFlagArray[numMarkers++] = '#';
                    }
                }

                // If the first slot is still '\0', the peak has no flags and no marker text is
                // added.
                if (markersFlagArray[0] != '\0')
                {
                    markersFlagArray[numMarkers] = '\0';
                    char[][] labelArray = { markersFlagArray };
                    _textLabelMarkers.Add(labelArray, 1, lastPlottedX, lastPlottedY - 1, intensity);
                    // This is a local copy, so raising the apex by two character heights only
                    // moves the candidate built below. That candidate then sits clear of the
                    // marker text.
                    lastApexY -= (int)(_referenceCharacter.Height * 2);
                }
            }

            if (_labelPeaks)
            {
                // Y is set one pixel past the apex, +1 for a negative peak and -1 otherwise.
                // Priority carries the peak intensity that later decides label order.
                _labelTable[label++] = new ApexLabelCandidate
                {
                    Priority = (double)intensity,
                    Position = data.Position,
                    BasePeak = data.BasePeakMass,
                    Index = data.ScanPosition,
                    X = lastPlottedX,
                    Y = lastApexY + (negativePeak ? 1 : -1),
                    IsNegative = negativePeak
                };
            }
        }
    }
}
