/*
 * Holds one hit's q-value, p-value and 1-based rank, as GammaQValueCalculator creates it, with
 * setters closed to callers.
 */
namespace Welveza.Reporting.Statistics;

public class QValueCalculatorResult<T>(T hit, double qValue, double pValue, int rank)
    : IQValueCalculatorResult<T>
{
    public T Hit { get; private set; } = hit;
    public double QValue { get; private set; } = qValue;
    public double PValue { get; private set; } = pValue;
    public int Rank { get; private set; } = rank;
}
