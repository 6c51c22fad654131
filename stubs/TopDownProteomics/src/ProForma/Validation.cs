// Stands in for the TopDownProteomics package (modification lookups for ProForma descriptors).
using TopDownProteomics.Proteomics;

namespace TopDownProteomics.ProForma.Validation
{
    /// <summary>Turns ProForma descriptors it knows into modification deltas.</summary>
    public interface IProteoformModificationLookup
    {
        bool CanHandleDescriptor(IProFormaDescriptor descriptor);
        IProteoformMassDelta GetModification(IProFormaDescriptor descriptor);
    }
}
