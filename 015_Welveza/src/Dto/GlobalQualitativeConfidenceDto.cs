/*
 * Stores a global q-value for one hit at one aggregation level in the GlobalQualitativeConfidence
 * table. Wrap copies the level, external id and q-value from the confidence and takes the hit id
 * separately.
 */
using SQLite;

using Welveza.Reporting;

namespace Welveza.Dto;

[SQLite.Table("GlobalQualitativeConfidence")]
internal class GlobalQualitativeConfidenceDto
{
    public static GlobalQualitativeConfidenceDto Wrap(IQualitativeConfidence confidence, int hitId)
    {
        return new GlobalQualitativeConfidenceDto
        {
            HitId = hitId,
            AggregationLevel = confidence.AggregationLevel,
            ExternalId = confidence.ExternalId,
            GlobalQvalue = confidence.GlobalQvalue
        };
    }

    /// <summary>
    /// Unique is set only on the name shared by HitId and AggregationLevel. AggregationLevel and
    /// ExternalId share a second name that does not set Unique.
    /// </summary>
    [MultipleIndexed]
    [MultipleIndexed(Name = "GlobalQualitativeConfidence_AggregationLevel_HitId", Unique = true)]
    public int HitId { get; set; }


    [MultipleIndexed(Name = "GlobalQualitativeConfidence_AggregationLevel_HitId", Unique = true)]
    [MultipleIndexed(Name = "GlobalQualitativeConfidence_AggregationLevel_ExternalId")]
    public AggregationLevel AggregationLevel { get; set; }


    [MultipleIndexed(Name = "GlobalQualitativeConfidence_AggregationLevel_ExternalId")]
    public int ExternalId { get; set; }


    [MultipleIndexed]
    public double? GlobalQvalue { get; set; }
}
