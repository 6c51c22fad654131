#nullable enable
using Welveza.KernelDensityEstimation.Binner;
using Welveza.KernelDensityEstimation.Kernels;
using System;
using System.Collections.Generic;

namespace Welveza.KernelDensityEstimation
{
    public static class KdeCreator
    {
        /// <summary>
        /// Builds a Gaussian KDE on a fixed-step grid that reaches cutOffSigma bandwidths past the
        /// smallest and largest data values.
        /// </summary>
        public static KdeData CreateKde(double[] data, double? bandwidth = null, bool normalizeByDatapoints = true, double cutOffSigma = 4)
        {
            (var stdDev, var min, var max) = GetStats(data);

            // Needs at least two points; with one point the variance divides by zero and the
            // standard deviation comes out NaN. Identical values give a zero bandwidth, and both
            // cases give an empty KDE.
            bandwidth ??= SilvermanBandwidth(stdDev, data.Length);

            var kernelFunction = (double x) => new NormalKernel(x, bandwidth.Value);

            var lowerBound = kernelFunction(min).GetLowerBound(cutOffSigma);
            var upperBound = kernelFunction(max).GetUpperBound(cutOffSigma);
            // The step is the smaller of one hundredth of the range and 0.15 standard deviations,
            // giving at least about 100 bins; data with no spread (identical values or a single
            // point) take one hundredth of the range.
            var binner = new FixedSampleRateBinner(Math.Min((upperBound - lowerBound) / 100, stdDev > 0 ? stdDev * 3 / 20 : double.MaxValue), lowerBound, upperBound, cutOffSigma);

            return CreateKde(data, binner, kernelFunction, normalizeByDatapoints);
        }

        /// <summary>
        /// https://en.wikipedia.org/wiki/Kernel_density_estimation#A_rule-of-thumb_bandwidth_estimator
        /// </summary>
        private static double SilvermanBandwidth(double sd, int totalLength)
        {
            var iqr = 1.35 * sd;
            // Since iqr / 1.35 equals sd, this is 0.9·sd·n^(-1/5); for sd 2 and n 32 it gives 0.9.
            return 0.9 * Math.Min(sd, iqr / 1.35) * Math.Pow(totalLength, -1.0 / 5);
        }

        /// <summary>
        /// Helper function to get faster std on array
        /// Returns StdDev, Min, Max
        /// </summary>
        private static Tuple<double, double, double> GetStats(double[] data)
        {
            double min = double.MaxValue;
            double max = double.MinValue;
            int n = 0;
            double avg = 0.0;
            double M2 = 0.0;

            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] < min)
                {
                    min = data[i];
                }
                if (data[i] > max)
                {
                    max = data[i];
                }

                n++;
                // Welford's running update: one pass, numerically stable mean and M2.
                double delta = data[i] - avg;
                avg += delta / n;
                M2 += delta * (data[i] - avg);
            }

            return new Tuple<double, double, double>(Math.Sqrt(M2 / (n - 1)), min, max);
        }

        public static KdeData CreateKde<T>(ICollection<T> data, IBinner binner, Func<T, IKernel> kernelFunction, bool normalizeByDatapoints = true)
        {
            foreach (var item in data)
            {
                // Weighting each kernel by 1/Count makes the density integrate to about 1 instead
                // of to the point count.
                binner.BinKernel(kernelFunction(item), normalizeByDatapoints ? 1.0 / data.Count : 1.0);
            }

            return new KdeData(binner.GetXValues(), binner.GetYValues());
        }
    }

    public record KdeData(double[] X, double[] Y);
}
