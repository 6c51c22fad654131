/*
 * Lists three ways of combining hit values: maximum, sum or average.
 */
namespace Welveza.Reporting;

public enum HitAggregateType
{
    Max,
    Sum,
    Average
}
