using System;
using System.Collections.Generic;

namespace Welveza.SpectralProcessing
{
    /// <summary>
    /// Instances of this class represent an observed scan and implement the <see cref="IScanInfo"/> interface
    /// </summary>
    public class ScanInfo : IScanInfo
    {
        /// <summary>
        /// Create an instance
        /// </summary>
        /// <param name="number"></param>
        /// <param name="retentionTime"></param>
        public ScanInfo(int number, double? retentionTime)
        {
            // Every other property stays at its default until set, so Level starts at 0 and
            // Precursors starts as null.
            ScanNumber = number;
            RetentionTime = retentionTime;
        }

        public int ScanNumber { get; }

        /// <summary>
        /// Value is in minutes
        /// </summary>
        public double? RetentionTime { get; }

        public int Level { get; set; }

        /// <summary>
        /// StartMz and EndMz feed the range rule only when both are set.
        /// </summary>
        public double? StartMz { get; set; }

        public double? EndMz { get; set; }

        public ICollection<Range> MzRanges { get; set; }

        public double Resolution { get; set; }

        public DetectionType DetectionType { get; set; }

        public ICollection<IScanPrecursor> Precursors { get; set; }

        public ScanMode ScanMode { get; set; }

        public PeakDataType PeakDataType { get; set; }

        /// <summary>
        /// Compensation voltage and polarity are non-nullable here, so a scan built from this class
        /// always presents a value to those rules.
        /// </summary>
        public double CompensationVoltage { get; set; }
        public double? SourceFragmentationEnergy { get; set; }
        public bool IsNegativeMode { get; set; }
        public string IonizationMode { get; set; }
    }
}
