/*
 * Estimates the slope-per-charge coefficient by scanning scale factors k. Each ion's slope is
 * divided by the current coefficient to give a raw charge. That raw charge is divided by k,
 * rounded, turned into a mass and binned. BootStrap scores each k by how strongly the masses pile
 * into shared bins, then removes a linear trend across the scan. FindCoefficient smooths those
 * scores, takes the highest point and fits a parabola there to return a refined coefficient.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using Welveza.Tools;

namespace Welveza.I2MS.ChargeAssignment;

public class Autocalibration
{
    /// <summary>
    /// Bins per mass unit; binIndex multiplies masses by this, so each bin is 0.1 mass units wide.
    /// </summary>
    private readonly int binDensity = 10;
    /// <summary>
    /// Current slope-per-charge guess; slopes are divided by it before the k scan, and each score's
    /// coefficient is k times it.
    /// </summary>
    private double chargeToSlope;

    public Autocalibration(double initialCoefficient)
    {
        // Initial Guess
        chargeToSlope = initialCoefficient;
    }

    public List<ScorePair> BootStrap<T>(ICollection<T> ions, double startK = 0.75,
        double stopK = 1.33,
        double stepK = 0.0025) where T : IMzSlope
    {
        // RawCharge is slope over the current guess, so k = 1 reproduces the guess exactly.
        var results = ions.Select(x => new AutoCalIon(x.Mz, x.Slope / chargeToSlope)).ToArray();
        return BootStrap(results, results.Length, startK, stopK, stepK);
    }

    /// <summary>
    ///     Measures preference of alternative, evenly spaced conversions of charge, chargeToSlope,
    ///     to mass.
    /// </summary>
    public List<ScorePair> BootStrap<T>(ReadOnlySpan<T> ions, double startK = 0.75,
        double stopK = 1.33,
        double stepK = 0.0025) where T : IMzSlope
    {
        // Rent may hand back a longer array, so the real count travels with it and only that many
        // entries are read. The scores keep no reference to the buffer, so it can go back to the
        // pool once BootStrap returns.
        var buffer = ArrayPool<AutoCalIon>.Shared.Rent(ions.Length);
        try
        {
            for (var i = 0; i < ions.Length; i++)
                buffer[i] = new AutoCalIon(ions[i].Mz, ions[i].Slope / chargeToSlope);

            return BootStrap(buffer, ions.Length, startK, stopK, stepK);
        }
        finally
        {
            ArrayPool<AutoCalIon>.Shared.Return(buffer);
        }
    }


    private List<ScorePair> BootStrap(AutoCalIon[] workSet, int count, double startK = 0.75,
        double stopK = 1.33,
        double stepK = 0.0025)
    {
        double minMz = double.MaxValue, maxMz = double.MinValue;
        for (var i = 0; i < count; i++)
        {
            minMz = Math.Min(minMz, workSet[i].Mz);
            maxMz = Math.Max(maxMz, workSet[i].Mz);
        }

        var totalLength = maxMz - minMz;
        var windowLength = 1;
        var intervalLength = totalLength / windowLength;
        var sampleWindow = 1;

        // windowLength and sampleWindow are both 1, so the sample range is [minMz, maxMz) and ions
        // sitting exactly at the maximum m/z are skipped below.
        var sampleStop = minMz + intervalLength * sampleWindow;
        var sampleStart = sampleStop - intervalLength;

        var scores = new List<ScorePair>();
        // With the defaults, k runs 0.75, 0.7525, … up to 1.33, about 233 steps; repeated addition
        // can drift the last step.
        for (var k = startK; k <= stopK; k += stepK)
        {
            Dictionary<int, long> bins = [];
            double metric = 0;
            for (var i = 0; i < count; i++)
            {
                var ion = workSet[i];
                if (ion.Mz < sampleStart || ion.Mz >= sampleStop)
                    continue;

                // it does some crazy stuff, but effectively theoretical charge
                var tentativeMass = mzToMass(ion.Mz, Math.Floor(ion.RawCharge / k + 0.5));
                // The charge above is RawCharge / k rounded half up, e.g. 10.4 at k = 1.04 gives
                // 10.
                var bin = binIndex(tentativeMass);

                if (!bins.ContainsKey(bin))
                    bins[bin] = 1; //pretty slow, but should be ok, its only a level of abstraction defined once
                else
                    bins[bin]++;
            }
            // Squared counts reward clustering: 4 ions in one bin score 16, the same 4 spread over
            // 4 bins score 4.
            foreach (var kvp in bins)
                metric += kvp.Value * kvp.Value;

            scores.Add(new ScorePair(k * chargeToSlope, metric));
        }
        // Score i is lowered by i × (last − first) / count, tilting out a steady rise or fall
        // across the k range before the peak is searched.
        var linearPerturb = (scores[^1].Score - scores[0].Score) / scores.Count;
        for (var i = 0; i < scores.Count; i++)
            scores[i] = new ScorePair(scores[i].Coefficient, scores[i].Score - i * linearPerturb);
        return scores;
    }

    /// <summary>
    /// Needs at least boxcarSize scores, otherwise the search loop never runs and the neighbour
    /// indexes below go out of range.
    /// </summary>
    public static double FindCoefficient(List<ScorePair> scores, int boxcarSize = 9)
    {
        var scoresSingle = scores.Select(x => Convert.ToSingle(x.Score)).ToArray();
        var win = GetWindow(boxcarSize);
        var rslt = DirectFullConvolve(scoresSingle, win);

        var maxIdx = 0;
        var currentMax = float.MinValue;
        // Full-convolution index i averages scores[i − boxcarSize + 1 .. i]; this range keeps only
        // windows lying wholly inside the scores.
        for (var i = boxcarSize - 1; i < rslt.Length - boxcarSize + 1; i++)
            if (rslt[i] > currentMax)
            {
                currentMax = rslt[i];
                maxIdx = i;
            }
        // The window ending at maxIdx is centred on score maxIdx − boxcarSize / 2, e.g. 20 − 4 =
        // 16 for size 9.
        var start = maxIdx - boxcarSize / 2;
        // Smoothed values of the neighbouring windows are paired with the coefficients at those
        // windows' centres.
        var (a, b, c) = MathUtility.FitQuadraticToThreePoints(scores[start - 1].Coefficient, scores[start].Coefficient,
            scores[start + 1].Coefficient,
            rslt[maxIdx - 1], rslt[maxIdx], rslt[maxIdx + 1]);

        // Vertex of a·x² + b·x + c, a peak position that can fall between grid coefficients.
        return -b / (2 * a);
    }

    private static float[] DirectFullConvolve(float[] a, float[] b)
    {
        var RTot = a.Length + b.Length - 1;
        var r = new float[RTot];

        // <https://en.wikipedia.org/wiki/Convolution>
        for (var i = 0; i < RTot; i++)
        {
            // Limits j so both a[i − j] and b[j] stay in range; the result has a.Length + b.Length
            // − 1 entries.
            var minbIdx = Math.Max(0, i - (a.Length - 1));
            var maxbIdx = Math.Min(b.Length - 1, i);
            for (var j = minbIdx; j <= maxbIdx; j++)
                r[i] += a[i - j] * b[j];
        }

        return r;
    }

    /// <summary>
    /// Equal weights summing to 1, so convolving with them gives a moving average.
    /// </summary>
    private static float[] GetWindow(int count)
    {
        var res = new float[count];
        for (var i = 0; i < count; i++)
            res[i] = (float)1.0 / count;
        return res;
    }

    private double mzToMass(double mz, double charge)
    {
        return (mz - 1.007825) * charge;
    }

    private int binIndex(double mass)
    {
        // e.g. mass 1000.04 gives (int)10001.4 = 10001; the cast truncates toward zero.
        return (int)(mass * binDensity + 1);
    }
}

public record ScorePair(double Coefficient, double Score);

record AutoCalIon(double Mz, double RawCharge);
