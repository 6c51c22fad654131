/*
 * Holds the defaults and tunable values for charge determination by isotope pattern matching:
 * charge range, polarity, mass and intensity error, resolution, RDB limits, nitrogen rule and
 * composition parallel settings.
 */
using System;
using BrimerelFisher.CommonCore.Data;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Configuration for matching (Charge determination by isotope pattern analysis)
    /// </summary>
    [Serializable]
    public class IsotopePatternMatchingSettings
    {
        /// <summary>
        /// Default matching settings for isotope pattern analysis.
        /// </summary>
        public IsotopePatternMatchingSettings() 
        {
            MassTolerance = new MassTolerance()
            {
                Mode = ToleranceMode.Ppm,
                Value = 3,
            };
            // Both IsRel flags are false, so the absolute range of -0.5 to 180 applies; the
            // relative values matter only once the flags are switched on, as SetRdbLimits does.
            RdbLimit = new RDBLimit
            {
                RDBHigh = 180,
                RDBHighIsRel = false,
                RDBHighRel = 0.5,
                RDBLow = -0.5, 
                RDBLowIsRel = false,
                RDBLowRel = 0.5, 
            };
            ExpectedIntensityErrorPercent = 5;
            // With ChargeLow and ChargeHigh both at 1, the finder tries only charge 1.
            ChargeLow = 1;
            ChargeHigh = 1;
            Polarity = Data.Polarity.Positive;
            NitrogenRule = Data.NitrogenRule.HardRule;
            // The finder falls back to this value when a peak reports no resolution.
            Resolution = 30000;
            PeakShapeCutoff = 0.0005;
            MissingPacketPenalty = Data.MissingPacketPenaltyMode.NoPenaltyForMissingPackets;
            DynamicRangeMethod = DynamicRangeMethod.Noise;
            CompositionParallelSettings = new CompositionParallelSettings();
        }
        public MassTolerance MassTolerance { get; set; }

        public double ExpectedIntensityErrorPercent { get; set; }

        public int ChargeLow { get; set; }

        public int ChargeHigh { get; set; }

        /// <summary>
        /// Not set in the constructor, so it defaults to 0 and any pattern size meets the minimum.
        /// </summary>
        public int MinimumNumberOfIsotopes { get; set; }

        public Data.Polarity Polarity { get; set; }

        public Data.NitrogenRule NitrogenRule { get; set; }

        public int Resolution { get; set; }

        public double PeakShapeCutoff { get; set; }

        public RDBLimit RdbLimit { get; set; }

        public Data.MissingPacketPenaltyMode MissingPacketPenalty { get; set; }

        public DynamicRangeMethod DynamicRangeMethod { get; set; }

        public CompositionParallelSettings CompositionParallelSettings { get; set; }
    }
}
