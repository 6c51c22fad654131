/*
 * Matches two sequences of values within a tolerance by walking both at once, like a merge; both
 * must be in ascending order for the walk to find every match. The sign of
 * Tolerance.IsWithinTolerance picks the step. A negative result advances the theoretical, a
 * positive one advances the observation, and zero records a match and then scans forward for each
 * further observation in tolerance. The observation cursor stays put after a match, so the next
 * theoretical can pair with the same observations. The overloads differ only in what they return:
 * index pairs, placeholder objects built eagerly or lazily, or the original items mapped to
 * numbers by caller functions.
 */
using System;
using System.Collections.Generic;

namespace Welveza.Tools;

/// <summary>
/// A matched theoretical item and observation item, as produced by the generic overload.
/// </summary>
public struct OrderedMatchReferencePair<TTheo, TObs>
{
    public OrderedMatchReferencePair(TTheo theoretical, TObs observation)
    {
        Theoretical = theoretical;
        Observation = observation;
    }
    public TTheo Theoretical { get; }
    public TObs Observation { get; }
}

/// <summary>
/// Positions of one match within the theoretical and observation arrays.
/// </summary>
public struct OrderedMatchIndexPair
{
    public OrderedMatchIndexPair(int theoreticalIndex, int observationIndex)
    {
        TheoreticalIndex = theoreticalIndex;
        ObservationIndex = observationIndex;
    }
    public int TheoreticalIndex { get; }
    public int ObservationIndex { get; }
}

public static class OrderedMatchingUtility
{

    //https://stackoverflow.com/questions/28116162/can-two-sorted-lists-in-c-sharp-be-combined-zipped-together-in-one-pass

    /// <summary>
    /// Performs an ordered match between two lists, where the theoreticals are a subset of the observations
    /// Basically the same as a cartesian product because of the observations
    /// </summary>
    /// <param name="theoreticals"></param>
    /// <param name="observations"></param>
    /// <param name="tolerance"></param>
    /// <returns></returns>
    public static IEnumerable<OrderedMatchIndexPair> OrderedMatching(
        double[] theoreticals,
        double[] observations,
        ITolerance tolerance)
    {
        if (theoreticals == null) throw new ArgumentNullException(nameof(theoreticals));
        if (observations == null) throw new ArgumentNullException(nameof(observations));

        var output = new List<OrderedMatchIndexPair>();

        var theoIndex = 0;
        var observationIndex = 0;
        // Stops as soon as either array is exhausted, so an empty array on either side yields no
        // pairs.
        while (theoIndex < theoreticals.Length && observationIndex < observations.Length)
        {
            var comparison = Tolerance.IsWithinTolerance(
                theoreticals[theoIndex],
                observations[observationIndex],
                tolerance);
            if (comparison < 0)
            {
                theoIndex++;
            }
            else if (comparison > 0)
            {
                observationIndex++;
            }
            else
            {
                output.Add(new OrderedMatchIndexPair(theoIndex, observationIndex));
                // The forward scan stops at the first observation out of tolerance and leaves
                // observationIndex unchanged. Example: if each of two theoreticals is within
                // tolerance of both of two observations, the pairs are (0,0), (0,1), (1,0), (1,1).
                for (var subIndex = observationIndex + 1;
                     subIndex < observations.Length && Tolerance.IsWithinTolerance(
                         theoreticals[theoIndex],
                         observations[subIndex],
                         tolerance) == 0;
                     subIndex++)

                {
                    output.Add(new OrderedMatchIndexPair(theoIndex, subIndex));
                }

                // Only the theoretical moves on after a match; the observations just matched stay
                // available to it.
                theoIndex++;
            }
        }

        return output;
    }

