/*
 * A concrete, serializable modification that holds its type, IDs, name, formula text and both
 * delta masses as plain values. Two paths fill it: the JSON constructor takes formula text but no
 * parsed formula, so SetChemicalFormula must run before GetChemicalFormula, while the copy
 * constructor stores the parsed formula, type and masses at once. The type is held as the concrete
 * ModificationType, which ModType exposes in the form that the constructor's modType parameter
 * accepts.
 */
using System.Text.Json.Serialization;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Biochemistry;

[Serializable()]
public class Modification : ModificationBase
{
    private ChemicalFormula? _chemicalFormula;

    private ModificationType? _modificationType;

    [JsonConstructor]
    public Modification(string modificationSetId, int modificationId, string name,
        string formula, double monoisotopicMass, double averageMass,
        ICollection<char>? allowedResidueSymbols, ModificationTerminalSpecificity allowedTermini,
        ModificationType? modType = null)
    {
        _modificationType = modType;
        ModificationSetId = modificationSetId;
        ModificationId = modificationId;
        Name = name;
        Formula = formula;
        MonoisotopicMass = monoisotopicMass;
        AverageMass = averageMass;
        AllowedResidueSymbols = allowedResidueSymbols;
        AllowedTermini = allowedTermini;
    }

    /// <summary>
    /// The formula text is built from the source's parsed formula, so both forms describe the same
    /// composition; the masses come from the source's GetDeltaMass rather than from that formula.
    /// </summary>
    public Modification(IModification modification)
    {
        if (modification.ModificationType != null)
        {
            // The type is copied into a new ModificationType rather than shared, so it is a
            // concrete instance even when the source uses another IModificationType.
            _modificationType = new ModificationType(
                modification.ModificationType.Id,
                modification.ModificationType.Name,
                modification.ModificationType.Color
            );
        }

        _chemicalFormula = modification.GetChemicalFormula();
        ModificationSetId = modification.ModificationSetId;
        ModificationId = modification.ModificationId;
        Name = modification.Name;
        Formula = ChemistryUtility.GetChemicalFormulaString(_chemicalFormula);
        MonoisotopicMass = modification.GetDeltaMass(MassType.Monoisotopic);
        AverageMass = modification.GetDeltaMass(MassType.Average);
        // The residue collection reference is shared with the source, not copied.
        AllowedResidueSymbols = modification.AllowedResidueSymbols;
        AllowedTermini = modification.AllowedTermini;
    }

    public ModificationType? ModType
    {
        get { return _modificationType; }
        private set { _modificationType = value; }
    }

    public override IModificationType? ModificationType => _modificationType;

    /// <summary>
    /// A concrete ModificationType is stored by reference, null clears the type, and any other
    /// implementation is copied field by field.
    /// </summary>
    public void SetModificationType(IModificationType modificationType)
    {
        if (modificationType is ModificationType specificModType)
        {
            _modificationType = specificModType;
            return;
        }

        if (modificationType == null)
        {
            _modificationType = null;
            return;
        }

        _modificationType = new ModificationType(modificationType.Id, modificationType.Name, modificationType.Color);
    }

    public override string ModificationSetId { get; }
    public override int ModificationId { get; }
    public override string Name { get; }
    public string Formula { get; }
    public double MonoisotopicMass { get; }
    public double AverageMass { get; }
    public override ICollection<char>? AllowedResidueSymbols { get; protected set; }
    public override ModificationTerminalSpecificity AllowedTermini { get; }

    public override double GetDeltaMass(MassType massType)
    {
        return massType == MassType.Monoisotopic
            ? MonoisotopicMass
            : AverageMass;
    }

    /// <summary>
    /// Throws until a formula exists, which after the JSON constructor means until
    /// SetChemicalFormula has run.
    /// </summary>
    public override ChemicalFormula GetChemicalFormula()
    {
        if (_chemicalFormula == null)
            throw new InvalidOperationException();
        return _chemicalFormula;
    }

    public void SetChemicalFormula(IElementProvider elementProvider)
    {
        // Takes effect once: a formula already set, whether parsed or copied, is kept and the
        // provider is ignored.
        if (_chemicalFormula == null)
        {
            if (string.IsNullOrEmpty(Formula))
            {
                // A null or empty formula text becomes the empty formula instead of being parsed.
                _chemicalFormula = ChemicalFormula.Empty;
            }
            else
            {
                _chemicalFormula = ChemicalFormula.ParseString(Formula, elementProvider);
            }
        }
    }
}
