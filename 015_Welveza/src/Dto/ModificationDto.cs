/*
 * Maps a modification to a Modification row and also acts as an IModification itself. Wrap copies
 * the source's masses and formula string and caches the parsed formula object. Rows read back from
 * the table carry only the DiffFormula string, so SetChemicalFormula must run before the
 * parameterless GetChemicalFormula returns anything but null. GetDeltaMass returns the stored mass
 * for the requested type and throws when it is missing.
 */
using Welveza.Biochemistry;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Dto;

[Serializable]
[Table("Modification")]
class ModificationDto
    : IModification
{
    /// <summary>
    /// Not a column; it is filled by Wrap or by SetChemicalFormula and is null on a freshly loaded
    /// row until one of them runs.
    /// </summary>
    private ChemicalFormula? _chemicalFormula = null;

    public static ModificationDto Wrap(IModification modification)
    {
        var formula = modification.GetChemicalFormula();
        return new()
        {
            Id = modification.ModificationId,
            ModificationSetId = modification.ModificationSetId,
            Name = modification.Name,
            ModificationTypeId = modification.ModificationType.Id,
            DiffAverage = modification.GetDeltaMass(MassType.Average),
            DiffMonoisotopic = modification.GetDeltaMass(MassType.Monoisotopic),
            DiffFormula = formula.GetChemicalFormulaString(),
            AllowedResidueSymbols = modification.AllowedResidueSymbols,
            AllowedTermini = modification.AllowedTermini,
            _chemicalFormula = formula // Add the computed formula
        };
    }

    public int Id { get; set; }

    public string? ModificationSetId { get; set; }

    /// <summary>
    /// ModificationId mirrors Id, so the interface and the table share one value.
    /// </summary>
    [Ignore]
    public int ModificationId => Id;

    public string? Name { get; set; }

    public int ModificationTypeId { get; set; }

    [Ignore]
    public IModificationType? ModificationType { get; set; }

    public double? DiffAverage { get; set; }

    public double? DiffMonoisotopic { get; set; }

    public string? DiffFormula { get; set; }

    [Ignore]
    public string? Formula => DiffFormula;

    [Ignore]
    public ICollection<char>? AllowedResidueSymbols { get; set; }

    [Column("Residues")]
    public string? AllowedResidueSymbolsSQL
    {
        // The residue set is stored as a single string in enumeration order, so {'S','T'} becomes
        // "ST" and is read back as a char array; null stays null in both directions.
        get => AllowedResidueSymbols == null ? null : new(AllowedResidueSymbols.ToArray());
        set => AllowedResidueSymbols = value?.ToCharArray();
    }

    [Column("Terminus")]
    public ModificationTerminalSpecificity AllowedTermini { get; set; }

    public ChemicalFormula GetChemicalFormula(IElementProvider elementProvider) => ChemicalFormula.ParseString(DiffFormula.AsSpan(), elementProvider);
    public ChemicalFormula GetChemicalFormula() => _chemicalFormula!; // Return cached formula

    public double GetDeltaMass(MassType massType)
    {
        if(massType == MassType.Monoisotopic)
        {
            if(DiffMonoisotopic != null) return DiffMonoisotopic.Value;
            // A NULL mass column raises an exception rather than giving a zero delta.
            throw new UnknownDeltaMassException(ModificationSetId, Id);
        }
        if(massType == MassType.Average)
        {
            if (DiffAverage != null) return DiffAverage.Value;
            throw new UnknownDeltaMassException(ModificationSetId, Id);
        }
        // Only the monoisotopic and average types are handled; any other type throws.
        throw new TopDownException("Unknown mass type.");
    }

    /// <summary>
    /// Sets the out value to null and returns false.
    /// </summary>
    public bool TryGetModification(out IModification? modification)
    {
        modification = null;
        return false;
    }

    /// <summary>
    /// Called to rehydrate cached formula from DiffFormula string.
    /// </summary>
    internal void SetChemicalFormula(IElementProvider elementProvider)
    {
        // A formula that is already cached, for example one set by Wrap, is kept and not parsed
        // again; a null or empty string becomes the empty formula.
        if (_chemicalFormula != null) return;
        
        if(string.IsNullOrEmpty(Formula))
        {
            _chemicalFormula = ChemicalFormula.Empty;
            return;
        }
        
        _chemicalFormula = ChemicalFormula.ParseString(Formula.AsSpan(), elementProvider);
    }
}
