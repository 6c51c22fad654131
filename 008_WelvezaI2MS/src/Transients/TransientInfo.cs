/*
 * Carries one scan's timing, calibration and peaks; the reader sets DigitizationRate, and the
 * values below are derived from it.
 */
using System.Collections.Generic;

namespace Welveza.I2MS.Transients
{
    public class TransientInfo
    {
        public int ScanNumber { get; set; }

        public double? RetentionTime { get; set; }

        public double? InjectionTimeInSeconds { get; set; }

        public int TransientSize { get; set; }

        public int PaddedTransientSize { get; set; }

        /// <summary>
        /// Time = TransientSize / DigitizationRate; a rate of 0 gives an infinite or NaN value.
        /// </summary>
        public double AcquisitionTime { get => TransientSize / DigitizationRate; }

        public double DigitizationRate { get; set; }

        public double DigitizationRateRatio { get => 2.048E+06 / DigitizationRate; }

        public double DeltaFrequencyKhz { get; set; }

        public double CalB { get; set; }

        public double CalC { get; set; }

        public int UnfilteredPeakCount { get; set; }

        public bool ContainsCorrectedMzValues { get; set; }

        public required IReadOnlyList<FTPeak> Peaks { get; set; }

        /// <summary>
        /// Gets the pt time for use in stori plotting. Allows to only calculate when required.
        /// </summary>
        public double GetPtTime(int storiPlotLength)
        {
            // Splits acquisition time into length - 1 intervals; for example, 0.5 over 101 points
            // gives 0.005.
            return AcquisitionTime / (storiPlotLength - 1);
        }
    }
}
