using Welveza.I2MS.Kernel;
using Welveza.KernelDensityEstimation.Kernels;

namespace Welveza.Oso;

/// <summary>
/// A kernel for one ion already converted to mass with its raw (non-integer) charge: the
/// factory's kernel centred on that mass.
/// </summary>
public class ConvertedMassKernel(double mass, double slope, IKernelFactory kernelFactory) : IKernel
{
    private readonly IKernel _kernel = kernelFactory.CreateKernelMz(mass);

    public double Center => _kernel.Center;

    public double Density(double x, double intensity = 1d) => _kernel.Density(x, intensity);

    public double GetCutoff(double sigma) => _kernel.GetCutoff(sigma);

    public double GetUpperBound(double sigma) => _kernel.GetUpperBound(sigma);

    public double GetLowerBound(double sigma) => _kernel.GetLowerBound(sigma);
}
