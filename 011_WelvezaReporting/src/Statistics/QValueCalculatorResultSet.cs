/*
 * Holds the per-hit q-value results with the dependency correction factor that scaled them;
 * GammaQValueCalculator passes 1 when correction is off.
 */
using System.Collections.Generic;

namespace Welveza.Reporting.Statistics;

public class QValueCalculatorResultSet<T>(IEnumerable<IQValueCalculatorResult<T>> results, double dependencyCorrection)
    : IQValueCalculatorResultSet<T>
{
    public IEnumerable<IQValueCalculatorResult<T>> Results { get; private set; } = results;
    public double DependencyCorrection { get; private set; } = dependencyCorrection;
}
