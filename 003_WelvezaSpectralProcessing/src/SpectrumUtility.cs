using System;
using System.Collections.Generic;
using System.Linq;
using Welveza.MassSpectrometry;
using System.Threading;

namespace Welveza.SpectralProcessing;

public static class SpectrumUtility
{
    /// <summary>
    /// Shifts *all* mz values in a given spectrum by specified ppm without consideration of original mz value.
    /// </summary>
    /// <param name="spectrum">Spectrum to shift</param>
    /// <param name="ppmShift">Amount to shift all m/z values by.</param>
    public static void ShiftPpm(this IMzSpectrum spectrum, double ppmShift)
    {
        // The number of mz values in the spectrum
        int length = spectrum.Length;
        double[] mz = spectrum.GetMz();

        for (int i = 0; i < length; i++)
        {
            // Multiplicative shift. Example: 10 ppm on 1000 adds 0.01. The array is modified in
            // place.
            mz[i] = ((ppmShift * 0.000001) * mz[i]) + mz[i];
        }
    }
    public static void ShiftAbsolute(this IMzSpectrum spectrum, double mzShift)
    {
        int length = spectrum.Length;
        double[] mz = spectrum.GetMz();

        for (int i = 0; i < length; i++)
        {
            // Shifts in place; it relies on GetMz returning the stored array.
            mz[i] = mzShift + mz[i];
        }
    }

    /// <summary>
    /// Merge multiple mz arrays into one array using a priority queue.
    /// </summary>
    /// <param name="mzIntensityDatas">mz arrays to merge</param>
    /// <returns>data backed by arrays which have been merged into one array.</returns>
    public static ICentroidSpectrum Merge(IList<ICentroidSpectrum> mzIntensityDatas, CancellationToken cancellationToken = default)
    {
        // Elements are (spectrum index, position), keyed by m/z; the queue always holds at most
        // one cursor per spectrum, which gives a k-way merge.
        var pq = new PriorityQueue<Tuple<int, int>, double>();
        // We will cache the arrays to minimize the time spent in the methods of ISpectrum
        var arrays = new ArrayCache[mzIntensityDatas.Count];

        bool hasResolution = true;

        for (int i = 0; i < mzIntensityDatas.Count; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (mzIntensityDatas[i].Length > 0)
            {
                double[] mz = mzIntensityDatas[i].GetMz();

                var intensity = mzIntensityDatas[i].GetIntensity();
                var resolution = mzIntensityDatas[i].GetResolution();
                if (resolution == null)
                {
                    hasResolution = false;
                }

                // Item1 - mzIntensityData, from which to take from
                // Item2 - index, into mz array to take
                pq.Enqueue(Tuple.Create(i, 0), mz[0]);
                arrays[i] = new ArrayCache(mz, intensity, resolution);
            }
        }

        // We are preemptively expanding mz array
        // since we will practically never have exact number
        // of isobaric peaks during merging.
        var initialMzLength = mzIntensityDatas.Sum(m => m.Length);
        var finalMzArray = new double[initialMzLength];
        var finalIntensityArray = new double[initialMzLength];
        // Without resolution in every spectrum the merged result carries none.
        var finalResolutionArray = hasResolution ? new double[initialMzLength] : null;
        var mergedIndex = 0;

        while (pq.Count > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var minIndex = pq.Dequeue();
            var mzAndIndex = minIndex.Item2;
            var spectra = mzIntensityDatas[minIndex.Item1];
            var sourceArrays = arrays[minIndex.Item1];

            finalMzArray[mergedIndex] = sourceArrays.Mz[mzAndIndex];
            finalIntensityArray[mergedIndex] = sourceArrays.Intensity[mzAndIndex];

            if (hasResolution && sourceArrays.Resolution != null && finalResolutionArray != null)
            {
                finalResolutionArray[mergedIndex] = sourceArrays.Resolution[mzAndIndex];
            }
            
            mergedIndex++;

            if (mzAndIndex + 1 < spectra.Length)
            {
                pq.Enqueue(Tuple.Create(minIndex.Item1, mzAndIndex + 1), sourceArrays.Mz[mzAndIndex + 1]);
            }
        }

        // The output is exactly the total length, and no peaks are combined here.
        return new CentroidSpectrum(finalMzArray, finalIntensityArray, finalResolutionArray, null);
    }


    /// <summary>
    /// Cached arrays to minimize allocation time
    /// </summary>
    private class ArrayCache
    {
        public ArrayCache(double[] mz, double[] intensity, double[]? resolution)
        {
            Mz = mz;
            Intensity = intensity;
            Resolution = resolution;
        }

