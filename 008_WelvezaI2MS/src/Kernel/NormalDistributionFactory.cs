/*
 * Creates normal kernels either with one fixed bandwidth or with a bandwidth computed per m/z and
 * charge by an IBandwidthCalculator; the constructor used decides which.
 */
using Welveza.KernelDensityEstimation.Kernels;
using Welveza.Tools;

namespace Welveza.I2MS.Kernel
{
    public class NormalDistributionFactory : IKernelFactory
    {
        private double _bandwidth;
        private IBandwidthCalculator _bandwidthCalculator;

        public NormalDistributionFactory(IBandwidthCalculator resolutionCalculator)
        {
            _bandwidthCalculator = resolutionCalculator;
        }

        public NormalDistributionFactory(double bandwidth)
        {
            _bandwidth = bandwidth;
        }

        public IKernel CreateKernel(double mz, int charge = 1)
        {
            // The kernel is centred on neutral mass, while the bandwidth calculator is still given
            // the raw m/z.
            double mass = ProteomicsUtility.ConvertMzToMass(mz, charge, 1.007276466);

            if(_bandwidthCalculator == null)
            {
                return new NormalKernel(mass, _bandwidth);
            }

            var bandwidth = _bandwidthCalculator.GetBandwidth(mz, charge);

            return new NormalKernel(mass, bandwidth);
        }

        public IKernel CreateKernelMz(double mz)
        {
            // The kernel is centred on the m/z itself, and the bandwidth is requested at charge 1.
            if (_bandwidthCalculator == null)
            {
                return new NormalKernel(mz, _bandwidth);
            }

            var bandwidth = _bandwidthCalculator.GetBandwidth(mz, 1);

            return new NormalKernel(mz, bandwidth);
        }
    }
}
