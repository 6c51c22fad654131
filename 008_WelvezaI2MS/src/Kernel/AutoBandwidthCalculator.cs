/*
 * Computes a kernel bandwidth for an m/z and charge by converting to neutral mass and scaling that
 * mass by a fixed sigma slope. Ion counts per integer mass are tallied once at construction and
 * looked up on each call, but the exponent of zero in both formulas means they do not change the
 * result.
 */
using Welveza.I2MS.ChargeAssignment;
using System;
using System.Collections.Generic;

namespace Welveza.I2MS.Kernel
{
    public class AutoBandwidthCalculator : IBandwidthCalculator
    {
        private BandwidthCal _bandwidthCal;
        /// <summary>
        /// Ion counts keyed by mass truncated to an integer, filled once by the constructor.
        /// </summary>
        private IDictionary<int, int> _localIonCounts = new Dictionary<int, int>();
        private double _weight;

        public AutoBandwidthCalculator(ISpectralIon[] ions, BandwidthCal bandwidthCal, double weight = 1)
        {
            _weight = weight;
            _bandwidthCal = bandwidthCal;
            CalculateLocalIonCounts(ions);
        }

        public class BandwidthCal
        {
            public BandwidthCal(double sigmaSlope, double sigmaIntercept, AutoBandwidthType bandwidthCalculationType = AutoBandwidthType.Scott)
            {
                this.SigmaIntercept = sigmaIntercept;
                this.SigmaSlope = sigmaSlope;
                this.BandwidthCalculationType = bandwidthCalculationType;
            }

            public double SigmaSlope { get; set; }
            public double SigmaIntercept { get; set; }
            public AutoBandwidthType BandwidthCalculationType { get; set; }
            public double BinSizeDa { get; set; } = 1;
        }

        public enum AutoBandwidthType
        {
            Scott,
            Silverman
        }


        /// <summary>
        /// Sigma grows linearly with mass: mass 10000 and slope 0.001 give 10.
        /// </summary>
        private double getSigmaAtMass(double mass)
        {
            return mass * _bandwidthCal.SigmaSlope;
        }

        private void CalculateLocalIonCounts(ISpectralIon[] ions)
        {
            foreach (var ion in ions)
            {
                var mass = (int)ChargeAssignmentUtility.GetMass(ion);
                if (_localIonCounts.ContainsKey(mass))
                {
                    _localIonCounts[mass]++;
                }
                else
                {
                    _localIonCounts[mass] = 1;
                }
            }
        }

        public double GetBandwidth(double mz, int charge)
        {
            double mass = mzToMass(mz, charge);
            var omega = getSigmaAtMass(mass);

            // get the local ion count. Creep up to next value.

            if (!_localIonCounts.TryGetValue((int)mass, out var localCount))
            {
                // When the exact integer mass has no entry, the scan walks upward from it but
                // stops at the number of distinct keys; with no hit, localCount stays 0.
                for (int i = (int)mass; i < _localIonCounts.Count; i++)
                {
                    if (_localIonCounts.ContainsKey(i))
                    {
                        localCount = _localIonCounts[i];
                        break;
                    }
                }
            }

            switch (_bandwidthCal.BandwidthCalculationType)
            {
                case AutoBandwidthType.Scott:
                    // Math.Pow(localCount, 0) is 1 for every count, so this is 1.06 × weight ×
                    // sigma: sigma 10 and weight 1 give 10.6.
                    return 1.06 * _weight * omega * Math.Pow(localCount, 0);
                case AutoBandwidthType.Silverman:
                    var omegaIQR = 1.35 * omega;
                    // omegaIQR / 1.35 equals omega, so the minimum is omega and the result is 0.9
                    // × weight × omega, e.g. 9 for omega 10.
                    return 0.9 * _weight * Math.Min(omega, omegaIQR / 1.35) * Math.Pow(localCount, 0);
                default:
                    throw new NullReferenceException();
            }
        }

        private double mzToMass(double mz, int charge)
        {
            // Subtracts one proton mass per charge: m/z 1000.5 at charge 2 gives 2001 − 2.01452 =
            // 1998.98548.
            return mz * charge - 1.00726 * charge;
        }

        public double GetBandwidth(double mz)
        {
            throw new NotSupportedException("A charge is required to calculate the bandwidth.");
        }
    }
}
