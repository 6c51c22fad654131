// Stands in for the TopDownProteomics package (termini and proteoform modification deltas).
using TopDownProteomics.ProForma;

namespace TopDownProteomics.Proteomics
{
    /// <summary>End of a sequence.</summary>
    public enum Terminus
    {
        N,
        C
    }

    /// <summary>A change of mass on a proteoform, as a modification lookup returns it.</summary>
    public interface IProteoformMassDelta
    {
    }

    /// <summary>A mass delta that names an entry of a modification ontology.</summary>
    public interface IProteoformOntologyDelta : IProteoformMassDelta
    {
        /// <summary>The ontology the entry belongs to.</summary>
        ProFormaEvidenceType EvidenceType { get; }
        /// <summary>The entry's accession, e.g. "UNIMOD:35".</summary>
        string Id { get; }
    }
}
