/*
 * Stores an ion type as an IonType row and serves it back as an IIonType. Wrap captures the
 * monoisotopic and average mass shifts as plain columns, and GetMass picks one of them. Equality
 * and the hash code both rest on Id alone.
 */
using System;

using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;

using Welveza.MassSpectrometry;

using SQLite;

namespace Welveza.Dto;

[SQLite.Table("IonType")]
[Serializable]
internal class IonTypeDto : IIonType
{
    /// <summary>
    /// GetMass is called once for each mass type, so the row holds both shifts whatever type a
    /// later caller asks for.
    /// </summary>
    public static IonTypeDto Wrap(IIonType type)
    {
        return new IonTypeDto
        {
            Id = type.Id,
            ShortName = type.ShortName,
            Terminus = type.Terminus,
            IonPair = type.IonPair,
            MonoisotopicShift = type.GetMass(MassType.Monoisotopic),
            AverageShift = type.GetMass(MassType.Average),
            BaseAdditionFormula = type.BaseAdditionFormula,
            BaseSubtractFormula = type.BaseSubtractFormula,
            CustomAdditionFormula = type.CustomAdditionFormula,
            CustomSubtractFormula = type.CustomSubtractFormula
        };
    }

    public string Id { get; set; }

    public string ShortName { get; set; }

    public Terminus Terminus { get; set; }


    public IonPair IonPair { get; set; }


    public double MonoisotopicShift { get; set; }

    public double AverageShift { get; set; }

    public string BaseAdditionFormula { get; set; } = null;

    public string? BaseSubtractFormula { get; set; } = null;

    public string? CustomAdditionFormula { get; set; } = null;

    public string? CustomSubtractFormula { get; set; } = null;

    /// <summary>
    /// Any mass type other than Monoisotopic returns the average shift.
    /// </summary>
    public double GetMass(MassType massType)
    {
        return massType == MassType.Monoisotopic
            ? MonoisotopicShift
            : AverageShift;
    }

    /// <summary>
    /// Two ion types with the same Id are equal even if their formulas or shifts differ.
    /// </summary>
    public bool Equals(IIonType other)
    {
        return other != null && Id == other.Id;
    }

    public override bool Equals(object? obj)
    {
        return obj is IIonType ion && Equals(ion);
    }

    /// <summary>
    /// Override because we override "Equals"
    /// </summary>
    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }
}
