/*
 * Holds an isotope's atomic mass, neutron count and relative abundance as settable properties so
 * System.Text.Json can write and read them. One constructor copies any IIsotope, and the other is
 * used when deserializing.
 */
using System.Text.Json.Serialization;
using TopDownProteomics.Chemistry;

namespace Welveza;

public class IsotopeForJson : IIsotope
{
    public IsotopeForJson(IIsotope isotope)
    {
        AtomicMass = isotope.AtomicMass;
        NeutronCount = isotope.NeutronCount;
        RelativeAbundance = isotope.RelativeAbundance;
    }

    /// <summary>
    /// Makes the serializer bind JSON properties to these parameters by matching names.
    /// </summary>
    [JsonConstructor]
    // ReSharper disable once ConvertToPrimaryConstructor
    public IsotopeForJson(double atomicMass, int neutronCount, double relativeAbundance)
    {
        AtomicMass = atomicMass;
        NeutronCount = neutronCount;
        RelativeAbundance = relativeAbundance;
    }
    public double AtomicMass { get; set; }
    public int NeutronCount { get; set; }
    public double RelativeAbundance { get; set; }
}
