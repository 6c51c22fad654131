/*
 * Stores one matched ion of a hit as a MatchingIon row. The row holds the ion type id, observed
 * and theoretical m/z, charge, ion number and cleavage site. HitId, IonTypeId and
 * CleavageSiteIndex are indexed for lookups.
 */
using Welveza.Reporting;

using SQLite;

namespace Welveza.Dto;

[SQLite.Table("MatchingIon")]
internal class MatchingIonDto
{
    public static MatchingIonDto Wrap(IMatchingIon ion, int hitId)
    {
        return new MatchingIonDto
        {
            HitId = hitId,
            IonTypeId = ion.IonTypeId,
            ObservedMz = ion.ObservedMz,
            TheoreticalMz = ion.TheoreticalMz,
            Charge = ion.Charge,
            IonNumber = ion.IonNumber,
            CleavageSiteIndex = ion.CleavageSiteIndex,
            IsDeltaM = ion.IsDeltaM,
            AppliedPpmShift = ion.AppliedPpmShift
        };
    }

    [SQLite.Indexed]
    public int HitId { get; set; }


    [SQLite.Indexed]
    public string IonTypeId { get; set; }


    public double ObservedMz { get; set; }


    public double TheoreticalMz { get; set; }

    public int Charge { get; set; }


    public int IonNumber { get; set; }


    [SQLite.Indexed]
    public int CleavageSiteIndex { get; set; }


    public bool IsDeltaM { get; set; }


    /// <summary>
    /// Nullable and copied as given, so a null shift stays null in the table.
    /// </summary>
    public double? AppliedPpmShift { get; set; }
}
