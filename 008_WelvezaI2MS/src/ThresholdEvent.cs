namespace Welveza.I2MS
{
    /// <summary>
    /// An enum to represnt threshold events.
    /// </summary>
    public enum ThresholdEvent
    {
        /// <summary>
        /// An ion was created (usually read out of a file).
        /// </summary>
        [ThresholdAttribute(Name = "Ion Created", Description = "An ion was created (usually read out of a file).")]
        IonCreated = 0,

        /// <summary>
        /// An ion was filtered out because no matching peak was found in the centroid label data within tolerance.
        /// </summary>
        [ThresholdAttribute(Name = "Raw Peak Filter", Description = "An ion was filtered out because no matching peak was found in the centroid label data within tolerance.")]
        RawPeakFilter = 1,

        /// <summary>
        /// An ion was filtered out due to its m/z value.
        /// </summary>
        [ThresholdAttribute(Name = "m/z Filter", Description = "An ion was filtered out due to its m/z value.")]
        MzFilter = 2,

        /// <summary>
        /// An ion was filtered out because its whole scan was filtered.
        /// </summary>
        [ThresholdAttribute(Name = "Scan Filter", Description = "An ion was filtered out because its whole scan was filtered.")]
        ScanFilter = 3,

        /// <summary>
        /// An ion was filtered because the Heavyside suppression failed.
        /// </summary>
        [ThresholdAttribute(Name = "Heavy Side Suppress Failed", Description = "An ion was filtered because the Heavyside suppression failed.", Parameter = "Transient Processor: HeavySideSuppress")]
        HeavySideSuppressFailed = 4,

        /// <summary>
        /// An ion was filtered because the shape classifier deem it a decay product.
        /// </summary>
        [ThresholdAttribute(Name = "Classifier Decay Product", Description = "An ion was filtered because the shape classifier deem it a decay product.")]
        ClassifierDecayProduct = 5,

        /// <summary>
        /// An ion was filtered because the shape classifier thinks it is an unknown shape.
        /// </summary>
        [ThresholdAttribute(Name = "Classifier Unknown Shape", Description = "An ion was filtered because the shape classifier thinks it is an unknown shape.")]
        ClassifierUnknownShape = 6,

        /// <summary>
        /// An ion was filtered because its duration was not long enough.
        /// </summary>
        [ThresholdAttribute(Name = "Failed Minimum Duration", Description = "An ion was filtered because its duration was not long enough.", Parameter = "Transient Processor: DurationThreshold")]
        FailedMinimumDuration = 7,

        /// <summary>
        /// An ion was filtered because its r² value was too low.
        /// </summary>
        [ThresholdAttribute(Name = "Failed r² Cutoff", Description = "An ion was filtered because its r² value was too low.", Parameter = "Transient Processor: RSquaredThreshold")]
        FailedRSquaredCutoff = 8,

        /// <summary>
        /// An ion was filtered because its segment s/n was too low.
        /// </summary>
        [ThresholdAttribute(Name = "Failed Segment Signal To Noise Cutoff", Description = "An ion was filtered because its segment s/n was too low.", Parameter = "Transient Processor: SignalToNoiseThreshold")]
        FailedSegmentSignalToNoiseCutoff = 9,

        /// <summary>
        /// An ion was filtered because its correction width was invalid during heavy side shift correction.
        /// </summary>
        [ThresholdAttribute(Name = "Failed Correction Width", Description = "An ion was filtered because its correction width was invalid during heavy side shift correction.")]
        FailedCorrectionWidthCheck = 10,

        /// <summary>
        /// An ion was filtered because it was deemed to be a known transition with another segment (e.g. 1 to 2 or 2 to 3).
        /// </summary>
        [ThresholdAttribute(Name = "Removed Possible Transition", Description = "An ion was filtered because it was deemed to be a known transition with another segment (e.g. 1 to 2 or 2 to 3).")]
        RemovedPossibleTransition = 11,

        /// <summary>
        /// An ion was filtered because its time of birth was too late.
        /// </summary>
        [ThresholdAttribute(Name = "Failed Maximum Time Of Birth", Description = "An ion was filtered because its time of birth was too late.", Parameter = "Transient Processor: MaximumTimeOfBirth")]
        FailedMaximumTimeOfBirth = 12,

        /// <summary>
        /// An ion was filtered because its time of death was too early.
        /// </summary>
        [ThresholdAttribute(Name = "Failed Minimum Time Of Death", Description = "An ion was filtered because its time of death was too early.", Parameter = "Transient Processor: MinimumTimeOfDeath")]
        FailedMinimumTimeOfDeath = 13,

        /// <summary>
        /// An ion was filtered because its slope was to low (or negative).
        /// </summary>
        [ThresholdAttribute(Name = "Failed Minimum Slope", Description = "An ion was filtered because its slope was to low (or negative).", Parameter = "Transient Processor: SlopeThreshold")]
        FailedMinimumSlope = 14,

        /// <summary>
        /// An ion was filtered because it was deemed to be redundant during frequency correction calculation.
        /// </summary>
        [ThresholdAttribute(Name = "Removed Redundant Signal", Description = "An ion was filtered because it was deemed to be redundant during frequency correction calculation.", Parameter = "Transient Processor: FcFilterShoulderPeaks")]
        RemovedPossibleFcShoulder = 15,

        /// <summary>
        /// An ion was filtered because its charge was too low to be charge assigned.
        /// </summary>
        [ThresholdAttribute(Name = "Failed Minimum Charge", Description = "An ion was filtered because its charge was too low to be charge assigned.", Parameter = "Voting: MinCharge")]
        FailedMinimumCharge = 16,

        /// <summary>
        /// An ion was filtered because it was part of a bin that didn't have enough ions.
        /// </summary>
        [ThresholdAttribute(Name = "Failed Minimum Ions In Bin", Description = "An ion was filtered because it was part of a bin that didn't have enough ions.", Parameter = "Voting: MinIonsInBin")]
        FailedMinimumIonsInBin = 17,

        /// <summary>
        /// An ion was filtered because it was likely double the charge it should have been.
        /// </summary>
        [ThresholdAttribute(Name = "Removed Possible Double Ion", Description = "An ion was filtered because it was likely double the charge it should have been.")]
        RemovedAsPossibleDoubleIon = 18,

        /// <summary>
        /// An ion was filtered because its probability score during voting was too low.
        /// </summary>
        [ThresholdAttribute(Name = "Failed Voting Probability Cutoff", Description = "An ion was filtered because its probability score during voting was too low.", Parameter = "Voting: ProbabilityCutoff")]
        FailedVotingProbabilityCutoff = 19,

        /// <summary>
        /// An ion was filtered because its mass was below the minimum mass cutoff.
        /// </summary>
        [ThresholdAttribute(Name = "Failed Minimum Mass", Description = "An ion was filtered because its mass was below the minimum mass cutoff.", Parameter = "Voting: MinimumMass")]
        FailedMinimumMass = 20,

        /// <summary>
        /// An ion was filtered because there were not enough ions in its charge assigning batch.
        /// </summary>
        [ThresholdAttribute(Name = "Not Enough Ions In Batch", Description = "An ion was filtered because there were not enough ions in its charge assigning batch.", Parameter = "Central Limit: NumberOfAveragedIons")]
        NotEnoughIonsInBatch = 21,

        /// <summary>
        /// An ion was filtered because its slope was an outlier among its charge assigning batch.
        /// </summary>
        [ThresholdAttribute(Name = "Removed Slope Outlier", Description = "An ion was filtered because its slope was an outlier among its charge assigning batch.")]
        RemovedAsSlopeOutlier = 22,

        /// <summary>
        /// An ion was filtered because its failed the neighbor threshold.
        /// </summary>
        [ThresholdAttribute(Name = "Failed Neighbor Threshold", Description = "An ion was filtered because its failed the neighbor threshold.")]
        FailedNeighborThreshold = 23,

        /// <summary>
        /// An ion was filtered before charge assignment because its time of death was too early.
        /// </summary>
        [ThresholdAttribute(Name = "Pre-Charge Assignment Minimum Time Of Death", Description = "An ion was filtered before charge assignment because its time of death was too early.")]
        PreCA_MinimumTimeOfDeath = 24,

        /// <summary>
        /// An ion was filtered before charge assignment because its r² value was too low.
        /// </summary>
        [ThresholdAttribute(Name = "Pre-Charge Assignment r² Threshold", Description = "An ion was filtered before charge assignment because its r² value was too low.")]
        PreCA_RSquaredThreshold = 25,

        /// <summary>
        /// An ion was filtered by an unknown threshold. The threshold is likely unknown because the .dmt was created by a newer version of STORIboard.
        /// </summary>
        [ThresholdAttribute(Name = "Unknown Threshold", Description = "An ion was filtered by an unknown threshold. The threshold is likely unknown because the .dmt was created by a newer version of STORIboard.")]
        Unknown = 98,

        /// <summary>
        /// An ion was successfully given a charge.
        /// </summary>
        [ThresholdAttribute(Name = "Charge Assigned", Description = "An ion was successfully given a charge.")]
        ChargeAssigned = 99,

        /// <summary>
        /// The count all ions start from (same value as <see cref="IonCreated"/>); it filters nothing.
        /// </summary>
        [ThresholdAttribute(Name = "Ion Created", Description = "An ion was created (usually read out of a file).")]
        EventIgnored = IonCreated,

        /// <summary>
        /// The count of ions left at the end (same value as <see cref="ChargeAssigned"/>).
        /// </summary>
        [ThresholdAttribute(Name = "Charge Assigned", Description = "An ion was successfully given a charge.")]
        AggregateCount = ChargeAssigned,

        /// <summary>
        /// A stored threshold whose name is not known (same value as <see cref="Unknown"/>).
        /// </summary>
        [ThresholdAttribute(Name = "Unknown Threshold", Description = "An ion was filtered by an unknown threshold. The threshold is likely unknown because the .dmt was created by a newer version of STORIboard.")]
        EventNotSetForThreshold = Unknown,
    }
}
