/*
 * Builds a kernel density curve over slope values on an even grid. Each input slope adds kernel
 * densities to grid points outward from its own bin until the density drops below the cut-off.
 * Parallel workers add into the shared intensity array atomically.
 */
using Welveza.KernelDensityEstimation.Kernels;
using Welveza.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welveza.I2MS.Kernel
{
    public class KdeSlopeCreator
    {
        public KdeSlopeCreator(double sampleRate, IKernelFactory kernelFactory)
        {
            SampleRate = sampleRate;
            KernelFactory = kernelFactory;
        }

        public double SampleRate { get; }
        public IKernelFactory KernelFactory { get; }

        public Tuple<double[], double[]> Create(IList<double> slopes)
        {
            var cutoff = 0.01; // In absolute ion counts.

            double minSlope = slopes.Min();

            // Grid points span min to max inclusive: slopes 1.0 to 2.0 with step 0.1 give 11
            // points. An empty list throws from Min.
            int range = (int)((slopes.Max() - minSlope) / SampleRate) + 1;

            double[] newSlopes = new double[range];

            double[] intensities = new double[range];

            // Create new slopes
            Parallel.For(0, range, i =>
            {
                var slope = minSlope + i * SampleRate;
                newSlopes[i] = slope;
            });

            Parallel.ForEach(slopes, thisSlope =>
                {
                    IKernel kernel = KernelFactory.CreateKernel(thisSlope);

                    // The floor of the offset picks the bin at or below this slope, and the
                    // downward walk includes that bin.
                    var idx = (int)((thisSlope - minSlope) / SampleRate);

                    int j = idx;
                    for (; j >= 0; j--)
                    {
                        var diff = thisSlope - (idx - j) * SampleRate;

                        var density = kernel.Density(diff, thisSlope);
                        if (density < cutoff)
                        {
                            break;
                        }

                        // Several slopes can hit the same bin at once, hence the atomic add.
                        Utility.AtomicDoubleAdd(ref intensities[j], density);
                    }

                    // The upward walk starts one bin above, so no bin is counted twice for one
                    // slope.
                    for (j = idx + 1; j < newSlopes.Length; j++)
                    {
                        var diff = thisSlope + (j - idx) * SampleRate;
                        var density = kernel.Density(diff, thisSlope);

                        if (density < cutoff)
                        {
                            break;
                        }

                        Utility.AtomicDoubleAdd(ref intensities[j], density);
                    }
                });

            return new Tuple<double[], double[]>(newSlopes, intensities);
        }
    }
}
