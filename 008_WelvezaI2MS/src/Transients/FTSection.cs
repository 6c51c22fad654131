/*
 * Pairs an array of complex values with a fractional apex position; both properties can be
 * replaced after construction.
 */
using System.Numerics;

namespace Welveza.I2MS.Transients
{
    public class FTSection
    {
        public FTSection(Complex[] section, double apexIndex)
        {
            Section = section;
            ApexIndex = apexIndex;
        }

        public Complex[] Section { get; set; }
        public double ApexIndex { get; set; }
    }
}
