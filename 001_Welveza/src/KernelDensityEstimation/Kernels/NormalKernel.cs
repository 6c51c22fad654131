/*
 * Wraps a normal distribution as a kernel that exposes its centre, its density and symmetric
 * bounds a given number of standard deviations from the centre.
 */
using MathNet.Numerics.Distributions;

namespace Welveza.KernelDensityEstimation.Kernels
{
    public class NormalKernel : IKernel
    {
        private Normal _dist;
        private double _center;
        private double _stdDev;

        public NormalKernel(double center, double sigma)
        {
            _dist = new Normal(center, sigma);
            _center = _dist.Mean;
            _stdDev = _dist.StdDev;
        }

        public double Center => _center;

        public double Density(double x, double intensity = 1)
        {
            return _dist.Density(x) * intensity;
        }

        public double GetCutoff(double sigma)
        {
            // The cutoff is the density at center + sigma·stdDev, and by symmetry the same value
            // holds at the lower bound.
            return _dist.Density(GetUpperBound(sigma));
        }

        public double GetUpperBound(double sigma)
        {
            return _center + _stdDev * sigma;
        }

        public double GetLowerBound(double sigma)
        {
            return _center - _stdDev * sigma;
        }
    }
}
