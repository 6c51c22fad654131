/*
 * A protein entry summary extended with gene name, its isoforms and cross references.
 */
namespace Welveza.Proteomics
{
    public interface IProteinEntry : IProteinEntrySummary
    {
        string GeneName { get; }
        ICollection<IProteinIsoform> Isoforms { get; }
        ICollection<IProteinDatabaseCrossReference> CrossReferences { get; }
    }
}
