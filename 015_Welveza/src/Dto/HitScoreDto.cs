/*
 * Stores one score value per hit and score type as a HitScore row, so a hit can have any number of
 * scores. Wrap takes all three values directly.
 */
using SQLite;

namespace Welveza.Dto;

[SQLite.Table("HitScore")]
internal class HitScoreDto
{
    public static HitScoreDto Wrap(int hitId, int scoreTypeId, double value)
    {
        return new HitScoreDto
        {
            HitId = hitId,
            ScoreTypeId = scoreTypeId,
            Value = value
        };
    }

    [MultipleIndexed(Name = "HitScore_HitId_ScoreTypeId")]
    public int HitId { get; set; }


    [MultipleIndexed(Name = "HitScore_ScoreTypeId")]
    [MultipleIndexed(Name = "HitScore_HitId_ScoreTypeId")]
    public int ScoreTypeId { get; set; }


    public double Value { get; set; }
}
