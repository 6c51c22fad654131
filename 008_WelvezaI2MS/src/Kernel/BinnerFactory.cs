/*
 * Adapts a delegate to IBinnerFactory, so callers choose how binners are built.
 */
using Welveza.KernelDensityEstimation.Binner;
using System;

namespace Welveza.I2MS.Kernel
{
    public class BinnerFactory : IBinnerFactory
    {
        private readonly Func<double, double, double, IBinner> _creationFunc;

        public BinnerFactory(Func<double, double, double, IBinner> creationFunc)
        {
            _creationFunc = creationFunc;
        }

        public IBinner Create(double minimum, double maximum, double cutOffSigma)
        {
            // The arguments pass through unchanged and in order: minimum, maximum, cut-off sigma.
            return _creationFunc(minimum, maximum, cutOffSigma);
        }
    }
}
