/*
 * Describes a full modification: its identifier, formula, name and type, its mass change for a
 * chosen mass type, and the residues and termini it may sit on.
 */
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Biochemistry
{
    public interface IModification : IModificationIdentifier, IHasChemicalFormula, IHasName
    {
        IModificationType ModificationType { get; }
        double GetDeltaMass(MassType massType);
        ICollection<char> AllowedResidueSymbols { get; }
        ModificationTerminalSpecificity AllowedTermini { get; }
    }
}
