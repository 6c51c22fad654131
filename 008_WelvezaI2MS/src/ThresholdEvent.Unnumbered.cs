namespace Welveza.I2MS;

// A second ThresholdEvent, of events used nowhere; ThresholdEvent.cs is the one built (see README).
/// <summary>
/// Class to represent the event that causes an ion to no longer be considered.
/// </summary>
/// <remarks>
/// Note: Any additions to this enum must also be added below to ThresholdAggregator class
/// and an attribute added to the field.
/// </remarks>
public enum ThresholdEvent
{
    /// <summary>Rejection due to a reversed Transient time - default if not timming error found</summary>
    [Threshold(Name = "Failed to Filter Data", Description = "Transient could possibly correspond to an orbitrap. Transient Time = Stop Time - Start Time < 0.")]
    FailedToFilterData,

    /// <summary>
    /// The integer value of each member indexes ThresholdAggregator's 100-slot tally array.
    /// Reordering members moves the counts, and charge assignment is detected by comparing ordinal
    /// order.
    /// </summary>
    [Threshold(Name = "Ion created", Description = "Candidate ion")]
    IonCreated,

    [Threshold(Name = "Failed", Description = "Failed to be created")]
    Failed,

    [Threshold(Name = "Failed Min SNR Filter",
        Description = "Rejected because count doesn't exceed its minimum response level")]
    FailedMinSnrFilter,

    [Threshold(Name = "Failed Charge R filter", Description = "Rejected because R2 minimum is less than linear fit")]
    FailedChargeRFilter,

    [Threshold(Name = "Failed Mass R filter", Description = "Rejected because R2 mass error mean > 0")]
    FailedMassRFilter,

    //-----------------------------------------------
    // Beyond this point ions get assigned a charge.
    [Threshold(Name = "Failed Min Charge", Description = "Rejected because below minimum charge")]
    FailedMinimumCharge,

    [Threshold(Name = "Failed Min Theo iso Matches",
        Description = "Rejected because the number of isotopes is smaller than the minimum requirement")]
    FailedTheoIsoMatchesFilter,

    [Threshold(Name = "Failed Min Exp iso Matches",
        Description = "Rejected because the number of experimental isotopes is smaller than the minimum requirement")]
    FailedExpIsoMatchesFilter,

    [Threshold(Name = "Failed Min Charge R2 Filter",
        Description = "Rejected because the charge R2 estimate is less than minimum level")]
    FailedChargeR2Filter,

    [Threshold(Name = "Failed Max Charge Error", Description = "Rejected because exceeding maximum charge error")]
    FailedChargeErrorFilter,

    [Threshold(Name = "Failed Mass R2 Filter",     Description = "Rejected because R2 Mass estimate is less than minimum level")]
    FailedMassR2Filter,

    [Threshold(Name = "Failed Charge Weight Filter", Description = "Rejected because the Isotope fit weight is less than minimum level")]
    FailedChargeWFilter,

    [Threshold(Name = "Failed Isotope Abundance Filter", Description = "Rejected because abundance (intensity) is less than minimum allowed")]
    FailedAbundanceFilter,

    //-----------------------------------------------
    // Distinct ions above have the same mass (assigned same mass).
    [Threshold(Name = "Failed Charge Bin Duplicate", Description = "Rejected because it's below a mass (theo+exp) peak max intensity threshold")]
    FailedChargeBinDuplicateFilter
}
