/*
 * Measures and reshapes chromatograms stored as parallel time, intensity and optional scan arrays.
 * Peak figures are taken around the apex index that IndexOfMax returns for the intensities. Every
 * method that returns a chromatogram builds a new TimeScanIntensityData from fresh arrays and
 * reads its source through GetFullData.
 */
using Welveza.Tools;

namespace Welveza.SpectralProcessing;

public static class TimeScanIntensityExtensions
{
    /// <summary>
    /// Get the retention time for the highest intensity point in the chromatogram.
    /// </summary>
    /// <remarks>
    /// Will return 0 if the chromatogram is empty.
    /// </remarks>
    /// <param name="chromatogram"></param>
    /// <returns></returns>
    public static double GetApexRetentionTime(this ITimeScanIntensityData chromatogram)
    {
        var times = chromatogram.GetTimes();

        if (!times.Any())
        {
            return 0;
        }

        var apexIndex = chromatogram.GetApexIndex();
        return times[apexIndex];
    }

    public static double GetApexHeight(this ITimeScanIntensityData chromatogram)
    {
        var intensities = chromatogram.GetIntensities();
        var apexIndex = chromatogram.GetApexIndex();
        return intensities[apexIndex];
    }

    public static int GetApexIndex(this ITimeScanIntensityData chromatogram)
    {
        return chromatogram.GetIntensities().IndexOfMax(x => x);
    }

    /// <summary>
    /// Walks outward from the apex to the first point on each side that falls below half the apex
    /// intensity, falling back to the first or last index, and returns the time between those
    /// points. Example: intensities 1,4,10,6,2 give a half maximum of 5, index 1 on the left and
    /// index 4 on the right, so the result is times[4]-times[1]. halfMaxRight holds the left index
    /// and halfMaxLeft the right one.
    /// </summary>
    public static double GetFullWidthHalfMax(this ITimeScanIntensityData chromatogram)
    {
        var indexOfMax = chromatogram.GetApexIndex();
        var intensities = chromatogram.GetIntensities();
        var halfMaximum = intensities[indexOfMax] / 2;

        var halfMaxRight = 0;
        var halfMaxLeft = intensities.Length - 1;

        for (var i = indexOfMax - 1; i >= 0; i--)
        {
            if (!(intensities[i] < halfMaximum))
            {
                continue;
            }

            halfMaxRight = i;
            break;
        }

        for (var i = indexOfMax + 1; i < intensities.Length; i++)
        {
            if (!(intensities[i] < halfMaximum))
            {
                continue;
            }

            halfMaxLeft = i;
            break;
        }

        var times = chromatogram.GetTimes();

        return times[halfMaxLeft] - times[halfMaxRight];
    }

    public static ITimeScanIntensityData GetSlice(this ITimeScanIntensityData chromatogram, double retentionTimeStart,
        double retentionTimeEnd)
    {
        // Both bounds are inclusive and points keep their order. A chromatogram without scan
        // numbers yields an empty scan array in the slice, not null.
        var copy = chromatogram.GetFullData();

        var intensities = new List<double>();
        var retentionTimes = new List<double>();
        var scanNumbers = new List<int>();

        for (var i = 0; i < chromatogram.Length; i++)
        {
            if (copy.Times[i] >= retentionTimeStart && copy.Times[i] <= retentionTimeEnd)
            {
                intensities.Add(copy.Intensities[i]);
                retentionTimes.Add(copy.Times[i]);

                if (copy.Scans != null)
                {
                    scanNumbers.Add(copy.Scans[i]);
                }
            }
        }

        return new TimeScanIntensityData(retentionTimes.ToArray(), scanNumbers.ToArray(), intensities.ToArray(),
            chromatogram.TraceType);
    }

