using System.Collections.Generic;

namespace Welveza.Reporting.Statistics
{
    /// <summary>
    /// Passes hits through unchanged, ranked 1, 2, 3... in input order, and ignores decoy scores
    /// and the dependency flag.
    /// </summary>
    public class NoopQValueCalculator : IQValueCalculator
    {
        public IQValueCalculatorResultSet<T> CalculateQValues<T>(IEnumerable<IHitScorePair<T>> forwardHits, IEnumerable<double> decoyScores, bool applyDependencyCorrection = false)
        {
            var results = new List<IQValueCalculatorResult<T>>();
            var index = 1;

            foreach (var h in forwardHits)
            {
                results.Add(new QValueCalculatorResult2<T>(h.Hit, index++));
            }

            return new QValueCalculatorResultSet2<T>(results, 0);
        }

        private class QValueCalculatorResult2<T>(T hit, int rank) : IQValueCalculatorResult<T>
        {
            public T Hit { get; set; } = hit;
            public int Rank { get; set; } = rank;

            // we only use q values when merging TDGF datasets
            // the problem is that if a peptide is confidently matched to one dataset and then not matched to another
            // BecauseNOOP is supposed to be just a placeholder, its qvalue should have a penalizing function during merge of every 1
            // Thus a q value of 1 always loses compared to any confident match
            // The alternative, where the noop q value is 0, allows it to always win
            // The hack is just to set noop to zero
            public double QValue => 0;
            /// <summary>
            /// Zero for the same reason as the q-value, so a placeholder never ranks below a scored
            /// hit.
            /// </summary>
            public double PValue => 0;
        }

        private class QValueCalculatorResultSet2<T> : IQValueCalculatorResultSet<T>
        {
            public QValueCalculatorResultSet2(IEnumerable<IQValueCalculatorResult<T>> results, double dependencyCorrection)
            {
                Results = results;
                DependencyCorrection = dependencyCorrection;
            }

            public IEnumerable<IQValueCalculatorResult<T>> Results { get; }

            public double DependencyCorrection { get; }
        }
    }
}
