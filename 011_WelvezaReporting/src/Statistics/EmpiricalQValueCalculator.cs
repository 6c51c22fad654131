/*
 * Computes target-decoy q-values for forward hits against decoy scores, both sorted best first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welveza.Reporting.Statistics;

public class EmpiricalQValueCalculator : IQValueCalculator
{
    /// <summary>
    /// Static, so a change here affects every instance and later call.
    /// </summary>
    public static int RoundingDigits = 10;

    public IQValueCalculatorResultSet<T> CalculateQValues<T>(IEnumerable<IHitScorePair<T>> forwardHits, IEnumerable<double> decoyScores, bool applyDependencyCorrection = false)
    {
        forwardHits = forwardHits.OrderByDescending(h => h.Score);
        decoyScores = decoyScores.OrderByDescending(h => h);

        var forwards = forwardHits.ToList();
        var decoys = decoyScores.ToList();

        var numForward = forwards.Count;
        var numDecoy = decoys.Count;

        var dependencyCorrection = 1.0;
        if (applyDependencyCorrection)
        {
            // The optional correction is the harmonic sum 1 + 1/2 + … + 1/n; for three forwards it
            // is about 1.833, and for none it is 0.
            dependencyCorrection = Enumerable.Range(1, numForward).Sum(x => 1.0 / x);
        }

        var decoyIndex = numDecoy - 1;
        var lastLowerQValue = 1.0;
        QValueCalculatorResult<T>[] qValueResults = new QValueCalculatorResult<T>[numForward];

        for (var forwardIndex = numForward - 1; forwardIndex >= 0; forwardIndex--)
        {
            var hit = forwards[forwardIndex];
            var score = hit.Score;
            // Walking from the worst forward upward, decoyIndex + 1 becomes the count of decoys
            // scoring at least this forward's score.
            while (decoyIndex >= 0 && decoys[decoyIndex] < score)
            {
                decoyIndex--;
            }

            var numPassFDR = decoyIndex + 1;
            var rank = forwardIndex + 1;
            var uncorrectedFdr = (double)(numPassFDR + 1) / (numDecoy + 1);
            // For forwards [10, 8, 6] and decoys [9, 5]: at score 6, one decoy is at least 6, so
            // the FDR is (1+1)/(2+1) × 3/3 ≈ 0.667.
            var correctedFdr = uncorrectedFdr * numForward / rank * dependencyCorrection;

            correctedFdr = Math.Round(correctedFdr, RoundingDigits);

            // Keeping a running minimum from the worst hit upward makes q-values never rise as
            // scores improve.
            var lowerQValue = Math.Min(lastLowerQValue, correctedFdr);
            lastLowerQValue = lowerQValue;
            qValueResults[forwardIndex] = new QValueCalculatorResult<T>(hit.Hit, lowerQValue, uncorrectedFdr, rank);
        }

        return new QValueCalculatorResultSet<T>(qValueResults, dependencyCorrection);
    }
}
