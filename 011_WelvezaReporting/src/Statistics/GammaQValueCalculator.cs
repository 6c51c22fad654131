/*
 * Turns hit scores into upper-tail probabilities and q-values using a gamma distribution fitted by
 * maximum likelihood. The distribution comes either from a constructor (totals, raw data or a
 * ready-made Gamma), where it is stored with a matching tail-probability function, or from decoy
 * scores passed to a CalculateQValues call, where it is fitted for that call and not stored. Both
 * CalculateQValues overloads sort hits by descending score and hand them to CalculateQValuesAux,
 * which ranks them from 1 and scales each tail probability by count over rank. Fitting finds the
 * shape by Newton iteration from a closed-form starting guess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.Integration;
using Welveza.Tools;
using Gamma = MathNet.Numerics.Distributions.Gamma;

namespace Welveza.Reporting.Statistics;

public class GammaQValueCalculator(
    double shapeError = GammaQValueCalculator.DefaultShapeError,
    double integralError = GammaQValueCalculator.DefaultIntegralError)
    : IQValueCalculator
{
    private readonly double _integralError = integralError;
    private readonly double _shapeError = shapeError;
    /// <summary>
    /// Null when built through the primary constructor, so the overload without decoys then throws
    /// TopDownException.
    /// </summary>
    private Gamma _distribution;

    internal GammaQValueCalculator(
        double sum,
        double sumOfLn,
        long count,
        double shapeError = DefaultShapeError,
        double integralError = DefaultIntegralError)
        : this(shapeError, integralError)
    {
        if (count <= 0)
            throw new ArgumentException("count must be positive", nameof(count));

        // Fits from precomputed totals of scores and their logs, then builds the tail-probability
        // function that PostProb relies on.
        _distribution = FitGammaDistributionMaximumLikelihood(sum, sumOfLn, count, _shapeError);
        _postProbFunc = GetPostProbFunc(_distribution);
    }

    internal GammaQValueCalculator(
        Gamma continuousDistribution,
        double shapeError = DefaultShapeError,
        double integralError = DefaultIntegralError)
        : this(shapeError, integralError)
    {
        // Used as given, with no refitting.
        _distribution = continuousDistribution;
        _postProbFunc = GetPostProbFunc(_distribution);
    }

    internal GammaQValueCalculator(
        IEnumerable<double> data,
        double shapeError = DefaultShapeError,
        double integralError = DefaultIntegralError)
        : this(shapeError, integralError)
    {
        _distribution = FitGammaDistributionMaximumLikelihood(data);
        _postProbFunc = GetPostProbFunc(_distribution);
    }

    /// <summary>
    ///  Distribution of positive scores
    /// </summary>
    public MathNet.Numerics.Distributions.IContinuousDistribution Distribution => _distribution;

    public IQValueCalculatorResultSet<T> CalculateQValues<T>(
        IEnumerable<IHitScorePair<T>> forwardHits,
        IEnumerable<double> decoyScores,
        bool applyDependencyCorrection = false)
    {
        // Descending order gives rank 1 to the highest score; OrderByDescending is stable, so tied
        // hits keep their input order.
        forwardHits = forwardHits.OrderByDescending(h => h.Score);
        var list = forwardHits.ToList();

        return CalculateQValuesAux(list, decoyScores, applyDependencyCorrection);
    }

    private Gamma FitGammaDistributionMaximumLikelihood(IEnumerable<double> data)
    {
        double sum = 0.0;
        double sumOfLn = 0.0;
        long count = 0;

        // Only positive values enter the fit because their logs are taken; zeros and negatives are
        // dropped, and if none remain the fit throws for a zero count.
        foreach (var d in data.OrderBy(d => d))
        {
            if (d > 0)
            {
                sum += d;
                sumOfLn += Math.Log(d);
                count += 1;
            }
        }

        return FitGammaDistributionMaximumLikelihood(sum, sumOfLn, count, _shapeError);
    }

    public IQValueCalculatorResultSet<T> CalculateQValues<T>(IEnumerable<IHitScorePair<T>> forwardScores, bool applyDependencyCorrection = false)
    {
        if (_distribution == null)
        {
            throw new TopDownException("Gamma distribution is not set.");
        }

        forwardScores = forwardScores.OrderByDescending(h => h.Score);

        var list = forwardScores.ToList();

        return CalculateQValuesAux(list, _distribution, applyDependencyCorrection);
    }

    private IQValueCalculatorResultSet<T> CalculateQValuesAux<T>(
        IList<IHitScorePair<T>> forwardScores,
        IEnumerable<double> decoyScores,
        bool applyDependencyCorrection)
    {
        // Decoy scores are refitted on every call, and the result never replaces _distribution.
        var gamma = FitGammaDistributionMaximumLikelihood(decoyScores);

        return CalculateQValuesAux(forwardScores, gamma, applyDependencyCorrection);
    }

    private IQValueCalculatorResultSet<T> CalculateQValuesAux<T>(
        IList<IHitScorePair<T>> forwardScores,
        Gamma gamma,
        bool applyDependencyCorrection)
    {
        var postProbFunc = GetPostProbFunc(gamma);

        var rank = 1;
        var count = forwardScores.Count;

        var dependencyCorrection = 1.0;

        if (applyDependencyCorrection)
        {
            // Harmonic sum 1 + 1/2 + ... + 1/count; for 4 hits it is about 2.083, and it
            // multiplies every q-value below.
            dependencyCorrection = Enumerable.Range(1, count).Sum(x => 1.0 / x);
        }

        var qvalues = new List<IQValueCalculatorResult<T>>();

        foreach (var fs in forwardScores)
        {
            var falseScore = fs.Score;
            var pep = postProbFunc(falseScore);
            var q = CalculateQValueFromPValue(rank, count, pep, dependencyCorrection);
            qvalues.Add(new QValueCalculatorResult<T>(fs.Hit, q, pep, rank));
            rank++;
        }

        return new QValueCalculatorResultSet<T>(qvalues, dependencyCorrection);
    }

    /// <summary>
    /// Example: p-value 0.001, 1000 hits, rank 10 and no correction give 0.001 * 1000 / 10 = 0.1.
    /// </summary>
    private static double CalculateQValueFromPValue(int rank, int count, double pValue, double dependencyCorrection)
    {
        return pValue * count * dependencyCorrection / rank;
    }

    private Func<double, double> GetPostProbFunc(Gamma distribution)
    {
        return (d) => CalcPostProb(d, distribution);
    }

    private double CalcPostProb(double score, Gamma distribution)
    {
        // The unregularized upper incomplete gamma at rate*score divided by Gamma(shape) is the
        // chance that a draw from the distribution exceeds score, so higher scores give smaller
        // results.
        return GetUpperGamma(score, distribution) / GetTotalGamma(distribution);
    }

    private double GetUpperGamma(double score, Gamma distribution)
    {
        return SpecialFunctions.GammaUpperIncomplete(distribution.Shape, distribution.Rate * score);
    }

    private double GetTotalGamma(Gamma distribution)
    {
        return SpecialFunctions.Gamma(distribution.Shape);
    }

    /// <summary>
    /// Fits from the count, the sum and the sum of natural logs of positive samples. s = ln(mean) -
    /// mean(ln) is positive unless every sample is equal, so equal samples or a zero count throw.
    /// Example with samples 1 and 4: mean 2.5, s = 0.916 - 0.693 = 0.223, starting shape about
    /// 2.39; Newton steps refine it, and the rate is shape divided by the mean.
    /// </summary>
    public static Gamma FitGammaDistributionMaximumLikelihood(double sum,
        double naturalLogSum,
        long count,
        double shapeError = DefaultShapeError)
    {
        if (count <= 0)
        {
            throw new ArgumentException("count must be greater than 0", nameof(count));
        }

        var average = sum / count;
        var naturalLogAverage = naturalLogSum / (count);
        var s = Math.Log(average) - naturalLogAverage;

        if (s <= 0)
        {
            throw new ArgumentException("The natural log of sum must be greater than naturalLogSum.");
        }

        var shape = (3 - s + Math.Sqrt((s - 3) * (s - 3) + 24 * s)) / (12 * s);

        var error = false;

        // Repeats until two successive shapes agree within shapeError relative tolerance; the flag
        // named error marks agreement, and the last Newton result is kept.
        while (!error)
        {
            var newShape = NewtonApproxGammaShape(shape, s);

            if (MathUtility.EqualWithinRelativeEpsilon(shape, newShape, shapeError))
            {
                error = true;
            }

            shape = newShape;
        }

        var rate = shape / average;

        return new Gamma(shape, rate);
    }

    private static double NewtonApproxGammaShape(double shape, double s)
    {
        // One Newton step on ln(shape) - digamma(shape) = s, whose derivative is 1/shape -
        // trigamma(shape).
        return shape - (Math.Log(shape) - SpecialFunctions.DiGamma(shape) - s) / (1 / shape - Trigamma(shape));
    }

    public static double Trigamma(double z)
    {
        // Uses the identity that trigamma(z) is minus the integral from 0 to 1 of x^(z-1) ln x /
        // (1 - x), evaluated by double-exponential quadrature to 1e-5.
        return -DoubleExponentialTransformation.Integrate((x) => (Math.Pow(x, z - 1) * Math.Log(x) / (1 - x)), 0, 1, 1e-5);
    }

    private readonly Func<double, double> _postProbFunc;

    internal double PostProb(double score)
    {
        // Only the non-primary constructors set _postProbFunc, so an instance from the primary
        // constructor throws here.
        if (_postProbFunc == null)
            throw new TopDownException("PostProb func isn't set.");

        return _postProbFunc(score);
    }

    private const double DefaultShapeError = 1e-10;
    private const double DefaultIntegralError = 1e-7;
}
