/*
 * Residue with stored masses, formula string, one-character symbol and name, built either by
 * copying another IResidue or through the JSON constructor. The copy path parses nothing: it takes
 * the source's ChemicalFormula and derives the masses and formula string from it. The JSON path
 * keeps only the string, so GetChemicalFormula() throws until SetChemicalFormula parses Formula
 * with an element provider.
 */
using System;
using System.Text.Json.Serialization;
using Welveza.Tools;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza;

public class Residue : IResidue
{
    private ChemicalFormula _chemicalFormula;

    public Residue(IResidue residue)
    {
        _chemicalFormula = residue.GetChemicalFormula();
        MonoisotopicMass = _chemicalFormula.GetMass(MassType.Monoisotopic);
        AverageMass = _chemicalFormula.GetMass(MassType.Average);
        Formula = _chemicalFormula.GetChemicalFormulaString();
        Symbol = residue.Symbol;
        Name = residue.Name;
    }

    [JsonConstructor]
    // ReSharper disable once ConvertToPrimaryConstructor
    public Residue(double monoisotopicMass, double averageMass, string formula, char symbol, string name)
    {
        MonoisotopicMass = monoisotopicMass;
        AverageMass = averageMass;
        Formula = formula;
        Symbol = symbol;
        Name = name;
    }
    
    public double MonoisotopicMass { get; set; }
    public double AverageMass { get; set; }
    public string Formula { get; set; }
    public char Symbol { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Parses Formula afresh on each call and neither reads nor sets the cached formula.
    /// </summary>
    public ChemicalFormula GetChemicalFormula(IElementProvider elementProvider) => 
        ChemicalFormula.ParseString(Formula.AsSpan(), elementProvider);
    public ChemicalFormula GetChemicalFormula()
    {
        return _chemicalFormula ?? throw new TopDownException("Chemical formula hasn't been set.");
    }

    internal void SetChemicalFormula(IElementProvider elementProvider)
    {
        // Runs at most once, so a formula already set, including one from the copy constructor, is
        // kept.
        if (_chemicalFormula != null) return;
        // A null or empty Formula yields the empty formula without parsing.
        if (string.IsNullOrEmpty(Formula))
        {
            _chemicalFormula = ChemicalFormula.Empty;
            return;
        }
            
        _chemicalFormula = ChemicalFormula.ParseString(Formula.AsSpan(), elementProvider);
    }
    /// <summary>
    /// Any mass type other than Monoisotopic returns the average mass.
    /// </summary>
    public double GetMass(MassType massType) => massType == MassType.Monoisotopic ? MonoisotopicMass : AverageMass;
}
