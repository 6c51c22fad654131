/*
 * Immutable result of a degree-of-clonality calculation: two ratios plus one PeakInformation per
 * centroid window, in the order the windows were taken.
 */
namespace Welveza.I2MS.IgMS
{
    public class DOCResult
    {
        public DOCResult(double doC1, double doC2, IList<PeakInformation> peakInformations)
        {
            DoC1 = doC1;
            DoC2 = doC2;
            PeakInformations = peakInformations;
        }

        public double DoC1 { get; }

        public double DoC2 { get; }

        public IList<PeakInformation> PeakInformations { get; }


        /// <summary>
        /// RangeLow and RangeHigh are window widths below and above PeakMass, not absolute masses.
        /// CumulativeMassSumIntensity is the running sum of MassSumIntensity up to and including
        /// this peak, and TotalIntensity repeats the same whole-profile sum on every entry.
        /// </summary>
        public class PeakInformation
        {
            public PeakInformation(
                double peakMass,
                double rangeLow,
                double rangeHigh,
                double massSumIntensity,
                double cumulativeMassSumIntensity,
                double totalIntensity
            )
            {
                PeakMass = peakMass;
                RangeLow = rangeLow;
                RangeHigh = rangeHigh;
                MassSumIntensity = massSumIntensity;
                CumulativeMassSumIntensity = cumulativeMassSumIntensity;
                TotalIntensity = totalIntensity;
            }

            public double PeakMass { get; }
            public double RangeLow { get; }
            public double RangeHigh { get; }
            public double MassSumIntensity { get; }
            public double CumulativeMassSumIntensity { get; }
            public double TotalIntensity { get; }
        }
    }
}
