namespace Welveza.I2MS.Kernel
{
    using Welveza.KernelDensityEstimation.Kernels;

    /// <summary>
    /// An interface to represent a kernel factory, which will create kernels with specified charges.
    /// </summary>
    public interface IKernelFactory
    {
        /// <summary>
        /// Gets a kernel for the specified m/z and charge.
        /// </summary>
        /// <param name="mz">The m/z location of the kernel.</param>
        /// <param name="charge">The charge of the kernel.</param>
        /// <returns>A kernel object.</returns>
        IKernel CreateKernel(double mz, int charge = 1);

        /// <summary>
        /// Creates the kernel mz.
        /// </summary>
        /// <param name="mz">The mz.</param>
        /// <returns>A kernel object.</returns>
        IKernel CreateKernelMz(double mz);
    }
}
