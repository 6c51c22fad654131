/*
 * Immutable message carrying a count of candidates found, fixed at construction.
 */
namespace Welveza.Messaging;

public class TotalSearchSpaceIncreasedMessage
{
    public TotalSearchSpaceIncreasedMessage(int candidatesFound)
    {
        CandidatesFound = candidatesFound;
    }

    public int CandidatesFound { get; }
}
