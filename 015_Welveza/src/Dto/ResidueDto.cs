/*
 * Stores an amino acid residue with its masses and formula string. Wrap derives both masses and
 * the string from the residue's formula and caches the formula object. Rows loaded from the table
 * must call SetChemicalFormula before the parameterless GetChemicalFormula returns a non-null
 * value.
 */
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Dto;

[Serializable]
[Table("AminoAcid")]
class ResidueDto : IResidue
{
    private ChemicalFormula? _chemicalFormula = null;

    public static ResidueDto Wrap(IResidue residue)
    {
        var formula = residue.GetChemicalFormula();
        return new()
        {
            Name = residue.Name,
            Symbol = residue.Symbol,
            MonoisotopicMass = formula.GetMass(MassType.Monoisotopic),
            AverageMass = formula.GetMass(MassType.Average),
            Formula = formula.GetChemicalFormulaString(),
            _chemicalFormula = formula // Add the computed formula
        };
    }

    public string? Name { get; set; }

    [Ignore]
    public char Symbol { get; set; }

    /// <summary>
    /// The symbol is stored as a one-character string. Reading it back takes the first character,
    /// so "K" gives 'K', and null or empty gives '\0'.
    /// </summary>
    [Column("Symbol")]
    public string? SymbolSQL
    {
        get => Symbol.ToString();
        set => Symbol = string.IsNullOrEmpty(value) ? '\0' : value![0];
    }
    public double MonoisotopicMass { get; set; }

    public double AverageMass { get; set; }

    public string? Formula { get; set; }

    public ChemicalFormula GetChemicalFormula(IElementProvider elementProvider) => ChemicalFormula.ParseString(Formula.AsSpan(), elementProvider);

    /// <summary>
    /// Any type other than monoisotopic falls back to the average mass.
    /// </summary>
    public double GetMass(MassType massType) => massType == MassType.Monoisotopic ? MonoisotopicMass : AverageMass;

    public ChemicalFormula GetChemicalFormula() => _chemicalFormula!; // Return cached formula

    /// <summary>
    /// Rehydrates the cached formula by parsing the formula string.
    /// </summary>
    internal void SetChemicalFormula(IElementProvider elementProvider)
    {
        if (_chemicalFormula != null) return;
        // An empty formula string is passed straight to the parser here; it is not mapped to the
        // empty formula first.
        _chemicalFormula = ChemicalFormula.ParseString(Formula.AsSpan(), elementProvider);
    }
}
