/*
 * Stores one theoretical fragment matched by a hit as a MatchedTheoreticalFragment row tied to the
 * hit's id. The ion type is saved only as its id, and the observed matches are not columns. As a
 * result, IonType and Matches are unset on a row read back.
 */
using System.Collections.Generic;
using Welveza.MassSpectrometry;
using Welveza.Results;

using SQLite;

namespace Welveza.Dto;

[SQLite.Table("MatchedTheoreticalFragment")]
internal class MatchedTheoreticalFragmentDto : IMatchedTheoreticalFragment
{
    /// <summary>
    /// Reads fragment.IonType.Id, so the fragment must carry an ion type.
    /// </summary>
    public static MatchedTheoreticalFragmentDto Wrap(IMatchedTheoreticalFragment fragment, int hitId)
    {
        return new MatchedTheoreticalFragmentDto
        {
            HitId = hitId,
            IonTypeId = fragment.IonType.Id,
            CleavageSiteIndex = fragment.CleavageSiteIndex,
            IonNumber = fragment.IonNumber,
            Name = fragment.Name,
            TheoreticalMass = fragment.TheoreticalMass
        };
    }

    [SQLite.PrimaryKey]
    [SQLite.AutoIncrement]
    public int Id { get; set; }


    public int HitId { get; set; }

    public string IonTypeId { get; set; }

    [SQLite.Ignore]
    public IReadOnlyCollection<IMatchedObservedFragment> Matches { get; set; }

    public int CleavageSiteIndex { get; set; }

    public int IonNumber { get; set; }

    [SQLite.Ignore]
    public IIonType IonType { get; set; }

    public string Name { get; set; }

    public double TheoreticalMass { get; set; }
}
