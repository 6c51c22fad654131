/*
 * An observed inferred mass matched to a theoretical fragment, with its mass error in daltons and
 * ppm and a delta-mass flag.
 */
using Welveza.SpectralProcessing;

namespace Welveza.Results
{
    public interface IMatchedObservedFragment
    {
        IMatchedTheoreticalFragment MatchedTheoreticalFragment { get; }
        IInferredNeutralMass MatchingFragment { get; }
        double Mass { get; }
        double MassDifferenceDaltons { get; }
        double MassDifferencePpm { get; }
        bool IsDeltaM { get; }
    }
}
