/*
 * Estimates a noise baseline and noise level along the m/z axis of a spectrum whose m/z values are
 * sorted ascending. Overlapping windows of WindowSize m/z are sampled every RecalculationDistance,
 * starting at the range's low end. For each window, the intensities inside it are turned into a
 * cumulative histogram with N_BINS thresholds centred on the median. That histogram is smoothed
 * and differentiated: the steepest rise gives the baseline, and the width of that rise gives the
 * level. The results are returned as a SampledNoise whose m/z points are the window midpoints.
 */
using System;
using Welveza.MassSpectrometry;
using MathNet.Numerics.Statistics;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.SpectralProcessing;

public class NoiseCalculator : INoiseCalculator
{
    public double WindowSize{ get; }
    public double RecalculationDistance{ get;  }
    /// <summary>
    /// These belong to each instance, so every instance keeps its own bin count.
    /// </summary>
    private readonly int N_BINS;
    /// <summary>
    /// Index of the threshold that sits exactly on the window median; integer division, so 100 bins
    /// gives 50 and 101 bins also gives 50.
    /// </summary>
    private readonly int N_BINS_DIV_2;

    public NoiseCalculator(double windowSize, double recalculationDistance, int numberOfBins = 100)
    {
        WindowSize = windowSize;

        RecalculationDistance = recalculationDistance;

        N_BINS = numberOfBins;
        N_BINS_DIV_2 = numberOfBins / 2;
    }

    public ISampledNoise CalculateNoise(IMzIntensityData spectrum)
    {
        if (spectrum is null)
        {
            throw new ArgumentNullException(nameof(spectrum));
        }

        return fill_noise_arrays(spectrum.GetMz(), spectrum.GetIntensity(), spectrum.FirstMz, spectrum.LastMz);
    }

    public ISampledNoise CalculateNoise(double[] mz, double[] intensity)
    {
        if (mz is null)
        {
            throw new ArgumentNullException(nameof(mz));
        }

        if (intensity is null)
        {
            throw new ArgumentNullException(nameof(intensity));
        }

        // Takes the first and last m/z values as the range, so this overload relies on the m/z
        // array being sorted ascending.
        return fill_noise_arrays(mz, intensity, mz[0], mz[mz.Length - 1]);
    }

    public ISampledNoise CalculateNoise(double[] mz, double[] intensity, double startMz, double endMz)
    {
        if (mz is null)
        {
            throw new ArgumentNullException(nameof(mz));
        }

        if (intensity is null)
        {
            throw new ArgumentNullException(nameof(intensity));
        }

        return fill_noise_arrays(mz, intensity, startMz, endMz);
    }

    private ISampledNoise fill_noise_arrays(double[] mz, double[] intensity, double range_low_mz, double range_high_mz)
    {
        double windowDistance = WindowSize;
        double recalculationDistance = RecalculationDistance;

        // Number of sampled windows; for example a range of 400 to 2000 with a recalculation
        // distance of 100 gives ceil(16) = 16 samples, and a zero-width range gives none.
        int maxArraySize = (int)Math.Ceiling((range_high_mz - range_low_mz) / recalculationDistance);

        double[] mzArray = new double[maxArraySize];
        double[] noise_level = new double[maxArraySize];
        double[] noise_baseline = new double[maxArraySize];

        double mz_low = range_low_mz;
        double mz_high = range_low_mz + windowDistance;

        for (int i = 0; i < maxArraySize; i++)
        {
            double currentNoise, currentBaseline;

            guess_noise_level(out currentNoise, out currentBaseline, mz_low, mz_high, mz.Length, mz, intensity);

            noise_level[i] = currentNoise;
            noise_baseline[i] = currentBaseline;
            // Each sample is placed at the midpoint of its window, including windows that were
            // clipped at the top of the range.
            mzArray[i] = (mz_high + mz_low) / 2;

            mz_low += recalculationDistance;
            mz_high = mz_low + windowDistance;

            // Clipping only applies from the second window on; the first window's upper edge is
            // range_low_mz + WindowSize as set before the loop.
            if (mz_high > range_high_mz)
            {
                mz_high = range_high_mz;
            }
        }

        return new SampledNoise(mzArray, noise_baseline, noise_level);
    }

