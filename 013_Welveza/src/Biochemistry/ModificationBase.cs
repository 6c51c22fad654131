using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Biochemistry;

/// <summary>
/// Base for modifications that already hold their full data, so resolving the modification always
/// succeeds.
/// </summary>
[Serializable()]
public abstract class ModificationBase : IModification
{
    /// <summary>
    /// Returns the modification type for this modification.
    /// </summary>
    public abstract IModificationType? ModificationType { get; }

    /// <summary>
    /// Returns the allowed residue symbols for this modification.
    /// </summary>
    public abstract ICollection<char>? AllowedResidueSymbols { get; protected set; }

    /// <summary>
    /// Returns the allowed residue termini for this modification.
    /// </summary>
    public abstract ModificationTerminalSpecificity AllowedTermini { get; }

    /// <summary>
    /// Returns a string id for the modification set to which this modification belongs.
    /// </summary>
    public abstract string ModificationSetId { get; }

    /// <summary>
    /// Returns an integer identifier for this modification.
    /// </summary>
    public abstract int ModificationId { get; }

    /// <summary>
    /// Returns the name of this modification.
    /// </summary>
    public abstract string Name { get; }

    /// <summary>
    /// Returns this modification's chemical formula.
    /// </summary>
    public abstract ChemicalFormula GetChemicalFormula();

    /// <summary>
    /// Returns the delta mass of a modification.
    /// </summary>
    public abstract double GetDeltaMass(MassType massType);

    /// <summary>
    /// Tries to get the modification.
    /// </summary>
    public bool TryGetModification(out IModification? modification)
    {
        // The modification is its own resolved form.
        modification = this;
        return true;
    }

    protected ModificationBase()
    {
    }
}
