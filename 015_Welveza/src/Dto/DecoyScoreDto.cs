/*
 * Stores one decoy score per aggregation level for a result set. Wrap copies the level and score
 * and takes the indexed result set id separately.
 */
using Welveza.Reporting;

using SQLite;

namespace Welveza.Dto;

[SQLite.Table("DecoyScore")]
internal class DecoyScoreDto
{
    public static DecoyScoreDto Wrap(IDecoyScore score, int resultSetId)
    {
        return new DecoyScoreDto
        {
            ResultSetId = resultSetId,
            AggregationLevel = score.AggregationLevel,
            Score = score.Score
        };
    }

    [SQLite.Indexed]
    public int ResultSetId { get; set; }


    public AggregationLevel AggregationLevel { get; set; }


    public double Score { get; set; }
}
