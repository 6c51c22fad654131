/*
 * Holds the name, number, mass and label data index of one isotope peak; the constructor starts
 * the number and mass at zero and the name empty.
 */
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.Element
{
    public class IsotopePeak
    {
        public string IsotopeName { get; set; }
        public int LabelDataIndex { get; set; }
        public int IsotopeNumber { get; set; }
        public double IsotopeMass { get; set; }

        public IsotopePeak()
        {
            IsotopeNumber = 0;
            IsotopeName = string.Empty;
            IsotopeMass = 0;
        }
    }
}
