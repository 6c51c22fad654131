/*
 * Holds the forward and decoy hits of one search, with its score types and the indexes that select
 * the default and the decoy score. DefaultScoreType is computed on each read as
 * ScoreTypes[DefaultScoreIndex], so the index must stay valid whenever either property changes.
 * Parameters is not set by the constructor and stays null until assigned; every other property
 * starts from a constructor argument and can be reassigned.
 */
using System.Collections.Generic;

namespace Welveza.Reporting;

public class ResultSet : IResultSet, IResultSetSummary
{
    public ResultSet(string name, bool isActive, ICollection<IHitHash> forwardHits, ICollection<IHitHash> decoyHits, bool canCharacterizeProteoforms, IList<IScoreType> scoreTypes, int defaultScoreIndex, int decoyScoreIndex, IList<bool> scoreVisibilityFlags)
    {
        Name = name;
        IsActive = isActive;
        ForwardHits = forwardHits;
        DecoyHits = decoyHits;
        CanCharacterizeProteoforms = canCharacterizeProteoforms;
        ScoreTypes = scoreTypes;
        DefaultScoreIndex = defaultScoreIndex;
        DecoyScoreIndex = decoyScoreIndex;
        ScoreVisibilityFlags = scoreVisibilityFlags;
    }

    public string Name { get; set; }
    public bool IsActive { get; set; }
    public IScoreType DefaultScoreType { get { return ScoreTypes[DefaultScoreIndex]; } }
    public ICollection<IHitHash> ForwardHits { get; set; }
    public ICollection<IHitHash> DecoyHits { get; set; }
    public ICollection<IResultParameter>? Parameters { get; set; }
    public bool CanCharacterizeProteoforms { get; set; }
    public IList<IScoreType> ScoreTypes { get; set; }
    public int DefaultScoreIndex { get; set; }
    public int DecoyScoreIndex { get; set; }
    public IList<bool> ScoreVisibilityFlags { get; set; }
}
