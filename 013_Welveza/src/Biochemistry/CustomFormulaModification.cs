/*
 * Turns an arbitrary ChemicalFormula into a modification whose delta mass is always read from that
 * formula. The constructor derives an integer ID from the monoisotopic mass and, when no name is
 * given, a name from the formula text, while the custom type and termini come from the base class.
 * CreateFromFeature parses a feature's replacement sequence as the formula and uses its
 * description as the name.
 */
using Welveza.Proteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Biochemistry;

public class CustomFormulaModification : CustomModificationBase
{
    public const double MassIdPrecision = .0001;
    
    private static readonly IModificationType CustomModificationType = new ModificationType(0, "Custom Formula", "ffa500");

    public CustomFormulaModification(ChemicalFormula formula, string? name = null,
        ICollection<char>? allowedResidueSymbols = null, ModificationTerminalSpecificity allowedTermini = ModificationTerminalSpecificity.Any)
        : base(allowedTermini)
    {
        CustomFormula = formula;
        // Example: a monoisotopic mass of 79.96633 gives 799663.3, rounded to 799663, so formulas
        // whose masses agree to four decimals get the same ID.
        ModificationId = (int)Math.Round(formula.GetMass(MassType.Monoisotopic) / MassIdPrecision);
        Name = name ?? ModificationSetId + " (" + ChemistryUtility.GetChemicalFormulaString(CustomFormula) + ")";
        AllowedResidueSymbols = allowedResidueSymbols;
    }

    protected override IModificationType GetModificationType()
    {
        return CustomModificationType;
    }

    public override int ModificationId { get; }
    public override string ModificationSetId => "CustomFormula";

    public static CustomFormulaModification CreateFromFeature(IProteinFeature feature, IElementProvider? elementProvider)
    {
        return new CustomFormulaModification(ChemicalFormula.ParseString(feature.ReplacementSequence, elementProvider), feature.Description);
    }

    /// <summary>
    /// Passes the current Name and the same formula and residue collection references, so a
    /// generated name is kept rather than rebuilt.
    /// </summary>
    public IModification Clone()
    {
        return new CustomFormulaModification(CustomFormula, Name, AllowedResidueSymbols, AllowedTermini);
    }

    public ChemicalFormula CustomFormula { get; private set; }

    public override double GetDeltaMass(MassType massType)
    {
        return CustomFormula.GetMass(massType);
    }

    public override string Name { get; }

    public override ChemicalFormula GetChemicalFormula()
    {
        return CustomFormula;
    }
}
