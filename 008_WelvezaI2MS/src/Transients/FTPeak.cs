using MathNet.Numerics.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Welveza.I2MS.Transients
{
    public class FTPeak
    {
        /// <summary>
        /// Cached after the first call, so later changes to FTSection are not reflected.
        /// </summary>
        private Tuple<int?, int?> _peakBoundaries;

        public int IonNumber { get; set; }

        public float Mz { get; set; }

        public float Hz { get; set; }

        public FTSection FTSection { get; set; }

        public double NoiseMed { get; set; }

        public double NoiseMad { get; set; }

        public double ApexY { get; set; }

        public int FTSectionOffset { get; set; }

        public float SNR { get; set; }

        /// <summary>
        /// Contains the apex indexes of peaks adjacent to this peak 
        /// in the fourier transform (FT) section of this peak, with their apex heights.
        /// </summary>
        public ICollection<Tuple<int, double>> OtherPeaksInSection { get; set; }

        public FTPeak(int ionNumber, float mz, float hz, FTSection fTSection, double noiseMed, double noiseMad, double apexY, 
            int fTSectionOffset, float sNR, ICollection<Tuple<int, double>> otherPeaksInSection)
        {
            IonNumber = ionNumber;
            Mz = mz;
            Hz = hz;
            FTSection = fTSection;
            NoiseMed = noiseMed;
            NoiseMad = noiseMad;
            ApexY = apexY;
            FTSectionOffset = fTSectionOffset;
            SNR = sNR;
            OtherPeaksInSection = otherPeaksInSection;
        }

        /// <summary>
        /// Used for determining the bounds of the FTSection for this peak where it is above a certain threshold.
        /// Bounds are reported as inclusive.
        /// </summary>
        /// <returns>A tuple where the first and second items are the lower and upper bounds of this peak. Nulls in the tuple indicate unbounded.</returns>
        internal Tuple<int?, int?> get_peak_boundaries()
        {
            if (_peakBoundaries == null)
            {
                int apex_index = (int)FTSection.ApexIndex;
                _peakBoundaries = get_peak_boundaries(FTSection.Section, apex_index);
            }
            return _peakBoundaries;
        }

        private static Tuple<int?, int?> get_peak_boundaries(Complex[] peakSection, int apex_index, double peak_width_relative_height = 0.25)
        {
            double[] magnitudes = new double[peakSection.Length];
            for (int i = 0; i < peakSection.Length; i++)
                magnitudes[i] = peakSection[i].Magnitude;
            // The cutoff is relative to the largest of the apex and its two neighbours, so the
            // apex must not be the first or last index or the slice goes out of range.
            var tripleMagnitudes = magnitudes[(apex_index - 1)..(apex_index + 2)];
            var max = tripleMagnitudes.Max();
            var cutoff = peak_width_relative_height * max;

            // The scan starts one bin beside the apex and moves outward until a magnitude is at or
            // below the cutoff; the first such bin becomes the inclusive bound.
            int? right = apex_index + 1;
            while (magnitudes[right.Value] > cutoff)
            {
                if (right == magnitudes.Length - 1)
                {
                    // we navigated to end of FTSection. Signal beyond this boundary.
                    right = null;
                    break;
                }

                right++;
            }
                

            int? left = apex_index - 1;
            while (magnitudes[left.Value] > cutoff)
            {
                if (left == 0)
                {
                    // we navigated to end of FTSection. Signal beyond this boundary.
                    left = null;
                    break;
                }

                left--;
            }
                

            return new Tuple<int?, int?>(left, right);
        }

        /// <summary>
        /// Update the Hz value with frequency-correction. Do not call until after corrections are complete.
        /// </summary>
        internal void UpdateHz(TransientInfo info, double _ff)
        {
            // Frequency in Hz is delta (kHz) times the factor times 1000.
            Hz = (float)(1000 * info.DeltaFrequencyKhz * _ff);
        }

        /// <summary>
        /// Update the Mz value with frequency-correction. Do not call until after corrections are complete.
        /// </summary>
        internal void UpdateMz(TransientInfo info, double _ff)
        {
            var _delta_freq = info.DeltaFrequencyKhz;
            // Applies the same B/C calibration as mz_from_khz to the corrected frequency, keeping
            // the result in double until the final cast.
            var _fcorr = _delta_freq * _ff;
            var _fcorrsq = Math.Pow(_fcorr, 2);
            var calc_mz = (info.CalB + (info.CalC / _fcorrsq)) / _fcorrsq;

            Mz = (float)calc_mz;
        }
    }
}
