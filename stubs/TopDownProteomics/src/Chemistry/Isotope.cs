// Stands in for the TopDownProteomics package (isotope data).
namespace TopDownProteomics.Chemistry
{
    /// <summary>One isotope: its atomic mass, neutron count and natural abundance.</summary>
    public class Isotope : IIsotope
    {
        public Isotope(double atomicMass, int neutronCount, double relativeAbundance)
        {
            AtomicMass = atomicMass;
            NeutronCount = neutronCount;
            RelativeAbundance = relativeAbundance;
        }

        public double AtomicMass { get; }
        public int NeutronCount { get; }
        public double RelativeAbundance { get; }

        public override string ToString() => $"{AtomicMass} ({RelativeAbundance})";
    }
}
