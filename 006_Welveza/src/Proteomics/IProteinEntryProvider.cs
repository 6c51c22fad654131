/*
 * Reads protein entries, one by accession or all as a cancellable sequence with progress. It
 * exposes an InvalidEntry event whose arguments carry an exception, and it must be disposed.
 */
namespace Welveza.Proteomics
{
    public interface IProteinEntryProvider : IDisposable
    {
        event EventHandler<InvalidProteinEntryArgs> InvalidEntry;

        int GetEntryCount(CancellationToken token = default);

        IProteinEntry GetProteinEntry(string accessionNumber);

        IEnumerable<IProteinEntry> GetProteinEntries(
            CancellationToken cancellationToken = default,
            IProgress<double>? progress = null);
    }
        
}
