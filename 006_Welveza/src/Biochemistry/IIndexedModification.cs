namespace Welveza.Biochemistry
{
    /// <summary>
    /// A full modification placed at a residue index.
    /// </summary>
    public interface IIndexedModification : IModification, IIndexedModificationIdentifier
    {
    }
}