        // The array of mz values
        public double[] Mz { get; }

        // The array of intensity values
        public double[] Intensity { get; }

        // The array of resolution values
        public double[]? Resolution { get; }
    }

    /// <summary>
    /// Strip off any zero values from the end of the given spectrum.
    /// </summary>  
    /// <param name="spectrum">The spectrum to be trimmed.</param>
    /// <param name="trimmingSize">
    ///		Zero points in spectra are trimmed off to the nearest non-zero point.
    ///		If *from* is the first zero point at the end of the spectrum, then
    ///		the first non-zero point is found by progressive leftward search for
    ///		a nonzero point.  If no nonzero point is found trimming_size points earlier
    ///		then no points are stripped away.
    /// </param>
    /// <returns>New spectrum with zero values trimmed from beginning and end of spectra</returns>
    public static IProfileSpectrum TrimZeros(this IProfileSpectrum spectrum, int trimmingSize = 1)
    {
        var mz = spectrum.GetMz();
        var intensity = spectrum.GetIntensity();

        return TrimMzSpectrum(mz, intensity, mz.Length, trimmingSize, spectrum.SampledNoise,
            spectrum.ScanRangeLow, spectrum.ScanRangeHigh);
    }

    internal static IProfileSpectrum TrimMzSpectrum(double[] mz, double[] intensity,
        int realArraySize, int trimmingSize,
        ISampledNoise? noise, double? scanRangeLow = null, double? scanRangeHigh = null)
    {
        if (realArraySize < 2)
        {
            throw new TopDownException("Spectrum too small to trim.");
        }

        var start = 0;

        //clip out leading zeroes
        if (intensity[start] <= 0)
        {
            // Stops one before the first positive point so the leading zero next to it is kept.
            while (start < realArraySize - 1 && (intensity[start + 1] <= 0))
            {
                start++;
            }
        }

        // Also true for a one-zero tail. Any spectrum whose points are all zero yields an empty
        // one.
        if (start == realArraySize - 1)
        {
            // All the points in the spectrum must be zero, so we return a completely zero spectrum.
            if (scanRangeLow != null && scanRangeHigh != null)
            {
                return new ProfileSpectrum(Array.Empty<double>(), Array.Empty<double>(), scanRangeLow.Value,
                    scanRangeHigh.Value, noise);
            }

            return new ProfileSpectrum(Array.Empty<double>(), Array.Empty<double>(), noise);
        }

        var count = 0;
        // Sized with two spare slots; only count entries are kept after the resize.
        var mzData = new double[realArraySize + 2];
        var intensityData = new double[realArraySize + 2];

        var previousTrimPoint = -1;
        var zeroBefore = true;

        for (var i = start; i < realArraySize; i++)
        {
            if (intensity[i] > 0)
            {
                if (zeroBefore)
                {
                    int trimPoint = i - 1;
                    // Keeps up to trimmingSize zeros before a rise, but never goes back over zeros
                    // already emitted after the previous peak.
                    while ((i - trimPoint <= trimmingSize) && (trimPoint > previousTrimPoint) &&
                           (intensity[trimPoint] <= 0) && (trimPoint >= start))
                    {
                        trimPoint--;
                    }

                    for (int w1 = trimPoint + 1; w1 < i; w1++)
                    {
                        mzData[count] = mz[w1];
                        intensityData[count] = intensity[w1];
                        count++;
                    }
                }

                mzData[count] = mz[i];
                intensityData[count] = intensity[i];
                count++;
                zeroBefore = false;
            }
            else
            {
                if (!zeroBefore)
                {
                    // Keeps up to trimmingSize zeros after a peak, and previousTrimPoint records
                    // the last one to avoid duplicates.
                    for (int i2 = i; i2 - i < trimmingSize && i2 < realArraySize && intensity[i2] <= 0; i2++)
                    {
                        mzData[count] = mz[i2];
                        intensityData[count] = intensity[i2];
                        previousTrimPoint = i2;
                        count++;
                    }
                }

                zeroBefore = true;
            }
        }

        Array.Resize(ref mzData, count);
        Array.Resize(ref intensityData, count);

        if (scanRangeLow != null && scanRangeHigh != null)
        {
            return new ProfileSpectrum(mzData, intensityData, scanRangeLow.Value, scanRangeHigh.Value, noise);
        }

        return new ProfileSpectrum(mzData, intensityData, noise);
    }
}
