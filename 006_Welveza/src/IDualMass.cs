/*
 * Gives a mass as monoisotopic or average; callers omitting the type get monoisotopic.
 */
using TopDownProteomics.Chemistry;

namespace Welveza
{
    public interface IDualMass
    {
        double GetMass(MassType massType = MassType.Monoisotopic);
    }
}
