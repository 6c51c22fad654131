// Stands in for the TopDownProteomics package (general helpers).
using System;

namespace TopDownProteomics
{
    /// <summary>Small helpers shared by the callers.</summary>
    public static class Utility
    {
        /// <summary>m/z of an ion of the given neutral mass carrying <paramref name="charge"/> charge carriers.</summary>
        public static double ConvertMassToMz(double mass, int charge, double chargeCarrier)
            => (mass + charge * chargeCarrier) / Math.Abs(charge);

        /// <summary>Neutral mass of an ion seen at <paramref name="mz"/> with the given charge.</summary>
        public static double ConvertMzToMass(double mz, int charge, double chargeCarrier)
            => mz * Math.Abs(charge) - charge * chargeCarrier;
    }
}
