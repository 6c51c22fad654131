/*
 * A settable hit paired with its numeric score.
 */
namespace Welveza.Reporting.Statistics;

public class HitScorePair<T>(T hit, double score) : IHitScorePair<T>
{
    public T Hit { get; set; } = hit;

    public double Score { get; set; } = score;
}
