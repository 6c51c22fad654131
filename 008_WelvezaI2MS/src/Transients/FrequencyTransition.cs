/*
 * Stores a frequency bin index with a start and end transient index and a slope and intercept for
 * one peak. It also keeps that peak's FT section offset so that GetMz can turn the bin back into
 * m/z using a transient's calibration.
 */
using Welveza.I2MS.Transients;
using System;

namespace Welveza.I2MS.Transients
{
    public class FrequencyTransition
    {
        /// <summary>
        /// Copied from the peak when the object is built, so later changes to that peak's offset
        /// are not seen here.
        /// </summary>
        private double _fTSectionOffset;

        public FrequencyTransition(double frequency, int start, int end, double slope, double intercept, FTPeak peak)
        {
            FrequencyIndex = frequency;
            StartStoriIndex = start;
            EndStoriIndex = end;
            Slope = slope;
            Intercept = intercept;
            this._fTSectionOffset = peak.FTSectionOffset;
        }

        public double FrequencyIndex { get; }
        /// <summary>
        /// Transient to frequency start index
        /// </summary>
        public int StartStoriIndex { get; }
        /// <summary>
        /// Transient to frequency end index
        /// </summary>
        public int EndStoriIndex { get; }
        public double Slope { get; }
        public double Intercept { get; }

        public double GetMz(TransientInfo info)
        {
            // The absolute bin is offset plus FrequencyIndex, and the frequency in kHz is that bin
            // times the bin spacing; denom is its square.
            var denom = Math.Pow(info.DeltaFrequencyKhz * (_fTSectionOffset + FrequencyIndex), 2);
            // Gives CalB/f² + CalC/f⁴, where f is that frequency; the float cast cuts the result
            // to single precision before it is widened back to double.
            return (float)((info.CalB + info.CalC / denom) / denom);
        }
    }
}
