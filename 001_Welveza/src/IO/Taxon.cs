/*
 * Immutable taxonomy record: the constructor sets all six properties once, and each is get-only,
 * so nothing changes after construction.
 */
using Welveza.Proteomics;

namespace Welveza.IO
{
    public class Taxon : ITaxon
    {
        public Taxon(int id, string scientificName, string commonName, string rank, bool annotated, int parentId)
        {
            Id = id;
            ScientificName = scientificName;
            CommonName = commonName;
            Rank = rank;
            Annotated = annotated;
            ParentId = parentId;
        }

        public int Id { get; }
        public string ScientificName { get; }
        public string CommonName { get; }
        public string Rank { get; }
        public bool Annotated { get; }
        public int ParentId { get; }
    }
}
