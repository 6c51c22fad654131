/*
 * Shared base for custom modifications: it stores the allowed termini, obtains ModificationType
 * from each subclass's GetModificationType, and supplies a throwing ModificationId and a fixed
 * "Custom" Name, both of which CustomMassModification and CustomFormulaModification override.
 */
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Biochemistry;

public abstract class CustomModificationBase : ModificationBase
{
    protected const string CustomModificationColor = "ffa500";

    protected abstract IModificationType GetModificationType();

    protected CustomModificationBase(ModificationTerminalSpecificity allowedTermini = ModificationTerminalSpecificity.Any)
    {
        AllowedTermini = allowedTermini;
    }

    public override IModificationType ModificationType => GetModificationType();

    public override int ModificationId => throw new TopDownException("Custom modification does not have a valid modification ID.");
    public override string Name => "Custom";

    /// <summary>
    /// The protected setter lets subclass constructors assign the residues after this constructor
    /// has run.
    /// </summary>
    public override ICollection<char>? AllowedResidueSymbols { get; protected set; }
    public override ModificationTerminalSpecificity AllowedTermini { get; }
}
