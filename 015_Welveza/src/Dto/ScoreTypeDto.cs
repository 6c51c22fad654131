/*
 * Maps one IScoreType to a row of the ScoreType table. Wrap copies all eight interface properties
 * and leaves Id at 0, so the store assigns it on insert.
 */
using Welveza.Reporting;

namespace Welveza.Dto;

/// <summary>
/// One row per score keyword; ResultSetToScoreType and HitScore rows refer to this key.
/// </summary>
[Table("ScoreType")]
class ScoreTypeDto
{
    public static ScoreTypeDto Wrap(IScoreType scoreType) => new()
    {
        Name = scoreType.Name,
        Description = scoreType.Description,
        Keyword = scoreType.Keyword,
        Format = scoreType.Format,
        BadValueRange = scoreType.BadValueRange,
        GoodValueRange = scoreType.GoodValueRange,
        IsLogScale = scoreType.IsLogScale,
        ScoreDirection = scoreType.ScoreDirection
    };

    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// Indexed for lookups by keyword. The index is not marked unique, so it does not refuse
    /// duplicate keywords.
    /// </summary>
    [Indexed]
    public string? Keyword { get; set; }
    public string? Format { get; set; }
    public double BadValueRange { get; set; }
    public double GoodValueRange { get; set; }
    public bool IsLogScale { get; set; }
    public ScoreDirection ScoreDirection { get; set; }
}
