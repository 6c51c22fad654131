// Stands in for the TopDownProteomics package (isotopic distributions).
using System;
using System.Collections.Generic;
using System.Linq;

namespace TopDownProteomics.MassSpectrometry
{
    /// <summary>Isotopic peaks of a neutral molecule.</summary>
    public class IsotopicDistribution : IIsotopicDistribution
    {
        private readonly double[] _masses;
        private readonly double[] _intensities;

        /// <summary>Keeps the given arrays (no copy).</summary>
        public IsotopicDistribution(double monoisotopicMass, double[] masses, double[] intensities)
        {
            if (masses.Length != intensities.Length)
                throw new ArgumentException("Masses and intensities differ in length.");
            MonoisotopicMass = monoisotopicMass;
            _masses = masses;
            _intensities = intensities;
        }

        /// <summary>Copies the given lists.</summary>
        public IsotopicDistribution(double monoisotopicMass, IList<double> masses, IList<double> intensities)
            : this(monoisotopicMass, masses.ToArray(), intensities.ToArray())
        {
        }

        public double MonoisotopicMass { get; }
        public int Length => _masses.Length;
        public IList<double> Masses => _masses;
        public IList<double> Intensities => _intensities;

        public IIsotopicDistribution CloneAndShift(double shift)
            => new IsotopicDistribution(MonoisotopicMass + shift, _masses.Select(x => x + shift).ToArray(), (double[])_intensities.Clone());

        public IChargedIsotopicDistribution CreateChargedDistribution(int charge, double chargeCarrier = Constants.ProtonMass)
        {
            var mz = _masses.Select(x => Utility.ConvertMassToMz(x, charge, chargeCarrier)).ToArray();
            return new ChargedIsotopicDistribution(Utility.ConvertMassToMz(MonoisotopicMass, charge, chargeCarrier),
                mz, (double[])_intensities.Clone(), charge, chargeCarrier);
        }
    }

    /// <summary>Isotopic peaks of an ion as m/z values.</summary>
    public class ChargedIsotopicDistribution : IChargedIsotopicDistribution
    {
        private readonly double[] _mz;
        private readonly double[] _intensity;

        /// <summary>Keeps the given arrays (no copy).</summary>
        public ChargedIsotopicDistribution(double monoisotopicMz, double[] mz, double[] intensity, int charge, double chargeCarrier)
        {
            if (mz.Length != intensity.Length)
                throw new ArgumentException("M/z and intensity arrays differ in length.");
            MonoisotopicMz = monoisotopicMz;
            _mz = mz;
            _intensity = intensity;
            Charge = charge;
            ChargeCarrier = chargeCarrier;
        }

        public double MonoisotopicMz { get; }
        public int Charge { get; }
        public double ChargeCarrier { get; }
        public int Length => _mz.Length;
        /// <summary>The first peak's m/z; the monoisotopic m/z when there are no peaks.</summary>
        public double FirstMz => _mz.Length > 0 ? _mz[0] : MonoisotopicMz;
        /// <summary>The last peak's m/z; the monoisotopic m/z when there are no peaks.</summary>
        public double LastMz => _mz.Length > 0 ? _mz[^1] : MonoisotopicMz;
        public double[] GetMz() => _mz;
        public double[] GetIntensity() => _intensity;

        public IChargedIsotopicDistribution CloneAndShift(double shift)
        {
            double mzShift = shift / Math.Abs(Charge);
            return new ChargedIsotopicDistribution(MonoisotopicMz + mzShift, _mz.Select(x => x + mzShift).ToArray(),
                (double[])_intensity.Clone(), Charge, ChargeCarrier);
        }
    }
}
