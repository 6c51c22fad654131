/*
 * Pairs an existing modification with an integer index. Every modification member is forwarded to
 * the wrapped instance, so name, type, rules, formula and delta mass stay those of the original.
 * Only Index and the ordering belong to this class: CompareTo sorts by Index first and falls back
 * to ModificationId when the indexes are equal.
 */
using System.Collections.Generic;
using Welveza.Biochemistry;
using TopDownProteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Tools;

public class IndexedModification : IIndexedModification
{
    private readonly IModification _modification;
    public IndexedModification(IModification modification, int index)
    {
        _modification = modification;
        Index = index;
    }

    #region Implementation of IIndexedModification

    public int Index { get; }
    #endregion

    #region Implementation of IModification

    public IModificationType ModificationType => _modification.ModificationType;

    public string Name => _modification.Name;
    #endregion

    #region Implementation of IModificationIdentifier

    public string ModificationSetId => _modification.ModificationSetId;

    public int ModificationId => _modification.ModificationId;
    #endregion

    #region Implementation of IModificationRules

    public ICollection<char> AllowedResidueSymbols => _modification.AllowedResidueSymbols;

    public ModificationTerminalSpecificity AllowedTermini => _modification.AllowedTermini;
    #endregion

    #region Implementation of IComparable<in IIndexedModificationIdentifier>

    /// <summary>
    /// Any argument that is not an IIndexedModificationIdentifier becomes null and so compares as
    /// -1.
    /// </summary>
    public int CompareTo(object obj) => CompareTo(obj as IIndexedModificationIdentifier);

    /// <summary>
    /// Example: indexes 3 and 5 give -1. At the same index 3, IDs 21 and 35 go to int.CompareTo and
    /// also give -1. A null other returns -1, placing this instance first.
    /// </summary>
    public int CompareTo(IIndexedModificationIdentifier other)
    {
        if (other == null)
        {
            return -1;
        }

        if (Index < other.Index)
        {
            return -1;
        }

        if (Index > other.Index)
        {
            return 1;
        }

        return ModificationId.CompareTo(other.ModificationId);
    }
    #endregion

    #region Implementation of IHasChemicalFormula

    /// <summary>
    /// The provider argument is not used; the wrapped modification's own formula is returned.
    /// </summary>
    public ChemicalFormula GetChemicalFormula(IElementProvider elementProvider) => _modification.GetChemicalFormula();

    public ChemicalFormula GetChemicalFormula() => _modification.GetChemicalFormula();
    #endregion

    #region Implementation of IModification

    public double GetDeltaMass(MassType massType)
    {
        return _modification.GetDeltaMass(massType);
    }
    #endregion

    #region Implementation of IModificationIdentifier

    public bool TryGetModification(out IModification modification)
    {
        return _modification.TryGetModification(out modification);
    }
    #endregion
}
