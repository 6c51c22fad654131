/*
 * Describes a fragment ion type: its identity strings, ion pair, terminus, monoisotopic and
 * average mass shifts, and the base and custom formulas that IonTypeUtility combines into a
 * terminal shift formula. Equality, hashing and ordering all use Id alone. Two instances with the
 * same Id but different shifts are therefore equal, hash alike and sort together.
 */
using System.Text.Json.Serialization;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;

namespace Welveza.MassSpectrometry;

[Serializable]
public class IonType : IIonType, IDualMass,
    IEquatable<IIonType>, IComparable<IIonType>
{
    [JsonConstructor]
    public IonType(string id, string shortName, IonPair ionPair,
        Terminus terminus, double monoisotopicShift, double averageShift,
        string baseAdditionFormula = null, string baseSubtractFormula = null,
        string? customAdditionFormula = null, string? customSubtractFormula = null)
    {
        Id = id;
        ShortName = shortName;
        IonPair = ionPair;
        Terminus = terminus;
        MonoisotopicShift = monoisotopicShift;
        AverageShift = averageShift;
        BaseAdditionFormula = baseAdditionFormula;
        BaseSubtractFormula = baseSubtractFormula;
        CustomAdditionFormula = customAdditionFormula;
        CustomSubtractFormula = customSubtractFormula;
    }

    public IonType(IIonType ionType)
    {
        Id = ionType.Id;
        ShortName = ionType.ShortName;
        IonPair = ionType.IonPair;
        Terminus = ionType.Terminus;
        // The copy reads the shifts through GetMass, one call per mass type, rather than through
        // shift properties.
        MonoisotopicShift =
            ionType.GetMass(MassType.Monoisotopic);
        AverageShift = ionType.GetMass(MassType.Average);
        BaseAdditionFormula = ionType.BaseAdditionFormula;
        BaseSubtractFormula = ionType.BaseSubtractFormula;
        CustomAdditionFormula = ionType.CustomAdditionFormula;
        CustomSubtractFormula = ionType.CustomSubtractFormula;
    }

    public string Id { get; private set; }
    public string ShortName { get; }
    public IonPair IonPair { get; }
    public Terminus Terminus { get; }
    public double MonoisotopicShift { get; }
    public double AverageShift { get; }
    public string BaseAdditionFormula { get; }
    public string BaseSubtractFormula { get; }
    public string? CustomAdditionFormula { get; }
    public string? CustomSubtractFormula { get; }

    public int CompareTo(IIonType? other)
    {
        // Ids are compared ordinally. When other is null its Id is treated as null, which
        // string.Compare places first, so any non-null Id compares greater.
        return string.Compare(Id, other?.Id, StringComparison.Ordinal);
    }

    public double GetMass(MassType massType)
    {
        // Any mass type other than Monoisotopic returns the average shift.
        return massType == MassType.Monoisotopic ? MonoisotopicShift : AverageShift;
    }

    public bool Equals(IIonType? other)
    {
        return Id == other?.Id;
    }

    public override bool Equals(object? obj)
    {
        var other = obj as IIonType;
        // An object that is not an IIonType, including null, is never equal. A null IIonType
        // passed to the typed overload matches only when this Id is also null.
        return other != null && Equals(other);
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }
}
