/*
 * A sequence with optional N- and C-terminal modifications and position-indexed modifications
 * along it.
 */
using Welveza.Biochemistry;

namespace Welveza.Proteomics
{
    public interface IChemicalProteoform
    {
        string Sequence { get; }
        IModificationIdentifier? NTerminalModification { get; }
        IModificationIdentifier? CTerminalModification { get; }
        ICollection<IIndexedModificationIdentifier> Modifications { get; }
    }
}
