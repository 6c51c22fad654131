/*
 * Describes a residue with a one-character symbol, names, precomputed monoisotopic and average
 * masses, and a formula kept both as text and as a ChemicalFormula. The second constructor parses
 * the text with the element provider, so the two forms come from one source; the first takes both
 * from the caller, who must keep them consistent. Mass lookups and GetChemicalFormula return the
 * stored values, and HasBeenRemoved is always false.
 */
using System.Diagnostics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Biochemistry;

[DebuggerDisplay("{Symbol}")]
public class AminoAcid : IResidue, IEquatable<AminoAcid>
{
    public AminoAcid(char symbol, string extendedSymbol, string name,
        double monoisotopicMass, double averageMass, string formula, ChemicalFormula chemicalFormula)
    {
        Symbol = symbol;
        ExtendedSymbol = extendedSymbol;
        Name = name;
        MonoisotopicMass = monoisotopicMass;
        AverageMass = averageMass;
        Formula = formula;
        ChemicalFormula = chemicalFormula;
    }

    public AminoAcid(char symbol, string extendedSymbol, string name,
        double monoisotopicMass, double averageMass, string formula, IElementProvider? elementProvider)
    {
        Symbol = symbol;
        ExtendedSymbol = extendedSymbol;
        Name = name;
        MonoisotopicMass = monoisotopicMass;
        AverageMass = averageMass;
        Formula = formula;
        ChemicalFormula = ChemicalFormula.ParseString(formula, elementProvider);
    }

    public string Formula { get; }
    public ChemicalFormula ChemicalFormula { get; }

    public char Symbol { get; }
    public string ExtendedSymbol { get; }
    public string Name { get; }

    public double MonoisotopicMass { get; }
    public double AverageMass { get; }

    /// <summary>
    /// Any mass type other than Monoisotopic falls through to AverageMass.
    /// </summary>
    public double GetMass(MassType massType)
    {
        return massType == MassType.Monoisotopic
            ? MonoisotopicMass
            : AverageMass;
    }

    public double GetBaseMass(MassType massType)
    {
        return GetMass(massType);
    }

    public bool HasBeenRemoved => false;

    /// <summary>
    /// Identity is the symbol alone, so residues with equal symbols but different masses compare
    /// equal; a null argument yields false.
    /// </summary>
    public bool Equals(AminoAcid? other)
    {
        return Symbol.Equals(other?.Symbol);
    }

    public override string ToString()
    {
        return Symbol.ToString();
    }

    public ChemicalFormula GetChemicalFormula()
    {
        return ChemicalFormula;
    }
}
