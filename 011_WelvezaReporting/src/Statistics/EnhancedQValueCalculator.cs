/*
 * Blends empirical and gamma-fit q-values for the same forward hits, both computed on the forwards
 * sorted best first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welveza.Reporting.Statistics;

public class EnhancedQValueCalculator : IQValueCalculator
{
    public IQValueCalculatorResultSet<T> CalculateQValues<T>(IEnumerable<IHitScorePair<T>> forwardHits, IEnumerable<double> decoyScores, bool applyDependencyCorrection=false)
    {
        var forwards = forwardHits.OrderByDescending(x => x.Score).ToList();
        var decoys = decoyScores.OrderByDescending(x => x).ToList();

        if (forwards.Count == 0 || decoys.Count == 0)
        {
            // Both inputs must be non-empty, or TopDownException is thrown.
            throw new TopDownException("Must have both forward hits and decoy scores");
        }

        var empirical = new EmpiricalQValueCalculator();
        // Runs without the dependency correction, so the DependencyCorrection returned at the end
        // is always 1.0.
        var empiricalCalculations = empirical.CalculateQValues(forwards, decoys);
        var empiricalResults = empiricalCalculations.Results.ToList();

        var gamma = new GammaQValueCalculator(1E-10, 1E-07);
        List<IQValueCalculatorResult<T>> gammaResults;
        try
        {
            gammaResults = gamma.CalculateQValues(forwards, decoys, true).Results.ToList();
        }
        catch (ArgumentException)
        {
            // The gamma fit cannot be made from these decoys, so the empirical values are used.
            gammaResults = empiricalResults;
        }

        // The selection below pairs result i of each list with forwards[i], so all three lists
        // must have equal length.
        if (empiricalResults.Count != forwards.Count || gammaResults.Count != forwards.Count)
        {
            throw new TopDownException("Empirical or Gamma calculators returned different numbers of forwards.");
        }

        List<IQValueCalculatorResult<T>> finalResults = new List<IQValueCalculatorResult<T>>();

        var highDecoy = decoys[0];

        // if the score is lower than the best decoy score, then use the empirical result
        for (var i = 0; i < empiricalResults.Count; i++)
        {
            if (forwards[i].Score < highDecoy)
            {
                finalResults.Add(empiricalResults[i]);
            }
            else if (gammaResults[i].QValue < empiricalResults[i].QValue)
            {
                finalResults.Add(gammaResults[i]);
            }
            else
            {
                finalResults.Add(empiricalResults[i]);
            }
        }
        return new QValueCalculatorResultSet<T>(finalResults, empiricalCalculations.DependencyCorrection);
    }
}