    private void guess_noise_level(out double noise_baseline, out double noise_level, double mz_low,
        double mz_high,
        int length, double[] spectrum_mz, double[] spectrum_intensities)
    {
        //get the points in the window
        int start_index = point_from_mz(mz_low, length, spectrum_mz);
        // point_from_mz returns an insertion point when there is no exact match, so end_index can
        // be the first point above mz_high or equal to length; the clamps below keep both indices
        // inside the array.
        int end_index = point_from_mz(mz_high, length, spectrum_mz);

        if (end_index > length - 1)
        {
            end_index = length - 1;
        }

        if (start_index < 0)
        {
            start_index = 0;
        }

        // Inclusive count: start 3 and end 7 copy five intensities.
        int array_length = 1 + (end_index - start_index);
        var points_in_window = new double[array_length];


        Array.Copy(spectrum_intensities, start_index, points_in_window, 0, array_length);

        var noise_median = Statistics.Median(points_in_window);
        var standard_deviation = Statistics.StandardDeviation(points_in_window);

        int i;
        int j;
        var bin_width = 1.0;

        // Thresholds are spaced so the N_BINS of them span median ± 2 standard deviations; for
        // example sd 50 with 100 bins gives a width of 2. A NaN deviation leaves the width at 1.
        if (!double.IsNaN(standard_deviation))
        {
            bin_width = standard_deviation * (4.0 / N_BINS);
        }

        var below_intensity = new double[N_BINS];

        for (i = 0; i < N_BINS; i++)
        {
            below_intensity[i] = 0;
            // Threshold for bin i; with median 40, width 2 and 100 bins, bin 0 sits at -60 and is
            // clamped to 0, bin 50 sits at 40 and bin 99 at 138.
            var value_range = noise_median + (i - N_BINS_DIV_2) * bin_width;
            if (value_range < 0)
            {
                value_range = 0;
            }

            for (j = start_index; j <= end_index; j++)
            {
                // A strict less-than, so below_intensity becomes a cumulative count that never
                // decreases as i rises.
                if (spectrum_intensities[j] < value_range)
                {
                    below_intensity[i]++;
                }
            }
        }


        // Five passes of a width-5 boxcar, so each bin ends up influenced by neighbours up to ten
        // bins away.
        for (i = 0; i < 5; i++)
        {
            boxcar_smooth(below_intensity, N_BINS, 5);
        }

        var derivative = new double[N_BINS];


        // Central difference; the first and last bins keep a derivative of 0.
        for (i = 1; i < N_BINS - 1; i++)
        {
            derivative[i] = (below_intensity[i + 1] - below_intensity[i - 1]) / 2.0f;
        }

        // The largest derivative marks the threshold where the cumulative count rises fastest,
        // meaning where intensities are most crowded.
        get_both_maxes(0, N_BINS - 1, derivative, out var max_derivative, out var max_derivative_index);

        var count_above_max = 0;
        // Counts the bins whose slope exceeds half the peak slope, which measures how wide that
        // crowded band is in bins.
        for (i = 0; i < N_BINS; i++)
        {
            if (derivative[i] > 0.5 * max_derivative)
            {
                count_above_max++;
            }
        }


        // Converts the peak index back to an intensity using the same formula as the thresholds
        // but without the zero clamp, so this value can come out negative.
        noise_baseline = noise_median + bin_width * (max_derivative_index - N_BINS_DIV_2);
        noise_level = noise_baseline + bin_width * count_above_max;
    }

    /*---------------------------------------------------------------------------
                    The following code is used to calculate the noise
                    level.  We want to give the calling program a single
                    value for the noise level for a chuck of spectrum.  This
                    algorithm calculates the noise level using the baseline
                    noise level, and scaled standard deviation.
            ---------------------------------------------------------------------------*/

    private static void boxcar_smooth(double[] array, int data_size, int boxcar_width)
    {
        int i;
        int j;
        var smooth_array = new double[data_size];

        var half_width = boxcar_width / 2;
        // For an odd width, one_point is 0 and the window is i-2..i+2 when the width is 5; for an
        // even width such as 4 it becomes 1, giving i-1..i+2.
        var one_point = 1 - boxcar_width % 2;

        for (i = 0; i < data_size; i++)
        {
            var start_index = i - half_width + one_point;
            if (start_index < 0)
            {
                start_index = 0;
            }

            var end_index = i + half_width;
            if (end_index > data_size - 1)
            {
                end_index = data_size - 1;
            }

            double sum = 0;
            for (j = start_index; j <= end_index; j++)
            {
                sum += array[j];
            }

            // Divides by the number of points actually summed, so near the edges the average uses
            // a shorter, clipped window.
            sum /= (end_index - start_index) + 1;

            smooth_array[i] = sum;
        }

        // Smoothed values are written back only after every average has been computed, so each
        // average uses unsmoothed neighbours.
        for (i = 0; i < data_size; i++)
        {
            array[i] = smooth_array[i];
        }
    }

    private static int point_from_mz(double mz, int length, double[] spectrum_mz)
    {
        // Array.BinarySearch needs spectrum_mz sorted ascending; on a miss, its complement is the
        // index of the first larger element.
        int ret_val = Array.BinarySearch(spectrum_mz, mz);
        if (ret_val >= 0)
        {
            return ret_val;
        }

        return ~ret_val;
    }

    private static void get_both_maxes(int start_index, int last_index, double[] data, out double max_value, out int max_index)
    {
        var temp_max = data[start_index];
        var temp_index = start_index;
        // The loop stops before last_index, so the final bin is never compared.
        for (var i = start_index + 1; i < last_index; i++)
        {
            if (data[i] > temp_max)
            {
                temp_index = i;
                temp_max = data[i];
            }
        }

        max_value = temp_max;
        max_index = temp_index;
    }
}
