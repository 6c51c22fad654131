/*
 * Link row stating which score types a result set uses, with default and visible flags. It has no
 * key of its own.
 */
namespace Welveza.Dto;

[Table("ResultSetToScoreType")]
class ResultSetToScoreTypeDto
{
    public static ResultSetToScoreTypeDto Wrap(int resultSetId, int scoreTypeId, bool isDefault, bool isVisible)
    {
        return new ResultSetToScoreTypeDto
        {
            ResultSetId = resultSetId,
            ScoreTypeId = scoreTypeId,
            IsDefault = isDefault,
            IsVisible = isVisible
        };
    }

    /// <summary>
    /// Columns that share a MultipleIndexed name form one composite index. Here one index covers
    /// result set plus default flag, and another covers result set, score type and visible flag.
    /// Score type alone gets a third index.
    /// </summary>
    [MultipleIndexed(Name = "ResultSetToScoreType_ResultSetId_IsDefault")]
    [MultipleIndexed(Name = "ResultSetToScoreType_ResultSetId_ScoreTypeId_IsVisible")]
    public int ResultSetId { get; set; }
    [MultipleIndexed(Name = "ResultSetToScoreType_ScoreTypeId")]
    [MultipleIndexed(Name = "ResultSetToScoreType_ResultSetId_ScoreTypeId_IsVisible")]
    public int ScoreTypeId { get; set; }
    [MultipleIndexed(Name = "ResultSetToScoreType_ResultSetId_IsDefault")]
    public bool IsDefault { get; set; }
    [MultipleIndexed(Name = "ResultSetToScoreType_ResultSetId_ScoreTypeId_IsVisible")]
    public bool IsVisible { get; set; }
}
