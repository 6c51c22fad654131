/*
 * Stores a hit's local p-value and q-value at one aggregation level in the
 * LocalQualitativeConfidence table; either value may be null. Wrap copies the level, external id
 * and both values from the confidence and takes the hit id separately.
 */
using SQLite;

using Welveza.Reporting;

namespace Welveza.Dto;

[SQLite.Table("LocalQualitativeConfidence")]
internal class LocalQualitativeConfidenceDto
{
    public static LocalQualitativeConfidenceDto Wrap(IQualitativeConfidence confidence, int hitId)
    {
        return new LocalQualitativeConfidenceDto
        {
            HitId = hitId,
            AggregationLevel = confidence.AggregationLevel,
            ExternalId = confidence.ExternalId,
            Pvalue = confidence.Pvalue,
            Qvalue = confidence.Qvalue
        };
    }

    public int HitId { get; set; }


    public AggregationLevel AggregationLevel { get; set; }


    public int ExternalId { get; set; }


    public double? Pvalue { get; set; }


    public double? Qvalue { get; set; }
}