    public static ITimeScanIntensityData GetSliceByIndex(this ITimeScanIntensityData chromatogram, int startIndex,
        int endIndex)
    {
        // Requires 0 <= startIndex < endIndex < Length, so every slice has at least two points.
        // The end index is inclusive: 2 and 4 give three points.
        if (endIndex >= chromatogram.Length || endIndex <= startIndex)
        {
            throw new ArgumentException(nameof(endIndex));
        }

        if (startIndex < 0 || startIndex >= endIndex)
        {
            throw new ArgumentException(nameof(startIndex));
        }

        var copy = chromatogram.GetFullData();

        var intensities = new List<double>();
        var retentionTimes = new List<double>();
        var scanNumbers = new List<int>();

        for (var i = startIndex; i <= endIndex; i++)
        {
            intensities.Add(copy.Intensities[i]);
            retentionTimes.Add(copy.Times[i]);

            if (copy.Scans != null)
            {
                scanNumbers.Add(copy.Scans[i]);
            }
        }

        return new TimeScanIntensityData(retentionTimes.ToArray(), scanNumbers.ToArray(), intensities.ToArray(),
            chromatogram.TraceType);
    }

    public static ITimeScanIntensityData GetSlice(this ITimeScanIntensityData chromatogram, int scanStart, int scanEnd)
    {
        var copy = chromatogram.GetFullData();

        // Slicing by scan range needs scan numbers. Both bounds are inclusive and points keep
        // their order.
        if (copy.Scans == null)
        {
            throw new NotImplementedException("Chromatogram does not contain scan numbers.");
        }

        var intensities = new List<double>();
        var retentionTimes = new List<double>();
        var scanNumbers = new List<int>();

        for (var i = 0; i < chromatogram.Length; i++)
        {
            if (copy.Scans[i] >= scanStart && copy.Scans[i] <= scanEnd)
            {
                intensities.Add(copy.Intensities[i]);
                retentionTimes.Add(copy.Times[i]);
                scanNumbers.Add(copy.Scans[i]);
            }
        }

        return new TimeScanIntensityData(retentionTimes.ToArray(), scanNumbers.ToArray(), intensities.ToArray(),
            chromatogram.TraceType);
    }

    /// <summary>
    /// Sums trapezoids between neighbouring points in array order. Example: times 0,1,3 with
    /// intensities 2,4,0 give 3 + 4 = 7. Fewer than two points give 0.
    /// </summary>
    public static double GetTrapezoidArea(this ITimeScanIntensityData chromatogram)
    {
        var times = chromatogram.GetTimes();
        var intensities = chromatogram.GetIntensities();

        var area = 0.0d;

        for (var i = 1; i < chromatogram.Length; i++)
        {
            var deltaTime = times[i] - times[i - 1];
            var meanIntensity = (intensities[i] + intensities[i - 1]) / 2.0d;
            area += meanIntensity * deltaTime;
        }

        return area;
    }

    public static ITimeScanIntensityData Concat(this ITimeScanIntensityData chromatogram1,
        ITimeScanIntensityData chromatogram2)
    {
        var copy1 = chromatogram1.GetFullData();
        var copy2 = chromatogram2.GetFullData();

        var times = GetConcatArray(copy1.Times, copy2.Times);
        var intensities = GetConcatArray(copy1.Intensities, copy2.Intensities);
        // Scans are kept only when both inputs have them. Otherwise the result has null scan
        // numbers and its points are ordered by time.
        var scans = copy1.Scans != null && copy2.Scans != null
            ? GetConcatArray(copy1.Scans, copy2.Scans)
            : null;

        if (scans != null)
        {
            // The scans are cloned as a second key array because Array.Sort reorders its keys as
            // well as its items. Sorting the clone puts times in scan order, then sorting scans
            // itself puts intensities in the same order, so all three arrays end up in scan order.
            var scanKeys = (int[])scans.Clone();
            Array.Sort(scanKeys, times);
            Array.Sort(scans, intensities);
        }
        else
        {
            Array.Sort(times, intensities);
        }

        return new TimeScanIntensityData(times, scans, intensities, chromatogram1.TraceType);
    }

    private static T[] GetConcatArray<T>(T[] array1, T[] array2)
    {
        var concatArray = new T[array1.Length + array2.Length];
        array1.CopyTo(concatArray, 0);
        array2.CopyTo(concatArray, array1.Length);
        return concatArray;
    }
}
