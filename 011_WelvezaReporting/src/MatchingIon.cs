/*
 * Immutable record of one matched fragment ion: ion type, observed and theoretical m/z, charge,
 * ion number, cleavage site, a delta-m flag and an optional ppm shift, all set once in the
 * constructor. The result-file reader builds them with IsDeltaM false and no shift.
 */
#nullable enable

namespace Welveza.Reporting;

public class MatchingIon : IMatchingIon
{
    public MatchingIon(string ionTypeId, double observedMz, double theoreticalMz, int charge, int ionNumber, int cleavageSiteIndex, bool isDeltaM, double? appliedPpmShift)
    {
        IonTypeId = ionTypeId;
        ObservedMz = observedMz;
        TheoreticalMz = theoreticalMz;
        Charge = charge;
        IonNumber = ionNumber;
        CleavageSiteIndex = cleavageSiteIndex;
        IsDeltaM = isDeltaM;
        AppliedPpmShift = appliedPpmShift;
    }

    public string IonTypeId { get; }
    public double ObservedMz { get; }
    public double TheoreticalMz { get; }
    public int Charge { get; }
    public int IonNumber { get; }
    public int CleavageSiteIndex { get; }
    public bool IsDeltaM { get; }
    public double? AppliedPpmShift { get; }
}
