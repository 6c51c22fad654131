/*
 * A taxonomy node with names, rank, an annotation flag and its parent's id.
 */
namespace Welveza.Proteomics
{
    public interface ITaxon
    {
        int Id { get; }
        string ScientificName { get; }
        string CommonName { get; }
        string Rank { get; }
        bool Annotated { get; }
        int ParentId { get; }
    }
}