    public static IEnumerable<object> OrderedMatching(
        IEnumerable<double> theoreticals,
        double[] observations,
        ITolerance tolerance)
    {
        if (theoreticals == null) throw new ArgumentNullException(nameof(theoreticals));
        if (observations == null) throw new ArgumentNullException(nameof(observations));

        // The theoretical side is walked by hand with its enumerator, so a sequence of any length
        // is read only as far as the matching needs.
        var theo = theoreticals.GetEnumerator();
        var output = new List<object>();
        // An empty theoretical sequence returns the empty list before any comparison.
        if (!theo.MoveNext())
        {
            return output;
        }
        var observationIndex = 0;
        // The loop is bounded by the observations. When the theoreticals run out, the method
        // returns from inside the loop wherever MoveNext fails.
        while (observationIndex < observations.Length)
        {
            var comparison = Tolerance.IsWithinTolerance(theo.Current, observations[observationIndex], tolerance);
            if (comparison < 0)
            {
                if (!theo.MoveNext())
                {
                    return output;
                }
            }
            else if (comparison > 0)
            {
                observationIndex++;
            }
            else
            {
                // One fresh object per match, so only the number of results carries information.
                output.Add(new object());
                for (var subIndex = observationIndex + 1;
                     subIndex < observations.Length 
                     && Tolerance.IsWithinTolerance(theo.Current, observations[subIndex], tolerance) == 0;
                     subIndex++)
                {
                    output.Add(new object());
                }
                // After a match only the theoretical advances, as in the array overload, and
                // running out of theoreticals ends the walk.
                if (!theo.MoveNext())
                {
                    return output;
                }
            }
        }
        return output;
    }

    public static IEnumerable<OrderedMatchReferencePair<TTheo, TObs>> OrderedMatching<TTheo, TObs>(
        IEnumerable<TTheo> theoreticals,
        TObs[] observations,
        ITolerance tolerance,
        Func<TTheo, double> theoreticalMap,
        Func<TObs, double> observationMap)
    {
        if (theoreticals == null) throw new ArgumentNullException(nameof(theoreticals));
        if (observations == null) throw new ArgumentNullException(nameof(observations));

        // The map functions run again for the same item on every comparison, so they are called
        // many times per item and must give the same number each time.
        var theo = theoreticals.GetEnumerator();
        var output = new List<OrderedMatchReferencePair<TTheo, TObs>>();
        if (!theo.MoveNext())
        {
            return output;
        }
        var observationIndex = 0;
        while (observationIndex < observations.Length)
        {
            // A null map throws only here, once both sides are non-empty.
            var comparison = Tolerance.IsWithinTolerance(theoreticalMap.Invoke(theo.Current), 
                observationMap.Invoke(observations[observationIndex]), tolerance);
            if (comparison < 0)
            {
                if (!theo.MoveNext())
                {
                    return output;
                }
            }
            else if (comparison > 0)
            {
                observationIndex++;
            }
            else
            {
                // Each pair holds the current theoretical item and the observation item themselves
                // rather than their positions.
                output.Add(new OrderedMatchReferencePair<TTheo, TObs>(theo.Current, observations[observationIndex]));
                for (var subIndex = observationIndex + 1;
                     subIndex < observations.Length 
                     && Tolerance.IsWithinTolerance(theoreticalMap.Invoke(theo.Current), observationMap.Invoke(observations[subIndex]), tolerance) == 0;
                     subIndex++)
                {
                    output.Add(new OrderedMatchReferencePair<TTheo, TObs>(theo.Current, observations[subIndex]));
                }
                // Advances to the next theoretical after the forward scan, leaving
                // observationIndex where the first match was found.
                if (!theo.MoveNext())
                {
                    return output;
                }
            }
        }
        return output;
    }

    public static IEnumerable<object> OrderedMatching_Yield(
        IEnumerable<double> theoreticals,
        double[] observations,
        ITolerance tolerance)
    {
        // Being an iterator, this method runs nothing, not even these null checks, until
        // enumeration starts. Stopping enumeration early stops the walk.
        if (theoreticals == null) throw new ArgumentNullException(nameof(theoreticals));
        if (observations == null) throw new ArgumentNullException(nameof(observations));

        var theo = theoreticals.GetEnumerator();
        if (!theo.MoveNext())
        {
            yield break;
        }
        var observationIndex = 0;
        while (observationIndex < observations.Length)
        {
            var comparison = Tolerance.IsWithinTolerance(theo.Current, observations[observationIndex], tolerance);
            if (comparison < 0)
            {
                if (!theo.MoveNext())
                {
                    yield break;
                }
            }
            else if (comparison > 0)
            {
                observationIndex++;
            }
            else
            {
                // Each match is produced on demand, so the caller can count results without
                // building a list.
                yield return new object();
                for (var subIndex = observationIndex + 1;
                     subIndex < observations.Length 
                     && Tolerance.IsWithinTolerance(theo.Current, observations[subIndex], tolerance) == 0;
                     subIndex++)
                {
                    yield return new object();
                }
                if (!theo.MoveNext())
                {
                    yield break;
                }
            }
        }
    }
}
