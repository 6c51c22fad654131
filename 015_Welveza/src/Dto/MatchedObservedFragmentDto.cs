/*
 * Stores one observed fragment matched to a theoretical fragment as a MatchedObservedFragment row.
 * The row links by id to its MatchedTheoreticalFragment row and, optionally, to a matching
 * fragment. It also keeps the mass, both mass differences and IsDeltaM. Wrap takes both ids from
 * the caller, so the theoretical fragment row must already have its Id.
 */
using Welveza.Results;
using Welveza.SpectralProcessing;

using SQLite;

namespace Welveza.Dto;
 
[SQLite.Table("MatchedObservedFragment")]
internal class MatchedObservedFragmentDto : IMatchedObservedFragment
{
    public static MatchedObservedFragmentDto Wrap(IMatchedObservedFragment fragment, int matchedTheoreticalFragmentId, int? matchingFragmentId)
    {
        return new MatchedObservedFragmentDto
        {
            MatchedTheoreticalFragmentId = matchedTheoreticalFragmentId,
            MatchingFragmentId = matchingFragmentId,
            Mass = fragment.Mass,
            MassDifferenceDaltons = fragment.MassDifferenceDaltons,
            MassDifferencePpm = fragment.MassDifferencePpm,
            IsDeltaM = fragment.IsDeltaM
        };
    }

    public int MatchedTheoreticalFragmentId { get; set; }

    public int? MatchingFragmentId { get; set; }

    [SQLite.Ignore]
    public IMatchedTheoreticalFragment MatchedTheoreticalFragment { get; set; }

    [SQLite.Ignore]
    public IInferredNeutralMass MatchingFragment { get; set; }

    public double Mass { get; set; }

    public double MassDifferenceDaltons { get; set; }

    public double MassDifferencePpm { get; set; }

    public bool IsDeltaM { get; set; }
}
