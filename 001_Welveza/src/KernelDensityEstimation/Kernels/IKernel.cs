/*
 * Contract for a kernel with a center, a density at x scaled by intensity, and cutoff and bounds
 * taking a sigma.
 */
namespace Welveza.KernelDensityEstimation.Kernels
{
    public interface IKernel
    {
        double Center { get; }

        double Density(double x, double intensity = 1d);

        double GetCutoff(double sigma);

        double GetUpperBound(double sigma);

        double GetLowerBound(double sigma);
    }
}
