/*
 * Persists a chemical element in the Element table and serves it back as an IElement. Wrap
 * captures both masses into private fields, so GetMass answers from them without looking at
 * isotopes.
 */
using SQLite;

using System.Collections.Generic;
using System;

using TopDownProteomics.Chemistry;

namespace Welveza.Dto;

[SQLite.Table("Element")]
[Serializable]
internal class ElementDto : IElement
{
    double _monoMass;
    double _avMass;

    public static ElementDto Wrap(IElement element)
    {
        return new ElementDto
        {
            _monoMass = element.GetMass(MassType.Monoisotopic),
            _avMass = element.GetMass(MassType.Average),
            AtomicNumber = element.AtomicNumber,
            Name = element.Name,
            Symbol = element.Symbol
        };
    }

    public int AtomicNumber { get; set; }


    public string Name { get; set; }


    public string Symbol { get; set; }


    [Ignore]
    public List<IIsotope> Isotopes { get; set; }
    /// <summary>
    /// Each access through IElement returns a read-only wrapper, so callers using the interface
    /// can't add or remove isotopes.
    /// </summary>
    IReadOnlyCollection<IIsotope> IElement.Isotopes => Isotopes.AsReadOnly();


    public double GetMass(MassType massType)
    {
        return massType == MassType.Monoisotopic
            ? _monoMass
            : _avMass;
    }

    public int CompareTo(object obj)
    {
        return CompareTo(obj as IElement);
    }

    /// <summary>
    /// Ordering and equality use only an ordinal comparison of symbols. For example, "C" sorts
    /// before "N", and two elements with the same symbol are Equal even if their masses differ.
    /// </summary>
    public int CompareTo(IElement other)
    {
        return string.CompareOrdinal(Symbol, other?.Symbol);
    }

    public bool Equals(IElement other)
    {
        return other != null && CompareTo(other) == 0;
    }
}
