/*
 * Get-only holder that ties one candidate proteoform to its decoy candidates and to the target
 * search context it is scored against; the sliding producer builds one for each matching
 * sub-range.
 */
using Welveza.SpectralProcessing;

namespace Welveza.Search;

public class CandidateTargetSearchContext : ICandidateTargetSearchContext
{
    public CandidateTargetSearchContext(
        ICandidateProteoform candidateProteoform,
        ICandidateProteoform[] decoyCandidateProteoforms,
        ITargetSearchContextNew targetSearchContext)
    {
        CandidateProteoform = candidateProteoform;
        DecoyCandidateProteoforms = decoyCandidateProteoforms;
        TargetSearchContext = targetSearchContext;
    }

    public ICandidateProteoform CandidateProteoform { get; }
    public ICandidateProteoform[] DecoyCandidateProteoforms { get; }
    public ITargetSearchContextNew TargetSearchContext { get; }
}
