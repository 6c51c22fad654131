// Stands in for the TopDownProteomics package (chemistry interfaces and the mass type).
using System;
using System.Collections.Generic;

namespace TopDownProteomics.Chemistry
{
    /// <summary>Which mass of an entity is meant.</summary>
    public enum MassType
    {
        Monoisotopic,
        Average
    }

    /// <summary>Anything with a monoisotopic and an average mass.</summary>
    public interface IHasMass
    {
        double GetMass(MassType massType = MassType.Monoisotopic);
    }

    /// <summary>Anything with a chemical formula.</summary>
    public interface IHasChemicalFormula
    {
        ChemicalFormula GetChemicalFormula();
    }

    /// <summary>One isotope of an element.</summary>
    public interface IIsotope
    {
        double AtomicMass { get; }
        int NeutronCount { get; }
        /// <summary>Natural abundance as a fraction (the isotopes of an element add up to about 1).</summary>
        double RelativeAbundance { get; }
    }

    /// <summary>A chemical element with its isotopes.</summary>
    public interface IElement : IHasMass
    {
        int AtomicNumber { get; }
        string Name { get; }
        string Symbol { get; }
        IReadOnlyCollection<IIsotope> Isotopes { get; }
    }

    /// <summary>Looks elements up by atomic number or symbol, optionally pinned to one isotope by mass number.</summary>
    public interface IElementProvider
    {
        IElement GetElement(int atomicNumber, int? fixedIsotopeNumber = null);
        IElement GetElement(ReadOnlySpan<char> symbol, int? fixedIsotopeNumber = null);
        IEnumerable<IElement> GetElements();
    }
}
