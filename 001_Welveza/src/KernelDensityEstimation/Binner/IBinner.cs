/*
 * Contract for adding kernels, each scaled by an intensity defaulting to 1, and reading binned x
 * and y arrays.
 */
using Welveza.KernelDensityEstimation.Kernels;

namespace Welveza.KernelDensityEstimation.Binner
{
    public interface IBinner
    {
        void BinKernel(IKernel kernel, double intensity = 1);

        double[] GetXValues();

        double[] GetYValues();
    }
}
