/*
 * Serializable copy of a chemical element. The first constructor reads the atomic number, name,
 * symbol, both masses and every isotope from any IElement. The JSON constructor rebuilds the same
 * state from serialized values. Isotopes are held two ways: as the IIsotope collection the
 * interface needs, and as a concrete array the serializer can write and read back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza;

public class ElementForJson : IElement
{
    public ElementForJson(IElement element)
    {
        AtomicNumber = element.AtomicNumber;
        Name = element.Name;
        Symbol = element.Symbol;
        // Both masses are captured once here, so GetMass answers from stored values and never
        // consults the source element again.
        MonoisotopicMass = element.GetMass(MassType.Monoisotopic);
        AverageMass = element.GetMass(MassType.Average);
        IsotopesForJson = element.Isotopes.Select(x => new IsotopeForJson(x)).ToArray();
        Isotopes = IsotopesForJson;
    }

    [JsonConstructor]
    // ReSharper disable once ConvertToPrimaryConstructor
    public ElementForJson(int atomicNumber, string name, string symbol, double monoisotopicMass, double averageMass, 
        IsotopeForJson[] isotopesForJson)
    {
        AtomicNumber = atomicNumber;
        Name = name;
        Symbol = symbol;
        MonoisotopicMass = monoisotopicMass;
        AverageMass = averageMass;
        // Both properties point at the same array, as in the copy constructor.
        Isotopes = isotopesForJson;
        IsotopesForJson = isotopesForJson;
    }

    public int AtomicNumber { get; set; }
    public string Name { get; set; }
    public string Symbol { get; set; }
    public double MonoisotopicMass { get; set; }
    public double AverageMass { get; set; }
    /// <summary>
    /// Ignored by the serializer so the isotopes are written only once, through IsotopesForJson,
    /// whose concrete element type it can rebuild.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyCollection<IIsotope> Isotopes { get; set; }
    public IsotopeForJson[] IsotopesForJson { get; set; }

    /// <summary>
    /// Equality is by reference only, so an element and its copy, or two copies of one element, are
    /// never equal.
    /// </summary>
    public bool Equals(IElement other)
    {
        return ReferenceEquals(this, other);
    }

    /// <summary>
    /// Any mass type other than Monoisotopic returns the average mass.
    /// </summary>
    public double GetMass(MassType massType) => 
        massType == MassType.Monoisotopic ? MonoisotopicMass : AverageMass;
}
