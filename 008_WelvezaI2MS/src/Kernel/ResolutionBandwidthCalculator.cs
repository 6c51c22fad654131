/*
 * Derives a normal-kernel bandwidth from instrument resolution, which is scaled from one reference
 * point by the square root of the m/z ratio.
 */
using System;

namespace Welveza.I2MS.Kernel
{
    public class ResolutionBandwidthCalculator : IBandwidthCalculator
    {
        private const double NormalKDEBandwithRelationship = 0.1963; // relationship between peaking and equation. 

        private double _referenceRes;
        private double _referenceMz;
        private double _weight;

        public ResolutionBandwidthCalculator(double referenceRes, double referenceMz, double weight = 1.0)
        {
            if (weight <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(weight), "The resolution weight must be > 0.");
            }
            _referenceRes = referenceRes;
            _referenceMz = referenceMz;
            _weight = weight;
        }

        private double GetResolutionAtMz(double mz)
        {
            // Resolution 100000 at m/z 400 becomes 50000 at m/z 1600.
            return _referenceRes * Math.Sqrt(_referenceMz / mz);
        }

        public double GetTheoreticalWidth(double mz)
        {
            // Peak width is m/z times weight over resolution: 1600/50000 = 0.032 at weight 1.
            return mz * _weight / GetResolutionAtMz(mz);
        }

        public double GetBandwidth(double mz, int charge)
        {
            double theoreticalWidth = GetTheoreticalWidth(mz);

            // This form also multiplies by charge, so the same m/z at charge 3 gives a bandwidth
            // three times wider.
            return theoreticalWidth * NormalKDEBandwithRelationship * charge;
        }

        public double GetBandwidth(double mz)
        {
            double theoreticalWidth = GetTheoreticalWidth(mz);

            return theoreticalWidth * 0.42480883;
        }
    }
}
