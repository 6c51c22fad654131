// Stands in for the TopDownProteomics package (m/z data and isotopic distribution interfaces).
using System.Collections.Generic;

namespace TopDownProteomics.MassSpectrometry
{
    /// <summary>Paired m/z and intensity arrays, m/z ascending.</summary>
    public interface IMzIntensityData
    {
        int Length { get; }
        double FirstMz { get; }
        double LastMz { get; }
        double[] GetMz();
        double[] GetIntensity();
    }

    /// <summary>Isotopic peaks of a neutral molecule: masses ascending with their relative intensities.</summary>
    public interface IIsotopicDistribution
    {
        double MonoisotopicMass { get; }
        int Length { get; }
        IList<double> Masses { get; }
        IList<double> Intensities { get; }

        /// <summary>A copy with every mass (and the monoisotopic mass) moved by <paramref name="shift"/>.</summary>
        IIsotopicDistribution CloneAndShift(double shift);

        /// <summary>The same peaks as m/z values at <paramref name="charge"/>.</summary>
        IChargedIsotopicDistribution CreateChargedDistribution(int charge, double chargeCarrier = Constants.ProtonMass);
    }

    /// <summary>Isotopic peaks of an ion as m/z values.</summary>
    public interface IChargedIsotopicDistribution : IMzIntensityData
    {
        double MonoisotopicMz { get; }
        int Charge { get; }
        double ChargeCarrier { get; }

        /// <summary>A copy moved by the neutral mass <paramref name="shift"/>, i.e. by shift / |charge| in m/z.</summary>
        IChargedIsotopicDistribution CloneAndShift(double shift);
    }

    internal static class Constants
    {
        public const double ProtonMass = 1.007276466;
    }
}
