/*
 * Smooths a series by correlating it with a normalized Gaussian kernel. BuildKernel must run
 * before GaussianFilter1d, because the kernel field starts null. Positions past either end take
 * the nearest end sample.
 */
using Welveza.Tools;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;

namespace Welveza.I2MS.Transients
{
    public class GaussianFilter
    {
        internal double[] gaussian_kernel1d;
        
        public void BuildKernel(double sigma = 2.5)
        {
            // The radius is 4 sigma rounded: the default 2.5 gives (int)10.5 = 10, so the kernel
            // has 21 weights.
            int lw = (int)(4.0 * sigma + 0.5);
            gaussian_kernel1d = _gaussian_kernel1d(sigma, lw);
        }

        public double[] GaussianFilter1d(double[] data)
        {
            return Corrlation1dNearest(data, gaussian_kernel1d);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static double[] _gaussian_kernel1d(double sigma, int radius)
        {
            var ss = sigma * sigma;
            var kernel = new double[2 * radius + 1];
            for (int i = -radius; i <= radius; i++)
            {
                // Weights are exp(-i²/(2σ²)), which is 1 at the centre before normalizing.
                kernel[i + radius] = Math.Exp(-0.5 / ss * Math.Pow(i, 2));
            }

            // Dividing by the sum makes the weights total 1, so a constant input comes out
            // unchanged.
            var phisum = kernel.Sum();
            for (int i = 0; i < kernel.Length; i++)
            {
                kernel[i] /= phisum;
            }

            return kernel;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double[] Corrlation1dNearest(Span<double> larger, Span<double> smaller)
        {
            // Expects an odd kernel length; 21 weights give half = 10, covering offsets -10 to 10.
            int lengthL = larger.Length, half = (smaller.Length - 1) / 2;
            var result = new double[lengthL];

            for (int i = 0; i < lengthL; i++)
            {
                for (int k = -half; k <= half; k++)
                {
                    // Out-of-range neighbours repeat the first or last sample, so a flat edge
                    // stays flat instead of sagging toward zero.
                    if (i + k >= lengthL)
                    {
                        result[i] += larger[larger.Length - 1] * smaller[k+half]; //instead of 0, note this
                    }
                    else if (i + k < 0)
                    {
                        result[i] += larger[0] * smaller[k + half]; //instead of 0, note this
                    }
                    else
                    {
                        result[i] += larger[i + k] * smaller[k + half];
                    }
                }
            }

            return result;
        }
    }
}
