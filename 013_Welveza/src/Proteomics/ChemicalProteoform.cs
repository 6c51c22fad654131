using Welveza.Biochemistry;

namespace Welveza.Proteomics;

/// <summary>
/// Modifications stay null until the first one is added. Indices are not checked against the
/// sequence length, and nothing prevents duplicates.
/// </summary>
public class ChemicalProteoform : IChemicalProteoform
{
    /// <param name="sequence">unmodified sequence</param>
    public ChemicalProteoform(string sequence)
    {
        Sequence = sequence;
    }

    /// <summary>
    /// The unmodified sequence.
    /// </summary>
    public string Sequence { get; }

    /// <summary>
    /// Gets or sets the n terminal modification id.
    /// </summary>
    /// <value>
    /// The n terminal modification id.
    /// </value>
    public IModificationIdentifier? NTerminalModification { get; set; }

    /// <summary>
    /// Gets or sets the c terminal modification id.
    /// </summary>
    /// <value>
    /// The c terminal modification id.
    /// </value>
    public IModificationIdentifier? CTerminalModification { get; set; }

    /// <summary>
    /// Gets or sets the modifications.
    /// </summary>
    /// <value>
    /// The modifications.
    /// </value>
    public ICollection<IIndexedModificationIdentifier>? Modifications { get; set; }

    /// <summary>
    /// Adds a modification to the collection.
    /// </summary>
    /// <param name="index"></param>
    /// <param name="modificationIdentifier"></param>
    public void AddModification(int index, IModificationIdentifier modificationIdentifier)
    {
        Modifications ??= new List<IIndexedModificationIdentifier>();

        Modifications.Add(new IndexedModificationIdentifier(modificationIdentifier, index));
    }
}
