/*
 * Pairs a protein entry with the feature errors collected for it.
 */
namespace Welveza.Proteomics
{
    public interface IProteinEntryInfo
    {
        IProteinEntry ProteinEntry { get; set; }
        ICollection<string> FeatureErrors { get; set; }
    }
}
