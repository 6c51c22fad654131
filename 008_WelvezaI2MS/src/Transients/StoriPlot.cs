/*
 * Holds complex data for one STORI plot with its apex; correction counts as performed as soon as
 * the low m/z value is set.
 */
using System.Numerics;

namespace Welveza.I2MS.Transients
{
    public class StoriPlot
    {
        public Complex[] Data { get; set; }

        public StoriPlot(Complex[] data)
        {
            Data = data;
        }

        public double Apex { get; set; }

        public double? FrequencyCorrectLowMz { get; set; }

        public double? FrequencyCorrectHighMz { get; set; }


        public bool WasFrequencyCorrectionPerformed { get => FrequencyCorrectLowMz.HasValue; }
    }
}
